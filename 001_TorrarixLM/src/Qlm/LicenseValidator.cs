/*
 * Wraps a single QlmLicense object to define a product, check stored or supplied keys, activate or
 * release keys through a web service, and answer feature and expiry queries. DefineProduct is
 * meant to run first, because every later call works against the product data it sets on the
 * shared license object. ValidateLicenseAtStartup reads the persisted keys and passes them to
 * ValidateLicense. ValidateLicense sorts the library's status bits into invalid, evaluation or
 * permanent, and it stores the keys when the result is usable. Library exceptions are caught and
 * traced, so failures show up as false, empty or Failed results instead of throws.
 */
#region Imports

using QlmLicenseLib;
using System;
using System.Diagnostics;

#endregion

namespace Torrarix.LM.Qlm {
    /// <summary>
    /// Keeps one library license object for its whole life; the key and evaluation fields are
    /// overwritten on each validation, so an instance reflects only its most recent check.
    /// </summary>
    class LicenseValidator {
        /// <summary>
        /// Passed as the client version string on every ActivateLicenseForUser call.
        /// </summary>
        private const string CONST_QLM_VERSION = "5.0.00";
        /// <summary>
        /// Communication key applied by DefineProduct when isServerDefinition is false; the server
        /// variant comes from ServerCommunicatinKey.
        /// </summary>
        private const string CONST_PRODUCT_LOCAL_COMMUNICATIONKEY = "{00000000-0000-0000-0000-000000000000}";

        /// <summary>
        /// Created in the constructor and configured by DefineProduct; every status, feature, store
        /// and release call goes through this shared object.
        /// </summary>
        private QlmLicense license;

        /// <summary>
        /// Set only by ValidateLicenseAtStartup from persisted keys; the ValidateLicense parameter
        /// of the same name shadows it, so activation calls leave it unchanged, and ReleaseLicense
        /// does nothing while it is empty.
        /// </summary>
        private string activationKey;
        private string computerKey;
        private bool isEvaluation;
        /// <summary>
        /// Starts true, so EvaluationExpired reports true until the first ValidateLicense call
        /// clears it on entry.
        /// </summary>
        private bool evaluationExpired = true;
        /// <summary>
        /// -1 means no day count is known; it receives DaysLeft only for an unexpired demo key.
        /// </summary>
        private int evaluationRemainingDays = -1;

        public LicenseValidator() {
            Trace.WriteLine("LicenseValidator.LicenseValidator(): Start");
            license = new QlmLicenseLib.QlmLicense();
            Trace.WriteLine("LicenseValidator.LicenseValidator(): End");
        }

        public bool DefineProduct(int productID, string productName, int majorVersion, int minorVersion, string encryptionKey, string GUID, string publicKey, bool isServerDefinition) {
            Trace.WriteLine("LicenseValidator.DefineProduct: Start");
            bool result = false;

            // Chooses which communication key the library will use for its encrypted exchanges
            // with the server.
            string communicationkey = isServerDefinition ? ServerCommunicatinKey : CONST_PRODUCT_LOCAL_COMMUNICATIONKEY;

            try {
                result = license.DefineProduct(productID, productName, majorVersion, minorVersion, encryptionKey, GUID);
                license.PublicKey = publicKey;
                license.CommunicationEncryptionKey = communicationkey;
                Trace.WriteLine("is product defined: " + result);
            }
            catch (Exception excp) {
                Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
            }

            Trace.WriteLine("LicenseValidator.DefineProduct: End");
            return result;
        }

        public bool ValidateLicenseAtStartup(string computerID, ref bool needsActivation, ref string returnMsg) {
            Trace.WriteLine("LicenseValidator.ValidateLicenseAtStartup: Start");
            // Clears outputs and both key fields before reading, so a failed read leaves them
            // empty instead of holding keys from an earlier call.
            returnMsg = string.Empty;
            activationKey = string.Empty;
            computerKey = string.Empty;
            needsActivation = false;

            string storedActivationKey, storedComputerKey;
            storedActivationKey = storedComputerKey = string.Empty;
            try {
                Trace.WriteLine("Reading license keys from system.");
                // A read failure is only traced; the empty keys that remain make ValidateLicense
                // return false without setting a message.
                license.ReadKeys(ref storedActivationKey, ref storedComputerKey);
            } catch (Exception excp) {
                Trace.TraceError("Unable to read the stored keys from system.");
                Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
            }

            if(!string.IsNullOrEmpty(storedActivationKey)){
                activationKey = storedActivationKey;
            }
            if(!string.IsNullOrEmpty(storedComputerKey)){
                computerKey = storedComputerKey;
            }

            bool result = ValidateLicense(activationKey, computerKey, computerID, ref needsActivation, ref returnMsg);
            Trace.WriteLine("LicenseValidator.ValidateLicenseAtStartup: End");
            return result;
        }

        public bool ActivateUserSpecificLicense(string webServiceUrl, string activationKey, string computerID, string computerName, out string response) {
            Trace.WriteLine("LicenseValidator.ActivateUserSpecificLicense: Start");

            bool result = false;
            bool needsActivation = true;
            response = string.Empty;
            try {
                // Online activation with empty email and user data; the raw server reply is
                // returned through response.
                license.ActivateLicenseForUser(webServiceUrl, activationKey, string.Empty, computerID, computerName, CONST_QLM_VERSION, string.Empty, string.Empty, out response);
                ILicenseInfo info = new QlmLicenseLib.LicenseInfo();
                string infoMsg = string.Empty;
                // If the reply cannot be parsed, result stays false and response keeps the raw
                // server reply.
                if(license.ParseResults(response, ref info, out infoMsg)) {
                    string validationMsg = string.Empty;
                    // Validates the computer key returned by the server with an empty activation
                    // key, so a successful store persists only the computer key; the
                    // needsActivation value is discarded.
                    result = ValidateLicense(string.Empty, info.ComputerKey, computerID, ref needsActivation, ref validationMsg);
                    if(result) {
                        response = infoMsg;
                    } else {
                        response = validationMsg;
                    }
                }
            } catch (Exception excp) {
                Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
            }

            Trace.WriteLine("LicenseValidator.ActivateUserSpecificLicense: End");
            return result;
        }

        /// <summary>
        /// Picks a key, asks the library to validate it, reads the status flags, then sets the
        /// evaluation fields and persists the keys when the key is usable and needs no further
        /// activation.
        /// </summary>
        public bool ValidateLicense(string activationKey, string computerKey, string computerID, ref bool needsActivation, ref string returnMsg) {
            Trace.WriteLine("LicenseValidator.ValidateLicense: Start");

            bool returnResult = false;
            // The computer key is preferred and the activation key is the fallback; when both are
            // empty the method returns false with returnMsg untouched, after the evaluation fields
            // have already been reset.
            string generatedKey = computerKey;
            needsActivation = false;
            isEvaluation = false;
            evaluationExpired = false;
            evaluationRemainingDays = -1;

            if(string.IsNullOrEmpty(generatedKey)) {
                generatedKey = activationKey;
                if(string.IsNullOrEmpty(generatedKey)) {
                    return false;
                }
            }
         
            try {
                Trace.WriteLine(string.Format("Validating the license aganist Key: {0}; and ComputerID: {1}; ProductID:{2}, GUID:{3};.", MaskSecret(generatedKey), computerID, license.ProductID, GUID));

                // With no computer ID, the single-argument ValidateLicense is called; otherwise
                // ValidateLicenseEx also receives the computer ID.
                if(string.IsNullOrEmpty(computerID)) {
                    Trace.WriteLine("STEP 1: ValidateLicense");
                    returnMsg = license.ValidateLicense(generatedKey);
                    Trace.WriteLine("result msg: " + returnMsg);
                } else {
                    Trace.WriteLine("STEP 1: ValidateLicenseEx");
                    returnMsg = license.ValidateLicenseEx(generatedKey, computerID);
                    Trace.WriteLine("result msg: " + returnMsg);
                }

                Trace.WriteLine("STEP 2: GetStatus");
                // The status is a set of bit flags, each tested below with IsTrue.
                int licenseStatus = (int)(license.GetStatus());
                          
                Trace.WriteLine("STEP 3: Verifying Status");

                // Any invalid flag wins before the demo or permanent flags are looked at; a status
                // that matches none of the tested branches leaves returnResult false.
                if(IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyInvalid)) || IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyProductInvalid)) || IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyVersionInvalid)) || IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyMachineInvalid)) || IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyTampered))) {
                    TarceWrite("  Step 3.1: IN");
                    returnResult = false;
                    Trace.WriteLine("  STEP 3.1 Result: Key is Invalid");
                } else if(IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyDemo))) {
                    TarceWrite("  Step 3.2: IN");
                    isEvaluation = true;
                    // An expired demo key returns false while isEvaluation stays true, so callers
                    // can tell an ended trial from a bad key.
                    if(IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyExpired))) {
                        TarceWrite("   Step 3.2.1: IN");
                        returnResult = false;
                        evaluationExpired = true;
                        Trace.WriteLine("  STEP 3.2.1 Result: the key has expired");
                    } else {
                        TarceWrite("  Step 3.2.2");
                        returnResult = true;
                        evaluationRemainingDays = license.DaysLeft;
                        Trace.WriteLine("  STEP 3.2.2 Result: the demo key is still valid");
                    }
                } else if(IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyPermanent))) {
                    TarceWrite("  Step 3.3: IN");
                    returnResult = true;
                    Trace.WriteLine("  STEP 3.3 Result: the key is OK");
                }

                if(returnResult) {
                    // A key that passed but is of the activation type is reported through
                    // needsActivation and returned as false, and its keys are not stored.
                    if(license.LicenseType == ELicenseType.Activation) {
                        TarceWrite("  Step 4.1: IN");
                        needsActivation = true;
                        returnResult = false;
                        Trace.WriteLine("  STEP 4.1: Key needs activation");
                    } else {
                        TarceWrite(" Step 4.2");
                        Trace.WriteLine(string.Format("Storing license keys to system. activationkey: {0} ; computerKey: {1}", MaskSecret(activationKey), MaskSecret(computerKey)));
                        // Stores the parameter values, not the fields, so the startup path
                        // re-stores the same keys it just read.
                        license.StoreKeys(activationKey, computerKey);
                        Trace.WriteLine("  STEP 4.2: Key is stored");
                    }
                }

                TarceWrite("STEPS COMPLETED");
            } catch(Exception excp) {
                Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
                // Appends the exception text to whatever message the library returned before the
                // throw.
                returnMsg = string.Format("{0} {1}", returnMsg, excp.Message);
            } catch {
                Trace.TraceError("Error while validating the license.");
            }

            Trace.WriteLine("LicenseValidator.ValidateLicense: End");
            return returnResult;
        }

        /// <summary>
        /// Always returns true; callers ignore the value.
        /// </summary>
        private bool TarceWrite(string dataToWrite){
            if(!string.IsNullOrEmpty(dataToWrite))
                Trace.WriteLine(dataToWrite);
            return true;
        }

        /// <summary>
        /// The product name is taken from the caller rather than from the license; secret keys are
        /// masked, while the public key is logged in full.
        /// </summary>
        public bool TraceWriteDef(string productName){
            Trace.WriteLine("");
            Trace.WriteLine("...Product Definition ...");

            if(license == null) {
                return false;
            }
            Trace.WriteLine(string.Format("    ID: {0}", license.ProductID));
            Trace.WriteLine(string.Format("    Name: {0}", productName));
            Trace.WriteLine(string.Format("    GUID: {0}", license.GUID));
            Trace.WriteLine(string.Format("    EncryptionKey: {0}", MaskSecret(license.EncryptionKey)));
            Trace.WriteLine(string.Format("    PrivateKey: {0}", MaskSecret(license.PrivateKey)));
            Trace.WriteLine(string.Format("    PublicKey: {0}", license.PublicKey));
            Trace.WriteLine(string.Format("    CommunicationEncryptionKey: {0}", MaskSecret(license.CommunicationEncryptionKey)));
            Trace.WriteLine("");

            return true;
        }

        public void DeleteKeys() {
            Trace.WriteLine("LicenseValidator.ActivateUserSpecificLicense: Start");

            try {
                // Keys are deleted only while the library reports the license as currently valid.
                if(license != null && license.IsValid() ) {
                    license.DeleteKeys();
                }

            } catch(Exception excp) {
                Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
            }

            Trace.WriteLine("LicenseValidator.ActivateUserSpecificLicense: End");
        }

        /// <summary>
        /// Assigns a result on every path, so it does not return null: success carries the computer
        /// key plus the parse message, a parse failure carries the message, and an exception
        /// carries the raw response and the exception.
        /// </summary>
        public OperationResult CreateOfflineActivationKey(string webServiceUrl, string onlineActivationKey, string computerID, string computerName, string email, string userData) {
            Trace.WriteLine("LicenseValidator.CreateOfflineActivationKey: Start");

            OperationResult result = null;
            string response = string.Empty;
            try {
                license.ActivateLicenseForUser(webServiceUrl, onlineActivationKey, email, computerID, computerName, CONST_QLM_VERSION, userData, string.Empty, out response);
                ILicenseInfo info = new QlmLicenseLib.LicenseInfo();
                string infoMsg = string.Empty;
                if(license.ParseResults(response, ref info, out infoMsg)) {
                    result = new OperationResult(OperationStatusTypes.Success, info.ComputerKey);
                    result.Message = infoMsg;
                }else{
                    result = new OperationResult(OperationStatusTypes.Failed, infoMsg);
                }
            } catch (Exception excp) {
                result = new OperationResult(OperationStatusTypes.Failed, response, excp);
                Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
            }

            Trace.WriteLine("LicenseValidator.CreateOfflineActivationKey: End");
            return result;
        }

        public bool IsFeatureEnabled(int featureSetID, int featureID) {
            Trace.WriteLine("LicenseValidator.IsFeatureEnabled: Start");

            bool enabled = false;

            // The library is queried only for a valid license and in-range IDs; for example (0, 1)
            // reaches IsFeatureEnabledEx, while (0, 0) or (-1, 1) return false at once.
            if (IsLicenseValid && featureSetID >= 0 && featureID > 0) {
                try {
                    enabled = license.IsFeatureEnabledEx(featureSetID, featureID);
                } catch (Exception excp) {
                    Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
                }
            }

            Trace.WriteLine("LicenseValidator.IsFeatureEnabled: End");
            return enabled;
        }

        public bool ValidateDll(ref string response){
            Trace.WriteLine("LicenseValidator.ValidateDll: Start");

            bool result = false;
            try {
                // Returns false when the library throws; response then holds whatever the call had
                // assigned.
                result = license.ValidateFile(out response);
                Trace.WriteLine("Response: " + response);
            } catch (Exception excp) {
                Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
            }

            Trace.WriteLine("LicenseValidator.ValidateDll: End");
            return result;
        }

        public string ServerCommunicatinKey {
            get {
                Trace.WriteLine("LicenseValidator.ServerCommunicatinKey: Start");
                // The key text is rebuilt from these ASCII bytes on each read.
                byte[] bytes = {0x7B, 0x30, 0x30, 
                                0x30, 0x30, 0x30, 
                                0x30, 0x30, 0x30, 
                                0x2D, 0x30, 0x30, 
                                0x30, 0x30, 0x2D, 
                                0x30, 0x30, 0x30,
                                0x30, 0x2D, 0x30,
                                0x30, 0x30, 0x30,
                                0x2D, 0x30, 0x30,
                                0x30, 0x30, 0x30,
                                0x30, 0x30, 0x30,
                                0x30, 0x30, 0x30,
                                0x30, 0x7D};

                Trace.WriteLine("LicenseValidator.ServerCommunicatinKey: End"); 
                return (new System.Text.ASCIIEncoding()).GetString(bytes);
            }
        }

        public string GUID {
            get{
                return license.GUID;
            }
        }

        public string ActivationKey {
            get{
                return activationKey;
            }
        }

        public string ComputerKey {
            get{
                return computerKey;
            }
        }

        public bool IsEvaluation {
            get{
                return isEvaluation;
            }
        }

        public bool EvaluationExpired {
            get{
                return evaluationExpired;
            }
        }

        public int EvaluationRemainingDays {
            get{
                return evaluationRemainingDays;
            }
        }

        /// <summary>
        /// Re-queries the library status on each read, separately from the EvaluationExpired field,
        /// so it reflects the expired flag for any key type.
        /// </summary>
        public bool IsLicenseExpired {
            get {
                Trace.WriteLine("LicenseValidator.IsLicenseExpired: Start");

                bool result = false;

                if (license != null) {
                    try {
                        int licenseStatus = (int)(license.GetStatus());
                        if (IsTrue(licenseStatus, (int)(ELicenseStatus.EKeyExpired))) {
                            result = true;
                        }
                    } catch (Exception excp) {
                        Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
                    }
                }

                Trace.WriteLine("LicenseValidator.IsLicenseExpired: End");
                return result;
            }
        }

        /// <summary>
        /// Asks the library directly on each read; an exception yields false.
        /// </summary>
        public bool IsLicenseValid {
            get {
                Trace.WriteLine("LicenseValidator.IsLicenseValid: Start");

                bool result = false;

                if (license != null) {
                    try {
                        result = license.IsValid();
                    } catch (Exception excp) {
                        Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
                    }
                }
                
                Trace.WriteLine("LicenseValidator.IsLicenseValid: End");
                return result;
            }
        }

        public void ReleaseLicense(string webServiceUrl, string computerId, out string response) {
            Trace.WriteLine("LicenseValidator.ReleaseLicense: Start");
            response = string.Empty;
            // Release is skipped silently, leaving response empty, unless a key was loaded by
            // ValidateLicenseAtStartup.
            if(license != null && !string.IsNullOrEmpty(activationKey)){
                try {
                    license.ReleaseLicense(webServiceUrl, this.activationKey, computerId, out response);
                } catch(Exception excp) {
                    Trace.TraceError("Error Details: {0} Stack: {1}", excp.Message, excp.StackTrace);
                    response = string.Format("Unable to release license. {0}", excp.Message);
                }
            }
            Trace.WriteLine("LicenseValidator.ReleaseLicense: End");
        }

        #region Private Helper Methods

        /// <summary>
        /// True when the masked value equals either argument: status 6 with flag 2 gives 6 &amp; 2
        /// = 2, which equals the flag, so true; with flag 1 it gives 0, which equals neither, so
        /// false. A status of 0 returns true for any flag, because 0 &amp; flag equals the status.
        /// </summary>
        private bool IsTrue(int nVal1, int nVal2)
        {
            if (((nVal1 & nVal2) == nVal1) 
                || ((nVal1 & nVal2) == nVal2))
                return true;

            return false;
        }

        /// <summary>
        /// Logs only whether a secret is present; a fixed mask also hides its length.
        /// </summary>
        private static string MaskSecret(string secret)
        {
            return string.IsNullOrEmpty(secret) ? "(empty)" : "****";
        }

        #endregion
    }
}
