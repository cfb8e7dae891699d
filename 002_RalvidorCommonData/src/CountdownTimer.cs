namespace Ralvidor.CommonData
{
	using System.Diagnostics;

	/// <summary>
	/// Ready once the given time has passed since it was created.
	/// </summary>
	public class CountdownTimer
	{
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();
		private readonly long milliseconds;

		public CountdownTimer(int milliseconds)
		{
			this.milliseconds = milliseconds;
		}

		public bool Ready
		{
			get { return stopwatch.ElapsedMilliseconds >= milliseconds; }
		}
	}
}
