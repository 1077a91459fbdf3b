 using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using QueryInfo = SmartOffice.TFSLibrary.QueryInfo;
using TalleFen.UC;
using SmartPanelUc = TalleFen.UC.SmartPanelUc;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using SmartOffice.TFSLibrary;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using SmartWordInterface;
using EVLENO.XSD;
using LMLib.Helpers;

namespace TalleFen.Commands
{
    #region Base Command

    public class BaseCommand
    {
        public const string PropertyXmlNamespace = "http://www.docvendor.example/iGSmartDoc";
        public const string XmlSchema = "http://www.w3.org/2001/XMLSchema";

        public string AssemblyVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public int MajorVersion
        {
            get
            {
                string[] versions = AssemblyVersion.Split('.');
                // A single-part version such as "7" counts as unparsed and yields 0, as does a
                // non-numeric first part, since TryParse leaves 0 on failure.
                if (versions.Length > 1)
                {
                    int majorVersion;
                    int.TryParse(versions[0], out majorVersion);
                    return majorVersion;
                }

                return 0;
            }
        }

        public int MinorVersion
        {
            get
            {
                string[] versions = AssemblyVersion.Split('.');
                if (versions.Length > 1)
                {
                    int minorVersion;
                    int.TryParse(versions[1], out minorVersion);
                    return minorVersion;
                }

                return 0;
            }
        }

        /// <summary>
        /// This method is responsible for establishing connection on template doc (doc)/(docx)
        /// as well as importing Schema. This method will be called when someone downloads template doc
        /// from Blob for the first time
        /// </summary>
        /// <param name="connectionString">It contains serverName::teamProjectName</param>
        public virtual void EstablishConnectionOnBlankDocument(string connectionString)
        {
            EVLENO.XSD.Schema schema = null;

            // Get interface reference for TFS library
            SmartOffice.TFSLibrary.ConnectionInfo connection = SmartOffice.TFSLibrary.TFSObjectFactory.CreateConnectionObject(connectionString);
            if (connection != null)
            {
                // Attach valid license event
                connection.ValidLicense += this.connection_ValidLicense;

                // Open the tfs connection
                connection.Open();

                // update connection and process template in SmartPanel
                var teamProject = connection.SelectedTeamProject;
                var processTemplate = teamProject.ProcessTemplate;
                teamProject.ProcessTemplate.GetQueries();
                this.Queries = teamProject.ProcessTemplate.Queries;
                SmartPanelUc.CurrentConnection = connection;
                SmartPanelUc.SelectedProcessTemplate = teamProject.ProcessTemplate;

                // Get schema and set it in UI
                schema = new SmartOffice.TFSLibrary.ProcessTemplateSchema(processTemplate, true, true).GetSchema();
                connection.EvlenoSchema = schema;
                connection.Schema = schema.XmlSchema;
                SmartPanelUc.Schema = schema;
            }

            // A null repository means no properties have been embedded in this document yet, so
            // the schema and properties XML are written only on that first pass.
            if (SmartPanelUc.Repository == null && schema != null)
            {
                // If the connection factory returned null, schema is still null here and the embed
                // step is skipped, since it needs schema.GetSchemaXml().
                this.EmbedSchemaAndPropertiesXml(connectionString, schema);
            }

            // Checked again rather than using else, because the embed step above creates the
            // repository; this way the new repository also receives the schema.
            if (SmartPanelUc.Repository != null)
            {
                SmartPanelUc.Repository.EvlenoSchema = schema;
            }
        }

        /// <summary>
        /// This method will validate licensing within Office environment
        /// </summary>
        /// <param name="userName">Username</param>
        /// <returns>Validity</returns>
        private bool connection_ValidLicense(string userName)
        {
            // The product and version check runs only when configuration enables it; the
            // user-based check below runs in every case.
            if (ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.SMARTOFFICE_VALIDATE_REGISTRYPATH))
            {
                LMLib.LiscenceManager.Instance.Validate(LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartWord4TFS, this.MajorVersion, this.MinorVersion);
            }

            // The user-based licence check takes the bare user name extracted from the value the
            // connection supplies.
            string userNameOnly = GeneralUtitlity.ExtractUserName(userName);
            return LMLib.LiscenceManager.Instance.ValidateUserBasedLicense(userNameOnly, LMLib.Helpers.LicenseUtility.SmartOfficeProducts.SmartWord4TFS, true);
        }

        /// <summary>
        /// This function will embed custom xml parts into document for schema and repository
        /// </summary>
        /// <param name="connectionString">connection string for getting schema</param>
        /// <param name="schema">EVLENO Schema</param>
        private void EmbedSchemaAndPropertiesXml(string connectionString, EVLENO.XSD.Schema schema)
        {
            // Get active document reference
            Document document = Globals.ThisAddIn.ActiveDocument;

            // Provides embedding schema and properties into the word document
            XDocument xmlDocument = schema.GetSchemaXml();

            // create repository and set property
            SmartPanelUc.Repository = new ContentControlRepository(document, Globals.ThisAddIn.OfficeVersion, Globals.ThisAddIn.Factory, null);

            // The repository must exist before this point, because the properties step below reads
            // its EvlenoProperty.
            EVLENO.Utility.DocumentUtility.EmbedUniqueXml(document, xmlDocument, BaseCommand.XmlSchema, BaseCommand.XmlSchema);
            // The connection string is set before the properties are serialised, so it is written
            // into the embedded properties XML.
            SmartPanelUc.Repository.EvlenoProperty.ConnectionString = connectionString;
            this.EmbedPropertiesXml(this.SmartPanelUc.Repository);
            // The panel is refreshed only after both XML parts are in the document.
            SmartPanelUc.UpdateUi(schema);
        }

        private void EmbedPropertiesXml(ContentControlRepository repository)
        {
            // An existing GUID is kept, so the document keeps one identity across repeated embeds.
            if (string.IsNullOrEmpty(repository.EvlenoProperty.DocumentGuid))
            {
                repository.EvlenoProperty.DocumentGuid = Guid.NewGuid().ToString();
            }

            MemoryStream document = repository.GetMemoryStreamForProperties();
            if (document == null)
            {
                // No properties stream means nothing is embedded; this returns quietly without
                // reporting anything.
                return;
            }
            // The stream is rewound because its position after writing is likely at the end, and
            // loading from there would read no XML.
            document.Seek(0, SeekOrigin.Begin);
            XDocument xmlDocument = XDocument.Load(XmlReader.Create(document));
            EVLENO.Utility.DocumentUtility.EmbedUniqueXml(Globals.ThisAddIn.ActiveDocument, xmlDocument, "http://www.w3.org/2001/XMLSchema-instance", BaseCommand.PropertyXmlNamespace);
        }

        /// <summary>
        /// Gets Smart panel used control of word document.
        /// </summary>
        public SmartPanelUc SmartPanelUc
        {
            get
            {
                // Null when the add-in's current panel is not a SmartPanelUc.
                return Globals.ThisAddIn.BaseUc as SmartPanelUc;
            }
        }

        /// <summary>
        /// List of Saved queries fetched from TFS
        /// </summary>
        public List<QueryInfo> Queries { get; set; }

        /// <summary>
        /// This method queries TFS and fetches result based on provided input
        /// </summary>
        /// <param name="queryPath"></param>
        public virtual void FetchResult(string queryPath)
        {
        }
    }
    #endregion
} 
