// Stand-in: the PowerPoint type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.PowerPoint
{
	[Guid("91493442-5A91-11CF-8700-00AA0060263B")]
	[ComImport, TypeIdentifier]
	public interface Application : _Application
	{
		
		event EApplication_PresentationOpenEventHandler PresentationOpen;
		
		event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;
		
		event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;
	} // Application

} // Microsoft.Office.Interop.PowerPoint
