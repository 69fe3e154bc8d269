// Stand-in: the PowerPoint type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.PowerPoint
{
	[Guid("9149349D-5A91-11CF-8700-00AA0060263B")]
	[ComImport, TypeIdentifier]
	public interface Presentation
	{
		
		Application Application
		{
			[DispId(2001)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		string Name
		{
			[DispId(2029)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		
		string FullName
		{
			[DispId(2027)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
		
		Microsoft.Office.Core.MsoTriState Saved
		{
			[DispId(2018)]
			get;
		}
		
		[DispId(2035)]
		void Close();
	} // Presentation

} // Microsoft.Office.Interop.PowerPoint
