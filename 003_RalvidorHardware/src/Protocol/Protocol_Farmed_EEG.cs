/*
 * Drives an EEG amplifier reached through a COM-port dongle, covering listing, opening,
 * identification and the acquisition cycle. Open creates the communications object that Identify,
 * Setup, Start, Scan and Stop use, and Setup creates the FIFO that Scan, Grab and Transform read,
 * so Open and Setup must come first. Each Scan reads whatever bytes the dongle has into the FIFO
 * and counts whole ticks. Grab takes some of those ticks, drops any still due for skipping, and
 * Transform copies their channel values into the output buffer while checking a tick counter that
 * wraps at 256. In AP50 mode, Setup also prepares an impedance accumulator that UpdateServiceData
 * turns into per-electrode values.
 */
namespace Ralvidor.Hardware.Protocol
{
	using System;
	using System.Collections.Generic;
	using Ralvidor.Essentials;
	using Ralvidor.Essentials.Smart;
	using Ralvidor.Hardware.Common;
	using Ralvidor.Hardware.Protocol.Farmed;

	internal class Protocol_Farmed_EEG : Protocol_Base, IConnectable, IDiscriminable, IConveyor
	{
		// Dongle communications object
		private FarmedCommunications fcomm;

		// The buffer that keeps the receiving data.
		private FarmedFIFOBuffer fifo;

		// Number of read retries
		private const int ReadRetryCount = 20;

		// Expected value of the next tick counter
		private uint RequiredIndicator;

		// Buffer accumulating data for impedance calculation
		protected ImpedanceAccumulatorBuffer ImpBuffer;

		// FIFOLength should handle the requirement over hour record
		private int FIFOLength = 6000000;

		/// <summary>
		/// Outcome of one read in GetAvailableData; Scan maps each non-OK value to its own HAL
		/// error code.
		/// </summary>
		public enum GetAvailableStatus
		{
			OK = 0,
			Fail = 1,
			Exceed = 2,
			Exception = 3
		}
		public Protocol_Farmed_EEG(DeviceDescription Description)
			: base(Description)
		{
			// The vendor, intervals and buffer length are set only when the resource is
			// multichannel; other resources are left as given.
			if (this.Description.Resource is Resource_MultiChannel)
			{
				Description.Resource.Vendor = VendorID.Farmed;
				(this.Description.Resource as Resource_MultiChannel).PowerUpInterval = 0;
				(this.Description.Resource as Resource_MultiChannel).IdleInterval = 500;
				(this.Description.Resource as Resource_MultiChannel).DataBuffer.SetDefaultLength();
			}
		}

		bool IConnectable.List(ref List<DeviceDescription> Descriptions)
		{
			Descriptions.Clear();

			List<PNPEnumerator.PNPPort> ports = PNPEnumerator.GetPlugAndPlayPortList(true);

			// An empty port list is reported as EnumerateNoDevices; otherwise the ref list is
			// replaced by a new one converted from the ports, not filled in place.
			if (ports.Count == 0)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.EnumerateNoDevices);
				return false;
			}

			Descriptions = PNPEnumerator.PortListToDevicedescriptionList(ports, ProtocolClassID.EEG, ProtocolMode.Hybrid);

			return true;
		}

		bool IConnectable.Open()
		{
			// The address is upper-cased before the check, so "com3" passes as "COM3"; a blank or
			// non-COM address fails with Open_ParseFail before any port is opened.
			string comPortString = Description.Address.ToUpper();
			if (string.IsNullOrWhiteSpace(comPortString) || !comPortString.StartsWith("COM"))
			{
				HALError.AssignCoreCode(HALCoreErrorCode.Open_ParseFail);
				return false;
			}

			fcomm = new FarmedCommunications(comPortString);

			if (!fcomm.Open())
			{
				HALError.AssignCoreCode(HALCoreErrorCode.Open_DirectFail);
				return false;
			}
			return true;
		}

		bool IConnectable.Close(bool ShutDown)
		{
			// Closing when Open never created the communications object counts as success; a
			// failed disconnect is both recorded as CloseFail and returned.
			if (fcomm == null)
			{
				return true;
			}

			bool opres = fcomm.Disconnect();
			if (!opres)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.CloseFail);
			}

			return opres;
		}

		bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
		{
			// Needs the object made by Open. An unparsable version string leaves the version at 0;
			// detailed mode also takes the minor version from the flash data field and the serial
			// number from the unique ID.
			if (fcomm.ReadInfo())
			{
				int fwV = 0;
				int.TryParse(fcomm.firmware_version, out fwV);
				Description.Resource.Version = fwV;

				if (Detailed)
				{
					Description.Resource.FirmwareVersionMajor = 0;
					int fwm = 0;
					int.TryParse(fcomm.flash_data, out fwm);
					Description.Resource.FirmwareVersionMinor = fwm;
					Description.Resource.SerialNumber = fcomm.unic_ID.ToString();
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Maps gain index 1 to 7 onto factors 1, 2, 4, 6, 8, 12 and 24; any other index, including
		/// 0, also gives 24. Example: index 3 gives factor 4.
		/// </summary>
		private int GainIndexToGainFactor(int GainIndex)
		{
			switch (GainIndex)
			{
				case 1: return 1;				
				case 2: return 2;				
				case 3: return 4;				
				case 4: return 6;				
				case 5: return 8;				
				case 6: return 12;				
				case 7: return 24;				
			}
			return 24;
		}

		bool IConveyor.Setup()
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

			bool res = true;

			// Device-specific
			res = (Description.Resource as Resource_MultiChannel).PopulateEmitterFactory(true, Resource.DataType);

			Resource.Reconcile(Description, UTID.Binary);

			// Acquire some variables for future use of the class.
			int rinput = Resource.InputHardwareChannelCountInternal;

			// Prepare the amount of memory required to keep "batch" number of samples
			Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(UID.Signal_Direct_Farmed);

			// The skip counter starts at the configured skip count, and Grab counts it down before
			// any ticks reach Transform.
			Resource.DataBuffer.TicksWaitingToSkip = Resource.DataBuffer.TicksSkip;

			Resource.DataBuffer.Deploy();

			// Only AP50 data gets an impedance buffer; for other types both the buffer and the
			// impedance array are cleared, which makes UpdateImpedanceServiceData return at once.
			if(Description.Resource.DataType == InputDataType.AP50)
			{
				PrepareImpedanceBuffer(Resource);
			}
			else
			{
				ImpBuffer = null;
				Resource.ImpedanceArray = null;
			}


			// Setup the device
			FarmedSettings FS = new FarmedSettings();

			int EEGGainCode = Resource.EmitterFactory.GainCodeEEG;
			if (EEGGainCode == 0) { EEGGainCode = 6; }

			int ExpGainCode = Resource.EmitterFactory.GainCodePoly;
			if (ExpGainCode == 0) { ExpGainCode = 6; }


			// Setup the gain of the device. This property is driver-specific,
			// so its not available in device independent descriptors.
			EEGGainCode = 3;
			// Both codes end as 3 whatever the factory held, so the device gets factor 4 for both
			// gain fields and UnitsPerSample below follows code 3.
			ExpGainCode = 3;

			FS.gain = GainIndexToGainFactor(EEGGainCode);
			FS.exgain = GainIndexToGainFactor(ExpGainCode);

			//That's hack
			foreach (EmitterDescription curEmDescr in Resource.EmitterFactory)
			{
				// Poly inputs take units per sample from the Poly gain code and every other
				// emitter from the EEG code, keeping scaling in step with the gains sent to the
				// device.
				if(UIDDefaultsEx.GetType(curEmDescr.UID) == UTID.PolyIn)
					curEmDescr.UnitsPerSample = SmartConst.GetStandardUnitsPerSample(ExpGainCode);
				else
					curEmDescr.UnitsPerSample = SmartConst.GetStandardUnitsPerSample(EEGGainCode);
			}
			
			// Setup the frequency.
			FS.sampling_rate = (int)Resource.EmitterFactory.SamplingFrequency;

			// In test mode the device generates an auto-increment signal.
			FS.test_signal = Resource.TestSignal;

			// Activate the aquisition reference mode.
			switch (Resource.EmitterFactory.RefMode)
			{
				// Zero, and any mode not listed, send reference mode 0.
				case ReferentOperationMode.Zero:
				default:
					FS.reference_mode = 0;
					break;
				case ReferentOperationMode.Auto:
					FS.reference_mode = 1;
					break;
				case ReferentOperationMode.SelRef:
					FS.reference_mode = 2;
					break;
				case ReferentOperationMode.Driven:
					FS.reference_mode = 3;
					break;
			}


			FS.leadoff_mode = false;

			// Lead-off mode is on only for AP50 data, matching the impedance buffer prepared
			// above.
			if (Description.Resource.DataType == InputDataType.AP50)
			{
				FS.leadoff_mode = true;
			}


			// Send settings

			if (!fcomm.SetSettings(FS))
			{
				return false;
			}

			// DRL power is marked enabled only after the device accepted the settings; a rejected
			// send returns false before this and before the FIFO exists.
			Description.SetPowerSupplyMode(PowerSupplyMode.DRLEnabled, true);

			// A new FIFO is made on every Setup, dropping bytes from any earlier session; its tick
			// count follows the buffer's maximum batch.
			fifo = new Farmed24_FIFOBuffer(FIFOLength);
			fifo.SetDataTickCount(Resource.DataBuffer.TicksMax);

			ClearTransformParameters();

			return res;
		}

		bool IConveyor.Start()
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

			// Timers are enabled only after the device accepted the start command with the
			// test-signal flag.
			if (!fcomm.Start(Resource.TestSignal))
			{
				return false;
			}

			EnableTimers();

			return true;
		}

		bool IConveyor.Stop()
		{
			bool bRes = false;
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
			// disable all timers
			DisableTimers();
			// Disable communications with device
			fcomm.Stop();
			// invalidating cache
			if (Resource.DataBuffer != null)
			{
				// The data buffer is destroyed here, so Setup, which calls Deploy, must run again
				// before the next acquisition.
				Resource.DataBuffer.Destroy();
			}
			return bRes;
		}

		/// <summary>
		/// Reads the available data from the device and
		/// stores it in the FIFO buffer.
		/// </summary>
		/// <param name="buffer">Destination buffer.</param>
		/// <param name="AvailableForRead">Number of bytes available in the FIFO buffer.</param>
		private GetAvailableStatus GetAvailableData(byte[] buffer, ref uint AvailableForRead)
		{
			try
			{
				// A negative count is a failure and zero means nothing arrived; on zero,
				// AvailableForRead keeps the caller's value, which Scan sets to 0, so that Scan
				// reports no ready ticks even if the FIFO still holds bytes.
				int retVal = fcomm.ReadData(buffer);
				if (retVal < 0)
				{
					return GetAvailableStatus.Fail;
				}
				if (retVal == 0)
				{
					return GetAvailableStatus.OK;
				}
				fifo.Write(buffer, retVal);
			}
			catch (Exception)
			{
				return GetAvailableStatus.Exception;
			}

			// After a non-empty read the count covers every unread byte in the FIFO, not only the
			// bytes just written.
			AvailableForRead = (uint)fifo.AvailableBytes;
			return GetAvailableStatus.OK;
		}

		bool IConveyor.Scan()
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
			// TicksReceived is zeroed so that a scan finding nothing leaves no stale count for
			// Transform.
			Resource.DataBuffer.TicksReceived = 0;
			uint AvailableBytes = 0;
			GetAvailableStatus gas = GetAvailableData(Resource.DataBuffer.DataIn, ref AvailableBytes);

			switch (gas)
			{
				case GetAvailableStatus.OK:
				break;
				case GetAvailableStatus.Fail:
				HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
				return false;
				case GetAvailableStatus.Exceed:
				HALError.AssignCoreCode(HALCoreErrorCode.ScanRetryExceed);
				return false;
				case GetAvailableStatus.Exception:
				HALError.AssignCoreCode(HALCoreErrorCode.ScanException);
				return false;
				default:
				break;
			}



			// Check the buffer overrun
			if (AvailableBytes > ((FIFOLength - fifo.WholeTickSize)))
			{
				// Overflow is raised once less than one whole tick of room remains. Example: with
				// 6000000 bytes and an 80-byte tick, more than 5999920 buffered bytes fails.
				HALError.AssignCoreCode(HALCoreErrorCode.Overflow);
				return false;
			}

			int tick_size = fifo.WholeTickSize;

			// Only whole ticks count; a partial tick stays in the FIFO for the next scan. Example:
			// 1000 bytes at 80 bytes per tick gives 12 ticks.
			int whole_ticks = (int)AvailableBytes / tick_size;

			int readyTicks = 0;
			// Below TicksMin nothing is marked ready; otherwise all whole ticks are ready up to
			// TicksMax (12 available with TicksMax 10 gives 10), and the idle level is reset.
			if (whole_ticks >= Resource.DataBuffer.TicksMin)
			{
				// If there is a minimum number of ticks in the buffer - take
				// what is needed, but to accomplish the condition below
				readyTicks = whole_ticks;

				if (readyTicks > Resource.DataBuffer.TicksMax)
				{
					readyTicks = Resource.DataBuffer.TicksMax;
				}
				Description.Resource.IdleLevel = 0;
			}
			// useful always, skipped by age
			Resource.DataBuffer.TicksTotalReady = whole_ticks;

			// for display and streaming
			Resource.DataBuffer.TicksReady = readyTicks;

			return (Resource.DataBuffer.TicksReady > 0);
		}

		bool IConveyor.Grab(int TicksToGrab)
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

			// Zero asks for every ready tick; larger requests are clamped to the ready count, and
			// a result below TicksMin grabs nothing and returns false.
			if (TicksToGrab == 0)
			{
				TicksToGrab = Resource.DataBuffer.TicksReady;
			}
			else
			{
				if (TicksToGrab > Resource.DataBuffer.TicksReady)
				{
					TicksToGrab = Resource.DataBuffer.TicksReady;
				}
			}


			if (TicksToGrab < Resource.DataBuffer.TicksMin)
			{
				return false;
			}

			// Adjust the requested value of ticks. Do not
			// return more that currentry available.

			int tick_size = fifo.WholeTickSize;

			if ((TicksToGrab * tick_size) > fifo.AvailableBytes)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
				return true;
			}

			fifo.Read(TicksToGrab);
			Resource.DataBuffer.TicksReceived = TicksToGrab;

			// While ticks remain to skip, the grabbed ticks are read out of the FIFO but the
			// received count is zeroed, so Transform copies nothing; the counter can drop below
			// zero when a batch exceeds the remainder.
			if (Resource.DataBuffer.TicksWaitingToSkip > 0)
			{
				Resource.DataBuffer.TicksWaitingToSkip -= Resource.DataBuffer.TicksReceived;
				Resource.DataBuffer.TicksReceived = 0;
			}

			(this as IConveyor).Transform();

			// After a tick miss the expected counter is cleared so the next tick resynchronizes,
			// and this batch reports no received ticks.
			if (HALError.CoreCode == HALCoreErrorCode.TickMiss)
			{
				RequiredIndicator = 0;
				Resource.DataBuffer.TicksReceived = 0;
			}

			return true;
		}

		bool IConveyor.UpdateServiceData()
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

			// Device-specific
			if (Resource.DataType == InputDataType.AP50)
			{
				UpdateImpedanceServiceData(ImpBuffer, Resource);
			}

			return true;
		}

		/// <summary>
		/// Resets the auxiliary state and sets the expected counter to 0, which makes Transform
		/// adopt the next tick's counter as the start of a new sequence.
		/// </summary>
		private void ClearTransformParameters()
		{
			AuxState = AuxiliaryConnectionState.Undetermined;
			RequiredIndicator = 0;
		}

		bool IConveyor.Transform()
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

			// Acquire some variables for future use of the class.
			int datalenticks = Resource.DataBuffer.TicksReceived;
			int iinput = Resource.InputHardwareChannelCountInternal;

			int outindex = 0;

			// Avoid overwriting the EEG or POLY IN when the resource hardware channel count is corrupted
			int outlength = Resource.DataBuffer.DataOut.Length;

			int xinput = Resource.InputHardwareChannelCountExternal;

			for (int pos = 0; pos < datalenticks; pos++)
			{
				uint counter = fifo.GetCounter(pos);
				// An expected value of 0 means unsynchronized, so the current counter is adopted;
				// otherwise a mismatch stops the batch with TickMiss. The value then advances and
				// wraps at 256, so after counter 255 it becomes 0 and the following tick is
				// adopted again.
				if (RequiredIndicator != 0)
				{
					if (RequiredIndicator != counter)
					{
						HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
						return false;
					}
				}
				else
				{
					RequiredIndicator = counter;
				}
				RequiredIndicator += 1;
				if (RequiredIndicator == 256)
				{
					RequiredIndicator = 0;
				}

				int[] arr = fifo.GetDataInts(pos);

				// Each tick writes iinput values at a stride of the external channel count.
				// Example: external 24, internal 21, tick 2 fills indices 48 to 68 and leaves 69
				// to 71 untouched; indices past the output length are dropped.
				for (int adca = 0; adca < iinput; adca++)
				{
					// Copy the whole block of acquired data ignoring RTC.
					int value = arr[adca];
					outindex = (pos * xinput) + adca;
					if (outindex < outlength)
					{
						Resource.DataBuffer.DataOut[outindex] = value;
					}
				}
			}

			return true;
		}
		protected void PrepareImpedanceBuffer(Resource_MultiChannel Resource)
		{
			// Every emitter is given the factory's sampling frequency before the impedance buffer
			// is built.
			foreach (EmitterDescription ed in Resource.EmitterFactory)
			{
				ed.SamplingFrequency = Resource.EmitterFactory.SamplingFrequency;
			}

			// The accumulator is sized at half the sampling frequency (250 Hz gives 125), with one
			// column per external input channel.
			int TickFrequency = (int)(Resource.EmitterFactory.SamplingFrequency / 2);

			int InpChCount = Resource.InputHardwareChannelCountExternal;

			ImpBuffer = new ImpedanceAccumulatorBufferRMS(TickFrequency, InpChCount);

			// Prepare controlled ImpedanceArray 
			Resource.ImpedanceArray = new ImpedanceElementArray(Resource.EmitterFactory.ElectrodeList, null, 0);
			for (int i = 0; i < Resource.EmitterFactory.EmitterCount; i++)
			{
				EmitterDescription ed = Resource.EmitterFactory.GetEmitterDescription(i);
				UID RealUID = ed.UID;
				// Each element carries the remapped UID, the emitter index looked up by the real
				// UID, -1 for findex and a one-based hardware index.
				UID ZaggedElectrodeUIDValue = Resource.GetRemappedUID(RealUID);
				int eindex = Resource.EmitterFactory.GetEmitterDescriptionIndex(RealUID);
				int findex = -1;
				int hindex = ed.HardwareIndex + 1;

				ImpedanceElement el = new ImpedanceElement(ZaggedElectrodeUIDValue, eindex, findex, hindex);

				Resource.ImpedanceArray.Add(el);
			}
			Resource.ImpedanceArray.PrepareIndices();
		}
		protected virtual void UpdateImpedanceServiceData(ImpedanceAccumulatorBuffer ImpBuffer, Resource_MultiChannel Resource)
		{
			// Non-AP50 setups leave the buffer null, so nothing is updated.
			if (ImpBuffer == null)
			{
				return;
			}

			// 4. By now we got accumulated amplitudes as the electrode-btype array of values
			ImpBuffer.RecalculateImpedanceAmplitudes(Resource);

			// 5. Convert amplitudes to impedance
			Resource.GetImpedanceCalculationModel().AmplitudesToImpedances(Resource);

			// 6. Update impedance info to the whole impedance array
			if (Resource.ImpedanceArray != null)
			{
				foreach (ImpedanceElement ie in Resource.ImpedanceArray)
				{
					EmitterDescription ed = null;
					// Elements whose emitter index is -1 are left unchanged.
					if (ie.EmitterIndex != -1)
					{
						ed = Resource.EmitterFactory.GetEmitterDescription(ie.EmitterIndex);

						double amplitude = ed.AmplitudeValue;

						// The amplitude a becomes 204 * a / (4896 - a) - 15, with any negative
						// result stored as 255. Example: a = 2448 gives 204 - 15 = 189; a = 0
						// gives -15, stored as 255.
						double AP50 = amplitude / (4896 - amplitude);
						AP50 = 204 * AP50;
						AP50 = AP50 - 15;
						if (AP50 < 0) AP50 = 255;

						ed.ImpedancePreliminaryValue = AP50;
						ed.ImpedanceResultValue = AP50;

						if (ed != null)
						{
							ie.PreliminaryValue = ed.ImpedancePreliminaryValue;
							ie.ResultValue = ed.ImpedanceResultValue;
						}
					}
				}
			}
		}
	}
}
