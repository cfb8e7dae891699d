/*
 * Data requirement flags in bits 0 and 1, which can be combined, with None as 0.
 */
namespace Ralvidor.CommonData
{
	public enum RequiredDataMode
	{
		None											= 0,
		Occurrence										= 1 << 0,
		Bank											= 1 << 1,
	}
}
