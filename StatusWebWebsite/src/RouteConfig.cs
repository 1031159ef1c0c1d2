/*
 * Builds the route table. Requests for .axd handlers are left alone, a few URL patterns map
 * straight to WebForms pages, and the rest go to MVC controllers. Routes are tried in the order
 * added, so the specific patterns sit before the catch-all Default.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace StatusWebWebsite
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            //  Normally all WebForms are rendered under the Views directory, NOT the standard WebForms directory.
            //  This allows the WebForms to use all the "standard" MVC methods as well
            routes.MapPageRoute("JobLog", "JobLog/{DBGuid}/{JobId}/{ExecId}/{Scheduler}", "~/Views/JobLog/ViewJobLog.aspx");
            routes.MapPageRoute("MFTLog", "MFTLog/{DBGuid}/{JobId}/{ExecId}/{Scheduler}", "~/Views/JobLog/ViewMFTLog.aspx");
            routes.MapPageRoute("JobCmd", "JobCmd/{DBGuid}/{Id}/{CommandName}", "~/Views/Commands/JobCmd.aspx");
            routes.MapPageRoute("Alerts", "Alerts/{DBGuid}/{JobId}/{Scheduler}", "~/Views/Alerts/ViewAlerts.aspx");

            // JobFilter/Status reaches JobFilter.aspx with ReturnPage = Status; if this were added
            // after Default, that URL would be taken as controller JobFilter, action Status.
            routes.MapPageRoute("JobFilter", "JobFilter/{ReturnPage}", "~/Views/Status/JobFilter.aspx");

            routes.MapRoute(
                name: "Account",
                url: "Account/{action}",
                defaults: new { controller = "Account", action = "Login" }
            );

            routes.MapRoute(
                name: "Status",
                url: "Status/{action}/{id}",
                defaults: new { controller = "Status", action = "EntStatus", id = UrlParameter.Optional }
            );

            routes.MapRoute(
                name: "StatusTree",
                url: "StatusTree/{action}/{id}",
                defaults: new { controller = "StatusTree", action = "TreeStatus", id = UrlParameter.Optional }
            );

            // Default has no id segment, so a three-segment URL not caught above matches no route,
            // and a bare / goes to Home.Index.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}",
                defaults: new { controller = "Home", action = "Index" }
            );
        }
    }
}
