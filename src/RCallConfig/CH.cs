using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using RCall;
using RCallTypes;
using rcallwdbnet;

namespace RCallConfig
{
    /// <summary>
    /// Configuration helper shared by the window and its pages: the store "config\wdbConfig.dat"
    /// beside the program, its configuration record, and the change notice.
    /// </summary>
    static class CH
    {
        /// <summary>
        /// The attendant service's process name.
        /// </summary>
        private const string ATTENDANT_PROCESS = "RCallAttendant";

        public delegate void CfgModified();
        public static event CfgModified CfgChange;

        public static bool IsInit;
        public static WDBFile64 WDB;
        public static IWDBRec CfgProps;

        public static void InitializeDB()
        {
            string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" +
                           rcalldefs.CFGDAT_CFGDIR + rcalldefs.CFGDAT_MAINCFG_FILE;

            IsInit = false;
            try
            {
                WDB = new WDBFile64Class();
                WDB.Initialize(sPath, WDBInitFlags.WRITABLE | WDBInitFlags.CREATE | WDBInitFlags.idfSharedWrite);
                IsInit = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(SR.FAILED_OPEN_DB + "\r\n\r\n" + e.Message, SR.APP_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Reads the configuration record; a store without one gets one with the defaults.
        /// </summary>
        public static void CfgDBCheck()
        {
            if (!IsInit) return;

            CfgProps = new WDBRec64Class();
            try
            {
                WDB.ReadFirst(CfgProps, (WDBID)RCallIDs.Config_Rec, 0);
            }
            catch (COMException)
            {
                CfgProps.SetType(RCallIDs.Config_Rec);
                CfgProps.set_PropDat(RCallIDs.Delete_Time, 60);
                WDB.Append(CfgProps);
                WDB.Commit(true);
            }
        }

        public static void DoModified()
        {
            if (CfgChange != null)
                CfgChange();
        }

        /// <summary>
        /// 1 when the attendant service runs; otherwise 0 with the reason in buf.
        /// </summary>
        public static int AttendantStarted(StringBuilder buf, int iSize)
        {
            buf.Length = 0;
            if (Process.GetProcessesByName(ATTENDANT_PROCESS).Length > 0)
                return 1;

            buf.Append(SR.ATTENDANT_NOT_STARTED);
            return 0;
        }

        /// <summary>
        /// Hands the stored license key on to the license module: 0 for a valid license, else
        /// its code with the reason in buf.
        /// </summary>
        public static uint LicenseChecks(IWDB wdb, StringBuilder buf, int iSize)
        {
            buf.Length = 0;
            return RCallLicense.LicenseModule.CheckLicense((string)CfgProps.get_PropDat(RCallIDs.License_Key), buf, iSize);
        }
    }
}
