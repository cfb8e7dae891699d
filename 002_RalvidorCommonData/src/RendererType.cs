/*
 * Renderer kinds. Default and None share 0, the 0x1xx values are distinct codes rather than bits,
 * and Print, Frame and Debug each sit on a separate higher bit.
 */
namespace Ralvidor.CommonData
{
	public enum RendererType : uint
	{
		Default											= 0x0000,
		None											= 0x0000,

		DC												= 0x0001,
		GDIPlus											= 0x0002,

		XNA												= 0x0100,
		SlimDX2D										= 0x0101,
		SlimDX9											= 0x0102,
		SlimDX9Ex										= 0x0103,
		SharpDX11										= 0x010A,

		Print											= 0x0200,

		Frame											= 0x0400,

		Debug											= 0x10000,
	}
}
