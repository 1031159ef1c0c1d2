/*
 * Registers the site's script and style bundles under the virtual paths that views reference. The
 * work is wrapped in the same trace enter/exit and error-logging pattern used elsewhere.
 */
using System.Web.Optimization;

namespace StatusWebWebsite
{
    public class BundleConfig
    {
        private static string ModuleName = "BundleConfig";
        // For more information on bundling, visit https://go.microsoft.com/fwlink/?LinkId=301862
        public static void RegisterBundles(BundleCollection bundles)
        {
            int TraceNbr = 0;
            try
            {
                TraceNbr = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".RegisterBundles", LandaRia.SPIBase.EnterExitTraceLevels.basic);

                // Core
                bundles.Add(new ScriptBundle("~/bundles/jquery").Include(
                    "~/Scripts/jquery-{version}.js"));

                // The trailing wildcard picks up whichever modernizr file is present, just as
                // {version} above matches the versioned jQuery file.
                bundles.Add(new ScriptBundle("~/bundles/modernizr").Include(
                    "~/Scripts/modernizr-*"));

                bundles.Add(new ScriptBundle("~/bundles/bootstrap").Include(
                    "~/Scripts/bootstrap.js",
                    "~/Scripts/respond.js"));

                // Kendo
                bundles.Add(new ScriptBundle("~/Scripts/kendo").IncludeDirectory(
                    "~/Scripts/kendo/2023.1.117", "*.js", true));

                bundles.Add(new StyleBundle("~/Content/css").Include(
                    "~/Content/bootstrap.css",
                    "~/Content/site.css"));

                bundles.Add(new StyleBundle("~/Content/css/kendo").IncludeDirectory(
                    "~/Content/kendo/2023.1.117", "*.css", true));
            }
            catch (System.Exception ex)
            {
                // The error is logged and swallowed, so bundles added before the failure stay
                // registered and startup carries on.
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
