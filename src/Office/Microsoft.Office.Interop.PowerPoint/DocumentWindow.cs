/*
 * Declares a PowerPoint document window that exposes its presentation and its native window handle
 * as an int, each read through a fixed dispatch ID.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.PowerPoint
{
	[Guid("91493457-5A91-11CF-8700-00AA0060263B")]
	[ComImport, DefaultMemberAttribute("Caption"), TypeIdentifier]
	public interface DocumentWindow
	{
		
		Presentation Presentation
		{
			[DispId(2005)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		int HWND
		{
			[DispId(2020)]
			get;
		}
	} // DocumentWindow

} // Microsoft.Office.Interop.PowerPoint
