/*
 * Recalculation flags. SecondaryMask 0xFFF0 spans Subsequent, Publishing and the chunking bits but
 * leaves out Initial and Online.
 */
namespace Ralvidor.CommonData
{
	public enum RecalculateMode : uint
	{
		Initial											= 0x00000001,
		Subsequent										= 0x00000010,
		Publishing										= 0x00000040,

		ChunkingOff										= 0x00000100,
		ChunkingSwitch									= 0x00000200,
		ChunkingMove									= 0x00000400,

		SecondaryMask									= 0x0000ffF0,
		Online											= 0x10000000,
	}
}
