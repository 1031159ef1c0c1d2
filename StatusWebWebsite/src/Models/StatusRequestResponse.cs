/*
 * A plain holder of public fields for one hub status request: the connector and request that were
 * sent, the id used to match reply pages to it, a wait event, an error slot, counts, and one list
 * per kind of reply item. It has no methods, so whoever fills it must set WaitEvent only after the
 * lists and counts are written.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MFTConnectorLib;

namespace StatusWebWebsite.Models
{
    /// <summary>
    /// One status request to the MFT hub and the reply it gathers, page by page, from
    /// MFTConnectorSet.HubStatuses; WaitEvent is set when the reply is complete.
    /// </summary>
    public class StatusRequestResponse
    {
        public MFTConnector MFTConnector;
        public MFTFileStatusRequest StatusReq;
        public Guid RequestId;
        /// <summary>
        /// Created unset, so a wait on it blocks until some caller sets it.
        /// </summary>
        public ManualResetEvent WaitEvent = new ManualResetEvent(false);
        public LandaRia.SPIException SPIEx;
        public long TotalItemsAvailable;

        /// <summary>
        /// Every list starts empty rather than null, so reply pages can be appended straight away.
        /// Only JobStatistics and CompletedActions hold typed items; the rest hold plain objects.
        /// </summary>
        public List<object> RuleSets = new List<object>();
        public List<object> ComputerGroups = new List<object>();
        public List<object> ServerItems = new List<object>();
        public List<object> VolumeStats = new List<object>();
        public List<MFTJobStatistics> JobStatistics = new List<MFTJobStatistics>();
        public List<object> RootPathItems = new List<object>();
        public List<object> FileItems = new List<object>();
        public List<object> Alerts = new List<object>();
        public List<MFTCompletedAction> CompletedActions = new List<MFTCompletedAction>();
        public List<object> SubfolderItems = new List<object>();

        public object SystemStatistics;
        public long FileStateRecordsAdded;
        public int NumOfflineMachines;
        public int NumOfflineVolumes;
        public int NumSystemUnresolvedAlerts;
        public string SystemMessage;
        public int TotalResolvedAlerts;
    }
}
