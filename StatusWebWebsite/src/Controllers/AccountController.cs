/*
 * Handles sign-in and sign-out against Windows accounts. The GET login action makes sure the
 * browser carries an SPISessionId cookie holding a GUID, issuing one if it is missing, and passes
 * the return URL and product version to the view. The POST action splits the entered name into
 * user and domain and checks the password with a network LogonUser call. It turns the token into a
 * WindowsIdentity, rejects anonymous, guest and system accounts, and hands the identity to
 * SessionData before redirecting. Logoff ends the SessionData session named by the cookie. Each
 * action wraps its work in cSPI enter and exit trace calls.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Claims;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using Microsoft.Owin.Security;
using StatusWebWebsite.Models;
using static SPIBaseSource;
using LandaRia;
using SPIStdEnumLib;
using SPIStatusMonLib;

namespace StatusWebWebsite.Controllers
{
    public class AccountController : Controller
    {
        private static string ModuleName = "AccountController";

        //
        // GET: /Account/Login
        [AllowAnonymous]
        public ActionResult Login(string returnUrl)
        {
            // The token from SPIEnter is handed to SPIExit in the finally block, so the exit trace
            // is written on every path.
            int lDebugToken = 0;
            try
            {
                { lDebugToken = cSPI.SPIEnter(ModuleName + ".Login", SPIBase.EnterExitTraceLevels.Debug); } 
 
                {
                    Guid SPISessionId =  Guid.Empty;
                    // If a cookie is present but does not parse, SPISessionId stays Guid.Empty and
                    // no replacement cookie is issued.
                    if (Request.Cookies["SPISessionId"] != null )
                            { Guid.TryParse(Request.Cookies["SPISessionId"].Value, out SPISessionId); }
                    else
                    {
                        // Create a new session
                        SPISessionId =  Guid.NewGuid();
                        HttpCookie SPISessionCookie = new HttpCookie("SPISessionId");
                        SPISessionCookie.Value = SPISessionId.ToString();
                        Response.Cookies.Add(SPISessionCookie);
                    }
                }
   
                ViewBag.ReturnUrl = returnUrl;
                ViewData["ProgVersion"] = cSPI.ProductVersion;
            }
            catch (Exception e)
            {
                // Failures are recorded and the login form is still rendered.
                SPI_AssertErrAttach(e);
            }
            finally
            {
                cSPI.SPIExit(lDebugToken);
            }
            return View();
        }
        //
        // POST: /Account/Login
        [HttpPost, ValidateAntiForgeryToken]
        public  ActionResult Login(LoginViewModel model, string returnUrl)
        {
            int lDebugToken = 0;
            try
            {
                { lDebugToken = cSPI.SPIEnter(ModuleName + ".Login", SPIBase.EnterExitTraceLevels.Debug); } 
                // An invalid model returns the form with its validation messages, and the finally
                // block still closes the trace.
                if (!ModelState.IsValid)
                {
                    return View(model);
                }

                string LogonUserName;
                string DomainName;

                // Examples: "CORP\alice" gives index 4, so the user is Substring(5) = "alice" and
                // the domain is Substring(0,4) = "CORP". "@alice" gives user "alice" with domain
                // "." for the local machine. "alice" or "alice@corp" keep the whole string as the
                // user with a null domain.
                int SeparatorPos = model.LoginName.IndexOf(@"\");
                if (SeparatorPos < 0)
                {
                    SeparatorPos = model.LoginName.IndexOf(@"@");
                    if (SeparatorPos == 0)
                    {
                        // Only a name starting with @ is permitted to be local.
                        LogonUserName = model.LoginName.Substring(1); DomainName = ".";
                    }
                    else
                    {
                        // null means pass as null pointer to LogonUser syscall.
                        LogonUserName = model.LoginName; DomainName = null;
                    }
                }
                else
                {
                    LogonUserName = model.LoginName.Substring(SeparatorPos + 1);
                    DomainName = model.LoginName.Substring(0, SeparatorPos);
                }

                // Attempt Login, step 1
                WinAPIs.LogonType LogonType = WinAPIs.LogonType.LOGON32_LOGON_NETWORK;
                bool LoginSuccess = false;
                IntPtr hToken = default(IntPtr);
                // On success LogonUser writes the new token into hToken. On failure the token is
                // reset to zero below.
                if (!WinAPIs.LogonUser(LogonUserName, DomainName, model.Password,
                    LogonType, WinAPIs.LogonProvider.LOGON32_PROVIDER_DEFAULT,
                    ref hToken))
                {
                    hToken = IntPtr.Zero;
                    // ----- Failure, so build an error object mainly to log the exception
                    int Win32Error = Marshal.GetLastWin32Error();
                    cSPI.SPI_ErrAttach(0, String.Format(@"Login of user {0}\{1} failed. ", DomainName, LogonUserName), false, Win32Error);
                    if (cSPI.cSPILog.LogIsActive)
                    {
                        cSPI.cSPILog.InsertMsg(String.Format("Attempted LogonType={0}", LogonType),true);
                    }
                    // The exception object is built but not thrown, so control falls through to
                    // the generic model error further down.
                    SPIException LoginException = new SPIException(cSPI, cSPI.SPIErr_LastException);
                }
                else
                {
                    LoginSuccess = true;
                    if (cSPI.cSPILog.LogIsActive)
                    {
                        cSPI.cSPILog.InsertMsg(String.Format("Logon success for {0}\\{1} using type {2}.", DomainName, LogonUserName, LogonType),true);
                    }
                }

                // Second step, now that we have a login attempt decided upon, continue on.
                if (LoginSuccess)
                {
                    // Attempt session login
                    using (WindowsIdentity Identity = new WindowsIdentity(hToken))
                    {
                        // The identity holds its own copy of the token.
                        WinAPIs.CloseHandle(hToken);
                        // For rejected account kinds the exception is again only constructed.
                        // LoginSuccess stays true, but no redirect happens, so the generic model
                        // error is added.
                        if (Identity.IsAnonymous || Identity.IsGuest || Identity.IsSystem)
                        {
                            {
                                SPIException e = new SPIException(cSPI, null, 0, String.Format("'{0}' is not a valid account name. ", model.LoginName) +
                                    "The account you specify must be a normal user account. You cannot specify a system account. ");
                            }
                        }
                        else
                        {
                            // This call ties the identity to the current request and response. Its
                            // return value is not used here.
                            SessionData SessionData = SessionData.FindOrCreateSessionData(Request, Response, Identity);
                            // Only a local return URL is followed. An empty or external one sends
                            // the user to the status page instead.
                            if (Url.IsLocalUrl(returnUrl))
                            {
                                return Redirect(returnUrl);
                            }
                            else
                            {
                                return RedirectToAction("EntStatus", "Status");
                            }
                        }
                    }
                    // Finished with session login step
                }

                // any step in login attempt failed
                ModelState.AddModelError("", "Invalid login attempt.");
            }
            catch (Exception exception)
            {
                // Any exception during login is recorded, and the user sees only the generic
                // message.
                SPI_AssertErrAttach(exception);
                // If we got this far, something failed, redisplay form
                ModelState.AddModelError("", "Invalid login attempt.");
            }
            finally
            {
                cSPI.SPIExit(lDebugToken);
            }
            // Reached only on failure: the form is redisplayed with the model as entered.
            return View(model);
        }

        //
        // GET: /Account/Logoff
        public ActionResult Logoff()
        {
            int lDebugToken = 0;
            try
            {
                { lDebugToken = cSPI.SPIEnter(ModuleName + ".Logoff", SPIBase.EnterExitTraceLevels.Debug); }
                {
                    // The session is ended only when the cookie exists and parses. The cookie
                    // itself is left in place, and the action always redirects home.
                    Guid SPISessionId = Guid.Empty;
                    if (Request.Cookies["SPISessionId"] != null
                        && Guid.TryParse(Request.Cookies["SPISessionId"].Value, out SPISessionId))
                        { SessionData.LogoffSession(SPISessionId); }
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
            return RedirectToAction("Index", "Home");
        }

    }


}
