/*
 * Copies the product's registry key under HKLM to a fixed Wow6432Node path, and removes that copy
 * again. CopyKey creates the target, and when the source opens, RecurseCopyKey copies values and
 * then subkeys depth-first. UnInstallWOWReg deletes the copied tree, then the vendor key above it
 * if that key is empty. Every registry error is swallowed, so callers get no failure signal.
 */
using System;
using Microsoft.Win32;

namespace InstEx07
{
    static class WOW6432Registry
    {
        /// <summary>
        /// Returns true in every case, even on a missing source or an exception; the target is
        /// created even without a source, leaving it empty.
        /// </summary>
        private static bool CopyKey(RegistryKey parentKey,
        string sSourceKey, string sTargetKey)
        {
            RegistryKey destinationKey = null;
            RegistryKey sourceKey = null;

            try
            {
                //open the source and destination registry keys...
                destinationKey = parentKey.CreateSubKey(sTargetKey);
                // Opened read-only, which is enough to copy from; the result is null when the key
                // is missing.
                sourceKey = parentKey.OpenSubKey(sSourceKey);
                if (sourceKey != null && destinationKey != null)
                {
                    //copy it all using the recursive method...
                    RecurseCopyKey(sourceKey, destinationKey);
                }
            }
            // why is there an empty catch block? To prevent exceptions bubbling up.
            // "if it can't copy the key, it can't copy the key"
            catch
            {
            }
            finally
            {
                if (sourceKey != null)
                {
                    sourceKey.Close();
                }

                if (destinationKey != null)
                {
                    destinationKey.Close();
                }
            }

            //success!
            return true;
        }

        private static void RecurseCopyKey(RegistryKey sourceKey,
            RegistryKey destinationKey)
        {
            //copy the values starting at the root
            if (sourceKey.ValueCount > 0)
            {
                // Each value keeps its kind and unexpanded text, so "%ProgramFiles%\x" stays a
                // reference instead of becoming a fixed path. Same-named target values are
                // overwritten; values found only in the target are kept.
                foreach (String sName in sourceKey.GetValueNames())
                {
                    //get the value and type...
                    Object objValue =
                        sourceKey.GetValue(sName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                    Microsoft.Win32.RegistryValueKind type =
                        sourceKey.GetValueKind(sName);

                    //copy it over...
                    destinationKey.SetValue(sName, objValue, type);
                }//foreach

            }//if

            //copy the subkeys
            if (sourceKey.SubKeyCount > 0)
            {
                foreach (String sName in
                    sourceKey.GetSubKeyNames())
                {
                    //open the subkey...
                    RegistryKey sourceSubkey =
                        sourceKey.OpenSubKey(sName);
                    // CreateSubKey opens the subkey if it already exists, so repeated installs
                    // merge into the copy rather than replacing it.
                    RegistryKey destSubkey =
                        destinationKey.CreateSubKey(sName);
                    if (sourceSubkey != null && destSubkey != null)
                    {
                        //recurse deeper to get all subsequent values and keys
                        RecurseCopyKey(sourceSubkey, destSubkey);
                    }

                    // Each subkey pair is closed after its recursion, so open handles stay limited
                    // to the current branch depth.
                    if (sourceSubkey != null)
                    {
                        sourceSubkey.Close();
                    }

                    if (destSubkey != null)
                    {
                        destSubkey.Close();
                    }

                }//foreach

            }//if

        }//RecurseCopyKey

        /// <summary>
        /// Deletes sKey only when it holds no values and no subkeys, closing its handle first. A
        /// missing key ends in the empty catch without deleting anything.
        /// </summary>
        private static void DeleteEmptyKey(RegistryKey parentKey, string sKey)
        {
            RegistryKey destinationKey = null;

            try
            {
                destinationKey = parentKey.OpenSubKey(sKey);
                if (destinationKey.ValueCount == 0 &&
                    destinationKey.SubKeyCount == 0)
                {
                    destinationKey.Close();
                    destinationKey = null;
                    parentKey.DeleteSubKey(sKey, false);
                }
            }
            catch
            {
            }
            finally
            {
                if (destinationKey != null)
                {
                    destinationKey.Close();
                }
            }
        }

        public static void InstallWOWReg()
        {
            CopyKey(Microsoft.Win32.Registry.LocalMachine,
                CNST.PRODUCT_REGPATH,
                @"SOFTWARE\Wow6432Node\ZaldeRia Software\ZaldeRia Message Recall");
        }

        public static void UnInstallWOWReg()
        {
            try
            {
                // DeleteSubKeyTree throws when the copied key is absent, and the catch then skips
                // the parent cleanup as well.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(
                    @"SOFTWARE\Wow6432Node\ZaldeRia Software\ZaldeRia Message Recall");
                DeleteEmptyKey(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Wow6432Node\ZaldeRia Software");
            }
            catch
            {
            }
        }
    }
}
