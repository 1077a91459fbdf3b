/*
 * Builds license product definitions, hands each one to a new SmartOfficeLicenseInvoker to
 * activate, check, sync or release a license, and keeps per-product user and auto-tag values under
 * a current-user registry key. Many public methods take the same path: one of the
 * GetSmartOffice...Product factories sets the server URI, identity keys, host id, checkout
 * features and proxy settings; DefineOfficeProduct binds that definition to a fresh invoker; and
 * the result of one invoker call is returned. GetFlexFeatureIdentifier turns enum products into
 * feature codes, and those codes drive both checkout and the check that a license covers the
 * product. Between calls the only shared state is the static server URL, the product table, the
 * registry and the license file path.
 */
using Torrarix.LM;
using LMLib.Helpers;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LMLib.Helpers
{
    public class LicenseUtility
    {
        /// <summary>
        /// Base device-services address for every factory except the UAT branch of
        /// GetSmartOfficeProduct. It is a mutable static field, so assigning it changes the server
        /// for every definition built afterwards.
        /// </summary>
        public static string ServerUrl = "https://peldadex.compliance.flexnetoperations.com/deviceservices";

        // key = product name
        // value = another dictionary containing key = product id and value = product guid

        public static readonly Dictionary<string, Dictionary<int, string>> ProductsGuids = new Dictionary<string, Dictionary<int, string>>
        {
            { ("SmartWord4DevOps"), new Dictionary<int, string> { { 4, "<PRODUCT_GUID_SMARTWORD4DEVOPS>" }  } },
            { ("smartvisio4tfs"), new Dictionary<int, string>{{ 3, "<PRODUCT_GUID_SMARTVISIO4TFS>" }} },
            { ("smartoffice4tfs"), new Dictionary<int, string>{{ 12, "<PRODUCT_GUID_SMARTOFFICE4TFS>" }} },
            { ("smartoutlook4tfs"), new Dictionary<int, string>{{ 9, "<PRODUCT_GUID_SMARTOUTLOOK4TFS>" }} },
            { ("smartexcel4tfs"), new Dictionary<int, string>{{ 10, "<PRODUCT_GUID_SMARTEXCEL4TFS>" }} }
        };

        /// <summary>
        /// Products a caller can ask about. GetFlexFeatureIdentifier and GetFeatureIdentifier both
        /// switch on these members, so a new member needs a case in each or it falls to their
        /// default branch.
        /// </summary>
        public enum SmartOfficeProducts
        {
            SmartWord4TFS,
            SmartViso4TFS,
            SmartExcel4TFS,
            SmartOutlook4TFS,
            SmartOffice4TFS
        }

        /// <summary>
        /// Registry value name, under each product subkey, that holds the last user recorded after
        /// activation. CreateSmartOfficeLicenseRegistry and SetSmartOfficeLicenseUserValue write it
        /// and GetSmartOfficeLicenseUserValue reads it.
        /// </summary>
        private const String Lastregistereduser = "LastRegisteredUser";
        /// <summary>
        /// Every factory points its definition at this one file in the application base directory,
        /// so trial and full definitions share the same license file path. The path is recomputed
        /// on each read.
        /// </summary>
        public static string LicenseFilePath { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SMARTOFFICETrial.bin"); } }

        /// <summary>
        /// Runs activation interactively. The form gets an invoker already bound to the product and
        /// ShowDialog blocks until the user closes it; the form's ProductValidated flag then
        /// becomes the result. withFeatures is passed to the form unchanged.
        /// </summary>
        public static bool ActivateLicenseOnline(SmartOfficeProductDefination officeProduct, bool withFeatures = false)
        {
            System.Diagnostics.Trace.WriteLine("OnlineActivationStart");
            var activationForm = new ActivationForm(GetLicenseInvoker(officeProduct), withFeatures);
            activationForm.ShowDialog();
            System.Diagnostics.Trace.WriteLine("OnlineActivationEnd");
            return activationForm.ProductValidated;
        }

        /// <summary>
        /// Activates by feature code rather than by product. The enum becomes a code, a definition
        /// that requests that code is activated through the form, and success is reported only if
        /// the fetched feature list contains the code. Only then are the user and auto-tag flag
        /// written to the registry. Once the form validates, featureList receives the fetched
        /// features even when the code is not among them. Any exception is traced and the method
        /// returns false.
        /// </summary>
        public static bool ActivateSmartOfficeLicenseOnline(SmartOfficeProducts product, ref string[] featureList, string userName = null, string floatingServiceUrl = null)
        {
            System.Diagnostics.Trace.WriteLine("ActivateSmartOfficeLicenseOnline");
            try
            {
                var featureIdentifier = GetFlexFeatureIdentifier(product);
                // A version of 0 becomes major version 1 in the factory. A null or empty userName
                // makes the definition machine-based, using the motherboard serial as host id.
                var officeProduct = GetSmartOfficeProduct(0, userName, floatingServiceUrl, featureIdentifier);
                if (ActivateLicenseOnline(officeProduct, true))
                {
                    var autoTag = false;
                    // autoTag starts false and is set only when the license also grants F21; the
                    // value is then persisted by the call below.
                    if (IsFlexFeatureExists(product, ref autoTag, ref featureList, userName))
                    {
                        MessageBox.Show("Product is Activated", officeProduct.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        // officeProduct.Name is the factory's fixed name, so every enum product
                        // writes to the same registry subkey. The write does nothing unless
                        // CreateSmartOfficeLicenseRegistry has already created that key.
                        SetSmartOfficeLicenseUserValue(officeProduct.Name, userName, autoTag);
                        System.Diagnostics.Trace.WriteLine("ActivateSmartOfficeLicenseOnlineEnd");
                        return true;
                    }
                    else
                    {
                        MessageBox.Show(@"The purchased license key does not include this product", officeProduct.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            catch
            {
                System.Diagnostics.Trace.TraceError("unknown exception");
            }
            finally
            {
                System.Diagnostics.Trace.WriteLine("ActivateSmartOfficeLicenseOnline");
            }
            System.Diagnostics.Trace.WriteLine("ActivateSmartOfficeLicenseOnlineEnd");
            return false;
        }

        /// <summary>
        /// Each call returns a new invoker bound to the given definition. Nothing is cached, and
        /// the caller owns the invoker.
        /// </summary>
        public static SmartOfficeLicenseInvoker GetLicenseInvoker(SmartOfficeProductDefination product)
        {
            System.Diagnostics.Trace.WriteLine("GetLicenseInvoker starts");

            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(product);
            System.Diagnostics.Trace.WriteLine("GetLicenseInvoker ends");
            return invoker;
        }

        /// <summary>
        /// Decides whether the trial may run. If the trial has expired the result is false, whether
        /// or not a license is registered. If it has not expired, a registered license returns
        /// true, and otherwise OfficeProductValidationTrial is called and its result returned.
        /// </summary>
        public static bool CheckLicenseEnableTrial(SmartOfficeProductDefination trialProduct)
        {
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(trialProduct);
            if (invoker.IsLicenseAlreadyRegistered())
            {
                if (invoker.IsTrialLicenseExpired())
                {
                    return false;
                }
                return true;
            }
            else
            {
                if (invoker.IsTrialLicenseExpired())
                {
                    return false;
                }
                else
                {
                    return invoker.OfficeProductValidationTrial();
                }
            }
        }

        /// <summary>
        /// Gives the same answer as CheckLicenseEnableTrial for a registered license. When nothing
        /// is registered it returns false and does not call the trial validation.
        /// </summary>
        public static bool CheckTrialLicenseAlreadyRegisted(SmartOfficeProductDefination trialProduct)
        {
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(trialProduct);
            if (invoker.IsLicenseAlreadyRegistered())
            {
                if (invoker.IsTrialLicenseExpired())
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the trial definition with no user, so its host id is the fixed fallback string and
        /// not the machine serial.
        /// </summary>
        public static bool CheckLicenseEnableTrial()
        {
            return CheckLicenseEnableTrial(GetSmartOfficeTrialProduct());
        }

        /// <summary>
        /// Binds a fresh invoker to any definition, not only trial ones, and returns its expiry
        /// answer.
        /// </summary>
        public static bool IsTrialExpired(SmartOfficeProductDefination product)
        {
            System.Diagnostics.Trace.WriteLine("IsTrialExpired");
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(product);
            if (invoker.IsTrialLicenseExpired())
            {
                System.Diagnostics.Trace.WriteLine("IsTrialExpiredEnd");
                return true;
            }
            System.Diagnostics.Trace.WriteLine("IsTrialExpiredEnd");
            return false;
        }

        /// <summary>
        /// Calls a static check on the invoker type directly; no invoker instance is created or
        /// bound here.
        /// </summary>
        public static bool IsTryLegacy(SmartOfficeProductDefination product)
        {
            return SmartOfficeLicenseInvoker.IsTryForLegacy(product);
        }

        public static bool IsTrialExpired(string userName = null)
        {
            System.Diagnostics.Trace.Write("IsTrialExpired");
            var product = GetSmartOfficeTrialProduct();
            System.Diagnostics.Trace.Write("IsTrialExpiredEnd");

            return IsTrialExpired(product);
        }

        public static bool TryForLegacy()
        {
            return IsTrialExpired(GetSmartOfficeTrialProduct());
        }

        /// <summary>
        /// Returns true only when the bound invoker reports a registered license. Unlike
        /// CheckTrialLicenseAlreadyRegisted, it makes no expiry check.
        /// </summary>
        public static bool IsLicenseAlreadyRegistered(SmartOfficeProductDefination product)
        {
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(product);
            if (invoker.IsLicenseAlreadyRegistered())
            {
                { return true; }
            }
            return false;
        }

        public bool IsLicenseAlreadyRegistered2(SmartOfficeProductDefination product)
        {
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(product);
            if (invoker.IsLicenseAlreadyRegistered())
            {
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// Asks the bound invoker whether the stored license for this definition is a trial
        /// license.
        /// </summary>
        public static bool IsLicenseTypeTrial(SmartOfficeProductDefination product)
        {
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(product);
            if (invoker.IsLicenseTrial())
            {
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// Builds a definition for the product's feature code, user-based when user is non-empty
        /// and with no floating server, and returns the invoker's LicenseType text.
        /// </summary>
        public static string LicenseType(string user, SmartOfficeProducts product)
        {
            var featureIdentifier = GetFlexFeatureIdentifier(product);
            var officeProduct = GetSmartOfficeProduct(0, user, null, featureIdentifier);
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(officeProduct);
            return invoker.LicenseType;
        }

        /// <summary>
        /// Reads the remaining trial days for the built-in trial definition with its default host
        /// id.
        /// </summary>
        public static int TrialLicenseDayRemaining()
        {
            var product = GetSmartOfficeTrialProduct();
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(product);
            return invoker.TrialDaysRemaining();
        }

        public static int LicenseDayRemaining(string user, SmartOfficeProducts product)
        {
            var featureIdentifier = GetFlexFeatureIdentifier(product);
            var officeProduct = GetSmartOfficeProduct(0, user, null, featureIdentifier);
            var invoker = new SmartOfficeLicenseInvoker();
            invoker.DefineOfficeProduct(officeProduct);
            return invoker.TrialDaysRemaining();
        }

        /// <summary>
        /// Releases a floating license through the checkout factory, which sets no proxy
        /// credentials and no floating server URL here. The method returns null when building the
        /// definition or the release throws, so callers must handle null as well as a failed
        /// OperationResult.
        /// </summary>
        public static OperationResult UnRegisteredFloatingLicense(string user, string feature)
        {
            try
            {
                var officeProduct = GetSmartOfficeProductForCheckout(0, user, null, feature);
                var invoker = new SmartOfficeLicenseInvoker();
                invoker.DefineOfficeProduct(officeProduct);
                return invoker.UnRegisteredFloatingLicense();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the invoker's registration result for user, or null after any exception. feature
        /// becomes the checkout feature, so passing F1 also requests F21.
        /// </summary>
        public static OperationResult IsUserRegistered(string user, string feature)
        {
            try
            {
                var officeProduct = GetSmartOfficeProduct(0, user, null, feature);
                var invoker = new SmartOfficeLicenseInvoker();
                invoker.DefineOfficeProduct(officeProduct);
                return invoker.IsUserRegistered(user);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Fetches licensing data and reports the outcome. A null result from the invoker is
        /// ignored, and exceptions are only traced. Passing false for showMessage suppresses both
        /// dialogs, but the trace line is still written.
        /// </summary>
        public static void SyncLicense(string user, string feature, bool showMessage = true)
        {
            try
            {
                var officeProduct = GetSmartOfficeProduct(0, user, null, feature);
                var invoker = new SmartOfficeLicenseInvoker();
                invoker.DefineOfficeProduct(officeProduct);
                var result = invoker.SyncLicense();
                if (result != null)
                {
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        if (showMessage) MessageBox.Show("Licensing information successfully retrieved." + Environment.NewLine + "Please restart the application for the changes to take effect.", officeProduct.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        System.Diagnostics.Trace.WriteLine("Licensing information successfully retrieved.");
                    }
                    else
                    {
                        if (showMessage) MessageBox.Show(result.Message, officeProduct.Name, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        System.Diagnostics.Trace.WriteLine(result.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Main factory for the combined product definition. The GUID, public key, encryption key
        /// and id 12 are fixed; everything else comes from the arguments. Version 0 gives
        /// MajorVersion 1, and version 3 gives 3. A null userName gives a machine-based definition
        /// keyed on the motherboard serial, while "user1" gives a user-based one with host id
        /// "user1". featureName "f1" or "F1" checks out that name plus F21, "F3" checks out only
        /// F3, and null or empty checks out nothing. isUat swaps ServerUrl for a fixed UAT server.
        /// </summary>
        public static SmartOfficeProductDefination GetSmartOfficeProduct(int version = 0, string userName = null, string floatingServiceUrl = null, string featureName = null, bool isUat = false)
        {
            System.Diagnostics.Trace.WriteLine("GetSmartOfficeProduct starts");
            var productServerUri = !isUat ? ServerUrl : "https://peldadexuat.compliance.flexnetoperations.com/deviceservices";
            var guidCode = "<PRODUCT_GUID_SMARTOFFICE4TFS>";
            var publicKey = "<PUBLIC_KEY>";
            var encryptionKey = "SmartOffice4TFS<ENCRYPTION_KEY_SUFFIX>";
            var id = 12;
            var trialKey = string.Empty;
            var defversion = version == 0 ? 1 : version;
            var officeProduct = new SmartOfficeProductDefination(true)
            {
                Name = "SmartOffice4TFS",
                MajorVersion = defversion,
                MinorVersion = 0,
                Guid = guidCode,
                PublicKey = publicKey,
                EncryptionKey = encryptionKey,
                Id = id,
                TrialKey = trialKey,
                ProductServerUri = new Uri(productServerUri),
                LicenseFilePath = LicenseFilePath,
                HostId = string.IsNullOrEmpty(userName) ? Utility.GetMotherBoardSerial() : userName,
                IsMachineBased = string.IsNullOrEmpty(userName) ? true : false,
                FloatingServerUrl = string.IsNullOrEmpty(floatingServiceUrl) ? null : new Uri(floatingServiceUrl),
                CheckoutFeaturesList = !string.IsNullOrEmpty(featureName) ? featureName.ToLower() == "f1" ? new List<string>() { featureName, "F21" } : new List<string>() { featureName } : new List<string>(),
                ProxyCredentials = GetProxyCredentials(),
            };
            System.Diagnostics.Trace.WriteLine("GetSmartOfficeProduct ends");
            return officeProduct;
        }

        /// <summary>
        /// Builds the same definition as GetSmartOfficeProduct on ServerUrl, except that
        /// ProxyCredentials is left unset and there is no UAT switch. UnRegisteredFloatingLicense
        /// uses this definition.
        /// </summary>
        public static SmartOfficeProductDefination GetSmartOfficeProductForCheckout(int version = 0, string userName = null, string floatingServiceUrl = null, string featureName = null)
        {
            var productServerUri = ServerUrl;
            var guidCode = "<PRODUCT_GUID_SMARTOFFICE4TFS>";
            var publicKey = "<PUBLIC_KEY>";
            var encryptionKey = "SmartOffice4TFS<ENCRYPTION_KEY_SUFFIX>";
            var id = 12;
            var trialKey = string.Empty;
            var defversion = version == 0 ? 1 : version;
            var officeProduct = new SmartOfficeProductDefination(true)
            {
                Name = "SmartOffice4TFS",
                MajorVersion = defversion,
                MinorVersion = 0,
                Guid = guidCode,
                PublicKey = publicKey,
                EncryptionKey = encryptionKey,
                Id = id,
                TrialKey = trialKey,
                ProductServerUri = new Uri(productServerUri),
                LicenseFilePath = LicenseFilePath,
                HostId = string.IsNullOrEmpty(userName) ? Utility.GetMotherBoardSerial() : userName,
                IsMachineBased = string.IsNullOrEmpty(userName) ? true : false,
                FloatingServerUrl = string.IsNullOrEmpty(floatingServiceUrl) ? null : new Uri(floatingServiceUrl),
                CheckoutFeaturesList = !string.IsNullOrEmpty(featureName) ? featureName.ToLower() == "f1" ? new List<string>() { featureName, "F21" } : new List<string>() { featureName } : new List<string>(),
            };

            return officeProduct;
        }

        /// <summary>
        /// Builds a definition from the ProductsGuids table by name. The lookup uses the
        /// dictionary's default case-sensitive comparer, so the name must match a key's casing
        /// exactly; an unknown name returns null. The encryption key is built from the product
        /// name. The host id is always the motherboard serial, and no user flag, floating server or
        /// checkout features are set.
        /// </summary>
        public static SmartOfficeProductDefination GetSmartOfficeProduct(string productName, int version = 0)
        {
            if (ProductsGuids.TryGetValue(productName, out var product))
            {
                // Each table entry holds one pair, so FirstOrDefault picks it; an empty inner
                // dictionary would give id 0 and a null GUID.
                var id = product.Keys.FirstOrDefault();
                var guidCode = product.Values.FirstOrDefault();
                var productServerUri = ServerUrl;
                var publicKey = "<PUBLIC_KEY>";
                var encryptionKey = $"{productName}<ENCRYPTION_KEY_SUFFIX>";
                var trialKey = string.Empty;
                var defversion = version == 0 ? 1 : version;
                return new SmartOfficeProductDefination(true)
                {
                    Name = productName,
                    MajorVersion = defversion,
                    MinorVersion = 0,
                    Guid = guidCode,
                    PublicKey = publicKey,
                    EncryptionKey = encryptionKey,
                    Id = id,
                    TrialKey = trialKey,
                    ProductServerUri = new Uri(productServerUri),
                    LicenseFilePath = LicenseFilePath,
                    HostId = Utility.GetMotherBoardSerial(),
                    ProxyCredentials = GetProxyCredentials()
                };
            }
            return null;
        }

        private List<SmartOfficeProductDefination> GetSmartOfficeSupportedProducts()
        {
            return new List<SmartOfficeProductDefination>()
            {
                GetSmartOfficeProduct(1)
            };
        }

        /// <summary>
        /// Trial definition with its own GUID, id 11, encryption key and trial key, and a fixed
        /// major version of 1. It sets no proxy, floating server or checkout features. A null
        /// userName falls back to a fixed host id string rather than the motherboard serial.
        /// </summary>
        internal static SmartOfficeProductDefination GetSmartOfficeTrialProduct(string userName = null)
        {
            System.Diagnostics.Trace.WriteLine("GetSmartOfficeTrialProduct");

            var productServerUri = ServerUrl;
            var guidCode = "<PRODUCT_GUID_SMARTOFFICE4TFSTRIAL>";
            var publicKey = "<PUBLIC_KEY>";
            var encryptionKey = "SmartOffice4TFSTrial<ENCRYPTION_KEY_SUFFIX>";
            var id = 11;
            var trialKey = "<TRIAL_KEY>";
            var product = new SmartOfficeProductDefination(true)
            {
                Name = "SmartOffice4TFSTrial",
                MajorVersion = 1,
                MinorVersion = 0,
                Guid = guidCode,
                PublicKey = publicKey,
                EncryptionKey = encryptionKey,
                Id = id,
                TrialKey = trialKey,
                ProductServerUri = new Uri(productServerUri),
                LicenseFilePath = LicenseFilePath,
                HostId = userName ?? "SmartOffice4TFSTrial"
            };
            System.Diagnostics.Trace.WriteLine("GetSmartOfficeTrialProductEnd");
            return product;
        }

        private static Dictionary<FeatureSet, List<Feature>> GetFeatures()
        {
            return null;
        }

        /// <summary>
        /// Reads the granted feature codes for a definition built with identifier as its checkout
        /// feature. Any exception is traced and yields null, which IsFlexFeatureExists treats as
        /// not found.
        /// </summary>
        private static string[] GetFlexFeatures(string username = null, string identifier = null)
        {
            try
            {
                var invoker = new SmartOfficeLicenseInvoker();
                invoker.DefineOfficeProduct(GetSmartOfficeProduct(0, username, null, identifier));
                return invoker.GetFlexFeatures();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Works like IsFlexFeatureExists, but builds the invoker here and leaves keyFeatures
        /// unchanged when no features come back. Both sides are lower-cased before comparing: for
        /// the product whose code is F2, features {"f2","F21"} return true and keyFeatures becomes
        /// that array. Exceptions are traced and give false.
        /// </summary>
        public static bool IsUserLicenseExist(string userName, SmartOfficeProducts identifier, ref string[] keyFeatures)
        {
            try
            {
                var featureIdentifier = GetFlexFeatureIdentifier(identifier);
                var invoker = new SmartOfficeLicenseInvoker();
                invoker.DefineOfficeProduct(GetSmartOfficeProduct(0, userName, null, featureIdentifier));
                var features = invoker.GetFlexFeatures();
                if (features != null && features.Count() > 0)
                {
                    keyFeatures = features;
                    return features.Any(feature => featureIdentifier.ToLower() == feature.ToLower());
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            return false;
        }

        public static bool IsFeatureExists(SmartOfficeProducts identifier)
        {
            System.Diagnostics.Trace.WriteLine("IsFeatureExists");
            try
            {
                var feature = GetFeatureIdentifier(identifier);
                var features = GetFeatures();
                if (features != null && features.ContainsKey(FeatureSet.CollaborationStandout))
                {
                    foreach (var item in features[FeatureSet.CollaborationStandout])
                    {
                        if (item.Equals(feature))
                        {
                            System.Diagnostics.Trace.WriteLine("IsFeatureExistsEnd");
                            return true;
                        }
                    }
                }
                System.Diagnostics.Trace.WriteLine("IsFeatureExistsEnd");
                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            catch
            {
                System.Diagnostics.Trace.TraceError("unknown exception");
            }
            finally
            {
                System.Diagnostics.Trace.WriteLine("LicenseUtility finally block");
            }
            System.Diagnostics.Trace.WriteLine("IsFeatureExistsEnd");
            return false;
        }

        /// <summary>
        /// featureList is assigned before the null check, so the caller sees null when nothing was
        /// fetched. autoTag is only ever set to true here and never reset, so callers should start
        /// it at false. For code F1, features {"F1","f21"} set autoTag and return true; {"F3"}
        /// returns false and leaves autoTag untouched.
        /// </summary>
        public static bool IsFlexFeatureExists(SmartOfficeProducts identifier, ref bool autoTag, ref string[] featureList, string username = null)
        {
            System.Diagnostics.Trace.WriteLine("IsFeatureExists");
            try
            {
                var featureIdentifier = GetFlexFeatureIdentifier(identifier);
                var features = GetFlexFeatures(username, featureIdentifier);
                featureList = features;
                if (features == null)
                { return false; }
                if (features.Count() > 0)
                {
                    // The F21 match ignores case and does not depend on whether the product's own
                    // code matched.
                    if (features.ToList().Exists(fl => fl.ToLower() == "f21"))
                    {
                        autoTag = true;
                    }
                }
                return features.Any(feature => featureIdentifier.ToLower() == feature.ToLower());
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
            catch
            {
                System.Diagnostics.Trace.TraceError("unknown exception");
            }
            finally
            {
                System.Diagnostics.Trace.WriteLine("LicenseUtility finally block");
            }
            System.Diagnostics.Trace.WriteLine("IsFeatureExistsEnd");
            return false;
        }

        /// <summary>
        /// Maps products to Feature values; the combined product has no case and falls to the
        /// default branch.
        /// </summary>
        private static Feature GetFeatureIdentifier(SmartOfficeProducts identifier)
        {
            System.Diagnostics.Trace.WriteLine("GetFeatureIdentifier");
            switch (identifier)
            {
                case SmartOfficeProducts.SmartWord4TFS:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return Feature.SmartWord4TFS;
                case SmartOfficeProducts.SmartViso4TFS:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return Feature.Siso4Tfs;
                case SmartOfficeProducts.SmartExcel4TFS:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return Feature.SmartExcel4TFS;
                case SmartOfficeProducts.SmartOutlook4TFS:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return Feature.SMARTOUTLOOK4TFS;
                default:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return Feature.VisioPresenter;
            }
        }

        /// <summary>
        /// Maps the first four enum members, in declaration order, to F1 through F4. The combined
        /// product gets an empty string, which the factories turn into an empty checkout list and
        /// which matches a granted feature only if that feature is itself empty.
        /// </summary>
        public static string GetFlexFeatureIdentifier(SmartOfficeProducts identifier)
        {
            switch (identifier)
            {
                case SmartOfficeProducts.SmartWord4TFS:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return "F1";
                case SmartOfficeProducts.SmartViso4TFS:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return "F2";
                case SmartOfficeProducts.SmartExcel4TFS:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return "F3";
                case SmartOfficeProducts.SmartOutlook4TFS:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return "F4";
                default:
                    System.Diagnostics.Trace.WriteLine("GetFeatureIdentifierEnd");
                    return string.Empty;
            }
        }

        /// <summary>
        /// Asks a new, unbound invoker for the compatibility result for computerId; no product is
        /// defined on it first. Any exception returns an empty string.
        /// </summary>
        public static string LicenseBackwardCompability(string computerId)
        {
            System.Diagnostics.Trace.WriteLine("LicenseBackwardCompability");
            try
            {
                var invoker = new SmartOfficeLicenseInvoker();
                var compatibilityResult = invoker.CheckLicenseBackwardCompatibility(computerId);
                System.Diagnostics.Trace.WriteLine("LicenseBackwardCompabilityEnd");
                return compatibilityResult;
            }
            catch
            {
                System.Diagnostics.Trace.TraceError("unknown exception");
            }
            System.Diagnostics.Trace.WriteLine("LicenseBackwardCompabilityEnd");
            return string.Empty;
        }

        /// <summary>
        /// Checks the built-in trial definition without starting a trial: true only when it is
        /// registered and not expired.
        /// </summary>
        public static bool IsTrialAlreadyActivated()
        {
            return CheckTrialLicenseAlreadyRegisted(GetSmartOfficeTrialProduct());
        }

        /// <summary>
        /// Reduces an account name to a lower-case short form. DOMAIN\User gives "user", taking
        /// everything after the first backslash, so a\b\c gives "b\c". If there is no backslash,
        /// Name@Site gives "name". Any other name is lower-cased whole, and null returns an empty
        /// string.
        /// </summary>
        public static string ExtractUserName(string userName)
        {
            try
            {
                if (userName == null)
                    return string.Empty;
                else if (userName.Contains("\\"))
                {
                    var index = userName.IndexOf('\\');
                    return userName.Substring(index + 1).ToLower();
                }
                else if (userName.Contains("@"))
                {
                    var index = userName.IndexOf('@');
                    return userName.Substring(0, index).ToLower();
                }
            }
            catch { }
            return userName.ToLower();
        }

        /// <summary>
        /// Returns true only when both the base key and the product's subkey exist under the
        /// current user's hive. Any registry error is swallowed and reported as false.
        /// </summary>
        public static bool CheckSmartOfficeLicenseRegistry(string productName)
        {
            try
            {
                var registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                var wordKey = registryKey.OpenSubKey(@"SOFTWARE\Torrarix Technologies\LM");
                if (wordKey == null)
                {
                    return false;
                }
                else
                {
                    var keyPath = string.Format(@"{0}\{1}", @"SOFTWARE\Torrarix Technologies\LM", productName);
                    var subkey = registryKey.OpenSubKey(keyPath);
                    if (subkey != null)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Creates the product subkey with an empty last-user value only when it is missing, so an
        /// existing value is kept. This must run before SetSmartOfficeLicenseUserValue, which only
        /// opens existing keys. Errors are swallowed.
        /// </summary>
        public static void CreateSmartOfficeLicenseRegistry(string productName)
        {
            try
            {
                if (CheckSmartOfficeLicenseRegistry(productName) == false)
                {
                    var registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                    var keyPath = string.Format(@"{0}\{1}", @"SOFTWARE\Torrarix Technologies\LM", productName);
                    var subkey = registryKey.CreateSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (subkey != null)
                    {
                        subkey.SetValue(Lastregistereduser, string.Empty);
                        subkey.Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes the last user and an AutotagStatus string of "true" or "false" into an existing
        /// product subkey opened for writing. The subkey is reopened for the second value after the
        /// first handle closes. If the key is missing nothing is written, and all errors are
        /// swallowed.
        /// </summary>
        public static void SetSmartOfficeLicenseUserValue(string productName, string userName, bool autoTagStatus = false)
        {
            try
            {
                var registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                var keyPath = string.Format(@"{0}\{1}", @"SOFTWARE\Torrarix Technologies\LM", productName);
                var subkey = registryKey.OpenSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (subkey != null)
                {
                    subkey.SetValue(Lastregistereduser, userName);
                    subkey.Close();
                    if (autoTagStatus)
                    {
                        var subkey1 = registryKey.OpenSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                        if (subkey1 == null)
                            return;
                        subkey1.SetValue(@"AutotagStatus", "true");
                        subkey1.Close();
                    }
                    else
                    {
                        var subkey2 = registryKey.OpenSubKey(keyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                        if (subkey2 == null)
                            return;
                        subkey2.SetValue(@"AutotagStatus", "false");
                        subkey2.Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the last user stored above. A missing key returns an empty string. A missing value
        /// makes ToString fail, and the catch turns that into an empty string too.
        /// </summary>
        public static string GetSmartOfficeLicenseUserValue(string productName)
        {
            try
            {
                var registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                var keyPath = string.Format(@"{0}\{1}", @"SOFTWARE\Torrarix Technologies\LM", productName);
                var subkey = registryKey.OpenSubKey(keyPath);
                if (subkey == null)
                {
                    return string.Empty;
                }
                else
                {
                    return subkey.GetValue(Lastregistereduser).ToString();
                }
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Returns the AutotagStatus text, "true" or "false" as written by
        /// SetSmartOfficeLicenseUserValue, or an empty string when the key or value is missing or
        /// the read fails.
        /// </summary>
        public static string GetAutoTagValue(string productName)
        {
            try
            {
                var registryKey = Microsoft.Win32.RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
                var keyPath = string.Format(@"{0}\{1}", @"SOFTWARE\Torrarix Technologies\LM", productName);
                var subkey = registryKey.OpenSubKey(keyPath);
                if (subkey == null)
                {
                    return string.Empty;
                }
                else
                {
                    return subkey.GetValue("AutotagStatus").ToString();
                }
            }
            catch { }
            return string.Empty;
        }

        /// <summary>
        /// Reads proxy settings from the License.LicenseProxyCredentials app setting as
        /// comma-separated name=value pairs, such as hostname=proxy1,port=8080,username=u. Names
        /// are matched case-sensitively against hostname, port, username, password and domain.
        /// Unknown names, including ones with a leading space such as " port", are traced and
        /// skipped. A missing or empty setting returns null, and so does a pair with no '=',
        /// because reading vData[1] throws.
        /// </summary>
        public static Torrarix.LM.Model.ProxyInformation GetProxyCredentials()
        {
            System.Diagnostics.Trace.WriteLine("LicenseUtility.GetProductDefinition:GetProxyCredentials:Start");
            var credentials = new Torrarix.LM.Model.ProxyInformation();
            try
            {
                var creds = ConfigurationManager.AppSettings["License.LicenseProxyCredentials"];
                if (string.IsNullOrEmpty(creds))
                {
                    return null;
                }

                // Values are split on every comma and every '=', so a value containing either
                // character is cut short: password=a=b stores "a".
                var arrData = creds.Split(',');
                foreach (var data in arrData)
                {
                    var vData = data.Split('=');
                    switch (vData[0])
                    {
                        case "hostname":
                            credentials.HostName = vData[1];
                            break;
                        case "port":
                            credentials.Port = vData[1];
                            break;
                        case "username":
                            credentials.UserName = vData[1];
                            break;
                        case "password":
                            credentials.Password = vData[1];
                            break;
                        case "domain":
                            credentials.Domain = vData[1];
                            break;
                        default:
                            System.Diagnostics.Trace.WriteLine("Invalid Proxy Configuration");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError(ex.Message);
                return null;
            }
            System.Diagnostics.Trace.WriteLine("LicenseUtility.GetProductDefinition:GetProxyCredentials:End");
            return credentials;
        }
    }
}
