/*
 * Reads command-line switches, then does one of two things for each user listed in a users file.
 * With /checkout it passes the user to the floating-license check-out call; otherwise it activates
 * a /k: product key for the user. LicensingManager holds a LicensingArguments object that parses
 * the switches lazily, the first time a getter finds its backing field empty, and RunAutoLicensing
 * picks its path from those parsed values. The checkout path deletes the users file afterwards.
 * Progress and errors go through Trace to a log file in the temp folder, which is truncated on
 * every run.
 */
using LMLib;
using LMLib.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace JaltaNix.License
{
    /// <summary>
    /// Class for Handling licensing of the TFS product jaltanix4tfs
    /// </summary>
    internal class LicensingManager
    {
        /// <summary>
        /// Stays null if construction failed; every later use happens inside RunAutoLicensing's try
        /// block or IsUat's, so the resulting exception is logged or becomes false.
        /// </summary>
        private LicensingArguments licensingArguments;

        /// <summary>
        /// Instantiates a new instance of <see cref="LicensingManager"/>
        /// </summary>
        /// <param name="arguments">Collection of arguments passed to the application</param>
        public LicensingManager(string[] arguments)
        {
            try
            {
                // A null array makes ToList throw here; the error is logged and the field stays
                // null.
                licensingArguments = new LicensingArguments(arguments.ToList());
            }
            catch (Exception ex)
            {
                // This error is written before AttachTraceListener runs, so it does not reach the
                // log file.
                Logger.LogError(ex);
            }
        }
      
        /// <summary>
        /// Method to start the whole licensing process according to parameters
        /// </summary>
        public void RunAutoLicensing()
        {

            try
            {

                  
                // Attached first so every later Trace line and logged error in this run lands in
                // the freshly truncated log file.
                AttachTraceListener();
                Trace.WriteLine("RunAutoLicensing start");
                Trace.WriteLine("CommandLineArguments count: " + licensingArguments.CommandLineArguments.Count());

                // Reading IsCheckOutProcess triggers the first argument parse through IsCheckout,
                // which is why Product can be read below without a parsing getter of its own.
                if (IsCheckOutProcess)
                {
                    // Null means no users path was parsed, or the file was empty or unreadable;
                    // the checkout path then stops without deleting anything.
                    List<string> usersList = licensingArguments.GetUsersList();
                    if (usersList == null)
                    {
                        return;
                    }

                    // Validating product for all users from Checkout file.
                    foreach (string user in usersList)
                    {
                        // Names are lowercased before use; lines are otherwise passed as read, so
                        // blank or space-padded lines go through too.
                        string intUser = user.ToLower();
                        // Product is derived from the "/p:" code, and an unknown code yields
                        // SmartOffice4TFS, so the feature can be computed even without "/p:".
                        string feature = LicenseUtility.GetFlexFeatureIdentifier(licensingArguments.Product);     
                        // Only a true result is traced; a false result is silent and the loop
                        // moves on to the next user.
                        if (LiscenceManager.UnRegisteredFloatingLicense(intUser, feature))
                        {
                            Trace.WriteLine(string.Format("Floating License user:{0} checkout status:{1}", intUser, "true"));
                        }
                    }

                    // The users file is removed only after every user in it has been processed, so
                    // an exception in the loop leaves the file in place.
                    if (licensingArguments.UsersFilePath != null)
                    {
                        DeleteFloatingLicenseUserFile(licensingArguments.UsersFilePath);
                    }

                    return;
                }


                // Version is traced with the invariant culture so the number reads the same on any
                // machine locale.
                Trace.WriteLine(string.Format("Product Name: {0},Product Key: {1}, Product Version: {2}", licensingArguments.ProductName, licensingArguments.ProductKey, licensingArguments.Version.ToString(CultureInfo.InvariantCulture)));
                List<string> usersList_ = licensingArguments.GetUsersList();

                // A missing or empty users file ends the activation path before any user is looked
                // up.
                if (usersList_ == null)
                {
                    Trace.WriteLine("usersList: null");
                    return;
                }
                else
                {
                    Trace.WriteLine("usersList: " + usersList_.Count);
                }

                foreach (string user in usersList_)
                {
                    string intUser = user.ToLower();

                    Trace.WriteLine("user name: " + intUser);
                    // The product here is built from the user name and the /uat flag only; the
                    // name and version parsed from /p: and /v do not take part.
                    var smartProduct = LicenseUtility.GetSmartOfficeProduct(0, intUser, null, null, IsUat);
                    // Without a /k: key the loop still builds a product for each user but
                    // activates nothing; each read of an empty ProductKey reparses the arguments.
                    if (!string.IsNullOrEmpty(licensingArguments.ProductKey))
                        LicenseUtility.GetLicenseInvoker(smartProduct).OfficeProductValidationActivateKey(licensingArguments.ProductKey, intUser, default(SmartOfficeLicenseType), true, null, false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
            finally
            {
                Trace.WriteLine("RunAutoLicensing end");
            }
        }

        /// <summary>
        /// Gets the bool determining whether the process is a checkout process.
        /// </summary>
        public bool IsCheckOutProcess
        {
            get
            {
                // True only when at least one argument was given and one of them starts with
                // /checkout.
                return licensingArguments.CommandLineArguments != null && licensingArguments != null && licensingArguments.CommandLineArguments.Count > 0 && licensingArguments.IsCheckout;
            }
        }


        /// <summary>
        /// Determines whethere "/uat" is specified as an argument
        /// </summary>
        public bool IsUat
        {
            get
            {
                try
                {
                    // Any exception while reading, such as when the arguments holder was never
                    // created, is swallowed and the property reports false.
                    if (licensingArguments.CommandLineArguments != null && licensingArguments != null && licensingArguments.CommandLineArguments.Count > 0)
                    {
                        return licensingArguments.IsUat;
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Attaches a simple trace listener
        /// </summary>
        private static void AttachTraceListener()
        {
            // Failure to open the log file is ignored, so licensing still runs without a log.
            try
            {
                // A fixed file name in the user's temp folder, so each run overwrites the previous
                // run's log.
                var filePath = Path.GetTempPath() + "JaltaNix.License.log.txt";
                // An existing file is opened with Truncate so old content is dropped; otherwise
                // OpenOrCreate makes a new file.
                var traceListener = new TextWriterTraceListener(File.Exists(filePath) ? new FileStream(filePath, FileMode.Truncate) : new FileStream(filePath, FileMode.OpenOrCreate));
                Trace.Listeners.Add(traceListener);
                // AutoFlush writes each Trace line at once, so the log is complete even if the
                // process ends without closing the listener.
                Trace.AutoFlush = true;
            }
            catch
            {
            }
        }



        /// <summary>
        /// Gets the list of supported products
        /// </summary>
        /// <returns></returns>
        private List<SmartOfficeProductDefination> GetSupportedProducts()
        {
            Trace.WriteLine("GetSupportedProducts starts");
            List<SmartOfficeProductDefination> products = new List<SmartOfficeProductDefination>();
            try
            {
                Trace.WriteLine("Major Version:" + licensingArguments.Version);
                // Walks versions downward, e.g. Version 3 yields products for versions 3, 2 and 1
                // in that order; a negative /v value leaves the list empty.
                for (int i = licensingArguments.Version; i > 0; i--)
                {
                    SmartOfficeProductDefination jaltaNixProduct = LicenseUtility.GetSmartOfficeProduct(licensingArguments.ProductName, i);
                    products.Add(jaltaNixProduct);
                }

                return products;
            }
            catch (Exception ex)
            {
                // If building a product throws, the products added so far are returned.
                Logger.LogError(ex);
            }

            Trace.WriteLine("GetSupportedProducts ends");
            return products;
        }

        /// <summary>
        /// Deletes Floating license user file
        /// </summary>
        /// <param name="filePath"></param>
        public static void DeleteFloatingLicenseUserFile(string filePath)
        {
            // Blank paths and missing files are skipped, and any failure to delete is swallowed so
            // a check-out run still ends normally.
            try
            {
                if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrEmpty(filePath))
                {
                    return;
                }

                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Class for accepting arguments
        /// </summary>
        private class LicensingArguments
        {

            /// <summary>
            /// Prefixes are compared with StartsWith against the lowercased argument, so they must
            /// be lowercase; /v and /s carry no colon, so any argument beginning with those letters
            /// matches them.
            /// </summary>
            private static class ArgumentsNames
            {
                /// <summary>
                /// Key used for Product name
                /// </summary>
                public const string ProductName = "/p:";

                /// <summary>
                /// Key used for Version of the product
                /// </summary>
                public const string Version = "/v";

                /// <summary>
                /// Key used for Product Key
                /// </summary>
                public const string Key = "/k:";

                /// <summary>
                /// Key used for showing if silent mode is enabled or not
                /// </summary>
                public const string Silent = "/s";

                /// <summary>
                /// Key used for Offline mode enabled or not
                /// </summary>
                public const string Offline = "/ol";

                /// <summary>
                /// Key used for specifying Users.xml file path
                /// </summary>
                public const string userFile = "/uf:";

                /// <summary>
                /// Key used for specifying Checkout process
                /// </summary>
                public const string checkout = "/checkout";

                /// <summary>
                /// Key used for getting users from UAT DB
                /// </summary>
                public const string Uat = "/uat";

            }

            /// <summary>
            /// Short codes accepted after /p:; any other code maps to SmartOffice4TFS.
            /// </summary>
            private static class ProductNames
            {
                public const string Sw4TFS = "sw";

                public const string Se4TFS = "se";

                public const string So4TFS = "so";

                public const string Sv4TFS = "sv";
            }

            /// <summary>
            /// The raw arguments as given; parsing reads only entries starting with '/' and leaves
            /// this list unchanged.
            /// </summary>
            internal readonly List<string> CommandLineArguments;

            /// <summary>
            /// Also acts as the parsed flag for most getters: while it is empty, reading them
            /// reparses every argument.
            /// </summary>
            private string _productKey;

            /// <summary>
            /// Returned by Product when no /p: code was parsed.
            /// </summary>
            private LMLib.Helpers.LicenseUtility.SmartOfficeProducts _product;

            private bool _isOffline;

            private bool _isSilent;

            /// <summary>
            /// Empty until /uf: yields a path; UsersFilePath and IsCheckout use it as their parsed
            /// flag.
            /// </summary>
            private string _userFilePath;

            private bool _isCheckout;

            /// <summary>
            /// The raw /p: code, lowercased, such as "sw"; Product maps it to the enum on every
            /// read.
            /// </summary>
            private string _productCode;

            private bool _isUat;

            /// <summary>
            /// Used as the product name when no /p: argument is given.
            /// </summary>
            private string _productName = "jaltanix4tfs";

            /// <summary>
            /// Default used when /v is absent; parsing also turns 0 into 1.
            /// </summary>
            private int _version = 1;

            public LicensingArguments(List<string> commandLineArguments)
            {
                if (commandLineArguments == null)
                {
                    throw new Exception("Please specify correct parameters.");
                }

                this.CommandLineArguments = commandLineArguments;
            }

            /// <summary>
            /// Gets the Product Key
            /// </summary>
            public string ProductKey
            {
                get
                {
                    // Without a /k: argument this stays empty, so every read reparses the whole
                    // list; reparsing sets the same values again.
                    if (string.IsNullOrEmpty(this._productKey))
                    {
                        this.InitilizeArguments();
                    }

                    return this._productKey;
                }
            }

            /// <summary>
            /// Gets the Product
            /// </summary>
            public LMLib.Helpers.LicenseUtility.SmartOfficeProducts Product
            {
                get
                {
                    // Product never parses by itself; it relies on an earlier getter having run
                    // InitilizeArguments to fill _productCode, e.g. "/p:se" then gives
                    // SmartExcel4TFS.
                    if (!string.IsNullOrEmpty(this._productCode))
                    {
                        return GetJaltaNixProducts(_productCode);
                    }

                    return _product;
                }
            }


            /// <summary>
            /// Gets the Product Name
            /// </summary>
            public string ProductName
            {
                get
                {
                    if (string.IsNullOrEmpty(this._productKey))
                    {
                        this.InitilizeArguments();
                    }

                    return this._productName;
                }
            }


            /// <summary>
            /// Gets the Product Code
            /// </summary>
            public string ProductCode
            {
                get
                {
                    if (string.IsNullOrEmpty(this._productKey))
                    {
                        this.InitilizeArguments();
                    }

                    return this._productCode;
                }
            }

            /// <summary>
            /// Gets the bool determining whether the process is offline or not
            /// </summary>
            public bool IsOffline
            {
                get
                {
                    if (string.IsNullOrEmpty(this._productKey))
                    {
                        this.InitilizeArguments();
                    }

                    return this._isOffline;
                }
            }

            /// <summary>
            /// Gets the bool determining whether the process is silent or not
            /// </summary>
            public bool IsSilent
            {
                get
                {
                    if (string.IsNullOrEmpty(this._productKey))
                    {
                        this.InitilizeArguments();
                    }

                    return this._isSilent;
                }
            }

            /// <summary>
            /// Gets the version of the Product
            /// </summary>
            public int Version
            {
                get
                {
                    if (string.IsNullOrEmpty(this._productKey))
                    {
                        this.InitilizeArguments();
                    }

                    return this._version;
                }
            }

            /// <summary>
            /// Gets the Users file path.
            /// </summary>
            public string UsersFilePath
            {
                get
                {
                    // Keyed on the users path rather than the product key, so once /uf: is parsed
                    // this getter stops reparsing even when no key was given.
                    if (string.IsNullOrEmpty(this._userFilePath))
                    {
                        this.InitilizeArguments();
                    }

                    return this._userFilePath;
                }
            }

            /// <summary>
            /// Gets the bool determining whether the process is a check out process or not
            /// </summary>
            public bool IsCheckout
            {
                get
                {
                    if (string.IsNullOrEmpty(this._userFilePath))
                    {
                        this.InitilizeArguments();
                    }

                    return this._isCheckout;
                }
            }

            /// <summary>
            /// Gets the bool determining Uat
            /// </summary>
            public bool IsUat
            {
                get
                {
                    if (string.IsNullOrEmpty(this._productKey))
                    {
                        this.InitilizeArguments();
                    }

                    return this._isUat;
                }
            }


            /// <summary>
            /// Sets the values of the arguments
            /// </summary>
            private void InitilizeArguments()
            {

                try
                {
                    Trace.WriteLine("InitilizeArguments starts");
                    // Only '/' entries are parsed, so bare values are skipped; a later duplicate
                    // of a value switch overwrites the earlier one.
                    var parameters = this.CommandLineArguments.ToList().Where(arg => arg.StartsWith("/"));
                    Trace.WriteLine("Parameters Count: " + parameters.Count());
                    foreach (var parameter in parameters)
                    {
                        Trace.WriteLine("Setting parameter: " + parameter);
                        var lowerCasedArgs = parameter.ToLower();
                        // Each branch tests only StartsWith, so this else-if order decides which
                        // switch wins when prefixes overlap.
                        if (lowerCasedArgs.StartsWith(ArgumentsNames.Key))
                        {
                            // The key is lowercased and cut at the second colon, e.g. "/K:AB:CD"
                            // gives "ab". A switch with no colon makes index 1 throw, which the
                            // catch below logs, and the remaining arguments in this pass are not
                            // parsed.
                            var tokens = lowerCasedArgs.Split(':');
                            this._productKey = tokens[1];
                        }
                        else if (lowerCasedArgs.StartsWith(ArgumentsNames.ProductName))
                        {
                            string product = lowerCasedArgs.Split(':')[1].ToLower();
                            // "/p:SW" gives product name "smartword4tfs" and code "sw"; an unknown
                            // code such as "xx" gives "smartoffice4tfs" while the code still holds
                            // "xx".
                            this._productName = GetByProductFullName(product).ToLower();
                            _productCode = product;
                        }
                        else if (lowerCasedArgs.StartsWith(ArgumentsNames.Offline))
                        {
                            this._isOffline = true;
                        }
                        else if (lowerCasedArgs.StartsWith(ArgumentsNames.Silent))
                        {
                            this._isSilent = true;
                        }
                        else if (lowerCasedArgs.StartsWith(ArgumentsNames.Version))
                        {
                            // "/v:3" gives 3; a non-number fails TryParse, which writes 0, and the
                            // next line turns 0 into 1.
                            Int32.TryParse(lowerCasedArgs.Split(':')[1], out this._version);

                            this._version = this._version == 0 ? 1 : this._version;
                        }
                        else if (lowerCasedArgs.StartsWith(ArgumentsNames.userFile))
                        {
                            // The prefix is removed from the case-preserved argument so the path
                            // keeps its case; this Replace is case-sensitive, so "/UF:" in
                            // capitals is left in the text.
                            var pathWithoutArgument = parameter.Replace(ArgumentsNames.userFile, String.Empty);
                            var haveQuotes = pathWithoutArgument;
                            Trace.WriteLine("PathWithoutArgument : " + pathWithoutArgument);
                            if (!File.Exists(haveQuotes))
                            {
                                var reg = @"(?:[a-zA-Z]\:|\\\\[\w\.]+\\[\w.$]+)\\(?:[\w]+\\)*\w([\w.])+$";
                                var match = Regex.Match(parameter, reg);
                                if (match.Success)
                                {
                                    var matchValue = match.Value;
                                    Trace.WriteLine("RE matchValue : " + matchValue);
                                    this._userFilePath = matchValue;
                                }
                            }
                            else
                            {
                                // An existing file is used exactly as given once the prefix is
                                // removed.
                                this._userFilePath = haveQuotes;
                            }
                        }
                        else if (lowerCasedArgs.StartsWith(ArgumentsNames.checkout))
                        {
                            this._isCheckout = true;
                        }
                        else if (lowerCasedArgs.StartsWith(ArgumentsNames.Uat))
                        {
                            this._isUat = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);
                }
                finally
                {
                    Trace.WriteLine("InitilizeArguments ends");
                }
            }

            private string GetByProductFullName(string productName)
            {
                string tempProductName = productName.ToLower();

                // Returns the enum member's name, which the caller lowercases for the product
                // name.
                if (tempProductName == ProductNames.Sw4TFS)
                {
                    return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartWord4TFS.ToString();
                }
                if (tempProductName == ProductNames.Se4TFS)
                {
                    return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartExcel4TFS.ToString();
                }
                else if (tempProductName == ProductNames.So4TFS)
                {
                    return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartOutlook4TFS.ToString();
                }
                else if (tempProductName == ProductNames.Sv4TFS)
                {
                    return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartViso4TFS.ToString();
                }

                return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartOffice4TFS.ToString();
            }

            /// <summary>
            /// Same code-to-product mapping as GetByProductFullName but returning the enum member;
            /// adding a code means updating both methods and ProductNames.
            /// </summary>
            private LMLib.Helpers.LicenseUtility.SmartOfficeProducts GetJaltaNixProducts(string productName)
            {
                string tempProductName = productName.ToLower();

                if (tempProductName == ProductNames.Sw4TFS)
                {
                    return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartWord4TFS;
                }
                if (tempProductName == ProductNames.Se4TFS)
                {
                    return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartExcel4TFS;
                }
                else if (tempProductName == ProductNames.So4TFS)
                {
                    return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartOutlook4TFS;
                }
                else if (tempProductName == ProductNames.Sv4TFS)
                {
                    return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartViso4TFS;
                }

                return LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartOffice4TFS;
            }


            /// <summary>
            /// Gets the list of users to which the license has to be set.
            /// </summary>
            /// <returns></returns>
            public List<string> GetUsersList()
            {
                try
                {
                    Trace.WriteLine("UsersFilePath: " + UsersFilePath);
                    // A missing users path gives null, not an empty list, and both callers treat
                    // null as nothing to do.
                    if (string.IsNullOrEmpty(UsersFilePath))
                    {
                        return null;
                    }

                    // Reads the whole file, one user per line; an empty file also yields null.
                    var usersArray = File.ReadAllLines(UsersFilePath);
                    return usersArray.Any() ? usersArray.ToList() : null;
                }
                catch (Exception ex)
                {
                    // Read errors are traced with the message only and reported as null, the same
                    // as a missing file.
                    Trace.WriteLine("Exception: " + ex.Message);
                }
                return null;
            }

        }

        /// <summary>
        /// Static Class for logging details.
        /// </summary>
        private static class Logger
        {
            public static void LogError(Exception exception)
            {
                // Writes a fixed block with the local time of day (no date), the message and the
                // stack trace; inner exceptions are not written.
                Trace.WriteLine(Environment.NewLine);
                Trace.WriteLine("=======================Error Occurred Start============================");
                Trace.WriteLine("Error occured at: " + DateTime.Now.ToString("h:mm:ss tt"));
                Trace.WriteLine("Exception Message: " + exception.Message);
                Trace.WriteLine("Stack Trace: " + exception.StackTrace);
                Trace.WriteLine("=======================Error Occurred End==============================");
            }
        }

    }
}
