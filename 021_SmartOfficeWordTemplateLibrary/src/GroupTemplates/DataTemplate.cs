/*
 * Turns a data context tag into a Word content control. ApplyTemplate first assigns the tag a
 * group id, and a parent id if it has none. It then calls
 * TemplateUtility.CreateEditableRangeInTable, which inside a table inserts extra paragraphs and
 * may replace the tag's Range. Only after that does it pick a control kind from the XSD element's
 * type. Each step is bracketed by start and end log calls.
 */
using System;
using EVLENO.XSD;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using Microsoft.Office.Interop.Word;

namespace SmartOffice.Word.TemplateLibrary.GroupTemplates
{
    /// <summary>
    /// DataTemplate
    /// </summary>
    public class DataTemplate
    {
        /// <summary>
        /// Applies the template
        /// </summary>
        /// <param name="dataContextTag">The Datacontext</param>
        public static void ApplyTemplate(DataContextTag dataContextTag)
        {
            // startTime is handed back to LogOperationEnd at the end, so the logged duration
            // covers all steps.
            var startTime = LoggingHelper.LogOperationStart(typeof(DataTemplate), "ApplyTemplate");

            GroupManager.SetGroupId(dataContextTag);
            // An existing parent id is kept; one is assigned only when it is missing.
            if (dataContextTag.ParentId == null)
            {
                GroupManager.SetParentId(dataContextTag);
            }

            // Creates Editable Range inside table
            TemplateUtility.CreateEditableRangeInTable(dataContextTag);
            
            // Creates Control based on the Type of the content Control.
            CreateControlBasedOnType(dataContextTag.Element.XsdTag, dataContextTag);
            
            LoggingHelper.LogOperationEnd(typeof(DataTemplate), startTime, "ApplyTemplate");
        }

        #region Private Methods

        /// <summary>
        /// Creates the Control Based on Type.
        /// </summary>
        /// <param name="childTag">The Child Tag</param>
        /// <param name="childDataContextTag">The Child Datacontext.</param>
        /// <param name="isBullet">Set True if we are creating Bulleted Controls</param>
        /// <returns>The Base Content Control</returns>
        private static BaseContentControl CreateControlBasedOnType(XsdTag childTag, DataContextTag childDataContextTag, bool isBullet = false)
        {
            // Checks run in a fixed priority: date, then base64Binary picture, boolean checkbox,
            // enum dropdown, and plain text otherwise. An element matching several checks gets the
            // first one. ApplyTemplate discards the returned control.
            var startTime = LoggingHelper.LogOperationStart(typeof(DataTemplate), "CreateControlBasedOnType");
            BaseContentControl result;
            if (!isBullet)
            {
                if (childTag.XsdElement.IsDateType)
                {
                    result = new DateContentControl(childDataContextTag);
                }
                else if (childTag.XsdElement.BaseType.Equals("base64Binary"))
                {
                    result = new PictureContentControl(childDataContextTag);
                }
                else if (childTag.XsdElement.IsBoolean)
                {
                    result = new CheckBoxContentControl(childDataContextTag);
                }
                else if(childTag.XsdElement.Type != null && childTag.XsdElement.Type.IsEnum)
                {
                    result = new DropdownContentControl(childDataContextTag);
                }
                else
                {
                    result = new SimpleTextContentControl(childDataContextTag);
                }
            }
            else
            {
                // Add paragraph to list as child range
                Paragraph childRangePara = childDataContextTag.WordSmartApplication.ActiveDocument.Paragraphs.Add(childDataContextTag.Range.Paragraphs.Last.Range);
                childRangePara.Range.Text = string.Empty;
                // The default bullet is applied only when the paragraph is not already in a list,
                // so existing numbering is kept.
                if (childRangePara.Range.ListFormat.ListType == WdListType.wdListNoNumbering)
                {
                    childRangePara.Range.ListFormat.ApplyBulletDefault(WdDefaultListBehavior.wdWord10ListBehavior);
                }
                // The recursive call uses the default isBullet of false, so it runs the type
                // checks once and does not recurse again.
                result = CreateControlBasedOnType(childTag, childDataContextTag);
            }

            // On the bullet path the inner call logs its own start and end as well, so this
            // operation is logged twice.
            LoggingHelper.LogOperationEnd(typeof(DataTemplate),startTime, "CreateControlBasedOnType");

            return result;
        }  
        
        #endregion
    }
}
