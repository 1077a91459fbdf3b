using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using EVLENO.Utility;
using XmlUtility = EVLENO.Utility.XmlUtility;

namespace SmartOffice.Word.OpenXml.BusinessLogic
{
    public class DocumentBreakUp
    {
        /// <summary>
        /// Static state shared by every call: each GetDocuments call starts a new map, and the state
        /// is not safe for concurrent use.
        /// </summary>
        private static Dictionary<XDocument, Dictionary<String, String>> BreakedDocXpath = new Dictionary<XDocument, Dictionary<string, string>>();
        /// <summary>
        /// Tolerance fraction of the threshold; with the default 500, a source is broken only above
        /// 650 and a trailing group of at most 150 is merged back.
        /// </summary>
        private const Double PercentageForLastGroup = 0.30;
        private static Dictionary<XElement, XDocument> _dictionary;
        private static Dictionary<String, String> _xPathDictionary;
        private static String _sourcePath;
        private static String _targetPath;
        private static XNamespace _ns;
        private static XElement _root;
        
        /// <summary>
        /// Builds the skeleton root in the source namespace, copying the source root's attributes
        /// so each split document keeps them.
        /// </summary>
        private static void CreateRoot(XElement xRoot)
        { 
            _root = new XElement(_ns + "Root");
            if (_ns != XNamespace.None)
            {
                _root.Add(new XAttribute(XNamespace.Xmlns + "ns", _ns));
            }
            foreach (var attribute in xRoot.Attributes())
            {
                _root.SetAttributeValue(attribute.Name, attribute.Value);
            }
        }
        
        /// <summary>
        /// Get the dcoments after breaking from the source xml doc
        /// </summary>
        /// <param name="dataSource">Source xml</param>
        /// <param name="documentWithWeightage">List of documents with the weightage</param>
        /// <returns>Documents after breaking and the mapped xpath details</returns>
        public static Dictionary<XDocument, Dictionary<String, String>> GetDocuments(XDocument dataSource, Dictionary<XDocument, Int32> documentWithWeightage)
        {
            if (dataSource.Root == null)
            {
                return null;
            }
        	// Must be set before CreateRoot and FillDocument, which both build elements in this
        	// namespace.
        	_ns = dataSource.Root.Name.Namespace;
        	BreakedDocXpath = new Dictionary<XDocument, Dictionary<string, string>>();
        	//First create a Root basic skeleton to build xml on top of it
            CreateRoot(dataSource.Root);
            //Get the max weightage allowed for a single document fromt he settings
            var thresholdValue = GetThresholdValue();

            var documentList = new Dictionary<XDocument, Int32>();

            // Collects the elements two levels below the root in document order, each weighted by
            // the count of its descendants-or-self that have child elements.
            var childElements = ProcessElement(dataSource.Root, 2, 0, new Dictionary<XElement, Int32>());

        	CreateDocuments(childElements, thresholdValue, documentList , 0, documentWithWeightage);

            // Returns this call's map; an earlier call's map is left as it was returned.
            return BreakedDocXpath;
        }

        /// <summary>
        ///  Check whether to break the document or not 
        /// </summary>
        /// <param name="totalWi">total wi count for the current source xml</param>
        /// <returns></returns>
        public static Boolean CheckDocumentToBreak(int totalWi)
        {
            var thresholdValue = GetThresholdValue();

            // Breaks only above threshold plus 30%; for 500 that means more than 650.
            if (totalWi > (thresholdValue + (thresholdValue * PercentageForLastGroup)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same walk as ProcessElement but returns only the weights, without the elements.
        /// </summary>
        private static List<Int32> GetElementsCount(XElement element, Int32 currentElementLevel, Int32 levelToBreak, List<Int32> elementCount)
        {
            if (currentElementLevel == levelToBreak)
            {
				var temp = element.DescendantsAndSelf().Count(el => el.HasElements);
				elementCount.Add(temp);
            }
            else
            {
                currentElementLevel++;
                foreach (var elem in element.Elements())
                {
                    GetElementsCount(elem, currentElementLevel, levelToBreak, elementCount);
                }
            }
			return elementCount;
        }

		/// <summary>
		/// Each document is built from consecutive level-2 elements; the key order of the
		/// dictionary is relied on to keep the source order.
		/// </summary>
		private static void CreateDocuments(Dictionary<XElement, Int32> elements, Int32 thresholdValue, Dictionary<XDocument, Int32> documentsList, Int32 docSequence, Dictionary<XDocument, Int32> documentsWithWeightage)
        {
            var weightCount = 0;
			XDocument xDoc;
			var clonedElement = new Dictionary<XElement, Int32>();
			var lastDocElements = new Dictionary<XElement, Int32>();

        	//Special handling for the top level element with thresholdValue as parameter
			for (int i = 0; i < elements.Count; i++)
			{
				// ElementAt on a Dictionary walks the enumeration each time, so this loop is
				// quadratic in the element count.
				var value = elements.Values.ElementAt(i);
				// weightCount counts elements in the current group, not their summed weights, so a
				// group holds up to threshold elements.
				if (value < thresholdValue && weightCount < thresholdValue)
				{
					weightCount++;
				    clonedElement.Add(elements.Keys.ElementAt(i), elements.Values.ElementAt(i));
				}
				else if (value >= thresholdValue)
				{
					// An element at or above the threshold gets its own document, and the pending
					// group is left untouched.
					var knull = elements.Keys.ElementAt(i);
					//Create the document with just the element with thresholdValue node
					var tempElem = new Dictionary<XElement, Int32>{{ elements.Keys.ElementAt(i), elements.Values.ElementAt(i) } };
					xDoc = FillDocument(tempElem);
					var weight = tempElem.Values.Sum(n => n);
                    documentsWithWeightage.Add(xDoc, weight);
					documentsList.Add(xDoc, ++docSequence);
                    
                    // The single-element document maps its last level-2 target path to the source
                    // element's path.
                    BreakedDocXpath.Add(xDoc, new Dictionary<String, String> { { GetLatestXElement(xDoc.Root, 2, 0).GetAbsoluteXPath(), knull.GetAbsoluteXPath() } });
					lastDocElements = new Dictionary<XElement, Int32>(tempElem);
					tempElem.Clear();
					weightCount++;
				}
				else
				{
					// Reached when the group already holds threshold elements: flush it, then
					// start a new group with the current element.
					xDoc = FillDocument(clonedElement);
					var weight = clonedElement.Values.Sum(n => n);
                    documentsWithWeightage.Add(xDoc, weight);
					documentsList.Add(xDoc, ++docSequence);
					BreakedDocXpath.Add(xDoc, _xPathDictionary);
					lastDocElements = new Dictionary<XElement, Int32>(clonedElement);
                    clonedElement.Clear();

					//after creating the document, assign the weight to 1 to add current element node weight
					weightCount = 1;
					clonedElement.Add(elements.Keys.ElementAt(i), elements.Values.ElementAt(i));
				}
			}
			if (clonedElement.Count != 0)
            {
                var weight = clonedElement.Values.Sum();
                // A small trailing group is merged with the previous document by rebuilding it
                // together with that document's elements; the last document added is removed from all
                // three maps.
                if ((weight <= thresholdValue * PercentageForLastGroup) && documentsList.Count != 0)
                {
                    //if max limit exceeds then remove the last element from the list to create a last document with more allocation
                    // The previous document's elements and the trailing group form the last
                    // document, in source order.
                    var lastGroup = clonedElement.Concat(lastDocElements).ToDictionary(p => p.Key, p => p.Value);
                    clonedElement = elements.Where(p => lastGroup.ContainsKey(p.Key)).ToDictionary(p => p.Key, p => p.Value);

                    documentsWithWeightage.Remove(documentsList.Keys.ElementAt(documentsList.Count - 1));
                    documentsList.Remove(documentsList.Keys.ElementAt(documentsList.Count - 1));
                    BreakedDocXpath.Remove(BreakedDocXpath.Keys.ElementAt(BreakedDocXpath.Count - 1));
                    docSequence--;
                }
                // The final document is added to documentsWithWeightage, like the others.
                xDoc = FillDocument(clonedElement);
                documentsWithWeightage.Add(xDoc, clonedElement.Values.Sum());
                documentsList.Add(xDoc, ++docSequence);
                BreakedDocXpath.Add(xDoc, _xPathDictionary);
                clonedElement.Clear();
            }

        }
        
        /// <summary>
        /// returns the last element found at the given level below the passed element
        /// </summary>
        /// <param name="elem">element to start from</param>
        /// <param name="levelToBreak">level to break the document</param>
        /// <param name="count">current level of execution</param>
        /// <returns></returns>
        private static XElement GetLatestXElement(XElement elem, int levelToBreak, int count)
        {
            // Always follows the last child; throws if any level on the way has no child elements.
            int index = elem.Elements().Count() - 1;
            // With levelToBreak 2 and count 0, returns the root's last grandchild.
            if (count == levelToBreak - 1)
            {
                return elem.Elements().ElementAt(index);
            }
            else
            {
                count = count + 1;
                return GetLatestXElement(elem.Elements().ElementAt(index), levelToBreak, count);
            }
        }

        /// <summary>
        /// Recursive procedure to Check and break the document
        /// </summary>
        /// <param name="element">Current element to process</param>
        /// <param name="levelToBreak">Level to break the document</param>
        /// <param name="currentElementLevel">Current level of the element</param>
        /// <param name="childrenElementsToBreak">Child elements break dictionary for the current element.</param>
        /// <returns>The child elment dictionary for the current processing element.</returns>
        private static Dictionary<XElement, Int32> ProcessElement(XElement element, Int32 levelToBreak, Int32 currentElementLevel, Dictionary<XElement, Int32> childrenElementsToBreak)
        {
            // The root is level 0, so levelToBreak 2 selects grandchildren of the root.
            if (currentElementLevel == levelToBreak)
            {
				var temp = element.DescendantsAndSelf().Count(el => el.HasElements);
                childrenElementsToBreak.Add(element, temp);
            }
            else
            {
                currentElementLevel++;
                foreach (var elem in element.Elements())
                {

                    ProcessElement(elem, levelToBreak, currentElementLevel, childrenElementsToBreak);
                }
            }
			return childrenElementsToBreak;
        }

        private static XDocument FillDocument(Dictionary<XElement, Int32> clonedElement)
        {
            var xDoc = new XDocument();
            // Resets the shared maps; _xPathDictionary then holds this document's target-to-source
            // paths and is stored by reference by the caller.
            _dictionary = new Dictionary<XElement, XDocument>();
            _xPathDictionary = new Dictionary<String, String>();

            // Copies the skeleton root so each document gets its own root element.
            var root = new XElement(_root);
            xDoc.Add(root);
       
            foreach (var tempkey in clonedElement.Keys)
            {
                var match = false;
                var parent = tempkey;
                var temp = tempkey;
                var current = tempkey;
                _sourcePath = tempkey.GetAbsoluteXPath();

				// Rebuilds the ancestor chain up to the first ancestor already added to this
				// document, then attaches the chain there instead of duplicating it.
				while (parent != null)
                {
					if (parent != tempkey)
                    {
                        // Ancestors are recreated without children; their attributes are
                        // copied.
                        temp = new XElement(_ns + parent.Name.LocalName, parent.Attributes());
						if (!MatchDocWTemp(xDoc, current, parent))
                        {
                            temp.Add(current);
                            current = temp;
                        }
                        else
                        {
						    if (null == parent.Parent)
                            {
                                xDoc.Root?.Add(current);
                            }
                            else
                            {
                                if (xDoc.Root != null)
                                {
                                    // Attaches under the last root child with that name, which
                                    // assumes the matched ancestor is a direct child of the root.
                                    var elements = xDoc.Root.Elements(temp.Name).Last();
                                    elements.Add(current);
                                }
                            }
                            match = true;
                            break;
                        }
                    }
                    parent = parent.Parent;
                }
                if (!match)
                {
                    if (tempkey?.Parent != null)
                    {
						_dictionary.Add(tempkey.Parent, xDoc);
                    }
                    xDoc.Add(current);
                    
                }
                else
                {
                    match = false;
                }
                
                // The target path is that of the document's newest level-2 element, which is the
                // one just added.
                _targetPath = GetLatestXElement(xDoc.Root, 2, 0).GetAbsoluteXPath();
                _xPathDictionary.Add(_targetPath, _sourcePath);
            }
			_dictionary.Clear();

			return xDoc;

        }

        private static Boolean MatchDocWTemp(XDocument xDoc, XElement current, XElement currentParent)
        {
            //If Document is empty , match is not found.
            if (xDoc.Root == null)
            {
                return false;
            }
            Boolean match;
            // If the current node's parent is Root , exit the loop.
            if (currentParent.Name.LocalName == "Root")
            {
                match = true;
            }
            else
            {
                match = MatchElement(currentParent, xDoc, current);
            }
            return match;
        }

        /// <summary>
        /// Records an ancestor on first sight; the second element under the same ancestor then
        /// matches and reuses it.
        /// </summary>
        private static bool MatchElement(XElement xElement, XDocument xDocument, XElement current)
        {
            if (_dictionary.ContainsKey(xElement))
            {
                return true;
            }
            _dictionary.Add(xElement, xDocument);
            return false;
        }

        private static int GetThresholdValue()
        {
            int thresholdValue;
            // A missing or non-numeric setting, or zero, falls back to 500.
            int.TryParse(ConfigurationManager.AppSettings.Get(ConfigurationValues.MaximumWI.ToString()), out thresholdValue);
            //Default splitting count will be 500
            thresholdValue = thresholdValue == 0 ? 500 : thresholdValue;
            return thresholdValue;
        }
    }
}
