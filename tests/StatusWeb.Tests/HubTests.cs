/*
 * HubSession wraps one signed-in user: an HttpClient and a SignalR HubConnection that share one
 * cookie container, so hub calls run under that login. Each "updateJob" push is added to a
 * blocking queue. WaitForJob drains the queue until an update for a given job meets a condition,
 * which is how RunAsync and the tests follow a run from busy to idle. HubTests uses these sessions
 * to check group visibility, starting and stopping mirror jobs against folders under
 * /tmp/statusweb-tests, start rights, group reload pushes, and paged MFT log replies.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Transports;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StatusWeb.Tests
{
    // A signed-in browser session with its SignalR connection to the status hub.
    public sealed class HubSession : IDisposable
    {
        /// <summary>
        /// Both Client and Connection are given this container, so the hub connection sends the
        /// cookies set by the login.
        /// </summary>
        public readonly CookieContainer Cookies = new CookieContainer();
        public HttpClient Client;
        public HubConnection Connection;
        public IHubProxy Hub;
        /// <summary>
        /// Filled from the hub callback and drained by WaitForJob. Updates for other jobs are taken
        /// out and discarded while a wait runs.
        /// </summary>
        public readonly BlockingCollection<JObject> JobUpdates = new BlockingCollection<JObject>();

        public static async Task<HubSession> StartAsync(SiteFixture site, string user, string password)
        {
            var s = new HubSession();
            s.Client = site.NewClient(s.Cookies);
            // A login that does not redirect fails the test here, before any hub connection is
            // made.
            Assert.Equal(HttpStatusCode.Redirect, (await site.LoginAsync(s.Client, user, password)).StatusCode);
            s.Connection = new HubConnection(site.BaseUrl) { CookieContainer = s.Cookies };
            s.Hub = s.Connection.CreateHubProxy("JobStatusHub");
            // The handler is registered before Start, so updates pushed right after connecting are
            // queued too.
            s.Hub.On<JObject>("updateJob", m => s.JobUpdates.Add(m));
            await s.Connection.Start(new LongPollingTransport());
            return s;
        }

        public async Task<JArray> ReadGroupsAsync()
        {
            return await Hub.Invoke<JArray>("ReadGroups");
        }

        // The jobs of a group, as the dashboard's job grid reads them.
        public async Task<JArray> JobDataAsync(string groupId)
        {
            // Posts the form fields of a grid request for page 1 at 20 rows, with no sort, group
            // or filter. The group id is escaped as a path segment, and the reply's Data array
            // holds the job rows.
            var response = await Client.PostAsync("/Status/JobData/" + Uri.EscapeDataString(groupId),
                new StringContent("sort=&page=1&pageSize=20&group=&filter=", System.Text.Encoding.UTF8, "application/x-www-form-urlencoded"));
            return (JArray)JObject.Parse(await response.Content.ReadAsStringAsync())["Data"];
        }

        public async Task<JObject> FindJobAsync(string groupName, string jobName)
        {
            // First throws if this user cannot see the group or the job, which fails the calling
            // test.
            var group = (await ReadGroupsAsync()).First(g => (string)g["ScheduleName"] == groupName);
            return (JObject)(await JobDataAsync((string)group["Id"])).First(j => (string)j["ScheduleName"] == jobName);
        }

        // Starts the job through the hub and waits for its run to end; returns its last update.
        public async Task<JObject> RunAsync(string group, string name)
        {
            var job = await FindJobAsync(group, name);
            // The arguments are the job name, its scheduler name, its id and an empty last string;
            // StopJob takes the same shape with a reason as the last.
            await Hub.Invoke("StartJob", name, (string)job["SchedulerName"], (string)job["Id"], "");
            // The two waits run in order, each with its own 60-second limit. An idle update that
            // arrives before the busy one is discarded by the first wait, so the second wait needs
            // an idle update after busy.
            Assert.NotNull(WaitForJob((string)job["Id"], m => (bool)m["IsBusy"]));
            var done = WaitForJob((string)job["Id"], m => !(bool)m["IsBusy"]);
            Assert.NotNull(done);
            return done;
        }

        // Empties the folder and writes that many files f0.txt, f1.txt, ... of that size into it.
        public static void MakeFolder(string path, int files, int bytes = 100)
        {
            // Deleting and recreating leaves exactly the requested files. For example, (path, 3,
            // 1000) gives f0.txt, f1.txt and f2.txt, each holding 1000 zero bytes.
            if (Directory.Exists(path)) Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            for (int i = 0; i < files; i++) File.WriteAllBytes(Path.Combine(path, "f" + i + ".txt"), new byte[bytes]);
        }

        // Waits for the job's updates until one satisfies the condition.
        public JObject WaitForJob(string id, Func<JObject, bool> condition, int seconds = 60)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            JObject m;
            // The remaining time is recomputed before each take and clamped at zero, because
            // TryTake throws on a negative timeout. Once the deadline has passed, a zero timeout
            // only returns updates already queued.
            while (JobUpdates.TryTake(out m, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
            {
                // An update that does not match is lost for good, so a later wait cannot see it.
                if ((string)m["Id"] == id && condition(m)) return m;
            }
            // Null means the time ran out with no matching update; callers assert on it.
            return null;
        }

        public void Dispose()
        {
            Connection.Dispose();
            Client.Dispose();
        }
    }

    [Collection("Site")]
    public class HubTests
    {
        private readonly SiteFixture _site;
        public HubTests(SiteFixture site) { _site = site; }

        [Fact]
        public async Task ReadGroupsReturnsOnlyTheGroupsTheUserMayView()
        {
            using (var viewer = await HubSession.StartAsync(_site, SiteFixture.Viewer, SiteFixture.ViewerPassword))
            using (var oper = await HubSession.StartAsync(_site, SiteFixture.Operator, SiteFixture.OperatorPassword))
            {
                var names = (await viewer.ReadGroupsAsync()).Select(g => (string)g["ScheduleName"]).ToList();
                Assert.Contains("Office", names);
                Assert.DoesNotContain("Engineering", names);
                Assert.Contains("Engineering", (await oper.ReadGroupsAsync()).Select(g => (string)g["ScheduleName"]));
            }
        }

        [Fact]
        public async Task StartJobRunsItToCompletionWithTheFolderCounts()
        {
            // The source holds 3 files of 1000 bytes, and the destination holds only f0.txt, at 10
            // bytes.
            HubSession.MakeFolder("/tmp/statusweb-tests/quick/src", 3, 1000);
            HubSession.MakeFolder("/tmp/statusweb-tests/quick/dst", 1, 10);
            using (var s = await HubSession.StartAsync(_site, SiteFixture.Viewer, SiteFixture.ViewerPassword))
            {
                var done = await s.RunAsync("Office", "Quick Mirror");
                // The run adds f1 and f2 and replaces f0 because its size differs, giving 2 added,
                // 1 replaced and 3 files in the destination.
                Assert.Equal("2", (string)done["ItemsAddedFormatted"]);
                Assert.Equal("1", (string)done["ItemsReplacedFormatted"]);
                Assert.Equal(3, Directory.GetFiles("/tmp/statusweb-tests/quick/dst").Length);
                Assert.Equal("0", (string)(await s.RunAsync("Office", "Quick Mirror"))["ItemsReplacedFormatted"]);   // nothing changed
            }
        }

        [Fact]
        public async Task StopJobStopsARunningJob()
        {
            // Twenty source files against an empty destination give the run enough work to still
            // be busy when the stop arrives.
            HubSession.MakeFolder("/tmp/statusweb-tests/slow/src", 20);
            HubSession.MakeFolder("/tmp/statusweb-tests/slow/dst", 0);
            using (var s = await HubSession.StartAsync(_site, SiteFixture.Operator, SiteFixture.OperatorPassword))
            {
                var job = await s.FindJobAsync("Office", "Slow Mirror");
                await s.Hub.Invoke("StartJob", "Slow Mirror", (string)job["SchedulerName"], (string)job["Id"], "");
                Assert.NotNull(s.WaitForJob((string)job["Id"], m => (bool)m["IsBusy"]));
                await s.Hub.Invoke("StopJob", "Slow Mirror", (string)job["SchedulerName"], (string)job["Id"], "stopped by test");
                // Stopping must bring the job back to idle within 20 seconds.
                Assert.NotNull(s.WaitForJob((string)job["Id"], m => !(bool)m["IsBusy"], 20));
                // Fewer than 20 copied files shows the run ended before finishing.
                Assert.True(Directory.GetFiles("/tmp/statusweb-tests/slow/dst").Length < 20);
            }
        }

        [Fact]
        public async Task AUserWithoutStartRightsCannotStart()
        {
            HubSession.MakeFolder("/tmp/statusweb-tests/slow/src", 2);
            using (var s = await HubSession.StartAsync(_site, SiteFixture.Viewer, SiteFixture.ViewerPassword))
            {
                var job = await s.FindJobAsync("Office", "Slow Mirror");
                await s.Hub.Invoke("StartJob", "Slow Mirror", (string)job["SchedulerName"], (string)job["Id"], "");
                // The viewer's StartJob call returns without error. No busy update within 5
                // seconds is taken as proof that the job did not start.
                Assert.Null(s.WaitForJob((string)job["Id"], m => (bool)m["IsBusy"], 5));
            }
        }

        // Jobs read right after ReadGroups (before its delayed group list goes out) stay registered:
        // a job of that group that leaves the user's view (a job filter saved meanwhile) makes the
        // open group reload.
        [Fact]
        public async Task JobsReadRightAfterReadGroupsKeepTheGroupReloading()
        {
            HubSession.MakeFolder("/tmp/statusweb-tests/quick/src", 1);
            using (var viewer = await HubSession.StartAsync(_site, SiteFixture.Viewer, SiteFixture.ViewerPassword))
            using (var oper = await HubSession.StartAsync(_site, SiteFixture.Operator, SiteFixture.OperatorPassword))
            {
                // Collects the group ids that the hub pushes to the operator through
                // ReloadJobsForGroup.
                var reloads = new BlockingCollection<string>();
                oper.Hub.On<string>("ReloadJobsForGroup", id => reloads.Add(id));
                var office = (string)(await oper.ReadGroupsAsync()).First(g => (string)g["ScheduleName"] == "Office")["Id"];
                await oper.JobDataAsync(office);
                // The pause comes between reading the jobs and saving the filter, so the hub's
                // delayed ReadGroups reply has gone out before the job leaves the operator's view.
                await Task.Delay(1500);
                // Saving the filter "Slow*" on the operator's JobFilter page takes Quick Mirror
                // out of the operator's view.
                await (await WebForm.GetAsync(oper.Client, "/JobFilter/Status")).Set("txtJobFilters", "Slow*").PostAsync(oper.Client, "/JobFilter/Status", "btnSave");
                // The viewer's run produces updates for Quick Mirror. The operator is expected to
                // get a reload of Office within 20 seconds instead of a job update.
                await viewer.RunAsync("Office", "Quick Mirror");
                string reloaded;
                Assert.True(reloads.TryTake(out reloaded, TimeSpan.FromSeconds(20)));
                Assert.Equal(office, reloaded);
            }
        }

        // The MFT hub answers a long log in pages; the MFT log gets them all, as one segment.
        [Fact]
        public async Task AnMFTHubReplyOfSeveralPagesIsGatheredWhole()
        {
            // 150 source files make the transfer log long enough for the MFT hub to answer in
            // several pages.
            HubSession.MakeFolder("/tmp/statusweb-tests/transfer/src", 150);
            HubSession.MakeFolder("/tmp/statusweb-tests/transfer/dst", 0);
            using (var s = await HubSession.StartAsync(_site, SiteFixture.Operator, SiteFixture.OperatorPassword))
            {
                var job = await s.RunAsync("Transfers", "Hub Transfer");
                // Takes the href of the MFTLog link from the job's ScheduleNameAndLinks HTML.
                var url = Regex.Match((string)job["ScheduleNameAndLinks"], "href='([^']*MFTLog/[^']*)'").Groups[1].Value;
                var form = await WebForm.GetAsync(s.Client, url);
                // Ticks chkShowDetails and posts the form as if btnRefresh were pressed.
                var html = await (await form.Set("chkShowDetails", "on").PostAsync(s.Client, url, "btnRefresh")).Content.ReadAsStringAsync();
                // The records-count message, whose pattern allows thousands separators, is
                // expected to be absent once all the pages are gathered into one segment.
                Assert.DoesNotMatch("There are [0-9,]+ records in this log.", html);
            }
        }
    }
}
