/*
 * Byte-sized publish flags: two low bits plus WholeArea at 0x10, with None at 0.
 */
namespace Ralvidor.CommonData
{
	public enum PublishFlags : byte
	{
		None											= 0x00,
		Cropped											= 0x01,
		Separated										= 0x02,

		WholeArea										= 0x10,
	}
}
