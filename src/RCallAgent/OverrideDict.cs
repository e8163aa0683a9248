/*
 * Extends the address dictionary with per-override settings: a name, a delay, a fallback flag and
 * a user type. InitOverride reads these from a rule record, taking each setting from the record
 * only when its use flag is set and from the caller's default otherwise. It then loads the
 * override's people list into the dictionary.
 */
using rcallwdbnet;

namespace ZaldeRia.MsgRecall.Agents
{
    class OverrideDict : MemAddrDict
    {
        private string m_sName = "";
        private int m_iDelay = 60;
        private bool m_bFallback = false;
        private WdbOverTypes m_userTyp = WdbOverTypes.WO_ALL_USERS;

        /// <summary>
        /// The settings are assigned before the address list loads, so they keep the record's
        /// values even when InitAddrList returns false. Property casts that do not match the stored
        /// types throw out of this method uncaught.
        /// </summary>
        public bool InitOverride(IWDBRec rec,               // Rule rec
                                 int iDefDelay,             // Default Delay
                                 bool bDefFallback)         // Default Fallback
        {

            m_sName = (string)rec.get_PropDat(WDBID.ID_UVR_DESC);

            // Example: if ID_UVR_USE_DELAY is false and iDefDelay is 30, Delay becomes 30 and the
            // record's own delay value is not read.
            if ((bool)rec.get_PropDat(WDBID.ID_UVR_USE_DELAY))
                m_iDelay = (int)rec.get_PropDat(WDBID.ID_UVR_DELAY);
            else
                m_iDelay = iDefDelay;

            if ((bool)rec.get_PropDat(WDBID.ID_UVR_USE_FALLBACK))
                m_bFallback = (bool)rec.get_PropDat(WDBID.ID_UVR_FALLBACK);
            else
                m_bFallback = bDefFallback;

            m_userTyp = (WdbOverTypes)(int)rec.get_PropDat(WDBID.ID_UVR_TYPE);

            return InitAddrList(rec, WDBID.ID_UVR_FLD_PEOPLE);
        }

        /// <summary>
        /// This hides the base Trace instead of overriding it, so a call through a MemAddrDict
        /// reference skips these settings lines. It logs nothing when no dictionary is open.
        /// </summary>
        public new bool Trace()
        {
            if (!IsInit())
                return false;

            AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Name:     " + m_sName);
            AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Delay:    " + m_iDelay);
            AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Fallback: " + m_bFallback);
            AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "OverType: " + m_userTyp);

            return base.Trace();
        }

        public string Name { get { return m_sName; } }
        public int Delay { get { return m_iDelay; } }
        public bool Fallback { get { return m_bFallback; } }
        public WdbOverTypes OverType { get { return m_userTyp; } }
    }
}
