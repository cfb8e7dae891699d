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

		/// <summary>
		/// No lamp of its own; 0 like frPROGRAM, so a bit test against Off means "none set".
		/// </summary>
		Off = frPROGRAM,
		NoOperation = frPROGRAM,

		/// <summary>
		/// Lamp sides, single bits; the eye names are the same sides.
		/// </summary>
		Left = 0x01,
		Right = 0x02,
		Both = Left | Right,
		LeftEye = Left,
		RightEye = Right,

		/// <summary>
		/// Flash shapes, single bits above the sides; TERCETS flashes both sides in threes.
		/// </summary>
		Square = 0x10,
		Flash = 0x20,
		XS1 = 0x40,
		TERCETS = 0x80 | Both,

		/// <summary>
		/// Every side and shape bit.
		/// </summary>
		All = 0xFF,
	}
}
