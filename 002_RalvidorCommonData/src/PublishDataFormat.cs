/*
 * Publish data formats as single bits 16 to 18, with Unknown at 0.
 */
namespace Ralvidor.CommonData
{
	public enum PublishDataFormat : uint
	{
		Unknown											= 0x00000000,
		Text											= 0x00010000,
		Picture											= 0x00020000,
		Binary											= 0x00040000,
	}
}
