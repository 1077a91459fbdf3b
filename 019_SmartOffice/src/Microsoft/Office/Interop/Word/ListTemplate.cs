/*
 * Declares a Word list template as an embedded COM interface that gives access to its levels.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("0002098F-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface ListTemplate
    {
        /// <summary>
        /// Marshalled back as a COM interface pointer.
        /// </summary>
        [DispId(2)]
        Microsoft.Office.Interop.Word.ListLevels ListLevels { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
