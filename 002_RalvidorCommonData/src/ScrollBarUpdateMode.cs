/*
 * Update bits from 256 upward. FillersMask 3072 combines both filler bits, and Mask and Entire
 * (3840) combine all four bits.
 */
namespace Ralvidor.CommonData
{
    public enum ScrollBarUpdateMode : uint
    {
        Slider      = 256,
        Environment = 512,
        LightFillers = 1024,
        HardFillers = 2048,
        FillersMask = 3072,
        Mask        = 3840,
        Entire      = 3840,
    }
}
