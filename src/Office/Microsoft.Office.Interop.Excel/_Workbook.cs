/*
 * Declares the workbook members used here: the owning application, Close, the name and full path,
 * and the Saved flag, which can be both read and written.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
	[Guid("000208DA-0000-0000-C000-000000000046")]
	[ComImport]
	[TypeIdentifier]
	public interface _Workbook
	{
		
		Application Application
		{
			[DispId(148)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		/// <summary>
		/// LCIDConversion(3) places the locale ID after the three optional VARIANT arguments.
		/// </summary>
		[LCIDConversion(3)]
		[DispId(277)]
		void Close([In, Optional, MarshalAs(UnmanagedType.Struct)] object SaveChanges, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Filename, [In, Optional, MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);
		
		string FullName
		{
			[DispId(289)]
			[LCIDConversion(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		
		string Name
		{
			[DispId(110)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		
		bool Saved
		{
			[DispId(298)]
			[LCIDConversion(0)]
			get;
			
			// In the setter the locale ID comes first, ahead of the new value.
			[LCIDConversion(0)]
			[DispId(298)]
			[param: In]
			set;
		}
	} // _Workbook

} // Microsoft.Office.Interop.Excel
