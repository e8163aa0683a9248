/*
 * Drives Exchange management PowerShell to install, remove and inspect the product's transport
 * agent and to read server paths. Every public method goes through RunCmdlet, which builds a fresh
 * runspace per call from GetSpace. GetSpace detects the Exchange version on first use and caches
 * it in the shared static Program._rcall_ver, so later runspaces load the same snap-in directly.
 * RunCmdlet turns any cmdlet error into an exception, and each public method catches it and
 * reports a false or diagnostic result instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Win32;

using ZaldeRia.Diagnostics;

namespace InstEx07
{
  internal class Ex07
  {
    private LogHelper m_log = new LogHelper(Program.ModuleFileName(), true, true);

    public Ex07()
    {
    }
    
    // ---------------------------------------------------------------------
    private RunspaceConfiguration GetSpace()
    {
      RunspaceConfiguration rc = null;
      PSSnapInException     psx = null;
      
      rc = RunspaceConfiguration.Create();
      
      // Detection runs only while the version is unknown: the 2010 snap-in is tried first, and if
      // adding it throws, the 2007 snap-in is loaded instead; if that also throws, the exception
      // propagates through RunCmdlet to the caller.
      if ( Program._rcall_ver == MSGRCALL_VER.RCALL_VER_UNKNOWN ) {
        m_log.LogMessage(LogType.WDEV_INF, "Detecting Exchange version...");
          
        try {
          rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.E2010", out psx);
          Program._rcall_ver = MSGRCALL_VER.RCALL_VER_EX2010;

          m_log.LogMessage(LogType.WDEV_INF, "Exchange 2010!");
        } catch {
          rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out psx);
          Program._rcall_ver = MSGRCALL_VER.RCALL_VER_EX2007;

          m_log.LogMessage(LogType.WDEV_INF, "Exchange 2007!");
        }
      } else {
        // Known version: load the matching snap-in without probing.
        if ( Program._rcall_ver == MSGRCALL_VER.RCALL_VER_EX2010 )
          rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.E2010", out psx);
        else
          rc.AddPSSnapIn("Microsoft.Exchange.Management.PowerShell.Admin", out psx);
      }
      
      return rc;
    }

    // ---------------------------------------------------------------------
    private ICollection< PSObject > RunCmdlet(string cmdlet)
    {
      RunspaceConfiguration rc    = null;
      Runspace              space = null;
      RunspaceInvoke        ri    = null;
      ICollection< PSObject > res = null;
      IList                 errs  = null;
      bool                  opened= false;
      
      // No catch here, so exceptions from runspace setup or from the error check below reach the
      // caller.
      try {
        m_log.LogMessage(LogType.WDEV_INF, "Begin RunCmdlet(" + cmdlet + ")");
        
        rc    = GetSpace();
        // A new runspace is opened per cmdlet, so no PowerShell state carries over between calls.
        space = RunspaceFactory.CreateRunspace(rc);
        space.Open();
        // opened is set only after Open succeeds, so the finally block closes only a runspace that
        // was actually opened.
        opened = true;
        ri    = new RunspaceInvoke(space);
        
        // Non-terminating errors come back in errs; any of them makes the whole call fail and its
        // partial results are discarded.
        res = ri.Invoke(cmdlet, null, out errs);
        if ( errs != null && errs.Count > 0 ) {
          m_log.LogMessage(LogType.WDEV_ERR, "Cmdlet returned some errors...");
          foreach ( object err in errs ) {
            m_log.LogMessage(LogType.WDEV_ERR, "Error: " + err.ToString());
          }
          throw new Exception("Cmdlet returned errors");
        }
      } finally {
        if ( ri != null )
          ri.Dispose();
          
        if ( opened ) 
          space.Close();
          
        m_log.LogMessage(LogType.WDEV_INF, "Ready RunCmdlet()");
      }
      
      return res;
    }
    
    // ---------------------------------------------------------------------
    public bool InstallRcallAgent(string sPath)
    {
      bool   bRes = false;
      string sFullPath = null;
      
      try {
        m_log.LogMessage(LogType.WDEV_INF, "Begin InstallRcallAgent(" + sPath + ")");
        
        // A null path is reported as failure through the catch; an empty path throws when its last
        // character is read and also yields false.
        if ( sPath == null )
          throw new System.ArgumentNullException("Invalid Application Path");
        
        // An existing registration is removed first so the install starts clean; the uninstall
        // result is not checked.
        if ( RcallAgentInstalled() )
          UnInstallRcallAgent();
        
        // C:\App and C:\App\ both give C:\App\RCallAgent.dll.
        if ( sPath[sPath.Length-1] != '\\' && sPath[sPath.Length-1] != '/' )
          sFullPath = sPath + "\\" + CNST.RCALLAGENT_DLL;
        else
          sFullPath = sPath + CNST.RCALLAGENT_DLL;
        
        // Single quotes in the path are doubled, which is how a PowerShell single-quoted string
        // escapes them; if the install cmdlet fails, enable is never run.
        RunCmdlet(
          "install-transportagent -Name \"" + CNST.RCALLAGENT_NAME + "\"" +
          " -AssemblyPath '" + sFullPath.Replace("'", "''") + "'" +
          " -TransportAgentFactory \"" + CNST.RCALLAGENT_FACTORY + "\"");

        RunCmdlet("enable-transportagent -Identity \"" + CNST.RCALLAGENT_NAME + "\"");
        
        bRes = true;
      } catch ( Exception ex ) {
        m_log.LogMessage(LogType.WDEV_ERR, "EXCEPTION!!");
        m_log.LogMessage(LogType.WDEV_ERR, "  Message:  " + ex.Message);
        m_log.LogMessage(LogType.WDEV_ERR, "  Source:   " + ex.Source);
        
        bRes = false;
      } finally {
        m_log.LogMessage(LogType.WDEV_INF, "Ready InstallRcallAgent()");
      }
      
      return bRes;
    }
    
    // ---------------------------------------------------------------------				
    public bool UnInstallRcallAgent()
    {
      bool   bRes = false;
      
      try {
        m_log.LogMessage(LogType.WDEV_INF, "Begin UnInstallRcallAgent()");
        
        // -Confirm:$false suppresses the confirmation prompt so the cmdlet runs unattended.
        RunCmdlet(
          "uninstall-transportagent -Identity \"" + CNST.RCALLAGENT_NAME + "\" -Confirm:$false");
        
        bRes = true;
      } catch ( Exception ex ) {
        m_log.LogMessage(LogType.WDEV_ERR, "EXCEPTION!!");
        m_log.LogMessage(LogType.WDEV_ERR, "  Message:  " + ex.Message);
        m_log.LogMessage(LogType.WDEV_ERR, "  Source:   " + ex.Source);
        
        bRes = false;
      } finally {
        m_log.LogMessage(LogType.WDEV_INF, "Ready UnInstallRcallAgent()");
      }
      
      return bRes;
    }
    
    // ---------------------------------------------------------------------
    public bool GetAgent(string sIdentity, 
                         out bool bEnabled, out int iPrio, out string sFactory, out string sPath)
    {
      bool                    bRes = false;
      ICollection<PSObject>   plst = null;
      PSPropertyInfo          p = null;

      bEnabled  = false;
      iPrio     = 0;
      sFactory  = null;
      sPath     = null;
      try {
        m_log.LogMessage(LogType.WDEV_INF, "Begin GetAgent()");
        
        // A null identity becomes an empty quoted string and quotes are doubled; a lookup the
        // cmdlet reports as an error makes RunCmdlet throw, which ends in the catch with false.
        plst = RunCmdlet("get-transportagent -Identity '" +
                         (sIdentity == null ? "" : sIdentity.Replace("'", "''")) + "'");
        if ( plst == null || plst.Count <= 0 )
          return (bRes=false);
        
        // Only the first returned object is used; a Count above zero guarantees MoveNext lands on
        // it.
        IEnumerator<PSObject> ie = plst.GetEnumerator();
        ie.Reset();
        ie.MoveNext();
        PSObject o = ie.Current;
        if ( o == null )
          return (bRes=false);
        
        p = o.Properties["Enabled"];
        // Each property is taken only when present with the exact expected type; otherwise the out
        // value keeps its default, and the method still returns true.
        if ( p != null && p.Value != null && p.Value.GetType() == typeof(bool) )
          bEnabled = (bool)p.Value;

        p = o.Properties["Priority"];
        if ( p != null && p.Value != null && p.Value.GetType() == typeof(int) )
          iPrio = (int)p.Value;
        
        p = o.Properties["TransportAgentFactory"];
        if ( p != null && p.Value != null )
          sFactory = p.Value.ToString();
        
        p = o.Properties["AssemblyPath"];
        if ( p != null && p.Value != null )
          sPath = p.Value.ToString();
                        
        m_log.LogMessage(LogType.WDEV_INF, "Enabled = " + bEnabled);
        m_log.LogMessage(LogType.WDEV_INF, "Priority = " + iPrio);
        m_log.LogMessage(LogType.WDEV_INF, "Factory = " + sFactory);
        m_log.LogMessage(LogType.WDEV_INF, "Path = " + sPath);
        
        bRes = true;
      } catch ( Exception ex ) {
        m_log.LogMessage(LogType.WDEV_ERR, "EXCEPTION!!");
        m_log.LogMessage(LogType.WDEV_ERR, "  Message:  " + ex.Message);
        m_log.LogMessage(LogType.WDEV_ERR, "  Source:   " + ex.Source);
      } finally {
        m_log.LogMessage(LogType.WDEV_INF, "Ready GetAgent(" + iPrio + ") = " + bRes);
      }
      
      return bRes;
    }
    
    // ---------------------------------------------------------------------
    public bool RcallAgentInstalled()
    {
      bool bEnabled;
      int  iPrio;
      string sFactory, sPath;
      
      // True means the agent could be read, not that it is enabled; Diagnose checks that.
      return GetAgent(CNST.RCALLAGENT_NAME,
                      out bEnabled, out iPrio, out sFactory, out sPath);
    }

    // ---------------------------------------------------------------------
    public bool ReadOWADir(ref string sOwaPath)
    {
      bool                    bRes = false;
      ICollection<PSObject>   plst = null;
      PSPropertyInfo          p = null;
      string                  s = null;

      // The ref value is cleared on entry, so callers get an empty string whenever no usable path
      // is found.
      sOwaPath = "";
      try {
        m_log.LogMessage(LogType.WDEV_INF, "Begin ReadOWADir()");
        
        plst = RunCmdlet("Get-OwaVirtualDirectory");
        if ( plst == null || plst.Count <= 0 )
          return (bRes=false);
        
        foreach ( PSObject o in plst ) {
          p = o.Properties["Path"];
          if ( p != null && p.Value != null ) {
            s = p.Value.ToString();
            // The first path that is non-empty, does not start with a slash or backslash (so UNC
            // paths like \\server\owa are skipped) and exists on the local disk wins.
            if ( s.Length > 0 && s[0] != '\\' && s[0] != '/'  && 
                 Directory.Exists(s)) {
              sOwaPath = s;
              
              bRes = true;              
              break;
            }
          }
        }
      } catch ( Exception ex ) {
        m_log.LogMessage(LogType.WDEV_ERR, "EXCEPTION!!");
        m_log.LogMessage(LogType.WDEV_ERR, "  Message:  " + ex.Message);
        m_log.LogMessage(LogType.WDEV_ERR, "  Source:   " + ex.Source);
      } finally {
        m_log.LogMessage(LogType.WDEV_INF, "Ready ReadOWADir('" + sOwaPath + "') = " + bRes);
      }
      
      return bRes;
    }

    // ---------------------------------------------------------------------
    public bool ReadPickupPath(ref string sPickup, ref string sReplay)
    {
      bool                    bRes = false;
      ICollection<PSObject>   plst = null;
      PSPropertyInfo          p = null;

      sPickup = "";
      sReplay = "";
      try {
        m_log.LogMessage(LogType.WDEV_INF, "Begin ReadPickupPath()");
        
        // The local host name identifies this transport server.
        plst = RunCmdlet("Get-TransportServer -Identity " + Dns.GetHostName());
        if ( plst == null || plst.Count <= 0 )
          return (bRes=false);
        
        // Only the first result is read; either path stays empty when its property is missing, yet
        // the method still returns true.
        IEnumerator<PSObject> ie = plst.GetEnumerator();
        ie.Reset();
        ie.MoveNext();
        PSObject o = ie.Current;
        if ( o == null )
          return (bRes=false);
        
        p = o.Properties["PickupDirectoryPath"];
        if ( p != null && p.Value != null )
          sPickup = p.Value.ToString();
        
        p = o.Properties["ReplayDirectoryPath"];
        if ( p != null && p.Value != null )
          sReplay = p.Value.ToString();
        
        bRes = true;
      } catch ( Exception ex ) {
        m_log.LogMessage(LogType.WDEV_ERR, "EXCEPTION!!");
        m_log.LogMessage(LogType.WDEV_ERR, "  Message:  " + ex.Message);
        m_log.LogMessage(LogType.WDEV_ERR, "  Source:   " + ex.Source);
      } finally {
        m_log.LogMessage(LogType.WDEV_INF, 
                         "Ready ReadPickupPath('" + sPickup +"','" + sReplay + "') = " + bRes);
      }
      
      return bRes;
    }

    // ---------------------------------------------------------------------
    public MSGRCALL_DIAG Diagnose()
    {
      bool    bOk      = false;
      bool    bEnabled = false;
      int     iPrio    = 0;
      string  sFactory = null;
      string  sPath    = null;
      
      // GetAgent catches its own errors, so a failed cmdlet shows up here as NOAGENTS rather than
      // an exception.
      bOk = GetAgent(CNST.RCALLAGENT_NAME,
                     out bEnabled, out iPrio, out sFactory, out sPath);
      
      if ( !bOk )
        return MSGRCALL_DIAG.NOAGENTS;

      // A disabled agent, or a factory name that differs other than by case, counts as BROKEN; a
      // null factory never compares equal, so it is BROKEN too.
      if ( !bEnabled || 
           String.Compare(sFactory, CNST.RCALLAGENT_FACTORY, true) != 0 )
        return MSGRCALL_DIAG.BROKEN;
      
      return MSGRCALL_DIAG.OK;
    }
  }
}
