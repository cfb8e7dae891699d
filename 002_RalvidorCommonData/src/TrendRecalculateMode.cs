namespace Ralvidor.CommonData
{
	/// <summary>
	/// Mode bits take the low byte; OnlyMono is the top bit.
	/// </summary>
	public enum TrendRecalculateMode : byte
	{
		None											= 0x00,
		Sharded											= 0x01,
		Separated										= 0x02,
		SingleCalculatable								= 0x10,
		SingleCalculatableInvariant						= 0x20,

		OnlyMono										= 0x80,
		/// <summary>
		/// Global or Local makes recalculation available; Manual marks it as started by the user.
		/// </summary>
		Global											= 0x04,
		Local											= 0x08,
		Manual											= 0x40,
	}
}
