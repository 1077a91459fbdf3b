using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using TalleFen.UC;
using SmartPanelUc = TalleFen.UC.SmartPanelUc;
using TfsController = SmartOffice.TFSComponent.Controllers.TfsController;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;
using SmartOffice.Word.Template;

namespace TalleFen.Commands
{
    /// <summary>
    /// Holds no members, so it adds no behaviour of its own.
    /// </summary>
    internal class CustomTemplateCommand
    {
    }
}
