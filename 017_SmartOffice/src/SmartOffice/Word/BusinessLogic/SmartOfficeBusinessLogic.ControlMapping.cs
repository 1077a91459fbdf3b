/*
 * Works out which Word content controls need saving and writes the document's data XML so that
 * those controls are bound to it. GetDirtyControls picks candidate controls: either the whole
 * repository, or the groups touched by a selection plus all of their ancestor groups, which
 * GetHierarchyGroupIds finds. The EmbedDataXml overloads and SetMappingForNewControls store or
 * delete the custom XML part, blank some rich-text controls, and then map controls to XPaths
 * through SetContentControlMapping and SetXpathContentControl. The XML must already be in the
 * document before mapping, because the part is found by its schema namespace. The shared
 * ContentControlRepository carries the XML, the zipped copy and the per-control MetaInfo flags
 * between these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SmartOffice.Word.TemplateLibrary;
using SmartWordInterface;
using EVLENO.BaseWordAddIn;
using EVLENO.BaseBusinessLogic;
using EVLENO.DataGenerator;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using EVLENO.XSD;
using Office = Microsoft.Office.Core;
using ResourceReaderUtility = EVLENO.Utility.ResourceReaderUtility;
using System.Windows.Forms;

namespace SmartOffice.Word.BusinessLogic
{
    #region Using Directives
    using System.Collections.Generic;
    using System.Xml.Linq;

    using Microsoft.Office.Interop.Word;
    using DocumentUtility = EVLENO.Utility.DocumentUtility;
    #endregion

    public partial class SmartOfficeBusinessLogic : BaseBusinessLogic
    {

        /// <summary>
        /// Returns the candidates that are not deleted and are Dirty, new (MetaInfo.IsNew) or
        /// FalseDirty, and hands back the unfiltered candidate list through contentControls.
        /// Without a selection, the candidates are all non-null repository controls. With a
        /// selection, they are every control in the touched groups and in all of those groups'
        /// ancestor groups. In the final test, MetaInfo is read only when Dirty is false.
        /// </summary>
        public static List<BaseContentControl> GetDirtyControls(ContentControlRepository repository, Range genuineSelection, bool isSelection, out List<BaseContentControl> contentControls)
        {
            // Null entries are removed here, so the final FindAll in the non-selection path never
            // sees a null control.
            List<BaseContentControl> dirtyControls = repository.BaseContentControls.Where(bcc => bcc != null).ToList();
            if (isSelection && genuineSelection != null)
            {
                // Controls whose ranges fall inside the selection; an empty result sends the
                // method to the fallback branch below.
                List<BaseContentControl> controls = repository.GetRangeContentControls(genuineSelection);

                if (controls.Count > 0)
                {
                    // Distinct group ids of the selected controls; for example, controls in groups
                    // A, A and B give [A, B].
                    var lstIds = controls.GroupBy(i => i.GroupId).Select(group => group.Key).ToList();
                    // Ancestor group ids that are not already listed are appended. For example,
                    // [A, B] where A's parent is P and P's parent is Q becomes [A, B, P, Q].
                    var hierarchyControlIds = GetHierarchyGroupIds(repository, lstIds);
                    IEnumerable<string> newControlIds = hierarchyControlIds.Where(hierarchyId => !lstIds.Contains(hierarchyId));
                    lstIds.AddRange(newControlIds);
                    // Pulls every control of each listed group, not only the controls inside the
                    // selection.
                    contentControls = repository.GetCompleteGroupControls(lstIds);

                    // Keeps the first control for each Id, so a control reached through two group
                    // ids is counted once.
                    contentControls = contentControls.GroupBy(c => c.Id).Select(group => group.First()).ToList();
                }
                else
                {
                    // When no control lies inside the selection, the single control the repository
                    // resolves for the selection range is used instead. That control may be null,
                    // which is why the group lookup below uses ?.
                    controls = new List<BaseContentControl>
                    {
                        repository.GetBaseContentControl(genuineSelection)
                    };

                    // With a null control, the null-conditional yields a null group id instead of
                    // throwing.
                    var lstIds = controls.GroupBy(i => i?.GroupId).Select(group => group.Key).ToList();
                    var hierarchyControlIds = GetHierarchyGroupIds(repository, lstIds);
                    IEnumerable<string> newControlIds = hierarchyControlIds.Where(hierarchyId => !lstIds.Contains(hierarchyId));
                    lstIds.AddRange(newControlIds);
                    contentControls = repository.GetCompleteGroupControls(lstIds);
                    contentControls = contentControls.GroupBy(c => c.Id).Select(group => group.First()).ToList();

                }
            }
            else
            {
                // The candidate list handed back is the same list object as the non-null
                // repository controls.
                contentControls = dirtyControls;
            }

            return contentControls.FindAll(baseCc => !baseCc.Deleted && (baseCc.Dirty || baseCc.MetaInfo.IsNew || baseCc.FalseDirty));
        }

        /// <summary>
        /// Collects the ancestor group ids of the given groups, level by level. Example: for [A]
        /// with A→P→Q, the first level gives [P], the recursion on [P] gives [Q], and the recursion
        /// on [Q] finds nothing, so the result is [P, Q]. The given ids themselves are not added by
        /// this method. On any exception it logs and returns the input list, so the caller's "not
        /// already present" filter then adds nothing.
        /// </summary>
        private static List<string> GetHierarchyGroupIds(ContentControlRepository repository, List<string> lstIds)
        {
            try
            {
                var hierarchyGroupIds = new List<string>();
                foreach (var id in lstIds)
                {
                    // If the lookup yields null, dereferencing ParentId throws and the catch below
                    // returns the input ids.
                    var hierarchyId = repository.GetBaseContentControlForGroupId(id).ParentId;
                    // Empty parent ids mark top-level groups; duplicates within one level are
                    // skipped.
                    if (!string.IsNullOrEmpty(hierarchyId) && !hierarchyGroupIds.Contains(hierarchyId))
                    {
                        hierarchyGroupIds.Add(hierarchyId);
                    }
                }
                if (hierarchyGroupIds.Count > 0)
                {
                    IEnumerable<string> newHierarchyGroupIds = GetHierarchyGroupIds(repository, hierarchyGroupIds);
                    // Removes ancestors already found at this level before appending the deeper
                    // ones.
                    newHierarchyGroupIds = newHierarchyGroupIds.Where(hierarchyId => !hierarchyGroupIds.Contains(hierarchyId));
                    hierarchyGroupIds.AddRange(newHierarchyGroupIds);
                }
                return hierarchyGroupIds;
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                return lstIds;
            }
        }

        /// <summary>
        /// Save picture with document
        /// </summary>
        /// <param name="contentControls">contentControls parameter</param>
        public static void SaveImagesWithDocument(IEnumerable<BaseContentControl> contentControls)
        {
            // An exception anywhere outside the per-image setter stops the remaining controls and
            // is only logged.
            try
            {
                {
                    foreach (BaseContentControl item in contentControls)
                    {
                        // Find the content control in the document
                        Document contentControlsDocument = item.Control.Application.ActiveDocument;
                        // The range is rebuilt from the control's stored StartRange/EndRange
                        // positions in the active document, not from the control's own live range.
                        Range contentControlRange = contentControlsDocument.Range(item.StartRange, item.EndRange);

                        // Handling images in a content control to Save Images With Document
                        if (contentControlRange.InlineShapes != null && contentControlRange.InlineShapes.Count > 0)
                        {
                            foreach (InlineShape image in contentControlRange.InlineShapes)
                            {
                                if (image.LinkFormat != null && !image.LinkFormat.SavePictureWithDocument)
                                {
                                    // A failure on one picture is swallowed, so the remaining
                                    // pictures and controls are still processed.
                                    try
                                    {
                                        image.LinkFormat.SavePictureWithDocument = true;
                                    }
                                    catch
                                    {
                                    }
                                }

                                // The flag is cleared only for controls whose range holds at least
                                // one inline shape; controls without images keep their current
                                // value.
                                item.SaveImagesWithDocument = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
            }
        }

        /// <summary>
        /// Embed data xml if it does not exist in the document
        /// </summary>
        /// <param name="wordApplication">wordApplication parameter</param>
        /// <param name="repository">repository parameter</param>
        /// <param name="schema">schema parameter</param>
        /// <param name="hashtable">hashtable parameter</param>
        /// <param name="propertyXmlNameSpace">property Xml Name Space</param>
        /// <param name="ignoreRichText">ignore rich text</param>
        /// <param name="embedForQuery">whether xml is embedding for query or not</param>
        private bool EmbedDataXml(IWordApplication wordApplication, ContentControlRepository repository, Schema schema, Hashtable hashtable, string propertyXmlNameSpace, bool ignoreRichText = false, bool embedForQuery = false)
        {
            // Builds the control collection and data XML from every repository control, embeds the
            // XML, maps the controls and flags them as XML-generated. It returns false only when
            // the collection is null, or when the XML is null and the collection is non-empty;
            // embedding errors still end in true.
            repository.TfsProcessStart = false;
            List<ContentControlEx> contentControlExs = CreateContentControlCollection(repository.BaseContentControls, repository, wordApplication, propertyXmlNameSpace);
            XDocument xmlDocument = CreateDataXml(repository.BaseContentControls, wordApplication, schema, repository, hashtable, propertyXmlNameSpace, ignoreRichText);
            // && binds tighter than ||, so a null XML together with an empty collection passes
            // this check and leads to deletion of the existing part below.
            if (contentControlExs == null || xmlDocument == null && contentControlExs.Count > 0)
            {
                return false;
            }

            // A missing XML document or one without a root removes the existing part for the
            // repository's schema URI.
            if (xmlDocument?.Root == null)
            {
                DocumentUtility.DeleteXmlFromInteropDocument(wordApplication.ActiveDocument, repository.EvlenoSchema.SchemaUri);
            }

            // The new XML becomes the repository's copy, and the static XML held on
            // ContentControlEx is cleared.
            repository.DataXml = xmlDocument;
            ContentControlEx.DataXml = null;

            #region Rich Controls disappear if its row is above the row whose content is changed
            // Runs only when bindings are kept, rich text is not ignored and OfficeVersion is
            // above 14. A rich-text control is blanked to its placeholder only if it is dirty and
            // its last paragraph contains a table. Because blanking needs Dirty, the XML tested in
            // that case is always read live from the range, never from the cache.
            if (repository.KeepControlsBinding && !ignoreRichText && repository.OfficeVersion > 14)
            {
                // Errors in this workaround are swallowed so that embedding continues.
                try
                {
                    List<BaseContentControl> originalRepositoryControls = repository.BaseContentControls.FindAll(cc => cc is RichTextContentControl);
                    foreach (RichTextContentControl richTextContentControl in originalRepositoryControls)
                    {
                        if (!richTextContentControl.IsShowingPlaceholder)
                        {
                            string wordOpenXml;
                            if (!richTextContentControl.Dirty && richTextContentControl.MetaInfo != null && !richTextContentControl.MetaInfo.IsNew)
                            {
                                wordOpenXml = richTextContentControl.CachedValue;
                            }
                            else
                            {
                                wordOpenXml = richTextContentControl.Control.Range.WordOpenXML;
                            }

                            if (richTextContentControl.Dirty && XmlUtility.IsTableExistInLastParagraph(wordOpenXml))
                            {
                                richTextContentControl.SetPlaceHolder();
                                richTextContentControl.Control.Range.Text = string.Empty;
                            }
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
            #endregion

            // embedForQuery selects a unique-XML embed with no mapping, hashing or compressed
            // copy; otherwise the full embed with schema and mapping runs.
            if (!embedForQuery)
            {
                // embedXml stays false if embedding throws; the error is logged and shown, and
                // mapping below still runs when the XML has a root.
                bool embedXml = false;
                try
                {
                    XDocument schemaDocument = schema.GetSchemaXml();
                    DocumentUtility.EmbedXmlIntoDocument(wordApplication.ActiveDocument, xmlDocument, schemaDocument, schema.SchemaUri);
                    embedXml = true;
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                    MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                if (xmlDocument?.Root != null)
                {
                    string prefixOfNamespace = xmlDocument.Root.GetPrefixOfNamespace(schema.SchemaUri);
                    // When the configuration flag is off, controls are mapped directly with a null
                    // XML part and the bare namespace prefix. When it is on, the part is located
                    // by schema URI and a full namespace-declaration string is passed instead.
                    if (!ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.UseCustomXmlPartMapping))
                    {
                        Microsoft.Office.Core.CustomXMLPart xmlPart = null;
                        SetXpathContentControl(
                            repository.BaseContentControls,
                            hashtable,
                            repository,
                            xmlPart,
                            prefixOfNamespace);
                    }
                    else
                    {
                        SetContentControlMapping(
                            repository.BaseContentControls,
                            wordApplication.ActiveDocument.CustomXMLParts,
                            hashtable,
                            schema,
                            prefixOfNamespace,
                            repository);
                    }
                }

                // This early true skips the rich-control hash, the compressed copy, the XPath
                // refresh and the IsXmlGenerated flags.
                if (xmlDocument == null || !embedXml || xmlDocument.Root == null)
                {
                    return true;
                }

                SetRichControlHashValue(repository, xmlDocument);
                // The XML text is zipped and kept on the document property as a compressed copy.
                byte[] compressedData = ZipUtility.Zip(xmlDocument.ToString());
                repository.EvlenoProperty.CompresedDataXml = compressedData;
            }
            else
            {
                try
                {
                    // In the query path, failures are only logged and the method still finishes
                    // with the XPath refresh.
                    DocumentUtility.EmbedUniqueXml(wordApplication.ActiveDocument, xmlDocument, "http://www.w3.org/2001/XMLSchema-instance", schema.SchemaUri);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LogException(GetType(), ex);
                }
            }

            // A fresh instance on the same Word application recomputes the controls' XPaths from
            // the repository.
            new SmartOfficeBusinessLogic(wordApplication, PropertyXmlNamespace).SetControlXpath(repository);
            // Every repository control is flagged, so each one must have non-null MetaInfo here.
            repository.BaseContentControls.ForEach(cc =>
            {
                cc.MetaInfo.IsXmlGenerated = true;
            });

            return true;
        }

        private static bool EmbedDataXml(List<BaseContentControl> repositoryControls, List<ContentControlEx> contentControlExs, IWordApplication wordApplication, ContentControlRepository repository, Schema schema, XDocument xmlDocument, Hashtable targetXpathsCollection, string propertyXmlNameSpace, bool ignoreRichText = false)
        {
            // Works from a control list, collection and XML supplied by the caller instead of
            // building them. The return rules match the instance overload.
            repository.TfsProcessStart = false;
            if (contentControlExs == null || xmlDocument == null && contentControlExs.Count > 0)
            {
                return false;
            }

            if (xmlDocument == null || xmlDocument.Root == null)
            {
                DocumentUtility.DeleteXmlFromInteropDocument(wordApplication.ActiveDocument, repository.EvlenoSchema.SchemaUri);
            }

            #region Rich Controls disappear if its row is above the row whose content is changed
            // Unlike the instance overload, this does not require KeepControlsBinding. Any
            // rich-text control not showing its placeholder is blanked when its cached XML has a
            // table in the last paragraph, whether or not it is dirty.
            if (!ignoreRichText && repository.OfficeVersion > 14)
            {
                try
                {
                    List<BaseContentControl> originalRepositoryControls = repositoryControls.FindAll(cc => cc is RichTextContentControl);
                    foreach (RichTextContentControl richTextContentControl in originalRepositoryControls)
                    {
                        if (!richTextContentControl.IsShowingPlaceholder && XmlUtility.IsTableExistInLastParagraph(richTextContentControl.CachedValue))
                        {
                            richTextContentControl.SetPlaceHolder();
                            richTextContentControl.Control.Range.Text = string.Empty;
                        }
                    }
                }
                catch
                {
                    // ignored
                }
            }
            #endregion

            bool embedXml = false;
            try
            {
                XDocument schemaDocument = schema.GetSchemaXml();
                // The XML is embedded before mapping because SetContentControlMapping looks the
                // part up by schema URI.
                DocumentUtility.EmbedXmlIntoDocument(wordApplication.ActiveDocument, xmlDocument, schemaDocument, schema.SchemaUri);
                embedXml = true;
                GC.Collect(); // Collect garbage
            }
            catch (Exception ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
                MessageBox.Show(ex.Message, "SmartWord4DevOps", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Without a successful embed and a rooted XML, the method returns true with no
            // mapping, flags or compressed copy.
            if (xmlDocument == null || !embedXml || xmlDocument.Root == null)
            {
                return true;
            }

            if (xmlDocument.Root != null)
            {
                string prefixOfNamespace = xmlDocument.Root.GetPrefixOfNamespace(schema.SchemaUri);
                // Mapping here always goes through the custom XML part, whatever the configuration
                // flag says.
                SetContentControlMapping(
                    repositoryControls,
                    wordApplication.ActiveDocument.CustomXMLParts,
                    targetXpathsCollection,
                    schema,
                    prefixOfNamespace,
                    repository);
            }

            new SmartOfficeBusinessLogic(wordApplication, PropertyXmlNamespace).SetControlXpath(repository);
            // Only the supplied controls are flagged, not the whole repository.
            repositoryControls.ForEach(cc =>
            {
                cc.MetaInfo.IsXmlGenerated = true;
            });

            // Compression runs after mapping; any failure is logged or ignored and does not change
            // the true result.
            try
            {
                byte[] compressedData = ZipUtility.Zip(xmlDocument.ToString());
                repository.EvlenoProperty.CompresedDataXml = compressedData;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
            }
            catch (OutOfMemoryException ex)
            {
                LoggingHelper.LogException(typeof(SmartOfficeBusinessLogic), ex);
            }
            catch
            {
            }

            return true;
        }

        private static bool SetMappingForNewControls(List<BaseContentControl> repositoryControls, List<ContentControlEx> contentControlExs, IWordApplication wordApplication, ContentControlRepository repository, Schema schema, XDocument xmlDocument, Hashtable targetXpathsCollection, string propertyXmlNameSpace, bool ignoreRichText = false)
        {
            // Maps the controls listed in targetXpathsCollection against the data XML part already
            // in the document and does not embed anything itself. The timing log is closed only on
            // the paths that reach the final return.
            long start = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "SetMappingForNewControls");
            repository.TfsProcessStart = false;
            // && binds tighter than ||, so this returns false only for a null collection or for a
            // null XML with a non-empty collection.
            if (contentControlExs == null || xmlDocument == null && contentControlExs.Count > 0)
            {
                return false;
            }

            // A null or rootless XML still deletes the stored part before the workaround below
            // runs.
            if (xmlDocument == null || xmlDocument.Root == null)
            {
                LoggingHelper.LogDebug(typeof(SmartOfficeBusinessLogic), "Deleting xml from document.");
                DocumentUtility.DeleteXmlFromInteropDocument(wordApplication.ActiveDocument, repository.EvlenoSchema.SchemaUri);
            }

            #region Rich Controls disappear if its row is above the row whose content is changed
            // The rich-text workaround is limited to controls whose Id is a key in
            // targetXpathsCollection.
            if (repository.KeepControlsBinding && !ignoreRichText && repository.OfficeVersion > 14)
            {
                try
                {
                    List<BaseContentControl> originalRepositoryControls = new List<BaseContentControl>();
                    foreach (DictionaryEntry entry in targetXpathsCollection)
                    {
                        // Keys are compared as strings with control Ids, and the first matching
                        // control is taken; keys without a control are skipped.
                        var control = repositoryControls.FirstOrDefault(bcc => entry.Key.ToString() == bcc.Id);
                        if (control != null)
                        {
                            originalRepositoryControls.Add(control);
                        }
                    }

                    long richControlsBugStart = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "Rich Controls Bug Handling.");
                    foreach (RichTextContentControl richTextContentControl in originalRepositoryControls.FindAll(cc => cc is RichTextContentControl))
                    {
                        if (!richTextContentControl.IsShowingPlaceholder)
                        {
                            string wordOpenXml;
                            // Cached XML is used for unchanged, non-new controls. Since blanking
                            // below needs Dirty, only the live XML can trigger it.
                            if (!richTextContentControl.Dirty && richTextContentControl.MetaInfo != null && !richTextContentControl.MetaInfo.IsNew)
                            {
                                wordOpenXml = richTextContentControl.CachedValue;
                            }
                            else
                            {
                                wordOpenXml = richTextContentControl.Control.Range.WordOpenXML;
                            }

                            if (richTextContentControl.Dirty && XmlUtility.IsTableExistInLastParagraph(wordOpenXml))
                            {
                                richTextContentControl.SetPlaceHolder();
                                richTextContentControl.Control.Range.Text = string.Empty;
                            }
                        }
                    }

                    LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), richControlsBugStart, "Rich Controls Bug Handling.");
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {
                }
            }
            #endregion
            // After the workaround, a rootless XML ends here with true and no mapping.
            if (xmlDocument == null || xmlDocument.Root == null)
            {
                return true;
            }

            string prefixOfNamespace = xmlDocument.Root.GetPrefixOfNamespace(schema.SchemaUri);
            SetContentControlMapping(repositoryControls, wordApplication.ActiveDocument.CustomXMLParts, targetXpathsCollection, schema, prefixOfNamespace, repository);
            // Only when bindings are kept are XPaths recomputed and the supplied controls flagged
            // as XML-generated.
            if (repository.KeepControlsBinding)
            {
                new SmartOfficeBusinessLogic(wordApplication, PropertyXmlNamespace).SetControlXpath(repository);
                repositoryControls.ForEach(cc =>
                {
                    cc.MetaInfo.IsXmlGenerated = true;
                });
            }

            LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), start, "SetMappingForNewControls");
            return true;
        }

        /// <summary>
        /// Gets the custom xml part for mapping and assigns xpath of content controls.
        /// </summary>
        /// <remarks> Assumptions:
        /// 1. Number of content controls in both repository and document is same.
        /// 2. Order of content controls on document and repository also matches.
        /// </remarks>
        public static void SetContentControlMapping(List<BaseContentControl> repositoryControls, Microsoft.Office.Core.CustomXMLParts customXmlParts, Hashtable hashTable, Schema schema, string prefixOfNamespace, ContentControlRepository repository)
        {
            // Finds the custom XML part whose namespace equals the schema URI and maps the
            // hashtable's controls into it. The namespace string has the form XmlNs + prefix +
            // "='" + URI + "'"; for example, prefix ns0 gives XmlNs + "ns0='" + URI + "'".
            // Exceptions are swallowed.
            long start = LoggingHelper.LogOperationStart(typeof(SmartOfficeBusinessLogic), "SetContentControlMapping");
            try
            {
                string namespaceMapping = XmlNs + prefixOfNamespace + "='" + schema.SchemaUri + "'";
                IEnumerable<Microsoft.Office.Core.CustomXMLPart> xmlParts = customXmlParts.Cast<Microsoft.Office.Core.CustomXMLPart>();
                Microsoft.Office.Core.CustomXMLPart customXmlPart = null;
                // If several parts share the schema URI, the last one in the collection wins.
                foreach (Microsoft.Office.Core.CustomXMLPart xmlPart in xmlParts)
                {
                    if (xmlPart.NamespaceURI == schema.SchemaUri)
                    {
                        customXmlPart = xmlPart;
                    }
                }

                // With no matching part, nothing is mapped; the finally block still releases the
                // parts.
                if (customXmlPart == null)
                {
                    return;
                }

                Microsoft.Office.Core.CustomXMLPart xmlPart1 = customXmlPart;
                SetXpathContentControl(
                    repositoryControls,
                    hashTable,
                    repository,
                    xmlPart1,
                    namespaceMapping);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Every COM object in the parts collection, including the matched part, is fully
                // released after mapping, so no caller may keep using these parts afterwards. A
                // forced collection follows.
                foreach (object o in customXmlParts)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(o)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(o);
                }

                hashTable = null;
                GC.Collect(); // Collect garbage
                LoggingHelper.LogOperationEnd(typeof(SmartOfficeBusinessLogic), start, "SetContentControlMapping");
            }
        }

        private static void SetXpathContentControl(List<BaseContentControl> repositoryControls, Hashtable hashTable, ContentControlRepository repository, Microsoft.Office.Core.CustomXMLPart customXmlPart, string namespaceMapping)
        {
            // Keys are cast to string, so a key of any other type throws here.
            IEnumerator keys = hashTable.Keys.GetEnumerator();
            while (keys.MoveNext())
            {
                string controlId = (string)keys.Current;
                if (!hashTable.ContainsKey(controlId))
                {
                    continue;
                }

                // Entries whose value is not a string are skipped. For example, {"c1":
                // "/ns0:root/ns0:title"} maps the first control with Id "c1" to that XPath.
                if (hashTable[controlId] is string xpath)
                {
                    BaseContentControl control = repositoryControls.FirstOrDefault(cc => controlId == cc.Id);
                    // Ids without a matching control are ignored. The mapping string is either a
                    // full namespace declaration or a bare prefix, depending on the caller.
                    control?.SetMapping(xpath, repository, customXmlPart, namespaceMapping);
                }
            }
        }

        /// <summary>
        /// Cleans up the paragraph after a control's content. It looks at the position one
        /// character past the end of the control's last paragraph; for example, an end of 120 gives
        /// position 121. If the paragraph there is a single space plus a paragraph mark, the
        /// control's last paragraph is reset when blank, auto-formatted, and the following
        /// paragraph is deleted.
        /// </summary>
        private static void HandleExtraHeadingBulletInLastParagraph(Microsoft.Office.Interop.Word.ContentControl control)
        {
            string lastParaText;
            string firstParaText = control.Range.Paragraphs.First.Range.Text;
            int newParaStart = control.Range.Paragraphs.Last.Range.End + 1;
            Range newRange = control.Application.ActiveDocument.Range(newParaStart, newParaStart);
            if (newRange != null)
            {
                // " \r" is a space followed by Word's paragraph mark.
                if (newRange.Paragraphs.Last.Range.Text == " \r")
                {
                    Paragraph lastPara = control.Range.Paragraphs.Last;
                    lastParaText = lastPara.Range.Text;
                    // A paragraph counts as blank when it is exactly " \r", null, or only
                    // whitespace containing a paragraph mark, such as "\r" or "  \r".
                    if (lastParaText == " \r" || lastParaText == null || (lastParaText.Contains("\r") && string.IsNullOrWhiteSpace(lastParaText)))
                    {
                        // The style name is resolved through the current culture so that it
                        // matches the local name of the Normal style.
                        lastPara.Range.set_Style(EVLENO.Utility.ResourceReaderUtility.GetCurrentCultureValue("Normal"));
                    }

                    lastPara.Range.AutoFormat();
                    newRange.Paragraphs.Last.Range.Delete();
                }
                else
                {
                    // Otherwise, the paragraph at the end position of the control's last paragraph
                    // is checked for a lone ".\r". When found, the same reset and auto-format run,
                    // and the paragraph at the earlier position past the end is deleted.
                    int currentParaEnd = control.Range.Paragraphs.Last.Range.End;
                    Range currentRange = control.Application.ActiveDocument.Range(currentParaEnd, currentParaEnd);
                    if (currentRange != null && currentRange.Paragraphs.Last.Range.Text == ".\r")
                    {
                        Paragraph lastPara = control.Range.Paragraphs.Last;
                        lastParaText = lastPara.Range.Text;
                        if (lastParaText == " \r" || lastParaText == null || (lastParaText.Contains("\r") && string.IsNullOrWhiteSpace(lastParaText)))
                        {
                            lastPara.Range.set_Style(EVLENO.Utility.ResourceReaderUtility.GetCurrentCultureValue("Normal"));
                        }

                        lastPara.Range.AutoFormat();
                        newRange.Paragraphs.Last.Range.Delete();
                    }
                }
            }
        }
    }
}
