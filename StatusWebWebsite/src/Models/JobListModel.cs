/*
 * Holds one job event for display and converts its stored time into a local time and a label.
 */
using System;

namespace StatusWebWebsite.Models
{
    public class JobListModel
    {
        public Int32 TimeZoneOffsetInMinutes { get; set; }
        public String JobName { get; set; }
        public Int32 SchedFlags { get; set; }
        public DateTime EventTime { get; set; }
        public Int64 ExecId { get; set; }
        public Int32 RelationId { get; set; }
        public Int32 ScheduleId { get; set; }

        /// <summary>
        /// Int32.MinValue means no offset, so the server's local zone is used. Otherwise the offset
        /// in minutes is added, so 14:00 with -300 gives 09:00.
        /// </summary>
        public DateTime EventTimeLocal
        {
            get
            {
                if (TimeZoneOffsetInMinutes == Int32.MinValue)
                    return EventTime.ToLocalTime();

                return EventTime.AddMinutes(TimeZoneOffsetInMinutes);
            }
        }

        public String DisplayName
        {
            get
            {
                // The zero database date shows only the job name.
                if (EventTime == LandaRia.SPIBase.DBDateZero)
                    return JobName;

                return String.Format("{0} {1:d} {1:T}", JobName, EventTimeLocal);
            }
        }
    }
}
