namespace Ralvidor.CommonData
{
	/// <summary>
	/// Off is 0, so a default-valued field means no stimulation.
	/// </summary>
	public enum StimMode
	{
		Off             = 0,
		Periodic        = 1,
		Double          = 2,
		Single          = 3,
		LIFA            = 4,
	}
}
