using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Ralvidor;
using Ralvidor.Win32API;
using MNTG.Emb;

namespace Ralvidor.CommonData 
{
    public class EegConst 
    {
		public const string Application_Name = "EEGStudio";
		public static string GetWideNotchText() { return "BBF 20 - 100"; }

		public static String GetApplicationDescription(string ApplicationName, string ApplicationVersion) {
			// Spaces and dots become underscores only in the name, so "My App 1.0" with version
			// "2.1" yields "My_App_1_0 2.1".
			return ApplicationName.Replace(' ', '_').Replace('.', '_') + " " + ApplicationVersion;
		}

        public const string CMDPAR_NEW			= "-new";
        public const string CMDPAR_MDBS			= "-mdbs";
        public const string CMDPAR_EXAM			= "-exam";
        public const string CMDPAR_GEN			= "-gen";
        public const string CMDPAR_SIM			= "-sim";
        public const string CMDPAR_MAN			= "-man";
        public const string CMDPAR_PAT			= "-pat";
        public const string CMDPAR_BROWSE		= "-browse";
        public const string CMDPAR_INIT			= "-init";
        public const string CMDPAR_TEST			= "-test";
        public const string CMDPAR_FORCE		= "-force";
        public const string CMDPAR_START		= "-start";
		public const string CMDPAR_STARTREC		= "-startrec";
		public const string CMDPAR_PLUGIN		= "-plugin";
		public const string CMDPAR_SESSION		= "-session";
		public const string CMDPAR_SESSIONNEW	= "-snew";
		public const string CMDPAR_MID			= "-mid";
		public const string CMDPAR_MULTIINSTANCE= "-multi";


        // File extentions
        public const string WinEEGExtention		= ".eeg";
        /// <summary>
        /// Several formats share ".eeg", so the extension alone cannot tell them apart.
        /// </summary>
        public const string SmartEEGExtention	= ".eeg";
        public const string WinHRVExtention		= ".crg";
        public const string MDFXExtention		= ".mdfx";
        public const string BrainLocExtention	= ".eeg";
        public const string sLoretaExtention	= ".asc";
        public const string LoretaExtention		= ".lor";
        public const string BlockFileExtention	= ".bin";
        public const string EDFExtention		= ".edf";
        public const string RECExtention		= ".rec";
        public const string MDFFExtention		= ".mef";
        public const string XMLExtention		= ".xml";
        public const string RTFExtention		= ".rtf";
        public const string ERPTestExtention	= ".pro";
        public const string BinaryExtention		= ".bin";
        public const string TextExtention		= ".txt";
		public const string CSVExtention		= ".csv";
		/// <summary>
		/// Begins with a space and is appended to a full name, giving "name log.txt".
		/// </summary>
		public const string ErpLogExtention		= " log.txt";
		public const string TempExtention		= ".tmp";
		public const string PDFExtention		= ".pdf";
		public const string AppExtention		= ".exe";
		public const string ImagePNGExtention	= ".png";
		public const string DicomExtention		= ".dcm";

		//Video
		public const string VideoExtentionMKV	= ".mkv";
		public const string VideoExtentionAVI	= ".avi";
		public const string VideoExtentionMOV	= ".mov";
		public const string VideoExtentionMP4	= ".mp4";
		public const string VideoExtentionTMP	= ".tmp";
		public const string AudioExtentionWAV	= ".wav";

        // ERPTest Exception string constants
        public const string ExceptionData_Code		= "EEG9Code";
        public const string ExceptionData_Message1	= "EEG9Message1";
        public const string ExceptionData_Message2	= "EEG9Message2";

        public const string ManualServiceItemID		= "manual";
        public const string DefaultServiceItemID	= "default";
		public const string TestSignalMontageServiceID = "TESTSIGNAL";
		public const string ComponentsMontageServiceID = "COMPONENTS";
		public const string TrendsMontageServiceID		= "TRENDS";

		public static Color WindowFrustratedColor = Color.FromArgb(255, 32, 32, 192);
		public static Color WindowErrorColor = Color.FromArgb(255, 192, 32, 32);
		public static Color WindowOutOfContextColor = Color.FromArgb(255, 16, 96, 16);
		public static Color WindowNoSessionColor = Color.FromArgb(255, 64, 64, 64);

		public static double[] DisplayedImpedances = 
			{ 0.0, 1.0, 3.0, 5.0, 10.0, 15.0, 20.0, 30.0, 40.0, 60.0, 80.0 };

		/// <summary>
		/// Steps follow 1, 2.5, 5 per decade from 0.00001 up to 5000000.
		/// </summary>
		public static double[] ValueRulerStretch = 
			{ 0.000010, 0.000025, 0.00005,	
			  0.0001, 0.00025, 0.0005, 
			  0.001, 0.0025, 0.005, 
			  0.01, 0.025, 0.05, 
			  0.1, 0.25, 0.5, 
			  1.0, 2.5, 5.0,
			  10.0 , 25.0, 50.0, 
			  100.0, 250.0, 500.0, 
			  1000.0, 2500.0, 5000.0, 
			  10000.0, 25000.0, 50000.0, 
			  100000.0, 250000.0, 500000.0, 
			  1000000.0, 2500000.0, 5000000.0 };

		public const string BlockFilePrefix		= "BL_";

        /// <summary>
        /// Millimetres per inch; the float literal is widened to double.
        /// </summary>
        public const double INCH = 25.4f;		// size of an inch. 
        public const double MonitorInchMin = 8.0;
        public const double MonitorInchMax = 40.0;

		public const int RenderPointsMax	= 3000;

		public const string CS_RALVIDOR			= "%RALVIDOR";
		public const string CS_MKS				= "%MKS";
		public const string CS_MKSBMM			= "%BMM";
		public const string CS_MKSNVX			= "%NVX";
		public const string CS_MKSFSS			= "%FSS";
		public const string CS_EEG				= "%EEG";
		public const string CS_REO				= "%REO";
		public const string CS_PULSE			= "%PULSE";
		public const string CS_SENSOR			= "%SENSOR";
		public const string CS_PHOTO			= "%PHOTO";
		public const string CS_PHONO			= "%PHONO";
		public const string CS_PORT				= "%PORT";
		public const string CS_STAT				= "%STAT";
		public const string CS_ART				= "%ART";
		public const string CS_SPIKES			= "%SPIKES";
		public const string CS_PROBE			= "%PROBE";
		public const string CS_TESTSIGNAL		= "%TEST";
		public const string CS_ERROR			= "%ERROR";
		public const string CS_VERSION			= "%VERSION";
		public const string CS_SERIAL			= "%SERIAL";
		public const string CS_INTERNAL			= "%INTERNAL";

		public const int MAX_WND_SAMPLE = 60000;

		public static float ERP_EXPORT_OFFSET = 0.0f;

		/// <summary>
		/// Kept just under 2 GB so sizes stay well inside int range.
		/// </summary>
		public const int _2GB		= 1999500000; // Не дам я вам целых 2 гигабайта! Не корячьтесь!

		public static int[] customColors = null;

    }

	[Serializable]
	public class BandSet : LibraryItem 
	{
		[XmlAttribute( AttributeName = "Sort" )]
		public string SortColumn = null;

		public System.Collections.Generic.List<Band> Entries = new System.Collections.Generic.List<Band>();

		[XmlIgnore]
		public BandSetType SetType = BandSetType.Standard;

		public bool AllBaseUnits = true;

		public BandSet() { }

		[XmlAttribute(AttributeName = "TypeCode")]
		public string __TypeCode {
			// Type is stored as a byte in base 16, so values above 255 cannot round-trip.
			get { return CommonProc.DWORDToStr((byte)SetType, 16); }
			set { SetType = (BandSetType)((byte)CommonProc.StrToDWORD(value, 16)); }
		}

		/// <summary>
		/// Accepts the legacy textual type on read only; the getter returns null so it is never
		/// written back.
		/// </summary>
		[XmlAttribute(AttributeName = "Type")]
		public string OldSetType { 
			get { return null; }
			set {
				// Unknown or missing text falls back to Standard.
				SetType = BandSetType.Standard;
				if (value != null) {
					if (value == "Standard")
						SetType = BandSetType.Standard;
					else if (value == "Expression")
						SetType = BandSetType.TrendExpression;
				}
			}
		}
		
		/// <summary>
		/// Returns the first band whose VariableID matches, or null when none does or Entries is
		/// null.
		/// </summary>
		public Band GetBand(string VarID) {
			if (Entries != null) {
				foreach (Band entry in Entries) {
					if (entry.VariableID == VarID)
						return entry;
				}
			}
			return null;
		}

		public bool ContainsExpression {
			get {
				if (Entries != null) {
					foreach (Band entry in Entries) {
						if (entry.ExpressionAssigned)
							return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Band names are normalised before the base check so stored names are valid.
		/// </summary>
		public override bool CheckBeforeSerialization() {
			if (Entries != null) {
				foreach (Band band in Entries) {
					band.Name = CommonProc.ValidateString(band.Name);
				}
			}
			return base.CheckBeforeSerialization();
		}

		/// <summary>
		/// Parameters and each band are cloned so the copy can be edited without touching this set;
		/// a null Entries stays null.
		/// </summary>
		public override object Clone()
		{
			BandSet res = (BandSet)this.MemberwiseClone();
			res.Parameters = (LibraryItemParameters)this.Parameters.Clone();
			if (Entries != null) {
				res.Entries = new System.Collections.Generic.List<Band>();
				foreach (Band band in Entries) {
					res.Entries.Add(band.Clone() as Band);
				}
			}
			else
				res.Entries = null;
			return res;
		}

		/// <summary>
		/// Mode None always yields an empty list; otherwise a band must match the mode and share at
		/// least one enabled-state bit.
		/// </summary>
		public System.Collections.Generic.List<Band> GetFilteredEntries(ColumnEnabledState State, RequiredBandsMode mode) {
			System.Collections.Generic.List<Band> res = new System.Collections.Generic.List<Band>();
			if (mode != RequiredBandsMode.None && Entries != null) {
				foreach(Band band in Entries) {
					if (band.ConformsMode(mode)) {
						if ((band.EnabledState & (State)) != 0) {
							res.Add(band);
						}
					}
				}
			}
			return res;
		}

		/// <summary>
		/// All bands are copied in reverse order, whether or not they conform; conforming bands are
		/// only counted.
		/// </summary>
		public BandSet CreateBandsForTrend(ColumnEnabledState State, RequiredBandsMode mode, bool AugmentBandEnabled) {
			BandSet res = this.MemberwiseClone() as BandSet;
			res.Parameters = (LibraryItemParameters)this.Parameters.Clone();
			if (Entries != null) {
				int conforming = 0;
				res.Entries = new System.Collections.Generic.List<Band>();
				foreach (Band band in Entries) {
					if (band.ConformsMode(mode)) {
						if ((band.EnabledState & (State)) != 0) {
							conforming++;
						}
					}
					// Inserting at index 0 reverses order: A, B, C becomes C, B, A.
					res.Entries.Insert(0, band.Clone() as Band);
				}
				// With exactly one conforming band, a grey 0–10000 band is put first so the trend
				// has a background reference.
				if (conforming == 1 && AugmentBandEnabled) {
					Band aug = new Band(0, 10000);
					aug.ServiceMode = 2;
					aug.Color.Set(0xFFCCCCCC);
					aug.EnabledState = ColumnEnabledState.Anywhere;
					aug.FullExpressionStr = null;
					aug.Letter = "";
					res.Entries.Insert(0, aug);
				}
			}
			else
				res.Entries = null;

			return res;
		}

		/// <summary>
		/// Ratio band X01/X02 with fixed id R000, named after its own expression.
		/// </summary>
		public static Band CreateDefaultExpressionBand() {
			Band band = new Band {
				EnabledState = ColumnEnabledState.Main | ColumnEnabledState.Additional,
				FullExpressionStr = "(X01) / (X02)",
			};
			band.Name = band.FullExpressionStr;
			band.VariableID = "R000";
			band.From = 0;
			band.To = 1;
			band.Color.Set(0xFF000000);
			band.ServiceMode = 0;
			return band;
		}

		/// <summary>
		/// Manual band covers 8–12 and uses service mode 1, the automatic band in trends uses 2.
		/// </summary>
		public static Band CreateDefaultManualBand() {
			Band band = new Band {
				EnabledState = ColumnEnabledState.Anywhere,
				FullExpressionStr = null,
				Name = "manual",
				VariableID = "MXXC979",
				From = 8,
				To = 12
			};
			band.Color.Set(0xFFFF33EE);
			band.ServiceMode = 1;
			return band;
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			if (Entries != null) {
				foreach (Band band in Entries)
					sb.AppendLine(band.ToString());
			}
			else
				sb.AppendLine("no entries");
			return sb.ToString();
		}
	}

	/// <summary>
	/// One stop on a colour scale, placed by its Y coordinate.
	/// </summary>
	[Serializable]
	public class ColorNode : ICloneable, IComparable
	{
		[XmlAttribute(AttributeName = "R")]
		public int Red = 255;
		[XmlAttribute(AttributeName = "G")]
		public int Green = 255;
		[XmlAttribute(AttributeName = "B")]
		public int Blue = 255;
		[XmlAttribute(AttributeName = "A")]
		public int Alpha = 255;

		[XmlAttribute(AttributeName = "Y")]
		public int Coordinate = 0;

		/// <summary>
		/// Alpha keeps its default 255; the colour's own alpha is dropped.
		/// </summary>
		public ColorNode(System.Drawing.Color color, int iCoordinate)
		{
			Red			= color.R;
			Green		= color.G;
			Blue		= color.B;
			Coordinate	= iCoordinate;
		}

		public ColorNode(int iRed, int iGreen, int iBlue, int iCoordinate)
		{
			Red			= iRed;
			Green		= iGreen;
			Blue		= iBlue;
			Coordinate	= iCoordinate;
		}

		public ColorNode()
		{
		}

		public object Clone()
		{
			return this.MemberwiseClone();
		}

		public System.Drawing.Color Color
		{
			get
			{
				// Built without alpha, so Alpha has no effect on the returned colour.
				return System.Drawing.Color.FromArgb( Red, Green, Blue );
			} // get
		} // Color

		/// <summary>
		/// Channels must lie in 0–255 and Coordinate in 0–10000; Alpha is not checked.
		/// </summary>
		public bool IsGood()
		{
			bool fResult = false;

			if (
				( Red >= 0 ) && ( Red <= 255 ) && 
				( Green >= 0 ) && ( Green <= 255 ) && 
				( Blue >= 0 ) && ( Blue <= 255 ) && 
				( Coordinate >= 0 ) && ( Coordinate <= 10000 ) 
				)
			{
				fResult = true;
			}

			return fResult;
		}

		/// <summary>
		/// Ignores Alpha; a null argument throws.
		/// </summary>
		public bool IsEqual( ColorNode iColorNode )
		{
			bool fResult = false;

			if (
				( Red == iColorNode.Red ) && 
				( Green == iColorNode.Green ) && 
				( Blue == iColorNode.Blue ) && 
				( Coordinate == iColorNode.Coordinate ) 
				)
			{
				fResult = true;
			}

			return fResult;
		}

		/// <summary>
		/// Orders by Coordinate only, so sorting lays nodes out along the scale; a non-ColorNode
		/// argument throws on the cast.
		/// </summary>
		int IComparable.CompareTo( Object obj )
		{
			ColorNode colorNode = ( ColorNode ) obj;

			if ( Coordinate > colorNode.Coordinate )
			{
				return 1;
			} // if

			if ( Coordinate < colorNode.Coordinate )
			{
				return -1;
			} // if

			return 0;
		}
	} // class ColorNode

	/// <summary>
	/// Helpers shared by the library: rounding, hex storage of numbers, random values, path and
	/// string rules, little-endian byte reading and small comparisons.
	/// </summary>
	public static class CommonProc
	{
		static readonly Random random = new Random();

		/// <summary>
		/// Largest integer not above the value: 2.7 gives 2 and -2.1 gives -3. NaN gives 0, and
		/// values beyond the int range are clamped to it.
		/// </summary>
		public static int FloorDown(double Value)
		{
			if (double.IsNaN(Value))
				return 0;
			double f = Math.Floor(Value);
			if (f >= int.MaxValue)
				return int.MaxValue;
			if (f <= int.MinValue)
				return int.MinValue;
			return (int)f;
		}

		/// <summary>
		/// Writes a number for storage. With headcode 16 it is hexadecimal behind an "x" prefix, so
		/// 0xFF808080 gives "xFF808080"; any other headcode gives plain decimal text.
		/// </summary>
		public static string DWORDToStr(uint Value, uint headcode)
		{
			if (headcode == 16)
				return "x" + Value.ToString("X");
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Reads what DWORDToStr writes. A leading "x" or "0x" marks hexadecimal whatever the
		/// headcode; otherwise the text is read in base headcode (2, 8, 10 or 16; others mean 10).
		/// Null, empty or unreadable text gives 0.
		/// </summary>
		public static uint StrToDWORD(string Value, uint headcode)
		{
			if (string.IsNullOrWhiteSpace(Value))
				return 0;
			string s = Value.Trim();
			int fromBase = (headcode == 2 || headcode == 8 || headcode == 16) ? (int)headcode : 10;
			if (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
			{
				s = s.Substring(2);
				fromBase = 16;
			}
			else if (s.StartsWith("x", StringComparison.OrdinalIgnoreCase))
			{
				s = s.Substring(1);
				fromBase = 16;
			}
			try
			{
				return Convert.ToUInt32(s, fromBase);
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Random integer from 0 up to, but not including, Max.
		/// </summary>
		public static int GetRandom(int Max)
		{
			lock (random)
				return random.Next(Max);
		}

		/// <summary>
		/// Random value in [Min, Max).
		/// </summary>
		public static float GetRandom(float Min, float Max)
		{
			lock (random)
				return Min + (float)random.NextDouble() * (Max - Min);
		}

		/// <summary>
		/// Random colour; it is opaque unless RandomAlpha is set.
		/// </summary>
		public static Color GetRandomColor(bool RandomAlpha)
		{
			lock (random)
				return Color.FromArgb(RandomAlpha ? random.Next(256) : 255, random.Next(256), random.Next(256), random.Next(256));
		}

		/// <summary>
		/// Adds a trailing directory separator when the path lacks one. Null or empty gives "", so
		/// a file name appended to it stays relative.
		/// </summary>
		public static string IncludeSeparator(string Path)
		{
			if (string.IsNullOrEmpty(Path))
				return "";
			char last = Path[Path.Length - 1];
			if (last == System.IO.Path.DirectorySeparatorChar || last == System.IO.Path.AltDirectorySeparatorChar)
				return Path;
			return Path + System.IO.Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Removes trailing directory separators; null stays null.
		/// </summary>
		public static string ExcludeSeparator(string Path)
		{
			if (string.IsNullOrEmpty(Path))
				return Path;
			return Path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
		}

		/// <summary>
		/// Folder part of a path, up to its last separator, which is kept when KeepSeparator is
		/// set: "a/b/c.txt" gives "a/b/" or "a/b". A path with no separator gives "", so walking up
		/// with this ends in an empty string; null gives null.
		/// </summary>
		public static string ExtractPath(string Path, bool KeepSeparator)
		{
			if (Path == null)
				return null;
			int index = Path.LastIndexOfAny(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
			if (index < 0)
				return "";
			return Path.Substring(0, KeepSeparator ? index + 1 : index);
		}

		/// <summary>
		/// Tells whether the folder exists, creating it first when Create is set. A folder that
		/// cannot be created gives false.
		/// </summary>
		public static bool CheckPath(string Path, bool Create)
		{
			if (string.IsNullOrEmpty(Path))
				return false;
			if (Directory.Exists(Path))
				return true;
			if (!Create)
				return false;
			try
			{
				Directory.CreateDirectory(Path);
			}
			catch (Exception)
			{
				return false;
			}
			return Directory.Exists(Path);
		}

		/// <summary>
		/// Makes a name fit for storage: characters that XML cannot hold are dropped and the ends
		/// are trimmed. Null stays null.
		/// </summary>
		public static string ValidateString(string Value)
		{
			if (Value == null)
				return null;
			StringBuilder sb = new StringBuilder(Value.Length);
			foreach (char c in Value)
			{
				if (System.Xml.XmlConvert.IsXmlChar(c) || char.IsSurrogate(c))
					sb.Append(c);
			}
			return sb.ToString().Trim();
		}

		/// <summary>
		/// Throws an exception that carries the numeric code in its Data under
		/// EegConst.ExceptionData_Code, for example 0x00010000 for a missing "RIFF" signature.
		/// </summary>
		public static void RaiseEncodedException(int Code)
		{
			Exception e = new Exception(string.Format("Error code 0x{0:X8}", Code));
			e.Data[EegConst.ExceptionData_Code] = Code;
			throw e;
		}

		/// <summary>
		/// Little-endian 32-bit value at Offset.
		/// </summary>
		public static uint BytesToUInt(byte[] Data, int Offset)
		{
			return (uint)(Data[Offset] | (Data[Offset + 1] << 8) | (Data[Offset + 2] << 16) | (Data[Offset + 3] << 24));
		}

		/// <summary>
		/// The four ASCII characters at Offset, such as a chunk signature "RIFF".
		/// </summary>
		public static string BytesToString(byte[] Data, int Offset)
		{
			return Encoding.ASCII.GetString(Data, Offset, 4);
		}

		public static CompareListDimentionsResult CompareListDimentions<T>(List<T> List1, List<T> List2)
		{
			if (List1 == null && List2 == null)
				return CompareListDimentionsResult.BothNull;
			if (List1 == null || List2 == null)
				return CompareListDimentionsResult.OneNull;
			if (List1.Count != List2.Count)
				return CompareListDimentionsResult.CountMismatch;
			return CompareListDimentionsResult.OK;
		}

		/// <summary>
		/// True when the two values differ by no more than Epsilon.
		/// </summary>
		public static bool AlmostEqual(double Value1, double Value2, double Epsilon)
		{
			return Math.Abs(Value1 - Value2) <= Epsilon;
		}

		/// <summary>
		/// Seconds as "m:ss", or "h:mm:ss" from an hour on; with ShowFraction the milliseconds follow,
		/// so 75.25 gives "1:15.250" and, without the fraction, "1:15".
		/// </summary>
		public static string ShowSimpleTime(double Seconds, bool ShowFraction = true)
		{
			string sign = Seconds < 0 ? "-" : "";
			long ms = (long)Math.Round(Math.Abs(Seconds) * 1000.0);
			if (!ShowFraction)
				ms -= ms % 1000;
			long s = ms / 1000;
			string text = s >= 3600
				? string.Format("{0}:{1:00}:{2:00}", s / 3600, s / 60 % 60, s % 60)
				: string.Format("{0}:{1:00}", s / 60, s % 60);
			if (ShowFraction)
				text += string.Format(".{0:000}", ms % 1000);
			return sign + text;
		}

		/// <summary>
		/// A biofeedback success percent as a whole number, with "%" when ShowUnits is set: 45.7
		/// gives "45%".
		/// </summary>
		public static string ShowBFBEdgePercent(double Percent, bool ShowUnits)
		{
			int K = FloorDown(Percent);
			return ShowUnits ? string.Format("{0}%", K) : K.ToString();
		}

		/// <summary>
		/// Clamps Value into [Min, Max].
		/// </summary>
		public static void Ensure(ref float Value, float Min, float Max)
		{
			if (Value < Min)
				Value = Min;
			if (Value > Max)
				Value = Max;
		}

		/// <summary>
		/// Largest element of a non-empty array.
		/// </summary>
		public static T Max<T>(T[] Values) where T : IComparable<T>
		{
			T result = Values[0];
			for (int i = 1; i < Values.Length; i++)
			{
				if (Values[i].CompareTo(result) > 0)
					result = Values[i];
			}
			return result;
		}
	}
}
