// Stand-in: the Word type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Word
{
	[Guid("0002096B-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface _Document
	{
		
		string Name
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		
		string FullName
		{
			[DispId(103)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		
		bool Saved
		{
			[DispId(40)]
			get;
		}
		
		bool UserControl
		{
			[DispId(433)]
			get;
		}
		
		[DispId(1105)]
		void Close([In, Optional] ref object SaveChanges, [In, Optional] ref object OriginalFormat, [In, Optional] ref object RouteDocument);
	} // _Document

	[Guid("0002096B-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface Document : _Document
	{
	} // Document

} // Microsoft.Office.Interop.Word
