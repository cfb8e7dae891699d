using System;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// Handler for ScrollStatusChangeEventArgs.
	/// </summary>
	public delegate void ScrollStatusChangeEventHandler(object sender, ScrollStatusChangeEventArgs e);

	/// <summary>
	/// Low byte holds the phase; bits 8 to 11 hold the progress kind, read through ProgressMask.
	/// </summary>
	public enum ScrollStatus : int
	{
		Single											= 0x0001,
		Start											= 0x0002,
		Stop											= 0x0004,

		ManualProgress									= 0x0100,
		AutoProgress									= 0x0200,
		/// <summary>
		/// Covers bits 8 to 11; (x &amp; ProgressMask) yields ManualProgress, AutoProgress or zero.
		/// </summary>
		ProgressMask									= 0x0F00,
		/// <summary>
		/// Any phase of a scroll in progress: started, or advancing manually or automatically.
		/// </summary>
		AnyProcess										= Start | ManualProgress | AutoProgress,
	}
}
