/*
 * Turns generated XML data into a Word document. ImportData compiles the repository's XSD, wraps
 * it in an EVLENO Schema, identifies templates, then picks one of four import classes from the
 * query and list flags and runs it. Connect stores the callback channel in a static property, so
 * every per-call instance shares it and passes it to the import object ImportData builds. Any
 * exception in either method is swallowed, and ImportData then returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using JaltaNix.Word.TemplateLibrary;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using JaltaNix.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.OpenXml.BusinessLogic;
using System.Xml.Schema;
using EVLENO.BaseWordAddIn;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;

namespace JaltaNix.Word.Services
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class DocumentGeneratorService : IDocumentGenerator
    {
        private static IDocumentGeneratorCallBack Callback { get; set; }

        public ServiceDataImportContext ImportData(GenericControlRepository genericControlRepository,
                                                   string cultureName)
        {
            try
            {
                String schemaText = genericControlRepository.XmlSchema;
                DataImportContext dataImportContext = genericControlRepository.DataImportContext;
                if (dataImportContext == null)
                    return null;
                XmlSchema schema;
                using (TextReader reader = new StringReader(schemaText))
                {
                    // ValidateSchema is given as the handler, so read errors are reported to it
                    // instead of being thrown.
                    schema = XmlSchema.Read(reader, ValidateSchema);
                    XmlSchemaSet schemaSet = new XmlSchemaSet();
                    schemaSet.Add(schema);
                    // The set has no handler, so an invalid schema makes Compile throw, ending in
                    // the outer catch with a null result; the compiled set is not kept.
                    schemaSet.Compile();
                }

                if (schema == null)
                    return null;

                EVLENO.XSD.Schema evlenoSchema = new Schema(schema);
                // Stored on the repository, which is also handed to the pattern identifier and to
                // the import object.
                genericControlRepository.EvlenoSchema = evlenoSchema;

                List<DynamicTemplate> identifiedTemplates = new PatternIdentifier(evlenoSchema, genericControlRepository.EvlenoProperty).GetIdentifiedTemplates(genericControlRepository);

                XDocument xDocument = XDocument.Parse(dataImportContext.GeneratedData);
                var tfsDataSource = new TfsDataSource(xDocument, evlenoSchema);
                OpenXmlDocumentGeneratorBusinessLogic openXmlDataImport;
                // IsQuery picks query-based over section-based import, and IsList picks the flat
                // list class over the hierarchical one; for example, IsQuery true with IsList
                // false gives HierarchicalQueryBasedDataImport.
                if (dataImportContext.IsQuery)
                {
                    // The cast gives both branches of the conditional a common type.
                    openXmlDataImport = !dataImportContext.IsList ? (OpenXmlDocumentGeneratorBusinessLogic)new HierarchicalQueryBasedDataImport(identifiedTemplates, tfsDataSource, genericControlRepository, Callback) : new QueryImportBusinessLogic(identifiedTemplates, tfsDataSource, genericControlRepository, Callback);
                }
                else
                {
                    openXmlDataImport = !dataImportContext.IsList ? (OpenXmlDocumentGeneratorBusinessLogic)new OpenXmlSectionBasedHeirarchicalDataImport(identifiedTemplates, tfsDataSource, genericControlRepository, Callback) : new OpenXmlSectionBasedDataImport(identifiedTemplates, tfsDataSource, genericControlRepository, Callback);
                }

                if (xDocument.Root != null)
                {
                    // Names returned by LanguagePack for MyField.List, lower-cased and
                    // de-duplicated so the match below ignores case.
                    var listid = LanguagePack.GetList(MyField.List).Select(x => x.ToLower()).Distinct().ToList();
                    // Collects every descendant element, not the root itself, whose lower-cased
                    // local name is one of those names.
                    var listIdentifierTag = xDocument.Root.Descendants().ToList().FindAll(elem => listid.Contains(elem.Name.LocalName.ToLower()));
                    return openXmlDataImport.ImportToFile(xDocument, listIdentifierTag, cultureName, true);
                }
            }
            catch
            {
            }
            // Reached after any exception or when the parsed data has no root element.
            return null;
        }

        public bool Connect()
        {
            try
            {
                 Callback = OperationContext.Current.GetCallbackChannel<IDocumentGeneratorCallBack>();
            }
            catch
            {
            }
            return true;
        }

        /// <summary>
        /// Handler for schema read events; it ignores every error and warning.
        /// </summary>
        private void ValidateSchema(object obj, ValidationEventArgs validationEventArgs)
        {
        }
    }
}
