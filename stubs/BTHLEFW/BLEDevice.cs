// Stand-in for the BTHLEFW Bluetooth LE library: a device object that cannot connect on this
// machine, which has no Bluetooth adapter; every transfer fails as not online.
using System;
using System.Text;

namespace BTHLEFW
{
	public class CharacteristicValueChangedEventArgs : EventArgs
	{
		public int Code { get; set; }
		public byte[] Data { get; set; }
		public DateTimeOffset TimeStamp { get; set; }
	}

	/// <summary>
	/// One read request; the result bytes stay null until a read completes.
	/// </summary>
	public class TransmitOperation
	{
		public TransmitOperation()
		{
		}

		public TransmitOperation(int Tag)
		{
		}

		public byte[] ByteBuffer { get; internal set; }

		/// <summary>
		/// First result byte, or 0 when nothing was read.
		/// </summary>
		public int GetByteResult()
		{
			return (ByteBuffer != null && ByteBuffer.Length > 0) ? ByteBuffer[0] : 0;
		}

		public string GetStringResult()
		{
			return ByteBuffer == null ? string.Empty : Encoding.UTF8.GetString(ByteBuffer).TrimEnd('\0');
		}

		public string GetByteResultAsString()
		{
			return ByteBuffer == null ? string.Empty : BitConverter.ToString(ByteBuffer);
		}
	}

	public class BLEDevice
	{
		BLEDeviceErrorCode errorState = new BLEDeviceErrorCode((int)BLEErrorState.NotOnline);

		readonly BLEDeviceDescription description;

		public BLEDevice(BLEDeviceDescription Description)
		{
			description = Description;
		}

		public bool Online { get; private set; }

		public BLEDeviceErrorCode ErrorState { get { return errorState; } }

		void SetError(int code)
		{
			errorState = new BLEDeviceErrorCode(code);
		}

		/// <summary>
		/// There is no adapter to connect through: fails with DeviceErrorState.Open_NativeFail.
		/// </summary>
		public bool Connect(EventHandler<CharacteristicValueChangedEventArgs> Handler, int TimeOut, bool Persistent)
		{
			Online = false;
			SetError((int)DeviceErrorState.Open_NativeFail);
			return false;
		}

		public void Disconnect(bool wait, OperationFlags Flags = OperationFlags.None)
		{
			Online = false;
			SetError((int)BLEErrorState.Closed);
		}

		bool Offline()
		{
			SetError((int)BLEErrorState.NotOnline);
			return false;
		}

		public bool Read(Guid Characteristic, TransmitOperation Operation, OperationFlags Flags) { return Offline(); }

		public bool Read(int ShortUUID, TransmitOperation Operation, OperationFlags Flags) { return Offline(); }

		public bool Write(Guid Characteristic, byte[] Data, OperationFlags Flags) { return Offline(); }

		public bool Subscribe(Guid Characteristic, int Code, OperationFlags Flags) { return Offline(); }

		public bool Subscribe(string CharacteristicDescription, int Code, OperationFlags Flags) { return Offline(); }

		public bool Unsubscribe(Guid Characteristic, OperationFlags Flags) { return Offline(); }

		public bool Unsubscribe(string CharacteristicDescription, OperationFlags Flags) { return Offline(); }
	}
}
