using System;

namespace Ralvidor.Essentials.Format
{
	/// <summary>
	/// Kind of a packet built from a BLE notification.
	/// </summary>
	public enum BLEPacketType
	{
		Signal,
		ContinuousSignal,
		ExtendedSignal,
	}

	/// <summary>
	/// A packet built from a BLE notification, stamped with the notification time.
	/// </summary>
	public abstract class PacketBleBase : ICloneable
	{
		protected PacketBleBase(BLEPacketType PacketType, DateTimeOffset TimeOffset, int Counter)
		{
			this.PacketType = PacketType;
			this.TimeOffset = TimeOffset;
			this.Counter = Counter;
		}

		public BLEPacketType PacketType { get; private set; }

		public DateTimeOffset TimeOffset { get; private set; }

		/// <summary>
		/// The packet number the device sent with the notification.
		/// </summary>
		public int Counter { get; private set; }

		public abstract object Clone();
	}
}
