/*
 * Turns the state of a Word document's content controls into an embedded data XML part and reads
 * that part back. The two save methods first ask a check method whether any control still lacks
 * generated XML. If one does, they rebuild the whole part through EmbedDataXml; otherwise they
 * patch only the dirty controls into the XML already in the document. Building from scratch goes
 * through CreateDataXml, which wraps each control with GetContentControlObject and hands the list
 * to XmlDirector. CreateDataXmlForPublish picks the controls for that build, either the whole
 * repository or the groups touched by a selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

using SmartOffice.ControlLibrary;
using EVLENO.Adaptor;
using EVLENO.BaseBusinessLogic;
using EVLENO.BaseWordAddIn;
using EVLENO.DataGenerator;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;

using EVLENO.Utility;
using EVLENO.XSD;
using ContentControl = Microsoft.Office.Interop.Word.ContentControl;

using NTemplate;
using SmartOffice.Word.TemplateLibrary;

namespace SmartOffice.Word.BusinessLogic
{
    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {
        #region SmartWord

        //Method to save XML in the document on Save/Publish
        private bool SaveXmlWithOutMapping(EVLENO.XSD.Schema schema, SmartWordInterface.IWordApplication smartWordAddin, ContentControlRepository repository, int allControlsCount, int officeVersion, int compatibilityMode, List<BaseContentControl> baseContentControls)
        {
            try
            {
                List<BaseContentControl> dirtyRichTextCControls;

                // A new control forces a full rebuild and an early return. In that case the check
                // method leaves the dirty list null, so the patch path below is never reached with
                // a partial list.
                if (CheckNewControlExistsForUnbindedControls(repository, out dirtyRichTextCControls))
                {
                    EmbedDataXml(smartWordAddin, repository, schema, new Hashtable(), smartWordAddin.PropertyXmlNamespace, false);
                    return true;
                }

                // With no controls left, the embedded part and its compressed copy are dropped.
                // Execution then continues and usually returns at the null check below.
                if (allControlsCount == 0)
                {
                    DocumentUtility.DeleteXmlFromInteropDocument(smartWordAddin.ActiveDocument, repository.EvlenoSchema.SchemaUri);
                    repository.EvlenoProperty.CompresedDataXml = null;
                }
                //Nothing more to do when no control is dirty.
                if (dirtyRichTextCControls == null)
                {
                   return true;
                }
                
                // Failures while patching are only logged, so this path still returns true to the
                // caller.
                try
                {
                    //Create XDocument from the content control repository and update it with the dirty controls.
                    //Finally save it to the document again.
                                
                    XDocument dataXml = new DataImportBusinessLogic(smartWordAddin, null, smartWordAddin.ActiveDocument, false).GetDataXml(schema);

                    foreach (BaseContentControl cc in dirtyRichTextCControls)
                    {
                        cc.UpdateBoundDataXml(dataXml, compatibilityMode);
                    }

                    DocumentUtility.EmbedUniqueXml(smartWordAddin.ActiveDocument, dataXml,
                                              "http://www.w3.org/2001/XMLSchema-instance", schema.SchemaUri);

                    UpdateCompressedDataXml(repository, dataXml, smartWordAddin, schema);

                 }

                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                }
                catch
                {
                }
                finally
                {
                    // Only reached after the null check above, so the list is non-null here.
                    dirtyRichTextCControls.RemoveAll(bCc => bCc.MetaInfo.IsXmlGenerated);
                }

                return true;
            }
            catch (Exception ex)
            {
                //Do not show an error when the XML is saved in a separate thread.
                if (repository != null && repository.SaveXmlInSeperateThread)
                    return false;

                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns. All passed controls are
                // marked as generated and no longer needing a control XML update, whatever the
                // outcome.
                baseContentControls.ForEach(
               bcc =>
               {
                   bcc.IsXmlGenerated = true;
                   bcc.UpdateControlXml = false;
               });
            }
        }



        /// <summary>
        /// Same flow as the unmapped save, with two differences: only rich text controls count as
        /// dirty, and after patching, any control without an XML mapping is bound to its XPath.
        /// </summary>
        private bool SaveXmlWithMapping(EVLENO.XSD.Schema schema, SmartWordInterface.IWordApplication smartWordAddin, ContentControlRepository contentControlRepository, int allControlsCount, int officeVersion, int compatibilityMode, List<BaseContentControl> baseContentControls)
        {
            try
            {
                //newbaseContentControlsCollection - contains the dirty rich text controls
                
                List<BaseContentControl> newbaseContentControlsCollection = null;

                //In case any new control is created, we need to embed xml there.

                if (CheckNewControlExists(contentControlRepository, out newbaseContentControlsCollection))
                {
                    EmbedDataXml(smartWordAddin, contentControlRepository, schema, new Hashtable(), smartWordAddin.PropertyXmlNamespace, false);
                    return true;
                }

                if (allControlsCount == 0)
                {
                    DocumentUtility.DeleteXmlFromInteropDocument(smartWordAddin.ActiveDocument,
                                                                 contentControlRepository.EvlenoSchema.SchemaUri);
                    contentControlRepository.EvlenoProperty.CompresedDataXml = null;
                }

                // Patching is skipped when both the Office version and the compatibility mode are
                // above 14. For example, 15 and 15 return here, while 15 and 14 go on to patch.
                if ((newbaseContentControlsCollection == null) || (officeVersion > 14 && compatibilityMode > 14))
                {
                    return true;
                }

                try
                {
                    XDocument dataXml = new DataImportBusinessLogic(smartWordAddin, null, smartWordAddin.ActiveDocument, false).GetDataXml(schema);

                    foreach (BaseContentControl newbaseContentControl in newbaseContentControlsCollection)
                    {
                        newbaseContentControl.UpdateBoundDataXml(dataXml, compatibilityMode);
                    }
                    DocumentUtility.EmbedUniqueXml(smartWordAddin.ActiveDocument, dataXml,
                                                          "http://www.w3.org/2001/XMLSchema-instance",
                                                          schema.SchemaUri);

                    UpdateCompressedDataXml(contentControlRepository, dataXml, smartWordAddin,
                                                           schema);

                    // Declares the prefix "ns" for the schema URI so that the XPath of each
                    // unmapped control can be resolved when its mapping is set.
                    string namespaceAttribute = "xmlns:ns='" + schema.SchemaUri + "'";

                    // Iterates over all passed controls, not just the dirty ones. Any control that
                    // is still unmapped gets bound here.
                    foreach (BaseContentControl baseContentControl in baseContentControls)
                    {
                        if (!baseContentControl.IsMapped)
                        {
                            string xPath = baseContentControl.MetaInfo.XPath;

                            baseContentControl.SetMapping(xPath, namespaceAttribute);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                }
                catch
                {
                }
                finally
                {
                    // The check at the top of the method makes this list non-null whenever this
                    // point is reached.
                    newbaseContentControlsCollection.RemoveAll(bCc => bCc.MetaInfo.IsXmlGenerated);
                }

                return true;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            finally
            {
                baseContentControls.ForEach(
               bcc =>
               {
                   bcc.IsXmlGenerated = true;
                   bcc.UpdateControlXml = false;
               });
            }
        }

        /// <summary>
        /// Returns the embedded part for the schema URI and also outputs its parsed XML. Parse
        /// errors are swallowed silently, so the caller can receive a non-null part together with a
        /// null dataXml.
        /// </summary>
        public static CustomXMLPart GetDataXmlPart(EVLENO.XSD.Schema schema, SmartWordInterface.IWordApplication smartWordAddin, out XDocument dataXml)
        {
            var logStart = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "GetDataXmlPart");

            CustomXMLPart dataCustomXMLPart = DocumentUtility.ExtractEmbededXmlPart(smartWordAddin.ActiveDocument, schema.SchemaUri);
            dataXml = null;
            try
            {
                if (dataCustomXMLPart != null)
                {
                    dataXml = XDocument.Parse(dataCustomXMLPart.XML);
                }

            }
            catch
            {
            }

            LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), logStart, "GetDataXmlPart");

            return dataCustomXMLPart;
        }

        /// <summary>
        /// Returns the parsed data XML for the schema, or null when no part exists or parsing
        /// fails. Unlike GetDataXmlPart, parse failures are logged here.
        /// </summary>
        public static XDocument GetDataDocument(EVLENO.XSD.Schema schema, Microsoft.Office.Interop.Word.Document document)
        {
            var logStart = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "GetDataDocument");
            
            XDocument dataXml = null;
            CustomXMLPart dataCustomXMLPart = DocumentUtility.ExtractEmbededXmlPart(document, schema.SchemaUri);

            try
            {
                if (dataCustomXMLPart != null)
                {
                    dataXml = XDocument.Parse(dataCustomXMLPart.XML);
                }
            }
            catch (Exception Ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), Ex);
            }

            LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), logStart, "GetDataDocument");

            return dataXml;
        }

        //This method returns whether a new control exists and gives the dirty rich text content control collection.
        public static bool CheckNewControlExists(ContentControlRepository contentControlRepository, out List<BaseContentControl> dirtyRitchTextCControls)
        {
            bool newControlExists = false;

            List<BaseContentControl> allControls = contentControlRepository.BaseContentControls;

            dirtyRitchTextCControls = null;

            foreach (BaseContentControl bcc in allControls)
            {
                // A control counts as new when its XML was never generated or it has no XPath. It
                // is flagged as generated right away, so a later call no longer treats it as new.
                if (!bcc.MetaInfo.IsXmlGenerated || (bcc.XPath == None) || string.IsNullOrEmpty(bcc.XPath))
                {
                    newControlExists = true;
                    bcc.MetaInfo.IsXmlGenerated = true;
                }
                else if (bcc is RichTextContentControl && bcc.Dirty)
                {
                    // When the Office version is above 14, a dirty rich text control that has lost
                    // its XML mapping also forces a full rebuild. It is still added to the dirty
                    // list.
                    if (contentControlRepository.OfficeVersion > 14 && !bcc.Control.XMLMapping.IsMapped)
                    {
                        newControlExists = true;
                    }

                    dirtyRitchTextCControls = dirtyRitchTextCControls ?? new List<BaseContentControl>();
                    dirtyRitchTextCControls.Add(bcc);
                }
            }
            return newControlExists;
        }

        /// <summary>
        /// Variant for unbound controls where dirtiness is checked for every control type. The loop
        /// stops at the first new control and clears the list, so callers get either true with null
        /// or false with every dirty control.
        /// </summary>
        public static bool CheckNewControlExistsForUnbindedControls(ContentControlRepository contentControlRepository, out List<BaseContentControl> dirtyControls)
        {
            bool newControlExists = false;

            List<BaseContentControl> allControls = contentControlRepository.BaseContentControls;

            dirtyControls = null;

            foreach (BaseContentControl bcc in allControls)
            {
                if (!bcc.MetaInfo.IsXmlGenerated || (bcc.XPath == None) || string.IsNullOrEmpty(bcc.XPath))
                {
                    newControlExists = true;
                    bcc.MetaInfo.IsXmlGenerated = true;
                    dirtyControls = null;
                    break;
                }
                else if (bcc.Dirty)
                {
                    dirtyControls = dirtyControls ?? new List<BaseContentControl>();
                    dirtyControls.Add(bcc);
                }
            }
            return newControlExists;
        }

        /// <summary>
        /// Tags every control in the repository against the schema, but wraps only the controls
        /// passed in for XmlDirector to build from. The built XML is returned, or null if the build
        /// fails while there were controls to build from.
        /// </summary>
        private XDocument CreateDataXml(List<BaseContentControl> controlsForDataGeneration, SmartWordInterface.IWordApplication wordApplication,
                                                   ContentControlRepository contentControlRepository, Hashtable hashtable, string propertyXmlNameSpace, out List<ContentControlEx> contentControlCollection, bool ignoreRichText = false)
        {
            var logStart = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "CreateDataXml");
            Schema xsdSchema = contentControlRepository.EvlenoSchema;
            List<BaseContentControl> allContentControls = contentControlRepository.BaseContentControls;
            UpdateBaseContentControlsTags(allContentControls, xsdSchema);
            contentControlCollection = CreateContentControlCollection(controlsForDataGeneration, contentControlRepository, wordApplication, propertyXmlNameSpace);
            XDocument xmlDocument;
            using (XmlDirector xmlB = new XmlDirector(contentControlCollection))
            {
                xmlDocument = xmlB.BuildXml(xsdSchema, null, hashtable, false, ignoreRichText);

                if (xmlDocument == null && contentControlCollection != null && contentControlCollection.Count > 0)
                {
                    return null;
                }
            }
            LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), logStart, "CreateDataXml");
            return xmlDocument;
        }


        /// <summary>
        /// Wraps each live control for XML generation. A null or empty input list returns null, not
        /// an empty list.
        /// </summary>
        public List<ContentControlEx> CreateContentControlCollection(List<BaseContentControl> baseContentControls, ContentControlRepository repository,
                                                       SmartWordInterface.IWordApplication wordApplication, string propertyXmlNamespace)
        {
            var logStart = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "CreateContentControlCollection");

            List<ContentControlEx> contentControlCollection = null;

            if (baseContentControls == null || baseContentControls.Count == 0)
                return contentControlCollection;

            contentControlCollection = new List<ContentControlEx>();
            // The parsed XML goes into a static field shared by all ContentControlEx objects. When
            // the document has no embedded XML, the field is not reset and keeps whatever an
            // earlier call stored there.
            string xmlString = DocumentUtility.ExtractDataXmlFromInteropDocument(repository.Document, repository.EvlenoSchema.SchemaUri);
            if (!string.IsNullOrEmpty(xmlString))
            {
                try
                {
                    ContentControlEx.DataXml = XDocument.Parse(xmlString);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                }
            }

            foreach (BaseContentControl control in baseContentControls)
            {
                if (control.Control != null)
                {
                    ContentControl contentControl = control.Control;
                    // Reading the ID acts as a liveness probe. If it throws, the control is
                    // treated as gone from the document: it is removed from the repository and
                    // skipped.
                    try
                    {
                        
                        string contentControlId = contentControl.ID;
                    }
                    catch
                    {
                        if (repository == null) return null;
                        new SmartOfficeBusinessLogic(wordApplication, propertyXmlNamespace).RemoveControlFromRepository(contentControl,
                                                                                                   repository);
                        continue;
                    }

                    Element element = control.Element;
                    
                    ContentControlEx contentControlObject = GetContentControlObject(control, element);
                    contentControlCollection.Add(contentControlObject);
                }
            }
            LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), logStart, "CreateContentControlCollection");
            return contentControlCollection;
        }

        /// <summary>
        /// Builds the wrapper that carries a control's value and metadata into XML generation.
        /// Picture controls get no cached value. Check boxes give "true" or "false", rich text is
        /// carried as WordML instead of text, and every other kind uses its range text.
        /// </summary>
        private ContentControlEx GetContentControlObject(BaseContentControl control, Element element)
        {
            BaseContentControl bControl = control;
            Element bElement = element;

            string cachedValue = null;

            int id, sequence;
            bool isRichText = false;

            Range range = bControl.Control.Range;

            if (!(bControl is PictureContentControl))
            {
                if (bControl is RichTextContentControl)
                {
                    isRichText = true;
                }
                else if (bControl is CheckBoxContentControl)
                {
                    cachedValue = bControl.Control.Checked.ToString().ToLower();
                }
                else
                {
                    cachedValue = range.Text;
                }
            }
            string bcPlaceHolderText = bControl.PlaceHolderText;

            // A value equal to the placeholder means the control is empty. For a simple text
            // control this holds only while Word is showing the placeholder; for example, a user
            // who typed the same words as the placeholder keeps them as the value.
            if ((cachedValue != null) && cachedValue.Equals(bcPlaceHolderText))
            {
                if (!(bControl is SimpleTextContentControl) || bControl.Control.ShowingPlaceholderText)
                {
                    cachedValue = String.Empty;
                }
            }

            // A group id that does not parse becomes -1, for example "12" gives 12 and "" gives
            // -1. Sequence gets the same -1 fallback.
            id = int.TryParse(bControl.GroupId, out id) ? id : -1;
            sequence = int.TryParse(bControl.Sequence.ToString(), out sequence) ? sequence : -1;
            int parentId;
            // No fallback value is used here, so a parent id that does not parse ends up as 0.
            int.TryParse(bControl.ParentId, out parentId);

            bool isTabularControl = bControl is TabularRichTextContentControl;
            ContentControlEx contentControl = new ContentControlEx(bControl.XsdTag, bElement, id, sequence, cachedValue, bControl.Control)
                                                  {
                                                      ParentId = parentId
                                                  };
            contentControl.IsRichText = isRichText;
            contentControl.UseHtmlForRichText = bControl.Repository.TfsProcessStart;
            contentControl.OfficeVersion = bControl.Repository.OfficeVersion;
            contentControl.Xpath = bControl.XPath;
            contentControl.WordMlExists = bControl.WordMlExists;
            contentControl.IsTabularHtml = bControl.Repository.IsTabularHtml;
            contentControl.IsTabularControl = isTabularControl;
            contentControl.IsReadOnly = bControl.IsReadOnly;

            ContentControlEx crCc = contentControl;
            // Rich text content is supplied through this event handler when the builder asks for
            // WordML.
            crCc.GetWordMl += OnGetWordMl;
            if (crCc.IsRichText)
            {
                // Rich text carries the control's cached value as its WordML; an empty cache is
                // flagged so the builder can tell there is no content.
                crCc.IsMlEmpty = string.IsNullOrEmpty(control.CachedValue);
                crCc.WordMl = control.CachedValue;
            }
            // The range came from a COM object and is released here, after every read of it is
            // finished.
            if (Marshal.IsComObject(range)) Marshal.ReleaseComObject(range);
            return crCc;
        }

        /// <summary>
        /// Produces WordML for a single control through a temporary wrapper that has no cached
        /// value. A null result from the wrapper is returned as an empty string.
        /// </summary>
        public static string CreateWordMl(BaseContentControl control, Element element)
        {
            BaseContentControl bControl = control;
            Element bElement = element;

            string cachedValue = null;

            int id, sequence;
  
            id = int.TryParse(bControl.GroupId, out id) ? id : -1;
            sequence = int.TryParse(bControl.Sequence.ToString(), out sequence) ? sequence : -1;

            ContentControlEx contentControl = new ContentControlEx(bControl.XsdTag, bElement, id, sequence, cachedValue, bControl.Control);
            string wordMl = contentControl.CreateWordMl();
            if (wordMl == null)
            {
                return string.Empty;
            }
            return wordMl;
        }

        //This method is used for saving the document in XML.
        //Here we create the data xml for the dirty controls.

        public XDocument CreateDataXmlForPublish(Hashtable hashtable, Schema schema, ContentControlRepository repository,
                                         string propertyXmlNamespace, SmartWordInterface.IWordApplication wordApplication,
                                         Microsoft.Office.Interop.Word.Range genuineSelection, out List<BaseContentControl> dirtyControls, bool isSelection = false)
        {

            // Without a repository, both results are null.
            if (repository == null)
            {
                dirtyControls = null;
                return null;
            }
            List<BaseContentControl> repositoryBaseContentControls;
            var baseContentControls = repository.BaseContentControls.Where(bcc => bcc != null).ToList();
            // With a selection, the scope becomes every control in the groups that the selection
            // touches, plus their hierarchy groups, and not just the selected controls.
            if (isSelection && genuineSelection != null)
            {
                var selectedBaseContentControls = repository.GetRangeContentControls(genuineSelection);
                if (selectedBaseContentControls.Count <= 0)
                {
                    // When no control lies inside the range, the control at the selection is used
                    // instead. It can be null, and the null is then carried along as a null group
                    // id.
                    selectedBaseContentControls = new List<BaseContentControl>()
                                                      {
                                                          repository.GetBaseContentControl(genuineSelection)
                                                      };
                    // Distinct group ids. For example, selected controls in groups "3", "3" and
                    // "7" give ["3", "7"].
                    List<string> groupDIs = selectedBaseContentControls.Select(i => i == null ? null : i.GroupId).GroupBy(group => group).Select(group => group.Key).ToList();

                    var hierarchyIds =
                        GetHierarchyGroupIds(repository, groupDIs).Where(hierarchyId => !groupDIs.Contains(hierarchyId));
                    groupDIs.AddRange(hierarchyIds);

                    repositoryBaseContentControls = repository.GetCompleteGroupControls(groupDIs);
                    // A control can belong to more than one collected group, so duplicates by Id
                    // are removed and the first occurrence is kept.
                    repositoryBaseContentControls = repositoryBaseContentControls.GroupBy(c => c.Id).Select(group => group.First()).ToList();
                }
                else
                {
                    List<string> groupDIs = selectedBaseContentControls.Select(i => i.GroupId).GroupBy(group => group).Select(group => group.Key).ToList();

                    var hierarchyIds =
                    GetHierarchyGroupIds(repository, groupDIs).Where(hierarchyId => !groupDIs.Contains(hierarchyId));
                    groupDIs.AddRange(hierarchyIds);
                    repositoryBaseContentControls = repository.GetCompleteGroupControls(groupDIs);
                    repositoryBaseContentControls = repositoryBaseContentControls.GroupBy(c => c.Id).Select(group => group.First()).ToList();
                }
            }
            else
            {
                repositoryBaseContentControls = baseContentControls;
            }

            // Picks the controls that still exist and are not deleted, and that are dirty, new or
            // falsely dirty. Images are saved for these controls, and the first control of each
            // group marks its predecessor.
            List<BaseContentControl> baseContentControlsList = repositoryBaseContentControls.FindAll(baseCc => baseCc.Control != null
                                                                                                       && !baseCc.Deleted
                                                                                                       && (baseCc.Dirty || baseCc.MetaInfo.IsNew || baseCc.FalseDirty));

            SaveImagesWithDocument(baseContentControlsList.Where(cc => cc.SaveImagesWithDocument));
            
            baseContentControlsList.GroupBy(baseCc => baseCc.GroupId).ToList().ForEach(
                    grp => repository.MarkPredecessorAsFalseDirty(grp.FirstOrDefault()));
            // The same filter is run again after the predecessors have been marked as falsely
            // dirty. This way those predecessors are included in the generated XML, while the
            // earlier list did not contain them.
            List<BaseContentControl> contentControls = repositoryBaseContentControls.FindAll(cc => cc.Control != null
                                                                                                       && !cc.Deleted
                                                                                                       && (cc.Dirty || cc.MetaInfo.IsNew || cc.FalseDirty));

            XDocument dataXml = CreateDataXml(contentControls, wordApplication, schema, repository, hashtable, propertyXmlNamespace);
            // Callers receive exactly the controls the XML was built from.
            dirtyControls = contentControls;
            return dataXml;
        }

        #endregion
    }
}
