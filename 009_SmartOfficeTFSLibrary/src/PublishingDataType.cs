using System.ComponentModel;
using EVLENO.Utility;

namespace SmartOffice.TFSLibrary
{
    public enum PublishingErrorStatusType
    {
        /// <summary>
        /// The Description text is what users see, not the member name.
        /// </summary>
        [Description("Not Published")]
        NotPublished,
        [Description("Ready To Publish")]
        ReadyToPublish,
        [Description("Publishing")]
        Publishing,
        [Description("Published")]
        Published
    }

    public enum PublishingErrorIssueType
    {
        /// <summary>
        /// Invalid is shown as "Validation Error".
        /// </summary>
        [Description("Conflict")]
        Conflict,

        [Description("Validation Error")]
        Invalid,

        [Description("Error")]
        Error
    }
}
