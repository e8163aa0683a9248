/*
 * Wraps a native in-memory address dictionary that is reached through a handle from
 * MemAddrDict.dll. InitAddrList closes any existing handle, opens a new one, and loads every
 * address from a list property of an IWDBRec. Find and Trace then query that handle. The handle is
 * the only state: IsInit tests it, Close releases it and zeroes it, and the finaliser calls Close.
 * Each native call is treated as successful only when it returns 0.
 */
using System;
using System.Runtime.InteropServices;
using rcallwdbnet;
using DWORD = System.UInt32;

namespace ZaldeRia.MsgRecall.Agents
{
    class MemAddrDict
    {
        #region Dll Imports
        /// <summary>
        /// All native entry points return a status DWORD. The wrappers below treat 0 as success and
        /// anything else as failure. Strings are passed as BSTRs.
        /// </summary>
        [DllImport("MemAddrDict.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern DWORD MemDictInit([In()] [MarshalAs(UnmanagedType.BStr)] string bstrHeader,
                                     out IntPtr lphMemDict);

        [DllImport("MemAddrDict.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern DWORD MemDictClose(IntPtr hMemDict);

        [DllImport("MemAddrDict.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern DWORD MemDictAdd(IntPtr hMemDict,
                                   [In()] [MarshalAs(UnmanagedType.BStr)] string bstrAddr);

        [DllImport("MemAddrDict.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern DWORD MemDictFind(IntPtr hMemDict,
                                    [In()] [MarshalAs(UnmanagedType.BStr)] string bstrAddr,
                                     out DWORD uFound);

        [DllImport("MemAddrDict.dll", ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern DWORD MemDictTrace(IntPtr hMemDict);
        #endregion

        /// <summary>
        /// IntPtr.Zero means there is no open dictionary. Every wrapper checks this before making a
        /// native call.
        /// </summary>
        private IntPtr m_hMemDict = IntPtr.Zero;

        public MemAddrDict()
        {

        }

        /// <summary>
        /// Releases the native dictionary if Close was not called explicitly. Calling Close first
        /// is harmless, because Close zeroes the handle.
        /// </summary>
        ~MemAddrDict()
        {
            Close();
        }

        /// <summary>
        /// Zeroes the handle even when no native close was needed, so a repeated Close does
        /// nothing.
        /// </summary>
        public void Close()
        {
            if (IsInit())
                MemDictClose(m_hMemDict);

            m_hMemDict = IntPtr.Zero;
        }

        public bool IsInit()
        {
            return (m_hMemDict != IntPtr.Zero);
        }

        /// <summary>
        /// Rebuilds the dictionary from the address collection stored under listId on rec. If an
        /// Add fails partway, the handle stays open with the addresses added so far, and IsInit
        /// still reports true.
        /// </summary>
        public bool InitAddrList(IWDBRec rec,       // Rule or override to get list from
                                 WDBID listId)      // Addresss list to use
        {
            bool bRes = false;

            try
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Begin MemAddrDict::InitAddrList()");

                Close();

                if (!InitDict())
                    throw new Exception("FAILED: Unable to Initialize Address Dict.");

                // The property is cast directly to IWDBCollection. A different type throws and is
                // caught below, giving false.
                IWDBCollection addrs = (IWDBCollection)rec.get_PropDat(listId);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Total Users: " + addrs.Count);

                // Each element is cast to string by the foreach.
                foreach (string sAddr in addrs)
                {
                    AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, sAddr);
                    if (!Add(sAddr))
                        throw new Exception("FAILED: Adding Address to Dict.");
                }

                bRes = true;
            }
            catch (COMException e)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "COM EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + e.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + e.Source);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Err Code: " + e.ErrorCode.ToString());
            }
            catch (Exception e)
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "EXCEPTION!!");
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Message:  " + e.Message);
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_ERROR, "  Source:   " + e.Source);
            }
            finally
            {
                AH.m_log.LogMessage(ZaldeRia.Diagnostics.LogType.DT_DEBUG, "Ready MemAddrDict::InitAddrList() = " + bRes);
            }

            return bRes;
        }

        private bool InitDict()
        {
            if (IsInit())
                Close();

            // On a non-zero result the handle is forced back to zero, so IsInit does not report a
            // dictionary that failed to open.
            bool bRes = (MemDictInit("Addresses", out m_hMemDict) == 0);
            if (!bRes)
                m_hMemDict = IntPtr.Zero;

            return bRes;
        }

        private bool Add(string sAddr)
        {
            if (!IsInit())
                return false;

            return (MemDictAdd(m_hMemDict, sAddr) == 0);
        }

        /// <summary>
        /// The return value says whether the lookup ran. bFound says whether the address is
        /// present. If the dictionary is not open or the native call fails, both are false.
        /// </summary>
        public bool Find(string sAddr,             // Address to find
                         out bool bFound)          // Address found?
        {
            DWORD uFound = 0;
            // Short-circuit evaluation means MemDictFind is never called with a zero handle.
            bool bRes = (IsInit() && MemDictFind(m_hMemDict, sAddr, out uFound) == 0);

            bFound = (bRes && uFound != 0);

            return bRes;
        }

        /// <summary>
        /// Returns false without a native call when no dictionary is open.
        /// </summary>
        public bool Trace()
        {
            if (!IsInit())
                return false;

            return (MemDictTrace(m_hMemDict) == 0);
        }
    }
}
