// Stands in for the maker's agent libraries (the sync schedulers and MFT hub services, which command
// other machines): the enums of SPIStdEnumLib and the machine name of SPIStdBaseWLib. Names that the
// site spells two ways for one slot are one value.
using System;

namespace SPIStdEnumLib
{
    public static class SPIEnums
    {
        [Flags]
        public enum PermissionGrantedFlags
        {
            None = 0, BlankFlag = 0, Deny = 0, kPermit_NO_ACCESS = 0,
            AccessReadFlag = 1, LimitedViewingRights = AccessReadFlag,
            AccessControlFlag = 2, StartTasks = AccessControlFlag,
            AccessScheduleFlag = 4, StopTasks = AccessScheduleFlag,
            NotYetChecked = 0x100
        }
        public enum SyncObjectTypes { None = 0, MirrorDir, SyncPair, Schedule, ScheduledSchedule, Monitor }
        public enum JobObjectStatus { BlankObject = 0, Idle, Running, Canceling, Stopping, MFTEnabled, MFTDisabled, Held }
        public enum SQL_BackupTypes { Full = 0, Diff = 1, Log = 2 }
        public enum SPISeverityLevels { Info = 0, Warning, Error }
    }

    public static class MFTEnums
    {
        public enum AlertFilter_FilterTypes
        {
            AlertFilter_FilterType_General = 0, AlertFilter_FilterType_FileSize, AlertFilter_FilterType_Overwrite,
            AlertFilter_FilterType_FileCountDirect, AlertFilter_FilterType_FileCountCumulative, AlertFilter_FilterType_CompareAlert,
            AlertFilter_FilterType_Volume, AlertFilter_FilterType_CryptoError,
            AlertFilter_FilterTypes_Activation = 100, AlertFilter_FilterTypes_Completion, AlertFilter_FilterTypes_Deadline,
            AlertFilter_FilterTypes_Exceptions, AlertFilter_FilterTypes_ExceptionsFailures, AlertFilter_FilterTypes_MachineId,
            AlertFilter_FilterTypes_MultiChange, AlertFilter_FilterTypes_Offline, AlertFilter_FilterTypes_Restore,
            AlertFilter_FilterTypes_RootPathDisabled, AlertFilter_FilterTypes_RootPathEnabled, AlertFilter_FilterTypes_ScheduleAltered,
            AlertFilter_FilterTypes_ScheduleDeleted, AlertFilter_FilterTypes_ScheduleDisabled, AlertFilter_FilterTypes_ScheduleEnabled,
            AlertFilter_FilterTypes_ScheduleStarted, AlertFilter_FilterTypes_Security, AlertFilter_FilterTypes_Warnings
        }
        [Flags]
        public enum AgentConfig_Flags { ACFlags_AllowBackgroundConnect = 1 }
    }
}

namespace SPIStdBaseWLib
{
    /// <summary>The name of this machine, as the schedulers know it.</summary>
    public class MachineName
    {
        public static MachineName LocalMachine { get; } = new MachineName();
        public string ComputerName { get; } = Environment.MachineName;
        public MachineName() { }
        public MachineName(string ComputerName) { this.ComputerName = ComputerName; }
        public string ComputerNameUpper => ComputerName.ToUpperInvariant();
    }
}

// Imported by the site with no member used.
namespace SPIBaseWLib { internal static class NamespaceOnly { } }
namespace StatusWebConfigurationLib { internal static class NamespaceOnly { } }
