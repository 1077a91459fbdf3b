/*
 * Builds and caches a dash-separated position path for one element. A parentless element uses its
 * index in the schema's root elements, and a child appends its index in the parent's SubElements
 * to the parent's path. For example, a root at 0 whose child sits third in SubElements gets "0-2",
 * and GroupTag strips the last segment to give "0".
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace EVLENO.XSD
{
    public class XsdTag : ICloneable
    {
        private string _tagString;
        public Element XsdElement { get; private set; }
        public Attribute XsdAttribute { get; private set; }

        /// <summary>
        /// Recomputed on each read while empty, so a failed or empty build is retried.
        /// </summary>
        public string TagString
        {
            get
            {
                if (string.IsNullOrEmpty(_tagString))
                {
                    CreateXsdTag();
                }
                return _tagString;
            }

        }
        public XsdTag(Element xElement)
        {
            XsdElement = xElement;

        }

        /// <summary>
        /// A tag with no dash after its first character, such as "0" or "-1", gives an empty group.
        /// </summary>
        public string GroupTag
        {
            get
            {
                if (TagString != null)
                {
                    var lastIndexOf = TagString.LastIndexOf("-");
                    if (lastIndexOf > 0)
                    {
                        return TagString.Substring(0, lastIndexOf);
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the parent's tag first through recursion. An element missing from its list gets
        /// -1, a parentless element without a type gets an empty tag, and any exception leaves the
        /// tag unset.
        /// </summary>
        private void CreateXsdTag()
        {
            try
            {
                if (XsdElement.ParentElement == null)
                {
                    if (XsdElement.Type != null)
                    {
                        int num = XsdElement.Schema.RootElements.IndexOf(XsdElement);
                        _tagString = num.ToString(CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        _tagString = string.Empty;
                    }
                }
                else
                {
                    var wPaarentTag = XsdElement.ParentElement.XsdTag.TagString;
                    int wIndex = XsdElement.ParentElement.SubElements.IndexOf(XsdElement);
                    var wRetItem = wPaarentTag + "-" + wIndex;
                    _tagString = wRetItem;
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// The copy shares the element but starts without a cached string.
        /// </summary>
        public object Clone()
        {
            return new XsdTag(XsdElement);
        }
    }
}
