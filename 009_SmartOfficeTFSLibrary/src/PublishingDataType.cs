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
        Published,

        // The same statuses under the names the version libraries' conflict controls use.
        [Description("Not Published")]
        Error = NotPublished,
        [Description("Not Published")]
        Unresolved = NotPublished,
        [Description("Ready To Publish")]
        Ready = ReadyToPublish,
        [Description("Ready To Publish")]
        Pending = ReadyToPublish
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
        Error,

        // The same issues under the names the version libraries' conflict controls use.
        [Description("Conflict")]
        WriteConflict = Conflict,
        [Description("Validation Error")]
        ValidationError = Invalid,
        [Description("Validation Error")]
        InvalidFile = Invalid
    }
}
