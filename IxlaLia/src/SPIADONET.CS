using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;
using System.Transactions;

using Microsoft.VisualBasic;

using SPICryptoLib;
using SPILicenseLib;
using LandaRia;
using SPIStdBaseWLib;

namespace IxlaLia
{
    using static SPIBaseSource;

    public partial class SPIAdoNet : IDisposable
    {
        /// <summary>Set the values of the command's existing parameters.</summary>
        /// <param name="OleCommand">OleDbCommand whose parameters are set.</param>
        /// <param name="Params">Values of the parameters, in order.</param>
        void SetOleParameterValues(OleDbCommand OleCommand, object[] Params)
        {
            try
            {
                long IndexNum = 0;

                if (Params != null)
                {
                    /// <summary>Copy command parameter values to the parameter array.</summary>
                    for (IndexNum = Params.GetLowerBound(0); IndexNum <= Params.GetUpperBound(0); IndexNum++)
                    {
                        OleCommand.Parameters[(int)IndexNum].Value = Params[IndexNum];
                    }
                }

                if (OleCommand.Parameters.Count > 0 && cSPI.cSPILog.LogIsActive == true)
                {
                    /// <summary>Display active parameters in log.</summary>
                    StringBuilder sb = new StringBuilder(512);
                    sb.Append("Parameters=(");
                    foreach (OleDbParameter oParam in OleCommand.Parameters)
                    {
                        sb.Append("\"");
                        sb.Append(cSPI.SPI_StringFromObj(oParam.Value));
                        sb.Append("\",");
                    }
                    sb.Remove(checked(sb.Length - 1), 1);
                    sb.Append(")");
                    cSPI.cSPILog.InsertMsg(sb.ToString(), false);
                }
            }
            catch (Exception e)
            {
                SPI_AssertErrAttach(e);
                throw;
            }
        }

        /// <summary>Load specified values into the OleDbCommand parameter list.</summary>
        /// <param name="OleCommand">OleDbCommand to be executed.</param>
        /// <param name="Params">Values of all parameters, including any Primary Key values.</param>
        /// <param name="ParamNames">Corresponding names of params such that each name starts with an @ sign. 
        /// If null, default names are generated.</param>
        /// <param name="ParamSrcColumn">Set to non-null only if OleCommand is to be used with OleDataAdapter.Update().</param>
        void LoadOleParameters(OleDbCommand OleCommand,
            object[] Params, string[] ParamNames, string[] ParamSrcColumn)
        {
            try
            {
                long IndexNum = 0;
                OleDbParameter oParam = null;
                string SrcColumnName = null;
                string ParamDirection = null;

                /// <summary>Load the parameters into the parameter array.</summary>
                if (Params != null)
                {
                    /// <summary>Copy command parameter values.</summary>
                    for (IndexNum = Params.GetLowerBound(0); IndexNum <= Params.GetUpperBound(0); IndexNum++)
                    {

                        /// <summary>Load the formal parameter into the parameter array.</summary>
                        oParam = new OleDbParameter();
                        if (ParamNames != null)
                        {
                            if (IndexNum < ParamNames.GetUpperBound(0) + 1)
                            {
                                oParam.ParameterName = ParamNames[(int)IndexNum];
                                if (oParam.ParameterName.StartsWith("@") == false)
                                {
                                    oParam.ParameterName = "@" + oParam.ParameterName;
                                }
                            }
                            else
                            {
                                oParam.ParameterName = "@Param" + IndexNum.ToString();
                            }
                        }
                        switch (Information.VarType(Params[(int)IndexNum]))
                        {
                            case VariantType.Integer:
                                {
                                    oParam.DbType = DbType.Int32;
                                    break;
                                }

                            case VariantType.Short:
                                {
                                    oParam.DbType = DbType.Int16;
                                    break;
                                }

                            case VariantType.Date:
                                {
                                    oParam.OleDbType = OleDbType.Date;
                                    break;
                                }

                            case VariantType.Single:
                                {
                                    oParam.DbType = DbType.Single;
                                    break;
                                }

                            case VariantType.Double:
                                {
                                    oParam.DbType = DbType.Double;
                                    break;
                                }

                            case VariantType.Decimal:
                            case VariantType.Long:
                                {
                                    oParam.DbType = DbType.Currency;
                                    break;
                                }

                            case VariantType.String:
                                {
                                    oParam.DbType = DbType.String;
                                    oParam.Size = MaxTextLengthNum();
                                    break;
                                }

                            case VariantType.Boolean:
                                {
                                    oParam.DbType = DbType.Boolean;
                                    break;
                                }

                            case VariantType.Byte:
                                {
                                    oParam.DbType = DbType.Byte;
                                    break;
                                }

                            default:
                                {
                                    if (Params[(int)IndexNum].GetType() == typeof(System.Guid))
                                    {
                                        oParam.DbType = DbType.Guid;
                                    }
                                    else
                                    {
                                        throw (new System.ApplicationException("Unknown variable type parameter="
                                            + Information.VarType(Params[(int)IndexNum]).ToString()
                                            + " for parameter=" + IndexNum.ToString()));
                                    }
                                    break;
                                }
                        }
                        oParam.Direction = ParameterDirection.Input;

                        /// <summary>See if a value is being passed or a column name to get the value from.</summary>
                        if (ParamSrcColumn == null)
                        {
                            oParam.Value = Params[(int)IndexNum];
                            oParam.SourceColumnNullMapping = false;
                        }
                        else
                        {
                            /// <summary>Name of the formal parameter it's assigned to.</summary>
                            oParam.SourceColumnNullMapping = true;

                            /// <summary>Actual column name in the select.</summary>
                            int SpacePos = ParamSrcColumn[(int)IndexNum].IndexOf(" ");
                            if (SpacePos > 0)
                            {
                                /// <summary>Got a direction qualifier.</summary>
                                SrcColumnName = ParamSrcColumn[(int)IndexNum].Substring(0, SpacePos);
                                ParamDirection = ParamSrcColumn[(int)IndexNum].Substring(checked(SpacePos + 1));
                                oParam.SourceColumn = SrcColumnName;
                                switch (ParamDirection)
                                {
                                    case "Original":
                                        {
                                            oParam.SourceVersion = DataRowVersion.Original;
                                            break;
                                        }

                                    case "Current":
                                        {
                                            oParam.SourceVersion = DataRowVersion.Current;
                                            break;
                                        }

                                    case "Default":
                                        {
                                            oParam.SourceVersion = DataRowVersion.Default;
                                            break;
                                        }

                                    case "Proposed":
                                        {
                                            oParam.SourceVersion = DataRowVersion.Proposed;
                                            break;
                                        }
                                }
                            }
                            else
                            {
                                oParam.SourceColumn = ParamSrcColumn[(int)IndexNum];
                                oParam.SourceVersion = DataRowVersion.Current;
                            }
                        }
                        OleCommand.Parameters.Add(oParam);
                    }
                }

                if (OleCommand.Parameters.Count > 0 && cSPI.cSPILog.LogIsActive == true)
                {
                    /// <summary>Display active parameters in log.</summary>
                    StringBuilder sb = new StringBuilder(512);
                    foreach (OleDbParameter OleParameter in OleCommand.Parameters)
                    {
                        sb.AppendFormat("{0}=\"{1}\", ",
                            OleParameter.ParameterName, cSPI.SPI_StringFromObj(OleParameter.Value));
                    }
                    sb.Remove(checked(sb.Length - 2), 2);
                    cSPI.cSPILog.InsertMsg(sb.ToString(), false);
                }
            }
            catch (Exception e)
            {
                SPI_AssertErrAttach(e);
                throw;
            }
        }

        /// <summary>The SqlTransaction object of the pending transaction, if any.</summary>
        private List<SqlTransaction> m_SQLTransaction = new List<SqlTransaction>();

        /// <summary>The OleDB transactions if multiple tranactions are nested (m_SQLTransaction is not used).</summary>
        private Stack<OleDbTransaction> m_OLETransaction = new Stack<OleDbTransaction>();

        /// <summary>The transaction scopes used if m_UseTransactionScope is on.</summary>
        private Stack<TransactionScope> m_TransactionScope = new Stack<TransactionScope>();

        /// <summary>Nesting index for transactions; retain the last index so nesting operates properly when end transaction is called.</summary>
        private int m_TransNestIndex = -1;
        /// <summary>Flag set to true by records objects for failing tables that require 'SET ALLOW_SNAPSHOT_ISOLATION ON' 
        /// to be in effect on a per-database basis 
        /// but was attempted to the master database (default mode); this allows transactions to complete successfully for those records that did not fail.</summary>
        /// <remarks>Truncate must not be used until a valid command is executed in user mode.</remarks>
        private bool m_AllowTruncate = true;
        /// <summary>Global DB lock that is maintained active for every transaction.</summary>
        public SPIMutexTraced LockAdoNet = new SPIMutexTraced("LockAdoNet", false);
        /// <summary>DB command string cache for the command execution displayed in the trace log as parameters without lazy namespace qualifiers.</summary>
        private StringBuilder m_StmtCache = new StringBuilder();

        /// <summary>Name of the DB info file.</summary>
        private string m_DBInfoFileName = "SPIAdoNet.xml";
        /// <summary>When does the next full destructor for the Jet driver occur.</summary>
        private DateTime CloseDB_NextJetFullClose = DateTime.UtcNow.AddMinutes(15);

        /// <summary>The SQL Server 2005 failover partner (can be an empty string).</summary>
        private string _SQLFailoverPartner = "";

        /// <summary>Class initializer.</summary>
        /// <param name="clsSPI">SPI Base object.</param>
        public SPIAdoNet(SPIBase clsSPI)
        {
            cSPI = clsSPI;
            int SPIHandle = 0;

            try
            {
                SPIHandle = cSPI.SPIEnter("SPIAdoNet." + MethodBase.GetCurrentMethod().Name, SPIBase.EnterExitTraceLevels.Open);

                cSPI.TraceDLLVersion();
                g_cCrypto = new SPICrypto(cSPI);

                SPI_MsgToken(13894946418987524481UL, true);
            }
            catch (Exception e)
            {
                SPI_AssertErrAttach(e);
                throw;
            }
            finally
            {
                cSPI.SPIExit(SPIHandle);
            }
        }

        /// <summary>Close an active connection to file source.</summary>
        /// <param name="ReleaseConnection">True to dispose of the connection after closing it.</param>
        public void CloseDB(bool ReleaseConnection = false)
        {
            int SPIHandle = 0;

            try
            {
                LockAdoNet.WaitOne();

                SPIHandle = cSPI.SPIEnter("SPIAdoNet.CloseDB", SPIBase.EnterExitTraceLevels.Open);

                if (m_TransNestIndex >= 0)
                {
                    cSPI.cSPILog.InsertMsg("Close request ignored because a transaction is active. ");
                    return;
                }

                /// <summary>TransactionScope requires SqlServer2005 or later.</summary>
                if (IsSqlServer2005 != true)
                {
                    m_UseTransactionScope = false;
                }
                if (m_UseTransactionScope && Transaction.Current != null)
                {
                    cSPI.cSPILog.InsertMsg("Close request ignored because a TransactionScope is active. ");
                    return;
                }

                if (m_SQLServer == true)
                {
                    if (this.SQLDBConnection != null)
                    {
                        if (cSPI.cSPILog.LogIsActive == true
                            && SQLDBConnection.State != ConnectionState.Open)
                        {
                            cSPI.cSPILog.InsertMsg("Before attempting close, SQLDBConnection.State="
                                + SQLDBConnection.State.ToString());
                        }
                        SQLDBConnection.Close();
                        cSPI.cSPILog.InsertMsg("Connection closed successfully. ");
                        if (ReleaseConnection)
                        {
                            ClearPreparedCmds();
                            SQLDBConnection.Dispose();
                            SQLDBConnection = null;
                            cSPI.cSPILog.InsertMsg("Connection disposed. ");
                        }
                    }
                }
                else
                {
                    if (OleDBConnection != null)
                    {
                        if (cSPI.cSPILog.LogIsActive == true
                            && OleDBConnection.State != ConnectionState.Open)
                        {
                            cSPI.cSPILog.InsertMsg("Before attempting close, OleDBConnection.State="
                                + OleDBConnection.State.ToString());
                        }

                        OleDBConnection.Close();
                        cSPI.cSPILog.InsertMsg("Connection closed successfully. ");
                        if (ReleaseConnection || DateTime.UtcNow >= CloseDB_NextJetFullClose)
                        {
                            CloseDB_NextJetFullClose = DateTime.UtcNow.AddMinutes(15);
                            ClearPreparedCmds();
                            OleDBConnection.Dispose();
                            OleDBConnection = null;
                            cSPI.cSPILog.InsertMsg("Connection disposed. ");

                            OleDbConnection.ReleaseObjectPool();
                            /// <summary>This is necessary in complex applications.  Memory allocation is misregistered by the Jet driver,
                            /// resulting in an out of memory condition.</summary>
                            GC.Collect();
                            cSPI.cSPILog.InsertMsg("Connection pool released. ");
                        }
                    }
                }
                m_ConnectionThreadId = 0;
                m_ConnectionThreadName = "";
            }
            catch (Exception e)
            {
                SPI_AssertErrAttach(e);
            }
            finally
            {
                cSPI.SPIExit(SPIHandle);
                LockAdoNet.ReleaseMutex();
            }
        }

        /// <summary>Synthesize the connection string using the parameters entered as properties.</summary>
        private void BuildConnectionString()
        {
            String[] aServerInParts = null;

            try
            {
                LockAdoNet.WaitOne();

                ClearPreparedCmds();
                if ((m_SQLServerName ?? "").Length == 0)
                {
                    m_SQLServerName = cSPI.SPI_GetComputerName();
                }
                aServerInParts = m_SQLServerName.ToLower().Split(new char[] { '\\' }, 2);
                if (aServerInParts[0] == "." || aServerInParts[0] == "local" || aServerInParts[0] == "(local)" || aServerInParts[0] == "localhost" || aServerInParts[0] == "(localhost)")
                {
                    if (aServerInParts.Length == 1)
                    {
                        m_SQLServerName = cSPI.SPI_GetComputerName();
                    }
                    else
                    {
                        m_SQLServerName = cSPI.SPI_GetComputerName() + "\\" + aServerInParts[1];
                    }
                }
                if ((SQLFailoverPartner ?? "").Length > 0)
                {
                    aServerInParts = SQLFailoverPartner.ToLower().Split(new char[] { '\\' }, 2);
                    if (aServerInParts[0] == "." || aServerInParts[0] == "local" || aServerInParts[0] == "(local)" || aServerInParts[0] == "localhost" || aServerInParts[0] == "(localhost)")
                    {
                        if (aServerInParts.Length == 1)
                        {
                            _SQLFailoverPartner = cSPI.SPI_GetComputerName();
                        }
                        else
                        {
                            _SQLFailoverPartner = cSPI.SPI_GetComputerName() + "\\" + aServerInParts[1];
                        }
                    }
                }

                if ((m_SQLDBName ?? "").Length > 0)
                {
                    m_SQLServer = true;
                    SqlConnectionStringBuilder sqlCSB = new SqlConnectionStringBuilder();
                    sqlCSB.DataSource = m_SQLServerName;
                    sqlCSB.FailoverPartner = _SQLFailoverPartner;
                    sqlCSB.InitialCatalog = m_SQLDBName;
                    sqlCSB.MultipleActiveResultSets = true;
                    if ((Register1 ?? "").Length == 0)
                    {
                        sqlCSB.IntegratedSecurity = true;
                    }
                    else
                    {
                        using (SPILicense sl = new SPILicense(cSPI))
                        {
                            sqlCSB.UserID = SPICrypto.Symmetric.TranslateFrom(Register1, 1);
                            sqlCSB.Password = SPICrypto.Symmetric.TranslateFrom(Register2, 2);
                        }
                    }
                    if (m_NoConnPooling == true)
                    {
                        sqlCSB.Pooling = false;
                    }
                    m_DBConnString = sqlCSB.ConnectionString;
                }
                else
                {
                    if ((m_JetPath ?? "").Length > 0)
                    {
                        m_SQLServer = false;
                        m_DBConnString = "Provider=Microsoft.Jet.OLEDB.4.0;";
                        m_DBConnString = m_DBConnString + "Data Source=" + m_JetPath + ";";
                        if (m_NoConnPooling == true)
                        {
                            /// <summary>Disable sharing for debugging.</summary>
                            m_DBConnString += "OLE DB Services = -4;";
                        }
                    }
                    else
                    {
                        m_SQLServer = false;
                        m_DBConnString = string.Empty;
                    }
                }
            }
            finally
            {
                LockAdoNet.ReleaseMutex();
            }
        }

        /// <summary>Path that points to either a local or network database.</summary>
        /// <value>@"C:\sample.mdb"</value>
        public string JetPath
        {
            get
            {
                return m_JetPath;
            }
            set
            {
                if (value == null) { value = ""; }
                if (value != m_JetPath)
                {
                    if (cSPI.cSPILog.LogIsActive == true)
                    {
                        cSPI.cSPILog.InsertMsg(string.Format("SPIAdoNet Set JetPath={0}", value), true, true);
                    }
                    m_JetPath = value;
                }

                /// <summary>Synthesize the connection string.</summary>
                BuildConnectionString();
            }
        }
        private string m_JetPath = "";

        /// <summary>SQL Server database name if SQL Server is being used - reset m_JetPath.</summary>
        /// <value>"salesdb" if m_SQLServerName = "SERVER01".</value>
        public string SQLDBName
        {
            get
            {
                return m_SQLDBName;
            }
            set
            {
                if (value == null) { value = ""; }
                if (value != m_SQLDBName)
                {
                    if (cSPI.cSPILog.LogIsActive == true)
                    {
                        cSPI.cSPILog.InsertMsg(string.Format("SPIAdoNet Set SQLDBName={0}", value), true, true);
                    }
                    m_SQLDBName = value;
                }

                /// <summary>Synthesize the connection string.</summary>
                BuildConnectionString();
            }
        }
        private string m_SQLDBName = "";

        /// <summary>SQL Server name if SQL Server is being used - reset m_JetPath.</summary>
        /// <value>"SERVER01".</value>
        public string SQLServerName
        {
            get
            {
                return m_SQLServerName;
            }
            set
            {
                if (value == null) { value = ""; }
                if (value != m_SQLServerName)
                {
                    if (cSPI.cSPILog.LogIsActive == true)
                    {
                        cSPI.cSPILog.InsertMsg(string.Format("SPIAdoNet Set SQLServerName={0}", value), true, true);
                    }
                    m_SQLServerName = value;
                }

                /// <summary>Synthesize the connection string.</summary>
                BuildConnectionString();
            }
        }
        private string m_SQLServerName = "";

        /// <summary>License Key Element #1 used to connecy to SQL Server; see SPILicense.</summary>
        public string Register1 { get; set; }

        /// <summary>License Key Element #2 used to connecy to SQL Server; see SPILicense.</summary>
        /// <seealso cref="Register1"></seealso>
        public string Register2 { get; set; }

        /// <summary>Set to true (default) to enable use of DB connection pooling.</summary>
        /// <remarks>Setting DBConnString will modify this property.</remarks>
        /// <value>True to use connection pooling to improve performance.</value>
        public bool ConnectionPooling
        {
            get
            {
                return m_NoConnPooling != true;
            }
            set
            {
                /// <summary>True to turn connection pooling is off, default is on.</summary>
                m_NoConnPooling = value != true;
                if ((m_DBConnString ?? "").Length > 0)
                {
                    BuildConnectionString();
                }
            }
        }

        /// <summary>Main function for setting the DBSource of the record;
        /// default is "" which causes the .Connect* properties to be used for connection.</summary>
        /// <returns>Current value of the connection string, which best describes which DB is open.</returns>
        /// <value>Connection path used to create an ADO.NET OleDBConnection object.</value>
        public string DBConnString
        {
            get
            {
                return m_DBConnString;
            }
            set
            {
                if (value != m_DBConnString)
                {

                    /// <summary>This function sets the object's Connect* properies based on the string contents.</summary>
                    m_DBConnString = value;
                    m_SQLServer = false;
                    this.m_JetPath = "";
                    this.m_SQLDBName = "";
                    this.m_SQLServerName = "";
                    this._SQLFailoverPartner = "";
                    this.m_NoConnPooling = false;

                    /// <summary>Parse the connection string to look for keywords and set the properties accordingly.</summary>
                    if (checked((m_DBConnString ?? "").IndexOf("Provider=Microsoft.Jet.OLEDB.4.0", StringComparison.OrdinalIgnoreCase) + 1) > 0)
                    {
                        this.m_JetPath = ExtractOperand(ref m_DBConnString, "Data Source");
                    }
                    else if (checked((m_DBConnString ?? "").IndexOf("Database=", StringComparison.OrdinalIgnoreCase) + 1) > 0)
                    {
                        this.m_SQLServer = true;
                        this.m_SQLDBName = ExtractOperand(ref m_DBConnString, "Database");
                    }
                    else if (checked((m_DBConnString ?? "").IndexOf("initial catalog=", StringComparison.OrdinalIgnoreCase) + 1) > 0)
                    {
                        this.m_SQLServer = true;
                        this.m_SQLDBName = ExtractOperand(ref m_DBConnString, "initial catalog");
                        this.m_SQLServerName = ExtractOperand(ref m_DBConnString, "Server");
                    }
                    _SQLFailoverPartner = ExtractOperand(ref m_DBConnString, "Failover Partner");
                }
            }
        }
        private string m_DBConnString = "";

        /// <summary>Extract the value of a keyword from a connection string.</summary>
        /// <param name="FullString">Connection string; the keyword and its value are removed from it if RemoveOperand is true.</param>
        /// <param name="Keyword">Keyword whose value is extracted.</param>
        /// <param name="RemoveOperand">True to remove the keyword and its value from FullString.</param>
        /// <returns>Extracted operand contained in FullString.</returns>
        private string ExtractOperand(ref string FullString, string Keyword, bool RemoveOperand = false)
        {
            string ExtractOperandRet = null;
            int KeyStart = 0;
            int KeyEnd = 0;
            string WorkField = null;

            ExtractOperandRet = "";

            /// <summary>Replace ; in Extended Properties property values.</summary>
            WorkField = Strings.Replace(";" + FullString, "Extended Properties=\"", "Extended Properties=;", 1, -1, CompareMethod.Text);
            KeyStart = checked((WorkField == null ? "" : WorkField.ToLower()).IndexOf(";" + (Keyword == null ? null : Keyword.ToLower()) + "=") + 1);
            if (KeyStart != 0)
            {
                KeyStart = checked(KeyStart + (Keyword ?? "").Length + 2);
                KeyEnd = checked((WorkField ?? "").IndexOf(";", KeyStart - 1) + 1);
                if (KeyEnd == 0)
                {
                    KeyEnd = checked((WorkField ?? "").Length + 1);
                }

                ExtractOperandRet = SPIBase.Mid(WorkField, KeyStart, checked(KeyEnd - KeyStart));
                if (RemoveOperand == true)
                {
                    KeyStart = checked(KeyStart - (Keyword ?? "").Length - 1);
                    WorkField = WorkField.Substring(0, KeyStart) + WorkField.Substring(KeyEnd);

                    /// <summary>Ignore the artificial prefix.</summary>
                    FullString = SPIBase.Mid(WorkField, 2);
                }
            }
            return ExtractOperandRet;
        }

        /// <summary>Name of database based on path name or SQL long name.</summary>
        /// <value>"sample" if user supplies c:\sample.mdb.</value>
        public string DatabaseName
        {
            get
            {
                string DatabaseNameRet = null;

                if (m_SQLServer == true)
                {
                    DatabaseNameRet = m_SQLDBName;
                }
                else
                {
                    string PathName = cSPI.SPI_GetFileFromPath(m_JetPath);
                    DatabaseNameRet = SPIBase.Left(PathName, checked((PathName ?? "").Length - 4));
                }
                return DatabaseNameRet;
            }
        }

        /// <summary>Path to database suitable for navigating to in Windows.</summary>
        /// <value>c:\sample.mdb or \\SERVER01\salesdb".</value>
        public string DatabasePath
        {
            get
            {
                string DatabasePathRet = null;

                if (m_SQLServer == true)
                {
                    DatabasePathRet = string.Format(SPI_Msg(2046), m_SQLDBName, m_SQLServerName);
                }
                else
                {
                    DatabasePathRet = m_JetPath;
                }
                return DatabasePathRet;
            }
        }

        /// <summary>UNC Path to where lock file is stored for database locking, since a path is platform independent.</summary>
        /// <value>"y:\data\logfiles\".</value>
        public string LockPath
        {
            get
            {
                string LockPathRet = null;
                if (m_SQLServer == true)
                {
                    /// <summary>Re-map to @c:\AppData\SPIDBxxx\DBInfo or whatever is appropriate for the app.</summary>
                    LockPathRet = DBInfoFolder;
                    LockPathRet = cSPI.SPI_BackslashAtEnd(ControlValueGet("LockFolder", LockPathRet));
                    if (Directory.Exists(LockPathRet) == false)
                    {
                        try
                        {
                            Directory.CreateDirectory(LockPathRet);
                        }
                        catch (Exception e)
                        {
                            SPI_AssertErrAttach(e);
                        }
                    }
                }
                else
                {
                    using (SPIBaseW spibaseW = new SPIBaseW(cSPI))
                    {
                        LockPathRet = cSPI.SPI_GetDirFromPath(spibaseW.SPI_UNCPath(m_JetPath), true);
                    }
                }
                return LockPathRet;
            }
        }

        /// <summary>True if JetMode is in use.</summary>
        public bool IsJet
        {
            get
            {
                return (m_JetPath ?? "").Length > 0 && m_SQLServer == false;
            }
        }

        /// <summary>True if SqlMode is in use.</summary>
        public bool IsSqlServer
        {
            get
            {
                return m_SQLServer;
            }
        }

        /// <summary>True if SqlServer2005Server or later is in use.</summary>
        public bool IsSqlServer2005
        {
            get
            {
                return m_SqlVersionNum >= 9;
            }
        }

        /// <summary>Return the string required to declare the maximum text length for the current DB mode.</summary>
        /// <param name="AsIndex">True to specify as an index value; index field lengths are limited to 900.</param>
        /// <returns>SQL code fragment describing maximum text length Ex: varchar(400) or varchar(max) or memo varying.</returns>
        public string MaxTextLength(bool AsIndex = false)
        {
            string MaxTextLengthRet = null;
            if (m_SqlVersionNum >= 9)
            {
                /// <summary>SqlServer2005Max and later = nvarchar(max) - no practical restrictions.</summary>
                if (AsIndex)
                {
                    /// <summary>SQL Server has a maximum index entry length, 400 characters with unicode.</summary>
                    MaxTextLengthRet = "400";
                }
                else
                {
                    MaxTextLengthRet = "Max";
                }
            }
            else if (m_SQLServer)
            {
                /// <summary>SqlServer2000 or earlier 4096 byte row size maximum.</summary>
                if (AsIndex)
                {
                    MaxTextLengthRet = "400";
                }
                else
                {
                    MaxTextLengthRet = "2000";
                }
            }
            else
            {
                /// <summary>Jet - maximum of 255 chars (no technical maximum).</summary>
                MaxTextLengthRet = "255";
            }
            return MaxTextLengthRet;
        }

        /// <summary>Return the number required to declare the maximum text length for the current DB mode.</summary>
        /// <param name="AsIndex">True to specify as an index value; index field lengths are limited to 900.</param>
        /// <returns>Number of unicode characters in maximum length.</returns>
        public int MaxTextLengthNum(bool AsIndex = false)
        {
            int MaxTextLengthNumRet = 0;
            if (m_SqlVersionNum >= 9)
            {
                /// <summary>SqlServer2005Max and later = nvarchar(max) - largest allowable is 4000.</summary>
                /// <summary>Setting Parameter.Size = 0 or Integer.MaxValue or Int32.MaxValue (C#) will throw an invalid parameter exception citing text length 0 as the violator.</summary>
                /// <summary>Actual size is limited to 4,000; greater than this requires TEXT fields and unicode prefix before quoted value.</summary>
                if (AsIndex)
                {
                    /// <summary>SQL Server has a maximum index entry length, 400 characters with unicode.</summary>
                    MaxTextLengthNumRet = 400;
                }
                else
                {
                    MaxTextLengthNumRet = 4000;
                }
            }
            else if (m_SQLServer)
            {
                /// <summary>SqlServer2000 or earlier - 4096 byte row size maximum.</summary>
                if (AsIndex)
                {
                    MaxTextLengthNumRet = 400;
                }
                else
                {
                    MaxTextLengthNumRet = 2000;
                }
            }
            else
            {
                /// <summary>Jet - maximum of 255 chars (no technical maximum).</summary>
                /// <summary>Need a max larger than 255 to declare Parameter.Size; Parameter.Type = OleDbType.VarWChar works for longer connection strings.</summary>
                MaxTextLengthNumRet = 255;
            }
            return MaxTextLengthNumRet;
        }

        /// <summary>Preferred method for connecting to a existing database.</summary>
        /// <param name="ConnectionString">SQL connection string or Microsoft.Jet.OLEDB path.</param>
        /// <param name="DBOpened">ByRef, True if the database was opened for the first time.</param>
        /// <returns>Return a DB ErrorNum.</returns>
        public int OpenDatabase(string ConnectionString, ref bool DBOpened)
        => OpenDatabase(ConnectionString, ref DBOpened, true);

        /// <summary>Preferred method for connecting to a existing database for the first time.</summary>
        /// <returns>Return a DB ErrorNum.</returns>
        /// <param name="ConnectionString">Access connection string or Microsoft.Jet.OLEDB path.</param>
        public int OpenDatabase(string ConnectionString)
        {
            bool DBOpened = false;
            return OpenDatabase(ConnectionString, ref DBOpened, true);
        }

        /// <summary>Preferred method for connecting to a existing database.</summary>
        /// <returns>Return a Err.Num.</returns>
        public int OpenDatabase()
        {
            bool DBOpened = false;
            return OpenDatabase("", ref DBOpened, true);
        }
    }
}
