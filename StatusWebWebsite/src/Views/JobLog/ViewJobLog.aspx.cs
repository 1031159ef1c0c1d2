/*
 * Shows one execution log of a scheduled job in a segmented grid with export options; the data
 * comes from command requests sent to a scheduler service. On the first request Page_Load reads
 * the database GUID, job, execution and scheduler from the query string or route values into
 * ViewState-backed properties. It then binds the jobs combo, whose DataBinding handler fetches the
 * executions that have logs. The grid's NeedDataSource handler fetches rows for the selected
 * execution, using the checkboxes as flags and the segment combo as the range. Both fetches run on
 * a pool task while the request thread waits on a ManualResetEvent that the worker sets in its
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using SPITracerBaseSource = global::SPIBaseSource;
using LandaRia;
using SPIStdEnumLib;
using SPIStdBaseWLib;

namespace StatusWebWebsite.Views.JobLog
{
    public partial class ViewJobLog : Page
    {
        /// <summary>
        /// Prefix for every trace entry name passed to SPIEnter, e.g. "ViewJobLog.Page_Load".
        /// </summary>
        private static string ModuleName = "ViewJobLog";

        /// <summary>
        /// These properties live in ViewState, so values set once in Page_Load on the first request
        /// are still there on every postback. When a key was never stored, the getter returns the
        /// given default, e.g. Guid.Empty or 0.
        /// </summary>
        protected Guid DBGuid
        {
            get { return GetPropertyValue<Guid>("DBGuid", Guid.Empty); }
            set { this.ViewState["DBGuid"] = value; }
        }
        protected int ScheduleId
        {
            get { return GetPropertyValue<int>("ScheduleId", 0); }
            set { this.ViewState["ScheduleId"] = value; }
        }
        protected int RelationId
        {
            get { return GetPropertyValue<int>("RelationId", 0); }
            set { this.ViewState["RelationId"] = value; }
        }
        protected long ExecId
        {
            get { return GetPropertyValue<long>("ExecId", 0); }
            set { this.ViewState["ExecId"] = value; }
        }
        /// <summary>
        /// Rows asked for per request and the size of each segment. It starts at 500 and is lowered
        /// by GetGridData to the count actually received when the first segment comes back short.
        /// </summary>
        protected int MaxRecordsPerQuery
        {
            get { return GetPropertyValue<int>("MaxRecordsPerQuery", 500); }
            set { this.ViewState["MaxRecordsPerQuery"] = value; }
        }
        protected string Scheduler
        {
            get { return GetPropertyValue<string>("Scheduler", ""); }
            set { this.ViewState["Scheduler"] = value; }
        }
        /// <summary>
        /// Returns nullValue only when the key is absent. Otherwise it unboxes, so the stored type
        /// must match V exactly: an int stored under a key read back as long would throw
        /// InvalidCastException.
        /// </summary>
        public V GetPropertyValue<V>(string propertyName, V nullValue)
        {
            if (this.ViewState[propertyName] == null)
                return nullValue;
            return (V)this.ViewState[propertyName];
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // Holds the token from SPIEnter that the finally block hands back to SPIExit; this
            // pairing is repeated in every handler of the page.
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".Page_Load", SPIBase.EnterExitTraceLevels.kDetails);

                // Trace output implies details, matching GetGridData, where the trace box also
                // sets kCF_LogShowDetails.
                if (chkShowTrace.Checked)
                    chkShowDetails.Checked = true;

                // The parameters are parsed only on the first request; postbacks read them back
                // from ViewState.
                if (!IsPostBack)
                {
                    // Establish session cookie for security purposes
                    Models.SessionData SPISession = Models.SessionData.FindOrCreateSessionData(Request, Response, User.Identity);
                    // Response.Redirect(string) ends the response by throwing
                    // ThreadAbortException, which the first catch below swallows so it is not
                    // shown as an error.
                    if (string.IsNullOrEmpty(SPISession.IdentityName))
                        Response.Redirect(this.ResolveClientUrl("~/Account/Login"));

                    // Get Query string parameters that tells this page what DB, Schedule, Execution Log to show
                    string QueryStr = Request.QueryString["DBGuid"];
                    // TryParse leaves Guid.Empty on failure, and Empty is treated as "not given",
                    // so a missing or malformed query value falls through to the route value; if
                    // both fail, DBGuid stays Empty.
                    System.Guid DBGuidLoc = System.Guid.Empty;
                    System.Guid.TryParse(QueryStr, out DBGuidLoc);
                    if (DBGuidLoc == System.Guid.Empty)
                    {
                        QueryStr = SPIBaseSource.cSPI.SPI_StringFromObj(this.Page.RouteData.Values["DBGuid"]);
                        System.Guid.TryParse(QueryStr, out DBGuidLoc);
                    }
                    DBGuid = DBGuidLoc;

                    QueryStr = Request.QueryString["JobId"];
                    int SchedIdLoc = 0;
                    int.TryParse(QueryStr, out SchedIdLoc);
                    // A zero or unparsable JobId in the query string also falls back to the route
                    // value.
                    if (SchedIdLoc == 0)
                    {
                        QueryStr = SPIBaseSource.cSPI.SPI_StringFromObj(this.Page.RouteData.Values["JobId"]);
                        int.TryParse(QueryStr, out SchedIdLoc);
                    }
                    int RelationIdLoc = 0;
                    // A negative job id carries a relation instead of a schedule: JobId=-42 gives
                    // RelationId 42 and ScheduleId 0, while JobId=17 gives ScheduleId 17 and
                    // RelationId 0. Both values go into every command request the page sends.
                    if (SchedIdLoc < 0)
                    {
                        RelationIdLoc = -SchedIdLoc;
                        SchedIdLoc = 0;
                    }
                    ScheduleId = SchedIdLoc;
                    RelationId = RelationIdLoc;

                    QueryStr = Request.QueryString["ExecId"];
                    long ExecIdLoc = 0;
                    long.TryParse(QueryStr, out ExecIdLoc);
                    // Same fallback as above: a zero or unparsable query ExecId tries the route
                    // value.
                    if (ExecIdLoc == 0)
                    {
                        QueryStr = SPIBaseSource.cSPI.SPI_StringFromObj(this.Page.RouteData.Values["ExecId"]);
                        long.TryParse(QueryStr, out ExecIdLoc);
                    }
                    ExecId = ExecIdLoc;

                    string SchedulerLoc = Request.QueryString["Scheduler"];
                    // The scheduler name is later used to look up the service; an empty or unknown
                    // name makes both fetch methods throw.
                    if (string.IsNullOrEmpty(SchedulerLoc))
                    {
                        SchedulerLoc = SPIBaseSource.cSPI.SPI_StringFromObj(this.Page.RouteData.Values["Scheduler"]);
                    }
                    Scheduler = SchedulerLoc;

                    // Records the resolved parameters only while the log is active.
                    if (SPITracerBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        SPITracerBaseSource.cSPI.cSPILog.InsertMsg($"Scheduler={SchedulerLoc}, ScheduleId={SchedIdLoc:n0}, RelationId={RelationIdLoc:n0}, ExecId={ExecIdLoc:n0}, DBGuid={DBGuidLoc}");
                    }

                    // Set panel header for this log
                    lblLogHeader.Text = $"Log to display from {HttpUtility.HtmlEncode(SchedulerLoc)}:";

                    // Get list of jobs that have logs we can chose from
                    comboJobs.DataBind();
                    // DataBind raises comboJobs_DataBinding, which blocks until GetJobsList has
                    // filled DataSource, so the items exist by this line. The last returned entry
                    // is selected; with an empty list Count - 1 is -1, leaving no selection, and
                    // GetGridData then falls back to the ExecId property.
                    comboJobs.SelectedIndex = comboJobs.Items.Count - 1;
                    if (comboJobs.SelectedIndex == -1)
                    {
                        ExecIdLoc = 0;
                    }
                    else
                    {
                        ExecIdLoc = Convert.ToInt64(comboJobs.SelectedValue);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException tae)
            {
                // Supress thread aborted exception caused by Response.Redirect()
            }
            catch (Exception ex)
            {
                // Failures are attached to the trace and shown in WebErrorMessage rather than
                // rethrown, so the page still renders; every handler below follows this pattern.
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                // Runs on success, on error and on redirect, keeping SPIEnter and SPIExit
                // balanced.
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }

        /// <summary>
        /// Telerik raises this whenever the grid needs rows, e.g. on first render or after Rebind.
        /// Session data is resolved on the request thread and passed in. GetGridData then runs on a
        /// pool task and fills gridLog.DataSource while this thread waits.
        /// </summary>
        protected void gridLog_NeedDataSource(object sender, Telerik.Web.UI.GridNeedDataSourceEventArgs e)
        {
            string CallerName = ModuleName + ".gridLog_NeedDataSource";
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(CallerName, SPIBase.EnterExitTraceLevels.kDetails);

                // The event starts unsignaled; the using block disposes it only after WaitOne has
                // returned.
                using (System.Threading.ManualResetEvent ReqWait = new System.Threading.ManualResetEvent(false))
                {
                    Models.SessionData SPISession = StatusWebWebsite.Models.SessionData.FindOrCreateSessionData(Request, Response, User.Identity);

                    System.Threading.Tasks.Task.Factory.StartNew(() => { GetGridData(ReqWait, SPISession); });
                    // No timeout: this returns only when GetGridData calls Set in its finally
                    // block, which it does on success, error or early return.
                    ReqWait.WaitOne();
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }
        /// <summary>
        /// Builds a kListLogRows request from the page properties, the checkboxes and the selected
        /// segment, and sends it to the scheduler's service. Results are read back from the same
        /// request object. Rows are bound to the grid, and on a short first segment the segment
        /// combo is built. It must always signal ReqWait, because gridLog_NeedDataSource waits on
        /// it.
        /// </summary>
        private void GetGridData(System.Threading.ManualResetEvent ReqWait, Models.SessionData SPISession)
        {
            string CallerName = ModuleName + ".GetGridData";
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(CallerName, SPIBase.EnterExitTraceLevels.kDetails);

                // int.MinValue marks "no cookie". A cookie that is present but not a number ends
                // up as 0, because TryParse writes 0 when it fails.
                int ZoneOffsetInMinutes = int.MinValue;
                if (Request.Cookies["ZoneOffsetMinutes"] != null)
                {
                    int.TryParse(Request.Cookies["ZoneOffsetMinutes"].Value, out ZoneOffsetInMinutes);
                }

                // The execution chosen in the jobs combo wins; the ExecId from the URL is used
                // only when the combo has no selection.
                long LocalExecId = ExecId;
                if (comboJobs.SelectedIndex >= 0)
                {
                    LocalExecId = Convert.ToInt64(comboJobs.SelectedValue);
                }

                SPIFileIOShared.CommandRequest CmdRequest = new SPIFileIOShared.CommandRequest();
                CmdRequest.CommandType = SPIFileIOShared.CommandRequest.CommandTypes.kListLogRows;
                CmdRequest.DBGuid = DBGuid;
                CmdRequest.ExecId = LocalExecId;
                CmdRequest.FolderId = 0;
                CmdRequest.ScheduleId = ScheduleId;
                CmdRequest.PermissionsGranted = SPIEnums.PermissionGrantedFlags.kPermit_NO_ACCESS;
                CmdRequest.RelationId = RelationId;
                CmdRequest.Flags = SPIFileIOShared.CommandRequest.CommandFlags.kCF_None;
                // Groups are sent comma-joined, e.g. "Admins" and "Ops" become "Admins,Ops".
                CmdRequest.RequestorGroups = String.Join(",", SPISession.GroupsForUser);
                // Trace adds both the details and search-values bits. Each unchecked category box
                // below sets its own bulk bit, so with all four boxes checked none of bits 2 to 5
                // is sent; clearing only chkShowDeletes adds just kCF_BulkFlagsBit4.
                if (chkShowDetails.Checked)
                    CmdRequest.Flags |= SPIFileIOShared.CommandRequest.CommandFlags.kCF_LogShowDetails;
                if (chkShowTrace.Checked)
                    CmdRequest.Flags |= SPIFileIOShared.CommandRequest.CommandFlags.kCF_LogShowDetails | SPIFileIOShared.CommandRequest.CommandFlags.kCF_LogSearchValues;
                if (!chkShowAdds.Checked)
                    CmdRequest.Flags |= SPIFileIOShared.CommandRequest.CommandFlags.kCF_BulkFlagsBit2;
                if (!chkShowReplaces.Checked)
                    CmdRequest.Flags |= SPIFileIOShared.CommandRequest.CommandFlags.kCF_BulkFlagsBit3;
                if (!chkShowDeletes.Checked)
                    CmdRequest.Flags |= SPIFileIOShared.CommandRequest.CommandFlags.kCF_BulkFlagsBit4;
                if (!chkShowAlters.Checked)
                    CmdRequest.Flags |= SPIFileIOShared.CommandRequest.CommandFlags.kCF_BulkFlagsBit5;
                // Segments are numbered from 1 and default to 1. Example: segment 3 with 500 rows
                // per query gives RangeStart 1000 and RangeCount 500.
                int SegmentIdx = 1;
                if (comboSegments.SelectedIndex >= 0)
                {
                    SegmentIdx = Convert.ToInt32(comboSegments.SelectedValue);
                }
                CmdRequest.RangeStart = (SegmentIdx - 1) * MaxRecordsPerQuery;
                CmdRequest.RangeCount = MaxRecordsPerQuery;

                // An unknown scheduler throws; the catch below reports it, and gridLog.DataSource
                // is left unset on that path.
                SPIComServiceSetLib.ComServiceItem ComServiceItem = StatusWebWebsite.Models.AgentAccess.SureSyncServiceSet.FindServiceByComputerName(Scheduler);
                if (ComServiceItem == null)
                {
                    throw new ApplicationException($"Scheduler={Scheduler} was not found. ");
                }

                // After this call the reply is read from CmdRequest itself: ExData, LogRecords and
                // RangeCount.
                ComServiceItem.StatusSendCommand(CmdRequest);

                // A reported error is shown, but any records returned are still bound below.
                if (CmdRequest.ExData != null)
                {
                    WebErrorMessage.Text = CmdRequest.ExData.Message;
                }

                if (CmdRequest.LogRecords != null)
                {
                    // Each record is wrapped with the time zone offset. ToList fixes the list, so
                    // the line-break edits below change the same objects the grid binds.
                    var gridRows = CmdRequest.LogRecords.Select((l) => new Models.LogRecordModel { LogRecord = l, TimeZoneOffsetInMinutes = ZoneOffsetInMinutes }).ToList();
                    if (SPITracerBaseSource.cSPI.cSPILog.LogIsActive)
                    {
                        foreach (var gridRow in gridRows)
                        {
                            SPITracerBaseSource.cSPI.cSPILog.InsertMsg(gridRow.ToString());
                        }
                    }

                    foreach (var gridRow in gridRows)
                    {
                        // Line breaks become <br /> so multi-line text renders on separate lines
                        // in the grid's HTML columns; the exports use the plain EventDescForExport
                        // column instead.
                        gridRow.LogRecord.EventDesc = gridRow.LogRecord.EventDesc.Replace(Environment.NewLine, "<br />");
                        gridRow.LogRecord.EventSource = gridRow.LogRecord.EventSource.Replace(Environment.NewLine, "<br />");
                    }
                    gridLog.DataSource = gridRows;

                    // After the call RangeCount is read as the total size of the log. Segmenting
                    // is set up only on the first segment, and only when fewer rows came back than
                    // that total. Example: 500 of 1,800 rows gives a segment size of 500 and (1799
                    // / 500) + 1 = 4 segments. If only 400 came back, the segment size becomes 400
                    // and there are 5 segments.
                    if (gridRows.Count < (int)CmdRequest.RangeCount && SegmentIdx == 1)
                    {
                        // We didn't receive the same total number of records that indicated the log size, so reset MaxRecordsPerQuery to the actual number received
                        MaxRecordsPerQuery = gridRows.Count;

                        // Turn on panel showing different segments of the log
                        panelSegments.Visible = true;
                        // The second segment panel always mirrors the first.
                        panelSegments2.Visible = panelSegments.Visible;

                        // Set label indicating total record count
                        lblRecordCount.Text = $"There are {CmdRequest.RangeCount:n0} records in this log.";

                        // Divide total number of records in this log into equal segments that user can view separately
                        int SegmentsCountLoc = (((int)CmdRequest.RangeCount - 1) / MaxRecordsPerQuery) + 1;

                        // Create a combobox that lets user view each segment
                        comboSegments.Items.Clear();
                        // Item text reads "n of N", and the value is n as a string, which the
                        // SegmentIdx lookup above converts back with Convert.ToInt32.
                        for (int segmentLoopIdx = 1; segmentLoopIdx <= SegmentsCountLoc; segmentLoopIdx++)
                        {
                            Telerik.Web.UI.RadComboBoxItem combobItem = new Telerik.Web.UI.RadComboBoxItem($"{segmentLoopIdx:n0} of {SegmentsCountLoc:n0}", segmentLoopIdx.ToString());
                            comboSegments.Items.Add(combobItem);
                        }
                        // Selects segment 1, which holds the rows just bound.
                        comboSegments.SelectedIndex = 0;
                    }
                }
                else
                {
                    // With no records, an empty list is bound so the grid shows no rows; the
                    // finally block still signals ReqWait.
                    gridLog.DataSource = new List<Models.LogRecordModel>();
                    return;
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                // The message is HTML-encoded before it reaches WebErrorMessage.
                WebErrorMessage.Text = "An unexpected error occurred. " + HttpUtility.HtmlEncode(SPIException.SPI_ExceptionMessage(ex));
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);

                // Must come last and must always run: it releases the request thread blocked in
                // gridLog_NeedDataSource.
                ReqWait.Set();
            }
        }
        /// <summary>
        /// Hides the icon column, the multi-line time and the HTML description, and shows the plain
        /// EventTime and EventDescForExport columns before exporting. gridLog_ItemCommand applies
        /// the same swap when the grid's own export command is used.
        /// </summary>
        protected void btnExportExcel_Click(object sender, EventArgs e)
        {
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".btnExportExcel_Click", SPIBase.EnterExitTraceLevels.kDetails);

                // Exporting individual column cells to Excel sheet that contain HTML is not well supported.
                // Instead export an alternate column with same data and all HTML removed
                gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
                gridLog.MasterTableView.GetColumn("EventTimeMultiLine").Visible = false;
                gridLog.MasterTableView.GetColumn("EventTime").Visible = true;
                gridLog.MasterTableView.GetColumn("EventDesc").Visible = false;
                gridLog.MasterTableView.GetColumn("EventDescForExport").Visible = true;
                gridLog.MasterTableView.ExportToExcel();
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }
        /// <summary>
        /// Only the icon column is hidden; the HTML description and the multi-line time stay in the
        /// Word output.
        /// </summary>
        protected void btnExportWord_Click(object sender, EventArgs e)
        {
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".btnExportWord_Click", SPIBase.EnterExitTraceLevels.kDetails);

                // Exporting individual column cells to Excel sheet that contain HTML is not supported - it just gets omitted.
                gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
                gridLog.MasterTableView.ExportToWord();
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }
        /// <summary>
        /// Same as the Word export: only the icon column is hidden before exporting.
        /// </summary>
        protected void btnExportPDF_Click(object sender, EventArgs e)
        {
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".btnExportPDF_Click", SPIBase.EnterExitTraceLevels.kDetails);

                // Exporting individual column cells to Excel sheet that contain HTML is not supported - it just gets omitted.
                gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
                gridLog.MasterTableView.ExportToPdf();
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }

        /// <summary>
        /// Uses the same column swap as the Excel export so the CSV carries plain text and a
        /// single-line time.
        /// </summary>
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".btnExportCSV_Click", SPIBase.EnterExitTraceLevels.kDetails);

                // Exporting individual column cells to CSV sheet that contain HTML is not well supported.
                // Instead export an alternate column with same data and all HTML removed
                gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
                gridLog.MasterTableView.GetColumn("EventDesc").Visible = false;
                gridLog.MasterTableView.GetColumn("EventDescForExport").Visible = true;
                gridLog.MasterTableView.GetColumn("EventTimeMultiLine").Visible = false;
                gridLog.MasterTableView.GetColumn("EventTime").Visible = true;
                gridLog.MasterTableView.ExportToCSV();
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }

        /// <summary>
        /// Rebind raises gridLog_NeedDataSource again, so the rows are fetched afresh with the
        /// current checkbox and segment settings.
        /// </summary>
        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".btnRefresh_Click", SPIBase.EnterExitTraceLevels.kDetails);

                gridLog.Rebind();
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }

        /// <summary>
        /// Raised by comboJobs.DataBind in Page_Load. It uses the same task-and-wait pattern as
        /// gridLog_NeedDataSource, so DataSource is set before binding goes on.
        /// </summary>
        protected void comboJobs_DataBinding(object sender, EventArgs e)
        {
            string CallerName = ModuleName + ".comboJobs_DataBinding";
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(CallerName, SPIBase.EnterExitTraceLevels.kDetails);

                using (System.Threading.ManualResetEvent ReqWait = new System.Threading.ManualResetEvent(false))
                {
                    System.Threading.Tasks.Task.Factory.StartNew(() => { GetJobsList(ReqWait); });
                    ReqWait.WaitOne();
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }
        /// <summary>
        /// Sends a kListLogJobs request and turns the tab-separated reply text into JobListModel
        /// items for the jobs combo. It must always signal ReqWait, because comboJobs_DataBinding
        /// waits on it.
        /// </summary>
        private void GetJobsList(System.Threading.ManualResetEvent ReqWait)
        {
            string CallerName = ModuleName + ".GetJobsList";
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(CallerName, SPIBase.EnterExitTraceLevels.kDetails);

                // Same offset handling as GetGridData: int.MinValue when there is no cookie, 0
                // when the cookie value is not a number.
                int ZoneOffsetInMinutes = int.MinValue;
                if (Request.Cookies["ZoneOffsetMinutes"] != null)
                {
                    int.TryParse(Request.Cookies["ZoneOffsetMinutes"].Value, out ZoneOffsetInMinutes);
                }

                SPIFileIOShared.CommandRequest CmdRequest = new SPIFileIOShared.CommandRequest();
                CmdRequest.CommandType = SPIFileIOShared.CommandRequest.CommandTypes.kListLogJobs;
                CmdRequest.DBGuid = DBGuid;
                CmdRequest.FolderId = 0;
                CmdRequest.ScheduleId = ScheduleId;
                CmdRequest.PermissionsGranted = SPIEnums.PermissionGrantedFlags.kPermit_NO_ACCESS;
                CmdRequest.RelationId = RelationId;
                CmdRequest.NodeId = 0;
                CmdRequest.Flags = SPIFileIOShared.CommandRequest.CommandFlags.kCF_None;

                // An unknown scheduler throws, and the combo is left without a data source.
                SPIComServiceSetLib.ComServiceItem ComServiceItem = StatusWebWebsite.Models.AgentAccess.SureSyncServiceSet.FindServiceByComputerName(Scheduler);
                if(ComServiceItem == null)
                {
                    throw new ApplicationException($"Scheduler={Scheduler} was not found. ");
                }

                ComServiceItem.StatusSendCommand(CmdRequest);

                if (CmdRequest.ExData != null)
                {
                    WebErrorMessage.Text = CmdRequest.ExData.Message;
                }

                List<Models.JobListModel> jobModel = new List<Models.JobListModel>();

                // The reply has one execution per line. Its tab-separated fields are name,
                // schedule flags, event time, execution id, relation id and schedule id. Lines
                // with fewer than six fields are skipped and extra fields are ignored. A field
                // that fails to convert throws, which abandons the whole list. Convert.ToDateTime
                // parses with the current culture.
                if(!string.IsNullOrEmpty(CmdRequest.CommandText))
                { 
                    string[] NewLine = { Environment.NewLine };
                    string[] lines = CmdRequest.CommandText.Split(NewLine, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string joblistLoop in lines)
                    {
                        if (!string.IsNullOrEmpty(joblistLoop))
                        {
                            string[] strFields = joblistLoop.Split('\t');
                            if (strFields.Length >= 6)
                            {
                                Models.JobListModel jobModelItem = new Models.JobListModel();
                                jobModelItem.JobName = strFields[0];
                                jobModelItem.SchedFlags = Convert.ToInt32(strFields[1]);
                                jobModelItem.EventTime = Convert.ToDateTime(strFields[2]);
                                jobModelItem.ExecId = Convert.ToInt64(strFields[3]);
                                jobModelItem.RelationId = Convert.ToInt32(strFields[4]);
                                jobModelItem.ScheduleId = Convert.ToInt32(strFields[5]);
                                jobModelItem.TimeZoneOffsetInMinutes = ZoneOffsetInMinutes;
                                jobModel.Add(jobModelItem);
                            }
                        }
                    }
                }
                // The combo's DataBind, which raised this handler, then builds its items from this
                // list; an empty reply yields an empty combo.
                comboJobs.DataSource = jobModel;
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + HttpUtility.HtmlEncode(SPIException.SPI_ExceptionMessage(ex));
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);

                ReqWait.Set();
            }
        }

        /// <summary>
        /// Adjusts the Excel export: it bolds row 1, doubles every column width (e.g. 100 becomes
        /// 200), and finds the column whose row 1 cell reads "Local Time". Columns and rows are
        /// walked from index 1 up to Count.
        /// </summary>
        protected void gridLog_BiffExporting(object sender, Telerik.Web.UI.GridBiffExportingEventArgs e)
        {
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".gridLog_BiffExporting", SPIBase.EnterExitTraceLevels.kDetails);

                Telerik.Web.UI.ExportInfrastructure.Row row1 = e.ExportStructure.Tables[0].Rows[1]; // Row 0 is the aggregates row
                row1.Style.Font.Bold = true;

                // Double width of each column
                int idxLocalTimeColumn = 0;
                const int ColWidthMultiplier = 2;
                for (int colLoopIdx = 1; colLoopIdx <= e.ExportStructure.Tables[0].Columns.Count; colLoopIdx++)
                {
                    var column = e.ExportStructure.Tables[0].Columns[colLoopIdx];
                    column.Width = column.Width * ColWidthMultiplier;

                    // Find "Local Time" column so we can format Dates in that column as date compatible with Excel
                    if (e.ExportStructure.Tables[0].Cells[colLoopIdx, 1].Text == "Local Time")
                    {
                        idxLocalTimeColumn = colLoopIdx;
                    }
                }

                // Format cells in "Local Time" column as date compatible with Excel
                for (int rowLoopIdx = 1; rowLoopIdx <= e.ExportStructure.Tables[0].Rows.Count; rowLoopIdx++)
                {
                    // An Excel number format, so the cells are treated as date-time values rather
                    // than text.
                    e.ExportStructure.Tables[0].Cells[idxLocalTimeColumn, rowLoopIdx].Format = "M/d/yyyy h:mm:ss AM/PM";
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }

        /// <summary>
        /// Handles exports started from the grid's own command items and sets column visibility
        /// before the grid exports. For CSV the columns are swapped as in btnExportCSV_Click. For
        /// Excel only the icon and time columns change. For PDF and Word only the icon column is
        /// hidden.
        /// </summary>
        protected void gridLog_ItemCommand(object sender, Telerik.Web.UI.GridCommandEventArgs e)
        {
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".gridLog_ItemCommand", SPIBase.EnterExitTraceLevels.kDetails);

                // Exporting individual column cells to Excel sheet that contain HTML is not well supported.
                // Instead export an alternate column with same data and all HTML removed
                if (e.CommandName == Telerik.Web.UI.RadGrid.ExportToCsvCommandName)
                {
                    gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
                    gridLog.MasterTableView.GetColumn("EventDesc").Visible = false;
                    gridLog.MasterTableView.GetColumn("EventDescForExport").Visible = true;
                    gridLog.MasterTableView.GetColumn("EventTimeMultiLine").Visible = false;
                    gridLog.MasterTableView.GetColumn("EventTime").Visible = true;
                }
                else if (e.CommandName == Telerik.Web.UI.RadGrid.ExportToExcelCommandName)
                {
                    gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
                    gridLog.MasterTableView.GetColumn("EventTimeMultiLine").Visible = false;
                    gridLog.MasterTableView.GetColumn("EventTime").Visible = true;
                }
                else if (e.CommandName == Telerik.Web.UI.RadGrid.ExportToPdfCommandName || e.CommandName == Telerik.Web.UI.RadGrid.ExportToWordCommandName)
                {
                    gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
                }
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }

        /// <summary>
        /// A different execution invalidates the old segments. The segment panels are hidden and
        /// the combo is reset to a single "1 of 1" item, so the next fetch starts at RangeStart 0
        /// and segmenting is worked out again from that reply.
        /// </summary>
        protected void comboJobs_SelectedIndexChanged(object sender, Telerik.Web.UI.RadComboBoxSelectedIndexChangedEventArgs e)
        {
            int SPIMethodExit = 0;

            try
            {
                SPIMethodExit = SPITracerBaseSource.cSPI.SPIEnter(ModuleName + ".comboJobs_SelectedIndexChanged", SPIBase.EnterExitTraceLevels.kDetails);

                // Turn off panel showing different segments of the log
                panelSegments.Visible = false;
                panelSegments2.Visible = panelSegments.Visible;

                // Create a combobox that lets user view each segment
                comboSegments.Items.Clear();
                Telerik.Web.UI.RadComboBoxItem combobItem = new Telerik.Web.UI.RadComboBoxItem($"1 of 1", "1");
                comboSegments.Items.Add(combobItem);
                comboSegments.SelectedIndex = 0;

                // Clear label that is only used when segmenting log
                lblRecordCount.Text = "";
            }
            catch (Exception ex)
            {
                SPIBaseSource.SPI_AssertErrAttach(ex);
                WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
            }
            finally
            {
                SPITracerBaseSource.cSPI.SPIExit(SPIMethodExit);
            }
        }
    }
}
