/*
 * Byte-sized flags for ribbon command updates in bits 0, 1 and 4, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum RibbonUpdateCommandsMode : byte
	{
		None			= 0,

		EEG				= 1 << 0,
		Proc			= 1 << 1,

		Concl			= 1 << 4,
	}
}
