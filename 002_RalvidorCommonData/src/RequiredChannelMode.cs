/*
 * Channel requirement flags in bits 0 and 1, which can be combined, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum RequiredChannelMode
	{
		None											= 0,
		ChannelView										= 1 << 0,
		ChannelInput									= 1 << 1,
	}
}
