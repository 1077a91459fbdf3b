/*
 * Adapts a TFS 2010 work item tracking Attachment to the library's AttachmentWrapper abstraction,
 * so the rest of the library can read attachment metadata without the 2010 client types. The
 * constructor sets the wrapped attachment once, and each overridden property forwards to it. Every
 * getter first checks for a null attachment and then returns a neutral value: null for strings and
 * the Uri, DateTime.MinValue for timestamps, 0 for numbers and false for IsSaved. A wrapper around
 * a missing attachment can therefore be read without an exception.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using SmartOffice.TFSLibrary;
using System;

namespace SmartOffice.TFSLibrary2010
{
    public class AttachmentWrapper2010 : AttachmentWrapper
    {
        /// <summary>
        /// The setter is private and only the constructor assigns it, so the wrapper never points
        /// at a different attachment after creation.
        /// </summary>
        public Attachment TFSAttachment { get; private set; }

        /// <summary>
        /// Null is accepted here; the getters handle that case instead of the constructor rejecting
        /// it.
        /// </summary>
        public AttachmentWrapper2010(Attachment attachment)
        {
            this.TFSAttachment = attachment;
        }

        public override Uri Uri
        {
            get
            {
                if (TFSAttachment == null)
                    return null;
                else
                    return TFSAttachment.Uri;
            }
        }

        public override string Comment
        {
            get
            {
                if (TFSAttachment == null)
                    return null;
                else
                    return TFSAttachment.Comment;
            }
        }

        public override string Name
        {
            get
            {
                if (TFSAttachment == null)
                    return null;
                else
                    return TFSAttachment.Name;
            }
        }

        public override string Extension
        {
            get
            {
                if (TFSAttachment == null)
                    return null;
                else
                    return TFSAttachment.Extension;
            }
        }

        /// <summary>
        /// Nothing is read from the attachment: a wrapped attachment yields an empty string and a
        /// missing one yields null, so the two cases stay distinguishable.
        /// </summary>
        public override string FileGuid
        {
            get
            {
                if (TFSAttachment == null)
                    return null;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// This is the local-time value, and the Utc variant below reads the attachment's UTC
        /// counterpart; MinValue marks the missing-attachment case in both.
        /// </summary>
        public override DateTime AttachedTime
        {
            get
            {
                if (TFSAttachment == null)
                    return DateTime.MinValue;
                else
                    return TFSAttachment.AttachedTime;
            }
        }

        public override DateTime AttachedTimeUtc
        {
            get
            {
                if (TFSAttachment == null)
                    return DateTime.MinValue;
                else
                    return TFSAttachment.AttachedTimeUtc;
            }
        }

        public override DateTime CreationTime
        {
            get
            {
                if (TFSAttachment == null)
                    return DateTime.MinValue;
                else
                    return TFSAttachment.CreationTime;
            }
        }

        public override DateTime CreationTimeUtc
        {
            get
            {
                if (TFSAttachment == null)
                    return DateTime.MinValue;
                else
                    return TFSAttachment.CreationTimeUtc;
            }
        }

        public override DateTime LastWriteTime
        {
            get
            {
                if (TFSAttachment == null)
                    return DateTime.MinValue;
                else
                    return TFSAttachment.LastWriteTime;
            }
        }

        public override DateTime LastWriteTimeUtc
        {
            get
            {
                if (TFSAttachment == null)
                    return DateTime.MinValue;
                else
                    return TFSAttachment.LastWriteTimeUtc;
            }
        }

        /// <summary>
        /// Nothing is read from the attachment here either: the result is 1 whenever an attachment
        /// is wrapped and 0 when it is null.
        /// </summary>
        public override int Id
        {
            get
            {
                if (TFSAttachment == null)
                    return 0;
                else
                    return 1;
            }
        }

        /// <summary>
        /// The short-circuit &amp;&amp; keeps TFSAttachment.IsSaved from being read on a null
        /// attachment.
        /// </summary>
        public override bool IsSaved
        {
            get
            {
                return (TFSAttachment != null && TFSAttachment.IsSaved);
            }
        }

        /// <summary>
        /// The 0L literal keeps the null branch typed as long, matching the attachment's length.
        /// </summary>
        public override long Length
        {
            get
            {
                if (TFSAttachment == null)
                    return 0L;
                else
                    return TFSAttachment.Length;
            }
        }
    }
}
