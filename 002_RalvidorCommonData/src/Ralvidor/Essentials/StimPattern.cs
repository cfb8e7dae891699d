namespace Ralvidor.Essentials
{
	/// <summary>
	/// Which lamps of a flash stimulator fire. Stored by name in the "Mask" attribute of a flash
	/// stimulation step.
	/// </summary>
	public enum StimPattern
	{
		/// <summary>
		/// The pattern is set by the stimulation program itself.
		/// </summary>
		frPROGRAM,
	}
}
