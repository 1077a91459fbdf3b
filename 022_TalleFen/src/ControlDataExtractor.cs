/*
 * Reads the text held by WordprocessingML content controls in an XML string, looked up by the
 * numeric id in each control's properties. The constructor only stores the XML. The first lookup
 * parses it and caches every id element found under a properties element, and later lookups reuse
 * that list. Each lookup converts the id, finds the id element whose w:val matches, climbs two
 * levels to the control and reads text from its content child.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

namespace TalleFen
{
    internal class ControlDataExtractor
    {
        #region Fields

        private const string SDTContent = "sdtContent";
        private const string Text = "t";
        private const string Run = "r";
        private const string Paragraph = "p";
        /// <summary>
        /// The XPath matches on local names, so any namespace prefix works, and it selects the id
        /// elements rather than the controls.
        /// </summary>
        private const string AllControlsXPath = @"//*[local-name()= 'sdtPr']/*[local-name()='id']";
		private const string WordNamespace = @"http://schemas.openxmlformats.org/wordprocessingml/2006/main";
		private readonly string _wordml;
        /// <summary>
        /// Null until the first lookup fills it, so the XML string is parsed at most once per
        /// instance.
        /// </summary>
        private List<XElement> _elements = null;
		XNamespace w = (XNamespace)WordNamespace;
		#endregion

		#region Constructor

		public ControlDataExtractor(string wordml)
        {
            _wordml = wordml;
        }

        #endregion

        #region Private methods

        private List<XElement> GetAllControls()
        {
            if (_elements != null) return _elements;
            var doc = XDocument.Parse(_wordml); //Convert WordML to XML DOM

            _elements = (from e in doc.XPathSelectElements(AllControlsXPath)
                         select e).ToList<XElement>();
            return _elements;
        }

        #endregion

        #region Internal methods

        public string GetSimpleControlData(string controlId)
        {
			// The id is parsed as unsigned and then cast to int, so "4294967295" becomes -1 and is
			// compared as "-1". Non-numeric input makes Convert throw.
			int unsignedId = (int)Convert.ToUInt64(controlId);
            var elements = GetAllControls();
			var unsignedIdStr = unsignedId.ToString();
			// Runs are gathered at any depth inside the content, in document order.
			var value = (from e in GetNamedChildElement(
							elements.Find(c => c.Attribute(w + "val")?.Value == unsignedIdStr)?.Parent?.Parent,
							SDTContent).Descendants()
						 where e.Name.LocalName == ControlDataExtractor.Run
						 select e)
					   .Aggregate(new StringBuilder(), (sb, e) =>
					   {
						   // A run without a t child (tab, break or field character) adds nothing.
						   var t = GetNamedChildElement(e, ControlDataExtractor.Text);
						   sb.Append(t?.Value);
						   return sb;
					   });
			// Gives an empty string when the content holds no runs.
			return value.ToString();
		}

		private XElement FindControl(List<XElement> allControls, int controlId)
		{
			var strId = controlId.ToString();
			// Returns the first id element whose w:val equals the decimal id, or null.
			var control = allControls.Find(c => c.Attribute(w + "val")?.Value == strId);
			return control;
		}

        public string GetRichControlData(string controlId)
        {
			int unsignedId = (int)Convert.ToUInt64(controlId);
			var elements = GetAllControls();
			foreach (var element in elements)
            {
				var attr = element.Attribute(w + "val");
				// Id elements without w:val are skipped, and only the first match is read.
				if (attr == null || attr.Value != unsignedId.ToString()) continue;
				// The text of every run in every paragraph is joined in document order.
				var p = element?.Parent?.Parent;
				var sdtContent = GetNamedChildElement(p, ControlDataExtractor.SDTContent);
				var texts = sdtContent?.Descendants()
					.Where(e => e.Name.LocalName == ControlDataExtractor.Text)
					.Select(e => e.Value).ToList();
				// Unlike GetSimpleControlData, this takes t elements directly and gives null
				// rather than an empty string when none exist.
				return texts == null || texts.Count == 0 ? null : string.Concat(texts);
			}

			return null;
        }

        #endregion

        #region Private static methods

        private static XElement GetNamedChildElement(XElement xElement, string childElementName)
        {
            if (xElement == null)
                return null;

            // Matches on local name only and gives the first such child, or null.
            return xElement.Elements().FirstOrDefault(e => e.Name.LocalName == childElementName);
        }

        #endregion
    }
}
