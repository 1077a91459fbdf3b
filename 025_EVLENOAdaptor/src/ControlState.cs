/*
 * Snapshot types for ribbon control settings: a base record of name, enabled, visible and image
 * id, with subclasses adding checked state or nested child lists. DocumentRibbonState collects
 * these snapshots in one list and looks them up by the live ribbon control's Name, falling back to
 * a split button's Label.
 */
using System.Collections.Generic;
using Microsoft.Office.Tools.Ribbon;

namespace EVLENO.Adaptor
{
    public class ControlState
    {
        public string Name { get; set; }

        public bool Enable { get; set; }

        public bool Visible { get; set; }

        public string OfficeImageId { get; set; }
    }

    public class RibbonToggleButtonState : ControlState
    {
        public bool Checked { get; set; }
    }

    public class RibbonButtonState : ControlState
    {
    }

    public class RibbonMenuState : ControlState
    {
        /// <summary>
        /// Child control states of the menu; nothing here initialises it, so it can be null.
        /// </summary>
        public List<ControlState> InterControlStateList { get; set; }
        public bool IsDynamicTemplateMenu { get; set; }
    }

    public class RibbonSplitButtonState : ControlState
    {
        public List<ControlState> InterControlStateList { get; set; }
    }

    public class RibbonGroupState : ControlState
    {
    }

    public class DocumentRibbonState
    {
        private readonly List<ControlState> _controls = new List<ControlState>();

        public IList<RibbonControl> SubMenus { get; set; }

        public void AddControl(ControlState control)
        {
            _controls.Add(control);
        }

        /// <summary>
        /// Returns the first stored state whose Name equals the control's Name; for a split button
        /// with no such match, the first whose Name equals its Label. An empty list yields null,
        /// and any exception, such as one from a null control, is swallowed and also yields null.
        /// </summary>
        public ControlState GetExistingControlState(RibbonComponent control)
        {
            try
            {
                if (_controls != null && _controls.Count > 0)
                {
                    var controlState = _controls.Find(cc => cc != null && cc.Name == control.Name);
                    if (controlState == null && control is RibbonSplitButton)
                    {
                        var splitButton = control as RibbonSplitButton;
                        return _controls.Find(cc => cc.Name == splitButton.Label);
                    }
                    return controlState;
                }
            }
            catch 
            {
            }
            return null;
        }

        public List<ControlState> Controls
        {
            get { return _controls; }
        }
    }

}
