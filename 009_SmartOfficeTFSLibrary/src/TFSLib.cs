/*
 * Checks the local machine's registry for two configured sets of subkey and value-name pairs, and
 * checks whether a list of assemblies can be loaded. Subclasses supply the pair lists and the
 * assembly names through the virtual properties, and these must be set before any check runs, or
 * the loops meet a null list. Each registry check walks its list in order and stops at the first
 * pair whose subkey and value both exist. It hands back that value's text and returns true. Failed
 * pairs are logged and skipped.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public class TFSLib
    {
        protected Version _tFSObjectModelVersion;
        /// <summary>
        /// Each pair is a subkey path under HKEY_LOCAL_MACHINE (Key) and the name of a value inside
        /// it (Value).
        /// </summary>
        protected virtual List<KeyValuePair<string, string>> VSRegisteryKeys { get; set; }
        protected virtual List<KeyValuePair<string, string>> OMRegisteryKeys { get; set; }

        protected virtual List<string> AssemblyNames { get; set; }

        /// <summary>
        /// Within this class it is used only in log messages.
        /// </summary>
        public virtual Version TfsObjectModelVersion { get; set; }

        /// <summary>
        /// Always true here, and subclasses may override it.
        /// </summary>
        public virtual bool NeedRegistryCheck
        {
            get { return true; }
        }

        /// <summary>
        /// The app setting of the same name, where the add-in's config holds one, replaces the
        /// default (the OS version reads differently off Windows).
        /// </summary>
        public virtual Version MinimumOsVersionSupported
        {
            // For example, a setting of "6.1" yields 6.1, while a missing or unparsable setting
            // such as "abc" fails TryParse and falls back to 0.0.6002.
            get { return Version.TryParse(ConfigurationManager.AppSettings.Get("MinimumOsVersionSupported"), out var version) ? version : new Version(0, 0, 6002); }
        }

        public bool IsVsorTERegistryExist(out string teVersion)
        {
            LoggingHelper.Log(typeof(TFSLib), "In IsVSOrTERegistryExist() for version: " + TfsObjectModelVersion);
            teVersion = null;
            // An empty machine name makes OpenRemoteBaseKey open the local machine's
            // HKEY_LOCAL_MACHINE.
            RegistryKey rk = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
            foreach (var kvp in VSRegisteryKeys)
            {
                LoggingHelper.Log(typeof(TFSLib), kvp.Key + "\\" + kvp.Value);
                try
                {
                    // OpenSubKey returns null for a missing subkey, so the search moves on to the
                    // next pair.
                    RegistryKey registryKey = rk.OpenSubKey(kvp.Key);
                    if (registryKey == null)
                    {
                        continue;
                    }

                    LoggingHelper.Log(typeof(TFSLib), "Found Key:" + kvp.Key);
                    // GetValue returns null when the value name is absent under an existing
                    // subkey.
                    var result = registryKey.GetValue(kvp.Value);
                    if (result == null)
                    {
                        continue;
                    }

                    LoggingHelper.Log(typeof(TFSLib), "Found Value:" + kvp.Key + "\\" + kvp.Value);

                    // ToString keeps string data as it is and turns a DWORD value into its decimal
                    // text.
                    teVersion = result.ToString();
                }
                catch (Exception ex)
                {
                    // Exceptions such as denied access are logged and the pair is skipped, so one
                    // unreadable key does not end the search.
                    LoggingHelper.LogException(GetType(), ex);
                    continue;
                }
                LoggingHelper.Log(typeof(TFSLib), TfsObjectModelVersion + " Registry Exists");
                // The first pair that matches wins, and later pairs are never read.
                return true;
            }
            // When this line is reached, teVersion is still null.
            LoggingHelper.Log(typeof(TFSLib), TfsObjectModelVersion + " Registry Does Not Exist");
            return false;
        }

        /// <summary>
        /// Works the same way as IsVsorTERegistryExist, but walks OMRegisteryKeys.
        /// </summary>
        public bool IsOmRegistryExist(out string teVersion)
        {
            LoggingHelper.Log(typeof(TFSLib), "In IsOMRegistryExist() for version: " + TfsObjectModelVersion);
            teVersion = null;
            RegistryKey rk = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, "");
            foreach (var kvp in OMRegisteryKeys)
            {
                var keyValue = kvp.Value;
                LoggingHelper.Log(typeof(TFSLib), kvp.Key + "\\" + keyValue);
                try
                {
                    RegistryKey registryKey = rk.OpenSubKey(kvp.Key);
                    if (registryKey == null)
                    {
                        continue;
                    }

                    LoggingHelper.Log(typeof(TFSLib), "Found Key:" + kvp.Key);

                    var result = registryKey.GetValue(keyValue);
                    if (result == null)
                    {
                        continue;
                    }

                    LoggingHelper.Log(typeof(TFSLib), "Found Value:" + kvp.Key + "\\" + keyValue);
                    teVersion = result.ToString();
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                    continue;
                }
                LoggingHelper.Log(typeof(TFSLib), TfsObjectModelVersion + " Registry Exists");
                return true;
            }
            LoggingHelper.Log(typeof(TFSLib), TfsObjectModelVersion + " Registry Does Not Exist");
            return false;
        }

        /// <summary>
        /// Counts the assemblies for which LoadAssembly returns non-null. It returns true when every
        /// assembly loads, and false when that count is below the total. An empty AssemblyNames
        /// gives 0 == 0, so it returns true.
        /// </summary>
        public virtual bool LoadDependencies()
        {
            // LoadAssembly is called once for each name, duplicates included. For example, with
            // three names of which two load, 2 != 3 gives false.
            return
                (AssemblyNames.Count(assemblyName => TFSObjectFactory.LoadAssembly(assemblyName) != null) ==
                  AssemblyNames.Count);
        }
    }
}
