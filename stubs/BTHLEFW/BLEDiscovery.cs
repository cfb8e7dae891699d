// Stand-in for the BTHLEFW Bluetooth LE library: a scan on this machine, which has no Bluetooth
// radio, ends at once and detects no device.
using System.Collections.Generic;

namespace BTHLEFW
{
	public class BLEDeviceDescription
	{
		public BLEDeviceDescription(ulong Address, string Name, int SignalStrength)
		{
			this.Address = Address;
			this.Name = Name;
			this.SignalStrength = SignalStrength;
		}

		public ulong Address { get; private set; }
		public string Name { get; private set; }
		public int SignalStrength { get; private set; }
	}

	public class BLEDiscovery
	{
		readonly List<BLEDeviceDescription> detected = new List<BLEDeviceDescription>();

		public BLEDiscovery(BLEScanMode Mode)
		{
			ErrorState = BLEErrorState.Unknown;
		}

		public BLEErrorState ErrorState { get; private set; }

		/// <summary>
		/// No advertisement can arrive, so the scan is complete as soon as it starts.
		/// </summary>
		public void ScanStart()
		{
			detected.Clear();
			ErrorState = BLEErrorState.OK;
		}

		public void ScanStop()
		{
		}

		public void ScanDispose()
		{
			detected.Clear();
		}

		public List<BLEDeviceDescription> GetDetectedDevices()
		{
			return new List<BLEDeviceDescription>(detected);
		}
	}
}
