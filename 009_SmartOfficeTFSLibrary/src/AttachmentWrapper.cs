/*
 * Defines the read-only shape of a work-item attachment: where it is, its comment, name and file
 * identity, its size and save state, and paired local and UTC timestamps. Every member is an
 * abstract getter, so subclasses supply all values.
 */
using System;

namespace SmartOffice.TFSLibrary
{
    public abstract class AttachmentWrapper
    {
        public abstract Uri Uri { get; }
        public abstract string Comment { get; }
        public abstract string Name { get; }
        public abstract string Extension { get; }
        public abstract string FileGuid { get; }
        public abstract DateTime AttachedTime { get; }
        public abstract DateTime AttachedTimeUtc { get; }
        public abstract DateTime CreationTime { get; }
        public abstract DateTime CreationTimeUtc { get; }
        public abstract DateTime LastWriteTime { get; }
        public abstract DateTime LastWriteTimeUtc { get; }
        public abstract int Id { get; }
        public abstract bool IsSaved { get; }
        public abstract long Length { get; }
    }
}
