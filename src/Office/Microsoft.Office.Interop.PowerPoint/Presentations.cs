/*
 * Declares the PowerPoint presentation collection with enumeration and Open; GetEnumerator hides
 * the inherited one so that iteration goes through the enumerator custom marshaler.
 */
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.PowerPoint
{
	[Guid("91493462-5A91-11CF-8700-00AA0060263B")]
	[ComImport, DefaultMemberAttribute("Item"), TypeIdentifier]
	public interface Presentations : Collection, IEnumerable
	{
		
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
		
		/// <summary>
		/// Omitted arguments take the C# defaults of not read-only, not untitled and with a window,
		/// so Open(name) behaves the same as Open(name, msoFalse, msoFalse, msoTrue).
		/// </summary>
		[DispId(2005)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Presentation Open([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In] Microsoft.Office.Core.MsoTriState ReadOnly = Microsoft.Office.Core.MsoTriState.msoFalse, [In] Microsoft.Office.Core.MsoTriState Untitled = Microsoft.Office.Core.MsoTriState.msoFalse, [In] Microsoft.Office.Core.MsoTriState WithWindow = Microsoft.Office.Core.MsoTriState.msoTrue);
	} // Presentations

} // Microsoft.Office.Interop.PowerPoint
