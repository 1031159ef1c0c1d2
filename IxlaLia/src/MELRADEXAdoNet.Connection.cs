/*
 * Manages one database connection, either SQL Server through SqlConnection or Jet through
 * OleDbConnection as m_SQLServer selects, plus helpers that rewrite SQL text and dates for
 * whichever engine is active. OpenDatabase, the statement-cache methods and the connection-info
 * methods take the LockAdoNet mutex and release it in finally blocks, so calls from different
 * threads run one at a time, while a nested call on the same thread (StmtCacheAdd into
 * StmtCacheFlush) re-acquires the mutex it already owns. SaveConnectionInfo settles the Jet and
 * SQL names, possibly from an XML file, and then calls BuildConnectionString; WriteConnectionInfo
 * writes those names back to XML. Failures go through the MELRADEX error-attach and event-log
 * helpers.
 */
using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Transactions;
using MELRADEXCryptoLib;
using LandaRia;
using MELRADEXStdBaseWLib;

namespace IxlaLia
{
  // ' IMPORTANT - NEVER write to a local log file here -- that's asking for a race condition
  // ' THE default log is the Event viewer -- yes, this is intentional


  public partial class MELRADEXAdoNet : IDisposable
  {

    /// <summary>
    /// Opens the connection for the active engine, retrying transient failures inside a time
    /// window. It returns 0 on success and otherwise an error number: the default 1010 or the error
    /// number attached by the MELRADEX helpers. When RaiseError is true, failures are rethrown
    /// after cleanup instead of returned. DBOpened is set true only when this call actually opened
    /// the connection.
    /// </summary>
    public int OpenDatabase(string ConnectionString, ref bool DBOpened, bool RaiseError)
    {
      {
        int retCode = 0;           // ' Assume no errors
        int TraceHandle = 0;


        // Starts as the failure code, so any exit before the success assignment near the end
        // reports 1010 unless a more specific error number replaces it.
        retCode = 1010;           // ' the default error if none is set (0 means success)
        try
        {
          // Every exit path, including the early return below, passes through the finally block
          // that calls ReleaseMutex, so each WaitOne here is balanced.
          LockAdoNet.WaitOne();
          TraceHandle = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter(ModuleName + ".OpenDatabase");


          DBOpened = false;
          // An empty or null argument falls back to the stored m_DBConnString; if that is empty as
          // well, the method records an error and returns before any connection object is touched,
          // and DBOpenFails is not incremented.
          if ((ConnectionString ?? "").Length == 0)
          {
            ConnectionString = m_DBConnString;
            if ((ConnectionString ?? "").Length == 0)
            {
              MELRADEXBaseSource.cMELRADEX.MELRADEX_ErrAttach(retCode, MELRADEXBaseSource.MELRADEX_Msg(2933), false, -1, false,
                  MELRADEXBase.EventSeverity.Unknown, MELRADEXBase.EventCategory.General, null, "");
              if (MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number != 0)
              {
                retCode = MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number;
              }

              return retCode;
            }
          }



          if (m_SQLServer == true)
          {
            {
              // The four-minute deadline is fixed once, before the first attempt, so the retry
              // window covers all attempts together rather than each attempt.
              DateTime SqlRetryStop = DateTime.UtcNow.AddMinutes(4);
              bool SqlRetryNow = false;
              do
              {
                try
                {
                  SqlRetryNow = false;
                  // A null connection is created lazily; an already-open one counts as success:
                  // continue jumps to the loop test, SqlRetryNow is false, the loop ends, and
                  // DBOpenCount is still incremented while DBOpened stays false.
                  if (SQLDBConnection == null)
                  {
                    SQLDBConnection = new SqlConnection();
                  }
                  else if (SQLDBConnection.State == ConnectionState.Open)
                  {
                    retCode = 0;
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("SQLDBConnection already open.");
                    continue;
                  }


                  // Adds a 120-second timeout only when the caller gave none under any of the
                  // three spellings checked, for example "Server=a;Database=b" becomes
                  // "Server=a;Database=b;Connection Timeout=120;". The separator is added first so
                  // the new key is not glued onto the last value.
                  if (!(ConnectionString.ToLower().Contains("connecttimeout") | ConnectionString.ToLower().Contains("connect timeout") | ConnectionString.ToLower().Contains("connection timeout")))
                  {
                    if (!ConnectionString.EndsWith(";"))
                    {
                      ConnectionString = ConnectionString + ";";
                    }

                    ConnectionString = ConnectionString + "Connection Timeout=120;";
                  }

                  SQLDBConnection.ConnectionString = ConnectionString;
                  MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Connecting to SQL database. Connection String=" + DisplayableConnectionString(ConnectionString));

                  SQLDBConnection.Open();
                  DBOpened = true;

                  // Takes the major version from ServerVersion, e.g. "15.00.2000" gives 15; if the
                  // first part is not an integer the number falls back to 8.
                  var VersionStrs = Strings.Split(SQLDBConnection.ServerVersion, ".");
                  if ((VersionStrs.Length == 0) || (int.TryParse(VersionStrs[0], out m_SqlVersionNum) == false))
                  {
                    m_SqlVersionNum = 8;
                  }

                  // m_UseTransactionScope is only ever switched on here, never off, so it stays
                  // set for this instance after any qualifying open.
                  if (IsSqlServer2005)
                  {
                    m_UseTransactionScope = true;
                  }

                  break;
                }
                catch (SqlException DataException)
                {
                  string NumberStr = "";
                  int SQLExceptionNumber = 0;
                  string MsgStackTrace = DisplayDataException(DataException, ref NumberStr, ref SQLExceptionNumber);
                  if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                  {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(MsgStackTrace);
                  }

                  bool SQLRetryForUserTokenFormat = false;
                  string LongMsg = MELRADEXBaseSource.MELRADEX_Msg(7036);
                  // A retry is considered for either of these number/class pairs only while
                  // GetTickCount() is under 300000; either pair also appends a second message to
                  // LongMsg for the severe-error log below.
                  if ((SQLExceptionNumber == 18456 && DataException.Class == 14) | (SQLExceptionNumber == 4060 && DataException.Class == 11))
                  {
                    LongMsg += MELRADEXBaseSource.MELRADEX_Msg(7037);
                    if (GetTickCount() < (5 * 60000))        // ' 5 minutes in milliseconds
                    {
                      // ' Happens on token in wrong format for simulataneous application startups
                      SQLRetryForUserTokenFormat = true;
                    }
                  }

                  // A retry happens when (Class is at least 20 and GetTickCount() is under 300000)
                  // or the pair above was matched, and in both cases only before the four-minute
                  // deadline. Otherwise the exception leaves the loop.
                  if ((((DataException.Class >= 20) && (GetTickCount() < (5 * 60000)))      // ' 5 minutes in milliseconds
                      | SQLRetryForUserTokenFormat) && (DateTime.UtcNow < SqlRetryStop))
                  {
                    // The random one-to-three-second pause spreads out attempts from processes
                    // that start together, so they do not retry in lockstep.
                    MELRADEXBaseSource.cMELRADEX.MELRADEX_SleepRandom(1000, 3000);  // ' to improve simulataneous application startups with same login
                    SqlRetryNow = true;
                  }

                  if (SqlRetryNow == false)
                  {

                    // Only errors of Class 20 or higher reach the event log and
                    // SevereDBErrorCallback here; lower classes are rethrown without that extra
                    // reporting.
                    if (DataException.Class >= 20)
                    {
                      MsgStackTrace = LongMsg + string.Format(MELRADEXBaseSource.MELRADEX_Msg(7038), DatabasePath) + Environment.NewLine + MsgStackTrace;
                      using (var WLibEvents = new MELRADEXBaseW(MELRADEXBaseSource.cMELRADEX))
                      {
                        WLibEvents.MELRADEX_LogEvent(MsgStackTrace, EventLogEntryType.Error, 0);
                      }

                      if (SevereDBErrorCallback != null)
                      {
                        SevereDBErrorCallback(MsgStackTrace);
                      }
                    }
                    // A bare throw keeps the original stack trace and passes the SqlException to
                    // the outer SqlException handler, which disposes the connection and decides
                    // between returning and rethrowing.
                    throw;
                  }
                }
              }
              while (SqlRetryNow == true);
            }
          }


          else
          {
            {
              // Jet uses a shorter 60-second overall window, again fixed before the first attempt.
              DateTime JetRetryStop = DateTime.UtcNow.AddSeconds(60);
              bool JetRetryNow = false;
              // Disabled for every Jet open, before the first attempt is made.
              AllowSQLPrepares = false;
              do
              {
                try
                {
                  JetRetryNow = false;
                  if (OleDBConnection == null)
                  {
                    OleDBConnection = new OleDbConnection();
                  }
                  else if (OleDBConnection.State == ConnectionState.Open)
                  {
                    retCode = 0;
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("OleDBConnection already open.");
                    // As on the SQL path, continue ends the loop because JetRetryNow is false, and
                    // the open is then counted as a success.
                    continue;
                  }

                  OleDBConnection.ConnectionString = ConnectionString;
                  MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Connecting to Jet database. Connection String=" + DisplayableConnectionString(ConnectionString));
                  OleDBConnection.Open();
                  DBOpened = true;
                  // A version number of 0 marks the connection as Jet for any code that reads
                  // m_SqlVersionNum.
                  m_SqlVersionNum = 0;
                  break;

                }
                catch (OleDbException ae1)
                {

                  string NumberStr = "";
                  int SQLExceptionNumber = 0;
                  string MsgStackTrace = DisplayDataException(ae1, ref NumberStr, ref SQLExceptionNumber);
                  if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                  {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(MsgStackTrace);
                  }

                  // The match is on the text of the formatted exception message, and it is checked
                  // before the error-number list; after the deadline such an error falls through
                  // to the number checks.
                  if (MsgStackTrace.Contains("Unspecified error") && (DateTime.UtcNow < JetRetryStop))
                  {
                    OleDBConnection.Dispose();        // ' can't do this on SQL - causes strange closed connection errors
                    // Setting the field to null makes the next pass create a fresh OleDbConnection
                    // instead of reusing the disposed one.
                    OleDBConnection = null;
                    MELRADEXBaseSource.cMELRADEX.MELRADEX_SleepRandom(1000, 3000);
                    JetRetryNow = true;
                    continue;
                  }
                  else if ((NumberStr == "3043") || (NumberStr == "3045") || (NumberStr == "3049") || (NumberStr == "3073") || (NumberStr == "3239") || (NumberStr == "3734"))
                  {
                    // No continue is needed: with JetRetryNow set, control reaches the while test
                    // and loops.
                    if (DateTime.UtcNow < JetRetryStop)
                    {
                      OleDBConnection.Dispose();        // ' can't do this on SQL - causes strange closed connection errors
                      OleDBConnection = null;
                      MELRADEXBaseSource.cMELRADEX.MELRADEX_SleepRandom(1000, 3000);
                      JetRetryNow = true;
                    }
                    else
                    {
                      // Once the 60-second window has run out, the failure is reported to the
                      // event log and SevereDBErrorCallback before being rethrown.
                      MsgStackTrace = string.Format(MELRADEXBaseSource.MELRADEX_Msg(7038), DatabasePath) + Environment.NewLine + MsgStackTrace;
                      using (var WLibEvents = new MELRADEXBaseW(MELRADEXBaseSource.cMELRADEX))
                      {
                        WLibEvents.MELRADEX_LogEvent(MsgStackTrace, EventLogEntryType.Error, 0);
                      }

                      if (SevereDBErrorCallback != null)
                      {
                        SevereDBErrorCallback(MsgStackTrace);
                      }

                      throw;
                    }
                  }
                  else
                  {
                    throw;
                  }
                }
              }
              while (JetRetryNow == true);
            }
          }

          // Reached only after a successful or already-open connection; it records which thread
          // owns the connection.
          retCode = 0;
          // checked makes an overflow of the counter throw instead of wrapping; that exception
          // then lands in the general catch below.
          DBOpenCount = checked(DBOpenCount + 1);
          m_ConnectionThreadId = Thread.CurrentThread.ManagedThreadId;
          m_ConnectionThreadName = Thread.CurrentThread.Name;
        }
        catch (System.Transactions.TransactionManagerCommunicationException tmce)
        {

          // ' Better than failing with a generic error:
          MELRADEXBaseSource.cMELRADEX.MELRADEX_ErrAttach(1010, "Probably a DB Open/Close within a transaction. ", false, -1, false,
              MELRADEXBase.EventSeverity.ExternalError, MELRADEXBase.EventCategory.General, tmce, "");

          // Each handler below follows the same cleanup: count the failure, dispose both
          // connection objects and null them so the next call starts fresh, then take the attached
          // error number if one exists.
          DBOpenFails = checked(DBOpenFails + 1);
          if (SQLDBConnection != null)
          {
            SQLDBConnection.Dispose();
            SQLDBConnection = null;
          }

          if (OleDBConnection != null)
          {
            OleDBConnection.Dispose();
            OleDBConnection = null;
          }

          if (MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number != 0)
          {
            retCode = MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number;
          }

          // With RaiseError false the exception is swallowed and the method returns the error code
          // in retCode.
          if (RaiseError == true)
          {
            // ' Especially because most other apps don't trap database open errors regardless
            throw;
          }
        }
        catch (MELRADEXException iae1)
        {

          MELRADEXBaseSource.MELRADEX_AssertErrAttach(iae1);

          DBOpenFails = checked(DBOpenFails + 1);
          if (SQLDBConnection != null)
          {
            SQLDBConnection.Dispose();
            SQLDBConnection = null;
          }

          if (OleDBConnection != null)
          {
            OleDBConnection.Dispose();
            OleDBConnection = null;
          }

          // For MELRADEXException the code comes from the exception itself, not from the shared
          // MELRADEXErr_Number.
          if (iae1.ErrNumber != 0)
          {
            retCode = iae1.ErrNumber;
          }
          using (var WLibEvents = new MELRADEXBaseW(MELRADEXBaseSource.cMELRADEX))
          {
            WLibEvents.MELRADEX_LogEvent(iae1.Message, EventLogEntryType.Warning, 0);
          }

          if (RaiseError == true)
          {
            // ' Especially because most other apps don't trap database open errors regardless
            throw;
          }
        }
        catch (SqlException sqle1)
        {

          string NumberStr = "";
          int SQLExceptionNumber = 0;
          string MsgStackTrace = DisplayDataException(sqle1, ref NumberStr, ref SQLExceptionNumber);
          MELRADEXBaseSource.cMELRADEX.MELRADEX_ErrAttach(1010, MsgStackTrace, false, -1, false,
              MELRADEXBase.EventSeverity.ExternalError, MELRADEXBase.EventCategory.General, sqle1, "");

          DBOpenFails = checked(DBOpenFails + 1);
          if (SQLDBConnection != null)
          {
            SQLDBConnection.Dispose();
            SQLDBConnection = null;
          }

          if (OleDBConnection != null)
          {
            OleDBConnection.Dispose();
            OleDBConnection = null;
          }

          if (MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number != 0)
          {
            retCode = MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number;
          }

          using (var WLibEvents = new MELRADEXBaseW(MELRADEXBaseSource.cMELRADEX))
          {
            WLibEvents.MELRADEX_LogEvent(MELRADEXBaseSource.MELRADEX_Msg(4129) + MsgStackTrace, EventLogEntryType.Warning, 0);
          }

          if (RaiseError == true)
          {
            // ' Especially because most other apps don't trap database open errors regardless
            throw;
          }
        }
        catch (OleDbException jee1)
        {

          MELRADEXBaseSource.MELRADEX_AssertErrAttach(jee1);
          string NumberStr = "";
          int SQLExceptionNumber = 0;
          string MsgStackTrace = DisplayDataException(jee1, ref NumberStr, ref SQLExceptionNumber);
          MELRADEXBaseSource.cMELRADEX.MELRADEX_ErrAttach(1010, MsgStackTrace, false, -1, false,
              MELRADEXBase.EventSeverity.ExternalError, MELRADEXBase.EventCategory.General, jee1, "");

          DBOpenFails = checked(DBOpenFails + 1);
          if (SQLDBConnection != null)
          {
            SQLDBConnection.Dispose();
            SQLDBConnection = null;
          }

          if (OleDBConnection != null)
          {
            OleDBConnection.Dispose();
            OleDBConnection = null;
          }

          if (MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number != 0)
          {
            retCode = MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number;
          }

          using (var WLibEvents = new MELRADEXBaseW(MELRADEXBaseSource.cMELRADEX))
          {
            WLibEvents.MELRADEX_LogEvent(MELRADEXBaseSource.MELRADEX_Msg(4129) + MsgStackTrace, EventLogEntryType.Warning, 0);
          }

          if (RaiseError == true)
          {
            // ' Especially because most other apps don't trap database open errors regardless
            throw;
          }
        }
        catch (Exception aet)
        {

          MELRADEXBaseSource.cMELRADEX.MELRADEX_ErrAttach(1010, "", false, -1, false,
              MELRADEXBase.EventSeverity.Unknown, MELRADEXBase.EventCategory.General, aet, "");

          DBOpenFails = checked(DBOpenFails + 1);
          if (SQLDBConnection != null)
          {
            SQLDBConnection.Dispose();
            SQLDBConnection = null;
          }

          if (OleDBConnection != null)
          {
            OleDBConnection.Dispose();
            OleDBConnection = null;
          }

          if (MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number != 0)
          {
            retCode = MELRADEXBaseSource.cMELRADEX.MELRADEXErr_Number;
          }

          if (RaiseError == true)
          {
            // ' Especially because most other apps don't trap database open errors regardless
            throw;
          }
        }
        finally
        {
          // ' ==========================================================================================================
          // ' ALWAYS TRY AND SET IT BACK!
          MELRADEXBaseSource.cMELRADEX.MELRADEXExit(TraceHandle);

          // Releases the single WaitOne taken at the start of the try block.
          LockAdoNet.ReleaseMutex();
        }

        // 0 on success; otherwise the error number, which is returned only when RaiseError was
        // false.
        return retCode;
      }
    }

    /// <summary>
    /// Converts engine-neutral SQL into the active engine's dialect by replacing the angle-bracket
    /// tokens, then substitutes 1-based placeholders &lt;1&gt;, &lt;2&gt; and so on from Params, or
    /// from ObjParams when Params is null. If both arrays are given, only Params is used, and an
    /// empty array leaves the placeholders untouched.
    /// </summary>
    public string FormatSQLCommands(string SQL, string[] Params = null, bool ForStoredProcedure = false, object[] ObjParams = null)
    {
      int i = 0;
      string OutSql = null;
      int Cnt = 0;
      string StrParam = null;


      OutSql = SQL;

      if (m_SQLServer == true)
      {

        // On SQL Server the date quote becomes an apostrophe and concatenation becomes +. <N>
        // turns into the N prefix for inline SQL but is removed for stored-procedure text.
        OutSql = Strings.Replace(OutSql, "<LEFTJOIN>", "*", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<DATEQUOTE>", "'", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<&>", "+", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<DELETE *>", "DELETE", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<.*>", "", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<True>", "1", 1, -1, CompareMethod.Binary);
        OutSql = ForStoredProcedure ? Strings.Replace(OutSql, "<N>", "", 1, -1, CompareMethod.Binary) : Strings.Replace(OutSql, "<N>", "N", 1, -1, CompareMethod.Binary);
      }
      else
      {
        // ' JET

        OutSql = Strings.Replace(OutSql, "<DATEQUOTE>", "#", 1, -1, CompareMethod.Binary);
        // Jet keeps its own forms: # around dates, & for concatenation, DELETE * and .*. No
        // replacement for <LEFTJOIN> is made on this branch.
        OutSql = Strings.Replace(OutSql, "<&>", "&", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<DELETE *>", "DELETE *", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<.*>", ".*", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<True>", "True", 1, -1, CompareMethod.Binary);
        OutSql = Strings.Replace(OutSql, "<N>", "", 1, -1, CompareMethod.Binary);
      }


      if (Params != null)
      {
        i = 0;
        for (var LastIndex = Params.GetUpperBound(0); i <= LastIndex; i++)
        {
          StrParam = Params[i];
          Cnt = checked(Cnt + 1);
          if (ForStoredProcedure)
          {
            // For stored procedures a quoted placeholder such as '<1>' or #<1>#, quotes included,
            // is replaced by the raw value, so the procedure receives the value without
            // surrounding quotes.
            OutSql = Strings.Replace(OutSql, "'<" + Cnt.ToString() + ">'", StrParam, 1, -1, CompareMethod.Binary);
            OutSql = Strings.Replace(OutSql, "#<" + Cnt.ToString() + ">#", StrParam, 1, -1, CompareMethod.Binary);
          }
          else
          {
            // ' Non-quoted parameter replacement
            StrParam = Strings.Replace(StrParam, "'", "''", 1, -1, CompareMethod.Binary);
          }

          // Any bare <n> left after the steps above is replaced too. "<1>" cannot match inside
          // "<10>" because the closing bracket must follow the digit directly.
          OutSql = Strings.Replace(OutSql, "<" + Cnt.ToString() + ">", StrParam, 1, -1, CompareMethod.Binary);
        }
      }
      else if (ObjParams != null)
      {
        i = 0;
        for (var LastIndex = ObjParams.GetUpperBound(0); i <= LastIndex; i++)
        {
          // Each object is turned into a string with MELRADEX_StringFromObj before the same
          // substitution rules apply.
          StrParam = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ObjParams[i]);
          Cnt = checked(Cnt + 1);
          if (ForStoredProcedure)
          {
            OutSql = Strings.Replace(OutSql, "'<" + Cnt.ToString() + ">'", StrParam, 1, -1, CompareMethod.Binary);
            OutSql = Strings.Replace(OutSql, "#<" + Cnt.ToString() + ">#", StrParam, 1, -1, CompareMethod.Binary);
          }
          else
          {
            // ' Non-quoted parameter replacement
            StrParam = Strings.Replace(StrParam, "'", "''", 1, -1, CompareMethod.Binary);
          }

          OutSql = Strings.Replace(OutSql, "<" + Cnt.ToString() + ">", StrParam, 1, -1, CompareMethod.Binary);
        }
      }

      return OutSql;
    }

    // ' Use to convert wild cards so that can be used as LIKE parameter
    public string SqlLike(string InputStr)
    {
      // Maps the wildcards * and ? to % and _, so "ab*c?" becomes "ab%c_".
      InputStr = Strings.Replace(InputStr, "*", "%", 1, -1, CompareMethod.Binary);
      return Strings.Replace(InputStr, "?", "_", 1, -1, CompareMethod.Binary);
    }

    /// <summary>
    /// Escapes the LIKE metacharacters [, _ and % by wrapping each in brackets, so "50%_off"
    /// becomes "50[%][_]off". A null or empty input gives an empty string.
    /// </summary>
    public string SqlRemoveLikeCharacters(string InputStr)
    {
      int i = 0;
      var OutputStr = new StringBuilder(256);

      int iMax = (InputStr ?? "").Length;
      // Walks the string by 1-based position, to match the Mid calls inside the loop.
      for (i = 1; i <= iMax; i++)
      {
        string ch = MELRADEXBase.Mid(InputStr, i, 1);
        if ((ch == "[") | (ch == "_") | (ch == "%"))
        {
          OutputStr.Append("[" + MELRADEXBase.Mid(InputStr, i, 1) + "]");
        }
        else
        {
          OutputStr.Append(MELRADEXBase.Mid(InputStr, i, 1));
        }
      }
      return OutputStr.ToString();
    }

    /// <summary>
    /// Formats a date as yyyy-MM-dd HH:mm:ss after the low-date adjustment below. Jet gets #...#, a
    /// SQL parameter gets an ODBC {ts'...'} literal, and inline SQL gets a Convert call with style
    /// 120. IsJet takes precedence over ForParam.
    /// </summary>
    public string SQLDateTime(DateTime OrigDateAndTime, bool ForParam = false)
    {
      string OutStr = null;

      OrigDateAndTime = MELRADEX_UseDBDateZero(OrigDateAndTime);
      OutStr = string.Format("{0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}:{0:ss}", OrigDateAndTime);
      if (IsJet)
      {
        OutStr = "#" + OutStr + "#";
      }
      else if (ForParam)
      {
        OutStr = "{ts'" + OutStr + "'}";
      }
      else
      {
        OutStr = "Convert(DateTime,'" + OutStr + "',120)";
      }

      return OutStr;
    }

    /// <summary>
    /// Maps dates that fall below the database's earliest usable date onto it. Values before the
    /// fixed cutoff are shifted by their offset from DateZero; values between the cutoff and
    /// DBDateZero are shifted by their offset from the cutoff; later values are returned unchanged.
    /// </summary>
    private DateTime MELRADEX_UseDBDateZero(DateTime DateVal)
    {
      DateTime OutDateTime = default;

      OutDateTime = new DateTime(0L);
      if (DateVal < new DateTime(1899, 12, 30))
      {
        OutDateTime = MELRADEXBase.DBDateZero.AddTicks(DateVal.Subtract(MELRADEXBase.DateZero).Ticks);
      }
      else if (DateVal < MELRADEXBase.DBDateZero)
      {
        OutDateTime = MELRADEXBase.DBDateZero.AddTicks(DateVal.Subtract(new DateTime(1899, 12, 30)).Ticks);
      }
      else
      {
        OutDateTime = DateVal;
      }

      return OutDateTime;
    }
    /// <summary>
    /// DBNull becomes DBDateZero directly; any other value goes through Convert.ToDateTime, which
    /// throws if the object cannot be converted, and then through the DateTime overload.
    /// </summary>
    private DateTime MELRADEX_UseDBDateZero(object DateObj)
    {
      DateTime OutDateTime = default;

      OutDateTime = new DateTime(0L);
      if (Convert.IsDBNull(DateObj))
      {
        OutDateTime = MELRADEXBase.DBDateZero;
      }
      else
      {
        OutDateTime = MELRADEX_UseDBDateZero(Convert.ToDateTime(DateObj));
      }

      return OutDateTime;
    }

    // ' Statement Cache allows many non-SELECT statements to be sent at once
    public void StmtCacheAdd(string SQL)
    {
      int TraceHandle = 0;
      try
      {
        LockAdoNet.WaitOne();
        TraceHandle = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter(ModuleName + ".StmtCacheAdd");


        m_StmtCache.Append(SQL);
        // A semicolon is added only when the statement lacks one, so statements already ending in
        // ';' are not doubled.
        if (MELRADEXBase.Right(SQL, 1) != ";")
        {
          m_StmtCache.Append(";");
        }


        // ' Workaround: Access putting temporary column on SQL update/insert, if try to cache it, causes hard system crash - so no caching on Jet
        if ((m_StmtCache.Length > 16000) | (m_SQLServer == false))
        {
          StmtCacheFlush();
        }
      }
      catch (Exception SPIexcep)
      {
        MELRADEXBaseSource.MELRADEX_AssertErrAttach(SPIexcep);
        throw;
      }
      finally
      {
        MELRADEXBaseSource.cMELRADEX.MELRADEXExit(TraceHandle);

        LockAdoNet.ReleaseMutex();
      }
    }

    /// <summary>
    /// Sends everything buffered by StmtCacheAdd as one command string and leaves the cache empty;
    /// an empty cache sends nothing.
    /// </summary>
    public void StmtCacheFlush()
    {
      int TraceHandle = 0;
      string CacheData = null;
      try
      {
        LockAdoNet.WaitOne();
        TraceHandle = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter(ModuleName + ".StmtCacheFlush");




        if (m_StmtCache.Length > 0)
        {
          CacheData = m_StmtCache.ToString();
          // The buffer is cleared before ExecuteCmd runs, so statements that fail are dropped
          // rather than sent again on the next flush.
          m_StmtCache.Remove(0, m_StmtCache.Length);
          ExecuteCmd(CacheData);
        }
      }
      catch (Exception)
      {
        // Clears again on failure, covering an exception raised before the earlier clear, and then
        // rethrows.
        m_StmtCache.Remove(0, m_StmtCache.Length);
        throw;
      }
      finally
      {
        MELRADEXBaseSource.cMELRADEX.MELRADEXExit(TraceHandle);

        LockAdoNet.ReleaseMutex();
      }
    }

    // ' ========================================================================================
    public void SaveConnectionInfo(string JetPath = "", string SQLServerName = "", string SQLDBName = "")
    {
      // The shorter overloads forward to the five-argument version with empty SqlCePath and
      // SQLFailoverPartner where none is given.
      SaveConnectionInfo(SqlCePath: "", SQLFailoverPartner: "", JetPath, SQLServerName, SQLDBName);
    }

    public void SaveConnectionInfo(string SqlCePath, string JetPath = "", string SQLServerName = "", string SQLDBName = "")
    {
      SaveConnectionInfo(SqlCePath, SQLFailoverPartner: "", JetPath, SQLServerName, SQLDBName);
    }

    /// <summary>
    /// Sets the Jet path, SQL server, database and failover partner, then rebuilds the connection
    /// string while holding the lock. Values passed in win; only when JetPath, SqlCePath,
    /// SQLServerName and SQLDBName are all empty are the saved values read from the XML file.
    /// </summary>
    public void SaveConnectionInfo(string SqlCePath, string SQLFailoverPartner, string JetPath = "", string SQLServerName = "", string SQLDBName = "")
    {
      try
      {
        LockAdoNet.WaitOne();

        // ' IMPORTANT: Need to load this, to ensure don't overwrite last-saved values in XML file
        // ' NOTE: Specifying values also overrides XML file, but only for those that specified, which is useful if want to fixup incorrect config
        if ((JetPath ?? "").Length == 0)
        {

          if ((SqlCePath ?? "").Length == 0)
          {


            if ((SQLServerName ?? "").Length == 0)
            {


              if ((SQLDBName ?? "").Length == 0)
              {
                // Folder and file name are joined with no separator added, so DBInfoFolder must
                // already end with one for this path to resolve.
                string ConfigFullPath = DBInfoFolder + DBInfoFileName;
                if (!File.Exists(ConfigFullPath))
                {
                  // If the configured file is missing and its name is not SPIADONET.XML (compared
                  // case-insensitively), MELRADEXAdoNet.xml in the same folder is tried; otherwise
                  // nothing is loaded.
                  if (DBInfoFileName.ToUpperInvariant() != "SPIADONET.XML")
                  {
                    ConfigFullPath = DBInfoFolder + "MELRADEXAdoNet.xml";
                    if (!File.Exists(ConfigFullPath))
                    {
                      ConfigFullPath = "";
                    }
                  }
                  else
                  {
                    ConfigFullPath = "";
                  }
                }

                if ((ConfigFullPath ?? "").Length > 0)
                {
                  if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
                  {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("SaveConnectionInfo loading DB values from {0}", ConfigFullPath));
                  }

                  // Declaring the columns before ReadXml means every column lookup below finds its
                  // column, even when the file lacks some of them.
                  var ConnectInfo = new DataTable(ModuleName);
                  ConnectInfo.Columns.Add("JetPath", typeof(string));
                  ConnectInfo.Columns.Add("SQLServerName", typeof(string));
                  ConnectInfo.Columns.Add("SQLDBName", typeof(string));
                  ConnectInfo.Columns.Add("Register1", typeof(string));
                  ConnectInfo.Columns.Add("Register2", typeof(string));
                  ConnectInfo.Columns.Add("SQLFailoverPartner", typeof(string));
                  ConnectInfo.ReadXml(ConfigFullPath);
                  ConnectInfo.AcceptChanges();
                  // Only the first row is used. Register1 and Register2 are set straight from the
                  // file, while the other values still pass through the change check below.
                  if (ConnectInfo.Rows.Count > 0)
                  {
                    JetPath = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["JetPath"]);
                    SQLServerName = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["SQLServerName"]);
                    SQLDBName = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["SQLDBName"]);
                    Register1 = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["Register1"]);
                    Register2 = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["Register2"]);
                    SQLFailoverPartner = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["SQLFailoverPartner"]);
                  }

                  ConnectInfo.Dispose();
                  ConnectInfo = null;
                }
              }
            }
          }
        }

        // Nulls are turned into empty strings before the comparison, so null and "" count as the
        // same value.
        JetPath = JetPath ?? "";
        SQLServerName = SQLServerName ?? "";
        SQLDBName = SQLDBName ?? "";
        SQLFailoverPartner = SQLFailoverPartner ?? "";
        // The fields are assigned and logged only when at least one value differs;
        // BuildConnectionString runs either way.
        if ((JetPath != m_JetPath) | (SQLServerName != m_SQLServerName) | (SQLDBName != m_SQLDBName) | (SQLFailoverPartner != _SQLFailoverPartner))
        {
          if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
          {
            MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("SaveConnectionInfo Set JetPath={0}, SQLServerName={1}, SQLDBName={2}, SQLFailoverPartner={3}",
              JetPath, SQLServerName, SQLDBName, SQLFailoverPartner));
          }

          m_JetPath = JetPath ?? "";
          m_SQLServerName = SQLServerName ?? "";
          m_SQLDBName = SQLDBName ?? "";
          _SQLFailoverPartner = SQLFailoverPartner;
        }

        // ' Need to protect the small mutex time – would be awkward for caller to have to do this
        BuildConnectionString();
      }
      catch (Exception tmpe)
      {
        MELRADEXBaseSource.MELRADEX_AssertErrAttach(tmpe);
        throw;
      }
      finally
      {
        LockAdoNet.ReleaseMutex();
      }
    }

    /// <summary>
    /// Persists the current JetPath, SQLServerName, SQLDBName, Register1, Register2 and
    /// SQLFailoverPartner to an XML file, by default DBInfoFolder plus DBInfoFileName. The file is
    /// rewritten only when its first row is missing or differs.
    /// </summary>
    public void WriteConnectionInfo(string InfoFolder = "", string InfoFileName = "")
    {



      int TraceHandle = 0;
      try
      {
        // Unlike the other locked methods here, the trace entry is made before the mutex is taken.
        TraceHandle = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter(ModuleName + ".WriteConnectionInfo");

        // ' Need to protect the small mutex time – would be awkward for caller to have to do this
        LockAdoNet.WaitOne();

        // ' Data Path Location
        if ((InfoFolder ?? "").Length == 0)
        {
          InfoFolder = DBInfoFolder;
        }

        if ((InfoFileName ?? "").Length == 0)
        {
          InfoFileName = DBInfoFileName;
        }

        // MELRADEX_BackslashAtEnd supplies the separator between folder and file name.
        string DbFilePath = MELRADEXBaseSource.cMELRADEX.MELRADEX_BackslashAtEnd(InfoFolder) + InfoFileName;
        if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
        {
          MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("DBFilePath=" + DbFilePath + Constants.vbCrLf + string.Format("JetPath={0}, SQLServerName={1}, SQLDBName={2}, SQLFailoverPartner={3}",
              JetPath, SQLServerName, SQLDBName, SQLFailoverPartner));
        }


        var ConnectInfo = new DataTable(ModuleName);
        ConnectInfo.Columns.Add("JetPath", typeof(string));
        ConnectInfo.Columns.Add("SQLServerName", typeof(string));
        ConnectInfo.Columns.Add("SQLDBName", typeof(string));
        ConnectInfo.Columns.Add("Register1", typeof(string));
        ConnectInfo.Columns.Add("Register2", typeof(string));
        ConnectInfo.Columns.Add("SQLFailoverPartner", typeof(string));
        // An existing file is loaded so its values can be compared; when the file is missing the
        // folder is created if needed so the later write has somewhere to go.
        if (File.Exists(DbFilePath) == true)
        {
          ConnectInfo.ReadXml(DbFilePath);
          ConnectInfo.AcceptChanges();
        }
        else if (Directory.Exists(InfoFolder) == false)
        {
          Directory.CreateDirectory(InfoFolder);
        }

        if (ConnectInfo.Rows.Count == 0)
        {
          // A newly added row keeps the Added state, because AcceptChanges is not called after
          // Rows.Add, and that state forces the write below.
          DataRow MelradexRow = ConnectInfo.NewRow();
          MelradexRow["JetPath"] = JetPath;
          MelradexRow["SQLServerName"] = SQLServerName;
          MelradexRow["SQLDBName"] = SQLDBName;
          MelradexRow["Register1"] = Register1 ?? "";
          MelradexRow["Register2"] = Register2 ?? "";
          MelradexRow["SQLFailoverPartner"] = SQLFailoverPartner ?? "";
          ConnectInfo.Rows.Add(MelradexRow);
        }

        if (ConnectInfo.Rows[0].RowState == DataRowState.Added || (MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["JetPath"]) != JetPath) | (MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["SQLServerName"]) != SQLServerName) | (MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["SQLDBName"]) != SQLDBName) | (MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["Register1"]) != Register1) | (MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["Register2"]) != Register2) | (MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(ConnectInfo.Rows[0]["SQLFailoverPartner"]) != SQLFailoverPartner))
        {
          ConnectInfo.Rows[0]["JetPath"] = JetPath;
          ConnectInfo.Rows[0]["SQLServerName"] = SQLServerName;
          ConnectInfo.Rows[0]["SQLDBName"] = SQLDBName;
          ConnectInfo.Rows[0]["Register1"] = Register1 ?? "";
          ConnectInfo.Rows[0]["Register2"] = Register2 ?? "";
          ConnectInfo.Rows[0]["SQLFailoverPartner"] = SQLFailoverPartner ?? "";
          // Changes are accepted before writing, so the file holds plain current values with no
          // pending row state.
          ConnectInfo.AcceptChanges();
          ForceAllUTCTimes(ConnectInfo);

          // Failed writes are retried once a second for about 30 seconds; each failure is attached
          // with error number 0, and the last one is rethrown.
          DateTime WriteRetryStop = DateTime.UtcNow.AddSeconds(30);
          bool WriteRetryNow = false;
          do
          {
            try
            {
              WriteRetryNow = false;
              ConnectInfo.WriteXml(DbFilePath, XmlWriteMode.WriteSchema);
            }
            catch (Exception Ex)
            {
              MELRADEXBaseSource.cMELRADEX.MELRADEX_ErrAttach(0, "", false, -1, false,
                  MELRADEXBase.EventSeverity.Unknown, MELRADEXBase.EventCategory.General, Ex, "");
              if (DateTime.UtcNow < WriteRetryStop)
              {
                WriteRetryNow = true;
                Thread.Sleep(1000);
              }
              else
              {
                throw;
              }
            }
          }
          while (WriteRetryNow == true);
        }

        ConnectInfo.Dispose();
        ConnectInfo = null;
      }
      catch (Exception tmpe)
      {
        MELRADEXBaseSource.MELRADEX_AssertErrAttach(tmpe);
        throw;
      }
      finally
      {
        MELRADEXBaseSource.cMELRADEX.MELRADEXExit(TraceHandle);

        LockAdoNet.ReleaseMutex();
      }
    }
  }
}
