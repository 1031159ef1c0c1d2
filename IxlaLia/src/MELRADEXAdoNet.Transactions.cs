using Microsoft.VisualBasic;
using LandaRia;
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Text;
using System.Transactions;

namespace IxlaLia
{
	public partial class MELRADEXAdoNet : IDisposable
	{
		/// <summary>
		/// Begin a new database transaction that can be nested
		/// and provide the ability to roll back the transaction.
		/// 'TimeOut' default 120 seconds for the transaction block
		/// </summary>
		public void BeginTransaction(System.Transactions.IsolationLevel IsolationLevel = System.Transactions.IsolationLevel.Unspecified, int TimeOut = -1)
		{
			int lEnter = 0;
			try
			{
				// The mutex is taken here and deliberately not released on success; it is held for
				// the whole transaction and released by CommitTransaction or RollbackTransaction.
				// Each Begin needs a matching Commit or Rollback on the same thread, or other
				// threads stay blocked.
				LockAdoNet.WaitOne();
				lEnter = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.BeginTransaction", MELRADEXBase.EnterExitTraceLevels.EnterExitLevelInternalOnly);

				// The nesting index starts below zero when no transaction is open, so the first
				// Begin makes it 0 and TransactionNestingLevel 1. The catch block below undoes
				// this increment if any later step throws.
				m_TransNestIndex = checked(m_TransNestIndex + 1);
				// Commit and Rollback compare against this id and return at once on any other
				// thread, so only the thread that began the transaction can end it.
				m_TransactionThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

				// Block TransactionScope if SQL Server is older than 2005
				if (!IsSqlServer2005)
				{
					m_UseTransactionScope = false;
				}

				// Check if using TransactionScope
				if (m_UseTransactionScope)
				{
					int lScopeCount = m_TransactionScope.Count;
					try
					{
						// Create a new transaction scope
						// IsolationLevel.RepeatableRead = lock the accessed records so that their contents cannot be modified
						// Since this method is being used to nest transactions, it creates a new transaction each time.
						// As long as this module is used consistently to track the transaction nesting level correctly this
						// should not matter except that rollback in the middle of a nested transaction won't happen.
						TransactionOptions trnOptions = new TransactionOptions();

						if (TimeOut <= 0)
						{
							TimeOut = 120;
						}

						if (MELRADEXBaseSource.cMELRADEX.DebugMode)
						{
							// In debug mode the timeout is 30 minutes so that stepping through
							// code does not abort the scope. Otherwise a TimeOut of zero or less
							// becomes 120 seconds.
							trnOptions.Timeout = TimeSpan.FromMinutes(30.0);
						}
						else
						{
							trnOptions.Timeout = TimeSpan.FromSeconds(TimeOut);
						}

						// Set the process transaction isolation level or force to RepeatableRead to prevent lost data
						trnOptions.IsolationLevel = IsolationLevel;
						// Unspecified means RepeatableRead here, so rows already read stay locked
						// until the scope ends.
						if (IsolationLevel == System.Transactions.IsolationLevel.Unspecified)
						{
							trnOptions.IsolationLevel = System.Transactions.IsolationLevel.RepeatableRead;
						}

						// Start a new transaction scope
						m_TransactionScope.Push(new TransactionScope(TransactionScopeOption.Required, trnOptions));

						// Setup transaction variables
						EnlistTransaction();
						OpenDatabase();
					}
					// .Net 3.0 not installed -- fall back to ADO.Net transactions
					catch (Exception ex)
					{
						MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex,"Aborting use of TransactionScope. ","");
						// Once a scope fails, this instance switches to plain ADO.NET transactions
						// for the rest of its life, and the same call carries on below with that
						// path. A scope this call already pushed is undone first, so no ambient
						// transaction stays open under the plain transactions.
						if (m_TransactionScope.Count > lScopeCount)
						{
							m_TransactionScope.Pop().Dispose();
						}
						m_UseTransactionScope = false;
					}

					// Initial transaction start time for assert error checking
					if (m_UseTransactionScope)
					{
						// The start time is recorded only at the outermost level, so it marks when
						// the whole block opened. Commit and Rollback clear it back to DateZero
						// once the level drops below zero.
						if (m_TransNestIndex == 0)
						{
							m_TransStartTime = DateTime.UtcNow;
						}

						// Do not execute rest of method if using transaction scope
						return;
					}
				}

				if (m_SQLServer)
				{
					OpenDatabase();
					// The list is indexed by nesting level, so its count must stay equal to
					// m_TransNestIndex + 1. Commit and Rollback remove entries at
					// m_TransNestIndex.
					if (m_SQLTransaction.Count == 0)
					{
						// First transaction for the database - create a normal transaction
						m_SQLTransaction.Add(SQLDBConnection.BeginTransaction("Trans" + m_TransNestIndex));
					}
					else
					{
						// Transaction for current transaction nesting level already exists.
						// Allow nesting of transactions.
						// Every nesting level above zero stores the same SqlTransaction object and
						// adds a save point named after its level, for example "Trans2". Rollback
						// uses that name to undo only the inner level.
						m_SQLTransaction[0].Save("Trans" + m_TransNestIndex);
						m_SQLTransaction.Add(m_SQLTransaction[0]);
					}
				}
				else
				{
					if (m_TransNestIndex == 0)
					{
						m_OLETransaction.Push(OleDBConnection.BeginTransaction());
					}
					else
					{
						// Transaction for current transaction nesting level already exists.
						// Allow nesting of transactions.
						m_OLETransaction.Push(m_OLETransaction.Peek().Begin());
					}
				}

				// Initial transaction start time for assert error checking
				if (m_TransNestIndex == 0)
				{
					m_TransStartTime = DateTime.UtcNow;
				}
			}
			catch (Exception ex)
			{
				// If the failure happens after the increment, this undoes it. If the level is back
				// below zero, the owning thread is cleared so that no thread appears to own a
				// transaction. The mutex taken above is released, as no level holds it.
				m_TransNestIndex = checked(m_TransNestIndex - 1);
				if (m_TransNestIndex < 0)
				{
					m_TransactionThreadId = 0;
				}
				LockAdoNet.ReleaseMutex();
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			finally
			{
				if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
				{
					MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("New transaction nesting level=" + TransactionNestingLevel, true, true);
				}

				MELRADEXBaseSource.cMELRADEX.MELRADEXExit(lEnter);
			}
		}

		/// <summary>
		/// 'CommitAll' = commit any/all nested transactions
		/// </summary>
		public void CommitTransaction(bool CommitAll = false)
		{
			// If a timer tick overlaps the main code sequence, PIAutoLocator hangs
			if (m_TransactionThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
			{
				// A call from a thread that does not own the transaction does nothing. It does not
				// touch the mutex, so it cannot release a lock it never took.
				return;
			}

			int lEnter = 0;
			int lStartIndex = m_TransNestIndex;
			try
			{
				lEnter = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.CommitTransaction", MELRADEXBase.EnterExitTraceLevels.EnterExitLevelInternalOnly);

				// Make sure attempting to use TransactionScope is blocked for SQL Server versions earlier than 2005
				if (!IsSqlServer2005)
				{
					m_UseTransactionScope = false;
				}

				do
				{
					// Prevent that if transaction nesting level already == 0
					if (m_TransNestIndex < 0)
					{
						return;
					}

					if (m_UseTransactionScope)
					{
						// Complete the TransactionScope created at transaction nesting level BEFORE decrementing nesting level
						TransactionScope trnScope = m_TransactionScope.Pop();
						trnScope.Complete();
						trnScope.Dispose();

						m_TransNestIndex = checked(m_TransNestIndex - 1);
					}
					else if (m_SQLServer)
					{
						// If nesting = 0, transaction = returned value.  Otherwise, don't change the transaction object.
						if (m_TransNestIndex == 0)
						{
							// Close the base transaction
							m_SQLTransaction[0].Commit();
							// Only level 0 is really committed; higher levels are save points that
							// have nothing to commit on their own. Disposing here stops later
							// commands from running against a finished transaction.
							m_SQLTransaction[m_TransNestIndex].Dispose(); // Needed to prevent updates over the second transaction occurring
						}

						m_SQLTransaction[m_TransNestIndex] = null;
						m_SQLTransaction.RemoveAt(m_TransNestIndex);

						// Move out to the previous transaction nesting level
						m_TransNestIndex = checked(m_TransNestIndex - 1);
					}
					else
					{
						OleDbTransaction OleMasterTransaction = m_OLETransaction.Pop();

						// Close the transaction; a nested level commits into the level around it
						OleMasterTransaction.Commit();

						OleMasterTransaction.Dispose();
						OleMasterTransaction = null;

						// Move out to the previous transaction nesting level
						m_TransNestIndex = checked(m_TransNestIndex - 1);
					}
				}
				// While any remaining transactions to commit
				while (m_TransNestIndex >= 0 & CommitAll);

				// La dernier allumait la lumière - nettoyer en sortant
				if (m_TransNestIndex < 0)
				{
					// Record has been committed -- turn off assert err for open transaction
					m_TransStartTime = MELRADEXBase.DateZero;
				}
			}
			catch (Exception ex)
			{
				// Drop the transaction nesting level even though an error occurred. A scope that was
				// already popped for this level is not popped again.
				if (m_UseTransactionScope && m_TransactionScope.Count > m_TransNestIndex)
				{
					try
					{
						// Rollback current individual transaction
						TransactionScope ts = m_TransactionScope.Pop();
						ts.Dispose();
					}
					// Ignore - might not be a Start Transaction on a transaction level error
					catch (Exception ex2)
					{
						MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex2, "", "");
					}
				}
				else if (!m_UseTransactionScope && m_SQLServer && m_SQLTransaction.Count > m_TransNestIndex && m_TransNestIndex >= 0)
				{
					m_SQLTransaction.RemoveAt(m_TransNestIndex);
				}
				// The level is dropped even when a commit fails, so the caller's next Rollback
				// does not target a level that is already gone.
				m_TransNestIndex = checked(m_TransNestIndex - 1);

				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			finally
			{
				// Logging for transaction nesting level dropping
				if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
				{
					MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("New transaction nesting level=" + TransactionNestingLevel, true, true);
				}

				// If a timer tick overlaps the main code sequence, PIAutoLocator hangs
				if (m_TransNestIndex < 0)
				{
					m_TransactionThreadId = 0;
				}

				MELRADEXBaseSource.cMELRADEX.MELRADEXExit(lEnter);
				// The mutex is released once per level dropped, even on error, to match the WaitOne
				// each BeginTransaction holds. The early return above skips this finally block,
				// because it happens before the try.
				for (int i = m_TransNestIndex; i < lStartIndex; i++)
				{
					LockAdoNet.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// 'RollbackAll' = Rollback any/all pending transactions
		/// </summary>
		public void RollbackTransaction(bool RollbackAll = false)
		{
			// If a timer tick overlaps the main code sequence, PIAutoLocator hangs
			if (m_TransactionThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
			{
				return;
			}

			int lEnter = 0;
			int lStartIndex = m_TransNestIndex;
			try
			{
				lEnter = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.RollbackTransaction", MELRADEXBase.EnterExitTraceLevels.EnterExitLevelInternalOnly);

				// Make sure attempting to use TransactionScope is blocked for SQL Server versions earlier than 2005
				if (!IsSqlServer2005)
				{
					m_UseTransactionScope = false;
				}

				do
				{
					// Catch any coding error before actually rolling back the transaction -- if called with TransNestIndex = -1
					if (m_TransNestIndex < 0)
					{
						return;
					}

					if (m_UseTransactionScope)
					{
						m_TransNestIndex = checked(m_TransNestIndex - 1);

						// Rollback current individual transaction
						try
						{
							TransactionScope ts = m_TransactionScope.Pop();
							ts.Dispose();
						}
						// Ignore - might not be a Start Transaction on a transaction level error
						catch (Exception ex)
						{
							MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
						}
					}
					else if (m_SQLServer)
					{
						// Rolling back to the named save point undoes only this level's work. At
						// level 0, "Trans0" is the name given to the whole transaction.
						m_SQLTransaction[m_TransNestIndex].Rollback("Trans" + m_TransNestIndex);

						// When the topmost transaction is rolled back, it needs to be released explicitly.
						// When a Save Point is rolled back, it is already released.
						if (m_TransNestIndex == 0)
						{
							m_SQLTransaction[m_TransNestIndex].Dispose();
						}

						m_SQLTransaction[m_TransNestIndex] = null;
						m_SQLTransaction.RemoveAt(m_TransNestIndex);

						// Move out to the previous transaction nesting level
						m_TransNestIndex = checked(m_TransNestIndex - 1);
					}
					else
					{
						// Rollback nested transactions -- first closes are first removed
						OleDbTransaction OleMasterTransaction = m_OLETransaction.Pop();

						// Close the transaction
						OleMasterTransaction.Rollback();
						OleMasterTransaction.Dispose();

						// Move out to the previous transaction nesting level
						m_TransNestIndex = checked(m_TransNestIndex - 1);
					}
				}
				// While any remaining transactions to roll back
				while (m_TransNestIndex >= 0 & RollbackAll);

				// La dernier allumait la lumière - nettoyer en sortant
				if (m_TransNestIndex < 0)
				{
					// Record has been rolled back -- turn off assert err for open transaction
					m_TransStartTime = MELRADEXBase.DateZero;
				}

			}
			catch (Exception ex)
			{
				// Drop the transaction nesting level even though an error occurred
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				if (m_TransNestIndex >= 0)
				{
					if (m_UseTransactionScope)
					{
						// Rollback current individual transaction
						try
						{
							TransactionScope ts = m_TransactionScope.Pop();
							ts.Dispose();
						}
						// Ignore - might not be a Start Transaction on a transaction level error
						catch (Exception ex2)
						{
							MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex2, "", "");
						}
					}
					else if (m_SQLServer && m_SQLTransaction.Count > m_TransNestIndex)
					{
						m_SQLTransaction.RemoveAt(m_TransNestIndex);
					}
				}
				// In the catch block the level is always dropped and the exception is swallowed,
				// so a failed rollback still unwinds one level and does not throw to the caller.
				m_TransNestIndex = checked(m_TransNestIndex - 1);
			}
			finally
			{
				// Logging for transaction nesting level dropping
				if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
				{
					MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("New transaction nesting level=" + TransactionNestingLevel, true, true);
				}

				// If a timer tick overlaps the main code sequence, PIAutoLocator hangs
				if (m_TransNestIndex < 0)
				{
					m_TransactionThreadId = 0;
				}

				MELRADEXBaseSource.cMELRADEX.MELRADEXExit(lEnter);
				for (int i = m_TransNestIndex; i < lStartIndex; i++)
				{
					LockAdoNet.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// True if a transaction block is currently pending, false if not.
		/// </summary>
		public bool TransactionActive
		{
			get
			{
				// Block TransactionScope if SQL Server is older than 2005
				if (!IsSqlServer2005)
				{
					m_UseTransactionScope = false;
				}
				// This is true only on the owning thread. Another thread sees false even while a
				// transaction is open elsewhere.
				return m_TransactionThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId;
			}
		}

		/// <summary>
		/// Current number of nested transactions
		/// </summary>
		public int TransactionNestingLevel
		{
			get { return checked(1 + m_TransNestIndex); }
		}

		// Dispose: Cleanup all memory objects
		public void Dispose()
		{
			// The public Dispose passes false, which is the full cleanup path. The true path only
			// logs, because other managed objects may already be finalized at that point.
			Dispose(false);
			System.GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool FromFinalize)
		{
			int lEnter = 0;
			try
			{
				if (FromFinalize)
				{
					MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("MELRADEXAdoNet.Finalize called", true, true);
				}
				else
				{
					lEnter = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.Dispose", MELRADEXBase.EnterExitTraceLevels.EnterExitLevelInternalOnly);

					// Prepared commands are disposed before their connections are closed and
					// disposed.
					ClearPreparedCmds();

					CloseDB(true);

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

					MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("ADO.Net Database opens=" + DBOpenCount, true, true);
					MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("ADO.Net Database open failures=" + DBOpenFails, true, true);
					MELRADEXBaseSource.cMELRADEX.MELRADEXExit(lEnter);
				}
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
			}
		}

		private void ClearPreparedCmds()
		{
			try
			{
				LockAdoNet.WaitOne();

				if (m_CmdSQLGetInt != null)
				{
					m_CmdSQLGetInt.Dispose();
					m_CmdSQLGetInt = null;
				}

				if (m_CmdOleGetInt != null)
				{
					m_CmdOleGetInt.Dispose();
					m_CmdOleGetInt = null;
				}

				if (m_CmdSQLGetDate != null)
				{
					m_CmdSQLGetDate.Dispose();
					m_CmdSQLGetDate = null;
				}

				if (m_CmdOleGetDate != null)
				{
					m_CmdOleGetDate.Dispose();
					m_CmdOleGetDate = null;
				}

				if (m_CmdSQLGetDec != null)
				{
					m_CmdSQLGetDec.Dispose();
					m_CmdSQLGetDec = null;
				}

				if (m_CmdOleGetDec != null)
				{
					m_CmdOleGetDec.Dispose();
					m_CmdOleGetDec = null;
				}

				if (m_CmdSQLGetString != null)
				{
					m_CmdSQLGetString.Dispose();
					m_CmdSQLGetString = null;
				}

				if (m_CmdOleGetString != null)
				{
					m_CmdOleGetString.Dispose();
					m_CmdOleGetString = null;
				}

				if (m_CmdSQLUpdateCtl != null)
				{
					m_CmdSQLUpdateCtl.Dispose();
					m_CmdSQLUpdateCtl = null;
				}

				if (m_CmdOleUpdateCtl != null)
				{
					m_CmdOleUpdateCtl.Dispose();
					m_CmdOleUpdateCtl = null;
				}

				if (m_CmdSQLIncrCtl != null)
				{
					m_CmdSQLIncrCtl.Dispose();
					m_CmdSQLIncrCtl = null;
				}

				if (m_CmdOleIncrCtl != null)
				{
					m_CmdOleIncrCtl.Dispose();
					m_CmdOleIncrCtl = null;
				}

				if (m_CmdSQLIncrDecCtl != null)
				{
					m_CmdSQLIncrDecCtl.Dispose();
					m_CmdSQLIncrDecCtl = null;
				}

				if (m_CmdOleIncrDecCtl != null)
				{
					m_CmdOleIncrDecCtl.Dispose();
					m_CmdOleIncrDecCtl = null;
				}
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex,"","");
				throw;
			}
			finally
			{
				LockAdoNet.ReleaseMutex();
			}
		}

		/// <summary>
		/// Convert a SqlCommand structure to an OleDbCommand equivalent
		/// </summary>
		public void OleCmdFromSQLCmd(ref OleDbCommand OleCommand, SqlCommand SQLCommand)
		{
			try
			{
				LockAdoNet.WaitOne();

				if (OleCommand == null)
				{
					OleCommand = new OleDbCommand();
				}

				OleCommand.Connection = OleDBConnection;
				OleCommand.CommandTimeout = SQLCommand.CommandTimeout;

				int FoundPos;
				int ScanPos;
				char[] ParamDelims = { ' ', ',', '.', ':', '(', ')', '[', ']', '=', '<', '>', '!', '+', '-', '*', '/', '%', '&', '|', '^', ';', '\t', '\r', '\n' };
				StringBuilder SrcSQLString = new System.Text.StringBuilder();
				string ParStr;

				// Clear the existing OleParameter structure to remove selective updating params
				OleCommand.Parameters.Clear();

				// Replace 'CRLF' with ' ' in SQL string to allow @ field indexing)
				ParStr = Strings.Replace(SQLCommand.CommandText, "\r\n", " ");

				// Loop for each parameter found - // Replace named parameters with '?'
				ScanPos = 0;
				// The SQL Server @name markers become positional "?" markers, and the parameters
				// are added in order of appearance, because OLE DB binds by position. For example,
				// "WHERE a=@x AND b=@x" becomes "WHERE a=? AND b=?" with two copies of @x.
				while (ScanPos < (ParStr ?? "").Length)
				{
					// Find next field parameter reference
					FoundPos = ParStr.IndexOf('@', ScanPos);
					if (FoundPos < 0)
					{
						SrcSQLString.Append(ParStr.Substring(ScanPos, ParStr.Length - ScanPos));
						break;
					}

					// Copy the text up to the parameter
					if (FoundPos > ScanPos)
					{
						SrcSQLString.Append(ParStr.Substring(ScanPos, FoundPos - ScanPos));
						// ScanPos ends up one past the '@' either way, because when the '@' is at ScanPos
						// the index is already at that '@' position. Substring(ScanPos - 1, ...) then
						// takes the name including the '@'.
						ScanPos = FoundPos + 1;
					}

					// Replace parameter with '?'
					SrcSQLString.Append('?');

					// Find ending position of the parameter field name
					FoundPos = ParStr.IndexOfAny(ParamDelims, ScanPos);
					if (FoundPos < 0)
					{
						FoundPos = ParStr.Length;
					}

					// Add the parameter to the command parameter list
					AddOleParameter(ParStr.Substring(ScanPos - 1, FoundPos - ScanPos + 1), SQLCommand.Parameters, OleCommand.Parameters);
					ScanPos = FoundPos;
				}

				OleCommand.CommandText = SrcSQLString.ToString();

				// MS Access does not allow the asterisk (all wildcard) designation and requires the DELETE word for SQL Server
				if ((MELRADEXBase.Left(OleCommand.CommandText, 12) ?? "").ToUpper() == "DELETE FROM ")
				{
					// This text is built from the command text itself, so any other casing or
					// spacing of the keyword is left unchanged.
					OleCommand.CommandText = "DELETE * FROM " + MELRADEXBase.Mid(OleCommand.CommandText, 13);
				}

				switch (SQLCommand.CommandType)
				{
				case CommandType.Text:
					OleCommand.CommandType = CommandType.Text;
					break;

				case CommandType.StoredProcedure:
					OleCommand.CommandType = CommandType.StoredProcedure;
					break;

				case CommandType.TableDirect:
					OleCommand.CommandType = CommandType.TableDirect;
					break;
				}

				OleCommand.UpdatedRowSource = SQLCommand.UpdatedRowSource;
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex,"","");
				throw;
			}
			finally
			{
				LockAdoNet.ReleaseMutex();
			}
		}

		/// <summary>
		/// Add a parameter to an ADO.Net command object
		/// </summary>
		private void AddOleParameter(string SQLParamName, SqlParameterCollection SQLParams, OleDbParameterCollection OleParams)
		{
			SqlParameter SQLParamDef = SQLParams[SQLParamName];

			if (SQLParamDef != null)
			{
				OleDbParameter OleParamDef = new System.Data.OleDb.OleDbParameter();
				if (SQLParamDef.DbType == DbType.DateTime)
				{
					// DateTime is mapped to OleDbType.Date explicitly instead of copying DbType.
					OleParamDef.OleDbType = System.Data.OleDb.OleDbType.Date;
				}
				else
				{
					OleParamDef.DbType = SQLParamDef.DbType;
				}

				OleParamDef.Direction = SQLParamDef.Direction;
				OleParamDef.IsNullable = SQLParamDef.IsNullable;
				// The suffix is the running count of parameters, for example "@x-1" and "@x-2", so
				// names stay unique when one SQL parameter is used more than once.
				OleParamDef.ParameterName = SQLParamDef.ParameterName + "-" + checked(OleParams.Count + 1);
				OleParamDef.Precision = SQLParamDef.Precision;
				OleParamDef.Scale = SQLParamDef.Scale;
				OleParamDef.Size = SQLParamDef.Size;
				OleParamDef.SourceColumn = SQLParamDef.SourceColumn;
				OleParamDef.SourceColumnNullMapping = SQLParamDef.SourceColumnNullMapping;
				OleParamDef.SourceVersion = SQLParamDef.SourceVersion;
				OleParamDef.Value = SQLParamDef.Value;
				OleParams.Add(OleParamDef);
			}
			else
			{
				// A placeholder with no matching SqlParameter throws, so every @name in the text
				// must be defined in SQLCommand.Parameters.
				throw new Exception(string.Format(MELRADEXBaseSource.MELRADEX_Msg(2934), SQLParamDef));
			}
		}

		/// <summary>
		/// Reset DataRow to Unchanged if Original values match the Current values
		/// </summary>
		public void VerifyRowChanged(DataTable ModTable, DataRow ModDataRow)
		{
			VerifyRowChanged(MELRADEXBaseSource.cMELRADEX, ModTable, ModDataRow);
		}

		/// <summary>
		/// Reset DataRow to Unchanged if Original values match the Current values
		/// </summary>
		public static void VerifyRowChanged(MELRADEXBase clsMELRADEX, DataTable ModTable, DataRow ModDataRow)
		{
			if (ModTable == null)
			{
				throw new InvalidOperationException("VerifyRowChanged: DataTable is Nothing");
			}

			if (ModDataRow == null)
			{
				throw new InvalidOperationException("VerifyRowChanged: DataRow is Nothing");
			}

			try
			{
				switch (ModDataRow.RowState)
				{
				case DataRowState.Modified:
				case DataRowState.Detached:
					// Only Modified or Detached rows that still have an Original version are
					// checked; any other state is left untouched.
					if (!ModDataRow.HasVersion(DataRowVersion.Original))
					{
						return;
					}
					break;

				default:
					return;
				}

				foreach (DataColumn ModColumn in ModTable.Columns)
				{
					// Any difference, including a null on one side only or a column of an unlisted
					// type, leaves the row as it is. AcceptChanges runs only when every column
					// compares equal.
					if (ModDataRow.IsNull(ModColumn, DataRowVersion.Current) != ModDataRow.IsNull(ModColumn, DataRowVersion.Original))
					{
						return;
					}

					if (!ModDataRow.IsNull(ModColumn, DataRowVersion.Current))
					{
						if (ModColumn.DataType == typeof(int))
						{
							if (Convert.ToInt32(ModDataRow[ModColumn, DataRowVersion.Current]) != Convert.ToInt32(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(string))
						{
							// Strings are compared through DisplayObject, so two values that
							// display the same count as equal.
							if (MELRADEXBase.DisplayObject(ModDataRow[ModColumn, DataRowVersion.Current]) != MELRADEXBase.DisplayObject(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(short))
						{
							if (Convert.ToInt16(ModDataRow[ModColumn, DataRowVersion.Current]) != Convert.ToInt16(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(byte))
						{
							if (Convert.ToByte(ModDataRow[ModColumn, DataRowVersion.Current]) != Convert.ToByte(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(decimal))
						{
							if (Convert.ToDecimal(ModDataRow[ModColumn, DataRowVersion.Current]) != Convert.ToDecimal(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(bool))
						{
							if (Convert.ToBoolean(ModDataRow[ModColumn, DataRowVersion.Current]) != Convert.ToBoolean(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(double))
						{
							if (Convert.ToDouble(ModDataRow[ModColumn, DataRowVersion.Current]) != Convert.ToDouble(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(DateTime))
						{
							if (Convert.ToDateTime(ModDataRow[ModColumn, DataRowVersion.Current]) != Convert.ToDateTime(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(float))
						{
							if (Convert.ToSingle(ModDataRow[ModColumn, DataRowVersion.Current]) != Convert.ToSingle(ModDataRow[ModColumn, DataRowVersion.Original]))
							{
								return;
							}
						}
						else if (ModColumn.DataType == typeof(Guid))
						{
							if ((Guid)ModDataRow[ModColumn, DataRowVersion.Current] != (Guid)ModDataRow[ModColumn, DataRowVersion.Original])
							{
								return;
							}
						}
						else
						{
							// Unsupported data type
							return;
						}
					}
				}

				// Data still not modified
				ModDataRow.AcceptChanges();
				if (clsMELRADEX != null && clsMELRADEX.cMELRADEXLog.LogIsActive)
				{
					clsMELRADEX.cMELRADEXLog.InsertMsg("VerifyRowChanged: Row state reset to Unchanged for Table=" + ModTable.TableName, true, true);
				}
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
		}

		/// <summary>
		/// 'Return formatted row containing column=value for each column
		/// </summary>
		public static string DisplayRow(DataTable Table, DataRow Row)
		{
			string DisplayRowRet = null;
			try
			{
				StringBuilder OutputString = new System.Text.StringBuilder(512);
				OutputString.Append("[RowState=");
				OutputString.Append(Row.RowState.ToString());
				OutputString.Append(']');

				// Deleted rows have no Current version, so only Original values can be read for
				// them.
				if (Row.RowState == DataRowState.Deleted)
				{
					OutputString.Append(" --- Original values displayed for deleted record ---");
				}

				if ((Row.RowError ?? "").Length > 0)
				{
					OutputString.Append(Environment.NewLine);
					OutputString.Append("[RowError=");
					OutputString.Append(Row.RowError);
					OutputString.Append(']');
				}
				OutputString.Append(Environment.NewLine);

				foreach (DataColumn ModColumn in Table.Columns)
				{
					OutputString.Append(ModColumn.Caption);
					OutputString.Append('=');

					// Show original values for deleted records
					if (Row.RowState == DataRowState.Deleted)
					{
						if (Convert.IsDBNull(Row[ModColumn.Ordinal, DataRowVersion.Original]))
						{
							OutputString.Append("<DBNull>");
						}
						else
						{
							OutputString.Append(MELRADEXBase.DisplayObject(Row[ModColumn.Ordinal, DataRowVersion.Original]));
						}
					}

					// Show new values
					else if (Convert.IsDBNull(Row[ModColumn.Ordinal]))
					{
						OutputString.Append("<DBNull>");
						if (Row.RowState == DataRowState.Modified)
						{
							if (Row.HasVersion(DataRowVersion.Original))
							{
								if (!Convert.IsDBNull(Row[ModColumn.Ordinal, DataRowVersion.Original]))
								{
									OutputString.Append(", Original=");
									OutputString.Append(MELRADEXBase.DisplayObject(Row[ModColumn.Ordinal, DataRowVersion.Original]));
								}
							}
						}
					}
					else
					{
						OutputString.Append(MELRADEXBase.DisplayObject(Row[ModColumn.Ordinal]));

						if (Row.RowState == DataRowState.Modified)
						{
							if (Row.HasVersion(DataRowVersion.Original))
							{
								if (Convert.IsDBNull(Row[ModColumn.Ordinal, DataRowVersion.Original]))
								{
									OutputString.Append(", Original=<DBNull>");
								}
								else if (MELRADEXBase.DisplayObject(Row[ModColumn.Ordinal]) != MELRADEXBase.DisplayObject(Row[ModColumn.Ordinal, DataRowVersion.Original]))
								{
									OutputString.Append(", Original=");
									OutputString.Append(MELRADEXBase.DisplayObject(Row[ModColumn.Ordinal, DataRowVersion.Original]));
								}
							}
						}
					}
					OutputString.Append(Environment.NewLine);
				}
				DisplayRowRet = OutputString.ToString();
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			return DisplayRowRet;
		}

		public string DisplayDataException(Exception ex, ref string SQLState)
		{
			int NativeErr = 0;
			return DisplayDataException(ex, ref SQLState, ref NativeErr);
		}

		public string DisplayDataException(Exception ex)
		{
			string SQLStateErr = "";
			int NativeErr = 0;
			return DisplayDataException(ex, ref SQLStateErr, ref NativeErr);
		}

		/// <summary>
		/// Format ADO.Net or OleDb Exception data errors and related messages
		/// </summary>
		public string DisplayDataException(Exception ex, ref string SQLState, ref int NativeError)
		{
			string DisplayDataExceptionRet = null;
			DisplayDataExceptionRet = "";
			SQLState = "";
			NativeError = 0;

			if (ex is SqlException)
			{
				SqlException SQLEx = ((SqlException)ex);
				foreach (SqlError SQLErr in SQLEx.Errors)
				{
					if ((DisplayDataExceptionRet ?? "").Length > 0)
					{
						DisplayDataExceptionRet += "\r\n";
					}

					DisplayDataExceptionRet += "SQLState=" + SQLErr.State;

					// Only the first error's state and number are reported back through the ref
					// parameters, and zero values are skipped. The text still lists every error.
					if ((SQLState ?? "").Length == 0)
					{
						if (SQLErr.State != 0)
						{
							SQLState = SQLErr.State.ToString();
						}
					}

					if (SQLErr.Class != 0)
					{
						DisplayDataExceptionRet += ", Severity/Class=" + SQLErr.Class;
					}
					if (SQLErr.LineNumber > 0)
					{
						DisplayDataExceptionRet += ", LineNumber=" + SQLErr.LineNumber;
					}
					if (SQLErr.Number != 0)
					{
						DisplayDataExceptionRet += ", NativeError=" + SQLErr.Number;
						if (NativeError == 0)
						{
							NativeError = SQLErr.Number;
						}
					}
					if ((SQLErr.Procedure ?? "").Length > 0)
					{
						DisplayDataExceptionRet += ", Procedure=" + SQLErr.Procedure;
					}
					if (SQLErr.State != 0)
					{
						DisplayDataExceptionRet += ", State=" + SQLErr.State;
					}
					if ((SQLErr.Server ?? "").Length > 0)
					{
						DisplayDataExceptionRet += ", Server=" + SQLErr.Server;
					}
				}
			}
			else if (ex is OleDbException)
			{
				OleDbException OleEx = ((OleDbException)ex);
				foreach (OleDbError OleErr in OleEx.Errors)
				{
					if ((DisplayDataExceptionRet ?? "").Length > 0)
					{
						DisplayDataExceptionRet += "\r\n";
					}

					DisplayDataExceptionRet += "SQLState=" + OleErr.SQLState;

					if ((SQLState ?? "").Length == 0)
					{
						SQLState = OleErr.SQLState;
					}

					if (OleErr.NativeError != 0)
					{
						DisplayDataExceptionRet += ", NativeError=" + OleErr.NativeError;
						if (NativeError == 0)
						{
							NativeError = OleErr.NativeError;
						}
					}
				}
			}

			// Add the exception message at the end
			DisplayDataExceptionRet += System.Environment.NewLine + MELRADEXException.MELRADEX_ExceptionMessage(ex);

			return DisplayDataExceptionRet;
		}

		/// <summary>
		/// 'Display structure of given table
		/// </summary>
		public static string DisplayErrorRows(DataTable Table)
		{
			string DisplayErrRowsRet = null;
			try
			{
				StringBuilder OutputString = new System.Text.StringBuilder(512);

				foreach (DataRow Row in Table.GetErrors())
				{
					OutputString.Append("--- Row in Error ---");
					OutputString.Append(Environment.NewLine);
					OutputString.Append(DisplayRow(Table, Row));
				}
				DisplayErrRowsRet = OutputString.ToString();
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			return DisplayErrRowsRet;
		}

		/// <summary>
		/// Display the rows that have been add, modified or deleted
		/// </summary>
		public static string DisplayDatasetChanges(DataSet Dataset, bool AllChanges = false)
		{
			string DisplayDatasetChangesRet = null;
			try
			{
				StringBuilder OutputString = new System.Text.StringBuilder(512);
				DataTable Table = null;
				int RowsShown = 0;

				// Check if there are any changes to display
				if (Dataset.HasChanges())
				{
					foreach (DataTable DatasetTable in Dataset.Tables)
					{
						Table = DatasetTable.GetChanges();

						if (Table != null && Table.Rows.Count > 0)
						{
							OutputString.Append($"--- {Table.Rows.Count} Changes to Table {DatasetTable.TableName} ---");
							OutputString.Append(Environment.NewLine);

							foreach (DataRow ModDataRow in Table.Rows)
							{
								// Without AllChanges, the counter RowsShown is shared across all tables
								// and the check runs before each row. Once four rows are printed
								// the limit is reached, so each later table shows only its header
								// line.
								if (RowsShown > 3 && !AllChanges)
								{
									break;
								}
								OutputString.Append(DisplayRow(DatasetTable, ModDataRow));
								OutputString.Append(Environment.NewLine);
								RowsShown = checked(RowsShown + 1);
							}
						}
					}
				}
				else
				{
					OutputString.Append("There are no changes pending for dataset.");
				}
				DisplayDatasetChangesRet = OutputString.ToString();
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			return DisplayDatasetChangesRet;
		}

		/// <summary>
		/// Display the rows that have been add, modified or deleted
		/// </summary>
		public static string DisplayDataTableChanges(DataTable Table, bool AllChanges = false)
		{
			string DisplayDataTableChangesRet = null;
			try
			{
				StringBuilder OutputString = new System.Text.StringBuilder(512);
				DataTable Changes = null;
				int RowsShown = 0;

				Changes = Table.GetChanges();

				// Check if there are any changes to display
				if (Changes != null && Changes.Rows.Count > 0)
				{

					OutputString.Append($"--- {Changes.Rows.Count} Changes to Table {Table.TableName} ---");
					OutputString.Append(Environment.NewLine);

					foreach (DataRow ModDataRow in Changes.Rows)
					{
						// Without AllChanges, at most four changed rows are shown; the header
						// still gives the full count.
						if (RowsShown > 3 && !AllChanges)
						{
							break;
						}
						OutputString.Append(DisplayRow(Table, ModDataRow));
						OutputString.Append(Environment.NewLine);
						RowsShown = checked(RowsShown + 1);
					}
				}
				else
				{
					OutputString.Append($"--- There are no changes pending for Table {Table.TableName} ---");
				}
				DisplayDataTableChangesRet = OutputString.ToString();
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			return DisplayDataTableChangesRet;
		}

		/// <summary>
		/// 'Display rows for all tables in a Typed Dataset
		/// </summary>
		public static string DisplayDatasetRows(DataSet Dataset, bool AllRows = true)
		{
			string DisplayDatasetRowsRet = null;
			try
			{
				StringBuilder OutputString = new System.Text.StringBuilder(512);

				foreach (DataTable DataRows in Dataset.Tables)
				{
					DisplayTableRows(DataRows, OutputString, AllRows);
				}
				DisplayDatasetRowsRet = OutputString.ToString();
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			return DisplayDatasetRowsRet;
		}

		/// <summary>
		/// 'Display rows for a Dataset table
		/// </summary>
		public static string DisplayTableRows(DataTable Table, bool AllRows = true)
		{
			StringBuilder OutputString = new System.Text.StringBuilder(2048);
			DisplayTableRows(Table, OutputString, AllRows);

			return OutputString.ToString();
		}

		private static void DisplayTableRows(DataTable Table, StringBuilder OutputString, bool AllRows = true)
		{
			try
			{
				int RowsShown = 0;

				// The header shows the full row count, including rows left out when AllRows is
				// false.
				OutputString.Append(string.Format("--- {0} Rows in Table {1} ---", Table.Rows.Count, Table.TableName));
				OutputString.Append(Environment.NewLine);

				foreach (DataRow ModDataRow in Table.Rows)
				{
					// Without AllRows, at most four rows are shown per table.
					if (RowsShown > 3 && !AllRows)
					{
						break;
					}

					OutputString.Append(DisplayRow(Table, ModDataRow));
					OutputString.Append(Environment.NewLine);
					RowsShown = checked(RowsShown + 1);
				}
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
		}
	}
}
