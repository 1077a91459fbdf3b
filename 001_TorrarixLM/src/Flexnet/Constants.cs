using System;
using System.Linq;

namespace Torrarix.LM.Flexnet
{
    /// <summary>
    /// This class provides constant values used throughout project.
    /// </summary>
    public static class Constants
    {
        

        /// <summary>
        /// Message logged when attempting to acquire a license.
        /// </summary>
        public const string attemptingAcquire = "Attempting to acquire license for feature '{0}', version '{1}'";

        /// <summary>
        /// Message logged when license acquisition is successful.
        /// </summary>
        public const string licenseAcquired = "License acquisition for feature '{0}', version '{1}' successful";

        /// <summary>
        /// Message logged when attempting to return a license.
        /// </summary>
        public const string attemptingReturn = "Attempting to return license for feature '{0}', version '{1}'";

        /// <summary>
        /// Message logged when license is successfully returned.
        /// </summary>
        public const string licenseReturned = "License for feature '{0}', version '{1}' successfully returned";

        /// <summary>
        /// Version of the license. Only one supported.
        /// </summary>
        public const string version = "1.0";

        #region Constants
        /// <summary>
        /// Constant to represent computer ID for offline license.
        /// </summary>
        public const string CONST_OFFLINE_COMPUTERID = "||OFFLINE";
        /* Test URL to check internet connectivity during network connectivity */
        /// <summary>
        /// Internet connectivity checker test url.
        /// </summary>
        public const string CONST_INTERNET_TEST_URL = "https://vendor.compliance.example:443/deviceservices";

        /* constant to represent offline file extension */
        /// <summary>
        /// Offline file extension.
        /// </summary>
        public const string CONST_OFFLINE_FILE_EXT = ".bin";

        /// <summary>
        /// File extension for online recovery file.
        /// </summary>
        public const string CONST_ONLINE_RECOVERYFILE_EXT = ".orf";

        /* constant to represent flexnet server error codes against response failures */
        /// <summary>
        /// Flexnet error message when provided file does not match the current user.
        /// </summary>
        public const string CONST_FLXERR_TS_HOST_ID_MISMATCH = "Provided file is not valid for this user.";

        /// <summary>
        /// Flexnet error message returned against descriptorOperationResult key when license is not valid.
        /// </summary>
        public const string CONST_FLXERR_FEATURE_EXPIRED = "Requested feature(s) has been expired";

        /// <summary>
        /// Flexnet server message returned against descriptorOperationResult key when license is not yet valid.
        /// </summary>
        public const string CONST_FLXERR_FEATURE_NOT_STARTED = "Start date for the requested feature is in the future.";
        /// <summary>
        /// Flexnet <see cref="Constants"/> message returned against descriptorOperationResult key when features found against user Id.
        /// </summary>
        public const string CONST_TS_FEATURES_FOUND = "Requested feature(s) has been found against the User ID";

        /// <summary>
        /// Flexnet error message returned against descriptorOperationResult key when any required feature is missing.
        /// </summary>
        public const string CONST_TS_FEATURES_NOT_FOUND = "The file has not been matched or either provided file is missing.";

        /// <summary>
        /// File path used to store and retrieve floating user credentials.
        /// </summary>
        public const string CONST_REGISTRY_FILE_PATH = @"C:\\Users\\Public\\Documents\\eLM.bin";
        /// <summary>
        /// Path in the registry, pointing to the Software folder for current LocalSystem User.
        /// </summary>
        public const string CONST_REGISTRY_SYSTEM_PROFILE_PATH = @"S-1-5-18\Software\eLM";

        /// <summary>
        /// <see cref="Constants"/> to represent computer ID for floating license.
        /// </summary>
        public const string CONST_FLOATING_COMPUTERID = "||FLOATING";

        /// <summary>
        /// <see cref="Constants"/> floating feature id with number of licenses needed.
        /// </summary>
        public const string CONST_FLOATING_FEATUREID = "||FEATURESCOUNT";

        /// <summary>
        /// constant value to represent check in floating license operation.
        /// </summary>
        public const string CONST_FLOATING_OPERATION_CHECKIN = "CheckIn";
        /// <summary>
        /// constant value to represent check out floating license operation.
        /// </summary>
        public const string CONST_FLOATING_OPERATION_CHECKOUT = "CheckOut";

        /// <summary>
        /// error message for failure of checkin. 
        /// </summary>
        public const string CONST_FLOATING_CHECKIN_FAILED = "All floating seats are currently reserved.";

        /// <summary>
        /// url validation error message.
        /// </summary>
        public const string CONST_FLOATING_URL_VALIDATION_FAILED = "The provided floating server URL is not valid.";

        /// <summary>
        /// No of licenses to acquire.
        /// </summary>
        public const int CONST_FLOATING_SEAT_ACQUIRE_QTY = 1;

        /// <summary>
        /// No of licenses to return.
        /// </summary>
        public const int CONST_FLOATING_SEAT_RETURN_QTY = 0;

        /// <summary>
        /// Floating server url keyword to identify url is valid or not.
        /// </summary>
        public const string CONST_FLOATING_SERVER_STARTING_TEXT = "instances/";

        /// <summary>
        /// Floating server url keyword to identify url is valid or not.
        /// </summary>
        public const string CONST_FLOATING_SERVER_STARTING_END = "/request";

        /// <summary>
        /// Invalid list of urls collection for FloatingLicense.
        /// </summary>
        public const string CONST_INVALID_FLOATING_URL = "Please select a valid URL and try again.";

        /* error messages against server response messages without exception */
        /// <summary>
        /// Error message to be displayed on UI when license is expired.
        /// </summary>
        public const string CONST_RESPONSE_EXPIRED_EXCEPTION = "Please specify current system date to activate your license.";

        /// <summary>
        /// Error message to be displayed on UI for machine type mismatch.
        /// </summary>
        public const string CONST_RESPONSE_MACHINE_TYPEMISMATCH_EXCEPTION = "System machine type does not match expected machine type.";

        /// <summary>
        /// Error messages to be displayed on the UI against invalid or missing inputs from user.
        /// </summary>
        public const string CONST_PRODUCT_NOT_DEFINED = "Please define your product";

        /// <summary>
        /// Error message when activation key text field is empty on Login control.
        /// </summary>
        public const string CONST_ACTIVATIONKEY_NOT_DEFINED = "Please provide an activation key";

        /// <summary>
        /// Max length for activation key text field.
        /// </summary>
        public const string CONST_ACTIVATIONKEY_MAX_LENGTH = "50";
        /// <summary>
        /// Error message when user id field is empty.
        /// </summary>
        public const string CONST_USERID_NOT_DEFINED = "Please provide User ID";


        /// <summary>
        /// Error message when webservice field is empty but action selected is online activation.
        /// </summary>
        public const string CONST_WEB_SERVICE_URL_NOT_DEFINED = "Please provide web service URL";


        /// <summary>
        /// Error message when no license type is selected.
        /// </summary>
        public const string CONST_LICENSE_TYPE_NOT_DEFINED = "Please select a valid license type.";

        /// <summary>
        /// Constant to handle api call when invalid client identity is passed. i.e. trusted-security-state is broken. 
        /// </summary>
        public const string CONST_INVALID_CLIENT_IDENTITY = "Invalid client identity data.";

        /// <summary>
        /// Success message to be displayed on UI when trail license is activated successfully.
        /// This message will only be displayed if progress bar value is 100.
        /// </summary>
        public const string CONST_TRIAL_ACTIVATION_SUCESS = "Trial license is activated successfully.";

        /// <summary>
        /// Failure message to be displayed on the UI while activating trial license.
        /// </summary>
        public const string CONST_TRIAL_ACTIVATION_FAILED = "Failed to create trial license. Reason is ";


        /// <summary>
        /// Error message when trial license already exists.
        /// </summary>
        public const string CONST_TRIAL_NEXT_TIME_TRY_ERROR = "Trial license is only allowed for first time activation, please select another license type.";

        /// <summary>
        /// Error message logged when trial license is found against the user id.
        /// </summary>
        public const string CONST_TRIAL_FOUND = "License Type Trail has been found ";
        /// <summary>
        /// Error message when trial license does not exist for user id.
        /// </summary>
        public const string CONST_TRIAL_NOT_FOUND = "No Trail license is found";

        /// <summary>
        /// Message when no response has been received.
        /// </summary>
        public const string CONST_NO_RESPONSE_FOUND = "No Response has been found";
        #region Exception Messages

        /* error messages to show messages on the UI against exceptions */
        /// <summary>
        /// Exception Message DisplayName against exception SendRequestFailureException.
        /// </summary>
        public const string CONST_SERVER_RESPONSE_EXCEPTION = "Activation is unsuccessful. Cannot connect to server. Please check your internet connection settings.";

        /// <summary>
        /// Exception Message DisplayName against exception SendRequestFailureException.
        /// </summary>
        public const string CONST_SYNCHRONIZATION_FAILED_NO_INTERNET = "Synchronization is unsuccessful. Cannot connect to server. Please check your internet connection settings.";

        /// <summary>
        /// Exception Message DisplayName against exception ServerResponseException.
        /// </summary>
        public const string CONST_RESPONSE_SERVER_EXCEPTION = "License server is currently down or otherwise unavailable, please try again later.";

        /// <summary>
        /// Exception Message DisplayName against exception ServerResponseException.
        /// </summary>
        public const string CONST_RESPONSE_SERVER_EXCEPTION_BACKOFFICE = "Server was not able to process request correctly. Back office server error";

        /// <summary>
        /// Exception Messages.
        /// </summary>
        public const string CONST_RESPONSE_SERVER_EXCEPTION_BACKOFFICE_MSG = "User is already activated with other license type.";
        #endregion Exception Messages

        #region SendRequestFailureErrorConstants
        /// <summary>
        /// error message to show against server response failure due to connection problems.
        /// </summary>
        public const string CONST_SEND_REQUEST_FAILURE_ERRORMSG = "Check your internet connection settings and retry activating the application";

        /// <summary>
        /// Response Error code for Remote Server Access Failure.
        /// </summary>
        public const string CONST_SEND_REQUEST_FAILURE_ERRORCODE = "Unable to connect to the remote server";
        #endregion SendRequestFailureErrorConstants

        #region Trial License Key Expired Response flexnet constants
        /// <summary>
        /// Error message for TS_LICENSE_KEY_EXPIRED Response from Service.
        /// </summary>
        public const string CONST_LICENSE_KEY_EXPIRED_ERRORMSG = "License key has expired.";

        /// <summary>
        /// Error code for TS_LICENSE_KEY_EXPIRED Response from responseState or descriptorOperationResult field in response.
        /// </summary>
        public const string CONST_LICENSE_KEY_EXPIRED_ERRORCODE = "FLXERR_FEATURE_EXPIRED";
        #endregion Trial License Key Expired Response flexnet constants

        #region OfflineOptionErrorConstants
        /**** Flexnet Server Response Errors *******/

        /// <summary>
        /// Error code received from flexnet server response against feature count unavailable.
        /// </summary>

        public const string CONST_FEATURE_COUNT_INSUFFICIENT_ERRORCODE = "FLX_MS_CODE_FEATURE_COUNT_INSUFFICIENT";

        /// <summary>
        /// Messages Code.
        /// </summary>
        public const string CONST_RIGHTS_ID_COUNT_EXCEEDED_ERRORCODE = "FLX_MS_CODE_RIGHTS_ID_COUNT_EXCEEDED";
        /// <summary>
        /// Error code received from flexnet server response against feature not available.
        /// </summary>
        public const string CONST_FEATURE_NOT_AVAILABLE_ERRORCODE = "FLX_MS_CODE_FEATURE_NOT_AVAILABLE";

        /// <summary>
        /// Error code received from flexnet server response against activation id denied.
        /// </summary>
        public const string CONST_RIGHTS_ID_DENIED_ERRORCODE = "FLX_MS_CODE_RIGHTS_ID_DENIED";

        /// <summary>
        /// Error code received from flexnet server response against activation id invalid.
        /// </summary>
        public const string CONST_RIGHTS_ID_INVALID_ERRORCODE = "FLX_MS_CODE_RIGHTS_ID_INVALID";
        /// <summary>
        /// Error code received from flexnet server response against returned device.
        /// </summary>
        public const string CONST_FLX_MS_CODE_DEVICE_RETURNED_ERRORCODE = "FLX_MS_CODE_HOST_RETURNED";

        /// <summary>
        /// Error code received from flexnet server response against deactivated user.
        /// </summary>
        public const string CONST_FLX_MS_CODE_DEVICE_OBSOLETE_ERRORCODE = "61";

        /* Error message logged and thrown against each received error code */
        /// <summary>
        /// Error message logged and thrown against feature count unavailable error.
        /// </summary>

        public const string CONST_FEATURE_COUNT_INSUFFICIENT_ERRORMSG = "Insufficient feature count available.";

        /// <summary>
        /// Messages Message.
        /// </summary>
        public const string CONST_RIGHTS_ID_COUNT_EXCEEDED_ERRORMSG = "This license key has exceeded the allowed number of activations.";
        /// <summary>
        /// Error message logged and thrown against feature not available.
        /// </summary>
        public const string CONST_FEATURE_NOT_AVAILABLE_ERRORMSG = "Requested feature set is not available at server.";

        /// <summary>
        /// Error message logged and thrown against activation id invalid.
        /// </summary>
        public const string CONST_RIGHTS_ID_INVALID_ERRORMSG = "Incorrect activation key.";

        /// <summary>
        /// Error message logged and thrown against user deactivated.
        /// </summary>
        public const string CONST_FLX_MS_CODE_DEVICE_OBSOLETE_ERRORMSG = "The user is no longer be available on server.";
        #endregion OfflineOptionErrorConstants

        #region FileErrorMessages

        /// <summary>
        /// Error message to be thrown against missing offline file for current user.
        /// </summary>
        public const string CONST_OFFLINE_FILE_NOT_FOUND = "No offline file for the current user has been found.";
        /// <summary>
        /// Error message to be thrown against empty desired features list.
        /// </summary>
        public const string CONST_DESIRED_FEATURES_LIST_NOT_FOUND = "Please specify the list of features.";

        /// <summary>
        /// Error message when unsuccessful in saving floating credentials into registry.
        /// </summary>
        public const string CONST_REGISTRY_WRITE_FAILED = "Unable to saved license credential into registry.";

        /// <summary>
        /// Error message against empty registry file.
        /// </summary>
        public const string CONST_REGISTRY_NO_DATA_FOUND = "No Floating License information has been found.";
        #endregion FileErrorMessages
        #endregion Constants
    }
}
