/*
 * Video distortion kinds as consecutive codes 0 to 7, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum VideoDistortionMode
	{
		None											= 0,
		Fade											= 1,
		Wave											= 2,
		Sine											= 3,
		Noise											= 4,
		Reveal											= 5,
		Pixelizer										= 6,
		Compression										= 7,
	}
}
