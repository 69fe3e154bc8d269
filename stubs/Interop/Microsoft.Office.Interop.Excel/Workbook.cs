// Stand-in: the Excel type-library declaration the add-in calls and src/Office lacks (members it calls only).
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
	[Guid("000208DA-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface Workbook : _Workbook
	{
	} // Workbook

} // Microsoft.Office.Interop.Excel
