/*
 * Describes one linked data item: its type, identity, source paths, kind of reference and
 * change-tracking flags. The Category and ReadOnly attributes group the first ten properties under
 * "Reference Info" and mark them read-only for a property grid, though their setters stay public
 * in code.
 */
using System;
using System.ComponentModel;

namespace EVLENO.Adaptor
{
    public enum ReferenceType
    {
        ReadOnly,
        Writable,
        Field,
        PartID,
        ContentControl,
        CustomField,
        StaticQuery,
        Unknown
    }

    public enum EVLENODataType
    {
        Text,
        RichText,
        Picture,
        Boolean,
        Enumeration
    }

    public class DataReference
    {
        [Category("Reference Info"), ReadOnly(true)]
        public EVLENODataType Datatype { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public string Name { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public string Id { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public string Guid { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public string SystemName { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public string ProjectPath { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public string ObjectPath { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public ReferenceType ReferenceType { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public DateTime LastModifiedTime { get; set; }

        [Category("Reference Info"), ReadOnly(true)]
        public bool IsDirty { get; set; }

        /// <summary>
        /// These last five properties carry no attributes, so a property grid lists them as
        /// editable under its default category.
        /// </summary>
        public bool IsPublished { get; set; }
        public bool IsPublishedWithRefresh { get; set; }
        public string ControlId { get; set; }
        public bool IsFalseDirty { get; set; }

        /// <summary>
        /// Held as text, so comparing two values compares strings, not numbers.
        /// </summary>
        public string SequenceNumber { get; set; }
    }
}
