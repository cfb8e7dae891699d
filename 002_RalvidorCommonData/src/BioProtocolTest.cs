/*
 * Describes a test protocol: a name, a list of per-channel configurations each carrying channel
 * appointments, a formula, a smoothing factor and a tracking mode, all mapped to XML. Lookup
 * methods find a channel or appointment by key and, when asked, create and append a missing one.
 * Validate fills in and clamps settings after loading. Compare checks two protocols item by item
 * in list order. Clone copies the lists, their items and the formula through their Clone methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
	public class BioProtocolTest : ICloneable
	{
		[XmlAttribute(AttributeName = "Name")]
		public string Name;

		[XmlElement(ElementName = "Channel")]
		public List<BioTestChannelConfig>	ChannelConfigList;

		public BioTestFormula				Formula;

		public const int SmoothFactorDefault	= 4000;
		public const int SmoothFactorMin		= 0;
		public const int SmoothFactorMax		= 10000;

		/// <summary>
		/// -1 marks an unset factor, which Validate turns into SmoothFactorDefault.
		/// </summary>
		[XmlAttribute(AttributeName = "SmoothFactor")]
		public int							SmoothFactor = -1;

		[XmlIgnore]
		public BioTrackingMode TrackingMode;

		public BioProtocolTest(){}

		/// <summary>
		/// Starts a fresh list and lets GetAnyChannelConfig add one channel with a random ID; the
		/// formula is then built from that channel.
		/// </summary>
		public BioProtocolTest(ChannelAppointmentMode mode)
		{
			Name = "TEST_" + CommonProc.GetRandom(45634).ToString();

			// test class for testing just any channel

			ChannelConfigList					= new List<BioTestChannelConfig>();
			BioTestChannelConfig chcf			= GetAnyChannelConfig(true);
			Formula								= new BioTestFormula(chcf);
		}

		/// <summary>
		/// ID -1 asks for any channel. Otherwise the first config with a matching ID is returned.
		/// If none matches and CreateIfAbsent is set, a new config with that ID is appended and
		/// returned; otherwise the result is null. A null list is created only when creation is
		/// allowed.
		/// </summary>
		public BioTestChannelConfig GetChannelConfig(int ID, bool CreateIfAbsent)
		{
			if (ID == -1)
				return GetAnyChannelConfig(CreateIfAbsent);

			if (ChannelConfigList == null)
			{
				if (CreateIfAbsent)
					ChannelConfigList = new List<BioTestChannelConfig>();
				else
					return null;
			}

			foreach (BioTestChannelConfig chcf in ChannelConfigList)
			{
				if (chcf.ID == ID)
					return chcf;
			}

			BioTestChannelConfig _chcf = null;

			if (CreateIfAbsent)
			{
				_chcf = new BioTestChannelConfig(ID);

				ChannelConfigList.Add(_chcf);
			}

			return _chcf;
		}

		/// <summary>
		/// Returns the first config when the list has one. With an empty list and CreateIfAbsent
		/// set, it draws random IDs for up to 202 tries (i from 0 to 201) and appends a config with
		/// the first ID that GetChannelConfig does not find. If no try succeeds it returns null and
		/// adds nothing.
		/// </summary>
		public BioTestChannelConfig GetAnyChannelConfig(bool CreateIfAbsent)
		{
			if (ChannelConfigList == null)
			{
				if (CreateIfAbsent)
					ChannelConfigList = new List<BioTestChannelConfig>();
				else
					return null;
			}

			if (ChannelConfigList.Count > 0)
				return ChannelConfigList[0];

			BioTestChannelConfig _chcf = null;

			if (CreateIfAbsent)
			{
				int _ID = -1;
				bool found = false;
				for (int i = 0; i <= 201; i++)
				{
					_ID = CommonProc.GetRandom(255);

					if (GetChannelConfig(_ID, false) == null)
					{
						found = true;
						break;
					}
				}

				if (!found)
					return null;

				_chcf = new BioTestChannelConfig(_ID);

				ChannelConfigList.Add(_chcf);
			}

			return _chcf;
		}

		/// <summary>
		/// Exposes the XmlIgnore'd TrackingMode as an int attribute, so the enum is stored as its
		/// number.
		/// </summary>
		[XmlAttribute(AttributeName = "TrackingMode")]
		public int _TrackingMode
		{
			get { return (int) TrackingMode; }
			set { TrackingMode = (BioTrackingMode)value; }
		}

		public void Validate()
		{
			// A missing formula is replaced by a default one, so Formula.Validate below never sees
			// null.
			if (Formula == null)
				Formula		= new BioTestFormula();

			Formula.Validate();

			// The -1 check runs before the lower clamp, so an unset factor becomes 4000 rather
			// than 0. Other values are clamped to 0..10000, e.g. 12000 becomes 10000 and -5
			// becomes 0.
			if (SmoothFactor == -1)
				SmoothFactor = SmoothFactorDefault;
			if (SmoothFactor < SmoothFactorMin)
				SmoothFactor = SmoothFactorMin;
			if (SmoothFactor > SmoothFactorMax)
				SmoothFactor = SmoothFactorMax;
			ValidateChannelIDs();
		}

		public void ValidateChannelIDs()
		{
		}

		/// <summary>
		/// Equality needs the same name, the same number of channel configs compared pairwise by
		/// index, and two non-null formulas that compare equal; SmoothFactor and TrackingMode are
		/// not compared. test must not be null, since its Name is read first.
		/// </summary>
		public bool Compare(BioProtocolTest test, ItemCompareRules rules)
		{
			if (Name != test.Name)
				return false;

			CompareListDimentionsResult res		= CommonProc.CompareListDimentions(ChannelConfigList, test.ChannelConfigList);
			if (res == CompareListDimentionsResult.OneNull || res == CompareListDimentionsResult.CountMismatch)
				return false;
			// When both lists are null the result is true at once, so formulas are not compared in
			// that case.
			if (res == CompareListDimentionsResult.BothNull)
				return true;

			for (int i = 0; i < ChannelConfigList.Count; i++)
			{
				if (!ChannelConfigList[i].Compare(test.ChannelConfigList[i], rules))
					return false;
			}

			// A null formula on either side, including both sides, makes the protocols unequal.
			if ((Formula != null) && (test.Formula != null))
			{
				if (!Formula.Compare(test.Formula, rules))
					return false;
			}
			else
				return false;


			return true;
		}

		public object Clone()
		{
			// MemberwiseClone copies Name, SmoothFactor and TrackingMode; the list and formula
			// references are then replaced so the copy does not share them, and null stays null.
			BioProtocolTest result			= this.MemberwiseClone() as BioProtocolTest;

			if (ChannelConfigList != null)
			{
				result.ChannelConfigList	= new List<BioTestChannelConfig>();
				foreach (BioTestChannelConfig _c in ChannelConfigList)
				{
					result.ChannelConfigList.Add(_c.Clone() as BioTestChannelConfig);
				}
			}
			else
			{
				result.ChannelConfigList	= null;
			}

			if (Formula != null)
				result.Formula				= Formula.Clone() as BioTestFormula;
			else
				result.Formula				= null;

			return result;
		}
	}

	/// <summary>
	/// Configuration of one channel: its ID and its list of appointments, looked up by mode or by
	/// index.
	/// </summary>
	public class BioTestChannelConfig : ICloneable
	{
		[XmlAttribute(AttributeName = "ID")]
		public int ID;

		[XmlElement(ElementName = "Appointment")]
		public List<ChannelAppointment> chapList;

		public BioTestChannelConfig()
		{
		}

		public BioTestChannelConfig(int ID)
		{
			this.ID = ID;
		}

		/// <summary>
		/// Returns the first appointment whose Mode equals Mode, or simply the first one when Mode
		/// is Any. If none is found and CreateIfAbsent is set, Any becomes FullEEG, and a new
		/// appointment is built from that mode and the last appointment in the list (null when the
		/// list is empty), then appended. Otherwise null is returned.
		/// </summary>
		public ChannelAppointment GetChannelAppointment(ChannelAppointmentMode Mode, bool CreateIfAbsent)
		{
			if (chapList == null)
			{
				if (CreateIfAbsent)
					chapList = new List<ChannelAppointment>();
				else
					return null;
			}

// сначала ищем по имеющейся разнарядке
			ChannelAppointment chapLast = null;
			foreach (ChannelAppointment chap in chapList)
			{
				if (chap.Mode == Mode || Mode == ChannelAppointmentMode.Any)	// result will be with this mode
					return chap;
				chapLast = chap;
			}

// если не нашли - добавляем новую разнарядку
			ChannelAppointment _chap = null;
			if (CreateIfAbsent)
			{
				if (Mode == ChannelAppointmentMode.Any)
					Mode = ChannelAppointmentMode.FullEEG;

				_chap = new ChannelAppointment(Mode, chapLast);

				chapList.Add(_chap);
			}

			return _chap;
		}


		/// <summary>
		/// Returns null for a null list or for an index outside 0..Count-1 instead of throwing.
		/// </summary>
		public ChannelAppointment GetChannelAppointment(int Index)
		{
			if (chapList == null)
				return null;

			if ((Index >= 0) && (Index < chapList.Count))
				return chapList[Index];
			else
				return null;
		}

		/// <summary>
		/// The list shape is checked before the ID, so two configs with null lists compare equal
		/// even when their IDs differ. Appointments are compared pairwise in list order.
		/// </summary>
		public bool Compare(BioTestChannelConfig cc, ItemCompareRules rules)
		{
			CompareListDimentionsResult res = CommonProc.CompareListDimentions(chapList, cc.chapList);
			if (res == CompareListDimentionsResult.OneNull || res == CompareListDimentionsResult.CountMismatch)
				return false;
			if (res == CompareListDimentionsResult.BothNull)
				return true;


			if (this.ID != cc.ID)
				return false;

			for (int i = 0; i < chapList.Count; i++)
			{
				if (!chapList[i].Compare(cc.chapList[i], rules))
					return false;

			}

			return true;
		}

		public object Clone()
		{
			BioTestChannelConfig result = this.MemberwiseClone() as BioTestChannelConfig;

			if (chapList != null)
			{
				result.chapList = new List<ChannelAppointment>();
				foreach (ChannelAppointment _c in chapList)
				{
					result.chapList.Add(_c.Clone() as ChannelAppointment);
				}
			}
			else
			{
				result.chapList = null;
			}

			return result;
		}

		/// <summary>
		/// Produces text such as "ID 5 [ ... ] [ ... ] ", one bracket pair per appointment, with a
		/// trailing space.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("ID " + this.ID.ToString() + " ");

			if (chapList != null)
			{
				foreach (ChannelAppointment chap in chapList)
					sb.Append("[ " + chap.ToString() + "] ");
			}

			return sb.ToString();
		}
	}

}
