using System;
using System.Collections.Generic;

namespace EVLENO.UI.BAL.ControlAbstractInstances
{
    /// <summary>
    /// The wizard's user actions. Each one is raised through the WizardMediator and handled by the
    /// listeners registered for it.
    /// </summary>
    public enum WizardUiAction
    {
        SelectedNodeChanged,
        SectionTypeChanged,
        SelectField,
        DeselectField,
        FieldUp,
        FieldDown,
        SelectedFieldChanged,
        WiCopy,
        TreeFocusLeave,
        TreeFocusEnter
    }

    /// <summary>
    /// Routes each wizard action to the listeners registered for it, in registration order, so the
    /// controls raising an action do not need to know which controls react to it.
    /// </summary>
    public class WizardMediator
    {
        private readonly Dictionary<WizardUiAction, List<Action>> _listeners = new Dictionary<WizardUiAction, List<Action>>();

        public void RegisterListner(WizardUiAction action, Action listener)
        {
            List<Action> listeners;
            if (!_listeners.TryGetValue(action, out listeners))
            {
                listeners = new List<Action>();
                _listeners.Add(action, listeners);
            }

            listeners.Add(listener);
        }

        /// <summary>
        /// An action without listeners does nothing.
        /// </summary>
        public void Invoke(WizardUiAction action)
        {
            List<Action> listeners;
            if (_listeners.TryGetValue(action, out listeners))
            {
                foreach (var listener in listeners)
                {
                    listener();
                }
            }
        }
    }
}
