/*
 * Creates the job command page through HttpRuntime.WebObjectActivator when one is registered, or
 * otherwise with new; the private constructor keeps the factory from being instantiated.
 */
namespace __ASP {
    internal class FastObjectFactory_app_web_3ce14mko {
        private FastObjectFactory_app_web_3ce14mko() {
        }
        private static object Create_ASP_views_commands_jobcmd_aspx() {
            System.IServiceProvider a = System.Web.HttpRuntime.WebObjectActivator;
            if (a != null) {
                return a.GetService(typeof(ASP.views_commands_jobcmd_aspx));
            } else {
                return new ASP.views_commands_jobcmd_aspx();
            }
        }
    }
}
