using System;

namespace Ralvidor.Essentials.Format.Nonin
{
	/// <summary>
	/// Continuous oximetry notification: status, battery, perfusion amplitude index, saturation
	/// and pulse rate. Status bit 1 means the sensor is searching for a pulse, bit 2 a weak signal
	/// and bit 3 a sensor alarm.
	/// </summary>
	public class PacketBleContinuous : PacketBleBase
	{
		public PacketBleContinuous(DateTimeOffset TimeOffset, int Counter)
			: base(BLEPacketType.ContinuousSignal, TimeOffset, Counter)
		{
		}

		public byte Status { get; set; }

		/// <summary>
		/// Battery voltage in tenths of a volt.
		/// </summary>
		public byte Battery { get; set; }

		public ushort AmplitudeIndex { get; set; }

		public short Sat { get; set; }

		public short Pulse { get; set; }

		public bool Searching { get { return (Status & 0x02) != 0; } }

		public bool WeakSignal { get { return (Status & 0x04) != 0; } }

		public bool SensorAlarm { get { return (Status & 0x08) != 0; } }

		public override object Clone()
		{
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// Plethysmogram notification: the waveform samples, centred on zero.
	/// </summary>
	public class PacketBlePlesm : PacketBleBase
	{
		public short[] pdata = new short[0];

		public PacketBlePlesm(DateTimeOffset TimeOffset, int Counter)
			: base(BLEPacketType.ExtendedSignal, TimeOffset, Counter)
		{
		}

		public void SetData(short[] Data)
		{
			pdata = Data ?? new short[0];
		}

		public override object Clone()
		{
			PacketBlePlesm p = (PacketBlePlesm)MemberwiseClone();
			p.pdata = (short[])pdata.Clone();
			return p;
		}
	}
}
