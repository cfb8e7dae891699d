/*
 * Each value is half the one before it, from 128 down to 1, so every member is a single
 * power-of-two bit.
 */
namespace Ralvidor.CommonData
{
	public enum SpeedStretchFactor 
	{
		_18                          = 128,
		_375                         = 64,
		_75                          = 32,
		_15                          = 16,
		_30                          = 8,
		_60                          = 4,
		_120                         = 2,
		_240                         = 1,
	}
}
