/*
 * The Chebyshev kinds are single bits inside CHEBYSHEV_MASK 0x000f; RECTANGULAR_BANDPASS lies
 * outside that mask.
 */
namespace Ralvidor.CommonData
{
	public enum FirFilterType
	{
        CHEBYSHEV_BANDPASS			= 0x0001,
        CHEBYSHEV_DIFFERENTIATOR	= 0x0002,
        CHEBYSHEV_HILBERT_TRANSFORM = 0x0004,
        CHEBYSHEV_MASK				= 0x000f,

        RECTANGULAR_BANDPASS		= 0x0040,
	}
}
