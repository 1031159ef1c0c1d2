using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR;

using StatusWebWebsite.Models;

using LandaRia;
using static SPIStdEnumLib.SPIEnums;
using SPIStatusMonLib;

using static SPIBaseSource;

namespace StatusWebWebsite.Hubs
{
  /// <summary>
  /// This SignalR hub keeps static maps of all jobs and groups. It pushes each change only to
  /// connections whose cached permissions allow it, and it handles start and stop requests from
  /// clients.
  /// </summary>
  [HubName("JobStatusHub")]
  public class JobStatusHub : Hub
  {
    #region ========================= private/protected members
    private static string ModuleName = "JobStatusHub";

    /// <summary>
    /// Contains a list of all of the groups in the system.
    /// Updates to this list are delayed until GroupsForUser is calculated so
    /// that the security permission checks can be handled properly.
    /// </summary>
    private static Dictionary<string, JobStatusItemModel> s_AllGroups = new Dictionary<string, JobStatusItemModel>();

    /// <summary>
    /// Contains a list of all of the jobs and rulesets in the system.
    /// Updates to this list are delayed until GroupsForUser is calculated so
    /// that the security permission checks can be handled properly.
    /// </summary>
    private static Dictionary<string, JobStatusItemModel> s_AllJobs = new Dictionary<string, JobStatusItemModel>();

    /// <summary>
    /// Lock used for adding and removing from the dictionaries
    /// </summary>
    private static SPIMutexTraced s_LockUpdates = new SPIMutexTraced("s_LockUpdates");

    /// <summary>
    /// The hub context is fetched again on each access. It lets the static methods, which have no
    /// hub instance, send to clients.
    /// </summary>
    public static IHubContext SignalRHubCtx { get { return GlobalHost.ConnectionManager.GetHubContext<JobStatusHub>(); } }
    #endregion ========================= private/protected members

    #region ========================= public members
    /// <summary>
    /// Called when the status of the job changes.
    /// </summary>
    /// <param name="JobStatus">The entity updated by the server</param>
    /// <param name="IsNewJob">True if the job was added to the job list</param>
    private static void RefreshJobStatus(JobStatusItem JobStatus, bool IsNewJob)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".RefreshJobStatus");

        using (new SPIMutexWait(s_LockUpdates))
        {
          string JobKey = JobStatus.EntKey;
          JobStatusItemModel JobModel = null;
          Dictionary<string, JobStatusItemModel> ListToUpdate = s_AllJobs;
          if (JobStatus.IsGroup)
            ListToUpdate = s_AllGroups;

          // A status for a key that has not been added through AddJobStatus or AddGroupStatus is
          // dropped here. StatusItemChanged cannot create new entries.
          if (ListToUpdate.TryGetValue(JobKey, out JobModel))
          {
            // Refresh copies the new status, with its permission map, into the model before access
            // is recalculated from it.
            JobModel.Refresh(JobStatus);
            SignalRContext.UpdateAccessForAllConnections(JobModel);
            if (cSPI.cSPILog.LogIsActive)
            {
              if (JobStatus.IsGroup)
                cSPI.cSPILog.InsertMsg(String.Format("Refreshing group for key={0}, ListToUpdate.Count={1:n0}, IsNewJob={2}", JobKey, ListToUpdate.Count, IsNewJob), true, true);
              else
                cSPI.cSPILog.InsertMsg(String.Format("Refreshing job for key={0}, ListToUpdate.Count={1:n0}, IsNewJob={2}", JobKey, ListToUpdate.Count, IsNewJob), true, true);
            }
            SendUpdateToClient(JobModel, IsNewJob);
          }
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Sends a given job status to the clients
    /// </summary>
    /// <param name="JobModel"></param>
    /// <param name="IsNewJob">True if the job is being added to the model</param>
    private static void SendUpdateToClient(JobStatusItemModel JobModel, bool IsNewJob)
    {
      // The result has one entry for each distinct set of rights. Each entry carries the model
      // built for those rights and the connections that hold them, so a user never receives
      // CanStart or CanStop flags beyond their own.
      List<JobStatusItemModel.ModelWrapper> ListOfModelsToSend = JobModel.GetModelsToSend();

      //
      // If no one has access to this job, return
      //
      if (ListOfModelsToSend.Count == 0)
      {
        if (cSPI.cSPILog.LogIsActive)
          cSPI.cSPILog.InsertMsg("SendUpdateToClient has no subscribers for: " + Environment.NewLine + JobModel.ToString(), true, true);
        return;
      }

      if (cSPI.cSPILog.LogIsActive)
        cSPI.cSPILog.InsertMsg("SendUpdateToClient: " + Environment.NewLine + JobModel.ToString(), true, true);

      foreach (JobStatusItemModel.ModelWrapper MW in ListOfModelsToSend)
      {
        if (cSPI.cSPILog.LogIsActive)
          cSPI.cSPILog.InsertMsg(String.Format("Sending CanStart={0}, CanStop={1}, Destinations={2:n0} ", MW.ModelToSend.CanStart, MW.ModelToSend.CanStop, MW.ConnectionIdList.Count), true, true);

        // Groups and jobs go to different client callbacks, updateGroup and updateJob. The client
        // decides which list to update by which callback fires.
        if (JobModel.IsGroup)
          SignalRHubCtx.Clients.Clients(MW.ConnectionIdList).updateGroup(MW.ModelToSend);
        else
          SignalRHubCtx.Clients.Clients(MW.ConnectionIdList).updateJob(MW.ModelToSend);
      }
    }

    /// <summary>
    /// Adds group status to the system
    /// </summary>
    /// <param name="JobStatus">The entity to add</param>
    public static void AddGroupStatus(JobStatusItem JobStatus)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".AddGroupStatus");

        string JobKey = JobStatus.EntKey;
        JobStatusItemModel JobModel = null;
        using (new SPIMutexWait(s_LockUpdates))
        {
          bool IsNewJob = false;
          bool PermissionsChanged = false;

          // An existing group keeps its model instance. Only a change in the permission map
          // triggers the full per-connection access recalculation below.
          if (s_AllGroups.TryGetValue(JobKey, out JobModel))
          {
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg(String.Format("Updating existing group for Key={0}, s_AllGroups.Count={1:n0}", JobKey, s_AllGroups.Count), true, true);
            //
            // Update the permissions only if the list of groups has changed
            //
            if (JobStatus.GroupPermissions != null)
            {
              if (JobModel.BoundItem.GroupPermissions == null)
                PermissionsChanged = true;
              else if (JobModel.BoundItem.GroupPermissions.Count != JobStatus.GroupPermissions.Count)
                PermissionsChanged = true;
              else
              {
                // The maps are compared entry by entry in enumeration order. Identical maps whose
                // entries come in a different order still count as changed, which only costs one
                // extra recalculation.
                for (int i = 0; i < JobStatus.GroupPermissions.Count; i++)
                {
                  // Keys and values are compared with != on their static types. If these are
                  // reference types without operator overloads, equal content held in different
                  // instances also counts as a change.
                  if ((JobStatus.GroupPermissions.Keys.ElementAtOrDefault(i) != JobModel.BoundItem.GroupPermissions.Keys.ElementAtOrDefault(i))
                    || (JobStatus.GroupPermissions.Values.ElementAtOrDefault(i) != JobModel.BoundItem.GroupPermissions.Values.ElementAtOrDefault(i)))
                  {
                    PermissionsChanged = true;
                    break;
                  }
                }
              }
            }
          }
          else
          {
            // A new model must get access computed for every open connection before
            // RefreshJobStatus runs. Otherwise GetModelsToSend would find no subscribers.
            JobModel = new JobStatusItemModel(JobStatus);
            s_AllGroups.Add(JobKey, JobModel);
            IsNewJob = true;
            PermissionsChanged = true;
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg(String.Format("Added new group for Key={0}, s_AllGroups.Count={1:n0}, ScheduleName={2}", JobKey, s_AllGroups.Count, JobModel.ScheduleName), true, true);
          }

          if (PermissionsChanged)
            SignalRContext.UpdateAccessForAllConnections(JobModel);

          // RefreshJobStatus takes s_LockUpdates again while it is already held here. This relies
          // on SPIMutexWait allowing the same thread to enter twice.
          RefreshJobStatus(JobStatus, IsNewJob);
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Adds job status to the system
    /// </summary>
    /// <param name="JobStatus">The entity to add</param>
    public static void AddJobStatus(JobStatusItem JobStatus)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".AddJobStatus");

        string JobKey = JobStatus.EntKey;
        JobStatusItemModel JobModel = null;
        using (new SPIMutexWait(s_LockUpdates))
        {
          bool IsNewJob = false;
          bool PermissionsChanged = false;

          if (s_AllJobs.TryGetValue(JobKey, out JobModel))
          {
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg(String.Format("Updating existing job for Key={0}, s_AllJobs.Count={1:n0}", JobKey, s_AllJobs.Count), true, true);

            //
            // Update the permissions only if the list of groups has changed
            //
            if (JobStatus.GroupPermissions != null)
            {
              // This is the same permission-map comparison as in AddGroupStatus, applied to
              // s_AllJobs.
              if (JobModel.BoundItem.GroupPermissions == null)
                PermissionsChanged = true;
              else if (JobModel.BoundItem.GroupPermissions.Count != JobStatus.GroupPermissions.Count)
                PermissionsChanged = true;
              else
              {
                for (int i = 0; i < JobStatus.GroupPermissions.Count; i++)
                {
                  if ((JobStatus.GroupPermissions.Keys.ElementAtOrDefault(i) != JobModel.BoundItem.GroupPermissions.Keys.ElementAtOrDefault(i))
                    || (JobStatus.GroupPermissions.Values.ElementAtOrDefault(i) != JobModel.BoundItem.GroupPermissions.Values.ElementAtOrDefault(i)))
                  {
                    PermissionsChanged = true;
                    break;
                  }
                }
              }
            }
          }
          else
          {
            JobModel = new JobStatusItemModel(JobStatus);
            s_AllJobs.Add(JobKey, JobModel);
            IsNewJob = true;
            PermissionsChanged = true;

            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg(String.Format("Added new job for Key={0}, s_AllJobs.Count={1:n0}", JobKey, s_AllJobs.Count), true, true);
          }

          if (PermissionsChanged)
            SignalRContext.UpdateAccessForAllConnections(JobModel);

          //
          // For new jobs, it may be the first job for this group.  If so, we will need to call
          // "reloadJobsForGroup" on any connection that has this group open.
          //
          if (IsNewJob)
          { 
            List<SignalRContext> SignalRContextList;
            // The context list is copied while SignalRContexts is locked, so that lock is not held
            // while client calls are made.
            lock (SignalRContext.SignalRContexts)
            {
              SignalRContextList = new List<SignalRContext>(SignalRContext.SignalRContexts.Values);
            }

            foreach (SignalRContext CurrCtx in SignalRContextList)
            {
              Dictionary<string, JobStatusItemModel> JobList=null;

              //
              // If this connection has not reported jobs for this group, just ignore it.
              //
              if (CurrCtx.SPISession.FilteredJobsByGroup.TryGetValue(JobModel.GroupId, out JobList))
              {
                if (cSPI.cSPILog.LogIsActive)
                  cSPI.cSPILog.InsertMsg(String.Format("Adding Job Id={0} triggering ReloadJobsForGroup for GroupId={1}, ConnectionId={2}", 
                    JobModel.Id, JobModel.GroupId, CurrCtx.ConnectionId), true, true);

                SignalRHubCtx.Clients.Client(CurrCtx.ConnectionId).ReloadJobsForGroup(JobModel.GroupId);
              }
            }
          }

          // For a new job this sends the first updateJob. ReloadJobsForGroup above already made
          // the open group pages fetch their job list again.
          RefreshJobStatus(JobStatus, IsNewJob);
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Removes all jobs from the visibility list
    /// </summary>
    public static void ClearAllJobsInGroup(ObservableCollection<JobStatusItem> ChangedList)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".ClearAllJobsInGroup");

        // This only reacts when the cleared list is the status monitor's job collection. Changes
        // to any other collection are ignored.
        if (ChangedList != AgentAccess.cStatusMon.JobStatusItems)
          return;

        using (new SPIMutexWait(s_LockUpdates))
        {
          // The old values are copied before Clear so they can still be walked after s_AllJobs has
          // been emptied.
          List<JobStatusItemModel> OldJobs = new List<JobStatusItemModel>(s_AllJobs.Values);
          s_AllJobs.Clear();
          foreach (JobStatusItemModel CurrModel in OldJobs)
          {
          }
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Removes all job groups from the visibility list
    /// </summary>
    public static void ClearAllJobGroups()
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".ClearAllJobGroups");

        using (new SPIMutexWait(s_LockUpdates))
        {
          // The old groups are copied before Clear so each connection that had access can be sent
          // destroy.
          List<JobStatusItemModel> OldJobs = new List<JobStatusItemModel>(s_AllGroups.Values);
          s_AllGroups.Clear();
          foreach (JobStatusItemModel CurrModel in OldJobs)
          {
            JobDetailModel jobDetailModel = null;
            foreach (string cid in CurrModel.PermissionsForConnections.Keys)
            {
              // One detail model is built per group and sent to every connection that held access,
              // using the first connection's rights.
              if (jobDetailModel == null)
                jobDetailModel = CurrModel.CreateJobDetailModel(cid);
              SignalRHubCtx.Clients.Client(cid).destroy(jobDetailModel);
              if (cSPI.cSPILog.LogIsActive)
                cSPI.cSPILog.InsertMsg(String.Format("Removed Key={0}, ConnectionId={1}", CurrModel.BoundItem.EntKey, cid), true, true);
            }
          }
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Removes the job or group with the given Job Status from the visibility list.
    /// </summary>
    /// <param name="JobStatus"></param>
    public static void RemoveJobStatus(JobStatusItem JobStatus)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".RemoveJobStatus");

        using (new SPIMutexWait(s_LockUpdates))
        {
          JobStatusItemModel JobModel = null;

          string JobKey = JobStatus.EntKey;
          Dictionary<string, JobStatusItemModel> ListToUpdate = s_AllJobs;
          if (JobStatus.IsGroup)
            ListToUpdate = s_AllGroups;
          if (ListToUpdate.TryGetValue(JobKey, out JobModel))
          {
            ListToUpdate.Remove(JobKey);
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg(String.Format("Removed job key={0}, ListToUpdate.Count={1:n0}", JobKey, ListToUpdate.Count), true, true);
          }

          if (JobModel != null)
          {
            // destroy for a removed group goes only to the connections that may view it, with the
            // model built for their rights. For a removed job, only the pages that have that job's
            // group open are told to reload it.
            if (JobModel.IsGroup)
              foreach (JobStatusItemModel.ModelWrapper MW in JobModel.GetModelsToSend())
                SignalRHubCtx.Clients.Clients(MW.ConnectionIdList).destroy(MW.ModelToSend);
            else
            {
              //
              // Notify any connections that have reported this group that one of its jobs is gone
              //
              List<SignalRContext> SignalRContextList;
              lock (SignalRContext.SignalRContexts)
              {
                SignalRContextList = new List<SignalRContext>(SignalRContext.SignalRContexts.Values);
              }

              foreach (SignalRContext CurrCtx in SignalRContextList)
              {
                Dictionary<string, JobStatusItemModel> JobList = null;

                //
                // If this connection has not reported jobs for this group, just ignore it.
                //
                if (CurrCtx.SPISession.FilteredJobsByGroup.TryGetValue(JobModel.GroupId, out JobList))
                {
                  if (cSPI.cSPILog.LogIsActive)
                    cSPI.cSPILog.InsertMsg(String.Format("Deleting Job Id={0} triggering ReloadJobsForGroup for GroupId={1}, ConnectionId={2}",
                      JobModel.Id, JobModel.GroupId, CurrCtx.ConnectionId), true, true);

                  SignalRHubCtx.Clients.Client(CurrCtx.ConnectionId).ReloadJobsForGroup(JobModel.GroupId);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Called when the client wants to get the list of groups it should see
    /// </summary>
    public IEnumerable<JobStatusItemModel> ReadGroups()
    {
      int TraceIndex = 0;
      var FilteredGroups = new List<JobStatusItemModel>();
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".ReadGroups");

        using (new SPIMutexWait(s_LockUpdates))
        {
          SignalRContext SignalRCtx = SignalRContext.GetInstance(Context);

          // Each call to ReadGroups empties this connection's FilteredJobsByGroup, so any group
          // whose jobs were loaded before must load them again through GetJobsForGroup before job
          // additions or removals in that group cause a ReloadJobsForGroup call to this
          // connection.
          SignalRCtx.SPISession.FilteredJobsByGroup.Clear();

          var SortedGroups = s_AllGroups.Values.OrderBy(j => { return j.ScheduleName; }).ThenBy(j2 => { return j2.SchedulerName; }).ToList();
          foreach (JobStatusItemModel GroupModel in SortedGroups)
          {
            // Permissions are computed from the session at this moment. The per-connection cache
            // used by SendFullGroupList is not changed here.
            PermissionGrantedFlags JobPermission = SignalRCtx.SPISession.EffectivePermissions(GroupModel.BoundItem);

            //
            // Ignore groups the user does not have access to
            //
            if (0 == (JobPermission & PermissionGrantedFlags.LimitedViewingRights))
              continue;
            FilteredGroups.Add(GroupModel);
          }

          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg(String.Format("s_AllGroups={0:n0}, FilteredGroups={1:n0}",
              s_AllGroups.Count , FilteredGroups.Count), true, true);

          var ReadCtx = SignalRHubCtx;
          // The full group list goes out on a worker thread so ReadGroups can return without
          // waiting. The hub context is captured here because the worker does not use this hub
          // instance's Clients. The worker waits on s_LockUpdates, so it only starts sending once
          // this method has released the lock.
          Task.Factory.StartNew(() => SendFullGroupList(Context.ConnectionId, FilteredGroups, ReadCtx));
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
      return FilteredGroups;
    }

    /// <summary>
    /// Called when the client wants to get the list of groups it should see
    /// </summary>
    /// <param name="ConnectionId"></param>
    /// <param name="GroupList"></param>
    private void SendFullGroupList(string ConnectionId, List<JobStatusItemModel> GroupList, IHubContext ReadCtx)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".SendFullGroupList");

        //
        // Delay sending the group list to the client so the client
        // has a chance to see it
        //
        System.Threading.Thread.Sleep(500);

        using (new SPIMutexWait(s_LockUpdates))
        {
          // The connection may have dropped during the delay. DropConnection makes the lookup
          // return null, and then nothing is sent.
          SignalRContext SignalRCtx = SignalRContext.GetSignalRContext(ConnectionId);
          if (SignalRCtx == null)
          {
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg($"SignalR context not found for ConnectionId={ConnectionId}", true, true);
            return;
          }
          if (cSPI.cSPILog.LogIsActive)
          {
            string UserName = SignalRCtx.SPISession.IdentityName;
            cSPI.cSPILog.InsertMsg(String.Format("GroupList.Count={0:n0}, IdentityName={1}, ConnectionId={2}", GroupList.Count, UserName, ConnectionId), true, true);
          }

          int JobsSent = 0;
          foreach (JobStatusItemModel GroupModel in GroupList)
          {
            //
            // CreateJobDetailModel can modify the GroupModel, so we need to lock it when calling
            //
            PermissionGrantedFlags JobPermission = 0;
            lock (GroupModel.PermissionsForConnections)
            {
              // Permissions are read from the per-connection cache that NewSignalRContext and
              // UpdateAccessForAllConnections fill in. A group with no entry for this connection
              // is skipped and not sent.
              if (!GroupModel.PermissionsForConnections.TryGetValue(ConnectionId, out JobPermission))
                continue;       //This shouldn't happen, since we just updated this connection access
            }
            JobDetailModel _model = GroupModel.CreateJobDetailModel((JobPermission & PermissionGrantedFlags.StartTasks) != PermissionGrantedFlags.Deny,
              (JobPermission & PermissionGrantedFlags.StopTasks) != PermissionGrantedFlags.Deny);

            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg(String.Format("Sending Group JobDetailModel ScheduleName={0}, CommandButtonName={1}", _model.ScheduleName, _model.CommandButtonName), true, true);
            ReadCtx.Clients.Client(ConnectionId).updateGroup(_model);
            JobsSent++;
          }
          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg(String.Format("Sent {0:n0} of {1:n0} jobs to ConnectionId={2}", JobsSent, GroupList.Count, ConnectionId), true, true);
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Called by the web client when the user wants to start a job
    /// </summary>
    /// <param name="ScheduleName">The non-unique name of the job</param>
    /// <param name="SchedulerName">The unique name of the scheduler that contains this job</param>
    /// <param name="JobKey">The Job instance identifier</param>
    /// <param name="StartComment">Optional comment to be entered in the history file</param>
    public void StartJob(string ScheduleName, string SchedulerName, string JobKey, string StartComment)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".StartJob");

        if (cSPI.cSPILog.LogIsActive)
          cSPI.cSPILog.InsertMsg(String.Format("SchedulerName={0}, ScheduleName={1}, JobKey={2}", SchedulerName, ScheduleName, JobKey), true, true);

        SignalRContext SignalRCtx = SignalRContext.GetInstance(Context);

        JobStatusItemModel JobModel = null;
        using (new SPIMutexWait(s_LockUpdates))
        {
          // Only the lookup is done under s_LockUpdates. The model is used after the lock is
          // released, so it may already have been removed from s_AllJobs.
          s_AllJobs.TryGetValue(JobKey, out JobModel);
        }

        if (JobModel != null)
        {
          // A job that is already running is not started again.
          if (JobModel.IsBusy)
          {
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg("Job is already busy. ", true, true);
            return;
          }

          PermissionGrantedFlags Permissions = 0;
          // A missing entry leaves Permissions at 0, which counts as Deny and blocks the start.
          lock (JobModel.PermissionsForConnections)      //CreateJobDetailModel can modify the models, so we need to lock it when calling
          {
            JobModel.PermissionsForConnections.TryGetValue(SignalRCtx.ConnectionId, out Permissions);
          }
          if ((Permissions & PermissionGrantedFlags.StartTasks) != PermissionGrantedFlags.Deny)
          {
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg(String.Format("StartJob: {0}", JobModel.ScheduleName), true, true);

            //
            // We need a copy of all of this data because JobModel may be removed before the job starts.
            //
            AgentAccess.StartJob(JobModel.BoundItem.ScheduleName, JobModel.BoundItem.SchedulerName, JobModel.BoundItem.JobType, JobModel.BoundItem.DBGuid,
                                 JobModel.BoundItem.ProductId,
                                 SignalRCtx, StartComment, SignalRCtx.SPISession.IdentityName);
          }
          else
          {
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg("User lacks the permission to start the job. ", true, true);
          }
        }
        else
        {
          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg("Job was not found.", true, true);
        }
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Called by the web client when the user wants to stop a job
    /// </summary>
    /// <param name="ScheduleName">The non-unique name of the job</param>
    /// <param name="SchedulerName">The unique name of the scheduler that contains this job</param>
    /// <param name="JobKey">The Job instance identifier</param>
    /// <param name="StopComment">A comment to be placed in the history file</param>
    public void StopJob(string ScheduleName, string SchedulerName, string JobKey, string StopComment)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".StopJob");

        if (cSPI.cSPILog.LogIsActive)
          cSPI.cSPILog.InsertMsg(String.Format("SchedulerName={0}, ScheduleName={1}, JobKey={2}, StopComment={3}", SchedulerName, ScheduleName, JobKey, StopComment), true, true);

        SignalRContext SignalRCtx = SignalRContext.GetInstance(Context);

        JobStatusItemModel JobModel = null;
        using (new SPIMutexWait(s_LockUpdates))
        {
          s_AllJobs.TryGetValue(JobKey, out JobModel);
        }

        if (JobModel != null)
        {
          // Only a running job can be stopped. The overload below checks IsBusy again because
          // StopAllJobs calls it directly.
          if (JobModel.IsBusy)
            StopJob(JobModel, StopComment);
          else
          {
            if (cSPI.cSPILog.LogIsActive)
              cSPI.cSPILog.InsertMsg(String.Format("Job is not busy. JobSTatus={0}", JobModel.JobStatus), true, true);
          }
        }
        else
        {
          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg("Job was not found.", true, true);
        }
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Called by the web client when the user wants to stop a job
    /// </summary>
    /// <param name="JobModel">The job to stop</param>
    /// <param name="StopComment">Optional comment to be sent</param>
    protected void StopJob(JobStatusItemModel JobModel, string StopComment)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".StopJob");

        // Rights come from the calling connection, so StopAllJobs stops only the jobs this user is
        // allowed to stop.
        SignalRContext SignalRCtx = SignalRContext.GetInstance(Context);

        if (!JobModel.IsBusy)
        {
          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg("Job is not busy. ", true, true);
          return;
        }

        PermissionGrantedFlags Permissions = 0;
        lock (JobModel.PermissionsForConnections)      //CreateJobDetailModel can modify the models, so we need to lock it when calling
        {
          JobModel.PermissionsForConnections.TryGetValue(SignalRCtx.ConnectionId, out Permissions);
        }
        if ((Permissions & PermissionGrantedFlags.StopTasks) != PermissionGrantedFlags.Deny)
        {
          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg(String.Format("StopJob: {0}", JobModel.ScheduleName), true, true);

          // These values are read into locals before the call. If the model changes afterwards,
          // AgentAccess still gets this snapshot.
          Guid DBGuid = JobModel.BoundItem.DBGuid;
          Guid JobId = JobModel.BoundItem.JobId;
          string SchedulerName = JobModel.BoundItem.SchedulerName;
          bool IsSyncEndpoint = JobModel.BoundItem.IsSyncEndpoint;

          AgentAccess.StopJob(DBGuid, JobId, JobModel.BoundItem.ProductId, SchedulerName, IsSyncEndpoint,
                              SignalRCtx, StopComment);
        }
        else
        {
          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg("User lacks the permission to stop this job. ", true, true);
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Stop All Jobs
    /// </summary>
    public void StopAllJobs(string StopComment)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".StopAllJobs");

        // s_LockUpdates is held for the whole loop so s_AllJobs cannot change while it is
        // enumerated. Each stop has its own try block, so one failure does not skip the remaining
        // jobs.
        using (new SPIMutexWait(s_LockUpdates))
        {
          foreach (JobStatusItemModel Job in s_AllJobs.Values)
          {
            try
            {
              if (Job.IsBusy)
                StopJob(Job, StopComment);
            }
            catch (Exception ex)
            { 
              SPIBaseSource.SPI_AssertErrAttach(ex);
            }
          }
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Called when a new connection is made to SignalR
    /// </summary>
    public override Task OnConnected()
    { 
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".OnConnected");
        // GetInstance is called only for what it does: it creates or registers the context for
        // this connection. The result is not used.
        SignalRContext.GetInstance(Context);
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
      return base.OnConnected();
    }

    /// <summary>
    /// Called when Disconnect is called on the client, or when the client disconnects
    /// </summary>
    /// <param name="stopCalled">If True, Disconnect was called on the client.  Otherwise, True if JS was not hearing on the client.</param>
    /// <remarks>This method can often not be called, so SignalR will also detect that the client is gone if 40 seconds go by</remarks>
    public override Task OnDisconnected(bool stopCalled)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".OnDisconnected");
        // DropConnection runs when a connection closes. Failures are recorded with
        // EventSeverity.Off rather than asserted.
        SignalRContext.DropConnection(Context.ConnectionId);
      }
      catch (Exception ex)
      {
        cSPI.SPI_ErrAttach(0, "", false, -1, false, LandaRia.SPIBase.EventSeverity.Off, 0, ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
      return base.OnDisconnected(stopCalled);
    }

    /// <summary>
    /// Called when the connection is broken, but we can re-establish it
    /// </summary>
    public override Task OnReconnected()
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".OnReconnected");
        SignalRContext.GetInstance(Context);
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
      return base.OnReconnected();
    }

    public string ProcessAlertRequests()
    {
      // This always returns an empty string.
      return "";
    }
    public static bool TraceJS()
    {
      // The client uses this to know whether it should send trace output. It is true while the
      // server log is open.
      return cSPI.cSPILog.LogIsOpen();
    }

    /// <summary>
    /// Called when the server status message changes
    /// </summary>
    /// <param name="NewMsg">The message to send to users with permission to see this information</param>
    public static void StatusErrorMessagesChanged(string NewMsg)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".StatusErrorMessagesChanged");
        using (new SPIMutexWait(s_LockUpdates))
        {
          // The same server status message goes to every connected client.
          SignalRHubCtx.Clients.All.updateOfflineMsgs(NewMsg);
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Called when a new job status comes in
    /// </summary>
    /// <param name="StatusItem"></param>
    public static void StatusItemChanged(JobStatusItem StatusItem)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".StatusItemChanged");
        RefreshJobStatus(StatusItem, false);
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Called when the SignalR connection is established (at least once)
    /// </summary>
    /// <param name="Context">The SignalR context</param>
    public static void NewSignalRContext(SignalRContext Context)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".NewSignalRContext");
        using (new SPIMutexWait(s_LockUpdates))
        {
          if (cSPI.cSPILog.LogIsActive)
          {
            cSPI.cSPILog.InsertMsg(String.Format("Updating permissions for each job. s_AllJobs.Count={0:n0}, s_AllGroups.Count={1:n0}, IdentityName={2}", s_AllJobs.Count, s_AllGroups.Count, Context.SPISession.IdentityName) + Environment.NewLine +
              String.Format("    ConnectionId={0}", Context.ConnectionId) + String.Format(", Groups.Length={0:n0}", Context.SPISession.GroupsForUserString.Length), true, true);
            if (MvcApplication.TracePermissions)
            {
              StringBuilder GroupStr = new StringBuilder(4096);
              GroupStr.AppendFormat("Groups for {0}:", Context.SPISession.IdentityName);
              foreach (string CurrStr in Context.SPISession.GroupsForUser)
              {
                GroupStr.Append(Environment.NewLine);
                GroupStr.AppendFormat("    {0}", CurrStr);
              }
              cSPI.cSPILog.InsertMsg(GroupStr.ToString(), true, true);
            }
          }

          int NumJobsSubscribed = 0;
          // Access for this connection is computed against every known job and group, so later
          // updates can reach it. The return value counts how many items it can see.
          foreach (JobStatusItemModel CurrModel in s_AllJobs.Values)
          {
            if (CurrModel.UpdateAccessForConnection(Context))
              NumJobsSubscribed++;
          }

          foreach (JobStatusItemModel CurrModel in s_AllGroups.Values)
          {
            if (CurrModel.UpdateAccessForConnection(Context))
              NumJobsSubscribed++;
          }

          //
          // Send the offline message to just this user
          //
          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg(String.Format("NumJobsSubscribed={0:n0}", NumJobsSubscribed), true, true);

          // A new connection is given the current status message right away, since it missed
          // earlier broadcasts.
          SignalRHubCtx.Clients.Client(Context.ConnectionId).updateOfflineMsgs(AgentAccess.cStatusMon.StatusErrorMessages);
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Removes a connection from the permission lists of all jobs and groups
    /// </summary>
    /// <param name="ConnectionId"></param>
    public static void RemoveConnectionFromJobs(string ConnectionId)
    {
      int TraceIndex = 0;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".RemoveConnectionFromJobs");
        using (new SPIMutexWait(s_LockUpdates))
        {
          // The connection is removed from each item's per-connection cache, so later sends skip
          // it. Each removal is locked because that dictionary is also changed outside
          // s_LockUpdates.
          foreach (JobStatusItemModel CurrModel in s_AllJobs.Values)
          {
            lock (CurrModel.PermissionsForConnections)      //CreateJobDetailModel can modify the models, so we need to lock it when calling
            {
              CurrModel.PermissionsForConnections.Remove(ConnectionId);
            }
          }
          foreach (JobStatusItemModel CurrModel in s_AllGroups.Values)
          {
            lock (CurrModel.PermissionsForConnections)      //CreateJobDetailModel can modify the models, so we need to lock it when calling
            {
              CurrModel.PermissionsForConnections.Remove(ConnectionId);
            }
          }
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
    }

    /// <summary>
    /// Finds the model associated with a given job
    /// </summary>
    /// <param name="DBGuid">Recurring Schedule Database Key</param>
    /// <param name="ScheduleId">Schedule Identifier that is unique within its database</param>
    /// <param name="RuleSetId">The Rules Id that was run</param>
    /// <returns></returns>
    public static JobStatusItemModel FindJobModelForJob(Guid DBGuid, int ScheduleId, Guid RuleSetId)
    {
      int TraceIndex = 0;
      JobStatusItemModel JobModel = null;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".FindJobModelForJob");
        using (new SPIMutexWait(s_LockUpdates))
        {
          // The key must be built exactly as JobStatusItem.CreateJobKey builds EntKey, or the
          // lookup misses. A miss returns null.
          string JobKey = JobStatusItem.CreateJobKey(ScheduleId, DBGuid, RuleSetId);
          s_AllJobs.TryGetValue(JobKey, out JobModel);
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
        // The exception is rethrown after it is recorded, so callers see lookup failures.
        // Rethrowing this way replaces the original stack trace.
        throw ex;
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
      return JobModel;
    }


    /// <summary>
    /// Finds the model associated with a given group
    /// </summary>
    /// <param name="DBGuid">Recurring Schedule Database Key</param>
    /// <param name="SureSyncGroupId">Schedule Identifier that is unique within its database</param>
    /// <param name="MFTGroupId">The group Id</param>
    /// <returns></returns>
    public static JobStatusItemModel FindJobModelForGroup(Guid DBGuid, int SureSyncGroupId, Guid MFTGroupId)
    {
      int TraceIndex = 0;
      JobStatusItemModel JobModel = null;
      try
      {
        TraceIndex = cSPI.SPIEnter(ModuleName + ".FindJobModelForGroup");
        using (new SPIMutexWait(s_LockUpdates))
        {
          // The group key comes from CreateGroupKey. A key that does not match returns null.
          string GroupKey = JobStatusItem.CreateGroupKey(DBGuid, SureSyncGroupId, MFTGroupId);
          s_AllGroups.TryGetValue(GroupKey, out JobModel);
        }
      }
      catch (Exception ex)
      {
        SPIBaseSource.SPI_AssertErrAttach(ex);
        throw ex;
      }
      finally
      {
        cSPI.SPIExit(TraceIndex);
      }
      return JobModel;
    }


    public static IOrderedEnumerable<JobDetailModel> GetJobsForGroup(string GroupId, string ConnectionId)
    {
      List<JobDetailModel> FilteredJobDetails = new List<JobDetailModel>();
      using (new SPIMutexWait(s_LockUpdates))
      {
        SignalRContext SignalRCtx = SignalRContext.GetSignalRContext(ConnectionId);
        // If the connection is unknown, an empty ordered list is returned instead of null.
        if (SignalRCtx == null)
          return FilteredJobDetails.OrderBy(j => { return j.ScheduleName; });
        Dictionary<string, JobStatusItemModel> JobList = null;

        // This registers the group as open for this connection, so later additions and removals of
        // its jobs call ReloadJobsForGroup here. The list is rebuilt from scratch on every call.
        if (!SignalRCtx.SPISession.FilteredJobsByGroup.TryGetValue(GroupId, out JobList))
        {
          JobList = new Dictionary<string, JobStatusItemModel>();
          SignalRCtx.SPISession.FilteredJobsByGroup.Add(GroupId, JobList);
        }
        JobList.Clear();

        foreach (JobStatusItemModel JobModel in s_AllJobs.Values)
        {
          if (JobModel.IsGroup)
            continue;

          if (JobModel.GroupId != GroupId)
            continue;

          PermissionGrantedFlags JobPermission = SignalRCtx.SPISession.EffectivePermissions(JobModel.BoundItem);

          //
          // Remember this connection's access to this job
          //
          lock (JobModel.PermissionsForConnections)  //Lock in case user opens a page with the same name
          {
            // Rights are cached for every job in the group, including ones the user cannot see.
            // StartJob and StopJob read this cache, so a job that was never loaded here gets no
            // rights.
            if (JobModel.PermissionsForConnections.ContainsKey(ConnectionId))
              JobModel.PermissionsForConnections[ConnectionId] = JobPermission;
            else
              JobModel.PermissionsForConnections.Add(ConnectionId, JobPermission);
          }

          //
          // Ignore jobs the user does not have access to
          //
          if (0 == (JobPermission & PermissionGrantedFlags.LimitedViewingRights))
            continue;

          //
          // Send the jobs in this group only
          //
          JobList.Add(JobModel.Id, JobModel);

          JobDetailModel _model = JobModel.CreateJobDetailModel((JobPermission & PermissionGrantedFlags.StartTasks) != PermissionGrantedFlags.Deny,
            (JobPermission & PermissionGrantedFlags.StopTasks) != PermissionGrantedFlags.Deny);

          FilteredJobDetails.Add(_model);
          if (cSPI.cSPILog.LogIsActive)
            cSPI.cSPILog.InsertMsg(String.Format("JobDetailModel ScheduleName={0}, CommandButtonName={1}, StatusIconName={2}", _model.ScheduleName, _model.CommandButtonName, _model.StatusIconName), true, true);
        }
        if (cSPI.cSPILog.LogIsActive)
          cSPI.cSPILog.InsertMsg(String.Format("s_AllJobs={0:n0}, FilteredJobDetails.Count={1:n0}", s_AllJobs.Count, FilteredJobDetails.Count), true, true);
      }
      // The result is sorted by ScheduleName only. Jobs with the same name keep the order they had
      // in s_AllJobs.
      return FilteredJobDetails.OrderBy(j => { return j.ScheduleName; });
    }
    #endregion ========================= public members
  }
}
