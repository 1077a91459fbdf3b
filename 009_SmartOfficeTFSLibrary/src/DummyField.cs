/*
 * Exposes a synthetic work-item field whose value is HTML built from its owning work item, not
 * from stored data. The Value getter picks a builder by FieldType. Attachments become a table
 * sorted newest first. Links become a comma-separated run of anchors, one per distinct related
 * item ID, each pointing at a URL templated from the work item's own URI. Each result is built on
 * first read and cached in a StringBuilder, so later reads return that same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public class DummyField : FieldWrapper
    {
        public override string Name
        {
            get { return DummyFieldName; }
        }

        public override string ReferenceName
        {
            // The reference name is the display name with a fixed prefix, so two dummy fields with
            // the same name also share a reference name.
            get { return "torraRix." + DummyFieldName; }
        }

        public string DummyFieldName { get; private set; }
        private readonly WorkItemWrapper _workItemWrapper;

        public WorkItemWrapper WorkItemWrapper
        {
            get { return _workItemWrapper; }
        }

        public DummyField(string dummyFieldName, WorkItemFieldType fieldType, WorkItemWrapper workItemWrapper)
            : base(fieldType, workItemWrapper)
        {
            DummyFieldName = dummyFieldName;
            // The work item goes to the base constructor and is also stored here, where Value and
            // the builders read it through the WorkItemWrapper property.
            _workItemWrapper = workItemWrapper;
        }

        /// <summary>
        /// Per-instance caches, one for each field type, where null means not yet built. Once built
        /// they are never rebuilt, so attachments or links added to the work item afterwards do not
        /// show in this field's value.
        /// </summary>
        private StringBuilder _formattedAttachments;
        private StringBuilder _formattedLinks;
        public override object Value
        {
            get
            {
                // Stays null for any FieldType other than Attachment or Links, so Value returns
                // null for those.
                StringBuilder _fieldContentStr = null;
                switch (FieldType)
                {
                    case WorkItemFieldType.Attachment:
                        if (_formattedAttachments == null)
                        {
                            _formattedAttachments = new StringBuilder();
                            // When the work item has no attachments the builder appends nothing,
                            // so the cached value is an empty StringBuilder rather than null.
                            GetFormattedAttachmentTable(_formattedAttachments);
                        }
                        _fieldContentStr = _formattedAttachments;
                        break;
                    case WorkItemFieldType.Links:
                        if (_formattedLinks == null)
                        {
                            _formattedLinks = new StringBuilder();
                            // Turns the work item's own URI into a format template by swapping its
                            // ID for a placeholder. For work item 42, "...?id=42" becomes
                            // "...?id={0}", so every link reuses that address with the related ID.
                            var uri = WorkItemWrapper.WorkItemUri.AbsoluteUri.Replace("id=" + WorkItemWrapper.Id, "id={0}");
                            GetFormattedLinkIds(_formattedLinks, uri);
                        }
                        _fieldContentStr = _formattedLinks;
                        break;
                }
                return _fieldContentStr;
            }
            // Writes are ignored; the value is always computed from the work item.
            set { }
        }

        /// <summary>
        /// Orders links by end name descending, then keeps each related ID once, in first-seen
        /// order. For example, links Child→7, Parent→5 and Related→5 sort to Related 5, Parent 5,
        /// Child 7, giving anchors for 5 then 7 separated by ", ".
        /// </summary>
        private void GetFormattedLinkIds(StringBuilder sb, string formatedUri)
        {
            List<LinkWrapper> links = WorkItemWrapper.LinksCollection.ToList().OrderByDescending(wrapper => wrapper.LinkTypeEndName).ToList();
            var i = 0;

            List<int> groupLinks = links.Select(lw => lw.RelatedWorkItemId).Distinct().ToList();
            foreach (var linkId in groupLinks)
            {
                var webUri = string.Format(formatedUri, linkId);
                // The counter puts the separator before every anchor except the first.
                if (i > 0)
                    sb.Append(", ");
                sb.Append("<a href=" + webUri + ">" + linkId + "</a>");
                i++;
            }
        }

        /// <summary>
        /// Builds an HTML table with a header row and one row per link end name, in descending name
        /// order, listing that group's related IDs as comma-separated anchors; IDs repeated within
        /// a group are not merged. An empty link collection appends nothing.
        /// </summary>
        private void GetFormattedLinksTable(StringBuilder sb, string formatedUri)
        {
            var links = WorkItemWrapper.LinksCollection.ToList().OrderByDescending(wrapper => wrapper.LinkTypeEndName).ToList();
            if (links.Count() == 0) return;
            sb.Append("<html>");
            sb.Append("<body>");
            sb.Append("<table border ='1' style='border-collapse:collapse;table-layout:fixed;margin-left:0pt; width:100%;'>");
            sb.Append("<tr>");
            sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
            sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'>");
            sb.Append("<span style='font-family:'Calibri';font-weight:bold;font-size:12px;color:#000000;'>Link Type</span>");
            sb.Append("</p>");
            sb.Append("</td>");
            sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
            sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'>");
            sb.Append("<span style='font-family:'Calibri';font-weight:bold;font-size:12px;color:#000000;'>Work-Items IDs</span>");
            sb.Append("</p>");
            sb.Append("</td>");
            sb.Append("</tr>");            
            // GroupBy keeps groups in order of first appearance, so the descending sort above
            // decides the row order.
            var groupedByLinkType = links.GroupBy(lnk => lnk.LinkTypeEndName);
            foreach (var link in groupedByLinkType)
            {
                sb.Append("<tr>");
                sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;vertical-align:top;' align='left' valign='top'>");
                // The end name is HTML-encoded because it is inserted as cell text.
                sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'>" + WebUtility.HtmlEncode(link.Key) + "</p>");
                sb.Append("</td>");
                sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;vertical-align:top;' align='left' valign='top'>");
                var i = 0;
                foreach (var item in link)
                {
                    var webUri = string.Format(formatedUri, item.RelatedWorkItemId);
                    if (i > 0)
                        sb.Append(", ");
                    sb.Append("<a href=" + webUri + ">" + item.RelatedWorkItemId + "</a>");
                    i++;
                }
                sb.Append("</td>");
                sb.Append("</tr>");
            }
            sb.Append("</table>");
            sb.Append("</body>");
            sb.Append("</html>");
        }       

        /// <summary>
        /// Renders attachments newest first as an HTML table with a running number, the name linked
        /// to the attachment URI, and the attach time. With no attachments nothing is appended, not
        /// even the table shell.
        /// </summary>
        private void GetFormattedAttachmentTable(StringBuilder sb)
        {
            var attachments = WorkItemWrapper.Attachments.ToList().OrderByDescending(wrapper => wrapper.AttachedTime).ToList();
            if (attachments.Count() == 0) return;
            // The double quote is passed in as {0}, producing style="..." so the single quotes
            // around Calibri inside the value do not end the attribute.
            string style = string.Format(
                            "style={0}" +
                            "font-family:'Calibri';" +
                            "font-size:14.66667px;" +
                            "color:#000000;" +
                            "margin:0px 0px 0px 0px;" +
                            "text-align:left;" +
                            "text-indent:0px;" +
                            "padding:0px 0px 0px 0px;" +
                            "{0}", "\"");
            sb.Append("<html>");
            sb.Append("<body>");
            sb.Append("<table border ='1' style='border-collapse:collapse;table-layout:fixed;margin-left:0pt; width:100%;'>");
            sb.Append("<tr>");
            sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:49.2px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
            sb.Append("<p " + style + "><font face='Calibri'><b>#</b></font></p>");
            sb.Append("</td>");
            sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
            sb.Append("<p " + style + "><font face='Calibri'><b>Name</b></font></p>");
            sb.Append("</td>");
            sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
            sb.Append("<p " + style + "><font face='Calibri'><b>Date Attached</b></font></p>");
            sb.Append("</td>");
            sb.Append("</tr>");
            for (int i = 0; i < attachments.Count; i++)
            {                
                AttachmentWrapper attachWrapper = attachments[i];
                sb.Append("<tr>");
                sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:49.2px;vertical-align:top;' align='left' valign='top'>");
                // Numbering is 1-based and follows the newest-first order, so #1 is the latest
                // attachment.
                sb.Append("<p " + style + "><font face='Calibri'>" + (i + 1) + "</font></p>");
                sb.Append("</td>");
                sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;vertical-align:top;' align='left' valign='top'>");
                var link = HtmlUtility.UrlEncode(attachWrapper.Uri.ToString());
                sb.Append("<p " + style + "><font face='Calibri'><a href=" + link + ">" + WebUtility.HtmlEncode(attachWrapper.Name) + "</a></font></p>");
                sb.Append("</td>");
                sb.Append("<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;vertical-align:top;' align='left' valign='top'>");
                // AttachedTime is written with DateTime's default ToString, so its format follows
                // the current culture.
                sb.Append("<p " + style + "><font face='Calibri'>" + attachWrapper.AttachedTime + "</font></p>");
                sb.Append("</td>");
                sb.Append("</tr>");
            }
            sb.Append("</table>");
            sb.Append("</body>");
            sb.Append("</html>");
        }

        /// <summary>
        /// Orders attachments by AttachedTime ascending; both arguments are dereferenced, so a null
        /// entry throws NullReferenceException.
        /// </summary>
        private class AttachmentComparer : IComparer<AttachmentWrapper>
        {
            public int Compare(AttachmentWrapper x, AttachmentWrapper y)
            {
                return x.AttachedTime.CompareTo(y.AttachedTime);
            }
        }

        /// <summary>
        /// Reads a public instance property by name through reflection. A null src, or a name with
        /// no matching public property, ends in NullReferenceException, because GetProperty returns
        /// null for an unknown name and GetValue is then called on that null.
        /// </summary>
        public static object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }
    }
}
