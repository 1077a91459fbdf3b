/*
 * Wraps a license object taken from LicenseInvoker.License in calls that return booleans, strings
 * or OperationResult values. Progress goes to Trace, and key activation and offline key creation
 * also report their outcome in message boxes. DefineOfficeProduct is expected to run first. It
 * hands the wrapped ProductDefinition to the license object and may replace the server URL. It
 * also stores the product that ProductName, HostId, floating activation, offline key creation and
 * SetFloatingServerUrl read later. Where a method catches exceptions, it traces them and returns
 * false, null or an empty string instead of rethrowing.
 */
using System;
using System.Diagnostics;

namespace LMLib
{
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Torrarix.LM;

    /// <summary>
    ///     To invoke the License Manager DLL, commonly.
    /// </summary>
    public class SmartOfficeLicenseInvoker
    {
        /// <summary>
        /// The license object that members delegate to. It is assigned once in the constructor and
        /// never reassigned, so the null checks below only guard against LicenseInvoker.License
        /// having returned null.
        /// </summary>
        private readonly ILicense _license;
        /// <summary>
        /// Null until DefineOfficeProduct stores a product. ProductName and HostId fall back to an
        /// empty string while it is null. Floating activation, offline key creation and
        /// SetFloatingServerUrl read it without a null check, so call DefineOfficeProduct before
        /// them.
        /// </summary>
        private SmartOfficeProductDefination _smartOfficeProduct;
        private string _licenseType;
        /// <summary>
        /// Shown instead of the library's own text when a Failed result's message contains the
        /// connection-error sentence matched in OfficeProductValidationActivateKey and
        /// GenerateOfflineActivationKey.
        /// </summary>
        private const string errorMessage = "Error contacting the license server. There may be a problem with your internet connection, your firewall or the license server may be offline. If you are using a proxy server that requires authentication, you need to configure your proxy server settings first.The request failed with HTTP status 407: Proxy Authentication Required ( The ISA Server requires authorization to fulfill the request. Access to the Web Proxy service is denied.).";
        /// <summary>
        /// Compared against the license status message in GetFlexFeatures, after lower-casing both,
        /// so that this one status is never shown to the user.
        /// </summary>
        public const string CONST_TRIAL_NOT_FOUND = "No Trail license is found";

        /// <summary>
        ///     Gets the web service URI that is server's URI.
        /// </summary>
        /// <value>
        ///     The web service URI.
        /// </value>
        public Uri WebServiceUri
        {
            // Reads and writes the URL held on the license object, not on this invoker;
            // DefineOfficeProduct can overwrite it with the product's server URI.
            get { return _license.ServerWebServiceUrl; }
            private set { _license.ServerWebServiceUrl = value; }
        }

        /// <summary>
        ///     To get the license type
        /// </summary>
        /// <value>
        ///     The license type.
        /// </value>
        public string LicenseType { get { return _license.LicenseType.ToString(); } }

        /// <summary>
        ///     Gets the name of the product.
        /// </summary>
        /// <value>
        ///     The name of the product.
        /// </value>
        public string ProductName
        {
            get
            {
                // Empty string until DefineOfficeProduct has stored a product. It is also the
                // caption of every message box this class shows.
                if (_smartOfficeProduct != null)
                    return _smartOfficeProduct.Name;

                return string.Empty;
            }
        }

        /// <summary>
        ///     Gets the host id of the product.
        /// </summary>
        /// <value>
        ///     The host id of the product.
        /// </value>
        public string HostId
        {
            get
            {
                // Same fallback as ProductName; a defined product supplies the value from its
                // definition's HostID.
                if (_smartOfficeProduct != null)
                    return _smartOfficeProduct.HostId;

                return string.Empty;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SmartOfficeLicenseInvoker" /> class.
        /// </summary>
        /// <param name="serverUri">The server URI.</param>
        public SmartOfficeLicenseInvoker(Uri serverUri = null)
        {
            // The server URI is applied only when supplied; otherwise the license object keeps
            // whatever URL it already has.
            _license = LicenseInvoker.License;
            if (serverUri != null)
                WebServiceUri = serverUri;
        }

        /// <summary>
        ///     Define the Product which you want to activate ON-LINE.
        /// </summary>
        /// <param name="smartOfficeProductDefinition">The SmartOfficeProductDefination object.</param>
        public void DefineOfficeProduct(SmartOfficeProductDefination smartOfficeProductDefinition)
        {
            Trace.WriteLine("DefineOfficeProduct");
            try
            {
                if (_license != null)
                {
                    // Registers the wrapped definition with the license object before any license
                    // state, such as LicenseType below, is read.
                    _license.DefineProduct(smartOfficeProductDefinition.ProductDefinition);
                    // For a server definition, the product's server URI replaces the URL,
                    // including one passed to the constructor.
                    if (smartOfficeProductDefinition.IsServerDefination) _license.ServerWebServiceUrl = smartOfficeProductDefinition.ProductServerUri;
                    // Stored only after DefineProduct returns; if DefineProduct or the URL copy
                    // throws, the earlier product, or null, stays in place.
                    _smartOfficeProduct = smartOfficeProductDefinition;

                    Trace.Write("_license.IsAlreadyRegistered start");
                    Trace.Write("_license.IsAlreadyRegistered end");

                    _licenseType = _license.LicenseType.ToString();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only traced, so the caller gets no signal; ProductName and HostId
                // then still reflect the earlier state.
                Trace.TraceError(ex.StackTrace);
            }
            catch
            {
                Trace.TraceError("unknown exception");
            }
            finally
            {
                Trace.WriteLine("DefineOfficeProduct finally block");
            }

            Trace.WriteLine("DefineOfficeProduct end");
        }

        /// <summary>
        ///     To activate the product by using Trial License
        /// </summary>
        /// <returns></returns>
        public bool OfficeProductValidationTrial()
        {
            try
            {
                // When the check below fails, this default is never examined and the method
                // returns false.
                var operationResult = new OperationResult(OperationStatusTypes.Aborted, "Please select the type.");

                // A trial is requested only while nothing is registered yet, so an already
                // registered product yields false, not true.
                if (_license != null && !_license.IsAlreadyRegistered)
                {
                    // Trial validation needs no key, computer id or machine id, so empty strings
                    // are passed for all three.
                    operationResult = _license.ValidateLicense(LicenseTypes.TrialLicense, string.Empty, string.Empty,
                        string.Empty);
                    Trace.Write("Trial License Activation: OperationStatus == " + operationResult.OperationStatus +
                                        " Message == " + operationResult.Message);

                    // Only Success gives true; Aborted, Failed and any other status all end in
                    // false.
                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        return true;
                    }

                    if (operationResult.OperationStatus == OperationStatusTypes.Aborted)
                    {
                        return false;
                    }

                    if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex) { Trace.TraceError(ex.Message); }

            return false;
        }

        /// <summary>
        /// Maps the caller's license type to the library's LicenseTypes value and validates the
        /// key, returning true only for a Success result. withFeatures suppresses only the success
        /// message box; failures still show one. A null machineId is sent as an empty string.
        /// </summary>
        public bool OfficeProductValidationActivateKey(string key, string computerId, SmartOfficeLicenseType licenseType, bool withFeatures = false, string machineId = null, bool isFloatingLicense = false)
        {
            Trace.WriteLine("OfficeProductValidationActivateKey starts");
            try
            {
                // If licenseType matches none of the three branches, this Aborted default is kept
                // and the method returns false without any message box.
                var operationResult = new OperationResult(OperationStatusTypes.Aborted, "Please select the type.");

                if (_license != null)
                {
                    if (licenseType == SmartOfficeLicenseType.OfflineLicense)
                    {
                        operationResult = _license.ValidateLicense(LicenseTypes.OfflineLicense, key, computerId, machineId?? string.Empty);
                        Trace.WriteLine("Offline Activation: OperationStatus == " + operationResult.OperationStatus + " Message == " + operationResult.Message);
                    }
                    else if (licenseType == SmartOfficeLicenseType.OnlineLicense)
                    {
                        operationResult = _license.ValidateLicense(LicenseTypes.OnLineLicense, key, computerId, machineId ?? string.Empty);
                        Trace.WriteLine("Online Activation: OperationStatus == " + operationResult.OperationStatus + " Message == " + operationResult.Message);
                    }
                    else if (licenseType == SmartOfficeLicenseType.FloatingLicense)
                    {
                        // Floating validation first copies the floating server URL from the
                        // defined product, as set through SetFloatingServerUrl or the product's
                        // FloatingServerUrl.
                        _license.FloatingWebServiceUrl = _smartOfficeProduct.FloatingServerUrl;
                        operationResult = _license.ValidateLicense(LicenseTypes.FloatingLicense, key, computerId, machineId ?? string.Empty);
                        Trace.WriteLine("Floating Activation: OperationStatus == " + operationResult.OperationStatus + " Message == " + operationResult.Message);
                    }
                    Trace.WriteLine(operationResult.Message);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        if (!withFeatures)
                            MessageBox.Show("Product is Activated", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return true;
                    }

                    if (operationResult.OperationStatus == OperationStatusTypes.Aborted)
                    {
                        return false;
                    }

                    if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                    {
                        // A connection failure is recognised only by this substring of the
                        // library's message; any other Failed message is shown as the library
                        // wrote it.
                        if (operationResult.Message.Contains("Error contacting the license server. There may be a problem with your internet connection, your firewall or the license server may be offline."))
                        {
                            MessageBox.Show(errorMessage, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(operationResult.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }
                // Reached when the license reference is null or when the status is none of the
                // three checked above.
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions are traced with their stack trace, and the method returns false after
                // the finally block logs the end.
                Trace.TraceError(ex.Message + ", Stack Trace:" + ex.StackTrace);
            }
            finally
            {
                Trace.WriteLine("OfficeProductValidationActivateKey ends");
            }

            return false;
        }

        /// <summary>
        /// Creates an offline activation key for the defined product rather than validating a key.
        /// With activateOffline false nothing is created, and the Aborted default is shown as an
        /// error box. The product's ProductDefinition and ProductServerUri are passed along with
        /// the caller's values, and an empty string fills the argument between machineId and
        /// fileLocation.
        /// </summary>
        public bool GenerateOfflineActivationKey(string key, string computerId, bool activateOffline, bool withFeatures = false, string machineId = null, string fileLocation = null)
        {
            Trace.WriteLine("GenerateOfflineActivationKey starts");

            try
            {
                var operationResult = new OperationResult(OperationStatusTypes.Aborted, "Please select the type.");
                if (_license != null)
                {
                    if (activateOffline)
                    {
                        operationResult = _license.CreateOfflineActivationKey(_smartOfficeProduct.ProductDefinition, _smartOfficeProduct.ProductServerUri, key, computerId, machineId,string.Empty, fileLocation);
                        Trace.WriteLine("Offline Activation: OperationStatus == " + operationResult.OperationStatus + " Message == " + operationResult.Message);
                    }
                    Trace.WriteLine(operationResult.Message);

                    if (operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // Success shows the library's own message as an information box before
                        // returning true.
                        MessageBox.Show(operationResult.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return true;
                    }

                    if (operationResult.OperationStatus == OperationStatusTypes.Aborted)
                    {
                        // Aborted also gets an error box here, which is how the "Please select the
                        // type." default reaches the user when activateOffline is false.
                        MessageBox.Show(operationResult.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    if (operationResult.OperationStatus == OperationStatusTypes.Failed)
                    {
                        if (operationResult.Message.Contains("Error contacting the license server. There may be a problem with your internet connection, your firewall or the license server may be offline."))
                        {
                            MessageBox.Show(errorMessage, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            MessageBox.Show(operationResult.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message + ", Stack Trace:" + ex.StackTrace);
            }
            finally
            {
                Trace.WriteLine("GenerateOfflineActivationKey ends");
            }

            return false;
        }

        public OperationResult OfflineFileSaveLocation(string fileName)
        {
            // A null or empty name returns null without contacting the license object. Exceptions
            // from the license object are traced and also give null, so the two cases look alike
            // to the caller.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            try
            {
                var operationResult = _license.OfflineFileSaveLocation(fileName);

                return operationResult;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }

            return null;
        }

        /// <summary>
        ///     To get the features
        /// </summary>
        /// <returns></returns>
        public Dictionary<FeatureSet, List<Feature>> GetFeatures()
        {
            Trace.WriteLine("GetFeautres");
            try
            {
                OperationResult operationResult = null;
                Dictionary<FeatureSet, List<Feature>> features = null;

                // Features are requested only for a registered license; otherwise null is
                // returned.
                if (_license != null && _license.IsAlreadyRegistered)
                {
                    operationResult = _license.GetEnabledFeatures();
                    if (operationResult != null && operationResult.OperationStatus == OperationStatusTypes.Success)
                    {
                        // The as cast yields null when Tag holds any other type, so even a Success
                        // result can return null.
                        features = operationResult.Tag as Dictionary<FeatureSet, List<Feature>>;
                    }
                }
                Trace.WriteLine("GetFeaturesEnd");
                return features;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            catch
            {
                Trace.TraceError("unknown message");
            }
            Trace.WriteLine("GetFeatures end");
            return null;
        }

        public string[] GetFlexFeatures()
        {
            Trace.WriteLine("GetFeautres");
            try
            {
                OperationResult operationResult = null;
                string[] features = null;

                // The license status decides between reading features and showing the status
                // message to the user.
                var appLicenseStatus = _license.GetLicenseStatus();

                if (_license != null && appLicenseStatus != null && appLicenseStatus.OperationStatus == OperationStatusTypes.Success)
                {
                    // Only online, offline and floating licenses have their features read; a trial
                    // or any other type returns null with no message.
                    if (_license.LicenseType == LicenseTypes.OnLineLicense
                        || _license.LicenseType == LicenseTypes.OfflineLicense
                        || _license.LicenseType == LicenseTypes.FloatingLicense)
                    {
                        operationResult = _license.GetEnabledFeatures();
                        if (operationResult != null && operationResult.OperationStatus == OperationStatusTypes.Success)
                        {
                            features = operationResult.Tag as string[];
                        }
                        else if (_license.DaysLeftInExpiry == -2)
                        {
                            MessageBox.Show("License Period Expired.", ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        }
                    }
                }
                else
                {
                    // A failed status shows its message unless it matches CONST_TRIAL_NOT_FOUND
                    // after both are lower-cased. For example, "NO TRAIL LICENSE IS FOUND" is
                    // suppressed, while any other text is shown.
                    if (appLicenseStatus != null && (appLicenseStatus.Message.ToLower() != CONST_TRIAL_NOT_FOUND.ToLower()))
                    {
                        MessageBox.Show(appLicenseStatus.Message, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
                Trace.WriteLine("GetFeaturesEnd");
                return features;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            catch
            {
                Trace.TraceError("unknown message");
            }
            Trace.WriteLine("GetFeatures end");
            return null;
        }
        /// <summary>
        ///     To get the license type
        /// </summary>
        /// <returns>False if Activated with licensed key</returns>
        public bool IsLicenseTrial()
        {
            Trace.WriteLine("IsLicenseTrial");
            if (_license != null)
            {
                Trace.WriteLine("IsLicenseTrial end");
                // False both for a non-trial license and for a missing license object, so false
                // alone does not prove a key activation.
                return _license.LicenseType == LicenseTypes.TrialLicense;
            }
            Trace.WriteLine("IsLicenseTrial end");
            return false;
        }

        /// <summary>
        ///     To verify that the license is already registered or not.
        /// </summary>
        /// <returns>True if already registered</returns>
        public bool IsLicenseAlreadyRegistered()
        {
            Trace.WriteLine("IsLicenseAlreadyRegistered");
            if (_license != null)
            {
                Trace.Write("IsLicenseAlreadyRegistered end");
                // Read from the license object on each call; nothing is cached here.
                return _license.IsAlreadyRegistered;
            }
            Trace.Write("IsLicenseAlreadyRegistered end");
            return false;
        }

        public bool IsTrialLicenseExpired()
        {
            if (_license != null)
            {
                var isAlreadyRegistered = _license.IsAlreadyRegistered;
                // Returned as the license object reports it; a missing license object gives false,
                // the same as an unexpired trial.
                return _license.IsTrialLicenseExpired;
            }

            return false;
        }

        public static bool IsTryForLegacy(SmartOfficeProductDefination product)
        {
            // Static, so it needs neither an invoker nor a prior DefineOfficeProduct; true only
            // when the legacy attempt reports Success.
            return LicenseInvoker.TryForLegacy(product.ProductDefinition).OperationStatus == OperationStatusTypes.Success;
        }

        /// <summary>
        ///     To verify trial days remaining
        /// </summary>
        /// <returns>
        ///     if not activated then return will be -1, otherwise the number of days left before expiry
        /// </returns>
        public int TrialDaysRemaining()
        {
            if (_license != null)
            {
                var isAlreadyRegistered = _license.IsAlreadyRegistered;
                // Returned unchanged. -1 comes only from the missing-license branch below, while
                // GetFlexFeatures treats a value of -2 from this same property specially.
                return _license.DaysLeftInExpiry;
            }

            return -1;
        }

        /// <summary>
        ///     Checks the license backward compatibility.
        /// </summary>
        /// <param name="computerId">The computer id.</param>
        /// <returns></returns>
        public string CheckLicenseBackwardCompatibility(string computerId)
        {
            Trace.WriteLine("CheckLicenseBackwardCompatibility");
            try
            {
                if (_license == null)
                {
                    Trace.WriteLine("CheckLicenseBackwardCompatibility end");
                    return string.Empty;
                }
                else
                {
                    var operationResult = _license.BackwardCompatible(computerId);
                    Trace.WriteLine("OperationResult: " + operationResult.OperationStatus);
                    Trace.WriteLine(operationResult.Message);


                    Trace.WriteLine("CheckLicenseBackwardCompatibility end");
                    // Returns the library's message text whatever the status; the status itself
                    // only goes to the trace.
                    return operationResult.Message;
                }
            }
            catch
            {
                Trace.TraceError("CheckLicenseBackwardCompatibility Exception occur");
            }
            finally
            {
                Trace.WriteLine("CheckLicenseBackwardCompatibility finally block");
            }

            Trace.WriteLine("CheckLicenseBackwardCompatibility end");
            // An empty string covers both a missing license object and any exception, and looks
            // the same as an empty message.
            return string.Empty;
        }

        public void SetFloatingServerUrl(Uri url)
        {
            try
            {
                // Stores the URL on the defined product, where floating activation reads it later;
                // if no product is defined, the exception is traced and nothing else happens.
                _smartOfficeProduct.FloatingServerUrl = url;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        public OperationResult UnRegisteredFloatingLicense()
        {
            if (_license == null)
            {
                return null;
            }

            // Null signals a missing license object; otherwise the library's result is passed
            // through unchanged.
            return _license.UnRegisterFloatingLicense();
        }

        public OperationResult IsUserRegistered(string username)
        {
            if (_license == null)
            {
                return null;
            }

            // Same contract as UnRegisteredFloatingLicense: null without a license object,
            // otherwise the library's result.
            return _license.IsUserRegistered(username);
        }

        public OperationResult SyncLicense()
        {
            if (_license == null)
            {
                return null;
            }

            // Only online licenses are synchronised; every other license type gets null, the same
            // as a missing license object.
            if (_license.LicenseType != LicenseTypes.OnLineLicense)
                return null;

            var isAlreadyRegistered = _license.IsAlreadyRegistered;

            return _license.SyncData();
        }
    }
}
