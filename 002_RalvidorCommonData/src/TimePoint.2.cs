/*
 * Byte-sized flags for drawing time points, with bit 3 left unnamed, and a plain time point type
 * numbered 0 to 2.
 */
namespace Ralvidor.CommonData
{
	public enum TimePointDrawDataType : byte
	{
		None											= 0,

		Hard											= 1 << 0,
		Light											= 1 << 1,
		Back											= 1 << 2,

		Art												= 1 << 4,
		Probe											= 1 << 5,

		Time											= 1 << 6,
		UrgentTime										= 1 << 7,
	}

	public enum TimePointType
	{
		None											= 0,
		Probe											= 1,
		Artifact										= 2,
	}
}
