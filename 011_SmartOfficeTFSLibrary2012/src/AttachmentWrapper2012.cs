using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;

namespace SmartOffice.TFSLibrary2012
{
    /// <summary>
    /// A class representing a TFS WorkItem's Attachment.
    /// </summary>
    public class AttachmentWrapper2012 : AttachmentWrapper
    {
        #region Private Variables

        /// <summary>
        /// Gets or sets the TFS Attachment.
        /// </summary>
        /// <value>The TFS Attachment.</value>
        public Attachment TFSAttachment { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentWrapper2012"/> class.
        /// </summary>
        /// <param name="attachment">WorkItem Attachment</param>
        public AttachmentWrapper2012(Attachment attachment)
        {
            // The wrapped attachment may be null; every getter below then returns null,
            // DateTime.MinValue, 0 or false instead of throwing.
            TFSAttachment = attachment;
        }

        #endregion

        #region Overridden Method

        /// <summary>
        /// Gets the Uri of the attachment.
        /// Uri, as in, "file:///C:/Users/user.contoso/AppData/Local/Temp/cmmi_processguidance_20120503.zip"
        /// </summary>
        /// <value>The URI.</value>
        public override Uri Uri
        {
            // Null when no attachment is wrapped, so callers must check before building a path or
            // opening the file.
            get
            {
                // get TFS attachment uri
                return TFSAttachment == null ? (null) : (TFSAttachment.Uri);
            }
        }

        /// <summary>
        /// Gets the Description of the attachment.
        /// </summary>
        public override string Comment
        {
            get
            {
                // get TFS attachment comment
                return TFSAttachment == null ? (null) : (TFSAttachment.Comment);
            }
        }

        /// <summary>
        /// Gets the name of the attachment.
        /// </summary>
        public override string Name
        {
            get
            {
                // get TFS attachment file name
                return TFSAttachment == null ? (null) : (TFSAttachment.Name);
            }
        }

        /// <summary>
        /// Gets the extension type of the attachment file. Such as ".pdf"
        /// </summary>
        public override string Extension
        {
            get
            {
                // get TFS attachment file extension
                return TFSAttachment == null ? (null) : (TFSAttachment.Extension);
            }
        }

        /// <summary>
        /// Gets the attachment file's Guid.
        /// </summary>
        public override string FileGuid
        {
            get
            {
                // get TFS attachment file Guid
                return TFSAttachment == null ? (null) : (TFSAttachment.FileGuid);
            }
        }

        /// <summary>
        /// Gets the attachment file's attached DateTime based on Current TimeZone
        /// </summary>
        public override DateTime AttachedTime
        {
            // DateTime.MinValue stands for "no attachment" in this and the other time getters, so
            // callers cannot tell it from a real timestamp without checking TFSAttachment.
            get
            {
                // get TFS attachment DateTime
                return TFSAttachment == null ? (DateTime.MinValue) : (TFSAttachment.AttachedTime);
            }
        }

        /// <summary>
        /// Gets the attachment file's attached DateTime. based on UTC TimeZone
        /// </summary>
        public override DateTime AttachedTimeUtc
        {
            // Same null rule as AttachedTime; the UTC and local values come straight from the
            // attachment, with no conversion done here.
            get
            {
                // get TFS attachment DateTime
                return TFSAttachment == null ? (DateTime.MinValue) : (TFSAttachment.AttachedTimeUtc);
            }
        }

        /// <summary>
        /// Gets the attachment file's Creation DateTime. based on Current TimeZone
        /// </summary>
        public override DateTime CreationTime
        {
            get
            {
                // get TFS attachment DateTime
                return TFSAttachment == null ? (DateTime.MinValue) : (TFSAttachment.CreationTime);
            }
        }

        /// <summary>
        /// Gets the attachment file's Creation DateTime. based on UTC TimeZone
        /// </summary>
        public override DateTime CreationTimeUtc
        {
            get
            {
                // get TFS attachment DateTime
                return TFSAttachment == null ? (DateTime.MinValue) : (TFSAttachment.CreationTimeUtc);
            }
        }

        /// <summary>
        /// Gets the attachment file's last write DateTime. based on Current TimeZone
        /// </summary>
        public override DateTime LastWriteTime
        {
            get
            {
                // get TFS attachment DateTime
                return TFSAttachment == null ? (DateTime.MinValue) : (TFSAttachment.LastWriteTime);
            }
        }

        /// <summary>
        /// Gets the attachment file's last write DateTime. based on UTC TimeZone
        /// </summary>
        public override DateTime LastWriteTimeUtc
        {
            get
            {
                // get TFS attachment DateTime
                return TFSAttachment == null ? (DateTime.MinValue) : (TFSAttachment.LastWriteTimeUtc);
            }
        }

        /// <summary>
        /// Gets the attachment Id.
        /// </summary>
        public override int Id
        {
            get
            {
                // Zero is returned when no attachment is wrapped.
                return TFSAttachment == null ? (0) : (TFSAttachment.Id);
            }
        }

        /// <summary>
        /// A bool value describing if attached file is already Saved in TFS?
        /// </summary>
        public override bool IsSaved
        {
            get
            {
                // False both when the attachment is unsaved and when none is wrapped.
                return TFSAttachment != null && TFSAttachment.IsSaved;
            }
        }

        /// <summary>
        /// Gets Length, in bytes.
        /// </summary>
        public override long Length
        {
            get
            {
                // Zero bytes when no attachment is wrapped, which looks the same as an empty file.
                return TFSAttachment == null ? (0) : (TFSAttachment.Length);
            }
        }
        #endregion
    }
}
