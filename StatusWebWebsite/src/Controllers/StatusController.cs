/*
 * Serves the enterprise status page and the job grid data behind it. EntStatus requires a
 * signed-in session, redirecting to login otherwise, and passes the product version and a count of
 * active filters to the view. JobData fetches a group's jobs through JobStatusHub, keyed by the
 * session's first SignalR connection id. It then applies the Kendo data source request, such as
 * paging, sorting and filtering, and returns JSON. EntStatusN returns its view without any session
 * check.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace StatusWebWebsite.Controllers
{
    using Models;
    using System.Security.Principal;
    using Microsoft.AspNet.SignalR;
    using Kendo.Mvc.Extensions;
    using Kendo.Mvc.UI;
    using LandaRia;
    using static SPIBaseSource;
    using StatusWebWebsite.Hubs;



    public class StatusController : Controller
    {

        private string ModuleName = "StatusController";

        //
        // GET: /Status/EntStatus
        public ActionResult EntStatus()
        {
            int lDebugToken = 0;
            try
            {
                { lDebugToken = cSPI.SPIEnter(ModuleName + ".EntStatus", SPIBase.EnterExitTraceLevels.Debug); }
                SessionData lSessionData = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);
                if (String.IsNullOrEmpty(lSessionData.IdentityName)) { return RedirectToAction("Login", "Account"); } 
                ViewData["ProgVersion"] = cSPI.ProductVersion;
                ViewData["FilterMsg"] = "";
                // Job and group filters are counted together. For example, 2 job filters and 1
                // group filter give "3 Filters Active", and the n0 format adds thousands
                // separators.
                if (lSessionData.JobFilters.Count >0|| lSessionData.GroupFilters.Count > 0)
                {
                    ViewData["FilterMsg"] = string.Format("{0:n0} Filters Active",
                        lSessionData.JobFilters.Count + lSessionData.GroupFilters.Count);
                }
            }
            catch (Exception e)
            {
                SPI_AssertErrAttach(e);
            }
            finally
            {
                cSPI.SPIExit(lDebugToken);
            }
            return View();
        }


        // Data properly gets to the browser if we call Json here
        public ActionResult JobData([Bind(Prefix = "id")] string GroupId, [DataSourceRequest]DataSourceRequest request)
        {
            int lDebugToken = 0;
            ActionResult lActionResult = null;
            try
            {
                { lDebugToken = cSPI.SPIEnter(ModuleName + ".JobData GroupId=" + GroupId, SPIBase.EnterExitTraceLevels.Debug); }
                // Is there any connection for this user?
                SessionData lSessionData = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);
                if (String.IsNullOrEmpty(lSessionData.IdentityName)) { return RedirectToAction("Login", "Account"); }
                // With no SignalR connection recorded for the session, null is returned, which MVC
                // sends as an empty response.
                if (lSessionData.SignalRConnectionIds.Count == 0) { return null; }

                // Only the first connection id is used, even if the session holds several.
                var jobData = JobStatusHub.GetJobsForGroup(GroupId, lSessionData.SignalRConnectionIds[0]);

                lActionResult = Json(jobData.ToDataSourceResult(request));
                return lActionResult;
            }
            catch (Exception e)
            {
                SPI_AssertErrAttach(e);
                // On failure the client receives a 500 status, returned after the trace is closed.
                lActionResult = new HttpStatusCodeResult(System.Net.HttpStatusCode.InternalServerError);
            }
            finally
            {
                cSPI.SPIExit(lDebugToken);
            }
            return lActionResult;
        }


        //
        // GET: /Status/EntStatusN
        public ActionResult EntStatusN()
        {
            return View();
        }

    }
}
