/*
 * Layout update flags. Picture 15 spans the picture values 1, 2 and 8 plus the unnamed value 4,
 * and All sets all sixteen bits.
 */
namespace Ralvidor.CommonData
{
	public enum UpdateLayoutMode : ushort
	{
		None											=  0,
		PictureDetect									= (1 << 0),
		PictureRedraw									= (2 << 0),
		PictureRebuild									= (8 << 0),
		Picture											= (15 << 0),
		Reassemble										= (1 << 4),
		Warnings										= (1 << 8),
		Highlights										= (1 << 9),
		Caption											= (1 << 10),

		All												=  0xffff,
	}
}
