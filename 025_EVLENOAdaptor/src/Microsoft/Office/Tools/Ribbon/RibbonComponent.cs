/*
 * Partial declarations adding Name to RibbonComponent and Label to RibbonSplitButton, which
 * GetExistingControlState reads.
 */
using System;
using System.ComponentModel;

namespace Microsoft.Office.Tools.Ribbon
{
    public partial interface RibbonComponent: IComponent, IDisposable
    {
        string Name { get; set; }
    }

    public partial interface RibbonSplitButton: RibbonControl
    {
        string Label { get; set; }
    }
}
