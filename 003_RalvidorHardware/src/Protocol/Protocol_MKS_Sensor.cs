/*
 * Presents a fixed MKS ocular illumination control entry without talking to any hardware. List
 * always returns one description with a preset name and serial, and Identify only fills in version
 * 1. Open and Close do nothing and return true.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Proxies;

using Ralvidor.Essentials;
using Ralvidor.Essentials.MKS;

namespace Ralvidor.Hardware.Protocol
{
    // --------------
    // HEAD DEFINITIONS
    // --------------

    /// <summary>
    /// ML occular check
    /// </summary>
	internal class Protocol_MKS_Sensor : Protocol_MKS_Base, IConnectable, IDiscriminable
	{
		public Protocol_MKS_Sensor(DeviceDescription Description) : base(Description)
		{
			
			Description.Resource.Vendor = VendorID.MKS;
		

		}


		//------------// IConnectable

		bool IConnectable.List(ref List<DeviceDescription> Descriptions)
		{
			Descriptions.Clear();

			DeviceDescription dd = new DeviceDescription(HardwareClassID.RoomIlluminatorControlOcular, Description.ProtocolClass);

			dd.Resource.Vendor = VendorID.MKS;
			dd.Resource.ReservedVersion = 1;

			dd.DriverName = "MCS Photic Sensor";
			dd.DriverSerialNumber = "none[1]";

			Descriptions.Add(dd);

			return true;
		}
		bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
		{
            // The serial is set to "0" only for detailed identification; the version is set either
            // way.
            if (Detailed)
            {
                Description.Resource.SerialNumber = "0";
            }

			Description.Resource.Version = 1;

			return true;
		}



		bool IConnectable.Open()
		{
			return true;
		}

		bool IConnectable.Close(bool ShutDown)
		{

			return true;
		}

	}

}
