using System;
using System.Web.Mvc;
using StatusWebConfigurationLib;
using StatusWebWebsite.Models;

namespace StatusWebWebsite
{
    /// <summary>
    /// Lets known non-Azure sessions skip the base Identity check; every other request, including
    /// one without cookies, gets it.
    /// </summary>
    public class CustomAuthorizeAttribute : System.Web.Mvc.AuthorizeAttribute
    {
        public override void OnAuthorization(AuthorizationContext filterContext)
        {
            Guid sessionGuid = Guid.Empty;

            // Try to get the SPISessionId from the existing session cookie
            var cookies = filterContext?.HttpContext?.Request?.Cookies;
            if (cookies != null)
            {
                if (cookies["SPISessionId"] != null)
                {
                    Guid.TryParse(cookies["SPISessionId"].Value, out sessionGuid);
                }

                SessionData sessionData;
                // A session not found in s_Sessions also gets the base check.
                if (SessionData.s_Sessions.TryGetValue(sessionGuid, out sessionData))
                {
                    // Sessions flagged for Azure login still fall through to the base Identity
                    // check.
                    if (!sessionData.UseAzureLogin)
                    {
                        // Known session without Azure login: skip base (Identity) check.
                        return;
                    }
                }
            }

            // Otherwise delegate to base Identity validation
            base.OnAuthorization(filterContext);
        }
    }
}
