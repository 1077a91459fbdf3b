/*
 * Builds tabular element data from content controls. A read-only HTML control yields an empty
 * node. A rich-text control on an HTML element yields a node whose children are its cell values,
 * flattened row by row. Controls matching neither case add nothing, unlike the base builder, and a
 * null list yields null.
 */
#region Using namespaces
using System;
using System.Collections.Generic;

using EVLENO.XSD;
using EVLENO.Utility;
#endregion

namespace EVLENO.DataGenerator.Builder
{
    class SimpleTypeTabularBuilder : SimpleTypeBuilder
    {
        #region ctor
        public SimpleTypeTabularBuilder(Element element)
            : base(element)
        {
        }
        #endregion

        /// <summary>
        /// Logs under the SimpleTypeBuilder type; a child is added only in the two branches below.
        /// </summary>
        public override Node Construct(List<ContentControlEx> cclist)
        {
            var opnameId = LoggingHelper.LogOperationStart(typeof(SimpleTypeBuilder), "Construct");

            if (cclist != null)
            {
                var node = new Node("", "") { IsDummy = true };

                foreach (var cc in cclist)
                {
                    var value = string.Empty;
                    // Read-only HTML controls get an element node with an empty value and no cell
                    // children.
                    if (cc.IsReadOnly && cc.UseHtmlForRichText)
                    {
                        var node1 = new Node(this.XsdElement.Name, value, cc.SequenceNo.ToString(), cc.GroupId)
                        {
                            ParentId = cc.ParentId,
                            IsCustomXML = cc.IsRichText,
                            ContentControlId = cc.BaseObject.ID,
                            Nillable = this.XsdElement.Nillable,
                            IsCData = this.XsdElement.Type.IsCData
                        };
                        node.AddChild(node1, null);
                    }
                    else if (this.XsdElement.IsHtml && cc.IsRichText)
                    {
                        // A null result from GetControlValues adds no node for this control.
                        var data = cc.GetControlValues();
                        if (data != null)
                        {
                            var node1 = new Node(this.XsdElement.Name, value, cc.SequenceNo.ToString(), cc.GroupId)
                            {
                                ParentId = cc.ParentId,
                                IsCustomXML = cc.IsRichText,
                                ContentControlId = cc.BaseObject.ID,
                                Nillable = this.XsdElement.Nillable,
                                IsCData = this.XsdElement.Type.IsCData
                            };
                            Node preNode = null;
                            // preNode carries the last added cell across rows, so cells keep
                            // row-then-column order; two rows of two cells give four children, the
                            // first added after null and each later one after its predecessor.
                            foreach (var row in data)
                            {
                                foreach (var cell in row.Value)
                                {
                                    // Cell nodes are named by column reference name and share the
                                    // control's sequence number and group.
                                    var node2 = new Node(cell.ColumnReferenceName, cell.Value, cc.SequenceNo.ToString(), cc.GroupId);
                                    node1.AddChild(node2, preNode);
                                    preNode = node2;
                                }
                            }
                            node.AddChild(node1, null);
                        }
                    }
                }
                LoggingHelper.LogOperationEnd(typeof(SimpleTypeBuilder), opnameId, "Construct");

                return node;
            }

            return null;
        }
    }
}
