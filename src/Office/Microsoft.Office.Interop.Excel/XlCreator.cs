/*
 * Declares the single-member enum used as the type of the Excel application's Creator property.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
	[TypeIdentifier("00020813-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Excel.XlCreator")]
	public enum XlCreator
	{
		
		xlCreatorCode = 1480803660
	} // XlCreator

} // Microsoft.Office.Interop.Excel
