/*
 * Speed interface choices 1 and 2, with Both as 3, their bitwise union.
 */
namespace Ralvidor.CommonData
{
	public enum SpeedModeInterfaceSelectionMode
	{
		CantimetersPerSecond							= 1,
		SecondsPerWindow								= 2,
		Both											= 3,
	}
}
