using Microsoft.Win32;

using System;
using System.IO;
using System.Text;
using Tvsu.Util.Log;
using System.Security.Principal;

using Tvsu.Method;
using Tvsu.Gur;

namespace Tvsu.Environment {
    /// <summary>
    /// Class that wraps the GUR functions to operate on the registry value.
    /// </summary>
    public class Settings {

        private static TvsuLogger logger = TvsuLogger.Instance;
        private static String val = "";

        /// <summary>
        /// get the secure registry .reg file path
        /// </summary>
        public static String RegFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"sessionSE\su.reg");

        /// <summary>
        /// get the user settings registry .reg file path
        /// </summary>
        private static String UserSettingsRegFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"usersettings.reg");
        protected string path;
        public Settings()
        {
            path = "";
        }

        /// <summary>
        /// Constructor: string for filepath may be different for different
        /// instances
        /// </summary>
        /// <param name="filepath"></param>
        public Settings(string filepath)
        {
            path = filepath;
        }



        /// <summary>
        /// Get the appropriate RegistryKey value based on the root string
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public static RegistryKey getRegistryKey(String root)
        {
            RegistryKey rk = null;

            switch (root)
            {
                case "HKEY_CLASSES_ROOT":
                    rk = Registry.ClassesRoot;
                    break;
                case "HKEY_CURRENT_USER":
                    rk = Registry.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                    rk = Registry.LocalMachine;
                    break;
                case "HKEY_USERS":
                    rk = Registry.Users;
                    break;
                case "HKEY_CURRENT_CONFIG":
                    rk = Registry.CurrentConfig;
                    break;
            }

            return rk;
        }

      
        /// <summary>
        /// get the regisry key string value
        /// </summary>
        /// <param name="root">the root of the registry</param>
        /// <param name="key">the subkey of the registry</param>
        /// <param name="field">the field of the registry</param>
        /// <returns>return a SZ(string) registry value</returns>
        public static String getRegistryValueSZ(String root, String key, String field)
        {
            // Reset to null on every call because the field is shared by all callers; a lookup
            // that finds nothing returns null rather than the previous result.
            val = null;
            bool success = false;

            try
            {
                // Redirection stays off for the first attempt, so with RegSwitch set the read sees
                // the native registry view before the redirected one is tried.
                Wow64.DisableRedirection();

                if (EnvironmentManager.RegSwitch)
                {
                    // When RegSwitch is false this is skipped, success stays false and the lookup
                    // goes straight to the redirected view below.
                    success = Wow64RegistryKey.OpenRegKey(root, key, field);
                }

                if (success)
                {
                    // Redirection is switched back on only after the query, so the native-view
                    // read happens entirely with it off.
                    byte[] bytevalue = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.STRING);
                    Wow64.EnableRedirection();
                    if (bytevalue != null)
                    {
                        // Registry strings end in one or more NUL characters; trimming them keeps
                        // them out of comparisons, e.g. "abc\0" becomes "abc".
                        val = System.Text.Encoding.Default.GetString(bytevalue).TrimEnd(new char[] { '\0' });
                        MatchingTable.GetLevel(root, key, field);
                    }
                    else
                    {
                        success = false;
                    }
                }
                else
                {
                    // Switched back on before the second attempt, so this read goes through the
                    // redirected view.
                    Wow64.EnableRedirection();
                    success = Wow64RegistryKey.OpenRegKey(root, key, field);

                    if (success)
                    {
                        byte[] bytevalue = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.STRING);
                        if (bytevalue != null)
                        {
                            val = System.Text.Encoding.Default.GetString(bytevalue).TrimEnd(new char[] { '\0' });
                            MatchingTable.GetLevel(root, key, field);
                        }
                        else
                        {
                            success = false;
                        }
                    }
                }

                // Only preference keys under HKLM treat a missing value as an error; every other
                // missing string returns null to the caller.
                if (!success && root == "HKEY_LOCAL_MACHINE" && key.StartsWith(@"Software\Evritra\System Update\Preferences"))
                {
                    throw new Exception("Key not found");
                }
            }
            catch (Exception ex)
            {
                logger.Fine("getRegistryValueSZ exception occured: " + ex.Message);
                // Rethrowing the caught object resets its stack trace to this method; the message
                // has already been logged at Fine level.
                throw ex;
            }

            return val;
        }

        /// <summary>
        /// Shared static result, reset on every call; when the value exists but the query returns
        /// null, null is returned.
        /// </summary>
        private static String[] multiStringVal;
        /// <summary>
        /// get the regisry key string value
        /// </summary>
        /// <param name="root">the root of the registry</param>
        /// <param name="key">the subkey of the registry</param>
        /// <param name="field">the field of the registry</param>
        /// <returns>return a SZM registry value</returns>
        public static String[] getRegistryValueSZM(String root, String key, String field)
        {
            multiStringVal = null;
            bool success = false;

            try
            {
                Wow64.DisableRedirection();

                if (EnvironmentManager.RegSwitch)
                {
                    success = Wow64RegistryKey.OpenRegKey(root, key, field);
                }

                if (success)
                {
                    byte[] bytevalue = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.STRINGARRAY);
                    Wow64.EnableRedirection();
                    if (bytevalue != null)
                    {
                        val = System.Text.Encoding.Default.GetString(bytevalue);
                        // A multi-string is NUL-separated and ends in a double NUL; trimming first
                        // stops empty trailing entries, e.g. "a\0b\0\0" gives ["a","b"].
                        multiStringVal = val.TrimEnd(new char[] { '\0' }).Split(new char[] { '\0' });
                    }
                }
                else
                {
                    Wow64.EnableRedirection();
                    success = Wow64RegistryKey.OpenRegKey(root, key, field);

                    if (success)
                    {
                        byte[] bytevalue = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.STRINGARRAY);
                        if (bytevalue != null)
                        {
                            val = System.Text.Encoding.Default.GetString(bytevalue);
                            multiStringVal = val.TrimEnd(new char[] { '\0' }).Split(new char[] { '\0' });
                        }
                    }
                }

                // Unlike the string reader, a missing multi-string value throws for any root and
                // key.
                if (!success)
                {
                    throw new Exception("Field doesn't exist");
                }
            }
            catch (Exception err)
            {
                logger.Fine("getRegistryValueSZM exception occured: " + err.Message);
                throw err;
            }

            return multiStringVal;
        }

        /// <summary>
        /// get the regisry key INT values
        /// </summary>
        /// <param name="root">the root of the registry</param>
        /// <param name="key">the subkey of the registry</param>
        /// <param name="field">the field of the registry</param>
        /// <returns>return a DWORD registry value</returns>
        public static int getRegistryValueDWord(String root, String key, String field)
        {
            int val = 0;
            bool success = false;

            try
            {
                Wow64.DisableRedirection();

                if (EnvironmentManager.RegSwitch)
                {
                    success = Wow64RegistryKey.OpenRegKey(root, key, field);
                }

                if (success)
                {
                    try
                    {
                        // A null or short byte array makes ToInt32 throw, and that is reported as
                        // a conversion failure instead of returning 0.
                        val = BitConverter.ToInt32(Wow64RegistryKey.QueryRegValue(root, key, field, RegType.INT32), 0);
                        Wow64.EnableRedirection();
                    }
                    catch (Exception)
                    {
                        Wow64.EnableRedirection();
                        throw new Exception(" The convert is not exist");
                    }
                }
                else
                {
                    Wow64.EnableRedirection();
                    success = Wow64RegistryKey.OpenRegKey(root, key, field);

                    if (success)
                    {
                        try
                        {
                            val = BitConverter.ToInt32(Wow64RegistryKey.QueryRegValue(root, key, field, RegType.INT32), 0);
                        }
                        catch (Exception)
                        {
                            throw new Exception(" The convert is not exist");
                        }
                    }
                }

                if (!success)
                {
                    throw new Exception("Key doesn't exist");
                }
            }
            catch (Exception err)
            {
                logger.Fine("getRegistryValueDWord exception occured: " + err.Message);
                throw err;
            }

            return val;
        }


        /// <summary>
        /// set the int registry value
        /// </summary>
        /// <param name="root">the root of the registry</param>
        /// <param name="key">the subkey of the registry</param>
        /// <param name="field">the field of the registry</param>
        /// <param name="val">the vlaue of the registry</param>
        public static void setRegistryValueDWord(String root, String key, String field, int val)
        {
            // Writes go through the managed RegistryKey API with no redirection switch, so they
            // use the registry view of the running process.
            RegistryKey rk = getRegistryKey(root);

            if (rk != null)
            {
                // The first OpenSubKey only tests whether the key exists; the write itself needs
                // the writable handle that follows.
                RegistryKey subkey = rk.OpenSubKey(key);
                if (subkey != null)
                {
                    subkey.Close();
                    subkey = rk.OpenSubKey(key, true);
                }
                else
                {
                    subkey = rk.CreateSubKey(key);
                }
                subkey.SetValue(field, val);
                subkey.Close();
                // An unknown root name returns null from getRegistryKey, and the write is then
                // silently skipped.
                rk.Close();
            }
        }

        /// <summary>
        /// get the binary registy values
        /// </summary>
        /// <param name="root">the root of the registry</param>
        /// <param name="key">the subkey of the registry</param>
        /// <param name="field">the field of the registry</param>
        /// <returns>return a Binary registry value</returns>
        public static byte[] getRegistryValueBinary(String root, String key, String field)
        {
            byte[] val = null;
            bool success = false;

            try
            {
                Wow64.DisableRedirection();

                if (EnvironmentManager.RegSwitch)
                {
                    success = Wow64RegistryKey.OpenRegKey(root, key, field);
                }

                if (success)
                {
                    val = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.BYTEARRAY);
                    Wow64.EnableRedirection();
                }
                else
                {
                    Wow64.EnableRedirection();
                    success = Wow64RegistryKey.OpenRegKey(root, key, field);

                    if (success)
                    {
                        val = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.BYTEARRAY);
                    }
                }

                if (!success)
                {
                    throw new Exception("Field doesn't exist");
                }
            }
            catch (Exception err)
            {
                logger.Fine("getRegistryValueBinary exception occured: " + err.Message);
                throw err;
            }

            return val;
        }


        /// <summary>
        /// set the binary registry value
        /// </summary>
        /// <param name="root">the root of the registry</param>
        /// <param name="key">the subkey of the registry</param>
        /// <param name="field">the field of the registry</param>
        /// <param name="val">the vlaue of the registry</param>
        public static void setRegistryValueBinary(String root, String key, String field, byte[] val)
        {
            RegistryKey rk = getRegistryKey(root);

            if (rk != null)
            {
                RegistryKey subkey = rk.OpenSubKey(key);
                if (subkey != null)
                {
                    // A null value is stored as a single zero byte, so the field always exists
                    // after the call.
                    if (val == null)//set default as "0"
                    {
                        val = new byte[1];
                        val[0] = 0;
                    }

                    RegistryKey writableSubkey = rk.OpenSubKey(key, true);
                    if (writableSubkey != null)
                    {
                        writableSubkey.SetValue(field, val);
                        writableSubkey.Close();
                    }
                    subkey.Close();
                }
                else
                {
                    rk.CreateSubKey(key).Close();
                    if (val == null)//set default as "0"
                    {
                        val = new byte[1];
                        val[0] = 0;
                    }

                    RegistryKey writableSubkey = rk.OpenSubKey(key, true);
                    if (writableSubkey != null)
                    {
                        writableSubkey.SetValue(field, val);
                        writableSubkey.Close();
                    }
                }
                rk.Close();
            }
        }
    }
}
