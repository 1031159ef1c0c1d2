/*
 * Gives views under the Views folder a shared default layout, set before each view runs unless it
 * chooses its own.
 */
using System.Web;
using System.Web.Mvc;

namespace ASP {
    public class _Page_Views__ViewStart_cshtml : System.Web.Mvc.ViewStartPage {
        protected global_asax ApplicationInstance {
            get {
                // The cast throws if the running application object is not a global_asax.
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }
        public override void Execute() {
            
    Layout = "~/Views/Shared/_Layout.cshtml";

        }
    }
}
