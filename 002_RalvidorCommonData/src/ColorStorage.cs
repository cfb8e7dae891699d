/*
 * Keeps a color both as a Color and as a packed uint, with each Set overload updating both through
 * GraphicUtility, and serializes it as a base-16 string in the Value attribute.
 */
using System;
using System.Drawing;
using System.Xml.Serialization;
using Ralvidor.CommonData;

namespace Ralvidor.CommonData
{
	[Serializable]
	public class ColorStorage: ICloneable
	{
		[XmlIgnore]
		Color _color;
		[XmlIgnore]
		uint _dwcolor;

		public Color ToColor()
		{
			return _color;
		}

		public uint ToUint()
		{
			return _dwcolor;
		}

		public void Set(Color value)
		{
			_color = value;
			_dwcolor = GraphicUtility.ColorToInt(value);
		}

		public void Set(uint value)
		{
			_dwcolor = value;
			_color = GraphicUtility.IntToColor(value, true);
		}

		public bool IsDefined()
		{
			// A packed value of 0 counts as undefined, which is also the state after the
			// parameterless constructor.
			return _dwcolor != 0;
		}

		[XmlAttribute(AttributeName = "Value")]
		public string RGBStr
		{
			get { return CommonProc.DWORDToStr(_dwcolor, 16); }
			set { Set(CommonProc.StrToDWORD(value, 16)); }
		}

		public ColorStorage(uint color)
		{
			Set(color);
		}

		public ColorStorage(Color color)
		{
			Set(color);
		}

		public ColorStorage()
		{
		}

		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone();
		}

		#endregion
	}
}
