// Stand-in: the PowerPoint type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.PowerPoint
{
	[Guid("91493450-5A91-11CF-8700-00AA0060263B")]
	[ComImport, TypeIdentifier]
	public interface Collection : IEnumerable
	{
		
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
	} // Collection

} // Microsoft.Office.Interop.PowerPoint
