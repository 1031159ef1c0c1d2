/*
 * Keeps named control values in the MELRADEX_Control table, one row per ItemName, and hands out
 * numbers from them. ControlValueSet writes a decimal or a long. ControlNumIncrement reserves
 * blocks of int numbers, and ControlNumIncrementDec reserves ranges of decimal numbers. Each of
 * these holds LockAdoNet for its whole run, reads the current value, inserts a row when none
 * exists, and otherwise updates it, passing the value it read as the original and re-reading
 * whenever the update reports other than one row. The FillDataTable overloads fill in default
 * arguments and forward to the full overload.
 */
using System;
using System.Linq;

using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Transactions;

using LandaRia;
using MELRADEXCryptoLib;

namespace IxlaLia
{
	public partial class MELRADEXAdoNet : IDisposable
	{
		/// <summary>
		/// Sets the CurrencyValue of the ItemName row to NewValue. OriginalValue decimal.MinValue
		/// skips the check; any other OriginalValue must equal the stored value, or OriginalValue
		/// is given the stored value and false is returned with nothing written. Returns true once
		/// the row holds NewValue, whether by insert, by update, or because it already did.
		/// </summary>
		public bool ControlValueSet(string ItemName, decimal NewValue, ref decimal OriginalValue, string NetUserId)
		{
			bool Success = false;
			int RowsAffected = 0;
			int EnterTrace = 0;

			try
			{
				// The mutex is held from the read through the write, so other callers waiting on
				// LockAdoNet can't run between them. The finally releases it on every exit,
				// including the early return of false.
				LockAdoNet.WaitOne();
				EnterTrace = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueSet");

				if ((NetUserId ?? "").Length == 0)
					NetUserId = MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId();

				// Loops until an insert or an update of exactly one row. An update reporting 0
				// rows, as when the stored value moved since the read, sends control back to read
				// it again and re-apply the original-value check.
				while (RowsAffected != 1)
				{
					object StoredValue = null;
					// From the branches below: a null result leads to an insert, and DBNull counts
					// as zero.
					ExecutePreparedCmd(m_SQLGetDec, ref m_CmdSQLGetDec, ref m_CmdOleGetDec, 60, new object[] { ItemName }, new string[] { "@ItemName" }, ref StoredValue, true);

					if (StoredValue == null)
					{   // New entry required.
						// Values and names pair by position. NewValue goes to CurrencyValue, and
						// the other columns get zero, empty or DBDateZero defaults plus the
						// current UTC time and logon id.
						RowsAffected = ExecuteCmd(m_SQLInsertCtl, System.Data.CommandType.Text, 60, new object[] { NewValue, MELRADEXBase.DBDateZero, (double)0, 
							0, "", ItemName, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), "" }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue", 
							"@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
						// The insert's row count is replaced by 1, so the loop ends after one
						// insert whatever count it reported.
						RowsAffected = 1;
					}
					else
					{   // Entry exists. Change the value.
						if (Convert.IsDBNull(StoredValue))
							StoredValue = Decimal.Zero;

						// Example: OriginalValue 10 while the row holds 12 sets OriginalValue to
						// 12 and returns false, so the caller sees the current value.
						if (OriginalValue != decimal.MinValue && Convert.ToDecimal(StoredValue) != OriginalValue)
						{	// Can't change control value because the original value has changed.
							OriginalValue = Convert.ToDecimal(StoredValue);
							return Success;
						}
						else
							if (Convert.ToDecimal(StoredValue) == NewValue)
							{	// They are the same.
								// Nothing is written when the value already matches, yet the call
								// still succeeds.
								MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("No change in value. NewValue=" + NewValue.ToString(), true, true);
								RowsAffected = 1;
							}
							else
								RowsAffected = ExecutePreparedCmd(m_SQLIncrDecCtl, ref m_CmdSQLIncrDecCtl, ref m_CmdOleIncrDecCtl, 60,
									new object[] { NewValue, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName, Convert.ToDecimal(StoredValue) },
									new string[] { "@CurrencyValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_CurrencyValue" });
					}
				}
				Success = true;
				return Success;
			}
			catch (Exception ex)
			{
				// The exception goes to MELRADEX_AssertErrAttach and is rethrown with throw;,
				// which keeps its stack trace. The finally still runs.
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			finally
			{
				// Pairs with the Enter above. If WaitOne threw first, EnterTrace is still 0.
				MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterTrace);
				LockAdoNet.ReleaseMutex();
			}
		}

		/// <summary>
		/// The empty user id falls back to the logon id inside the full overload.
		/// </summary>
		public bool ControlValueSet(string ItemName, long NewValue, ref long OriginalValue)
		{
			return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
		} 
		
		public bool ControlValueSet(string ItemName, long NewValue)
		{
			// long.MinValue disables the original-value check, so NewValue is written whatever the
			// row holds.
			long OriginalValue = long.MinValue;
			return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
		}

		/// <summary>
		/// Stores a long split into two ints by MELRADEX_LongToIntegers: Integer1 goes to
		/// IntegerValue and Integer2 to CurrencyValue. Reading joins them back with
		/// MELRADEX_IntegersToLong. The original-value rule and the true/false result match the
		/// decimal overload, with long.MinValue as the no-check value.
		/// </summary>
		public bool ControlValueSet(string ItemName, long NewValue, ref long OriginalValue, string NetUserId)
		{
			bool Success = false;
			DataTable dtValue = new DataTable();
			string SQL = null;
			int ExitWhile = 0;
			int EnterTrace = 0;
			int Integer1 = 0;
			int Integer2 = 0;

			try
			{
				LockAdoNet.WaitOne();
				EnterTrace = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueSet");

				if ((NetUserId ?? "").Length == 0)
					NetUserId = MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId();

				// Split once before the loop, since NewValue stays the same across retries.
				MELRADEXBase.MELRADEX_LongToIntegers(ref Integer1, ref Integer2, NewValue);

				// The UPDATE below matches both IntegerValue and CurrencyValue against the values
				// just read. A change by another writer in between makes it affect 0 rows, so
				// ExitWhile stays 0 and the row is read again.
				while (ExitWhile < 1)
				{
					SQL = "SELECT * FROM MELRADEX_Control WHERE ItemName = @ItemName";
					DataTable NewDT = null;
					// The code reads the result from dtValue, which is passed as the Table
					// argument.
					FillDataTable(SQL, ref NewDT, System.Data.CommandType.Text, 60, new object[] { ItemName }, new string[] { "@ItemName" }, false, dtValue);

					// Only the first row is used; SELECT * brings every column of the ItemName
					// row.
					if (dtValue.Rows.Count == 0)
					{   // New entry required.
						// The insert uses the same split as the update: Integer2 in CurrencyValue
						// and Integer1 in IntegerValue.
						ExitWhile = ExecuteCmd(m_SQLInsertCtl, System.Data.CommandType.Text, 60, new object[] { Integer2, MELRADEXBase.DBDateZero, (double)0, 
							Integer1, "", ItemName, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), "" }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue", 
							"@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
						ExitWhile = 1;
					}
					else
					{   // Entry exists. Change the value.
						// The two columns are passed in the order that matches the split,
						// IntegerValue first and then CurrencyValue.
						long CurValue = MELRADEXBase.MELRADEX_IntegersToLong(Convert.ToInt32(dtValue.Rows[0]["IntegerValue"]), Convert.ToInt32(dtValue.Rows[0]["CurrencyValue"]));

						if (OriginalValue != long.MinValue && OriginalValue != CurValue)
						{	// Can't change control value because the original value has changed.
							OriginalValue = CurValue;
							return Success;
						}
						else
							if (CurValue == NewValue)
							{	// They are the same.
								MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("No change in value. NewValue=" + NewValue.ToString(), true, true);
								ExitWhile = 1;
							}
							else
								ExitWhile = ExecuteCmd("UPDATE MELRADEX_Control SET IntegerValue = @IntegerValue, CurrencyValue = @CurrencyValue, " +
									"LastAltered = @LastAltered, LastUser = @LastUser WHERE ItemName = @ItemName and " +
									"IntegerValue = @Original_IntegerValue and CurrencyValue = @Original_CurrencyValue", System.Data.CommandType.Text, 60,
									new object[] { Integer1, (decimal)Integer2, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName,
										Convert.ToInt32(dtValue.Rows[0]["IntegerValue"]), Convert.ToDecimal(dtValue.Rows[0]["CurrencyValue"]) },
									new string[] { "@IntegerValue", "@CurrencyValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_IntegerValue",
										"@Original_CurrencyValue" });
					}
				}

				Success = true;
				return Success;
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			finally
			{
				// dtValue is created before the try, so it is disposed here on every path,
				// including the early return.
				if (dtValue != null)
				{
					dtValue.Dispose();
					dtValue = null;
				}
				MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterTrace);
				LockAdoNet.ReleaseMutex();
			}
		}

		/// <summary>
		/// EndOfRange starts at 0, so the block path never applies and every call reserves a fresh
		/// block, while NextNum still returns the number given out.
		/// </summary>
		public int ControlNumIncrement(string ItemName, int Increment, bool Mod11, ref int NextNum)
		{
			int EndOfRange = 0;
			return ControlNumIncrement(ItemName, Increment, Mod11, ref NextNum, ref EndOfRange);
		}

		/// <summary>
		/// NextNum and EndOfRange both start at 0, so each call reserves a new block of Increment
		/// numbers and returns only its first.
		/// </summary>
		public int ControlNumIncrement(string ItemName, int Increment, bool Mod11)
		{
			int NextNum = 0;
			int EndOfRange = 0;
			return ControlNumIncrement(ItemName, Increment, Mod11, ref NextNum, ref EndOfRange);
		}

		public int ControlNumIncrement(string ItemName, int Increment)
		{
			int NextNum = 0;
			int EndOfRange = 0;
			return ControlNumIncrement(ItemName, Increment, false, ref NextNum, ref EndOfRange);
		}

		/// <summary>
		/// One number and no check digit. Example: a stored 41 returns 42 and stores 42.
		/// </summary>
		public int ControlNumIncrement(string ItemName)
		{
			int NextNum = 0;
			int EndOfRange = 0;
			return ControlNumIncrement(ItemName, 1, false, ref NextNum, ref EndOfRange);
		}

		/// <summary>
		/// Reserves numbers for ItemName and returns the first. The row's IntegerValue holds the
		/// last number reserved, and a reservation moves it to the end of the new block. On return
		/// NextNum holds the returned number and EndOfRange the block end, so passing both back
		/// lets later calls take numbers from the block without the database. With Mod11, numbers
		/// step by CheckDigitMod11Next instead of adding 1.
		/// </summary>
		public int ControlNumIncrement(string ItemName, int Increment, bool Mod11, ref int NextNum, ref int EndOfRange)
		{
			int FirstNum = 0;
			int EnterTrace = 0;
			int RowsAffected = 0;

			try
			{
				LockAdoNet.WaitOne();
				EnterTrace = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlNumIncrement");

				// Nonzero NextNum and EndOfRange are taken as a block from an earlier call. The
				// next number is served from that block, without reading the database, only while
				// it stays within EndOfRange. Otherwise a new block is reserved.
				if (NextNum != 0 && EndOfRange != 0)
				{
					// Validate results from the last call to this function
					if (Mod11)
						FirstNum = CheckDigitMod11Next(ref NextNum);
					else
						FirstNum = checked(NextNum + 1);
					// Example without Mod11: NextNum 101 with EndOfRange 110 gives 102 with no
					// database access. NextNum 110 gives 111, which is past the end, so the loop
					// reserves a new block. NextNum int.MaxValue throws an OverflowException
					// through checked.
					if (FirstNum <= EndOfRange)
					{
						// Setting 1 skips the loop, so the locally computed FirstNum is returned.
						RowsAffected = 1;
					}
				}

				while (RowsAffected != 1)
				{
					object StoredValue = null;
					// Reads IntegerValue. A null result leads to an insert, and DBNull counts as
					// zero.
					ExecutePreparedCmd(m_SQLGetInt, ref m_CmdSQLGetInt, ref m_CmdOleGetInt, 60, new object[] { ItemName }, new string[] { "@ItemName" }, ref StoredValue, true);

					if (StoredValue == null)
					{   // New entry required.
						FirstNum = 1;   // Start numbering at 1;
						if (Mod11)
							FirstNum = CheckDigitMod11Next(ref FirstNum);
						// For a new row with Increment 5 and no Mod11, numbers 1 to 5 go to this
						// caller. A result below FirstNum is raised to FirstNum, so one number is
						// still reserved.
						EndOfRange = checked(FirstNum + Increment - 1);
						if (EndOfRange < FirstNum)
							EndOfRange = FirstNum;
						// IntegerValue receives EndOfRange, the last reserved number, not
						// FirstNum. The insert's count is then forced to 1.
						RowsAffected = ExecuteCmd(m_SQLInsertCtl, System.Data.CommandType.Text, 60, new object[] { (decimal)0, MELRADEXBase.DBDateZero, (double)0,
							EndOfRange, "", ItemName, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), "" }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue",
							"@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
						RowsAffected = 1;
					}
					else
					{   // Entry exists. Change the value.
						if (Convert.IsDBNull(StoredValue))
						{
							StoredValue = 0;
						}
						// iOriginal keeps the value as read, before the wrap below, so the
						// update's original-value argument matches what the row really holds.
						int iOriginal = Convert.ToInt32(StoredValue);
						// Compared as decimal so the subtraction can't overflow int for a negative
						// Increment. Example: stored int.MaxValue - 3 with Increment 5 restarts
						// from a base of 1, so FirstNum becomes 2 without Mod11.
						if ((decimal)Convert.ToInt32(StoredValue) >= (decimal)int.MaxValue - (decimal)Increment)
						{
							StoredValue = 1;
						}

						if (Mod11)
						{
							int StoredNum = Convert.ToInt32(StoredValue);
							FirstNum = CheckDigitMod11Next(ref StoredNum);
						}
						else
						{
							FirstNum = checked(Convert.ToInt32(StoredValue) + 1);
						}
						// With Increment 0 or below, FirstNum + Increment - 1 falls below FirstNum, so at
						// least one number is always reserved. Overflow throws through checked
						// instead of wrapping.
						EndOfRange = checked(FirstNum + Increment - 1);
						if (EndOfRange < FirstNum)
							EndOfRange = FirstNum;
						// Example: stored 100 with Increment 10 gives FirstNum 101 and writes 110,
						// passing 100 as @Original_IntegerValue. A count other than 1 repeats the
						// read and recomputes the block from the new value.
						RowsAffected = ExecutePreparedCmd(m_SQLIncrCtl, ref m_CmdSQLIncrCtl, ref m_CmdOleIncrCtl, 60,
								new object[] { EndOfRange, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName, iOriginal },
							new string[] { "@IntegerValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_IntegerValue" });
					}
				}

				return FirstNum;
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			finally
			{
				// Runs on every exit, so after an exception NextNum takes whatever FirstNum held
				// at that point, possibly 0.
				NextNum = FirstNum;
				// The returned block is logged only while logging is active.
				if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
					MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning NextNum=" + NextNum.ToString() + ", EndOfRange=" + EndOfRange.ToString(), true, true);
				MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterTrace);
				LockAdoNet.ReleaseMutex();
			}
		}

		/// <summary>
		/// Returns the first of Increment decimal numbers reserved under CurrencyValue, which holds
		/// the last number reserved. There is no caller-held block, check digit or lower bound on
		/// Increment. With Increment 0, a stored 500 gives 501 but writes 500 back, so the next
		/// call returns 501 again.
		/// </summary>
		public decimal ControlNumIncrementDec(string ItemName, decimal Increment = 1)
		{
			decimal FirstNum = 0;
			int RowsAffected = 0;
			int EnterTrace = 0;

			try
			{
				LockAdoNet.WaitOne();
				EnterTrace = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlNumIncrementDec");

				while (RowsAffected != 1)
				{
					object StoredValue = null;
					ExecutePreparedCmd(m_SQLGetDec, ref m_CmdSQLGetDec, ref m_CmdOleGetDec, 60, new object[] { ItemName }, new string[] { "@ItemName" }, ref StoredValue, true);

					if (StoredValue == null)
					{   // New entry required.
						FirstNum = 1;   // Start numbering at 1;
						// A new row stores Increment itself (1 + Increment - 1). Example:
						// Increment 3 reserves 1 to 3 and stores 3.
						RowsAffected = ExecuteCmd(m_SQLInsertCtl, System.Data.CommandType.Text, 60, new object[] { (FirstNum + Increment) - 1, MELRADEXBase.DBDateZero, (double)0,
							0, "", ItemName, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), "" }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue",
							"@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
						RowsAffected = 1;
					}
					else
					{   // Entry exists. Change the value.
						if (Convert.IsDBNull(StoredValue))
							StoredValue = Decimal.Zero;

						// Example: stored 500 with Increment 5 gives FirstNum 501 and stores 505.
						FirstNum = Convert.ToDecimal(StoredValue) + 1;
						// Numbering restarts at 1 once FirstNum comes within Increment of
						// 99999999999999.
						if (FirstNum >= 99999999999999M - Increment)
							FirstNum = 1;

						// The original value sent is the stored value as read, not the wrapped
						// FirstNum, so after a wrap it still matches the row. A count other than 1
						// repeats the read.
						RowsAffected = ExecutePreparedCmd(m_SQLIncrDecCtl, ref m_CmdSQLIncrDecCtl, ref m_CmdOleIncrDecCtl, 60,
								new object[] { (FirstNum + Increment) - 1, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName, Convert.ToDecimal(StoredValue) },
							new string[] { "@CurrencyValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_CurrencyValue" });
					}
				}

				return FirstNum;
			}
			catch (Exception ex)
			{
				MELRADEXBaseSource.MELRADEX_AssertErrAttach(ex, "", "");
				throw;
			}
			finally
			{
				// Logs the returned number only while logging is active.
				if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive)
					MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning value=" + FirstNum.ToString(), true, true);
				MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterTrace);
				LockAdoNet.ReleaseMutex();
			}
		}

		/// <summary>
		/// Every FillDataTable overload without NeedLock ends in the UsePrepare overload, which
		/// fixes NeedLock to true. Overloads with NeedLock forward it as given. Omitted arguments
		/// default to no parameters or names, no append, a null Table, a zero RecordsLoaded and
		/// null command slots. Every overload except the UsePrepare one passes UsePrepare false.
		/// </summary>
		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table, ref int RecordsLoaded, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand)
		{
			FillDataTable(SQL, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table, ref int RecordsLoaded, ref SqlCommand SQLCommand)
		{
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		/// <summary>
		/// The command slots are fresh null locals here, so any command the full overload leaves in
		/// them doesn't reach the caller.
		/// </summary>
		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table, ref int RecordsLoaded)
		{
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, ref DT, CommandType, CommandTimeout, Params, ParamNames, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, ref DT, CommandType, CommandTimeout, Params, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, ref DT, CommandType, CommandTimeout, null, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			// With no timeout given, the overloads use 600 seconds, against the 60 the control
			// methods pass.
			FillDataTable(SQL, ref DT, CommandType, 600, null, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, ref DataTable DT)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			// With no CommandType given, the command is run as Text.
			FillDataTable(SQL, ref DT, System.Data.CommandType.Text, 600, null, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL)
		{
			DataTable DT = null;
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, ref DT, System.Data.CommandType.Text, 600, null, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		/// <summary>
		/// The only overload that forwards a caller's UsePrepare. It passes NeedLock as true.
		/// </summary>
		public void FillDataTable(string SQL, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table, ref int RecordsLoaded, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand, bool UsePrepare)
		{
			FillDataTable(SQL, true, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, UsePrepare);
		}

		/// <summary>
		/// Same chain as above, but the caller chooses NeedLock and UsePrepare stays false.
		/// </summary>
		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table, ref int RecordsLoaded, ref SqlCommand SQLCommand, ref OleDbCommand OleCommand)
		{
			FillDataTable(SQL, NeedLock, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table, ref int RecordsLoaded, ref SqlCommand SQLCommand)
		{
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table, ref int RecordsLoaded)
		{
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append, DataTable Table)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, Table, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames, bool Append)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, CommandType, CommandTimeout, Params, ParamNames, Append, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params, string[] ParamNames)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, CommandType, CommandTimeout, Params, ParamNames, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout, object[] Params)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, CommandType, CommandTimeout, Params, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType, int CommandTimeout)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, CommandType, CommandTimeout, null, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT, CommandType CommandType)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, CommandType, 600, null, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock, ref DataTable DT)
		{
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			FillDataTable(SQL, NeedLock, ref DT, System.Data.CommandType.Text, 600, null, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}

		public void FillDataTable(string SQL, bool NeedLock)
		{
			DataTable DT = null;
			int RecordsLoaded = 0;
			SqlCommand SQLCommand = null;
			OleDbCommand OleCommand = null;
			// Text command, 600-second timeout, no parameters, with the caller's NeedLock.
			FillDataTable(SQL, NeedLock, ref DT, System.Data.CommandType.Text, 600, null, null, false, null, ref RecordsLoaded, ref SQLCommand, ref OleCommand, false);
		}
	}
}
