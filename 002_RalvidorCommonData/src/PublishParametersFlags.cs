/*
 * Flags for the visible options of publish parameters, one bit each from 0x01 to 0x20. No member
 * names the empty value 0.
 */
namespace Ralvidor.CommonData
{
	public enum PublishParametersFlags : uint
	{
		ZoomOptionsVisible								= 0x00000001,
		TitleOptionsVisible								= 0x00000002,
		VerticalVisible									= 0x00000004,
		BandsOverrideVisibile							= 0x00000008,
		HidePrivateDataVisible							= 0x00000010,
		MeasureUnitsInColumnVisible						= 0x00000020,
	}
}
