/*
 * Unknown is 0 and OK is 1, with Paused 0x10 and Cancelled 0x20 as separate bits.
 */
namespace Ralvidor.CommonData
{
	public enum ProgressState
	{
		Unknown,
		OK                   = 1,
		Paused               = 0x0010,
		Cancelled            = 0x0020,
	}
}
