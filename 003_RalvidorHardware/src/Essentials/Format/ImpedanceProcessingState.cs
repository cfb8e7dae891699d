namespace Ralvidor.Essentials.Format.Smart
{
	/// <summary>
	/// How a Smart protocol treats the impedance values in the signal stream; -1 before the setup
	/// decides.
	/// </summary>
	public enum ImpedanceProcessingState : int
	{
		WorkingNormal = 0,
		WorkingLimited = 1,
		WorkingRestricted = 2,
	}
}
