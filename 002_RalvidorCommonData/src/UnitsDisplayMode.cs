/*
 * Unit display positions numbered 0 to 4, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum UnitsDisplayMode
	{
		None											= 0,
		Auto											= 1,
		ZeroPosition									= 2,
		CenterPosition									= 3,
		BottomPosition									= 4,
	}
}
