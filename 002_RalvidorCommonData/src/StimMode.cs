namespace Ralvidor.CommonData
{
	/// <summary>
	/// Off is 0, so a default-valued field means no stimulation.
	/// </summary>
	public enum StimMode
	{
		Off             = 0,
		Periodic        = 1,
		Double          = 2,
		Single          = 3,
		LIFA            = 4,

		/// <summary>
		/// Modes of the hardware layer's stimulators.
		/// </summary>
		TURN_ON         = 5,
		TURN_ON_SINGLE_AND_WAIT_IMPEDANCE_ANSWER = 6,
		RawSignal       = 7,
		Burst           = 8,
		/// <summary>
		/// A long burst.
		/// </summary>
		Small           = 9,

		/// <summary>
		/// Other names for the modes above: an infinite burst train is periodic stimulation, a
		/// finite one a double, a single burst a single stimulus.
		/// </summary>
		None            = Off,
		StimOff         = Off,
		TURN_OFF        = Off,
		TURN_ON_PERIODIC = Periodic,
		TURN_ON_SINGLE  = Single,
		InfiniteBursts  = Periodic,
		FiniteBursts    = Double,
		SingleBurst     = Single,
	}
}
