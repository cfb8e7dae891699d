/*
 * Visual factor kinds: the gain sources are 1 and 2, and scale and zoom are 16 and 32.
 */
namespace Ralvidor.CommonData
{
	public enum VisualFactorType
	{
		GainWheel										= 1,
		GainKeyboard									= 2,

		HozScale										= 16,
		Zoom											= 32,
	}
}
