/*
 * End-to-end checks of the status site's WebForms and MVC pages, driven over HTTP as a signed-in
 * operator would use them. Each test opens its own session, finds or runs a job or group, follows
 * the links the grid data carries, and fills and posts the page's form through WebForm. Results
 * are read from the returned HTML, mostly the ErrorPanel text or a closing script, or from the
 * job's status updates. File-count setup comes before the session so each run finds its source
 * folder ready.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace StatusWeb.Tests
{
    /// <summary>
    /// xUnit gives every class in the "Site" collection one shared SiteFixture, so the site is laid
    /// out and started once for all of them.
    /// </summary>
    [Collection("Site")]
    public class PageTests
    {
        private readonly SiteFixture _site;
        public PageTests(SiteFixture site) { _site = site; }

        /// <summary>
        /// Every call signs in afresh; the tests wrap it in using so the session is disposed at the
        /// end of each test.
        /// </summary>
        private Task<HubSession> Operator() { return HubSession.StartAsync(_site, SiteFixture.Operator, SiteFixture.OperatorPassword); }

        // The page a job's link of the given text points to.
        private static string Link(JObject job, string text)
        {
            // Captures each anchor's href and its text. Matching uses Contains, not equality, so
            // the first link whose text includes the given string wins, and First throws if none
            // does.
            return Regex.Matches((string)job["ScheduleNameAndLinks"], "href='([^']*)'[^>]*>([^<]*)<").Cast<Match>()
                .First(m => m.Groups[2].Value.Contains(text)).Groups[1].Value;
        }

        private static string ErrorPanel(string html)
        {
            // Takes the panel's text up to the first tag, trimmed and still HTML-encoded (for
            // example "R&amp;D"). A page without the panel gives "", so Assert.Equal("", ...)
            // accepts a missing panel or an empty one.
            var m = Regex.Match(html, "<div class=\"ErrorPanel\">\\s*(.*?)\\s*<", RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value : "";
        }

        [Fact]
        public async Task JobCmdExecutesTheChosenCommandAndClosesTheDialog()
        {
            // The 4 here is the count the final ItemsAddedFormatted check expects. The destination
            // starts at 0.
            HubSession.MakeFolder("/tmp/statusweb-tests/quick/src", 4);
            HubSession.MakeFolder("/tmp/statusweb-tests/quick/dst", 0);
            using (var s = await Operator())
            {
                var job = await s.FindJobAsync("Office", "Quick Mirror");
                // CommandPath comes without a leading slash, so one is added to make it
                // site-relative.
                var url = "/" + (string)job["CommandPath"];
                var form = await WebForm.GetAsync(s.Client, url);
                Assert.Contains("<h4>Quick Mirror</h4>", form.Html);
                // Option turns the scheduler's display text, here this machine's host name, into
                // the index the select posts. radioList "0" picks the first action.
                form.Set("radioList", "0").Set("comboSchedulers", form.Option("comboSchedulers", Dns.GetHostName()));
                var html = await (await form.PostAsync(s.Client, url, "btnExecute")).Content.ReadAsStringAsync();
                // A successful command answers with a script that closes the dialog, not a new
                // copy of the form.
                Assert.Contains("CancelAndClose();</script>", html);
                // Passes only once the job reports it is idle with 4 items added, so the command
                // actually ran the mirror.
                Assert.NotNull(s.WaitForJob((string)job["Id"], m => !(bool)m["IsBusy"] && (string)m["ItemsAddedFormatted"] == "4"));
            }
        }

        [Fact]
        public async Task JobCmdShowsRefusalsInTheErrorPanel()
        {
            HubSession.MakeFolder("/tmp/statusweb-tests/slow/src", 10);
            using (var s = await Operator())
            {
                var job = await s.FindJobAsync("Office", "Slow Mirror");
                var url = "/" + (string)job["CommandPath"];
                var form = await WebForm.GetAsync(s.Client, url);
                var html = await (await form.PostAsync(s.Client, url, "btnExecute")).Content.ReadAsStringAsync();
                // The first post sends the page as loaded, with no action chosen.
                Assert.Equal("You must select the action to perform.", ErrorPanel(html));

                // "sync-old" is a listed scheduler that the page reports as unavailable, so
                // choosing it is refused.
                form.Set("radioList", "0").Set("comboSchedulers", form.Option("comboSchedulers", "sync-old"));
                html = await (await form.PostAsync(s.Client, url, "btnExecute")).Content.ReadAsStringAsync();
                Assert.Equal("The server selected to process the command is not available.", ErrorPanel(html));

                // A running job offers Stop, with the job's own stop prompt, which must be answered.
                await s.Hub.Invoke("StartJob", "Slow Mirror", (string)job["SchedulerName"], (string)job["Id"], "");
                Assert.NotNull(s.WaitForJob((string)job["Id"], m => (bool)m["IsBusy"]));
                // An idle job's command path holds "/Start". Once the job is busy, the same path
                // with "/Stop" opens the stop dialog.
                url = url.Replace("/Start", "/Stop");
                form = await WebForm.GetAsync(s.Client, url);
                Assert.Contains("Why stop?", form.Html);
                form.Set("radioList", "0").Set("comboSchedulers", form.Option("comboSchedulers", Dns.GetHostName()));
                html = await (await form.PostAsync(s.Client, url, "btnExecute")).Content.ReadAsStringAsync();
                // Action and scheduler are set, so the only refusal left is the empty prompt
                // reply.
                Assert.Equal("You must entry a reply for the 'stop job' prompt field.", ErrorPanel(html));
                form.Set("txtPrompt", "test over");
                html = await (await form.PostAsync(s.Client, url, "btnExecute")).Content.ReadAsStringAsync();
                Assert.Contains("CancelAndClose();</script>", html);
                Assert.NotNull(s.WaitForJob((string)job["Id"], m => !(bool)m["IsBusy"], 20));
            }
        }

        [Fact]
        public async Task JobCmdFindsAGroupByItsQueryStringFlag()
        {
            using (var s = await Operator())
            {
                // First throws if no group named "Transfers" exists.
                var group = (await s.ReadGroupsAsync()).First(g => (string)g["ScheduleName"] == "Transfers");
                var url = "/" + (string)group["CommandPath"];
                // The group's command path marks it as a group with the O=1 query flag. Without it
                // the page would look the name up as a job.
                Assert.Contains("?O=1", url);
                var html = await s.Client.GetStringAsync(url);
                Assert.Contains("<h4>Transfers</h4>", html);
                Assert.Equal("", ErrorPanel(html));
            }
        }

        [Fact]
        public async Task PagesShowTheJobNameAndTheURLsSchedulerAsText()
        {
            using (var s = await Operator())
            {
                var job = await s.FindJobAsync("Office", "Quick Mirror");
                foreach (var page in new[] { "Alerts", "Log" })
                    Assert.Equal("An unexpected error occurred. Scheduler=R&amp;D was not found.", ErrorPanel(await s.Client.GetStringAsync(Link(job, page) + "?Scheduler=R%26D")));
                // The MFT Log page checks the scheduler as an MFT hub and words its refusal
                // differently.
                var html = await s.Client.GetStringAsync(Link(await s.FindJobAsync("Transfers", "Hub Transfer"), "MFT Log") + "?Scheduler=R%26D");
                Assert.Equal("The MFT hub R&amp;D is unknown.", ErrorPanel(html));

                // The alerts heading and the MFT log's run picker show the job's name as it is.
                job = await s.RunAsync("Transfers", "&lt;b&gt;Bold&lt;/b&gt; Transfer");   // the grid's names come encoded
                foreach (var page in new[] { "Alerts", "MFT Log" })
                    Assert.Contains("&lt;b&gt;Bold&lt;/b&gt; Transfer", await s.Client.GetStringAsync(Link(job, page)));
            }
        }

        [Fact]
        public async Task JobFilterSavesFiltersThatLimitTheDashboard()
        {
            using (var s = await Operator())
            {
                var form = await WebForm.GetAsync(s.Client, "/JobFilter/Status");
                // Job filters go one per line, with wildcards, alongside one group filter: three
                // filters in all, which is the count the dashboard reports.
                form.Set("txtJobFilters", "[Q]uick*\r\nS?ow Mirror").Set("txtGroupFilters", "Off*");
                var response = await form.PostAsync(s.Client, "/JobFilter/Status", "btnSave");
                // The client does not follow redirects, so a successful save shows up as a raw
                // Redirect status.
                Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
                Assert.Contains("3 Filters Active", await s.Client.GetStringAsync("/Status/EntStatus"));

                var groups = await s.ReadGroupsAsync();
                // "Off*" leaves only the Office group.
                Assert.Equal(new[] { "Office" }, groups.Select(g => (string)g["ScheduleName"]));
                // Sorted so the check does not depend on the order the grid returns. Office's
                // other jobs match neither job filter.
                var jobs = (await s.JobDataAsync((string)groups[0]["Id"])).Select(j => (string)j["ScheduleName"]).OrderBy(n => n);
                Assert.Equal(new[] { "Quick Mirror", "Slow Mirror" }, jobs);

                form = await WebForm.GetAsync(s.Client, "/JobFilter/Status");
                Assert.Contains("S?ow Mirror", form.Html);
                // Clearing answers with the page itself, its job filter box emptied. That page is
                // parsed anew so the next post sends the empty value.
                var cleared = new WebForm(await (await form.PostAsync(s.Client, "/JobFilter/Status", "btnClearFilter")).Content.ReadAsStringAsync());
                Assert.Equal("", cleared.Fields[cleared.Name("txtJobFilters")]);
                // Clearing alone only changes the page; saving the cleared form is what removes
                // the filters from the dashboard.
                response = await cleared.PostAsync(s.Client, "/JobFilter/Status", "btnSave");
                Assert.DoesNotContain("Filters Active", await s.Client.GetStringAsync("/Status/EntStatus"));
                // Cancel is posted from the earlier form, which still holds the filters, and must
                // also end in a redirect.
                Assert.Equal(HttpStatusCode.Redirect, (await form.PostAsync(s.Client, "/JobFilter/Status", "btnCancel")).StatusCode);
            }
        }

        [Fact]
        public async Task JobLogShowsTheRunsRowsWithDetailsAndExports()
        {
            HubSession.MakeFolder("/tmp/statusweb-tests/quick/src", 2);
            HubSession.MakeFolder("/tmp/statusweb-tests/quick/dst", 0);
            using (var s = await Operator())
            {
                var url = Link(await s.RunAsync("Office", "Quick Mirror"), "Log");
                var form = await WebForm.GetAsync(s.Client, url);
                Assert.Contains("Job completed", form.Html);
                // Without details the log shows only run-level events, not per-file rows.
                Assert.DoesNotContain("f1.txt", form.Html);
                form.Set("chkShowDetails", "on");
                var html = await (await form.PostAsync(s.Client, url, "btnRefresh")).Content.ReadAsStringAsync();
                Assert.Contains("f1.txt", html);
                var export = await form.PostAsync(s.Client, url, "btnExportCSV");
                // The export comes back as a file attachment, not a page.
                Assert.Contains("JobLog.txt", export.Content.Headers.ContentDisposition.ToString());
                Assert.Contains("Job completed", await export.Content.ReadAsStringAsync());

                // The MVC log view's data: the same run's records as JSON.
                var q = Regex.Match(url, "/JobLog/([^/]*)/([^/]*)/([^/]*)/([^/]*)").Groups;
                // The response is discarded. The GET is made first so that the empty-body Read in
                // the same session has this run to return.
                await s.Client.GetStringAsync(string.Format("/JobLog/ViewLog?DBGuid={0}&JobId={1}&ExecId={2}&Scheduler={3}", q[1], q[2], q[3], q[4]));
                var records = JArray.Parse(await (await s.Client.PostAsync("/JobLog/Read", new StringContent(""))).Content.ReadAsStringAsync());
                Assert.Contains(records, r => ((string)r["EventDesc"]).StartsWith("Job completed"));
            }
        }

        [Fact]
        public async Task JobLogSplitsALongLogIntoSegments()
        {
            HubSession.MakeFolder("/tmp/statusweb-tests/bulk/src", 600);
            HubSession.MakeFolder("/tmp/statusweb-tests/bulk/dst", 0);
            using (var s = await Operator())
            {
                var url = Link(await s.RunAsync("Office", "Bulk Mirror"), "Log");
                // The log is refreshed with details on, and the answer is parsed again so that
                // comboSegments and its options come from that page.
                var form = (await WebForm.GetAsync(s.Client, url)).Set("chkShowDetails", "on");
                form = new WebForm(await (await form.PostAsync(s.Client, url, "btnRefresh")).Content.ReadAsStringAsync());
                Assert.Matches("There are [0-9,]+ records in this log.", form.Html);
                // Distinct file names such as f12.txt found in a page's rows.
                Func<string, string[]> files = h => Regex.Matches(h, "f[0-9]+\\.txt").Cast<Match>().Select(m => m.Value).Distinct().ToArray();
                var first = files(form.Html);
                form.Set("comboSegments", form.Option("comboSegments", "2 of 2"));
                var second = files(await (await form.PostAsync(s.Client, url, "btnRefresh")).Content.ReadAsStringAsync());
                Assert.NotEmpty(first);
                Assert.NotEmpty(second);
                // The two segments share no file name, so the log was split, not repeated.
                Assert.Empty(first.Intersect(second));
            }
        }

        [Fact]
        public async Task MFTLogShowsTheCompletedActionsAsSoonAsTheHubAnswers()
        {
            HubSession.MakeFolder("/tmp/statusweb-tests/transfer/src", 3);
            HubSession.MakeFolder("/tmp/statusweb-tests/transfer/dst", 0);
            using (var s = await Operator())
            {
                // The browser's zone is five hours behind the site's: the grid's times and the dates typed are in it.
                s.Cookies.Add(new Cookie("ZoneOffsetMinutes", "-300", "/", "127.0.0.1"));
                var url = Link(await s.RunAsync("Transfers", "Hub Transfer"), "MFT Log");
                var started = DateTime.UtcNow;
                var form = await WebForm.GetAsync(s.Client, url);
                // The GET must answer within a minute.
                Assert.True(DateTime.UtcNow - started < TimeSpan.FromMinutes(1));
                Assert.Contains("[No Filtering by Job Execution]", form.Html);
                // "f2" matches only f2.txt among the three files, so f1.txt must drop out.
                form.Set("chkShowDetails", "on").Set("txtFileName", "f2");
                var html = await (await form.PostAsync(s.Client, url, "btnRefresh")).Content.ReadAsStringAsync();
                Assert.Contains("f2.txt", html);
                Assert.DoesNotContain("f1.txt", html);

                // A second run replaces the rewritten files; a low date between the runs shows its rows alone.
                var between = DateTime.UtcNow.AddSeconds(1);
                await Task.Delay(2000);
                HubSession.MakeFolder("/tmp/statusweb-tests/transfer/src", 3);
                await s.RunAsync("Transfers", "Hub Transfer");
                // The low date is typed in the browser's zone. For example, 15:00:01 UTC becomes
                // 10:00:01 after the 300-minute shift.
                form.Set("comboJobs", "0").Set("dateLowDate", between.AddMinutes(-300).ToString("yyyy-MM-ddTHH:mm:ss"));
                html = await (await form.PostAsync(s.Client, url, "btnRefresh")).Content.ReadAsStringAsync();
                // The second run rewrites files that already exist, so its rows say "replaced".
                // The first run's "added" rows fall before the low date.
                Assert.Contains("replaced ", html);
                Assert.DoesNotContain("added ", html);
            }
        }

        [Fact]
        public async Task AlertsAreListedAndResolvedOnTheAgent()
        {
            using (var s = await Operator())
            {
                // This job's missing source folder raises the "does not exist" alert.
                var url = Link(await s.RunAsync("Office", "Missing Source"), "Alerts");
                var form = await WebForm.GetAsync(s.Client, url);
                Assert.Contains("does not exist", form.Html);
                var html = await (await form.PostAsync(s.Client, url, "btnPerformActions")).Content.ReadAsStringAsync();
                // The first post marks nothing.
                Assert.Equal("No items have been marks with actions.", ErrorPanel(html));

                // Each alert row has its own chkResolved box with a distinct full name, so every
                // one found is set directly in Fields rather than through Set.
                foreach (var box in Regex.Matches(form.Html, "name=\"([^\"]*chkResolved)\"").Cast<Match>()) form.Fields[box.Groups[1].Value] = "on";
                await form.PostAsync(s.Client, url, "btnPerformActions");
                form = await WebForm.GetAsync(s.Client, url);
                // Resolved alerts are left out by default.
                Assert.Equal("No Alerts matched your search criteria.", ErrorPanel(form.Html));
                form.Set("chkIncludeResolved", "on");
                html = await (await form.PostAsync(s.Client, url, "btnRefresh")).Content.ReadAsStringAsync();
                Assert.Contains("does not exist", html);
            }
        }

        /// <summary>
        /// The cases are a missing low date, a missing high date, and a high date one day before
        /// the low.
        /// </summary>
        [Theory]
        [InlineData("", "2030-01-01T00:00", "The Low Date/Time value must be set to a valid value.")]
        [InlineData("2020-01-01T00:00", "", "The High Date/Time value must be set to a valid value.")]
        [InlineData("2025-01-02T00:00", "2025-01-01T00:00", "The High Date/Time value must be greater than the Low Date/Time value.")]
        public async Task AlertDatesAreChecked(string low, string high, string message)
        {
            using (var s = await Operator())
            {
                var url = Link(await s.FindJobAsync("Office", "Quick Mirror"), "Alerts");
                var form = (await WebForm.GetAsync(s.Client, url)).Set("timeLow", low).Set("timeHigh", high);
                var html = await (await form.PostAsync(s.Client, url, "btnRefresh")).Content.ReadAsStringAsync();
                Assert.Equal(message, ErrorPanel(html));
            }
        }
    }
}
