/*
 * Declares the PowerPoint application members read here: the presentation collection, the document
 * window collection exposed as Windows, and the main window handle as an int.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.PowerPoint
{
	[Guid("91493442-5A91-11CF-8700-00AA0060263B")]
	[ComImport, DefaultMemberAttribute("Name"), TypeIdentifier]
	public interface _Application
	{
		
		Presentations Presentations
		{
			[DispId(2001)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		DocumentWindows Windows
		{
			[DispId(2002)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		int HWND
		{
			[DispId(2031)]
			get;
		}
	} // _Application

} // Microsoft.Office.Interop.PowerPoint
