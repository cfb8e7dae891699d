/*
 * Four group kinds numbered 0 to 3, with Unknown placed after them as 4, so a default value is
 * Master, not Unknown.
 */
namespace Ralvidor.CommonData.Composite
{
	public enum GroupCommonType
	{
		Master											= 0,
		Standard										= 1,
		ElectrodeRelated								= 2,
		Individual										= 3,

		Unknown											= 4,
	}
}
