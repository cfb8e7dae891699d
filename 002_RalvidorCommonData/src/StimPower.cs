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
	}
}
