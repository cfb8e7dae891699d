/*
 * Drives a multichannel acquisition device over an FTDI link through a FlowCoreFTDI packet core,
 * which Open creates and Close releases. Setup turns the resource settings into three mode bytes
 * and one stream accumulator, and Start sends those bytes in a start command and turns packet
 * parsing on. Each acquisition cycle then calls Scan to parse packets for about ScanTimeOut
 * milliseconds into the accumulator ring, Grab to choose how many ticks to take, and Transform to
 * copy them into the resource's output buffer while checking the sample counter. Identify, Send
 * and Receive use the same core for request/acknowledge exchanges, and impedance mode also drives
 * the device LEDs.
 */
using System;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Flow;
using System.Collections.Generic;
using Ralvidor.Hardware.Protocol.Flow;
using System.Threading;

namespace Ralvidor.Hardware.Protocol
{
	class Protocol_Ralvidor_FTDI_Flow_EEG : Protocol_Ralvidor_FTDI_Base, IConnectable, IPowerable, IDiscriminable, ITransmitter, IConveyor, IStimulationController
	{
		/// <summary>
		/// Milliseconds for which Scan keeps parsing packets, measured against
		/// Environment.TickCount.
		/// </summary>
		private int ScanTimeOut = 200;
		/// <summary>
		/// Stays null until Open succeeds, and is set back to null when binding fails, so the null
		/// checks in Identify, Send and Receive turn into a false result.
		/// </summary>
		FlowCoreFTDI Core;

		public Protocol_Ralvidor_FTDI_Flow_EEG(DeviceDescription Description)
			: base(Description)
		{
			// Timing, buffer length and vendor are set only when the resource is a
			// Resource_MultiChannel; any other resource is left as it is.
			if (Description.Resource is Resource_MultiChannel)
			{
				(Description.Resource as Resource_MultiChannel).PowerUpInterval = 1000;
				(Description.Resource as Resource_MultiChannel).IdleInterval = 500;
				(Description.Resource as Resource_MultiChannel).DataBuffer.SetDefaultLength();
				(Description.Resource as Resource_MultiChannel).Vendor = Ralvidor.CommonData.VendorID.Flow;
			}
		}

		/// <summary>
		/// Returns true whenever the core holds a non-OK code, and copies that code into HALError
		/// only for the five codes listed here; any other code still returns true but leaves
		/// HALError unchanged. Returns false when Core is null or its code is OK.
		/// </summary>
		private bool CheckErrorCode()
		{
			if (Core != null && Core.ErrorCode != CoreErrorCode.OK)
			{
				switch (Core.ErrorCode)
				{
					case CoreErrorCode.CloseFail:
						HALError.AssignCoreCode(HALCoreErrorCode.CloseFail);
						break;
					case CoreErrorCode.ReadFail:
						HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
						break;
					case CoreErrorCode.WriteFail:
						HALError.AssignCoreCode(HALCoreErrorCode.WriteFail);
						break;
					case CoreErrorCode.PugreFail:
						HALError.AssignCoreCode(HALCoreErrorCode.PurgeFail);
						break;
					case CoreErrorCode.AvailableFail:
						HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
						break;
				}
				return true;
			}
			return false;
		}

		#region IPowerable

		bool IPowerable.PowerOn()
		{
			return true;
		}

		bool IPowerable.PowerOff()
		{
			return true;
		}

		bool IPowerable.PowerUp()
		{
            // While UpdateLedStates has SendingLedState raised around its LED packet, this returns
            // true without sending the switch-detect broadcast.
            if (SendingLedState) return true;
            Core.SendControlPacket(NodeID.BROADCAST, NodeID.PRIMARY, CmdID.BLTCON_SW_DETECT, false, new byte[] { 0 });
			return true;
		}


		#endregion

		#region IConnectable
		bool IConnectable.List(ref List<DeviceDescription> Descriptions)
		{
			return ListFTDIDevices(ref Descriptions);
		}

		bool IConnectable.Open()
		{
			// The core is built only after the driver opens, and Assign binds it to the opened
			// ftdi handle; Create runs only when that binding succeeds.
			var Result = OpenDriver();
			Core = null;
			if (Result)
			{
				Core = new FlowCoreFTDI();
				Result = Core.Assign(ftdi);
				if (Result)
					Core.Create(Description);
				else
					Core = null;
			}
			if (!Result) CheckErrorCode();
			return Result;
		}

		bool IConnectable.Close(bool ShutDown)
		{
			if (Core != null)
			{
				// The core is torn down before CloseDriver so that it is released while the handle
				// it was bound to is still open.
				Core.Destroy(false);
				Core.Dismiss();
			}
			var Result = CloseDriver();
			if (!Result) CheckErrorCode();
			return Result;
		}

		#endregion

		#region IDiscriminable

		bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
		{
			// In detailed mode the FTDI serial is stored first and the firmware version is zeroed,
			// so 0.0 remains if no four-byte reply arrives later.
			if (Detailed)
			{
				string Serial;
				ftdi.GetSerialNumber(out Serial);
				Description.Resource.SetSerialNumber(Serial);
				Description.Resource.FirmwareVersionMajor = 0;
				Description.Resource.FirmwareVersionMinor = 0;
			}

			if (Core == null) return false;

			// Stream and poll parsing are turned off and stale input is purged, so the only
			// traffic waited on is the identify acknowledgement.
			Core.StreamPacketsEnabled = false;
			Core.PollPacketsEnabled = false;
			Core.CRCCheckEnabled = false;

			var deviceNodeID = NodeID.BROADCAST;
			Core.Purge();
			Core.ClearError();
			// SendControlPacket_ returns a transfer id, or -1 when sending fails; WaitAckPacket
			// then matches the reply against that id for up to 500 ms.
			var tmp = Core.SendControlPacket_(deviceNodeID, NodeID.PRIMARY, CmdID.BLTCON_IDENT_HARDWARE, false, new byte[] { 0 });
			var Result = tmp != -1;

			if (Result)
			{
				Result = false;
				byte[] Buffer = null;
				Core.WaitAckPacket(CmdID.BLTCON_IDENT_HARDWARE, tmp, 500, ref Buffer);
				if (Buffer != null)
				{
					Result = true;
					// Byte 0 of the reply is the hardware version; a four-byte reply also carries
					// firmware major and minor in bytes 1 and 2.
					var tempversion = (int)Buffer[0];
					Description.Resource.Version = tempversion;
					if (Detailed)
					{
						if (Buffer.Length == 4)
						{
							Description.Resource.FirmwareVersionMajor = Buffer[1];
							Description.Resource.FirmwareVersionMinor = Buffer[2];
						}
						// The driver serial number replaces the FTDI serial that was written at
						// the start of the method.
						Description.Resource.SetSerialNumber(Description.DriverSerialNumber);
					}
				}
				Core.Purge();
			}

			return Result;
		}
		#endregion

		#region IConveyor

		/// <summary>
		/// These three bytes are filled by Setup and sent by Start in this order: play mode,
		/// sampling-frequency code, reference code.
		/// </summary>
		private byte _PlayMode = 0;
		private byte _SamplingFrequencyMode = 0;
		private byte _ReferentOperationMode = 0;
		private bool POLYToEEGModeEnabled = false;
		bool IConveyor.Setup()
		{
			var res = Description.Resource as Resource_MultiChannel;
			res.EmitterFactory.SetExtraChannelConfigState(ExtraChannelConfig.POLYToEEG, false);
			res.EmitterFactory.SetExtraChannelConfigState(ExtraChannelConfig.EEGClosed, false);

			bool EEGStatus = true;
			bool ImpedancesValid = res.PopulateEmitterFactory(EEGStatus, res.DataType);

			res.Reconcile(Description, UTID.FLOW_NODE);
			POLYToEEGModeEnabled = false;
			// POLY-to-EEG mode is chosen only when the reconciled factory has the POLY flag and
			// the resource supports it; it selects play mode 3.
			if (res.EmitterFactory.IsExtraChannelConfigFlagSet(ExtraChannelConfig.POLY) && res.IsPolyToEEGSupported())
			{
				POLYToEEGModeEnabled = true;
			}

			res.Keyboard = new DeviceKeyboard();
			// Chatter count is 10 ms worth of ticks, for example 5 at 500 Hz. The key masks are
			// tested against the service word that Transform passes to CheckKeyStates.
			res.Keyboard.ChatterCount = (int)(res.EmitterFactory.SamplingFrequency / 100.0);
			res.Keyboard.AddKey(KeyCode.SwitchState, 0x40000);
			res.Keyboard.AddKey(KeyCode.ThresholdDown, 0x20000);
			res.Keyboard.AddKey(KeyCode.ThresholdUp, 0x10000);

			if (Description.Resource.DataType == InputDataType.Impedance)
			{
				// In impedance mode BION emitters are marked as not affected by the neutral
				// electrode; in other modes the impedance buffer and array are dropped.
				PrepareImpedanceBuffer(res);
				for (int i = 0; i < res.EmitterFactory.EmitterCount; i++)
				{
					var Description = res.EmitterFactory.GetEmitterDescription(i);
					if (Description.UID.IsBION()) Description.NeutralAffected = false;
				}
			}
			else
			{
				ImpBuffer = null;
				res.ImpedanceArray = null;
			}

			// Play modes are 0 for signal, 3 for POLY-to-EEG and 2 for impedance, and a test
			// signal (1) overrides the other two; unknown data types take the signal path.
			_PlayMode = (byte)0;
			switch (res.DataType)
			{
				case InputDataType.Signal:
				default:
					if (POLYToEEGModeEnabled)
					{
						_PlayMode = (byte)3;
					}
					else
					{
						_PlayMode = (byte)0;

					}
					if (res.TestSignal)
					{
						_PlayMode = (byte)1;
					}
					break;
				case InputDataType.Impedance:
					_PlayMode = (byte)2;
					break;
			}

			var delayticks = 0;

			// Codes 0 to 6 run from 16000 Hz down to 250 Hz, halving at each step. Any other
			// frequency is forced to 500 Hz with code 5, and 500 Hz is the only rate that gets a
			// 16-tick event delay.
			if (res.EmitterFactory.SamplingFrequency == 16000.0)
			{
				_SamplingFrequencyMode = (byte)0;
			}
			else if (res.EmitterFactory.SamplingFrequency == 8000.0)
			{
				_SamplingFrequencyMode = (byte)1;
			}
			else if (res.EmitterFactory.SamplingFrequency == 4000.0)
			{
				_SamplingFrequencyMode = (byte)2;
			}
			else if (res.EmitterFactory.SamplingFrequency == 2000.0)
			{
				_SamplingFrequencyMode = (byte)3;
			}
			else if (res.EmitterFactory.SamplingFrequency == 1000.0)
			{
				_SamplingFrequencyMode = (byte)4;
			}
			else if (res.EmitterFactory.SamplingFrequency == 500.0)
			{
				_SamplingFrequencyMode = (byte)5;
				delayticks = 16;
			}
			else if (res.EmitterFactory.SamplingFrequency == 250.0)
			{
				_SamplingFrequencyMode = (byte)6;
			}
			else
			{
				res.EmitterFactory.SamplingFrequency = 500.0;
				_SamplingFrequencyMode = 5;
				delayticks = 16;
			}

			// The delay buffer holds two seconds of ticks, which is 1000 at 500 Hz. Transform
			// passes each tick's event word through it when it is present.
			if (delayticks != 0)
				EventBuffer = new EventDelayBuffer((int)res.EmitterFactory.SamplingFrequency * 2, delayticks);
			else
				EventBuffer = null;

			// BipolarRef and DirectRef share code 8; an unlisted mode is reset to BipolarLeft with
			// code 0.
			switch (res.EmitterFactory.RefMode)
			{
				case ReferentOperationMode.BipolarLeft:
					_ReferentOperationMode = (byte)0;
					break;
				case ReferentOperationMode.BipolarRight:
					_ReferentOperationMode = (byte)1;
					break;
				case ReferentOperationMode.Bit10:
					_ReferentOperationMode = (byte)7;
					break;
				case ReferentOperationMode.BipolarRef:
				case ReferentOperationMode.DirectRef:
					_ReferentOperationMode = (byte)8;
					break;
				case ReferentOperationMode.BipolarVertical:
					_ReferentOperationMode = (byte)4;
					break;
				default:
					res.EmitterFactory.RefMode = ReferentOperationMode.BipolarLeft;
					_ReferentOperationMode = (byte)0;
					break;
			}

			var hc = res.InputHardwareChannelCountInternal;

			var bytesPerTick = res.Interface_GetBytesPerSample(UID.EEG_EEG_PLAY);
			res.DataBuffer.BytesPerTick = bytesPerTick;

			// ProcessStreamPacket counts TicksWaitingToSkip down from TicksSkip, and TicksMax caps
			// how many ticks one Scan offers.
			res.DataBuffer.TicksWaitingToSkip = res.DataBuffer.TicksSkip;
			res.DataBuffer.TicksMax = 1000;
			res.DataBuffer.Deploy();
			Core.StreamFactory.Clear();
			// When the Neutral flag is set, one emitter has no streamed channel, so the count
			// drops by one. The accumulator frame is five seconds of ticks, for example 2500 at
			// 500 Hz, with 7 service values per tick.
			bool isNeutralChannelData = res.EmitterFactory.IsExtraChannelConfigFlagSet(ExtraChannelConfig.Neutral);
			var servicchsize = 7;
			int channelcount = res.EmitterFactory.EmitterCount;
			if (isNeutralChannelData) channelcount--;
			int framesize = (int)(res.EmitterFactory.SamplingFrequency * (double)5);
			Core.StreamFactory.AddStreamAccumulator(ChannelStreamID.EEG, framesize, channelcount, servicchsize);

			// Resetting the counter means the first tick Transform reads seeds the expected sample
			// counter.
			requiredIndicator = 0;
			Description.SetPowerSupplyMode(PowerSupplyMode.MULTIPLIER_1X, true);
			// The return value is the impedance validity reported by PopulateEmitterFactory, not a
			// success flag for the whole setup.
			return ImpedancesValid;
		}

		bool IConveyor.Start()
		{
			// Stale input and the command counter are cleared before the start command carries the
			// three mode bytes from Setup.
			Core.Purge();
			Core.ClearCommandCounter();
			var tmp =
			Core.SendControlPacket(
				NodeID.BROADCAST,
				NodeID.PRIMARY,
				CmdID.BLTCON_SW_START,
				true,
				new byte[] { _PlayMode, _SamplingFrequencyMode, _ReferentOperationMode });
			Core.StreamPacketsEnabled = true;
			Core.PollPacketsEnabled = true;
			Core.AckPacketsEnabled = true;
			Core.ControlPacketsEnabled = true;
			Core.CRCCheckEnabled = false;
			// Parsing is enabled before the 20 ms pause; timers are enabled only when the start
			// command was sent.
			Thread.Sleep(20);
			var Result = tmp;
			if (Result)
			{
				EnableTimers();
				return Result;
			}
			else CheckErrorCode();
			return Result;
		}

		bool IConveyor.Stop()
		{
			Core.Purge();
			var tmp =
				Core.SendControlPacket(
					NodeID.BROADCAST,
					NodeID.PRIMARY,
					CmdID.BLTCON_SW_STOP,
					true,
					new byte[] { 0 });
			// Timers stop and the data buffer is destroyed, and the method reports true whatever
			// the stop command returned.
			DisableTimers();
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
			if (Resource.DataBuffer != null) Resource.DataBuffer.Destroy();
			return true;
		}
		#endregion

		#region IStimulationController
		bool IStimulationController.SetStimulation(StimulationSettings Settings)
		{
			// The third byte ORs the mode and pattern codes together, so their bits share one
			// byte; the power code is computed with a second argument of 0.
			var stimfreqcode = StimOperations.GetStimFreqCode(Settings.Frequency);
			var stimpwrcode = StimOperations.GetStimPowerCode(Settings.Power, 0);
			var stimmodecode = StimOperations.GetStimModeCode(Settings.Mode);
			var stimpatterncode = StimOperations.GetStimPatternCode(Settings.Pattern);
			Core.SendControlPacket(
				NodeID.BROADCAST,
				NodeID.PRIMARY,
				CmdID.BLTCON_SW_STIMULATE,
				false,
				new[] {
					stimfreqcode,
					stimpwrcode,
					(byte)(stimmodecode | stimpatterncode)
				}
			);
			return true;
		}
		#endregion

		#region ITransmitter

		bool ITransmitter.Init()
		{
			return false;
		}


		bool ITransmitter.Send(Byte[] buffer, int Count, int Index)
		{
			// Count and Index are not used; the whole buffer is sent.
			if (Core == null) return false;

			var Resource = Description.Resource;

			if (buffer == null) return false;
			Core.StreamPacketsEnabled = false;
			Core.PollPacketsEnabled = false;
			Core.CRCCheckEnabled = false;
			Core.Purge();
			Core.ClearError();
			int buffersize = buffer.Length;
			var bufArray = new byte[buffersize + 8];
			System.Buffer.BlockCopy(buffer, 0, bufArray, 8, buffersize);
			// The payload follows an 8-byte header in which only bytes 4 and 5 are set, holding
			// the length little-endian; for example, 300 bytes gives 44, 1. Lengths above 65535
			// keep only their low 16 bits.
			bufArray[0] = bufArray[1] = bufArray[2] = bufArray[3] = 0;
			bufArray[4] = (byte)(buffersize & 255);
			bufArray[5] = (byte)((buffersize & 65280) >> 8);
			bufArray[6] = bufArray[7] = 0;
			var deviceNodeID = NodeID.BROADCAST;
			var tmp =
				Core.SendControlPacket_(
					deviceNodeID,
					NodeID.PRIMARY,
					CmdID.BLTCON_REG_EXT_WRITE,
					false,
					bufArray);

			var Sent = tmp != -1;
			var Result = false;
			if (Sent)
			{
				byte[] retBuffer = null;
				var BLTCON_CMD_TOUT = 500;
				// Success needs both the acknowledgement and a non-null reply buffer within 500
				// ms; the input is purged afterwards whatever the outcome.
				var Writed = Core.WaitAckPacket(CmdID.BLTCON_REG_EXT_READ, tmp, BLTCON_CMD_TOUT, ref retBuffer);
				if (Writed && retBuffer != null) Result = true;
				Core.Purge();
			}

			return Result;
		}

		bool ITransmitter.Receive(ref Byte[] buffer, int Count, int Index)
		{
			if (Core == null) return false;

			var res = Description.Resource as Resource_MultiChannel;
			Core.StreamPacketsEnabled = false;
			Core.PollPacketsEnabled = false;
			Core.CRCCheckEnabled = false;
			Core.Purge();
			Core.ClearError();


			var rom = res.GetROMParameters();

			// The request uses the same 8-byte header as Send, and its length field asks for the
			// ROM parameter block's BufferLength.
			Byte[] sendBuff = new Byte[8] { 0, 0, 0, 0, 0, 0, 0, 0 };
			var sbsize = rom.BufferLength;
			sendBuff[4] = (byte)(sbsize & 255);
			sendBuff[5] = (byte)((sbsize & 65280) >> 8);
			sendBuff[6] = sendBuff[7] = 0;
			var DeviceNodeID = NodeID.BROADCAST;
			var TransferID =
				Core.SendControlPacket_(
					DeviceNodeID,
					NodeID.PRIMARY,
					CmdID.BLTCON_REG_EXT_READ,
					false,
					sendBuff);
			var Result = TransferID != -1;
			bool Readed = false;
			if (Result)
			{
				Byte[] rbuff = null;
				var BLTCON_CMD_TOUT = 1500;
				if (Core.WaitAckPacket(CmdID.BLTCON_REG_EXT_READ, TransferID, BLTCON_CMD_TOUT, ref rbuff))
				{
					if (rbuff != null)
						if (rbuff.Length == rom.BufferLength + 8)
						{
							bool ok = true;
							for (int i = 0; i < 8; i++)
							{
								if (sendBuff[i] != rbuff[i])
								{
									ok = false;
									break;
								}
							}
							if (ok)
							{
								buffer = new byte[rom.BufferLength];
								System.Buffer.BlockCopy(rbuff, 8, buffer, 0, rom.BufferLength);
								Readed = true;
							}
						}
				}
				Core.Purge();
			}
			return Readed;
		}


		#endregion

		#region Scenario

		bool IConveyor.Scan()
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

			// Every packet type is parsed during the scan, and CRC checking stays off as it does
			// elsewhere.
			Core.PollPacketsEnabled = true;
			Core.StreamPacketsEnabled = true;
			Core.CRCCheckEnabled = false;
			Core.AckPacketsEnabled = true;
			// Инициализация счетчика оставшихся миллисекунд.
			var t = Environment.TickCount;
			PacketBase p = null;
			// Принимаем пакеты в течение specified timeout.
			do
			{
				p = Core.ParseNextPacket();
				if (CheckErrorCode()) break;
				if (p == null) break;
				if (p.packetdata.header.PackType == PacketType.PACK_ASYNC_PERIODIC)
				{
					ProcessStreamPacket(Resource, p as PacketStream);
				}
				else
				{
					Core.ProcessPacketDefault(p);
				}
			} while (Environment.TickCount <= t + ScanTimeOut);

			Resource.DataBuffer.TicksReceived = 0;
			int tickfilltotinmin = int.MaxValue;
			int tickfilltotalmax = 0;
			// The smallest fill across accumulators decides readiness, so no stream is read past
			// its data.
			foreach (var accumulator in Core.StreamFactory.StreamAccList)
			{
				var tkl = accumulator.TickFillStopIndex - accumulator.TickFillStartIndex;
				if (tkl < tickfilltotinmin) tickfilltotinmin = tkl;
				if (tkl > tickfilltotalmax) tickfilltotalmax = tkl;
			}

			var tickfilltotalin = tickfilltotinmin;
			var tickstoprocess = 0;
			// Ticks are offered only when at least TicksMin are filled, and at most TicksMax; for
			// example, 1200 filled gives TicksTotalReady 1200 and TicksReady 1000.
			if (tickfilltotalin >= Resource.DataBuffer.TicksMin)
			{
				tickstoprocess = tickfilltotalin;
				if (tickstoprocess > Resource.DataBuffer.TicksMax) tickstoprocess = Resource.DataBuffer.TicksMax;
				Description.Resource.IdleLevel = 0;
			}
			Resource.DataBuffer.TicksTotalReady = tickfilltotalin;
			Resource.DataBuffer.TicksReady = tickstoprocess;

			bool Signal = Resource.DataBuffer.TicksReady > 0;
			return Signal;
		}

		/// <summary>
		/// Copies one stream packet into the matching accumulator's ring row; only EEG-channel
		/// packets are handled.
		/// </summary>
		private void ProcessStreamPacket(Resource_MultiChannel Resource, PacketStream p)
		{
			if (p.packetdata.ChnlID == (int)ChannelStreamID.EEG)
			{
				StreamChannelAccumulator streamaccum = null;
				foreach (var sa in Core.StreamFactory.StreamAccList)
				{
					if (p.StreamID == sa.streamID)
					{
						streamaccum = sa;
						break;
					}
				}
				var discbytoffset = streamaccum.TickFillStopIndex;
				// Each packet holds one tick. Its Ints start with the service values, then the
				// channel samples; with 7 service values, channel 0 is Ints[7].
				var discbtc = 1;
				int servicechcount = streamaccum.ServiceChannelCount;
				for (int ctr = 0; ctr < discbtc; ctr++)
				{
					// The write row wraps modulo TickLength at the current stop index, and every
					// counter column of the row gets the packet's sample counter.
					int writecurRow = (discbytoffset + ctr) % streamaccum.TickLength;
					for (int i = 0; i < streamaccum.CounterChannelCount; i++)
						streamaccum.counterchanneldata[writecurRow * streamaccum.CounterChannelCount + i] = p.packetdata.SampleCtr;
					for (int i = 0; i < streamaccum.ServiceChannelCount; i++)
						streamaccum.servicechanneldata[writecurRow * streamaccum.ServiceChannelCount + i] =
							p.Data.Ints[ctr * streamaccum.ServiceChannelCount + i];
					for (int i = 0; i < streamaccum.ChannelCount; i++)
						streamaccum.channeldata[writecurRow * streamaccum.ChannelCount + i] =
							p.Data.Ints[servicechcount + (ctr * streamaccum.ChannelCount + i)];
				}

				// While skip ticks remain, the row is written but Advance gets 0, so the next
				// packet overwrites the same row.
				if (Resource.DataBuffer.TicksWaitingToSkip > 0)
				{
					Resource.DataBuffer.TicksWaitingToSkip -= discbtc;
					discbtc = 0;
				}

				streamaccum.Advance(discbtc);
			}
		}

		bool IConveyor.Grab(int TicksToGrab)
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
			// A request of 0 means all ready ticks; larger requests are clamped to the ready
			// count, and anything below TicksMin returns false without reading.
			if (TicksToGrab == 0) TicksToGrab = Resource.DataBuffer.TicksReady;
			else
			{
				if (TicksToGrab > Resource.DataBuffer.TicksReady) TicksToGrab = Resource.DataBuffer.TicksReady;
			}

			if (TicksToGrab < Resource.DataBuffer.TicksMin) return false;

			Resource.DataBuffer.TicksReceived = TicksToGrab;
			((IConveyor)this).Transform();
			// On a counter gap the expected counter is reset and zero ticks are reported received,
			// but Grab still returns true.
			if (HALError.CoreCode == HALCoreErrorCode.TickMiss)
			{
				requiredIndicator = 0;
				Resource.DataBuffer.TicksReceived = 0;
			}
			return true;
		}

		/// <summary>
		/// Raised for the whole run of UpdateLedStates; UpdateServiceData returns at once while it
		/// is set.
		/// </summary>
		private volatile bool sendingledstates = false;
		bool IConveyor.UpdateServiceData()
		{
            if (sendingledstates) return true;
            var Resource = Description.Resource as Resource_MultiChannel;
			// Only impedance mode does any work here: impedances are recomputed, front LEDs are
			// forced on, and LED changes are sent.
			if (Resource.DataType == InputDataType.Impedance)
			{
				UpdateImpedanceServiceData(ImpBuffer, Resource);
				Resource.FrontLedEnabled = true;
				UpdateLedStates(Resource);
			}
			return true;
		}

		/// <summary>
		/// Collects (channel code, on/off) pairs for LEDs whose state changed and sends them
		/// together in one LED-state packet.
		/// </summary>
		private void UpdateLedStates(Resource_MultiChannel Resource)
		{
			try
			{
				sendingledstates = true;
				bool ledsStateIsChanged = false;
				if (Resource.FrontLedEnabled)
				{
					var lpa = new List<LedPair>();
					var es = Resource.EdgeLedState;
					if (Resource.FrontLedEnabled)
					{
						// Bit n is set when threshold n equals the front LED threshold; for
						// example, a match with ThresholdImpedances[2] gives 4.
						Resource.EdgeLedState =
							(byte)(
							(ImpedanceCommon.ThresholdImpedances[0] == Resource.FrontLedThesholdValue ? 1 : 0) |
							(ImpedanceCommon.ThresholdImpedances[1] == Resource.FrontLedThesholdValue ? 2 : 0) |
							(ImpedanceCommon.ThresholdImpedances[2] == Resource.FrontLedThesholdValue ? 4 : 0) |
							(ImpedanceCommon.ThresholdImpedances[3] == Resource.FrontLedThesholdValue ? 8 : 0));
					}
					else
					{
						Resource.EdgeLedState = 0;
					}
					if (es != Resource.EdgeLedState)
					{
						// Hardware version 70 uses LED channel codes 58 to 61; every other version
						// uses 200 to 203.
						bool soft48 = Resource.Version == 70;
						var chidC1 = (byte)(soft48 ? 58 : 200);
						var chidC2 = (byte)(soft48 ? 59 : 201);
						var chidC3 = (byte)(soft48 ? 60 : 202);
						var chidC4 = (byte)(soft48 ? 61 : 203);
						lpa.Add(new LedPair(chidC1, (Resource.EdgeLedState & 1) > 0 ? (byte)1 : (byte)0));
						lpa.Add(new LedPair(chidC2, (Resource.EdgeLedState & 2) > 0 ? (byte)1 : (byte)0));
						lpa.Add(new LedPair(chidC3, (Resource.EdgeLedState & 4) > 0 ? (byte)1 : (byte)0));
						lpa.Add(new LedPair(chidC4, (Resource.EdgeLedState & 8) > 0 ? (byte)1 : (byte)0));
						ledsStateIsChanged = true;
					}
					// With no impedance array the method returns here, and the finally block still
					// clears the flag.
					if (Resource.ImpedanceArray == null) return;
					foreach (var electrode in Resource.ImpedanceArray)
					{
						if (electrode.LedIndex >= 0)
						{
							es = electrode.LedState;
							if (electrode.LogicalUID != UID.BION)
							{
								es = electrode.LedState;
								var result_within_threshold = electrode.ResultValue <= Resource.FrontLedThesholdValue;
								// An electrode LED is lit only when the electrode is in the
								// montage and its result is above the threshold; BION electrodes
								// are always dark.
								electrode.LedState = result_within_threshold || !electrode.PresentInMontage ? (byte)0 : (byte)1;
							}
							else
							{
								electrode.LedState = (byte)0;
							}
							if (es != electrode.LedState)
							{
								var chid = (byte)electrode.LedIndex;
								lpa.Add(new LedPair(chid, electrode.LedState > 0 ? (byte)1 : (byte)0));
                                ledsStateIsChanged = true;
                            }
							// When the list holds exactly one pair, a copy of it is added, so the
							// packet carries at least two pairs.
							if(lpa.Count == 1) lpa.Add(new LedPair(lpa[0]));
						}
					}
					if (ledsStateIsChanged)
					{
						SendingLedState = true;
						// Two bytes per pair, channel code then value; three pairs give a 6-byte
						// payload.
						var sbincount = lpa.Count * 2;
						var pr = new byte[sbincount];
						int j = 0;
						foreach (var e in lpa)
						{
							pr[j++] = e.ChannelCode;
							pr[j++] = e.LedValue;
						}
						Core.SendControlPacket(
							NodeID.BROADCAST,
							NodeID.PRIMARY,
							CmdID.BLTCON_SW_SETPARAM_LEDSTATE,
							false,
							pr);
                        SendingLedState = false;
                    }
                }
			}
			finally
			{
				sendingledstates = false;
			}
		}

		/// <summary>
		/// The sample counter expected on the next tick; 0 means none has been seen yet, so the
		/// next tick seeds it.
		/// </summary>
		private uint requiredIndicator = 0;
		/// <summary>
		/// Reads TicksReceived ticks from each accumulator, starting at TickFillStartIndex and
		/// wrapping modulo TickLength, into rows of DataOut that are hardware_channelcount wide.
		/// </summary>
		bool IConveyor.Transform()
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

			int tickcount = Resource.DataBuffer.TicksReceived;
			int hardware_channelcount = Resource.InputHardwareChannelCountExternal;
			int datainindex = 0;
			var ddlen = Resource.DataBuffer.DataOut.Length;
			foreach (var StreamAccum in Core.StreamFactory.StreamAccList)
			{


				var tickfilltotalmax = StreamAccum.TickFillStartIndex;
				var tickfilltotin = tickfilltotalmax + tickcount;
				var tickfilltotout = 0;

				for (var t = tickfilltotalmax; t < tickfilltotin; t++)
				{
					var cSrcByteOffset = (t % StreamAccum.TickLength) * StreamAccum.CounterChannelCount;
					var ind = StreamAccum.counterchanneldata[cSrcByteOffset];
					// Each tick's counter must be one more than the previous one; for example, 41,
					// 42, 44 fails on the third tick with TickMiss, and that accumulator's start
					// index is not advanced.
					if (requiredIndicator > 0)
					{
						if (requiredIndicator != ind)
						{
							HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
							return false;
						}
					}
					else
					{
						requiredIndicator = ind;
					}
					requiredIndicator++;
					var SrcRow = t % StreamAccum.TickLength;
					int csInd = 0;
					var cSrcIndex = (SrcRow * StreamAccum.ServiceChannelCount) + csInd;
					int chnevtbffrs = (int)StreamAccum.servicechanneldata[cSrcIndex];
					// The last slot of each output row holds switch flags; with 33 hardware
					// channels this is index 32 for tick 0 and 65 for tick 1.
					var hwchout = (tickfilltotout + 1) * hardware_channelcount - 1;
					Resource.DataBuffer.DataOut[hwchout] =
						// Флаги состояния выключателей.
						0;
					// The keyboard sees the raw service word before the event delay. Output bit 0
					// is set from any of bits 8 to 11, bit 1 from event bit 0 and bit 2 from event
					// bit 1.
					if (Resource.Keyboard != null)
						Resource.Keyboard.CheckKeyStates((uint)chnevtbffrs);
					if (EventBuffer != null) chnevtbffrs = (int)EventBuffer.Get((uint)chnevtbffrs);
					if ((chnevtbffrs & 3840) > 0) Resource.DataBuffer.DataOut[hwchout] |= 1;
					if ((chnevtbffrs & 1) > 0) Resource.DataBuffer.DataOut[hwchout] |= 2;
					if ((chnevtbffrs & 2) > 0) Resource.DataBuffer.DataOut[hwchout] |= 4;

					for (int i = 0; i < StreamAccum.ChannelCount; i++)
					{
						var tocir = (SrcRow * (StreamAccum.ChannelCount) + i);
						var rdata = StreamAccum.channeldata[tocir];
						// Channel i lands at the row offset plus DataInChannelBaseIndex plus i;
						// indices past the end of DataOut are dropped.
						datainindex = tickfilltotout * hardware_channelcount + StreamAccum.DataInChannelBaseIndex + i;
						if (datainindex < ddlen)
							Resource.DataBuffer.DataOut[datainindex] = rdata;
					}
					tickfilltotout++;
				}
				// Consumed ticks leave the fill count that Scan measures between the start and
				// stop indices.
				StreamAccum.TickFillStartIndex += tickcount;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Amplitudes come from the accumulator buffer and are turned into impedances by the
		/// calculation model; each electrode tied to an emitter then takes that emitter's result as
		/// both its preliminary and final value, while electrodes with index -1 keep their own
		/// values.
		/// </summary>
		protected override void UpdateImpedanceServiceData(ImpedanceAccumulatorBuffer ImpBuffer, Resource_MultiChannel Resource)
		{
			ImpBuffer.RecalculateImpedanceAmplitudes(Resource);
			Resource.GetImpedanceCalculationModel().AmplitudesToImpedances(Resource);
			if (Resource.ImpedanceArray != null)
			{
				foreach (var electrode in Resource.ImpedanceArray)
				{
					EmitterDescription ed = null;
					if (electrode.EmitterIndex != -1) ed = Resource.EmitterFactory.GetEmitterDescription(electrode.EmitterIndex);
					if (ed != null)
						electrode.PreliminaryValue = electrode.ResultValue = ed.ImpedanceResultValue;
				}
			}
		}
	}
}
