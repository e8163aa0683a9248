using rcallwdbnet;

namespace RCall
{
    /// <summary>
    /// Ids of the configuration record's settings, read by the agent and written by the
    /// configuration program. The upper 16 bits of an id give its value type (see rcallwdbnet).
    /// </summary>
    public static class RCallIDs
    {
        public const WDBRecTypes Config_Rec         = WDBRecTypes.CONFIG;

        public const WDBID Delete_Time              = (WDBID)0x100E0;   // int, delay in seconds
        public const WDBID Overide_BoolRecall       = (WDBID)0x200E1;   // bool, deliver the recall request on fallback
        public const WDBID Overide_List             = (WDBID)0x900E2;   // record list of overrides
        public const WDBRecTypes Overide_Item       = WDBRecTypes.OVERRIDE;
        public const WDBID List_Addr                = WDBID.ID_UVR_DESC;

        public const WDBID Arch_Enable              = (WDBID)0x200F0;   // bool, archive recalled e-mails
        public const WDBID Arch_Dir                 = (WDBID)0x400F1;   // string
        public const WDBID Log_Enable               = (WDBID)0x200F2;   // bool, recall log
        public const WDBID Log_Dir                  = (WDBID)0x400F3;   // string
        public const WDBID Users_These              = (WDBID)0x200F4;   // bool, false = all users
        public const WDBID Users_List               = (WDBID)0x800F5;   // string list of processed users
        public const WDBID License_Key              = (WDBID)0x400F6;   // string
        public const WDBID Diag_Log                 = (WDBID)0x200F7;   // bool, agent's diagnostic log

        public const WDBID Email_Admin              = (WDBID)131289;    // bool, P_EMAIL_ADMIN
        public const WDBID Email_Admin_Address      = (WDBID)262362;    // string, P_EMAIL_ADMIN_ADDRESS
    }
}
