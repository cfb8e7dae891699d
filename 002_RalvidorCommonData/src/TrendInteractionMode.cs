/*
 * Interaction modes. The scroll steps are bits 16 to 20, and every other member includes Instant
 * 0x10000000, which InstantMask 0x70000000 detects.
 */
namespace Ralvidor.CommonData
{
	public enum TrendInteractionMode
	{
		ScrollStep1										= 0x00010000,
		ScrollStep2										= 0x00020000,
		ScrollStep4										= 0x00040000,
		ScrollStep8										= 0x00080000,
		ScrollStepMax									= 0x00100000,

		Probe											= 0x10000001,
		Label											= 0x10000002,
		Occurrence										= 0x10000004,

		Pixel											= 0x10000010,
		Second											= 0x10000020,
		Screen											= 0x10000040,

		Instant											= 0x10000000,
		InstantMask										= 0x70000000,
	}
}
