/*
 * Unit scale steps ordered by size, from Min 0 through Piko up to Peta and Max 11, with Original
 * at 5 between Kilo and Milli.
 */
using System.Diagnostics.CodeAnalysis;
using Ralvidor.Essentials;
//===================================================
namespace Ralvidor.CommonData
{
	public enum UnitFactor
	{
		Max														= 11,
		Peta													= 10,
		Tera													= 9,
		Giga													= 8,
		Mega													= 7,
		Kilo													= 6,
		Original												= 5,
		Milli													= 4,
		Micro													= 3,
		Nano													= 2,
		Piko													= 1,
		Min														= 0,
	}
}
