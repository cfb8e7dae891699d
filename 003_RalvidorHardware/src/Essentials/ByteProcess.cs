namespace Ralvidor.Essentials
{
	/// <summary>
	/// Reads integers out of received byte buffers.
	/// </summary>
	public static class ByteProcess
	{
		/// <summary>
		/// Little-endian 16-bit value at Offset: buf[Offset] is the low byte.
		/// </summary>
		public static ushort GetUshort(byte[] buf, int Offset)
		{
			return (ushort)(buf[Offset] | (buf[Offset + 1] << 8));
		}

		/// <summary>
		/// Big-endian 32-bit value at Offset, read backwards from the last byte: buf[Offset] is
		/// the high byte and buf[Offset + 3] the low one.
		/// </summary>
		public static uint GetUInt4Backward(byte[] buf, int Offset)
		{
			return ((uint)buf[Offset] << 24) | ((uint)buf[Offset + 1] << 16) | ((uint)buf[Offset + 2] << 8) | buf[Offset + 3];
		}

		/// <summary>
		/// Little-endian signed 32-bit value at Offset.
		/// </summary>
		internal static int GetInt(byte[] buf, int Offset)
		{
			return buf[Offset] | (buf[Offset + 1] << 8) | (buf[Offset + 2] << 16) | (buf[Offset + 3] << 24);
		}

		/// <summary>
		/// Writes Value little-endian at Offset.
		/// </summary>
		internal static void PutInt(byte[] buf, int Offset, int Value)
		{
			buf[Offset] = (byte)Value;
			buf[Offset + 1] = (byte)(Value >> 8);
			buf[Offset + 2] = (byte)(Value >> 16);
			buf[Offset + 3] = (byte)(Value >> 24);
		}
	}
}
