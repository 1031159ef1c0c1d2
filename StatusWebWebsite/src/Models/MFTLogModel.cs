/*
 * Wraps one MFTCompletedAction log record and turns it into display-ready values: the event time,
 * the message as HTML or as export text, file and folder parts of the paths, byte counts, the
 * duration and an icon URL. LogRecord and TimeZoneOffsetInMinutes are set by the caller before any
 * property is read. Nothing is cached, so each getter recomputes its value from LogRecord on every
 * read.
 */
using System;

using MFTConnectorLib;
using static SPIBaseSource;

namespace StatusWebWebsite.Models
{
    public class MFTLogModel
    {
        public MFTCompletedAction LogRecord;

        /// <summary>
        /// The value int.MinValue means no offset is known, and EventTime then falls back to the
        /// server's local time.
        /// </summary>
        public int TimeZoneOffsetInMinutes { get; set; }

        public DateTime EventTime
        {
            get
            {
                // The offset path adds minutes to CompletionTime as stored, without calling
                // ToLocalTime; for example, an offset of -300 turns 15:00 into 10:00.
                if (TimeZoneOffsetInMinutes == int.MinValue)
                    return LogRecord.CompletionTime.ToLocalTime();
                else
                    return LogRecord.CompletionTime.AddMinutes(TimeZoneOffsetInMinutes);
            }
        }

        public String EventTimeMultiLine
        {
            get
            {
                // Both format items use the same argument, so the short date and the long time of
                // EventTime come out on two lines, split by an HTML break.
                return String.Format("{0:d}<br />{0:T}", EventTime);
            }
        }

        public String EventTimeFormatted
        {
            get
            {
                // Unlike EventTime, this ignores TimeZoneOffsetInMinutes and always converts with
                // the server's local time zone.
                DateTime dtEventTimeLocal = LogRecord.CompletionTime.ToLocalTime();
                return String.Format("{0:d} {0:T}", dtEventTimeLocal);
            }
        }

        public String EventDesc
        {
            get
            {
                // Only the exact Environment.NewLine sequence becomes a break, so a bare line feed
                // on a CRLF platform stays as it is.
                return LogRecord.Message.Replace(Environment.NewLine, "<br />");
            }
        }

        public String EventDescForExport
        {
            get
            {
                // Newlines and tabs both become "; ", which keeps the message on one line and
                // inside one field of the export.
                return LogRecord.Message.Replace(Environment.NewLine, "; ").Replace("\t", "; ");
            }
        }

        public String FileName
        {
            get
            {
                // Takes the file name from the destination path rather than the source path.
                return cSPI.SPI_GetFileFromPath(LogRecord.DestPath);
            }
        }

        public String DestFolder
        {
            get
            {
                return cSPI.SPI_GetDirFromPath(LogRecord.DestPath, true);
            }
        }

        public String SourceFolder
        {
            get
            {
                return cSPI.SPI_GetDirFromPath(LogRecord.SourcePath, true);
            }
        }

        public String BytesCopied
        {
            get
            {
                // Zero or negative counts give an empty string, so the cell is blank instead of
                // showing a zero size.
                if (LogRecord.DataBytesCopied > 0)
                    return cSPI.SPI_ByteCountToString(LogRecord.DataBytesCopied);
                else
                    return "";
            }
        }

        public String BytesTransmittedFormatted
        {
            get
            {
                if (LogRecord.BytesTransmitted > 0)
                    return cSPI.SPI_ByteCountToString(LogRecord.BytesTransmitted);
                else
                    return "";
            }
        }

        public String DurationDisplay
        {
            get
            {
                // A duration of zero or less shows as blank, the same way as the byte counts.
                if (LogRecord.Duration > 0.0)
                    return cSPI.SPI_FormatDuration(LogRecord.Duration, true, true, false);
                else
                    return "";
            }
        }

        public String EventIconPath
        {
            get
            {
                // "Blank" remains for severities not listed below and for ActionCompleted events
                // whose category has no case.
                String strIconSrc = "Blank";

                switch (LogRecord.EventSeverity)
                {
                    case LandaRia.SPIBase.EventSeverity.Fatal:
                    case LandaRia.SPIBase.EventSeverity.Important:
                    case LandaRia.SPIBase.EventSeverity.Error:
                        strIconSrc = "AlertIcon";
                        break;
                    case LandaRia.SPIBase.EventSeverity.Exception:
                        strIconSrc = "ActionExceptionIcon";
                        break;
                    case LandaRia.SPIBase.EventSeverity.ActionCompleted:
                        // Only ActionCompleted events choose their icon by category; the other
                        // severities ignore EventCategory.
                        switch (LogRecord.EventCategory)
                        {
                            case LandaRia.SPIBase.EventCategory.Add:
                                strIconSrc = "ActionAddIcon";
                                break;
                            case LandaRia.SPIBase.EventCategory.Replace:
                                strIconSrc = "ActionReplaceIcon";
                                break;
                            case LandaRia.SPIBase.EventCategory.Delete:
                                strIconSrc = "ActionDeleteIcon";
                                break;
                            case LandaRia.SPIBase.EventCategory.Alter:
                                strIconSrc = "ActionAlterIcon";
                                break;
                            case LandaRia.SPIBase.EventCategory.ArchiveAdd:
                                strIconSrc = "ActionArchiveAddIcon";
                                break;
                            case LandaRia.SPIBase.EventCategory.ArchiveDelete:
                                strIconSrc = "ActionArchiveDeleteIcon";
                                break;
                            case LandaRia.SPIBase.EventCategory.ArchiveAlter:
                                strIconSrc = "ActionArchiveAlterIcon";
                                break;
                        }
                        break;
                }

                // For example, an ActionCompleted Delete event yields WebRoot +
                // "Images/ActionDeleteIcon.png".
                return AgentAccess.WebRoot + "Images/" + strIconSrc + ".png";
            }
        }

        public override string ToString()
        {
            return LogRecord.ToString();
        }
    }
}
