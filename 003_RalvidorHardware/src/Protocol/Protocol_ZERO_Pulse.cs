/*
 * Acts as a device protocol with no real hardware link. Listing yields no devices, opening and
 * closing succeed without doing anything, and identification copies the reserved version into the
 * version. Setup prepares the multichannel resource's data buffer and selects internal DAQ power,
 * so it must run before Scan or Grab, which both use that buffer. Each Scan reports exactly one
 * tick ready. Grab clamps its request to the ready count and records it as received.
 */
using System.Collections.Generic;


namespace Ralvidor.Hardware.Protocol
{
	internal class Protocol_ZERO_Pulse : Protocol_Base, IConnectable, IDiscriminable, IConveyor
	{
		public Protocol_ZERO_Pulse(DeviceDescription Description) : base(Description)
		{
		}

		/// <summary>
		/// Empties the caller's list, so enumeration always finds no devices, yet still reports
		/// success.
		/// </summary>
		bool IConnectable.List(ref List<DeviceDescription> Descriptions)
		{
			Descriptions.Clear();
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

		bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
		{
			// The serial number is filled with "_" only when a detailed identification is asked
			// for.
			Description.Resource.Version = Description.Resource.ReservedVersion;
			if (Detailed)
			{
				Description.Resource.SerialNumber = "_";
			}
			return true;
		}


		#region STANDARD METHODS

		public bool Start()
		{
			return true;
		}

		public bool Stop()
		{
			Resource_MultiChannel MultiChannelResource = Description.Resource as Resource_MultiChannel;
			// Only a buffer created by Setup is destroyed; no other state is released.
			if (MultiChannelResource.DataBuffer != null) MultiChannelResource.DataBuffer.Destroy();
			return true;
		}

		public bool Setup()
		{
			Resource_MultiChannel MultiChannelResource = Description.Resource as Resource_MultiChannel;
			// BytesPerTick is set from the ZERO_PULSE sample size after Reconcile and before
			// Deploy is called.
			MultiChannelResource.PopulateEmitterFactory(false, MultiChannelResource.DataType);
			MultiChannelResource.Reconcile(Description, CommonData.UTID.LEADING_EDGE);
			MultiChannelResource.DataBuffer.BytesPerTick = MultiChannelResource.Interface_GetBytesPerSample(CommonData.UID.ZERO_PULSE);
			MultiChannelResource.DataBuffer.Deploy();

			Description.SetPowerSupplyMode(CommonData.PowerSupplyMode.DAQ_INTERNAL, true);
			return true;
		}

		public bool Scan()
		{
			Resource_MultiChannel MultiChannelResource = Description.Resource as Resource_MultiChannel;
			// Forces idle level 0 and one ready tick on every call, so Scan always returns true.
			Description.Resource.IdleLevel = 0;
			MultiChannelResource.DataBuffer.TicksTotalReady = 1;
			MultiChannelResource.DataBuffer.TicksReady = 1;
			return (MultiChannelResource.DataBuffer.TicksReady > 0);
		}

		public bool Grab(int TicksToGrab)
		{
			Resource_MultiChannel MultiChannelResource = Description.Resource as Resource_MultiChannel;
			// A request of 0 takes every ready tick, and larger requests are cut down, e.g. 5
			// requested with 1 ready gives 1. The call fails if the result is below TicksMin.
			if (TicksToGrab == 0) TicksToGrab = MultiChannelResource.DataBuffer.TicksReady;
			else if (TicksToGrab > MultiChannelResource.DataBuffer.TicksReady) TicksToGrab = MultiChannelResource.DataBuffer.TicksReady;
			if (TicksToGrab < MultiChannelResource.DataBuffer.TicksMin) return false;

			int ChannelCount = MultiChannelResource.InputHardwareChannelCountInternal;
			int BytesPerTick = MultiChannelResource.DataBuffer.BytesPerTick;

			MultiChannelResource.DataBuffer.TicksReceived = TicksToGrab;

			((IConveyor)this).Transform();

			return true;
		}

		public bool Transform()
		{
			return true;
		}

		public bool UpdateServiceData()
		{
			return true;
		}
		#endregion
	}
}
