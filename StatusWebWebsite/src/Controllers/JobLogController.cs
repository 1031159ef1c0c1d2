/*
 * Serves a job's log records through an asynchronous MVC action pair. ViewLog parses the database
 * GUID, job id, execution id and scheduler name from its arguments and stores them in session
 * state. The Read POST starts a background task that builds a log-record command from those
 * session values and sends it to the status service found for the scheduler computer. The task
 * wraps each returned record in a model and puts the list into the AsyncManager parameters. Its
 * decrement lets ReadCompleted return the list as JSON, so ViewLog must run first in the same
 * session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace StatusWebWebsite.Controllers
{
    using System.Threading.Tasks;
    using Models;
    using static SPIBaseSource;
    using SPIFileIOShared;
    using SPIComServiceSetLib;
    using LandaRia;

    public class JobLogController : AsyncController
    {
        private static string ModuleName = "JobLogController";
        public ActionResult ViewLog(string DBGuid, string JobId, string ExecId, string Scheduler = "")
        {
            int lDebugToken = 0;
            try
            {
                { lDebugToken = cSPI.SPIEnter(ModuleName + ".ViewLog", SPIBase.EnterExitTraceLevels.Debug); }
                SessionData lSessionData = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);
                if (String.IsNullOrEmpty(lSessionData.IdentityName)) { return RedirectToAction("Login", "Account"); }
                // STORE THE ARGUMENTS
                Guid l_Guid;
                // A failed parse leaves the default value: Guid.Empty here, and 0 for the numeric
                // ids below.
                Guid.TryParse(DBGuid, out l_Guid);
                Session["DBGuid"] = l_Guid;

                int JobIdInt;
                int.TryParse(JobId, out JobIdInt);
                int RelationIdInt = 0;
                // A negative job id names a relation instead. "-17" stores RelationId 17 with
                // ScheduleId 0, while "17" stores ScheduleId 17 with RelationId 0.
                if (JobIdInt < 0)
                {
                    RelationIdInt = -JobIdInt;
                    JobIdInt = 0; 
                }
                Session["ScheduleId"] = JobIdInt;
                Session["RelationId"] = RelationIdInt;

                long ExecIdNbr;
                long.TryParse(ExecId, out ExecIdNbr);
                Session["ExecId"] = ExecIdNbr;

                Session["Scheduler"] = Scheduler;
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
        [HttpPost]
        public void ReadAsync()
        {
            // The count is raised before the task starts and lowered at the end of QueryForLog.
            // Until then the request does not complete.
            AsyncManager.OutstandingOperations.Increment();
            Task.Factory.StartNew(() =>
            {
                QueryForLog();
            });
        }
        /// <summary>
        /// The parameter name matches the "JobLogResult" key set by QueryForLog, which is how the
        /// list reaches this action.
        /// </summary>
        [HttpPost]
        public ActionResult ReadCompleted(List<LogRecordModel> JobLogResult)
        {
            return Json(JobLogResult);
        }

        private void QueryForLog() 
        {
            int lDebugToken = 0;
            List<LogRecordModel> list = new List<LogRecordModel>();
            try
            {
                lDebugToken = cSPI.SPIEnter(ModuleName + ".QueryForLog", SPIBase.EnterExitTraceLevels.Debug);
                // The session values are unboxed to value types, so if ViewLog has not run in this
                // session the casts throw. The catch block then leaves the list empty.
                CommandRequest Command = new CommandRequest()
                {
                    CommandType = CommandRequest.CommandTypes.GetJobLogRecords,
                    DBGuid = (Guid)Session["DBGuid"],
                    ExecId = (long)Session["ExecId"],
                    FolderId = 0,
                    ScheduleId = (int)Session["ScheduleId"],
                    PermissionsGranted= SPIStdEnumLib.SPIEnums.PermissionGrantedFlags.None,
                    RelationId = (int)Session["RelationId"],
                    Flags = CommandRequest.CommandFlags.Command_Input_LogRecords
                };

                // Find us a status agent; connect to it, and then we'll read the response
                ComServiceItem StatusServer = AgentAccess.SureSyncServiceSet.FindServiceByComputerName((string)Session["Scheduler"]);
                // An unknown scheduler throws here. It is handled below, and an empty list is
                // returned.
                if (StatusServer == null) { throw new ApplicationException(String.Format("Scheduler={0} was not found. ", Session["Scheduler"])); }
                StatusServer.StatusSendCommand(Command);
                if (Command.LogRecords != null)
                {
                    // Each record is reported with a zero time-zone offset.
                    list = Command.LogRecords.Select((l) => new LogRecordModel() { LogRecord = l, TimeZoneOffsetInMinutes = 0 }).ToList();
                    if (cSPI.cSPILog.LogIsActive)
                    {
                        // Insert debug info into main log file
                        foreach (LogRecordModel lr in list) { cSPI.cSPILog.InsertMsg(lr.ToString(), true); }
                    }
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
            // The catch block absorbs exceptions, so these lines also run after a failure. The
            // decrement therefore happens and the caller receives an empty list.
            AsyncManager.Parameters["JobLogResult"] = list;
            AsyncManager.OutstandingOperations.Decrement();
        }


        /// <summary>
        /// Sends a command to the given status service and reads its ExData message. Any exception
        /// is recorded and swallowed, so the caller never sees a failure.
        /// </summary>
        private void SendAsyncCommand(ComServiceItem StatusServer, CommandRequest Command)
        {
            int lDebugToken = 0;
            try
            {
                lDebugToken = cSPI.SPIEnter(ModuleName + ".SendAsyncCommand", SPIBase.EnterExitTraceLevels.Debug);
                StatusServer.StatusSendCommand(Command);
                String ExData = Command.ExData.Message; 
                return;
            }
            catch (Exception e)
            {
                SPI_AssertErrAttach(e);
                return;
            }
            finally
            {
                cSPI.SPIExit(lDebugToken);
            }
        }


    }
}
