using System.Windows.Forms;

using Microsoft.Office.Tools.Ribbon;
using Smart.IO;
using SmartOffice.Command;
using SmartOffice.Common;
using SmartOffice.ControlLibrary;
using SmartOffice.Exception;
using SmartOffice.ServerConfig;
using SmartOffice.Service;
using SmartOffice.Service.Client;
using SmartOffice.TFS;
using SmartOffice.TFSLibrary;
using SmartOffice.UI;
using SmartOffice.Word;
using SmartOffice.Word.BusinessLogic;
using SmartOffice.Word.OpenXml;
using SmartOffice.Word.OpenXml.BusinessLogic;
using SmartOffice.Word.TemplateLibrary;
using SmartOfficeCommon.Model;
using SmartOfficeServiceReference;
using SmartWordInterface.Word;
using Task = System.Threading.Tasks.Task;
using SO.Utilities;
using SmartOffice.Word.ContentServices;

using EVLENO.Adaptor;
using EVLENO.BaseBusinessLogic;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Domain.ContentControl.Xml;
using EVLENO.UI.Dialogs;
using EVLENO.UI.Dialogs.AdvanceSearch;
using EVLENO.Utility;
using WSP.Configuration;
using EVLENO.XSD;
using WordBusiness = SmartOffice.Word.BusinessLogic;
using DocumentProperty = EVLENO.BaseBusinessLogic.DocumentProperty;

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
