namespace Ralvidor.Hardware
{
	/// <summary>
	/// Kind of the next entry in a pulse datagram, taken from the top nibble of its first byte.
	/// </summary>
	public enum DatagramTag
	{
		ACPchannel,
		SystemInfo,
		Trend,
		Register,
		Reserved,
	}
}
