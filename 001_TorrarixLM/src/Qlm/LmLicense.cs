/*
 * Drives product licensing on top of a `LicenseValidator` and a per-product `RegistryUtility`. It
 * defines a product, activates trial, offline, online and floating licenses, and rechecks a stored
 * license at startup. `DefineProduct` must run first: it builds the registry store from the
 * product id and version, fixes server or floating mode, and creates the validator.
 * `ValidateLicense` and `GetEnabledFeatures` abort until that has succeeded. Each activation path
 * records the license type and computer ID in fields and persists them through
 * `WriteRegistryData`. `ReadRegistryData` reloads those fields, and the `LicenseType`,
 * `IsAlreadyRegistered` and `DaysLeftInExpiry` getters call it before answering, so reading them
 * also changes shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.IO;
using System.Diagnostics;

using Torrarix.LM.Model;

namespace Torrarix.LM.Qlm
{
    /// <summary>
    /// Implements ILicense as a stateful object. The shared fields below are the license state;
    /// they are read and rewritten by nearly every method, and the registry keeps a copy of them
    /// between runs.
    /// </summary>
    internal class LmLicense : ILicense
    {        
        /// <summary>
        /// Computer ID bound to the current license and written under RegKeyNames.ComputerID. It is
        /// cleared before each activation attempt and reloaded by ReadRegistryData; trial
        /// activation leaves it empty.
        /// </summary>
        private string mComputerID = string.Empty;
        /// <summary>
        /// Validator created by DefineLicense and replaced on each DefineProduct call. A null value
        /// is treated as "product not defined" by the public entry points.
        /// </summary>
        private LicenseValidator mQlmLicense;
        /// <summary>
        /// Current license type, with None meaning no license. It is persisted as the enum name and
        /// parsed back by ReadRegistryData. ValidateLicense sets it before calling the private
        /// activation routines, which check it as a precondition.
        /// </summary>
        private LicenseTypes mLicenseType;
        /// <summary>
        /// Set once a trial is found expired and persisted under RegKeyNames.IsTrialExpired. While
        /// it is true, CreateTrialLicense refuses a new trial. ReadRegistryData resets it to false
        /// before reloading it.
        /// </summary>
        private bool mIsTrialExpired;
        /// <summary>
        /// Web service address for floating activation and release. ActivateLicense and
        /// UnRegisterFloatingLicense abort with a message when it is missing.
        /// </summary>
        private Uri mFloatingServerUri;
        /// <summary>
        /// Web service address used only for online activation in server mode.
        /// </summary>
        private Uri mServerBasedUri;
        /// <summary>
        /// Trial key copied from ProductDefinition.TrialLicenseKey by DefineProduct.
        /// CreateTrialLicense aborts when it is null or empty.
        /// </summary>
        private string mTrailLicenseKey = string.Empty;

        /// <summary>
        /// Server mode, taken from ProductDefinition.IsServerDefinition and passed to the
        /// validator's DefineProduct. When true, only trial, offline and online licenses are
        /// accepted. When false, only floating licenses are accepted.
        /// </summary>
        private bool mIsServerDefinition = true;
        /// <summary>
        /// Registry store for the defined product, rebuilt by each DefineProduct call. It is set to
        /// null if creating its key fails, and the read and write helpers then abort.
        /// </summary>
        private RegistryUtility mRegistryUtility;

        /// <summary>
        /// Null until BackwardCompatible runs. Item1 enables scanning the isolated storage license
        /// files, and Item2 is the computer ID those files are validated against.
        /// </summary>
        private Tuple<bool, string> mBackwardCompatibility;
        /// <summary>
        /// Set by DefineLicense before its single retry and not reset anywhere in this class. As a
        /// result, at most one retry happens over the object's lifetime, counting both
        /// DefineProduct and CreateOfflineActivationKey.
        /// </summary>
        private bool mIsProductDefinedMoreThanOnce;
        /// <summary>
        /// Outcome of the last DefineLicense call. Together with a non-null mQlmLicense, it gates
        /// startup validation, activation and feature queries.
        /// </summary>
        private bool mIsProductDefinedSuccessfully;

        /// <summary>
        /// Only traces. The object cannot do anything useful until DefineProduct has been called.
        /// </summary>
        public LmLicense ()
        {
            Trace.WriteLine("LmLicense.LmLicense()");
        }

        #region ILicense mehtods

        /// <summary>
        /// Runs only through ValidateLicense, which has just set mLicenseType to TrialLicense. The
        /// checks run in this order: the trial has not already expired, a trial key exists, and the
        /// mode and type fit. On success the type is persisted as TrialLicense with an empty
        /// computer ID.
        /// </summary>
        private OperationResult CreateTrialLicense()
        {            
            Trace.WriteLine("LmLicense.CreateTrialLicense: Start");
            OperationResult result = null;            
            string mesg = string.Empty;
            // mIsTrialExpired comes from the registry or from startup validation, so a machine
            // whose trial has expired cannot start another trial.
            if (this.mIsTrialExpired)
            {                
                mesg = "Trial license is only allowed for first time activation, please select another license type.";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else if (string.IsNullOrEmpty(this.mTrailLicenseKey))
            {                
                mesg = "Please provide trial license key.";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else if (!this.mIsServerDefinition || this.mLicenseType != LicenseTypes.TrialLicense)
            {                
                // This fails in floating mode, or when the type was not set to TrialLicense just
                // before this call.
                mesg = "Please select valid license type.";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }            
            else
            {
                // isWebValid is passed by ref only to meet the validator's signature; nothing here
                // reads it afterwards.
                bool isWebValid = false;
                bool isValidLicense = false;

                // Cleared first so that a failed validation leaves no license in memory. The
                // computer ID stays empty for trials, so the registry stores an empty ComputerID.
                this.mComputerID = string.Empty;
                this.mLicenseType = LicenseTypes.None;                

                try
                {
                    // Passes the trial key with an empty computer key and an empty computer ID.
                    // mesg receives the validator's text, which is appended to the failure message
                    // below.
                    isValidLicense = this.mQlmLicense.ValidateLicense(this.mTrailLicenseKey, string.Empty, string.Empty, ref isWebValid, ref mesg);
                    if (isValidLicense)
                    {
                        this.mLicenseType = LicenseTypes.TrialLicense;
                        // Persists LicenseType and then ComputerID. A failing result from this
                        // call is returned to the caller unchanged.
                        result = this.WriteRegistryData();

                        // Only a successful registry write is replaced by the activation message.
                        // Any other result passes through with its own status and message.
                        if ((result != null) && (result.OperationStatus == OperationStatusTypes.Success))
                        {                            
                            mesg = "Trial license is activated successfully.";
                            result = new OperationResult(OperationStatusTypes.Success, mesg);
                            Trace.WriteLine(mesg);
                        }
                        else
                        {
                            // The LicenseType write reported failure, so the in-memory type
                            // returns to None to match what was stored.
                            this.mLicenseType = LicenseTypes.None;                            
                        }
                    }
                    else
                    {                        
                        mesg = "Failed to create trial license. " + mesg;
                        result = new OperationResult(OperationStatusTypes.Failed, mesg);
                        Trace.WriteLine(mesg);
                    }
                }
                catch (Exception ex)
                {                    
                    // Validator exceptions become a Failed result that carries the exception,
                    // rather than propagating.
                    result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
            }
            Trace.WriteLine("LmLicense.CreateTrialLicense: End");
            return result;
        }

        /// <summary>
        /// Returns true when there is nothing to deactivate: either no validator exists or its
        /// license is already invalid. Otherwise it asks the validator to delete its keys, and
        /// reports success only if the license then reads as invalid.
        /// </summary>
        private bool DeactivateLicense(string computerID)
        {
            Trace.WriteLine("LmLicense.DeactivateLicense: Start");
            bool result = false;

            // The null check comes first, so IsLicenseValid is never read on a missing validator.
            if (this.mQlmLicense == null || !this.mQlmLicense.IsLicenseValid)
            {
                result = true;
            }
            else
            {
                // Neither mLicenseType nor the registry entries are changed here; only the
                // validator's keys are deleted.
                this.mQlmLicense.DeleteKeys();
                result = !this.mQlmLicense.IsLicenseValid;
            }
            Trace.WriteLine("LmLicense.DeactivateLicense: End");
            return result;
        }

        /// <summary>
        /// Enables, once per instance, acceptance of licenses found in isolated storage files,
        /// validated against the given computer ID. DefineProduct only skips creating the registry
        /// key if this call came first. ValidateLicenseAtStartUp uses the flag only while that key
        /// is absent.
        /// </summary>
        public OperationResult BackwardCompatible(string computerID)
        {
            Trace.WriteLine("LmLicense.BackwardCompatible: Start");
            OperationResult result = null;
            // A second call returns Aborted and keeps the first computer ID, so the stored ID
            // cannot be replaced.
            if (this.mBackwardCompatibility == null)
            {
                this.mBackwardCompatibility = new Tuple<bool, string>(true, computerID);
                result = new OperationResult(OperationStatusTypes.Success, this.mBackwardCompatibility);
                result.Message = "Backward compatiblility will now be supported for previously activated licenses.";
                // Trace.WriteLine(string, string) treats the second argument as a category, so the
                // computer ID is written as the category label.
                Trace.WriteLine(result.Message, "ComputerID: " + computerID);
            }
            else if (this.mBackwardCompatibility != null)
            {
                // The existing tuple is returned as the result data so the caller can see which ID
                // is in force.
                result = new OperationResult(OperationStatusTypes.Aborted, this.mBackwardCompatibility);                
                result.Message = "Please call this method only once for supporting backward compatibility for previously activated licenses.";
                Trace.WriteLine("BackWard compatibility is already supported.", "ComputerID: " + this.mBackwardCompatibility.Item2);
            }
            Trace.WriteLine("LmLicense.BackwardCompatible: End");
            return result;
        }

        /// <summary>
        /// Rechecks a previously activated license. The choice is made in this order: product
        /// defined, the backward-compatibility path, the registry read, no license, floating in
        /// floating mode, and server-mode types. Any other combination is Aborted. This is called
        /// from IsAlreadyRegistered.
        /// </summary>
        private OperationResult ValidateLicenseAtStartUp()
        {
            Trace.WriteLine("LmLicense.ValidateLicenseAtStartUp: Start");
            OperationResult result = null;
            bool isWebValid = false;
            bool isValidLicense = false;
            string mesg = string.Empty;

            // A validator can exist while definition failed, because DefineLicense assigns the
            // validator before defining; both parts of the condition are needed.
            if (this.mQlmLicense == null || !this.mIsProductDefinedSuccessfully)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "Please define your product.");
                Trace.WriteLine("LmLicense.ValidateLicenseAtStartUp: End");
                return result;
            }

            // This path applies when the registry key is still missing and compatibility is
            // enabled. That happens when DefineProduct skipped creating the key, so the old files
            // are scanned instead of reading the registry.
            if (this.mRegistryUtility != null && !this.mRegistryUtility.RegistryExist && this.mBackwardCompatibility != null && this.mBackwardCompatibility.Item1)
            {
                result = this.ValidateLicenseWithBackwardCompatibility();
                Trace.WriteLine("LmLicense.ValidateLicenseAtStartUp: End");
                return result;
            }            

            // ReadRegistryData resets and then reloads the type, computer ID and expiry flag. A
            // missing registry utility or a failed read is reported as this single Aborted
            // message.
            result = this.ReadRegistryData();
            if (result == null || result.OperationStatus != OperationStatusTypes.Success)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "Unable to read registry data.");
                Trace.WriteLine(result.Message);
            }
            else if (this.mLicenseType == LicenseTypes.None)
            {                
                // A successful read with no LicenseType entry, or with text that does not parse as
                // LicenseTypes, ends here.
                result = new OperationResult(OperationStatusTypes.Aborted, "No License found on your machine.");
                Trace.WriteLine(result.Message);
            }
            else if (!this.mIsServerDefinition && this.mLicenseType == LicenseTypes.FloatingLicense)
            {
                // In floating mode the stored license goes through RegisterFloatingLicense, which
                // may request a new seat from the floating server.
                result = this.RegisterFloatingLicense();
                Trace.WriteLine(result.Message);
            }            
            else if (this.mIsServerDefinition && (this.mLicenseType == LicenseTypes.OfflineLicense
                        || this.mLicenseType == LicenseTypes.OnLineLicense
                        || this.mLicenseType == LicenseTypes.TrialLicense))
            {
                // Reached for trial, offline or online licenses in server mode.
                try
                {
                    // Validates against the computer ID just loaded from the registry. For a trial
                    // this ID is empty.
                    isValidLicense = this.mQlmLicense.ValidateLicenseAtStartup(this.mComputerID, ref isWebValid, ref mesg);
                    if (isValidLicense)
                    {                        
                        result = new OperationResult(OperationStatusTypes.Success, mesg);
                        Trace.WriteLine(mesg);
                    }
                    else
                    {
                        // This branch runs only the first time an expired trial is detected. The
                        // expiry is persisted so that later startups report the validator's own
                        // message and CreateTrialLicense refuses.
                        if (!this.mIsTrialExpired && this.mLicenseType == LicenseTypes.TrialLicense && this.mQlmLicense.IsLicenseExpired)
                        {                            
                            result = new OperationResult(OperationStatusTypes.Failed, "Your trial license is expired. Please activate your license.");
                            this.mIsTrialExpired = true;
                            // bool.ToString yields "True" or "False", which bool.TryParse in
                            // ReadRegistryData reads back.
                            this.mRegistryUtility.Write(RegKeyNames.IsTrialExpired, this.mIsTrialExpired.ToString());
                            Trace.WriteLine(result.Message);
                        }
                        else
                        {                            
                            result = new OperationResult(OperationStatusTypes.Failed, mesg);
                            Trace.WriteLine(mesg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
            }
            else
            {
                // Reached by mismatches such as a stored FloatingLicense in server mode, or a
                // stored trial, offline or online license in floating mode.
                result = new OperationResult(OperationStatusTypes.Aborted, "License type is not valid.");
                Trace.WriteLine(result.Message);
            }
            Trace.WriteLine("LmLicense.ValidateLicenseAtStartUp: End");
            return result;
        }

        /// <summary>
        /// Looks for a license in isolated storage files named after the product GUID. Each key
        /// read from those files is tried in turn until one validates, and the outcome is written
        /// to the registry. The guards repeat the startup checks because this method can also be
        /// reached on its own.
        /// </summary>
        private OperationResult ValidateLicenseWithBackwardCompatibility()
        {
            Trace.WriteLine("LmLicense.ValidateLicenseWithBackwardCompatibility: Start");
            OperationResult result = null;
            bool isWebValid = false;
            bool isValidLicense = false;
            string mesg = string.Empty;

            string activationKey = string.Empty;
            string computerKey = string.Empty;
            
            if (this.mQlmLicense == null || !this.mIsProductDefinedSuccessfully)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "Please define your product.");
                Trace.WriteLine(result.Message);
                Trace.WriteLine("LmLicense.ValidateLicenseWithBackwardCompatibility: End");
                return result;
            }

            // Item1 is always true when the tuple exists, since BackwardCompatible only ever
            // stores true; the check also covers the null case.
            if (this.mBackwardCompatibility == null || !this.mBackwardCompatibility.Item1)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "You have not allowed the license for Backward compatibility.");
                Trace.WriteLine(result.Message);
                Trace.WriteLine("LmLicense.ValidateLicenseWithBackwardCompatibility: End");
                return result;
            }

            // The registry is needed to record whatever the scan finds.
            if (this.mRegistryUtility == null)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "Please define your registry utility according to your product.");
                Trace.WriteLine(result.Message);
                Trace.WriteLine("LmLicense.ValidateLicenseWithBackwardCompatibility: End");
                return result;
            }

            // The key may have been left uncreated by DefineProduct when compatibility was
            // enabled, so it is created here before any write.
            if (!this.mRegistryUtility.RegistryExist)
            {
                result = this.mRegistryUtility.CreateRegistryIfNotExists();
                if (result == null || result.OperationStatus != OperationStatusTypes.Success)
                {                    
                    result = new OperationResult(OperationStatusTypes.Aborted, "Unable to find or create registry key according to your product.");
                    Trace.WriteLine(result.Message);
                    Trace.WriteLine("LmLicense.ValidateLicenseWithBackwardCompatibility: End");
                    return result;
                }
            }
                        
            // The computer ID given to BackwardCompatible, not one read from the registry.
            string computerID = this.mBackwardCompatibility.Item2;
            // Distinct non-empty keys, taken from files whose content has exactly two
            // semicolon-separated parts.
            List<string> keyList = this.GetComputerKeysForCompatibility();

            // The loop stops at the first key that validates. If no files or keys exist, the loop
            // does not run and the Failed result below is returned.
            for (int index = 0; index < keyList.Count; index++)
            {
                computerKey = keyList[index];

                if (!string.IsNullOrEmpty(computerKey))
                {
                    try
                    {
                        // activationKey stays empty for every attempt; only the computer key
                        // changes between iterations.
                        isValidLicense = this.mQlmLicense.ValidateLicense(activationKey, computerKey, computerID, ref isWebValid, ref mesg);
                        if (isValidLicense)
                        {
                            // An evaluation license is stored as an active trial, and the expired
                            // flag is persisted as "False". mComputerID is left at whatever value
                            // it already held.
                            if (this.mQlmLicense.IsEvaluation)
                            {
                                this.mIsTrialExpired = false;
                                this.mLicenseType = LicenseTypes.TrialLicense;
                                this.mRegistryUtility.Write(RegKeyNames.IsTrialExpired, this.mIsTrialExpired.ToString());                                
                            }
                            else
                            {
                                // A non-evaluation license is recorded as OfflineLicense bound to
                                // the compatibility computer ID.
                                this.mComputerID = computerID;
                                this.mLicenseType = LicenseTypes.OfflineLicense;                                
                            }

                            // The Success result below rests on the validation alone; this write's
                            // result is not consulted.
                            this.WriteRegistryData();
                            
                            result = new OperationResult(OperationStatusTypes.Success, "license is activated successfully.");
                            // The LicenseType getter re-reads the registry and asks the validator
                            // again, so the traced value reflects what was just written.
                            Trace.WriteLine(string.Format("License type is: {0}", LicenseType.ToString()));
                            Trace.WriteLine(result.Message);
                            break;
                        }
                        else
                        {
                            // An invalid but expired key is recorded as an expired trial. The loop
                            // keeps going, so a later valid key overwrites this record.
                            if (this.mQlmLicense.IsLicenseExpired)
                            {
                                this.mIsTrialExpired = true;
                                this.mRegistryUtility.Write(RegKeyNames.IsTrialExpired, this.mIsTrialExpired.ToString());

                                // Stored along with the type so that the next startup reads a
                                // TrialLicense entry with the expired flag set.
                                this.mComputerID = computerID;
                                this.mLicenseType = LicenseTypes.TrialLicense;

                                this.WriteRegistryData();                                
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // One failing key does not stop the scan. The Failed result here is
                        // replaced if a later key validates.
                        result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                        Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                    }
                }
            }

            // isValidLicense holds true only if the loop broke on a valid key. Otherwise every
            // earlier result, including exception results, is replaced by this message.
            if (!isValidLicense)
            {
                result = new OperationResult(OperationStatusTypes.Failed, "Unable to find any activated license on this system.");
                Trace.WriteLine(result.Message);
            }

            Trace.WriteLine("LmLicense.ValidateLicenseWithBackwardCompatibility: End");
            return result;
        }
           
        /// <summary>
        /// Activates through a web service: an online license in server mode, or a floating license
        /// in floating mode. The first phase validates input and picks the service URL. The second
        /// phase calls the validator and, on success, persists the type and computer ID.
        /// </summary>
        private OperationResult ActivateLicense(LicenseTypes licenseType, string activationKey, string computerID, string computerName)
        {
            Trace.WriteLine("LmLicense.ActivateLicense: Start");
            OperationResult result = null;

            string serverUrl = string.Empty;
            bool isInputValid = false;

            string mesg = string.Empty;

            // The empty-key and empty-ID checks come before the type checks, so their messages
            // take precedence over the license type message.
            if (string.IsNullOrEmpty(activationKey))
            {
                isInputValid = false;
                mesg = "Please provide an activation key";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else if (string.IsNullOrEmpty(computerID))
            {
                isInputValid = false;
                mesg = "Please enter computer ID.";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else if (licenseType == LicenseTypes.FloatingLicense)
            {
                // A floating license in server mode is refused.
                if (this.mIsServerDefinition)
                {                    
                    mesg = "Please select valid license type.";
                    result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                    Trace.WriteLine(mesg);
                }                
                else
                {
                    // Floating activation sends an empty computer name whatever the caller
                    // supplied.
                    computerName = string.Empty;
                    // A missing URI becomes an empty string, which the second phase turns into an
                    // Aborted message.
                    serverUrl = this.mFloatingServerUri == null ? string.Empty : this.mFloatingServerUri.ToString();
                    isInputValid = true;
                }
            }
            else if (licenseType == LicenseTypes.OnLineLicense)
            {
                // Online activation is allowed only in server mode.
                if (this.mIsServerDefinition)
                {
                    serverUrl = this.mServerBasedUri == null ? string.Empty : this.mServerBasedUri.ToString();
                    isInputValid = true;
                }
                else
                {                    
                    mesg = "Please select valid license type.";
                    result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                    Trace.WriteLine(mesg);
                }
            }
            else
            {                
                // Trial, offline and None are not handled by this method; ValidateLicense routes
                // them elsewhere.
                mesg = "Please Select a valid License Type";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }

            // From here on, isInputValid is reused to hold the activation outcome, so it is reset
            // before the call.
            if (isInputValid)
            {
                isInputValid = false;

                // The message names the URI that the current mode needed.
                if (string.IsNullOrEmpty(serverUrl))
                {
                    if (this.mIsServerDefinition)
                    {                        
                        mesg = "Please provide server based webservice Uri.";
                    }
                    else
                    {                        
                        mesg = "Please provide floating based webservice Uri.";                        
                    }
                    result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                    Trace.WriteLine(mesg);
                }
                else
                {
                    // Cleared before the call so that a failed or throwing activation leaves no
                    // license in memory.
                    this.mLicenseType = LicenseTypes.None;
                    this.mComputerID = string.Empty;

                    Trace.WriteLine(string.Format("Server Uri: {0}", serverUrl));

                    try
                    {
                        // mesg is an out parameter here, so the validator's text replaces any
                        // earlier message.
                        isInputValid = this.mQlmLicense.ActivateUserSpecificLicense(serverUrl, activationKey, computerID, computerName, out mesg);

                        if (isInputValid)
                        {                            
                            this.mLicenseType = licenseType;
                            this.mComputerID = computerID;

                            // On success the registry result is returned with the validator's
                            // message. If the write fails, its failure result is returned, while
                            // mLicenseType keeps the new type.
                            result = this.WriteRegistryData();
                            if ((result != null) && (result.OperationStatus == OperationStatusTypes.Success))
                            {
                                result.Message = mesg;
                                Trace.WriteLine(mesg);
                            }
                        }
                        else
                        {
                            result = new OperationResult(OperationStatusTypes.Failed, mesg);
                            Trace.WriteLine(mesg);
                        }
                    }
                    catch (Exception ex)
                    {
                        result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                        Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                    }
                }
            }
            Trace.WriteLine("LmLicense.ActivateLicense: End");
            return result;
        }

        /// <summary>
        /// Activates an offline license in server mode with a key that the caller already holds.
        /// Like the trial path, it requires ValidateLicense to have set mLicenseType to
        /// OfflineLicense first.
        /// </summary>
        private OperationResult ValidateOfflineLicense(string activationKey, string computerID)
        {
            Trace.WriteLine("LmLicense.ValidateOfflineLicense: Start");
            OperationResult result = null;
            string mesg = string.Empty;

            if (string.IsNullOrEmpty(activationKey))
            {                
                mesg = "Please enter an activation key.";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else if (!this.mIsServerDefinition || this.mLicenseType != LicenseTypes.OfflineLicense)
            {                
                // This fails in floating mode, or if the type was not set to OfflineLicense just
                // before the call.
                mesg = "Please select valid license type.";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else
            {
                // isWebValid starts as true here, unlike in the other validator calls.
                bool isWebValid = true;
                bool isValidLicense = false;

                try
                {
                    // The computer key is passed as empty while the caller's computer ID is bound,
                    // so the key must match that ID.
                    isValidLicense = this.mQlmLicense.ValidateLicense(activationKey, string.Empty, computerID, ref isWebValid, ref mesg);
                    
                    if (isValidLicense)
                    {
                        this.mLicenseType = LicenseTypes.OfflineLicense;
                        this.mComputerID = computerID;

                        // The computer ID is persisted so that ValidateLicenseAtStartUp can
                        // revalidate against it on the next run.
                        result = this.WriteRegistryData();
                        if ((result != null) && (result.OperationStatus == OperationStatusTypes.Success))
                        {
                            isValidLicense = true;
                            result.Message = "Offline license is activated successfully.";
                            Trace.WriteLine(mesg);
                        }
                    }
                    else
                    {
                        // For example, if the validator returns "Invalid key", the message becomes
                        // "Failed to activate an offline License. Invalid key".
                        mesg = string.Format("Failed to activate an offline License. {0}", mesg);
                        result = new OperationResult(OperationStatusTypes.Failed, mesg);
                        Trace.WriteLine(mesg);
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the other catch blocks, this one passes the exception without a
                    // separate message string.
                    result = new OperationResult(OperationStatusTypes.Failed, ex);
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }                
            }
            Trace.WriteLine("LmLicense.ValidateOfflineLicense: Start");
            return result;
        }

        /// <summary>
        /// Used at startup for a stored floating license. It asks the validator to confirm the
        /// license with the stored computer ID. When the web check succeeds but the license is not
        /// valid, it requests the seat again through ActivateLicense, using the validator's own
        /// activation key.
        /// </summary>
        private OperationResult RegisterFloatingLicense()
        {
            Trace.WriteLine("LmLicense.RegisterFloatingLicense: Start");
            OperationResult result = null;
            bool isWebValid = false;
            string mesg = string.Empty;

            // Rechecked here because ActivateLicense applies the same mode rule to
            // FloatingLicense.
            if (!this.mIsServerDefinition && this.mLicenseType == LicenseTypes.FloatingLicense)
            {
                try
                {
                    bool IsValidLIcense = this.mQlmLicense.ValidateLicenseAtStartup(this.mComputerID, ref isWebValid, ref mesg);

                    // Reactivation happens only when the web service answered and reported the
                    // license as not valid.
                    if (isWebValid && !IsValidLIcense)
                    {
                        // The computer name is empty here, and ActivateLicense clears it for
                        // floating licenses anyway.
                        result = this.ActivateLicense(this.mLicenseType, this.mQlmLicense.ActivationKey, this.mComputerID, string.Empty);
                    }

                }
                catch (Exception ex)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
            }
            else
            {                
                // Reached when the mode is server or the stored type is not FloatingLicense.
                result = new OperationResult(OperationStatusTypes.Failed, "License type must be Floating to activate the license as floating license.");
                Trace.WriteLine(result.Message);
            }
            Trace.WriteLine("LmLicense.RegisterFloatingLicense: End");
            return result;
        }

        /// <summary>
        /// Creates a fresh validator into the ref argument, checks its libraries, and defines the
        /// product with the current server mode. If definition fails and no retry has happened yet,
        /// it calls itself once. The caller then holds the validator from the last attempt, and
        /// response carries the library check text.
        /// </summary>
        private bool DefineLicense(ProductDefinition def, ref LicenseValidator lmLicense, 
            ref string response)
        {
            Trace.WriteLine("LmLicense.DefineLicense: Start");            
                        
            bool IsValidProductDefinition = false;                                   
            // The ref assignment happens before any check, so the caller's field points at this
            // new validator even if definition fails or throws.
            lmLicense = new LicenseValidator();
            Trace.WriteLine("");
            Trace.WriteLine("...Product Defines By User...");
            Trace.WriteLine("    ID: " + def.Id);
            Trace.WriteLine("    Name: " + def.Name);
            Trace.WriteLine("    Major: " + def.MajorVersion);
            Trace.WriteLine("    Minor: " + def.MinorVersion);
            Trace.WriteLine("    Build: " + def.BuildVersion);
            Trace.WriteLine("    GUID: " + def.GUID);
            // The encryption key is masked in the trace while the other definition fields are
            // written out.
            Trace.WriteLine("    EncryptionKey: ***");
            Trace.WriteLine("    PublicKey: " + def.PublicKey);
            Trace.WriteLine("");

            // Product definition is attempted only after the library check passes. Otherwise
            // IsValidProductDefinition stays false, which can trigger the retry.
            bool isValidDll = lmLicense.ValidateDll(ref response);
            if (isValidDll)
            {
                // BuildVersion is traced but not passed here; it only affects the registry
                // location chosen in DefineProduct.
                IsValidProductDefinition = lmLicense.DefineProduct(def.Id, def.Name, def.MajorVersion, def.MinorVersion, def.EncryptionKey, def.GUID, def.PublicKey, this.mIsServerDefinition);
                if (IsValidProductDefinition)
                {
                    Trace.WriteLine("Product is defined Sucessfully !!!");
                }
                else
                {
                    Trace.WriteLine("Unable to define product !!!");
                }
            }
            else
            {
                Trace.WriteLine("Unable to validate dll files");
            }
            
            lmLicense.TraceWriteDef(def.Name);
            // The retry guard is the instance flag, so the recursion is at most one level deep.
            if (!IsValidProductDefinition && !this.mIsProductDefinedMoreThanOnce)
            {
                Trace.WriteLine("");
                Trace.WriteLine("    Redifining the product as it was not defined successfully for the first time...");
                this.mIsProductDefinedMoreThanOnce = true;
                // The retry builds another new validator, replacing the one from the failed
                // attempt through the ref argument.
                IsValidProductDefinition = this.DefineLicense(def, ref lmLicense, ref response);                
            }

            Trace.WriteLine("LmLicense.DefineLicense: End");            
            return IsValidProductDefinition;
        }

        /// <summary>
        /// Turns the GUID-named license files into a list of candidate computer keys for
        /// ValidateLicenseWithBackwardCompatibility. Order follows the file list. Files that cannot
        /// be read are traced and skipped.
        /// </summary>
        private List<string> GetComputerKeysForCompatibility()
        {
            Trace.WriteLine("LmLicense.GetComputerKeysForCompatibility: Start");
            List<string> keyList = new List<string>();
            // Returns the matching file paths, or an empty list when the validator's GUID is
            // empty.
            List<string> filelist = this.GetLicenseFilePathAganistGUID();

            for (int index = 0; index < filelist.Count; index++)
            {
                string file = filelist[index];
                // The path is rechecked with File.Exists, since a file may disappear between the
                // search and the read.
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    try
                    {
                        string readedText = File.ReadAllText(file);
                        string[] values = null;
                        string key = string.Empty;
                        if (!string.IsNullOrEmpty(readedText))
                        {
                            // For example, "AAA;BBB" gives two parts and adds AAA and BBB. "AAA;"
                            // adds only AAA, because the empty part is skipped.
                            values = readedText.Split(';');
                            // Content with one part or with three or more parts, such as "A;B;C",
                            // is ignored entirely.
                            if (values == null || values.Count() != 2)
                            {
                                continue;
                            }

                            for (int key_index = 0; key_index < values.Count(); key_index++)
                            {
                                key = values[key_index];
                                // Duplicates across files are dropped, so each key is validated
                                // only once.
                                if (!string.IsNullOrEmpty(key) && !keyList.Contains(key))
                                {
                                    keyList.Add(key);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is swallowed, so one unreadable file does not stop the
                        // remaining files from being read.
                        Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                    }
                }
            }
            Trace.WriteLine("LmLicense.GetComputerKeysForCompatibility: End");
            return keyList;
        }

        /// <summary>
        /// Searches the per-user and machine-wide application data folders, each under an
        /// IsolatedStorage subfolder and recursively, for files whose name is the validator's GUID.
        /// It relies on mQlmLicense being non-null, which the calling path checks first.
        /// </summary>
        private List<string> GetLicenseFilePathAganistGUID()
        {
            Trace.WriteLine("LmLicense.GetLicenseFilePathAganistGUID: Start");

            string isoFolder = "IsolatedStorage";
            List<string> _filepathList = new List<string>();
            List<string> _directoryList = new List<string>();

            // The GUID is used as the file name search pattern, so only files named exactly after
            // it are returned.
            string GUID = this.mQlmLicense.GUID;
            if (string.IsNullOrEmpty(GUID))
            {
                Trace.WriteLine("LmLicense.GetLicenseFilePathAganistGUID: End");
                return _filepathList;
            }

            // The per-user folder is added first, so its files come before the machine-wide ones
            // in the returned list.
            Environment.SpecialFolder spFolder = Environment.SpecialFolder.ApplicationData;
            try
            {
                _directoryList.Add(Path.Combine(Environment.GetFolderPath(spFolder), isoFolder));
                spFolder = Environment.SpecialFolder.CommonApplicationData;
                _directoryList.Add(Path.Combine(Environment.GetFolderPath(spFolder), isoFolder));

                for (int index = 0; index < _directoryList.Count; index++)
                {
                    // Missing folders are skipped without error.
                    bool directoryExit = Directory.Exists(_directoryList[index]);
                    if (directoryExit)
                    {
                        try
                        {
                            // SearchOption.AllDirectories descends into every subfolder, because
                            // the files sit at varying depths.
                            string[] filePaths = Directory.GetFiles(_directoryList[index], GUID, SearchOption.AllDirectories);
                            if (filePaths != null)
                            {
                                _filepathList.AddRange(filePaths);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in one folder, such as access being denied, is traced, and
                            // the other folder is still searched.
                            Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception lEx)
            {
                Trace.TraceError("Error Details: {0} Stack: {1}", lEx.Message, lEx.StackTrace);
            }

            Trace.WriteLine("LmLicense.GetLicenseFilePathAganistGUID: End");
            return _filepathList;
        }
                                                
        /// <summary>
        /// Persists mLicenseType as its enum name, then mComputerID. For example, an offline
        /// activation writes "OfflineLicense" and the given computer ID. Callers must set both
        /// fields before calling.
        /// </summary>
        private OperationResult WriteRegistryData()
        {
            Trace.WriteLine("LmLicense.WriteRegistryData: Start");
            OperationResult result = null;

            if (this.mRegistryUtility == null)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "Please define your registry utility according to your product.");
                Trace.WriteLine(result.Message);
                Trace.WriteLine("LmLicense.WriteRegistryData: End");
                return result;
            }

            // The returned result is the LicenseType write's; the ComputerID write is attempted
            // only after it succeeds.
            result = this.mRegistryUtility.Write(RegKeyNames.LicenseType, this.mLicenseType.ToString());
            if ((result != null) && (result.OperationStatus == OperationStatusTypes.Success))
            {
                // This write's own result is not returned, so the caller sees success based on the
                // type write alone.
                this.mRegistryUtility.Write(RegKeyNames.ComputerID, this.mComputerID);
            }
            Trace.WriteLine("LmLicense.WriteRegistryData: End");
            return result;
        }

        /// <summary>
        /// Reloads the license type, computer ID and trial-expired flag from the registry into the
        /// fields. The fields are reset first, so a missing utility or a failed read leaves None,
        /// empty and false.
        /// </summary>
        private OperationResult ReadRegistryData()
        {
            Trace.WriteLine("LmLicense.ReadRegistryData: Start");
            OperationResult result = null;

            string licenseType = string.Empty;
            Dictionary<RegKeyNames, string> regData = null;
            // The reset happens before the null check, so even the Aborted path clears the
            // in-memory license.
            this.mComputerID = string.Empty;
            this.mIsTrialExpired = false;
            this.mLicenseType = LicenseTypes.None;

            if (this.mRegistryUtility == null)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "Please define your registry utility according to your product.");
                Trace.WriteLine(result.Message);
                Trace.WriteLine("LmLicense.ReadRegistryData: End");
                return result;
            }

            // ReadAll fills a dictionary keyed by RegKeyNames. Keys that are absent simply keep
            // the reset values.
            result = this.mRegistryUtility.ReadAll(out regData);
            if ((result != null) && (result.OperationStatus == OperationStatusTypes.Success))
            {                
                RegKeyNames x = RegKeyNames.LicenseType;
                if ((regData.ContainsKey(x)) && (!string.IsNullOrEmpty(regData[x])))
                {
                    licenseType = regData[x];
                    try
                    {
                        // Enum.Parse is case-sensitive here, so "offlinelicense" throws and is
                        // mapped to None by the catch below.
                        this.mLicenseType = (LicenseTypes)Enum.Parse(typeof(LicenseTypes), licenseType);
                    }
                    catch (Exception)
                    {
                        this.mLicenseType = LicenseTypes.None;
                    }
                }
                else
                {
                    // A missing or empty LicenseType entry means no license.
                    this.mLicenseType = LicenseTypes.None;
                }

                x = RegKeyNames.ComputerID;
                if ((regData.ContainsKey(x)) && (!string.IsNullOrEmpty(regData[x])))
                {
                    // The computer ID is taken only when it is non-empty, so a trial's empty ID
                    // keeps the reset value.
                    this.mComputerID = regData[x];
                }

                x = RegKeyNames.IsTrialExpired;
                if ((regData.ContainsKey(x)) && (!string.IsNullOrEmpty(regData[x])))
                {
                    // TryParse writes straight into the field. For example, "True" sets it to true
                    // and "False" sets it to false.
                    if (!bool.TryParse(regData[x], out this.mIsTrialExpired))
                    {
                        // Text that is not a boolean, such as "yes", is treated as expired rather
                        // than as a fresh trial.
                        this.mIsTrialExpired = true;
                    }
                }

                result = new OperationResult(OperationStatusTypes.Success, "Key Values are readed successfully.");
                Trace.WriteLine(result.Message);
            }
            // On the success path the message traced is the one just built. A failed ReadAll is
            // traced with its exception when it has one.
            if (result != null)
            {
                if (result.ExceptionObject != null)
                {
                    Exception x = result.ExceptionObject;
                    Trace.TraceError("Error Details: {0} Stack: {1}", x.Message, x.StackTrace);
                }
                else
                {
                    Trace.WriteLine(result.Message);
                }
            }
            Trace.WriteLine("LmLicense.ReadRegistryData: End");
            return result;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Must be the first call. It builds the registry store for the product id and version,
        /// creates the key when needed, sets the mode, and defines the validator. It also stores
        /// the trial key. Calling it again replaces the registry utility and the validator.
        /// </summary>
        public OperationResult DefineProduct(ProductDefinition def)
        {
            Trace.WriteLine("LmLicense.DefineProduct: Start");
            string mesg = string.Empty;            
            string response = string.Empty;
            OperationResult result = null;

            // Without a definition the earlier state is kept unchanged, including any validator.
            if (def == null)
            {                
                mesg = "Please provide product definition.";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
                Trace.WriteLine("LmLicense.DefineProduct: End");
                return result;
            }

            this.mRegistryUtility = null;
            // The registry location depends on the id and on the major, minor and build versions,
            // so each version keeps its own license record.
            this.mRegistryUtility = new RegistryUtility(def.Id, def.MajorVersion, def.MinorVersion, def.BuildVersion);

            if (!this.mRegistryUtility.RegistryExist)
            {
                // When BackwardCompatible was called first, key creation is deferred. That keeps
                // RegistryExist false, so that startup scans the old license files.
                if (this.mBackwardCompatibility == null || !this.mBackwardCompatibility.Item1)
                {
                    result = this.mRegistryUtility.CreateRegistryIfNotExists();
                    if (result == null || result.OperationStatus != OperationStatusTypes.Success)
                    {                        
                        // The utility is dropped on failure, so the read and write helpers abort
                        // until DefineProduct succeeds.
                        this.mRegistryUtility = null;
                        result = new OperationResult(OperationStatusTypes.Aborted, "Please define your registry utility according to your product.");
                        Trace.WriteLine("LmLicense.DefineProduct: End");
                        return result;
                    }
                }
            }

            // This must be set before DefineLicense, which passes the mode to the validator's
            // DefineProduct.
            this.mIsServerDefinition = def.IsServerDefinition;
            // DefineLicense assigns a new validator through the ref argument, so the previous one
            // is discarded even if definition fails.
            this.mQlmLicense = null;
            try
            {
                this.mIsProductDefinedSuccessfully = this.DefineLicense(def, ref this.mQlmLicense, ref response);

                if (!string.IsNullOrEmpty(response))
                {
                    Trace.WriteLine("");
                    Trace.WriteLine(response);
                    Trace.WriteLine("");
                }

                // The trial key is stored whether or not definition succeeded.
                this.mTrailLicenseKey = def.TrialLicenseKey;

                // Only whether a trial key exists is traced, never the key itself.
                Trace.WriteLine(string.Format("    TrailLicenseKey: {0}", string.IsNullOrEmpty(this.mTrailLicenseKey) ? string.Empty : "***"));

                if (this.mIsProductDefinedSuccessfully)
                {
                    mesg = "Product is defined successfully.";
                    result = new OperationResult(OperationStatusTypes.Success, mesg);
                    Trace.WriteLine(mesg);
                }
                else
                {
                    mesg = "Unable to define the product.";
                    result = new OperationResult(OperationStatusTypes.Failed, mesg);
                    Trace.WriteLine(mesg);
                }
            }
            catch (Exception ex)
            {
                mesg = "Product is not defined successfully.";
                result = new OperationResult(OperationStatusTypes.Failed, mesg, ex);                
                Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }
            Trace.WriteLine("LmLicense.DefineProduct: End");
            return result;
        }

        /// <summary>
        /// Public activation entry point. It first records "no license" in memory and in the
        /// registry, then dispatches on the requested type. Each case sets mLicenseType before
        /// calling its routine, because those routines check it. A failed attempt therefore still
        /// erases the previous license record.
        /// </summary>
        public OperationResult ValidateLicense(LicenseTypes licenseType, string activationKey, string computerID, string computerName)
        {
            Trace.WriteLine("LmLicense.ValidateLicense: Start");
            OperationResult result = null;
            OperationStatusTypes resultType = OperationStatusTypes.Failed;
            
            string mesg = string.Empty;

            if (this.mQlmLicense == null || !this.mIsProductDefinedSuccessfully)
            {               
                mesg = "Please define your product.";                
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
                Trace.WriteLine("LmLicense.ValidateLicense: End");
                return result;
            }
            
            // Writing None and an empty ID here means that a failed activation leaves
            // ValidateLicenseAtStartUp seeing "No License found".
            this.mComputerID = string.Empty;
            this.mLicenseType = LicenseTypes.None;
            // If this write fails, for example because no registry utility exists, its result is
            // returned and no activation is attempted.
            result = this.WriteRegistryData();

            if (result != null && result.OperationStatus == OperationStatusTypes.Success)
            {
                Trace.WriteLine(string.Format("License type is {0}", licenseType));
                switch (licenseType)
                {
                    // None leaves the cleared record in place and returns Aborted.
                    case LicenseTypes.None:
                        resultType = OperationStatusTypes.Aborted;
                        mesg = "Please select a valid license type.";                        
                        result = new OperationResult(resultType, mesg);
                        Trace.WriteLine(mesg);
                        break;

                    // The trial path uses the trial key from DefineProduct and ignores
                    // activationKey, computerID and computerName.
                    case LicenseTypes.TrialLicense:
                        this.mLicenseType = licenseType;
                        result = this.CreateTrialLicense();
                        break;

                    // The offline path uses activationKey and computerID but not computerName.
                    case LicenseTypes.OfflineLicense:
                        this.mLicenseType = licenseType;
                        result = this.ValidateOfflineLicense(activationKey, computerID);
                        break;

                    // Online and floating both go through the web service activation.
                    // ActivateLicense checks that the mode fits the type.
                    case LicenseTypes.OnLineLicense:
                        this.mLicenseType = licenseType;
                        result = this.ActivateLicense(licenseType, activationKey, computerID, computerName);
                        break;

                    case LicenseTypes.FloatingLicense:
                        this.mLicenseType = licenseType;
                        result = this.ActivateLicense(licenseType, activationKey, computerID, computerName);
                        break;
                }
            }
            Trace.WriteLine("LmLicense.ValidateLicense: End");
            return result;
        }

        /// <summary>
        /// Releases the floating seat held by the stored computer ID through the floating web
        /// service. The stored license type and registry entries are left unchanged. Success means
        /// only that ReleaseLicense did not throw; its message is returned as it stands.
        /// </summary>
        public OperationResult UnRegisterFloatingLicense()
        {
            Trace.WriteLine("LmLicense.UnRegisterFloatingLicense: Start");
            OperationResult result = null;
            OperationStatusTypes resultType;
            
            Exception returnEx = null;
            string mesg = string.Empty;

            // mLicenseType reflects the last registry read or activation, so a floating license
            // must have been loaded or activated in this session.
            if (!this.mIsServerDefinition && this.mLicenseType == LicenseTypes.FloatingLicense)
            {
                if (this.mFloatingServerUri == null || string.IsNullOrEmpty(this.mFloatingServerUri.ToString()))
                {                    
                    resultType = OperationStatusTypes.Aborted;
                    mesg = "Please provide floating based webservice Uri.";
                }
                else
                {
                    try
                    {
                        // The validator's message is returned as the result message.
                        this.mQlmLicense.ReleaseLicense(this.mFloatingServerUri.ToString(), this.mComputerID, out mesg);
                        resultType = OperationStatusTypes.Success;
                    }
                    catch (Exception ex)
                    {
                        resultType = OperationStatusTypes.Failed;
                        mesg = "Unable to release floating license.";
                        returnEx = ex;
                        Trace.TraceError("Error Details: {0} Stack: {1}", returnEx.Message, returnEx.StackTrace);
                    }
                }
            }
            else
            {                
                // Server mode, or any non-floating type, ends here.
                resultType = OperationStatusTypes.Aborted;
                mesg = "Your license is not a floating license.";
            }
            
            // Exceptions were already traced with their stack, so only non-exception messages are
            // traced here.
            if (returnEx == null)
            {
                Trace.WriteLine(mesg);
            }

            // Every path builds the result here, so returnEx is non-null only when ReleaseLicense
            // threw.
            result = new OperationResult(resultType, mesg, returnEx);
            Trace.WriteLine("LmLicense.UnRegisterFloatingLicense: End");
            return result;
        }

        /// <summary>
        /// Requests an offline activation key from a web service for another machine. It defines a
        /// separate local validator from productDef, leaving mQlmLicense untouched. The definition
        /// outcome is still written to mIsProductDefinedSuccessfully, which other methods read
        /// together with mQlmLicense.
        /// </summary>
        public OperationResult CreateOfflineActivationKey(ProductDefinition productDef, Uri webServiceUrl, string onlineActivationKey, string computerID, string computerName, string email, string userData)
        {
            Trace.WriteLine("LmLicense.CreateOfflineActivationKey: Start");
            OperationResult result = null;
            string mesg = string.Empty;

            // The inputs are checked in this order: definition, activation key, computer ID, URI.
            // Only the first missing one is reported.
            if (productDef == null)
            {
                mesg = "Please define your product.";
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else if (string.IsNullOrEmpty(onlineActivationKey))
            {                
                mesg = "Please provide an activation key";                
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else if (string.IsNullOrEmpty(computerID))
            {                
                mesg = "Please provide computer ID.";                
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else if (webServiceUrl == null)
            {                
                mesg = "Please provide webservice Uri.";                
                result = new OperationResult(OperationStatusTypes.Aborted, mesg);
                Trace.WriteLine(mesg);
            }
            else
            {
                string res = string.Empty;
                LicenseValidator lmlicense = null;
                try
                {
                    // This goes through the same retry-once rule as DefineProduct, sharing
                    // mIsProductDefinedMoreThanOnce.
                    this.mIsProductDefinedSuccessfully = this.DefineLicense(productDef, ref lmlicense, ref res);

                    if (!string.IsNullOrEmpty(res))
                    {
                        Trace.WriteLine("");
                        Trace.WriteLine(res);
                        Trace.WriteLine("");
                    }

                    if (this.mIsProductDefinedSuccessfully)
                    {
                        // The validator builds the OperationResult itself; this method passes it
                        // through unchanged.
                        result = lmlicense.CreateOfflineActivationKey(webServiceUrl.ToString(), onlineActivationKey, computerID, computerName, email, userData);
                    }
                    else
                    {                        
                        mesg = "Unable to define the Product.";
                        result = new OperationResult(OperationStatusTypes.Failed, mesg);
                        Trace.WriteLine(mesg);
                    }
                }
                catch (Exception ex)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
            }
            Trace.WriteLine("LmLicense.CreateOfflineActivationKey: End");
            return result;
        }

        /// <summary>
        /// Returns a dictionary that maps every FeatureSet value to the list of Feature values
        /// enabled in it. It requires a defined product and a license that the validator currently
        /// reports as valid.
        /// </summary>
        public OperationResult GetEnabledFeatures()
        {
            Trace.WriteLine("LmLicense.GetEnabledFeatures: Start");
            OperationResult result = null;

            if (this.mQlmLicense == null || !this.mIsProductDefinedSuccessfully)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "Please define your product.");
                Trace.WriteLine(result.Message);
                Trace.WriteLine("LmLicense.GetEnabledFeatures: End");
                return result;
            }

            // This is the validator's in-memory state, so a license must have been activated or
            // revalidated in this session first.
            if (!this.mQlmLicense.IsLicenseValid)
            {                
                result = new OperationResult(OperationStatusTypes.Aborted, "Please validate your license first.");
                Trace.WriteLine(result.Message);
                Trace.WriteLine("LmLicense.GetEnabledFeatures: End");
                return result;
            }

            try
            {
                // Every FeatureSet value appears as a key, including ones with no enabled
                // features, which map to an empty list.
                Dictionary<FeatureSet, List<Feature>> set = new Dictionary<FeatureSet, List<Feature>>();
                List<Feature> features = null;

                // Enum.GetValues lists the defined values, so the dictionary follows the enums'
                // declared members rather than what the license contains.
                Array featureSets = Enum.GetValues(typeof(FeatureSet));
                Array featureArray = Enum.GetValues(typeof(Feature));

                foreach (FeatureSet item in featureSets)
                {
                    features = new List<Feature>();
                    foreach (Feature featureItem in featureArray)
                    {
                        // Each pair is checked separately. For example, 3 sets and 4 features make
                        // 12 validator calls.
                        if (this.IsFeatureEnabled(item, featureItem))
                        {
                            features.Add(featureItem);
                        }
                    }
                    // If two FeatureSet names share one numeric value, Enum.GetValues yields that
                    // value twice, Add throws, and the catch returns Failed.
                    set.Add(item, features);
                }
                result = new OperationResult(OperationStatusTypes.Success, set);
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }
            Trace.WriteLine("LmLicense.GetEnabledFeatures: End");
            return result;
        }

        /// <summary>
        /// Asks the validator whether a feature is enabled, passing both enums as their int values.
        /// It returns false when no validator exists or the call throws. Unlike GetEnabledFeatures,
        /// it does not require the license to be valid first.
        /// </summary>
        public bool IsFeatureEnabled(FeatureSet featureSet, Feature feature)
        {
            Trace.WriteLine("LmLicense.IsFeatureEnabled: Start");

            bool isEnabled = false;

            if (this.mQlmLicense != null)
            {
                int intFeatureSet = (int)featureSet;
                int intFeature = (int)feature;

                try
                {
                    isEnabled = this.mQlmLicense.IsFeatureEnabled(intFeatureSet, intFeature);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
            }

            Trace.WriteLine("LmLicense.IsFeatureEnabled: End");
            return isEnabled;
        }

        public OperationResult SyncData()
        {
            Trace.WriteLine("LmLicense.SyncCall: Start");
            OperationResult result = null;                        
            Trace.WriteLine("LmLicense.SyncCall: End");
            return result;
        }

        public OperationResult GetLicenseStatus()
        {
            Trace.WriteLine("LmLicense.GetLicenseStatus: Start");
            OperationResult result = null;            
            Trace.WriteLine("LmLicense.GetLicenseStatus: End");
            return result;
        }

        public OperationResult OfflineFileSaveLocation(string downloadedfilepath)
        {
            Trace.WriteLine("LmLicense.OffileFileSaveLocation: Start");
            OperationResult result = null;            
            Trace.WriteLine("LmLicense.OffileFileSaveLocation: End");
            return result;
        }

        public OperationResult IsUserRegistered(string userName)
        {
            Trace.WriteLine("LmLicense.IsUserRegistered: Start");
            OperationResult result = null;            
            Trace.WriteLine("LmLicense.IsUserRegistered: End");
            return result;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Must be set before floating activation or release. Otherwise those calls abort asking
        /// for the floating URI.
        /// </summary>
        public Uri FloatingWebServiceUrl
        {
            get
            {
                Trace.WriteLine("LmLicense.FloatingWebServiceUrl");
                return this.mFloatingServerUri;
            }
            set
            {
                Trace.WriteLine("LmLicense.FloatingWebServiceUrl");
                this.mFloatingServerUri = value;
            }
        }

        /// <summary>
        /// Must be set before online activation in server mode. Otherwise ActivateLicense aborts
        /// asking for the server URI.
        /// </summary>
        public Uri ServerWebServiceUrl
        {
            get
            {
                Trace.WriteLine("LmLicense.ServerWebServiceUrl");
                return this.mServerBasedUri;
            }
            set
            {
                Trace.WriteLine("LmLicense.ServerWebServiceUrl");
                this.mServerBasedUri = value;
            }
        }

        /// <summary>
        /// Computed on each read rather than cached. It reloads the registry, which overwrites
        /// mLicenseType, mComputerID and mIsTrialExpired. It reports the stored type only when the
        /// validator says the license is valid and the type fits the mode. For example, a stored
        /// FloatingLicense in server mode yields None.
        /// </summary>
        public LicenseTypes LicenseType
        {
            get
            {
                Trace.WriteLine("LmLicense.LicenseType: Start");

                LicenseTypes type = LicenseTypes.None;
                // Without a validator the registry is not read, so the getter has no side effect
                // in that case.
                if (this.mQlmLicense == null)
                {                    
                    Trace.WriteLine(string.Format("License type is: {0}", type.ToString()));
                    Trace.WriteLine("LmLicense.LicenseType: End");
                    return type;
                }

                // Any read failure, including a missing registry utility, yields None.
                OperationResult result = this.ReadRegistryData();
                if (result == null || result.OperationStatus != OperationStatusTypes.Success)
                {
                    type = LicenseTypes.None;
                }
                else if (!this.mQlmLicense.IsLicenseValid)
                {
                    // A type stored in the registry counts only while the validator's current
                    // state says the license is valid.
                    type = LicenseTypes.None;
                }
                else if (!this.mIsServerDefinition && this.mLicenseType == LicenseTypes.FloatingLicense)
                {
                    // In floating mode, only FloatingLicense is reported.
                    type = this.mLicenseType;
                }
                else if (this.mIsServerDefinition && (this.mLicenseType == LicenseTypes.TrialLicense
                            || this.mLicenseType == LicenseTypes.OfflineLicense
                            || this.mLicenseType == LicenseTypes.OnLineLicense))
                {
                    // In server mode, trial, offline and online are reported. A stored None, or
                    // FloatingLicense, stays None.
                    type = this.mLicenseType;
                }                

                Trace.WriteLine(string.Format("License type is: {0}", type.ToString()));
                Trace.WriteLine("LmLicense.LicenseType: End");
                return type;
            }
        }

        /// <summary>
        /// Returns the cached flag without reading the registry. It is current only after
        /// ReadRegistryData, the LicenseType or DaysLeftInExpiry getters, or startup validation has
        /// run.
        /// </summary>
        public bool IsTrialLicenseExpired
        {
            get
            {
                Trace.WriteLine("LmLicense.IsTrialLicenseExpired");
                return this.mIsTrialExpired;
            }
        }

        /// <summary>
        /// Returns true at once if the validator already holds a valid license. Otherwise it runs
        /// full startup validation, which can write the trial-expired flag, reactivate a floating
        /// seat or scan old license files. Only the boolean is returned; failure details are only
        /// traced.
        /// </summary>
        public bool IsAlreadyRegistered
        {
            get
            {
                Trace.WriteLine("LmLicense.IsAlreadyRegistered: Start");
                bool result = false;
                OperationResult opResult = null;
                OperationResult startupResult;

                if (this.mQlmLicense != null)
                {
                    // The keys are written as "***" when present, while the computer ID, type and
                    // GUID are traced as they are.
                    Trace.WriteLine(string.Format("ActivationKey:{0}; ComputerKey:{1}; ComputerID:{2}; LicenseType{3}; GUID:{4}"
                        , string.IsNullOrEmpty(this.mQlmLicense.ActivationKey) ? string.Empty : "***"
                        , string.IsNullOrEmpty(this.mQlmLicense.ComputerKey) ? string.Empty : "***"
                        , this.mComputerID, this.mLicenseType.ToString(), this.mQlmLicense.GUID));

                    if (this.mQlmLicense.IsLicenseValid)
                    {                        
                        Trace.WriteLine("License is Already registered.");
                        Trace.WriteLine("LmLicense.IsAlreadyRegistered: End");
                        return result = true;
                    }
                }

                try
                {
                    // Without a validator, this returns Aborted with "Please define your
                    // product.", so the answer is false.
                    startupResult = this.ValidateLicenseAtStartUp();

                    // Only a Success status counts; both Aborted and Failed give false.
                    if (startupResult != null && startupResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        result = true;
                        // This result object mirrors the startup outcome for tracing; the getter
                        // still returns only the boolean.
                        opResult = new OperationResult(startupResult.OperationStatus, result, startupResult.ExceptionObject);
                        opResult.Message = startupResult.Message;
                        Trace.WriteLine(opResult.Message);
                    }
                    else
                    {
                        // The trace records why validation failed: the exception when there is
                        // one, otherwise the message.
                        Trace.WriteLine("Cannot validate at Startup.");
                        if (startupResult != null)
                        {
                            if (startupResult.ExceptionObject != null)
                            {
                                Exception x = startupResult.ExceptionObject;
                                Trace.TraceError("Error Details: {0} Stack: {1}", x.Message, x.StackTrace);
                            }
                            else
                            {
                                Trace.WriteLine(startupResult.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                    Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
                catch
                {
                    opResult = new OperationResult(OperationStatusTypes.Failed, string.Empty);
                    Trace.TraceError("Error Details: UnHandled exception.");
                }
                Trace.WriteLine("LmLicense.IsAlreadyRegistered: End");
                Trace.WriteLine("IsAlreadyRegistered: " + result);
                return result;
            }
        }

        /// <summary>
        /// Returns the evaluation days remaining for a valid trial in server mode, and -1
        /// otherwise. Reading it first reloads the registry fields, in the same way as the
        /// LicenseType getter.
        /// </summary>
        public int DaysLeftInExpiry
        {
            get
            {
                Trace.WriteLine("LmLicense.DaysLeftInExpiry: Start");

                // -1 is the answer for every case in which no evaluation countdown applies.
                int result = -1;

                //Reads the license data from the registry to determine the license type.
                if (this.mQlmLicense != null)
                {
                    // The read's result is not checked. On failure the fields are already reset to
                    // None, so the check below returns -1.
                    this.ReadRegistryData();                    
                }
                
                //for Floating license this function always returns -1
                if (!this.mIsServerDefinition || this.mLicenseType == LicenseTypes.None || this.mLicenseType == LicenseTypes.FloatingLicense)
                {
                    Trace.WriteLine("LmLicense.DaysLeftInExpiry: End");
                    return result;
                }

                // Offline and online licenses, which the validator does not report as an
                // evaluation, also return -1. For example, a valid trial with IsEvaluation true
                // returns its EvaluationRemainingDays.
                if (this.mIsServerDefinition && (this.mQlmLicense != null) && this.mQlmLicense.IsLicenseValid && this.mQlmLicense.IsEvaluation)
                {
                    // The value is taken from the validator as it stands, with no adjustment.
                    result = this.mQlmLicense.EvaluationRemainingDays;
                }
                Trace.WriteLine("LmLicense.DaysLeftInExpiry: End");
                return result;
            }
        }

        public bool IsAllFloatingSeatReserved
        {
            get
            {
                Trace.WriteLine("LmLicense.IsAllFloatingSeatReserved");
                return false;
            }
        } 

        #endregion


    }
}
