/*
 * Time display flags. Unit bits run from 0x01 to 0x10, a millisecond precision field in bits 8 to
 * 11 is read with MilliPrecisionMask, and TrimZero sits above that field.
 */
namespace Ralvidor.CommonData
{
	public enum ShowTimeOptions
	{
		Detect											= 0x00,
		Hours											= 0x01,
		Minutes											= 0x02,
		Seconds											= 0x04,
		Milli											= 0x08,
		Days											= 0x10,

		MilliPrecision1									= 1 << 8,
		MilliPrecision2									= 2 << 8,
		MilliPrecision3									= 4 << 8,
		MilliPrecisionMask								= 0x0F << 8,

		TrimZero										= 0x1000,
	}
}
