/*
 * Loads the agent settings from a WDB record file and serves them to the transport agent, with
 * every read and reload under one lock. Refresh compares the file's write time with the stamp of
 * the last load. When they differ it reads the default delay and fallback, the archive and log
 * switches, the processed-users list and the override list, each override starting from the
 * defaults just read. IsProcessed and GetRule read that state. GetRule walks the overrides in
 * record order and takes the first that Matches the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Exchange.Data.Transport;
using RCall;
using RCallTypes;
using rcallwdbnet;
using ZaldeRia.Diagnostics;

namespace ZaldeRia.MsgRecall.Agents
{
    /// <summary>
    /// The agent's view of the configuration store "config\wdbConfig.dat" beside the module. The
    /// file is read again whenever its time stamp changed since the last read.
    /// </summary>
    class ConfigWdb
    {
        private string m_sPath;
        private string m_sModDir;
        /// <summary>
        /// The write time at the last load; MinValue makes the first Refresh read the file.
        /// </summary>
        private DateTime m_tmFile = DateTime.MinValue;
        private Object m_lock = new Object();

        /// <summary>
        /// The default delay, which DoRegular applies as seconds when no override matches; 60 holds
        /// until the first successful read.
        /// </summary>
        private int m_iDelay = 60;
        private bool m_bFallback = false;
        private bool m_bArchive = false;
        private string m_sArchDir = "";
        private bool m_bLog = false;
        private string m_sLogDir = "";
        private bool m_bUsersThese = false;
        private MemAddrDict m_users = new MemAddrDict();
        private List<OverrideDict> m_overrides = new List<OverrideDict>();

        public ConfigWdb(string sPath, bool bMod)
        {
            // The module folder comes from sPath in both modes and is the base of the default
            // config, archive and log locations.
            m_sModDir = Path.GetDirectoryName(sPath) + "\\";
            // With bMod, sPath is the module's own file and the config file sits in the config
            // folder beside it; otherwise sPath is the config file itself.
            m_sPath = bMod ? m_sModDir + rcalldefs.CFGDAT_CFGDIR + rcalldefs.CFGDAT_MAINCFG_FILE : sPath;

            Refresh();
        }

        /// <summary>
        /// Folder the archived copies go to; empty while archiving is off.
        /// </summary>
        public string ArchDir
        {
            // An empty configured folder falls back to the archive folder under the module folder.
            get { return !m_bArchive ? "" : (m_sArchDir.Length > 0 ? m_sArchDir : m_sModDir + rcalldefs.CFGDAT_ARCHIVEDIR); }
        }

        /// <summary>
        /// The recall log file; empty while the recall log is off.
        /// </summary>
        public string LogPath
        {
            get
            {
                if (!m_bLog) return "";
                string sDir = m_sLogDir.Length > 0 ? m_sLogDir : m_sModDir + rcalldefs.CFGDAT_LOGDIR;
                return Path.Combine(sDir, rcalldefs.CFGDAT_LOGNAME_FNAME);
            }
        }

        public bool Refresh()
        {
            bool bRes = false;
            IWDB wdb = new WDBFile64();

            lock (m_lock)
            {
                try
                {
                    FileInfo fi = new FileInfo(m_sPath);
                    // A missing file or an unchanged stamp skips the read: the result is true only
                    // if the file exists, and the settings of the last load stay.
                    if (!fi.Exists || fi.LastWriteTimeUtc == m_tmFile)
                        return (bRes = fi.Exists);

                    AH.m_log.LogMessage(LogType.DEBUGDATA, "Begin ConfigWdb::Refresh('" + m_sPath + "')");
                    // The stamp is stored before reading, so a read that throws is tried again
                    // only after the file is written again.
                    m_tmFile = fi.LastWriteTimeUtc;

                    WDBRec64 rec = new WDBRec64();
                    wdb.Initialize(m_sPath, WDBInitFlags.idfSharedWrite | WDBInitFlags.idfWaitWrite);
                    wdb.ReadFirst(rec, (WDBID)RCallIDs.Config_Rec, 0);

                    // The diagnostic log switch comes from the file too, so debug messages after
                    // this line follow the new setting.
                    AH.m_log.Enable = (bool)rec.get_PropDat(RCallIDs.Diag_Log);

                    // Delay and fallback must be read before the overrides, since each override is
                    // built with them as its defaults.
                    m_iDelay = (int)rec.get_PropDat(RCallIDs.Delete_Time);
                    m_bFallback = (bool)rec.get_PropDat(RCallIDs.Overide_BoolRecall);
                    m_bArchive = (bool)rec.get_PropDat(RCallIDs.Arch_Enable);
                    m_sArchDir = (string)rec.get_PropDat(RCallIDs.Arch_Dir);
                    m_bLog = (bool)rec.get_PropDat(RCallIDs.Log_Enable);
                    m_sLogDir = (string)rec.get_PropDat(RCallIDs.Log_Dir);
                    m_bUsersThese = (bool)rec.get_PropDat(RCallIDs.Users_These);
                    m_users.InitAddrList(rec, RCallIDs.Users_List);

                    // The previous overrides are closed and dropped, so the list holds only what
                    // the current file lists.
                    foreach (OverrideDict od in m_overrides)
                        od.Close();
                    m_overrides.Clear();
                    for (int i = 0; i < rec.GetCount(RCallIDs.Overide_List); i++)
                    {
                        OverrideDict od = new OverrideDict();
                        od.InitOverride((IWDBRec)rec.GetItem(RCallIDs.Overide_List, i), m_iDelay, m_bFallback);
                        od.Trace();
                        m_overrides.Add(od);
                    }

                    bRes = true;
                }
                catch (COMException e)
                {
                    AH.m_log.LogMessage(LogType.ERROR, "COM EXCEPTION!!");
                    AH.m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
                    AH.m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
                    AH.m_log.LogMessage(LogType.ERROR, "  Err Code: " + e.ErrorCode.ToString());
                }
                catch (Exception e)
                {
                    AH.m_log.LogMessage(LogType.ERROR, "EXCEPTION!!");
                    AH.m_log.LogMessage(LogType.ERROR, "  Message:  " + e.Message);
                    AH.m_log.LogMessage(LogType.ERROR, "  Source:   " + e.Source);
                }
                finally
                {
                    // Closing runs on every path, including the early return for an unchanged
                    // file.
                    wdb.Close();
                }
            }

            AH.m_log.LogMessage(LogType.DEBUGDATA, "Ready ConfigWdb::Refresh() = " + bRes);
            return bRes;
        }

        /// <summary>
        /// With "these users" set, only senders in the users list are processed.
        /// </summary>
        public bool IsProcessed(string sSender)
        {
            // Starts true, so every sender is processed while the users-only mode is off; with the
            // mode on, Find decides.
            bool bFound = true;

            lock (m_lock)
            {
                if (m_bUsersThese)
                    m_users.Find(sSender, out bFound);
            }

            return bFound;
        }

        /// <summary>
        /// Delay and fallback of the first override that matches the message, else the defaults.
        /// </summary>
        public void GetRule(MailItem mail, out int iDelay, out bool bFallback)
        {
            lock (m_lock)
            {
                iDelay = m_iDelay;
                bFallback = m_bFallback;

                foreach (OverrideDict od in m_overrides)
                {
                    // The first match in list order wins, and later overrides are not checked.
                    if (Matches(od, mail))
                    {
                        AH.m_log.LogMessage(LogType.DEBUGDATA, "Override: " + od.Name);
                        iDelay = od.Delay;
                        bFallback = od.Fallback;
                        break;
                    }
                }
            }
        }

        private static bool Matches(OverrideDict od, MailItem mail)
        {
            bool bFound = false;
            int iFound = 0;

            switch (od.OverType)
            {
                case WdbOverTypes.WO_ALL_USERS:
                    return true;

                case WdbOverTypes.WOV_BYSENDER:
                    od.Find(mail.FromAddress.ToString(), out bFound);
                    return bFound;
            }

            // Every recipient is looked up and counted. For example, 3 recipients with 2 of them
            // in the list match by recipient but not as all-recipients, and no recipients match
            // neither. Any other override type is judged like all-recipients.
            foreach (EnvelopeRecipient rcp in mail.Recipients)
            {
                od.Find(rcp.Address.ToString(), out bFound);
                if (bFound) iFound++;
            }

            // By recipient: any of them; all recipients: every one of them.
            return (od.OverType == WdbOverTypes.WOV_BYRECIPIENT) ? iFound > 0 : (iFound > 0 && iFound == mail.Recipients.Count);
        }
    }
}
