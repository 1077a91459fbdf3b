/// <summary>The smart panel's toggle.</summary>
public sealed partial class Session
{
    /// <summary>Smart Panel: a press shows the task pane, the next hides it.</summary>
    public string[] SmartPanelToggle()
    {
        _addIn.PatternPanelTaskPane.Visible = false;
        Click("btnSmartPanel");
        var shown = _addIn.PatternPanelTaskPane.Visible;
        Click("btnSmartPanel");
        return new[] { shown.ToString(), _addIn.PatternPanelTaskPane.Visible.ToString() };
    }
}
