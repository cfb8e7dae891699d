/*
 * Publish targets as single bits 0x10, 0x20 and 0x100, with Unknown at 0.
 */
namespace Ralvidor.CommonData
{
	public enum PublishTarget : uint
	{
		Unknown											= 0x00000000,
		RTFFile											= 0x00000010,
		Clipboard										= 0x00000020,
		NativeFile										= 0x00000100,
	}
}
