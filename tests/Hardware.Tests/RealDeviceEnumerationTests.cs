using System.Collections.Generic;
using Ralvidor.CommonData;
using Ralvidor.Hardware;
using Xunit;

namespace Hardware.Tests
{
	/// <summary>
	/// Enumerating the real-device protocols on a machine with no device and no vendor library:
	/// each one ends with an empty list and the code of the missing library or of no devices.
	/// </summary>
	public class RealDeviceEnumerationTests
	{
		[Theory]
		[InlineData(ProtocolClassID.PROTOCOL_RALVIDOR_FTDI, HALErrorCode.HAL_Library_FTDIFail)]
		[InlineData(ProtocolClassID.PROTOCOL_MKS_EEG, HALErrorCode.HAL_Library_NVXFail)]
		[InlineData(ProtocolClassID.PROTOCOL_SMART_REMOTE, HALErrorCode.HAL_Library_SmartFail)]
		[InlineData(ProtocolClassID.PROTOCOL_MKS_FLASH, HALErrorCode.EnumerateNoDevices)]
		[InlineData(ProtocolClassID.PROTOCOL_FARMED_BLE, HALErrorCode.EnumerateNoDevices)]
		public void Enumerate_FindsNoDevice_AndReportsWhy(ProtocolClassID protocol, HALErrorCode expected)
		{
			var device = new DeviceInput();
			var vendor = protocol == ProtocolClassID.PROTOCOL_FARMED_BLE ? VendorID.FARM : VendorID.Ralvidor;
			var list = new List<DeviceDescription>();

			Assert.False(device.Enumerate(vendor, HardwareClassID.EEG, protocol, ref list));
			Assert.Empty(list);
			Assert.Equal(expected, device.HALError.Code);
		}

		[Fact]
		public void MksEmgBle_OpenWithNoAdapterFails_AndCloseWithoutOpenSucceeds()
		{
			var d = new DeviceDescription(HardwareClassID.Signal_BLE, ProtocolClassID.MKS_EMG16, Ralvidor.Essentials.ProtocolMode.EEG) { Address = "123456789" };
			Assert.False(((IConnectable)new Ralvidor.Hardware.Protocol.Protocol_MKS_EMG_BLE(d)).Open());

			var unopened = new DeviceDescription(HardwareClassID.Signal_BLE, ProtocolClassID.MKS_EMG16, Ralvidor.Essentials.ProtocolMode.EEG);
			Assert.True(((IConnectable)new Ralvidor.Hardware.Protocol.Protocol_MKS_EMG_BLE(unopened)).Close(false));
		}
	}
}
