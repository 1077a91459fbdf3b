using System.Collections;
using System.Xml.Linq;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public class DocumentData
    {
        /// <summary>
        /// The mapping is keyed by control id with xpath values. Both lookups below depend on that
        /// orientation.
        /// </summary>
        public DocumentData(XDocument documentData, Hashtable xpathControlMapping)
        {
            DataXml = documentData;
            ControlDataMapping = xpathControlMapping;
        }

        /// <summary>
        /// Data Xml corresponding to the opened document.
        /// </summary>
        public XDocument DataXml { get; private set; }


        /// <summary>
        /// Hashtable containing the mapping of Xpath to ControlId
        /// </summary>
        private Hashtable ControlDataMapping { get; set; }


        /// <summary>
        /// Gets the control id for the given xpath. If not found returns empty string.
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public string GetControlId(string xPath)
        {
            // Reverse lookup by value is a linear scan. With duplicate xpaths, the first entry in
            // Hashtable enumeration order wins, and that order is unspecified.
            if (this.ControlDataMapping.ContainsValue(xPath))
            {
                foreach (DictionaryEntry de in this.ControlDataMapping)
                {
                    if (de.Value.ToString() == xPath)
                    {
                        return (string)de.Key;
                    }
                }
            }

            return string.Empty;
        }

        public string GetXpath(string cotrolId)
        {
            // Keys are compared via ToString. An absent id returns an empty string, never null.
            if (this.ControlDataMapping.ContainsKey(cotrolId))
            {
                foreach (DictionaryEntry de in this.ControlDataMapping)
                {
                    if (de.Key.ToString() == cotrolId)
                    {
                        return (string)de.Value;
                    }
                }
            }

            return string.Empty;

        }
    }
}
