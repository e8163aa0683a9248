/*
 * Seeds the product's configuration database from the current Exchange setup. AutoInitEx2007 opens
 * the config file under the given directory and reads its config record. Depending on bForce and
 * the stored init flag, it then leaves the record alone, patches it in place through
 * AutoInitPickup, or wipes the file and appends a rebuilt record. InitAdminEmail copies a one-shot
 * admin email handed over through the registry, and the pickup path comes from Ex07. The database
 * is opened, committed and closed within one AutoInitEx2007 call.
 */
using System;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using rcallwdbnet;

using Microsoft.Win32;

using ZaldeRia.Diagnostics;

namespace InstEx07
{
  internal class CInitEx2007
  {
    #region Private
    private LogHelper m_log = new LogHelper(Program.ModuleFileName(), true, true);
    
    // ---------------------------------------------------------------------
    private IWDBRec NewWDBRec()
    {
      // ReadCfgRec and AppendRec cast records back to WDBRec64, so any record passed to them must
      // come from this factory.
      return new WDBRec64();
    }

    // ---------------------------------------------------------------------
    private IWDB NewWDB()
    {
      return new rcallwdbnet.WDBFile64();
    }
    
    // ---------------------------------------------------------------------
    private bool ReadCfgRec(IWDB wdb, IWDBRec rec)
    {
      try {
        wdb.ReadFirst((WDBRec64)rec, (WDBID)CNST.REC_CONFIG, 0);
      } catch ( System.Runtime.InteropServices.COMException cx ) {
        // Only this COM error code becomes a false result, which AutoInitEx2007 takes as the cue
        // to stop without changing anything; any other COM error propagates to the caller's
        // handler.
        if ( cx.ErrorCode == -2147023728 )
          return false;
        
        throw cx;
      }
      
      return true;
    }
    
    // ---------------------------------------------------------------------
    private void AppendRec(IWDB wdb, IWDBRec rec)
    {
      wdb.Append((WDBRec64)rec);
    }
    #endregion // Private
    
    public CInitEx2007()
    {
    }
    
    // ---------------------------------------------------------------------
    public bool AutoInitEx2007(Ex07 exch, string sPathIn, bool bForce, out bool bInit)
    {
      // bRes is assigned inside each early return so the finally block logs the real outcome;
      // bInit stays false unless the full rebuild completes.
      bool bRes      = false;
      bool bIsInited = true;
      
      IWDB      wdb;
      IWDBRec   cfgRec;
      
      string    sCfgFile;
      string    sPickupDir = null;
      string    sReplayDir = null;
      ulong     ul;
        
      bInit  = false;
      wdb    = null;
      cfgRec = null;
      
      
      try {      
        m_log.LogMessage(LogType.WDEV_INF, 
                         "Begin AutoInitEx2007('" + sPathIn + "'," + bForce + ")");

        // A separator is added only when the input lacks one: C:\App and C:\App\ both give
        // C:\App\config\wdbConfig.dat. An empty or null sPathIn throws here and ends in the catch
        // with a false result.
        if ( sPathIn[sPathIn.Length-1] != '\\' && sPathIn[sPathIn.Length-1] != '/')
          sCfgFile = sPathIn + "\\config\\" + CNST.WDBCONFIG_FILE;
        else
          sCfgFile = sPathIn + "config\\" + CNST.WDBCONFIG_FILE;
        
        wdb = NewWDB();
        wdb.Initialize(sCfgFile, 
                       WDBInitFlags.idfSharedWrite | 
                       WDBInitFlags.idfWaitWrite | 
                       WDBInitFlags.idfEnableGarbageCollection);
        
        cfgRec = NewWDBRec();        
        
        // With no readable config record there is nothing to initialise, so the call reports
        // success with bInit false.
        if ( !ReadCfgRec (wdb, cfgRec) )
          return (bRes=true);
        
        if ( !bForce ) {            
          // Without bForce, a record whose init flag is still false is only patched with the admin
          // email and pickup path; a record already marked done falls through to the full rebuild
          // below, like a forced call.
          bIsInited = (bool)cfgRec.get_PropDat((WDBID)CNST.P_INITDONE);
          
          if ( !bIsInited ) {          
            InitAdminEmail(cfgRec);
            AutoInitPickup(exch, wdb, cfgRec);
            return (bRes=true);
          }
        }
        
        // The rebuild deletes every record, but cfgRec still holds the values read above, so the
        // appended record keeps them apart from the fields set next.
        wdb.DeleteAll ();

        InitAdminEmail(cfgRec);
        
        if ( exch.ReadPickupPath(ref sPickupDir, ref sReplayDir) && sPickupDir != null ) {
          cfgRec.set_PropDat((WDBID)CNST.P_RCALL_ROOT_DIR, sPickupDir);
        }
        
        // FILETIME value (100-nanosecond ticks since 1601 UTC) stored as decimal; creation and
        // last-refresh times get the same stamp.
        ul = (ulong)DateTime.Now.ToFileTimeUtc();
        cfgRec.set_PropDat((WDBID)CNST.P_SERVICE_CREATE, (decimal)ul);
        cfgRec.set_PropDat((WDBID)CNST.P_LAST_REFRESH,   (decimal)ul);
        // Storing the init flag as false means a later non-forced call takes the patch branch
        // above instead of rebuilding again.
        cfgRec.set_PropDat((WDBID)CNST.P_INITDONE, false);
        
        AppendRec (wdb, cfgRec);
        
        wdb.set_PropDat((WDBID)CNST.K_REFRESHPENDING, true);
        wdb.Commit (true);
        
        bInit = true;
        bRes = true;
        
      } catch ( Exception ex ) {
        // Any failure, including one rethrown by AutoInitPickup, is logged and yields false with
        // bInit false.
        m_log.LogMessage(LogType.WDEV_ERR, "EXCEPTION!!");
        m_log.LogMessage(LogType.WDEV_ERR, "  Message:  " + ex.Message);
        m_log.LogMessage(LogType.WDEV_ERR, "  Source:   " + ex.Source);
        
      } finally {
        if ( wdb != null ) 
          wdb.Close();
        
        m_log.LogMessage(LogType.WDEV_INF, "Ready AutoInitEx2007(" + bInit + ") = " + bRes);
      }
      
      return bRes;
    }
    
    // ---------------------------------------------------------------------
    private void AutoInitPickup(Ex07 exch, IWDB wdb, IWDBRec cfgRec)
    {
      string sPickupDir = null;
      string sReplayDir = null;
            
      try {
        m_log.LogMessage(LogType.WDEV_INF, "Begin AutoInitPickup()");
              
        // The root directory is replaced only when the pickup lookup succeeds; otherwise the
        // record keeps its stored value.
        if ( exch.ReadPickupPath(ref sPickupDir, ref sReplayDir) && sPickupDir != null )
          cfgRec.set_PropDat((WDBID)CNST.P_RCALL_ROOT_DIR, sPickupDir);
        
        // Replaces the stored record: deletes it by the id it carries, appends the updated copy,
        // then commits.
        int iId = (int)cfgRec.get_PropDat((WDBID)CNST.P_REC_ID);        
        wdb.Delete((uint)iId);
        
        AppendRec(wdb, cfgRec);
        wdb.Commit(true);
      } catch ( Exception ex ) {
        m_log.LogMessage(LogType.WDEV_ERR, "EXCEPTION!!");
        m_log.LogMessage(LogType.WDEV_ERR, "  Message:  " + ex.Message);
        m_log.LogMessage(LogType.WDEV_ERR, "  Source:   " + ex.Source);
        // Rethrows after logging so AutoInitEx2007 reports the failure as a false result.
        throw;
      } finally {
        m_log.LogMessage(LogType.WDEV_INF, "Ready AutoInitPickup()");
      }
    }
    
    // ---------------------------------------------------------------------
    // If an installation wizard put in the registry an Admin email address 
    // we have to use it as the admin email in ZaldeRia Message Recall
    // ---------------------------------------------------------------------
    private void InitAdminEmail(IWDBRec cfgRec)
    {
      RegistryKey hk = null;

      try {
        m_log.LogMessage(LogType.WDEV_INF, "Begin InitAdminEmail()");
        
        string sEml;
        int    iEmailType;

        // Opened writable because the email type is reset after use; a missing key leaves hk null,
        // the next line throws, and the catch only logs it, so initialisation continues without an
        // admin email.
        hk = Registry.LocalMachine.OpenSubKey(CNST.PRODUCT_REGPATH, true);      
        sEml = (string)hk.GetValue(CNST.ADMIN_EMAIL_KEY, "");
        // Missing values fall back to an empty string and type 0; a type value not stored as a
        // DWORD fails the cast and is logged like any other error.
        iEmailType = (int)hk.GetValue(CNST.ADMIN_EMAILTYPE_KEY, 0);
        
        if ( iEmailType == 0 ) {        
          m_log.LogMessage(LogType.WDEV_INF, "");            
          m_log.LogMessage(LogType.WDEV_INF, "Admin Email NOT SET");
          m_log.LogMessage(LogType.WDEV_INF, "");            
        } else {
          m_log.LogMessage(LogType.WDEV_INF, "");            
          m_log.LogMessage(LogType.WDEV_INF, "Admin Email found in the registry");
          m_log.LogMessage(LogType.WDEV_INF, "     Email: " + sEml);
          m_log.LogMessage(LogType.WDEV_INF, "     Type:  " + iEmailType);
          m_log.LogMessage(LogType.WDEV_INF, "");            
        
          cfgRec.set_PropDat((WDBID)CNST.P_EMAIL_ADMIN_ADDRESS, sEml);
          // The address is always copied, but the admin email flag is set only for type 2; for
          // example, type 1 stores the address with the flag false.
          cfgRec.set_PropDat((WDBID)CNST.P_EMAIL_ADMIN, iEmailType==2);
          
          // Resetting the type to 0 makes the handover one-shot, so a later run does not apply the
          // same address again.
          hk.SetValue(CNST.ADMIN_EMAILTYPE_KEY, 0, RegistryValueKind.DWord);
        }
      } catch ( Exception ex ) {
        m_log.LogMessage(LogType.WDEV_ERR, "EXCEPTION!!");
        m_log.LogMessage(LogType.WDEV_ERR, "  Message:  " + ex.Message);
        m_log.LogMessage(LogType.WDEV_ERR, "  Source:   " + ex.Source);
      } finally {
        if ( hk != null )
          hk.Close();

        m_log.LogMessage(LogType.WDEV_INF, "Ready InitAdminEmail()");
      }
    }
  }
}
