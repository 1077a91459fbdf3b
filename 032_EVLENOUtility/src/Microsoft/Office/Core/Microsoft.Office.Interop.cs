#pragma warning disable 1591

namespace Microsoft.Office.Core
{
    [TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000CDB04-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public partial interface CustomXMLNode : Microsoft.Office.Core._IMsoDispObj
    {
        
        /// <summary>
        /// Only a getter is declared, so this property is read-only here; the value is marshaled
        /// from a COM BSTR to a .NET string.
        /// </summary>
        string NamespaceURI
        {
            [System.Runtime.InteropServices.DispIdAttribute(1610809350)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The getter and setter share one DISPID, as COM property get and put do, and both marshal
        /// the value as a BSTR.
        /// </summary>
        string NodeValue
        {
            [System.Runtime.InteropServices.DispIdAttribute(1610809353)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(1610809353)]
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
    }
    
    [TypeIdentifierAttribute()]
    [System.Reflection.DefaultMemberAttribute("Item")]
    [System.Runtime.InteropServices.GuidAttribute("000CDB09-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public partial interface _CustomXMLParts : Microsoft.Office.Core._IMsoDispObj, System.Collections.IEnumerable
    {
        
        /// <summary>
        /// Both parameters are optional: XML has a declared default value, and SchemaCollection is
        /// passed as a VARIANT and can be left out.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1610809347)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        Microsoft.Office.Core.CustomXMLPart Add([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.DefaultParameterValueAttribute("")] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string XML, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object SchemaCollection);

        /// <summary>
        /// DISPID -4 is the standard COM new-enum id. The custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, so the collection can be walked with foreach.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        new System.Collections.IEnumerator GetEnumerator();
    }
}

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// This is the Outlook attachment collection. DefaultMember names Item as the default member,
    /// which is the COM convention for indexed collections.
    /// </summary>
    [TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0006303C-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Reflection.DefaultMemberAttribute("Item")]
    public interface Attachments : System.Collections.IEnumerable
    {
        /// <summary>
        /// Only Source is required. Type, Position and DisplayName are VARIANTs marked optional, so
        /// C# callers may leave them out.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(101)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        Microsoft.Office.Interop.Outlook.Attachment Add([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Source, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Type, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Position, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object DisplayName);
    }

    /// <summary>
    /// For embedded enums, TypeIdentifier takes the type library GUID and the full type name used
    /// for matching. The numeric values must equal the COM values, because they cross the boundary
    /// as integers.
    /// </summary>
    [TypeIdentifierAttribute(@"00062fff-0000-0000-c000-000000000046", @"Microsoft.Office.Interop.Outlook.OlImportance")]
    public enum OlImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2,
    }

    [TypeIdentifierAttribute(@"00062fff-0000-0000-c000-000000000046", @"Microsoft.Office.Interop.Outlook.OlItemType")]
    public enum OlItemType
    {
        /// <summary>
        /// These values go to CreateItem as plain numbers, so they must keep exactly these numbers,
        /// including the jump from 7 to 11.
        /// </summary>
        olMailItem = 0,
        olAppointmentItem = 1,
        olContactItem = 2,
        olTaskItem = 3,
        olJournalItem = 4,
        olNoteItem = 5,
        olPostItem = 6,
        olDistributionListItem = 7,
        olMobileItemSMS = 11,
        olMobileItemMMS = 12,
    }

    /// <summary>
    /// Outlook application object, with only the two members below declared.
    /// </summary>
    [TypeIdentifierAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00063001-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    public interface _Application
    {
        /// <summary>
        /// Returns the new item as a late-bound IDispatch object; callers must cast it to the
        /// interface that matches ItemType.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(266)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        object CreateItem([System.Runtime.InteropServices.In] Microsoft.Office.Interop.Outlook.OlItemType ItemType);
        
        /// <summary>
        /// Returns the window as an untyped IDispatch object, for the caller to cast or use
        /// late-bound.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(287)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
        object ActiveWindow();
    }

}
