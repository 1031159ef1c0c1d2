using System;
using System.Threading.Tasks;
using System.Threading;
using System.Web.UI;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

using static SPIBaseSource;
using SPIComConfigLib;
using MFTConnectorLib;
using StatusWebWebsite.Models;

using LandaRia;
using SPIStdEnumLib;

using Telerik.Web.UI;

namespace StatusWebWebsite.Views.JobLog
{
  public partial class ViewMFTLog : System.Web.UI.Page
  {
    #region Properities

    protected Guid DBGuid
    {
      get { return GetPropertyValue<Guid>("DBGuid", System.Guid.Empty); }
      set { ViewState["DBGuid"] = value; }
    }

    protected Guid RuleSetId
    {
      get { return GetPropertyValue<Guid>("RuleSetId", System.Guid.Empty); }
      set { ViewState["RuleSetId"] = value; }
    }


    protected Int64 ExecId
    {
      get { return GetPropertyValue<Int64>("ExecId", 0); }
      set { ViewState["ExecId"] = value; }
    }

    protected int MaxRecordsPerQuery
    {
      get { return GetPropertyValue<int>("MaxRecordsPerQuery", 500); }
      set { ViewState["MaxRecordsPerQuery"] = value; }
    }

    protected string Scheduler
    {
      get { return GetPropertyValue<String>("Scheduler", ""); }
      set { ViewState["Scheduler"] = value; }
    }


    // Get property value from view state, otherwise return default null value (not found)
    public V GetPropertyValue<V>(string propertyName, V nullValue)
    {
      // Returns nullValue when the key is absent. A stored value of another type makes the cast
      // throw.
      return (this.ViewState[propertyName] == null ? nullValue : (V)this.ViewState[propertyName]);
    }
    #endregion Properities

    #region Events Management

    private static string ModuleName = "ViewMFTLog";

    protected void Page_Load(object sender, EventArgs e)
    {
      int trcSeq = 0;
      try
      {
        trcSeq = cSPI.SPIEnter(ModuleName + ".Page_Load", SPIBase.EnterExitTraceLevels.Basic);

        // Trace implies Debug. GetGridData picks the severity by checking Trace before Details.
        if (chkShowTrace.Checked) chkShowDetails.Checked = true;  // Trace implies Debug

        if (!this.IsPostBack)
        {
          // Make sure we have authenticated user for security purposes
          // We have an HttpSession, and HttpContext.
          SessionData SPISession = SessionData.FindOrCreateSessionData(this.Request, this.Response, this.User.Identity);
          // Redirect ends the response with a ThreadAbortException, which the catch below ignores
          // on purpose.
          if (string.IsNullOrEmpty(SPISession.IdentityName)) Response.Redirect(this.ResolveClientUrl("~/Account/Login"));

          // Set up initial date/time filtering
          dateLowDate.MinDate = SPIBase.DBDateZero;
          dateLowDate.MaxDate = SPIBase.DBDateSafeMax;
          dateLowDate.SelectedDate = dateLowDate.MinDate;
          dateHighDate.MinDate = SPIBase.DBDateZero;
          dateHighDate.MaxDate = SPIBase.DBDateSafeMax;
          // The high picker starts at the low picker's MaxDate. Both pickers share the same range,
          // so the default filter spans the whole allowed range.
          dateHighDate.SelectedDate = dateLowDate.MaxDate;

          // Get the query string sent by the caller
          string qs = Request.QueryString["DBGuid"];
          Guid parsedGuid = Guid.Empty;
          Guid.TryParse(qs, out parsedGuid);
          // A value in the query string wins. The route value is only tried when the query string
          // value is missing, unparsable, or Guid.Empty.
          if (parsedGuid == Guid.Empty)
            {
            SPIBase SPI = SPIBaseSource.cSPI;
            qs = SPI.SPI_StringFromObj(this.Page.RouteData.Values["DBGuid"]);
            Guid.TryParse(qs, out parsedGuid);
            }
          DBGuid = parsedGuid;


          qs = Request.QueryString["JobId"];
          parsedGuid = Guid.Empty;
          Guid.TryParse(qs, out parsedGuid);
          if (parsedGuid == Guid.Empty)
          {
            SPIBase SPI = SPIBaseSource.cSPI;
            qs = SPI.SPI_StringFromObj(this.Page.RouteData.Values["JobId"]);
            Guid.TryParse(qs, out parsedGuid);
          }
          RuleSetId = parsedGuid;


          qs = Request.QueryString["ExecId"];
          Int64 Id = 0;
          Int64.TryParse(qs, out Id);
          // An ExecId of 0 counts as missing, so a route value replaces it.
          if (Id == 0)
            {
            SPIBase SPI = SPIBaseSource.cSPI;
            qs = SPI.SPI_StringFromObj(this.Page.RouteData.Values["ExecId"]);
            Int64.TryParse(qs, out Id);
            }
          ExecId = Id;


          string sched = Request.QueryString["Scheduler"];
          if (String.IsNullOrEmpty(sched)) sched = SPIBaseSource.cSPI.SPI_StringFromObj(this.Page.RouteData.Values["Scheduler"]);
          Scheduler = sched;

          // Log these query parameters.
          if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
            {
            string logmsg = String.Format(
              "Scheduler={0}, RuleSetId={1}, ExecId={2:n0}, DBGuid={3}",
              sched,
              parsedGuid,
              Id,
              DBGuid);
            SPIBaseSource.cSPI.cSPILog.InsertMsg(logmsg, true, true);
            }



          // Get the name of the scheduler to label the log with.
          lblLogHeader.Text = String.Format("Log to display from {0}:", Server.HtmlEncode(sched));

          // Get the list of jobs.
          comboJobs.DataBind();

          // Set the execution id to the last execution on the list.
          if (comboJobs.Items.Count <= 1)
            {
            Id = -1;
            }
          else
            {
            comboJobs.SelectedIndex = comboJobs.Items.Count - 1;
            Id = Convert.ToInt64(comboJobs.SelectedValue);
            }
          }
        }
      catch (System.Threading.ThreadAbortException)
        {
        // Ignore this!
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }

    protected void gridLog_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".gridLog_NeedDataSource", SPIBase.EnterExitTraceLevels.Basic);
        using (ManualResetEvent ReqWait = new ManualResetEvent(false))
          {
          // Need to get the session data here on the ASP.NET thread.
          SessionData SPISession = SessionData.FindOrCreateSessionData(this.Request, this.Response, this.User.Identity);

          // Start the thread to do whatever is needed.
          Task.Factory.StartNew(() =>
          {
              GetGridData(ReqWait, SPISession);
          });
          // Blocks the ASP.NET request thread until GetGridData signals in its finally block. If
          // that Set call were removed, this wait would never return.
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
        cSPI.SPIExit(trcSeq);
        }
      }

    /// <summary>
    /// Runs on a worker thread and must always call ReqWait.Set, even on failure. The request
    /// thread waits on it with no timeout.
    /// </summary>
    private void GetGridData(ManualResetEvent ReqWait, SessionData SPISession)
      {
      // In a new thread so that the request wait event gets signaled even for errors.
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".GetGridData", SPIBase.EnterExitTraceLevels.Basic);

        // Find the Scheduler Agent.
        MFTConnectorLib.MFTConnector SchedAgent = AgentAccess.MFTConnSet.FindOrCreateMFTConnector(Scheduler, "", MFTEnums.AgentConfig_Flags.ACFlags_AllowBackgroundConnect);


        // Get the offset between local time and GMT so that times can be displayed in local time.
        int ZoneOffsetInMinutes = int.MinValue;
        // int.MinValue means no offset was known; it stays when the cookie is missing. A cookie
        // that does not parse gives 0, because TryParse writes 0 on failure.
        if (Request.Cookies["ZoneOffsetMinutes"] != null) int.TryParse(Request.Cookies["ZoneOffsetMinutes"].Value, out ZoneOffsetInMinutes);


        Int64 ExecIdToUse = ExecId;
        // An index of 0 is the "[No Filtering by Job Execution]" row, whose ExecId is left at its
        // default. Any selected row therefore overrides the ExecId from the query string.
        if (comboJobs.SelectedIndex >= 0) ExecIdToUse = Convert.ToInt64(comboJobs.SelectedValue);


        // Get the log itself from the scheduler agent.
        // Build up the request
        txtFileName.Text = (txtFileName.Text ?? "").Trim();
        MFTFileStatusRequest FSReq = new MFTFileStatusRequest();
        FSReq.CommandType = MFTConnectorLib.MFTFileStatusRequest.CommandTypes.CmdType_GetMFTLogOutput;
        FSReq.ExecId = ExecIdToUse;
        FSReq.GroupId = Guid.Empty;
        FSReq.InstanceId = 0;
        FSReq.ParentFolderId = 0;
        FSReq.RequestId = System.Guid.NewGuid();
        FSReq.RootPathId = System.Guid.Empty;
        FSReq.RuleSetId = RuleSetId;
        FSReq.ServerId = 0;
        FSReq.SubfolderPath = txtFileName.Text;
        FSReq.TotalItemsReported = 0;
        FSReq.VolumeId = 0;
        // Sends the user's groups so the agent can limit what it returns.
        FSReq.RequesterGroups = String.Join(",", SPISession.GroupsForUser);

        // What segment are we returning?
        int Segment = 1;
        if (comboSegments.SelectedIndex >= 0) Segment = Convert.ToInt32(comboSegments.SelectedValue);

        // This is a 1-based record offset. For example, segment 3 at 500 records per query starts
        // at record (3 - 1) * 500 + 1 = 1,001.
        FSReq.RangeStart = (Segment - 1) * MaxRecordsPerQuery + 1;
        FSReq.RangeNumRecords = MaxRecordsPerQuery;

        if (!dateLowDate.SelectedDate.HasValue) FSReq.LowDate = SPIBase.DBDateZero;
        else FSReq.LowDate = dateLowDate.SelectedDate.Value;

        if (!dateHighDate.SelectedDate.HasValue) FSReq.HighDate = SPIBase.DBDateSafeMax;
        else FSReq.HighDate = dateHighDate.SelectedDate.Value;

        // The sentinel bounds are sent unconverted so the open ends of the range stay exactly at
        // the values the agent compares against. Only real user-chosen dates are shifted to UTC,
        // by the browser's offset that the grid shows its times in.
        if (FSReq.LowDate != SPIBase.DBDateZero && ZoneOffsetInMinutes != int.MinValue)
          {
          FSReq.LowDate = FSReq.LowDate.AddMinutes(-ZoneOffsetInMinutes);
          }
        if (FSReq.HighDate < SPIBase.DBDateSafeMax && ZoneOffsetInMinutes != int.MinValue)
          {
          FSReq.HighDate = FSReq.HighDate.AddMinutes(-ZoneOffsetInMinutes);
          }


          FSReq.Flags = MFTFileStatusRequest.MFTFileStatusRequest_Flags.ReqFlag_NoFlags;
        if (chkShowAdds.Checked) FSReq.Flags |= MFTFileStatusRequest.MFTFileStatusRequest_Flags.ReqFlag_FilterShowAdds;
        if (chkShowReplaces.Checked) FSReq.Flags |= MFTFileStatusRequest.MFTFileStatusRequest_Flags.ReqFlag_FilterShowReplaces;
        if (chkShowDeletes.Checked) FSReq.Flags |= MFTFileStatusRequest.MFTFileStatusRequest_Flags.ReqFlag_FilterShowDeletes;
        if (chkShowAlters.Checked) FSReq.Flags |= MFTFileStatusRequest.MFTFileStatusRequest_Flags.ReqFlag_FilterShowAlters;

        // Display order goes up instead of reverse chronogogical order.
        FSReq.Flags |= MFTFileStatusRequest.MFTFileStatusRequest_Flags.ReqFlag_SortStateDesc;

        FSReq.Flags |= MFTFileStatusRequest.MFTFileStatusRequest_Flags.ReqFlag_IncludeEvents;



        if (chkShowTrace.Checked)
          {
          FSReq.EventSeverity = SPIBase.EventSeverity.ES_Trace;
          }
        else if (chkShowDetails.Checked)
          {
          FSReq.EventSeverity = SPIBase.EventSeverity.ES_Debug;
          }
        else
          {
          // Default is no trace
          FSReq.EventSeverity = SPIBase.EventSeverity.ES_Info;
          }


        // This request is special in that:
        // It uses an Agent that is not in the scheduler group.
        StatusRequestResponse rsp = AgentAccess.RequestStatus(FSReq, SchedAgent);
        // An agent error is shown, but any actions that came back with it are still bound.
        if (rsp.SPIEx != null) WebErrorMessage.Text = Server.HtmlEncode(rsp.SPIEx.Message);

          if (rsp.CompletedActions != null)
          {
          List<MFTLogModel> Log = null;
          Log = rsp.CompletedActions.Select(l => new StatusWebWebsite.Models.MFTLogModel()
            {
            LogRecord = l,
            TimeZoneOffsetInMinutes = ZoneOffsetInMinutes
            }).ToList();


          if (SPIBaseSource.cSPI.cSPILog.LogIsActive)
            {
            foreach (var item in Log)
              {
              SPIBaseSource.cSPI.cSPILog.InsertMsg(item.ToString(), true, true);
              }
            }


          gridLog.DataSource = Log;

          // Is there more than one log segment? If so, adjust the display. This only applies if we are
          // Displaying the first segmen. When we display any other segment, we don't know how many segments we have.
          if (Log.Count < rsp.TotalItemsAvailable && Segment == 1 && Log.Count > 0)
            {
            // Tell this object how many records are actually in it. This is relevant for segmented logs because
            // we will take what this thinks is the requested records per segment and divide the total by this number
            // to get the actual number of segments in this log.
            MaxRecordsPerQuery = Log.Count;

            // Display the panel that offers the segment to go to.
            panelSegments.Visible = true;
            panelSegments2.Visible = panelSegments.Visible;

            // Count the number of segments in the log.
            lblRecordCount.Text = String.Format("There are {0:n0} records in this log.", rsp.TotalItemsAvailable);
            // Ceiling division with integer arithmetic. For example, 1,234 total records at 500
            // per segment gives (1233 / 500) + 1 = 3 segments. The "- 1 ... + 1" form keeps an
            // exact multiple such as 1,000 at 2 segments instead of 3.
            int NumberOfQueries = (int)((rsp.TotalItemsAvailable - 1) / MaxRecordsPerQuery + 1);

            // Populate the combobox with the number of query segments there are.
            comboSegments.Items.Clear();
            for (int i = 1; i <= NumberOfQueries; i++)
              {
              RadComboBoxItem item = new RadComboBoxItem(String.Format("{0:n0} of {1:n0}", i, NumberOfQueries), i.ToString());
              comboSegments.Items.Add(item);
              }

            // Set the default item to the first log segment.
            comboSegments.SelectedIndex = 0;
            }
          }
        else
          {
          // An empty list keeps the grid bindable when no actions are returned.
          gridLog.DataSource = new List<MFTLogModel>();
          }
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
        finally
        {
        cSPI.SPIExit(trcSeq);
        // This must stay last in the finally block, so the waiting request thread only resumes
        // after the grid data source and error text are set.
        ReqWait.Set();
        }
    }
    protected void btnExportExcel_Click(object sender, EventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".btnExportExcel_Click", SPIBase.EnterExitTraceLevels.Basic);

        // We want no button images here as we just want the icons. Well, in the source code, we want the icon image source to point
        // to the image file only because that works on both the screen as for export. However, buttons end up with images which we don't want.
        // So, just make these columns not visible.
        gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;

        // Replace the multiline column with a column that should not have multiline data on it.
        gridLog.MasterTableView.GetColumn("EventTimeMultiLine").Visible = false;
        gridLog.MasterTableView.GetColumn("EventTime").Visible = true;
        gridLog.MasterTableView.GetColumn("EventDesc").Visible = false;
        gridLog.MasterTableView.GetColumn("EventDescForExport").Visible = true;

        gridLog.MasterTableView.ExportToExcel();
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }

    protected void btnExportWord_Click(object sender, EventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".btnExportWord_Click", SPIBase.EnterExitTraceLevels.Basic);
        gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
        gridLog.MasterTableView.ExportToWord();
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }

    protected void btnExportPDF_Click(object sender, EventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".btnExportPDF_Click", SPIBase.EnterExitTraceLevels.Basic);

        // See notes in Export Excel
        gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;

        gridLog.MasterTableView.ExportToPdf();
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }

    protected void btnExportCSV_Click(object sender, EventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".btnExportCSV_Click", SPIBase.EnterExitTraceLevels.Basic);

        // See notes in Export Excel
        gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;

        gridLog.MasterTableView.GetColumn("EventDesc").Visible = false;
        gridLog.MasterTableView.GetColumn("EventDescForExport").Visible = true;

        gridLog.MasterTableView.GetColumn("EventTimeMultiLine").Visible = false;
        gridLog.MasterTableView.GetColumn("EventTime").Visible = true;

        gridLog.MasterTableView.ExportToCSV();
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }

    protected void btnRefresh_Click(object sender, EventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".btnRefresh_Click", SPIBase.EnterExitTraceLevels.Basic);
        gridLog.Rebind();
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }

    protected void comboJobs_DataBinding(object sender, EventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".comboJobs_DataBinding", SPIBase.EnterExitTraceLevels.Basic);

        // Need to get the session data here on the ASP.NET thread.
        SessionData SPISession = SessionData.FindOrCreateSessionData(this.Request, this.Response, this.User.Identity);

        using (ManualResetEvent ReqWait = new ManualResetEvent(false))
          {
          // Start the thread to do whatever is needed.
          Task.Factory.StartNew(() =>
          {
              GetJobsList(ReqWait, SPISession);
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
        cSPI.SPIExit(trcSeq);
        }
      }

    private void GetJobsList(ManualResetEvent ReqWait, SessionData SPISession)
      {
      // In a new thread so that the request wait event gets signaled even for errors.
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".GetJobsList", SPIBase.EnterExitTraceLevels.Basic);

        // Find the Scheduler Agent.
        MFTConnectorLib.MFTConnector SchedAgent = AgentAccess.MFTConnSet.FindOrCreateMFTConnector(Scheduler, "", MFTEnums.AgentConfig_Flags.ACFlags_AllowBackgroundConnect);


        // Get the offset between local time and GMT so that times can be displayed in local time.
        int ZoneOffsetInMinutes = int.MinValue;
        if (Request.Cookies["ZoneOffsetMinutes"] != null) int.TryParse(Request.Cookies["ZoneOffsetMinutes"].Value, out ZoneOffsetInMinutes);

        // Find the selected ruleset so we can get the name of it.
        JobStatusItemModel JobInfo = Hubs.JobStatusHub.FindJobModelForJob(DBGuid, 0, RuleSetId);
        if (JobInfo == null)
          {
          WebErrorMessage.Text = "Job was not found. ";
          }
        else
          {

          // Get the actions for a job execution on a rule set.
          MFTFileStatusRequest FSReq = new MFTFileStatusRequest();
          FSReq.CommandType = MFTConnectorLib.MFTFileStatusRequest.CommandTypes.CmdType_GetJobExecs;
          FSReq.RequestId = System.Guid.NewGuid();
          FSReq.RuleSetId = RuleSetId;
          FSReq.HighDate = SPIBase.DBDateSafeMax;
          FSReq.LowDate = SPIBase.DBDateZero;
          FSReq.Flags = MFTFileStatusRequest.MFTFileStatusRequest_Flags.ReqFlag_NoFlags;
          FSReq.RequesterGroups = String.Join(",", SPISession.GroupsForUser);

          StatusRequestResponse rsp = AgentAccess.RequestStatus(FSReq, SchedAgent);

          if (rsp.SPIEx != null) WebErrorMessage.Text = Server.HtmlEncode(rsp.SPIEx.Message);
          else if (rsp.JobStatistics == null) WebErrorMessage.Text = "No Job Statistics were returned. ";
          else
            {
            List<JobListModel> JobHistory = rsp.JobStatistics.Where(j =>
              {
              if (j.RuleSetId != RuleSetId) return false;
              // A run is listed if it has finished, meaning its end is neither sentinel, or if it
              // is still open but has already done some work. Runs that are unfinished with no
              // activity are dropped.
              if (j.JobEnd != SPIBase.DBDateZero && j.JobEnd != SPIBase.DBDateSafeMax) return true;
              if (j.LogicalBytesCopied > 0 || j.FileStateCompares > 0 || j.NumErrors > 0 || j.ItemsDeleted > 0 || j.ItemsAltered > 0) return true;
              return false;
              }).OrderBy(j => j.JobStart).Select(j => new StatusWebWebsite.Models.JobListModel()
              {
              EventTime = j.JobStart,
              ExecId = j.ExecId,
              JobName = JobInfo.BoundItem.ScheduleName,
              SchedFlags = 0,
              TimeZoneOffsetInMinutes = ZoneOffsetInMinutes
              }).ToList();

            // Add to the first row in the combo to show the entire log.
            StatusWebWebsite.Models.JobListModel item = new JobListModel()
            {
            EventTime = SPIBase.DBDateZero,
            JobName = "[No Filtering by Job Execution]",
            };
            // The unfiltered entry always goes first, so index 0 means the whole log. Page_Load
            // relies on a count of 1 or less meaning there are no real executions.
            JobHistory.Insert(0, item);

            comboJobs.DataSource = JobHistory;
            }
          }
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        // Same rule as in GetGridData: signal only after comboJobs.DataSource is set, so the
        // DataBind in Page_Load has data to bind.
        ReqWait.Set();
        }
    }
    #endregion
    protected void gridLog_BiffExporting(object sender, GridBiffExportingEventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".gridLog_BiffExporting", SPIBase.EnterExitTraceLevels.Basic);

        // Bold the headers and resize the width.
        Telerik.Web.UI.ExportInfrastructure.Row headerRow = e.ExportStructure.Tables[0].Rows[1];
        headerRow.Style.Font.Bold = true;
        int LocalTimeColumnNumber = 0;
        // Column widths are doubled so the exported text is not cut off.
        for (int i = 1; i <= e.ExportStructure.Tables[0].Columns.Count; i++)
          {
          var column = e.ExportStructure.Tables[0].Columns[i];
          column.Width = column.Width * 2;
          // Cells are indexed as [column, row]. If no header reads "Local Time", the column stays
          // 0 and the format is applied to column index 0.
          if (e.ExportStructure.Tables[0].Cells[i, 1].Text == "Local Time") LocalTimeColumnNumber = i;

          }

        //Apply Date and Time Format 
        for (int i = 1; i <= e.ExportStructure.Tables[0].Rows.Count; i++)
          {
          e.ExportStructure.Tables[0].Cells[LocalTimeColumnNumber, i].Format = "M/d/yyyy h:mm:ss AM/PM";
          }
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }

    /// <summary>
    /// The command names match the built-in export commands, so the same column swaps apply when
    /// the grid exports through its own command items and not only through the page buttons.
    /// </summary>
    protected void gridLog_ItemCommand(object sender, GridCommandEventArgs e)
    {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".gridLog_ItemCommand", SPIBase.EnterExitTraceLevels.Basic);

        // The icon column is at the beginning and is the cause of the rendering problems on the Excel file. Setting it
        // invisible has no effect on the screen as the grid stores icon url rather than the icon image.
        // However, it affects the TotalWidth calculation.
        if (e.CommandName == RadGrid.ExportToCsvCommandName)
          {
          gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
          gridLog.MasterTableView.GetColumn("EventDesc").Visible = false;
          gridLog.MasterTableView.GetColumn("EventDescForExport").Visible = true;

          // Replace the multiline column with a column that should not have multiline data on it.
          gridLog.MasterTableView.GetColumn("EventTimeMultiLine").Visible = false;
          gridLog.MasterTableView.GetColumn("EventTime").Visible = true;
          }
        else if (e.CommandName == RadGrid.ExportToExcelCommandName)
          {
          gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;

          // Replace the multiline column with a column that should not have multiline data on it.
          gridLog.MasterTableView.GetColumn("EventTimeMultiLine").Visible = false;
          gridLog.MasterTableView.GetColumn("EventTime").Visible = true;
          }
        else if (e.CommandName == RadGrid.ExportToPdfCommandName || e.CommandName == RadGrid.ExportToWordCommandName)
          {
          gridLog.MasterTableView.GetColumn("EventIconPath").Visible = false;
          }
      }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }
    protected void comboJobs_SelectedIndexChanged(object sender, RadComboBoxSelectedIndexChangedEventArgs e)
      {
      int trcSeq = 0;
      try
        {
        trcSeq = cSPI.SPIEnter(ModuleName + ".comboJobs_SelectedIndexChanged", SPIBase.EnterExitTraceLevels.Basic);

        // Because the query parameters have changed, reset back from query segments.
        panelSegments.Visible = false;
        panelSegments2.Visible = panelSegments.Visible;

        // Populate the combobox with the number of query segments there are.
        comboSegments.Items.Clear();
        // The value "1" is parsed as the segment number in GetGridData.
        RadComboBoxItem item = new RadComboBoxItem("1 of 1", "1");
        comboSegments.Items.Add(item);

        // Set the default item to the first log segment.
        comboSegments.SelectedIndex = 0;

        lblRecordCount.Text = string.Empty;
        }
      catch (Exception ex)
        {
        SPIBaseSource.SPI_AssertErrAttach(ex, "", "");
        WebErrorMessage.Text = "An unexpected error occurred. " + SPIException.SPI_ExceptionMessage(ex);
        }
      finally
        {
        cSPI.SPIExit(trcSeq);
        }
      }
    }
}
