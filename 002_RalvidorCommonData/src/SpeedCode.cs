/*
 * Speed codes. The Factor codes are 0 to 7 and the Sweep codes are 0x11 to 0x1B, so bit 0x10 is
 * set in every Sweep code and in no Factor code.
 */
namespace Ralvidor.CommonData
{
	public enum SpeedCode
	{
		Factor1_8										= 0,
		Factor3_75										= 1,
		Factor7_5										= 2,
		Factor15										= 3,
		Factor30										= 4,
		Factor60										= 5,
		Factor120										= 6,
		Factor240										= 7,

		Sweep300										= 0x11,
		Sweep240										= 0x12,
		Sweep120										= 0x13,
		Sweep90											= 0x14,
		Sweep60											= 0x15,
		Sweep30											= 0x16,
		Sweep10											= 0x17,
		Sweep5											= 0x18,
		Sweep2											= 0x19,
		Sweep1											= 0x1A,
		SweepCustom										= 0x1B,
	}
}
