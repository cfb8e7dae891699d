namespace Ralvidor.CommonData
{
	/// <summary>
	/// A run of Length ticks starting at tick Start.
	/// </summary>
	public struct TickInterval
	{
		public long Start;
		public long Length;
	}
}
