/*
 * Reads and writes named settings stored one row per ItemName in the MELRADEX_Control table, with
 * one ControlValueGet and one ControlValueSet overload per value type and one column per type.
 * Every public read or write takes the LockAdoNet mutex, opens a MELRADEXEnter trace and undoes
 * both in a finally block, so one instance serves one caller at a time. Most reads go through
 * ExecutePreparedCmd, using command objects cached in fields, passed by ref and stored back after
 * the call. Writes run an optimistic loop: read the current value, insert a row when none exists,
 * otherwise update only where the column still holds what was read, and repeat until one row is
 * affected. A caller may pass an expected original value. If the stored value differs, nothing is
 * written, false is returned and the stored value comes back through OriginalValue.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Transactions;
using LandaRia;
using MELRADEXCryptoLib;

namespace IxlaLia
{
    public partial class MELRADEXAdoNet : System.IDisposable
    {
        private const string ModuleName = "MELRADEXAdoNet";
        private const int RetryLimit = 300;
        internal MELRADEXCrypto g_cCrypto;

        /// <summary>
        /// Signature of the handler for severe database errors. It receives this instance by ref, a
        /// retry limit, a source code and the error text, and it can set CreateHelpDesk and Rethrow
        /// through their ref parameters to steer what the caller does next.
        /// </summary>
        public delegate void SevereDBErrorDelegate(ref MELRADEXAdoNet value, int MaxRetriesValue, int Src, string ErrDescription, ref bool CreateHelpDesk, ref bool Rethrow);
        /// <summary>
        /// Null by default, which means no handler is attached.
        /// </summary>
        public SevereDBErrorDelegate SevereDBErrorCallback = null;
        public int DBOpenCount = 0;
        public int DBOpenFails = 0;
        public OleDbConnection OleDBConnection = null;
        public SqlConnection SQLDBConnection = null;
        public bool AllowSQLPrepares = true;

        private bool m_SQLServer = false;
        private int m_SqlVersionNum = -1;
        private bool m_NoConnPooling = false;
        private bool m_UseTransactionScope = false;
        private DateTime m_TransStartTime = DateTime.MinValue;
        private int m_ConnectionThreadId = 0;
        private string m_ConnectionThreadName = "(Not Defined)";
        private int m_TransactionThreadId = 0;

        /// <summary>
        /// Each lookup text below selects one typed column by ItemName and has a SqlCommand field
        /// and an OleDbCommand field beside it. These fields start null; ExecutePreparedCmd is
        /// handed them by ref so that a command it builds can be kept and reused by later calls.
        /// </summary>
        private const string m_SQLGetInt = "SELECT IntegerValue FROM MELRADEX_Control WHERE ItemName = @ItemName";
        private SqlCommand m_CmdSQLGetInt = null;
        private OleDbCommand m_CmdOleGetInt = null;
        private const string m_SQLGetDate = "SELECT DateValue FROM MELRADEX_Control WHERE ItemName = @ItemName";
        private SqlCommand m_CmdSQLGetDate = null;
        private OleDbCommand m_CmdOleGetDate = null;
        private const string m_SQLGetDec = "SELECT CurrencyValue FROM MELRADEX_Control WHERE ItemName = @ItemName";
        private SqlCommand m_CmdSQLGetDec = null;
        private OleDbCommand m_CmdOleGetDec = null;
        /// <summary>
        /// No cached command fields exist for this text, so the double overloads run it through
        /// ExecuteCmd and build a new command on each call.
        /// </summary>
        private const string m_SQLGetFloat = "SELECT FloatValue FROM MELRADEX_Control WHERE ItemName = @ItemName";
        private const string m_SQLGetString = "SELECT StringValue FROM MELRADEX_Control WHERE ItemName = @ItemName";
        private SqlCommand m_CmdSQLGetString = null;
        private OleDbCommand m_CmdOleGetString = null;
        /// <summary>
        /// Inserts a row with all nine columns filled. Each ControlValueSet overload puts its own
        /// value in its own column and zero, an empty string or DBDateZero in the rest, with
        /// LastAltered set to the current UTC time.
        /// </summary>
        private const string m_SQLInsertCtl = "INSERT INTO [MELRADEX_Control] ([CurrencyValue], [DateValue], [FloatValue], [IntegerValue], [ItemDescription], [ItemName], [LastAltered], [LastUser], [StringValue]) VALUES (@CurrencyValue, @DateValue, @FloatValue, @IntegerValue, @ItemDescription, @ItemName, @LastAltered, @LastUser, @StringValue)";
        /// <summary>
        /// Rewrites the whole row matched on ItemName alone, with no check of the old values.
        /// </summary>
        private const string m_SQLUpdateCtl = "UPDATE MELRADEX_Control SET CurrencyValue = @CurrencyValue, DateValue = @DateValue, FloatValue = @FloatValue, IntegerValue = @IntegerValue, ItemDescription = @ItemDescription, LastAltered = @LastAltered, LastUser = @LastUser, StringValue = @StringValue WHERE (ItemName = @ItemName)";
        private SqlCommand m_CmdSQLUpdateCtl = null;
        private OleDbCommand m_CmdOleUpdateCtl = null;
        private const string m_SQLIncrCtl = "UPDATE MELRADEX_Control SET IntegerValue = @IntegerValue, LastAltered = @LastAltered, LastUser = @LastUser WHERE ItemName = @ItemName and (IntegerValue = @Original_IntegerValue or IntegerValue IS NULL and @Original_IntegerValue = 0)";
        private SqlCommand m_CmdSQLIncrCtl = null;
        private OleDbCommand m_CmdOleIncrCtl = null;
        /// <summary>
        /// The same compare-and-set for CurrencyValue, where a NULL column matches an original of
        /// 0.
        /// </summary>
        private const string m_SQLIncrDecCtl = "UPDATE MELRADEX_Control SET CurrencyValue = @CurrencyValue, LastAltered = @LastAltered, LastUser = @LastUser WHERE ItemName = @ItemName and (CurrencyValue = @Original_CurrencyValue or CurrencyValue IS NULL and @Original_CurrencyValue = 0)";
        private SqlCommand m_CmdSQLIncrDecCtl = null;
        private OleDbCommand m_CmdOleIncrDecCtl = null;
        /// <summary>
        /// An empty value means the folder is not set yet; the DBInfoFolder getter fills it in on
        /// first read.
        /// </summary>
        private string m_DBInfoFolder = "";


        /// <summary>
        /// GetTickCount returns milliseconds since system start as a 32-bit int, which wraps to
        /// negative after about 24.9 days, so only differences between two readings carry meaning.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetTickCount", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int GetTickCount();

        public string SQLFailoverPartner
        {
            //Returns the value of the _SQLFailoverPartner member variable.
            get
            {
                return _SQLFailoverPartner;
            }

            //Sets the value of the _SQLFailoverPartner member variable.
            set
            {
                // The setter acts only on a real change: it logs the new partner when logging is
                // on, stores it and rebuilds the connection string. Assigning the same value again
                // leaves the connection string untouched.
                if (value != _SQLFailoverPartner) {
                    if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) {
                        MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("MELRADEXAdoNet Set SQLFailoverPartner={0}", value), true, true);
                    }
                    if (this._SQLFailoverPartner != value)
                        this._SQLFailoverPartner = value;

                    BuildConnectionString();
                }
            }
        }
        public string DBInfoFolder
        {
            //Returns MELRADEX.SharedDataFolderForProductVersion if not specified
            get
            {
                // Null and empty both count as unset. The shared product folder is copied into the
                // field on the first read, so later changes to that shared folder are not picked
                // up.
                if ((this.m_DBInfoFolder ?? string.Empty).Length == 0) {
                    this.m_DBInfoFolder = MELRADEXBaseSource.cMELRADEX.SharedDataFolderForProductVersion;
                }
                return m_DBInfoFolder;
            }

            //Sets the value of the m_DBInfoFolder member variable. Need trailing slash.
            set
            {
                // Each assigned folder passes through MELRADEX_BackslashAtEnd with a backslash
                // before it is stored; the default taken by the getter does not go through that
                // step.
                this.m_DBInfoFolder = MELRADEXBaseSource.cMELRADEX.MELRADEX_BackslashAtEnd(value, "\\");
            }
        }

        public string DBInfoFileName
        {
            //returns the value of the m_DBInfoFileName member variable.
            get
            {
                return m_DBInfoFileName;
            }

            //Sets the value of the m_DBInfoFileName member variable.
            set
            {
                // Null or empty resets the name to "MELRADEXAdoNet.xml", so the getter returns
                // that name instead of an empty one.
                if ((value ?? string.Empty).Length > 0) {
                    this.m_DBInfoFileName = value;
                }
                else {
                    this.m_DBInfoFileName = "MELRADEXAdoNet.xml";
                }
            }
        }
        public bool CanTruncate
        {
            get
            {
                // True only when truncation is allowed and the back end is SQL Server. Setting it
                // to true on another back end is stored, but the property still reads false.
                return m_AllowTruncate && IsSqlServer;
            }
            set
            {
                this.m_AllowTruncate = value;
            }
        }

        /// <summary>
        /// Reads StringValue for ItemName. A missing row or a NULL gives DefaultValue, and any
        /// other value becomes text through MELRADEX_StringFromObj.
        /// </summary>
        public string ControlValueGet(string ItemName, string DefaultValue)
        {
            string ControlValueGet = "";
            int EnterId = 0;
            bool doLogging = true;
            try {
                // The mutex is held until the finally block, which also closes the trace opened on
                // the next line.
                this.LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueGet", MELRADEXBase.EnterExitTraceLevels.Normal);
                string Cmd = m_SQLGetString;
                string[] ParamNames = { "@ItemName" };
                object[] ParamValue = { ItemName };
                // ExecutePreparedCmd may create or replace the command it is handed, so the locals
                // are written back to the fields after the call. Without that write-back the
                // prepared command would be rebuilt on every read.
                SqlCommand CmdSQL = m_CmdSQLGetString;
                OleDbCommand CmdOLE = m_CmdOleGetString;
                object Results = null;
                ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, doLogging);
                m_CmdSQLGetString = CmdSQL;
                m_CmdOleGetString = CmdOLE;
                // Null means no row exists for ItemName, and DBNull means the row's StringValue is
                // NULL. Both give DefaultValue, so a stored NULL cannot be told apart from a
                // missing item.
                if (Results == null || Results == System.DBNull.Value) {
                    ControlValueGet = DefaultValue;
                }
                else {
                    ControlValueGet = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(Results);
                }

                if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning value=" + ControlValueGet, true, true);
                }
            }
            catch (Exception exc) {
                // The error is attached to the trace and rethrown unchanged, so callers still see
                // the original exception.
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }
            return ControlValueGet;
        }

        /// <summary>
        /// Reads IntegerValue through the cached prepared command. A missing row or NULL gives
        /// DefaultValue; any other value goes through Convert.ToInt32.
        /// </summary>
        public int ControlValueGet(string ItemName, int DefaultValue)
        {
            int ControlValueGet = 0;
            int EnterId = 0;
            bool doLogging = true;
            try {
                this.LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueGet", MELRADEXBase.EnterExitTraceLevels.Normal);
                string Cmd = m_SQLGetInt;
                string[] ParamNames = { "@ItemName" };
                object[] ParamValue = { ItemName };
                object Results = null;
                SqlCommand CmdSQL = m_CmdSQLGetInt;
                OleDbCommand CmdOLE = m_CmdOleGetInt;
                ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, doLogging);
                m_CmdSQLGetInt = CmdSQL;
                m_CmdOleGetInt = CmdOLE;
                if (Results == null || Results is DBNull) {
                    ControlValueGet = DefaultValue;
                }
                else {
                    ControlValueGet = Convert.ToInt32(Results);
                }

                if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning value=" + ControlValueGet, true, true);
                }
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }
            return ControlValueGet;
        }

        public bool ControlValueGet(string ItemName, bool DefaultValue)
        {
            bool ControlValueGet = false;
            int EnterId = 0;
            bool doLogging = true;
            try {
                this.LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueGet", MELRADEXBase.EnterExitTraceLevels.Normal);
                // Booleans share the IntegerValue column with the int overloads. Convert.ToBoolean
                // maps 0 to false and any other number to true, so a stored 1 and a stored -1 both
                // read as true.
                string Cmd = m_SQLGetInt;
                string[] ParamNames = { "@ItemName" };
                object[] ParamValue = { ItemName };
                object Results = null;
                SqlCommand CmdSQL = m_CmdSQLGetInt;
                OleDbCommand CmdOLE = m_CmdOleGetInt;
                ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, doLogging);
                m_CmdSQLGetInt = CmdSQL;
                m_CmdOleGetInt = CmdOLE;
                if (Results == null || Results is DBNull) {
                    ControlValueGet = DefaultValue;
                }
                else {
                    ControlValueGet = Convert.ToBoolean(Results);
                }

                if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning value=" + ControlValueGet, true, true);
                }
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }
            return ControlValueGet;
        }

        /// <summary>
        /// Reads DateValue. A missing row or NULL gives the caller's DefaultValue, not DBDateZero.
        /// </summary>
        public DateTime ControlValueGet(string ItemName, DateTime DefaultValue)
        {
            DateTime ControlValueGet = new DateTime(1, 1, 1);
            int EnterId = 0;
            bool doLogging = true;
            try {
                this.LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueGet", MELRADEXBase.EnterExitTraceLevels.Normal);
                string Cmd = m_SQLGetDate;
                string[] ParamNames = { "@ItemName" };
                object[] ParamValue = { ItemName };
                object Results = null;
                SqlCommand CmdSQL = m_CmdSQLGetDate;
                OleDbCommand CmdOLE = m_CmdOleGetDate;
                ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, doLogging);
                m_CmdSQLGetDate = CmdSQL;
                m_CmdOleGetDate = CmdOLE;
                if (Results == null || Results is DBNull) {
                    ControlValueGet = DefaultValue;
                }
                else {
                    ControlValueGet = Convert.ToDateTime(Results);
                }

                if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning value=" + ControlValueGet, true, true);
                }
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }
            return ControlValueGet;
        }

        public double ControlValueGet(string ItemName, double DefaultValue)
        {
            double ControlValueGet = 0;
            int EnterId = 0;
            bool doLogging = true;
            try {
                this.LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueGet", MELRADEXBase.EnterExitTraceLevels.Normal);
                string Cmd = m_SQLGetFloat;
                string[] ParamNames = { "@ItemName" };
                object[] ParamValue = { ItemName };
                object Results = null;
                // FloatValue has no prepared command, so this read goes through ExecuteCmd and
                // builds its command each time.
                ExecuteCmd(Cmd, CommandType.Text, 60, ParamValue, ParamNames, ref Results, doLogging);
                if (Results == null || Results is DBNull) {
                    ControlValueGet = DefaultValue;
                }
                else {
                    ControlValueGet = Convert.ToDouble(Results);
                }

                if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning value=" + ControlValueGet, true, true);
                }
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }
            return ControlValueGet;
        }

        public decimal ControlValueGet(string ItemName, decimal DefaultValue)
        {
            decimal ControlValueGet = 0.0m;
            int EnterId = 0;
            bool doLogging = true;
            try {
                this.LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueGet", MELRADEXBase.EnterExitTraceLevels.Normal);
                // Decimals are read from CurrencyValue, the same column the 64-bit overload uses
                // for one of its two halves.
                string Cmd = m_SQLGetDec;
                string[] ParamNames = { "@ItemName" };
                object[] ParamValue = { ItemName };
                object Results = null;
                SqlCommand CmdSQL = m_CmdSQLGetDec;
                OleDbCommand CmdOLE = m_CmdOleGetDec;
                ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, doLogging);
                m_CmdSQLGetDec = CmdSQL;
                m_CmdOleGetDec = CmdOLE;
                if (Results == null || Results is DBNull) {
                    ControlValueGet = DefaultValue;
                }
                else {
                    ControlValueGet = Convert.ToDecimal(Results);
                }

                if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning value=" + ControlValueGet, true, true);
                }
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }
            return ControlValueGet;
        }
        public long ControlValueGet(string ItemName, long DefaultValue)
        {
            DateTime? LastAltered =new DateTime?();
            // Passes an empty nullable, so the full overload fills in DBDateZero and then the
            // row's timestamp, which this overload discards.
            return ControlValueGet(ItemName, DefaultValue, ref LastAltered);
        }
        /// <summary>
        /// Reads a 64-bit value held across two columns of one row, IntegerValue and CurrencyValue,
        /// which MELRADEX_IntegersToLong combines. LastAltered returns that row's timestamp, or
        /// DBDateZero when the item is missing.
        /// </summary>
        public long ControlValueGet(string ItemName, long DefaultValue, ref DateTime? LastAltered)
        {
            long ControlValueGet = 0;
            System.Data.DataTable dt = new System.Data.DataTable();
            string SQL = "";

            int EnterId = 0;
            // A null LastAltered is set to DBDateZero before the lock is taken, so it is never
            // left null, even when the query fails.
            if (LastAltered == null)  LastAltered = MELRADEXBase.DBDateZero;
            try {
                LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueGet", MELRADEXBase.EnterExitTraceLevels.Normal);
                SQL = "SELECT CurrencyValue, IntegerValue, LastAltered FROM MELRADEX_Control WHERE ItemName=@ItemName";
                string[] ParamNames = { "@ItemName" };
                object[] ParamValue = { ItemName };
                DataTable results = null;
                // The query fills the local dt, which the finally block disposes. The results
                // argument is not read afterward.
                FillDataTable(SQL, ref results, CommandType.Text, 60, ParamValue, ParamNames, false, dt);
                if (dt.Rows.Count > 0) {
                    // Only the first row is used; if several rows matched ItemName, the others
                    // would be ignored.
                    ControlValueGet = MELRADEXBase.MELRADEX_IntegersToLong(Convert.ToInt32(dt.Rows[0]["IntegerValue"]), Convert.ToInt32(dt.Rows[0]["CurrencyValue"]));
                    LastAltered = Convert.ToDateTime(dt.Rows[0]["LastAltered"]);
                }
                else {
                    ControlValueGet = DefaultValue;
                    LastAltered = LandaRia.MELRADEXBase.DBDateZero;
                }

                if (MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.LogIsActive) {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("Returning value=" + ControlValueGet, true, true);
                }
            }
            catch (Exception exc) {
                // Unlike the other overloads, this one attaches the failing SQL text to the error
                // before rethrowing it.
                MELRADEXBaseSource.cMELRADEX.MELRADEX_ErrAttach(0, "SQL=" + SQL, false, -1, false, default(MELRADEXBase.EventSeverity), default(MELRADEXBase.EventCategory), exc, "");

                throw;
            } finally {
                if(dt != null) { dt.Dispose(); dt = null; }

                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }

            return ControlValueGet;
        }

        public bool ControlValueSet(string ItemName, string NewValue, ref string OriginalValue)
        {
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }
        /// <summary>
        /// An empty OriginalValue turns off the expected-value check in the full overload.
        /// </summary>
        public bool ControlValueSet(string ItemName, string NewValue)
        {
            string OriginalValue = "";

            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }

        /// <summary>
        /// Stores text in StringValue. The result is true once the text has been inserted or
        /// updated, and false only when the expected-value check fails.
        /// </summary>
        public bool ControlValueSet(string ItemName, string NewValue, ref string OriginalValue, string NetUserId)
        {
            bool ControlValueSet = false;
            int RowsAffected = 0;
            int EnterId = 0;

            try {
                LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueSet", MELRADEXBase.EnterExitTraceLevels.Normal);
                if ((NetUserId ?? string.Empty).Length == 0)
                    NetUserId = MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId();

                // A null NewValue is stored as empty. Longer values are cut to their first 255
                // characters after a log line. Example: a 300-character value logs the length 300
                // and stores characters 1 to 255.
                if (NewValue == null) NewValue = "";
                if ((NewValue ?? string.Empty).Length > 255) {
                    MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg(string.Format("String is too long ({0} bytes) and is being truncated to {1} bytes. ", (NewValue ?? string.Empty).Length, 255), true, true);
                    NewValue = MELRADEXBase.Left(NewValue, 255);
                }

                // Each pass reads the current value again, so losing a race against another writer
                // leads to a fresh compare instead of an error. The loop ends only after a row is
                // inserted or one row is updated.
                while (true) {
                    string Cmd = m_SQLGetString;
                    string[] ParamNames = { "@ItemName" };
                    object[] ParamValue = { ItemName };
                    SqlCommand CmdSQL = m_CmdSQLGetString;
                    OleDbCommand CmdOLE = m_CmdOleGetString;
                    object Results = null;
                    ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, true);
                    m_CmdSQLGetString = CmdSQL;
                    m_CmdOleGetString = CmdOLE;

                    // Null means no row exists for ItemName, so a new row is inserted with
                    // NewValue in StringValue. RowsAffected is then set to 1 whatever the insert
                    // reported, so this branch always ends the loop.
                    if (Results == null) {
                        RowsAffected = ExecuteCmd(m_SQLInsertCtl, CommandType.Text, 60, new object[] { 0m, MELRADEXBase.DBDateZero, 0d, 0, "", ItemName,
                            DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), NewValue }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue", "@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
                        RowsAffected = 1;
                    }
                    else {
                        // A NULL StringValue is read as "", and the update's IS NULL branch then
                        // matches that case.
                        if (System.Convert.IsDBNull(Results)) {
                            Results = "";
                        }

                        // The check runs only when the caller gave a non-empty expected value. On
                        // a mismatch the stored text is returned through OriginalValue and false
                        // is returned before any write. Example: expected "A" with "B" stored
                        // gives OriginalValue "B" and false.
                        if ((OriginalValue ?? string.Empty).Length > 0 && MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(Results) != OriginalValue) {
                            OriginalValue = MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(Results);
                            return ControlValueSet;
                        }

                        // The update matches on the text just read. If another writer changed it
                        // in between, zero rows change and the loop reads again. Unlike the other
                        // types, an unchanged string is still written, which refreshes LastAltered
                        // and LastUser.
                        Cmd = "UPDATE MELRADEX_Control SET StringValue = @StringValue, LastAltered = @LastAltered, LastUser = @LastUser WHERE ItemName = @ItemName and (StringValue = @Original_StringValue or StringValue IS NULL and @Original_StringValue = '')";
                        ParamNames = new string[] { "@StringValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_StringValue" };

                        ParamValue = new object[] { NewValue, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName, MELRADEXBaseSource.cMELRADEX.MELRADEX_StringFromObj(Results) };
                        RowsAffected = ExecuteCmd(Cmd, CommandType.Text, 60, ParamValue, ParamNames);
                    }

                    if (RowsAffected == 1) {
                        break;
                    }
                }

                ControlValueSet = true;
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }

            return ControlValueSet;
        }

        public bool ControlValueSet(string ItemName, int NewValue, ref int OriginalValue)
        {
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }
        public bool ControlValueSet(string ItemName, int NewValue)
        {
            // int.MinValue means no expected value was given, so the full overload skips its
            // check. For the same reason, int.MinValue itself cannot be used as an expected value.
            int OriginalValue = int.MinValue;

            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }

        /// <summary>
        /// Sets IntegerValue for ItemName. Returns true once the value is stored or is already
        /// equal, and false only when a given OriginalValue differs from the stored one.
        /// </summary>
        public bool ControlValueSet(string ItemName, int NewValue, ref int OriginalValue, string NetUserId)
        {
            bool ControlValueSet = false;
            int RowsAffected = 0;
            int EnterId = 0;

            try {
                LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueSet", MELRADEXBase.EnterExitTraceLevels.Normal);
                if ((NetUserId ?? string.Empty).Length == 0)
                    NetUserId = MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId();

                while (true) {
                    string Cmd = m_SQLGetInt;
                    string[] ParamNames = { "@ItemName" };
                    object[] ParamValue = { ItemName };
                    SqlCommand CmdSQL = m_CmdSQLGetInt;
                    OleDbCommand CmdOLE = m_CmdOleGetInt;
                    object Results = null;
                    ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, true);
                    m_CmdSQLGetInt = CmdSQL;
                    m_CmdOleGetInt = CmdOLE;

                    if (Results == null) {
                        RowsAffected = ExecuteCmd(m_SQLInsertCtl, CommandType.Text, 60, new object[] { 0m, MELRADEXBase.DBDateZero, 0d, NewValue, "", ItemName,
                            DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), "" }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue", "@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
                        RowsAffected = 1;
                    }
                    else {
                        if (System.Convert.IsDBNull(Results)) {
                            // A NULL column is read as 0, and m_SQLIncrCtl matches NULL when the
                            // original sent is 0.
                            Results = 0;
                        }

                        // On a mismatch with the caller's expected value, the stored value is
                        // returned through OriginalValue and false is returned with nothing
                        // written.
                        if (OriginalValue != int.MinValue && Convert.ToInt32(Results) != OriginalValue) {
                            OriginalValue = Convert.ToInt32(Results);
                            return ControlValueSet;
                        }

                        // An unchanged value writes nothing, so LastAltered and LastUser keep
                        // their old contents; the loop still ends.
                        if (Convert.ToInt32(Results) == NewValue) {
                            MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("No change in value. NewValue=" + NewValue, true, true);
                            RowsAffected = 1;
                        }
                        else {
                            // The cached fields are passed by ref directly, so any command that
                            // ExecutePreparedCmd builds is stored straight into them.
                            RowsAffected = ExecutePreparedCmd(m_SQLIncrCtl, ref m_CmdSQLIncrCtl, ref m_CmdOleIncrCtl, 60, new object[] { NewValue, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName, Convert.ToInt32(Results) }, new string[] { "@IntegerValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_IntegerValue" });
                        }
                    }
                    if (RowsAffected == 1) {
                        break;
                    }
                }
                ControlValueSet = true;
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }

            return ControlValueSet;
        }

        public bool ControlValueSet(string ItemName, bool NewValue, ref bool OriginalValue, string NetUserId)
        {
            // These wrappers pass TestOrigValue as false, so the expected value is never checked
            // through them, even when an OriginalValue is supplied.
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, NetUserId, false);
        }
        public bool ControlValueSet(string ItemName, bool NewValue, ref bool OriginalValue)
        {
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "", false);
        }
        public bool ControlValueSet(string ItemName, bool NewValue)
        {
            bool OriginalValue = false;
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "", false);
        }

        /// <summary>
        /// Stores a bool in IntegerValue with the same read-compare-write loop as the int overload.
        /// </summary>
        public bool ControlValueSet(string ItemName, bool NewValue, ref bool OriginalValue, string NetUserId, bool TestOrigValue)
        {
            bool ControlValueSet = false;
            int RowsAffected = 0;
            int EnterId = 0;

            try {
                LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueSet", MELRADEXBase.EnterExitTraceLevels.Normal);
                if ((NetUserId ?? string.Empty).Length == 0)
                    NetUserId = MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId();

                while (true) {
                    string Cmd = m_SQLGetInt;
                    string[] ParamNames = { "@ItemName" };
                    object[] ParamValue = { ItemName };
                    SqlCommand CmdSQL = m_CmdSQLGetInt;
                    OleDbCommand CmdOLE = m_CmdOleGetInt;
                    object Results = null;
                    ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, true);
                    m_CmdSQLGetInt = CmdSQL;
                    m_CmdOleGetInt = CmdOLE;

                    if (Results == null) {
                        // Math.Abs(NewValue ? -1 : 0) stores true as 1 and false as 0. Trace: true
                        // gives -1, and Math.Abs turns it into 1.
                        RowsAffected = ExecuteCmd(m_SQLInsertCtl, CommandType.Text, 60, new object[] { 0m, MELRADEXBase.DBDateZero, 0d, Math.Abs(NewValue ? -1 : 0), "", ItemName,
                            DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), "" }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue", "@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
                        RowsAffected = 1;
                    }
                    else {
                        if (System.Convert.IsDBNull(Results)) {
                            // A NULL column is read as false, and Convert.ToInt32(false) later
                            // sends 0 as the original, which matches the update's IS NULL branch.
                            Results = false;
                        }
                        // The check runs only when TestOrigValue is true, because a bool has no
                        // spare value that could mark "not given".
                        if (TestOrigValue && Convert.ToBoolean(Results) != OriginalValue) {
                            OriginalValue = Convert.ToBoolean(Results);
                            return ControlValueSet;
                        }

                        // Any nonzero stored integer reads as true, so with 5 stored and NewValue
                        // true the value counts as unchanged and stays 5.
                        if (Convert.ToBoolean(Results) == NewValue) {
                            MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("No change in value. NewValue=" + NewValue, true, true);
                            RowsAffected = 1;
                        }
                        else {
                            RowsAffected = ExecutePreparedCmd(m_SQLIncrCtl, ref m_CmdSQLIncrCtl, ref m_CmdOleIncrCtl, 60, new object[] { Math.Abs(NewValue ? -1 : 0), DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName, Convert.ToInt32(Results) }, new string[] { "@IntegerValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_IntegerValue" });
                        }
                    }
                    if (RowsAffected == 1) {
                        break;
                    }
                }
                ControlValueSet = true;
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }

            return ControlValueSet;
        }

        public bool ControlValueSet(string ItemName, DateTime NewValue, ref DateTime OriginalValue)
        {
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }
        public bool ControlValueSet(string ItemName, DateTime NewValue)
        {
            // This fixed date means no expected date was given, so the full overload skips its
            // check; that exact date cannot serve as an expected value.
            DateTime OriginalValue = new DateTime(1900, 2, 1);

            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }
        /// <summary>
        /// Writes DateValue with the same loop. When no row exists, the insert stores NewValue in
        /// DateValue.
        /// </summary>
        public bool ControlValueSet(string ItemName, DateTime NewValue, ref DateTime OriginalValue, string NetUserId)
        {
            bool ControlValueSet = false;
            int RowsAffected = 0;
            int EnterId = 0;

            try {
                LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueSet", MELRADEXBase.EnterExitTraceLevels.Normal);
                if ((NetUserId ?? string.Empty).Length == 0)
                    NetUserId = MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId();

                while (true) {
                    string Cmd = m_SQLGetDate;
                    string[] ParamNames = { "@ItemName" };
                    object[] ParamValue = { ItemName };
                    SqlCommand CmdSQL = m_CmdSQLGetDate;
                    OleDbCommand CmdOLE = m_CmdOleGetDate;
                    object Results = null;
                    ExecutePreparedCmd(Cmd, ref CmdSQL, ref CmdOLE, 60, ParamValue, ParamNames, ref Results, true);
                    m_CmdSQLGetDate = CmdSQL;
                    m_CmdOleGetDate = CmdOLE;

                    if (Results == null) {
                        RowsAffected = ExecuteCmd(m_SQLInsertCtl, CommandType.Text, 60, new object[] { 0m, NewValue, 0d, 0, "", ItemName,
                            DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), "" }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue", "@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
                        RowsAffected = 1;
                    }
                    else {
                        if (System.Convert.IsDBNull(Results)) {
                            // A NULL column is read as DBDateZero. The update sends DBDateZero as
                            // @DBDateZero, so its IS NULL branch matches that case.
                            Results = LandaRia.MELRADEXBase.DBDateZero;
                        }

                        // On a mismatch with the expected date, the stored date is returned
                        // through OriginalValue and false is returned with nothing written.
                        if (OriginalValue != new DateTime(1900, 2, 1) && Convert.ToDateTime(Results) != OriginalValue) {
                            OriginalValue = Convert.ToDateTime(Results);
                            return ControlValueSet;
                        }

                        if (Convert.ToDateTime(Results) == NewValue) {
                            MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("No change in value. NewValue=" + NewValue, true, true);
                            RowsAffected = 1;
                        }
                        else {
                            // The date compare-and-set is built inline and run through ExecuteCmd
                            // on every call, with no cached command.
                            RowsAffected = ExecuteCmd("UPDATE MELRADEX_Control SET DateValue = @DateValue, LastAltered = @LastAltered, LastUser = @LastUser WHERE ItemName = @ItemName and (DateValue = @Original_DateValue or DateValue IS NULL and @Original_DateValue = @DBDateZero)", CommandType.Text, 60, new object[] { NewValue, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName, Convert.ToDateTime(Results), LandaRia.MELRADEXBase.DBDateZero }, new string[] { "@DateValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_DateValue", "@DBDateZero" });
                        }
                    }
                    if (RowsAffected == 1) {
                        break;
                    }
                }
                ControlValueSet = true;
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
                this.LockAdoNet.ReleaseMutex();
            }

            return ControlValueSet;
        }

        public bool ControlValueSet(string ItemName, double NewValue, ref double OriginalValue)
        {
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }
        public bool ControlValueSet(string ItemName, double NewValue)
        {
            // double.MinValue means no expected value was given, so the check in the full overload
            // is skipped.
            double OriginalValue = double.MinValue;

            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }

        /// <summary>
        /// Writes FloatValue with the same loop. Unlike the other overloads, it releases the mutex
        /// before it closes the trace.
        /// </summary>
        public bool ControlValueSet(string ItemName, double NewValue, ref double OriginalValue, string NetUserId)
        {
            bool ControlValueSet = false;
            int RowsAffected = 0;
            int EnterId = 0;

            try {
                LockAdoNet.WaitOne();
                EnterId = MELRADEXBaseSource.cMELRADEX.MELRADEXEnter("MELRADEXAdoNet.ControlValueSet", MELRADEXBase.EnterExitTraceLevels.Normal);
                if ((NetUserId ?? string.Empty).Length == 0)
                    NetUserId = MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId();

                while (true) {
                    string Cmd = m_SQLGetFloat;
                    string[] ParamNames = { "@ItemName" };
                    object[] ParamValue = { ItemName };
                    object Results = null;
                    // FloatValue is read without a prepared command, as in the double read
                    // overload.
                    ExecuteCmd(Cmd, CommandType.Text, 60, ParamValue, ParamNames, ref Results, true);

                    if (Results == null) {
                        RowsAffected = ExecuteCmd(m_SQLInsertCtl, CommandType.Text, 60, new object[] { 0m, MELRADEXBase.DBDateZero, NewValue, 0, "", ItemName,
                            DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), "" }, new string[] { "@CurrencyValue", "@DateValue", "@FloatValue", "@IntegerValue", "@ItemDescription", "@ItemName", "@LastAltered", "@LastUser", "@StringValue" });
                        RowsAffected = 1;
                    }
                    else {
                        if (System.Convert.IsDBNull(Results)) {
                            // A NULL column is read as 0.0, which the update's IS NULL branch
                            // matches with an original of 0.
                            Results = 0.0d;
                        }
                        // The comparison is exact equality, as it is in the update's WHERE clause.
                        if (OriginalValue != double.MinValue && Convert.ToDouble(Results) != OriginalValue) {
                            OriginalValue = Convert.ToDouble(Results);
                            return ControlValueSet;
                        }

                        if (Convert.ToDouble(Results) == NewValue) {
                            MELRADEXBaseSource.cMELRADEX.cMELRADEXLog.InsertMsg("No change in value. NewValue=" + NewValue, true, true);
                            RowsAffected = 1;
                        }
                        else {
                            // The FloatValue compare-and-set is built inline and run through
                            // ExecuteCmd each time.
                            RowsAffected = ExecuteCmd("UPDATE MELRADEX_Control SET FloatValue = @FloatValue, LastAltered = @LastAltered, LastUser = @LastUser WHERE ItemName = @ItemName and (FloatValue = @Original_FloatValue or FloatValue IS NULL and @Original_FloatValue = 0)", CommandType.Text, 60, new object[] { NewValue, DateTime.UtcNow, MELRADEXBaseSource.cMELRADEX.MELRADEX_GetLogonId(), ItemName, Convert.ToDouble(Results) }, new string[] { "@FloatValue", "@LastAltered", "@LastUser", "@ItemName", "@Original_FloatValue" });
                        }
                    }
                    if (RowsAffected == 1) {
                        break;
                    }
                }
                ControlValueSet = true;
            }
            catch (Exception exc) {
                MELRADEXBaseSource.MELRADEX_AssertErrAttach(exc);
                throw;
            } finally {
                this.LockAdoNet.ReleaseMutex();
                MELRADEXBaseSource.cMELRADEX.MELRADEXExit(EnterId);
            }

            return ControlValueSet;
        }

        public bool ControlValueSet(string ItemName, decimal NewValue, ref decimal OriginalValue)
        {
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }
        public bool ControlValueSet(string ItemName, decimal NewValue)
        {
            // decimal.MinValue marks "no original value given", so the four-argument overload
            // does not check the stored value before writing.
            decimal OriginalValue = decimal.MinValue;
            return ControlValueSet(ItemName, NewValue, ref OriginalValue, "");
        }
    }
}
