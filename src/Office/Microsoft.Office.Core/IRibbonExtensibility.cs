/*
 * Declares the ribbon extensibility interface: the host calls GetCustomUI with a ribbon ID and
 * gets custom UI markup back, both passed as BSTR strings.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Core
{
	[Guid("000C0396-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface IRibbonExtensibility
	{
		
		[DispId(1)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetCustomUI([In, MarshalAs(UnmanagedType.BStr)] string RibbonID);
	} // IRibbonExtensibility

} // Microsoft.Office.Core
