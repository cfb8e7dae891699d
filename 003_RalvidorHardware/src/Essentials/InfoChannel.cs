using System;
using System.Collections;
using System.Collections.Generic;
using Ralvidor.Hardware;

namespace Ralvidor.Essentials
{
	/// <summary>
	/// The info channel: one word per tick, cycling over a period of ticks, in which impedance,
	/// DC and battery elements each own a slot (their arrange index). A slot word holds the slot
	/// number in bits 24 to 31, the active flag in bit 23, the charging flag in bit 22 and the
	/// value in bits 0 to 15.
	/// </summary>
	public class InfoChannelElementArrayOutData
	{
		public const uint ActiveFlag = 0x00800000;
		public const uint ChargingFlag = 0x00400000;

		protected uint[] outData;

		/// <param name="Period">Ticks in one cycle; 0 gives no info channel.</param>
		public InfoChannelElementArrayOutData(int Period)
		{
			outData = new uint[Math.Max(0, Period)];
		}

		protected InfoChannelElementArrayOutData(uint[] SharedOutData)
		{
			outData = SharedOutData ?? new uint[0];
		}

		/// <summary>
		/// The slot words, shared with the arrays built on them.
		/// </summary>
		public uint[] GetOutData()
		{
			return outData;
		}

		/// <summary>
		/// The word of a tick, 0 without an info channel.
		/// </summary>
		public uint GetOutData(int Tick)
		{
			if (outData.Length == 0 || Tick < 0)
			{
				return 0;
			}
			return outData[Tick % outData.Length];
		}

		/// <summary>
		/// Slots outside the period are ignored.
		/// </summary>
		public void UpdateOutData(int Index, uint Value)
		{
			if (Index >= 0 && Index < outData.Length)
			{
				outData[Index] = Value;
			}
		}

		internal static uint MakeWord(int Slot, bool Active, bool Charging, double Value)
		{
			int v = Value < 0 ? 0xFFFF : (int)Math.Min(0xFFFF, Math.Round(Value));
			return ((uint)(Slot & 0xFF) << 24) | (Active ? ActiveFlag : 0) | (Charging ? ChargingFlag : 0) | (uint)v;
		}
	}

	/// <summary>
	/// Impedance of one electrode and the info channel slot it reports in.
	/// </summary>
	public class ImpedanceElement
	{
		public ImpedanceElement(UID LogicalUID, int EmitterIndex, int LedIndex, int HardwareIndex)
		{
			this.LogicalUID = LogicalUID;
			this.EmitterIndex = EmitterIndex;
			this.LedIndex = LedIndex;
			this.HardwareIndex = HardwareIndex;
			ArrangeIndex = -1;
			PresentInMontage = true;
		}

		public UID LogicalUID;

		/// <summary>
		/// Emitter of the electrode in the factory, or -1.
		/// </summary>
		public int EmitterIndex;

		/// <summary>
		/// Front panel LED of the electrode, or -1 without one.
		/// </summary>
		public int LedIndex;

		public int HardwareIndex;

		/// <summary>
		/// Info channel slot, or -1 until arranged.
		/// </summary>
		public int ArrangeIndex;

		public byte LedState;

		public double PreliminaryValue;

		/// <summary>
		/// Impedance in kOhm; negative when there is no value.
		/// </summary>
		public double ResultValue;

		public bool Active;

		public bool HardwareReferent;

		public bool PresentInMontage;
	}

	/// <summary>
	/// The impedance elements of a device, addressed by their info channel slot.
	/// </summary>
	public class ImpedanceElementArray : InfoChannelElementArrayOutData, IEnumerable<ImpedanceElement>
	{
		private readonly List<ImpedanceElement> elements = new List<ImpedanceElement>();

		/// <param name="ElectrodeList">The montage, or null.</param>
		/// <param name="Arrange">Slots of the electrodes by UID, or null to arrange them later.</param>
		/// <param name="Period">Ticks of the info channel cycle.</param>
		public ImpedanceElementArray(List<Electrode> ElectrodeList, UIDArrange[] Arrange, int Period)
			: base(Period)
		{
			if (Arrange != null)
			{
				foreach (UIDArrange a in Arrange)
				{
					ImpedanceElement e = new ImpedanceElement(a.uid, -1, -1, -1);
					e.ArrangeIndex = a.Index;
					elements.Add(e);
				}
			}
		}

		public void Add(ImpedanceElement Element)
		{
			elements.Add(Element);
		}

		/// <summary>
		/// Gives the elements still without a slot the slots after the highest one in use, in the
		/// order they were added.
		/// </summary>
		public void PrepareIndices()
		{
			int next = 0;
			foreach (ImpedanceElement e in elements)
			{
				next = Math.Max(next, e.ArrangeIndex + 1);
			}
			foreach (ImpedanceElement e in elements)
			{
				if (e.ArrangeIndex < 0)
				{
					e.ArrangeIndex = next++;
				}
			}
		}

		/// <summary>
		/// The element in a slot, or null.
		/// </summary>
		public ImpedanceElement GetElement(int Slot)
		{
			return elements.Find(e => e.ArrangeIndex == Slot);
		}

		public void SetValue(float Value, int Slot, bool Active, bool UpdateOut)
		{
			ImpedanceElement e = GetElement(Slot);
			if (e != null)
			{
				e.Active = Active;
				SetValue(Value, e, UpdateOut);
			}
		}

		/// <summary>
		/// Stores the value as the element's preliminary and result value and, with UpdateOut,
		/// writes its slot word.
		/// </summary>
		public void SetValue(float Value, ImpedanceElement Element, bool UpdateOut)
		{
			Element.PreliminaryValue = Value;
			Element.ResultValue = Value;
			if (UpdateOut)
			{
				UpdateOutData(Element.ArrangeIndex, MakeWord(Element.ArrangeIndex, Element.Active, false, Value));
			}
		}

		/// <summary>
		/// Sets every element, -1 meaning no value.
		/// </summary>
		public void SetAllValues(int Value, bool Active)
		{
			foreach (ImpedanceElement e in elements)
			{
				e.Active = Active;
				SetValue(Value, e, true);
			}
		}

		public IEnumerator<ImpedanceElement> GetEnumerator()
		{
			return elements.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// DC offsets of the electrodes, reported in the same info channel as the impedances.
	/// </summary>
	public class DCElementArray : InfoChannelElementArrayOutData
	{
		public DCElementArray(uint[] SharedOutData, int SamplingFrequency)
			: base(SharedOutData)
		{
		}
	}

	/// <summary>
	/// The battery state in its info channel slot.
	/// </summary>
	public class InfoBatteryElement
	{
		public int ArrangeIndex = -1;

		/// <summary>
		/// The power mode bits or the charge the device reported.
		/// </summary>
		public int ResultValue;

		public bool Active;

		public bool Charging;

		/// <summary>
		/// Slot number and flags of the slot word.
		/// </summary>
		public uint GetHighPartData()
		{
			return InfoChannelElementArrayOutData.MakeWord(ArrangeIndex, Active, Charging, 0) & 0xFFFF0000;
		}

		/// <summary>
		/// The value of the slot word.
		/// </summary>
		public uint GetLowPartData()
		{
			return (uint)ResultValue & 0xFFFF;
		}
	}

	/// <summary>
	/// Impedance constants shared by the protocols.
	/// </summary>
	public static class ImpedanceCommon
	{
		/// <summary>
		/// The impedance thresholds in kOhm that the four front panel LEDs show.
		/// </summary>
		public static readonly int[] ThresholdImpedances = { 5, 10, 20, 40 };
	}
}
