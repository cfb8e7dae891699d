namespace Ralvidor.CommonData
{
	/// <summary>
	/// Data (0x000f) covers both Wave and Numeric. Event is a separate bit.
	/// </summary>
	public enum LeadDisplayType
	{
        None          = 0,

		// Graph content
		Wave          = 0x0001,

		// Numeric content
        Numeric       = 0x0002,
		Data          = 0x000f,

		// Marker event class
		Event         = 0x0100,
	}
}
