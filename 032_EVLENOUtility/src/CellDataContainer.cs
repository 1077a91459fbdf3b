/*
 * Holds cell records: each CellData pairs a column name and a column reference name with a string
 * value, and CellDataContainer groups lists of these records under integer keys.
 */
using System.Collections.Generic;

namespace EVLENO.Utility
{
    public class CellData
    {
        public CellData(string columnName, string cellValue,string columnReferenceName)
        {
            ColumnName = columnName;
            Value = cellValue;
            ColumnReferenceName = columnReferenceName;
        }
        public string ColumnName { get; private set; }

        public string ColumnReferenceName { get; private set; }

        public string Value { get; private set; }
    }

    public class CellDataContainer
    {
        #region Members

        private Dictionary<int, List<CellData>> _dictionaryCellData;

        #endregion Members

        #region Properties

        /// <summary>
        /// Created on first read, so callers never see null and always get the same dictionary
        /// instance to fill.
        /// </summary>
        public Dictionary<int, List<CellData>> DictionaryCellData => _dictionaryCellData ?? (_dictionaryCellData = new Dictionary<int, List<CellData>>());

        #endregion Properties
    }
}
