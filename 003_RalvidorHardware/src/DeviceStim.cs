/*
 * Device front end for stimulator hardware: each call checks the open and power state kept by
 * DeviceBase, then forwards to the capability interface the Protocol object implements.
 */
using System.Runtime.Remoting.Lifetime;

namespace Ralvidor.Hardware
{
	public class DeviceStim : DeviceBase
	{
		/// <summary>
		/// Requires the device to be opened, and also powered when the protocol is IPowerable;
		/// after that it returns true whatever Select and Play return, even when Protocol is no
		/// IPlayer.
		/// </summary>
		public bool Play(int MemoryIndex)
		{
			if(!opened) return SetError(HALErrorCode.NotOpened,ActiveDeviceDescription);
			if(Protocol is IPowerable)
				if(!powered) return SetError(HALErrorCode.NotPowered,ActiveDeviceDescription);

			if(Protocol is IPlayer)
			{
				(Protocol as IPlayer).Select(MemoryIndex);
				(Protocol as IPlayer).Play();
			}
			return true;
		}
		public bool SetVolume(int VolumeLeft, int VolumeRight) 
		{
			if(!opened) return SetError(HALErrorCode.NotOpened,ActiveDeviceDescription);
			if(Protocol is IPowerable)
				if(!powered) return SetError(HALErrorCode.NotPowered,ActiveDeviceDescription);

			if(Protocol is IPlayer)
			{
				if((Protocol as IPlayer).SetVolume(VolumeLeft, VolumeRight))
					return true;
			}
			return false;

		}
		public bool ReadMemory(ref byte[] buffer, int MemoryIndex) {return false;}
		/// <summary>
		/// Only audio-class devices with an ITransmitter protocol can be written; any other case
		/// returns false without recording an error.
		/// </summary>
		public bool WriteMemory(byte[] buffer, int Count, int MemoryIndex) 
		{
			if(ActiveDeviceDescription.HardwareClass == HardwareClassID.AUDIO)
			{
				if(Protocol is ITransmitter)
				{
					if(!(Protocol as ITransmitter).Send(buffer, Count, MemoryIndex)) 
						return SetError(HALErrorCode.MemoryWriteFail,ActiveDeviceDescription);
					return true;
				}
			}
			return false;
		}
	}
}
