/*
 * Sixteen-bit presenter settings. Picture options sit in bits 0 to 3, audio options in bits 4 to
 * 8, and further switches above them, alongside combined and alias names.
 */
namespace Ralvidor.CommonData
{
	public enum PresenterSettingsFlags : ushort
	{
		None												= 0,
		PictureEnabled										= 1 << 0,
		PictureEffectEnabled								= 1 << 1,
		PictureSliderEnabled								= 1 << 2,
		PictureSelectEnabled								= 1 << 3,
		AudioEnabled										= 1 << 4,
		AudioEffectEnabled									= 1 << 5,
		AudioSliderEnabled									= 1 << 6,
		AudioSelectEnabled									= 1 << 7,
		AudioMandatory										= 1 << 8,

		TransparentRest										= 1 << 9,

		/// <summary>
		/// Equals 0x99, which is bits 0, 3, 4 and 7.
		/// </summary>
		AudioAndPictureSelectEnabled						= AudioEnabled | PictureSelectEnabled | AudioSelectEnabled | PictureEnabled,
		/// <summary>
		/// Sets every bit of the ushort, including bits that no member names.
		/// </summary>
		All													= 0xffff,
		/// <summary>
		/// Names the presenters use for the flags above, and the bar and "added" flags.
		/// </summary>
		PictureEffect										= PictureEffectEnabled,
		PictureVerticalSlider								= PictureSliderEnabled,
		AudioEffect											= AudioEffectEnabled,
		AudioVerticalSlider									= AudioSliderEnabled,
		BarEnabled											= 1 << 10,
		Added												= 1 << 11,
		/// <summary>
		/// Equals 0x1100: the AudioMandatory bit plus bit 12, which has no name of its own.
		/// </summary>
		AudioAndPictureMandatory							= AudioMandatory | (1 << 12),
	}
}
