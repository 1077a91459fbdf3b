/*
 * Decides whether the running product is licensed and keeps one licence state object per user in a
 * shared static dictionary, plus a separate default entry. Machine-wide checks run from Validate
 * or the background-worker handler into ValidationProcess. That method tries the legacy product
 * definitions built by GetProduct, GetSupportedProducts and GetSmartOfficeProduct, then the Flex
 * feature check, then CheckTrial, and stores the outcome in the instance's flags. Per-user checks
 * in ValidateUserBasedLicense look up or activate a user licence, then add the user to the
 * dictionary and to a per-product text file in the temp folder, and start a background sync. The
 * floating-licence methods read that dictionary to release licences directly, or hand the user
 * file to a separate License.exe process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;

using Torrarix.LM;
using LMLib.Helpers;

namespace LMLib
{
    /// <summary>
    /// Each object holds one set of licence flags. The static dictionary maps user names to such
    /// objects, and the key held in DefaultLicenseInstance maps to the machine-wide object.
    /// </summary>
    public class LiscenceManager
    {
        /// <summary>
        /// Keys are compared with the default case-sensitive string comparer, so lookups must use
        /// the same form of the name that was stored. GetUserInstance trims the name with
        /// LicenseUtility.ExtractUserName before looking it up; GetUserBasedInstance does not.
        /// </summary>
        private static Dictionary<string, LiscenceManager> _licenseCollection = new Dictionary<string, LiscenceManager>();
        private const string TrialLicense = "TrialLicense";
        /// <summary>
        /// This reserved key marks the default entry. The floating-licence methods skip it
        /// case-insensitively, so it never reaches a user file or a release call.
        /// </summary>
        private const string DefaultLicenseInstance = "DefaultInstance";


        /// <summary>
        /// With setDefault true, the new object always becomes DefaultInstance, but it is added to
        /// the dictionary only when no default entry exists yet. A second default construction
        /// therefore leaves the dictionary holding the first object while Instance returns the
        /// second. With false, no shared state is touched.
        /// </summary>
        public LiscenceManager(bool setDefault)
        {
            if (setDefault)
            {
                DefaultInstance = this;
                if (!_licenseCollection.ContainsKey(DefaultLicenseInstance))
                {
                    _licenseCollection.Add(DefaultLicenseInstance, this);
                }
            }
        }

        public static LiscenceManager Instance { 
            get 
            {
                if (DefaultInstance == null)
                {
                    // The constructor stores itself in DefaultInstance, so the result of new is
                    // discarded and the getter then reads the property it just set.
                    new LiscenceManager(true);
                }
                return DefaultInstance;
            } 
        }

        /// <summary>
        /// Hold the collection user and license.
        /// User name is the Key.
        /// </summary>
        public static Dictionary<string, LiscenceManager> LicenseCollection { get { return _licenseCollection; } set { _licenseCollection = value; } }

        private static BackgroundWorker worker;

        /// <summary>
        /// This is written by the constructor and by GetUserBasedInstance, and read through
        /// Instance.
        /// </summary>
        private static LiscenceManager DefaultInstance { get; set; }

        public bool TrialPeriodExpired { get; set; }

        public bool ProductActivated { get; set; }

        public bool IsTrialLicenseAlreadyActivated { get; set; }

        public bool IsLicenseCheckFromWindowActivate { get; set; }

        /// <summary>
        /// This guards Validate for this object only. LicenseSyncProcess locks on the Instance
        /// object itself, a different monitor, so a sync and a validation do not block each other.
        /// </summary>
        private object lockObject = new object();

        public bool IsLicenseCheckOnStartup { get; set; }

        public int MinorVersion
        {
            get
            {
                string[] version = AssemblyVersion.Split(".".ToCharArray());
                if (version.Length > 1)
                {
                    int minorVersion = 0;
                    Int32.TryParse(version[1], out minorVersion);
                    return minorVersion;
                }
                else
                    return 0;
            }
        }

        public string AssemblyVersion
        {
            get
            {
                // This is the version of the assembly containing this class, not of the host
                // application that loads it.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public bool SmartOfficeActivated { get; set; }

        public bool IsReviewerMode { get; set; }

        public string LicenseFilePath
        {
            get
            {
                string licenseFileName = "SMARTOFFICETrial.bin";
                // The trial file sits next to the application binaries, in the base directory of
                // the current AppDomain.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, licenseFileName);
            }
        }

        public int TrialLicenseDaysRemaining
        {
            get
            {
                return LicenseUtility.TrialLicenseDayRemaining();
            }
        }
        
        public bool IsLegacyLicenseActivated { get; set; }

        /// <summary>
        /// This is set only through SetUserBasedLicense, so the default instance keeps the enum's
        /// default value.
        /// </summary>
        public LicenseUtility.SmartOfficeProducts Feature { get; private set; }
        /// <summary>
        /// This is filled by SetUserBasedLicense or ValidateUserBasedLicenseForDialog, and may stay
        /// null.
        /// </summary>
        public string[] FeatureList { get; set; }

        public bool IsQLMLicenseActivated { get; set; }

        /// <summary>
        /// Once this is true, Validate returns immediately, so it must be reset to false to force a
        /// fresh check. CheckTrial sets it on both of its branches, and so do the legacy and Flex
        /// activation paths.
        /// </summary>
        public bool IsValidationCompleted { get; set; }

        public int LicenseDaysRemaining(string user,LicenseUtility.SmartOfficeProducts product)
        {
            return LicenseUtility.LicenseDayRemaining(user,product);
        }

        /// <summary>
        /// Runs the whole machine-wide check synchronously under lockObject. Concurrent callers on
        /// the same object wait, and once the first call has finished they return at once because
        /// of IsValidationCompleted. Errors are only traced, so callers read the outcome from the
        /// flags afterwards.
        /// </summary>
        public void Validate(LicenseUtility.SmartOfficeProducts smartOfficeProduct, int major, int minor)
        {
            
            lock (lockObject)
            {
                Trace.WriteLine("License Thread started.");
                try
                {
                    if (IsValidationCompleted)
                        return;
                    ValidationProcess(smartOfficeProduct, major, minor);
                }
                catch (Exception e)
                {
                    Trace.TraceError(e.Message);
                }
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Trace.WriteLine("License Thread completed.");
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The handler expects a ValidationContext as the worker argument; anything else,
                // including null, makes it return without validating. Unlike Validate, it takes no
                // lock and does not check IsValidationCompleted.
                ValidationContext validationContext = e.Argument as ValidationContext;
                if (validationContext == null)
                    return;
                LicenseUtility.SmartOfficeProducts smartOfficeProduct = validationContext.SmartOfficeProduct;
                int major = validationContext.Major;
                int minor = validationContext.Minor;
                ValidationProcess(smartOfficeProduct, major, minor);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }


        /// <summary>
        /// Tries the activation sources in a fixed order and stops at the first legacy match. When
        /// no legacy definition matches, the Flex check runs, and the trial check follows whether
        /// or not Flex succeeded.
        /// </summary>
        private void ValidationProcess(LicenseUtility.SmartOfficeProducts smartOfficeProduct, int major, int minor)
        {
            try
            {
                Trace.WriteLine("LicenseWorkOnStartUp()");
                // Every product definition carries the motherboard serial as HostId. Without a
                // serial, the legacy and Flex checks are skipped entirely and only the trial state
                // is evaluated.
                if (Utility.IsMotherBoardSerialNonEmpty)
                {
                    // GetProduct may return null for a product outside its switch or when the
                    // server URL does not form a valid Uri, and that value is passed on to
                    // IsTryLegacy as it is.
                    SmartOfficeProductDefination productDef = GetProduct(smartOfficeProduct, major);

                    //Supported SmartOffice Versions Activated by QLM
                    List<SmartOfficeProductDefination> prodVersionList = GetSupportedProducts(smartOfficeProduct, major);

                    //SmartOffice 4 TFS Activated by QLM (If above both are not activated)
                    var prod4TFSDef = GetSmartOfficeProduct(smartOfficeProduct, 0); //0 will return version 1

                    //Check if Legacy license is activated
                    bool isQLM = false;
                    // The list runs from the requested major version down to 1, so the newest
                    // matching definition wins. For example, major 3 checks versions 3, 2 and 1
                    // and stops at the first true.
                    foreach (var prod in prodVersionList)
                    {
                        isQLM = LicenseUtility.IsTryLegacy(prod);
                        if (isQLM)
                            break;
                    }

                    // This is reached only when no list entry matched, which includes the empty
                    // list produced for a major version of 0 or below.
                    if (!isQLM)
                        isQLM = LicenseUtility.IsTryLegacy(productDef);
                    // This is the last legacy option: the combined machine-based definition,
                    // requested with version 0 so that GetSmartOfficeProduct builds major version
                    // 1.
                    if (!isQLM)
                        isQLM = LicenseUtility.IsTryLegacy(prod4TFSDef);

                    // The return below skips both the Flex check and CheckTrial, so the trial
                    // flags keep whatever values they held before.
                    if (isQLM)
                    {
                        ProductActivated = true;
                        IsLegacyLicenseActivated = true;
                        IsQLMLicenseActivated = true;
                        IsValidationCompleted = true;
                        Trace.WriteLine("SmartOfficeActivated: " + SmartOfficeActivated.ToString());
                        Trace.WriteLine("SmartOfficeActivated by QLM");
                        return;
                    }

                    //Flexera: Check License is activated
                    string[] tempVar;

                    // IsFlexFeatureExists receives both variables by reference and may replace
                    // them; neither is read afterwards in this method.
                    tempVar = new string[] { }; bool isOutofDate = false;
                    if (LicenseUtility.IsFlexFeatureExists(smartOfficeProduct, ref isOutofDate, ref tempVar, /*version*/null))
                    {
                        // Unlike the legacy path, this sets SmartOfficeActivated rather than
                        // ProductActivated and does not return, so CheckTrial still runs
                        // afterwards.
                        SmartOfficeActivated = true;
                        IsLegacyLicenseActivated = true;
                        IsValidationCompleted = true;
                        Trace.WriteLine("SmartOfficeActivated by Flexera Machine-based");
                        Trace.WriteLine("SmartOfficeActivated: " + SmartOfficeActivated.ToString());
                    }
                }


                // This runs after a Flex activation too, and it is the only check when the
                // motherboard serial is empty.
                CheckTrial();
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            catch
            {
                // The untyped catch handles thrown objects that are not Exception instances. A new
                // Exception is created only so its message can be traced.
                Exception e = new Exception("unknown exception");
                Trace.TraceError(e.Message);
            }
            finally
            {
                Trace.WriteLine("Validate finally block");
            }
        }

        /// <summary>
        /// Both branches mark validation complete, so a trial check alone makes later Validate
        /// calls return early. When the trial has expired, IsTrialLicenseAlreadyActivated is left
        /// untouched and the closing trace is not written.
        /// </summary>
        public void CheckTrial()
        {
            bool IsTrialExpired = LicenseUtility.IsTrialExpired();
            Trace.WriteLine("TrailPeriodExpired: " + IsTrialExpired.ToString());
            if (IsTrialExpired)
            {
                TrialPeriodExpired = true;
                IsValidationCompleted = true;
                return;
            }
            else
            {
                // This is asked only while the trial is still running, and tells callers whether a
                // trial licence is already in place.
                IsTrialLicenseAlreadyActivated = LicenseUtility.CheckLicenseEnableTrial();
                IsValidationCompleted = true;
                Trace.WriteLine("TrialLicenseAlreadyActivated: " + IsTrialLicenseAlreadyActivated.ToString());
            }
            Trace.WriteLine("LicenseWorkOnStartUp()");
        }

        /// <summary>
        /// Decides whether a given user may use the product, in this order: a machine-wide
        /// activation on this object, an existing user licence, an active trial, then online
        /// activation if showActivationForm allows it. A successful user licence is registered in
        /// the shared dictionary and synced in the background before true is returned.
        /// </summary>
        public bool ValidateUserBasedLicense(string user, LicenseUtility.SmartOfficeProducts product, bool showActivationForm = true)
        {
            // A machine-wide activation from ValidationProcess covers every user, so no user
            // lookup is done and no dictionary entry is made.
            if (ProductActivated || SmartOfficeActivated)
            {
                return true;
            }
            // The trimmed name serves as both the lookup value and the dictionary key, so
            // GetUserInstance, which trims with the same call, finds this entry.
            string userName = LicenseUtility.ExtractUserName(user);
            string[] featureList = null;
            if (LicenseUtility.IsUserLicenseExist(userName, product, ref featureList))
            {
                SetUserBasedLicense(userName, product, featureList);
                LicenseSyncProcess(product, userName);
                return true;
            }
            // With an unexpired trial, the result equals showActivationForm, so a caller that
            // suppresses the form gets false even during a trial. With an expired trial, the code
            // falls through to online activation when the form is allowed.
            if (LicenseUtility.IsTrialAlreadyActivated())
            {
                if (!LicenseUtility.IsTrialExpired())
                {
                    IsTrialLicenseAlreadyActivated = true;
                    return showActivationForm;
                }
                if (showActivationForm)
                {
                    string[] activatedFeatureList = new string[] { };
                    // Online activation fills activatedFeatureList by reference. On failure
                    // nothing is registered and the method ends with false.
                    if(LicenseUtility.ActivateSmartOfficeLicenseOnline(product, ref activatedFeatureList, userName))
                    {
                        SetUserBasedLicense(userName, product, activatedFeatureList);
                        LicenseSyncProcess(product, userName);
                        return true;
                    }
                }
            }
            else if (showActivationForm)
            {
                // When no trial has been recorded, the same online activation is offered, again
                // only when showActivationForm is true.
                string[] activatedFeatureList = new string[] { };
                if (LicenseUtility.ActivateSmartOfficeLicenseOnline(product, ref activatedFeatureList, userName))
                {
                    SetUserBasedLicense(userName, product, activatedFeatureList);
                    LicenseSyncProcess(product, userName);
                    return true;
                }
            }
            // This is reached when the user has no licence and either no online activation was
            // attempted or it failed.
            return false;
        }

        /// <summary>
        /// The sync runs as a started task and the caller returns without waiting for it. The try
        /// covers only creating and starting the task, so an exception inside the sync stays on the
        /// task and is not traced here.
        /// </summary>
        private static void LicenseSyncProcess(LicenseUtility.SmartOfficeProducts product, string userName)
        {
            try
            {
                Task task = new Task(
                 () =>
                 {
                     // Locking on the shared default instance makes syncs for different users run
                     // one after another. Reading Instance here also creates the default object if
                     // none exists yet.
                     lock (Instance)
                     {
                         string featureIdentifier = LicenseUtility.GetFlexFeatureIdentifier(product);
                         LicenseUtility.SyncLicense(userName, featureIdentifier, showMessage: false);
                     }
                 });
                task.Start();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            catch
            {
            }
        }


        public static string ExtractUserName(string userName)
        {
            try
            {
                if (userName.Contains('\\'))
                {
                    var endIndex = userName.IndexOf('\\');
                    return userName.Substring(endIndex + 1);
                }
                if (userName.Contains('@'))
                {
                    var endIndex = userName.IndexOf('@');
                    return userName.Substring(0, endIndex);
                }
            }
            catch
            { }
            return userName;
        }

        private List<SmartOfficeProductDefination> GetSupportedProducts(LicenseUtility.SmartOfficeProducts smartOfficeProduct, int MajorVersion)
        {
            Trace.WriteLine("GetSupportedProducts");
            List<SmartOfficeProductDefination> prodVersionList = new List<SmartOfficeProductDefination>();
            // This builds one definition per major version, counting down to 1: 3 yields versions
            // 3, 2 and 1, while 0 or a negative value yields an empty list.
            for (int version = MajorVersion; version > 0; version--)
            {
                prodVersionList.Add(GetProduct(smartOfficeProduct, version));
            }

            Trace.WriteLine("GetSupportedProducts");
            return prodVersionList;
        }

        /// <summary>
        /// Builds a fixed definition with version 1.0 and a trial key, pointing at LicenseFilePath.
        /// Unlike GetProduct, it sets no HostId. Any failure, such as LicenseUtility.ServerUrl not
        /// forming a valid absolute Uri, yields null.
        /// </summary>
        public SmartOfficeProductDefination GetTrialProduct()
        {
            Trace.WriteLine("GetTrialProduct");

            try
            {
                var productServerUrl = LicenseUtility.ServerUrl;
                var productGuid = "<SMARTWORD_PRODUCT_GUID>";
                var productCryptoPublicKey = "<QLM_PUBLIC_KEY>";
                var productCryptoEncryptionKey = "<SMARTWORD_ENCRYPTION_KEY>";
                var productId = 4;
                var productTrialKey = "<SMARTWORD_TRIAL_KEY>";

                Trace.WriteLine("SmartOfficeProductDefination Creation Start");
                var localInstance = new SmartOfficeProductDefination(true);
                {
                    localInstance.Name = "SmartWord4DevOps";
                    localInstance.MajorVersion = 1;
                    localInstance.MinorVersion = 0;
                    localInstance.Guid = productGuid;
                    localInstance.PublicKey = productCryptoPublicKey;
                    localInstance.EncryptionKey = productCryptoEncryptionKey;
                    localInstance.Id = productId;
                    localInstance.TrialKey = productTrialKey;
                    localInstance.ProductServerUri = new Uri(productServerUrl);
                    localInstance.LicenseFilePath = LicenseFilePath;
                    Trace.WriteLine("SmartOfficeProductDefination Creation End");
                }

                Trace.WriteLine("GetTrialProduct");
                return localInstance;
            }
            catch
            {
                Exception e = new Exception("unknown exception");
                Trace.TraceError(e.Message);
                return null;
            }
            finally
            {
                Trace.WriteLine("GetTrialProduct finally block");
            }
        }

        /// <summary>
        /// Maps each of the four product enum values in the switch to its own keys and product id.
        /// The name is the enum name, the major version is passed through unchanged, and the minor
        /// version is always 0. Any other enum value falls out of the switch and returns null, as
        /// does any exception thrown while building.
        /// </summary>
        public SmartOfficeProductDefination GetProduct(LicenseUtility.SmartOfficeProducts product, int majorVersion = 0)
        {
            Trace.WriteLine("GetProduct");

            try
            {
                var productServerUrl = LicenseUtility.ServerUrl;
                var prodMajorVersion = majorVersion;

                switch (product)
                {
                    case LicenseUtility.SmartOfficeProducts.SmartWord4TFS:
                        {
                            var productGuid = "<SMARTWORD_PRODUCT_GUID>";
                            var productCryptoPublicKey = "<QLM_PUBLIC_KEY>";
                            var productCryptoEncryptionKey = "<SMARTWORD_ENCRYPTION_KEY>";
                            var productId = 4;
                            // Definitions built here carry an empty trial key; only
                            // GetTrialProduct supplies one.
                            var productTrialKey = String.Empty;

                            Trace.WriteLine("SmartOfficeProductDefination Start");
                            // The object initializer runs after the constructor, and it reads the
                            // motherboard serial again on every call. If new Uri throws, the catch
                            // below returns null.
                            var localInstance = new SmartOfficeProductDefination(true)
                            {
                                Name = product.ToString(),
                                MajorVersion = prodMajorVersion,
                                MinorVersion = 0,
                                Guid = productGuid,
                                PublicKey = productCryptoPublicKey,
                                EncryptionKey = productCryptoEncryptionKey,
                                Id = productId,
                                TrialKey = productTrialKey,
                                ProductServerUri = new Uri(productServerUrl),
                                LicenseFilePath = LicenseFilePath,
                                //Windows driver [motherboard serial no] information will be provided at license request time
                                HostId = Utility.GetMotherBoardSerial()
                            };
                            Trace.WriteLine("SmartOfficeProductDefination End");
                            Trace.WriteLine("GetProduct");
                            return localInstance;
                        }

                    case LicenseUtility.SmartOfficeProducts.SmartExcel4TFS:
                        {
                            var productGuid = "<SMARTEXCEL_PRODUCT_GUID>";
                            var productCryptoPublicKey = "<QLM_PUBLIC_KEY>";
                            var productCryptoEncryptionKey = "<SMARTEXCEL_ENCRYPTION_KEY>";
                            var productId = 10;
                            var productTrialKey = String.Empty;

                            var localInstance = new SmartOfficeProductDefination(true)
                            {
                                Name = product.ToString(),
                                MajorVersion = prodMajorVersion,
                                MinorVersion = 0,
                                Guid = productGuid,
                                PublicKey = productCryptoPublicKey,
                                EncryptionKey = productCryptoEncryptionKey,
                                Id = productId,
                                TrialKey = productTrialKey,
                                ProductServerUri = new Uri(productServerUrl),
                                LicenseFilePath = LicenseFilePath,
                                //Windows driver [motherboard serial no] information will be provided at license request time
                                HostId = Utility.GetMotherBoardSerial()
                            };

                            return localInstance;
                        }

                    case LicenseUtility.SmartOfficeProducts.SmartViso4TFS:
                        {
                            var productGuid = "<SMARTVISIO_PRODUCT_GUID>";
                            var productCryptoPublicKey = "<QLM_PUBLIC_KEY>";
                            var productCryptoEncryptionKey = "<SMARTVISIO_ENCRYPTION_KEY>";
                            var productId = 3;
                            var productTrialKey = String.Empty;

                            var localInstance = new SmartOfficeProductDefination(true)
                            {
                                Name = product.ToString(),
                                MajorVersion = prodMajorVersion,
                                MinorVersion = 0,
                                Guid = productGuid,
                                PublicKey = productCryptoPublicKey,
                                EncryptionKey = productCryptoEncryptionKey,
                                Id = productId,
                                TrialKey = productTrialKey,
                                ProductServerUri = new Uri(productServerUrl),
                                LicenseFilePath = LicenseFilePath,
                                //Windows driver [motherboard serial no] information will be provided at license request time
                                HostId = Utility.GetMotherBoardSerial()
                            };

                            return localInstance;
                        }

                    case LicenseUtility.SmartOfficeProducts.SmartOutlook4TFS:
                        {
                            var productGuid = "<SMARTOUTLOOK_PRODUCT_GUID>";
                            var productCryptoPublicKey = "<QLM_PUBLIC_KEY>";
                            var productCryptoEncryptionKey = "<SMARTOUTLOOK_ENCRYPTION_KEY>";
                            var productId = 9;
                            var productTrialKey = String.Empty;

                            var localInstance = new SmartOfficeProductDefination(true)
                            {
                                Name = product.ToString(),
                                MajorVersion = prodMajorVersion,
                                MinorVersion = 0,
                                Guid = productGuid,
                                PublicKey = productCryptoPublicKey,
                                EncryptionKey = productCryptoEncryptionKey,
                                Id = productId,
                                TrialKey = productTrialKey,
                                ProductServerUri = new Uri(productServerUrl),
                                LicenseFilePath = LicenseFilePath,
                                //Windows driver [motherboard serial no] information will be provided at license request time
                                HostId = Utility.GetMotherBoardSerial()
                            };
                            return localInstance;
                        }
                }
            }
            catch
            {
                Exception e = new Exception("unknown exception");
                Trace.TraceError(e.Message);
                return null;
            }
            // This is reached for enum values without a case.
            return null;
        }

        /// <summary>
        /// Builds the machine-based combined definition, with IsMachineBased set. Each call also
        /// runs CreateSmartOfficeLicenseRegistry with the fixed name, so the method has a side
        /// effect beyond returning the definition. It has no catch, so an invalid server URL throws
        /// to the caller instead of yielding null as in GetProduct.
        /// </summary>
        public SmartOfficeProductDefination GetSmartOfficeProduct(LicenseUtility.SmartOfficeProducts product, int version = 0)
        {
            var productServerUrl = LicenseUtility.ServerUrl;
            var productGuid = "<SMARTOFFICE_PRODUCT_GUID>";
            var productCryptoPublicKey = "<QLM_PUBLIC_KEY>";
            var productCryptoEncryptionKey = "<SMARTOFFICE_ENCRYPTION_KEY>";
            var productId = 12;
            var productTrialKey = String.Empty;

            // Version 0 maps to major version 1 and any other value is used as given: 0 gives 1, 2
            // gives 2.
            var prodMajorVersion = (version == 0) ? 1 : version;

            var localInstance = new SmartOfficeProductDefination(true)
            {
                Name = "SmartOffice4TFS",
                MajorVersion = prodMajorVersion,
                MinorVersion = 0,
                Guid = productGuid,
                PublicKey = productCryptoPublicKey,
                EncryptionKey = productCryptoEncryptionKey,
                Id = productId,
                TrialKey = productTrialKey,
                ProductServerUri = new Uri(productServerUrl),
                LicenseFilePath = LicenseFilePath,
                //Windows driver [motherboard serial no] information will be provided at license request time
                HostId = Utility.GetMotherBoardSerial(),
                IsMachineBased = true
            };
            
            LicenseUtility.CreateSmartOfficeLicenseRegistry(localInstance.Name);

            return localInstance;
        }

        /// <summary>
        /// Returns the user's own entry, or else the default entry. When neither exists, it creates
        /// a non-default object and stores it in DefaultInstance without adding it to the
        /// dictionary, and the method still returns null. Names are matched exactly as passed, with
        /// no trimming.
        /// </summary>
        public static LiscenceManager GetUserBasedInstance(string userName)
        {
            try
            {
                if (!String.IsNullOrEmpty(userName))
                {
                    if (_licenseCollection.ContainsKey(userName))
                    {
                        return _licenseCollection[userName];
                    }
                    else if (_licenseCollection.ContainsKey(DefaultLicenseInstance))
                    {
                        return _licenseCollection[DefaultLicenseInstance];
                    }
                    else
                    {
                        DefaultInstance = new LiscenceManager(false);
                    }
                }
                else
                {
                    if (_licenseCollection.ContainsKey(DefaultLicenseInstance))
                    {
                        return _licenseCollection[DefaultLicenseInstance];
                    }
                    else
                    {
                        DefaultInstance = new LiscenceManager(false);
                    }
                }
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// A user is registered as activated only once. An existing key keeps its original product
        /// and feature list, and the user file is not written again. A null name makes ContainsKey
        /// throw, which the empty catch absorbs.
        /// </summary>
        public static void SetUserBasedLicense(string userName, LicenseUtility.SmartOfficeProducts product, string[] featurelist = null)
        {
            try
            {
                if (!_licenseCollection.ContainsKey(userName))
                {
                    LiscenceManager lObj = new LiscenceManager(false);
                    lObj.ProductActivated = true;
                    lObj.Feature = product;
                    lObj.FeatureList = featurelist;
                    _licenseCollection.Add(userName, lObj);
                    // The dictionary entry is added before this call, so when the file has to be
                    // created it already lists this user.
                    AddUserInLicenseFile(userName, product);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The file is &lt;product&gt;.txt in the folder returned by Path.GetTempPath, for example
        /// SmartWord4TFS.txt. If it does not exist, CreateFloatingLicenseUserFile writes every user
        /// in the dictionary; if it does, only this one name is appended.
        /// </summary>
        private static void AddUserInLicenseFile(string userName, LicenseUtility.SmartOfficeProducts product)
        {
            try
            {
                if (String.IsNullOrEmpty(userName) || String.IsNullOrWhiteSpace(userName))
                    return;
                var tempPath = Path.GetTempPath();
                var productFile = String.Format("{0}.txt", product);
                string userFilePath = Path.Combine(tempPath, productFile);
                if (!File.Exists(userFilePath))
                {
                    CreateFloatingLicenseUserFile(product);
                }
                else
                {
                    // The true argument opens the file in append mode, so names written earlier
                    // stay in the file.
                    StreamWriter sw = new StreamWriter(userFilePath, true);
                    sw.WriteLine(userName);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// This check only looks the licence up; it neither activates nor registers the user, and
        /// it uses the name exactly as passed. FeatureList is replaced only by a non-empty result,
        /// so an earlier list survives a null or empty one.
        /// </summary>
        public bool ValidateUserBasedLicenseForDialog(string userName, LicenseUtility.SmartOfficeProducts product)
        {
            if (String.IsNullOrEmpty(userName) || String.IsNullOrWhiteSpace(userName))
                return false;
            string[] featureList = null;
            bool isValid =  LicenseUtility.IsUserLicenseExist(userName, product, ref featureList);
            if (featureList != null && featureList.Count() > 0)
            {
                FeatureList = featureList;
            }
            return isValid;
        }

        #region floating license checkout methods

        /// <summary>
        /// Releases one user's floating licence for a feature. It returns true only when a result
        /// comes back with Success; a null result, another status or an exception gives false.
        /// </summary>
        public static bool UnRegisteredFloatingLicense(string userName, string featureName)
        {
            try
            {
                OperationResult result =  LicenseUtility.UnRegisteredFloatingLicense(userName, featureName);
                if (result != null)
                {
                    if (result.OperationStatus == OperationStatusTypes.Success)
                    {
                        Trace.WriteLine(String.Format("Floating License user:{0} checkout status:{1}", userName, "true"));
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Releases the floating licence of every registered user whose Feature equals product, one
        /// call per user, skipping the default entry. UnRegisteredFloatingLicense catches its own
        /// errors, so only an exception from GetFlexFeatureIdentifier ends the loop early.
        /// </summary>
        public static void CheckOutAllFloatingLicenses(LicenseUtility.SmartOfficeProducts product)
        {
            try
            {
                if (_licenseCollection.Count <= 0)
                    return;
                // Where is lazy, so the filter is evaluated twice against the live dictionary,
                // once by Any and once by the foreach.
                var filterUsers = _licenseCollection.Where(user => user.Value.Feature == product);
                if (filterUsers.Any())
                {
                    foreach (var user in filterUsers)
                    {
                        string eacUserName = user.Key;
                        if (eacUserName.ToLower() == DefaultLicenseInstance.ToLower())
                        {
                            continue;
                        }
                        string featureName = LicenseUtility.GetFlexFeatureIdentifier(user.Value.Feature);
                        bool status = UnRegisteredFloatingLicense(eacUserName, featureName);
                        Trace.WriteLine(String.Format("Floating License user:{0} checkout status:{1}", eacUserName, status));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        public static void InvokeCheckOutAllFloatingLicenses(LicenseUtility.SmartOfficeProducts product, string productCode)
        {
            try
            {
                // An empty dictionary makes this return an empty path, which File.Exists reports
                // as missing, so no process is launched.
                string userFilePath = CreateFloatingLicenseUserFile(product);
                if (!File.Exists(userFilePath))
                    return;
                StartFloatingLicenseCheckoutProcess(userFilePath, productCode);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Writes every dictionary key except the default one, one name per line, to
        /// &lt;product&gt;.txt in the temp folder, and returns that path. All users are written,
        /// not only those whose Feature equals product. An existing file is appended to, so
        /// repeated calls can list a user more than once. With an empty dictionary the file is not
        /// touched and an empty string is returned; errors also return an empty string.
        /// </summary>
        public static string CreateFloatingLicenseUserFile(LicenseUtility.SmartOfficeProducts product)
        {
            try
            {
                var tempPath = Path.GetTempPath();
                var productFile = String.Format("{0}.txt", product);
                string userFilePath = Path.Combine(tempPath, productFile);
                if (_licenseCollection.Count <= 0)
                    return String.Empty;
                if (File.Exists(userFilePath))
                {
                    TextWriter tw = new StreamWriter(userFilePath,true);
                    foreach (KeyValuePair<string, LiscenceManager> item in _licenseCollection)
                    {
                        string eacUserName = item.Key;
                        if (eacUserName.ToLower() == DefaultLicenseInstance.ToLower())
                        {
                            continue;
                        }
                        tw.WriteLine(eacUserName);
                    }
                    tw.Close();
                }
                else
                {
                    using (FileStream flstream = File.Create(userFilePath))
                    {
                        // Closing the writer also closes flstream, before the using block disposes
                        // it.
                        StreamWriter sw = new StreamWriter(flstream);
                        foreach (KeyValuePair<string, LiscenceManager> item in _licenseCollection)
                        {
                            string eacUserName = item.Key;
                            if (eacUserName.ToLower() == DefaultLicenseInstance.ToLower())
                            {
                                continue;
                            }
                            sw.WriteLine(eacUserName);
                        }
                        sw.Close();
                    }
                }
                return userFilePath;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return String.Empty;
        }

        public static void DeleteFloatingLicenseUserFile(string filePath)
        {
            try
            {
                // A missing file is ignored, and delete errors such as a locked file are traced
                // rather than thrown.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Launches License.exe from the application directory, passing the product and the user
        /// file. For example, productName SmartWord and path C:\Temp\SmartWord4TFS.txt give
        /// /p:"SmartWord" /checkout /uf:"C:\Temp\SmartWord4TFS.txt". Double quotes are removed from
        /// both values so that each stays inside its own quoted argument, and null becomes an empty
        /// value. The call returns as soon as the process starts, without waiting for it.
        /// </summary>
        public static void StartFloatingLicenseCheckoutProcess(string filePath, string productName)
        {
            try
            {
                string licenseFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "License.exe");
                // Without the helper executable, the method returns silently.
                if (!File.Exists(licenseFilePath))
                    return;
                string parameter = String.Format("/p:\"{0}\" /checkout /uf:\"{1}\"",
                    (productName ?? String.Empty).Replace("\"", String.Empty),
                    (filePath ?? String.Empty).Replace("\"", String.Empty));

                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = licenseFilePath,
                    Arguments = parameter,
                    UseShellExecute = false
                };
                Process process = new Process
                {
                    StartInfo = processInfo
                };
                process.Exited += process_Exited;
                process.Start();
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
        }

        static void process_Exited(object sender, EventArgs e)
        {
            
        }

        #endregion

        public static string GetLicenseType(string user, LicenseUtility.SmartOfficeProducts product)
        {
            return LicenseUtility.LicenseType(user, product);
        }

        /// <summary>
        /// Checks the user's registration against the Flex feature identifier of product. On
        /// Success, the result's Tag is handed back through licenseType and true is returned; any
        /// other status leaves licenseType unchanged. A null result throws when its status is read
        /// and ends in the catch with false.
        /// </summary>
        public bool IsUserRegistered(string user, LicenseUtility.SmartOfficeProducts product, ref object licenseType)
        {
            try
            {
                string featureName = LicenseUtility.GetFlexFeatureIdentifier(product);
                OperationResult result = LicenseUtility.IsUserRegistered(user, featureName);
                if (result.OperationStatus == OperationStatusTypes.Success)
                {
                    licenseType = result.Tag;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Looks up a user after the same LicenseUtility.ExtractUserName trimming that
        /// ValidateUserBasedLicense applies when registering. Unlike GetUserBasedInstance, it never
        /// falls back to the default entry, and it returns null for blank names and unknown users.
        /// </summary>
        public static LiscenceManager GetUserInstance(string userName)
        {
            try
            {
                if (String.IsNullOrEmpty(userName) || String.IsNullOrWhiteSpace(userName))
                    return null;
                string checkUsername = LicenseUtility.ExtractUserName(userName);
                // LicenseCollection has a public setter, so it can be null; that is checked before
                // the lookup.
                if (LicenseCollection != null && LicenseCollection.Count > 0)
                {
                    if (LicenseCollection.ContainsKey(checkUsername))
                    {
                        return LicenseCollection[checkUsername];
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
            }
            return null;
        }
    }

    /// <summary>
    /// Bundles the product and version numbers into one object so that they can travel as the
    /// single argument that worker_DoWork reads from DoWorkEventArgs.
    /// </summary>
    public class ValidationContext
    {
        private LicenseUtility.SmartOfficeProducts _smartOfficeProduct;
        private int _major;
        private int _minor;

        public ValidationContext(LicenseUtility.SmartOfficeProducts smartOfficeProduct, int major, int minor)
        {
            SmartOfficeProduct = smartOfficeProduct;
            Major = major;
            Minor = minor;
        }
        public int Major { get { return _major; } set { _major = value; } }
        public int Minor { get { return _minor; } set { _minor = value; } }

        public LicenseUtility.SmartOfficeProducts SmartOfficeProduct { get { return _smartOfficeProduct; } set { _smartOfficeProduct = value; } }
    }
}
