namespace Ralvidor.Calibration
{
	/// <summary>
	/// Records where calibration data was obtained. Empty (0) is the default value of an unset
	/// field.
	/// </summary>
	public enum AcquiredState : int
	{
		Empty       = 0,
		FromMemory  = 1,
		FromCal     = 2,
		FromXML     = 3,
		FromPath    = 4,

		/// <summary>
		/// Names the hardware layer uses: an XML calibration file was loaded, or the device memory
		/// was read.
		/// </summary>
		LoadedFromFile = FromXML,
		ReadFromROM    = FromMemory,
	}
}
