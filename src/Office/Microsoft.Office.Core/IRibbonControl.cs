/*
 * Declares the ribbon control interface; Context is read through dispatch ID 2 and returned as an
 * IDispatch object.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Core
{
	[Guid("000C0395-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface IRibbonControl
	{
		
		object Context
		{
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
	} // IRibbonControl

} // Microsoft.Office.Core
