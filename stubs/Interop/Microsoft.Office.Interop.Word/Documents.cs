// Stand-in: the Word type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// Word's Documents also has Count, Item, Add and Close. This stub offers only enumeration and
	/// Open.
	/// </summary>
	[Guid("0002096C-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface Documents : IEnumerable
	{
		
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
		
		[DispId(19)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Document Open([In] ref object FileName, [In, Optional] ref object ConfirmConversions, [In, Optional] ref object ReadOnly, [In, Optional] ref object AddToRecentFiles, [In, Optional] ref object PasswordDocument, [In, Optional] ref object PasswordTemplate, [In, Optional] ref object Revert, [In, Optional] ref object WritePasswordDocument, [In, Optional] ref object WritePasswordTemplate, [In, Optional] ref object Format, [In, Optional] ref object Encoding, [In, Optional] ref object Visible, [In, Optional] ref object OpenAndRepair, [In, Optional] ref object DocumentDirection, [In, Optional] ref object NoEncodingDialog, [In, Optional] ref object XMLTransform);
	} // Documents

} // Microsoft.Office.Interop.Word
