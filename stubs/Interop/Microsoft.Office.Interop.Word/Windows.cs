// Stand-in: the Word type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Word
{
	[Guid("00020961-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface Windows
	{
		
		int Count
		{
			[DispId(2)]
			get;
		}
	} // Windows

	[Guid("00020962-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface Window
	{
		
		int Index
		{
			[DispId(13)]
			get;
		}
	} // Window

	[TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdSaveOptions")]
	public enum WdSaveOptions
	{
		
		wdDoNotSaveChanges,
		
		wdSaveChanges = -1,
		
		wdPromptToSaveChanges = -2
	} // WdSaveOptions

} // Microsoft.Office.Interop.Word
