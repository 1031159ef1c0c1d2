/*
 * Fetches the home page without signing in. It checks for the login link, the script that writes
 * the ZoneOffsetMinutes cookie, and the order in which the layout loads its scripts.
 */
using System.Threading.Tasks;
using Xunit;

namespace StatusWeb.Tests
{
    [Collection("Site")]
    public class HomeTests
    {
        private readonly SiteFixture _site;
        public HomeTests(SiteFixture site) { _site = site; }

        [Fact]
        public async Task HomePageShowsLoginLinkAndSetsZoneOffsetCookie()
        {
            using (var client = _site.NewClient())
            {
                var response = await client.GetAsync("/");
                var html = await response.Content.ReadAsStringAsync();
                Assert.Equal(200, (int)response.StatusCode);
                Assert.Contains("Login with Windows Credentials", html);
                Assert.Contains("href=\"/Account\"", html);
                // Only the cookie-writing script text is checked; the response's cookies are not
                // read.
                Assert.Contains("document.cookie = \"ZoneOffsetMinutes=\"", html);
                // The layout loads jQuery before the view's ready script, and kendo after it.
                Assert.Matches("<script src=\"/Scripts/jquery-[0-9.]+js\"></script>[\\s\\S]*kendo.all.min.js[\\s\\S]*\\$\\(document\\).ready", html);
            }
        }
    }
}
