// Stand-in for System.Web.HttpRuntime.WebObjectActivator (.NET Framework 4.7.2), which Mono's
// System.Web lacks. Compiled into the assembly of the precompiled pages alone, where this type
// wins over the referenced one (CS0436); no activator is registered, so it is always null.
namespace System.Web
{
    internal static class HttpRuntime
    {
        public static IServiceProvider WebObjectActivator
        {
            get { return null; }
        }
    }
}
