/*
 * Shared constants for a message-recall component: mail header names, folder and file names,
 * registry key paths, admin-email setting codes, message class strings and a mutex name. Being
 * const, every value is copied into referencing assemblies at compile time, so changing one
 * requires rebuilding those callers.
 */
using System.Web.Services.Protocols;

namespace RCallTypes
{
    public class rcalldefs
    {
        public const string X_SENDER_HEADER = "X-Sender";
        public const string X_RECIP_HEADER = "X-Receiver";

        /// <summary>
        /// Ends with CRLF so it forms one complete header line.
        /// </summary>
        public const string X_FIXED_HEADERS = "X-CreatedBy: MSExchange12\r\n";

        /// <summary>
        /// Each folder name ends in a backslash, so appending a file name yields a path without
        /// adding a separator.
        /// </summary>
        public const string CFGDAT_MSGDB_DIR             = "msgtrack\\";
        public const string CFGDAT_PENDING_DIR           = "pending\\";
        public const string CFGDAT_JOBSDIR               = "jobs\\";
        public const string CFGDAT_CFGDIR                = "config\\";
        public const string CFGDAT_TEMPDIR               = "works\\";
        public const string CFGDAT_ARCHIVEDIR            = "archive\\";
        public const string CFGDAT_LOGDIR                = "logs\\";

        public const string CFGDAT_ARCNAME_PRFX          = "wdvarc_";
        public const string CFGDAT_LOGNAME_PRFX          = "wdvrpt_";
        public const string CFGDAT_RECALL_FPRFX          = "rcall_";
        public const string CFGDAT_JOB_FPRFX             = "job_";

        public const string CFGDAT_MAINCFG_FILE = "wdbConfig.dat";
        public const string CFGDAT_MSGDB_FNAME  = "msgtrack.sdf";
        public const string CFGDAT_LOGNAME_FNAME  = "wdvrpt_recalls.csv";

        public const string CFGDAT_REGKEY_BASE = @"SOFTWARE\ZaldeRia Software";
        public const string CFGDAT_REGKEY_MSGRECALL = @"SOFTWARE\ZaldeRia Software\ZaldeRia Message Recall";
        /// <summary>
        /// Same keys under Wow6432Node, where Windows stores 32-bit programs' keys on 64-bit
        /// systems.
        /// </summary>
        public const string CFGDAT_REGKEY_BASE_WOW = @"SOFTWARE\Wow6432Node\ZaldeRia Software";
        public const string CFGDAT_REGKEY_MSGRECALL_WOW = @"SOFTWARE\Wow6432Node\ZaldeRia Software\ZaldeRia Message Recall";

        public const string CFGDAT_REGVALUE_ADMINEML = "AdminEml";
        public const string CFGDAT_REGVALUE_ADMINEMLTYP = "AdminEmlTyp";

        /// <summary>
        /// Three distinct integer codes; keep them unique if adding more.
        /// </summary>
        public const int ADMINEML_TYP_NONE = 0;
        public const int ADMINEML_TYP_OFF = 1;
        public const int ADMINEML_TYP_ON = 2;

        public const string EXINI_SECTION       = "Exchange";
        public const string EXINI_PROP_OWAPATH  = "OwaPath";
        public const string IPM_RECALL_REQUEST    = "IPM.Outlook.Recall";
        public const string IPM_DALNORIX_RECALL   = "IPM.Note.ZaldeRia.Recall";

        /// <summary>
        /// Includes a trailing space before the original subject.
        /// </summary>
        public const string IPM_RECALL_SBJ_PRFX = "Recall: ";
        /// <summary>
        /// Composite format string: string.Format(IPM_RECALL_BDY, "Sender", "Report") gives Sender
        /// would like to recall the message, "Report".
        /// </summary>
        public const string IPM_RECALL_BDY      = "{0} would like to recall the message, \"{1}\".";

        /// <summary>
        /// Every process opening this exact name shares one named mutex.
        /// </summary>
        public const string MSGRCFG_MUTEX_NAME = "MSGRCFG-9646D29A-9EA4-40af-9DBB-5C653E81D092";
    }
}
