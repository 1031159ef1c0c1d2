/*
 * Wraps a StatusAlert for display and derives read-only values from it: its ids, a retry flag, a
 * type label, a local event time and a resolved tooltip. TimeZoneOffsetInMinutes and the
 * RetryEvent and IsResolved flags are plain settable state. Every derived getter dereferences
 * StatusAlert, so StatusAlert must be set before any of them is read.
 */
using System;
using System.Web;

using SPIBaseWLib;
using SPIStdEnumLib;
using SPIFileIOShared;

namespace StatusWebWebsite.Models
{
    public class AlertModel
    {
        public int AlertId
        {
            get { return StatusAlert.AlertId; }
        }

        public Guid MFTAlertId
        {
            get { return StatusAlert.MFTAlertId; }
        }

        public int TimeZoneOffsetInMinutes { get; set; }

        // alerts
        public StatusAlert StatusAlert { get; set; }

        /// <summary>
        /// True only when the alert has a non-empty DisplayPath and is linked to a relation
        /// (RelationId &gt; 0) or a rule set (non-empty RuleSetId). It must also either not be
        /// Offline or be in the AutoRetry category. For example, an Offline alert with RelationId 3
        /// and a different category gives false.
        /// </summary>
        public bool AllowRetry
        { 
            get 
            {
                if(!String.IsNullOrEmpty(StatusAlert.DisplayPath))
                {
                    if(StatusAlert.RelationId > 0 || StatusAlert.RuleSetId != Guid.Empty)
                    { 
                        return StatusAlert.AlertType != MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Offline || StatusAlert.EventCategory == LandaRia.SPIBase.EventCategory.AutoRetry;
                    }
                    return false;
                }
                return false;
            }
        }
        
        public string AlertTypeText
        {
            get 
            {
                MFTEnums.AlertFilter_FilterTypes filterType = StatusAlert.AlertType;

                // Some labels differ from their enum names: Activation shows as Login, Security as
                // License, and ScheduleAltered, Deleted, Disabled and Enabled show as Job. Any
                // unlisted type yields an empty string.
                switch (filterType)
                {
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Activation:
                        return "Login";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Completion:
                        return "Completion";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Deadline:
                        return "Deadline";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Exceptions:
                        return "Exception";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_ExceptionsFailures:
                        return "Failure";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_MachineId:
                        return "Machine Id";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_MultiChange:
                        return "Multi-Change";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Offline:
                        return "Offline";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Restore:
                        return "Restore";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_RootPathDisabled:
                        return "Root Path Disabled";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_RootPathEnabled:
                        return "Root Path Enabled";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_ScheduleAltered:
                        return "Job Altered";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_ScheduleDeleted:
                        return "Job Deleted";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_ScheduleDisabled:
                        return "Job Disabled";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_ScheduleEnabled:
                        return "Job Enabled";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_ScheduleStarted:
                        return "Schedule Started";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Security:
                        return "License";
                    case MFTEnums.AlertFilter_FilterTypes.AlertFilter_FilterTypes_Warnings:
                        return "Warning";
                    default:
                        return "";
                }
            }
        }

        public string EventTimeLocal
        {
            get 
            {
                DateTime timeLocal = StatusAlert.EventTime;
                // int.MinValue means no offset was given, so the server's local time zone is used
                // through ToLocalTime. The property's default is 0, not int.MinValue, so an unset
                // offset shows the stored time unchanged. Otherwise the offset is added, so 12:00
                // with -300 becomes 07:00.
                if (TimeZoneOffsetInMinutes == int.MinValue)
                {
                    timeLocal = timeLocal.ToLocalTime();
                }
                else
                {
                    timeLocal = timeLocal.AddMinutes(TimeZoneOffsetInMinutes);
                }
                // The short date and long time go on separate lines, both formatted by the current
                // culture.
                return string.Format("{0:d}\n{0:T}", timeLocal);
            }
        }

        public bool RetryEvent { get; set; }

        public bool IsResolved { get; set; }
        public bool IsResolvedOriginal { get; set; }

        public string IsResolvedTooltip
        {
            get
            {
                // The fixed explanation is always present. "Resolved by:" and the name are
                // appended only when ResolvedByUser is non-empty.
                string tooltip = "Checked indicates no action is needed by the system. ";
                if(!String.IsNullOrEmpty(StatusAlert.ResolvedByUser))
                {
                    tooltip += "Resolved by: " + StatusAlert.ResolvedByUser;
                }
                return tooltip;
            }
        }
    }
}
