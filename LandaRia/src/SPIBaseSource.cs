/*
 * Holds one shared SPIBase instance that is created lazily, and finds and caches the message-text
 * resources. It turns message keys or numbers into text that never throws, and supplies assembly
 * version, signature and install-path helpers. SPI_Msg calls TextResourceMgr, which finds and
 * caches the text resources. Lookup failures go to SPI_AssertErrAttach, which records them on
 * cSPI. Code that must not create the default instance reads _cSPI or IsSPICommonInitialized
 * instead of cSPI. SPI_ProductVersion and SPI_AssemblyFileVersion supply the versions passed to
 * the default SPIBase constructor.
 */
using System;
using LandaRia;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

internal static class SPIBaseSource
{
    private static System.Resources.ResourceManager m_TextResourceMgr;
    private static readonly object m_LockTextResourceMgr = new object();
    private static bool m_SPI_MsgEnabled = true;
    /// <summary>
    /// Set to true before the first resource search, so a failed search (null manager) is not
    /// repeated on later calls unless ForceInit is passed.
    /// </summary>
    private static bool m_MsgInit;
    private static readonly System.Globalization.CultureInfo m_EnglishCultureInfo = new System.Globalization.CultureInfo("en-US");

    /// <summary>
    /// Read directly wherever a check must not trigger creation of the default instance through the
    /// cSPI getter.
    /// </summary>
    static LandaRia.SPIBase _cSPI = null;
    private static readonly object m_LockcSPI = new object();
    /// <summary>
    /// Lazily creates a default SPIBase on first read; threads that read it together share one.
    /// Once an instance exists, a different non-null value is not stored; the attempt is only
    /// logged. Assigning null clears it so a new instance can be set.
    /// </summary>
    internal static LandaRia.SPIBase cSPI
    {
        get
        {
            // Double-checked locking: the outer test skips the lock once an instance exists, and
            // the inner test stops a second thread that waited on the lock from building another
            // instance.
            if (_cSPI == null)
            {
                lock (m_LockcSPI)
                {
                    // The version helpers called here only report errors when _cSPI is non-null,
                    // so failures during this first construction yield "(Unknown)" or "" instead
                    // of re-entering this getter.
                    if (_cSPI == null)
                        _cSPI = new LandaRia.SPIBase("SPI", LandaRia.SPIBase.ProductIds.None, SPIBaseSource.SPI_ProductVersion(), SPI_AssemblyFileVersion(), false, SPIBase.SPIProgramIds.Unknown);
                }
            }
            return _cSPI;
        }

        set
        {
            // Null clears the instance, and the first non-null value is stored. Assigning the same
            // instance again does nothing.
            if (value is null || _cSPI is null)
            {
                _cSPI = value;
            }
            else if (!ReferenceEquals(value, _cSPI))
            {
                // The rejected replacement is logged with a stack trace from SPIBase.StackTrace
                // instead of throwing.
                _cSPI.cSPILog.InsertMsg(string.Format("Attempt to change instance of SPIBase from Instance={0} to {1} ignored. ", _cSPI.InstanceId.ToString(), value.InstanceId.ToString()) + Environment.NewLine + SPIBase.StackTrace(true, 1));
            }
        }
    }


    /// <summary>
    /// Unlike reading cSPI, this test never creates the default instance.
    /// </summary>
    internal static bool IsSPICommonInitialized
    {
        get
        { return _cSPI is not null; }

    }

    /// <summary>
    /// Searches the calling assembly's manifest resources for the first name ending in
    /// ".spitext.resources", compared in lowercase. It drops the 10-character ".resources" suffix
    /// to get the base name: "App.Strings.SPIText.resources" becomes "App.Strings.SPIText".
    /// ForceInit discards the cached manager and searches again.
    /// </summary>
    internal static System.Resources.ResourceManager TextResourceMgr(bool ForceInit = false)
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
            if (m_TextResourceMgr == null)
            {
                string[] ResourceNames = System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceNames();
                foreach (string ResourceName in ResourceNames)
                {
                    if (ResourceName.ToLower().EndsWith(".spitext.resources"))
                    {
                        m_TextResourceMgr = new System.Resources.ResourceManager(ResourceName.Substring(0, ResourceName.Length - 10), System.Reflection.Assembly.GetCallingAssembly());
                        break;
                    }
                }
            }
        }
        // Runs outside the lock. A missing resource turns message lookup off through the
        // SPI_MsgEnabled setter.
        if (m_TextResourceMgr is null)
        {
            SPI_MsgEnabled = false;
        }
        else
        {
            // The nested TextResourceMgr(false) inside SPI_Msg returns the cached manager because
            // m_MsgInit is already true, so this does not recurse. A
            // MissingManifestResourceException from the probe is caught inside SPI_Msg, which
            // turns SPI_MsgEnabled off.
            SPI_Msg("xlxll");// Test call to force exception
        }
        return m_TextResourceMgr;

    }

    internal static bool SPI_MsgEnabled
    {
        get
        {
            // Reading the flag triggers the first resource search. A null manager forces false
            // even if the flag was set to true earlier.
            if (TextResourceMgr(false) is null)
                m_SPI_MsgEnabled = false;

            return m_SPI_MsgEnabled;
        }

        set
        {
            m_SPI_MsgEnabled = value;
        }
    }

    /// <summary>
    /// Looks the key up in the current UI culture. A missing key or any exception yields "Undefined
    /// Msg: " plus the key instead of throwing.
    /// </summary>
    internal static string SPI_Msg(string Key)
    {
        string Msg = null;
        try
        {
            var ResourceManager = TextResourceMgr(false);
            if (ResourceManager is not null)
            {
                Msg = TextResourceMgr(false).GetString(Key);
            }

            if (Msg is null)
            {
                Msg = "Undefined Msg: " + Key;
            }
            else if (!CultureInfo.CurrentUICulture.Name.StartsWith("en-") && _cSPI is not null && cSPI.cSPILog.LogIsActive)
            {
                // Under a non-English UI culture with an active log, the en-US text is also
                // fetched and logged, but only when it differs from the localized text.
                var TestMsg = ResourceManager.GetString(Key, m_EnglishCultureInfo);
                if (TestMsg != Msg)
                {
                    _cSPI.cSPILog.InsertMsg("SPI_Msg " + Key + "=" + TestMsg);
                }
            }
        }
        catch (System.Resources.MissingManifestResourceException ex)
        {
            if (IsSPICommonInitialized)
            {
                SPI_AssertErrAttach(ex);
            }
            // A missing resource file also disables messages, so later SPI_MsgEnabled reads return
            // false.
            SPI_MsgEnabled = false;
            Msg = "Undefined Msg: " + Key;
        }
        catch (Exception ex)
        {
            if (IsSPICommonInitialized)
            {
                SPI_AssertErrAttach(ex);
            }
            Msg = "Undefined Msg: " + Key;
        }
        return Msg;
    }

    /// <summary>
    /// The culture used is the one passed in, but whether the English comparison is logged still
    /// depends on CurrentUICulture, not on that argument.
    /// </summary>
    internal static string SPI_Msg(string Key, System.Globalization.CultureInfo CultureInfo)
    {
        string Msg = null;
        try
        {
            var ResourceManager = TextResourceMgr(false);
            if (ResourceManager is not null)
            {
                Msg = TextResourceMgr(false).GetString(Key, CultureInfo);
            }

            if (Msg is null)
            {
                Msg = "Undefined Msg: " + Key;
            }
            else if (!System.Globalization.CultureInfo.CurrentUICulture.Name.StartsWith("en-") && _cSPI is not null && _cSPI.cSPILog.LogIsActive)
            {
                var TestMsg = ResourceManager.GetString(Key, m_EnglishCultureInfo);
                if (TestMsg != Msg)
                {
                    _cSPI.cSPILog.InsertMsg("SPI_Msg " + Key + "=" + TestMsg);
                }
            }
        }
        catch (System.Resources.MissingManifestResourceException ex)
        {
            if (IsSPICommonInitialized)
            {
                SPI_AssertErrAttach(ex);
            }

            SPI_MsgEnabled = false;
            Msg = "Undefined Msg: " + Key;
        }
        catch (Exception ex)
        {
            if (IsSPICommonInitialized)
            {
                SPI_AssertErrAttach(ex);
            }

            Msg = "Undefined Msg: " + Key;
        }
        return Msg;
    }

    /// <summary>
    /// The resource key is the decimal text of MsgNumber. Inserts go into "{n}" placeholders when
    /// the text has a '{', otherwise they are appended with spaces. For example, "Copied {0} files"
    /// with ["3"] gives "Copied 3 files", and "File missing" with ["a.txt"] gives "File missing
    /// a.txt".
    /// </summary>
    internal static string SPI_Msg(int MsgNumber, params string[] Inserts)
    {
        // Stays empty unless English text was fetched, so the finally block logs nothing on the
        // other paths.
        string LogMsg = "";
        string RetMsg = null;
        try
        {
            var ResourceManager = TextResourceMgr(false);
            if (ResourceManager is not null)
            {
                RetMsg = TextResourceMgr(false).GetString(MsgNumber.ToString());
            }

            if (RetMsg is null)
            {
                RetMsg = "Undefined Msg: " + MsgNumber.ToString();
            }
            // ***LOG***
            else if (!CultureInfo.CurrentUICulture.Name.StartsWith("en-") && _cSPI is not null && _cSPI.cSPILog.LogIsActive)
            {
                // The English text receives the same inserts as RetMsg and is written to the log
                // in the finally block.
                LogMsg = ResourceManager.GetString(MsgNumber.ToString(), m_EnglishCultureInfo);
            }

            // Add inserts
            if (Inserts.Length > 0)
            {
                // An undefined message has no '{', so its inserts are always appended.
                if (RetMsg.IndexOf('{') >= 0)
                {
                    // ***INSERT STYLE***
                    RetMsg = string.Format(RetMsg, Inserts);
                    if (!string.IsNullOrWhiteSpace(LogMsg))
                    {
                        LogMsg = string.Format(LogMsg, Inserts);
                    }
                }
                else
                {
                    // ***APPEND STYLE***
                    RetMsg += " " + string.Join(" ", Inserts);
                    if (!string.IsNullOrWhiteSpace(LogMsg))
                    {
                        LogMsg += " " + string.Join(" ", Inserts);
                    }
                }
            }
        }
        catch (System.FormatException)
        {
            // Arg count not in order. So do suffix style inserts
            int idx = 0;
            string Suffix = "";
            string LogSuffix = "";
            string Replaced = null;
            // Fallback when string.Format rejects the placeholders: each "{idx}" is replaced
            // literally, and inserts with no matching token become a suffix. For example, "Found
            // {0} in {2}" with ["x","y"] gives "Found x in {2} y".
            foreach (var opInsert in Inserts)
            {
                Replaced = RetMsg.Replace("{" + idx.ToString() + "}", opInsert);
                if (Replaced == RetMsg)
                {
                    Suffix += " " + opInsert;
                }
                else
                {
                    RetMsg = Replaced;
                }

                if (!string.IsNullOrWhiteSpace(LogMsg))
                {
                    Replaced = LogMsg.Replace("{" + idx.ToString() + "}", opInsert);
                    if (Replaced == LogMsg)
                    {
                        LogSuffix += " " + opInsert;
                    }
                    else
                    {
                        LogMsg = Replaced;
                    }
                }

                idx += 1;
            }

            RetMsg += Suffix;
            if (!string.IsNullOrWhiteSpace(LogMsg))
            {
                LogMsg += LogSuffix;
            }
        }
        catch (System.Resources.MissingManifestResourceException ex)
        {
            if (IsSPICommonInitialized)
            {
                SPI_AssertErrAttach(ex);
            }
            SPI_MsgEnabled = false;
            RetMsg = "Undefined Msg: " + MsgNumber.ToString();
        }
        catch (Exception ex)
        {
            if (IsSPICommonInitialized)
            {
                SPI_AssertErrAttach(ex);
            }
            RetMsg = "Undefined Msg: " + MsgNumber.ToString();
        }
        finally
        {
            // Runs after every path, including caught errors, and logs only while the log is still
            // active.
            if (!string.IsNullOrWhiteSpace(LogMsg) && _cSPI is not null && _cSPI.cSPILog.LogIsActive)
            {
                _cSPI.cSPILog.InsertMsg(LogMsg);
            }
        }
        return RetMsg;
    }

    /// <summary>
    /// Packs the first 8 bytes of this assembly's public key token big-endian into a UInt64 (0 when
    /// the assembly is not signed) and compares it with Token. On a mismatch it throws, or returns
    /// false when RaiseError is false.
    /// </summary>
    internal static bool SPI_MsgToken(UInt64 Token, bool RaiseError = true)
    {
        byte[] Bytes;
        UInt64 TestToken;
        int idx;
        Bytes = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
        TestToken = 0;
        // At most 8 token bytes are folded in, so the shifts never move data past 64 bits. For
        // example, bytes 01 02 give 0x0102.
        for (idx = 0; idx <= 7 && idx < Bytes.Length; idx++)
        {
            TestToken = (TestToken << 8) | Bytes[idx];
        }
        if (TestToken != Token)
        {
            if (RaiseError)
                throw new ApplicationException("Assembly has invalid signature. ");
            else
                return false;
        }
        return true;
    }


    /// <summary>
    /// Reads the product version from the calling assembly's file version info. For example,
    /// "9.1.0+abc123" becomes "9.1.0". Because the test is plusPos &gt; 0, a "+" at position 0 is
    /// left in place.
    /// </summary>
    internal static string SPI_ProductVersion()
    {
        string retval;
        try
        {
            retval = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetCallingAssembly().Location).ProductVersion;
            int plusPos = retval.LastIndexOf("+");
            if (plusPos > 0) retval = retval.Substring(0, plusPos); // strip out the git commit hash
        }
        catch (Exception ex)
        {
            // Errors are attached only to an existing instance, so this helper can run while the
            // cSPI getter is still constructing the default one.
            if (_cSPI is not null)
            {
                _cSPI.SPI_ErrAttach(0, "", false, -1, false, SPIBase.EventSeverity.Event_None, SPIBase.EventCategory.None, ex);
            }
            retval = "(Unknown)";
        }
        return retval;
    }

    /// <summary>
    /// Unlike SPI_ProductVersion, this uses the executing assembly. Any failure returns an empty
    /// string.
    /// </summary>
    internal static string SPI_AssemblyFileVersion()
    {
        try
        {
            return System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
        }
        catch (Exception ex)
        {
            if (_cSPI is not null)
            {
                _cSPI.SPI_ErrAttach(0, "", false, -1, false, SPIBase.EventSeverity.Event_None, SPIBase.EventCategory.None, ex);
            }
            return "";
        }
    }

    /// <summary>
    /// Attaches the exception to the shared instance and returns that thread's recorded
    /// SPIException. Reading cSPI here creates a default instance if none exists, which is why
    /// callers in this file test IsSPICommonInitialized first.
    /// </summary>
    internal static LandaRia.SPIException SPI_AssertErrAttach(Exception Exception, string Desc = "", string Suffix = "")
    {
        cSPI.SPI_ErrAttach(0, Desc, false, -1, false, SPIBase.EventSeverity.Event_None, SPIBase.EventCategory.None, Exception, Suffix);
        var ThreadError = cSPI.SPI_ThreadException;
        // Critical or worse errors flush the buffered log lines of all threads at once, so the
        // record is not left in per-thread buffers.
        if (ThreadError.EventSeverity >= SPIBase.EventSeverity.Err_Critical)
        {
            cSPI.cSPILog.FlushBufferedLinesAllThreads();
        }
        return ThreadError;
    }

    /// <summary>
    /// Cached once a non-blank path is found. A blank or whitespace result is fetched again on the
    /// next read.
    /// </summary>
    static string _AppPath = null;
    public static string AppPath
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_AppPath))
            {
                _AppPath = cSPI.SPI_GetAppPath();
                // In debug mode, the listed product ids get fixed install folders instead of the
                // real application path. Other ids keep the value from SPI_GetAppPath.
                if (cSPI.DebugMode)
                {
                    switch (cSPI.SPI_ProductId)
                    {
                        case SPIBase.ProductIds.MFTHub:
                        case SPIBase.ProductIds.MFTEndpoint:
                        case SPIBase.ProductIds.MFTComService:
                            _AppPath = @"C:\Program Files (x86)\Northwind Labs\SureSync MFT\";
                            break;
                        case SPIBase.ProductIds.SureSync9:
                        case SPIBase.ProductIds.SyncLockStatus9:
                        case SPIBase.ProductIds.SPIComService9:
                        case SPIBase.ProductIds.SQLProtect9:
                        case SPIBase.ProductIds.SyncEndpoint9:
                            _AppPath = @"C:\Program Files (x86)\Northwind Labs\SureSync 9\";
                            break;
                    }
                }
            }
            return _AppPath;
        }
    }
}
