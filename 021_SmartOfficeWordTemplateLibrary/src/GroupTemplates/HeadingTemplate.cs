/*
 * Inserts a heading for a data element into a Word document and then lets the child templates add
 * their content after it. ApplyTemplate first looks for a content-control group around the current
 * paragraph. If it finds one, it moves the insertion point to a new paragraph after that group's
 * last control. One of three branches then writes and styles the heading: in ordinary text, after
 * a table, or inside a table cell. It leaves dataContext.Range collapsed just after the heading.
 * Every child then runs against that same dataContext. Finally, screening is switched back on and
 * read-only content controls that are not yet locked get locked.
 */
namespace SmartOffice.Word.TemplateLibrary.GroupTemplates
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MSWord = Microsoft.Office.Interop.Word;
    using NTemplate;
    using EVLENO.Domain.ContentControl.Word;
    using EVLENO.Utility;

    /// <summary>
    /// A group template whose applicability and group status depend on all of its children, and
    /// which never takes part in match-based selection.
    /// </summary>
    internal class HeadingTemplate : BaseTemplate
    {
        /// <summary>
        /// Sets the static parameter definitions read through GetParamValue: a font, a heading
        /// style restricted to Heading1 or Heading2, and an IsList flag whose default value is
        /// "false".
        /// </summary>
        static HeadingTemplate()
        {
            Font = new SingleValueParameter(FontParam, CambriaHeadings);
            ParamValues = new string[] { Heading1, Heading2 };
            HeadingStyle = new MultiValueParameter(Style, ParamValues);
            IsBulletParam = new SingleValueParameter("IsList", "false");
        }

        public override bool IsGroupTemplate
        {
            get
            {
                // Seeded with true, so the result is true only when every child is a group
                // template, and also true when there are no children.
                return Children.Aggregate(true,
                                          (current, child) => current && child.IsGroupTemplate);
            }
        }

        public override bool IsApplicable(DataContextTag datacontext)
        {
            // Same conjunction as IsGroupTemplate: any child that rejects the context makes the
            // whole heading inapplicable, while an empty child list yields true.
            return Children.Aggregate(true,
                                      (current, child) => current && child.IsApplicable(datacontext));
        }


        public override bool IsMatchApplicable(DataContextTag datacontext)
        {
            return false;
        }

        public override string ApplyTemplate(DataContextTag dataContext)
        {
            _isParaInsert = false;
            var startTime = LoggingHelper.LogOperationStart(typeof(HeadingTemplate), "ApplyTemplate");
            try
            {
                // A failed check returns null before screening is switched off, so nothing needs
                // restoring; every later exit path calls ApplicationScreening with true.
                if (!CheckBeforeApply(dataContext))
                    return null;
                TemplateUtility.ApplicationScreening(dataContext.WordSmartApplication, false);
                // An element with no sub-elements gets no heading at all; the method still
                // restores screening and locks read-only controls before returning an empty
                // string.
                if (dataContext.Element.SubElements.Count == 0)
                {
                    LoggingHelper.LogOperationEnd(typeof(HeadingTemplate), startTime, "ApplyTemplate");
                    TemplateUtility.ApplicationScreening(dataContext.WordSmartApplication, true);
                    LockReadonlyContentControls(dataContext);
                    return String.Empty;
                }
                // The first paragraph of the incoming range is used to work out which
                // content-control group, if any, the cursor sits in.
                MSWord.Paragraph paragraph = dataContext.Range.Paragraphs.First;
                MSWord.Range paraRange = paragraph.Range;
                ContentControlRepository contentcontrolrepository = dataContext.Repository as ContentControlRepository;
                string groupId = null;

                List<BaseContentControl> baseContentControls = contentcontrolrepository.BaseContentControls;
                // When the paragraph holds controls and no table, the group comes from the first
                // control that is not a building-block gallery, looked up in the repository; if
                // none qualifies, groupId stays null.
                if (paraRange.ContentControls.Count > 0 && paraRange.Tables.Count == 0)
                {
                    BaseContentControl cc = paraRange.ContentControls.Cast<MSWord.ContentControl>()
                        .Where(contentControl => contentControl.Type != MSWord.WdContentControlType.wdContentControlBuildingBlockGallery)
                        .Select(contentControl => contentcontrolrepository[contentControl])
                        .FirstOrDefault();

                    if (cc != null)
                        groupId = cc.GroupId;
                }
                else
                {
                    contentcontrolrepository.CachedRange = 1;
                    // Otherwise the paragraph lies between controls: the nearest control starting
                    // after it and the nearest starting before it must share a GroupId. Example:
                    // controls at 10 (group A) and 50 (group A) with the paragraph ending at 30
                    // give min 50, max 10 and groupId A; if the control at 50 were in group B,
                    // groupId would stay null. A control starting exactly at the paragraph end is
                    // in neither list.
                    List<BaseContentControl> list = baseContentControls.FindAll(c => c.StartRange > paraRange.End);
                    if (list.Any())
                    {
                        int min = list.Min(c => c.StartRange);
                        BaseContentControl baseCCMin = list.Find(b => b.StartRange == min);
                        List<BaseContentControl> listBCC = baseContentControls.FindAll(c => c.StartRange < paraRange.End);
                        if (listBCC.Any())
                        {
                            int max = listBCC.Max(c => c.StartRange);
                            BaseContentControl baseCCMax = listBCC.Find(b => b.StartRange == max);
                            if (baseCCMin != null && baseCCMax != null)
                            {
                                if (baseCCMin.GroupId == baseCCMax.GroupId)
                                    groupId = baseCCMin.GroupId;
                            }
                        }
                    }
                }

                // Once a group is known, the heading must go after the group's last control, taken
                // as the one with the highest StartRange, so it never splits the group.
                if (!string.IsNullOrEmpty(groupId))
                {
                    BaseContentControl baseCCMax = null;
                    List<BaseContentControl> lstBaseCC = baseContentControls
                        .Where(baseContentControl => baseContentControl.GroupId == groupId)
                        .ToList();

                    if (lstBaseCC.Count > 0)
                    {
                        int max = lstBaseCC.Max(t => t.StartRange);

                        baseCCMax = lstBaseCC.Find(b => b.StartRange == max);
                    }

                    MSWord.Range paraGroupRange = dataContext.Range;
                    int addRangeEnd = 0;
                    // With a table in the range, the position is one past the group's last
                    // control, or the end of the last table when no such control exists.
                    if (paraGroupRange.Tables.Count > 0)
                    {
                        MSWord.Table groupTable = paraGroupRange.Tables[paraGroupRange.Tables.Count];
                        if (baseCCMax != null)
                        {
                            // The +1 puts the new paragraph just past the control: a control
                            // ending at 120 gives a paragraph added at 121.
                            addRangeEnd = baseCCMax.EndRange + 1;
                        }
                        else
                        {
                            addRangeEnd = groupTable.Range.End;
                        }
                    }
                    else if (baseCCMax != null)
                    {
                        addRangeEnd = baseCCMax.EndRange + 1;
                    }
                    // addRangeEnd stays 0 when there is neither a table nor a group control, and
                    // dataContext.Range is then left as it was.
                    if (addRangeEnd > 0)
                    {
                        paraGroupRange = dataContext.WordSmartApplication.ActiveDocument.Range(addRangeEnd, addRangeEnd);
                        paraGroupRange = DocumentUtility.AddParagraph(dataContext.WordSmartApplication.Application, addRangeEnd, false).Range;
                        dataContext.Range = paraGroupRange;
                    }
                }
                string headingText = dataContext.Element.FieldName;
                // The three branches are: a range outside tables, a range starting at or after the
                // end of its first table, and a range inside a table cell.
                if (dataContext.Range.Tables.Count == 0)
                {
                    MSWord.Range prevRange = dataContext.Range;
                    //Start: Get paragraph for specified range
                    MSWord.Paragraph tempPara = dataContext.Range.Paragraphs[1];

                    // An empty paragraph (only a paragraph mark) with no controls is reused as the
                    // heading paragraph instead of adding a new one.
                    if (tempPara.Range.Text == "\r" && tempPara.Range.ContentControls.Count == 0)
                    {
                        prevRange = tempPara.Range;
                    }
                    else
                    {
                        // Otherwise the heading needs an empty paragraph to follow. One is added
                        // when the next paragraph is missing, has text or has controls, and the
                        // paragraph after the added one has its formatting reset. An existing
                        // empty next paragraph is taken as tempPara. Any exception is ignored, and
                        // tempPara keeps its current value.
                        prevRange = TemplateUtility.MoveCursorToEndOfLine(tempPara.Range);
                        try
                        {
                            MSWord.Paragraph nextPara = tempPara.Next();

                            if (nextPara == null || nextPara.Range.Text != "\r" || nextPara.Range.ContentControls.Count != 0)
                            {
                                MSWord.Paragraphs tempparagraphs = prevRange.Paragraphs;
                                MSWord.Paragraph addedPara = tempparagraphs.Add();
                                addedPara.Next().Reset();
                            }
                            else if (nextPara != null && !string.IsNullOrEmpty(nextPara.Range.Text))
                            {
                                tempPara = nextPara.Range.Document.Range(nextPara.Range.Start, nextPara.Range.Start).Paragraphs.First;
                            }
                            else if (nextPara != null)
                            {
                                tempPara = nextPara;
                            }
                        }
                        catch
                        {
                        }
                    }

                    MSWord.Range range = tempPara.Range;

                    if (range.ListFormat.ListType != MSWord.WdListType.wdListNoNumbering)
                    {
                        range.ListFormat.ApplyBulletDefault();
                    }
                    prevRange = TemplateUtility.MoveCursorToEndOfLine(range);
                    //End: Get paragraph for specified range
                    //Start: Insert paragraph as per specified template type 
                    //put heading inline
                    SetContent(prevRange, tempPara, headingText, dataContext);
                    // Refresh Range To get current paragraph
                    tempPara = prevRange.Paragraphs[1];
                    // The style comes from the HeadingStyle parameter translated through the
                    // resources, falling back to the translated Heading1. A nonzero GroupLevel
                    // overrides it: GroupLevel 3 looks up the resource key "Heading3".
                    var heading = ResourceReaderUtility.GetCurrentCultureValue(GetParamValue(HeadingStyle));
                    string templateHeadingString = ResourceReaderUtility.GetCurrentCultureValue("Heading1");
                    string styleToApply = !string.IsNullOrEmpty(heading) ? heading : String.Format("{0}", templateHeadingString);

                    if (dataContext.GroupLevel != 0)
                    {
                        styleToApply = ResourceReaderUtility.GetCurrentCultureValue("Heading" + dataContext.GroupLevel);
                    }
                    tempPara.set_Style(styleToApply);

                    bool isBulletFormat;
                    // An unparsable IsList value leaves isBulletFormat false, the same as the
                    // default.
                    bool.TryParse(GetParamValue(IsBulletParam), out isBulletFormat);

                    // For list headings, numbering is applied only when the paragraph is not yet
                    // in a list and the configuration flag is set. It uses GroupLevel, or level 1
                    // when GroupLevel is 0 or less, and passes !FirstChild as the last argument.
                    // In every case a paragraph is then inserted after the heading to receive the
                    // following content.
                    if (isBulletFormat)
                    {
                        if (tempPara.Range.ListFormat.ListType == MSWord.WdListType.wdListNoNumbering)
                        {
                            if (ResourceReaderUtility.ReadBooleanFromConfiguration(ConfigurationValues.IsSDOSelected))
                            {
                                // Apply List Template
                                if (dataContext.GroupLevel > 0)
                                {                                    
                                        TemplateUtility.ApplyNumberTemplateSettings(tempPara.Range, dataContext.GroupLevel, true, !dataContext.FirstChild);                                 
                                }
                                else
                                {
                                        TemplateUtility.ApplyNumberTemplateSettings(tempPara.Range, 1, true, !dataContext.FirstChild);                                 
                                }
                            }
                            tempPara = TemplateUtility.InsertParagraph(tempPara.Range);
                        }
                        else
                        {
                            tempPara = TemplateUtility.InsertParagraph(tempPara.Range);
                        }                        
                    }
                    // From here prevRange is the end of the paragraph after the heading for list
                    // headings, or the end of the heading paragraph itself otherwise.
                    prevRange = TemplateUtility.MoveCursorToEndOfLine(tempPara.Range);

                    if (prevRange.ListFormat.ListTemplate != null)
                    {
                        TemplateUtility.ClearParagraphFormatting(prevRange);
                    }
                    //End: Insert paragraph as per specified template type 
                    //Start:Apply numbering
                    if (!isBulletFormat && prevRange.ListFormat.ListType != MSWord.WdListType.wdListNoNumbering)
                    {
                        prevRange.ListFormat.ApplyNumberDefault();
                    }
                    //End:Apply numbering
                    //Start Heading & Body Content
                    dataContext.Range = prevRange;
                    //Get Next heading to align heading text
                    if (tempPara.Range.ListFormat.ListType == MSWord.WdListType.wdListOutlineNumbering && dataContext.Range.ParentContentControl == null)
                    {
                        // Under outline numbering outside a content control, a first child named
                        // "form" (case-insensitive) moves the range end two characters forward.
                        if (Children.FirstOrDefault() is ITemplate<DataContextTag, string> tempTemp && tempTemp.Name.ToLower() == "form".ToLower())
                        {
                            prevRange.End += 2;
                        }
                    }
                    // The range is collapsed to its start so that children insert at that point
                    // rather than replace selected text.
                    if (dataContext.Range.End > dataContext.Range.Start)
                    {
                        dataContext.Range.End = dataContext.Range.Start;
                    }
                }
                else if (dataContext.Range.Tables.Count > 0
                    && dataContext.Range.Start >= dataContext.Range.Tables[1].Range.End)
                {
                    // After a table, a new paragraph is inserted and the cursor moved to its end;
                    // the heading goes into the last paragraph of that range.
                    MSWord.Range prevRange = TemplateUtility.MoveCursorToEndOfLine(TemplateUtility.InsertParagraph(dataContext.Range).Range);
                    dataContext.Range = prevRange;

                    MSWord.Paragraph tableLastPara = dataContext.Range.Paragraphs
                                                                       .Cast<MSWord.Paragraph>().Last();
                    var rangeToInsert = SetContent(tableLastPara.Range, tableLastPara, headingText, dataContext);
                    tableLastPara = rangeToInsert.Paragraphs.First;
                    var headingtext = ResourceReaderUtility.GetCurrentCultureValue(GetParamValue(HeadingStyle));
                    string styleToApply = !string.IsNullOrEmpty(headingtext) ? headingtext : ResourceReaderUtility.GetCurrentCultureValue("Heading1");
                    if (dataContext.GroupLevel != 0)
                    {
                        styleToApply = ResourceReaderUtility.GetCurrentCultureValue("Heading" + dataContext.GroupLevel);
                    }
                    tableLastPara.set_Style(styleToApply);
                    // Apply List Template
                    if (tableLastPara.Range.ListFormat.ListType == MSWord.WdListType.wdListNoNumbering)
                    {
                        if (dataContext.GroupLevel > 0)
                        {
                                TemplateUtility.ApplyNumberTemplateSettings(tableLastPara.Range, dataContext.GroupLevel, true, true);
                        }
                        else
                        {
                                TemplateUtility.ApplyNumberTemplateSettings(tableLastPara.Range, 1, true, true);
                        }

                        tableLastPara = TemplateUtility.InsertParagraph(tableLastPara.Range);
                    }
                    var tableLastRange = TemplateUtility.MoveCursorToEndOfLine(tableLastPara.Range);
                    dataContext.Range = tableLastRange;
                }
                else
                {
                    // In a table cell the first cell is set to automatic preferred width. A
                    // paragraph is added when the first paragraph has text, and its start is
                    // recorded before CreateEditableRangeInTable so the heading paragraph can be
                    // found again by position.
                    Microsoft.Office.Interop.Word.Cell cell1 = dataContext.Range.Cells
                     .Cast<MSWord.Cell>().FirstOrDefault();
                    cell1.PreferredWidthType = Microsoft.Office.Interop.Word.WdPreferredWidthType.wdPreferredWidthAuto;
                    MSWord.Range tableCellRange = dataContext.Range;
                    MSWord.Paragraph tableParagraph = tableCellRange.Paragraphs.First;
                    if (!string.IsNullOrEmpty(tableParagraph.Range.Text))
                        tableParagraph = tableParagraph.Range.Paragraphs.Add();
                    int start = tableParagraph.Range.Start;
                    TemplateUtility.CreateEditableRangeInTable(tableParagraph);
                    MSWord.Paragraph headerParagraph = tableCellRange.Application.ActiveDocument.Range(start, start)
                                                 .Paragraphs.First;
                    // This branch uses the raw HeadingStyle value without resource translation and
                    // ignores GroupLevel; only the Heading1 fallback is translated.
                    headerParagraph.Range.Text = GeneralUtitlity.NormalizeByUpperCase(headingText);
                    var headingStyle = GetParamValue(HeadingStyle);
                    headerParagraph.set_Style(!string.IsNullOrEmpty(headingStyle) ? headingStyle : ResourceReaderUtility.GetCurrentCultureValue("Heading1"));
                    int end = headerParagraph.Range.End;
                    // Children start from a collapsed range at the end of the heading paragraph.
                    MSWord.Range newRange = tableCellRange.Application.ActiveDocument.Range(end, end);
                    dataContext.Range = newRange;
                }
                // All children receive the same dataContext object, so a Range change made by one
                // child is what the next child sees.
                foreach (var child in Children)
                {
                    child.ApplyTemplate(dataContext);
                }
                //Clearformatting at the end if rerquired.
                if ((dataContext.Range.Application.Selection.Range.Text == "\r") || (dataContext.Range.Application.Selection.Range.ContentControls.Count == 0))
                {
                    dataContext.Range.Application.Selection.ClearFormatting();

                    if (dataContext.Range.Application.Selection.Range.ListFormat.ListType != MSWord.WdListType.wdListNoNumbering)
                    {
                        dataContext.Range.Application.Selection.Range.ListFormat.ApplyBulletDefault();
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and screening restored, but execution continues, so the
                // caller still gets an empty string and read-only controls are still locked.
                LoggingHelper.LogException(GetType(), ex);
                TemplateUtility.ApplicationScreening(dataContext.WordSmartApplication, true);
            }
            LoggingHelper.LogOperationEnd(typeof(HeadingTemplate), startTime, "ApplyTemplate");
            TemplateUtility.ApplicationScreening(dataContext.WordSmartApplication, true);

            ContentControlRepository ccRepository = dataContext.Repository as ContentControlRepository;

            if (ccRepository != null)
            {
                // Every repository control whose element is read-only but whose contents are
                // unlocked gets locked, matching LockReadonlyContentControls.
                List<BaseContentControl> listReadonlyCC = ccRepository.BaseContentControls.FindAll(cc => cc.Element.Readonly && !cc.Control.LockContents);
                if (listReadonlyCC.Count > 0)
                {
                    foreach (var cC in listReadonlyCC)
                    {
                        cC.Control.LockContents = true;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Locks the read-only fields that are not locked yet.
        /// </summary>
        private static void LockReadonlyContentControls(DataContextTag dataContext)
        {
            ContentControlRepository ccRepository = dataContext.Repository as ContentControlRepository;
            // A repository that is not a ContentControlRepository leaves all controls untouched.
            if (ccRepository == null)
                return;
            foreach (var cC in ccRepository.BaseContentControls.FindAll(cc => cc.Element.Readonly && !cc.Control.LockContents))
            {
                cC.Control.LockContents = true;
            }
        }

        /// <summary>
        /// Adds two paragraphs to the range and returns the range of the first, so a second empty
        /// paragraph always follows it.
        /// </summary>
        private static MSWord.Range InsertPara(MSWord.Range range)
        {
            MSWord.Paragraph tParagraph = range.Paragraphs.Add();
            range.Paragraphs.Add();
            return tParagraph.Range;
        }

        /// <summary>
        /// Replaces the range text with the normalized name followed by the paragraph's current
        /// text, or the name alone when that text is null, and returns the same range. The method
        /// is virtual so derived templates can change how the heading text is written.
        /// </summary>
        protected virtual MSWord.Range SetContent(MSWord.Range range, MSWord.Paragraph paragraph, string name, DataContextTag dataContextTag)
        {
            range.Text = paragraph.Range.Text != null ?
                GeneralUtitlity.NormalizeByUpperCase(name) + paragraph.Range.Text :
                GeneralUtitlity.NormalizeByUpperCase(name);

            return range;
        }

        /// <summary>
        /// Adds nothing to the base check and only delegates to it.
        /// </summary>
        internal override bool CheckBeforeApply(DataContextTag datacontext)
        {
            return base.CheckBeforeApply(datacontext);
        }
    }
}
