/*
 * Stands in as a field that has no server field behind it. Its name comes from the constructor,
 * and its reference name adds a fixed prefix. For the Attachment type, reading Value builds an
 * HTML table of the owning work item's attachments on every read, so it reflects whatever the
 * wrapper holds at that moment. Any other type yields empty content. Writes to Value are
 * discarded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2013
{
    internal class DummyField2013 : Field2013
    {
        /// <summary>
        /// Work item whose Attachments collection the Value getter reads each time it runs.
        /// </summary>
        private readonly WorkItemWrapper _workItemWrapper;
        public string DummyFieldName { get; private set; }
        
        /// <summary>
        /// Calls the protected base constructor, which leaves the underlying field null. Because of
        /// that, FieldType returns the type passed here.
        /// </summary>
        public DummyField2013(string dummyFieldName, WorkItemFieldType fieldType,
            WorkItemWrapper workItemWrapper)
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
            // For example, a dummy name of "Attachments" gives the reference name
            // "torraRix.Attachments".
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
                StringBuilder result = new StringBuilder();
                // Only Attachment fields produce HTML. Every other field type gets an empty
                // StringBuilder back.
                if (FieldType == WorkItemFieldType.Attachment)
                {
                    // Copies the attachments into a list ordered newest first by AttachedTime.
                    // LINQ ordering is stable, so attachments with equal times keep their
                    // collection order.
                    List<AttachmentWrapper> myList = (from wrapper in
                                                      (from wrapper in _workItemWrapper.Attachments
                                                            select wrapper).ToList()
                                            orderby wrapper.AttachedTime descending
                                            select wrapper).ToList();
                    result.Append("<html>");
                    result.Append("<body>");
                    result.Append("<table>");

                    //Add header now
                    result.Append("<tr>");
                    result.Append("<td>");
                    result.Append("<b>Name</b>");
                    result.Append("</td>");
                    result.Append("<td>");
                    result.Append("<b>Size</b>");
                    result.Append("</td>");
                    result.Append("<td>");
                    result.Append("<b>DateAttached</b>");
                    result.Append("</td>");
                    result.Append("<td>");
                    result.Append("<b>Comments</b>");
                    result.Append("</td>");
                    result.Append("</tr>");

                    // Writes one table row per attachment. Name, Uri and comment are HTML-encoded;
                    // size and time are appended as their default text without encoding.
                    foreach (AttachmentWrapper attachment in myList)
                    {
                        result.Append("<tr>");
                        result.Append("<td>");
                        // Convert.ToString turns a null Uri into an empty string, so such a link
                        // gets an empty href.
                        result.Append("<a href=\"" + WebUtility.HtmlEncode(Convert.ToString(attachment.Uri)) + "\">" +
                                      WebUtility.HtmlEncode(attachment.Name) + "</a>");
                        result.Append("</td>");
                        result.Append("<td>");
                        result.Append(attachment.Length);
                        result.Append("</td>");
                        result.Append("<td>");
                        result.Append(attachment.AttachedTime);
                        result.Append("</td>");
                        result.Append("<td>");
                        result.Append(WebUtility.HtmlEncode(attachment.Comment));
                        result.Append("</td>");
                        result.Append("</tr>");
                    }
                    result.Append("</table>");
                    result.Append("</body>");
                    result.Append("</html>");
                }

                // Returns the StringBuilder object itself, not a string. Callers get the HTML
                // through its ToString.
                return result;
            }
            // Any assigned value is ignored, so the dummy field never changes.
            set
            {

            }
        }

        /// <summary>
        /// Reads a public property by name through reflection. An unknown name makes GetProperty
        /// return null, and the call then throws NullReferenceException.
        /// </summary>
        public static object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        /// <summary>
        /// Orders attachments by AttachedTime, oldest first.
        /// </summary>
        private class AttachmentComparer : IComparer<AttachmentWrapper>
        {
            public int Compare(AttachmentWrapper x, AttachmentWrapper y)
            {
                return x.AttachedTime.CompareTo(y.AttachedTime);
            }
        }
    }
}
