/*
 * Bit flags for the sources of a data event. Apart from None and EventMask, each member is a
 * single bit, so members combine with OR, and EventMask 0xffff covers every bit of the ushort.
 */
namespace Ralvidor.CommonData
{
	public enum DataEvent : ushort
	{
		  None      = 0x0000,

		  // Main event sources
		  Flash     = 0x0001,
          RightButton = 0x0002,
          LeftButton  = 0x0004,

          // External audio trigger-in
          Audio       = 0x0100,

          // Align switches
	  	  LeftAlign   = 0x0400,
          RightAlign  = 0x0800,
          Recording   = 0x1000,
          Monitoring  = 0x2000,

		  EventMask   = 0xffff,
	}
}
