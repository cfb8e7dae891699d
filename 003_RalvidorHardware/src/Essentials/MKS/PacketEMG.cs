/*
 * Holds one EMG notification's decoded sample values as a signal packet with its time stamp and
 * counter.
 */
using System;
using Ralvidor.Essentials.Format;

namespace Ralvidor.Essentials.MKS
{
	/// <summary>
	/// One EMG notification decoded into its sample values.
	/// </summary>
	public class PacketEMG : PacketBleBase
	{
		public PacketEMG(DateTimeOffset TimeOffset, int[] Values, int Counter)
			: base(BLEPacketType.Signal, TimeOffset, Counter)
		{
			this.Values = Values ?? new int[0];
		}

		public int[] Values { get; private set; }

		public override object Clone()
		{
			PacketEMG p = (PacketEMG)MemberwiseClone();
			// MemberwiseClone shares the array, so it is copied to keep the clone's samples
			// separate from the original's.
			p.Values = (int[])Values.Clone();
			return p;
		}
	}
}
