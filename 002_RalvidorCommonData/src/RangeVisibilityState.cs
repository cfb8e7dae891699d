/*
 * Three bit fields: side visibility in the low two bits, where Expanded shares 0x03 with
 * BothVisible; collapse and force flags from 0x0100; and the reserved expanded sides from 0x10000.
 */
namespace Ralvidor.CommonData
{
	public enum RangeVisibilityState
	{
		Hidden                        = 0x00,
		LeftVisible		              = 0x01,
		RightVisible	              = 0x02,
		BothVisible		              = 0x03,
		Expanded	             	  = 0x03,

		Collapsed	             	  = 0x0100,
		ForceExpanded	              = 0x0200,
		ForceCollapsed	              = 0x0400,

		LeftReservedExpanded          = 0x00010000,
		RightReservedExpanded	      = 0x00020000,
		BothReservedExpanded	      = 0x00030000,
	}
}
