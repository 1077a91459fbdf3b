using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;

namespace Torrarix.LM.Model
{
    /// <summary>
    /// The only state carried between calls is the four string fields; registry keys are opened per
    /// call, and the two encrypted-name fields are cleared or replaced by RegistryExist, both Find
    /// methods and CreateRegistryIfNotExists.
    /// </summary>
    class RegistryUtility
    {
        #region Constants
        /// <summary>
        /// Wrapped around every plain value before encryption and checked at both ends after
        /// decryption; a decrypted string not framed by it is treated as empty, which is how
        /// foreign or wrongly keyed data is recognised.
        /// </summary>
        private const char CHAR_INSERT_ENCDEC = '$';
        #endregion
        /// <summary>
        /// Specify product id.
        /// </summary>
        private string mProductID = string.Empty;
        /// <summary>
        /// Specify product major version.
        /// </summary>
        private string mProductVersion = string.Empty;
        /// <summary>
        /// Specifies ecrypted product derived from ID.
        /// </summary>
        private string mEncryptedProductID = string.Empty;
        /// <summary>
        /// Specifies encrypted product version derived from major version.
        /// </summary>
        private string mEncryptedProductVersion = string.Empty;

        /// <summary>
        /// constructor for RegistryUtility.
        /// </summary>
        /// <param name="productID"></param>
        /// <param name="majorVersion"></param>
        public RegistryUtility(int productID, int majorVersion, int minorVersion, int buildVersion)
        {
            Trace.TraceInformation("RegistryUtility.RegistryUtility: Start");
            // int.ToString never yields an empty string and only this constructor assigns the
            // field, so mProductID is non-empty from here on; the empty checks in
            // ProductBasedRegistryPath and CreateRegistryIfNotExists therefore only ever fail for
            // the encrypted names.
            mProductID = productID.ToString();
            // The parts are joined with no separator: major 2, minor 1, build 5 give "215", and
            // major 1, minor 10, build 0 give "1100". This joined string is what a version subkey
            // name must decrypt to, and its integer form is passed to Encryption.
            mProductVersion = string.Format("{0}{1}{2}", majorVersion.ToString(), minorVersion.ToString(), buildVersion.ToString());
            Trace.TraceInformation("RegistryUtility.RegistryUtility: End");
        }
        /// <summary>
        /// Check whether root registry exist.
        /// </summary>
        private bool RootRegistryExist
        {
            // Opens the root read-only only to test that it exists and disposes it at once; any
            // exception, such as a security error, is logged and reported as false, exactly like a
            // missing key.
            get
            {
                Trace.TraceInformation("RegistryUtility.RootRegistryExist: Start");

                bool operationResult = false;
                try
                {
                    using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CommonRegistryPath))
                    {
                        if (regKey != null)
                        {
                            operationResult = true;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
                Trace.TraceInformation("RegistryUtility.RootRegistryExist: End");
                return operationResult;
            }
        }
        /// <summary>
        /// Specifies common registery path.
        /// </summary>
        private string CommonRegistryPath
        {
            // The root path, relative to HKEY_CURRENT_USER, is rebuilt from ASCII bytes on every
            // read rather than kept as a string literal, so each access allocates a new string.
            get
            {
                Trace.TraceInformation("RegistryUtility.CommonRegistryPath: Start");

                byte[] key = { 83, 111, 102, 116, 119, 97, 114, 101, 92, 101, 76, 77 };
                System.Text.ASCIIEncoding decryptor = new System.Text.ASCIIEncoding();

                Trace.TraceInformation("RegistryUtility.CommonRegistryPath: End");
                return decryptor.GetString(key);
            }
        }
        /// <summary>
        /// Specifies  product specific registry path.
        /// </summary>
        public string ProductBasedRegistryPath
        {
            get
            {
                Trace.TraceInformation("RegistryUtility.ProductBasedRegistryPath: Start");

                // Stays empty until both encrypted names have been found or created;
                // GetRegistryKey treats an empty result as "no key" and aborts. With cached names
                // A and B the result is "A\B", which callers append to the root path.
                string registeryPath = string.Empty;
                if (!string.IsNullOrEmpty(mProductID)
                    && !string.IsNullOrEmpty(mProductVersion)
                    && !string.IsNullOrEmpty(mEncryptedProductID)
                    && !string.IsNullOrEmpty(mEncryptedProductVersion))
                {
                    registeryPath = string.Format("{0}\\{1}", mEncryptedProductID, mEncryptedProductVersion);
                }

                Trace.TraceInformation("RegistryUtility.ProductBasedRegistryPath: End");
                return registeryPath;
            }
        }
        /// <summary>
        /// Check whether registry for given path is exits.
        /// </summary>
        public bool RegistryExist
        {
            get
            {
                Trace.TraceInformation("RegistryUtility.RegistryExist: Start");

                OperationResult opResult = null;

                bool operationResult = false;
                // A rescan runs when the root exists but no product name is cached, or when the
                // cached name no longer decrypts to mProductID. Otherwise, with a name cached and
                // still decrypting to the product ID, the cached path is only reopened to confirm
                // it is still there.
                try
                {
                    // Check whether the encrypted product id registry is known.
                    if ((RootRegistryExist && string.IsNullOrEmpty(mEncryptedProductID)) || 
                        (Decrypt(mEncryptedProductID) != mProductID))
                    {
                        // Find encrypted product ID key.
                        opResult = this.FindEncProductIdRegistrty();

                        // The version scan searches beneath mEncryptedProductID, which the product
                        // scan sets only on success; after a failed product scan both cached names
                        // stay empty and the result is that scan's failure.
                        if ((opResult != null) && (opResult.OperationStatus == OperationStatusTypes.Success))
                        {
                            // Find encrypted major version key.
                            opResult = this.FindEncMajorVersionRegistry();
                        }
                    }
                    else
                    {
                        // The key is opened read-only and disposed at once; only the
                        // OperationResult from GetRegistryKey matters here, and a null key is
                        // allowed in a using statement.
                        using (Microsoft.Win32.RegistryKey key = this.GetRegistryKey(false, out opResult))
                        {
                        }
                    }

                    // Either branch leaves opResult holding the last step's result, so true means
                    // the full product and version path was found or confirmed and the cached
                    // names point at it. Reading this getter can therefore change the cached names
                    // as a side effect.
                    operationResult = ((opResult != null) && (opResult.OperationStatus == OperationStatusTypes.Success));

                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                    operationResult = false;
                }

                Trace.TraceInformation("RegistryUtility.RegistryExist: End");
                return operationResult;
            }

        }
        /// <summary>
        /// Get product id.
        /// </summary>
        public int ProductId
        {
            get
            {
                // mProductID always comes from int.ToString, so this parse succeeds; if it ever
                // failed, TryParse would overwrite the -1 with 0 rather than keep it.
                int ipProductID = -1;
                int.TryParse(mProductID, out ipProductID);
                return ipProductID;
            }
        }
        /// <summary>
        /// Get product version.
        /// </summary>
        public int ProductVersion
        {
            get
            {                
                // The joined version string can exceed the int range, e.g. 1000, 1000, 1000 gives
                // "100010001000", and a negative part such as 1, -2, 3 gives "1-23". In both cases
                // TryParse fails and the result is 0, not -1, and that 0 is what Encrypt and
                // Decrypt then pass on.
                int ipProductVersion = -1;
                if (!string.IsNullOrEmpty(mProductVersion))
                {
                    int.TryParse(mProductVersion, out ipProductVersion);
                }
                return ipProductVersion;
            }
        }
        /// <summary>
        /// Gives acccess to HKEY_CURRENT_USER\Software\eLM\[encrypted product id]\[encrypted version].
        /// </summary>
        /// <param name="writable">Boolean value that specifies whether write operation is allowed.</param>
        /// <returns>Registry Key</returns>
        private Microsoft.Win32.RegistryKey GetRegistryKey(bool writable, out OperationResult result)
        {
            Trace.TraceInformation("RegistryUtility.GetRegistryKey: Start");

            // Both guard checks return Aborted without opening the product key. result is assigned
            // on every path, so callers can read its status whenever the returned key is null. The
            // caller owns a non-null returned key and must dispose it.
            Microsoft.Win32.RegistryKey openedRegistryKey = null;
            result = null;
            if (string.IsNullOrEmpty(this.ProductBasedRegistryPath))
            {
                result = new OperationResult(OperationStatusTypes.Aborted, "Resgitry Key Name is empty.");
                Trace.TraceInformation(result.Message);
                Trace.TraceInformation("RegistryUtility.GetRegistryKey: End");
                return openedRegistryKey;
            }

            // Check whether root registry exits.
            if (!this.RootRegistryExist)
            {
                result = new OperationResult(OperationStatusTypes.Aborted, "Sub Root Resgitry doesnt exist.");
                Trace.TraceInformation(result.Message);
                Trace.TraceInformation("RegistryUtility.GetRegistryKey: End");
                return openedRegistryKey;
            }

            // The full path is the root path, a backslash, then ProductBasedRegistryPath, e.g.
            // root\A\B; writable decides whether callers may set values through the returned key.
            try
            {
                // Get complete key path
                string regPath = string.Format("{0}\\{1}", this.CommonRegistryPath, this.ProductBasedRegistryPath);
                // Open specified registry.
                openedRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath, writable);
                // OpenSubKey returns null for a missing key instead of throwing, which is reported
                // as Failed; errors such as denied access land in the catch instead.
                if (openedRegistryKey == null)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, "Unable to find registry key.");
                    Trace.TraceInformation(result.Message);
                }
                else
                {
                    result = new OperationResult(OperationStatusTypes.Success, "Registry is successfully retrieved.");
                    Trace.TraceInformation(result.Message);
                }

            }
            catch (Exception e)
            {

                string errorMsg = "Error in retrieving the registry key.";
                result = new OperationResult(OperationStatusTypes.Failed, errorMsg, e);
                Trace.TraceError("Error Details: {0} Stack: {1}", e.Message, e.StackTrace);
            }

            Trace.TraceInformation("RegistryUtility.GetRegistryKey: End");
            return openedRegistryKey;
        }

        /// <summary>
        /// Find encrypted product id subkey.
        /// </summary>
        /// <returns>Operation Result</returns>
        private OperationResult FindEncProductIdRegistrty()
        {
            Trace.TraceInformation("RegistryUtility.FindEncProductIdRegistrty: Start");

            // Clearing both names first means ProductBasedRegistryPath reads as empty until this
            // scan and the version scan both succeed, so a failed lookup never leaves a stale path
            // behind.
            OperationResult opResult = null;
            //Reset variables.
            this.mEncryptedProductID = string.Empty;
            this.mEncryptedProductVersion = string.Empty;

            // Check whether root registry exits.
            if (!this.RootRegistryExist)
            {
                opResult = new OperationResult(OperationStatusTypes.Aborted, "Root Registry doesnt exist.");
                Trace.TraceInformation("RegistryUtility.FindEncProductIdRegistrty: End");
                return opResult;
            }


            try
            {
                // The root can disappear between the RootRegistryExist check and this open, which
                // the null check below covers.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CommonRegistryPath))
                {
                    if (key == null)
                    {
                        opResult = new OperationResult(OperationStatusTypes.Failed, "Root Registry doesnt exist.");
                        Trace.TraceInformation(opResult.Message);
                    }
                    else
                    {
                        // Subkey names are the only data used here; no values are read during the
                        // scan.
                        string[] subKeys = key.GetSubKeyNames();

                        bool isFound = false;
                        string decryptedValue = string.Empty;
                        //Reset variables.
                        this.mEncryptedProductID = string.Empty;
                        this.mEncryptedProductVersion = string.Empty;
                        // Each name is decrypted with this instance's product ID and version.
                        // Names that don't decode to a marker-framed value come back empty and are
                        // skipped. The first name that decrypts to mProductID wins, so with two
                        // matching names the one earlier in GetSubKeyNames order is used.
                        for (int ipIndex = 0; ipIndex < subKeys.Count(); ipIndex++)
                        {
                            decryptedValue = Decrypt(subKeys[ipIndex]);

                            if (!string.IsNullOrEmpty(decryptedValue))
                            {
                                // Check whether ID's match.
                                if (decryptedValue == this.mProductID)
                                {
                                    isFound = true;
                                    this.mEncryptedProductID = subKeys[ipIndex];
                                    break;
                                }
                            }
                        }

                        if (isFound)
                        {
                            opResult = new OperationResult(OperationStatusTypes.Success, "Encrypted ProductID subkey is successfully found.");
                            Trace.TraceInformation(opResult.Message);
                        }
                        else
                        {
                            opResult = new OperationResult(OperationStatusTypes.Failed, "Encrypted ProductID subkey doesnot exist.");
                            Trace.TraceInformation(opResult.Message);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                string errorMsg = "Unable to find encrypted product id sub key";
                opResult = new OperationResult(OperationStatusTypes.Failed, errorMsg, exc);
                Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
            }

            Trace.TraceInformation("RegistryUtility.FindEncProductIdRegistrty: End");
            return opResult;
        }

        /// <summary>
        /// Find encrypted product version subkey.
        /// </summary>
        /// <returns>Operation Result</returns>
        private OperationResult FindEncMajorVersionRegistry()
        {
            Trace.TraceInformation("RegistryUtility.FindEncMajorVersionRegistry: Start");

            // Only the version name is cleared; the product name found by the previous scan must
            // remain, because this method searches beneath it.
            OperationResult opResult = null;
            // Reset value.
            this.mEncryptedProductVersion = string.Empty;

            // Check whether encrypted productID sub key exists.
            if (string.IsNullOrEmpty(this.mEncryptedProductID))
            {
                opResult = new OperationResult(OperationStatusTypes.Aborted, "Please specify Sub key name.");
                Trace.TraceInformation(opResult.Message);
                Trace.TraceInformation("RegistryUtility.FindEncMajorVersionRegistry: End");
                return opResult;
            }
            // Check whether root registry exits.
            if (!this.RootRegistryExist)
            {
                opResult = new OperationResult(OperationStatusTypes.Aborted, "Root registry doesnt exist.");
                Trace.TraceInformation(opResult.Message);
                Trace.TraceInformation("RegistryUtility.FindEncMajorVersionRegistry: End");
                return opResult;
            }

            try
            {
                // Opens root\A, where A is the cached encrypted product name, read-only, to list
                // its version subkeys.
                string regPath = string.Format("{0}\\{1}", this.CommonRegistryPath, this.mEncryptedProductID);
                // Open specified registry.
                using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regPath, false))
                {
                    if (regKey == null)
                    {
                        opResult = new OperationResult(OperationStatusTypes.Failed, "Unable to find registry key.");
                        Trace.TraceInformation(opResult.Message);
                    }
                    else
                    {
                        string[] subKeys = regKey.GetSubKeyNames();
                        bool isFound = false;
                        string decryptedValue = string.Empty;

                        // Same first-match rule as the product scan, compared against
                        // mProductVersion; for version 2.1.5 the scan looks for a name that
                        // decrypts to "215".
                        for (int index = 0; index < subKeys.Count(); index++)
                        {
                            decryptedValue = Decrypt(subKeys[index]);
                            if (!string.IsNullOrEmpty(decryptedValue))
                            {
                                // Check whether version match.
                                if (decryptedValue == this.mProductVersion)
                                {
                                    isFound = true;
                                    this.mEncryptedProductVersion = subKeys[index];
                                    break;
                                }
                            }
                        }

                        if (isFound)
                        {
                            opResult = new OperationResult(OperationStatusTypes.Success, "Encrypted Major Version subkey is successfully found.");
                            Trace.TraceInformation(opResult.Message);
                        }
                        else
                        {
                            opResult = new OperationResult(OperationStatusTypes.Failed, "Encrypted Major Version  subkey doesnot exist.");
                            Trace.TraceInformation(opResult.Message);
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                string errorMsg = "Unable to find encrypted Major Version sub key";
                opResult = new OperationResult(OperationStatusTypes.Failed, errorMsg, exc);
                Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
            }
            Trace.TraceInformation("RegistryUtility.FindEncMajorVersionRegistry: End");
            return opResult;
        }

        /// <summary>
        /// Resolves the shared public Documents folder. ExpandEnvironmentVariables leaves an
        /// undefined variable untouched, so the result may lack a drive; when no ':' is present,
        /// the system drive is prepended, taken from the root of the system directory with its
        /// backslash removed (so "C:\" becomes "C:"). If expansion throws, the CommonDocuments
        /// special folder is used instead, and if that also throws the method returns an empty
        /// string.
        /// </summary>
        private static string GetMyDocumentPath()
        {
            Trace.TraceInformation("FlxLmLicense.GetMyDocumentPath: Start");

            // No need to cache and save the value, these environment variables can for sure be changed anytime during the
            // application life time. Hence setting it as variable.
            string strBasePath = @"%public%\Documents";
            string outStrBasePath = string.Empty;

            try
            {
                outStrBasePath = System.Environment.ExpandEnvironmentVariables(strBasePath);

                string sDrive = System.IO.Path.GetPathRoot(System.Environment.SystemDirectory);
                sDrive = sDrive.Replace(@"\", string.Empty);

                if (outStrBasePath.IndexOf(System.IO.Path.VolumeSeparatorChar) == -1)
                {
                    outStrBasePath = sDrive + outStrBasePath;
                }
            }
            catch (Exception)
            {
                try
                {
                    outStrBasePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
                }
                catch (Exception)
                {
                }
            }

            Trace.TraceInformation("FlxLmLicense.GetMyDocumentPath: End");
            return outStrBasePath;
        }

        /// <summary>
        /// Create's Registry key's, if Registry key already exist's success is returned.
        /// </summary>
        /// <returns>Result of the Operation</returns>
        public OperationResult CreateRegistryIfNotExists()
        {
            Trace.TraceInformation("RegistryUtility.CreateRegistryIfNotExists: Start");

            // RegistryExist below is more than a guard: it refreshes the cached names, and after a
            // partial match it leaves the existing product name in mEncryptedProductID for reuse.
            OperationResult opResult = null;

            // check whether registry already exists.
            if (RegistryExist)
            {
                opResult = new OperationResult(OperationStatusTypes.Success, "Registry Key already Exists.");
                Trace.TraceInformation("RegistryUtility.CreateRegistryIfNotExists: End");
                return opResult;
            }

            // Check whether product encrypted ID exists.
            string productEncryptedID = string.IsNullOrEmpty(this.mEncryptedProductID) ?
                Encrypt(mProductID) : this.mEncryptedProductID;

            // Reusing found names matters when the product key exists but the version key does
            // not. With cached product name A and an empty version name, the new version key is
            // created under A rather than under a second, freshly encrypted product name.
            string productEncryptedMajorVersion = string.IsNullOrEmpty(this.mEncryptedProductVersion) ?
                Encrypt(this.mProductVersion) : this.mEncryptedProductVersion;

            // Check whether product Id exists
            if (string.IsNullOrEmpty(this.mProductID))
            {
                opResult = new OperationResult(OperationStatusTypes.Aborted, "Please define valid product ID.");
                Trace.TraceInformation(opResult.Message);
                Trace.TraceInformation("RegistryUtility.CreateRegistryIfNotExists: End");
                return opResult;
            }
            // Check whether valid major version is defined.
            if (string.IsNullOrEmpty(this.mProductVersion))
            {
                opResult = new OperationResult(OperationStatusTypes.Aborted, "Please define valid major version of product.");
                Trace.TraceInformation(opResult.Message);
                Trace.TraceInformation("RegistryUtility.CreateRegistryIfNotExists: End");
                return opResult;
            }

            try
            {
                // CreateSubKey opens the key if it already exists and creates every missing level
                // otherwise; with product name A and a new version name V it yields root\A\V,
                // opened for writing.
                string regPath = string.Format("{0}\\{1}\\{2}", this.CommonRegistryPath, productEncryptedID, productEncryptedMajorVersion);
                using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regPath,
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // Check whether the Key is created successfully.
                    if (regKey == null)
                    {
                        opResult = new OperationResult(OperationStatusTypes.Failed, "Failed to create registry key.");
                        Trace.TraceInformation(opResult.Message);
                    }
                    else
                    {
                        string successMsg = string.Format("{0}  Registry Key is created successfully.", regKey.Name);
                        opResult = new OperationResult(OperationStatusTypes.Success, successMsg);

                        // Sets the key's unnamed default value; ReadAll skips it because its value
                        // name is empty.
                        regKey.SetValue(null, string.Empty);

                        // Each value is seeded only when absent, so running this method again
                        // never resets existing license state. The defaults are an encrypted empty
                        // computer ID, "False" for trial expiry, and the None license type.
                        if (regKey.GetValue(RegKeyNames.ComputerID.ToString()) == null)
                        {
                            regKey.SetValue(RegKeyNames.ComputerID.ToString(), Encrypt(string.Empty));
                        }
                        if (regKey.GetValue(RegKeyNames.IsTrialExpired.ToString()) == null)
                        {
                            regKey.SetValue(RegKeyNames.IsTrialExpired.ToString(), Encrypt(false.ToString()));
                        }
                        if (regKey.GetValue(RegKeyNames.LicenseType.ToString()) == null)
                        {
                            regKey.SetValue(RegKeyNames.LicenseType.ToString(), Encrypt(LicenseTypes.None.ToString()));
                        }

                        // The names are cached only after the key and its values are written, so
                        // an exception leaves in place whatever RegistryExist cached; from here on
                        // ProductBasedRegistryPath points at the new key.
                        regKey.Close();

                        // Mark new encrypted key/value as current.
                        this.mEncryptedProductID = productEncryptedID;
                        this.mEncryptedProductVersion = productEncryptedMajorVersion;
                    }
                }
            }
            catch (Exception exc)
            {
                string errorMessage = "Error occured while creating registry.";
                opResult = new OperationResult(OperationStatusTypes.Failed, errorMessage, exc);
                Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
            }
            Trace.TraceInformation("RegistryUtility.CreateRegistryIfNotExists: End");
            return opResult;
        }

        /// <summary>
        /// Reads  keys under specified registry location.
        /// </summary>
        /// <returns>Informatio about specified operation.</returns>
        public OperationResult ReadAll(out Dictionary<RegKeyNames, string> keyVal)
        {
            Trace.TraceInformation("RegistryUtility.ReadAll: Start");
            OperationResult opResult = null;
            // keyVal is assigned before any check, so callers never get null; on every failure
            // path it stays empty.
            keyVal = new Dictionary<RegKeyNames, string>();
            // Check whether registry is exits.
            if (!RegistryExist)
            {
                string errorMsg = "Registry Key does not exist.";
                Trace.TraceInformation(errorMsg);
                opResult = new OperationResult(OperationStatusTypes.Aborted, errorMsg);
                Trace.TraceInformation("RegistryUtility.ReadAll: End");
                return opResult;
            }

            // Opened read-only; the key is disposed when the using block ends, after all values
            // have been read.
            using (Microsoft.Win32.RegistryKey regKey = GetRegistryKey(false, out opResult))
            {
                // Check whether key object is created properly.
                if (regKey == null)
                {
                    // When the key can't be opened, the detailed status from GetRegistryKey is
                    // replaced with a generic Aborted result.
                    if ((opResult == null) || (opResult.OperationStatus != OperationStatusTypes.Success))
                    {
                        opResult = new OperationResult(OperationStatusTypes.Aborted);
                        opResult.Message = "Registry key doesnot exist.";
                        Trace.TraceInformation(opResult.Message);
                    }
                }
                else
                {
                    // Read keys under specified key.
                    try
                    {
                        // Lists value names only; data is fetched per name inside the loop so that
                        // one bad value can be skipped without ending the read.
                        string[] registryValues = regKey.GetValueNames();

                        string value = string.Empty;
                        string encryptedValue = string.Empty;

                        if (registryValues != null && registryValues.Count() > 0)
                        {
                            for (int ipIndex = 0; ipIndex < registryValues.Count(); ipIndex++)
                            {
                                // Empty names are skipped, which drops the unnamed default value
                                // set by CreateRegistryIfNotExists.
                                if (!string.IsNullOrEmpty(registryValues[ipIndex]))
                                {
                                    try
                                    {
                                        // Enum.Parse is case-sensitive here and also accepts
                                        // numeric strings. A name that matches no member throws,
                                        // is logged and skipped, so unrelated values under the key
                                        // don't fail the whole read.
                                        RegKeyNames regKeyName = (RegKeyNames)Enum.Parse(typeof(RegKeyNames), (string)registryValues[ipIndex]);
                                        Trace.TraceInformation($"getting data aganist registery key : {regKeyName} ");
                                        // A value stored as a non-string registry type comes back
                                        // null from the as cast before it reaches Decrypt.
                                        encryptedValue = regKey.GetValue(registryValues[ipIndex]) as string;
                                        value = Decrypt(encryptedValue);
                                        // If two value names map to the same member, e.g. a
                                        // member's name and its numeric value, only the first one
                                        // listed is kept.
                                        if (!keyVal.ContainsKey(regKeyName))
                                        {
                                            keyVal.Add(regKeyName, value);
                                        }
                                        Trace.TraceInformation($"registery key value read: {regKeyName}");
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                                    }

                                }
                            }
                        }

                        // Success is reported even when every value was skipped; the dictionary is
                        // then empty.
                        opResult = new OperationResult(OperationStatusTypes.Success);
                        opResult.Message = "Key's data is readed successfully";
                        Trace.TraceInformation(opResult.Message);
                    }
                    catch (Exception exc)
                    {
                        string errorMessage = string.Format("Unable to read keys");
                        opResult = new OperationResult(OperationStatusTypes.Failed, errorMessage, exc);
                        Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
                    }
                }
            }
            Trace.TraceInformation("RegistryUtility.ReadAll: End");
            return opResult;
        }

        /// <summary>
        /// Reads  keys under specified registry location.
        /// </summary>
        /// <returns>Informatio about specified operation.</returns>
        public OperationResult Read(string regKeyName, out string value)
        {
            Trace.TraceInformation("RegistryUtility.ReadAll: Start");
            // value starts empty and stays empty on every abort or failure path, so an empty
            // string is how callers see "not found".
            value = string.Empty;
            OperationResult opResult = null;

            // Check whether registry is exits.
            if (!RegistryExist)
            {
                string errorMsg = "Registry Key does not exist.";
                Trace.TraceInformation(errorMsg);
                opResult = new OperationResult(OperationStatusTypes.Aborted, errorMsg);
                Trace.TraceInformation("RegistryUtility.ReadAll: End");
                return opResult;
            }

            using (Microsoft.Win32.RegistryKey regKey = GetRegistryKey(false, out opResult))
            {
                // Check whether key object is created properly.
                if (regKey == null)
                {
                    if ((opResult == null) || (opResult.OperationStatus != OperationStatusTypes.Success))
                    {
                        opResult = new OperationResult(OperationStatusTypes.Aborted);
                        opResult.Message = "Registry key doesnot exist.";
                        Trace.TraceInformation(opResult.Message);
                    }
                }
                else
                {
                    // Read keys under specified key.
                    try
                    {
                        // A missing value gives null and leaves value empty. A present one is
                        // converted with ToString before decryption, and one that fails the marker
                        // check also ends up empty.
                        object  valueToCheck = regKey.GetValue(regKeyName);
                        if (valueToCheck != null)
                        {
                            value = Decrypt(valueToCheck.ToString());
                        }
                        opResult = new OperationResult(OperationStatusTypes.Success);
                        opResult.Message = "Key's data is readed successfully";
                        Trace.TraceInformation(opResult.Message);

                        // The file fallback runs whenever the registry gave nothing usable,
                        // whether the value was missing or undecryptable. Each line holds a value
                        // name and its encrypted data separated by ';', as appended by
                        // Write(string, string); lines without ';' are ignored and only the first
                        // two fields count.
                        if (string.IsNullOrEmpty(value) && File.Exists("C:\\\\Users\\\\Public\\\\Documents\\\\eLM.bin") )
                        {
                            
                            string getKeyDataValue = string.Empty;
                            string[] getKeyValueFile = File.ReadAllLines("C:\\\\Users\\\\Public\\\\Documents\\\\eLM.bin");
                            foreach (var item in getKeyValueFile)
                            {
                                
                                string[] keyData = item.Split(new char[] { ';' });
                                if (keyData.Length > 1)
                                {
                                    string keyvalue = keyData[0];
                                    string keyValueData = keyData[1];
                                    if (keyvalue == regKeyName)
                                    {
                                        getKeyDataValue = keyValueData;
                                    }
                                }
                                // Lines are checked in file order, and the first exact,
                                // case-sensitive match with non-empty data ends the search even if
                                // that data does not decrypt. When a name was appended several
                                // times, the earliest line is the one used.
                                if (!string.IsNullOrEmpty(getKeyDataValue))
                                {
                                    value = Decrypt(getKeyDataValue);
                                    break;
                                }
                                
                            }
                            
                            // Success is set after the file scan whether or not a line matched, so
                            // the status alone does not tell the caller that a value was found;
                            // value must be checked as well.
                            opResult = new OperationResult(OperationStatusTypes.Success);
                            opResult.Message = "Key's data is readed successfully from file.";
                            Trace.TraceInformation(opResult.Message);
                        }
                        // Last resort, tried only when both the registry and the file gave
                        // nothing: the same value name is searched read-only under HKEY_USERS in
                        // the hive of the local system account, whose well-known SID is S-1-5-18.
                        if (string.IsNullOrEmpty(value))
                        {
                            var regKeyRoot = Microsoft.Win32.Registry.Users.OpenSubKey(@"S-1-5-18\Software\eLM", false);
                            if (regKeyRoot != null)
                            {
                                // A value found there is also written back for the current user,
                                // and Success is reported even when the search returns empty.
                                value = SearchValueIntoSystemProfileSubKeys(regKeyRoot, regKeyName);
                                opResult = new OperationResult(OperationStatusTypes.Success);
                                opResult.Message = "Key's data is readed successfully from System profile.";
                                Trace.TraceInformation(opResult.Message);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Any exception, including one from reading the file or from the recursive
                        // search, yields Failed; value keeps whatever was assigned before the
                        // throw.
                        string errorMessage = string.Format("Unable to read keys");
                        opResult = new OperationResult(OperationStatusTypes.Failed, errorMessage, exc);
                        Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
                    }
                }
            }
            Trace.TraceInformation("RegistryUtility.ReadAll: End");
            return opResult;
        }


        /// <summary>
        /// Looks for regKeyName beneath the given key through GetSubKeys. When a non-empty
        /// decrypted value turns up, it is stored for the current user through Write(string,
        /// string), which re-encrypts it and appends it to the file, so later Read calls find it in
        /// their first step. The write result only affects logging, and the found value is returned
        /// either way.
        /// </summary>
        private string SearchValueIntoSystemProfileSubKeys(Microsoft.Win32.RegistryKey SubKey, string regKeyName)
        {
            //get all subkeys
            string value = string.Empty;
            GetSubKeys(SubKey, regKeyName, out value);
            if (!string.IsNullOrEmpty(value))
            {
                OperationResult operation = null;
                operation = this.Write(regKeyName, value);
                if (operation != null && operation.OperationStatus == OperationStatusTypes.Success)
                {
                    Trace.TraceInformation("User Id and Activation Key has been saved in Registry");
                }
            }
            return value;
        }
        /// <summary>
        /// Depth-first search over the subkeys of SubKey, not SubKey itself. For each child the
        /// named value is read and decrypted, and when the result is empty the search descends into
        /// that child. The loop doesn't stop after a hit: a later sibling holding the same name
        /// replaces the result with its own decryption. Errors while reading a value are swallowed,
        /// but errors while listing or opening subkeys reach the caller.
        /// </summary>
        private void GetSubKeys(Microsoft.Win32.RegistryKey SubKey, string regKeyName, out string value)
        {
            value = "";
            foreach (string subKeyName in SubKey.GetSubKeyNames())
            {
                using (Microsoft.Win32.RegistryKey newKey = SubKey.OpenSubKey(subKeyName, false))
                {
                    try
                    {
                        object valueToCheck = newKey.GetValue(regKeyName);
                        if (valueToCheck != null)
                        {
                            value = Decrypt(valueToCheck.ToString());
                        }
                    }
                    catch (Exception)
                    { }
                    if (string.IsNullOrEmpty(value))
                    {
                        // value is an out parameter, so the recursive call restarts it at empty
                        // and writes its finding straight into this call's result.
                        this.GetSubKeys(newKey, regKeyName, out value);
                    }

                }
            }
        }
        /// <summary>
        /// Write into specified registry key location.
        /// </summary>
        /// <param name="regKeyName">Registry Key Name in which input data need to be stored.</param>
        /// <param name="keyData">Data to be stored in key.</param>
        /// <returns>Information about this operation.</returns>
        public OperationResult Write(RegKeyNames regKeyName, string keyData)
        {
            Trace.TraceInformation("RegistryUtility.Write: Start");
            OperationResult opResult = null;

            // Check whether registry is exits.
            if (!RegistryExist)
            {
                opResult = new OperationResult(OperationStatusTypes.Aborted, "Registry Key does not exist.");
                Trace.TraceInformation(opResult.Message);
                Trace.TraceInformation("RegistryUtility.Write: End");
                return opResult;
            }

            // Unlike the read methods, the key is opened writable. On success opResult keeps the
            // Success status set by GetRegistryKey, and only its message is replaced below.
            using (Microsoft.Win32.RegistryKey regKey = GetRegistryKey(true, out opResult))
            {
                // Check whether key object is created properly.
                if (regKey == null)
                {
                    // A null key replaces GetRegistryKey's more specific status with Aborted.
                    opResult = new OperationResult(OperationStatusTypes.Aborted);
                    opResult.Message = "Unable to get Registry key.";
                    Trace.TraceInformation(opResult.Message);
                }
                else
                {
                    // Write encrypted value into key.
                    try
                    {
                        // Encrypt logs its own failures and returns an empty string, which is then
                        // stored as the value without an error being reported here.
                        string encryptedValue = Encrypt(keyData);
                        // The enum member's name becomes the value name, which is the form ReadAll
                        // parses back with Enum.Parse.
                        regKey.SetValue(regKeyName.ToString(), encryptedValue);
                        opResult.Message = string.Format("key Value: {0} is saved in key.",
                            regKeyName.ToString());
                        Trace.TraceInformation(opResult.Message);
                        

                    }
                    catch (Exception exc)
                    {
                        string errorMessage = string.Format("Unable to write Key Value: {0}", regKeyName);
                        opResult = new OperationResult(OperationStatusTypes.Failed, errorMessage, exc);
                        Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
                    }

                }

            }
            Trace.TraceInformation("RegistryUtility.Write: End");
            return opResult;
        }

        /// <summary>
        /// Write into specified registry key location.
        /// </summary>
        /// <param name="regKeyName">Registry Key Name in which input data need to be stored.</param>
        /// <param name="keyData">Data to be stored in key.</param>
        /// <returns>Information about this operation.</returns>
        public OperationResult Write(string regKeyName, string keyData)
        {
            Trace.TraceInformation("RegistryUtility.Write: Start");
            OperationResult opResult = null;

            // Check whether registry is exits.
            if (!RegistryExist)
            {
                opResult = new OperationResult(OperationStatusTypes.Aborted, "Registry Key does not exist.");
                Trace.TraceInformation(opResult.Message);
                Trace.TraceInformation("RegistryUtility.Write: End");
                return opResult;
            }

            using (Microsoft.Win32.RegistryKey regKey = GetRegistryKey(true, out opResult))
            {
                // Check whether key object is created properly.
                if (regKey == null)
                {
                    opResult = new OperationResult(OperationStatusTypes.Aborted);
                    opResult.Message = "Unable to get Registry key.";
                    Trace.TraceInformation(opResult.Message);
                }
                else
                {
                    // Write encrypted value into key.
                    try
                    {
                        string encryptedValue = Encrypt(keyData);
                        // Any string is accepted as the value name. Read finds it by exact name,
                        // but ReadAll keeps only names that parse as RegKeyNames.
                        regKey.SetValue(regKeyName, encryptedValue);
                        opResult.Message = string.Format("key Value: {0} is saved in key.",
                           regKeyName);
                        Trace.TraceInformation(opResult.Message);

                        // Each call appends a new line and never rewrites old ones, so the file
                        // grows with every write and Read takes the earliest line for a name. If
                        // this append throws, the registry write has already happened but the
                        // result is Failed. A name containing ';' is written but cannot be matched
                        // when the file is read back.
                        File.AppendAllText("C:\\\\Users\\\\Public\\\\Documents\\\\eLM.bin", regKeyName + ";" + encryptedValue + Environment.NewLine);
                        Trace.TraceInformation("key Value and Data has saved successfully into registry file.");
                    }
                    catch (Exception exc)
                    {
                        string errorMessage = string.Format("Unable to write Key Value: {0}", regKeyName);
                        opResult = new OperationResult(OperationStatusTypes.Failed, errorMessage, exc);
                        Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
                    }

                }

            }
            Trace.TraceInformation("RegistryUtility.Write: End");
            return opResult;
        }

        /// <summary>
        /// Deletes registy.
        /// </summary>
        /// <returns></returns>
        private OperationResult DeleteRegistryKey()
        {
            Trace.TraceInformation("RegistryUtility.DeleteRegistryKey: Start");
            // RegistryExist refreshes the cached names first, so ProductBasedRegistryPath used
            // below is the checked product\version path.
            OperationResult opResult = null;
            // Check whether key exits
            if (this.RegistryExist)
            {
                try
                {
                    // Open common root key.
                    using (Microsoft.Win32.RegistryKey regKeyRoot = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(CommonRegistryPath))
                    {
                        // Null here means the root disappeared after RegistryExist succeeded.
                        // Otherwise DeleteSubKey with throwOnMissingSubKey false removes only the
                        // version key, which must have no subkeys of its own, and ignores a key
                        // that is already gone; the product key above it stays in place.
                        if (regKeyRoot == null)
                        {
                            opResult = new OperationResult(OperationStatusTypes.Aborted);
                            opResult.Message = "Root Registry doesnot exist.";
                            Trace.TraceInformation(opResult.Message);
                        }
                        else
                        {
                            // Delete whole subtree.
                            regKeyRoot.DeleteSubKey(this.ProductBasedRegistryPath, false);
                            opResult = new OperationResult(OperationStatusTypes.Success);
                            opResult.Message = "Registry Key is deleted successfully.";
                            Trace.TraceInformation(opResult.Message);
                        }
                    }
                }
                catch (Exception exc)
                {
                    string errorMessage = "Registry Key is not deleted.";
                    opResult = new OperationResult(OperationStatusTypes.Success, errorMessage, exc);
                    Trace.TraceError("Error Details: {0} Stack: {1}", errorMessage, exc.StackTrace);
                }
            }
            else
            {
                opResult = new OperationResult(OperationStatusTypes.Aborted);
                opResult.Message = "Registry key doesnot exist.";
                Trace.TraceInformation(opResult.Message);
            }
            Trace.TraceInformation("RegistryUtility.DeleteRegistryKey: End");
            return opResult;
        }

        /// <summary>
        /// Generates encrypted value for input.
        /// </summary>
        /// <param name="value">Data</param>
        /// <returns>Encrypted value.</returns>
        private string Encrypt(string value)
        {
            Trace.TraceInformation("RegistryUtility.Encrypt: Start");
            string result = string.Empty;
            // The plain value is framed with the marker before encryption, e.g. "215" becomes
            // "$215$" and an empty string becomes "$$"; Decrypt strips the frame again, so "$$"
            // reads back as an empty value.
            value = string.Format("{0}{1}{2}", CHAR_INSERT_ENCDEC, value, CHAR_INSERT_ENCDEC);
            try
            {
                // ProductId and ProductVersion are passed to EncryptIt as its extra inputs, so
                // this instance's numbers are used for every name and value it writes; on any
                // exception the result stays empty.
                result = Encryption.EncryptIt(value, this.ProductId, this.ProductVersion);
            }
            catch (Exception exc)
            {
                Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
            }

            Trace.TraceInformation("RegistryUtility.Encrypt: End");
            return result;
        }

        /// <summary>
        /// decrypts encrypted value and returns original value.
        /// </summary>
        /// <param name="value">Encrypted value.</param>
        /// <returns>Dectypted value.</returns>
        private string Decrypt(string value)
        {
            Trace.TraceInformation("RegistryUtility.Decrypt: Start");
            string result = string.Empty;
            try
            {
                result = Encryption.DecryptIt(value, this.ProductId, this.ProductVersion);

                // A decryption counts only when it is framed by the marker at both ends: "$False$"
                // yields "False", while "False" or "$False" yields empty.
                if (!string.IsNullOrEmpty(result))
                {
                    if (result.StartsWith(CHAR_INSERT_ENCDEC.ToString()))
                    {
                        if (result.EndsWith(CHAR_INSERT_ENCDEC.ToString()))
                        {
                            // Edge case: a lone "$" both starts and ends with the marker. The
                            // first Remove leaves an empty string and the second throws on index
                            // -1, which the catch logs, so the method still returns empty.
                            result = result.Remove(0, 1);
                            result = result.Remove(( result.Length - 1 ), 1);
                        }
                        else
                        {
                            result = string.Empty;
                        }
                    }
                    else
                    {
                        result = string.Empty;
                    }
                }
            }
            catch (Exception exc)
            {
                // Every exception path returns empty, the same as an unframed decryption, so
                // callers cannot tell a decryption error from data that is simply not theirs.
                Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
            }

            Trace.TraceInformation("Value is decrypted.");
            Trace.TraceInformation("RegistryUtility.Decrypt: End");
            return result;
        }
    }
}
