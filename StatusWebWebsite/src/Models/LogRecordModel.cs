/*
 * Wraps a sync job's LogRecord for grid display and export: the event time is shifted by the row's
 * zone offset and split over two lines, the description is flattened, and the icon comes from
 * MFTLogModel.
 */
using System;

using SPIFileIOShared;

namespace StatusWebWebsite.Models
{
    /// <summary>
    /// One record of a sync job's log as the grid of ViewJobLog and JobLog/Read show it; the
    /// counterpart of <see cref="MFTLogModel"/> for the sync schedulers' log records.
    /// </summary>
    public class LogRecordModel
    {
        public LogRecord LogRecord;

        public int TimeZoneOffsetInMinutes { get; set; }

        public DateTime EventTime
        {
            get
            {
                // int.MinValue means no offset was given, so server local time is used; otherwise
                // the offset is added, e.g. -300 turns 15:00 into 10:00.
                if (TimeZoneOffsetInMinutes == int.MinValue)
                    return LogRecord.EventTime.ToLocalTime();
                else
                    return LogRecord.EventTime.AddMinutes(TimeZoneOffsetInMinutes);
            }
        }

        public String EventTimeMultiLine
        {
            get { return String.Format("{0:d}<br />{0:T}", EventTime); }
        }

        public String EventDesc
        {
            get { return LogRecord.EventDesc; }
        }

        public String EventSource
        {
            get { return LogRecord.EventSource; }
        }

        public String EventDescForExport
        {
            // Line breaks, br tags and tabs all become "; ", so "a<br />b" exports as "a; b".
            get { return LogRecord.EventDesc.Replace("<br />", "; ").Replace(Environment.NewLine, "; ").Replace("\t", "; "); }
        }

        public String EventIconPath
        {
            // A temporary MFTLogModel with only severity and category set picks the icon, so both
            // log kinds share one mapping.
            get { return new MFTLogModel { LogRecord = new MFTConnectorLib.MFTCompletedAction { EventSeverity = LogRecord.EventSeverity, EventCategory = LogRecord.EventCategory } }.EventIconPath; }
        }

        public override string ToString()
        {
            return LogRecord.ToString();
        }
    }
}
