/*
 * Declares the levels of a Word list template as an embedded COM interface, enumerable and counted
 * through dispatch.
 */
namespace Microsoft.Office.Interop.Word
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Reflection;

    [ComImport, DefaultMember("Item"), Guid("0002098E-0000-0000-C000-000000000046"), TypeIdentifier]
    public interface ListLevels : IEnumerable
    {
        /// <summary>
        /// Read through ListTemplate.ListLevels.
        /// </summary>
        [DispId(2)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)] get; }
    }
}
