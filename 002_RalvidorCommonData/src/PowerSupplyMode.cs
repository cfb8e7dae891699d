namespace Ralvidor.CommonData
{
	/// <summary>
	/// Unknown and Disabled are both 0, so they cannot be told apart.
	/// </summary>
	public enum PowerSupplyMode 
	{
		Unknown			        = 0,
		Disabled        		= 0,

		BatteryHigh             = 1,		
		BatteryMed              = 2,
		BatteryLow              = 4,
        BatteryCritical         = 8,
		/// <summary>
		/// BatteryMask = 15 (1 | 2 | 4 | 8). WiredMask = 240 covers bits 16 to 128.
		/// </summary>
		BatteryMask             = (BatteryCritical | BatteryLow | BatteryMed | BatteryHigh),

		WiredAC                 = 16,
		WiredUSB                = 32,
		WiredMask               = 240,

		/// <summary>
		/// Charging from a wired supply; inside WiredMask.
		/// </summary>
		BatteryCharging         = 64,

		/// <summary>
		/// Operating modes of a supply, above the battery and wired bits.
		/// </summary>
		ContinuousMode          = 0x0100,
		ContinuousFixedMode     = 0x0200,
		ContinuousModeOnNotSupport = 0x0400,
		DRLEnabled              = 0x0800,
		DAQ_INTERNAL            = 0x1000,
		MULTIPLIER_1X           = 0x2000,
		InternalExtended        = 0x4000,
		Local                   = 0x8000,

		/// <summary>
		/// Leave the reported mode as it is.
		/// </summary>
		NoChange                = -1,

		/// <summary>
		/// Names the hardware layer uses for the levels and supplies above. Battery means the
		/// battery has begun to run down, Low and Critical the lower levels.
		/// </summary>
		UNDEFINED               = Unknown,
		Undefined               = Unknown,
		CHARGING_NOT_CHARGING   = Unknown,
		BatteryOff              = Disabled,
		Off4Ch                  = Disabled,
		InternalBattery         = BatteryHigh,
		Internal                = BatteryHigh,
		BatteryOn               = BatteryHigh,
		BatteryOkay             = BatteryHigh,
		BatteryHighlyCharged    = BatteryHigh,
		Battery4Ch              = BatteryHigh,
		CarrierOnBatteries      = BatteryHigh,
		Charge100Percent        = BatteryHigh,
		REMOVABLE_BATTERY_FULL  = BatteryHigh,
		Battery                 = BatteryMed,
		BatteryWeaklyCharged    = BatteryMed,
		Charge50Percent         = BatteryMed,
		Low                     = BatteryLow,
		Charge25Percent         = BatteryLow,
		BatteryDepleted         = BatteryLow,
		REMOVABLE_BATTERY_LOW   = BatteryLow,
		Critical                = BatteryCritical,
		BatteryEmpty            = BatteryCritical,
		Charge0Percent          = BatteryCritical,
		REMOVABLE_BATTERY_EMPTY = BatteryCritical,
		ACNetwork               = WiredAC,
		MainsPowered            = WiredAC,
		MAINS_ADAPTER           = WiredAC,
		ExternalPower           = WiredAC,
		External                = WiredAC,
		PowerSupply             = WiredAC,
		CableMode               = WiredAC,
		CarrierOnExternalSource = WiredAC,
		USB                     = WiredUSB,
		ExternalUSB             = WiredUSB,
	}
}
