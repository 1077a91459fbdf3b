using System.Windows.Forms;

using Microsoft.Office.Tools.Ribbon;
using SmartOffice.ControlLibrary;
using SmartOffice.TFSLibrary;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using Task = System.Threading.Tasks.Task;

using EVLENO.Adaptor;
using EVLENO.BaseBusinessLogic;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.Utility;
using EVLENO.XSD;
using WordBusiness = SmartOffice.Word.BusinessLogic;

namespace TalleFen
{
    public partial class SmartOfficeRibbonHelper
    {
        #region Fields and Properties

        #region Fields

        #endregion
        #endregion

        #region Methods

        #region Public Methods

		#endregion

		#region Private/Internal methods

		#endregion
		#endregion
	}
}
