// Stand-in: the Word type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Word
{
	/// <summary>
	/// Word's interop Application inherits _Application and ApplicationEvents4_Event; this stub
	/// declares its members directly instead.
	/// </summary>
	[Guid("00020970-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface Application
	{
		
		Documents Documents
		{
			[DispId(6)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		Windows Windows
		{
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		Window ActiveWindow
		{
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
		
		bool UserControl
		{
			[DispId(19)]
			get;
		}
		
		event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
		
		event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
		
		event ApplicationEvents4_DocumentBeforeSaveEventHandler DocumentBeforeSave;
		
		event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
	} // Application

} // Microsoft.Office.Interop.Word
