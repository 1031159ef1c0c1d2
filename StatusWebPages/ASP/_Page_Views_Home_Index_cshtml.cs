/*
 * Renders the home page as HTML, writing markup pieces to the response in the order they appear in
 * the page. The page sets its title and then writes a header with a logo, a text panel, and a link
 * to the Login action of the Account controller. It ends with a script that stores the browser's
 * time zone offset in a cookie. A small wrapper class in a separate namespace creates page
 * instances through a static method.
 */
namespace __ASP {
    using System;
    
    
    /// <summary>
    ///FastObjectFactory_app_web_yuvv5fvm 的包裝函式
    ///</summary>
    internal class FastObjectFactory_app_web_yuvv5fvm {
        /// <summary>
        /// The private constructor keeps the wrapper from being instantiated, so its static method
        /// is the way it is reached.
        /// </summary>
        private FastObjectFactory_app_web_yuvv5fvm() {
        }
        /// <summary>
        /// Returns the new page typed as object, so a caller needs no compile-time reference to the
        /// page class.
        /// </summary>
        private static object Create_ASP__Page_Views_Home_Index_cshtml() {
            return new ASP._Page_Views_Home_Index_cshtml();
        }
    }
}
namespace ASP {
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Web;
    using System.Web.Helpers;
    using System.Web.Routing;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.WebPages;
    using System.Web.WebPages.Html;
    using System.Web.WebPages.Scope;

    using System.Web.Mvc;

    public class _Page_Views_Home_Index_cshtml : System.Web.Mvc.WebViewPage<dynamic> {
        public _Page_Views_Home_Index_cshtml() {
        }
        /// <summary>
        /// The cast throws InvalidCastException if the running application is not a global_asax.
        /// Execute does not read this property.
        /// </summary>
        protected global_asax ApplicationInstance {
            get {
                return ((global_asax)(Context.ApplicationInstance));
            }
        }
        /// <summary>
        /// Each WriteLiteral appends its text verbatim, so the call order is exactly the order of
        /// the markup in the output.
        /// </summary>
        public override void Execute() {

 
    // ViewBag is dynamic, so Title is created on assignment and can be read by other code that
    // uses this request's ViewBag.
    this.ViewBag.Title = "SureSync Status Web";
    

WriteLiteral("\r\n\r\n<div");

WriteLiteral(" class=\"form-horizontal LargeFonts\"");

WriteLiteral(" style=\"margin:20px;\"");

WriteLiteral(">\r\n    <div");

WriteLiteral(" id=\"divHeaderWrapper\"");

WriteLiteral(">\r\n        <header>\r\n            <table");

WriteLiteral(" style=\"width:100%;\"");

WriteLiteral(">\r\n                <tr>\r\n                    <td");

WriteLiteral(" style=\"vertical-align:middle;width:auto;\"");

WriteLiteral(">\r\n                        <h2>SureSync Status Web</h2>\r\n                    </td>\r\n   " +
"                 <td>\r\n                        <div");

WriteLiteral(" style=\"float:right;\"");

WriteLiteral(">\r\n                            <img");

// Url.Content resolves the leading "~/" against the application root. For an application at
// /status, the image path becomes /status/Images/….
WriteAttribute("src", Tuple.Create(" src='", 489), Tuple.Create("'", 544)
            
            #line 13 "..\..\Views\Home\Index.cshtml"
           , Tuple.Create(Tuple.Create("", 495), Tuple.Create<System.Object, System.Int32>(Url.Content("~/Images/SureSyncLogo-350x131.png"), 495), false)
);

// The alt attribute is plain literal text that continues the img tag opened above.
WriteLiteral("\r\n                                 alt=\"SureSync Logo\"");

WriteLiteral(" />\r\n                        </div>\r\n                    </td>\r\n               " +
" </tr>\r\n            </table>\r\n        </header>\r\n    </div>\r\n\r\n    <div");

WriteLiteral(" style=\"margin-left:auto;margin-right:auto;width:500px;\"");

WriteLiteral(">\r\n\r\n        <div");

WriteLiteral(" class=\"HighlightTextPanel\"");

WriteLiteral(">\r\n            <h4>SureSync Status Web</h4>\r\n            <p>\r\n                Th" +
"e SureSync Status Web allows you to monitor your\r\n                SureSync and" +
" SureSync MFT jobs from multiple servers using any browser.\r\n                " +
"Permissions for accessing jobs are set by an administrator\r\n                u" +
"sing the SureSync or SureSync MFT desktop applications.\r\n            </p>\r\n " +
"           <p>\r\n                Depending on your permissions, you may start a" +
"nd stop jobs,\r\n                view the log entries from the latest or prior " +
"job executions,\r\n                and view Alerts associated with jobs. For A" +
"lerts, you may trigger retries\r\n                or mark an issue as resolved." +
"\r\n            </p>\r\n            <p>\r\n                You need to login with yo" +
"ur Windows credentials\r\n                before you can display status.\r\n     " +
"           Your browser will normally remember your credentials until you exit" +
" the browser.\r\n            </p>\r\n\r\n            <p>\r\n");

WriteLiteral("                ");

            
            #line 46 "..\..\Views\Home\Index.cshtml"
           // ActionLink returns an already encoded anchor, so Write outputs it without encoding it
           // again. Its href comes from routing to Account/Login.
           Write(Html.ActionLink("Login with Windows Credentials", "Login", "Account"));

            
            #line default
            #line hidden
WriteLiteral("\r\n            </p>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n<script");

WriteLiteral(" type=\"text/javascript\"");

// getTimezoneOffset returns UTC minus local time in minutes, so the sign is flipped; UTC+2 gives
// -120 and is stored as 120. The cookie has no expiry, so it lasts for the session. Its path=/
// sends it with requests to every path of the site.
WriteLiteral(">\r\n    $(document).ready(function () {\r\n        // Create a cookie to save t" +
"he browser\'s time zone offset needed by\r\n        // other page accesses.\r\n  " +
"      // Cookie will expire at the end of the session.\r\n        var ZoneOff" +
"set = -1 * new Date().getTimezoneOffset(); // Correct the sign\r\n        docume" +
"nt.cookie = \"ZoneOffsetMinutes=\" + ZoneOffset + \"; path=/\";\r\n    })\r\n</script>" +
"\r\n\r\n\r\n\r\n");

        }
    }
}
