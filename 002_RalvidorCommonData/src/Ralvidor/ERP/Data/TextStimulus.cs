/*
 * Describes a text stimulus by font family, size, style flags, color and string, all as XML
 * attributes. Font builds a Font from these and keeps only styles the family accepts. A style
 * counts as accepted if a Font can be constructed in it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

namespace Ralvidor.ERP.Data
{
	[Serializable]
	public class TextStimulus: TestElement
	{
		[XmlAttribute]
		public string FontFamily { get; set; }

		[XmlAttribute]
		public float FontSize { get; set; }

		[XmlAttribute]
		public bool FontBold { get; set; }

		[XmlAttribute]
		public bool FontItalic { get; set; }

		[XmlAttribute(AttributeName = "Color")]
		public string HexColor { get
			{
				// ColorTranslator writes #RRGGBB or a known color name, and FromHtml reads either
				// form.
				return ColorTranslator.ToHtml(Color);
			}

			set
			{
				Color = ColorTranslator.FromHtml(value);
			}
		}

		[XmlIgnore]
		public Color Color { get; set; }

		[XmlAttribute]
		public string String { get; set; }

		[XmlIgnore]
		public Font Font
		{
			get
			{
				var styles = new List<FontStyle>();
				var supported = GetSupportedFonts().ToArray();
				if (supported.Contains(FontStyle.Regular)) styles.Add(FontStyle.Regular);
				if (FontBold && supported.Contains(FontStyle.Bold)) styles.Add(FontStyle.Bold);
				if (FontItalic && supported.Contains(FontStyle.Italic)) styles.Add(FontStyle.Italic);
				// FontStyle.Regular is 0, so it adds nothing to the OR. If no style qualifies, the
				// lowest supported one is used: an italic-only family gives Italic. If no style is
				// supported, First throws.
				var style = styles.Any() ? styles.Aggregate((x, y) => x | y) : supported.First();

				return new Font(FontFamily, FontSize, style);
			}
		}

		private IEnumerable<FontStyle> GetSupportedFonts()
		{
			var fontStyles = Enum.GetValues(typeof(FontStyle))
				.OfType<FontStyle>();

			foreach (FontStyle fontStyle in fontStyles)
			{
				if (IsStyleSupported(fontStyle))
				{
					yield return fontStyle;
				}
			}
		}

		private bool IsStyleSupported(FontStyle style)
		{
			try
			{
				new Font(FontFamily, FontSize, style);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
