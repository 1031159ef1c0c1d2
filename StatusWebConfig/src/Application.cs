using System.Collections.Generic;
using System.Windows;
using LandaRia;
using SPIStatusMonLib;
using SPIStdBaseWLib;

namespace StatusWebConfig
{
    public partial class Application : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // MUST do this at the start, as the site's Application_Start does: the licence checks read the product id,
            // and the licence files are in the product's shared data folder.
            SPIBaseSource.cSPI = new SPIBase("StatusWeb", SPIBase.ProductIds.Web, "9.0.19",
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), false, SPIBase.SPIProgramIds.StatusWeb);
            ConfigGlobals.g_StatusMon = new StatusMon(SPIBaseSource.cSPI, new List<SPIBase.ProductIds> { SPIBase.ProductIds.SynchronizeIt, SPIBase.ProductIds.SynchronizeItPro },
                MachineName.LocalMachine.ComputerName);
            base.OnStartup(e);
        }
    }
}
