/*
 * Tests signing in and signing off against the running site. Each test opens its own client, logs
 * in through the shared fixture, and checks two things: the redirect the login returns, and
 * whether a protected status page then answers 200 or sends the client back to the account pages.
 * A good login shows as a redirect to the return URL or to /Status. A refused one shows as the
 * form served again with status 200 and an error text.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace StatusWeb.Tests
{
    /// <summary>
    /// The "Site" collection keeps these tests from running in parallel with the other test classes
    /// in the same collection.
    /// </summary>
    [Collection("Site")]
    public class AccountTests
    {
        private readonly SiteFixture _site;
        public AccountTests(SiteFixture site) { _site = site; }

        [Fact]
        public async Task GoodLoginGoesToStatusPageAndLogoffEndsTheSession()
        {
            using (var client = _site.NewClient())
            {
                var response = await _site.LoginAsync(client, SiteFixture.Operator, SiteFixture.OperatorPassword);
                // A good login answers with a redirect, and with no return URL given it lands on
                // /Status.
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.Equal("/Status", response.Headers.Location.OriginalString);
                // The client now carries the signed-in session, so the protected page opens
                // instead of redirecting.
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Status/EntStatus")).StatusCode);

                response = await client.GetAsync("/Account/Logoff");
                Assert.Equal("/", response.Headers.Location.OriginalString);
                // After logoff, the same request is redirected to a URL under /Account, which
                // shows the session has ended.
                response = await client.GetAsync("/Status/EntStatus");
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.StartsWith("/Account", response.Headers.Location.OriginalString);
            }
        }

        [Theory]
        [InlineData("{1}\\{0}")]
        [InlineData("{0}@{1}")]
        [InlineData("@{0}")]
        public async Task EachNameFormSignsInALocalAccount(string form)
        {
            using (var client = _site.NewClient())
            {
                // For a host named box, the three forms give box\Viewer, Viewer@box and @Viewer
                // (Viewer being the fixture's name). Each must sign in the same local account.
                var name = string.Format(form, SiteFixture.Viewer, Dns.GetHostName());
                var response = await _site.LoginAsync(client, name, SiteFixture.ViewerPassword, "/Status/EntStatusN");
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                // The return URL passed to the login is where the successful login redirects.
                Assert.Equal("/Status/EntStatusN", response.Headers.Location.OriginalString);
            }
        }

        [Fact]
        public async Task ForeignReturnUrlIsNotFollowed()
        {
            using (var client = _site.NewClient())
            {
                // A return URL pointing at another site is not followed, and the redirect falls
                // back to /Status.
                var response = await _site.LoginAsync(client, SiteFixture.Viewer, SiteFixture.ViewerPassword, "http://example.com/");
                Assert.Equal("/Status", response.Headers.Location.OriginalString);
            }
        }

        [Theory]
        [InlineData(SiteFixture.Operator, "wrong", "Invalid login attempt.")]
        [InlineData("", "", "The Login name field is required.")]
        public async Task RefusedLoginShowsTheFormAgainAndSignsNoOneIn(string name, string password, string message)
        {
            using (var client = _site.NewClient())
            {
                var response = await _site.LoginAsync(client, name, password);
                // A refused login is not redirected: the form comes back with 200 and the
                // validation or failure text.
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains(message, await response.Content.ReadAsStringAsync());
                // The protected page still redirects afterwards, so the refused attempt left no
                // one signed in.
                Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Status/EntStatus")).StatusCode);
            }
        }
    }
}
