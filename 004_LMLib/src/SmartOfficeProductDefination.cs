/*
 * Holds a ProductDefinition from the license library and exposes its fields through properties,
 * most of which read and write the wrapped object directly. Two URIs live only on this wrapper:
 * the product server URI and the floating server URL. SmartOfficeLicenseInvoker copies them to the
 * license object during DefineOfficeProduct and floating activation. IsLicenseAlreadyRegistered
 * answers the registration question by defining this product on a fresh invoker.
 */
using System;

namespace LMLib
{
    using System.Collections.Generic;

    using Torrarix.LM;
    using Torrarix.LM.Model;

    /// <summary>
    /// Definition of the product information
    /// </summary>
    public class SmartOfficeProductDefination
    {
        private Uri _productWebServiceUri;
        private ProductDefinition _productDefinition;
        private Uri _floatingWebServiceUri;

        private List<string> _DesiredFeatureList = new List<string>();

        public SmartOfficeProductDefination(bool isServerDefination)
        {
            // The server flag is fixed here and read back through IsServerDefination; it decides
            // whether DefineOfficeProduct copies ProductServerUri onto the license object.
            _productDefinition = new ProductDefinition(isServerDefination);
        }

        /// <summary>
        /// Returns the wrapped object itself, which is passed to DefineProduct,
        /// CreateOfflineActivationKey and TryForLegacy; changes made through it also show in the
        /// forwarding properties here.
        /// </summary>
        public ProductDefinition ProductDefinition { get { return _productDefinition; } }

        public bool IsServerDefination { get { return _productDefinition.IsServerDefinition; } }

        public int Id
        {
            get
            {
                return _productDefinition.Id;
            }
            set
            {
                _productDefinition.Id = value;
            }
        }

        public string Name
        {
            get
            {
                return _productDefinition.Name;
            }
            set
            {
                _productDefinition.Name = value;
            }
        }

        public int MajorVersion
        {
            get
            {
                return _productDefinition.MajorVersion;
            }
            set
            {
                _productDefinition.MajorVersion = value;
            }
        }

        public int MinorVersion
        {
            get
            {
                return _productDefinition.MinorVersion;
            }
            set
            {
                _productDefinition.MinorVersion = value;
            }
        }

        public string EncryptionKey
        {
            get
            {
                return _productDefinition.EncryptionKey;
            }
            set
            {
                _productDefinition.EncryptionKey = value;
            }
        }

        /// <summary>
        /// Maps to the definition's GUID; TrialKey and HostId likewise map to TrialLicenseKey and
        /// HostID.
        /// </summary>
        public string Guid
        {
            get
            {
                return _productDefinition.GUID;
            }
            set
            {
                _productDefinition.GUID = value;
            }
        }

        public string PublicKey
        {
            get
            {
                return _productDefinition.PublicKey;
            }
            set
            {
                _productDefinition.PublicKey = value;
            }
        }

        public string TrialKey
        {
            get
            {
                return _productDefinition.TrialLicenseKey;
            }
            set
            {
                _productDefinition.TrialLicenseKey = value;
            }
        }

        public Uri ProductServerUri
        {
            get
            {
                // Kept on the wrapper, not the definition. It becomes the license server URL only
                // for a server definition, but offline key creation always receives it.
                return _productWebServiceUri;
            }
            set
            {
                _productWebServiceUri = value;
            }
        }

        public string LicenseFilePath
        {
            get
            {
                return _productDefinition.LicenseFilePath;
            }
            set
            {
                _productDefinition.LicenseFilePath = value;
            }
        }

        public string HostId
        {
            get
            {
                return _productDefinition.HostID;
            }
            set
            {
                _productDefinition.HostID = value;
            }
        }

        public bool IsMachineBased
        {
            get
            {
                return _productDefinition.IsMachineBased;
            }
            set
            {
                _productDefinition.IsMachineBased = value;
            }
        }

        public Uri FloatingServerUrl
        {
            get
            {
                // Not part of the definition; it stays null until set here or through
                // SetFloatingServerUrl, and floating activation copies it to the license object.
                return _floatingWebServiceUri;
            }
            set
            {
                _floatingWebServiceUri = value;
            }
        }

        public List<string> CheckoutFeaturesList
        {
            get
            {
                return _productDefinition.CheckoutFeaturesList;
            }
            set
            {
                _productDefinition.CheckoutFeaturesList = value;
            }
        }

        public ProxyInformation ProxyCredentials
        {
            get { return _productDefinition.ProxyCredentials; }
            set { _productDefinition.ProxyCredentials = value; }
        }

        public bool IsLicenseAlreadyRegistered()
        {
            // The new invoker gets no server URI, so the license object keeps its current URL
            // unless this is a server definition.
            var licenecInvokerObj = new SmartOfficeLicenseInvoker();
            // Defining the product runs DefineProduct on the license object, exactly as a direct
            // DefineOfficeProduct call would. An exception there is only traced, and the
            // registration check below still runs.
            licenecInvokerObj.DefineOfficeProduct(this);
            if (licenecInvokerObj.IsLicenseAlreadyRegistered())
            {
                return true;
            }
            return false;
        }
    }
}
