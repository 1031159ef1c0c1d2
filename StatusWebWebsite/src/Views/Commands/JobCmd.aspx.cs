/*
 * Renders and runs a confirmation dialog for one command (Enable, Disable, Start or Stop) on a job
 * or group whose state JobStatusHub holds. On the first request, Page_Load reads the database id,
 * the job or schedule id, the command name and the group flag from the query string or route data.
 * It stores them in view state, validates them, looks up the model and fills a radio list with the
 * actions that fit the model's kind. On postback, btnExecute_Click reads the same ids back from
 * view state, looks the model up again, turns the chosen radio value into a CommandRequest, picks
 * the service that receives it, sends it and, on success, closes the dialog through a client
 * script. Errors are shown in WebErrorMessage, and each handler brackets its work with trace enter
 * and exit calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

using static SPIBaseSource;
using SPIFileIOShared;
using SPIComServiceSetLib;
using LandaRia;
using SPIStdEnumLib;
using SPIStdBaseWLib;

using StatusWebWebsite.Hubs;
using StatusWebWebsite.Models;

namespace StatusWebWebsite.Views.Commands
{
    public partial class JobCmd : System.Web.UI.Page
    {
        /// <summary>
        /// Prefix for the routine names passed to SPIEnter, so trace entries read as
        /// "JobCmd.Page_Load" and so on.
        /// </summary>
        private string ModuleName = "JobCmd";

        /// <summary>
        /// The id properties below are set only on the first request, so they are kept in view
        /// state to survive until btnExecute_Click runs on the postback. A value that was never
        /// stored reads back as the given default.
        /// </summary>
        protected Guid DBGuid
        {
            get { return GetPropertyValue<Guid>("DBGuid", Guid.Empty); }
            set { ViewState["DBGuid"] = value; }
        }
        /// <summary>
        /// Guid id of the job or group. It stays Guid.Empty when the Id parameter is not a Guid,
        /// and then ScheduleId carries the target instead.
        /// </summary>
        protected Guid RuleSetId
        {
            get { return GetPropertyValue<Guid>("RuleSetId", Guid.Empty); }
            set { ViewState["RuleSetId"] = value; }
        }
        /// <summary>
        /// Numeric id used when Id is not a Guid. A negative value is split in btnExecute_Click
        /// into ScheduleId 0 and a positive RelationId.
        /// </summary>
        protected Int32 ScheduleId
        {
            get { return GetPropertyValue<Int32>("ScheduleId", 0); }
            set { ViewState["ScheduleId"] = value; }
        }

        /// <summary>
        /// Name of the command the dialog was opened for. Page_Load only accepts "Enable",
        /// "Disable", "Start" and "Stop".
        /// </summary>
        protected String CommandName
        {
            get { return GetPropertyValue<String>("CommandName", ""); }
            set { ViewState["CommandName"] = value; }
        }

        /// <summary>
        /// True only when the query string has O=1. It selects the group lookup instead of the job
        /// lookup and changes which radio options are offered.
        /// </summary>
        protected Boolean IsGroup
        {
            get { return GetPropertyValue<Boolean>("IsGroup", false); }
            set { ViewState["IsGroup"] = value; }
        }

        /// <summary>
        /// Returns nullValue when the key is absent; otherwise it casts the stored object to V, so
        /// the default passed in must match the type the setter stores.
        /// </summary>
        public V GetPropertyValue<V>(string propertyName, V nullValue)
        {
            if (ViewState[propertyName] == null)
                return nullValue;
            else
                return (V)ViewState[propertyName];
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {
            int TraceIn = 0;

            try
            {
                // The token from SPIEnter is released in finally, so every entry has a
                // matching exit, including on early returns.
                TraceIn = cSPI.SPIEnter(ModuleName + ".Page_Load", SPIBase.EnterExitTraceLevels.Routines);

                // Parameters are read and the option lists are built only on the first request; on
                // postback the controls and view state already carry them.
                if (!IsPostBack)
                {
                    // With no identity name, Response.Redirect ends the response by throwing
                    // ThreadAbortException, and the catch below swallows it, so the rest of this
                    // block does not run.
                    SessionData CurrA = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);

                    if (String.IsNullOrEmpty(CurrA.IdentityName))
                    {
                        Response.Redirect(ResolveClientUrl("~/Account/Login"));
                    }

                    string ParamStr = Request.QueryString["DBGuid"];
                    Guid DBGuidValue = Guid.Empty;
                    // TryParse leaves Guid.Empty in the out value when the query string value is
                    // missing or not a Guid, which sends control to the route data fallback.
                    Guid.TryParse(ParamStr, out DBGuidValue);

                    if (DBGuidValue == Guid.Empty)
                    {
                        ParamStr = cSPI.SPI_StringFromObj(Page.RouteData.Values["DBGuid"]);
                        Guid.TryParse(ParamStr, out DBGuidValue);
                    }

                    DBGuid = DBGuidValue;

                    ParamStr = Request.QueryString["Id"];
                    Guid RuleSetIdValue = Guid.Empty;
                    Guid.TryParse(ParamStr, out RuleSetIdValue);

                    // The Id parameter is tried first from the query string, then from route data,
                    // as a Guid.
                    if (RuleSetIdValue == Guid.Empty)
                    {
                        ParamStr = cSPI.SPI_StringFromObj(Page.RouteData.Values["Id"]);
                        Guid.TryParse(ParamStr, out RuleSetIdValue);

                        // At this point ParamStr holds the route value, so only the route Id is
                        // tried as an integer; if that also fails, TryParse yields 0 and
                        // ScheduleId stays 0.
                        if (RuleSetIdValue == Guid.Empty)
                        {
                            // try to convert to an Int32 for Scheduler verstion of data
                            Int32 ScheduleIdValue = 0;
                            Int32.TryParse(ParamStr, out ScheduleIdValue);
                            ScheduleId = ScheduleIdValue;
                        }
                    }

                    RuleSetId = RuleSetIdValue;
                    CommandName = Request.QueryString["CommandName"];

                    if (String.IsNullOrEmpty(CommandName))
                    {
                        CommandName = cSPI.SPI_StringFromObj(Page.RouteData.Values["CommandName"]);
                    }

                    // Only the query string value O=1 marks a group. Any other value, or no value,
                    // means a single job.
                    IsGroup = false;
                    String IsGroupStr = cSPI.SPI_StringFromObj(Request.QueryString["O"]);

                    if (IsGroupStr == "1")
                        IsGroup = true;

                    // In group mode ScheduleId is logged under the label GroupId; the values are
                    // the same ones stored above.
                    if (cSPI.cSPILog.LogIsActive)
                    {
                        if (IsGroup)
                        { 
                            cSPI.cSPILog.InsertMsg(String.Format("CommandName={0}, GroupId={1:n0}, GroupIdGuid={2}, DBGuid={3}", CommandName, ScheduleId, RuleSetIdValue, DBGuidValue), true, true);
                        }
                        else
                        {
                            cSPI.cSPILog.InsertMsg(String.Format("CommandName={0}, ScheduleId={1:n0}, RuleSetId={2}, DBGuid={3}", CommandName, ScheduleId, RuleSetIdValue, DBGuidValue), true, true);
                        }
                    }

                    // Checks run in this order and stop at the first failure, so only one message
                    // is shown: database, then target (either a Guid or a non-zero ScheduleId),
                    // then command.
                    if (DBGuidValue == Guid.Empty)
                    {
                        WebErrorMessage.Text = "The database was not identified. ";
                        return;
                    }

                    if (RuleSetIdValue == Guid.Empty && ScheduleId == 0)
                    {
                        WebErrorMessage.Text = "Job or group was not identified. ";
                        return;
                    }

                    if (String.IsNullOrEmpty(CommandName))
                    {
                        WebErrorMessage.Text = "Command was not specified. ";
                        return;
                    }

                    // The group and job lookups take the same three ids; IsGroup decides which
                    // finder is called and which not-found message is shown.
                    JobStatusItemModel CurrModel = null;

                    if (IsGroup)
                    {
                        CurrModel = JobStatusHub.FindJobModelForGroup(DBGuid, ScheduleId, RuleSetId);

                        if (CurrModel == null)
                        {
                            WebErrorMessage.Text = "Group was not found. ";
                            return;
                        }
                    }
                    else
                    { 
                        CurrModel = JobStatusHub.FindJobModelForJob(DBGuid, ScheduleId, RuleSetId);

                        if (CurrModel == null)
                        {
                            WebErrorMessage.Text = "Job was not found. ";
                            return;
                        }
                    }

                    // The model's name comes HTML-encoded, and the Literal renders it as it
                    // stands.
                    lblJobName.Text = String.Format("<h4>{0}</h4>", CurrModel.ScheduleName);

                    // Each option's Value here must match a case in the switch in
                    // btnExecute_Click, which turns the selected value into a command type; an
                    // unmatched value ends there with "Command was not recognized."
                    switch (CommandName)
                    {
                        case "Enable":
                            // Enable and Disable are offered only for models flagged IsMFT; any
                            // other model gets an error and an empty option list.
                            if (CurrModel.IsMFT == false)
                            {
                                WebErrorMessage.Text = "Enable is not an option for SureSync jobs. ";
                                return;
                            }

                            // A group gets only the full enable option; the NoActions variant is
                            // offered for single jobs only.
                            if (IsGroup == true)
                            { 
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() { Text = "Enable all processing for this Group", Value = "Enable", ToolTip = "" });
                            }
                            else
                            { 
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() { Text = "Enable all processing for this Job", Value = "Enable", ToolTip = "" });
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() { Text = "Enable this Job, but block actions", Value = "NoActions", ToolTip = "Scans and Journal Events will be processed to update file states and queue actions. " });
                            }

                            break;

                        case "Disable":
                            if (CurrModel.IsMFT == false)
                            {
                                WebErrorMessage.Text = "Disable is not an option for SureSync jobs. ";
                                return;
                            }

                            // For a single job the NoActions option is listed first, before the
                            // full disable option; a group gets only the disable option.
                            if (IsGroup == false)
                            { 
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() { Text = "Block actions, but keep this Job enabled", Value = "NoActions", ToolTip = "Scans and Journal Events will be processed to update file states and queue actions. " });
                            }

                            if (IsGroup == true)
                            { 
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() { Text = "Disable all processing for this Group", Value = "Disable", ToolTip = "" });
                            }
                            else
                            { 
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() { Text = "Disable all processing for this Job", Value = "Disable", ToolTip = "" });
                            }

                            break;

                        case "Start":
                            // When a start comment is required, the prompt panel is shown so
                            // txtPrompt can collect the reply that btnExecute_Click checks for.
                            if (CurrModel.PromptForStartComment == true)
                            {
                                String PromptText = CurrModel.PromptForStartMessage;

                                // The phrase checks are case-sensitive. If the configured message
                                // already says a value is required, it is shown as is; otherwise
                                // the sentence below is added. For example, "Enter a reason."
                                // becomes "Enter a reason. A value is required to start the job."
                                // once trimmed.
                                if (PromptText.Contains("no value is entered") == false &&
                                    PromptText.Contains("value is required") == false &&
                                    PromptText.Contains("will not start") == false)
                                {
                                    PromptText += " A value is required to start the job. ";
                                }

                                lblPrompt.Text = PromptText.Trim();
                                panelPrompt.Visible = true;
                            }

                            // The branches are tested in order, and only the first match adds
                            // options: IsMFT, then IsSQLProtect (three backup kinds), then
                            // IsSchedule, then Monitor, then a plain job.
                            if (CurrModel.IsMFT == true)
                            {
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Start the Schedule Now", Value = "Start", 
                                    ToolTip = "Force starting the schedule now that is associated with this Job. " });
                            }
                            else if (CurrModel.IsSQLProtect == true)
                            {
                                // The three SQL values all become StartJob later; they differ only
                                // in the backup type that btnExecute_Click passes with the /B
                                // switch.
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Start a Full Backup of this SQL Protect Job", Value = "StartSQLFull", ToolTip = "" });
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Start a Differential Backup of this SQL Protect Job", Value = "StartSQLDiff", ToolTip = "" });
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Start a Log Backup of this SQL Protect Job", Value = "StartSQLLog", ToolTip = "" });
                            }
                            else if (CurrModel.IsSchedule == true)
                            {
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Start the Schedule Now", Value = "Start", 
                                    ToolTip = "Force starting the schedule now that is associated with this Job. " });
                            }
                            else if (CurrModel.JobType == SPIEnums.SyncObjectTypes.Monitor)
                            {
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Start the Monitor Now", Value = "Start", ToolTip = "" });
                            }
                            else
                            {
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Start the Job Now", Value = "Start", ToolTip = "" });
                            }

                            break;

                        case "Stop":
                            if (CurrModel.PromptForStopComment == true)
                            {
                                String PromptText = CurrModel.PromptForStopMessage;

                                if (PromptText.Contains("no value is entered") == false &&
                                    PromptText.Contains("value is required") == false &&
                                    PromptText.Contains("will not be stopped") == false)
                                {
                                    PromptText += " A value is required to stop the job. ";
                                }

                                lblPrompt.Text = PromptText.Trim();
                                panelPrompt.Visible = true;
                            }

                            if (CurrModel.IsMFT == true)
                            {
                                // Skipping a step is offered only while steps remain after the
                                // current one. With NumSteps 3, StepNum 2 shows the option;
                                // StepNum 3 does not.
                                if (CurrModel.BoundItem.NumSteps > 1 && 
                                    CurrModel.BoundItem.StepNum < CurrModel.BoundItem.NumSteps)
                                {
                                    radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                        Text = "Stop and skip processing the current Job in the Schedule", 
                                        Value = "StopStep", 
                                        ToolTip = "The current schedule will be interrupted. The remaining jobs in the Schedule will continue to execute. " });
                                }

                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Stop and Hold the Schedule", 
                                    Value = "Stop", 
                                    ToolTip = "The current schedule will be interrupted. The Job will remain enabled, but the schedule will be held to prevent running. Only journal entries will be processed. " });
                            }
                            else if (CurrModel.IsSchedule == true && CurrModel.BoundItem.NumSteps > 1 &&
                                CurrModel.BoundItem.StepNum < CurrModel.BoundItem.NumSteps )
                            { 
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Stop and skip processing the current Job in the Schedule", 
                                    Value = "StopStep", 
                                    ToolTip = "The current schedule will be interrupted. The remaining jobs in the Schedule will continue to execute. " });
                            }
                            else if (CurrModel.JobType == SPIEnums.SyncObjectTypes.Monitor)
                            {
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Stop and Hold the Monitor", Value = "Stop", ToolTip = "" });
                            }
                            else if (CurrModel.IsSchedule == true)
                            { 
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Stop and Hold the Schedule", 
                                    Value = "Stop", 
                                    ToolTip = "The current schedule will be interrupted. The Job will remain enabled, but the schedule will be held to prevent running. " });
                            }
                            else
                            {
                                radioList.Items.Add(new Telerik.Web.UI.ButtonListItem() {
                                    Text = "Cancel processing of this job", Value = "Stop", ToolTip = "" });
                            }

                            break;

                        default:
                            WebErrorMessage.Text = "Command was not recognized. ";
                            return;
                    }

                    // The scheduler picker is shown only when more than one machine is listed.
                    // Each item's text and value are the computer name key that btnExecute_Click
                    // passes to FindServiceByComputerName.
                    if (CurrModel.SchedulerList.Count > 1)
                    {
                        foreach ( KeyValuePair<string, Guid> agentItem in CurrModel.SchedulerList )
                        {
                            comboSchedulers.Items.Add(new Telerik.Web.UI.RadComboBoxItem() { Text = agentItem.Key, Value = agentItem.Key });
                        }

                        panelSchedulerList.Visible = true;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // it does this for a Response.Redirect
            }
            catch (Exception XC)
            {
                // Any other failure is attached to the trace and shown on the page instead of
                // being rethrown.
                cSPI.SPI_AssertErrAttach(XC);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(XC);
            }
            finally
            {
                cSPI.SPIExit(TraceIn);
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            int TraceIn = 0;

            try
            {
                TraceIn = cSPI.SPIEnter(ModuleName + ".btnCancel_Click", SPIBase.EnterExitTraceLevels.Routines);

                // CancelAndClose is a client-side function defined outside this class; registering
                // it as a startup script runs it when the returned page loads.
                string sScript = "<script language=javascript>CancelAndClose();</script>";

                // The key check keeps the script from being registered twice in one response.
                if (!ClientScript.IsStartupScriptRegistered("CancelBrowserScript"))
                    ClientScript.RegisterStartupScript(this.Page.GetType(), "CancelBrowserScript", sScript);
            }
            catch (Exception XC)
            {
                cSPI.SPI_AssertErrAttach(XC);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(XC);
            }
            finally
            {
                cSPI.SPIExit(TraceIn);
            }
        }

        protected void btnExecute_Click(object sender, EventArgs e)
        {
            int TraceIn = 0;

            try
            {
                TraceIn = cSPI.SPIEnter(ModuleName + ".btnExecute_Click", SPIBase.EnterExitTraceLevels.Routines);

                // The model is looked up again from the view-state ids, because it is not kept
                // between requests, so the checks below use what the hub returns now.
                JobStatusItemModel CurrModel = null;

                if (IsGroup)
                {
                    CurrModel = JobStatusHub.FindJobModelForGroup(DBGuid, ScheduleId, RuleSetId);

                    if (CurrModel == null)
                    {
                        WebErrorMessage.Text = "Group was not found. ";
                        return;
                    }
                }
                else
                {
                    CurrModel = JobStatusHub.FindJobModelForJob(DBGuid, ScheduleId, RuleSetId);

                    if (CurrModel == null)
                    {
                        WebErrorMessage.Text = "Job was not found. ";
                        return;
                    }
                }

                // A postback with no radio selection stops before any request is built.
                if (radioList.SelectedIndex == -1)
                {
                    WebErrorMessage.Text = "You must select the action to perform. ";
                    return;
                }

                SessionData CurrA = SessionData.FindOrCreateSessionData(Request, Response, User.Identity);

                if (CurrA == null)
                {
                    WebErrorMessage.Text = "The browser session was not found. ";
                    return;
                }

                CommandRequest CurrReq = new CommandRequest();

                // A null text box value becomes an empty string, so later Trim, IsNullOrEmpty and
                // Length calls cannot fail on null.
                CurrReq.CommandText = (txtPrompt.Text ?? "").Trim();
                // Every case of the switch below that does not return sets CommandType again, so
                // this value never reaches the service.
                CurrReq.CommandType = CommandRequest.CommandTypes.EnableJob;
                CurrReq.DBGuid = DBGuid;
                // The folder is given both as a Guid and as a numeric id from the bound item; for
                // a group, the Guid is replaced below by the group's own id.
                CurrReq.DesktopFolderId = CurrModel.BoundItem.DesktopFolderIdGuid;
                CurrReq.Flags = CommandRequest.CommandFlags.None;
                CurrReq.FolderId = CurrModel.BoundItem.DesktopFolderId;
                CurrReq.JobKey = CurrModel.RuleSetId;
                CurrReq.RequestorUserId = CurrA.IdentityName;

                CurrReq.RequestorMachine = MachineName.LocalMachine.ComputerName;

                string GroupsStr = String.Join(",", CurrA.GroupsForUser);
                CurrReq.RequestorGroups = GroupsStr;

                if (IsGroup == true)
                {
                    CurrReq.DesktopFolderId = RuleSetId;
                }

                // JobId is set here only for a single job with a Guid id; some Stop and StopStep
                // paths set it later from the bound item instead.
                if (RuleSetId != Guid.Empty && IsGroup == false)
                {
                    CurrReq.JobId = RuleSetId;
                }

                CurrReq.PermissionsGranted = SPIEnums.PermissionGrantedFlags.NotYetChecked;

                // The sign of ScheduleId selects the field: -7 gives ScheduleId 0 and RelationId
                // 7, while 7 gives ScheduleId 7 and RelationId 0.
                if (ScheduleId < 0)
                {
                    CurrReq.ScheduleId = 0;
                    CurrReq.RelationId = -ScheduleId;
                }
                else
                { 
                    CurrReq.ScheduleId = ScheduleId;
                    CurrReq.RelationId = 0;
                }

                // Used only when the model is IsSQLProtect, where it becomes the /B argument; the
                // SQL cases below set it, and other cases leave Full.
                SPIEnums.SQL_BackupTypes BcTypeToPass = SPIEnums.SQL_BackupTypes.Full;

                switch (radioList.SelectedValue)
                {
                    case "Enable":
                        if (CurrModel.IsMFT == false)
                        {
                            WebErrorMessage.Text = "Enable is not an option for SureSync jobs. ";
                            return;
                        }

                        // A job that is enabled but held can still be enabled again, which is how
                        // a held job is released; an enabled job that is not held is refused.
                        if (CurrModel.IsEnabled == true && CurrModel.JobStatus != SPIEnums.JobObjectStatus.Held)
                        {
                            if (IsGroup == true)
                                WebErrorMessage.Text = "The Group is already enabled. ";
                            else
                                WebErrorMessage.Text = "The Job is already enabled. ";

                            return;
                        }

                        CurrReq.CommandType = CommandRequest.CommandTypes.EnableJob;
                        break;

                    case "NoActions":
                        CurrReq.CommandType = CommandRequest.CommandTypes.EnableNoActions;
                        break;

                    case "Disable":
                        if (CurrModel.IsMFT == false)
                        {
                            WebErrorMessage.Text = "Disable is not an option for SureSync jobs. ";
                            return;
                        }

                        // Disable is refused when the model is already disabled, whatever its held
                        // state.
                        if (CurrModel.IsEnabled == false)
                        {
                            if (IsGroup == true)
                                WebErrorMessage.Text = "The Group is already disabled. ";
                            else
                                WebErrorMessage.Text = "The Job is already disabled. ";

                            return;
                        }

                        CurrReq.CommandType = CommandRequest.CommandTypes.DisableJob;
                        break;

                    case "Start":
                        // A required start comment must be non-empty after trimming; the same
                        // check repeats in each start case.
                        if (CurrModel.PromptForStartComment == true && String.IsNullOrEmpty(CurrReq.CommandText))
                        {
                            WebErrorMessage.Text = "You must entry a reply for the 'start' prompt field. ";
                            return;
                        }

                        if (CurrModel.IsMFT == true)
                        { 
                            CurrReq.CommandType = CommandRequest.CommandTypes.StartMFT;
                        }
                        else
                        { 
                            CurrReq.CommandType = CommandRequest.CommandTypes.StartJob;
                        }

                        break;

                    case "StartSQLFull":
                        if (CurrModel.PromptForStartComment == true && String.IsNullOrEmpty(CurrReq.CommandText))
                        {
                            WebErrorMessage.Text = "You must entry a reply for the 'start' prompt field. ";
                            return;
                        }

                        BcTypeToPass = SPIEnums.SQL_BackupTypes.Full;
                        CurrReq.CommandType = CommandRequest.CommandTypes.StartJob;
                        break;

                    case "StartSQLDiff":
                        if (CurrModel.PromptForStartComment == true && String.IsNullOrEmpty(CurrReq.CommandText))
                        {
                            WebErrorMessage.Text = "You must entry a reply for the 'start' prompt field. ";
                            return;
                        }

                        BcTypeToPass = SPIEnums.SQL_BackupTypes.Diff;
                        CurrReq.CommandType = CommandRequest.CommandTypes.StartJob;
                        break;

                    case "StartSQLLog":
                        if (CurrModel.PromptForStartComment == true && String.IsNullOrEmpty(CurrReq.CommandText))
                        {
                            WebErrorMessage.Text = "You must entry a reply for the 'start' prompt field. ";
                            return;
                        }

                        BcTypeToPass = SPIEnums.SQL_BackupTypes.Log;
                        CurrReq.CommandType = CommandRequest.CommandTypes.StartJob;
                        break;

                    case "Stop":
                        if (CurrModel.PromptForStopComment == true && String.IsNullOrEmpty(CurrReq.CommandText))
                        {
                            WebErrorMessage.Text = "You must entry a reply for the 'stop job' prompt field. ";
                            return;
                        }

                        // Stop maps by kind, in order: sync endpoints first, then MFT schedules,
                        // and any other model becomes DisableJob with the bound item's JobId.
                        if (CurrModel.BoundItem.IsSyncEndpoint == true)
                        {
                            CurrReq.CommandType = CommandRequest.CommandTypes.StopEndpoint;
                        }
                        else if (CurrModel.IsSchedule == true && CurrModel.IsMFT == true)
                        {
                            CurrReq.CommandType = CommandRequest.CommandTypes.StopMFT;
                        }
                        else
                        { 
                            CurrReq.JobId = CurrModel.BoundItem.JobId;
                            CurrReq.CommandType = CommandRequest.CommandTypes.DisableJob;
                        }

                        break;

                    case "StopStep":
                        if (CurrModel.PromptForStopComment == true && String.IsNullOrEmpty(CurrReq.CommandText))
                        {
                            WebErrorMessage.Text = "You must entry a reply for the 'stop job' prompt field. ";
                            return;
                        }

                        // For a non-MFT model, skipping a step is sent as DisableJob with the
                        // model's RelationId, which replaces the value derived from ScheduleId
                        // above.
                        if (CurrModel.IsMFT == true)
                        { 
                            CurrReq.CommandType = CommandRequest.CommandTypes.StopStepMFT;
                        }
                        else
                        { 
                            CurrReq.JobId = CurrModel.BoundItem.JobId;
                            CurrReq.RelationId = CurrModel.RelationId;
                            CurrReq.CommandType = CommandRequest.CommandTypes.DisableJob;
                        }

                        break;

                    default:
                        WebErrorMessage.Text = "Command was not recognized. ";
                        return;
                }

                // The service set is chosen by the model's IsMFT flag: the MFT hub set for MFT
                // models, the other set for all others.
                ComServiceSet CurrSet = AgentAccess.SureSyncServiceSet;

                if (CurrModel.IsMFT == true)
                {
                    CurrSet = AgentAccess.MFTHubServiceSet;
                }

                ComServiceItem CurrService = null;

                // With several schedulers the user must pick one. With one, its key is used
                // directly; with an empty list, First() throws and the catch below reports an
                // unexpected error.
                if (CurrModel.SchedulerList.Count > 1)
                {
                    if (comboSchedulers.SelectedIndex == -1)
                    {
                        WebErrorMessage.Text = "You must select the machine that will process your command. ";
                        return;
                    }

                    CurrService = CurrSet.FindServiceByComputerName(comboSchedulers.SelectedValue);
                }
                else
                { 
                    CurrService = CurrSet.FindServiceByComputerName(CurrModel.SchedulerList.Keys.First());
                }

                // A machine that cannot be found or is not connected stops the request before
                // anything is sent.
                if (CurrService == null || CurrService.StatusConnected == false)
                {
                    WebErrorMessage.Text = "The server selected to process the command is not available. ";
                    return;
                }

                // For non-MFT models whose command button name starts with "Start", CommandText is
                // rebuilt as a command-line style argument string, and the user's reply, if any,
                // moves into the /N switch.
                if (CurrModel.IsMFT == false && CurrModel.CommandButtonName.StartsWith("Start"))
                {
                    StringBuilder StartArgStr = new StringBuilder(1024);

                    if (CurrReq.CommandText.Length > 0)
                    {
                        // Embedded quotes are doubled so the value stays inside its quoted
                        // argument, for example a"b becomes a""b.
                        StartArgStr.AppendFormat(" /N\"{0}\" ", CurrReq.CommandText.Replace("\"", "\"\""));
                    }

                    if (CurrModel.JobType == SPIEnums.SyncObjectTypes.Monitor)
                    {
                        StartArgStr.AppendFormat(" /M\"{0}\" ", CurrModel.ScheduleName.Replace("\"", "\"\""));
                    }
                    else if (CurrModel.JobType == SPIEnums.SyncObjectTypes.ScheduledSchedule)
                    {
                        String SchedStr = CurrModel.ScheduleName.Replace("\"", "\"\"");

                        if (CurrModel.IsSQLProtect == true)
                        {
                            // For SQL protect schedules, the name is cut before its last "(SQL"
                            // suffix. "Nightly (SQL Full)" becomes "Nightly " with its trailing
                            // space kept. A name that starts with "(SQL" (index 0) is left whole.
                            int SqlIndex = SchedStr.LastIndexOf("(SQL");
                            if (SqlIndex > 0)
                                SchedStr = SchedStr.Substring(0, SqlIndex);
                        }

                        StartArgStr.AppendFormat(" /S\"{0}\" ", SchedStr);
                    }
                    else
                    { 
                        StartArgStr.AppendFormat(" /R\"{0}\" ", CurrModel.ScheduleName.Replace("\"", "\"\""));
                    }

                    // The numeric ids are passed without quotes. With folder 12, ScheduleId 0 and
                    // RelationId 7 this appends " /212 /30 /47 ".
                    StartArgStr.AppendFormat(" /2{0} /3{1} /4{2} ", CurrModel.BoundItem.DesktopFolderId, CurrReq.ScheduleId, CurrReq.RelationId);

                    StartArgStr.AppendFormat(" /C\"{0}\" ", MachineName.LocalMachine.ComputerName);

                    StartArgStr.AppendFormat(" /U\"{0}\" ", CurrA.IdentityName);

                    if (CurrModel.IsSQLProtect == true)
                    {
                        // The backup type is passed as its numeric enum value.
                        StartArgStr.AppendFormat(" /B{0} ", Convert.ToInt32(BcTypeToPass));
                    }

                    CurrReq.CommandText = StartArgStr.ToString();
                }

                // The service reports a failure through ExData on the request object, so the
                // request is checked after the call.
                CurrService.StatusSendCommand(CurrReq);

                // Only failures of Error severity or higher keep the dialog open with a message;
                // lower severities fall through and the dialog closes as a success.
                if (CurrReq.ExData != null && CurrReq.ExData.EventSeverity >= SPIEnums.SPISeverityLevels.Error)
                {
                    WebErrorMessage.Text = "Request failed. " + Environment.NewLine + CurrReq.ExData.Message;
                    return;
                }

                // On success, the same close script as the Cancel button is registered, so the
                // dialog closes after the command is sent.
                string sScript = "<script language=javascript>CancelAndClose();</script>";

                if (!ClientScript.IsStartupScriptRegistered("CancelBrowserScript"))
                    ClientScript.RegisterStartupScript(this.Page.GetType(), "CancelBrowserScript", sScript);
            }
            catch (Exception XC)
            {
                cSPI.SPI_AssertErrAttach(XC);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(XC);
            }
            finally
            {
                cSPI.SPIExit(TraceIn);
            }
        }
    }
}
