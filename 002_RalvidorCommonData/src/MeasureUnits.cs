namespace Ralvidor.CommonData
{
    /// <summary>
    /// The values are explicit, so add new units with new numbers rather than renumbering. Trigger
    /// stands apart at 99.
    /// </summary>
    public enum MeasureUnits
    {
        /// <summary>
        /// No units
        /// </summary>
        None        = 0,

        /// <summary>
        /// Volts
        /// </summary>
		V           = 1,

        /// <summary>
        /// Ohms
        /// </summary>
		Ohm         = 2,

        /// <summary>
        /// Hertz
        /// </summary>
		Frequency	= 3,

        /// <summary>
        /// Degree
        /// </summary>
		Degree      = 4,

        /// <summary>
        /// Angle
        /// </summary>
		Angle       = 5,

        Newton      = 6,

        /// <summary>
        /// Decibel, see http://en.wikipedia.org/wiki/Decibel
        /// </summary>
        Db          = 7,

        /// <summary>
        /// Temperature, in degrees Celcius
        /// </summary>
        Temperature = 8,

        /// <summary>
        /// Pressure
        /// </summary>
        Pressure    = 9,

        /// <summary>
        /// Humidity, in percents
        /// </summary>
        Humidity    = 10,

        /// <summary>
        /// Saturation (0..100) percents
        /// </summary>
        Saturation  = 11,

		/// <summary>
		/// CHR and V_SQR keep their numbers between Saturation and Percent.
		/// </summary>
		CHR         = 12,

		V_SQR       = 13,

        /// <summary>
        /// Raw percents
        /// </summary>
        Percent    = 14,

        /// <summary>
        /// {0. ... 1.}
        /// </summary>
        Quantity    = 15,   

        /// <summary>
        /// {ms}
        /// </summary>
        Time        = 16,

        /// <summary>
        /// Unitless ratio
        /// </summary>
        Ratio       = 17,

		Trigger     = 99,

		// The same units under the names the value formatter (UnitFactorConvert), the trend
		// catalogue and the measurements use.
		Volts       = V,
		ohms        = Ohm,
		hz          = Frequency,
		Hz          = Frequency,
		degree      = Degree,
		Newtons     = Newton,
		db          = Db,
		DB          = Db,
		Celsius     = Temperature,
		Pascal      = Pressure,
		Volts_squared = V_SQR,
		percent     = Percent,
		Percents    = Percent,
		seconds     = Time,
		unitless    = Ratio,

		/// <summary>
		/// Units that have no name above: formatter units from 100, trend units from 120 and
		/// measurement units from 140.
		/// </summary>
		Amper       = 100,
		BPM         = 101,
		PhaseStab   = 102,
		perTen_8thVolts = 103,
		perfecVolts = 104,
		voltPerCentimetr = 105,
		voltPerMillimitr = 106,

		V1          = 120,
		V100        = 121,
		Ticks1Mcs   = 122,
		Kilohms     = 123,
		CoherentFactor = 124,
		SqrtWatts   = 125,
		VoltASquared = 126,
		Watts       = 127,
		MixedUnits  = 128,
		Unspecified = 129,
		PowerPercentage = 130,

		Items       = 140,
		Mks         = 141,
    }
}
