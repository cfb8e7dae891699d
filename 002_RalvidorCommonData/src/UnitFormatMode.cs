/*
 * Number format modes with implicit values 0 to 8. The floating variants take 0 to 6, Simple is 7
 * and Automatic is 8.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
//===================================================================================
namespace Ralvidor.CommonData
{
	public enum UnitFormatMode
	{
		FixedFloating1,
		FixedFloating2,
		FixedFloating3,
		VariableFloating4,
		VariableFloating1,
		AutomaticFloating,
		AutomaticFloating8,

		Simple,
		Automatic,
	}
}
