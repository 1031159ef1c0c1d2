/*
 * Handles database exceptions and provides DataTable helpers. The error handler inspects
 * DBConcurrencyException, SqlException and OleDbException, writes its decisions into ref outputs,
 * and may roll back, commit, close and reopen the connection, or sleep before the caller retries.
 * Errors it marks severe go to the event log and to an optional callback. Static helpers copy rows
 * between tables and shift or re-kind DateTime values. A row whose state was Unchanged is accepted
 * again after its dates change, so it does not become a pending update.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Transactions;
using Microsoft.VisualBasic;
using LandaRia;
using MELRADEXStdBaseWLib;
using IxlaLia.My.Resources;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq;

namespace IxlaLia
  {
  public partial class MELRADEXAdoNet : IDisposable
    {
    /// <summary>
    /// Signature of the callback that the handler invokes with the same message text it writes to
    /// the event log for a severe error.
    /// </summary>
    public delegate void SevereDBErrorDelegate( string ErrorMessage );

    /// <summary>
    /// Appends a copy of every non-deleted source row to DestTable; the copied rows enter DestTable
    /// in the Added state.
    /// </summary>
    public static void CopyDataTable( DataTable SourceTable, DataTable DestTable )
      {
      try
        {
        DataRow NewRow = null;

        foreach (DataRow SourceRow in SourceTable.Rows)
          {
          if (SourceRow.RowState != DataRowState.Deleted)
            {
            NewRow = DestTable.NewRow();
            // Values are matched by column name, so every source column name must also exist in
            // DestTable, or the assignment throws.
            foreach (DataColumn Column in SourceTable.Columns) NewRow[Column.ColumnName] = SourceRow[Column];

            DestTable.Rows.Add( NewRow );
            }
          }
        }
      catch (Exception SrcException)
        {
        // Rows already appended before a failure stay in DestTable, and the exception is still
        // rethrown to the caller.
        MELRADEXBaseSource.MELRADEX_AssertErrAttach( SrcException, "", "" );
        throw;
        }
      }

    /// <summary>
    /// Forwards with IgnorePrimaryKeyErrors false and discards the SQL state, native error and
    /// transaction outputs.
    /// </summary>
    public bool HandleDataException( Exception ex, ref bool RetryNeeded, DataTable Tbl, DateTime RetryEndTime )
      {
      var PreparedRetry = false;
      var SQLState = "";
      int NativeError = 0;
      var TransactionStarted = false;

      return (HandleDataException(ex, Tbl, ref RetryNeeded, RetryEndTime, false, ref SQLState, ref NativeError, ref PreparedRetry, ref TransactionStarted));
      }

    /// <summary>
    /// This and the following overloads only supply throwaway locals for the ref outputs they omit;
    /// the full overload resets each output at entry, so these starting values never reach it.
    /// </summary>
    public bool HandleDataException( Exception ex, DataTable Tbl, ref bool RetryNeeded, DateTime RetryEndTime, bool IgnorePrimaryKeyErrors, ref bool PreparedRetry )
      {
      var TransactionStarted = false;

      return (HandleDataException(ex, Tbl, ref RetryNeeded, RetryEndTime, IgnorePrimaryKeyErrors, ref PreparedRetry, ref TransactionStarted));
      }

    public bool HandleDataException( Exception ex, DataTable Tbl, ref bool RetryNeeded, DateTime RetryEndTime, bool IgnorePrimaryKeyErrors )
      {
      var PreparedRetry = false;
      var TransactionStarted = false;

      return (HandleDataException(ex, Tbl, ref RetryNeeded, RetryEndTime, IgnorePrimaryKeyErrors, ref PreparedRetry, ref TransactionStarted));
      }

    public bool HandleDataException( Exception ex, DataTable Tbl, ref bool RetryNeeded, DateTime RetryEndTime, bool IgnorePrimaryKeyErrors, ref bool PreparedRetry, ref bool TransactionStarted )
      {
      var SQLState = "";
      int NativeError = 0;

      return (HandleDataException(ex, Tbl, ref RetryNeeded, RetryEndTime, IgnorePrimaryKeyErrors, ref SQLState, ref NativeError, ref PreparedRetry, ref TransactionStarted));
      }

    public bool HandleDataException( Exception ex, DataTable Tbl, ref bool RetryNeeded, DateTime RetryEndTime, bool IgnorePrimaryKeyErrors, ref string SQLState, ref int NativeError, ref bool PreparedRetry )
      {
      bool TransactionStarted = false;

      return (HandleDataException(ex, Tbl, ref RetryNeeded, RetryEndTime, IgnorePrimaryKeyErrors, ref SQLState, ref NativeError, ref PreparedRetry, ref TransactionStarted));
      }

    public bool HandleDataException( Exception ex, DataTable Tbl, ref bool RetryNeeded, DateTime RetryEndTime, bool IgnorePrimaryKeyErrors, ref string SQLState, ref int NativeError )
      {
      var PreparedRetry = false;
      bool TransactionStarted = false;

      return (HandleDataException(ex, Tbl, ref RetryNeeded, RetryEndTime, IgnorePrimaryKeyErrors, ref SQLState, ref NativeError, ref PreparedRetry, ref TransactionStarted));
      }

    /// <summary>
    /// Returns true only for the three exception types it matches exactly by type; any other
    /// exception leaves every output at its reset value and returns false. RetryNeeded tells the
    /// caller to repeat the operation, and TransactionStarted is cleared when this method rolls the
    /// transaction back.
    /// </summary>
    public bool HandleDataException( Exception ex, DataTable Tbl, ref bool RetryNeeded, DateTime RetryEndTime, bool IgnorePrimaryKeyErrors, ref string SQLState, ref int NativeError, ref bool PreparedRetry, ref bool TransactionStarted )
      {
      var DisplayError = false;
      int EnterId = 0;
      var Severe = false;
      string RetMessage = "";

      EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.HandleDataException", MELRADEXBase.EnterExitTraceLevels.Full);

      // Outputs are reset first, so values passed in by the caller are not kept.
      RetryNeeded = false;
      DisplayError = false;
      PreparedRetry = false;

      SQLState = "";
      NativeError = 0;

      if (ex.GetType().Equals(typeof(DBConcurrencyException)))
        {
        DisplayError = true;

        var CEx = (DBConcurrencyException)ex;

        if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
          {
          MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("DBConcurrencyException " + MELRADEXException.MELRADEX_ExceptionMessage(CEx), true, true);
          MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(DisplayErrorRows(Tbl), true, true);
          }

        // A deleted row that conflicted is taken as already gone, so it is dropped locally and the
        // operation may be tried again.
        if (CEx.Row.RowState == DataRowState.Deleted)
          {
          CEx.Row.AcceptChanges();
          CEx.Row.ClearErrors();
          try
            {
            // A failed removal is only logged, and the retry decision below is still made.
            Tbl.Rows.Remove(CEx.Row);
            }
          catch (Exception SrcException)
            {
            MELRADEXBaseSource.MELRADEX_AssertErrAttach(SrcException, "Failed to remove row from table. ", "");
            }

          // For all retries the deadline is checked against UtcNow, so RetryEndTime must be a UTC
          // time.
          RetryNeeded = DateTime.UtcNow < RetryEndTime;
          }
        else
          {
          // A non-deleted conflicting row goes back to its original values and no retry is
          // requested.
          CEx.Row.RejectChanges();
          CEx.Row.ClearErrors();
          }
        }
      else if (ex.GetType() == typeof(SqlException))
        {
        DisplayError = true;
        var CEx = (SqlException)ex;
        // The timeout, deadlock and code checks below read the SQLState and NativeError values
        // that DisplayDataException writes back.
        RetMessage = DisplayDataException(CEx, ref SQLState, ref NativeError);

        if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
          {
          if (Tbl != null)
            {
            MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(DisplayErrorRows(Tbl), true, true);
            }
          }
        // The transaction is rolled back before any reopen or retry, and the flag is cleared so
        // the caller does not roll back a second time.
        if (TransactionStarted ) 
          { 
            RollbackTransaction(false); 
            TransactionStarted = false;
          }

        // SQL Server severity 20 or above counts as a fatal error, so it is reported through the
        // severe path at the end.
        if (CEx.Class >= 20)
          {
          Severe = true;
          }

        if (IgnorePrimaryKeyErrors && Tbl != null)
          {
          var RowErrors = Tbl.GetErrors();
          bool ErrorRecordsChanged = false;
          foreach (var Row in RowErrors)
            {
            // Only rows in the Added state whose error text contains PRIMARY KEY are switched, so
            // the retry can update the existing record rather than insert it again.
            if (Row.RowState == DataRowState.Added && Row.RowError.Contains("PRIMARY KEY"))
              {
              MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Record altered from Add to Modified due to Primary Key error. ", true, true);
              ErrorRecordsChanged = true;
              Row.ClearErrors();
              Row.SetModified();
              }
            }

          // A retry is requested only when at least one row was switched and the deadline has not
          // passed.
          if (ErrorRecordsChanged)
            {
            RetryNeeded = DateTime.UtcNow < RetryEndTime;
            }
          }

        int ErrorCodeAsInt = 0;
        if (NativeError == -2 && CEx.Class == 11) //timeout
          {
          // No retry is requested inside a nested transaction, and RetryNeeded stays false there.
          if (DateTime.UtcNow < RetryEndTime && TransactionNestingLevel == 0)
            {
            // The connection is reopened after a randomized wait of 500 to 4000 ms, which spreads
            // out retries from callers that failed together.
            CloseDB(false);
            MELRADEXBaseSource.cMELRADEX.MELRADEX_SleepRandom(500, 4000);
            OpenDatabase();
            RetryNeeded = true;
            }
          }
        else if (NativeError == 1205) //deadlock
          {
          if (DateTime.UtcNow < RetryEndTime && TransactionNestingLevel == 0)
            {
            // For a deadlock the connection is kept open and the wait is shorter, 250 to 1000 ms.
            MELRADEXBaseSource.cMELRADEX.MELRADEX_SleepRandom(250, 1000);
            RetryNeeded = true;
            }
          }
        else if (int.TryParse(SQLState, out ErrorCodeAsInt))
          {
          switch (ErrorCodeAsInt)
            {
            case 3043: //file sharing
            case 3046: //file access
            case 3158: //backup completion statistics
            case 3164: //backup error
            case 3186: // File not backed up
            case 3187: // Reading of tape or disk failed
            case 3188: // Restore operation terminated
            case 3197: // Log file is encrypted; can't recover
            case 3202: // IO error
            case 3218: // File header is bad
            case 3260: // backup recovery error 
            case 3624: // Unexpected program error
            case 3709: // Connection failure because transaction miss formed 
            case -2147217864: // operation aborted
            case 1001: // internal SQL Compact store error - retry entire action in a transaction from start
            case 51: //  an error occurred in the database storage engine, should re-open and retry now
            case 52: //  an error occurred in the database storage engine, should re-open and retry now
              // Here the reopen happens whatever the nesting level and even when the deadline has
              // passed; only RetryNeeded depends on the deadline, which is checked after the
              // sleep.
              CloseDB(false);
              MELRADEXBaseSource.cMELRADEX.MELRADEX_SleepRandom(500, 4000);
              OpenDatabase();
              RetryNeeded = DateTime.UtcNow < RetryEndTime;
              break;
            }
          }
        }
      else if (ex.GetType() == typeof(OleDbException))
        {
        DisplayError = true;
        var CEx = (OleDbException)ex;
        // The OLE DB path uses the same SQLState parsing, but it has its own code list and never
        // checks the nesting level.
        RetMessage = DisplayDataException(CEx, ref SQLState, ref NativeError);
        if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
          {
            if (Tbl != null)
            {
            MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(DisplayErrorRows(Tbl), true, true);
            }
          }
        if (TransactionStarted ) 
          { 
            RollbackTransaction(false); 
            TransactionStarted = false;
          }
        int ErrorCodeAsInt = 0;
        if (int.TryParse(SQLState, out ErrorCodeAsInt))
          {
          // Code 3043 is handled only as severe: the connection is not reopened and no retry is
          // requested.
          if (ErrorCodeAsInt == 3043) //cannot access when in another session
            {
            Severe = true;
            }
          else if ((ErrorCodeAsInt == 3052) ||  // transaction already in progress
                   (ErrorCodeAsInt == 3043) ||  // network interrupted 
                   (ErrorCodeAsInt == 3045) ||  // could not use as ACCESS can't share this file: already in server
                   (ErrorCodeAsInt == 3046) ||  // Possibly full disk
                   (ErrorCodeAsInt == 3158) ||  // backup completion statistics
                   (ErrorCodeAsInt == 3164) ||  // backup error
                   (ErrorCodeAsInt == 3186) ||  // File not backed up
                   (ErrorCodeAsInt == 3187) ||  // Reading of tape or disk failed
                   (ErrorCodeAsInt == 3188) ||  // Restore operation terminated
                   (ErrorCodeAsInt == 3197) ||  // Log file is encrypted; can't recover
                   (ErrorCodeAsInt == 3202) ||  // IO error
                   (ErrorCodeAsInt == 3218) ||  // File header is bad
                   (ErrorCodeAsInt == 3260) ||  // backup recovery error 
                   (ErrorCodeAsInt == 3624) ||  // Unexpected program error 
                   (ErrorCodeAsInt == 3709) ||  // Connection failure because transaction miss formed 
                   (ErrorCodeAsInt == -2147217864) || // operation aborted
                   (ErrorCodeAsInt == 1001) || // internal SQL Server store error - retry entire action in a transaction from start
                   (ErrorCodeAsInt == 51) || //  an error occurred in the database storage engine, should re-open and retry now
                   (ErrorCodeAsInt == 52)) //  an error occurred in the database storage engine, should re-open and retry now
            {
            // The pending transaction is committed before the connection is closed and reopened.
            if (ErrorCodeAsInt == 3052) // transaction already in progress
              {
              // AOK - we need to commit 
              CommitTransaction(true);
              }
            CloseDB(false);
            MELRADEXBaseSource.cMELRADEX.MELRADEX_SleepRandom(500, 4000);
            OpenDatabase();
            RetryNeeded = DateTime.UtcNow < RetryEndTime;
            }
          }
        }

      // Severe is set only by a SqlException of class 20 or above, or by OLE DB code 3043.
      if (Severe)
        {
        // Resource message 7038 is formatted with DatabasePath and placed on its own line ahead of
        // the driver's message text.
        RetMessage = string.Format(MELRADEXBaseSource.MELRADEX_Msg(7038), DatabasePath) + Constants.vbCrLf + RetMessage;

        using (MELRADEXBaseW SysLog = new MELRADEXBaseW(MELRADEXBaseSource.cMELRADEX))
          {
          SysLog.MELRADEX_LogEvent( RetMessage, EventLogEntryType.Error);
          }

        // The callback is optional; when none is set, the event log entry is the only report.
        if (SevereDBErrorCallback is object) SevereDBErrorCallback(RetMessage);
        }

      // Exit tracing is skipped if anything above throws, because this call is not in a finally
      // block.
      MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);

      return DisplayError;
      }

    /// <summary>
    /// Enlists the open connection in the ambient Transaction.Current; a missing or closed
    /// connection is left alone.
    /// </summary>
    public void EnlistTransaction()
      {
      int EnterId = 0;

      try
        {
        // The mutex serializes this with other users of the connection, and the finally block
        // releases it on every path.
        LockAdoNet.WaitOne();

        EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.EnlistTransaction", MELRADEXBase.EnterExitTraceLevels.Full);

        if (IsSqlServer)
          {
          if ((SQLDBConnection is object))
            {
            if (SQLDBConnection.State == ConnectionState.Open) SQLDBConnection.EnlistTransaction(Transaction.Current);
            }
          }
        else if ((OleDBConnection is object))
            {
            if (OleDBConnection.State == ConnectionState.Open) OleDBConnection.EnlistTransaction(Transaction.Current);
            }
        }
      catch (Exception SrcException)
        {
        // Enlistment failures are logged and swallowed, so callers get no signal that enlistment
        // failed.
        MELRADEXBaseSource.MELRADEX_AssertErrAttach(SrcException, "", "");
        }
      finally
        {
        MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
        LockAdoNet.ReleaseMutex();
        }
      }


    /// <summary>
    /// Replaces the User ID segment and the segment after it with a placeholder. For "A=1;User
    /// ID=u;B=2;C=3" the result is "A=1;(SQL credentials);C=3".
    /// </summary>
    private string DisplayableConnectionString(string ConnectionString)
      {
      int i = 0;
      string RetVal = null;

      i = ConnectionString.IndexOf("User ID=");
      // A string without User ID= is returned unchanged.
      if (i < 0) return ConnectionString;
      if (i > 0)
        {
        RetVal = ConnectionString.Substring(0, i);
        }
      else
        {
        RetVal = "";
        }

      RetVal += "(SQL credentials);";

      // The first semicolon after User ID= ends its segment, and the second ends the next one; if
      // either is missing, or the text ends at it, only the prefix and placeholder are returned.
      i = ConnectionString.IndexOf(";", i);
      if (i > 0)
        {
        i += 1;
        if (i >= ConnectionString.Length) return RetVal;
        i = ConnectionString.IndexOf(";", i);
        if (i > 0)
          {
          i += 1;
          if (i >= ConnectionString.Length) return RetVal;
          RetVal += ConnectionString.Substring(i);
          }
        }

      return RetVal;

      }

    /// <summary>
    /// Subtracts TimeDelta from every non-null DateTime value in non-deleted rows. Added and
    /// Modified rows keep their state.
    /// </summary>
    public static void AdjustTimeValues(TimeSpan TimeDelta, DataTable Table)
      {
      // A zero delta returns at once, so nothing is logged.
      if (TimeDelta == TimeSpan.Zero) return;

      int Count = 0;
      DataRowState RowState;

      foreach (DataRow Row in Table.Rows)
        {
        if (Row.RowState != DataRowState.Deleted)
          {

          // The state before the edits is kept so the check below can tell whether these writes
          // alone made the row Modified.
          RowState = Row.RowState;

          foreach (DataColumn Column in Table.Columns)
            {
            if (!Convert.IsDBNull(Row[Column.Ordinal]))
              {
              if (Column.DataType == typeof(DateTime))
                {
                Row[Column] = Convert.ToDateTime(Row[Column]) - TimeDelta;
                Count += 1;
                }
              }
            }

          // Accepting the row makes the shifted values its original values, so a later update does
          // not send them.
          if (Row.RowState == DataRowState.Modified && RowState == DataRowState.Unchanged)
            {
            Row.AcceptChanges();
            }
          }
        }

      // Logging is skipped when the common base has not been initialized, so the method can run
      // before setup.
      if (MELRADEXBaseSource.IsMELRADEXCommonInitialized)
        {
         if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("AdjustTimeValues altered {0} values for table={1}", Count, Table.TableName), true, true);
        }
      }

    public static void AdjustTimeValues(TimeSpan TimeDelta, DataSet DataSet)
      {
      foreach (DataTable Table in DataSet.Tables)
        {
        AdjustTimeValues(TimeDelta, Table);
        }
      }

    /// <summary>
    /// Returns the offset of a DateTime value lying within one day of DBDateZero. For DBDateZero
    /// plus 2 hours it returns 2 hours, and passing that to AdjustTimeValues moves such values back
    /// to DBDateZero.
    /// </summary>
    public static TimeSpan FindAdjustTime(DataTable Table)
      {
      TimeSpan RetVal;

      RetVal = default;
      var TopAdjustDate = MELRADEXBase.DBDateZero.AddDays(1);
      var BottomAdjustDate = MELRADEXBase.DBDateZero.AddDays(-1);
      RetVal = TimeSpan.Zero;
      foreach (DataRow Row in Table.Rows)
        {
        if (Row.RowState != DataRowState.Deleted)
          {
          foreach (DataColumn Column in Table.Columns)
            {
            if (!Convert.IsDBNull(Row[Column.Ordinal]))
              {
              if (Column.DataType == typeof(DateTime))
                {
                // check for reasonable close to or zero
                var DbDateValue = Convert.ToDateTime(Row[Column]);
                // A value exactly equal to DBDateZero is skipped, because it needs no shift.
                if (DbDateValue <= TopAdjustDate && DbDateValue >= BottomAdjustDate && DbDateValue != MELRADEXBase.DBDateZero)
                  {
                  RetVal = DbDateValue - MELRADEXBase.DBDateZero;
                  // The break only ends the column loop for this row, so a match in a later row
                  // replaces this value.
                  break;
                  }
                }
              }
            }
          }
        }
      if (MELRADEXBaseSource.IsMELRADEXCommonInitialized)
        {
         if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive && RetVal != TimeSpan.Zero) MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("FindAdjustTime computed as {0} minutes from table={1}", RetVal.TotalMinutes, Table.TableName), true, true);
        }
      return RetVal;
      }

    /// <summary>
    /// Returns the result for the first table that yields a non-zero offset, or zero when none
    /// does.
    /// </summary>
    public static TimeSpan FindAdjustTime(DataSet DataSet)
      {
      TimeSpan RetVal;

      RetVal = default;
      foreach (DataTable Table in DataSet.Tables)
        {
        RetVal = FindAdjustTime(Table);
        if (RetVal != TimeSpan.Zero) break;
        }

      return RetVal;
      }

    /// <summary>
    /// Applies the per-table version to each table in turn.
    /// </summary>
    public static void ForceAllUTCTimes(DataSet DataSet)
      {
      foreach (DataTable Table in DataSet.Tables)
        {
        ForceAllUTCTimes(Table);
        }
      }

    /// <summary>
    /// Keeps each DateTime value's clock time but sets its Kind to Unspecified, with the same
    /// row-state handling as AdjustTimeValues.
    /// </summary>
    public static void ForceAllUTCTimes(DataTable Table)
      {
      int Count = 0;
      DataRowState RowState;

      foreach (DataRow Row in Table.Rows)
        {
        if (Row.RowState != DataRowState.Deleted)
          {

          RowState = Row.RowState;

          foreach (DataColumn Column in Table.Columns)
            {
            if (!Convert.IsDBNull(Row[Column.Ordinal]))
              {
              if (Column.DataType == typeof(DateTime))
                {
                // SpecifyKind changes only the Kind flag, so the ticks are unchanged and no time
                // zone conversion happens.
                Row[Column] = DateTime.SpecifyKind(Convert.ToDateTime(Row[Column]), DateTimeKind.Unspecified);
                Count += 1;
                }
              }
            }

          // As in AdjustTimeValues, a row that was Unchanged is accepted again so the Kind change
          // is not sent as an update.
          if (Row.RowState == DataRowState.Modified && RowState == DataRowState.Unchanged)
            {
            Row.AcceptChanges();
            }
          }
        }

      if (MELRADEXBaseSource.IsMELRADEXCommonInitialized)
        {
         if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("AdjustTimeValues altered {0} values for table={1}", Count, Table.TableName), true, true);
        }
      }

    }
  }
