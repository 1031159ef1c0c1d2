/*
 * Shows the alerts recorded for one job and lets the user retry or resolve selected alerts. On the
 * first request, Page_Load reads DBGuid, JobId and Scheduler from the query string or route data,
 * keeps them in ViewState, sets a default date range and looks up the job name. When the grid
 * needs rows, gridAlerts_NeedDataSource checks the date range and runs GetGridData on a task while
 * the request thread waits on a ManualResetEvent. GetGridData sends an alert query command to the
 * service found by scheduler name and binds the reply. The action button gathers checked rows into
 * id lists, runs PerformActions the same way, then rebinds the grid and shows the message
 * PerformActions left in m_ActionCompletionMessage. Each handler and worker wraps its work in
 * SPIEnter/SPIExit tracing, and most failures end up as text in WebErrorMessage.
 */
using SPIBase = LandaRia.SPIBase;
using SPIException = LandaRia.SPIException;

using SPICmd = SPIFileIOShared.CommandRequest;
using SPIMFTEnums = SPIStdEnumLib.MFTEnums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using StatusWebWebsite.Models;
using StatusWebWebsite.Controls;
using System.Security.Principal;

namespace StatusWebWebsite.Views.Alerts
{
    public partial class ViewAlerts : System.Web.UI.Page
    {
        /// <summary>
        /// Kept in ViewState because Page_Load returns early on postbacks, so later requests rely
        /// on the stored value; reads Guid.Empty when it was never set.
        /// </summary>
        protected Guid DBGuid
        {
            get { return GetPropertyValue<Guid>("DBGuid", Guid.Empty); }
            set { ViewState["DBGuid"] = value; }
        }
        /// <summary>
        /// A non-empty value sends every command to MFTHubServiceSet; Guid.Empty sends them to
        /// SureSyncServiceSet instead.
        /// </summary>
        protected Guid RuleSetId
        {
            get { return GetPropertyValue<Guid>("RuleSetId", Guid.Empty); }
            set { ViewState["RuleSetId"] = value; }
        }
        /// <summary>
        /// Zero when JobId was a Guid, was not numeric, or was negative; GetGridData treats zero as
        /// "match by relation id".
        /// </summary>
        protected int ScheduleId
        {
            get { return GetPropertyValue<int>("ScheduleId", 0); }
            set { ViewState["ScheduleId"] = value; }
        }
        /// <summary>
        /// Holds the negated JobId when JobId is negative, so JobId "-42" gives RelationId 42 and
        /// ScheduleId 0.
        /// </summary>
        protected int RelationId
        {
            get { return GetPropertyValue<int>("RelationId", 0); }
            set { ViewState["RelationId"] = value; }
        }
        /// <summary>
        /// Computer name used to find the service that every command is sent to.
        /// </summary>
        protected string Scheduler
        {
            get { return GetPropertyValue<string>("Scheduler", ""); }
            set { ViewState["Scheduler"] = value; }
        }
        /// <summary>
        /// Returns nullValue when the key is absent; a stored value of another type makes the cast
        /// throw InvalidCastException.
        /// </summary>
        public V GetPropertyValue<V>(string propertyName, V nullValue)
        {
            return this.ViewState[propertyName] == null ? nullValue : (V)ViewState[propertyName];
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            int iTrk = 0;
            try
            {
                iTrk = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".Page_Load", SPIBase.EnterExitTraceLevels.Detail);
                // ViewState values and picker selections survive postbacks, so parsing and
                // defaults only run on the first request.
                if (IsPostBack)
                    return;

                SessionData SPISession = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);
                if (string.IsNullOrEmpty(SPISession.IdentityName))
                {
                    // Response.Redirect(string) ends the response by throwing
                    // ThreadAbortException; the empty catch below absorbs it, so it is not shown
                    // as an error and the rest of Page_Load does not run.
                    Response.Redirect(ResolveClientUrl(@"~/Account/Login")); // Not logged in so this gets us closer to the outcome we want
                }
                string qid = Request.QueryString["DBGuid"];
                Guid gidDBGuid = Guid.Empty;
                // TryParse leaves Guid.Empty when parsing fails, which is what triggers the
                // route-data fallback below.
                Guid.TryParse(qid, out gidDBGuid);
                if (gidDBGuid == Guid.Empty)
                {
                    qid = SPIBaseSource.cSPI.SPI_StringFromObj(this.Page.RouteData.Values["DBGuid"]);
                    Guid.TryParse(qid, out gidDBGuid);
                }
                DBGuid = gidDBGuid;

                Guid gidRuleSetId = Guid.Empty;
                // JobId can name either a rule set (a Guid) or a schedule or relation (an
                // integer), and the parse below decides which.
                qid = Request.QueryString["JobId"];
                if (String.IsNullOrEmpty(qid))
                {
                    qid = SPIBaseSource.cSPI.SPI_StringFromObj(this.Page.RouteData.Values["JobId"]);
                }
                if (Guid.TryParse(qid, out gidRuleSetId))
                    RuleSetId = gidRuleSetId;
                else
                {
                    int nScheduleID = 0;
                    int nRelationId = 0;
                    // A non-numeric or missing JobId parses to 0, leaving both ScheduleId and
                    // RelationId at 0.
                    int.TryParse(qid, out nScheduleID);

                    // A negative number marks a relation id: "-7" becomes RelationId 7 with
                    // ScheduleId 0; a positive number stays a ScheduleId with RelationId 0.
                    if (nScheduleID < 0)
                    {
                        nRelationId = -nScheduleID;
                        nScheduleID = 0;
                    }
                    ScheduleId = nScheduleID;
                    RelationId = nRelationId;
                }
                string qScheduler = Request.QueryString["Scheduler"];
                if (String.IsNullOrEmpty(qScheduler))
                {
                    qScheduler = SPIBaseSource.cSPI.SPI_StringFromObj(this.Page.RouteData.Values["Scheduler"]);
                }
                Scheduler = qScheduler;
                // The message is only formatted when logging is active; {1:n0} prints the ids with
                // group separators.
                if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
                    SPIBaseSource.cSPI.cSPILog.InsertMsg(String.Format("Scheduler={0}, ScheduleId={1:n0}, RelationId={2:n0}, RuleSetId={3}, DBGuid={4}", qScheduler, ScheduleId, RelationId, gidRuleSetId, gidDBGuid), true, true);

                // Default low bound is the first day of the current UTC month moved back three
                // months, so any day in May gives 1 February at midnight.
                timeLow.SelectedDate = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-3);
                // The high bound starts at DBDateSafeMax, the largest value
                // gridAlerts_NeedDataSource accepts.
                timeHigh.SelectedDate = SPIBase.DBDateSafeMax;

                // The lookup uses the parsed Guids and ScheduleId. An empty Guid or a zero id is
                // passed through as-is.
                var modelJob = StatusWebWebsite.Hubs.JobStatusHub.FindJobModelForJob(gidDBGuid, ScheduleId, gidRuleSetId);
                if (modelJob == null)
                {
                    // The same not-found text goes into both labels so the server line does not
                    // show a stale or empty value.
                    lblJobName.Text = "Job was not found. ";
                    lblServer.Text = lblJobName.Text;
                }
                else
                {
                    // Literal controls emit their text without encoding by default, so both values
                    // from the job model and the query string are HTML-encoded here.
                    lblJobName.Text = HttpUtility.HtmlEncode(modelJob.BoundItem.ScheduleName);
                    lblServer.Text = String.Format("Reported from {0}", HttpUtility.HtmlEncode(qScheduler));
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iTrk);
            }
        }
        protected void btnRefresh_Click(object sender, System.EventArgs e)
        {
            int iTrk = 0;
            try
            {
                iTrk = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".btnRefresh_Click", SPIBase.EnterExitTraceLevels.Detail);
                // Rebind makes the grid raise NeedDataSource again, which reloads alerts using the
                // current filter checkboxes and pickers.
                gridAlerts.Rebind();
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iTrk);
            }
        }
        protected void btnPerformActions_Click(object sender, System.EventArgs e)
        {
            string RetryIdList;
            string ResolveIdList;
            SessionData SPISession;
            int iTrk = 0;
            try
            {
                iTrk = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".btnPerformActions_Click", SPIBase.EnterExitTraceLevels.Detail);
                SPISession = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);
                RetryIdList = "";
                ResolveIdList = "";
                // Walks the rows of the grid's master table, pairing each row's checkboxes with
                // its data keys.
                foreach (GridDataItem item in gridAlerts.MasterTableView.Items)
                {
                    // DataKeyValues is indexed by ItemIndex; the casts require AlertId (int) and
                    // MFTAlertId (Guid) among the grid's data key names.
                    int nAlertID = (int)gridAlerts.MasterTableView.DataKeyValues[item.ItemIndex]["AlertId"];
                    Guid gidAlertKey = (Guid)gridAlerts.MasterTableView.DataKeyValues[item.ItemIndex]["MFTAlertId"];

                    CheckBox chkRetry = (CheckBox)item.FindControl("chkRetry");
                    CheckBox chkResolved = (CheckBox)item.FindControl("chkResolved");
                    // Because of the else-if, a row with both boxes checked goes only into the
                    // retry list.
                    if (chkRetry.Checked)
                    {
                        if (!String.IsNullOrEmpty(RetryIdList))
                            RetryIdList += ",";
                        // The Guid key is preferred and the integer id is used only when the Guid
                        // is empty, so one list can mix formats, such as a Guid followed by ",17".
                        if (gidAlertKey != Guid.Empty)
                        {
                            RetryIdList += gidAlertKey.ToString();
                        }
                        else
                        {
                            RetryIdList += nAlertID.ToString();
                        }
                    }
                    else if (chkResolved.Checked)
                    {
                        if (!String.IsNullOrEmpty(ResolveIdList))
                            ResolveIdList += ",";
                        if (gidAlertKey != Guid.Empty)
                        {
                            ResolveIdList += gidAlertKey.ToString();
                        }
                        else
                        {
                            ResolveIdList += nAlertID.ToString();
                        }
                    }
                }
                // The concatenation is empty only when both lists are empty, i.e. no row had
                // either box checked.
                if (String.IsNullOrEmpty(RetryIdList + ResolveIdList))
                {
                    WebErrorMessage.Text = "No items have been marks with actions. ";
                    return;
                }
                // The request thread blocks here until PerformActions calls Set in its finally
                // block; the using disposes the event only after that wait returns.
                using (ManualResetEvent ReqWait = new ManualResetEvent(false))
                {
                    Task.Factory.StartNew(() =>
                    {
                        PerformActions(ReqWait, RetryIdList, ResolveIdList, SPISession);
                    });
                    ReqWait.WaitOne();
                }
                // Rebinding reloads the alerts so rows changed by the commands show their new
                // state.
                gridAlerts.Rebind();
                // Reads the message the worker copied before signalling, which includes replies,
                // failures or the exception text.
                WebErrorMessage.Text = m_ActionCompletionMessage;
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iTrk);
            }
        }
        /// <summary>
        /// Sends at most two commands, retry then resolve, each only when its id list is non-empty.
        /// StatusSendCommand fills in the command object it is given: ExData is set on failure,
        /// otherwise CommandText may hold a reply message. Each message is appended to
        /// WebErrorMessage on a new line, and the combined text is handed back through
        /// m_ActionCompletionMessage.
        /// </summary>
        private void PerformActions(ManualResetEvent ReqWait, string RetryIdList, string ResolveIdList, SessionData SPISession)
        {
            int iTrk = 0;
            try
            {
                iTrk = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".PerformActions", SPIBase.EnterExitTraceLevels.Detail);

                int nFolders = 0;
                int nAlerts = 0;

                /* Do Retry first */
                if (!String.IsNullOrEmpty(RetryIdList))
                {
                    // CommandText carries the comma-separated id list; RelationId is sent as 0
                    // here, unlike the query in GetGridData.
                    SPICmd CmdRetryReq = new SPICmd()
                    { // Retry Alerts
                        CommandText = RetryIdList,
                        CommandType = SPICmd.CommandTypes.SPICommand_StatusRetryAlertsRequest,
                        DBGuid = DBGuid,
                        Flags = SPICmd.CommandFlags.None,
                        FolderId = 0,
                        JobId = RuleSetId,
                        JobKey = Guid.Empty,
                        ScheduleId = ScheduleId,
                        PermissionsGranted = 0,
                        RelationId = 0,
                        RequestorGroups = String.Join(",", SPISession.GroupsForUser),
                    };
                    SPIComServiceSetLib.ComServiceItem SureSyncService;
                    // The same choice GetGridData makes: an empty RuleSetId selects the SureSync
                    // set, otherwise the MFT hub set.
                    if (RuleSetId == Guid.Empty)
                    {
                        SureSyncService = AgentAccess.SureSyncServiceSet.FindServiceByComputerName(Scheduler);
                    }
                    else
                    {
                        SureSyncService = AgentAccess.MFTHubServiceSet.FindServiceByComputerName(Scheduler);
                    }
                    // A missing service throws; the catch below then replaces any text already
                    // gathered with the exception message.
                    if (SureSyncService == null)
                        throw new ApplicationException(String.Format("Scheduler={0} was not found. ", Scheduler));
                    SureSyncService.StatusSendCommand(CmdRetryReq);
                    // A non-null ExData means the command failed; the message names the schedule
                    // id or the rule set depending on which kind of job this is.
                    if (CmdRetryReq.ExData != null)
                    {
                        if (!String.IsNullOrEmpty(WebErrorMessage.Text))
                            WebErrorMessage.Text += Environment.NewLine;
                        if (RuleSetId == Guid.Empty)
                        {
                            WebErrorMessage.Text += 
                                String.Format("The attempt to retry for alerts on '{0}' failed. ", 
                                    ScheduleId) + 
                                Environment.NewLine + CmdRetryReq.ExData.Message;
                        }
                        else
                        {
                            WebErrorMessage.Text += 
                                String.Format("The attempt to retry for alerts on RuleSetId {0} failed. ",
                                    RuleSetId) + 
                                Environment.NewLine + CmdRetryReq.ExData.Message;
                        }
                    }
                    else if (!String.IsNullOrEmpty(CmdRetryReq.CommandText))
                    {
                        if (!String.IsNullOrEmpty(WebErrorMessage.Text))
                            WebErrorMessage.Text += Environment.NewLine;
                        WebErrorMessage.Text += CmdRetryReq.CommandText;
                        nFolders += CmdRetryReq.FolderId;
                        nAlerts += CmdRetryReq.FolderId;
                    }
                }
                /* Second, do Resolve so that a job with a former resolved alert that is still in the state will deal with a final resolved alert after a success retry */
                if (!String.IsNullOrEmpty(ResolveIdList))
                {
                    // Built like the retry command, but with the resolve command type and the
                    // resolve id list.
                    SPICmd CmdResolveReq = new SPICmd()
                    { // Resolve Alerts
                        CommandText = ResolveIdList,
                        CommandType = SPICmd.CommandTypes.SPICommand_StatusResolveAlertsRequest,
                        DBGuid = DBGuid,
                        Flags = SPICmd.CommandFlags.None,
                        FolderId = 0,
                        JobId = RuleSetId,
                        JobKey = Guid.Empty,
                        ScheduleId = ScheduleId,
                        PermissionsGranted = 0,
                        RelationId = 0,
                        RequestorGroups = String.Join(",", SPISession.GroupsForUser),
                    };
                    SPIComServiceSetLib.ComServiceItem SureSyncService;
                    if (RuleSetId == Guid.Empty)
                    {
                        SureSyncService = AgentAccess.SureSyncServiceSet.FindServiceByComputerName(Scheduler);
                    }
                    else
                    {
                        SureSyncService = AgentAccess.MFTHubServiceSet.FindServiceByComputerName(Scheduler);
                    }
                    if (SureSyncService == null)
                        throw new ApplicationException(String.Format("Scheduler={0} was not found. ", Scheduler));
                    SureSyncService.StatusSendCommand(CmdResolveReq);
                    // A failure here names the scheduler rather than the job.
                    if (CmdResolveReq.ExData != null)
                    {
                        if (!String.IsNullOrEmpty(WebErrorMessage.Text))
                            WebErrorMessage.Text += Environment.NewLine;
                        WebErrorMessage.Text += String.Format("The attempt to retry alerts on Scheduler={0} failed. ", Scheduler) 
                            + Environment.NewLine + CmdResolveReq.ExData.Message;
                    }
                    else if (!String.IsNullOrEmpty(CmdResolveReq.CommandText))
                    {
                        if (!String.IsNullOrEmpty(WebErrorMessage.Text))
                            WebErrorMessage.Text += Environment.NewLine;
                        WebErrorMessage.Text += CmdResolveReq.CommandText;
                        nAlerts += CmdResolveReq.FolderId;
                    }
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
                // Overwrites everything gathered so far, with the exception text HTML-encoded.
                WebErrorMessage.Text = "An unexpected error occurred. " + HttpUtility.HtmlEncode(SPIException.SPI_ExceptionMessage(ex));
            }
            finally
            {
                // Copied before Set so the waiting request thread reads the final text when it
                // resumes.
                m_ActionCompletionMessage = WebErrorMessage.Text;
                SPIBaseSource.cSPI.SPIExit(iTrk);
                // Set is last and sits in finally, so the waiting thread is released even after an
                // exception.
                ReqWait.Set();
            }
        }
        /// <summary>
        /// With "only last execution" checked, the pickers are ignored and the full DBDateZero to
        /// DBDateSafeMax range is used. An early return on bad input leaves DataSource unassigned
        /// for this bind.
        /// </summary>
        protected void gridAlerts_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            DateTime LowTime;
            DateTime HighTime;
            int iTrk = 0;
            try
            {
                iTrk = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".gridAlerts_NeedDataSource", SPIBase.EnterExitTraceLevels.Detail);

                LowTime = SPIBase.DBDateZero;
                HighTime = SPIBase.DBDateSafeMax;

                if (!chkOnlyLastExec.Checked)
                {
                    // An unset picker or a value below DBDateZero is rejected before any query is
                    // sent.
                    if (!timeLow.SelectedDate.HasValue || timeLow.SelectedDate.Value < LowTime)
                    {
                        WebErrorMessage.Text = "The Low Date/Time value must be set to a valid value. ";
                        return;
                    }
                    if (!timeHigh.SelectedDate.HasValue || timeHigh.SelectedDate.Value > HighTime)
                    {
                        WebErrorMessage.Text = "The High Date/Time value must be set to a valid value. ";
                        return;
                    }

                    LowTime = timeLow.SelectedDate.Value;
                    HighTime = timeHigh.SelectedDate.Value;
                }
                // Can only fail when picker values are used, e.g. low 1 March with high 1
                // February.
                if (HighTime < LowTime)
                {
                    WebErrorMessage.Text = "The High Date/Time value must be greater than the Low Date/Time value. ";
                    return;
                }
                // Same blocking handoff as the action button: GetGridData assigns the grid's
                // DataSource on the task and then calls Set.
                using (ManualResetEvent ReqWait = new ManualResetEvent(false))
                {
                    Task.Factory.StartNew(() =>
                    {
                        GetGridData(ReqWait, LowTime, HighTime);
                    });
                    ReqWait.WaitOne();
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iTrk);
            }
        }

        /// <summary>
        /// Written by PerformActions on the worker task and read by btnPerformActions_Click after
        /// the wait; page instances are created per request, so the value does not carry over
        /// between requests.
        /// </summary>
        private string m_ActionCompletionMessage = "";
        private void GetGridData(ManualResetEvent ReqWait, DateTime LowTime, DateTime HighTime)
        {
            int iTrk = 0;
            try
            {
                iTrk = SPIBaseSource.cSPI.SPIEnter(ModuleName + ".GetGridData", SPIBase.EnterExitTraceLevels.Detail);
                // int.MinValue marks "no offset cookie"; a cookie that fails to parse leaves 0
                // instead, which shifts nothing.
                int ZoneOffsetInMinutes = int.MinValue;
                if (Request.Cookies["ZoneOffsetMinutes"] != null)
                {
                    int.TryParse(Request.Cookies["ZoneOffsetMinutes"].Value, out ZoneOffsetInMinutes);
                }
                // Bounds are shifted by subtracting the cookie offset: with 120, a low bound of
                // 10:00 becomes 08:00. The DBDateZero sentinel is left as is so it is not moved
                // out of range.
                if (LowTime != SPIBase.DBDateZero && ZoneOffsetInMinutes != int.MinValue)
                    LowTime = LowTime.AddMinutes(-ZoneOffsetInMinutes);
                // DBDateSafeMax is likewise left unshifted; any earlier high bound gets the same
                // shift as the low bound.
                if (HighTime < SPIBase.DBDateSafeMax && ZoneOffsetInMinutes != int.MinValue)
                    HighTime = HighTime.AddMinutes(-ZoneOffsetInMinutes);

                // The query is limited to the alert types listed and always carries
                // SpecificRuleSetId; the flags below add options from the checkboxes.
                SPIFileIOShared.StatusAlertQuery AlertQuery = new SPIFileIOShared.StatusAlertQuery()
                {
                    LowEventTime = LowTime,
                    HighEventTime = HighTime,
                    Flags = SPIFileIOShared.StatusAlertQuery.StatusAlertQuery_Flags.SpecificRuleSetId,
                    AlertTypes = new List<SPIMFTEnums.AlertFilter_FilterTypes>()
                    {
                        SPIMFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterType_General,
                        SPIMFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterType_FileSize,
                        SPIMFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterType_Overwrite,
                        SPIMFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterType_FileCountDirect,
                        SPIMFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterType_FileCountCumulative,
                        SPIMFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterType_CompareAlert,
                        SPIMFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterType_Volume,
                        SPIMFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterType_CryptoError,
                    },
                };
                if (chkOnlyLastExec.Checked)
                    AlertQuery.Flags |= SPIFileIOShared.StatusAlertQuery.StatusAlertQuery_Flags.OnlyLastExecutionId;
                if (chkIncludeResolved.Checked)
                    AlertQuery.Flags |= SPIFileIOShared.StatusAlertQuery.StatusAlertQuery_Flags.IncludeResolved;
                // A zero ScheduleId (a rule-set or relation job) asks the service to match on
                // RelationId instead.
                if (ScheduleId == 0)
                    AlertQuery.Flags |= SPIFileIOShared.StatusAlertQuery.StatusAlertQuery_Flags.MatchRelationId_NotScheduleId;

                // RequestorGroups is empty here, unlike the action commands, which send the user's
                // groups.
                SPICmd Cmd = new SPICmd()
                {
                    CommandType = SPICmd.CommandTypes.SPICommand_StatusAlertQueryRequest,
                    DBGuid = DBGuid,
                    Flags = SPICmd.CommandFlags.None,
                    FolderId = 0,
                    JobId = RuleSetId,
                    JobKey = Guid.Empty,
                    ScheduleId = ScheduleId,
                    PermissionsGranted = 0,
                    RelationId = RelationId,
                    RequestorGroups = "",
                    StatusAlertQuery = AlertQuery,
                };
                SPIComServiceSetLib.ComServiceItem SureSyncService;
                if (RuleSetId == Guid.Empty)
                {
                    SureSyncService = AgentAccess.SureSyncServiceSet.FindServiceByComputerName(Scheduler);
                }
                else
                {
                    SureSyncService = AgentAccess.MFTHubServiceSet.FindServiceByComputerName(Scheduler);
                }
                if (SureSyncService == null)
                    throw new ApplicationException(String.Format("Scheduler={0} was not found. ", Scheduler));
                SureSyncService.StatusSendCommand(Cmd);
                // A failure message is shown, but alerts returned with it are still bound below.
                if (Cmd.ExData != null)
                {
                    WebErrorMessage.Text = Cmd.ExData.Message;
                }
                // A null list still binds an empty list, so the grid renders with no rows rather
                // than keeping old ones.
                if (Cmd.StatusAlerts != null)
                {
                    // Each row wraps the raw alert, copies its resolved flag into both IsResolved
                    // and IsResolvedOriginal, and keeps the cookie offset, which is int.MinValue
                    // when there was none.
                    var AlertModelItems = Cmd.StatusAlerts.Select(a =>
                        {
                            return new AlertModel()
                            {
                                StatusAlert = a,
                                IsResolved = a.IsResolved,
                                IsResolvedOriginal = a.IsResolved,
                                TimeZoneOffsetInMinutes = ZoneOffsetInMinutes,
                            };
                        }).ToList();

                    // Assigning DataSource during NeedDataSource is how the RadGrid receives its
                    // rows; it binds after the handler's wait returns.
                    gridAlerts.DataSource = AlertModelItems;
                }
                else
                {
                    gridAlerts.DataSource = new List<AlertModel>();
                    WebErrorMessage.Text = "No Alerts matched your search criteria. ";
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
                WebErrorMessage.Text = "An unexpected error occurred. " + HttpUtility.HtmlEncode(SPIException.SPI_ExceptionMessage(ex));
            }
            finally
            {
                SPIBaseSource.cSPI.SPIExit(iTrk);
                // Released in finally so gridAlerts_NeedDataSource never waits forever, even when
                // the query throws.
                ReqWait.Set();
            }
        }

        /// <summary>
        /// Prefixes the trace names passed to SPIEnter in every method.
        /// </summary>
        private static string ModuleName = "ViewAlerts";
    }
}
