/*
 * Holds one job's display data as plain settable properties with no logic. Some raw numbers, such
 * as NumAlerts, ItemsScanned and QueuedActions, sit beside preformatted string twins. Header
 * properties carry the labels shown next to several values. Nothing here keeps a number and its
 * Formatted twin in step, so whoever fills the model must set both.
 */
using System.Web;
using Kendo.Mvc.UI;
using SPIFileIOShared;
using static SPIBaseSource;
using SPIStdEnumLib;

namespace StatusWebWebsite.Models
{
    public class JobDetailModel
    {
        public string Id { get; set; }
        public string SchedulerName { get; set; }
        public string JobIconType { get; set; }
        public string StatusIconName { get; set; }
        public string ScheduleName { get; set; }
        public string ScheduleNameAndLinks { get; set; }
        public string CommandPath { get; set; }
        public string CommandButtonName { get; set; }
        /// <summary>
        /// The start and stop prompts are configured separately, each as a flag plus its own
        /// message text.
        /// </summary>
        public bool PromptForStartComment { get; set; }
        public string PromptForStartMessage{ get; set; }
        public bool PromptForStopComment { get; set; }
        public string PromptForStopMessage { get; set; }
        public int ScheduleId { get; set; }
        public int NumAlerts { get; set; }
        public string NumAlertsFormatted { get; set; }
        public int TotalAlerts { get; set; }
        public string TotalAlertsFormatted { get; set; }
        public int NumErrors { get; set; }
        public string NumErrorsFormatted { get; set; }
        public int NumExceptions { get; set; }
        public string NumExceptionsFormatted { get; set; }
        /// <summary>
        /// Locks and journal events exist only as formatted strings, with no raw count.
        /// </summary>
        public string NumLocksFormatted { get; set; }
        public string TotalJournalEventsFormatted { get; set; }

        /// <summary>
        /// Byte amounts are held only as preformatted strings, here and in BytesQueued and
        /// BytesTransmitted.
        /// </summary>
        public string BytesCopiedFormatted { get; set; }
        public long ItemsScanned { get; set; }
        public string ItemsScannedFormatted { get; set; }
        public string FoldersScannedFormatted { get; set; }
        public string ItemsAddedFormatted { get; set; }
        public string ItemsReplacedFormatted { get; set; }
        public string ItemsDeletedFormatted { get; set; }
        public string ItemsAlteredFormatted { get; set; }

        public string JobStatusDisplay { get; set; }
        public string DurationFormatted { get; set; }
        /// <summary>
        /// The header label is data like the value itself, so the text shown above JobStartStopTime
        /// can change per job.
        /// </summary>
        public string JobStartStopTimeHeader { get; set; }
        public string JobStartStopTime { get; set; }

        public int NumActiveTasks { get; set; }
        public string NumActiveTasksFormatted { get; set; }

        public long QueuedActions { get; set; }
        public string QueuedActionsFormatted { get; set; }

        public string NextExecution { get; set; }
        public string NextExecutionHeader { get; set; }

        /// <summary>
        /// These flags are independent booleans; nothing here enforces consistent combinations such
        /// as CanStart and CanStop.
        /// </summary>
        public bool IsBusy { get; set; }
        public bool IsSQLProtect { get; set; }
        public bool IsGroup { get; set; }
        public bool IsSchedule { get; set; }
        public bool IsEnabled { get; set; }
        public bool CanStart { get; set; }
        public bool CanStop { get; set; }

        public string BytesQueuedFormatted { get; set; }
        public string BytesTransmittedFormatted { get; set; }
        
        /// <summary>
        /// QueuedFolderScans is the only scan figure with a raw number; active scans, state scans
        /// and retries are string-only.
        /// </summary>
        public long QueuedFolderScans { get; set; }
        public string NumActiveScansFormatted { get; set; }
        public string ActiveScansHeader { get; set; }
        public string QueuedRetriesFormatted { get; set; }
        public string QueuedFolderScansFormatted { get; set; }
        public string FolderScansHeader { get; set; }
        public string QueuedStateScansFormatted { get; set; }
        public string StateScansHeader { get; set; }
        public string DurationHeader { get; set; }
        /// <summary>
        /// GroupId is a string, while ScheduleId is an int.
        /// </summary>
        public string GroupId { get; set; }
        public string NumComparesFormatted { get; set; }
        public string NumComparesHeader { get; set; }
        public string JobPackageLine { get; set; }
    }
}
