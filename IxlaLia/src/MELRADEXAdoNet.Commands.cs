/*
 * Runs SQL against either SQL Server or an OLE DB source, chosen by m_SQLServer, in three ways:
 * filling a DataTable, executing a command once for a row count or a scalar, and executing with a
 * command that can be handed back through ref parameters. Each entry point optionally holds the
 * LockAdoNet mutex and traces entry and exit through MELRADEXEnter and MELRADEXExit. Each calls
 * OpenDatabase, then builds or refreshes a command bound to the shared connection and the current
 * transaction, with parameters loaded by LoadSQLParameters or SetSQLParameterValues or their OLE
 * counterparts. Failures go to HandleDataException, which can request another pass of the loop
 * within a twelve-minute window. A failure it settles without a retry is rethrown with the SQL
 * text attached. CloseDB runs whenever OpenDatabase has set DBOpen.
 */
using System;
using Microsoft.VisualBasic;
using LandaRia;
using MELRADEXCryptoLib; using MELRADEXLicenseLib;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using static IxlaLia.MELRADEXBaseSource;

namespace IxlaLia {
public partial class MELRADEXAdoNet : IDisposable {

  /// <summary>
  /// Issue a fill statement and combine with table data.
  /// </summary>
  public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table, ref int RecordsLoaded, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand, bool UsePrepare) {
    // EnterId holds the trace token from MELRADEXEnter and is handed back to MELRADEXExit in the
    // outer finally; it stays 0 if the enter call itself fails.
    int EnterId = 0;
    // Set only when this call creates the SQL Server command itself; it tells the inner finally to
    // dispose that command and null the caller's reference after each pass of the loop.
    bool DisposeCommand = false;
    // The loop runs once unless HandleDataException sets doLoop back to true after a failure, in
    // which case the whole fill, including any clearing of the table, is repeated.
    bool doLoop = true;
    // Passed by reference to OpenDatabase; when it comes back true, the outer finally calls
    // CloseDB once the loop is over.
    bool DBOpen = false;
    // The deadline is fixed once before the first attempt and given to HandleDataException on
    // every failure, so all retries share one twelve-minute budget.
    DateTime firstStartPoint = DateTime.UtcNow.AddMinutes(12); // How long a deadlock process should continue.
    try {
      EnterId = cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.FillDataTable", LandaRia.MELRADEXBase.EnterExitTraceLevels.ExtendedDetail);
      // With NeedLock true the mutex is held for the whole call and released in the outer finally;
      // with false no lock is taken or released here.
      if (NeedLock)
        LockAdoNet.WaitOne();
      // The incoming UsePrepare is overridden, so every later test of it in this method sees
      // false.
      UsePrepare = false;
      // Unlike ExecuteCmd, the database is opened once before the loop and closed only after it,
      // so retries do not call OpenDatabase again.
      OpenDatabase("", ref DBOpen);

      while (doLoop) {
        try {
          // Reset at the top of each pass so a failed attempt leaves no stale count behind.
          RecordsLoaded = 0;
          doLoop = false;
          // Only text commands could keep UsePrepare; stored procedures and table-direct commands
          // always clear it.
          if (CommandType != CommandType.Text) {
            UsePrepare = false;
          }

          // Choose the target table: a null DT takes Table when one is given, else a new empty
          // DataTable. Clearing happens only when Append is false and an existing table is used.
          // Example: DT null, Table holding 50 rows, Append false gives DT = Table emptied before
          // the fill; with Append true the 50 rows stay and the fill adds to or refreshes them.
          if (DT == null) {
            if (Table == null) {
              DT = new DataTable();
            }
            else {
              DT = Table;
              if (!Append) {
                DT.Clear();
                cMELRADEX.cMELRADEXLog.InsertMsg("Table cleared of all records. ", true, true);
              }
            }
          }
          else if (!Append) {
            DT.Clear();
            cMELRADEX.cMELRADEXLog.InsertMsg("Table cleared of all records. ", true, true);
          }

          // m_SQLServer selects the SqlClient branch; otherwise the same steps run through the
          // OleDb types.
          if (m_SQLServer) {
            // Creates the shared connection from m_DBConnString when none exists yet; it is not
            // opened at this point.
            if (SQLDBConnection == null) {
              // No command no connection.
              SQLDBConnection = new SqlConnection();
              SQLDBConnection.ConnectionString = m_DBConnString;
            }
            // A null command means first use: it is built with the SQL, timeout, type, shared
            // connection and current transaction, then typed parameters are added. A non-null
            // command is one the caller kept; only its connection, transaction and parameter
            // values are refreshed, and the SQL argument is ignored.
            if (SQLCommand == null) {
              // Create the first command.
              SQLCommand = new SqlCommand();
              // Because UsePrepare is false by now, a command built here is always disposed in the
              // inner finally, and the caller gets null back in SQLCommand.
              DisposeCommand = !UsePrepare;
              SQLCommand.CommandText = SQL;
              SQLCommand.CommandTimeout = CommandTimeout;
              SQLCommand.CommandType = CommandType;
              SQLCommand.Connection = SQLDBConnection;
              // The fill runs inside whatever transaction SQLTransaction holds at this moment.
              SQLCommand.Transaction = SQLTransaction;
              // The trace text is assembled only when logging is active, so no StringBuilder work
              // is done otherwise.
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("SQL=");
                ParamValues.Append(SQLCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(SQLCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              // No source columns are passed, so each parameter takes its value directly from
              // Params.
              LoadSQLParameters(SQLCommand, Params, ParamNames, null);
            }
            else {
              // Connection and transaction are reassigned because either may have changed since
              // the caller's command was last used.
              SQLCommand.Connection = SQLDBConnection;
              SQLCommand.Transaction = SQLTransaction;
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("SQL=");
                ParamValues.Append(SQLCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(SQLCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              // Reuse assumes Params has the same count and order as when the command was first
              // built, since values are set by position.
              SetSQLParameterValues(SQLCommand, Params);
            }
            // The adapter only wraps SQLCommand for this one Fill, which returns the number of
            // rows added or refreshed; Fill opens a closed connection itself and closes it again
            // afterwards.
            using (var SQLAdapter = new SqlDataAdapter()) {
              SQLAdapter.SelectCommand = SQLCommand;
              RecordsLoaded = SQLAdapter.Fill(DT);
            }
          }
          else {
            if (OleDBConnection == null) {
              // No command no connection.
              OleDBConnection = new OleDbConnection();
              OleDBConnection.ConnectionString = m_DBConnString;
            }
            // The OLE DB path follows the same build-or-refresh rules, but DisposeCommand is not
            // set here, so a command created on this path is handed back to the caller through
            // OleCommand.
            if (OleCommand == null) {
              // Create the first command.
              OleCommand = new OleDbCommand();
              OleCommand.CommandText = SQL;
              OleCommand.CommandTimeout = CommandTimeout;
              OleCommand.CommandType = CommandType;
              OleCommand.Connection = OleDBConnection;
              OleCommand.Transaction = OLETransaction;
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("SQL=");
                ParamValues.Append(OleCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(OleCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              LoadOleParameters(OleCommand, Params, ParamNames, null);
            }
            else {
              OleCommand.Connection = OleDBConnection;
              OleCommand.Transaction = OLETransaction;
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("SQL=");
                ParamValues.Append(OleCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(OleCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              SetOleParameterValues(OleCommand, Params);
            }
            using (var OleAdapter = new OleDbDataAdapter()) {
              OleAdapter.SelectCommand = OleCommand;
              // RecordsLoaded receives the count of rows the OleDb fill added or refreshed.
              RecordsLoaded = OleAdapter.Fill(DT);
            }
          }
          if (cMELRADEX.cMELRADEXLog.LogIsActive) {
            cMELRADEX.cMELRADEXLog.InsertMsg(RecordsLoaded.ToString() + " records loaded or refreshed. TransactionNestingLevel=" + TransactionNestingLevel.ToString(), true, true);
          }
        }
        catch (Exception ex) {
          // Fresh flags for each failure, filled in by HandleDataException through ref.
          bool doDataReturn = false;
          bool doSQLDispose = false;
          string errReason = "";
          int errLogSeq = 0;
          // Returning true means the handler took the error, after which doLoop tells whether to
          // retry or give up; returning false sends the original exception up unchanged after
          // MELRADEX_AssertErrAttach.
          if (HandleDataException(ex, DT, ref doLoop, firstStartPoint, false, ref errReason, ref errLogSeq, ref doDataReturn, ref doSQLDispose)) {
            if (!doLoop) {
              // For this one reason code, DisplayDataAdapter runs before the wrapped exception is
              // raised.
              if (errReason == "3073") {
                DisplayDataAdapter();
              }
              // The new exception carries the formatted message, the SQL text and any row errors,
              // and keeps ex as its inner exception.
              var exceptMsg = new System.Text.StringBuilder(512);
              exceptMsg.Append(MELRADEXException.MELRADEX_ExceptionMessage(ex));
              exceptMsg.Append(Environment.NewLine);
              exceptMsg.Append("SQL=");
              exceptMsg.Append(SQL);
              // Row errors come from DT; the break once rowix exceeds 3 caps them at indices 0 to
              // 3, so a table with 10 error rows adds 4 lines.
              if (DT != null) {
                int rowix = 0;
                DataRow[] ErrorRows = null;
                if (DT.HasErrors == true) {
                  ErrorRows = DT.GetErrors();
                  for (rowix = 0; rowix <= ErrorRows.GetLength(0) - 1; rowix++) {
                    if (rowix > 3) {
                      break;
                    }
                    exceptMsg.Append(Environment.NewLine);
                    exceptMsg.Append(ErrorRows[rowix].RowError);
                  }
                }
              }
              // Thrown inside the inner catch, this ends the while loop and reaches the outer
              // catch.
              throw new Exception(exceptMsg.ToString(), ex);
            }
          }
          else {

            MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex);
            throw;
          }
        }
        finally {
          // Runs after every pass, successful or not, so a retry after a failure builds a new
          // command from the null reference rather than reusing a disposed one.
          if (DisposeCommand) {
            if (m_SQLServer) {
              SQLCommand.Dispose();
              SQLCommand = null;
            }
            else {
              OleCommand.Dispose();
              OleCommand = null;
            }
          }
        }
      }
    }
    catch (Exception ex) {
      // Every exception leaving the loop, wrapped or original, passes through
      // MELRADEX_AssertErrAttach here before being rethrown with its stack intact.
      MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex);
      throw;
    }
    finally {
      // Close, trace exit and mutex release run in that order even while an exception is
      // propagating.
      if (DBOpen) {
        CloseDB(false);
      }
      cMELRADEX.MELRADEXExit(EnterId);
      if (NeedLock)
        LockAdoNet.ReleaseMutex();
    }
  }

  /// <summary>
  /// Run a fire-and-forget command.
  /// </summary>
  public int ExecuteCmd(string SQL, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, ref object ScalarValue) {
    // Arguments left out of this overload chain default to CommandType.Text, a 600-second timeout,
    // no parameters, no scalar and NeedLock true; every path ends in the full ExecuteCmd below.
    return ExecuteCmd(SQL, CommandType, CommandTimeout, Params, ParamNames, ref ScalarValue, false);
  }

  /// <summary>
  /// ScalarValue is a local here, so no scalar can reach the caller, and ReturnScalar is false
  /// anyway.
  /// </summary>
  public int ExecuteCmd(string SQL, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames)  {
    object ScalarValue = null;
    return ExecuteCmd(SQL, CommandType, CommandTimeout, Params, ParamNames, ref ScalarValue, false);
  }

  public int ExecuteCmd(string SQL, CommandType CommandType, int CommandTimeout, object[] Params) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, CommandType, CommandTimeout, Params, null, ref ScalarValue, false);
  }

  /// <summary>
  /// No parameters are added, so the SQL must be complete as written.
  /// </summary>
  public int ExecuteCmd(string SQL, CommandType CommandType, int CommandTimeout) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, CommandType, CommandTimeout, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// The timeout defaults to 600 seconds.
  /// </summary>
  public int ExecuteCmd(string SQL, CommandType CommandType) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, CommandType, 600, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// Plain text SQL with every default, run under the mutex.
  /// </summary>
  public int ExecuteCmd(string SQL) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, CommandType.Text, 600, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// Without a NeedLock argument the lock is always taken.
  /// </summary>
  public int ExecuteCmd(string SQL, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, ref object ScalarValue, bool ReturnScalar) {
    // For prepared versions, see ExecutePreparedCmd().
    return ExecuteCmd(SQL, true, CommandType, CommandTimeout, Params, ParamNames, ref ScalarValue, ReturnScalar);
  }

  /// <summary>
  /// This second chain takes an explicit NeedLock; false skips the LockAdoNet mutex entirely.
  /// </summary>
  public int ExecuteCmd(string SQL, bool NeedLock, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, ref object ScalarValue) {
    return ExecuteCmd(SQL, NeedLock, CommandType, CommandTimeout, Params, ParamNames, ref ScalarValue, false);
  }

  /// <summary>
  /// Same as above, with the scalar discarded.
  /// </summary>
  public int ExecuteCmd(string SQL, bool NeedLock, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, NeedLock, CommandType, CommandTimeout, Params, ParamNames, ref ScalarValue, false);
  }

  public int ExecuteCmd(string SQL, bool NeedLock, CommandType CommandType, int CommandTimeout, object[] Params) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, NeedLock, CommandType, CommandTimeout, Params, null, ref ScalarValue, false);
  }

  /// <summary>
  /// No parameters; the command runs as given.
  /// </summary>
  public int ExecuteCmd(string SQL, bool NeedLock, CommandType CommandType, int CommandTimeout) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, NeedLock, CommandType, CommandTimeout, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// Timeout 600 seconds, no parameters.
  /// </summary>
  public int ExecuteCmd(string SQL, bool NeedLock, CommandType CommandType) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, NeedLock, CommandType, 600, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// Text command, 600 seconds, lock chosen by the caller.
  /// </summary>
  public int ExecuteCmd(string SQL, bool NeedLock) {
    object ScalarValue = null;
    return ExecuteCmd(SQL, NeedLock, CommandType.Text, 600, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// Builds a new command on each attempt and disposes it through using, so nothing is cached
  /// between calls. It returns the ExecuteNonQuery count, or 1 or 0 for a scalar depending on
  /// whether a non-null value came back.
  /// </summary>
  public int ExecuteCmd(string SQL, bool NeedLock, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, ref object ScalarValue, bool ReturnScalar) {
    // For prepared versions, see ExecutePreparedCmd().
    int RecordsAffected = 0;
    // Trace token, returned to MELRADEXExit in the outer finally.
    int EnterId = 0;
    bool DBOpen = false;
    bool doLoop = true;
    // One twelve-minute retry budget shared by every pass of the loop.
    DateTime firstStartPoint = DateTime.UtcNow.AddMinutes(12); // How long a deadlock process should continue.
    // Set through HandleDataException; when true, the inner finally commits with
    // CommitTransaction(false). An error the handler does not take rolls back instead and clears
    // the flag, so the finally does not also commit.
    bool doStackRemove = false;
    try {
      EnterId = cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ExecuteCmd", LandaRia.MELRADEXBase.EnterExitTraceLevels.ExtendedDetail);
      if (NeedLock) {
        LockAdoNet.WaitOne();
      }
      while (doLoop) {
        try {
          doLoop = false;
          // Opening happens inside the loop, so each retry calls OpenDatabase again, and the inner
          // finally calls CloseDB after each attempt when DBOpen is set.
          OpenDatabase("", ref DBOpen);
          if (m_SQLServer) {
            // The command lives only for this attempt; ExecutePreparedCmd is the variant that
            // hands a command back to the caller.
            using (SqlCommand SQLCommand = new SqlCommand()) {
              SQLCommand.CommandText = SQL;
              SQLCommand.CommandTimeout = CommandTimeout;
              SQLCommand.CommandType = CommandType;
              SQLCommand.Connection = SQLDBConnection;
              SQLCommand.Transaction = SQLTransaction;
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("SQL=");
                ParamValues.Append(SQLCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(SQLCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              LoadSQLParameters(SQLCommand, Params, ParamNames, null);
              // ExecuteScalar reads the first column of the first row; null or DBNull counts as 0
              // records and any other value as 1. Example: SELECT COUNT(*) returning 0 gives
              // ScalarValue 0 and RecordsAffected 1, since the value itself is not null.
              if (ReturnScalar) {
                ScalarValue = SQLCommand.ExecuteScalar();
                if ((ScalarValue == null) || Convert.IsDBNull(ScalarValue)) {
                  RecordsAffected = 0;
                }
                else {
                  RecordsAffected = 1;
                  if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                    cMELRADEX.cMELRADEXLog.InsertMsg("ScalarValue=" + ScalarValue.ToString(), true, true);
                  }
                }
              }
              else {
                // ExecuteNonQuery returns rows affected by INSERT, UPDATE and DELETE, and -1 for
                // other statements.
                RecordsAffected = SQLCommand.ExecuteNonQuery();
              }
            }
          }
          else {
            using (OleDbCommand OleCommand = new OleDbCommand()) {
              OleCommand.CommandText = SQL;
              OleCommand.CommandTimeout = CommandTimeout;
              OleCommand.CommandType = CommandType;
              OleCommand.Connection = OleDBConnection;
              // This path takes the top of the m_OLETransaction stack, and only when
              // m_TransNestIndex is 0 or more; otherwise the command gets no transaction. The
              // other OLE paths in this file use OLETransaction instead.
              if (m_TransNestIndex >= 0) {
                OleCommand.Transaction = m_OLETransaction.Peek(); // All except the lowest level transaction are nested and resolved by reference counting.
              }
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("SQL=");
                ParamValues.Append(OleCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(OleCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              LoadOleParameters(OleCommand, Params, ParamNames, null);
              if (ReturnScalar) {
                ScalarValue = OleCommand.ExecuteScalar();
                if ((ScalarValue == null) || Convert.IsDBNull(ScalarValue)) {
                  RecordsAffected = 0;
                }
                else {
                  RecordsAffected = 1;
                  if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                    cMELRADEX.cMELRADEXLog.InsertMsg("ScalarValue=" + ScalarValue.ToString(), true, true);
                  }
                }
              }
              else {
                RecordsAffected = OleCommand.ExecuteNonQuery();
              }
            }
          }
          if (cMELRADEX.cMELRADEXLog.LogIsActive) {
            cMELRADEX.cMELRADEXLog.InsertMsg(RecordsAffected.ToString() + " records affected by command. TransactionNestingLevel=" + TransactionNestingLevel.ToString(), true, true);
          }
        }
        catch (Exception ex) {
          bool doDataReturn = false;
          string errReason = "";
          int errLogSeq = 0;
          // No table is passed to the handler here, as there is none to report on.
          if (HandleDataException(ex, null, ref doLoop, firstStartPoint, false, ref errReason, ref errLogSeq, ref doDataReturn, ref doStackRemove)) {
            if (!doLoop) {
              // For this reason code DisplayDataAdapter runs first; the thrown exception carries
              // only the message and SQL, with no row errors.
              if (errReason == "3073") {
                DisplayDataAdapter();
              }
              var exceptMsg = new System.Text.StringBuilder(512);
              exceptMsg.Append(MELRADEXException.MELRADEX_ExceptionMessage(ex));
              exceptMsg.Append(Environment.NewLine);
              exceptMsg.Append("SQL=");
              exceptMsg.Append(SQL);
              throw new Exception(exceptMsg.ToString(), ex);
            }
          }
          else {
            MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex);
            // Rolling back and clearing the flag before the rethrow keeps the finally from
            // committing the same transaction.
            if (doStackRemove) {
              RollbackTransaction(false);
              doStackRemove = false;
            }
            throw;
          }
        }
        finally {
          // Runs after every attempt, so a transaction the handler flagged is committed whether
          // the pass succeeded or was settled by the handler.
          if (doStackRemove) {
            CommitTransaction(false);
          }
          if (DBOpen) {
            CloseDB(false);
          }
        }
      }
    }
    catch (Exception) {
      // Rethrows unchanged; unlike FillDataTable, no error attach is made at this level.
      throw;
    }
    finally {
      cMELRADEX.MELRADEXExit(EnterId);
      if (NeedLock) {
        LockAdoNet.ReleaseMutex();
      }
    }
    // Reached only when the loop ends without an exception, carrying the count from the last
    // successful attempt.
    return RecordsAffected;
  }

  /// <summary>
  /// Run a prepared fire-and-forget command.  Cache prepared command in outer routine.
  /// </summary>
  public int ExecutePreparedCmd(string SQL, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand, int CommandTimeout, object[] Params, string[] ParamNames, ref object ScalarValue) {
    // The prepared chain defaults to a 60-second timeout, no parameters and no scalar; all
    // overloads land in the full ExecutePreparedCmd, which always takes the mutex.
    return ExecutePreparedCmd(SQL, ref SQLCommand, ref OleCommand, CommandTimeout, Params, ParamNames, ref ScalarValue, false);
  }

  public int ExecutePreparedCmd(string SQL, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand, int CommandTimeout, object[] Params, string[] ParamNames) {
    object ScalarValue = null;
    return ExecutePreparedCmd(SQL, ref SQLCommand, ref OleCommand, CommandTimeout, Params, ParamNames, ref ScalarValue, false);
  }

  public int ExecutePreparedCmd(string SQL, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand, int CommandTimeout, object[] Params) {
    object ScalarValue = null;
    return ExecutePreparedCmd(SQL, ref SQLCommand, ref OleCommand, CommandTimeout, Params, null, ref ScalarValue, false);
  }

  public int ExecutePreparedCmd(string SQL, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand, int CommandTimeout) {
    object ScalarValue = null;
    return ExecutePreparedCmd(SQL, ref SQLCommand, ref OleCommand, CommandTimeout, null, null, ref ScalarValue, false);
  }

  public int ExecutePreparedCmd(string SQL, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand) {
    object ScalarValue = null;
    return ExecutePreparedCmd(SQL, ref SQLCommand, ref OleCommand, 60, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// OleCommand is a local here, so an OLE command built during the call is not returned.
  /// </summary>
  public int ExecutePreparedCmd(string SQL, ref SqlCommand SQLCommand) {
    OleDbCommand OleCommand = null;
    object ScalarValue = null;
    return ExecutePreparedCmd(SQL, ref SQLCommand, ref OleCommand, 60, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// Both commands are locals, so nothing is kept after this call.
  /// </summary>
  public int ExecutePreparedCmd(string SQL) {
    SqlCommand SQLCommand = null;
    OleDbCommand OleCommand = null;
    object ScalarValue = null;
    return ExecutePreparedCmd(SQL, ref SQLCommand, ref OleCommand, 60, null, null, ref ScalarValue, false);
  }

  /// <summary>
  /// Same outcome rules as ExecuteCmd, always as CommandType.Text, but the command is built through
  /// the caller's ref parameters and left in them on return, not disposed here.
  /// </summary>
  public int ExecutePreparedCmd(string SQL, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand, int CommandTimeout, object[] Params, string[] ParamNames, ref object ScalarValue, bool ReturnScalar) {
    int RecordsAffected = 0;
    int EnterId = 0;
    bool DBOpen = false;
    bool doLoop = true;
    DateTime firstStartPoint = DateTime.UtcNow.AddMinutes(12); // How long a deadlock process should continue.
    bool doStackRemove = false;
    try {
      // The mutex is taken unconditionally, before MELRADEXEnter, and released in the outer
      // finally.
      LockAdoNet.WaitOne();
      EnterId = cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ExecutePreparedCmd", LandaRia.MELRADEXBase.EnterExitTraceLevels.ExtendedDetail);
      // Both references are cleared on entry, so the first pass always builds a new command; the
      // reuse branches run only on a retry that still holds one.
      SQLCommand = null;
      OleCommand = null;
      while (doLoop) {
        try {
          doLoop = false;

          OpenDatabase("", ref DBOpen);
          if (m_SQLServer) {
            if (SQLCommand == null) {
              // Create the first command.
              SQLCommand = new SqlCommand();
              SQLCommand.CommandText = SQL;
              SQLCommand.CommandTimeout = CommandTimeout;
              // CommandType is fixed to Text here, whatever the caller's SQL contains.
              SQLCommand.CommandType = CommandType.Text;
              SQLCommand.Connection = SQLDBConnection;
              SQLCommand.Transaction = SQLTransaction;
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("SQL=");
                ParamValues.Append(SQLCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(SQLCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              LoadSQLParameters(SQLCommand, Params, ParamNames, null);
            }
            else {
              SQLCommand.Connection = SQLDBConnection;
              SQLCommand.Transaction = SQLTransaction;
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                // The "Prepared SQL=" prefix marks a reused command in the log.
                ParamValues.Append("Prepared SQL=");
                ParamValues.Append(SQLCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(SQLCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              SetSQLParameterValues(SQLCommand, Params);
            }
            // Scalar handling matches ExecuteCmd: null or DBNull gives 0, any other value gives 1.
            if (ReturnScalar) {
              ScalarValue = SQLCommand.ExecuteScalar();
              if ((ScalarValue == null) || Convert.IsDBNull(ScalarValue)) {
                RecordsAffected = 0;
              }
              else {
                RecordsAffected = 1;
                if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                  cMELRADEX.cMELRADEXLog.InsertMsg("ScalarValue=" + ScalarValue.ToString(), true, true);
                }
              }
            }
            else {
              RecordsAffected = SQLCommand.ExecuteNonQuery();
            }
          }
          else {
            if (OleCommand == null) {
              // Create the first command.
              OleCommand = new OleDbCommand();
              OleCommand.CommandText = SQL;
              OleCommand.CommandTimeout = CommandTimeout;
              OleCommand.CommandType = CommandType.Text;
              OleCommand.Connection = OleDBConnection;
              OleCommand.Transaction = OLETransaction;
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("SQL=");
                ParamValues.Append(OleCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(OleCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              LoadOleParameters(OleCommand, Params, ParamNames, null);
            }
            else {
              OleCommand.Connection = OleDBConnection;
              OleCommand.Transaction = OLETransaction;
              if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                var ParamValues = new System.Text.StringBuilder(512);
                ParamValues.Append("Prepared SQL=");
                ParamValues.Append(OleCommand.CommandText);
                ParamValues.Append(", CommandType=");
                ParamValues.Append(OleCommand.CommandType.ToString());
                cMELRADEX.cMELRADEXLog.InsertMsg(ParamValues.ToString(), false, true);
              }
              SetOleParameterValues(OleCommand, Params);
            }
            if (ReturnScalar) {
              ScalarValue = OleCommand.ExecuteScalar();
              if ((ScalarValue == null) || Convert.IsDBNull(ScalarValue))  {
                RecordsAffected = 0;
              }
              else {
                RecordsAffected = 1;
                if (cMELRADEX.cMELRADEXLog.LogIsActive) {
                  cMELRADEX.cMELRADEXLog.InsertMsg("ScalarValue=" + ScalarValue.ToString(), true, true);
                }
              }
            }
            else {
              RecordsAffected = OleCommand.ExecuteNonQuery();
            }
          }
          if (cMELRADEX.cMELRADEXLog.LogIsActive) {
            cMELRADEX.cMELRADEXLog.InsertMsg(RecordsAffected.ToString() + " records affected by command. TransactionNestingLevel=" + TransactionNestingLevel.ToString(), true, true);
          }
        }
        catch (Exception ex) {
          bool doDataReturn = false;
          string errReason = "";
          int errLogSeq = 0;
          if (HandleDataException(ex, null, ref doLoop, firstStartPoint, false, ref errReason, ref errLogSeq, ref doDataReturn, ref doStackRemove)) {
            if (!doLoop) {
              if (errReason == "3073") {
                DisplayDataAdapter();
              }
              var exceptMsg = new System.Text.StringBuilder(512);
              exceptMsg.Append(MELRADEXException.MELRADEX_ExceptionMessage(ex));
              exceptMsg.Append(Environment.NewLine);
              exceptMsg.Append("SQL=");
              exceptMsg.Append(SQL);
              throw new Exception(exceptMsg.ToString(), ex);
            }
            else if (doDataReturn) {
              if (IsSqlServer) {
                SQLCommand.Dispose();
                SQLCommand = null;
              }
            }
          }
          else {
            MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex);
            if (doStackRemove) {
              RollbackTransaction(false);
              doStackRemove = false;
            }
            throw;
          }
        }
        finally {
          // Commits after each pass when the handler set doStackRemove, as in ExecuteCmd.
          if (doStackRemove) {
            CommitTransaction(false);
          }
          if (DBOpen) {
            CloseDB(false);
          }
        }
      }
    }
    catch (Exception) {
      throw;
    }
    finally {
      // Releases the mutex taken at entry, before the trace exit.
      LockAdoNet.ReleaseMutex();
      cMELRADEX.MELRADEXExit(EnterId);
    }
    return RecordsAffected;
  }


  /// <summary>
  /// Builds one input SqlParameter per Params element. Each is named from ParamNames when one is
  /// present and typed from the VB variant type of its value. It either receives its value or is
  /// bound to a DataRow source column. Name and value pairs are logged at the end.
  /// </summary>
  private void LoadSQLParameters(SqlCommand SQLCommand, object[] Params, string[] ParamNames, string[] ParamSrcColumn) {
    try {
      int ix = 0;
      SqlParameter SQLConnParameter = null;
      if (Params != null) {
        // Iterates the array's own bounds, so ix also picks the matching name and source column.
        for (ix = Params.GetLowerBound(0); ix <= Params.GetUpperBound(0); ix++) {
          SQLConnParameter = new SqlParameter();
          if (ParamNames != null) {
            // Names are optional per position: a missing or empty name falls back to @Param plus
            // the index, and a name without a leading @ gets one. Example: three Params with
            // ParamNames {"Id", ""} give @Id, @Param1 and @Param2.
            if (ix < (ParamNames.GetUpperBound(0) + 1)) {
              if ((ParamNames[ix] ?? "") != "") {
                SQLConnParameter.ParameterName = ParamNames[ix];
                if (!SQLConnParameter.ParameterName.StartsWith("@"))
                  SQLConnParameter.ParameterName = "@" + SQLConnParameter.ParameterName;
              }
            }
          }
          if ((SQLConnParameter.ParameterName ?? "") == "")
            SQLConnParameter.ParameterName = "@Param" + ix.ToString();
          // The DbType is chosen from the VarType of the value; Decimal maps to Currency rather
          // than to DbType.Decimal.
          switch (Information.VarType(Params[ix])) {
            case VariantType.Integer:
              SQLConnParameter.DbType = DbType.Int32;
              break;
            case VariantType.Short:
              SQLConnParameter.DbType = DbType.Int16;
              break;
            case VariantType.Date:
              SQLConnParameter.DbType = DbType.DateTime;
              break;
            case VariantType.Single:
              SQLConnParameter.DbType = DbType.Single;
              break;
            case VariantType.Decimal:
              SQLConnParameter.DbType = DbType.Currency;
              break;
            case VariantType.Long:
              SQLConnParameter.DbType = DbType.Int64;
              break;
            case VariantType.Double:
              SQLConnParameter.DbType = DbType.Double;
              break;
            case VariantType.String:
              SQLConnParameter.DbType = DbType.String;
              // Strings get a fixed Size from MaxTextLengthNum() rather than their own length.
              SQLConnParameter.Size = MaxTextLengthNum();
              break;
            case VariantType.Boolean:
              SQLConnParameter.DbType = DbType.Boolean;
              break;
            case VariantType.Byte:
              SQLConnParameter.DbType = DbType.Byte;
              break;
            default:
              // Any unlisted VarType, DBNull included, is accepted only for a Guid; anything else
              // throws an ApplicationException naming the type and index, and a null element
              // throws when GetType is called on it.
              if (Params[ix].GetType() == typeof(Guid)) {
                SQLConnParameter.DbType = DbType.Guid;
              }
              else {
                throw new System.ApplicationException("Unknown variable type parameter=" + Information.VarType(Params[ix]).ToString() + " for parameter=" + ix.ToString());
              }
              break;
          }
          SQLConnParameter.Direction = ParameterDirection.Input;
          // Without source columns the value comes straight from Params, and null mapping is off.
          if (ParamSrcColumn == null) {
            SQLConnParameter.Value = Params[ix];
            SQLConnParameter.SourceColumnNullMapping = false;
          }
          else {
            // With source columns, ParamSrcColumn must be at least as long as Params. The value is
            // left unset and bound to a column, split at the first space, so "Qty Original" binds
            // Qty with its Original version. An unknown version word leaves SourceVersion at its
            // default. Text with no space, or starting with one, binds the whole text with
            // Current.
            SQLConnParameter.SourceColumnNullMapping = true;
            var SpacePos = ParamSrcColumn[ix].IndexOf(" ");
            if (SpacePos > 0) {
              string Column = ParamSrcColumn[ix].Substring(0, SpacePos);
              string Version = ParamSrcColumn[ix].Substring(SpacePos + 1);
              SQLConnParameter.SourceColumn = Column;
              switch (Version) {
                case "Original":
                  SQLConnParameter.SourceVersion = DataRowVersion.Original;
                  break;
                case "Current":
                  SQLConnParameter.SourceVersion = DataRowVersion.Current;
                  break;
                case "Default":
                  SQLConnParameter.SourceVersion = DataRowVersion.Default;
                  break;
                case "Proposed":
                  SQLConnParameter.SourceVersion = DataRowVersion.Proposed;
                  break;
              }
            }
            else {
              SQLConnParameter.SourceColumn = ParamSrcColumn[ix];
              SQLConnParameter.SourceVersion = DataRowVersion.Current;
            }
          }
          SQLCommand.Parameters.Add(SQLConnParameter);
        }
      }
      // The trace lists every parameter on the command; the two characters removed are the final
      // ", " separator, which exists because Count is above zero.
      if ((SQLCommand.Parameters.Count > 0) && (cMELRADEX.cMELRADEXLog.LogIsActive == true)) { // Don't assemble if no log being created.
        var SQLTrace = new System.Text.StringBuilder(512);
        foreach (SqlParameter SQLParameter in SQLCommand.Parameters) {
          SQLTrace.AppendFormat("{0}=\"{1}\", ", SQLParameter.ParameterName, cMELRADEX.MELRADEX_StringFromObj(SQLParameter.Value));
        }
        SQLTrace.Remove(SQLTrace.Length - 2, 2); // Remove trailing ", "
        cMELRADEX.cMELRADEXLog.InsertMsg(SQLTrace.ToString(), false, true);
      }
    }
    catch (Exception ex) {
      MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex);
      throw;
    }
  }

  /// <summary>
  /// Reassigns values by position on a command whose parameters were built by LoadSQLParameters;
  /// names, types and sizes stay as first set. Params longer than the existing parameter list makes
  /// the indexer throw.
  /// </summary>
  private void SetSQLParameterValues(SqlCommand SQLCommand, object[] Params) {
    try {
      int ix = 0;
      if (Params != null) {
        for (ix = Params.GetLowerBound(0); ix <= Params.GetUpperBound(0); ix++) {
          SQLCommand.Parameters[ix].Value = Params[ix];
        }
      }
      // Logs values only, for example Parameters=("5","abc"), dropping the last comma before the
      // closing bracket.
      if ((SQLCommand.Parameters.Count > 0) && cMELRADEX.cMELRADEXLog.LogIsActive) { // Don't assemble if no log being created.
        var SQLTrace = new System.Text.StringBuilder(512);
            SQLTrace.Append("Parameters=(");
        foreach (SqlParameter SQLParameter in SQLCommand.Parameters) {
          SQLTrace.Append("\"");
          SQLTrace.Append(cMELRADEX.MELRADEX_StringFromObj(SQLParameter.Value));
          SQLTrace.Append("\",");
        }
        SQLTrace.Remove(SQLTrace.Length-1, 1); // Remove trailing ","
        SQLTrace.Append(")");
        cMELRADEX.cMELRADEXLog.InsertMsg(SQLTrace.ToString(), false, true);
      }
    }
    catch (Exception ex) {
      MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex);
      throw;
    }
  }
}
}
