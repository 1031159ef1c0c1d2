using Microsoft.AspNet.SignalR.Hubs;
using LandaRia;
using StatusWebWebsite.Models;
using static StatusWebWebsite.Models.AgentAccess;
using System;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace StatusWebWebsite
{
    public partial class Site : System.Web.UI.MasterPage
    {
        private static string ModuleName = "Site.MasterPage";
        protected void Page_Load(object sender, EventArgs e)
        {
            int TraceNbr = 0;

            try
            {
                TraceNbr = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".Page_Load", SPIBase.EnterExitTraceLevels.basic);

                if (!IsPostBack)
                {
                    lblOrgName.Text = cStatusMon.LicensedOrgName;

                    // The start year is fixed and the end year follows the server clock, so the
                    // range never needs editing.
                    lblCopyYears.Text = string.Format("2016-{0}", DateTime.Today.Year);
                }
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
    }
}
