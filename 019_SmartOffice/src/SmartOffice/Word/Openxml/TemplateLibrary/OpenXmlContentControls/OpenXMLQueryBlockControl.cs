/*
 * Wraps one Open XML element for a query block and takes its Id from the first SdtId found
 * anywhere beneath that element. The element is kept so later code can read it.
 */
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Wordprocessing;

namespace SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls
{
    public class OpenXMLQueryBlockControl
    {
        private List<BaseContentControl> _baseContentControls;



        /// <summary>
        /// Id stays null when no SdtId exists under the element. When several exist, the first in
        /// document order wins, even if it is nested deeper.
        /// </summary>
        public OpenXMLQueryBlockControl(DocumentFormat.OpenXml.OpenXmlElement galleryBlockControl)
        {
            var id = galleryBlockControl.Descendants<SdtId>().FirstOrDefault();
            if (id != null)
            {
                Id = id.Val;
            }

            _galleryControl = galleryBlockControl;

        }

        public string Id { get; private set; }
        public string QueryString { get; private set; }
        public string QueryName { get; private set; }
        public string QueryType { get; private set; }
        private DocumentFormat.OpenXml.OpenXmlElement _galleryControl;
    }
}
