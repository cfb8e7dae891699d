using System;
using System.Collections.Generic;
using System.Text;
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
}
