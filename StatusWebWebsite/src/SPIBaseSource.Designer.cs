using System;
using System.IO;
using System.Reflection;
using System.Text;

using LandaRia;
using System.Runtime.CompilerServices;
using SPIStdBaseWLib;
using SPIStdEnumLib;
using System.Resources;
using System.Globalization;

// NOTE: Project property settings from SPIBase project propagate into the below.  In particular, unhandled exceptions do not console write into log files.
// No namespace may be assigned
public static class SPIBaseSource
{

    // Resource text file support
    private static readonly object m_LockTextResourceMgr = new Object();
    private static ResourceManager m_TextResourceMgr = null;
    private static bool m_SPI_MsgEnabled = true;
    private static readonly System.Globalization.CultureInfo m_EnglishCultureInfo = new System.Globalization.CultureInfo("en-US");
    private static bool m_MsgInit = false;
    private static string _AppPath;

    // Use of cSPI is deprecated.  It is thread-incorrect in all but the trivial near-startup case where it is created by a constructor that does not parallelize.
    // Common code should instead assume SPIComLog.MethodSPIBase.
    public static LandaRia.SPIBase cSPI
    {
        get
        {
            if (_cSPI == null)
            {
                _cSPI = new LandaRia.SPIBase("SPI", SPIBase.ProductIds.Test,
                    SPI_ProductVersion(), SPI_AssemblyFileVersion(), false, SPIBase.SPIProgramIds.Unknown);
            }
            return _cSPI;
        }
        set
        {
            // No program uses setter incorrectly and/or started more than one thread with a .cSPI value changed after threads started.
            if (value == null || _cSPI == null)
            {
                _cSPI = value;
            }
            else if (value != _cSPI)
            {
                _cSPI.cSPILog.InsertMsg(String.Format("Attempt to change instance of SPIBase from Instance={0} to {1} ignored. ", _cSPI.InstanceId.ToString(), value.InstanceId.ToString())
                    + Environment.NewLine + SPIBase.StackTrace(true, 1), true, true);
            }
        }
    }

    private static LandaRia.SPIBase _cSPI = null;

    public static bool IsSPICommonInitialized
    {
        get
        {
            return _cSPI != null;
        }
    }

    /// <summary>
    /// Retrieves the text resource manager                
    /// </summary>
    /// <param name="ForceInit">Forces the reset/re-evaluation of the text resource manager. 
    /// Should only be done if a new culture name (i.e. spa-PR instead of spa-PR-ES) has been set in the current or threaded code </param> 
    /// <returns></returns>
    public static ResourceManager TextResourceMgr(bool ForceInit = false)
    {
        lock (m_LockTextResourceMgr)
        {
            if (m_MsgInit)
            {
                if (ForceInit)
                {
                    m_TextResourceMgr = null;
                }
                else
                {
                    return m_TextResourceMgr;
                }
            }
            m_MsgInit = true;
            // We can't use SPIComCmn..., the root cause we are getting root namespace from the Calling assembly, NOT this one
            if (m_TextResourceMgr == null)
            {
                // This works since the SPITExt Resource is embedded by the root namespace
                System.String[] names = Assembly.GetCallingAssembly().GetManifestResourceNames();
                foreach (System.String name in names)
                {
                    if (name.ToLower().EndsWith(".spitext.resources"))
                    {
                        m_TextResourceMgr = new System.Resources.ResourceManager(name.Substring(0, name.Length - ".resources".Length),
                            Assembly.GetCallingAssembly());
                        break;
                    }
                }
            }
        }
        if (m_TextResourceMgr == null)
        {
            SPI_MsgEnabled = false;
        }
        else
        {
            string s = SPI_Msg("xlxll");    // Initialize SPIBase common errors
        }
        return m_TextResourceMgr;
    }

    /// <summary>
    /// Whether the system uses English language resource texts.
    /// NOTE: Can be set false if can not find text resource file
    /// </summary>
    public static bool SPI_MsgEnabled
    {
        get
        {
            if (TextResourceMgr() == null)
            {
                m_SPI_MsgEnabled = false;
            }
            return m_SPI_MsgEnabled;
        }
        set
        {
            m_SPI_MsgEnabled = value;
        }
    }

    /// <summary>
    /// Gets the message associated with the key per current Culture settings.
    /// If the current culture is not English, the english equivalent text is written to the log.
    /// </summary>
    /// <param name="Key"></param>
    /// <returns></returns>
    public static string SPI_Msg(string Key)
    {
        string s = null;
        try
        {
            var mgr = TextResourceMgr();
            if (mgr != null)
            {
                s = TextResourceMgr().GetString(Key);
            }
            if (s == null)
            {
                s = "Undefined Msg: " + Key;
            }
            else
            {
                if (!(System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("en-")))
                {
                    // Get the SPI equivalent in English
                    if (_cSPI != null && cSPI.cSPILog.LogIsActive)
                    {
                        string SPIS = mgr.GetString(Key, m_EnglishCultureInfo);
                        if (SPIS != s)
                        {
                            _cSPI.cSPILog.InsertMsg("SPI_Msg " + Key + "=" + SPIS.ToString(), true, true);
                        }
                    }
                }
            }
        }
        catch (MissingManifestResourceException ex)
        {
            if (IsSPICommonInitialized)
            {
                SPI_AssertErrAttach(ex);                        // DO NOT USE any version of SPIComLog here in order to avoid possible deadlock.
            }
            SPI_MsgEnabled = false;
            s = "Undefined Msg: " + Key;
        }
        catch (System.Exception ex)
        {
            if (IsSPICommonInitialized)
            {                       // DO NOT USE any version of SPIComLog here in order to avoid possible deadlock.
                SPI_AssertErrAttach(ex);
            }
            s = "Undefined Msg: " + Key;
        }
        return s;
    }

    public static string SPI_Msg(string Key, System.Globalization.CultureInfo CultureInfo)
    {
        string s = null;
        try
        {
            var mgr = TextResourceMgr();
            if (mgr != null)
            {
                s = TextResourceMgr().GetString(Key, CultureInfo);
            }
            if (s == null)
            {
                s = "Undefined Msg: " + Key;
            }
            else
            if (!(System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("en-")))
            {
                // Get the SPI equivalent in English
                if (_cSPI != null && _cSPI.cSPILog.LogIsActive)
                {
                    string SPIS = mgr.GetString(Key, m_EnglishCultureInfo);
                    if (SPIS != s)
                    {
                        _cSPI.cSPILog.InsertMsg("SPI_Msg " + Key + "=" + SPIS.ToString(), true, true); ;
                    }
                }
            }
        }
        catch (MissingManifestResourceException ex)
        {
            if (IsSPICommonInitialized)
            {
                SPI_AssertErrAttach(ex);                        // DO NOT USE any version of SPIComLog here in order to avoid possible deadlock.
            }
            SPI_MsgEnabled = false;
            s = "Undefined Msg: " + Key;
        }
        catch (System.Exception ex)
        {
            if (IsSPICommonInitialized)
            {                       // DO NOT USE any version of SPIComLog here in order to avoid possible deadlock.
                SPI_AssertErrAttach(ex);
            }
            s = "Undefined Msg: " + Key;
        }
        return s;
    }

    /// <summary>
    /// Message Number                                
    /// </summary>
    /// <param name="MsgNumber"></param>
    /// <param name="Inserts">Which will be inserted into Text Message for {n}</param>
    /// <returns></returns>
    public static string SPI_Msg(int MsgNumber, params string[] Inserts)
    {
        string EnglishMsg = "";
        string s = null;

        try
        {
            var mgr = TextResourceMgr();
            if (mgr != null)
            {
                s = TextResourceMgr().GetString(MsgNumber.ToString());
            }
            if (s == null)
            {
                s = "Undefined Msg: " + MsgNumber.ToString();
            }
            else
            if (!(System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("en-")))
            {
                // Get the SPI equivalent in English
                if (_cSPI != null && _cSPI.cSPILog.LogIsActive)
                {
                    EnglishMsg = mgr.GetString(MsgNumber.ToString(), m_EnglishCultureInfo);
                }
            }
            if (Inserts.Length > 0)
            {
                if (s.IndexOf('{') >= 0)
                {
                    s = string.Format(s, Inserts);
                    if (!string.IsNullOrWhiteSpace(EnglishMsg))
                    {
                        EnglishMsg = string.Format(EnglishMsg, Inserts);
                    }
                }
                else
                {
                    s = s + " " + string.Join(" ", Inserts);
                    if (!string.IsNullOrWhiteSpace(EnglishMsg))
                    {
                        EnglishMsg = EnglishMsg + " " + string.Join(" ", Inserts);
                    }
                }
            }
        }
        catch (FormatException)
        {
            int j = 0;
            string UnplacedInserts = "";
            string UnplacedLogInserts = "";
            string Replaced = null;
            foreach (string Insert in Inserts)
            {
                // Probably an extra parameter was passed that did not have a {0} place holder.  Don't litter this with log calls since SPIComCmn.SPI_Msg() will get called recursively!
                Replaced = s.Replace("{" + j.ToString() + "}", Insert);
                if (Replaced == s)
                {
                    UnplacedInserts = UnplacedInserts + " " + Insert;
                }
                else
                {
                    s = Replaced;
                }

                if (!string.IsNullOrWhiteSpace(EnglishMsg))
                {
                    Replaced = EnglishMsg.Replace("{" + j.ToString() + "}", Insert);
                    if (Replaced == EnglishMsg)
                    {
                        UnplacedLogInserts = UnplacedLogInserts + " " + Insert;
                    }
                    else
                    {
                        EnglishMsg = Replaced;
                    }
                }
                j = j + 1;
            }
            s = s + UnplacedInserts;
            if (!string.IsNullOrWhiteSpace(EnglishMsg))
            {
                EnglishMsg = EnglishMsg + UnplacedLogInserts;
            }
        }
        catch (MissingManifestResourceException ex)
        {
            if (IsSPICommonInitialized)
            {                       // DO NOT USE any version of SPIComLog here in order to avoid possible deadlock.
                SPI_AssertErrAttach(ex);
            }
            SPI_MsgEnabled = false;
            s = "Undefined Msg: " + MsgNumber.ToString();
        }
        catch (System.Exception ex)
        {
            if (IsSPICommonInitialized)
            {                       // DO NOT USE any version of SPIComLog here in order to avoid possible deadlock.
                SPI_AssertErrAttach(ex);
            }
            s = "Undefined Msg: " + MsgNumber.ToString();
        }
        finally
        {
            if (!string.IsNullOrWhiteSpace(EnglishMsg) && _cSPI != null && _cSPI.cSPILog.LogIsActive)
            {
                _cSPI.cSPILog.InsertMsg(EnglishMsg, true, true);
            }
        }
        return s;
    }

    /// <summary>
    /// Check assembly for integrity.  You can't fool this.
    /// </summary>
    /// <param name="Token">From sn.exe tool: sn -tp "Full_Path_And_Name_Of_The_DLL"
    /// </param>
    /// <returns></returns>
    public static bool SPI_MsgToken(ulong Token, bool RaiseError = true)
    {
        byte[] Tok1 = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
        ulong ui64Tok = 0;
        for (int i = 0; i <= 7 && i < Tok1.Length; i++)
        {
            ui64Tok = (ui64Tok << 8) | Tok1[i];
        }
        if (ui64Tok != Token)
        {
            if (RaiseError)
            {
                throw new ApplicationException("Assembly has invalid signature. ");
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    public static string SPI_ProductVersion()
    {
        try
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetCallingAssembly().Location).ProductVersion;
        }
        catch (System.Exception ex)
        {
            if (_cSPI != null)
            {
                _cSPI.SPI_ErrAttach(0, "", false, -1, false, SPIBase.EventSeverity.Undefined,
                    SPIBase.EventCategory.Undefined, ex, "");
            }
            return "(Unknown)";
        }
    }

    public static string SPI_AssemblyFileVersion()
    {
        // Rely on cSPILog to sort out disk write permissions and other such potential problems.
        try
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }
        catch (System.Exception ex)
        {
            if (_cSPI != null)
            {
                _cSPI.SPI_ErrAttach(0, "", false, -1, false, SPIBase.EventSeverity.Undefined,
                    SPIBase.EventCategory.Undefined, ex, "");
            }
            return "";
        }
    }
    
    // SPIException returned may be null if Exception is not an SPIException
    public static SPIException SPI_AssertErrAttach(System.Exception Exception, string Desc = "", string Suffix = "")
    {
        // Using Assembly Level cSPI is OK since that's where the exceptions first started!
        SPIBase cSPI = SPIBaseSource.cSPI;
        cSPI.SPI_ErrAttach(0, Desc, false, -1, false, SPIBase.EventSeverity.Undefined,
                SPIBase.EventCategory.Undefined, Exception, Suffix);
        SPIException SPIException = cSPI.SPI_ThreadException;
        if (SPIException.EventSeverity >= SPIBase.EventSeverity.Error)
        {
            // Need to flush all buffers (for all threads!) to avoid possibility of lost data
            cSPI.cSPILog.FlushBufferedLinesAllThreads();
        }
        return SPIException;
    }

    public static string AppPath
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_AppPath))
            {
                _AppPath = cSPI.SPI_GetAppPath();
                if (cSPI.DebugMode)
                {
                    switch (cSPI.SPI_ProductId)
                    {
                        case SPIBase.ProductIds.SureSync8:
                        case SPIBase.ProductIds.SureSync8Agent:
                        case SPIBase.ProductIds.SureSync8Console:
                        case SPIBase.ProductIds.SureSync8Service:
                        case SPIBase.ProductIds.SureSync8StatusMon:
                        case SPIBase.ProductIds.SureSync8Scheduler:
                            _AppPath = "c:\\Vault\\SureSync 8\\Release\\";
                            break;
                        case SPIBase.ProductIds.SureSync9:
                        case SPIBase.ProductIds.SureSync9Agent:
                        case SPIBase.ProductIds.SureSync9Console:
                        case SPIBase.ProductIds.SureSync9Service:
                        case SPIBase.ProductIds.SureSync9StatusMon:
                            _AppPath = "c:\\Vault2\\SureSync 9\\Release\\";
                            break;
                        case SPIBase.ProductIds.MFT:
                        case SPIBase.ProductIds.MFTAgent:
                        case SPIBase.ProductIds.MFTService:
                            _AppPath = "c:\\Vault2\\MFT\\Release\\";
                            break;
                        case SPIBase.ProductIds.Web:
                            _AppPath = "c:\\Vault2\\Web\\Release\\";
                            break;
                        default:
                            if (System.IO.Directory.GetCurrentDirectory().Contains("SureSync 9"))
                            {
                                _AppPath = "c:\\Vault2\\SureSync 9\\Release\\";
                            }
                            break;
                    }
                }
            }
            return _AppPath;
        }
    }
}
