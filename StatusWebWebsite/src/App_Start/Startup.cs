/*
 * Configures the OWIN app at startup: it sets outgoing connections to TLS 1.2, maps SignalR, then
 * connects to the agents. All of this runs between cSPI.SPIEnter and SPIExit. Errors from the
 * SignalR and agent step are handed to SPI_AssertErrAttach with their own message and are not
 * rethrown.
 */
using System;
using System.Net;

using Microsoft.Owin;
using Owin;
using static SPIBaseSource;
using StatusWebWebsite.Models;

namespace StatusWebWebsite.App_Start
{
    public class Startup
    {
        #region Startup 

        private String _ModuleName = "Startup";

        public void Configuration(IAppBuilder app)
        {
            int _Enter = 0;
            try
            {
                _Enter = cSPI.SPIEnter(_ModuleName + ".Startup");
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                try
                {
                    // MapSignalR comes first in the same try, so if it throws, ConnectToAgents is
                    // skipped.
                    app.MapSignalR();
                    AgentAccess.ConnectToAgents();
                }
                catch (Exception e) 
                {
                    SPIBaseSource.SPI_AssertErrAttach(e, "Failed to ConnectToAgents.");
                }
            }
            catch(System.Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                // SPIExit runs on every path. It receives the SPIEnter result, or 0 if SPIEnter
                // itself threw.
                cSPI.SPIExit(_Enter);
            }
        }
        #endregion
    }
}
