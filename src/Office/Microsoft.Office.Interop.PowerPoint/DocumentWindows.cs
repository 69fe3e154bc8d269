/*
 * Declares the PowerPoint window collection; GetEnumerator is redeclared with new so that
 * enumeration goes through the enumerator custom marshaler, which turns the host's COM enumerator
 * into a .NET IEnumerator usable by foreach.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.PowerPoint
{
	[Guid("91493455-5A91-11CF-8700-00AA0060263B")]
	[ComImport, DefaultMemberAttribute("Item"), TypeIdentifier]
	public interface DocumentWindows : Collection, IEnumerable
	{
		
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
	} // DocumentWindows

} // Microsoft.Office.Interop.PowerPoint
