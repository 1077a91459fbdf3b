/*
 * Holds, as settable properties, the state for one content control value: the control element and
 * its Wordprocessing document, an optional work item id, tabular flags and column map, an
 * assembly, a resource path, the value text, modified HTML and a container width.
 */
namespace JaltaNix.Word.OpenXml.BusinessLogic
{
    using System.Collections.Generic;
    using System.Reflection;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Wordprocessing;

    public class ControlValueContext
    {
        internal OpenXmlElement SdtControl { get; set; }

        internal WordprocessingDocument Document { get; set; }

        internal int? WorkitemId { get; set; }

        internal bool IsTabular { get; set; }

        public Dictionary<string, string> TabularFieldColumns { get; set; }

        public Assembly ExecutingAssembly { get; set; }

        internal bool IsReadOnly { get; set; }

        internal SdtId SdtId { get; set; }

        public string ResourcePath { get; set; }

        public string ControlValue { get; set; }

        public string ModifiedHtml { get; set; }

        public float ContainerWidth { get; set; }
    }
}
