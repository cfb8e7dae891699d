// Stand-in for the BTHLEFW Bluetooth LE library: the states a scanner or a device reports.
namespace BTHLEFW
{
	/// <summary>
	/// OK is 0, so a device error state compared with 0 means "no error".
	/// </summary>
	public enum BLEErrorState
	{
		OK = 0,
		None,
		Unknown,
		Closed,
		NotOnline,
		Searching,
		Busy1,
		Busy2,
		BusyNoAccess,
		ConnectFail,
		ConnectionLost,
		ConnectExceptionAccessDenied,
		ConnectExceptionDeviceNotFound,
		ConnectExceptionFileNotFound,
		ConnectExceptionGeneralException,
		ConnectExceptionInvalidPointer,
		ConnectExceptionNotSupported,
		ConnectExceptionTimeOut,
		ConnectExceptionTooMuchConnections,
		WinRTError,
		WinRTDeviceNotAccessGranted,
		WinRTGattCommunicationStatusUnreachable,
		WinRTGattCommunicationStatusProtocolError,
		WinRTGattCommunicationStatusAccessDenied,
		WinRTTimeOut,
		WinRTNoServices,
		WinRTNoCharacteristics,
		WinRTRadioStateNotAccessGranted,
		WinRTAdapterWatcherStartFail,
		WinRTAdapterWatcherStopFail,
		WinRTScanStatusUnspecified,
		ScanStartFail,
		ScanNotAvailableErrorState,
		WrongScanState,
		OsNotConforming,
	}

	/// <summary>
	/// Failures of the device object itself, in the same number space as BLEErrorState.
	/// </summary>
	public enum DeviceErrorState
	{
		/// <summary>
		/// The native Bluetooth runtime or adapter could not be reached.
		/// </summary>
		Open_NativeFail = 512,
	}

	public enum BLEScanMode
	{
		Unknown = 0,
		BLE_DISCOVERY_SCAN,
	}

	[System.Flags]
	public enum OperationFlags
	{
		None = 0,
		ForceRead = 0x1,
		EnableNotify = 0x2,
		TransmitOperationSync = 0x4,
		MakeThreadSafe = 0x8,
		Detailed = 0x10,
		Transactional = 0x20,
		KEEP_RESULT_FORMAT = 0x40,
		RESULT_AS_BYTE = 0x80,
		View = 0x100,
	}

	/// <summary>
	/// Helpers imported with "using static".
	/// </summary>
	public static class BLECore
	{
		/// <summary>
		/// Errors of the Bluetooth runtime, in the same number space as BLEErrorState.
		/// </summary>
		public enum BLERuntimeErrorCode
		{
			/// <summary>
			/// The runtime gave no answer: no adapter is present.
			/// </summary>
			Unknown = DeviceErrorState.Open_NativeFail,
		}
	}

	/// <summary>
	/// Error code of a device: a BLEErrorState, or a DeviceErrorState or BLERuntimeErrorCode
	/// outside that enum's range; it converts to each of them and to int.
	/// </summary>
	public struct BLEDeviceErrorCode
	{
		readonly int code;

		internal BLEDeviceErrorCode(int code)
		{
			this.code = code;
		}

		public static implicit operator int(BLEDeviceErrorCode e) { return e.code; }
		public static implicit operator BLEErrorState(BLEDeviceErrorCode e) { return (BLEErrorState)e.code; }
		public static implicit operator DeviceErrorState(BLEDeviceErrorCode e) { return (DeviceErrorState)e.code; }
		public static implicit operator BLECore.BLERuntimeErrorCode(BLEDeviceErrorCode e) { return (BLECore.BLERuntimeErrorCode)e.code; }

		public override string ToString()
		{
			if (System.Enum.IsDefined(typeof(BLEErrorState), code))
				return ((BLEErrorState)code).ToString();
			return ((DeviceErrorState)code).ToString();
		}
	}
}
