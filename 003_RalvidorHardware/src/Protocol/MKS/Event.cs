/*
 * Overlays a 16-byte raw event record with typed fields: type and value bytes, three 16-bit
 * coordinates and two 32-bit counts, read in the machine's byte order.
 */
using System.Runtime.InteropServices;

namespace Ralvidor.Hardware.Protocol.MKS
{
	[StructLayout(LayoutKind.Explicit,Pack=1)]
	internal unsafe struct Event
	{
		public const int DataLength = 16;
		[FieldOffset(0)]
		internal fixed byte contents[DataLength];
		[FieldOffset(0)]
		public byte Type;
		[FieldOffset(1)]
		public byte Value;
		[FieldOffset(2)]
		public short X;
		[FieldOffset(4)]
		public short Y;
		[FieldOffset(6)]
		public short Z;
		[FieldOffset(8)]
		public int Number;
		[FieldOffset(12)]
		public int Counter;

		public EMGEventType EventType
		{
			get
			{
				return (EMGEventType)Type;
			}
		}

		/// <summary>
		/// Fields are zeroed first so the struct is fully assigned, then the first 16 bytes of data
		/// are copied; an array shorter than 16 bytes throws.
		/// </summary>
		public Event(byte[] data)
		{
			Type = 0;
			Value = 0;
			X = 0;
			Y = 0;
			Z = 0;
			Number = 0;
			Counter = 0;
			fixed (byte* tmp_fix = contents)
				for (int i = 0; i < DataLength; i++) tmp_fix[i] = data[i];
		}
	}
}
