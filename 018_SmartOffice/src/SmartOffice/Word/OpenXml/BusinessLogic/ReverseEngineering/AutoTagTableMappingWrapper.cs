/*
 * Holds mapping data for one table: an index, the Open XML Table, a header-row flag, a work item
 * and column field names, whose getters never return null.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using System.Collections.Generic;

namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    public class AutoTagTableMappingWrapper
    {
        private string workitem;
        private List<string> columnFields;

        public int TableIndex { get; set; }

        public Table Table { get; set; }

        public bool TagHeaderRow { get; set; }

        public List<string> ColumnFields
        {
            get
            {
                // A null list, even one set explicitly, is replaced on read by a new empty list
                // that is stored, so later additions persist.
                return this.columnFields ?? (this.columnFields = new List<string>());
            }

            set
            {
                this.columnFields = value;
            }
        }

        public string Workitem
        {
            get
            {
                // As with ColumnFields, a null value is stored and returned as an empty string.
                return this.workitem ?? (this.workitem = string.Empty);
            }

            set
            {
                this.workitem = value;
            }
        }
    }
}
