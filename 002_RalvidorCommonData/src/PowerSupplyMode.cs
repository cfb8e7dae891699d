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
	}
}
