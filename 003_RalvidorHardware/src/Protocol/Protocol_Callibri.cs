/*
 * Presents a Callibri device whose connection calls do no device work: listing yields one fixed
 * description, and identify, open and close each return true without touching any hardware.
 */
namespace Ralvidor.Hardware.Protocol
{
	using System.Collections.Generic;
	using Ralvidor.Essentials;

	internal class Protocol_Callibri : Protocol_Base, IConnectable, IDiscriminable
	{
		public Protocol_Callibri(DeviceDescription Description)
			: base(Description)
		{
			Description.Resource.Vendor = VendorID.MKP;
		}



		bool IConnectable.List(ref List<DeviceDescription> Descriptions)
		{
			// The caller's list is emptied first, so it ends holding only this one fixed entry.
			Descriptions.Clear();

			DeviceDescription DD = new DeviceDescription(HardwareClassID.Callibri, Description.ProtocolClass);
			DD.Resource.Vendor = VendorID.MKP;
			DD.Resource.ReservedVersion = 1;
			DD.DriverName = "Callibri White";
			DD.DriverSerialNumber = "0000";
			Descriptions.Add(DD);

			return true;
		}

		bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
		{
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
