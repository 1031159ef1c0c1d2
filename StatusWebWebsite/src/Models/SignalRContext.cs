using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

using static SPIBaseSource;

namespace StatusWebWebsite.Models
{
    /// <summary>
    /// This class maintains state for a single SignalR connection.  SignalR allocates a new instance for
    /// each call to a Javascript function defined in JobStatusHub.  Thus, a new instance is created when
    /// the Javascript Connect function executes, with another instance created each time the client requests
    /// an update on a particular job.  It is up to this class to store the state info -- such as the current
    /// <see cref="SessionData"/> instance -- between calls.
    /// </summary>
    public class SignalRContext
    {
        /// <summary>
        /// Prefix for the names passed to SPIEnter.
        /// </summary>
        static private String ModuleName = "SignalRContext";

        /// <summary>
        /// Dictionary of all the <see cref="SignalRContext"/> instances for this process, keyed by their
        /// <see cref="HubCallerContext.ConnectionId"/> values.
        /// </summary>
        static public Dictionary<String, SignalRContext> SignalRContexts = new Dictionary<String, SignalRContext>();

        /// <summary>
        /// Utility function that finds and returns an existing <see cref="SignalRContext"/> instance for
        /// the SignalR connection with the ConnectionId value provided.
        /// </summary>
        /// <param name="ConnectionId">The desired ConnectionId value.</param>
        /// <returns>The matching <see cref="SignalRContext"/> instance, or null if there is no match.</returns>
        static public SignalRContext GetSignalRContext(String ConnectionId)
        {
            SignalRContext SignalRContext = null;

            // Dictionary is not thread-safe and hub calls can run at the same time, so every
            // access locks SignalRContexts itself.
            lock (SignalRContexts)
            {
                // An unknown ConnectionId leaves SignalRContext null, and null is returned.
                SignalRContexts.TryGetValue(ConnectionId, out SignalRContext);
            }

            return SignalRContext;
        }

        /// <summary>
        /// The ConnectionId value for this connection.
        /// </summary>
        public String ConnectionId;
        /// <summary>
        /// The <see cref="SessionData"/> instance for the Connection described in this class instance.
        /// </summary>
        public SessionData SPISession;

        /// <summary>
        /// Given information about an incoming SignalR connection request, find or create a
        /// <see cref="SignalRContext"/> instance to use for the connection and return it to the caller.
        /// 
        /// <para>
        /// SignalR takes responsibility for creating HubCallerContext for all requests.  We then use the
        /// data there to find or create an associated <see cref="SessionData"/> instance.
        /// </para>
        /// 
        /// <para>
        /// HubCallerContext contains an array of cookies from the request (HubCallerContext.RequestCookies),
        /// which we use to extract the browser's "SPISessionId" cookie value.  We use this value to start
        /// our search for an appropriate instance of <see cref="SessionData"/> for this connection.
        /// </para>
        /// 
        /// <para>
        /// We search for each connection using its ConnectionId value.  We can take this from the
        /// HubCallerContext instance.  If we find a match, then we can use the existing <see cref="SignalRContext"/>
        /// instance.  Otherwise we find or create a <see cref="SessionData"/> instance and use that in the creation
        /// of a new <see cref="SignalRContext"/>.
        /// </para>
        /// </summary>
        /// <param name="HubContext">The SignalR instance provided to us by the framework when a runtime event
        /// occurs.</param>
        /// <returns><see cref="SignalRContext"/> instance to use for the current connection.</returns>
        static public SignalRContext GetInstance(HubCallerContext HubContext)
        {
            SignalRContext SignalRContext = null;
            // Starts at 0 so SPIExit in the finally block receives 0 if SPIEnter itself throws.
            int iEnter = 0;

            try
            {
                iEnter = cSPI.SPIEnter(ModuleName + ".GetInstance");
                SessionData.ReleaseObsoleteSessions();

                // Try to find a cookie in the request identifying a possible user session in which
                // we might have put this request
                Guid gSPISessionId = Guid.Empty;
                // A missing cookie leaves Guid.Empty, and TryParse also sets Guid.Empty when the
                // value cannot be parsed.
                if (HubContext.RequestCookies["SPISessionId"] != null)
                    Guid.TryParse(HubContext.RequestCookies["SPISessionId"].Value, out gSPISessionId);

                // Runs on every call, even for a ConnectionId that already has a context; an
                // existing context keeps the session it was created with.
                SessionData SPISession = SessionData.FindOrCreateSessionData(gSPISessionId, HubContext.User.Identity);

                // Search to see if we already have a SignalRContext for this connection -- use it if we do
                Boolean bNewInstanceAdded = false;
                // Lookup and add happen under one lock so two calls for the same ConnectionId
                // cannot both add; Dictionary.Add throws on a duplicate key.
                lock (SignalRContexts)
                {
                    if (!SignalRContexts.TryGetValue(HubContext.ConnectionId, out SignalRContext))
                    {
                        bNewInstanceAdded = true;
                        SignalRContext = new SignalRContext(HubContext, SPISession);
                        SignalRContexts.Add(HubContext.ConnectionId, SignalRContext);
                        // Lock order is SignalRContexts first, then the session's
                        // SignalRConnectionIds, the same order DropConnection uses, so the two
                        // cannot deadlock each other.
                        lock (SPISession.SignalRConnectionIds)
                        {
                            SPISession.SignalRConnectionIds.Add(HubContext.ConnectionId);
                        }

                        if (cSPI.cSPILog.LogIsActive)
                        {
                            cSPI.cSPILog.InsertMsg(String.Format("Added ConnectionId={0}, IdentityName={1}",
                                    HubContext.ConnectionId, SPISession.IdentityName), true);
                        }
                    }
                }

                // Runs outside the lock, and only when this call added the context.
                if (bNewInstanceAdded)
                    Hubs.JobStatusHub.NewSignalRContext(SignalRContext);
            }
            catch (Exception e)
            {
                // Errors are reported and not rethrown; the caller gets null, or the context if it
                // was found or created before the failure.
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                cSPI.SPIExit(iEnter);
            }

            return SignalRContext;
        }

        /// <summary>
        /// Create and initialize a new <see cref="SignalRContext"/> instance.
        /// </summary>
        /// <param name="HubContext">The HubContext value the framework gave us for the current request.</param>
        /// <param name="SPISession">The <see cref="SessionData"/> instance for the session in which the
        /// current request was created.</param>
        private SignalRContext(HubCallerContext HubContext, SessionData SPISession)
        {
            int iEnter = 0;

            try
            {
                iEnter = cSPI.SPIEnter(ModuleName + ".SignalRContext");

                // Kept so the context can later be removed from SignalRContexts and from the
                // session's list by this key.
                this.ConnectionId = HubContext.ConnectionId;
                this.SPISession = SPISession;
            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
                // Unlike the static methods here, the constructor passes the error on to its
                // caller after reporting it.
                throw e;
            }
            finally
            {
                cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// This function is provided in support of SignalR finding a connection to use for a call to
        /// a client.  If we don't have the <see cref="SignalRContext"/> instance to use for the 
        /// ConnectionId we find among the registered jobs in <see cref="Hubs.JobStatusHub"/> then we
        /// remove that ConnectionId since it must have vanished due to closed tabs or broken connections.
        /// </summary>
        /// <param name="ConnectionId">The connection ID to remove from all registered jobs.</param>
        static public void DropConnection(String ConnectionId)
        {
            int iEnter = 0;

            try
            {
                iEnter = cSPI.SPIEnter(ModuleName + ".DropConnection");

                lock (SignalRContexts)
                {
                    SignalRContext SignalRContext = null;
                    // An unknown ConnectionId changes nothing here but is still removed from all
                    // jobs below.
                    if (SignalRContexts.TryGetValue(ConnectionId, out SignalRContext))
                    {
                        SignalRContexts.Remove(ConnectionId);
                        if (cSPI.cSPILog.LogIsActive)
                            cSPI.cSPILog.InsertMsg(String.Format("Dropped ConnectionId={0}", ConnectionId), true);
                        // Same lock order as GetInstance: dictionary first, then the session's
                        // list.
                        lock (SignalRContext.SPISession.SignalRConnectionIds)
                        {
                            SignalRContext.SPISession.SignalRConnectionIds.Remove(ConnectionId);
                        }
                    }
                }
                // Runs outside the SignalRContexts lock, and runs whether or not the ConnectionId
                // had a context.
                StatusWebWebsite.Hubs.JobStatusHub.RemoveConnectionFromJobs(ConnectionId);
            }
            catch (Exception e)
            {
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                cSPI.SPIExit(iEnter);
            }
        }

        /// <summary>
        /// Whenever we get a job's model data from a call to the Job API, we then give that model to this
        /// <see cref="SignalRContext"/> function so the <see cref="SignalRContext"/> instances can update their
        /// access status for all the connections they maintain.
        /// </summary>
        /// <param name="JobModel">The just-fetched JobModel data for the job.</param>
        static public void UpdateAccessForAllConnections(JobStatusItemModel JobModel)
        {
            int iEnter = 0;

            try
            {
                iEnter = cSPI.SPIEnter(ModuleName + ".UpdateAccessForAllConnections");

                List<SignalRContext> SignalRContextList;
                lock (SignalRContexts)
                {
                    // The copy is taken under the lock so connections can be added or dropped
                    // while the updates below run without holding the dictionary lock.
                    SignalRContextList = new List<SignalRContext>(SignalRContexts.Values);
                }

                foreach (SignalRContext Item in SignalRContextList)
                {
                    // A context dropped after the copy may still be updated, and an exception
                    // skips the remaining contexts.
                    JobModel.UpdateAccessForConnection(Item);
                }
            }
            catch (Exception e)
            {
                // Errors are reported, not rethrown, so the caller carries on.
                SPIBaseSource.SPI_AssertErrAttach(e);
            }
            finally
            {
                cSPI.SPIExit(iEnter);
            }
        }
    }
}
