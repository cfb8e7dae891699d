/*
 * Holds the biofeedback part of a test setup: the stage list, presenter items, protocol and adjust
 * parameters go to XML, while the live values used in RUN mode are marked XmlIgnore.
 * SetSessionData is called once per frame index, 0 to 2, and frame 0 must come first because it
 * clears the remembered edge frame. DecodeSessionData then reads the flagged frame and the two
 * after it, in rotation, into the edge, raw and processed values, and returns true if any of them
 * changed. AddStage looks up or creates the presenter item it references, and
 * UpdateStageParameters copies the current edge value and percent into the most recent stage.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.ServiceModel;
using Ralvidor.CommonData.Montage;
using Ralvidor.Essentials;
using Ralvidor.Ipp;

namespace Ralvidor.CommonData.Biofeedback
{
	/// <summary>
	/// This object is a part of the Test setup that contains all the parameters related to Biofeedback
	/// </summary>   
	public class BiofeedbackParameters
	{
		#region Processing Fields

		/// <summary>
		/// The -1 start value differs from anything DecodeSessionData stores, because it clamps
		/// negative values to 0, so the first decode always reports a change.
		/// </summary>
		[XmlIgnore]
		public double CurrentRAWValue = -1;		// The most recent processed value received from the PhysiologyPresenter
		[XmlIgnore]
		public float CurrentProcessedValue = -1;

		#endregion Processing Fields

		#region Bio Source

		[XmlIgnore]
		private UID _primaryUID = UID.BIO;
		[XmlIgnore]
		private UID _secondaryUID = UID.BIO2;

		#endregion Bio Source

		#region Stage list

		[XmlIgnore]
		public double EdgeSuccessPercent = -1;		// The success ratio of the currently active stage


		#endregion Stage list

		#region Methods

		/// <summary>
		/// SetDefaults creates Adjust, so an instance built here has one before DecodeSessionData
		/// or UpdateStageParameters read it.
		/// </summary>
		public BiofeedbackParameters()			// Default constructor required by XML serialization
		{
			SetDefaults();
		}

		/// <summary>
		/// Holds one integer per frame, indexed 0 to dCount-1; the frame whose sign bit is set
		/// carries the edge value.
		/// </summary>
		private int[] session_data = new int[3];	// Incoming bits mapped to single integers - the one with EdgeBit hold true is the edge.
		/// <summary>
		/// Stays -1 until a frame with the sign bit arrives after the frame at index 0 has cleared
		/// it.
		/// </summary>
		int EdgeIndex = -1;       // The session_data element appointed for active edge index

		public bool SetCurrentRAWValue(double _Value)
		{
			if (CurrentRAWValue!=_Value)
			{
				CurrentRAWValue = _Value;                   
				return true;
			}
			else
				return false;
		}

		public bool SetCurrentProcessedValue(float _Value)
		{
			if (CurrentProcessedValue!=_Value)
			{
				CurrentProcessedValue = _Value;
				return true;
			}
			else
				return false;
		}

		#endregion Methods

		#region Properties

		[XmlIgnore]
		public int BioTestIndex;

		[XmlIgnore]
		public string ExpressionDescription;			// VERSION-2 only

		/// <summary>
		/// Version 3
		/// </summary>
		[XmlElement(ElementName = "Stages")]
		public List<BiofeedbackStage> StageList;

		// The Presenter items used in this protocol, version 3
		[XmlElement(ElementName = "Presenter")]
		public List<BioFeedbackPresenterItem> PresenterItemList;

		public BiofeedbackAdjustParameters Adjust;	// Version 3; required for access from BiofeedbackPanel and PhysiologyPresenter

		[XmlElement]
		public BioProtocol Protocol
		{
			get { return _protocol; }
			set { _protocol = value; }
		}
		[XmlIgnore]
		private BioProtocol _protocol = null; // Replaces BioExpression - in version more than 2

		[XmlIgnore]
		public UID PrimaryUID
		{
			get { return _primaryUID; }
			private set { _primaryUID = value; }
		}

		[XmlIgnore]
		public UID SecondaryUID
		{
			get { return _secondaryUID; }
			private set { _secondaryUID = value; }
		}

		/// <summary>
		/// Update _primaryUID, _secondaryUID by BioTestIndex and Protocol
		/// </summary>
		public void UpdateUIDS()
		{
			_primaryUID = UID.BIO;
			_secondaryUID = UID.BIO2;

			// With no protocol, no appointment, or a mode other than FullEEG or Single, the BIO
			// and BIO2 defaults set above remain.
			if ( Protocol != null )
			{
				ChannelAppointment appoint = Protocol.GetChannelAppointment( BioTestIndex );
				if( appoint != null )
				{
					if ( appoint.Mode == ChannelAppointmentMode.FullEEG )
					{
						// In FullEEG mode the primary source is switched to the complete-data
						// variant of EEG1 or EEG2, and the secondary is switched back to the plain
						// variant, whichever form the appointment gives.
						_primaryUID = appoint.FirstUID;
						if( _primaryUID == UID.EEG1 )
							_primaryUID = UID.EEG1_CompleteData;
						if( _primaryUID == UID.EEG2 )
							_primaryUID = UID.EEG2_CompleteData;

						_secondaryUID = appoint.SecondUID;
						if( _secondaryUID == UID.EEG1_CompleteData )
							_secondaryUID = UID.EEG1;
						if( _secondaryUID == UID.EEG2_CompleteData )
							_secondaryUID = UID.EEG2;
					}
					else if ( appoint.Mode == ChannelAppointmentMode.Single )
					{
						// In Single mode only the device UID drives feedback, and the secondary
						// falls back to BIO2.
						_primaryUID = appoint.DeviceUID;
						_secondaryUID = UID.BIO2;
					}
				}
			}
		}
		#endregion Properties

		#region Stage Management (RUN mode)

		[XmlIgnore]
		public int StageCount
		{
			get
			{
				return StageList != null ? StageList.Count : 0;
			}
		}

		public void AddStage( FeedbackProcessStageType stageType, PresenterDescription PresenterDesc, int ID, DateTime dateTime )
		{
			// The list is created on demand because XML input without any Stages element leaves it
			// null.
			if ( StageList == null )
				StageList = new List<BiofeedbackStage>();

			// With a non-null description this always yields an ID, since a missing presenter item
			// is added first; it gives 0 only when PresenterDesc is null.
			int presenterID = GetPresenterItemID( PresenterDesc );
			BiofeedbackStage st = new BiofeedbackStage( stageType, presenterID, ID, dateTime );
			StageList.Add( st );
		}

		public BiofeedbackStage GetStage( int ID )
		{
			// -1 is the default ID of a stage that has none (see BiofeedbackStage.ID), so such
			// stages are never returned as a match.
			if ( ID == -1 )
				return null;

			if ( StageList != null )
			{
				foreach ( BiofeedbackStage stage in StageList )
				{
					if ( stage.ID == ID )
						return stage;
				}
			}
			return null;
		}

		public BiofeedbackStage GetRecentStage()
		{
			if ( StageList == null || StageList.Count == 0 )
				return null;

			return StageList[StageList.Count - 1];
		}

		public BiofeedbackStage GetNextStage( long offset )
		{
			if ( StageList != null )
			{
				// Returns the first stage in list order whose NextProbeOffset is above the offset,
				// so the result depends on the stages being stored in time order.
				foreach ( BiofeedbackStage stage in StageList )
				{
					if ( stage.NextProbeOffset > offset )
						return stage;
				}
			}
			return null;
		}

		/// <summary>
		/// Update the parameters of current (recent) stage - gets called through the Progress event of the Context
		/// </summary>
		public void UpdateStageParameters()
		{
			// Adjust is read without a null check; the constructor and Validate both create it.
			SetStageParameters( Adjust.ActiveEdgeValue, EdgeSuccessPercent );
		}

		// When resetting the stage the edge value and percent are reset as well
		private void SetStageParameters( double _EdgeValue, double _EdgePercent )
		{
			BiofeedbackStage stage = GetRecentStage();
			if ( stage != null )
			{
				stage.EdgeValue = _EdgeValue;
				stage.EdgePercent = _EdgePercent;
			}
		}

		#endregion Stage Management (RUN mode)

		#region Presenter Item Management

		private BioFeedbackPresenterItem GetPresenterItem( BioFeedbackPresenterType PType, string Name )
		{
			if ( PresenterItemList == null )
				return null;

			foreach ( BioFeedbackPresenterItem item in PresenterItemList )
			{
				if ( item.PType == PType && item.Name == Name )
					return item;
			}
			return null;
		}

		public BioFeedbackPresenterItem GetPresenterItem( int ID )
		{
			if ( PresenterItemList == null )
				return null;

			foreach ( BioFeedbackPresenterItem item in PresenterItemList )
			{
				if ( item.ID == ID )
					return item;
			}
			return null;
		}

		public int GetPresenterItemID( PresenterDescription Desc )
		{
			BioFeedbackPresenterItem item = GetPresenterItem( Desc, true );
			if ( item != null )
				return item.ID;
			else
				return 0;
		}

		/// <summary>
		/// Get the Presenter Item by Description. Add the item if required.
		/// </summary>
		public BioFeedbackPresenterItem GetPresenterItem( PresenterDescription Desc, bool AddIfAbsent )
		{
			if ( Desc == null )
				return null;

			BioFeedbackPresenterItem res = GetPresenterItem( Desc.PType, Desc.ItemName );
			if ( res != null )
				return res;

			if ( AddIfAbsent )
			{
				if ( PresenterItemList == null )
					PresenterItemList = new List<BioFeedbackPresenterItem>();

				// The new ID is one above the highest existing ID: IDs 0 and 3 give 4, and an
				// empty list gives 0. Gaps are never reused.
				int K = -1;
				foreach ( BioFeedbackPresenterItem item in PresenterItemList )
				{
					if ( item.ID > K )
						K = item.ID;
				}
				int NewID = K + 1;
				res = new BioFeedbackPresenterItem( Desc.PType, Desc.ItemName, NewID );
				PresenterItemList.Add( res );
				return res;
			}
			return null;
		}

		#endregion Presenter Item Management

		#region Methods

		private bool SetEdgeSuccessPercent( double _Value )
		{
			if ( EdgeSuccessPercent != _Value )
			{
				EdgeSuccessPercent = _Value;
				return true;
			}
			return false;
		}

		public void Validate()
		{
			if ( Adjust == null )
				Adjust = new BiofeedbackAdjustParameters();

			Adjust.Validate();
		}

		public void SetDefaults()
		{
			if ( Adjust == null )
				Adjust = new BiofeedbackAdjustParameters();

			Adjust.SetDefaults();
		}

		public void SetSessionData( int data, int index )
		{
			if ( index == 0 )
				EdgeIndex = -1;

			// The int is widened before the mask is applied, so this test is true exactly when the
			// sign bit of data is set.
			if ( ( data & 0x80000000 ) > 0 )
				EdgeIndex = index;

			// EdgeIndex is recorded before this range check, so the index of a flagged frame is
			// kept even when the frame itself is not stored.
			if ( index >= 0 && index < session_data.Length )
				session_data[index] = data;
		}

		public bool DecodeSessionData( int ActiveProbeID )
		{
			bool res = false;

			if ( Adjust == null )
				Adjust = new BiofeedbackAdjustParameters();

			BiofeedbackStage stage = GetStage( ActiveProbeID );
			if ( stage != null )
			{
				// The setter comes first in each || so that it always runs; with res on the left a
				// true result would skip every later update.
				res = SetEdgeSuccessPercent( stage.EdgePercent ) || res;
			}
			else
				res = SetEdgeSuccessPercent( 0 ) || res;

			if ( EdgeIndex != -1 )
			{
				// The mask clears the sign bit that marks the edge frame, so only the value bits
				// reach the conversion.
				float dValue = BFBTrackingParam.ConvertFromBinary( session_data[EdgeIndex] & Int32.MaxValue );
				float dNormValue = Adjust.GetCalibratedValue( dValue, Adjust.CalibrationValueLow, Adjust.CalibrationValueHigh );
				res = Adjust.SetActiveEdgeValue( dNormValue ) || res;

				// The raw value comes from the frame after the edge frame, wrapping at dCount:
				// with EdgeIndex 2, K is 3 - 3 = 0 and L below is 4 - 3 = 1.
				int K = EdgeIndex + 1; if ( K >= dCount ) K -= dCount;
				double dValueRAW = BFBTrackingParam.ConvertFromBinary( session_data[K] );
				if ( dValueRAW < 0 ) dValueRAW = 0;
				res = SetCurrentRAWValue( dValueRAW ) || res;

				int L = EdgeIndex + 2; if ( L >= dCount ) L -= dCount;
				double dValueProcessed = BFBTrackingParam.ConvertFromBinary( session_data[L] );
				if ( dValueProcessed < 0 ) dValueProcessed = 0;
				res = SetCurrentProcessedValue( (float)dValueProcessed ) || res;
			}

			return res;
		}

		#endregion Methods

		#region Cloning

		/// <summary>
		/// This is the number of frames in a session data cycle, and therefore the size of
		/// session_data and the wrap point used in DecodeSessionData.
		/// </summary>
		const int dCount = 3;	// The number of internal frames

		public object Clone()
		{
			// MemberwiseClone leaves the copy sharing PresenterItemList and the session_data array
			// with the original, so writes to either show up in both.
			BiofeedbackParameters b = MemberwiseClone() as BiofeedbackParameters;

			if ( _protocol != null )
				b._protocol = _protocol.Clone() as BioProtocol;
			else
				b._protocol = null;

			if ( StageList != null )
			{
				// The copy gets its own list, but the BiofeedbackStage objects in it are the same
				// instances as in the original.
				b.StageList = new List<BiofeedbackStage>();
				foreach ( BiofeedbackStage st in StageList )
					b.StageList.Add( st );
			}
			else
				b.StageList = null;

			if ( Adjust != null )
				b.Adjust = Adjust.Clone() as BiofeedbackAdjustParameters;
			else
				b.Adjust = null; ;

			return b;
		}

		#endregion Cloning

	};

	/// <summary>
	/// Describes one item to be used by PhysiologyPresenter in RUN mode but prepared in DesignSettings
	/// Version 3
	/// </summary>
	public class BioFeedbackPresenterItem
	{
		[XmlAttribute( AttributeName = "ID" )]
		public int ID;
		[XmlAttribute( AttributeName = "PType" )]
		public BioFeedbackPresenterType PType;	// Mapped to XML as integer
		[XmlAttribute( AttributeName = "Name" )]
		public string Name;
		[XmlAttribute( AttributeName = "Factor" )]
		public string Factor;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create items when reading.
		/// </summary>
		public BioFeedbackPresenterItem() { }
		public BioFeedbackPresenterItem( BioFeedbackPresenterType PType, string Name, int ID ) 
		{ 
			this.PType = PType; 
			this.Name = Name;
			this.ID = ID;
		}
	};

	/// <summary>
	/// BiofeedbackProtocol
	/// The middle section of the test definition, holding all the required data for BFB test
	/// Version 3
	/// </summary>
	[XmlType( "Stage" )]
	public class BiofeedbackStage : ICloneable
	{
		[XmlIgnore]
		public FeedbackProcessStageType StageType { get; private set; }

		[XmlIgnore]
		public string ProbeName;	// VERSION-2 only
		[XmlIgnore]
		public uint ProbeColor;		// VERSION-2 only

		/// <summary>
		/// Exposes StageType as an int attribute, because the enum property has a private setter
		/// and is not serialized itself.
		/// </summary>
		[XmlAttribute(AttributeName="Type")]
		public int _StageType
		{
			get { return (int)StageType; }
			set { StageType = (FeedbackProcessStageType)value; }
		}
		[XmlAttribute( AttributeName="PresenterID" )]
		public int PresenterID;

		[XmlElement(ElementName="Time")]
		public string __AbsoluteTime
		{
			// RoundtripKind writes the DateTime's Kind along with the value; on reading, the
			// offset is parsed and dropped through offset.DateTime, and text that fails to parse
			// leaves AbsoluteTime unchanged.
			get { return XmlConvert.ToString( AbsoluteTime, XmlDateTimeSerializationMode.RoundtripKind ); }
			set 
			{
				DateTimeOffset offset;
				if ( DateTimeOffset.TryParse( value, out offset ) )
					AbsoluteTime = offset.DateTime;
			}
		}
		[XmlIgnore]
		public DateTime AbsoluteTime;

		[XmlAttribute (AttributeName="Edge")]
		public string _EdgeValueStr
		{
			get { return EdgeValue.ToString("F3"); }
			set
			{
				// A null value leaves EdgeValue unchanged, while text that cannot be parsed sets
				// it to -1.
				if ( value != null )
				{
					double? dEdgeValue = EssentialsConst.StringToDoubleUniversal( value );
					if ( dEdgeValue.HasValue )
						EdgeValue = dEdgeValue.Value;
					else
						EdgeValue = -1;
				}
			}
		}
		[XmlIgnore]
		public double EdgeValue;

		public string ShowEdge( bool ShowUnits )
		{
			// EdgeValue is scaled by 100 and passed to CommonProc.FloorDown; ShowUnits only
			// controls whether a % sign is appended.
			int K = CommonProc.FloorDown( EdgeValue * 100 );
			if ( ShowUnits )
				return string.Format( "{0}%", K );
			else
				return string.Format( "{0}", K );
		}

		[XmlAttribute(AttributeName="EdgePercent")]
		public string _EdgePercentStr
		{
			get { return EdgePercent.ToString("F3"); }
			set
			{
				if ( value != null )
				{
					double? dVal = EssentialsConst.StringToDoubleUniversal( value );
					if ( dVal.HasValue )
						EdgePercent = dVal.Value;
					else
						EdgePercent = -1;
				}
			}
		}
		[XmlIgnore]
		public double EdgePercent;

		[XmlIgnore]
		public long ProbeOffset;

		[XmlIgnore]
		public long NextProbeOffset;
		
		[XmlIgnore]
		public double AverageValue = -1;	// Not serialized


		[XmlAttribute(AttributeName="ID")]
		public string __ID
		{
			get 
			{
				// A missing ID (-1) is written as null, so XmlSerializer leaves the ID attribute
				// out.
				if ( ID != -1 )
					return ID.ToString(); 
				else
					return null;
			}
			set 
			{ 
				if ( value != null )
				{
					// TryParse sets iID to 0 on failure, so an unparseable ID becomes 0, not -1.
					int iID = -1; Int32.TryParse( value, out iID );
					ID = iID; 
				}
				else
					ID = -1; 
			}
		}
		[XmlIgnore]
		public int ID = -1;

		[XmlIgnore]
		public double[] BandValue;	// VERSIO-2 only
		[XmlIgnore]
		public float Seconds;		// VERSIO-2 only

		public BiofeedbackStage()								// Required for XML serialization with [XmlIgnore] in the base type
		{ }

		public BiofeedbackStage( FeedbackProcessStageType StageType, int PresenterID, int ID, DateTime absoluteTime ) 
		{ 
			this.StageType = StageType; 
			this.PresenterID = PresenterID;
			this.ID = ID;
			this.AbsoluteTime = absoluteTime;
		}

		public object Clone()
		{
			// The shallow copy shares the BandValue array with the original.
			return MemberwiseClone();
		}

		public override string ToString()
		{
			System.Text.StringBuilder SB = new System.Text.StringBuilder();
			SB.Append( "Type " + this.StageType.ToString() );
			SB.Append( " ID " + this.ID.ToString() );
			SB.Append( " Offset " + this.ProbeOffset.ToString() + " - " + this.NextProbeOffset.ToString() );
			SB.Append( " AV " + this.AverageValue.ToString() );
			SB.Append( " Time " + this.AbsoluteTime.ToString("HH:mm:ss.fff") );
			SB.Append( " Egde " + this.EdgeValue.ToString() );
			SB.Append( " EgdePRC " + this.EdgePercent.ToString() );
			return SB.ToString();
		}
	};
}
