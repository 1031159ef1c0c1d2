// Stand-in for Microsoft.Owin.Host.SystemWeb (Katana's System.Web host): an IHttpModule that, once per
// application, runs the OWIN Startup class named by the owin:appStartup setting, and hands each request to
// the OWIN application it built, with an environment made from the HttpContext. The response is sent
// unbuffered, each flush at once, so that streamed responses (server-sent events) arrive as written.
// A request that reaches the end of the OWIN pipeline unhandled goes on through ASP.NET (MVC, pages).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;

namespace Microsoft.Owin.Host.SystemWeb
{
    using AppFunc = Func<IDictionary<string, object>, Task>;

    public sealed class OwinHttpModule : IHttpModule
    {
        private static readonly object _lock = new object();
        private static readonly CancellationTokenSource _appDisposing = new CancellationTokenSource();
        private static AppFunc _app;

        public void Init(HttpApplication application)
        {
            lock (_lock)
            {
                if (_app == null)
                    _app = StartApp();
            }
            // The pipeline runs at PostAuthorizeRequest in this stub; Katana, when no stage marker
            // is used, runs the whole pipeline at PreHandlerExecute.
            application.AddOnPostAuthorizeRequestAsync(BeginRequest, EndRequest);
        }

        public void Dispose()
        {
        }

        private static AppFunc StartApp()
        {
            // Only the owin:appStartup setting, read as a type name, is used here; Katana also
            // accepts the friendly name given by an OwinStartupAttribute and, without the setting,
            // finds the class by that attribute or by the Startup naming convention.
            string name = ConfigurationManager.AppSettings["owin:appStartup"];
            Type type = Type.GetType(name) ?? BuildManager.GetReferencedAssemblies().Cast<Assembly>()
                .Select(a => a.GetType(name)).First(t => t != null);
            var builder = new AppBuilder();
            builder.Properties["host.AppName"] = HttpRuntime.AppDomainAppId;
            builder.Properties["host.OnAppDisposing"] = _appDisposing.Token;
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => _appDisposing.Cancel();
            type.GetMethod("Configuration").Invoke(Activator.CreateInstance(type), new object[] { builder });
            return (AppFunc)builder.Build(typeof(AppFunc));
        }

        private static IAsyncResult BeginRequest(object sender, EventArgs e, AsyncCallback callback, object state)
        {
            var result = new TaskCompletionSource<object>(state);
            RunAsync((HttpApplication)sender).ContinueWith(task =>
            {
                if (task.IsFaulted)
                    result.SetException(task.Exception.InnerExceptions);
                else
                    result.SetResult(null);
                callback?.Invoke(result.Task);
            }, TaskContinuationOptions.ExecuteSynchronously);
            return result.Task;
        }

        private static void EndRequest(IAsyncResult result)
        {
            ((Task)result).GetAwaiter().GetResult();
        }

        private static async Task RunAsync(HttpApplication application)
        {
            HttpContext context = application.Context;
            HttpRequest request = context.Request;
            var body = new ResponseStream(context.Response);
            var headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (string header in request.Headers)
                headers[header] = request.Headers.GetValues(header);
            string pathBase = request.ApplicationPath.TrimEnd('/');
            int query = request.RawUrl.IndexOf('?');
            // The Katana environment also carries keys that this one omits, such as
            // server.RemotePort, server.LocalIpAddress, server.IsLocal and
            // System.Web.HttpContextBase.
            var environment = body.Environment = new Dictionary<string, object>(StringComparer.Ordinal)
            {
                { "owin.Version", "1.0" },
                { "owin.RequestMethod", request.HttpMethod },
                { "owin.RequestScheme", request.IsSecureConnection ? "https" : "http" },
                { "owin.RequestProtocol", request.ServerVariables["SERVER_PROTOCOL"] },
                { "owin.RequestPathBase", pathBase },
                { "owin.RequestPath", request.Path.Substring(pathBase.Length) },
                { "owin.RequestQueryString", query < 0 ? "" : request.RawUrl.Substring(query + 1) },
                { "owin.RequestHeaders", headers },
                { "owin.RequestBody", request.InputStream },
                { "owin.ResponseHeaders", body.Headers },
                { "owin.ResponseBody", body },
                { "owin.CallCancelled", body.CallCancelled.Token },
                { "server.User", context.User },
                { "server.RemoteIpAddress", request.UserHostAddress },
                { "server.LocalPort", request.ServerVariables["SERVER_PORT"] },
            };
            await _app(environment);
            if (environment.ContainsKey(AppBuilder.NotFoundKey))
                return;
            body.Start();
            application.CompleteRequest();
        }

        // owin.ResponseBody: writes through to the HttpResponse, sending the status and headers that the
        // application set before the first byte; a flush sends at once. When a write fails or finds the
        // client gone, owin.CallCancelled is cancelled.
        private sealed class ResponseStream : Stream
        {
            private readonly HttpResponse _response;
            private bool _started;

            public IDictionary<string, object> Environment;
            public readonly IDictionary<string, string[]> Headers = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            public readonly CancellationTokenSource CallCancelled = new CancellationTokenSource();

            public ResponseStream(HttpResponse response)
            {
                _response = response;
            }

            public void Start()
            {
                if (_started)
                    return;
                _started = true;
                object value;
                _response.BufferOutput = false;
                if (Environment.TryGetValue("owin.ResponseStatusCode", out value))
                    _response.StatusCode = (int)value;
                if (Environment.TryGetValue("owin.ResponseReasonPhrase", out value) && value != null)
                    _response.StatusDescription = (string)value;
                foreach (var header in Headers)
                    foreach (string headerValue in header.Value)
                        _response.AppendHeader(header.Key, headerValue);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                Start();
                Send(() => _response.OutputStream.Write(buffer, offset, count));
            }

            public override void Flush()
            {
                Start();
                Send(_response.Flush);
            }

            private void Send(Action send)
            {
                try
                {
                    send();
                    if (!_response.IsClientConnected)
                        CallCancelled.Cancel();
                }
                catch
                {
                    CallCancelled.Cancel();
                    throw;
                }
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
