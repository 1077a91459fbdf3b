/*
 * Collects content controls in insertion order and keeps at most one control per Id.
 */
using System.Collections.Generic;

namespace SmartOffice.Word.Openxml.TemplateLibrary.OpenXmlContentControls
{
    public class OpenXmlControlRepository
    {
        #region member variable

        private readonly List<BaseContentControl> _controls;

        #endregion

        #region constructor

        internal OpenXmlControlRepository()
        {
            _controls = new List<BaseContentControl>();
        }



        #endregion










        #region Public Methods

        /// <summary>
        /// Skips controls whose Id is null. It also skips any control whose Id equals one already
        /// stored, so the first control added with a given Id is kept and later ones are silently
        /// ignored.
        /// </summary>
        public void Add(BaseContentControl baseControl)
        {
            if (_controls == null)
                return;

            var ctrlId = baseControl.Id;
            if (ctrlId == null)
                return;

            var bc = _controls.Find(baseCc => baseCc.Id == ctrlId);
            if (bc != null)
                return;

            _controls.Add(baseControl);
        }

        #endregion
    }
}
