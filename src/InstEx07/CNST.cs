/*
 * Shared constants for the installer: result and version enums, user-facing message texts, the
 * config file name, the product registry path and value names, and the numeric record and property
 * ids used with the WDB config file. Ex07 and CInitEx2007 read these, and the PowerShell commands
 * and registry handling there depend on the exact strings.
 */
namespace InstEx07
{
  /// <summary>
  /// Result of Ex07.Diagnose: NOAGENTS when the agent cannot be read, BROKEN when it is disabled or
  /// has a different factory.
  /// </summary>
  public enum MSGRCALL_DIAG
  {
    OK       = 0,
    NOAGENTS = 1,
    BROKEN   = 2,
  }
  
  /// <summary>
  /// Exchange version cached by Ex07.GetSpace; RCALL_VER_UNKNOWN makes the next call probe for the
  /// 2010 snap-in before falling back to 2007.
  /// </summary>
  public   enum MSGRCALL_VER
  {
    RCALL_VER_UNKNOWN= 0,
    RCALL_VER_EX2007 = 1,
    RCALL_VER_EX2010 = 2,
  }
  
  internal static class CNST
  {
    public const string STR_CAPTION = "Setup - ZaldeRia Message Recall";
    public const string STR_SHELL_NOT_INSTALLED = 
"Power Shell not found!\r\n" +
"\r\n" + 
"Make sure ZaldeRia Message Recall is installed on an Exchange 2007/2010 Hub Transport Server.\r\n";

    
    public const string STR_CLOSE_CONFIG = "The ZaldeRia Message Recall configuration is running. Close this and click on Retry, otherwise click on Cancel to exit.";
    public const string STR_AGENT_INSTALL_FAILED =
"ERROR: Failed on installing the ZaldeRia Message Recall Agent\r\n" +
"Please contact ZaldeRia Support on support@msgrecall.example\r\n";
    public const string STR_AUTOINIT_FAIL = 
"Problems were encountered on initializing ZaldeRia Message Recall with the current MS Exchange configuration. Message Recall will be initialized with a default set of settings.";
    public const string STR_AUTOINIT_OK = 
"ZaldeRia Message Recall was successfully intialized with the current MS Exchange configuration.";

    /// <summary>
    /// The DLL name is joined to the install path by InstallRcallAgent; the agent name is the
    /// identity for every transport-agent cmdlet, and Diagnose compares the factory
    /// case-insensitively.
    /// </summary>
    public const string RCALLAGENT_DLL     = "RCallAgent.dll";
    public const string RCALLAGENT_NAME    = "ZaldeRia Message Recall";
    public const string RCALLAGENT_FACTORY = "ZaldeRia.MsgRecall.Agents.MsgRAgentFactory";
    
    public const string STR_DIAG_CAPTION = "Diagnostics - ZaldeRia Message Recall";
    public const string STR_DIAG_NOAGENTS = 
"Unable to read the Exchange Agent configuration. This could be an access rights problem or the machine might be missing some required components. Check if you are able to run the MS Exchange Command Shell cmdlet:\r\n" +
"Get-TransportAgent\r\n" + 
"\r\n" + 
"If this succeeds try re-installing ZaldeRia Message Recall.\r\n" + 
"\r\n" + 
"For further assistance contact Support on support@msgrecall.example";
    public const string STR_DIAG_BROKEN = 
"Missing required ZaldeRia Message Recall components. Some of the ZaldeRia Message Recall components are not correctly installed. Please re-install.\r\n" + 
"\r\n" + 
"For further assistance contact Support on support@msgrecall.example";
    
    public const string STR_DIAG_PICKUP_ERR = 
"Unable to read the Transport Agent Pickup/Replay Directory path. This could be an access rights problem or the machine might be missing some required components. Check if you are able to run the MS Exchange Command Shell cmdlet:\r\n" +
"Get-TransportAgent\r\n" +
"\r\n" + 
"For further assistance contact Support on support@msgrecall.example";
    /// <summary>
    /// Composite format string with two slots, {0} under Pickup and {1} under Replay.
    /// </summary>
    public const string STR_DIAG_PICKUP_OK  = 
"Pickup/Replay directories successfully read.\r\n" +
" Pickup:\r\n" +
" {0}\r\n" +
"\r\n" + 
" Replay:\r\n" +
" {1}";

    public const string STR_DIAG_OWADIR_ERR = 
"Unable to read the OWA Virtual Directory path. This could be an access rights problem or the machine might be missing some required components. Check if you are able to run the MS Exchange Command Shell cmdlet:\r\n" +
"Get-OwaVirtualDirectory\r\n" +
"\r\n" +
"For further assistance contact Support on support@msgrecall.example";
    public const string STR_DIAG_OWADIR_OK  = 
"OWA Virtual Directory Path successfully read:\r\n" + 
" {0}";

    /// <summary>
    /// Config file name, placed under the config subfolder by AutoInitEx2007.
    /// </summary>
    public const string WDBCONFIG_FILE      = "wdbConfig.dat";
    /// <summary>
    /// Registry path under HKLM read by InitAdminEmail; an email type of 0 means no address is set,
    /// 2 also turns on the admin email flag, and the type is reset to 0 once applied.
    /// </summary>
    public const string PRODUCT_REGPATH     = "SOFTWARE\\ZaldeRia Software\\ZaldeRia Message Recall";
    public const string ADMIN_EMAIL_KEY     = "AdminEml";
    public const string ADMIN_EMAILTYPE_KEY = "AdminEmlTyp";

    /// <summary>
    /// Identifiers cast to WDBID: REC_CONFIG selects the config record, the P_ values are record
    /// properties, and K_REFRESHPENDING is set on the file object itself.
    /// </summary>
    public const int REC_CONFIG            = 1048580;
    public const int P_REC_ID              = 98307;
    public const int P_INITDONE            = 131272;
    public const int P_EMAIL_ADMIN         = 131289;
    public const int K_REFRESHPENDING      = 135185;
    public const int P_RCALL_ROOT_DIR      = 262348;
    public const int P_EMAIL_ADMIN_ADDRESS = 262362;
    public const int P_SERVICE_CREATE      = 393418;
    public const int P_LAST_REFRESH        = 393419;
  }
}
