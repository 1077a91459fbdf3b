/*
 * A ribbon base class for a Word add-in, derived from the Office tools RibbonBase. Every
 * overridable member here has an empty body or returns a fixed default. Callers can call any of
 * these methods on a ribbon typed as this base class. If a subclass overrides nothing, void
 * methods do nothing, the bool methods return false and the object-returning members return null.
 */
using System;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Office.Interop.Word;

namespace EVLENO.BaseWordAddIn
{
    public abstract class BaseSmartRibbon : RibbonBase
    {
        /// <summary>
        /// Returns null unless a subclass overrides it, so code reading it through this base must
        /// allow for null.
        /// </summary>
        protected virtual BaseSmartWordAddin SmartWordAddin
        {
            get { return null; }
        }

        /// <summary>
        /// The factory goes straight to RibbonBase, and because this constructor is protected, only
        /// derived ribbons can create an instance.
        /// </summary>
        protected BaseSmartRibbon(RibbonFactory factory) : base(factory)
        {
        }

        public virtual void EnableDisableRibbonButtons(bool isEnable)
        {
        }

        public virtual void ResetRibbonState(bool disableAll = false)
        {
        }

        public virtual void DisableSmartParts()
        {
        }

        protected virtual void EvlenoRibbonLoad(object sender, RibbonUIEventArgs e)
        {
        }

        protected virtual void EvlenoRibbonClose(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns false by default, so a caller sees the schema as not added unless a subclass
        /// overrides this.
        /// </summary>
        public virtual bool AddNewSchema(string schemaPath, string alias)
        {
            return false;
        }

        protected virtual void LoadSchemasList()
        {
        }

        public virtual void SetSmartPartVisibility(bool isShow = false)
        {
        }

        public virtual void FillMenuWorkitemList()
        {
        }

        protected virtual void CreateTemplateBasedOnSelection()
        {
        }

        protected virtual void ClearTemplates()
        {
        }

        public virtual void EnableSmarParts(bool enable = false)
        {
        }

        /// <summary>
        /// This overload takes a content control, and like the bool overload above it does nothing
        /// by default.
        /// </summary>
        public virtual void EnableSmarParts(ContentControl oldContentControl, bool isFromBeforeDelete = false)
        {

        }

        /// <summary>
        /// Returns false by default whatever the flags, path or schema.
        /// </summary>
        public virtual bool EvlenoRibbonBeforeSave(bool createExternal, bool onlyEmbedXml, string filePath, EVLENO.XSD.Schema schema = null)
        {
            return false;
        }

        public virtual void GetReferenceProcess()
        {
        }

        public virtual void LoadAllDynamicTemplates(bool readExplicitly = false)
        {
        }

        protected virtual void RemoveAllDynamicTemplates()
        {
        }

        protected virtual RibbonControl TemplateExists(string groupId)
        {
            return null;
        }

        public virtual void ShowHideDesigningButtons(bool isShow)
        {
        }

        public virtual void ShowHideAuthouringButtons(bool isShow)
        {
        }

        public virtual void ResetRecentAddedControls(UC.BasePanelUc basePanel)
        {
        }

        /// <summary>
        /// Returns null by default even when fromServer is true.
        /// </summary>
        public virtual System.Xml.Linq.XDocument FetchQueries(bool fromServer = false)
        {
            return null;
        }

        public virtual void ShowHideLocalServerButtons(bool isShow)
        {
        }
    }

}
