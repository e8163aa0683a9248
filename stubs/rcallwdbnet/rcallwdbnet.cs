// Stand-in for the vendor's record store "rcallwdbnet" (a COM interop library). It keeps typed
// records in memory and writes them to a plain text file. A property id carries its value type
// in its upper 16 bits: 1 int, 2 bool, 4 string, 6 decimal (FILETIME), 8 string list, 9 record
// list, 0x10 a record type. Append, Delete and DeleteAll change the store in memory; Commit
// writes the file, and so does Close when something is left unwritten.
namespace rcallwdbnet
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    public enum WDBID
    {
        P_REC_ID = 0x18003,

        ID_UVR_DESC = 0x400E4,
        ID_UVR_USE_DELAY = 0x200E5,
        ID_UVR_DELAY = 0x100E6,
        ID_UVR_USE_FALLBACK = 0x200E7,
        ID_UVR_FALLBACK = 0x200E8,
        ID_UVR_TYPE = 0x100E9,
        ID_UVR_FLD_PEOPLE = 0x800EA,

        OVERRIDE_NAME = ID_UVR_DESC,
        OVERRIDE_ENABLEDELAY = ID_UVR_USE_DELAY,
        OVERRIDE_DELAYSECS = ID_UVR_DELAY,
        OVERRIDE_ENABLEFALLBACK = ID_UVR_USE_FALLBACK,
        OVERRIDE_DELIVER_ON_FALLBACK = ID_UVR_FALLBACK,
        OVERRIDE_OVTYPE = ID_UVR_TYPE,
        OVERRIDE_USER_LIST = ID_UVR_FLD_PEOPLE,
    }

    /// <summary>
    /// Ids of the job description record.
    /// </summary>
    public static class WDBIDMY
    {
        public const WDBID JOB_TYPESUB = (WDBID)0x10100;
        public const WDBID JOB_TYPEACT = (WDBID)0x10101;
        public const WDBID JOB_TIMECREAT = (WDBID)0x60102;
        public const WDBID JOB_NOTIFYTYP = (WDBID)0x10103;
        public const WDBID JOB_RECALL_PATH = (WDBID)0x40104;
        public const WDBID JOB_RECALL_ARCH = (WDBID)0x40105;
        public const WDBID JOB_RECALL_ARCHDIR = (WDBID)0x40106;
        public const WDBID JOB_RECALL_LOGLINE = (WDBID)0x40107;
        public const WDBID JOB_RECALL_LOGPATH = (WDBID)0x40108;
    }

    public enum WDBRecTypes
    {
        CONFIG = 0x100004,
        JOBDESCR = 0x100005,
        OVERRIDE = 0x1000E3,
    }

    [Flags]
    public enum WDBInitFlags
    {
        WRITABLE = 0x01,
        CREATE = 0x02,
        BINARY = 0x04,
        idfSharedWrite = 0x10,
        idfWaitWrite = 0x20,
        idfEnableGarbageCollection = 0x40,
    }

    public enum WdbOverTypes
    {
        WO_ALL_USERS = 0,
        WOV_BYSENDER = 1,
        WOV_ALLRECIPMATCH = 2,
        WOV_BYRECIPIENT = 3,
    }

    public enum WDBJobTypes
    {
        JOB_RECALL = 1,
    }

    public enum WDBRNotifTypes
    {
        NOTIF_NONE = 0,
        NOTIF_SUCCESS = 1,
        NOTIF_FAILED = 2,
    }

    public interface IWDBCollection : IEnumerable
    {
        int Count { get; }
        void Add(string sItem);
        void Remove(int iIndex);
    }

    public interface IWDBRec
    {
        void SetType(WDBRecTypes type);
        object get_PropDat(WDBID id);
        void set_PropDat(WDBID id, object value);
    }

    public interface IWDBRecList
    {
        int GetCount(WDBID id);
        object GetItem(WDBID id, int iIndex);
        void Remove(WDBID id, int iIndex);
        void AddNew(WDBID id, IWDBRec rec);
    }

    public interface IWDB
    {
        void Initialize(object path, WDBInitFlags flags);
        void ReadFirst(IWDBRec rec, WDBID type, int iFlags);
        void Append(IWDBRec rec);
        void Delete(uint id);
        void DeleteAll();
        void Commit(bool bFlush);
        void Close();
        object get_PropDat(WDBID id);
        void set_PropDat(WDBID id, object value);
    }

    internal class WDBCollection : List<string>, IWDBCollection
    {
        void IWDBCollection.Remove(int iIndex) { RemoveAt(iIndex); }
    }

    internal class WDBRecCollection : List<IWDBRec>
    {
    }

    /// <summary>
    /// Typed property bag shared by records and the file header.
    /// </summary>
    public class WDBProps
    {
        internal const int TYP_INT = 1, TYP_BOOL = 2, TYP_STRING = 4, TYP_DECIMAL = 6, TYP_STRLIST = 8, TYP_RECLIST = 9;

        internal SortedDictionary<int, object> m_props = new SortedDictionary<int, object>();

        internal static int TypeOf(int id) { return id >> 16; }

        public object get_PropDat(WDBID id)
        {
            object val;
            if (m_props.TryGetValue((int)id, out val))
                return val;

            switch (TypeOf((int)id))
            {
                case TYP_INT: return 0;
                case TYP_BOOL: return false;
                case TYP_STRING: return "";
                case TYP_DECIMAL: return 0m;
                // An empty list is stored, so what is added to it stays.
                case TYP_STRLIST: return (m_props[(int)id] = new WDBCollection());
                case TYP_RECLIST: return (m_props[(int)id] = new WDBRecCollection());
            }
            return null;
        }

        public void set_PropDat(WDBID id, object value)
        {
            switch (TypeOf((int)id))
            {
                case TYP_INT: value = Convert.ToInt32(value); break;
                case TYP_BOOL: value = Convert.ToBoolean(value); break;
                case TYP_STRING: value = Convert.ToString(value); break;
                case TYP_DECIMAL: value = Convert.ToDecimal(value); break;
            }
            m_props[(int)id] = value;
        }
    }

    public class WDBRec64 : WDBProps, IWDBRec, IWDBRecList
    {
        internal int m_iType;

        public void SetType(WDBRecTypes type) { m_iType = (int)type; }

        private WDBRecCollection List(WDBID id) { return (WDBRecCollection)get_PropDat(id); }

        public int GetCount(WDBID id) { return List(id).Count; }

        public object GetItem(WDBID id, int iIndex) { return List(id)[iIndex]; }

        public void Remove(WDBID id, int iIndex) { List(id).RemoveAt(iIndex); }

        public void AddNew(WDBID id, IWDBRec rec) { List(id).Add(rec); }

        /// <summary>
        /// Copies type and properties into rec, lists included.
        /// </summary>
        internal void CopyTo(WDBRec64 rec)
        {
            rec.m_iType = m_iType;
            rec.m_props.Clear();
            foreach (KeyValuePair<int, object> p in m_props)
            {
                object val = p.Value;
                if (val is WDBCollection)
                {
                    WDBCollection lst = new WDBCollection();
                    lst.AddRange((WDBCollection)val);
                    val = lst;
                }
                else if (val is WDBRecCollection)
                {
                    WDBRecCollection lst = new WDBRecCollection();
                    foreach (WDBRec64 sub in (WDBRecCollection)val)
                    {
                        WDBRec64 copy = new WDBRec64();
                        sub.CopyTo(copy);
                        lst.Add(copy);
                    }
                    val = lst;
                }
                rec.m_props[p.Key] = val;
            }
        }
    }

    public class WDBRec64Class : WDBRec64
    {
    }

    public class WDBFile64 : WDBProps, IWDB
    {
        internal const int ERR_FILE_NOT_FOUND = unchecked((int)0x80070002);
        internal const int ERR_NOT_FOUND = unchecked((int)0x80070490);

        private string m_sPath;
        private bool m_bDirty;
        private int m_iLastId;
        private List<WDBRec64> m_recs = new List<WDBRec64>();

        public void Initialize(object path, WDBInitFlags flags)
        {
            m_sPath = (string)path;
            m_recs.Clear();
            m_props.Clear();
            m_iLastId = 0;
            m_bDirty = false;

            if (!File.Exists(m_sPath))
            {
                if ((flags & WDBInitFlags.CREATE) == 0)
                    throw new COMException("Store file not found: " + m_sPath, ERR_FILE_NOT_FOUND);
                m_bDirty = true;
                return;
            }

            Stack<WDBProps> stack = new Stack<WDBProps>();
            stack.Push(this);
            foreach (string sLine in File.ReadAllLines(m_sPath))
            {
                string[] parts = sLine.Split(new char[] { ' ' }, 3);
                switch (parts[0])
                {
                    case "LASTID":
                        m_iLastId = int.Parse(parts[1]);
                        break;
                    case "REC":
                        WDBRec64 rec = new WDBRec64();
                        rec.m_iType = int.Parse(parts[1]);
                        if (stack.Count == 1)
                            m_recs.Add(rec);
                        else
                            ((WDBRec64)stack.Peek()).AddNew((WDBID)int.Parse(parts[2]), rec);
                        stack.Push(rec);
                        break;
                    case "END":
                        stack.Pop();
                        break;
                    case "P":
                        ReadValue(stack.Peek(), int.Parse(parts[1]), parts.Length > 2 ? Regex.Unescape(parts[2]) : "");
                        break;
                }
            }
        }

        private static void ReadValue(WDBProps props, int id, string sVal)
        {
            switch (TypeOf(id))
            {
                case TYP_STRLIST: ((WDBCollection)props.get_PropDat((WDBID)id)).Add(sVal); break;
                case TYP_RECLIST: props.get_PropDat((WDBID)id); break;
                case TYP_INT: props.set_PropDat((WDBID)id, int.Parse(sVal)); break;
                case TYP_BOOL: props.set_PropDat((WDBID)id, bool.Parse(sVal)); break;
                case TYP_DECIMAL: props.set_PropDat((WDBID)id, decimal.Parse(sVal, CultureInfo.InvariantCulture)); break;
                default: props.set_PropDat((WDBID)id, sVal); break;
            }
        }

        public void ReadFirst(IWDBRec rec, WDBID type, int iFlags)
        {
            foreach (WDBRec64 r in m_recs)
            {
                if (r.m_iType == (int)type)
                {
                    r.CopyTo((WDBRec64)rec);
                    return;
                }
            }
            throw new COMException("Record not found", ERR_NOT_FOUND);
        }

        /// <summary>
        /// The record gets a fresh P_REC_ID and is kept as it is, not copied.
        /// </summary>
        public void Append(IWDBRec rec)
        {
            rec.set_PropDat(WDBID.P_REC_ID, ++m_iLastId);
            m_recs.Add((WDBRec64)rec);
            m_bDirty = true;
        }

        public void Delete(uint id)
        {
            m_recs.RemoveAll(r => (int)r.get_PropDat(WDBID.P_REC_ID) == (int)id);
            m_bDirty = true;
        }

        public void DeleteAll()
        {
            m_recs.Clear();
            m_bDirty = true;
        }

        public new void set_PropDat(WDBID id, object value)
        {
            base.set_PropDat(id, value);
            m_bDirty = true;
        }

        public void Commit(bool bFlush)
        {
            using (StreamWriter sw = new StreamWriter(m_sPath, false))
            {
                sw.WriteLine("LASTID " + m_iLastId);
                WriteProps(sw, this);
                foreach (WDBRec64 rec in m_recs)
                    WriteRec(sw, rec, 0);
            }
            m_bDirty = false;
        }

        public void Close()
        {
            if (m_bDirty && m_sPath != null)
                Commit(true);
            m_sPath = null;
        }

        private static void WriteRec(StreamWriter sw, WDBRec64 rec, int iListId)
        {
            sw.WriteLine("REC " + rec.m_iType + " " + iListId);
            WriteProps(sw, rec);
            sw.WriteLine("END");
        }

        private static void WriteProps(StreamWriter sw, WDBProps props)
        {
            foreach (KeyValuePair<int, object> p in props.m_props)
            {
                if (p.Value is WDBRecCollection)
                {
                    // The list's id line keeps an emptied list empty after a reload.
                    sw.WriteLine("P " + p.Key);
                    foreach (WDBRec64 sub in (WDBRecCollection)p.Value)
                        WriteRec(sw, sub, p.Key);
                }
                else if (p.Value is WDBCollection)
                {
                    foreach (string s in (WDBCollection)p.Value)
                        sw.WriteLine("P " + p.Key + " " + Regex.Escape(s));
                }
                else
                {
                    sw.WriteLine("P " + p.Key + " " + Regex.Escape(Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
                }
            }
        }
    }

    public class WDBFile64Class : WDBFile64
    {
    }
}
