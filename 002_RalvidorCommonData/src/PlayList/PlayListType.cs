/*
 * Byte-sized play-list media kinds as single bits 1, 2 and 4, with Unknown at 0.
 */
namespace Ralvidor.CommonData.PlayList
{
	public enum PlayListType : byte
	{
		Unknown											= 0x00,
		Picture											= 0x01,
		Audio											= 0x02,
		Video											= 0x04,
	}
}
