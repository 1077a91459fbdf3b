/*
 * Declares CustomTemplateCommand, an internal class with no fields or methods.
 */
using System.Windows.Forms;
using Microsoft.Office.Interop.Word;
using TalleFen.UC;
using SmartPanelUc = TalleFen.UC.SmartPanelUc;
using EVLENO.Domain.ContentControl.Word;
using EVLENO.Utility;

namespace TalleFen.Commands
{
    /// <summary>
    /// Being empty, instances carry no state and expose only members inherited from object.
    /// </summary>
    internal class CustomTemplateCommand
    {
    }
}
