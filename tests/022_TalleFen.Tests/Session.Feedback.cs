using System.Linq;
using TalleFen.UC;

/// <summary>Send a smile.</summary>
public sealed partial class Session
{
    /// <summary>Send a Smile: the feedback form opens with its title, rating and this machine's OS name.</summary>
    public string[] SendSmile()
    {
        var shown = new string[0];
        using (new Dialogs(form =>
        {
            var feedback = form.Controls.OfType<SmartOfficeFeedBackUc>().SingleOrDefault();
            if (feedback != null)
                shown = new[] { feedback.Title, feedback.Rating, feedback.OsVersion };
        }))
        {
            Click("btnSendSmile");
        }
        return shown;
    }
}
