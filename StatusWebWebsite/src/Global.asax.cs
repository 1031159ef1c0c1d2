/*
 * Sets up the application at startup. It creates and configures the shared trace and log object,
 * decides whether permission tracing is on, then registers areas, global filters, routes and
 * bundles. Application_End only records a trace entry. Both methods log and swallow any exception,
 * so a failure in them does not stop the application from starting or ending.
 */
using MvcApplication1.Controllers;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using StatusWebWebsite.Models;
using LandaRia;
using System.Runtime.CompilerServices;
using Microsoft.AspNet.SignalR;
using SPIStdEnumLib;
using Microsoft.AspNet.SignalR.Hubs;

namespace StatusWebWebsite
{
    public class MvcApplication : System.Web.HttpApplication
    {
        private static string ModuleName = "Global.asax";
        /// <summary>
        /// Set once in Application_Start, and stays false unless the local machine name matches one
        /// of the listed hosts.
        /// </summary>
        internal static bool TracePermissions = false;
        protected void Application_Start()
        {
            // MUST do this at the start of the Application. 
            SPIBaseSource.cSPI = new SPIBase("StatusWeb", SPIBase.ProductIds.Web, "9.0.19",
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), false, SPIBase.SPIProgramIds.StatusWeb);
            SPIBaseSource.cSPI.cSPILog.LogFileNamePrefix = "SWeb";
            SPIBaseSource.cSPI.cSPILog.StartFileNameWithDate = false;
            SPIBaseSource.cSPI.cSPILog.LogStart(true, true, 1000);

            int TraceNbr = 0;

            try
            {
                TraceNbr = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".Application_Start", SPIBase.EnterExitTraceLevels.basic);

                // Permission tracing is only done on development machines
                TracePermissions = SPIStdBaseWLib.MachineName.LocalMachine.ComputerNameUpper == "DEVHOST1.EXAMPLE"
                                || SPIStdBaseWLib.MachineName.LocalMachine.ComputerNameUpper == "DEVHOST2.EXAMPLE"
                                || SPIStdBaseWLib.MachineName.LocalMachine.ComputerNameUpper == "TESTHOST.EXAMPLE";

                // Filters, routes and bundles each register into the global collections here;
                // route order inside RegisterRoutes decides which pattern wins.
                AreaRegistration.RegisterAllAreas();
                FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
                RouteConfig.RegisterRoutes(RouteTable.Routes);
                BundleConfig.RegisterBundles(BundleTable.Bundles);
            }
            catch (Exception ex)
            {
                var SPIException = SPIBaseSource.SPI_AssertErrAttach(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(TraceNbr);
            }
            return;
        }

        protected void Application_End(object sender, EventArgs e)
        {
            int TraceNbr = 0;

            try
            {
                TraceNbr = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".Application_End", SPIBase.EnterExitTraceLevels.basic);
            }
            catch (System.Exception ex)
            {
                var SPIException = SPIBaseSource.SPI_AssertErrAttach(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(TraceNbr);
            }
            return;
        }
    }
}
