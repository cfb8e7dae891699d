/*
 * Describes a multichannel resource whose version table, sampling rates, emitter list and default
 * referent mode differ from the base. The version table is a static list shared by all instances
 * and filled the first time any instance runs Reset. PopulateEmitterFactory builds the emitter
 * list from ordered UIDs filtered by support, then applies the base defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


using Ralvidor.Essentials;
using Ralvidor.Hardware;

namespace Ralvidor.Hardware
{
	public class Resource_Poly : Resource_MultiChannel
	{

		// Version-specific tables							
		
		[XmlIgnore] 
		static private List<Version_Parameters_Base> _versionlistpoly;
		
		/// <summary>
		/// Returns null until Reset has run on some instance, since only Reset fills the shared
		/// list.
		/// </summary>
		public override List<Version_Parameters_Base> GetVersionList()
		{
			return _versionlistpoly;
		}
		
		protected override void Reset()
		{
			base.Reset();		
			
			// Filled once per process; later Reset calls keep the existing list.
			if (_versionlistpoly == null)
			{
				// Two rows: the unknown-version entry first, then the row for vendor RalvidorWifi
				// version 1910. Values are positional and follow the Version_Parameters_Poly
				// parameter order.
				_versionlistpoly = new List<Version_Parameters_Base>()
				{
					/*Unknown Version	  	                   */  new Version_Parameters_Poly(0			   		  , 0                         , 0							 , 0									    , ""             , ""            , "Icon_InputDevice_Unknown"    	    , 0  , 0							       , 42			, -1						                , 0    														, 0                                               , 12										  , 0						, 0					, 0 		    , 0                      , 0)
					/*MKS EMG                              */  , new Version_Parameters_Poly(1                              , VendorID.RalvidorWifi       , 1910                   , 0                                      , "%MKS"          , "-EMG"         , "mks_emg"                        , 2  , 9						       , 42	, -1                                        , 15           , 0  , 22											, 0					, 1 		    , 0                      , 0                    , 0)
				};
			}
		}
		
		
		public Resource_Poly() : base () {}
		
		public Resource_Poly(VendorID Vendor, int Version, string SerialNumber = "") : base(Vendor, Version, SerialNumber){}
				
		public override List<double> GetSamplingFrequencyList(ProtocolClassID ProtocolClass, bool Sorted, bool TestModeEnabled)
		{
			// Vendor RalvidorWifi version 1910 gets a fixed list of 1000, 2000 and 5000, whatever
			// the protocol class, sort flag or test mode; the list is already ascending.
			if (Vendor == VendorID.RalvidorWifi && Version == 1910)	
			{
				return new List<double>() { 1000, 2000, 5000 };
			}
			else
			{
				return base.GetSamplingFrequencyList(ProtocolClass, Sorted, TestModeEnabled);
			}
		}

		/// <summary>
		/// Rebuilds only when the factory is empty or ForceClear is set; otherwise the existing
		/// emitters stay. Defaults are applied in either case, and the result is always true.
		/// </summary>
		public override bool PopulateEmitterFactory(bool ForceClear, InputDataType DataType)
		{
			EmitterDescriptionFactory factory = EmitterFactory;		// direct link inside of the structure
			InputDataType type = DataType;
			
			if (factory.EmitterCount == 0 || ForceClear == true)
			{
				// Cleanup
				factory.ClearEmitters();

				// Scans ordered positions 0 to 79 and skips positions that have no UID for this
				// data type. The emitters therefore keep the order that GetOrdered_UID defines.
				for (int i = 0; i < 80; i++)
				{
					UID? uid = null;
					uid = GetOrdered_UID(i, type);
					if (uid.HasValue)
					{
						// CH, ACC and else order
						if (IsUIDSupported(uid, type))
						{
							factory.Add(new EmitterDescription(uid.Value));
						}
						else
						{
							// MCD rescue
							if (uid == UID.R2 && factory.IsExtraChannelConfigFlagSet(ExtraChannelConfig.REF2))
							{
								// R2 is added even when unsupported if the REF2 extra-channel flag
								// is set.
								factory.Add(new EmitterDescription(uid.Value));
							}
						}
					}
				}
			}
			
			SetEmitterFactoryDefaults(DataType);

			return true;
		}
		
		protected override ReferentOperationMode GetDefaultReferentOperationMode()
		{
			// Poly resources start with the referent switched off.
			return ReferentOperationMode.RefOff;
		}
	}
	


	
		
	public class Version_Parameters_Poly : Version_Parameters_MultiChannel
	{
		/// <summary>
		/// Forwards every argument unchanged to the multichannel base.
		/// </summary>
		public Version_Parameters_Poly(int Enabled, VendorID DeviceVendor, int DeviceVersion, int DefaultDescriptor, string VendorNamePart, string DeviceNamePart, string Thumbnail, int NominalChannelCount, int SamplingFrequency_TableIndex, int Support_TableIndex, int SupportIT_TableIndex, int Appearance_TableIndex, int Order_TableIndex, int Interface_TableIndex, UInt32 AuxiliarySupportCode, Byte PowerSupplyMode, Int64 ElectrodeConfiguration, UInt16 CommutationProfileCode, byte TestSignalMode) : base(Enabled, DeviceVendor, DeviceVersion, DefaultDescriptor, VendorNamePart, DeviceNamePart, Thumbnail, NominalChannelCount, SamplingFrequency_TableIndex, Support_TableIndex, SupportIT_TableIndex, Appearance_TableIndex, Order_TableIndex, Interface_TableIndex, AuxiliarySupportCode, PowerSupplyMode, ElectrodeConfiguration, CommutationProfileCode, TestSignalMode) {}
	}

}
