/*
 * Base type for document content controls whose deletion state and group come from the MetaInfo
 * record. Id returns an empty string and ResetValue does nothing here; both are virtual, as are
 * the other members, so subtypes can override them. The Browsable, Category, ReadOnly and
 * DisplayName attributes control how the properties appear in a property grid.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using EVLENO.Adaptor;
using EVLENO.Domain.ContentControl;
using EVLENO.Domain.ContentControl.Xml;
using ContentControl = EVLENO.Domain.ContentControl.Xml.ContentControl;

namespace SmartWordInterface
{
    [DataContract]
    public class GenericContentControl 
    {
        [Browsable(false)]
        public virtual ContentControl MetaInfo { get; protected set; }
        
        [Browsable(false)]
        public virtual bool Deleted
        {
            get { return MetaInfo.Deleted; }
        }

        public virtual string Id
        {
            get { return string.Empty; }
        }

        [Category("Group Info")]
        [ReadOnly(true)]
        [DisplayName("Group Id")]
        public virtual string GroupId
        {
            get { return MetaInfo.GroupId; }
        }

        public virtual void ResetValue(bool considerCurrentValue=false)
        {
        }
    }
}
