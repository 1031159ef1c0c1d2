/*
 * Shows the alerts stored for one job run, optionally narrowed to one sync job log, in a Telerik
 * grid, and lets the user mark alerts for retry or as resolved. The run ids come from the query
 * string. The refresh button validates the page and calls HookupRunLogData, which fills the job
 * labels, binds the alerts and, when there are none, explains why through WebErrorMessage. The
 * grid's NeedDataSource handler repeats the same alert query on every rebind. The perform-actions
 * button reads the row checkboxes, groups the marked alerts by job and sets retry flags, and every
 * database access opens and disposes its own StatusDataModel.
 */
using StatusWebWebsite.App_Data;
using StatusWebWebsite.Controls;
using StatusWebWebsite.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace StatusWebWebsite.Views.Alerts
{
    public partial class ViewAlerts : Page
    {
        /// <summary>
        /// Fills the job and server labels for one run log and binds its alerts to the grid. When
        /// no alert matches, it adds exactly one information message explaining why, chosen from
        /// the job's logging option, the "only last execution" checkbox and the run's error state.
        /// </summary>
        public void HookupRunLogData(long mftJobRunLogId, long? mftSyncJobLogId)
        {
            var webErrorMessage = WebErrorMessage;
            using (var db = new StatusDataModel())
            {
                //
                // Get the job info for the label.
                //
                var runLog = db.MftJobRunLogs
                               .Include(x => x.MftServer)
                               .Include(x => x.MftJob)
                               .Include(x => x.MftServer.MftCopyAgent)
                               .Single(x => x.MftJobRunLogId == mftJobRunLogId);
                // The Single query above throws if the run log id matches no row, so an unknown id
                // never reaches these labels. MftJob and MftServer are included eagerly so they
                // can be read here in the same query.
                lblJobName.Text = runLog.MftJob.SjiJobName;
                lblServer.Text = "Server: " + runLog.MftServer.ServerName;

                //
                // Get the alerts (view sorted order by MftAlertId desc).
                //
                var queryAlerts = (from mftAlert in db.vwMftAlerts
                                   where mftAlert.MftJobRunLogId == mftJobRunLogId
                                     && mftAlert.MftSyncJobLogId == mftSyncJobLogId
                                   select mftAlert).AsEnumerable();
                // The query is deferred, so Count() runs it once here and ToList() below runs it
                // again.
                if (queryAlerts.Count() == 0)
                {
                    //
                    // if there are no results, we need more info.
                    //
                    //  (If the sjiJobOption doesn't have logging turned on, no alerts were generated).
                    //

                    var sjiJobOption = (from jobOption in db.SjiJobOptions
                                        where jobOption.SjiJobOptionId == runLog.MftJob.SjiJobOptionId
                                        select jobOption).Single();

                    // A null never-use flag counts as false, so only an explicit true, or the
                    // last-execution checkbox, enters this branch.
                    if ((sjiJobOption.SjiJobOptionLogFileNeverUse ?? false)
                      || chkOnlyLastExec.Checked)
                    {
                        //
                        // Check if there are no runs at all in the range.
                        //
                        var queryNoRuns = from jobRunOption in db.MftJobRunOptions
                                          join jobRunLog in db.MftJobRunLogs on jobRunOption.MftJobRunLogId equals jobRunLog.MftJobRunLogId
                                          where jobRunLog.JobRunEndTime >= timeLow.DateInput.SelectedDate
                                          && jobRunLog.JobRunEndTime <= timeHigh.DateInput.SelectedDate
                                          && jobRunLog.MftJobRunLogId == mftJobRunLogId
                                          select jobRunLog;

                        // Unlike queryNoRuns, this ignores the date range and matches the run only
                        // by id. Both join to MftJobRunOptions, so a run log without an option row
                        // counts as "no runs".
                        var queryNoRunsLastExec = from jobRunOption in db.MftJobRunOptions
                                                  join jobRunLog in db.MftJobRunLogs on jobRunOption.MftJobRunLogId equals jobRunLog.MftJobRunLogId
                                                  where jobRunLog.MftJobRunLogId == mftJobRunLogId
                                                  select jobRunLog;

                        // The checkbox picks which of the two queries decides. For example, with
                        // the box cleared and the run ending outside the chosen dates, queryNoRuns
                        // is empty and the "no job runs" message is shown.
                        if ((chkOnlyLastExec.Checked && queryNoRunsLastExec.Count() == 0)
                          || (!chkOnlyLastExec.Checked && queryNoRuns.Count() == 0))
                        {
                            webErrorMessage.AddInformationMessage("No job runs found for the specified time period.");
                        }
                        else
                        {
                            // FirstOrDefault is not null here because the matching count was just
                            // found non-zero. A run without an error means there was simply
                            // nothing to alert on.
                            if ((chkOnlyLastExec.Checked && !queryNoRunsLastExec.FirstOrDefault().WasError)
                              || (!chkOnlyLastExec.Checked && !queryNoRuns.FirstOrDefault().WasError))
                            {
                                webErrorMessage.AddInformationMessage("No problems reported during the specified time period.");
                            }
                            else
                            {

                                webErrorMessage.AddInformationMessage("A Log File with dbUpate has not been run for this job, and therefore no alerts were generated and stored.  Please see the 'SureSync Status Web Server' job Options for dbUpdate requirements.");
                            }
                        }
                    }
                    else if (chkOnlyLastExec.Checked)
                    {
                        webErrorMessage.AddInformationMessage("No run data was found.  Please check that the most recent execution completed and the server's dbUpdate process has run, or clear the 'Display only last job execution' checkbox.");
                    }
                    else
                    {
                        //
                        // Check for General MFT error (UUID is likely not enabled).
                        //

                        var runLogErrorMessage = from jobRunLog in db.MftJobRunLogs
                                                 where jobRunLog.JobRunEndTime >= timeLow.DateInput.SelectedDate
                                                    && jobRunLog.JobRunEndTime <= timeHigh.DateInput.SelectedDate
                                                    && jobRunLog.MftJobRunLogId == mftJobRunLogId
                                                    && jobRunLog.MftSyncJobLogId == mftSyncJobLogId
                                                 select jobRunLog.RunReportGeneralMessage;

                        // RunReportGeneralMessage holds a run-level error text. A null means the
                        // run in range reported nothing, so the "no problems" message is used
                        // instead.
                        if (runLogErrorMessage.FirstOrDefault() != null)
                        {
                            // Calling FirstOrDefault again issues a second query for the same
                            // value.
                            webErrorMessage.AddInformationMessage(runLogErrorMessage.FirstOrDefault());
                        }
                        else
                        {
                            webErrorMessage.AddInformationMessage("No problems reported during the specified time period.");
                        }
                    }
                }

                // The grid is bound even when the list is empty, so it shows no rows alongside any
                // message added above.
                gridAlerts.DataSource = queryAlerts.ToList();
                gridAlerts.DataBind();
            }
        }

        /// <summary>
        /// Runs only when page validation passes, so the date pickers hold valid input before they
        /// are used in the range queries.
        /// </summary>
        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            Page.Validate();
            if (Page.IsValid)
            {
                // long.Parse throws if MftJobRunLogId is absent or not a number. A missing or
                // empty MftSyncJobLogId becomes 0, not null, so the filter then compares sync job
                // log ids with 0.
                HookupRunLogData(long.Parse(Request.QueryString["MftJobRunLogId"]), string.IsNullOrEmpty(Request.QueryString["MftSyncJobLogId"]) ? 0 : long.Parse(Request.QueryString["MftSyncJobLogId"]));
                // Rebind raises gridAlerts_NeedDataSource, which reloads the alerts from the query
                // string and applies this EventTime-descending sort.
                gridAlerts.MasterTableView.SortExpressions
                    .AddSortExpression("StatusAlert.EventTime DESC");
                gridAlerts.Rebind();
            }
        }

        /// <summary>
        /// Supplies alerts whenever the grid rebinds or pages, using the same filter as
        /// HookupRunLogData. The ids are re-read from the query string, so both paths show the same
        /// set.
        /// </summary>
        protected void gridAlerts_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            //
            // Get the alerts (view sorted order by MftAlertId desc).
            //
            using (var db = new StatusDataModel())
            {

                // Mirrors the refresh button: no MftSyncJobLogId in the query string means 0.
                long mftSyncJobLogId = 0;
                if (!string.IsNullOrEmpty(Request.QueryString["MftSyncJobLogId"]))
                {
                    mftSyncJobLogId = long.Parse(Request.QueryString["MftSyncJobLogId"]);
                }

                long mftJobRunLogId = long.Parse(Request.QueryString["MftJobRunLogId"]);
                var queryAlerts = (from mftAlert in db.vwMftAlerts
                                   where mftAlert.MftJobRunLogId == mftJobRunLogId
                                     && mftAlert.MftSyncJobLogId == mftSyncJobLogId
                                   select mftAlert).AsEnumerable();

                // ToList materialises the rows inside the using block; a deferred sequence
                // enumerated by the grid after the context is disposed could not run.
                gridAlerts.DataSource = queryAlerts.ToList();
            }
        }

        /// <summary>
        /// Collects the rows marked Retry and Resolved, applies the retries, rebinds, then passes
        /// the Resolved marks on grouped by job. The boolean results of the list builders and of
        /// ProcessRetryAlerts are not checked, so this confirmation message is added even after a
        /// save failure.
        /// </summary>
        protected void btnPerformActions_Click(object sender, EventArgs e)
        {
            //
            // Perform Retry.
            //
            List<AlertModel> listRetries = new List<AlertModel>();
            // Passing false makes the builder collect the marked alerts rather than compare them
            // with the database.
            BuildRetryList(listRetries, false);
            // The Resolved marks are read now, before the rebind below resets the checkboxes.
            List<AlertModel> listResolved = new List<AlertModel>();
            BuildResolvedList(listResolved, false);
            // Grouping by MftJobId lets ProcessRetryAlerts save once per job.
            ProcessRetryAlerts(listRetries.GroupBy(x => x.MftJobId));

            //
            // Rebind the data.
            //
            gridAlerts.Rebind();

            //
            // Perform Resolved.
            //
            ProcessResolvedAlerts(listResolved.GroupBy(x => x.MftJobId));

            //
            // Rebind the data.
            //
            gridAlerts.Rebind();

            WebErrorMessage.AddInformationMessage("Requested actions have been performed on the marked items.<br />Any changed data will be refreshed when you click the refresh button.");
        }

        /// <summary>
        /// With bCheckForChanges false, it appends every alert whose Retry checkbox is ticked and
        /// returns false. With true, it adds nothing and returns true if any ticked alert still has
        /// a false or null retry flag in MftAlerts. A data context is opened in both modes.
        /// </summary>
        private bool BuildRetryList(List<AlertModel> listRetry, bool bCheckForChanges)
        {
            using (var db = new StatusDataModel())
            {
                bool bFoundChanged = false;

                //
                // Run through each item to see if any are marked.
                //
                foreach (GridItem gridItem in gridAlerts.AllItems)
                {
                    // The cast assumes each grid item contains a CheckBox with id chkRetry;
                    // FindControl returning null would make the .Checked access throw.
                    if (((CheckBox)gridItem.FindControl("chkRetry")).Checked)
                    {
                        // The row's bound object is read back as AlertModel; its AlertId, MftJobId
                        // and sync ids drive the later updates.
                        AlertModel alert = (AlertModel)gridItem.DataItem;
                        if (bCheckForChanges)
                        {
                            //
                            // Get Record from database to compare to what the user has performed.
                            //
                            MftAlert test = (from m in db.MftAlerts
                                             where m.MftAlertId == alert.AlertId
                                                && (m.MftAlertRetryEvent == false || m.MftAlertRetryEvent == null)
                                             select m).FirstOrDefault();
                            // A matching row means the flag is unset in the database but ticked on
                            // the page, which counts as a change.
                            if (test != null)
                            {
                                //
                                // The database value was NOT checked, but now it is checked.
                                //
                                bFoundChanged = true;
                            }
                        }
                        else
                        {
                            listRetry.Add(alert);
                        }
                    }
                }
                // The result is true if at least one ticked row differs from the database, and it
                // is always false in collect mode.
                return bFoundChanged;
            }
        }

        /// <summary>
        /// Same two modes as BuildRetryList, using the chkResolved checkbox and the
        /// MftAlertEventResolved flag.
        /// </summary>
        private bool BuildResolvedList(List<AlertModel> listResolved, bool bCheckForChanges)
        {
            using (var db = new StatusDataModel())
            {
                bool bFoundChanged = false;

                //
                // Run through each item to see if any are marked.
                //
                foreach (GridItem gridItem in gridAlerts.AllItems)
                {
                    if (((CheckBox)gridItem.FindControl("chkResolved")).Checked)
                    {
                        // Alerts whose IsResolvedOriginal is already true are skipped, so a
                        // resolved alert is neither collected nor counted as a change.
                        AlertModel alert = (AlertModel)gridItem.DataItem;

                        //
                        // Check if the retry is already "resolved".
                        //
                        if (!alert.IsResolvedOriginal)
                        {
                            if (bCheckForChanges)
                            {
                                //
                                // Get Record from database to compare to what the user has performed.
                                //
                                MftAlert test = (from m in db.MftAlerts
                                                 where m.MftAlertId == alert.AlertId
                                                    && (m.MftAlertEventResolved == false || m.MftAlertEventResolved == null)
                                                 select m).FirstOrDefault();
                                if (test != null)
                                {
                                    //
                                    // The database value was NOT checked, but now it is checked.
                                    //
                                    bFoundChanged = true;
                                }
                            }
                            else
                            {

                                listResolved.Add(alert);
                            }
                        }
                    }
                }
                return bFoundChanged;
            }
        }

        /// <summary>
        /// Sets retry flags for the marked alerts, saving once per job group through a single
        /// shared context. It returns false at the first validation or update failure, leaving
        /// later groups unprocessed while groups saved earlier stay saved.
        /// </summary>
        private bool ProcessRetryAlerts(IEnumerable<IGrouping<long, AlertModel>> alertGroups)
        {
            using (var db = new StatusDataModel())
            {
                //
                // Set retry on MftSyncJobLog (only set if the record does NOT have retry set and the alert allows retry).
                //      Optimistic Concurrency will detect if a sync already processed the retry.
                //
                HashSet<long?> processed = new HashSet<long?>();
                // The processed set lives outside this loop, so each sync job log is flagged at
                // most once even if alerts in several groups point to it.
                foreach (var group in alertGroups)
                {
                    try
                    {
                        // The run log comes from the first alert in the group, and every alert in
                        // the group is then matched against that run log's sync job logs.
                        MftJobRunLog jobRunLog = db.MftJobRunLogs.Find(group.First().MftJobRunLogId);
                        foreach (AlertModel alert in group)
                        {
                            // An alert tied to a sync job log is retried through MftSyncJobLog;
                            // one without a sync job log is retried on its own MftAlert row.
                            if (alert.MftSyncJobLogId != null)
                            {
                                if (processed.Contains(alert.MftSyncJobLogId)) continue;
                                processed.Add(alert.MftSyncJobLogId);

                                // First throws if the run log has no sync job log with this id;
                                // that exception is not one of the two caught below.
                                MftSyncJobLog syncJobLog = (from x in jobRunLog.MftSyncJobLogs
                                                            where x.MftSyncJobLogId == alert.MftSyncJobLogId
                                                            select x).First();
                                // Comparing with != true also covers null flags. A log already
                                // marked retry or resolved, for example by a sync that ran after
                                // the page loaded, is left as is.
                                if (alert.AllowRetry
                                 && (syncJobLog.MftSyncJobLogRetryEvent != true)
                                 && syncJobLog.MftSyncJobLogResolvedEvent != true /*in case already resolved after Web Page was loaded*/)
                                {
                                    syncJobLog.MftSyncJobLogRetryEvent = true;
                                }
                            }
                            else
                            {
                                //
                                // Get the job run log MFT error record (update in case the most recent alert was deleted)
                                //
                                MftAlert runLogAlert = (from x in db.MftAlerts
                                                        where x.MftJobRunLogId == jobRunLog.MftJobRunLogId
                                                            && x.MftSyncJobLogId == alert.MftSyncJobLogId
                                                        select x).FirstOrDefault();

                                // Reloading the alert from the database means a deleted alert is
                                // simply skipped rather than failing.
                                if (runLogAlert != null)
                                {
                                    MftSyncJobLog syncJobLog = (from x in jobRunLog.MftSyncJobLogs
                                                                where x.MftSyncJobLogId == runLogAlert.MftSyncJobLogId
                                                                select x).FirstOrDefault();
                                    // Like the sync job log case, the flag is set only if the
                                    // alert is neither already retried nor resolved.
                                    if (runLogAlert.MftAlertRetryEvent != true
                                     && runLogAlert.MftAlertEventResolved != true /*in case already resolved after Web Page was loaded*/)
                                    {
                                        runLogAlert.MftAlertRetryEvent = true;
                                    }
                                }
                            }
                        }
                        // Each group is saved separately, so a failure in one group does not undo
                        // groups saved before it.
                        db.SaveAllowOptimisticConcurrency();
                    }
                    catch (DbEntityValidationException ex)
                    {
                        // Only the first validation error of the first failing entity is shown.
                        WebErrorMessage.AddInformationMessage(ex.Message + " Validation Error: " + ex.EntityValidationErrors.First().ValidationErrors.First().ErrorMessage);
                        return false;
                    }
                    catch (DbUpdateException ex)
                    {
                        // DbUpdateConcurrencyException derives from DbUpdateException, so a
                        // concurrency conflict raised by the save also ends up here.
                        WebErrorMessage.AddInformationMessage(ex.Message);
                        return false;
                    }
                }
                // True means every group was saved without a caught exception.
                return true;
            }
        }
    }
}
