using System.Linq;
using Xunit;

public partial class AddInTests
{
    [Fact]
    public void SendSmileSubmitsTheFormAsAFeedbackWorkItemOverHttps()
    {
        // true submits as a user the server knows; false, as in the next test, is refused.
        var smile = _session.SubmitSmile(true);

        Assert.Equal(new[] { "Thank you for your feedback.", "Smile on TalleFen", "5 - Excellent" }, smile.Take(3));
        // Only the beginning of the comment text is pinned.
        Assert.StartsWith("Publishing works well", smile[3]);
    }

    [Fact]
    public void FeedbackOfAUserTheServerDoesNotKnowIsRefused()
    {
        Assert.Equal(new[] { "Your feedback could not be sent." }, _session.SubmitSmile(false));
    }
}
