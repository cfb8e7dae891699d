using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace Ralvidor.CommonData
{
	/// <summary>
	/// One entry of a BandSet: a frequency range From..To, or, when FullExpressionStr is set, an
	/// expression over the other entries' variables (for example "(X01) / (X02)").
	/// </summary>
	[Serializable]
	public class Band : ICloneable
	{
		[XmlAttribute(AttributeName = "Name")]
		public string Name;

		/// <summary>
		/// Name of the band's variable in expressions; empty means one is assigned automatically.
		/// </summary>
		[XmlAttribute(AttributeName = "VarID")]
		public string VariableID;

		[XmlAttribute(AttributeName = "Expression")]
		public string FullExpressionStr;

		/// <summary>
		/// Short label drawn in the band's colour box; null means the first character of the name.
		/// </summary>
		[XmlAttribute(AttributeName = "Letter")]
		public string Letter;

		[XmlIgnore]
		public double From;

		[XmlIgnore]
		public double To;

		[XmlIgnore]
		public ColumnEnabledState EnabledState = ColumnEnabledState.Anywhere;

		public ColorStorage Color = new ColorStorage(0xFF000000);

		/// <summary>
		/// 0 for an ordinary band, 1 for the manual band and 2 for the band added automatically to a
		/// trend.
		/// </summary>
		[XmlAttribute(AttributeName = "Service")]
		public int ServiceMode;

		[XmlAttribute(AttributeName = "From")]
		public string __FromStr
		{
			get { return From.ToString("R", CultureInfo.InvariantCulture); }
			set { From = Ralvidor.Essentials.EssentialsConst.StringToDoubleUniversal(value) ?? 0; }
		}

		[XmlAttribute(AttributeName = "To")]
		public string __ToStr
		{
			get { return To.ToString("R", CultureInfo.InvariantCulture); }
			set { To = Ralvidor.Essentials.EssentialsConst.StringToDoubleUniversal(value) ?? 0; }
		}

		[XmlAttribute(AttributeName = "Enabled")]
		public string __EnabledStr
		{
			get { return CommonProc.DWORDToStr((uint)EnabledState, 16); }
			set { EnabledState = (ColumnEnabledState)CommonProc.StrToDWORD(value, 16); }
		}

		public Band()
		{
		}

		public Band(double From, double To)
		{
			this.From = From;
			this.To = To;
		}

		public Band(double From, double To, string VariableID, Color Color, ColumnEnabledState EnabledState)
		{
			this.From = From;
			this.To = To;
			this.VariableID = VariableID;
			this.Color.Set(Color);
			this.EnabledState = EnabledState;
		}

		/// <summary>
		/// An expression band named after its expression.
		/// </summary>
		public Band(string FullExpression, string VariableID, int ServiceMode, ColumnEnabledState EnabledState)
		{
			FullExpressionStr = FullExpression;
			Name = FullExpression;
			this.VariableID = VariableID;
			this.ServiceMode = ServiceMode;
			this.EnabledState = EnabledState;
		}

		[XmlIgnore]
		public bool ExpressionAssigned
		{
			get { return !string.IsNullOrEmpty(FullExpressionStr); }
		}

		/// <summary>
		/// A range band yields values in the signal's own (power) units; an expression may not.
		/// </summary>
		[XmlIgnore]
		public bool IsBaseUnits
		{
			get { return !ExpressionAssigned; }
		}

		/// <summary>
		/// Band-set banks and fillers take range bands, expression banks take expression bands; mode
		/// None takes nothing.
		/// </summary>
		public bool ConformsMode(RequiredBandsMode mode)
		{
			if ((mode & (RequiredBandsMode.BandSetForBank | RequiredBandsMode.BandSetForFiller)) != 0 && !ExpressionAssigned)
				return true;
			if ((mode & RequiredBandsMode.ExpressionForBank) != 0 && ExpressionAssigned)
				return true;
			return false;
		}

		/// <summary>
		/// The range as text, "8-12"; with WithName set and a name present, "alpha (8-12)". An
		/// expression band gives its expression.
		/// </summary>
		public string GetDescription(bool WithName)
		{
			if (ExpressionAssigned)
				return FullExpressionStr;
			string range = string.Format("{0}-{1}", From, To);
			if (WithName && !string.IsNullOrEmpty(Name))
				return string.Format("{0} ({1})", Name, range);
			return range;
		}

		public string GetLetter()
		{
			if (Letter != null)
				return Letter;
			if (!string.IsNullOrEmpty(Name))
				return Name.Substring(0, 1);
			return "";
		}

		public object Clone()
		{
			Band res = (Band)MemberwiseClone();
			res.Color = Color != null ? (ColorStorage)Color.Clone() : null;
			return res;
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}] {2}", Name, VariableID, GetDescription(false));
		}
	}
}
