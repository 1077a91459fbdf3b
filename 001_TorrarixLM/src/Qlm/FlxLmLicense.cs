namespace Torrarix.LM.Qlm
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using FlxDotNetClient;
    using Microsoft.Win32;
    using Torrarix.LM.Model;

    /// <summary>
    /// License manager class for Qlmlicense.
    /// </summary>
    internal class FlxLmLicense : Torrarix.LM.ILicense
    {
        /// <summary>
        /// Session object from LicensingFactory.GetLicensing. Each activation or read path assigns
        /// it in a using header so that helpers such as ProcessCapabilityResponse, ReadTSFeatures
        /// and the request builders can reach its LicenseManager. Once the block ends the field
        /// still refers to the disposed session, so those helpers must only be called from inside a
        /// block that has opened one.
        /// </summary>
        private ILicensing mFlxLicense;
        /// <summary>
        /// Chooses the branch of the switch in ActivateUserSpecificLicense and the floating
        /// methods. Every path shown sets it to sendCapabilityRequest just before switching on it,
        /// so the request goes to the server rather than being written to or read from
        /// onLineActivationFileName.
        /// </summary>
        private RequestType requestType;
        /// <summary>
        /// User or host ID taken from ProductDefinition.HostID in DefineProduct and replaced by
        /// ActivateLicense after a successful activation. It names the registry values (ID,
        /// ID||OFFLINE, ID||FLOATING, ID||FEATURESCOUNT) and the .orf and .bin files in the
        /// documents folder, and an empty value makes the startup check abort.
        /// </summary>
        private string mComputerID = string.Empty;
        /// <summary>
        /// Machine name stored by the last activation, floating check-in or offline request. The
        /// request builders add it as the MachineID vendor dictionary item only when it is not
        /// empty.
        /// </summary>
        private string mComputerName = string.Empty;
        /// <summary>
        /// Starts true and is not assigned anywhere else in this class. CreateTrialLicense requires
        /// it to be true, and ActivateLicense accepts an online request only while it is true and a
        /// floating request only while it is false.
        /// </summary>
        private bool mIsServerDefinition = true;
        private bool evaluationExpired = true;
        /// <summary>
        /// License type currently in force. ValidateLicense stores the requested type before
        /// dispatching, ActivateLicense stores it again on success, and ReadTrustedStorage
        /// overwrites it with the type it finds, or with None.
        /// </summary>
        private LicenseTypes mLicenseType;
        private bool mIsAllFloatingSeatReserved;
        /// <summary>
        /// Set by ReadTrialTrustedStorage when a loaded trial is past its expiration or fails the
        /// install-date check, and by ValidateLicenseAtStartUp. Once a read has set it,
        /// CreateTrialLicense refuses to create another trial.
        /// </summary>
        private bool mIsTrialExpired;
        /// <summary>
        /// Days remaining, truncated to whole days. -1 is the start value and is also set for
        /// perpetual features and expired trials. -2 is set for expired, returned or start-date
        /// failures, missing expiration dates and ResponseExpiredException. ReadTrustedStorage
        /// skips its cached .orf fallback when it sees -2.
        /// </summary>
        private int mDaysLeft = -1;
        /// <summary>
        /// Copied from ProductDefinition.IsMachineBased. When true, ReadTrustedStorage tries a
        /// keyless machine-based check after the online step and before the offline step.
        /// </summary>
        private bool mIsMachineBased;
        private Uri mFloatingServerUri;
        private Uri mServerBasedUri;
        /// <summary>
        /// All four storage paths start as the same public documents folder from GetMyDocumentPath.
        /// Each caller also passes its own identity string with the path, such as key||ID,
        /// instanceId||ID or the product name.
        /// </summary>
        private string onlineTrustedStoragePath = GetMyDocumentPath();
        private string trialTrustedStoragePath = GetMyDocumentPath();
        private string offlineTrustedStoragePath = GetMyDocumentPath();
        private string floatingTrustedStoragePath = GetMyDocumentPath();
        /// <summary>
        /// Trial definition file path from ProductDefinition.LicenseFilePath. ProcessTrial loads
        /// it, and ReadTrialTrustedStorage passes it to TrialIsLoaded.
        /// </summary>
        private string trialInputFilePath = string.Empty;
        /// <summary>
        /// Empty until ReadTrustedStorage sets it to the ID's .orf path. GenerateCapabilityRequest
        /// writes to, and ProcessCapabilityResponse() reads from, whatever path it holds at the
        /// time.
        /// </summary>
        private string onLineActivationFileName = string.Empty;
        /// <summary>
        /// Null until DefineProduct builds it from the product ID and version parts. Every registry
        /// read and write goes through it, as do the ProductId and ProductVersion passed to
        /// Encryption, so any method that touches it needs DefineProduct first.
        /// </summary>
        private RegistryUtility mRegistryUtility;
        /// <summary>
        /// Read only by DefineProduct: while it is null or Item1 is false, a missing registry area
        /// is created there.
        /// </summary>
        private Tuple<bool, string> mBackwardCompatibility;
        private string mProductName = string.Empty;
        /// <summary>
        /// Features named by ProductDefinition.CheckoutFeaturesList. When not empty, it replaces
        /// the stored registry names as the set that local floating check-in and check-out act on.
        /// It also decides which names get a count of 1 when ActivateFloatingLicense first writes
        /// FEATURESCOUNT.
        /// </summary>
        private List<string> mCheckoutFeaturesList = new List<string>();
        private bool mIsProductDefinedMoreThanOnce;
        private bool mIsProductDefinedSuccessfully;
        private bool isEvaluation;
        /// <summary>
        /// Names of the enabled features. It is filled from trusted storage by ReadTSFeatures,
        /// ReadFloatingTSFeatures and ProcessServedBufferResponseDetails, from stored FEATURESCOUNT
        /// names by ValidateFloatingLicense, or from the .orf file. Several read paths empty it
        /// first, so a read that fails leaves no names from before.
        /// </summary>
        private string[] mfeatureList;
        /// <summary>
        /// Characters that make ValidateKey reject an activation key. Hyphen and space are not in
        /// the list, so a key such as ABC-123 passes while ABC_123 fails on the underscore.
        /// </summary>
        private char[] mSpecialchars = "<>@!#$%^&*()_+[]{}?:;|'\"\\,./~`=".ToCharArray();
        /// <summary>
        /// Optional proxy settings from ProductDefinition. When present, they are applied to every
        /// IComm channel built here and to the WebClient in CheckForInternetConnection.
        /// </summary>
        private ProxyInformation mProxyCredentials;

        /// <summary>
        /// Initializes a new instance of the <see cref="FlxLmLicense"/> class.
        /// </summary>
        public FlxLmLicense()
        {
            // No state is set here. The licensing calls abort until DefineProduct has run.
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.FlxLmLicense()");
        }

        /// <summary>
        /// Gets (Or) Sets Floating webservice Uri
        /// </summary>
        public Uri FloatingWebServiceUrl
        {
            get
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.FloatingWebServiceUrl:get");
                return this.mFloatingServerUri;
            }

            set
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.FloatingWebServiceUrl:set");
                // Must be set before ValidateLicense is called with FloatingLicense, because that
                // path reads AbsoluteUri from it and passes the trimmed text to
                // ActivateFloatingLicense.
                this.mFloatingServerUri = value;
            }
        }

        /// <summary>
        /// Gets (Or) Sets WebServer Uri
        /// </summary>
        public Uri ServerWebServiceUrl
        {
            get
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ServerWebServiceUrl:get");
                return this.mServerBasedUri;
            }

            set
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ServerWebServiceUrl:set");
                // Read by ActivateLicense for online activation, and through AbsoluteUri by
                // ReadOnlineActivationTrustedStorage, the machine-based check and SyncData, so it
                // must be set before any of them runs.
                this.mServerBasedUri = value;
            }
        }

        /// <summary>
        /// Gets indicates of license type and the current license type the user has activated
        /// </summary>
        public LicenseTypes LicenseType
        {
            get
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.LicenseType");
                // Reflects the last call that assigned mLicenseType. It only means something after
                // ValidateLicense, IsAlreadyRegistered or GetLicenseStatus has run.
                return this.mLicenseType;
            }
        }

        /// <summary>
        /// Gets a value indicating whether IsTrialLicenseExpired is expired or not
        /// </summary>
        public bool IsTrialLicenseExpired
        {
            get
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsTrialLicenseExpired");
                // Only meaningful after a trial read. The startup check reaches
                // ReadTrialTrustedStorage when no floating or online registry value is found and
                // the machine-based and offline steps do not succeed.
                return this.mIsTrialExpired;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a valid license is already registered
        /// </summary>
        public bool IsAlreadyRegistered
        {
            get
            {
                // Reading this property runs the whole startup validation. It can therefore
                // contact the license server, write registry values and change mLicenseType,
                // mfeatureList, mDaysLeft and the trial flags.
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsAlreadyRegistered: Start");
                bool IsTrial = false;
                OperationResult result = null;
                StringBuilder sb = new StringBuilder();

                try
                {
                    // IsTrial becomes true for a Success result of any license type, not just a
                    // trial.
                    OperationResult startupResult = this.ValidateLicenseAtStartUp();
                    if (startupResult != null && startupResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        IsTrial = true;
                        result = new OperationResult(startupResult.OperationStatus, IsTrial, startupResult.ExceptionObject);
                        result.Message = startupResult.Message;
                        System.Diagnostics.Trace.TraceInformation(result.Message);
                    }
                    else
                    {
                        // A failed check is only traced. The property then returns false, and the
                        // failure detail goes to the trace output.
                        System.Diagnostics.Trace.TraceInformation("Cannot validate at Startup.");
                        if (startupResult != null)
                        {
                            if (startupResult.ExceptionObject != null)
                            {
                                Exception ex = startupResult.ExceptionObject;
                                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                            }
                            else
                            {
                                System.Diagnostics.Trace.TraceInformation(startupResult.Message);
                            }
                        }
                    }

                    sb.AppendLine(startupResult.Message.ToString());
                }
                catch (Exception ex)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                    sb.AppendLine(ex.Message.ToString());
                    System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
                catch
                {
                    result = new OperationResult(OperationStatusTypes.Failed, "");
                    System.Diagnostics.Trace.TraceError("Error Details: UnHandled exception.");
                }

                if (result != null)
                {
                    System.Diagnostics.Trace.TraceInformation(result.Message.ToString());
                    sb.AppendLine(result.Message.ToString());
                }

                System.Diagnostics.Trace.TraceInformation("IsAlreadyRegistered: " + IsTrial.ToString());
                System.Diagnostics.Trace.TraceInformation(sb.ToString());
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsAlreadyRegistered: End");
                return IsTrial;
            }
        }

        /// <summary>
        /// Gets indicates number of days left before license is expired.
        /// </summary>
        public int DaysLeftInExpiry
        {
            get
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.DaysLeftInExpiry");
                // Returns the value last computed by a trial, trusted-storage or served-buffer
                // read; the mDaysLeft field describes when -1 and -2 are set.
                return this.mDaysLeft;
            }
        }

        public bool IsAllFloatingSeatReserved
        {
            get
            {
                // Set by SendFloatingrequest when a check-in is rejected with the
                // insufficient-count text, and cleared at the start of every floating request, so
                // it describes only the most recent one.
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsAllFloatingSeatReserved");
                return this.mIsAllFloatingSeatReserved;
            }
        }

        /// <summary>
        /// Create Trial License
        /// </summary>
        /// <returns>Operation result object.</returns>
        private OperationResult CreateTrialLicense()
        {
            OperationResult result = null;
            string responsemsg = string.Empty;

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.CreateTrialLicense: Start");

            // The expired test comes first, so once a trial read has marked the trial expired, no
            // new trial can be created through this method.
            if (this.mIsTrialExpired)
            {
                responsemsg = "Trial license is only allowed for first time activation, please select another license type.";
                result = new OperationResult(OperationStatusTypes.Aborted, responsemsg);
                System.Diagnostics.Trace.TraceInformation(responsemsg);
            }
            else if (this.mIsServerDefinition && this.mLicenseType == LicenseTypes.TrialLicense)
            {
                // Static client identity data is needed to open any licensing session. Without it
                // the method aborts before trusted storage is touched.
                if (IdentityData.IdentityClient.IdentityData == null || IdentityData.IdentityClient.IdentityData.Length == 0)
                {
                    responsemsg = "Invalid client identity data.";
                    result = new OperationResult(OperationStatusTypes.Aborted, responsemsg);
                    System.Diagnostics.Trace.TraceInformation(responsemsg);
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.CreateTrialLicense: End");
                    return result;
                }

                bool isTrialCreated = false;
                try
                {
                    // The product name, not the host ID, is passed as the session identity. The
                    // trial step of ReadTrustedStorage also switches to mProductName, so both
                    // sides must stay in step.
                    isTrialCreated = this.ValidateAndCreateTrailLicense(this.mProductName, ref responsemsg);

                    if (isTrialCreated)
                    {
                        responsemsg = "Trial license is activated successfully.";
                        result = new OperationResult(OperationStatusTypes.Success, responsemsg);
                        System.Diagnostics.Trace.TraceInformation(responsemsg);
                    }
                    else
                    {
                        // responsemsg here holds the reason left by whichever step failed: the
                        // storage read, the trial load or the acquisition.
                        responsemsg = "Failed to create trial license. Reason is " + responsemsg;
                        result = new OperationResult(OperationStatusTypes.Failed, responsemsg);
                        System.Diagnostics.Trace.TraceWarning(responsemsg);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                    result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                }
            }
            else
            {
                // Any other license type, or a definition mode with mIsServerDefinition false,
                // aborts without touching storage.
                responsemsg = "Please select a valid license type.";
                result = new OperationResult(OperationStatusTypes.Aborted, responsemsg);
                System.Diagnostics.Trace.TraceInformation(responsemsg);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.CreateTrialLicense: End");
            return result;
        }

        /// <summary>
        /// Validate Trial Product
        /// </summary>
        /// <param name="computerId">user id.</param>
        /// <param name="returnMsg">Return Message.</param>
        /// <returns>Success if validated. Failure if not.</returns>
        private bool ValidateAndCreateTrailLicense(string computerId, ref string returnMsg)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateAndCreateTrailLicense: Start");
            bool retVal = false;
            try
            {
                System.Diagnostics.Trace.TraceInformation(string.Format("Trial data file is {0}", this.trialInputFilePath));
                // An existing trial is looked up first. If one is already loaded, true is returned
                // without loading the trial file again, even when the read has just marked it
                // expired.
                retVal = this.ReadTrialTrustedStorage(computerId, ref returnMsg);
                if (retVal)
                {
                    System.Diagnostics.Trace.TraceInformation(returnMsg);
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateAndCreateTrailLicense: End");
                    return true;
                }
                // A session on the trial storage path with the same identity is opened for
                // loading. The using statement keeps its own reference to this session, so
                // ReadTrialTrustedStorage reassigning mFlxLicense inside the block does not change
                // which object is disposed at its end.
                using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.trialTrustedStoragePath, computerId))
                {
                    // The trial file must load, and the product feature must be acquirable, before
                    // storage is read again. The && keeps ValidateTrialProduct from running after
                    // a failed load.
                    if (this.ProcessTrial(this.trialInputFilePath, ref returnMsg) &&
                        this.ValidateTrialProduct(this.mProductName, ref returnMsg))
                    {
                        // The second read sets mIsTrialExpired and mDaysLeft for the trial just
                        // loaded. It returns true only if TrialIsLoaded now reports the trial
                        // file.
                        retVal = this.ReadTrialTrustedStorage(computerId, ref returnMsg);
                        if (retVal)
                        {
                            System.Diagnostics.Trace.TraceInformation(returnMsg);
                            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateAndCreateTrailLicense: End");
                            return true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception ends here and becomes a false result carrying HandleException's
                // text, including the PublicLicensingException codes that ProcessTrial rethrows.
                this.HandleException(exc, ref returnMsg);
            }

            System.Diagnostics.Trace.TraceInformation(returnMsg);
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateAndCreateTrailLicense: End");
            return false;
        }

        /// <summary>
        /// Create Trial License
        /// </summary>
        /// <param name="trialFile">contains a valid trial text file with valid input values</param>
        /// <param name="response">status message.</param>
        /// <returns>Success if validated. Failure if not.</returns>
        private bool ProcessTrial(string trialFile, ref string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ProcessTrial: Start");
            try
            {
                // Loads the trial definition file into the current session. mFlxLicense must
                // already be open on the trial storage path.
                this.mFlxLicense.LicenseManager.AddTrialLicenseSource(trialFile);
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ProcessTrial: End");
                return true;
            }
            catch (PublicLicensingException exc)
            {
                // Only the feature-expired and start-date trial codes become a false result. Any
                // other code is rethrown with its stack intact, to be handled by the caller's
                // catch.
                switch (exc.ErrorCode)
                {
                    case ErrorCode.TrialerrFeatureExpired:
                    case ErrorCode.TrialerrStartDatePast:
                        this.HandleException(exc, ref response);
                        // The HandleException text is replaced by the bare exception message, so
                        // only that message reaches the caller.
                        response = exc.Message.ToString();
                        return false;

                    default:
                        throw;
                }
            }
        }

        /// <summary>
        /// Validate Trial Product
        /// </summary>
        /// <param name="requestedFeature">contains a feature name</param>
        /// <param name="response">status message.</param>
        /// <returns>Success if validated. Failure if not.</returns>
        private bool ValidateTrialProduct(string requestedFeature, ref string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateTrialProduct: Start");

            string feature = requestedFeature;
            // The acquisition always asks for version 1.0. After success, feature and version are
            // overwritten with the values the license reports, and these are used only in the
            // trace lines.
            string version = "1.0";

            System.Diagnostics.Trace.TraceInformation(string.Format("Attempting to acquire license for feature '{0}', version '{1}'", requestedFeature, version));

            try
            {
                // A license is acquired only to prove that the feature can be served. The finally
                // block returns it even on the success path, so the checkout is not kept. An
                // exception from ReturnLicense also lands in the outer catch and makes the result
                // false.
                FlxDotNetClient.ILicense license = this.mFlxLicense.LicenseManager.Acquire(requestedFeature, version);
                try
                {
                    feature = license.Name;
                    version = license.Version;

                    System.Diagnostics.Trace.TraceInformation(string.Format("License acquisition for feature '{0}', version '{1}' successful", feature, version));
                    response = "License acquisition for product, version is successful";
                    return true;
                }
                finally
                {
                    System.Diagnostics.Trace.TraceInformation(string.Format("Attempting to return license for feature '{0}', version '{1}'", feature, version));
                    license.ReturnLicense();
                    System.Diagnostics.Trace.TraceInformation(string.Format("License for feature '{0}', version '{1}' successfully returned", feature, version));
                }
            }
            catch (Exception exc)
            {
                this.HandleException(exc, ref response);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateTrialProduct: End");
            return false;
        }

        /// <summary>
        /// Read Trial Trusted Storage
        /// </summary>
        /// <param name="computerId">user name.</param>
        /// <param name="returnMsg">Return Message.</param>
        /// <returns>Success if validated. Failure if not.</returns>
        private bool ReadTrialTrustedStorage(string computerId, ref string returnMsg)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrialTrustedStorage: Start");
            try
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrialTrustedStorage:TrialTrustedStoragePath" + this.trialTrustedStoragePath);
                // Opens its own session on the trial storage path with computerId as identity and
                // assigns it to mFlxLicense. When this runs inside another using block, the outer
                // block still disposes its own session.
                using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.trialTrustedStoragePath, computerId))
                {
                    DateTime trialExpiration;
                    // TrialIsLoaded reports whether the trial file has already been loaded into
                    // this storage and, if so, gives its expiration date.
                    if (this.mFlxLicense.LicenseManager.TrialIsLoaded(this.trialInputFilePath, out trialExpiration))
                    {
                        // For an expiration in the future, the trial is taken as 30 days long, so
                        // the install date is the expiration minus 30 days. Example: expiring 10
                        // days from now gives an install date 20 days ago, daysSinceInstall 20 and
                        // mDaysLeft 10. Expiring 40 days from now puts the install date 10 days
                        // ahead, so daysSinceInstall is -10 and the trial is marked expired.
                        if (trialExpiration.CompareTo(System.DateTime.Now) > 0)
                        {
                            DateTime installDate = trialExpiration;
                            installDate = installDate.AddDays(-30);
                            int daysSinceInstall = (DateTime.Now - installDate).Days;
                            if (Convert.ToInt16(daysSinceInstall) < 0)
                            {
                                System.Diagnostics.Trace.TraceWarning(
                                   string.Format("Clock Back Detection: Trial has already been loaded and has expired. Day(s) Back {0}", daysSinceInstall));
                                this.mIsTrialExpired = true;
                                this.mDaysLeft = -1;
                            }
                            else
                            {
                                System.Diagnostics.Trace.TraceInformation(
                                  string.Format("Trial has already been loaded and will expire on {0}", trialExpiration));
                                this.mIsTrialExpired = false;
                                // TimeSpan.Days truncates, so 9 days and 23 hours left gives 9.
                                this.mDaysLeft = (trialExpiration - DateTime.Now).Days;
                            }
                        }
                        else
                        {
                            // An expiration at or before the current time marks the trial expired.
                            System.Diagnostics.Trace.TraceWarning(
                                  "Trial has already been loaded and has expired");
                            this.mIsTrialExpired = true;
                            this.mDaysLeft = -1;
                        }

                        // True means a trial was found in storage, whether or not it has expired;
                        // mIsTrialExpired and mDaysLeft carry that difference.
                        returnMsg = "License Type Trail has been found ";
                        return true;
                    }
                    returnMsg = "No Trail license is found";
                }
            }
            catch (Exception exc)
            {
                // Any failure, including a session that cannot be opened, yields false with the
                // exception text as the message.
                returnMsg = exc.Message;
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrialTrustedStorage: Start");

            return false;
        }

        /// <summary>
        /// Handle exceptions occured during license activation, create offline request and offline validation, if any objects are found it handels accordingly and sends failure message
        /// </summary>
        /// <param name="exc">contains exception</param>
        /// <param name="returnMsg">Return Message.</param>
        private void HandleException(Exception exc, ref string returnMsg)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.HandleException: Start");
            StringBuilder sb = new StringBuilder();
            // The message starts with the exception type and a line break. An FlxException then
            // adds its full ToString text, and any other exception adds only its Message.
            sb.AppendLine(string.Format("{0} encountered: ", exc.GetType()));
            FlxException fExc = exc as FlxException;
            if (fExc != null)
            {
                sb.Append(fExc.ToString());
            }
            else
            {
                sb.Append(exc.Message);
            }

            // Replaces whatever message the caller held before.
            returnMsg = sb.ToString();

            System.Diagnostics.Trace.TraceError(sb.ToString());

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.HandleException: End");
        }

        /// <summary>
        /// Activate the License Key
        /// </summary>
        /// <param name="licenseType">type of license.</param>
        /// <param name="activationKey">License key.</param>
        /// <param name="computerId">User name.</param>
        /// <param name="computerName">Computer name.</param>
        /// <returns>Operation result.</returns>
        private OperationResult ActivateLicense(LicenseTypes licenseType, string activationKey, string computerId, string computerName)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ActivateLicense: Start");
            OperationResult result = null;
            string webServiceUrl = string.Empty;
            bool status = false;
            string returnMsg = string.Empty;

            // Checks run in the order key, ID, then license type. The first failing check sets an
            // Aborted result and leaves status false, so no server call is made.
            if (string.IsNullOrEmpty(activationKey))
            {
                status = false;
                returnMsg = "Please provide an activation key";
                result = new OperationResult(OperationStatusTypes.Aborted, returnMsg);
                System.Diagnostics.Trace.TraceInformation(returnMsg);
            }
            else if (string.IsNullOrEmpty(computerId))
            {
                status = false;
                returnMsg = "Please provide User ID";
                result = new OperationResult(OperationStatusTypes.Aborted, returnMsg);
                System.Diagnostics.Trace.TraceInformation(returnMsg);
            }
            else if (licenseType == LicenseTypes.FloatingLicense)
            {
                // Floating is accepted here only when mIsServerDefinition is false, and then the
                // floating service URL is used.
                if (this.mIsServerDefinition)
                {
                    returnMsg = "Please select a valid license type.";

                    result = new OperationResult(OperationStatusTypes.Aborted, returnMsg);
                    System.Diagnostics.Trace.TraceInformation(returnMsg);
                }
                else
                {
                    webServiceUrl = this.mFloatingServerUri.ToString();
                    status = true;
                }
            }
            else if (licenseType == LicenseTypes.OnLineLicense)
            {
                // Online activation uses the server web service URL and requires
                // mIsServerDefinition, which starts true.
                if (this.mIsServerDefinition)
                {
                    webServiceUrl = this.mServerBasedUri.ToString();
                    status = true;
                }

                else
                {
                    returnMsg = "Please select a valid license type.";

                    result = new OperationResult(OperationStatusTypes.Aborted, returnMsg);
                    System.Diagnostics.Trace.TraceInformation(returnMsg);
                }
            }
            else
            {
                returnMsg = "Please select a valid license type.";

                result = new OperationResult(OperationStatusTypes.Aborted, returnMsg);
                System.Diagnostics.Trace.TraceInformation(returnMsg);
            }

            // Up to here status only means that a URL was chosen. It is reset so that it can carry
            // the activation outcome.
            if (status)
            {
                status = false;
                if (string.IsNullOrEmpty(webServiceUrl))
                {
                    if (this.mIsServerDefinition)
                    {
                        returnMsg = "Please provide web service URL";
                    }
                    else
                    {
                        returnMsg = "Please provide floating based webservice Uri.";
                    }

                    result = new OperationResult(OperationStatusTypes.Aborted, returnMsg);
                    System.Diagnostics.Trace.TraceInformation(returnMsg);
                }
                else
                {
                    System.Diagnostics.Trace.TraceInformation(string.Format("Server Uri: {0}", webServiceUrl));

                    try
                    {
                        // ActivateUserSpecificLicense switches on requestType, so it is set to
                        // send the request to the server before the call.
                        this.requestType = RequestType.sendCapabilityRequest;
                        status = this.ActivateUserSpecificLicense(webServiceUrl, activationKey, computerId, computerName, out returnMsg);

                        //// Read the trusted storage
                        if (status)
                        {
                            // Only a successful activation records the license type and adopts the
                            // supplied ID as mComputerID for later registry and file lookups.
                            this.mLicenseType = licenseType;
                            this.mComputerID = computerId;
                            result = new OperationResult(OperationStatusTypes.Success, returnMsg);
                            if (result.OperationStatus == OperationStatusTypes.Success)
                            {
                                result.Message = returnMsg;
                                System.Diagnostics.Trace.TraceInformation(returnMsg);
                            }
                        }
                        else
                        {
                            result = new OperationResult(OperationStatusTypes.Failed, returnMsg);
                            System.Diagnostics.Trace.TraceInformation(returnMsg);
                        }
                    }
                    catch (Exception ex)
                    {
                        result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                        System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                    }
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ActivateLicense: End");
            return result;
        }

        /// <summary>
        /// Activate floating license
        /// </summary>
        /// <param name="computerId">User name.</param>
        /// <param name="computerName">Computer name.</param>
        /// <param name="floatingWebServerUrl">web service url.</param>
        /// <returns>Operation result.</returns>
        private OperationResult ActivateFloatingLicense(string computerId, string computerName, string floatingWebServerUrl)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ActivateFloatingLicense: Start");

            OperationResult OPResult = null;
            OperationResult OPResult1 = null;
            OperationResult OPResult2 = null;
            List<string> mAddedFeatures = new List<string>();
            string returnMsg = string.Empty;

            System.Diagnostics.Trace.TraceInformation(string.Format("Floating Server Uri: {0}", floatingWebServerUrl));

            // Builds the 35 names F1 to F35 (the loop stops before 36) as the check-in list.
            // GenerateRequestOptionsForFloating then adds any stored feature whose count is at
            // least 1.
            for (int i = 1; i < 36; i++)
            {
                string featureName = "F" + i;
                mAddedFeatures.Add(featureName);
            }

            // CheckInFloatingLicense opens the floating session and sends the CheckIn request. On
            // success, ReadFloatingTSFeatures has filled mfeatureList with the names found in
            // trusted storage after the response was added.
            OPResult = this.CheckInFloatingLicense(computerId, computerName, floatingWebServerUrl, mAddedFeatures, out returnMsg);

            // Registry writes happen only after a successful check-in. A failed check-in result is
            // returned unchanged, with nothing written.
            if (OPResult.OperationStatus == OperationStatusTypes.Success)
            {
                OPResult.Message = returnMsg;

                // The floating URL is stored under ID||FLOATING. ReadTrustedStorage and
                // UnRegisterFloatingLicense use that value to detect floating mode and to reach
                // the same server later.
                string regKey = computerId + "||FLOATING";

                //// save the activation key and computer id for later requisition
                OPResult1 = this.mRegistryUtility.Write(regKey, floatingWebServerUrl);
                if (OPResult1 != null && OPResult1.OperationStatus == OperationStatusTypes.Success)
                {
                    System.Diagnostics.Trace.TraceInformation("User Id and Server Url has been saved in registry");

                    string regKeyFeatures = computerId + "||FEATURESCOUNT";
                    string regvalue = string.Empty;
                    // FEATURESCOUNT is written as name:count; pairs. With a checkout list, only
                    // listed names get 1: features F1, F2, F3 with the list {F2} give
                    // F1:0;F2:1;F3:0;. Without a list every feature gets 1, for example
                    // F1:1;F2:1;F3:1;.
                    if (this.mCheckoutFeaturesList.Count > 0)
                    {
                        foreach (string feature in this.mfeatureList)
                        {
                            if (this.mCheckoutFeaturesList.Contains(feature))
                            {
                                regvalue = regvalue + feature + ":" + "1" + ";";
                            }
                            else
                            {
                                regvalue = regvalue + feature + ":" + "0" + ";";
                            }
                        }
                    }
                    else
                    {
                        foreach (string feature in this.mfeatureList)
                        {
                            regvalue = regvalue + feature + ":" + "1" + ";";
                        }
                    }

                    OPResult2 = this.mRegistryUtility.Write(regKeyFeatures, regvalue);

                    if (OPResult2 != null && OPResult2.OperationStatus == OperationStatusTypes.Success)
                    {
                        System.Diagnostics.Trace.TraceInformation("Features count has been saved in registry");
                    }
                    else
                    {
                        returnMsg = "Unable to saved license credential into registry.";
                        OPResult = new OperationResult(OperationStatusTypes.Failed, returnMsg);
                    }
                }
                else
                {
                    // A failed URL write fails the activation while keeping the check-in message
                    // as its text, and FEATURESCOUNT is not written.
                    OPResult = new OperationResult(OperationStatusTypes.Failed, returnMsg);
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ActivateFloatingLicense: End");

            return OPResult;
        }

        /// <summary>
        /// Activate floating license check-in. This method will connect with server and check-in all the avaliabe free features
        /// </summary>
        /// <param name="computerId">User name.</param>
        /// <param name="computerName">Computer name.</param>
        /// <param name="floatingWebServerUrl">web service url.</param>
        /// <param name="checkinfeatureslist">features to check in.</param>
        /// <param name="response">Status response.</param>
        /// <returns>Operation result.</returns>
        private OperationResult CheckInFloatingLicense(string computerId, string computerName, string floatingWebServerUrl, List<string> checkinfeatureslist, out string response)
        {
            OperationResult OPResult = null;
            // The machine name is stored before validation, so GenerateRequestOptionsForFloating
            // can add it as the MachineID item.
            this.mComputerName = computerName;

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SignInFloatingLicense: Start");

            response = "FlxLmLicense.SignInFloatingLicense: Start";

            // Arguments are checked in the order ID, URL, feature list, then URL form (absolute
            // http or https). The first failure aborts with its own message.
            if (string.IsNullOrEmpty(computerId))
            {
                response = "Please provide User ID";
                OPResult = new OperationResult(OperationStatusTypes.Aborted, response);
                System.Diagnostics.Trace.TraceInformation(response);
            }
            else if (string.IsNullOrEmpty(floatingWebServerUrl))
            {
                response = "Please provide web service URL";
                OPResult = new OperationResult(OperationStatusTypes.Aborted, response);
                System.Diagnostics.Trace.TraceInformation(response);
            }
            else if (checkinfeatureslist.Count <= 0)
            {
                response = "Please specify the list of features.";
                OPResult = new OperationResult(OperationStatusTypes.Aborted, response);
                System.Diagnostics.Trace.TraceInformation(response);
            }
            else if (!this.ValidateFloatingURL(floatingWebServerUrl))
            {
                response = "The provided floating server URL is not valid.";
                OPResult = new OperationResult(OperationStatusTypes.Aborted, response);
                System.Diagnostics.Trace.TraceInformation(response);
            }
            else
            {
                try
                {
                    if (IdentityData.IdentityClient.IdentityData == null || IdentityData.IdentityClient.IdentityData.Length == 0)
                    {
                        response = "Invalid client identity data.";
                        OPResult = new OperationResult(OperationStatusTypes.Aborted, response);
                        System.Diagnostics.Trace.TraceInformation(response);
                    }

                    // The server instance ID is cut out of the URL. An empty result aborts before
                    // any session is opened.
                    string serverInstanceId = this.ExtractFloatingServerInstanceId(floatingWebServerUrl);
                    if (string.IsNullOrEmpty(serverInstanceId))
                    {
                        response = "Please select a valid URL and try again.";
                        OPResult = new OperationResult(OperationStatusTypes.Aborted, response);
                        System.Diagnostics.Trace.TraceInformation(response);
                        return OPResult;
                    }

                    // The lock is on the type object, so this section runs one at a time with the
                    // locked sections of ActivateUserSpecificLicense and SyncData, across every
                    // instance in the process.
                    lock (typeof(FlxLmLicense))
                    {
                        // The session identity is instanceId||ID, so a different server instance
                        // or a different ID yields a different identity string for trusted
                        // storage.
                        string checkoutAndIn = string.Format("{0}||{1}", serverInstanceId, computerId);

                        using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.floatingTrustedStoragePath, checkoutAndIn))
                        {
                            //// set how this machine should be identified
                            this.mFlxLicense.LicenseManager.HostType = "FLX_CLIENT";
                            this.mFlxLicense.LicenseManager.HostName = computerId;

                            // requestType is set right before the switch, so the CheckIn request
                            // branch is the one taken.
                            this.requestType = RequestType.sendCapabilityRequest;

                            switch (this.requestType)
                            {
                                case RequestType.processCapabilityResponse:
                                    this.ProcessCapabilityResponse();
                                    break;

                                case RequestType.sendCapabilityRequest:
                                    OPResult = this.SendFloatingrequest(floatingWebServerUrl, "CheckIn", checkinfeatureslist, out response);
                                    break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    OPResult = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                    System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ActivateFloatingLicense: End");

            return OPResult;
        }

        /// <summary>
        /// Help to extract Floating server instance Id(guid) from webservice Url
        /// </summary>
        /// <param name="floatingWebServerUrl">webservice Url</param>
        /// <returns>Floating Server instance Guid</returns>
        private string ExtractFloatingServerInstanceId(string floatingWebServerUrl)
        {
            try
            {
                // Takes the text between the last "instances/" and the first "/request"; for
                // example, .../instances/abc/request gives abc. If "/request" is missing or comes
                // earlier, the length is negative and Substring throws, so the catch returns an
                // empty string, which callers treat as an invalid URL. Without "instances/",
                // LastIndexOf gives -1 and the cut starts at index 9.
                int beginIndex = floatingWebServerUrl.LastIndexOf("instances/") + "instances/".Length;
                int length = floatingWebServerUrl.IndexOf("/request") - beginIndex;
                string serverinstanceId = floatingWebServerUrl.Substring(beginIndex, length);
                return serverinstanceId;
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", exc.Message, exc.StackTrace);
                return string.Empty;
            }
        }

        /// <summary>
        /// Validates the URL for floating
        /// </summary>
        /// <param name="serverURL"> Value specifies the URL for webservice.</param>
        /// <returns>true if valid url else false</returns>
        private bool ValidateFloatingURL(string serverURL)
        {
            Uri uriResult;
            // Accepts only absolute URIs with the http or https scheme. Relative paths, file URIs
            // and other schemes return false.
            bool result = Uri.TryCreate(serverURL, UriKind.Absolute, out uriResult)
                       && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
            if (result)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validates the activation key
        /// </summary>
        /// <param name="activationkey">activation key.</param>
        /// <returns>false if incorret componenets.</returns>
        private bool ValidateKey(string activationkey)
        {
            // A key that is itself an absolute http or https URL is rejected.
            if (this.ValidateFloatingURL(activationkey))
            {
                return false;
            }

            // Any character from mSpecialchars rejects the key; IndexOfAny returns -1 when none is
            // present.
            int isSpecialChar = activationkey.IndexOfAny(this.mSpecialchars);

            if (isSpecialChar != -1)
            {
                return false;
            }

            // Keys longer than 50 characters are rejected, so a 50-character key passes and a
            // 51-character one fails.
            if (activationkey.Length > Convert.ToInt16("50"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends Floating request on invoke of activation process to validate key.
        /// </summary>
        /// <param name="floatingWebServerUrl">Web Service Url</param>
        /// <param name="floatingOperationType">Floating operation type</param>
        /// <param name="featurelist">list of desired features</param>
        /// <param name="response">Response</param>
        /// <returns>operation status</returns>
        private OperationResult SendFloatingrequest(string floatingWebServerUrl, string floatingOperationType, List<string> featurelist, out string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SendFloatingrequest: Start");

            OperationResult OPResult = null;
            response = string.Empty;
            // The seat flag is cleared first, so it reflects only this request's outcome.
            this.mIsAllFloatingSeatReserved = false;

            try
            {
                // The request options come from GenerateRequestOptionsForFloating, which merges
                // stored FEATURESCOUNT entries with featurelist according to the operation type.
                ICapabilityRequestData request = this.mFlxLicense.LicenseManager.CreateCapabilityRequest(this.GenerateRequestOptionsForFloating(floatingOperationType, featurelist));
                System.Diagnostics.Trace.TraceInformation(string.Format("Sending the capability request to: {0}", floatingWebServerUrl));

                byte[] bBuff = null;
                IComm comm = CommFactory.Create(floatingWebServerUrl);

                // Proxy host, port and credentials are applied when configured. ProxyType is then
                // set to System on every path.
                if (this.mProxyCredentials != null)
                {
                    comm.ProxyServer = this.mProxyCredentials.HostName + ":" + this.mProxyCredentials.Port;
                    comm.ProxyCredentials = new System.Net.NetworkCredential(this.mProxyCredentials.UserName, this.mProxyCredentials.Password, this.mProxyCredentials.Domain);
                }

                comm.ProxyType = ProxyType.System;

                // SendBinaryMessage fills bBuff with the server's reply. A null or empty reply is
                // reported as no response.
                comm.SendBinaryMessage(request.ToArray(), ref bBuff);
                if (bBuff != null && bBuff.Length > 0)
                {
                    System.Diagnostics.Trace.TraceInformation("Response received:");
                    // A CheckOut counts as successful as soon as any reply arrives. Its content is
                    // neither added to trusted storage nor inspected.
                    if (floatingOperationType == "CheckOut")
                    {
                        response = "feature(s) has been checkout from server";
                        OPResult = new OperationResult(OperationStatusTypes.Success, response);
                        return OPResult;
                    }
                    else
                    {
                        // CheckIn replies go through ProcessFloatingResponse, which adds them to
                        // trusted storage and reads the feature list back.
                        bool result = this.ProcessFloatingResponse(bBuff, ref response);
                        if (result)
                        {
                            OPResult = new OperationResult(OperationStatusTypes.Success, response);
                            return OPResult;
                        }
                        else
                        {
                            // Failure messages are rewritten by substring. The insufficient-count
                            // text sets the all-seats-reserved flag, and the empty-collection text
                            // from ReadFloatingTSFeatures becomes a feature-not-available message.
                            if (response.Contains("Insufficient feature count available."))
                            {
                                this.mIsAllFloatingSeatReserved = true;
                                response = "All floating seats are currently reserved.";
                            }
                            else if (response.Contains("The file has not been matched or either provided file is missing."))
                            {
                                response = "Requested feature set is not available at server.";
                            }

                            System.Diagnostics.Trace.TraceWarning("Unable to register or check in");
                        }
                    }
                }
                else
                {
                    response = "No Response has been found";
                    System.Diagnostics.Trace.TraceWarning("FlxLmLicense.SendCapabilityRequest:" + response);
                }
            }
            catch (ServerResponseException serverExc)
            {
                // Server errors are mapped to user messages by matching the exception text. A 405
                // reply is reported as a wrong URL, and any other reply as a connection problem.
                if (serverExc.Message.Contains("The remote server returned an error: (405) Method Not Allowed."))
                {
                    response = "Please select a valid URL and try again.";
                    System.Diagnostics.Trace.TraceError(serverExc.Message);
                }
                else
                {
                    response = "Activation is unsuccessful. Cannot connect to server. Please check your internet connection settings.";
                    System.Diagnostics.Trace.TraceError(serverExc.Message);
                }
            }
            catch (ResponseServerException respServerExc)
            {
                // The back-office error text is reported as an activation under another license
                // type; any other server error is reported as the server being unavailable.
                if (respServerExc.Message.Contains("Server was not able to process request correctly. Back office server error"))
                {
                    response = "User is already activated with other license type.";
                }
                else
                {
                    response = "License server is currently down or otherwise unavailable, please try again later.";
                }

                System.Diagnostics.Trace.TraceError(respServerExc.Message);
            }
            catch (Exception excOthers)
            {
                // Other exceptions pass their message through unchanged.
                response = excOthers.Message;
                if (excOthers.Message.ToString() == "Unable to connect to the remote server")
                {
                    response = "Unable to connect to the remote server";
                }

                System.Diagnostics.Trace.TraceError(excOthers.Message);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SendFloatingrequest: End");

            // Every path that did not return early ends here with a Failed result carrying
            // response.
            OPResult = new OperationResult(OperationStatusTypes.Failed, response);

            return OPResult;
        }

        /// <summary>
        /// To un-register a License if it is in Floating mode.
        /// </summary>
        public OperationResult UnRegisterFloatingLicense()
        {
            OperationResult result = null;
            string responsemsg = string.Empty;
            string FloatingLicense = string.Empty;
            OperationResult OPResult2 = null;
            Dictionary<string, int> floatingfeatures = new Dictionary<string, int>();

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.UnRegisterFloatingLicense: Start");

            // Without an ID there is nothing to look up, so the call aborts at once.
            if (string.IsNullOrEmpty(this.mComputerID))
            {
                FloatingLicense = "||FLOATING";
                OPResult2 = new OperationResult(OperationStatusTypes.Aborted, FloatingLicense);
                System.Diagnostics.Trace.TraceInformation(FloatingLicense);
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.UnRegisterFloatingLicense: End");
                return OPResult2;
            }

            // The ID||FLOATING value holds the floating server URL. Without it the call fails with
            // a no-floating-license message.
            result = this.mRegistryUtility.Read(this.mComputerID + "||FLOATING", out FloatingLicense);
            if (result != null && result.OperationStatus == OperationStatusTypes.Success && FloatingLicense != string.Empty)
            {
                // The feature list is emptied first, so no features are reported as enabled
                // whatever the outcome below.
                if (this.mfeatureList != null && this.mfeatureList.Length > 0)
                {
                    this.mfeatureList = new string[0];
                }

                //// No need to validate license for Floating Licensing.
                OperationResult responseresult = null;

                // Counts are first lowered locally through UpdateFeaturesCount. Example: a stored
                // F1:2; becomes F1:1;, which is Success, and the method returns without calling
                // the server. A stored F1:1; becomes F1:0;, every count is then 0,
                // UpdateFeaturesCount reports Failed, and the method goes on to send a CheckOut
                // request to the server.
                if (this.mCheckoutFeaturesList.Count > 0)
                {
                    responseresult = this.UpdateFeaturesCount(this.mComputerID, this.mCheckoutFeaturesList, true, "CheckOut");
                }
                else
                {
                    // Without a checkout list the stored FEATURESCOUNT names are used. On the
                    // other branch floatingfeatures stays empty, so the server CheckOut below then
                    // carries only what GenerateRequestOptionsForFloating merges in from the
                    // registry.
                    floatingfeatures = this.GetRegistryFeatures(this.mComputerID);
                    responseresult = this.UpdateFeaturesCount(this.mComputerID, floatingfeatures.Keys.ToList<string>(), true, "CheckOut");
                }

                if (responseresult != null && responseresult.OperationStatus == OperationStatusTypes.Success)
                {
                    OPResult2 = new OperationResult(OperationStatusTypes.Success, responseresult.Message);
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.UnRegisterFloatingLicense:feature(s) has been checkout from registry");
                    return OPResult2;
                }
                else
                {
                    try
                    {
                        if (IdentityData.IdentityClient.IdentityData == null || IdentityData.IdentityClient.IdentityData.Length == 0)
                        {
                            FloatingLicense = "Invalid client identity data.";
                            OPResult2 = new OperationResult(OperationStatusTypes.Aborted, FloatingLicense);
                            System.Diagnostics.Trace.TraceInformation(FloatingLicense);
                            return OPResult2;
                        }

                        // The stored URL supplies both the server instance ID for the session
                        // identity and the address for the CheckOut request.
                        string serverInstanceId = this.ExtractFloatingServerInstanceId(FloatingLicense);
                        if (string.IsNullOrEmpty(serverInstanceId))
                        {
                            FloatingLicense = "Please select a valid URL and try again.";
                            OPResult2 = new OperationResult(OperationStatusTypes.Aborted, FloatingLicense);
                            System.Diagnostics.Trace.TraceInformation(FloatingLicense);
                            return OPResult2;
                        }

                        string checkoutAndIn = string.Format("{0}||{1}", serverInstanceId, this.mComputerID);

                        using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.floatingTrustedStoragePath, checkoutAndIn))
                        {
                            //// set how this machine should be identified
                            this.mFlxLicense.LicenseManager.HostType = "FLX_CLIENT";
                            this.mFlxLicense.LicenseManager.HostName = this.mComputerID;

                            // As in CheckInFloatingLicense, requestType is set just before the
                            // switch, so the CheckOut request branch runs.
                            this.requestType = RequestType.sendCapabilityRequest;

                            switch (this.requestType)
                            {
                                case RequestType.processCapabilityResponse:
                                    this.ProcessCapabilityResponse();
                                    break;

                                case RequestType.sendCapabilityRequest:
                                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.UnRegisterFloatingLicense:Attempting to return license from server.");
                                    OPResult2 = this.SendFloatingrequest(FloatingLicense, "CheckOut", floatingfeatures.Keys.ToList<string>(), out responsemsg);
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OPResult2 = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                        System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                    }
                }
            }
            else
            {
                OPResult2 = new OperationResult(OperationStatusTypes.Failed, "No Floating License information has been found.");
            }

            return OPResult2;
        }

        /// <summary>
        /// Read license string from Registry
        /// </summary>
        /// <returns>License key.</returns>
        public OperationResult GetLicenseStatus()
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GetLicenseStatus: Start");
            OperationResult OPResult = null;
            try
            {
                // Runs the same startup validation as IsAlreadyRegistered, with the same side
                // effects, but returns its status and message instead of a bool.
                OperationResult result = this.ValidateLicenseAtStartUp();
                OPResult = new OperationResult(result.OperationStatus, result.Message);
                System.Diagnostics.Trace.TraceInformation(OPResult.Message);
            }
            catch (Exception ex)
            {
                OPResult = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GetLicenseStatus: End");

            return OPResult;
        }

        /// <summary>
        /// Activate user level license.
        /// </summary>
        /// <param name="webServiceUrl">Server Url.</param>
        /// <param name="activationKey">License key.</param>
        /// <param name="computerId">User name.</param>
        /// <param name="computerName">Computer name.</param>
        /// <param name="response">Response.</param>
        /// <returns>server response.</returns>
        private bool ActivateUserSpecificLicense(string webServiceUrl, string activationKey, string computerId, string computerName, out string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ActivateUserSpecificLicense: Start");

            response = "FlxLmLicense.ActivateUserSpecificLicense: Start";
            bool status = false;
            OperationResult result = null;
            // Stored before the request is built, so GenerateRequestOptions can add it as
            // MachineID.
            this.mComputerName = computerName;

            // Without client identity data no session can be opened, so the method returns false
            // before taking the lock.
            if (IdentityData.IdentityClient.IdentityData == null || IdentityData.IdentityClient.IdentityData.Length == 0)
            {
                response = "Invalid client identity data.";
                System.Diagnostics.Trace.TraceInformation(response);
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ActivateUserSpecificLicense: End");
                return false;
            }

            lock (typeof(FlxLmLicense))
            {
                try
                {
                    // Online sessions use key||ID as identity. ReadOnlineActivationTrustedStorage,
                    // CreateOfflineLicensefile and SyncData build the same string for that key and
                    // ID.
                    string checkoutAndIn = string.Format("{0}||{1}", activationKey, computerId);

                    using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.onlineTrustedStoragePath, checkoutAndIn))
                    {
                        //// set how this machine should be identified
                        this.mFlxLicense.LicenseManager.HostType = "FLX_CLIENT";
                        this.mFlxLicense.LicenseManager.HostName = computerId;

                        // The caller sets requestType. ActivateLicense uses sendCapabilityRequest,
                        // so the request goes to webServiceUrl and the response is processed into
                        // trusted storage.
                        switch (this.requestType)
                        {
                            case RequestType.generateCapabilityRequest:
                                this.GenerateCapabilityRequest(activationKey);
                                break;

                            case RequestType.processCapabilityResponse:
                                this.ProcessCapabilityResponse();
                                break;

                            case RequestType.sendCapabilityRequest:
                                status = this.SendCapabilityRequest(webServiceUrl, activationKey, out response);
                                break;
                        }
                    }

                    // After a successful activation the key is stored under the plain ID, which
                    // ReadTrustedStorage and IsUserRegistered treat as the online entry. The
                    // feature list is then saved to the .orf file. A failure of either write does
                    // not change the true result.
                    if (status)
                    {
                        result = this.mRegistryUtility.Write(computerId, activationKey);
                        if (result != null && result.OperationStatus == OperationStatusTypes.Success)
                        {
                            System.Diagnostics.Trace.TraceInformation("User Id and Activation Key has been saved in Registry");
                        }

                        if (this.SavedFeaturesToFile())
                        {
                            System.Diagnostics.Trace.TraceInformation("Features list for the current users has been updated");
                        }

                        return true;
                    }
                }
                catch (Exception exc)
                {
                    this.HandleException(exc, ref response);
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ActivateUserSpecificLicense: End");
            return false;
        }

        /// <summary>
        /// Generate Capability request
        /// </summary>
        /// <param name="activationKey">License Key.</param>
        private void GenerateCapabilityRequest(string activationKey)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateCapabilityRequest: Start");

            // Writes the request to onLineActivationFileName instead of sending it; that path is
            // empty until ReadTrustedStorage sets it.
            ICapabilityRequestData request = this.mFlxLicense.LicenseManager.CreateCapabilityRequest(this.GenerateRequestOptions(activationKey));
            if (this.WriteData(this.onLineActivationFileName, request.ToArray()))
            {
                System.Diagnostics.Trace.TraceInformation(string.Format("Capability request data written to: {0}", this.onLineActivationFileName));
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateCapabilityRequest: End");
        }

        /// <summary>
        /// Process capability Response.
        /// </summary>
        private void ProcessCapabilityResponse()
        {
            string responsemsg = string.Empty;

            System.Diagnostics.Trace.TraceInformation(string.Format("Reading capability response data from: {0}", this.onLineActivationFileName));

            // Reads from the same path. A missing or unreadable file makes ReadData return null,
            // and nothing is processed.
            byte[] buff = this.ReadData(this.onLineActivationFileName);
            if (buff == null)
            {
                System.Diagnostics.Trace.TraceWarning("No capability response has been  found to loaded in trusted storage");
                return;
            }

            // The overload taking bytes adds them to trusted storage through the current session.
            if (this.ProcessCapabilityResponse(buff, ref responsemsg))
            {
                System.Diagnostics.Trace.TraceInformation("Capability Response has scuessfully loaded in trusted storage");
                System.Diagnostics.Trace.TraceInformation(responsemsg);
            }
        }

        /// <summary>
        /// Sends capability request on invoke of activation process to validate key.
        /// </summary>
        /// <param name="serverUrl">Server Url</param>
        /// <param name="activationKey">Activation key</param>
        /// <param name="response">Response</param>
        /// <returns>operation status</returns>
        private bool SendCapabilityRequest(string serverUrl, string activationKey, out string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SendCapabilityRequest: Start");
            response = string.Empty;
            bool status = false;

            try
            {
                // The options carry the activation key as a rights ID with count 1 and set
                // ForceResponse.
                ICapabilityRequestData request = this.mFlxLicense.LicenseManager.CreateCapabilityRequest(this.GenerateRequestOptions(activationKey));
                System.Diagnostics.Trace.TraceInformation(string.Format("Sending the capability request to: {0}", serverUrl));

                byte[] bBuff = null;
                IComm comm = CommFactory.Create(serverUrl);

                if (this.mProxyCredentials != null)
                {
                    comm.ProxyServer = this.mProxyCredentials.HostName + ":" + this.mProxyCredentials.Port;
                    comm.ProxyCredentials = new System.Net.NetworkCredential(this.mProxyCredentials.UserName, this.mProxyCredentials.Password, this.mProxyCredentials.Domain);
                }

                comm.ProxyType = ProxyType.System;

                comm.SendBinaryMessage(request.ToArray(), ref bBuff);
                if (bBuff != null && bBuff.Length > 0)
                {
                    System.Diagnostics.Trace.TraceInformation("Response received:");

                    // True only when the first feature is not expired, the response has no status
                    // items and ReadTSFeatures succeeds. A true result has also filled
                    // mfeatureList and mDaysLeft.
                    status = this.ProcessCapabilityResponse(bBuff, ref response);
                    if (status)
                    {
                        try
                        {
                            System.Diagnostics.Trace.TraceInformation("license has been successfully validates");
                            return true;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError(ex.Message);
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceWarning("Your license has not been successfully activated");
                    }
                }
                else
                {
                    response = "No Response has been found";
                    System.Diagnostics.Trace.TraceWarning("FlxLmLicense.SendCapabilityRequest:" + response);
                }
            }
            catch (ServerResponseException serverExc)
            {
                // Unlike SendFloatingrequest, every ServerResponseException is reported here as a
                // connection problem.
                response = "Activation is unsuccessful. Cannot connect to server. Please check your internet connection settings.";
                System.Diagnostics.Trace.TraceError(serverExc.Message);
            }
            catch (ResponseServerException respServerExc)
            {
                if (respServerExc.Message.Contains("Server was not able to process request correctly. Back office server error"))
                {
                    response = "User is already activated with other license type.";
                }
                else
                {
                    response = "License server is currently down or otherwise unavailable, please try again later.";
                }

                System.Diagnostics.Trace.TraceError(respServerExc.Message);
            }
            catch (Exception excOthers)
            {
                response = excOthers.Message;
                if (excOthers.Message.ToString() == "Unable to connect to the remote server")
                {
                    response = "Unable to connect to the remote server";
                }

                System.Diagnostics.Trace.TraceError(excOthers.Message);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SendCapabilityRequest: End");
            return false;
        }

        /// <summary>
        /// Sends capability request on invoke of sync process to validate key.
        /// </summary>
        /// <param name="serverUrl">Server Url</param>
        /// <param name="activationKey">Activation key</param>
        /// <param name="response">Response</param>
        /// <returns>operation status</returns>
        private bool SendCapabilitySyncRequest(string serverUrl, string activationKey, out string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SendCapabilityRequest: Start");
            response = string.Empty;
            bool status = false;

            try
            {
                // Called only by SyncData. It differs from SendCapabilityRequest only in its
                // options: GenerateRequestSyncOptions adds no rights ID or machine name and sets
                // only ForceResponse.
                ICapabilityRequestData request = this.mFlxLicense.LicenseManager.CreateCapabilityRequest(this.GenerateRequestSyncOptions(activationKey));
                System.Diagnostics.Trace.TraceInformation(string.Format("Sending the capability request to: {0}", serverUrl));

                byte[] bBuff = null;
                IComm comm = CommFactory.Create(serverUrl);

                if (this.mProxyCredentials != null)
                {
                    comm.ProxyServer = this.mProxyCredentials.HostName + ":" + this.mProxyCredentials.Port;
                    comm.ProxyCredentials = new System.Net.NetworkCredential(this.mProxyCredentials.UserName, this.mProxyCredentials.Password, this.mProxyCredentials.Domain);
                }

                comm.ProxyType = ProxyType.System;

                comm.SendBinaryMessage(request.ToArray(), ref bBuff);
                if (bBuff != null && bBuff.Length > 0)
                {
                    System.Diagnostics.Trace.TraceInformation("Response received:");

                    status = this.ProcessCapabilityResponse(bBuff, ref response);
                    if (status)
                    {
                        try
                        {
                            System.Diagnostics.Trace.TraceInformation("license has been successfully validates");
                            return true;
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceError(ex.Message);
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceWarning("Your license has not been successfully activated");
                    }
                }
                else
                {
                    response = "No Response has been found";
                    System.Diagnostics.Trace.TraceWarning("FlxLmLicense.SendCapabilityRequest:" + response);
                }
            }
            catch (ServerResponseException serverExc)
            {
                response = "Activation is unsuccessful. Cannot connect to server. Please check your internet connection settings.";
                System.Diagnostics.Trace.TraceError(serverExc.Message);
            }
            catch (ResponseServerException respServerExc)
            {
                if (respServerExc.Message.Contains("Server was not able to process request correctly. Back office server error"))
                {
                    response = "User is already activated with other license type.";
                }
                else
                {
                    response = "License server is currently down or otherwise unavailable, please try again later.";
                }

                System.Diagnostics.Trace.TraceError(respServerExc.Message);
            }
            catch (Exception excOthers)
            {
                response = excOthers.Message;
                if (excOthers.Message.ToString() == "Unable to connect to the remote server")
                {
                    response = "Unable to connect to the remote server";
                }

                System.Diagnostics.Trace.TraceError(excOthers.Message);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SendCapabilityRequest: End");
            return false;
        }

        /// <summary>
        /// Sends capability request without an activation key to validate a machine based license.
        /// </summary>
        /// <param name="serverUrl">Server Url</param>
        /// <param name="response">Response</param>
        /// <returns>operation status</returns>
        private bool SendCapabilityRequestWithoutkey(string serverUrl, out string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense. SendCapabilityRequestWithoutkey: Start");
            bool status = false;
            response = string.Empty;
            // name is onlineTrustedStoragePath, a backslash and mComputerID, with no extension. A
            // successful response is saved there.
            string name= string.Concat(this.onlineTrustedStoragePath,"\\",this.mComputerID);
            try
            {
                // No rights ID is added. The request uses the session that ReadTrustedStorage
                // opened on the Personal folder with mComputerID as identity.
                ICapabilityRequestOptions request1 = this.mFlxLicense.LicenseManager.CreateCapabilityRequestOptions();
                request1.ForceResponse = true;
                ICapabilityRequestData request = this.mFlxLicense.LicenseManager.CreateCapabilityRequest(request1);
              
                System.Diagnostics.Trace.TraceInformation(string.Format("Sending the capability request to: {0}", serverUrl));

                byte[] bBuff = null;
                IComm comm = CommFactory.Create(serverUrl);

                if (this.mProxyCredentials != null)
                {
                    comm.ProxyServer = this.mProxyCredentials.HostName + ":" + this.mProxyCredentials.Port;
                    comm.ProxyCredentials = new System.Net.NetworkCredential(this.mProxyCredentials.UserName, this.mProxyCredentials.Password, this.mProxyCredentials.Domain);
                }

                comm.ProxyType = ProxyType.System;

                comm.SendBinaryMessage(request.ToArray(), ref bBuff);
                if (bBuff != null && bBuff.Length > 0)
                {
                    System.Diagnostics.Trace.TraceInformation("Response received:");

                    status = this.ProcessCapabilityResponse(bBuff, ref response);
                    if (status)
                    {
                        try
                        {
                            System.Diagnostics.Trace.TraceInformation("FlxLmLicense. SendCapabilityRequestWithoutkey:ProcessCapabilityResponse:Sucess");

                            // The raw response bytes are written to name. A write failure is only
                            // traced, and the method still returns true.
                            if (!string.IsNullOrEmpty(name))
                            {
                                System.Diagnostics.Trace.TraceInformation(string.Format("Saving buffer response to: {0}", name));
                                File.WriteAllBytes(name, bBuff);
                            }

                            System.Diagnostics.Trace.TraceInformation("License has been successfully validates");
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.TraceWarning(ex.Message);
                        }

                        return true;
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceInformation("Your License has not been successfully activated");
                    }
                }
                else
                {
                    response = "No Response has been found";
                    System.Diagnostics.Trace.TraceWarning("FlxLmLicense.SendCapabilityRequest:" + response);
                }
            }
            catch (ServerResponseException serverExc)
            {
                response = "Activation is unsuccessful. Cannot connect to server. Please check your internet connection settings.";
                System.Diagnostics.Trace.TraceError(serverExc.Message);
            }
            catch (ResponseServerException respServerExc)
            {
                if (respServerExc.Message.Contains("Server was not able to process request correctly. Back office server error"))
                {
                    response = "User is already activated with other license type.";
                }
                else
                {
                    response = "License server is currently down or otherwise unavailable, please try again later.";
                }

                System.Diagnostics.Trace.TraceError(respServerExc.Message);
            }
            catch (Exception excOthers)
            {
                response = excOthers.Message;
                if (excOthers.Message.ToString() == "Unable to connect to the remote server")
                {
                    // Here the remote-server failure is reworded as advice to check the connection
                    // and retry.
                    response = "Check your internet connection settings and retry activating the application";
                }

                System.Diagnostics.Trace.TraceError(excOthers.Message);
            }

            return false;
        }

        /// <summary>
        /// Process capability response output. Identify valid features and statuses.
        /// </summary>
        /// <param name="binCapResponse">registeration key.</param>
        /// <param name="responsemsg">response.</param>
        /// <returns>Status of reg key.</returns>
        private bool ProcessCapabilityResponse(byte[] binCapResponse, ref string responsemsg)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ProcessCapabilityResponse: Start");

                // Adds the response to trusted storage through the current session before any
                // status is checked.
                ICapabilityResponse capabilityResponse =
                    this.mFlxLicense.LicenseManager.AddTrustedStorageLicenseSource(binCapResponse);

                System.Diagnostics.Trace.TraceInformation("Capability Response added into Trusted Storage License Source");
                System.Diagnostics.Trace.TraceInformation(string.Format("Capability response contains {0} status item{1}", capabilityResponse.Status.Count, (capabilityResponse.Status.Count == 1 ? string.Empty : "s")));

                try
                {
                    // If the first feature in the response reports the expired status for serving,
                    // the result is false with mDaysLeft -2. An exception from this check is only
                    // traced.
                    if ((capabilityResponse.FeatureCollection.Count > 0) && (capabilityResponse.FeatureCollection[0].ValidStatusForServing()).ToString() == "FLXERR_FEATURE_EXPIRED")
                    {
                        responsemsg = "License key has expired.";
                        this.mDaysLeft = -2;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning(ex.Message.ToString());
                }

                OperationResult OPResult;
                // Each status item is matched on the name of its code. The known codes return
                // false at once with a specific message, and any other code sets a formatted
                // message while the loop continues. With one or more status items the method
                // returns false; only a response with none reaches ReadTSFeatures.
                if (capabilityResponse.Status.Count > 0)
                {
                    foreach (IResponseStatus status in capabilityResponse.Status)
                    {
                        if (status.Code.ToString() == "FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = status.CapabilityResponseStatusCodeDescription.ToString();
                            return false;
                        }

                        if (status.Code.ToString() == "FLX_MS_CODE_RIGHTS_ID_COUNT_EXCEEDED")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "This license key has exceeded the allowed number of activations.";
                            return false;
                        }

                        if (status.Code.ToString() == "FLX_MS_CODE_RIGHTS_ID_DENIED")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "License key has expired.";
                            return false;
                        }

                        if (status.Code.ToString() == "FLX_MS_CODE_HOST_RETURNED")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "The user is no longer be available on server.";
                            this.mDaysLeft = -2;
                            return false;
                        }

                        if (status.Code.ToString() == "FLX_MS_CODE_RIGHTS_ID_INVALID")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "Incorrect activation key.";
                            return false;
                        }
                        // The code compared as the text 61 gets the same handling as a returned
                        // host.
                        if (status.Code.ToString() == "61")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "The user is no longer be available on server.";
                            this.mDaysLeft = -2;

                            return false;
                        }


                        System.Diagnostics.Trace.TraceWarning(
                            string.Format(
                               "Status - category: {0}, code: {1}{2}, details: {3}",
                               status.TypeDescription,
                               (int)status.Code,
                               string.IsNullOrEmpty(status.CodeDescription) ? string.Empty : " (" + status.CodeDescription + ")",
                               status.Details));

                        responsemsg = string.Format(
                               "Status - category: {0}, code: {1}{2}, details: {3}",
                               status.TypeDescription,
                               (int)status.Code,
                               string.IsNullOrEmpty(status.CodeDescription) ? string.Empty : " (" + status.CodeDescription + ")",
                               status.Details);
                    }
                }
                else
                {
                    OPResult = null;
                    // With no status items, success depends on ReadTSFeatures finding a usable
                    // first feature in trusted storage.
                    OPResult = this.ReadTSFeatures(ref responsemsg);
                    if (OPResult != null && OPResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        return true;
                    }
                }
            }
            catch (ResponseExpiredException resexc)
            {
                // ResponseExpiredException becomes a prompt to set the current system date, and
                // sets mDaysLeft to -2.
                responsemsg = "Please specify current system date to activate your license.";
                System.Diagnostics.Trace.TraceError(resexc.Message);
                this.mDaysLeft = -2;
            }
            catch (ResponseServerException respServerExc)
            {
                if (respServerExc.Message.Contains("Server was not able to process request correctly. Back office server error"))
                {
                    responsemsg = "User is already activated with other license type.";
                }
                else
                {
                    responsemsg = "License server is currently down or otherwise unavailable, please try again later.";
                }

                System.Diagnostics.Trace.TraceError(respServerExc.Message);
            }
            catch (Exception excOthers)
            {
                responsemsg = excOthers.Message;
                System.Diagnostics.Trace.TraceError(excOthers.Message);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ProcessCapabilityResponse: End");
            return false;
        }

        /// <summary>
        /// Process Floating capability response output. Identify valid features and statuses.
        /// </summary>
        /// <param name="binCapResponse">registeration key.</param>
        /// <param name="responsemsg">response.</param>
        /// <returns>Status of reg key.</returns>
        private bool ProcessFloatingResponse(byte[] binCapResponse, ref string responsemsg)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ProcessFloatingResponse: Start");

                ICapabilityResponse capabilityResponse =
                    this.mFlxLicense.LicenseManager.AddTrustedStorageLicenseSource(binCapResponse);

                System.Diagnostics.Trace.TraceInformation("Capability Response added into Trusted Storage License Source");
                System.Diagnostics.Trace.TraceInformation(string.Format("Capability response contains {0} status item{1}", capabilityResponse.Status.Count, (capabilityResponse.Status.Count == 1 ? string.Empty : "s")));

                try
                {
                    // Same expired-first-feature check as ProcessCapabilityResponse, with the same
                    // -2.
                    if ((capabilityResponse.FeatureCollection.Count > 0) && (capabilityResponse.FeatureCollection[0].ValidStatusForServing()).ToString() == "FLXERR_FEATURE_EXPIRED")
                    {
                        responsemsg = "License key has expired.";
                        this.mDaysLeft = -2;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning(ex.Message.ToString());
                }

                OperationResult OPResult;
                // Unlike ProcessCapabilityResponse, only the insufficient-count,
                // exceeded-rights-count, invalid-rights-ID and 61 codes stop the method. Other
                // status items are traced, ReadFloatingTSFeatures still runs afterwards, and its
                // message replaces theirs.
                if (capabilityResponse.Status.Count > 0)
                {
                    foreach (IResponseStatus status in capabilityResponse.Status)
                    {
                        if (status.Code.ToString() == "FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = status.CapabilityResponseStatusCodeDescription.ToString();
                            return false;
                        }

                        if (status.Code.ToString() == "FLX_MS_CODE_RIGHTS_ID_COUNT_EXCEEDED")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "This license key has exceeded the allowed number of activations.";
                            return false;
                        }

                        if (status.Code.ToString() == "FLX_MS_CODE_FEATURE_NOT_AVAILABLE")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "Requested feature set is not available at server.";
                        }
                        else if (status.Code.ToString() == "FLX_MS_CODE_RIGHTS_ID_INVALID")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "Incorrect activation key.";
                            return false;
                        }
                        else if (status.Code.ToString() == "61")
                        {
                            System.Diagnostics.Trace.TraceWarning("The Host Id is no longer be available");
                            responsemsg = "The user is no longer be available on server.";
                            this.mDaysLeft = -2;
                            return false;
                        }

                        System.Diagnostics.Trace.TraceWarning(
                            string.Format(
                               "Status - category: {0}, code: {1}{2}, details: {3}",
                               status.TypeDescription,
                               (int)status.Code,
                               string.IsNullOrEmpty(status.CodeDescription) ? string.Empty : " (" + status.CodeDescription + ")",
                               status.Details));

                        responsemsg = string.Format(
                               "Status - category: {0}, code: {1}{2}, details: {3}",
                               status.TypeDescription,
                               (int)status.Code,
                               string.IsNullOrEmpty(status.CodeDescription) ? string.Empty : " (" + status.CodeDescription + ")",
                               status.Details);
                    }
                }

                // Runs whether or not status items were present, and its result decides the return
                // value.
                OPResult = null;
                OPResult = this.ReadFloatingTSFeatures(ref responsemsg);
                if (OPResult != null && OPResult.OperationStatus == OperationStatusTypes.Success)
                {
                    return true;
                }
            }
            catch (ResponseExpiredException resexc)
            {
                responsemsg = "Please specify current system date to activate your license.";
                System.Diagnostics.Trace.TraceError(resexc.Message);
                this.mDaysLeft = -2;
            }
            catch (ResponseServerException respServerExc)
            {
                if (respServerExc.Message.Contains("Server was not able to process request correctly. Back office server error"))
                {
                    responsemsg = "User is already activated with other license type.";
                }
                else
                {
                    responsemsg = "License server is currently down or otherwise unavailable, please try again later.";
                }

                // An unsupported-server error code overrides the message above with a wrong-URL
                // prompt.
                if (respServerExc.Code == (int)ErrorCode.CapErrServerUnsupported)
                {
                    responsemsg = "Please select a valid URL and try again.";
                }

                System.Diagnostics.Trace.TraceError(respServerExc.Message);
            }
            catch (Exception excOthers)
            {
                responsemsg = excOthers.Message;
                System.Diagnostics.Trace.TraceError(excOthers.Message);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ProcessCapabilityResponse: End");
            return false;
        }

        /// <summary>
        /// Trace the items of a dictionary.
        /// </summary>
        /// <param name="dictionary">dictionary.</param>
        /// <param name="dictionaryType">dictionary type.</param>
        private void ShowDictionary(ReadOnlyDictionary dictionary, string dictionaryType)
        {
            // dictionaryType must be non-empty, because its first letter is upper-cased for the
            // item lines: "virtual machine" becomes "Virtual machine".
            System.Diagnostics.Trace.TraceInformation(
                string.Format(
                   "Capability response contains {0} {1} dictionary item{2}",
                   dictionary.Count,
                   dictionaryType,
                   (dictionary.Count == 1 ? string.Empty : "s")));

            foreach (KeyValuePair<string, object> property in dictionary)
            {
                string typeName;
                // Only string and int values are named. Anything else, such as a long or a bool,
                // is traced as unknown.
                if (property.Value is string)
                {
                    typeName = "string";
                }
                else if (property.Value is int)
                {
                    typeName = "integer";
                }
                else
                {
                    typeName = "unknown";
                }

                System.Diagnostics.Trace.TraceInformation(
                    string.Format(
                       "{0} dictionary {1} item type: {2}={3}",
                       dictionaryType.Substring(0, 1).ToUpperInvariant() + dictionaryType.Substring(1),
                       typeName,
                       property.Key,
                       property.Value));
            }
        }

        /// <summary>
        /// Read Trustedstorage (license source for handling features).
        /// </summary>
        /// <param name="response">Response Message.</param>
        /// <returns>operation status</returns>
        private OperationResult ReadTSFeatures(ref string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTSFeatures: Start");
            OperationResult result = null;
            try
            {
                // Reads every feature held in the current session's trusted storage. The first
                // feature's acquisition status decides failure for the whole collection.
                IFeatureCollection featurecollection = this.mFlxLicense.LicenseManager.GetFeatureCollection(LicenseSourceOption.TrustedStorage);

                if (featurecollection.Count > 0)
                {
                    if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_LICENSE_FILE_MISMATCH")
                    {
                        response = "Provided file is not valid for this user.";
                        result = new OperationResult(OperationStatusTypes.Failed, response);
                    }
                    else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_FEATURE_EXPIRED")
                    {
                        response = "Requested feature(s) has been expired";
                        result = new OperationResult(OperationStatusTypes.Failed, response);
                        this.mDaysLeft = -2;
                    }
                    else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_START_DATE_PAST")
                    {
                        response = "Start date for the requested feature is in the future.";
                        result = new OperationResult(OperationStatusTypes.Failed, response);
                        this.mDaysLeft = -2;
                    }
                    else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_FEATURE_NOT_AVAILABLE")
                    {
                        response = featurecollection[0].ValidStatusForAcquisition().ToString();
                        result = new OperationResult(OperationStatusTypes.Failed, response);
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("Features loaded from trusted storage: {0}", featurecollection.Count));
                        int i = 0;
                        // mfeatureList is rebuilt from all feature names in collection order,
                        // replacing the previous list.
                        this.mfeatureList = new string[featurecollection.Count];
                        foreach (IFeature feature in featurecollection)
                        {
                            sb.AppendLine(string.Empty);
                            sb.Append(feature.ToString());
                            this.mfeatureList[i] = feature.Name;
                            i++;
                        }

                        // Days left come from the first feature only. A perpetual feature gives
                        // -1, an expiration date gives whole days truncated (5 days 12 hours gives
                        // 5), and no date gives -2.
                        if (featurecollection[0].IsPerpetual)
                        {
                            this.mDaysLeft = -1;
                        }
                        else
                        {
                            if (featurecollection[0].Expiration.HasValue)
                            {
                                this.mDaysLeft = (featurecollection[0].Expiration.Value - System.DateTime.Now).Days;
                            }
                            else
                            {
                                this.mDaysLeft = -2;
                            }
                        }

                        System.Diagnostics.Trace.TraceInformation("Features has been loaded from trusted storage:");
                        System.Diagnostics.Trace.TraceInformation("Collection read result {0},{1}", featurecollection[0].ValidStatusForAcquisition().ToString(), featurecollection[0].ValidStatusForServing().ToString());
                        System.Diagnostics.Trace.TraceInformation(string.Format("Features loaded from trusted storage: {0}", sb.ToString()));

                        response = "Requested feature(s) has been found against the User ID";

                        result = new OperationResult(OperationStatusTypes.Success, response);
                    }
                }
                else
                {
                    // An empty collection fails with a message that SendFloatingrequest recognises
                    // and rewrites.
                    response = "The file has not been matched or either provided file is missing.";
                    result = new OperationResult(OperationStatusTypes.Failed, response);
                    System.Diagnostics.Trace.TraceWarning(response);
                }
            }
            catch (Exception exception)
            {
                response = exception.Message.ToString();
                result = new OperationResult(OperationStatusTypes.Failed, response);
                System.Diagnostics.Trace.TraceError(response);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTSFeatures: End");
            return result;
        }

        /// <summary>
        /// Read Trustedstorage (license source for handling features).
        /// </summary>
        /// <param name="response">Response Message.</param>
        /// <returns>operation status</returns>
        private OperationResult ReadFloatingTSFeatures(ref string response)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTSFeatures: Start");
            OperationResult result = null;
            try
            {
                // Same logic as ReadTSFeatures; ProcessFloatingResponse calls this copy.
                IFeatureCollection featurecollection = this.mFlxLicense.LicenseManager.GetFeatureCollection(LicenseSourceOption.TrustedStorage);

                if (featurecollection.Count > 0)
                {
                    if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_LICENSE_FILE_MISMATCH")
                    {
                        response = "Provided file is not valid for this user.";
                        result = new OperationResult(OperationStatusTypes.Failed, response);
                    }
                    else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_FEATURE_EXPIRED")
                    {
                        response = "Requested feature(s) has been expired";
                        result = new OperationResult(OperationStatusTypes.Failed, response);
                        this.mDaysLeft = -2;
                    }
                    else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_START_DATE_PAST")
                    {
                        response = "Start date for the requested feature is in the future.";
                        result = new OperationResult(OperationStatusTypes.Failed, response);
                        this.mDaysLeft = -2;
                    }
                    else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_FEATURE_NOT_AVAILABLE")
                    {
                        response = featurecollection[0].ValidStatusForAcquisition().ToString();
                        result = new OperationResult(OperationStatusTypes.Failed, response);
                    }
                    else
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(string.Format("Features loaded from trusted storage: {0}", featurecollection.Count));
                        int i = 0;
                        this.mfeatureList = new string[featurecollection.Count];
                        foreach (IFeature feature in featurecollection)
                        {
                            sb.AppendLine(string.Empty);
                            sb.Append(feature.ToString());
                            this.mfeatureList[i] = feature.Name;
                            i++;
                        }

                        if (featurecollection[0].IsPerpetual)
                        {
                            this.mDaysLeft = -1;
                        }
                        else
                        {
                            if (featurecollection[0].Expiration.HasValue)
                            {
                                this.mDaysLeft = (featurecollection[0].Expiration.Value - System.DateTime.Now).Days;
                            }
                            else
                            {
                                this.mDaysLeft = -2;
                            }
                        }

                        System.Diagnostics.Trace.TraceInformation("Features has been loaded from trusted storage:");
                        System.Diagnostics.Trace.TraceInformation("Collection read result {0},{1}", featurecollection[0].ValidStatusForAcquisition().ToString(), featurecollection[0].ValidStatusForServing().ToString());
                        System.Diagnostics.Trace.TraceInformation(string.Format("Features loaded from trusted storage: {0}", sb.ToString()));

                        response = "Requested feature(s) has been found against the User ID";

                        result = new OperationResult(OperationStatusTypes.Success, response);
                    }
                }
                else
                {
                    response = "The file has not been matched or either provided file is missing.";
                    result = new OperationResult(OperationStatusTypes.Failed, response);
                    System.Diagnostics.Trace.TraceWarning(response);
                }
            }
            catch (Exception exception)
            {
                response = exception.Message.ToString();
                result = new OperationResult(OperationStatusTypes.Failed, response);
                System.Diagnostics.Trace.TraceError(response);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTSFeatures: End");
            return result;
        }

        /// <summary>
        /// Generate capability request options
        /// </summary>
        /// <param name="activationKey">Activation key</param>
        /// <returns>ICapabilityRequestOptions object</returns>
        private ICapabilityRequestOptions GenerateRequestOptions(string activationKey)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateRequestOptions: Start");

            ICapabilityRequestOptions capRequestOptions = this.mFlxLicense.LicenseManager.CreateCapabilityRequestOptions();

            // The rights ID is the activation key with count 1.
            capRequestOptions.AddRightsId(activationKey, 1);

            // The MachineID vendor item is added only when a machine name has been stored.
            if (this.mComputerName != string.Empty)
            {
                capRequestOptions.AddVendorDictionaryItem("MachineID", this.mComputerName);
            }

            // ForceResponse is set on every request built here.
            capRequestOptions.ForceResponse = true;
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateRequestOptions: End");
            return capRequestOptions;
        }

        /// <summary>
        /// Generate capability request options
        /// </summary>
        /// <param name="activationKey">Activation key</param>
        /// <returns>ICapabilityRequestOptions object</returns>
        private ICapabilityRequestOptions GenerateRequestSyncOptions(string activationKey)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateRequestOptions: Start");

            // Only ForceResponse is set; no rights ID or machine name is added.
            ICapabilityRequestOptions capRequestOptions = this.mFlxLicense.LicenseManager.CreateCapabilityRequestOptions();

            capRequestOptions.ForceResponse = true;
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateRequestOptions: End");
            return capRequestOptions;
        }

        /// <summary>
        /// Generate capability request options
        /// </summary>
        /// <param name="floatingOperationType">Floating operation type</param>
        /// <param name="checkinfeaturelist">features to request</param>
        /// <returns>ICapabilityRequestOptions object</returns>
        private ICapabilityRequestOptions GenerateRequestOptionsForFloating(string floatingOperationType, List<string> checkinfeaturelist)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateRequestOptions: Start");

            ICapabilityRequestOptions capRequestOptions = this.mFlxLicense.LicenseManager.CreateCapabilityRequestOptions();

            Dictionary<string, int> featuresdictionary = new Dictionary<string, int>();
            Dictionary<string, int> selectedfeaturesdictionary = new Dictionary<string, int>();

            // A copy of the caller's list is made, so adding stored features does not change the
            // caller's list.
            List<string> floatingFeatures = new List<string>(checkinfeaturelist);

            // Stored FEATURESCOUNT entries with a count of at least 1 are merged in. For CheckIn
            // they are added to the desired list if missing; for CheckOut they go into
            // selectedfeaturesdictionary with count 1.
            featuresdictionary = this.GetRegistryFeatures(this.mComputerID);

            if (featuresdictionary.Count > 0)
            {
                int fetauresvalue;
                foreach (string feature in featuresdictionary.Keys)
                {
                    fetauresvalue = featuresdictionary[feature];

                    if (fetauresvalue >= 1)
                    {
                        try
                        {
                            if (floatingOperationType == "CheckIn")
                            {
                                if (!floatingFeatures.Contains(feature))
                                {
                                    floatingFeatures.Add(feature);
                                }
                            }
                            else if (floatingOperationType == "CheckOut")
                            {
                                selectedfeaturesdictionary.Add(feature, 1);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            if (this.mComputerName != string.Empty)
            {
                capRequestOptions.AddVendorDictionaryItem("MachineID", this.mComputerName);
            }

            // CheckIn asks for one of each desired feature at version 1.0. Example: the list {F1,
            // F2} with stored F2:1 and G:1 requests F1, F2 and G once each.
            if (floatingOperationType == "CheckIn")
            {
                foreach (string feature in floatingFeatures)
                {
                    capRequestOptions.AddDesiredFeature(new FeatureData(feature, "1.0", 1));
                }
            }
            else if (floatingOperationType == "CheckOut")
            {
                // CheckOut asks for each listed feature with count 0, plus the stored features of
                // count at least 1 with count 1, all at version 1.0.
                foreach (string feature in floatingFeatures)
                {
                    selectedfeaturesdictionary.Add(feature, 0);
                }

                foreach (KeyValuePair<string, int> feature in selectedfeaturesdictionary)
                {
                    capRequestOptions.AddDesiredFeature(new FeatureData(feature.Key, "1.0", Convert.ToInt32(feature.Value)));
                }
            }

            capRequestOptions.ForceResponse = true;
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateRequestOptions: End");
            return capRequestOptions;
        }

        /// <summary>
        /// Validating User specific license Trusted Storage
        /// </summary>
        /// <param name="computerId">User Name.</param>
        /// <param name="activationKey">License Key.</param>
        /// <param name="returnMsg">Return message.</param>
        /// <returns>Success if validated. Failure if not.</returns>
        private bool ReadOnlineActivationTrustedStorage(string computerId, string activationKey, ref string returnMsg)
        {
            try
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadOnlineActivationTrustedStorage: Start");

                // Opens the online session with the same key||ID identity used at activation and
                // reads its features.
                string checkoutAndIn = string.Format("{0}||{1}", activationKey, computerId);

                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadOnlineActivationTrustedStorage:OnlineTrustedStoragePath " + this.onlineTrustedStoragePath);

                using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.onlineTrustedStoragePath, checkoutAndIn))
                {
                    OperationResult OPResult = null;
                    OPResult = this.ReadTSFeatures(ref returnMsg);
                    if (OPResult != null && OPResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadOnlineActivationTrustedStorage: End");
                        return true;
                    }

                    // When the stored features cannot be read and a key is known, a new request is
                    // sent to ServerWebServiceUrl. A null URL throws there, and the catch returns
                    // its message.
                    if (activationKey != string.Empty)
                    {
                        bool status = false;
                        System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadOnlineActivationTrustedStorage:Sync Call Start");
                        status = this.SendCapabilityRequest(this.ServerWebServiceUrl.AbsoluteUri.ToString(), activationKey, out returnMsg);
                        if (status)
                        {
                            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadOnlineActivationTrustedStorage:Sync Call Sucess: End");
                            return true;
                        }
                        else
                        {
                            System.Diagnostics.Trace.TraceWarning("FlxLmLicense.ReadOnlineActivationTrustedStorage:Sync Call Failed");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                returnMsg = exception.Message;
                System.Diagnostics.Trace.TraceError(exception.Message);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadOnlineActivationTrustedStorage: End");
            return false;
        }

        /// <summary>
        /// Get floating features list from registry for perticular user.
        /// </summary>
        /// <param name="computerId">User name.</param>
        /// <returns>List of features.</returns>
        private Dictionary<string, int> GetRegistryFeatures(string computerId)
        {
            Dictionary<string, int> featurelist = new Dictionary<string, int>();
            OperationResult result = null;
            string Message = string.Empty;

            try
            {
                // The value is parsed as name:count pairs separated by semicolons. Example:
                // F1:1;F2:0; gives {F1: 1, F2: 0}, and the empty piece after the last semicolon is
                // skipped.
                result = this.mRegistryUtility.Read(computerId + "||FEATURESCOUNT", out Message);

                if (result != null && result.OperationStatus == OperationStatusTypes.Success && Message != string.Empty)
                {
                    string[] words1 = Regex.Split(Message, ";");
                    foreach (string word in words1)
                    {
                        if (!string.IsNullOrEmpty(word))
                        {
                            string[] words2 = Regex.Split(word, ":");
                            // A duplicate name, a missing colon or a non-numeric count throws. The
                            // catch traces it, and the pairs parsed before that point are
                            // returned.
                            featurelist.Add(words2[0], Convert.ToInt32(words2[1]));
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                System.Diagnostics.Trace.TraceError(exception.Message);
            }

            return featurelist;
        }

        /// <summary>
        /// True when any name in mDesiredFeaturesList has a stored count of 1 or more. An empty
        /// store or an empty list gives false.
        /// </summary>
        private bool CheckInstanceExist(string computerId, List<string> mDesiredFeaturesList)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage:ValidateFloatingLicense:CheckInstanceExist::Start");

            Dictionary<string, int> featurelist = new Dictionary<string, int>();

            featurelist = this.GetRegistryFeatures(computerId);

            int value;
            if (featurelist.Count > 0)
            {
                foreach (string feature in mDesiredFeaturesList)
                {
                    if (featurelist.ContainsKey(feature))
                    {
                        value = featurelist[feature];
                        if (value >= 1)
                        {
                            return true;
                        }
                    }
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage:ValidateFloatingLicense:CheckInstanceExist::End");
            return false;
        }

        /// <summary>
        /// Adjusts stored counts for the listed features and writes them back. CheckIn raises a
        /// count of 0 to 1 and leaves higher counts alone, while CheckOut lowers any non-zero count
        /// by 1. A listed name that is not stored is added with 1 on CheckIn only when
        /// isInsanceExist is false. With no stored entries the call fails without writing.
        /// </summary>
        private OperationResult UpdateFeaturesCount(string computerId, List<string> mDesiredFeaturesList, bool isInsanceExist, string floatingOperationType)
        {
            Dictionary<string, int> featurelist = new Dictionary<string, int>();
            OperationResult operationResult = null;
            string responsemessage = string.Empty;

            // value holds the count of the last listed name that was found, or -1 when none was.
            // It decides below whether the all-zero test runs.
            int value = -1;

            try
            {
                featurelist = this.GetRegistryFeatures(computerId);

                if (featurelist.Count > 0)
                {
                    foreach (string feature in mDesiredFeaturesList)
                    {
                        if (featurelist.ContainsKey(feature))
                        {
                            value = featurelist[feature];
                            if (floatingOperationType == "CheckIn")
                            {
                                if (value == 0)
                                {
                                    value++;
                                }
                            }
                            else if (floatingOperationType == "CheckOut")
                            {
                                if (value != 0)
                                {
                                    value--;
                                }
                            }

                            featurelist[feature] = value;
                        }
                        else
                        {
                            if (floatingOperationType == "CheckIn")
                            {
                                if (!isInsanceExist)
                                {
                                    featurelist.Add(feature, 1);
                                }
                            }
                        }
                    }

                    // The whole dictionary is written back in name:count; form, replacing the
                    // previous value.
                    foreach (KeyValuePair<String, int> currentfeature in featurelist)
                    {
                        responsemessage = responsemessage + currentfeature.Key + ":" + currentfeature.Value + ";";
                    }

                    string regKeyFeatures = computerId + "||FEATURESCOUNT";

                    operationResult = this.mRegistryUtility.Write(regKeyFeatures, responsemessage);

                    if (operationResult != null && operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // When the last adjusted count is 0, the result is Failed if every stored
                        // count is now 0 (the loop breaks at the first non-zero), and Success
                        // otherwise. Example: F1:1;F2:1; checked out for F1 and F2 becomes
                        // F1:0;F2:0; and reports Failed.
                        if (value == 0)
                        {
                            bool isFeatureReached = false;

                            foreach (int currentfeature in featurelist.Values)
                            {
                                if (currentfeature == 0)
                                {
                                    isFeatureReached = true;
                                }
                                else
                                {
                                    isFeatureReached = false;
                                    break;
                                }
                            }

                            if (isFeatureReached)
                            {
                                operationResult = new OperationResult(OperationStatusTypes.Failed, "feature reached to 0");
                            }
                            else
                            {
                                operationResult = new OperationResult(OperationStatusTypes.Success, "feature list has been updated");
                            }

                            System.Diagnostics.Trace.TraceInformation("Features count has been saved in registry");
                        }
                        else
                        {
                            operationResult = new OperationResult(OperationStatusTypes.Success, "feature list has been updated");
                            System.Diagnostics.Trace.TraceInformation("Features count has been saved in registry");
                        }
                    }
                    else
                    {
                        operationResult = new OperationResult(OperationStatusTypes.Failed, "Unable to saved license credential into registry.");
                    }
                }
                else
                {
                    operationResult = new OperationResult(OperationStatusTypes.Failed, "No list is found to be update");
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a registry utility that was never built, gives an Aborted
                // result.
                operationResult = new OperationResult(OperationStatusTypes.Aborted, ex.Message);
            }

            return operationResult;
        }

        /// <summary>
        /// Validating License Trusted Storage
        /// </summary>
        /// <param name="computerId">User name.</param>
        /// <param name="returnMsg">Return Message.</param>
        /// <returns>Success if validated. Failure if not.</returns>
        private bool ReadTrustedStorage(string computerId, ref string returnMsg)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Start");

            OperationResult result = null;
            string FloatingLicense = string.Empty;
            string ActivationKey = string.Empty;
            bool onlineResponse = false;
            bool trialResponse = false;
            bool isClockback = false;

            string machineTrustedPaths1 = string.Empty;

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage: Start");
            // Checks run in the order floating, online, machine-based, offline, trial. A non-empty
            // ID||FLOATING value decides the outcome through ValidateFloatingLicense, and the
            // later steps run only if that throws.
            result = this.mRegistryUtility.Read(computerId + "||FLOATING", out FloatingLicense);
            if (result != null && result.OperationStatus == OperationStatusTypes.Success && FloatingLicense != string.Empty)
            {
                try
                {
                    //// No need to validate license for Floating Licensing.

                    bool responsestatus = false;

                    // The type is set to floating before validation and stays so even when
                    // validation returns false.
                    this.mLicenseType = LicenseTypes.FloatingLicense;

                    if (this.mfeatureList != null && this.mfeatureList.Length > 0)
                    {
                        this.mfeatureList = new string[0];
                    }

                    // ValidateFloatingLicense renews the check-in locally when stored counts allow
                    // it and contacts the floating server otherwise.
                    responsestatus = this.ValidateFloatingLicense(computerId, FloatingLicense, out returnMsg);
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage: End");
                    return responsestatus;
                }
                catch (Exception exception)
                {
                    returnMsg = exception.Message;
                    this.mLicenseType = LicenseTypes.None;
                }

                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage: End");
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Reading Online Trusted Storage - Start");
            // The plain ID value is the online activation key. When it is present the method
            // returns inside this block whatever the outcome, so the machine-based, offline and
            // trial checks are not reached for that ID.
            result = this.mRegistryUtility.Read(computerId, out ActivationKey);
            if (result != null && result.OperationStatus == OperationStatusTypes.Success && ActivationKey != string.Empty)
            {
                // Reads the online storage and, if that fails, sends the activation request again
                // with the stored key.
                onlineResponse = this.ReadOnlineActivationTrustedStorage(computerId, ActivationKey, ref returnMsg);
                if (onlineResponse)
                {
                    this.mLicenseType = LicenseTypes.OnLineLicense;
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: End");
                    return true;
                }
                else if (!onlineResponse && this.mDaysLeft != -2)
                {
                    //// Reading buffer response file
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Features has been read and processed from buffer capability response data file:Start");

                    // When storage and server cannot confirm the license and mDaysLeft is not -2,
                    // the feature list that SavedFeaturesToFile wrote to the ID's .orf file is
                    // used instead. A value of -2 blocks this fallback.
                    this.onLineActivationFileName = string.Format("{0}" + Path.DirectorySeparatorChar + "{1}" + ".orf", this.onlineTrustedStoragePath, this.mComputerID);

                    if (File.Exists(this.onLineActivationFileName))
                    {
                        string inFile = File.ReadAllText(this.onLineActivationFileName);
                        // The text is passed through Encryption.DecryptIt with the product ID and
                        // version, then split on commas. Split returns at least one element, even
                        // for an empty string, so any file whose text gets through DecryptIt
                        // yields an online result.
                        string outFile = Encryption.DecryptIt(inFile, this.mRegistryUtility.ProductId, this.mRegistryUtility.ProductVersion);
                        string[] word = outFile.Split(',');
                        this.mfeatureList = new string[word.Length];

                        this.mfeatureList = outFile.Split(',');                        

                        if (this.mfeatureList.Length > 0)
                        {
                            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Features has been loaded from saved buffer file:End");
                            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Features read and processed from buffer capability response data file:End");

                            this.mLicenseType = LicenseTypes.OnLineLicense;

                            return true;
                        }
                    }
                }

                this.mLicenseType = LicenseTypes.None;
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: End");
                return false;
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Reading Online Trusted Storage - End");

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Smartoffice Machine based license Checking: Start");
            if (this.mIsMachineBased)
            {
                // Machine-based checks use the user's Personal folder, not the public documents
                // folder, with mComputerID as identity. Stored features are tried first, then a
                // keyless request to ServerWebServiceUrl.
                machineTrustedPaths1 = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar;

                try
                {
                    using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, machineTrustedPaths1, this.mComputerID))
                    {
                        OperationResult OPResult = null;
                        OPResult = this.ReadTSFeatures(ref returnMsg);
                        if (OPResult != null && OPResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            this.mLicenseType = LicenseTypes.OnLineLicense;
                            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Smartoffice Machine based license Checking: End");
                            return true;
                        }

                        bool status = false;
                        // A keyless request is sent when nothing usable is stored, and its
                        // response is also saved as a raw file named after the ID.
                        status = this.SendCapabilityRequestWithoutkey(this.ServerWebServiceUrl.AbsoluteUri.ToString(), out returnMsg);
                        if (status)
                        {
                            this.mLicenseType = LicenseTypes.OnLineLicense;
                            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Smartoffice Machine based license Checking: End");
                            return true;
                        }
                    }
                }
                catch (Exception exception)
                {
                    returnMsg = exception.Message;
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Smartoffice Machine based license Checking: End");

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Offline Trusted Storage: Start");
            // An ID||OFFLINE value means an offline request was made. The response is expected as
            // the ID's .bin file in the public documents folder, where OfflineFileSaveLocation
            // copies it.
            result = this.mRegistryUtility.Read(computerId + "||OFFLINE", out ActivationKey);
            if (result != null && result.OperationStatus == OperationStatusTypes.Success && ActivationKey != string.Empty)
            {
                try
                {
                    string offlineInputFilePath = GetMyDocumentPath();

                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Offline Trusted Storage: OfflineInputFilePath" + offlineInputFilePath);

                    if (this.mfeatureList != null && this.mfeatureList.Length > 0)
                    {
                        this.mfeatureList = new string[0];
                    }

                    string offlineFileName = string.Format("{0}" + Path.DirectorySeparatorChar + "{1}" + ".bin", offlineInputFilePath, this.mComputerID);

                    string checkoutAndIn = string.Format("{0}||{1}", ActivationKey, computerId);

                    if (File.Exists(offlineFileName))
                    {
                        using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.offlineTrustedStoragePath, checkoutAndIn))
                        {
                            OperationResult OPResult = null;
                            // The file is loaded as a served buffer into a session on the offline
                            // storage path with key||ID as identity.
                            OPResult = this.ProcessServedBufferResponse(offlineFileName);
                            returnMsg = OPResult.Message;
                            if ((OPResult != null) && (OPResult.OperationStatus == OperationStatusTypes.Success))
                            {
                                System.Diagnostics.Trace.TraceInformation(returnMsg);
                                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Offline Trusted Storage: End");
                                this.mLicenseType = LicenseTypes.OfflineLicense;
                                return true;
                            }
                            else
                            {
                                System.Diagnostics.Trace.TraceWarning(returnMsg);
                                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Offline Trusted Storage: End");
                            }
                        }

                        // Reached only when the .bin file exists but could not be processed. The
                        // flag makes this failure message replace whatever message the trial check
                        // below produces.
                        isClockback = true;
                    }
                    else
                    {
                        returnMsg = "No offline file for the current user has been found.";
                        System.Diagnostics.Trace.TraceWarning(returnMsg);
                        System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Offline Trusted Storage: End");
                    }
                }
                catch (Exception exception)
                {
                    returnMsg = exception.Message;
                    this.mLicenseType = LicenseTypes.None;
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Offline Trusted Storage: End");

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Reading Trail Trusted Storage - Start");
            // The trial is looked up by product name, the same identity CreateTrialLicense passes
            // when it creates a trial.
            computerId = this.mProductName;
            string echomessage = returnMsg;

            trialResponse = this.ReadTrialTrustedStorage(computerId, ref returnMsg);
            if (isClockback)
            {
                returnMsg = echomessage;
            }

            if (trialResponse)
            {
                this.mLicenseType = LicenseTypes.TrialLicense;
                return true;
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: Reading Trail Trusted Storage - End");

            this.mLicenseType = LicenseTypes.None;
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ReadTrustedStorage: End");
            return false;
        }

        /// <summary>
        /// Process Served Buffer Response.
        /// </summary>
        /// <param name="name">filename.</param>
        /// <returns>file contents loaded flag.</returns>
        private OperationResult ProcessServedBufferResponse(string name)
        {
            OperationResult result = null;
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ProcessServedBufferResponse: Start");
            string response = string.Empty;

            System.Diagnostics.Trace.TraceInformation(string.Format("Reading served buffer response data from: {0}", name));

            try
            {
                // ReadData returns null on any file error, which is reported the same way as an
                // empty file.
                byte[] buff = this.ReadData(name);
                if (buff == null || buff.Length == 0)
                {
                    System.Diagnostics.Trace.TraceInformation(string.Format("File {0} is empty", name));
                    response = string.Format("File {0} is empty", name);
                }
                else
                {
                    bool staleData = false;
                    System.Diagnostics.Trace.TraceInformation("Processing served buffer response");
                    // A buffer that is already loaded and flagged as stale is not added again, and
                    // the message is the same empty-file text.
                    if (this.mFlxLicense.LicenseManager.ServedBufferLicenseSourceExists(buff, ref staleData) && staleData != false)
                    {
                        System.Diagnostics.Trace.TraceWarning("Served buffer response data is stale and will not be processed");
                        response = string.Format("File {0} is empty", name);
                    }
                    else
                    {
                        // Otherwise the buffer is added as a served-buffer license source, and its
                        // details decide the result. Only Success returns early; every other
                        // outcome ends as Failed with response.
                        ICapabilityResponse response1 = this.mFlxLicense.LicenseManager.AddServedBufferLicenseSource(buff);
                        System.Diagnostics.Trace.TraceInformation("Served buffer response processed");
                        result = this.ProcessServedBufferResponseDetails(response1, ref response);
                        if (result != null && result.OperationStatus == OperationStatusTypes.Success)
                        {
                            result = new OperationResult(OperationStatusTypes.Success, response);
                            return result;
                        }
                    }
                }
            }
            catch (ResponseMachineTypeMismatchException mismatchExc)
            {
                response = "System machine type does not match expected machine type.";
                System.Diagnostics.Trace.TraceError(mismatchExc.Message);
            }
            catch (Exception excOthers)
            {
                response = excOthers.Message;
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ProcessServedBufferResponse: End");
            result = new OperationResult(OperationStatusTypes.Failed, response);
            return result;
        }

        /// <summary>
        /// Process Served Buffer Response for details.
        /// </summary>
        /// <param name="response">Icapability response.</param>
        /// <param name="responsemsg">response message.</param>
        /// <returns>status.</returns>
        private OperationResult ProcessServedBufferResponseDetails(ICapabilityResponse response, ref string responsemsg)
        {
            OperationResult result = null;

            try
            {
                System.Diagnostics.Trace.TraceInformation("Obtaining served buffer response details");
                // The machine type is only traced; for a virtual machine the VirtualMachineInfo
                // dictionary is traced as well.
                switch (response.VirtualMachineType)
                {
                    case MachineTypeEnum.PhysicalMachine:
                        System.Diagnostics.Trace.TraceInformation("Machine type: PHYSICAL");
                        break;

                    case MachineTypeEnum.VirtualMachine:
                        System.Diagnostics.Trace.TraceInformation("Machine type: VIRTUAL");
                        this.ShowDictionary(response.VirtualMachineInfo, "virtual machine");
                        break;

                    default:
                        System.Diagnostics.Trace.TraceInformation("Machine type: UNKNOWN");
                        break;
                }

                System.Diagnostics.Trace.TraceInformation(string.Format("Served buffer response contains {0} status item{1}", response.Status.Count, (response.Status.Count == 1 ? string.Empty : "s")));

                // Unlike ProcessCapabilityResponse, known status codes here only set the message
                // and the loop continues. The last matching code's text wins, and any status item
                // makes the result Failed.
                if (response.Status.Count > 0)
                {
                    foreach (IResponseStatus status in response.Status)
                    {
                        if (status.Code.ToString() == "FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = status.CapabilityResponseStatusCodeDescription.ToString();
                        }
                        else if (status.Code.ToString() == "FLX_MS_CODE_RIGHTS_ID_COUNT_EXCEEDED")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "This license key has exceeded the allowed number of activations.";
                        }
                        else if (status.Code.ToString() == "FLX_MS_CODE_RIGHTS_ID_DENIED")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "License key has expired.";
                        }
                        else if (status.Code.ToString() == "FLX_MS_CODE_HOST_RETURNED")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "The user is no longer be available on server.";
                            this.mDaysLeft = -2;
                        }
                        else if (status.Code.ToString() == "FLX_MS_CODE_RIGHTS_ID_INVALID")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "Incorrect activation key.";
                        }
                        else if (status.Code.ToString() == "61")
                        {
                            System.Diagnostics.Trace.TraceWarning(status.CapabilityResponseStatusCodeDescription.ToString());
                            responsemsg = "The user is no longer be available on server.";
                            this.mDaysLeft = -2;
                        }

                        System.Diagnostics.Trace.TraceWarning(
                            string.Format(
                               "Status - category: {0}, code: {1}{2}, details: {3}",
                               status.TypeDescription,
                               (int)status.Code,
                               string.IsNullOrEmpty(status.CodeDescription) ? string.Empty : " (" + status.CodeDescription + ")",
                               status.Details));
                    }

                    result = new OperationResult(OperationStatusTypes.Failed, responsemsg);
                }
                else
                {
                    // Without status items, features are read from the collection for the
                    // response's server ID, with the same first-feature checks and day counting as
                    // ReadTSFeatures.
                    IFeatureCollection featurecollection = this.mFlxLicense.LicenseManager.GetFeatureCollection(response.ServerId);
                    System.Diagnostics.Trace.TraceInformation(string.Format("Features loaded from served buffer response: {0}", featurecollection.Count));

                    if (featurecollection.Count > 0)
                    {
                        if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_LICENSE_FILE_MISMATCH")
                        {
                            responsemsg = "Provided file is not valid for this user.";
                            result = new OperationResult(OperationStatusTypes.Failed, responsemsg);
                        }
                        else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_FEATURE_EXPIRED")
                        {
                            responsemsg = "Requested feature(s) has been expired";
                            result = new OperationResult(OperationStatusTypes.Failed, responsemsg);
                            this.mDaysLeft = -2;
                        }
                        else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_START_DATE_PAST")
                        {
                            responsemsg = "Start date for the requested feature is in the future.";
                            result = new OperationResult(OperationStatusTypes.Failed, responsemsg);
                            this.mDaysLeft = -2;
                        }
                        else if (featurecollection[0].ValidStatusForAcquisition().ToString() == "FLXERR_FEATURE_NOT_AVAILABLE")
                        {
                            responsemsg = featurecollection[0].ValidStatusForAcquisition().ToString();
                            result = new OperationResult(OperationStatusTypes.Failed, responsemsg);
                        }
                        else
                        {
                            StringBuilder sb = new StringBuilder();
                            sb.Append(string.Format("Features loaded from served buffer response: {0}", featurecollection.Count));
                            int i = 0;
                            this.mfeatureList = new string[featurecollection.Count];
                            foreach (IFeature feature in featurecollection)
                            {
                                sb.AppendLine(string.Empty);
                                sb.Append(feature.ToString());
                                this.mfeatureList[i] = feature.Name;
                                i++;
                            }

                            if (featurecollection[0].IsPerpetual)
                            {
                                this.mDaysLeft = -1;
                            }
                            else
                            {
                                if (featurecollection[0].Expiration.HasValue)
                                {
                                    this.mDaysLeft = (featurecollection[0].Expiration.Value - System.DateTime.Now).Days;
                                }
                                else
                                {
                                    this.mDaysLeft = -2;
                                }
                            }

                            System.Diagnostics.Trace.TraceInformation("Features has been loaded from offline trusted storage:");
                            System.Diagnostics.Trace.TraceInformation("Collection read result {0},{1}", featurecollection[0].ValidStatusForAcquisition().ToString(), featurecollection[0].ValidStatusForServing().ToString());
                            System.Diagnostics.Trace.TraceInformation(string.Format("Features loaded from offline trusted storage: {0}", sb.ToString()));

                            responsemsg = "Requested feature(s) has been found against the User ID";

                            result = new OperationResult(OperationStatusTypes.Success, responsemsg);
                        }
                    }
                    else
                    {
                        // An empty collection here also sets mDaysLeft to -2, which ReadTSFeatures
                        // does not do.
                        this.mDaysLeft = -2;
                        responsemsg = "The file has not been matched or either provided file is missing.";
                        result = new OperationResult(OperationStatusTypes.Failed, responsemsg);
                        System.Diagnostics.Trace.TraceWarning(responsemsg);
                    }
                }
            }
            catch (Exception exception)
            {
                responsemsg = exception.Message.ToString();
                result = new OperationResult(OperationStatusTypes.Failed, responsemsg);

                return result;
            }

            return result;
        }

        /// <summary>
        /// Validating User specific license Trusted Storage for floating.
        /// </summary>
        /// <param name="computerId">User name.</param>
        /// <param name="floatingWebServerUrl">web service url.</param>
        /// <param name="returnMsg">Return Message.</param>
        /// <returns>Success if validated. Failure if not.</returns>
        private bool ValidateFloatingLicense(string computerId, string floatingWebServerUrl, out string returnMsg)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage:ValidateFloatingLicense::Start");
            bool isInstanceExist = false;

            OperationResult Result = null;
            Dictionary<string, int> floatingfeatureslist = new Dictionary<string, int>();

            returnMsg = "";

            // Stored counts decide the path: if any count is 1 or more, the check-in is renewed
            // locally; otherwise a full server activation runs with the stored URL. Example:
            // F1:1;F2:0; is renewed locally to F1:1;F2:1; and mfeatureList becomes {F1, F2}.
            // F1:0;F2:0;, or no stored entry, goes to ActivateFloatingLicense.
            floatingfeatureslist = this.GetRegistryFeatures(computerId);
            isInstanceExist = this.CheckInstanceExist(computerId, floatingfeatureslist.Keys.ToList<string>());
            if (isInstanceExist)
            {
                OperationResult checkForInstanceResult;

                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage:ValidateFloatingLicense:UpdateFeaturesCount::Start");

                if (this.mCheckoutFeaturesList.Count > 0)
                {
                    checkForInstanceResult = this.UpdateFeaturesCount(computerId, this.mCheckoutFeaturesList, true, "CheckIn");
                }
                else
                {
                    checkForInstanceResult = this.UpdateFeaturesCount(computerId, floatingfeatureslist.Keys.ToList<string>(), true, "CheckIn");
                }

                if (checkForInstanceResult != null && checkForInstanceResult.OperationStatus == OperationStatusTypes.Success)
                {
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage:ValidateFloatingLicense:UpdateFeaturesCount::End");

                    int i = 0;

                    // mfeatureList takes the stored names read before the update, in dictionary
                    // order.
                    this.mfeatureList = new string[floatingfeatureslist.Keys.Count];
                    foreach (string feature in floatingfeatureslist.Keys)
                    {
                        this.mfeatureList[i] = feature;
                        i++;
                    }

                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage:ValidateFloatingLicense::End");
                    return true;
                }
            }
            else
            {
                Result = null;
                // mComputerName here is whatever an earlier call stored, possibly empty, because
                // no machine name is passed in.
                Result = this.ActivateFloatingLicense(computerId, this.mComputerName, floatingWebServerUrl);
                if (Result != null)
                {
                    if (Result.OperationStatus == OperationStatusTypes.Success)
                    {
                        System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage:ValidateFloatingLicense::End");
                        return true;
                    }

                    returnMsg = Result.Message.ToString();
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.Reading Floating Trusted Storage:ValidateFloatingLicense::End");

            return false;
        }

        /// <summary>
        /// Validating License at StartUp Process
        /// </summary>
        /// <returns>Operation result.</returns>
        private OperationResult ValidateLicenseAtStartUp()
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateLicenseAtStartUp: Start");
            OperationResult result = null;
            bool status = false;
            string returnMsg = string.Empty;

            // A defined product and a non-empty ID are both required before storage is read.
            if (!this.mIsProductDefinedSuccessfully)
            {
                result = new OperationResult(OperationStatusTypes.Aborted, "Please define your product");
                System.Diagnostics.Trace.TraceWarning("FlxLmLicense.ValidateLicenseAtStartUp: End");
                return result;
            }
            else if (this.mComputerID == string.Empty)
            {
                result = new OperationResult(OperationStatusTypes.Aborted, "Please provide User ID");
                System.Diagnostics.Trace.TraceWarning("FlxLmLicense.ValidateLicenseAtStartUp: End");
                return result;
            }

            try
            {
                // ReadTrustedStorage decides the license type and fills the feature list and day
                // count, and its message becomes the result message.
                status = this.ReadTrustedStorage(this.mComputerID, ref returnMsg);
                if (status)
                {
                    result = new OperationResult(OperationStatusTypes.Success, returnMsg);
                    System.Diagnostics.Trace.TraceInformation(returnMsg);
                }
                else if (!this.mIsTrialExpired && this.mLicenseType == LicenseTypes.TrialLicense)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, "Your trial license is expired. Please activate your license.");
                    this.mIsTrialExpired = true;
                    System.Diagnostics.Trace.TraceWarning(result.Message);
                }
                else
                {
                    result = new OperationResult(OperationStatusTypes.Failed, returnMsg);
                    System.Diagnostics.Trace.TraceWarning(returnMsg);
                }
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateLicenseAtStartUp: End");
            return result;
        }

        /// <summary>
        /// Retrieve my document path.
        /// </summary>
        /// <returns>path.</returns>
        private static string GetMyDocumentPath()
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GetMyDocumentPath: Start");
            // Expands %public%\Documents. The system drive comes from Environment.SystemDirectory:
            // C:\Windows gives the root C:\, which becomes C: once the backslash is removed. The
            // drive is prefixed only when the expanded path holds no volume separator, as happens
            // when the variable is not defined and the text stays unexpanded.
            string myPath = "%public%\\Documents";
            string documentPath = string.Empty;

            try
            {
                //// Document path in non-English systems.
                documentPath = Environment.ExpandEnvironmentVariables(myPath);
                string curdrive = System.IO.Path.GetPathRoot(string.IsNullOrEmpty(Environment.SystemDirectory) ? System.IO.Path.DirectorySeparatorChar.ToString() : Environment.SystemDirectory);
                curdrive = curdrive.Replace("\\", string.Empty);
                if (documentPath.IndexOf(System.IO.Path.VolumeSeparatorChar) == -1)
                {
                    documentPath = curdrive + documentPath;
                }
            }
            catch (Exception)
            {
                //// Fail back option to get MyDocument path.
                try
                {
                    // If expansion or the drive lookup throws, the common documents folder is
                    // used. If that also fails, the result is an empty string.
                    documentPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);
                }
                catch (Exception)
                {
                }
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GetMyDocumentPath: End");
            return documentPath;
        }

        /// <summary>
        /// Write binary data to a file
        /// </summary>
        /// <param name="fileName">path of file.</param>
        /// <param name="data">data.</param>
        /// <returns>The response.</returns>
        private bool WriteData(string fileName, byte[] data)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.WriteData: Start");
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(data);
                        bw.Close();
                    }
                }

                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.WriteData: End");
                return true;
            }
            catch (Exception exc)
            {
                // The path errors are tested before IOException because
                // DirectoryNotFoundException, FileNotFoundException and PathTooLongException
                // derive from it, just as ArgumentNullException derives from ArgumentException.
                // Failures are only traced and reported as false.
                if (exc is ArgumentException ||
                        exc is ArgumentNullException ||
                        exc is PathTooLongException ||
                        exc is DirectoryNotFoundException ||
                        exc is FileNotFoundException ||
                        exc is NotSupportedException)
                {
                    System.Diagnostics.Trace.TraceWarning(
                        string.Format("Unable to open file {0}", fileName));
                }
                else if (exc is IOException)
                {
                    System.Diagnostics.Trace.TraceWarning(
                        string.Format("Unable to write data to file {0}", fileName));
                }
                else
                {
                    System.Diagnostics.Trace.TraceWarning(
                        string.Format("Unable to access file {0}", fileName));
                }

                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.WriteData: End");

                return false;
            }
        }

        /// <summary>
        /// Read binary data from a file
        /// </summary>
        /// <param name="fileName">full path name of file</param>
        /// <returns>A byte array containing the data read from the file (or null if the operation failed)</returns>
        private byte[] ReadData(string fileName)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense. ReadData: Start");

            try
            {
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense. ReadData: End");
                // ReadAllBytes loads the whole file. Any failure is traced by category and null is
                // returned, which callers treat as no data.
                return File.ReadAllBytes(fileName);
            }
            catch (Exception exc)
            {
                if (exc is ArgumentException ||
                    exc is ArgumentNullException ||
                    exc is PathTooLongException ||
                    exc is DirectoryNotFoundException ||
                    exc is FileNotFoundException ||
                    exc is NotSupportedException)
                {
                    System.Diagnostics.Trace.TraceWarning(
                        string.Format("Unable to find file {0}", fileName));
                }
                else if (exc is IOException)
                {
                    System.Diagnostics.Trace.TraceWarning(
                        string.Format("Unable to read data from file {0}", fileName));
                }
                else
                {
                    System.Diagnostics.Trace.TraceWarning(
                        string.Format("Unable to access file {0}", fileName));
                }

                return null;
            }
        }

        /// <summary>
        /// Returns true when a read stream to the licensing endpoint can be opened; any exception
        /// gives false. SyncData uses it to decide whether to attempt a sync.
        /// </summary>
        private bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new System.Net.WebClient())
                {
                    if (this.mProxyCredentials != null)
                    {
                        string url = this.mProxyCredentials.HostName + ":" + this.mProxyCredentials.Port;
                        // The proxy is built from host:port with bypass for local addresses, and
                        // its credentials are given as Domain\UserName with the password.
                        System.Net.WebProxy proxy = new System.Net.WebProxy(url, true); ////bypass proxy on local addres
                        proxy.Credentials = new System.Net.NetworkCredential(this.mProxyCredentials.Domain + "\\" + this.mProxyCredentials.UserName, this.mProxyCredentials.Password);
                        client.Proxy = proxy;
                    }

                    using (var stream = client.OpenRead("https://licensing.example:443/deviceservices"))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Save features list to file for later use
        /// </summary>
        /// <returns>success or failure.</returns>
        private bool SavedFeaturesToFile()
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SavedFeaturesToFile: Start");

            // The .orf path matches the one ReadTrustedStorage reads back as its fallback for
            // online licenses.
            string onLineFeatureFileName = string.Format("{0}" + Path.DirectorySeparatorChar + "{1}" + ".orf", this.onlineTrustedStoragePath, this.mComputerID);

            try
            {
                // Feature names are joined with commas and run through Encryption.EncryptIt with
                // the product ID and version. A null mfeatureList or a write error makes the
                // method return false.
                string base64String = Encryption.EncryptIt(string.Join(",", this.mfeatureList), this.mRegistryUtility.ProductId, this.mRegistryUtility.ProductVersion);
                File.WriteAllText(onLineFeatureFileName, base64String);
            }
            catch (Exception exc)
            {
                System.Diagnostics.Trace.TraceWarning(exc.Message.ToString());
                return false;
            }

            System.Diagnostics.Trace.TraceInformation(string.Format("User: {0} feature list file has been updated", this.mComputerID));

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SavedFeaturesToFile: End");

            return true;
        }

        /// <summary>
        /// Backward Compatibility
        /// </summary>
        /// <param name="computerID">User name.</param>
        /// <returns>status.</returns>
        public OperationResult BackwardCompatible(string computerID)
        {
            System.Diagnostics.Trace.TraceInformation("FlxFlxLmLicense.BackwardCompatible: Start");
            OperationResult OPResult = null;

            string responsemsg = string.Empty;

            // Returns Aborted on every call, with a pointer to the legacy option.
            responsemsg = "No Implementation has been found! Use TryForLegacy during invoking LicenseInvoker";
            OPResult = new OperationResult(OperationStatusTypes.Aborted, responsemsg);

            System.Diagnostics.Trace.TraceInformation("FlxFlxLmLicense.BackwardCompatible: End");
            return OPResult;
        }

        #region ILicense methods.

        /// <summary>
        /// To Define the Product.
        /// </summary>
        /// <param name="def">contains product definition.</param>
        /// <returns>returns operation result.</returns>
        public OperationResult DefineProduct(ProductDefinition def)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.DefineProduct: Start");
            string responsemessage = string.Empty;
            OperationResult result = null;
            // A null definition aborts before any state changes.
            if (def == null)
            {
                responsemessage = "Please define your product";
                result = new OperationResult(OperationStatusTypes.Aborted, responsemessage);
                System.Diagnostics.Trace.TraceWarning(responsemessage);
                System.Diagnostics.Trace.TraceWarning("FlxFlxLmLicense.DefineProduct: End");

                return result;
            }

            this.mRegistryUtility = null;
            // A new RegistryUtility is built from the product ID and version parts. The host ID,
            // machine-based flag, checkout list and proxy settings are copied from the definition
            // before any check below can fail, so a later failure leaves these fields set.
            this.mRegistryUtility = new RegistryUtility(def.Id, def.MajorVersion, def.MinorVersion, def.BuildVersion);
            this.trialInputFilePath = def.LicenseFilePath;
            this.mProductName = def.Name;
            this.mComputerID = def.HostID;
            this.mIsMachineBased = def.IsMachineBased;
            this.mCheckoutFeaturesList = def.CheckoutFeaturesList;
            this.mProxyCredentials = def.ProxyCredentials;

            // When the product's registry area is missing it is created. If that fails, the
            // utility is dropped and the call aborts, and later registry access then finds it
            // null.
            if (this.mRegistryUtility.RegistryExist == false &&
                (this.mBackwardCompatibility == null || this.mBackwardCompatibility.Item1 == false))
            {
                result = this.mRegistryUtility.CreateRegistryIfNotExists();
                if (result == null || result.OperationStatus != OperationStatusTypes.Success)
                {
                    this.mRegistryUtility = null;
                    result = new OperationResult(OperationStatusTypes.Aborted, "Please define your registry utility according to your product.");
                    System.Diagnostics.Trace.TraceInformation("FlxFlxLmLicense.DefineProduct: End");
                    return result;
                }
            }

            try
            {
                // Creates an empty marker file in the public documents folder when it is absent; a
                // failure is only traced.
                if (!File.Exists(@"C:\\Users\\Public\\Documents\\eLM.bin"))
                {
                    File.Create(@"C:\\Users\\Public\\Documents\\eLM.bin").Close();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            try
            {
                // The product counts as defined as soon as a non-empty host ID has been supplied.
                // This flag gates ValidateLicense, SyncData, GetEnabledFeatures and the startup
                // check.
                if (this.mComputerID != string.Empty)
                {
                    this.mIsProductDefinedSuccessfully = true;
                }

                if (this.mIsProductDefinedSuccessfully)
                {
                    responsemessage = "Product is defined successfully.";
                    result = new OperationResult(OperationStatusTypes.Success, responsemessage);
                    System.Diagnostics.Trace.TraceInformation(responsemessage);
                }
                else
                {
                    responsemessage = "Unable to define the product.";
                    result = new OperationResult(OperationStatusTypes.Failed, responsemessage);
                    System.Diagnostics.Trace.TraceInformation(responsemessage);
                }
            }
            catch (Exception ex)
            {
                responsemessage = "Product is not defined successfully.";
                result = new OperationResult(OperationStatusTypes.Failed, responsemessage, ex);
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.DefineProduct: End");

            return result;
        }

        /// <summary>
        /// To Validate License based on Specified License Type.
        /// </summary>
        /// <param name="licenseType">type of license.</param>
        /// <param name="activationKey">license key.</param>
        /// <param name="computerId">user name.</param>
        /// <param name="computerName">computer name.</param>
        /// <returns>returns operation result.</returns>
        public OperationResult ValidateLicense(LicenseTypes licenseType, string activationKey, string computerId, string computerName)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateLicense: Start");

            OperationResult result = null;
            OperationStatusTypes operationStatus = OperationStatusTypes.Aborted;
            string responsemsg = string.Empty;
            string webServiceUrl = string.Empty;

            if (!this.mIsProductDefinedSuccessfully)
            {
                responsemsg = "Please define your product";
                result = new OperationResult(OperationStatusTypes.Aborted, responsemsg);
                System.Diagnostics.Trace.TraceInformation(responsemsg);
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateLicense: End");

                return result;
            }

            try
            {
                // A null key becomes empty and the key is trimmed, so surrounding spaces do not
                // reach ValidateKey or the server.
                if (activationKey == null)
                {
                    activationKey = string.Empty;
                }

                activationKey = activationKey.Trim();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }

            // The requested type is stored before dispatch, which CreateTrialLicense's type test
            // relies on. A type with no case below, such as OfflineLicense, leaves the result
            // null.
            this.mLicenseType = licenseType;
            switch (licenseType)
            {
                case LicenseTypes.None:
                    operationStatus = OperationStatusTypes.Aborted;
                    responsemsg = "Please select a valid license type.";
                    result = new OperationResult(operationStatus, responsemsg);
                    System.Diagnostics.Trace.TraceInformation(responsemsg);
                    break;

                case LicenseTypes.TrialLicense:
                    result = this.CreateTrialLicense();
                    break;

                case LicenseTypes.OnLineLicense:
                    // The key rules apply only to a non-empty key. An empty one reaches
                    // ActivateLicense, which aborts and asks for a key.
                    if (!string.IsNullOrEmpty(activationKey) && !this.ValidateKey(activationKey))
                    {
                        responsemsg = "Incorrect activation key.";
                        result = new OperationResult(OperationStatusTypes.Aborted, responsemsg);
                        System.Diagnostics.Trace.TraceInformation(responsemsg);
                        System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateLicense: End");
                        return result;
                    }

                    result = this.ActivateLicense(licenseType, activationKey, computerId, computerName);
                    break;

                case LicenseTypes.FloatingLicense:
                    // AbsoluteUri is read from the floating URL property and trimmed before
                    // activation.
                    if (string.IsNullOrEmpty(this.FloatingWebServiceUrl.AbsoluteUri))
                    {
                        responsemsg = "Please provide web service URL";
                        result = new OperationResult(OperationStatusTypes.Aborted, responsemsg);
                        System.Diagnostics.Trace.TraceInformation(responsemsg);
                        System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateLicense: End");
                        return result;
                    }

                    this.mLicenseType = licenseType;
                    webServiceUrl = this.FloatingWebServiceUrl.AbsoluteUri.Trim();
                    result = this.ActivateFloatingLicense(computerId, computerName, webServiceUrl);
                    break;
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.ValidateLicense: End");
            return result;
        }

        /// <summary>
        /// To create a Offline Activation Key
        /// </summary>
        /// <param name="productDef">contains product definition.</param>
        /// <param name="webServiceUrl">web service url.</param>
        /// <param name="onlineActivationKey">key.</param>
        /// <param name="computerID">User name.</param>
        /// <param name="computerName">computer name.</param>
        /// <param name="email">email.</param>
        /// <param name="downloadPath">file location to download.</param>
        /// <returns>returns operation result.</returns>
        public OperationResult CreateOfflineActivationKey(ProductDefinition productDef, Uri webServiceUrl, string onlineActivationKey, string computerID, string computerName, string email, string downloadPath)
        {
            System.Diagnostics.Trace.WriteLine("FlxLmLicense.CreateOfflineActivationKey: Start");
            OperationResult result = null;
            OperationResult result1 = null;
            string responseMsg = string.Empty;

            // The key format is checked first, then the download path, then product, key, ID and
            // service URL in that order. Each failure aborts with its own message.
            if (!string.IsNullOrEmpty(onlineActivationKey) && !this.ValidateKey(onlineActivationKey))
            {
                responseMsg = "Incorrect activation key.";
                result = new OperationResult(OperationStatusTypes.Aborted, responseMsg);
                System.Diagnostics.Trace.TraceInformation(responseMsg);
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.CreateOfflineActivationKey: End");
                return result;
            }

            if (string.IsNullOrEmpty(downloadPath))
            {
                responseMsg = "Please provide offline request file path.(use userdata)";
                result = new OperationResult(OperationStatusTypes.Aborted, responseMsg);
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.CreateOfflineActivationKey: End");
                System.Diagnostics.Trace.WriteLine(responseMsg);
                return result;
            }

            if (productDef == null)
            {
                responseMsg = "Please define your product.";
                result = new OperationResult(OperationStatusTypes.Aborted, responseMsg);
                System.Diagnostics.Trace.WriteLine(responseMsg);
            }
            else if (string.IsNullOrEmpty(onlineActivationKey))
            {
                responseMsg = "Please provide an activation key";
                result = new OperationResult(OperationStatusTypes.Aborted, responseMsg);
                System.Diagnostics.Trace.WriteLine(responseMsg);
            }
            else if (string.IsNullOrEmpty(computerID))
            {
                responseMsg = "Please provide User ID.";
                result = new OperationResult(OperationStatusTypes.Aborted, responseMsg);
                System.Diagnostics.Trace.WriteLine(responseMsg);
            }
            else if (webServiceUrl == null)
            {
                responseMsg = "Please provide webservice Uri.";
                result = new OperationResult(OperationStatusTypes.Aborted, responseMsg);
                System.Diagnostics.Trace.WriteLine(responseMsg);
            }
            else
            {
                try
                {
                    if (this.mIsProductDefinedSuccessfully)
                    {
                        onlineActivationKey = onlineActivationKey.Trim();
                        // On success the key is stored under ID||OFFLINE, which ReadTrustedStorage
                        // and IsUserRegistered later treat as the offline entry. A failed registry
                        // write is only left out of the trace and does not change the result.
                        result = this.CreateOfflineLicensefile(webServiceUrl, onlineActivationKey, computerID, computerName, email, downloadPath, ref responseMsg);
                        if (result != null && result.OperationStatus == OperationStatusTypes.Success)
                        {
                            string regKey = computerID + "||OFFLINE";

                            //// save the activation key and computer id for later requisition
                            result1 = this.mRegistryUtility.Write(regKey, onlineActivationKey);
                            if (result1 != null && result1.OperationStatus == OperationStatusTypes.Success)
                            {
                                System.Diagnostics.Trace.TraceInformation("User Id and Activation Key has been saved in Registry");
                            }
                        }
                    }
                    else
                    {
                        responseMsg = "Unable to define the Product.";
                        result = new OperationResult(OperationStatusTypes.Failed, responseMsg);
                        System.Diagnostics.Trace.WriteLine(responseMsg);
                    }
                }
                catch (Exception ex)
                {
                    result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                    System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
                }
            }

            System.Diagnostics.Trace.WriteLine("FlxLmLicense.CreateOfflineActivationKey: End");
            return result;
        }

        /// <summary>
        /// To Create Offline License file .
        /// </summary>
        /// <param name="webServiceUrl">web service url.</param>
        /// <param name="onlineActivationKey">activation key.</param>
        /// <param name="computerID">User name.</param>
        /// <param name="computerName">computer name.</param>
        /// <param name="email">email.</param>
        /// <param name="downloadPath">file location to download.</param>
        /// <param name="response">responsemessage.</param>
        /// <returns>returns operation result.</returns>
        private OperationResult CreateOfflineLicensefile(Uri webServiceUrl, string onlineActivationKey, string computerID, string computerName, string email, string downloadPath, ref string response)
        {
            System.Diagnostics.Trace.WriteLine("FlxLmLicense.CreateOfflineActivationKey.CreateOfflineLicensefile: Start");
            OperationResult OPResult = null;
            this.mComputerName = computerName;

            if (IdentityData.IdentityClient.IdentityData == null || IdentityData.IdentityClient.IdentityData.Length == 0)
            {
                response = "Invalid client identity data";
                OPResult = new OperationResult(OperationStatusTypes.Aborted, response);
                System.Diagnostics.Trace.TraceInformation(response);
                return OPResult;
            }

            try
            {
                string checkoutAndIn = string.Format("{0}||{1}", onlineActivationKey, computerID);

                // Opens the online storage path with key||ID as identity and writes a
                // served-buffer capability request to downloadPath. ReadTrustedStorage later
                // expects the matching response as the ID's .bin file.
                using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.onlineTrustedStoragePath, checkoutAndIn))
                {
                    this.mFlxLicense.LicenseManager.HostType = "FLX_CLIENT";
                    this.mFlxLicense.LicenseManager.HostName = computerID;

                    System.Diagnostics.Trace.TraceInformation("Creating the capability request Served buffer");
                    ICapabilityRequestData request = this.mFlxLicense.LicenseManager.CreateCapabilityRequest(this.GenerateServedBufferedRequestOptions(onlineActivationKey));

                    // If the write fails, no result is created and null is returned.
                    if (this.WriteData(downloadPath, request.ToArray()))
                    {
                        System.Diagnostics.Trace.TraceInformation(string.Format("Requested file has been generated in this location: {0}", downloadPath));
                        response = string.Format("Requested file has been generated in this location: {0}", downloadPath);
                        OPResult = new OperationResult(OperationStatusTypes.Success, response);
                    }
                }
            }
            catch (Exception ex)
            {
                OPResult = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            System.Diagnostics.Trace.WriteLine("FlxLmLicense.CreateOfflineActivationKey.CreateOfflineLicensefile: End");
            return OPResult;
        }

        /// <summary>
        /// Generate ServedBufferedRequestOptions.
        /// </summary>
        /// <param name="activationKey">activation key.</param>
        /// <returns>returns Served Buffered Request Options method.</returns>
        private ICapabilityRequestOptions GenerateServedBufferedRequestOptions(string activationKey)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateServedBufferedRequestOptions: Start");

            ICapabilityRequestOptions capRequestOptions = this.mFlxLicense.LicenseManager.CreateCapabilityRequestOptions();

            capRequestOptions.ForceResponse = true; //// replace previously generated responses
            // Sets ServedBuffer in addition to the same rights ID, machine name and force flag
            // that GenerateRequestOptions uses.
            capRequestOptions.ServedBuffer = true;
            capRequestOptions.AddRightsId(activationKey, 1);

            if (this.mComputerName != string.Empty)
            {
                capRequestOptions.AddVendorDictionaryItem("MachineID", this.mComputerName);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GenerateServedBufferedRequestOptions: End");
            return capRequestOptions;
        }

        /// <summary>
        /// To get the list of enabled features.
        /// </summary>
        /// <returns>returns operation result.</returns>
        public OperationResult GetEnabledFeatures()
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GetEnabledFeatures: Start");

            OperationResult result = null;

            if (!this.mIsProductDefinedSuccessfully)
            {
                result = new OperationResult(OperationStatusTypes.Aborted, "Please define your product.");
                System.Diagnostics.Trace.TraceInformation(result.Message);
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GetEnabledFeatures: End");
                return result;
            }

            try
            {
                // Returns mfeatureList as is. A null list leaves the result null, and an emptied
                // list gives Success with no names.
                if (this.mfeatureList != null)
                {
                    result = new OperationResult(OperationStatusTypes.Success, this.mfeatureList);
                }
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.GetEnabledFeatures: End");

            return result;
        }

        /// <summary>
        /// To validate if specific feature is enabled.
        /// </summary>
        /// <param name="featureSet">contains featurset.</param>
        /// <param name="feature">contains feature.</param>
        /// <returns>return boolean.</returns>
        public bool IsFeatureEnabled(FeatureSet featureSet, Feature feature)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsFeatureEnabled: Start");
            System.Diagnostics.Trace.TraceInformation("No Implementation has been found!");
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsFeatureEnabled: End");

            // Returns false for every input.
            return false;
        }

        /// <summary>
        /// To sync with the license server.
        /// </summary>
        public OperationResult SyncData()
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SyncData: Start");
            // This initial Aborted result is what comes back when no online key is stored for the
            // ID.
            OperationResult result = new OperationResult(OperationStatusTypes.Aborted, "Unable to send Sync Call");
            OperationResult opResult2 = null;
            string responsemsg = string.Empty;
            string activationKey = string.Empty;
            bool status = false;

            if (!this.mIsProductDefinedSuccessfully)
            {
                responsemsg = "Please define your product";
                result = new OperationResult(OperationStatusTypes.Aborted, responsemsg);
                System.Diagnostics.Trace.TraceInformation(responsemsg);
                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SyncData: End");
                return result;
            }

            try
            {
                // Only an online activation key under the plain ID is synced; floating, offline
                // and trial states are left as they are.
                if (this.CheckForInternetConnection())
                {
                    opResult2 = this.mRegistryUtility.Read(this.mComputerID, out activationKey);
                    if (opResult2 != null && opResult2.OperationStatus == OperationStatusTypes.Success && activationKey != string.Empty)
                    {
                        // The feature list is cleared before the request, so a failed sync leaves
                        // no features reported.
                        if (this.mfeatureList != null && this.mfeatureList.Length > 0)
                        {
                            this.mfeatureList = new string[0];
                        }

                        // Same lock and key||ID identity as online activation.
                        lock (typeof(FlxLmLicense))
                        {
                            string checkoutAndIn = string.Format("{0}||{1}", activationKey, this.mComputerID);
                            using (this.mFlxLicense = LicensingFactory.GetLicensing(IdentityData.IdentityClient.IdentityData, this.onlineTrustedStoragePath, checkoutAndIn))
                            {
                                status = this.SendCapabilitySyncRequest(this.ServerWebServiceUrl.AbsoluteUri.ToString(), activationKey, out responsemsg);
                                if (status)
                                {
                                    result = new OperationResult(OperationStatusTypes.Success, responsemsg);
                                    result.Message = responsemsg;
                                    if (this.SavedFeaturesToFile())
                                    {
                                        System.Diagnostics.Trace.TraceInformation("Features list for the current users has been updated");
                                    }

                                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.SyncData: End");

                                    return result;
                                }
                                else
                                {
                                    // Any failed sync is reported as the user no longer being on
                                    // the server, whatever the response said.
                                    result = new OperationResult(OperationStatusTypes.Failed, "The user is no longer be available on server.");
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = new OperationResult(OperationStatusTypes.Failed, "Synchronization is unsuccessful. Cannot connect to server. Please check your internet connection settings.");
                }
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            System.Diagnostics.Trace.WriteLine("FlxLmLicense.SyncData: End");

            return result;
        }

        /// <summary>
        /// To copy the downloaded offline file into the trusted storage location
        /// </summary>
        /// <param name="downloadedfilepath">path of file.</param>
        public OperationResult OfflineFileSaveLocation(string downloadedfilepath)
        {
            System.Diagnostics.Trace.WriteLine("FlxLmLicense.OffileFileSaveLocation: Start");
            OperationResult status = null;
            string destinationfilepath = downloadedfilepath;
            // The target is the ID's .bin file in the public documents folder, the file that
            // ReadTrustedStorage's offline step loads.
            string currentofflinefilepath = string.Format("{0}" + Path.DirectorySeparatorChar + "{1}" + ".bin", this.onlineTrustedStoragePath, this.mComputerID);

            string response = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(destinationfilepath))
                {
                    response = "Please provide the offline file path correctly";
                    status = new OperationResult(OperationStatusTypes.Aborted, response);
                    System.Diagnostics.Trace.TraceWarning(response);
                    System.Diagnostics.Trace.TraceWarning("FlxLmLicense.OffileFileSaveLocation: End");
                    return status;
                }

                if (!Directory.Exists(this.onlineTrustedStoragePath))
                {
                    response = "Required location does not exist";
                    status = new OperationResult(OperationStatusTypes.Aborted, response);
                    System.Diagnostics.Trace.TraceWarning(response);
                    System.Diagnostics.Trace.TraceWarning("FlxLmLicense.OffileFileSaveLocation: End");
                    return status;
                }

                // Paths are compared case-insensitively. Copying a file onto itself is skipped and
                // reported as Success.
                if (destinationfilepath.ToLower() == currentofflinefilepath.ToLower())
                {
                    response = "File cannot be copy to same location";
                    System.Diagnostics.Trace.TraceInformation(response);
                    status = new OperationResult(OperationStatusTypes.Success, response);
                    return status;
                }

                FileInfo file = new FileInfo(destinationfilepath);
                // CopyTo overwrites any existing .bin file.
                file.CopyTo(currentofflinefilepath, true);
                if (File.Exists(currentofflinefilepath))
                {
                    response = "File has been sucessfully copied";
                    System.Diagnostics.Trace.TraceInformation(response);
                    status = new OperationResult(OperationStatusTypes.Success, response);
                }
            }
            catch (Exception ex)
            {
                status = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                response = ex.Message;
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            System.Diagnostics.Trace.WriteLine("FlxLmLicense.OffileFileSaveLocation: End");
            return status;
        }

        /// <summary>
        /// To verify if user name is already registered .
        /// </summary>
        /// <param name="userName">user name.</param>
        public OperationResult IsUserRegistered(string userName)
        {
            System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsUserRegistered: Start");
            OperationResult OPResult = null;
            OperationResult result = null;
            string responsemessage = string.Empty;
            string activationKey = string.Empty;

            try
            {
                if (string.IsNullOrEmpty(userName))
                {
                    responsemessage = "Please provide user name.";
                    result = new OperationResult(OperationStatusTypes.Aborted, responsemessage);
                    System.Diagnostics.Trace.TraceWarning(responsemessage);
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsUserRegistered: End");
                    return result;
                }

                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsUserRegistered: Validating User from Online - Start");
                // Registry values are checked in the order online, offline, floating, unlike
                // ReadTrustedStorage, which checks floating first. The first non-empty value wins,
                // and its license type is the result value. Without DefineProduct the registry
                // utility is null, and the resulting exception becomes a Failed result.
                OPResult = this.mRegistryUtility.Read(userName, out activationKey);
                if (OPResult != null && OPResult.OperationStatus == OperationStatusTypes.Success && activationKey != string.Empty)
                {
                    result = new OperationResult(OperationStatusTypes.Success, LicenseTypes.OnLineLicense);
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsUserRegistered: Validating User from Online - End");
                    return result;
                }

                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsUserRegistered: Validating User from Offline - Start");
                OPResult = this.mRegistryUtility.Read(userName + "||OFFLINE", out activationKey);
                if (OPResult != null && OPResult.OperationStatus == OperationStatusTypes.Success && activationKey != string.Empty)
                {
                    result = new OperationResult(OperationStatusTypes.Success, LicenseTypes.OfflineLicense);
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsUserRegistered: Validating User from Offline - End");
                    return result;
                }

                System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsUserRegistered: Validating User from Floating - Start");
                OPResult = this.mRegistryUtility.Read(userName + "||FLOATING", out activationKey);
                if (OPResult != null && OPResult.OperationStatus == OperationStatusTypes.Success && activationKey != string.Empty)
                {
                    result = new OperationResult(OperationStatusTypes.Success, LicenseTypes.FloatingLicense);
                    System.Diagnostics.Trace.TraceInformation("FlxLmLicense.IsUserRegistered: Validating User from Floating - End");
                    return result;
                }

                result = new OperationResult(OperationStatusTypes.Failed, LicenseTypes.None);
                System.Diagnostics.Trace.WriteLine("FlxLmLicense.OffileFileSaveLocation: End");
            }
            catch (Exception ex)
            {
                result = new OperationResult(OperationStatusTypes.Failed, ex.Message, ex);
                System.Diagnostics.Trace.TraceError("Error Details: {0} Stack: {1}", ex.Message, ex.StackTrace);
            }

            System.Diagnostics.Trace.TraceWarning("FlxLmLicense.IsUserRegistered: End");
            return result;
        }

       
        #endregion
    }
}
