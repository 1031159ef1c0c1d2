using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

// The site and the trace log tests share this machine's two cores; one at a time keeps their timing.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StatusWeb.Tests
{
    // Lays the site out and starts it the way the README's start command does (host/layout.sh,
    // host/start.sh: fastcgi-mono-server4 behind nginx on 127.0.0.1), once for all site tests.
    public class SiteFixture : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string BaseUrl;

        public SiteFixture()
        {
            var port = Environment.GetEnvironmentVariable("TEST_PORT") ?? "8491";
            BaseUrl = "http://127.0.0.1:" + port;
            Run("host/layout.sh", port);
            Run("host/start.sh", port);
        }

        private static string FindRoot()
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "StatusWeb.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        private void Run(string script, string port)
        {
            var psi = new ProcessStartInfo("bash", script) { WorkingDirectory = Root, UseShellExecute = false };
            psi.EnvironmentVariables["PORT"] = port;
            psi.EnvironmentVariables["FCGI_PORT"] = (int.Parse(port) + 1000).ToString();
            psi.EnvironmentVariables["SITE_DIR"] = Path.Combine(Root, "out", "test-site");
            psi.EnvironmentVariables["RUN_DIR"] = Path.Combine(Root, "out", "test-run");
            psi.EnvironmentVariables["AGENTS_DATA_FILE"] = Path.Combine(Root, "tests", "StatusWeb.Tests", "agents.test.json");
            using (var p = Process.Start(psi))
            {
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, script + " failed");
            }
        }

        // A client with its own cookies, as one browser.
        public HttpClient NewClient(CookieContainer cookies = null)
        {
            var handler = new HttpClientHandler { CookieContainer = cookies ?? new CookieContainer(), AllowAutoRedirect = false };
            return new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(5) };
        }

        // Signs in through the login form, as a browser does: the form's anti-forgery token and
        // cookie, then the POST. Returns the POST's response (a redirect on success).
        public async Task<HttpResponseMessage> LoginAsync(HttpClient client, string loginName, string password, string returnUrl = null)
        {
            var form = await client.GetStringAsync("/Account/Login");
            var token = Regex.Match(form, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;
            var fields = new FormUrlEncodedContent(new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>("__RequestVerificationToken", token),
                new System.Collections.Generic.KeyValuePair<string, string>("LoginName", loginName),
                new System.Collections.Generic.KeyValuePair<string, string>("Password", password),
            });
            return await client.PostAsync("/Account/Login" + (returnUrl == null ? "" : "?ReturnUrl=" + Uri.EscapeDataString(returnUrl)), fields);
        }

        public const string Operator = "swoperator", OperatorPassword = "Operate-2026";
        public const string Viewer = "swviewer", ViewerPassword = "View-2026";

        public void Dispose()
        {
            var psi = new ProcessStartInfo("bash", "host/stop.sh") { WorkingDirectory = Root, UseShellExecute = false };
            psi.EnvironmentVariables["RUN_DIR"] = Path.Combine(Root, "out", "test-run");
            Process.Start(psi).WaitForExit();
        }
    }

    [CollectionDefinition("Site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
