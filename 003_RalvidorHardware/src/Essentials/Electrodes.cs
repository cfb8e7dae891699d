using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvidor.Essentials
{
	/// <summary>
	/// An electrode of a montage: the device input it is wired to (physical UID, per device of a
	/// device set) and the scalp position it stands for (logical UID).
	/// </summary>
	public class Electrode
	{
		public Electrode(UID PhysicalUID, UID LogicalUID, int DeviceIndex)
		{
			this.PhysicalUID = PhysicalUID;
			this.LogicalUID = LogicalUID;
			this.DeviceIndex = DeviceIndex;
		}

		public UID PhysicalUID { get; set; }

		public UID LogicalUID { get; set; }

		public int DeviceIndex { get; set; }

		/// <summary>
		/// The electrode wired to a device input. Without a montage entry, and with
		/// IdentityIfAbsent, the input stands for itself; otherwise null.
		/// </summary>
		public static Electrode GetElectrodeInstanceForPhysical(List<Electrode> ElectrodeList, UID PhysicalUID, int DeviceIndex, bool IdentityIfAbsent)
		{
			if (ElectrodeList != null)
			{
				foreach (Electrode e in ElectrodeList)
				{
					if (e != null && e.PhysicalUID == PhysicalUID && e.DeviceIndex == DeviceIndex)
					{
						return e;
					}
				}
			}
			return IdentityIfAbsent ? new Electrode(PhysicalUID, PhysicalUID, DeviceIndex) : null;
		}

		/// <summary>
		/// The device input a scalp position is wired to; a position without an entry is taken as
		/// its own input.
		/// </summary>
		internal static UID GetPhysicalForLogical(List<Electrode> ElectrodeList, UID LogicalUID, int DeviceIndex)
		{
			if (ElectrodeList != null)
			{
				foreach (Electrode e in ElectrodeList)
				{
					if (e != null && e.LogicalUID == LogicalUID && e.DeviceIndex == DeviceIndex)
					{
						return e.PhysicalUID;
					}
				}
			}
			return LogicalUID;
		}
	}

	/// <summary>
	/// Builds referent modes and the device inputs they use.
	/// </summary>
	public static class ReferentForge
	{
		/// <summary>
		/// The custom referent mode on one electrode: the electrode UID in the low 16 bits.
		/// </summary>
		public static ReferentOperationMode CreateCustomReferentOperationMode(UID Electrode)
		{
			return (ReferentOperationMode)((uint)ReferentOperationMode.CustomElectrode | ((uint)Electrode & 0xFFFF));
		}

		/// <summary>
		/// The device inputs a custom referent mode uses, through the montage. Null for modes that
		/// name no electrode, and when there is no montage; the caller then takes the fixed inputs
		/// of the processing mode.
		/// </summary>
		public static List<UID> GetPhysicalUIDListForReferentOperationMode(ReferentOperationMode Mode, List<Electrode> ElectrodeList, int DeviceIndex)
		{
			if (ElectrodeList == null || Mode.ProcessingMode() != ReferentOperationMode.CustomElectrode)
			{
				return null;
			}
			return new List<UID> { Electrode.GetPhysicalForLogical(ElectrodeList, Mode.GetUID(), DeviceIndex) };
		}
	}

	/// <summary>
	/// Maps electrodes to short-circuit to the device inputs.
	/// </summary>
	public static class ShortedForge
	{
		/// <summary>
		/// The device inputs of the given scalp positions, through the montage.
		/// </summary>
		public static List<UID> GetPhysicalUIDList(List<UID> LogicalList, List<Electrode> ElectrodeList, int DeviceIndex)
		{
			if (LogicalList == null)
			{
				return new List<UID>();
			}
			return LogicalList.Select(u => Electrode.GetPhysicalForLogical(ElectrodeList, u, DeviceIndex)).ToList();
		}
	}

	public static class UIDExtentions
	{
		/// <summary>
		/// The neutral (bias) electrode input.
		/// </summary>
		public static bool IsBION(this UID uid)
		{
			return uid == UID.BION;
		}
	}

	public static class ReferentOperationModeExtentions
	{
		/// <summary>
		/// The mode without the electrode index in its low 16 bits.
		/// </summary>
		public static ReferentOperationMode ProcessingMode(this ReferentOperationMode Mode)
		{
			return (ReferentOperationMode)((uint)Mode & 0xFFFF0000);
		}

		/// <summary>
		/// The electrode a custom mode names, from its low 16 bits.
		/// </summary>
		public static UID GetUID(this ReferentOperationMode Mode)
		{
			return (UID)((uint)Mode & 0xFFFF);
		}
	}

	/// <summary>
	/// Electrodes of a device as a bit array: bit n, counting from bit 0 of byte 0, is the
	/// device's input n, and input n is the scalp electrode n places after the first (UID 0x80).
	/// The device version decides how many bytes are sent.
	/// </summary>
	public class ElectrodeBitArray : ICloneable
	{
		/// <summary>
		/// First scalp electrode UID, the one on input 0.
		/// </summary>
		protected const int FirstInputUID = 0x80;

		protected const int MaxBytes = 8;

		protected byte[] bits;

		/// <summary>
		/// False when an electrode could not be placed on an input.
		/// </summary>
		public bool Valid { get; protected set; }

		public ElectrodeBitArray()
		{
			bits = new byte[MaxBytes];
			Valid = true;
		}

		public ElectrodeBitArray(byte[] Bytes)
		{
			bits = Bytes == null ? new byte[0] : (byte[])Bytes.Clone();
			Valid = true;
		}

		/// <summary>
		/// Sets the bit of every electrode, as many bytes as the version has. UID.EMPTY and a null
		/// list set none; an electrode off the inputs makes the array invalid.
		/// </summary>
		public ElectrodeBitArray(UID[] Electrodes, int Version)
		{
			bits = new byte[GetByteCount(Version)];
			Valid = true;
			if (Electrodes == null)
			{
				return;
			}
			foreach (UID u in Electrodes)
			{
				if (u == UID.EMPTY)
				{
					continue;
				}
				int input = (int)u - FirstInputUID;
				if (input < 0 || input >= bits.Length * 8)
				{
					Valid = false;
					continue;
				}
				bits[input / 8] |= (byte)(1 << (input % 8));
			}
		}

		/// <summary>
		/// Bytes per array for a device version: 8 for the 64-channel device (98), 1 for the
		/// biofeedback devices (0x61, 0x78 to 0x7A) and 4 for the others.
		/// </summary>
		public int GetByteCount(int Version)
		{
			if (Version == 98)
			{
				return 8;
			}
			if (Version == 0x61 || (Version >= 0x78 && Version <= 0x7A))
			{
				return 1;
			}
			return 4;
		}

		public byte[] GetByteArray()
		{
			return (byte[])bits.Clone();
		}

		/// <summary>
		/// Every input of the version, as its electrode UID.
		/// </summary>
		public List<UID> GetChannelsForAll(int Version)
		{
			List<UID> result = new List<UID>();
			int count = GetByteCount(Version) * 8;
			for (int i = 0; i < count; i++)
			{
				result.Add((UID)(FirstInputUID + i));
			}
			return result;
		}

		public bool TheSameAs(ElectrodeBitArray Other)
		{
			return Other != null && Valid == Other.Valid && bits.SequenceEqual(Other.bits);
		}

		public virtual object Clone()
		{
			ElectrodeBitArray copy = (ElectrodeBitArray)MemberwiseClone();
			copy.bits = (byte[])bits.Clone();
			return copy;
		}
	}

	/// <summary>
	/// The electrodes a device uses as referent.
	/// </summary>
	public class ReferentBitArray : ElectrodeBitArray
	{
		public ReferentBitArray()
		{
		}

		public ReferentBitArray(byte[] Bytes)
			: base(Bytes)
		{
		}

		public ReferentBitArray(UID Electrode, int Version)
			: base(new UID[] { Electrode }, Version)
		{
		}

		public ReferentBitArray(UID[] Electrodes, int Version)
			: base(Electrodes, Version)
		{
		}
	}

	/// <summary>
	/// The electrodes a device short-circuits.
	/// </summary>
	public class ShortsBitArray : ElectrodeBitArray
	{
		public ShortsBitArray(byte[] Bytes)
			: base(Bytes)
		{
		}

		public ShortsBitArray(UID[] Electrodes, int Version)
			: base(Electrodes, Version)
		{
		}

		/// <summary>
		/// The complement: every input except the listed ones.
		/// </summary>
		public byte[] GetInvertedByteArray()
		{
			return bits.Select(b => (byte)~b).ToArray();
		}
	}
}
