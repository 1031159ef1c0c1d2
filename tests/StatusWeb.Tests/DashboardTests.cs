/*
 * Checks the rendered status dashboard pages and the job-grid data endpoint, using HubSession
 * users with different rights. The page test looks for fragments of the generated script: the
 * kendo grid setup, the SignalR options that hand the grid the hub's start promise, the page
 * script, and the offline-scheduler messages, which appear both in the markup and in a JSON string
 * variable.
 */
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StatusWeb.Tests
{
    [Collection("Site")]
    public class DashboardTests
    {
        private readonly SiteFixture _site;
        public DashboardTests(SiteFixture site) { _site = site; }

        [Fact]
        public async Task DashboardRendersItsGridsSetUpAndTheOfflineMessage()
        {
            using (var s = await HubSession.StartAsync(_site, SiteFixture.Viewer, SiteFixture.ViewerPassword))
            {
                foreach (var page in new[] { "/Status/EntStatus", "/Status/EntStatusN" })
                {
                    var html = await s.Client.GetStringAsync(page);
                    Assert.Contains("jQuery(\"#groupsgrid\").kendoGrid(", html);
                    // Spaces are removed first, so the check holds however the options object is
                    // spaced.
                    Assert.Contains("\"signalr\":{\"promise\":hubStart,\"hub\":hub", html.Replace(" ", ""));
                    Assert.Contains("/Scripts/SPIEntStatus.js", html);
                    Assert.Contains("The scheduler sync-old is offline.", html);
                    // The message is captured as a JSON string literal. Parsing it undoes the JSON
                    // escaping (turning \\ into \), and HTML decoding then restores the text, so
                    // the scheduler name with its backslash can be matched.
                    var message = Regex.Match(html, "var StatusErrorMessages = (\".*\");").Groups[1].Value;
                    Assert.Contains("The scheduler BRANCH\\sync-dr is offline.", WebUtility.HtmlDecode((string)JToken.Parse(message)));
                }
            }
        }

        [Fact]
        public async Task JobDataListsOnlyTheJobsTheUserMayView()
        {
            using (var oper = await HubSession.StartAsync(_site, SiteFixture.Operator, SiteFixture.OperatorPassword))
            using (var viewer = await HubSession.StartAsync(_site, SiteFixture.Viewer, SiteFixture.ViewerPassword))
            {
                // Group ids are read as the operator, because the viewer's list does not include
                // Engineering.
                var groups = await oper.ReadGroupsAsync();
                var office = (string)groups.First(g => (string)g["ScheduleName"] == "Office")["Id"];
                var engineering = (string)groups.First(g => (string)g["ScheduleName"] == "Engineering")["Id"];
                Assert.Equal(new[] { "Missing Source", "Quick Mirror", "Slow Mirror" },
                    (await viewer.JobDataAsync(office)).Select(j => (string)j["ScheduleName"]).OrderBy(n => n));
                // For a group outside the viewer's view, the data call returns an empty list
                // rather than failing.
                Assert.Empty(await viewer.JobDataAsync(engineering));
                Assert.Equal(new[] { "Builds Mirror" }, (await oper.JobDataAsync(engineering)).Select(j => (string)j["ScheduleName"]));
            }
        }
    }
}
