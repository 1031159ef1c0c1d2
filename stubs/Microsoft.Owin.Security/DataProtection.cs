// Stand-in for Microsoft.Owin.Security (Katana): the data protection provider that SignalR.Core looks up
// and uses to protect its connection and groups tokens. Protection is real: ProtectedData (DPAPI on
// Windows, Mono's per-user key store here) with the application name and purposes as entropy.
// Version 2.1.0.0 is the one SignalR.Core references.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Owin;

[assembly: AssemblyVersion("2.1.0.0")]

namespace Microsoft.Owin.Security.DataProtection
{
    public interface IDataProtector
    {
        byte[] Protect(byte[] userData);

        byte[] Unprotect(byte[] protectedData);
    }

    public interface IDataProtectionProvider
    {
        IDataProtector Create(params string[] purposes);
    }

    public class DpapiDataProtectionProvider : IDataProtectionProvider
    {
        private readonly string _appName;

        public DpapiDataProtectionProvider(string appName)
        {
            _appName = appName ?? "";
        }

        public IDataProtector Create(params string[] purposes)
        {
            return new DpapiDataProtector(Encoding.UTF8.GetBytes(_appName + "\0" + string.Join("\0", purposes)));
        }

        private sealed class DpapiDataProtector : IDataProtector
        {
            private readonly byte[] _entropy;

            public DpapiDataProtector(byte[] entropy)
            {
                _entropy = entropy;
            }

            public byte[] Protect(byte[] userData)
            {
                return ProtectedData.Protect(userData, _entropy, DataProtectionScope.CurrentUser);
            }

            public byte[] Unprotect(byte[] protectedData)
            {
                return ProtectedData.Unprotect(protectedData, _entropy, DataProtectionScope.CurrentUser);
            }
        }
    }

    public static class AppBuilderExtensions
    {
        // The host's application name keeps one application's tokens from opening in another.
        public static IDataProtectionProvider GetDataProtectionProvider(this IAppBuilder app)
        {
            object appName;
            app.Properties.TryGetValue("host.AppName", out appName);
            return new DpapiDataProtectionProvider(appName as string);
        }
    }
}
