/*
 * Holds chunk lengths in seconds, with one selected by Index, and maps the list to XML as a single
 * Seconds attribute array. Each ChunkingMode keeps its length and in-memory Enabled and Name
 * values. The list serializes through SecondsArray. PopulateList and Clone rebuild Items so that
 * copies never share ChunkingMode objects.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
	public class ChunkingMode : ICloneable
	{
		[XmlAttribute(AttributeName = "Seconds")]
		public float Seconds;
		[XmlIgnore]
		public bool Enabled  = true;
		[XmlIgnore]
		public string Name;

		public ChunkingMode(float Seconds)
		{
			this.Seconds = Seconds;
		}

		public ChunkingMode()
		{
		}

		public string GetName()
		{
			// Uses the current culture, so 2.5 gives "2.5 " plus CommonStrings.Sec, or "2,5 "
			// under a comma-decimal culture.
			return Seconds.ToString() + " " + CommonStrings.Sec;
		}
		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone();
		}

		#endregion
	}

	public class ChunkingModeList : ICloneable
	{
		[XmlIgnore]
		private List<ChunkingMode> Items;

		[XmlIgnore]
		public int Index;

		public List<ChunkingMode> GetItems()
		{
			return Items;
		}

		public ChunkingModeList()
		{
			Items = new List<ChunkingMode>();
		}

		[XmlIgnore]
		public int Count
		{
			get
			{
				if (Items != null)
				{
					return Items.Count;
				}
				else
				{
					return 0;
				}
			}
		}

		[XmlAttribute(AttributeName = "Enabled")]
		public bool Enabled { get; set; }

		public void Reset()
		{
			Index = 0;
		}

		/// <summary>
		/// An exact float comparison picks the first match; on no match, Index keeps its value and
		/// false is returned.
		/// </summary>
		public bool SetIndex(float Seconds)
		{
			if (Items != null)
			{
				for (int I = 0; I < Items.Count; I++)
				{
					if (Items[I].Seconds == Seconds)
					{
						Index = I;
						return true;
					}
				}
			}
			return false;
		}


		[XmlIgnore]
		public float Seconds
		{
			get
			{
				// An Index outside Items yields 0 rather than throwing.
				if ((Items != null) && (Index>=0) && (Index < Items.Count))
				{
					return Items[Index].Seconds;
				}
				return 0;
			}
		}

		[XmlAttribute(AttributeName="Seconds")]
		public float[] SecondsArray
		{
			get
			{
				if (Items != null)
				{
					float[] Data = new float[Items.Count];
					for (int I = 0; I < Items.Count; I++)
					{
						// Disabled items are written as -1; reading back through the setter makes
						// them enabled items with Seconds -1 and no Name.
						Data[I] = Items[I].Enabled ? Items[I].Seconds : -1.0f;
					}
					return Data;
				}
				else
				{
					return null;
				}
			}
			set
			{
				Items = new List<ChunkingMode>();
				if (value != null)
				{
					for (int I = 0; I < value.Length; I++)
					{
						Items.Add(new ChunkingMode(value[I]));
					}
				}
			}
		}

		public void PopulateList(float[] Seconds)
		{
			Items = new List<ChunkingMode>();
			// Seconds must not be null; only this overload fills Name. No overload changes Index.
			for (int I=0;I<Seconds.Length;I++)
			{
				ChunkingMode Element = new ChunkingMode() { Enabled = true, Seconds = Seconds[I] };
				Element.Name = Element.GetName();
				Items.Add(Element);
			}
		}

		public void PopulateList(List<ChunkingMode> Items_)
		{
			Items = new List<ChunkingMode>();
			if ( Items_ != null )
			foreach (ChunkingMode ModeItem in Items_)
			{
				Items.Add(ModeItem.Clone() as ChunkingMode);
			}
		}

		public void PopulateList(ChunkingModeList ModeList)
		{
			if (ModeList != null)
			{
				PopulateList(ModeList.Items);
			}
			else
			{
				PopulateList(new List<ChunkingMode>());
			}
		}

		#region ICloneable Members

		public object Clone()
		{
			// MemberwiseClone copies Index and Enabled; Items is then replaced by per-item clones.
			var Result = MemberwiseClone() as ChunkingModeList;
			if (Items != null)
			{
				Result.Items = new List<ChunkingMode>();
				Items.ForEach(x => Result.Items.Add(x.Clone() as ChunkingMode));
			}
			else
			{
				Result.Items = null;
			}
			return Result;
		}

		#endregion
	}
}
