/*
 * Packs device settings into an 8-byte record: four single-byte fields followed by two 16-bit
 * fields, at fixed offsets over a raw byte array.
 */
using System.Runtime.InteropServices;

namespace Ralvidor.Hardware.Protocol.MKS
{
	[StructLayout(LayoutKind.Explicit, Pack = 1)]
	internal unsafe struct Settings
	{
		public const int DataLength = sizeof(byte) * 4 + sizeof(short) * 2;
		[FieldOffset(0)]
		internal fixed byte contents[DataLength];
		[FieldOffset(0)]
		byte DataRateEMG;
		[FieldOffset(1)]
		byte AveragingWindowEMG;
		[FieldOffset(2)]
		byte FullScaleAccelerometer;
		[FieldOffset(3)]
		byte _EnabledChannels;
		[FieldOffset(4)]
		short EnabledEvents;
		[FieldOffset(6)]
		short ActivityThreshold;

		/// <summary>
		/// Copies the eight bytes in offset order; the 16-bit fields come out in the machine's byte
		/// order.
		/// </summary>
		public byte[] ToByteArray()
		{
			byte[] res = new byte[DataLength];
			fixed (byte* tmp_fix = contents)
				for (int i = 0; i < DataLength; i++) res[i] = tmp_fix[i];
			return res;
		}

		public byte EnabledChannels
		{
			get
			{
				return _EnabledChannels;
			}
		}

		/// <summary>
		/// Only 2000 and 5000 map to rate codes 1 and 2; any other frequency gives code 0. Every
		/// other field is set to a fixed value.
		/// </summary>
		public Settings(int SamplingFrequency)
		{
			byte DataRateEMG = 0;
			switch (SamplingFrequency)
			{
				case 2000: DataRateEMG = 1; break;
				case 5000: DataRateEMG = 2; break;
				default: break;
			}
			this.DataRateEMG = DataRateEMG;
			AveragingWindowEMG = 100;
			FullScaleAccelerometer = 0;
			_EnabledChannels = 0x03;
			EnabledEvents = 0x3F;
			ActivityThreshold = 0x02;
		}
	}
}
