namespace Ralvidor.CommonData
{
	/// <summary>
	/// An index from 0 to 3. The names step in 25s up to 100.
	/// </summary>
	public enum StimPower
	{
		P25             = 0,
		P50             = 1,
		P75             = 2,
		P100            = 3,
		/// <summary>
		/// Index 3, the highest power.
		/// </summary>
		Power3          = P100,

		/// <summary>
		/// Stimulator switched off, and power chosen by the device.
		/// </summary>
		Off             = 4,
		Auto            = 5,

		/// <summary>
		/// Low, medium and high power of the hardware layer's stimulators.
		/// </summary>
		Low             = P25,
		LowPower        = P25,
		Low1            = P25,
		Medium          = P50,
		MidPower        = P50,
		MIDDLE          = P50,
		Medium2         = P50,
		High            = P100,
		HighPower       = P100,
		High3           = P100,
	}
}
