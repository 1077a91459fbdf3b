/*
 * Plain data holder describing a document table: its element, heading, index, level, header-row
 * flag, column names and complex type name. TableTemplate finds mappings by matching TableIndex or
 * by reference against TableML.
 */
#region NameSpace
using System.Collections.Generic;
using DocumentFormat.OpenXml;
#endregion

namespace SmartOffice.Word.OpenXml.BusinessLogic.ReverseEngineering
{
    public class Table
    {
        public string TableName { get; set; }

        public OpenXmlElement TableML { get; set; }

        public OpenXmlElement TableHeading { get; set; }

        public int TableIndex { get; set; }

        public int Level { get; set; }

        public bool HasHeaderRow { get; set; }

        public List<string> Columns { get; set; }
        public string ComplexType { get; set; }
    }
}
