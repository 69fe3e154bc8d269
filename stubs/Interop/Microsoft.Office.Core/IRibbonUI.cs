// Stand-in: the Office core type-library declaration the add-in uses and src/Office lacks (it calls no member).
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Core
{
	/// <summary>
	/// Office's IRibbonUI declares Invalidate and more; this one declares nothing.
	/// </summary>
	[Guid("000C03A7-0000-0000-C000-000000000046")]
	[ComImport, TypeIdentifier]
	public interface IRibbonUI
	{
	} // IRibbonUI

} // Microsoft.Office.Core
