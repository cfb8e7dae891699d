using System;
using System.Collections.Generic;

namespace Ralvidor.Essentials
{
	/// <summary>
	/// The front panel keys of a device, read from a state word the device sends every tick.
	/// A key counts as pressed once its bit has stayed set for ChatterCount words in a row.
	/// </summary>
	public class DeviceKeyboard
	{
		private class Key
		{
			public KeyCode Code;
			public uint Mask;
			public int Count;
			public bool Pressed;
		}

		private readonly List<Key> keys = new List<Key>();

		/// <summary>
		/// Words a key bit must stay set before the press counts.
		/// </summary>
		public int ChatterCount;

		/// <summary>
		/// Raised once per press, when the press is confirmed.
		/// </summary>
		public event EventHandler<KeyCode> KeyPressed;

		public void AddKey(KeyCode Code, uint Mask)
		{
			keys.Add(new Key { Code = Code, Mask = Mask });
		}

		/// <summary>
		/// Takes the state word of one tick.
		/// </summary>
		public void CheckKeyStates(uint State)
		{
			foreach (Key k in keys)
			{
				if ((State & k.Mask) != 0)
				{
					k.Count++;
					if (!k.Pressed && k.Count >= Math.Max(1, ChatterCount))
					{
						k.Pressed = true;
						KeyPressed?.Invoke(this, k.Code);
					}
				}
				else
				{
					k.Count = 0;
					k.Pressed = false;
				}
			}
		}

		/// <summary>
		/// Forgets the key states, e.g. after the stream slipped.
		/// </summary>
		public void Clear()
		{
			foreach (Key k in keys)
			{
				k.Count = 0;
				k.Pressed = false;
			}
		}
	}

	/// <summary>
	/// Holds an event value in the event channel for a while, so that a one-tick event is seen:
	/// a value stays for SamplingFrequency / Divider ticks unless a newer one replaces it. The
	/// event code is the upper 16 bits of the value.
	/// </summary>
	public class DataEventSpreader
	{
		private readonly int holdTicks;
		private int current;
		private int remaining;

		public DataEventSpreader(int SamplingFrequency, int Divider)
		{
			holdTicks = Math.Max(1, Divider > 0 ? SamplingFrequency / Divider : SamplingFrequency);
		}

		/// <summary>
		/// The event code to show for this tick.
		/// </summary>
		public int GetData(int Value)
		{
			if (Value != 0)
			{
				current = (Value >> 16) & 0xFFFF;
				remaining = holdTicks - 1;
				return current;
			}
			if (remaining > 0)
			{
				remaining--;
				return current;
			}
			current = 0;
			return 0;
		}
	}

	/// <summary>
	/// Named UIDs.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// Service inputs that carry no electrode signal: the accelerometer and the info channel.
		/// </summary>
		public static class Axis
		{
			public const UID Z = UID.IN_ACC;
			public const UID I = UID.INFO;
		}
	}

	/// <summary>
	/// Whether a device gives compensated data where it lost ticks.
	/// </summary>
	public static class DataCompensationModeExtentions
	{
		public const byte Provided = 1;
	}

	public static class ExtendedPowerSupplyModeExtentions
	{
		/// <summary>
		/// The battery band of a charge: below 10 % critical, below 25 % low, below 75 % running
		/// down, else the internal battery is full enough.
		/// </summary>
		public static PowerSupplyMode BatteryPercentToPowerSupplyMode(int Percent)
		{
			if (Percent < 10)
			{
				return PowerSupplyMode.Critical;
			}
			if (Percent < 25)
			{
				return PowerSupplyMode.Low;
			}
			if (Percent < 75)
			{
				return PowerSupplyMode.Battery;
			}
			return PowerSupplyMode.InternalBattery;
		}

		/// <summary>
		/// The mode to report for a battery band: the band itself while the battery is present,
		/// otherwise the charge alone decides; a charge of 0 or less means no battery.
		/// </summary>
		public static PowerSupplyMode GetPowerSupplyMode(this PowerSupplyMode Band, int Percent, bool Present)
		{
			if (Present)
			{
				return Band;
			}
			return Percent > 0 ? BatteryPercentToPowerSupplyMode(Percent) : PowerSupplyMode.Unknown;
		}

		/// <summary>
		/// Mains and USB supplies do not run down.
		/// </summary>
		public static bool IsStaticPowerSource(this PowerSupplyMode Mode)
		{
			return Mode != PowerSupplyMode.NoChange && (Mode & PowerSupplyMode.WiredMask) != 0;
		}

		/// <summary>
		/// Charge in percent from the three-bit battery state a device sends (0 empty, 7 full).
		/// </summary>
		public static int BatteryStateToBatteryPercent(this int State)
		{
			return Math.Max(0, Math.Min(7, State)) * 100 / 7;
		}
	}
}
