/*
 * Holds one detected group of document content: its heading, its elements, its child groups, and
 * both its temporary and its actual ids and parents. The only logic inspects NextElement, the
 * element following the group. That logic reports whether a content control comes next and returns
 * that control's id as text.
 */
#region NameSpaces
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
#endregion

namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    public class Group
    {
        public bool isForm { get; set; }
        public int TemporaryParentId { get; set; }
        public OpenXmlElement HeadingElement { get; set; }
        public List<OpenXmlElement> SubElements { get; set; }
        public List<SdtId> ControlIds { get; set; }
        public int Level { get; set; }
        public bool IsTagged { get; set; }

        /// <summary>
        /// SubElements and ChildGroups start empty. ControlIds stays null until a caller assigns
        /// it, as TableTemplate does.
        /// </summary>
        public Group()
        {
            SubElements = new List<OpenXmlElement>();
            ChildGroups = new List<Group>();
        }

        public List<Group> ChildGroups { get; set; }
        public int TemporaryId { get; set; }
        public OpenXmlElement ParentElement { get; set; }
        public Group ParentGroup { get; set; }
        public int ActualGroupId { get; set; }
        public bool IsList { get; set; }
        public SdtId TitleSdtId { get; set; }
        public SdtId DescriptionSdtId { get; set; }
        /// <summary>
        /// True when nothing follows, or when the next element is or contains a content control.
        /// </summary>
        public bool IsSmartContentAfter
        {
            get
            {
                if (NextElement == null || NextElement is SdtElement || NextElement.Descendants<SdtElement>().Any())
                    return true;
                else
                    return false;
            }
        }
        public OpenXmlElement NextElement { get; set; }

        public bool IsPublished { get; set; }

        public int ActualParentId { get; set; }
        /// <summary>
        /// Returns the id of the first content control at or inside NextElement, or an empty string
        /// if there is none. A null NextElement and any other exception also give an empty string.
        /// </summary>
        public string GetNextSmartControlId()
        {
            try
            {
                OpenXmlElement element = null;
                if (this.NextElement is SdtElement)
                {
                    element = this.NextElement;
                }
                else
                {
                    var sdtElement = this.NextElement.Descendants<SdtElement>().FirstOrDefault();
                    if (sdtElement != null)
                    {
                        element = sdtElement;
                    }
                }
                if (element != null)
                {
                    SdtId id = element.Descendants<SdtId>().FirstOrDefault();
                    if (id != null)
                    {
                        int idVal = (int)id.Val;
                        if (idVal < 0)
                        {
                            // Reinterprets the signed id's bits as unsigned, so -1 becomes
                            // "4294967295".
                            uint result = unchecked((uint)Convert.ToInt32(idVal));
                            return result.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            return idVal.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return String.Empty;
        }
    }
}
