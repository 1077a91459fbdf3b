/*
 * Base type for a work item field: derived types supply the name and value, while this class turns
 * History and Outcome fields into HTML tables. FormattedValue is the entry point; on first read it
 * picks a builder by FieldType, which pulls revisions or test points from the owning
 * WorkItemWrapper and appends markup to one StringBuilder that is then cached. Cell text passes
 * through HtmlText so values are HTML-encoded. Both builders catch their own exceptions, so a
 * failure yields partial or empty text rather than an error.
 */
using System;
using System.Net;
using System.Text;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    /// <summary>
    /// This Represents the WorkItemField- it is same as WorkItemFieldType for VSTO/or other that uses Internal Libray
    /// </summary>
    public abstract class FieldWrapper
    {
        #region WorkItem Common Members
        /// <summary>
        /// A WorkItem Can have multiple Fields
        /// </summary>
        private readonly WorkItemWrapper _workItemWrapper;

        /// <summary>
        /// Each derived type must supply the field's display name.
        /// </summary>
        public abstract string Name { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves FieldType at its default and WorkItemWrapper null.
        /// </summary>
        public FieldWrapper()
        {

        }

        public FieldWrapper(WorkItemFieldType fieldType)
        {
            FieldType = fieldType;
        }

        /// <summary>
        /// Only this constructor and the next set the owning work item; the field is readonly, so
        /// it cannot be attached later.
        /// </summary>
        public FieldWrapper(WorkItemWrapper workItemWrapper)
        {
            _workItemWrapper = workItemWrapper;
        }

        public FieldWrapper(WorkItemFieldType fieldType, WorkItemWrapper workItemWrapper)
        {
            FieldType = fieldType;
            _workItemWrapper = workItemWrapper;
        }

        #endregion

        #region Field virtual properities

        /// <summary>
        /// Will Return the current value corresponding to the Field Collection In Internal 
        /// Will return the Work TXtem Field Value
        /// </summary>
        public virtual object Value { get; set; }
        #endregion

        #region Non Editable Field Value
        /// <summary>
        /// According to the Type of Field we Will Get the Format Valud
        /// </summary>
        /// <param name="sb"></param>
        private void GetFormattedHistoryTable(StringBuilder sb)
        {
            // Any exception from here on is discarded without logging, leaving whatever was
            // already appended in sb, and FormattedValue still caches that partial text.
            try
            {
                // WorkItemWrapper is null for instances built without one; the resulting
                // NullReferenceException is caught below.
                var lstRevisions = WorkItemWrapper.GetAllRevisions();

                // An empty first result is fetched once more before giving up.
                if (lstRevisions.Count == 0)
                {
                    lstRevisions = WorkItemWrapper.GetAllRevisions();
                    if (lstRevisions.Count == 0)
                    {
                        // Nothing is appended, so FormattedValue returns an empty builder.
                        return;
                    }
                }

                sb.Append("<html>");
                sb.Append("<body>");

                // One outer table holds every revision; each revision adds three rows, so 4
                // revisions give 12 rows.
                sb.Append("<table border ='1' style='border-collapse:collapse;table-layout:fixed;margin-left:0pt; width:100%;'>");
                // The format string is rebuilt per revision, with {0} filled by a double quote so
                // the style attribute is quoted, as in style="font-family:...".
                foreach (var revision in lstRevisions)
                {
                    //Below is the Default Table Fomatting
                    string strTdStartTagWorkingFormat = string.Format("style={0}font-family:'Calibri';font-style:normal;font-size:14.66667px;color:#000000;border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:200px;vertical-align:top;{0}", "\"");

                    #region First Row
                    //First Row
                    sb.Append("<tr>");

                    {
                        // First row: three cells for revision id, tag line and modified date.
                        sb.Append("<td " + strTdStartTagWorkingFormat + " align='left' valign='top'>");
                        sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'>");
                        sb.Append(("<span ><b>Rev ID:</b>" + HtmlText(revision.RevId) + "</span>"));
                        sb.Append("</p>");
                        sb.Append("</td>");
                    }
                    {
                        // Both the tag line and the author are encoded before Replace so the
                        // author matches its encoded form inside the tag line. For example "Edited
                        // by A & B" with author "A & B" both become "A &amp; B", and every
                        // occurrence is wrapped in bold. A null or empty author or a null tag line
                        // makes this step throw, which the outer catch absorbs.
                        string taglineValue = WebUtility.HtmlEncode(revision.TagLine);
                        string changedBy = WebUtility.HtmlEncode(revision.ChangedBy);
                        taglineValue = taglineValue.Replace(changedBy, "<b>" + changedBy + "</b>");
                        sb.Append("<td " + strTdStartTagWorkingFormat + " align='left' valign='top'>");
                        sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'>");
                        sb.Append(("<span >" + taglineValue + "</span>"));
                        sb.Append("</p>");
                        sb.Append("</td>");
                    }
                    {
                        sb.Append("<td " + strTdStartTagWorkingFormat + " align='left' valign='top'>");
                        sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'>");
                        sb.Append(("<span ><b>Modified Date:</b>" + HtmlText(revision.ModifiedDate) + "</span>"));
                        sb.Append("</p>");
                        sb.Append("</td>");
                    }
                    sb.Append("</tr>");
                    #endregion

                    #region Second Row

                    // Comments recognised as HTML are appended as they are, so their markup
                    // renders; other comments are encoded inside a paragraph.
                    bool isCommentsHtml = HtmlUtility.IsValueHtml(revision.Comments);

                    sb.Append("<tr>");
                    // colspan 3 makes the cell span the three cells of the first row.
                    sb.Append("<td colspan='3' " + strTdStartTagWorkingFormat + " align='left' valign='top'>");
                    sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'><font face='Calibri'><b>Comments:</b></font></p>");
                    if (!isCommentsHtml)
                    {
                        sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'><font face='Calibri'>" + HtmlText(revision.Comments) + "</font></p>");
                    }
                    else
                    {
                        sb.Append(revision.Comments);
                    }
                    sb.Append("</td>");
                    sb.Append("</tr>");

                    #endregion

                    #region Third Row

                    {
                        // Joins modified field names with ", "; the counter adds the separator
                        // before every name except the first, so Title, State, Priority gives
                        // "Title, State, Priority". With no modified fields the paragraph is
                        // empty.
                        StringBuilder sbModifiedFields = new StringBuilder();
                        int fieldCounter = 0;
                        foreach (
                            var field in
                                revision.ModifiedFields)
                        {
                            if (fieldCounter > 0)
                            {
                                sbModifiedFields.Append(", ");
                            }

                            sbModifiedFields.Append(HtmlText(field.Name));
                            fieldCounter++;
                        }

                        sb.Append("<tr>");
                        sb.Append("<td colspan='3' " + strTdStartTagWorkingFormat + " align='left' valign='top'>");
                        sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'><font face='Calibri'><b>Modified Fields:</b></font></p>");
                        sb.Append("<p style='margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;'><font face='Calibri'>" + sbModifiedFields + "</font></p>");
                        sb.Append("</td>");
                        sb.Append("</tr>");
                    }
                    #endregion

                }

                // Closing tags are written only after all revisions, so an exception midway leaves
                // the table unclosed in sb.
                sb.Append("</table>");
                sb.Append("</body>");
                sb.Append("</html>");
            }
            catch (System.Exception)
            {

            }

        }

        #region Formatting For The Outcome
        /// <summary>
        /// This is Created to store the Table For the Outcome Data
        /// </summary>
        /// <param name="sb"></param>
        /// <returns></returns>
        private void GetFormattedOutcomeTable(StringBuilder sb)
        {
            // Unlike the history builder, exceptions here are logged before being absorbed.
            try
            {
                var lstTestOutcomes = WorkItemWrapper.GetTestCaseOutcome();

                // A null or empty list appends nothing, leaving FormattedValue empty.
                if (lstTestOutcomes != null && lstTestOutcomes.Count > 0)
                {
                    //Below is the Default Table Fomatting
                    string strStyleStartTagWorkingFormat = string.Format("style={0}font-family:'Calibri';font-size:14.66667px;color:#000000;margin:0px 0px 0px 0px;text-align:left;text-indent:0px;padding:0px 0px 0px 0px;{0}", "\"");
                    sb.Append("<html>");
                    sb.Append("<body>");
                    sb.Append("<table border ='1' style='border-collapse:collapse;table-layout:fixed;margin-left:0pt; width:100%;'>");
                    // A grey header row with five columns, Plan, Suite, Configuration, Build and
                    // Outcome, precedes one row per test point.
                    sb.Append("<tr>");
                    sb.Append(
                        "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
                    sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'><b>Plan</b></font></p>");
                    sb.Append("</td>");
                    sb.Append(
                        "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
                    sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'><b>Suite</b></font></p>");
                    sb.Append("</td>");
                    sb.Append(
                        "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:200.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
                    sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'><b>Configuration</b></font></p>");
                    sb.Append("</td>");
                    sb.Append(
                         "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
                    sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'><b>Build</font></p>");
                    sb.Append("</td>");
                    sb.Append(
                           "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:200.8667px;background-color:#d9d9d9;vertical-align:top;' align='left' valign='top'>");
                    sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'><b>Outcome</font></p>");
                    sb.Append("</td>");
                    sb.Append("</tr>");



                    #region Values
                    // Each element is cast explicitly to TestPoint.
                    foreach (TestPoint testPoint in lstTestOutcomes)
                    {
                        // The plan link is the project URI plus "/_testManagement#planId=" and the
                        // plan id (plan 12 gives "<uri>/_testManagement#planId=12"), then passed
                        // through UrlEncode.
                        string planURL = this.WorkItemWrapper.WorkItemProjectUri + string.Format("/_testManagement#planId={0}", testPoint.PlanId);
                        planURL = HtmlUtility.UrlEncode(planURL);

                        // The suite link extends the already encoded plan URL, for example with
                        // "&suiteId=34", and passes the result through UrlEncode a second time.
                        string suiteUrl = string.Format(planURL + "&suiteId={0}", testPoint.SuiteId);
                        suiteUrl = HtmlUtility.UrlEncode(suiteUrl);
                        string outComeValue = testPoint.Outcome;
                        // An outcome of "unspecified" in any letter case is shown as "Active";
                        // null or empty outcomes stay as they are and render as empty text.
                        if (!string.IsNullOrEmpty(outComeValue) || !string.IsNullOrWhiteSpace(outComeValue))
                        {
                            string notSetValue = "unspecified";
                            if (outComeValue.ToLower() == notSetValue)
                            {
                                outComeValue = "Active";
                            }
                        }
                        sb.Append("<tr>");
                        sb.Append(
                            "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:49.2px;vertical-align:top;' align='left' valign='top'>");
                        // Plan and suite names become link text, encoded through HtmlText.
                        sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'><a href=" + planURL + ">" + HtmlText(testPoint.Plan) +
                                  "</a></font></p>");
                        sb.Append("</td>");

                        sb.Append(
                            "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:49.2px;vertical-align:top;' align='left' valign='top'>");
                        sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'><a href=" + suiteUrl + ">" + HtmlText(testPoint.Suite) +
                                  "</a></font></p>");
                        sb.Append("</td>");

                        sb.Append(
                            "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;vertical-align:top;' align='left' valign='top'>");
                        sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'>" + HtmlText(testPoint.Configuration) +
                                  "</font><p>");
                        sb.Append("</td>");

                        sb.Append(
                                   "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;vertical-align:top;' align='left' valign='top'>");
                        sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'>" +
                                  HtmlText(testPoint.Build) + "</font></p>");
                        sb.Append("</td>");

                        sb.Append(
                            "<td style='border-left:1px solid #000000;border-top:1px solid #000000;border-right:1px solid #000000;border-bottom:1px solid #000000;padding:0px 7px 0px 7px;width:292.8667px;vertical-align:top;' align='left' valign='top'>");
                        sb.Append("<p " + strStyleStartTagWorkingFormat + "><font face='Calibri'>" +
                                  HtmlText(outComeValue) + "</font></p>");
                        sb.Append("</td>");
                        sb.Append("</tr>");
                    }
                    #endregion

                    sb.Append("</table>");
                    sb.Append("</body>");
                    sb.Append("</html>");
                }
            }
            catch (System.Exception ex)
            {
                LoggingHelper.LogException(GetType(), ex);
            }


        }

        private static string HtmlText(object value)
        {
            // Convert.ToString turns null into an empty string, so missing values render as empty
            // cells; other values such as dates use their default string form before encoding.
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }
        #endregion

        #endregion

        #region Virtual Properties for Particular Fields
        /// <summary>
        /// Will Return the Reference Name for the Type of Particular Type
        /// </summary>
        public virtual string ReferenceName
        {
            get
            {
                // The base returns an empty string, and derived types override it to give a real
                // reference name.
                return string.Empty;
            }
        }

        /// <summary>
        /// Will Return the Field Type According to SmartOffice.TFSWrapepr enum
        /// This Function Will convert the Plugin Specific Type of Field type to
        /// WorkItemFieldType
        /// </summary>
        public virtual WorkItemFieldType FieldType { get; set; }


        /// <summary>
        /// False unless a derived type overrides it.
        /// </summary>
        public virtual bool IsEnumTypeField { get { return false; } }
        #endregion

        #region Additional

        public WorkItemWrapper WorkItemWrapper
        {
            get { return _workItemWrapper; }
        }

        /// <summary>
        /// Different WorkItem Field Value are already Stored in the Formatted format
        /// History etc
        /// </summary>
        public object FormattedValue
        {
            // Built only once per instance: the FieldType at the first read decides the content,
            // and a later change to FieldType does not rebuild it.
            get
            {
                if (_sbValue == null)
                {
                    _sbValue = new StringBuilder();
                    // Field types other than History and Outcome fall through, leaving an empty
                    // builder.
                    switch (FieldType)
                    {
                        case WorkItemFieldType.History:
                            {
                                GetFormattedHistoryTable(_sbValue);
                            }
                            break;

                        case WorkItemFieldType.Outcome:
                            {
                                GetFormattedOutcomeTable(_sbValue);
                            }
                            break;

                    }
                }
                // Returns the StringBuilder itself typed as object, so callers need ToString to
                // get the HTML.
                return _sbValue;
            }
        }

        /// <summary>
        ///  I this value is set then will return that
        ///  Other Wise Will Be Created By the Derived clsss
        /// </summary>
        private StringBuilder _sbValue;

        #endregion
    }
}
