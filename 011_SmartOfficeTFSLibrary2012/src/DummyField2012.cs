/*
 * Provides a synthetic field that has no server field behind it, built from a name, a field type
 * and the owning work item wrapper. Its names derive from the given name, it never reports allowed
 * values, and writes to its value are discarded. For the Attachments type, reading the value
 * renders the work item's attachments, newest first, as an HTML table.
 */
using SmartOffice.TFSLibrary;
namespace SmartOffice.TFSLibrary2012
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using TFSLibrary;

    internal class DummyField2012 : Field2012
    {
        private readonly WorkItemWrapper _workItemWrapper;

        /// <summary>
        /// Goes through the protected base constructor, which only records the type and leaves the
        /// base field null, so FieldType falls back to the type given here.
        /// </summary>
        public DummyField2012(string dummyFieldName, WorkItemFieldType fieldType, WorkItemWrapper workItemWrapper)
            : base(fieldType)
        {
            _workItemWrapper = workItemWrapper;
            DummyFieldName = dummyFieldName;
        }

        public string DummyFieldName { get; private set; }

        // Name, reference name and enum flag come from the dummy field itself, as there is no
        // server field behind it.
        public override string Name
        {
            get { return DummyFieldName; }
        }

        public override string ReferenceName
        {
            // For example, a name of Attachments gives the reference name torraRix.Attachments.
            get { return "torraRix." + DummyFieldName; }
        }

        public override bool IsEnumTypeField
        {
            get { return false; }
        }

        public override object Value
        {
            get
            {
                StringBuilder strBuilder = new StringBuilder();
                if (FieldType == WorkItemFieldType.Attachments)
                {
                    // Sorted on AttachedTime descending, so the most recent attachment forms the
                    // first data row after the header.
                    List<AttachmentWrapper> attwrap = _workItemWrapper.Attachments.ToList().OrderByDescending(wrapper => wrapper.AttachedTime).ToList();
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
                    foreach (var wrapper in attwrap)
                    {
                        strBuilder.Append("<tr>");
                        strBuilder.Append("<td>");
                        // Uri, name and comment are HTML-encoded, so characters such as < or
                        // quotes come out as entities rather than markup; Length and AttachedTime
                        // are appended in their default string form.
                        strBuilder.Append("<a href=\"" + WebUtility.HtmlEncode(Convert.ToString(wrapper.Uri)) + "\">" + WebUtility.HtmlEncode(Convert.ToString(wrapper.Name)) + "</a>");
                        strBuilder.Append("</td>");
                        strBuilder.Append("<td>");
                        strBuilder.Append(wrapper.Length);
                        strBuilder.Append("</td>");
                        strBuilder.Append("<td>");
                        strBuilder.Append(wrapper.AttachedTime);
                        strBuilder.Append("</td>");
                        strBuilder.Append("<td>");
                        strBuilder.Append(WebUtility.HtmlEncode(Convert.ToString(wrapper.Comment)));
                        strBuilder.Append("</td>");
                        strBuilder.Append("</tr>");
                    }

                    strBuilder.Append("</table>");
                    strBuilder.Append("</body>");
                    strBuilder.Append("</html>");
                }

                // Returns the StringBuilder object itself, not a string; for any type other than
                // Attachments it is empty.
                return strBuilder;
            }

            // Assignments are dropped, and each read rebuilds the value from the wrapper's
            // attachments.
            set
            {
            }
        }

        /// <summary>
        /// Reads a public property by name through reflection; an unknown name makes GetProperty
        /// return null, and the next call then throws.
        /// </summary>
        public static object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        private class AttachmentComparer : IComparer<AttachmentWrapper>
        {
           /// <summary>
           /// Orders attachments by AttachedTime, earlier first.
           /// </summary>
           public int Compare(AttachmentWrapper x, AttachmentWrapper y)
           {
               return x.AttachedTime.CompareTo(y.AttachedTime);
           }
         }
    }
}
