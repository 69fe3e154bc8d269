/*
 * Declares the part of the Excel application interface that this code reads: creator, workbook
 * collection, the UserControl flag, version string and window handle, each bound to a fixed
 * dispatch ID.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
	[Guid("000208D5-0000-0000-C000-000000000046")]
	[ComImport, DefaultMemberAttribute("_Default"), TypeIdentifier]
	public interface _Application
	{
		
		XlCreator Creator
		{
			[DispId(149)]
			get;
		}
		
		Workbooks Workbooks
		{
			[DispId(572)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		bool UserControl
		{
			[DispId(1210)]
			get;
			
			[DispId(1210)]
			[param: In]
			set;
		}
		
		string Version
		{
			// The version getter receives the locale ID as its first unmanaged argument.
			[LCIDConversion(0)]
			[DispId(392)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		
		int Hwnd
		{
			[DispId(1950)]
			get;
		}
	} // _Application

} // Microsoft.Office.Interop.Excel
