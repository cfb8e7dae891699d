/*
 * Processing update requests as 32-bit flags. Each member is a single bit, spread over separate
 * hex digits, so several can be combined in one value and tested with a mask.
 */
using System;

namespace Ralvidor.CommonData
{
	public enum ProcUpdateMode : UInt32
	{
		None												= 0x00000000,
		RecalculateSoft										= 0x00000001,
		RecalculateHard										= 0x00000002,
		RecreatePrimary										= 0x00000010,
		RecreateSecondary									= 0x00000020,
		Convert												= 0x00000040,
		Transform											= 0x00000080,
		Redraw												= 0x00000100,
		RedrawLight											= 0x00000200,
		RedrawScrollers										= 0x00010000,
		Refresh												= 0x00100000,
		PassThrough											= 0x10000000,
	}
}
