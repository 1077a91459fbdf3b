/*
 * Declares, as compile-time constants, an XML file name and the element and attribute names for
 * its server, local and product definitions. C# inlines const strings into the code that uses
 * them, so changing a value means rebuilding that code.
 */
namespace LMLib
{
    public static class GlobalConstants
    {
        #region Web Service Configuration
        public const string XML_FILE_NAME_WEBSERVICE_URL = "LMInformation.xml";

        /// <summary>
        /// Element names for the server, local and product definition sections.
        /// </summary>
        public const string XML_NODE_SERVER = "ServerDefinition";
        public const string XML_NODE_LOCAL = "LocalDefinition";
        public const string XML_NODE_PRODUCTDEFINITION = "ProductDefinition";
        /// <summary>
        /// Attribute names follow. XML names are case-sensitive, so each value must match the
        /// file's spelling and case exactly.
        /// </summary>
        public const string XML_ATTR_LOCALWEBSERVICEURL = "LocalWebServiceUrl";
        public const string XML_ATTR_ISSERVERDEFINITION = "IsServerDefinition";
        public const string XML_ATTR_WEBSERVICEURL = "WebServiceUrl";
        public const string XML_ATTR_PRODUCTID = "ProductID";
        public const string XML_ATTR_PRODUCTNAME = "ProductName";
        public const string XML_ATTR_PRODUCTMINORVERSION = "ProductMinorVersion";
        public const string XML_ATTR_PRODUCTMAJORVERSION = "ProductMajorVersion";
        public const string XML_ATTR_PRODUCTENCRYPTIONKEY = "ProductEncryptionKey";
        public const string XML_ATTR_PRODUCTPERSISTENCEKEY = "ProductPersistenceKey";
        public const string XML_ATTR_PUBLICKEY = "PublicKey";
        public const string XML_ATTR_COMMUNICATIONKEY = "CommunicationKey";
        public const string XML_ATTR_TRAILLICENSEKEY = "TrialLicenseKey";
        #endregion
    }
}
