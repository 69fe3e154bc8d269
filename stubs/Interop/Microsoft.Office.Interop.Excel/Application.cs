// Stand-in: the Excel type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
	[Guid("000208D5-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface Application : _Application
	{
		
		event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
		
		event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
		
		event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
	} // Application

} // Microsoft.Office.Interop.Excel
