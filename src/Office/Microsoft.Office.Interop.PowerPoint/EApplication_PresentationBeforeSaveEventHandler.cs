/*
 * Declares the handler shape for the presentation before-save event; Cancel is marshaled in and
 * out, so the handler's assignment reaches the host.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.PowerPoint
{
	[TypeIdentifier("91493440-5a91-11cf-8700-00aa0060263b", "Microsoft.Office.Interop.PowerPoint.EApplication_PresentationBeforeSaveEventHandler")]
	public delegate void EApplication_PresentationBeforeSaveEventHandler([In, MarshalAs(UnmanagedType.Interface)] Presentation Pres, [In, Out] ref bool Cancel);
} // Microsoft.Office.Interop.PowerPoint
