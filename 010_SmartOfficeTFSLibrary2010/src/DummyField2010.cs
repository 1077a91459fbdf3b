/*
 * Supplies a field with no server field behind it, built from a name, a field type and a work item
 * wrapper. Reading Value for the attachment type renders the work item's attachments as an HTML
 * table, newest first. Each row shows a linked name, the size, the attach time and the comment.
 * Any other type yields an empty builder. Writes to Value are discarded, so the content always
 * reflects the current attachments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2010
{
    class DummyField2010 : Field2010
    {
        /// <summary>
        /// Attachments are read from this wrapper on every Value read, so the table is rebuilt each
        /// time and nothing is cached.
        /// </summary>
        private readonly WorkItemWrapper _workItemWrapper;
        public string DummyFieldName { get; private set; }
        /// <summary>
        /// Goes through the protected base constructor, which leaves the base without a server
        /// Field, so FieldType reports the type given here.
        /// </summary>
        public DummyField2010(string dummyFieldName,WorkItemFieldType fieldType, WorkItemWrapper workItemWrapper)
            : base(fieldType)
        {
            _workItemWrapper = workItemWrapper;
            DummyFieldName = dummyFieldName;
        }
        // Name, reference name and enum flag come from the dummy field itself, as there is no
        // server field behind it.
        public override string Name
        {
            get { return DummyFieldName; }
        }
        public override string ReferenceName
        {
            // Prefixes the dummy name with a fixed string, so a dummy named Foo has a reference
            // name that ends in ".Foo".
            get { return "torraRix." + DummyFieldName; }
        }
        public override bool IsEnumTypeField
        {
            get { return false; }
        }
        public override Object Value
        {
            get
            {
                StringBuilder strBuilder = new StringBuilder();

                if (FieldType == WorkItemFieldType.Attachment)
                {
                    // OrderByDescending is stable, so attachments with equal AttachedTime keep
                    // their collection order beneath the newer ones.
                    var attachmentWrappers =
                        _workItemWrapper.Attachments.ToList()
                            .OrderByDescending(wrapper => wrapper.AttachedTime)
                            .ToList();
                    strBuilder.Append("<html>");
                    strBuilder.Append("<body>");
                    strBuilder.Append("<table>");
                    strBuilder.Append("<tr>");
                    strBuilder.Append("<td>");
                    strBuilder.Append("<b>Name</b>");
                    strBuilder.Append("</td>");
                    strBuilder.Append("<td>");
                    strBuilder.Append("<b>Size</b>");
                    strBuilder.Append("</td>");
                    strBuilder.Append("<td>");
                    strBuilder.Append("<b>DateAttached</b>");
                    strBuilder.Append("</td>");
                    strBuilder.Append("<td>");
                    strBuilder.Append("<b>Comments</b>");
                    strBuilder.Append("</td>");
                    strBuilder.Append("</tr>");
                    foreach (var attachmentWrapper in attachmentWrappers)
                    {
                        strBuilder.Append("<tr>");
                        strBuilder.Append("<td>");
                        // The URI and name are HTML-encoded so that quotes or angle brackets in
                        // them cannot break the anchor or the table markup.
                        strBuilder.Append("<a href=\"" + WebUtility.HtmlEncode(Convert.ToString(attachmentWrapper.Uri)) + "\">" +
                                          WebUtility.HtmlEncode(Convert.ToString(attachmentWrapper.Name)) + "</a>");
                        strBuilder.Append("</td>");
                        strBuilder.Append("<td>");
                        // Length and AttachedTime are appended in their default text form without
                        // encoding.
                        strBuilder.Append(attachmentWrapper.Length);
                        strBuilder.Append("</td>");
                        strBuilder.Append("<td>");
                        strBuilder.Append(attachmentWrapper.AttachedTime);
                        strBuilder.Append("</td>");
                        strBuilder.Append("<td>");
                        strBuilder.Append(WebUtility.HtmlEncode(Convert.ToString(attachmentWrapper.Comment)));
                        strBuilder.Append("</td>");
                        strBuilder.Append("</tr>");
                    }

                    strBuilder.Append("</table>");
                    strBuilder.Append("</body>");
                    strBuilder.Append("</html>");
                }
                // Returns the StringBuilder itself rather than a string, so callers get an object
                // whose ToString gives the markup.
                return strBuilder;
            }
            set { }
        }
        private class AttachmentComparer : IComparer<AttachmentWrapper>
        {
            public int Compare(AttachmentWrapper x, AttachmentWrapper y)
            {
                return x.AttachedTime.CompareTo(y.AttachedTime);
            }
        }

        /// <summary>
        /// Looks up a public instance property by name through reflection and returns its boxed
        /// value.
        /// </summary>
        public static object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }
    }
}
