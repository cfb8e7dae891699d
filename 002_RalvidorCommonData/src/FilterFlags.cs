/*
 * Filter order values sit in the low byte under Order_Mask 0x00ff; Double is a separate flag bit
 * above it.
 */
using System;

namespace Ralvidor.CommonData
{
	public enum FilterFlags
	{
        Order_Default   = 0x0000,
        Order_1         = 0x0001,
        Order_2         = 0x0002,
        Order_4         = 0x0004,
        Order_6         = 0x0006,
        Order_8         = 0x0008,
        Order_Mask      = 0x00ff,
        Double          = 0x0100,
	}
}
