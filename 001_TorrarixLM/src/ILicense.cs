using System;

namespace Torrarix.LM
{
    /// <summary>
    /// A license for one defined product. DefineProduct must succeed before the other operations;
    /// ValidateLicense activates the given license type.
    /// </summary>
    public interface ILicense
    {
        /// <summary>
        /// Neither service address is among the arguments of the operations below, so they are set
        /// here before a call that needs them.
        /// </summary>
        Uri FloatingWebServiceUrl { get; set; }

        Uri ServerWebServiceUrl { get; set; }

        LicenseTypes LicenseType { get; }

        bool IsTrialLicenseExpired { get; }

        bool IsAlreadyRegistered { get; }

        int DaysLeftInExpiry { get; }

        OperationResult DefineProduct(ProductDefinition def);

        OperationResult ValidateLicense(LicenseTypes licenseType, string activationKey, string computerID, string computerName);

        /// <summary>
        /// Unlike the other operations, this one is given its own product definition and web
        /// service address as arguments.
        /// </summary>
        OperationResult CreateOfflineActivationKey(ProductDefinition productDef, Uri webServiceUrl, string onlineActivationKey, string computerID, string computerName, string email, string userData);

        OperationResult OfflineFileSaveLocation(string downloadedfilepath);

        OperationResult BackwardCompatible(string computerID);

        OperationResult UnRegisterFloatingLicense();

        OperationResult GetEnabledFeatures();

        OperationResult GetLicenseStatus();

        OperationResult IsUserRegistered(string userName);

        OperationResult SyncData();
    }
}
