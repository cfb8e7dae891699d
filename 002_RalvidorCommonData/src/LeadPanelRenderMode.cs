/*
 * Feature bits lie under FeatureMask 0xff; Recalc sits above it, and Entire 0xffff covers both.
 */
namespace Ralvidor.CommonData
{
	public enum LeadPanelRenderMode
	{
        Channels             = 0x1,
        Ruler                = 0x2,

        DC 					 = 0x4,

		FeatureMask			 = 0xff,
        Recalc               = 0x1000,
        Entire               = 0xffff,
	}
}
