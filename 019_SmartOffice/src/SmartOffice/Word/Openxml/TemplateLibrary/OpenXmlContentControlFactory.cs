/*
 * Builds a content control for a schema element by testing the element's type flags in a fixed
 * order and creating the first matching control class. It then sets the properties every control
 * shares: whether a paragraph is created inside it, the repository, and a tag. For the data
 * context's hyperlink element only, it also sets the target URI and the table-template flag.
 * SetPlaceHolder runs last, after all of these are assigned.
 */
using System;
using DocumentFormat.OpenXml.Packaging;
using SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls;
using SmartWordInterface;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.XSD;
using BaseContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.BaseContentControl;
using CheckBoxContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.CheckBoxContentControl;
using DateContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.DateContentControl;
using DropdownContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.DropdownContentControl;
using PictureContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.PictureContentControl;
using RichTextContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.RichTextContentControl;
using SimpleTextContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.SimpleTextContentControl;
using TabularRichTextContentControl = SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls.TabularRichTextContentControl;

namespace SmartOffice.Word.OpenXml.TemplateLibrary
{
    public static class OpenXmlContentControlFactory
    {
        /// <summary>
        /// Compared with element.BaseType to decide whether the element gets a picture control.
        /// </summary>
        private const string XsBase64Binary = "base64Binary";

        public static BaseContentControl GetContentControlBasedOnType(Element element, WordprocessingDocument document, GenericControlRepository repository, DataContextTag dataContext = null, bool isTableTemplate = false, bool createParaInControl = true)
        {
            BaseContentControl baseContentControl;
            SimpleType simpleType = null;

            if (element.Type != null)
            {
                // The as-cast gives null when Type is not a SimpleType, and the system-field test
                // below is then skipped.
                simpleType = element.Type as SimpleType;
            }

            // The first branch that matches wins, so an element flagged both as a date and as a
            // boolean becomes a date control.
            if (element.IsDateType)
            {
                baseContentControl = new DateContentControl(element);
            }
            else if (element.BaseType != null && element.BaseType.Equals(OpenXmlContentControlFactory.XsBase64Binary))
            {
                baseContentControl = new PictureContentControl(element);
            }
            else if (element.IsBoolean)
            {
                baseContentControl = new CheckBoxContentControl(element);
            }
            else if ((element.Type != null && element.Type.IsEnum) || (simpleType != null && simpleType.IsSystemField))
            {
                baseContentControl = new DropdownContentControl(element);
            }
            else if (element.IsHtml)
            {
                // A MaxOccur of exactly 1 gives a rich text control, and any other value, such as
                // 0 or 5, gives the tabular variant.
                if (element.MaxOccur == 1)
                {
                    baseContentControl = new RichTextContentControl(element);
                }
                else
                {
                    baseContentControl = new TabularRichTextContentControl(element);
                }
            }
            else
            {
                // This fallback is the only branch whose constructor receives the document.
                baseContentControl = new SimpleTextContentControl(element, document);
            }

            baseContentControl.CreateParaInControl = createParaInControl;

            baseContentControl.Repository = repository;
            // With TemplateGuid "G" and a TagString "T", the tag becomes "G,T"; a null repository
            // throws here.
            baseContentControl.Tag = repository.TemplateGuid + "," + element.XsdTag.TagString;

            // When this test fails, TargetUri and IsTableTemplate keep whatever values the control
            // already had.
            if (dataContext != null && element == dataContext.HyperlinkElement)
            {
                baseContentControl.TargetUri = dataContext.Hyperlink;
                baseContentControl.IsTableTemplate = isTableTemplate;
            }

            baseContentControl.SetPlaceHolder(document);

            return baseContentControl;
        }
    }
}
