/*
 * Turns a device core's signal packets into output ticks, and handles device identification,
 * streaming setup, start and stop. Setup must run before Start and Scan: it builds the emitter
 * channels, the data buffer, the single stream accumulator, poData and the external channel
 * indices. Scan stores one accumulator tick per received packet (up to 25 per call) and reports
 * how many ticks are ready. Grab sets how many ticks to deliver and calls Transform. Transform
 * follows a 25-tick packet cycle to assemble multi-byte values in the shared poData, then writes
 * pleth samples (resampled when K is not 1) plus saturation and CHR values into DataOut.
 */
using System;
using System.Diagnostics;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Nonin;
using Ralvidor.Hardware.Protocol.Nonin;

namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// Fixed-delay ring buffer: each Get call stores one event and returns an event stored earlier,
	/// or DefaultEventValue while too few events have been stored.
	/// </summary>
	class EventDelayBuffer
	{
		int BufferTickLength;
		uint[] buf;
		/// <summary>
		/// Count of Get calls so far; modulo BufferTickLength it gives the slot for the next stored
		/// event.
		/// </summary>
		int StartTick;
		int DelayTickCount;
		uint DefaultEventValue;

		/// <summary>
		/// BufferTickLength must be positive because it is used as a modulus. It must also be at
		/// least DelayTickCount, or the slot being read will already have been overwritten.
		/// </summary>
		public EventDelayBuffer(int BufferTickLength, int DelayTickCount, uint DefaultEventValue = 0)
		{
			this.BufferTickLength = BufferTickLength;
			this.buf = new uint[BufferTickLength];
			this.DelayTickCount = DelayTickCount;
			this.DefaultEventValue = DefaultEventValue;
			this.StartTick = 0;
		}

		/// <summary>
		/// Stores first and reads second, so the value returned is the one stored DelayTickCount -
		/// 1 calls earlier. Example with length 4 and delay 2: call 1 stores at slot 0 and returns
		/// the default; call 2 stores at slot 1 and returns slot 0. With delay 1, the event just
		/// stored is returned.
		/// </summary>
		public uint Get(uint Event)
		{
			int putIndex = StartTick % BufferTickLength;
			buf[putIndex] = Event;
			StartTick ++;

			if (StartTick < DelayTickCount)
				return DefaultEventValue;

			// StartTick has already been incremented here, so (StartTick - DelayTickCount) points
			// DelayTickCount - 1 slots behind the slot just written.
			int takeIndex = (StartTick - DelayTickCount) % BufferTickLength;
			return buf[takeIndex];
		}
	}

    /// <summary>
    /// Protocol driver for a streaming core. It implements connection checking, identification and
    /// the Setup/Start/Scan/Grab/Transform/Stop conveyor cycle.
    /// </summary>
    class Protocol_Nonin_Pulse: Protocol_Cored_Base, IConnectable, IDiscriminable, IConveyor
	{
        /// <summary>
        /// Started in the constructor and never stopped; the methods only read its elapsed time
        /// into locals.
        /// </summary>
        Stopwatch sw = new Stopwatch();
        PulseOxyData poData;
        /// <summary>
        /// Running total of output ticks delivered by Grab. Transform uses it as the index of the
        /// first output tick of the current batch.
        /// </summary>
        int TotalTicksToGrab;
        protected bool Running;

        /// <summary>
        /// Upper bound in milliseconds for one Scan packet loop. It is checked after each GetPacket
        /// attempt, so a call can overrun by up to one PacketWaitTimeOut.
        /// </summary>
        private const int ScanTimeOut = 200;
        /// <summary>
        /// Set by Start and cleared by Stop; while false, Scan returns false at once.
        /// </summary>
        bool ScanEnabled = false;
        private const int PacketWaitTimeOut = 20;
        const int CHRPacketDataIndex = 1;
        const int SatPacketDataIndex = 2;

        const int CHRBunchDataIndex = 2;
        const int SatBunchDataIndex = 2;

        /// <summary>
        /// Write counter into the ring PlesmDelayArray. Its zero value also marks the first
        /// recorded sample, which GetDelay spreads over the whole array.
        /// </summary>
        int PlesmDelayIndex;
        int[] PlesmDelayArray;

        enum AlarmState
        {
            None,
            SensorAlarm,
            PatientAlarm
        }

        /// <summary>
        /// Last reported alarm state. Transform raises a HAL code only when this changes, so each
        /// change is reported once and not on every tick.
        /// </summary>
        AlarmState Alarm;

        /// <summary>
        /// Hardware indices found in Setup; -1 means the channel is absent, and Transform then
        /// skips writing it.
        /// </summary>
        int SaturationExternalChannelIndex;
        int CHRExternalChannelIndex;

        /// <summary>
        /// Multi-channel resources are reset to the common vendor, ParamStatus is cleared, and the
        /// stopwatch starts.
        /// </summary>
        public Protocol_Nonin_Pulse(DeviceDescription Description) : 
             base(Description)
        {
			this.MaintainMode = CoreMaintainMode.Multi;
			if (Description.Resource is Resource_MultiChannel)
				Description.Resource.Vendor = VendorID.Common;
            Description.ParamStatus = null;
            sw.Restart();
        }

        /// <summary>
        /// Cores of type NoninCoreBase are switched to the NextPacket data format. A newly found
        /// core also gets a Bluetooth timeout of 0. An existing core is accepted only if it answers
        /// Ping. Any other core type is accepted without checks.
        /// </summary>
        protected override bool CheckCore(CoreBase _Core, bool Existing)
        {
            NoninCoreBase NoninCore = _Core as NoninCoreBase;
            if (NoninCore != null)
            {
                NoninCore.SetDataFormatAndActivation(NoninConst.StreamingDataFormat.NextPacket);
                if (!Existing)
                {
                    NoninCore.SetBluetoothTimeout(0);
                }
            }
            if (NoninCore != null)
            {
                // в режиме Enum-а проверяем "пинг"
                if (Existing)
                    return NoninCore.Ping();
            }
            return true;
        }
        /// <summary>
        /// Requests revision info. It returns true only when a reply packet arrives, and only then
        /// stores the major and minor firmware numbers; the build number is read but discarded.
        /// </summary>
        bool UpdateFirmwareVersion(NoninCoreBase NoninCore, Resource_Base resource)
        {
            long Time = sw.ElapsedMilliseconds;

            // Purging and clearing the error first stops stale bytes or a leftover error code from
            // being taken as the reply to this request.
            NoninCore.Purge();
            NoninCore.ClearError();
            
            PacketOperationAnswer PacketRevision = NoninCore.ExecuteOperation(
                 NoninConst.OperationCode.GetRevisionInfo,
                 new IsPacketValid(NoninCoreBase.PACKET_ANSWER_OR_NAK),
                 null, true
                );

            if (PacketRevision != null)
            {
                byte FirmwareMajor = 0, FirmwareMinor = 0, FirmwareBuild = 0;
                PacketRevision.GetRevisionInfo(ref FirmwareMajor, ref FirmwareMinor, ref FirmwareBuild);
                if (resource != null)
                {
                    resource.FirmwareVersionMajor = FirmwareMajor;
                    resource.FirmwareVersionMinor = FirmwareMinor;
                }
                LogTime("\t\t" + Core.Username + " NoninCore.GetRevisionInfo = 0x00 " + (DebugMode ? "ok" : ""));
                return true;
            }
            else
            {
                LogTime("\t\t" + Core.Username + " NoninCore.GetRevisionInfo = 0x00 " + (DebugMode ? "failed" : ""));
            }
            return false;
        }

        /// <summary>
        /// Sends the model request with argument 5 and tries to parse the returned model name as an
        /// integer. A name that does not parse leaves Version as it was, but the method still
        /// returns true because a reply arrived.
        /// </summary>
        bool UpdateVersion(NoninCoreBase NoninCore, Resource_Base resource)
        {
            long Time = sw.ElapsedMilliseconds;

            NoninCore.Purge();
            NoninCore.ClearError();

            PacketOperationAnswer PacketModel = NoninCore.ExecuteOperation(
                 NoninConst.OperationCode.GetModel,
                 new IsPacketValid(NoninCoreBase.PACKET_ANSWER_OR_NAK),
                 new byte[] { 5 }, true
                );

            if (PacketModel != null)
            {
                string ModelNumber = PacketModel.GetModelName();
                int ver = 0;
                if (resource != null && int.TryParse(ModelNumber, out ver))
                {
					Description.Resource.Version = ver;
                }
                LogTime("\t\t" + Core.Username + " NoninCore.GetModel = 5 " + (DebugMode ? "ok" : ""));
                return true;
            }
            else
            {
                LogTime("\t\t" + Core.Username + " NoninCore.GetModel = 5 " + (DebugMode ? "failed" : ""));
            }
            return false;
        }

        /// <summary>
        /// Sends the model request with argument 2 and reads the serial number from the reply. It
        /// returns true only if a reply packet arrives.
        /// </summary>
        bool UpdateSerialNumber(NoninCoreBase NoninCore, Resource_Base resource)
        {
            long Time = sw.ElapsedMilliseconds;

            NoninCore.Purge();
            NoninCore.ClearError();

            PacketOperationAnswer PacketModel = NoninCore.ExecuteOperation(
                 NoninConst.OperationCode.GetModel,
                 new IsPacketValid(NoninCoreBase.PACKET_ANSWER_OR_NAK),
                 new byte[] { 2 }, true
                );

            if (PacketModel != null)
            {
                string SerialNumber = PacketModel.GetSerialNumber();
                if (resource != null)
                {
					Description.Resource.SerialNumber = SerialNumber;
                }

                Description.Resource.SerialNumber = Description.DriverSerialNumber;
                LogTime("\t\t" + Core.Username + " NoninCore.NoninCore.GetModel = 2 " + (DebugMode ? "ok\r\n" : ""));
                return true;
            }
            else
            {
                LogTime("\t\t" + Core.Username + " NoninCore.NoninCore.GetModel = 2 " + (DebugMode ? "failed\r\n" : ""));
            }
            return false;
        }
		/// <summary>
		/// A brief check runs only the model query. A detailed check also needs the serial number
		/// and firmware queries to succeed. The existing comment below covers when identification
		/// is skipped.
		/// </summary>
		bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
		{
            long Time = sw.ElapsedMilliseconds;
            bool Result = false;

            Resource_MultiChannel resource = Description.Resource as Resource_MultiChannel;
            bool NeedIdentify = true;
            // Re-identification is skipped only for a brief check on a restored core that already
            // has a known model version. Without an attached core, identification is attempted
            // and fails.
            if (!Detailed && Core != null && Core.Restored && resource.Version != 0)
                NeedIdentify = false;

            // Serial and firmware fields are reset before querying, so a failed query leaves the
            // driver serial and 0.0 firmware instead of values from an earlier device.
            if (NeedIdentify)
            {
                Description.Resource.SerialNumber = Description.DriverSerialNumber;
                Description.Resource.FirmwareVersionMajor = 0;
                Description.Resource.FirmwareVersionMinor = 0;
                if (Core == null) return false;

                NoninCoreBase NoninCore = Core as NoninCoreBase;
                if (NoninCore != null)
                {
                    // The nested ifs make each query run only after the previous one succeeds. In
                    // detailed mode Result becomes true only if version, serial and firmware all
                    // succeed.
                    if (UpdateVersion(NoninCore, Description.Resource))
                    {
                        if (Detailed)
                        {
                            if (UpdateSerialNumber(NoninCore, Description.Resource))
                            if (UpdateFirmwareVersion(NoninCore, Description.Resource))
                            {
                                Result = true;
                            }
                        }
                        else
                        {
                            Result = true;
                        }
                    }
                }
            }
            else
            {
                LogTime("\t\t" + Core.Username + " NoninCore.Identify SKIP" + (DebugMode ? "\r\n" : ""));
                Result = true;
            }
            LogTime("\t" + Core.Username + " NoninCore.Identify END = " + (DebugMode? "ok" : "") + "\r\n");
			return Result;
		}

        bool IConveyor.Setup()
        {
            Resource_MultiChannel Resource;

            Resource = Description.Resource as Resource_MultiChannel;

            Core.Purge();
            Core.ClearError();

            Resource.PopulateEmitterFactory(true, Resource.DataType);

            // CodingMode is set on the two external channels before Reconcile, so the reconciled
            // layout already includes it.
            foreach (EmitterDescription ED in Resource.EmitterFactory)
            {
                UID UID = ED.UID;
                if ((UID == UID.Nonin_InfraPlethCHRExternal ||
                    UID == UID.Nonin_InfraPlethSatuarationExternal))
                {
                    ED.CodingMode = 1;
                }
            }

            Resource.Reconcile(Description, UTID.Nonin_Streaming);

            // Looked up after Reconcile because the hardware indices are fixed by it; -1 disables
            // that channel's output in Transform.
            SaturationExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.Nonin_InfraPlethSatuarationExternal);
            CHRExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.Nonin_InfraPlethCHRExternal);
            TargetDataFormat = NoninConst.StreamingDataFormat.BluetoothSignals;

            foreach (EmitterDescription ED in Resource.EmitterFactory)
            {
                ED.SamplingFrequency = Resource.EmitterFactory.SamplingFrequency;
            }

            Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(UID.Pulse);

            // No ticks are dropped at startup; ProcessSignalPacket drops incoming ticks only while
            // this count is positive.
            Resource.DataBuffer.TicksWaitingToSkip = 0;
            Resource.DataBuffer.Deploy();

            CreateStreamFactory(Resource);
            Description.SetPowerSupplyMode(PowerSupplyMode.Off4Ch, true);
            // -2 makes Transform ignore ticks until the first one that has the frame bit set.
            // After an error the counter is set to -1 instead.
            SignalPacketCounter = -2;

            // Output ticks per incoming tick. For example, a ratio of 4 means each accumulator
            // tick spans 4 output ticks, and Transform interpolates between them.
            K = Resource.EmitterFactory.SamplingFrequency / Resource.EmitterFactory.CarrierSamplingFrequency;

            int PackOutput = 25;

            poData = new PulseOxyData();
            poData.ResetShort(6, 5, PackOutput);

            // The delay history is created only when resampling is needed. Otherwise
            // PlesmDelayArray stays null and GetDelay returns 0.
            if (K != 1.0)
                CreatePlesmDelay(30);
            TotalTicksToGrab = 0;

            Alarm = AlarmState.None;
            
            return true;
        }
		/// <summary>
		/// Returns false when the core is not a NoninCoreBase or activation fails. Timers and the
		/// ScanEnabled/Running flags are set only after success.
		/// </summary>
		bool IConveyor.Start()
		{
			bool Result = false;

            NoninCoreBase NoninCore = Core as NoninCoreBase;
            if (NoninCore != null)
            {
                NoninCore.Purge();
                NoninCore.ClearError();
                // Clears packets queued before streaming, so Scan does not pick up replies left
                // over from identification.
                NoninCore.ClearPacketList(-1);

                // A restored core already streaming the target format is not reactivated, and
                // Start still counts as successful.
                bool NeedToStart = true;
                if (NoninCore.Restored && NoninCore.DataFormat == NoninConst.StreamingDataFormat.BluetoothSignals)
                    NeedToStart = false;

                if (NeedToStart)
                {
                    LogTime("\t\t" + Core.Username + " NoninCore.SetDataFormatAndActivation start " + (DebugMode ? "\r\n" : ""));
                    if (NoninCore.SetDataFormatAndActivation(TargetDataFormat))
                    {
                        LogTime("\t\t" + Core.Username + " NoninCore.SetDataFormatAndActivation = ok " + (DebugMode ? "\r\n" : ""));
                        Result = true;
                    }
                    else
                    {
                        if (DebugMode)
                            LogTime("\t\t" + Core.Username + " NoninCore.SetDataFormatAndActivation = failed " + (DebugMode ? "\r\n" : ""));
                    }
                }
                else
                {
                    LogTime("\t\t" + Core.Username + " NoninCore.SetDataFormatAndActivation SKIP" + (DebugMode ? "\r\n" : ""));
                    Result = true;
                }

                if (Result)
                {
                    EnableTimers();

                    ScanEnabled = true;
                    Running = true;
                    NoninCore.Perpetuum = true;

                    LogTime("\t" + Core.Username + " NoninCore.SetDataFormatAndActivation end" + (DebugMode ? "\r\n" : ""));
                }
            }

            return Result;
		}

		/// <summary>
		/// Flags are cleared first, so a concurrent Scan stops at its ScanEnabled check before the
		/// core is reconfigured. The sleep-format result is ignored: Result is true whenever the
		/// core is a NoninCoreBase.
		/// </summary>
		bool IConveyor.Stop()
		{
			bool Result = false;
            
            Running = false;
            ScanEnabled = false;
			
            DisableTimers();

            NoninCoreBase NoninCore = Core as NoninCoreBase;
            if (NoninCore != null)
            {
                NoninCore.ClearDataFormat();

                // время выключиться
                NoninCore.Perpetuum = false;

                NoninCore.Purge();

                NoninCore.SetDataFormatAndActivation(StopDataFormat);
                Result = true;
            }

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (Resource.DataBuffer != null)
            {
                // The data buffer is destroyed here and is deployed only in Setup, so Setup must
                // run again before the next Start.
                Resource.DataBuffer.Destroy();
            }
            
            return Result;
		}

		/// <summary>
		/// Format requested by Start and format sent by Stop, in that order.
		/// </summary>
		NoninConst.StreamingDataFormat TargetDataFormat = NoninConst.StreamingDataFormat.BluetoothSignals;
        NoninConst.StreamingDataFormat StopDataFormat = NoninConst.StreamingDataFormat.Sleep;

        /// <summary>
        /// Ratio set in Setup; exactly 1.0 selects a direct copy in Transform instead of
        /// interpolation.
        /// </summary>
        double K = 1.0;

        /// <summary>
        /// Position of the current tick in the 25-tick packet cycle (0..24). -1 waits for a frame
        /// start after an error; -2 is the initial wait set by Setup.
        /// </summary>
        int SignalPacketCounter = -1;
        /// <summary>
        /// The counter wraps from 24 back to 0, so a tick with the frame bit must arrive exactly
        /// every 25 ticks.
        /// </summary>
        int SignalPacketCounterMax = 25;

        /// <summary>
        /// Creates a single accumulator with one analog and one digital channel in a 2000-tick
        /// ring. ProcessSignalPacket and Transform both rely on this layout.
        /// </summary>
        protected virtual void CreateStreamFactory(Resource_MultiChannel Resource)
        {
            Core.StreamFactory.Clear();

            int AnalogChCount = 1;
            int DigitalChCount = 1;

            //малая задержка. Желательно используем одно значение. Сейчас крашится поэтому так
            int TickLength = 2000;
            Core.StreamFactory.AddStreamAccumulator((ChannelStreamID)int.MaxValue, TickLength, AnalogChCount, DigitalChCount);
        }

        /// <summary>
        /// Each packet fills one tick: its ServiceData goes to every service channel and its
        /// PlethData to every data channel of the first accumulator. A null accumulator or null
        /// packet leaves everything unchanged.
        /// </summary>
        protected virtual void ProcessSignalPacket(Resource_MultiChannel Resource, PacketSignals p)
        {
            StreamChannelAccumulator sca = Core.StreamFactory.StreamAccList[0];
            if (sca == null) return;
            if (p == null) return;

                // The tick is written at the slot after the last filled one. TickFillStopIndex
                // keeps growing, so the modulo wraps it into the 2000-tick ring.
                int TickIndex = sca.TickFillStopIndex;
                int TickCount = 1;

                for (int i = 0; i < TickCount; i++)
                {
                    int index = (TickIndex + i) % sca.TickLength;

                    for (int ch = 0; ch < sca.ServiceChannelCount; ch++)
                    {
                        sca.servicechanneldata[index * sca.ServiceChannelCount + ch] = p.ServiceData;
                    }

                    for (int ch = 0; ch < sca.ChannelCount; ch++)
                    {
                        sca.channeldata[index * sca.ChannelCount + ch] = p.PlethData;
                    }
                }
                // While ticks are waiting to be skipped, the slot is written but not advanced
                // past, so the next packet overwrites it and this tick is dropped.
                if (Resource != null && Resource.DataBuffer.TicksWaitingToSkip > 0)
                {
                    Resource.DataBuffer.TicksWaitingToSkip -= TickCount;
                    TickCount = 0;
                }

                sca.Advance(TickCount);
        }

        /// <summary>
        /// Collects packets for up to 25 packets or about 200 ms, then sets TicksReady from the
        /// unconsumed ticks. Any core error returns false before TicksReady is updated.
        /// </summary>
        bool IConveyor.Scan()
        {
            if (!ScanEnabled) return false;

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
            
            NoninCoreBase NoninCore = Core as NoninCoreBase;
            if (NoninCore != null)
            {
                int NeedPackCount = 25;
                PacketSignals signals;

                Stopwatch swLocal = new Stopwatch();
                swLocal.Restart();
                int Count = 0;
                while (true)
                {
                    // Waits at most 20 ms per attempt. A null packet without an error code simply
                    // retries until the overall timeout.
                    var Packet = NoninCore.GetPacket(new IsPacketValid(NoninCoreBase.PACKET_SIGNALS), PacketWaitTimeOut);
                    if (Packet != null)//есть пакет
                    {
                        signals = Packet as PacketSignals;
                        ProcessSignalPacket(Resource, signals);
                        Count++;
                        if (Count >= NeedPackCount) break;
                    }
                    else//нет пакета
                    {
                        if (Core.ErrorCode != 0)//a лиш есть ошибка
                        {
                            // обработать ошибку
                            if (Core.IsPacketParseError(Core.ErrorCode))
                            {
                                // компенсировать потерю кадра 
                                Core.ClearError();
                                HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                            }
                            else if (Core.ErrorCode == CoreErrorCode.ConnectionTerminated)
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.Terminated);
                            }
                            else
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                            }
                            // Every error path returns here, so TicksReady keeps its value from
                            // the previous Scan.
                            return false;
                        }
                    }

                    // произошел таймаут
                    if (swLocal.ElapsedMilliseconds > ScanTimeOut)
                        break;
                }
            }

            // Reset because Grab sets it for each batch; Transform reads it as the number of
            // output ticks.
            Resource.DataBuffer.TicksReceived = 0;
            int minTicks = 100000000;
            int maxTicks = 0;
            // Diff is the number of ticks filled but not yet consumed by Transform. Starting
            // minTicks very high lets the first accumulator set it.
            foreach (StreamChannelAccumulator sca in Core.StreamFactory.StreamAccList)
            {

                int Diff = sca.TickFillStopIndex - sca.TickFillStartIndex;

                if (Diff < minTicks)
                    minTicks = Diff;

                if (Diff > maxTicks)
                    maxTicks = Diff;
            }
            int CurTicks = minTicks;

            int TicksReady = 0;
            // Ready ticks are the minimum, capped at TicksMax, or 0 below TicksMin. Example with
            // TicksMin 10 and TicksMax 50: 60 gives 50, and 8 gives 0.
            if (CurTicks >= Resource.DataBuffer.TicksMin)
            {
                TicksReady = CurTicks;
                if (TicksReady > Resource.DataBuffer.TicksMax)
                    TicksReady = Resource.DataBuffer.TicksMax;
                Description.Resource.IdleLevel = 0;
            }

            Resource.DataBuffer.TicksTotalReady = 0;
            Resource.DataBuffer.TicksReady = TicksReady;

            return Resource.DataBuffer.TicksReady > 0;
        }

		/// <summary>
		/// Zero means take all ready ticks. A count below TicksMin returns false without
		/// transforming anything.
		/// </summary>
		bool IConveyor.Grab(int TicksToGrab)
		{
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
			
            if (TicksToGrab == 0)
				TicksToGrab = Resource.DataBuffer.TicksReady;

			if (TicksToGrab < Resource.DataBuffer.TicksMin)
				return false;

			Resource.DataBuffer.TicksReceived = TicksToGrab;
			((IConveyor)this).Transform();
            // Added only after Transform, because Transform uses the old total as the first output
            // index of this batch.
            TotalTicksToGrab += TicksToGrab;

			return true;
		}

        /// <summary>
        /// Does nothing when no emitter description exists for Index.
        /// </summary>
        void UpdateEmitterInfoValue(Resource_MultiChannel Resource, int Index, short Value)
        {
            EmitterDescription ED = Resource.EmitterFactory.GetEmitterDescription(Index);
            if (ED != null)
                ED.InfoValue = Value;
        }

        /// <summary>
        /// First pass: read the service word of each newly received tick, check the 25-tick cycle,
        /// update alarms and poData, and consume TicksReady input ticks. Second pass: write
        /// TicksReceived output ticks into DataOut.
        /// </summary>
        bool IConveyor.Transform()
		{
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

			int ProtocolDataOutCount = Resource.InputHardwareChannelCountExternal;
            // Number of input ticks consumed in this call. It can differ from the TicksReceived
            // output count used in the second pass.
            int BufTicks = Resource.DataBuffer.TicksReady;

            foreach (StreamChannelAccumulator scaIn in Core.StreamFactory.StreamAccList)
            {
                int StartIndex_x = scaIn.TickFillStartIndex;
                int StopIndex_x = StartIndex_x + BufTicks;
                if (StartIndex_x < StopIndex_x)
                {
                    for (int index = StartIndex_x; index < StopIndex_x; index++)
                    {
                        int i = index % scaIn.TickLength;

                        bool Error = false;
                        // The low byte of the first service channel carries the flags: bit 0 marks
                        // a frame start and bit 0x10 the sensor alarm. Bits 8..15 carry this
                        // tick's data byte, read later as UpdateRate.
                        int HardID = scaIn.servicechanneldata[i * scaIn.ServiceChannelCount] & 0xFF;
                        byte F_CHRSatPacketType = 0;
                        if ((HardID & 0x7F000000) == 0x7F000000)
                        {
                            LogTime("\t" + Core.Username + " NoninSensor.Failure\r\n");
                            Error = true;
                        }

                        if (!Error)
                        {
                            // A frame-start tick is valid only when the counter is negative
                            // (waiting) or 0 (just wrapped). Any other position means ticks were
                            // lost.
                            if ((HardID & 1) == 1)
                            {
                                //новй кадр с сигналами
                                if (SignalPacketCounter < 0)
                                {
                                    LogTime("\t" + Core.Username + " NoninSensor.FirstPacket\r\n");
                                    SignalPacketCounter = 0;
                                }
                                else if (SignalPacketCounter > 0)//тут пакет с процессингом. Упал ПУЛЬТ
                                {
                                    LogTime("\t" + Core.Username + " NoninSensor.WrongPacket 1\r\n");
                                    Error = true;
                                }
                            }
                            else//нет пакета с сигналами....
                            {
                                if (SignalPacketCounter == 0)//выход из первоначальный позиции 0 - пропусков не было
                                {
                                    LogTime("\t" + Core.Username + " NoninSensor.WrongPacket 2\r\n");
                                    Error = true;
                                }
                                else if (SignalPacketCounter < 0)
                                {
                                    // ожидание первоначального пакета
                                }
                                else
                                {
                                    // принимаем пакеты с процессингом
                                }

                                if (SignalPacketCounter == -2)//добились того, чтобы первым был пакет сигналов
                                {
                                    // Before the first frame, ticks skip the alarm and counter
                                    // handling. The output pass still reads their pleth samples.
                                    continue;
                                }
                            }
                        }

                        // Stays -1 on error or while waiting, so the switch below matches no case
                        // for such ticks.
                        int Prev_SignalPacketCounter = -1;
                        if (!Error)
                        {
                            Prev_SignalPacketCounter = SignalPacketCounter;

                            if (SignalPacketCounter >= 0)
                            {
                                SignalPacketCounter++;
                                if (SignalPacketCounter >= SignalPacketCounterMax)
                                    SignalPacketCounter = 0;
                            }
                        }

                        // An alarm is raised only from None, and cleared only when the bit is off,
                        // so each change gives one PatientMissing or SensorOK code.
                        bool SensorAlarm = ((HardID & 0x10) > 0);

                        if (SensorAlarm)
                        {
                            if (Alarm == AlarmState.None)
                            {
                                Alarm = AlarmState.SensorAlarm;
                                HALError.AssignCoreCode(HALCoreErrorCode.PatientMissing);
                            }
                        }
                        else
                        {
                            if (Alarm != AlarmState.None)
                            {
                                Alarm = AlarmState.None;
                                HALError.AssignCoreCode(HALCoreErrorCode.SensorOK);
                            }
                        }

                        if (!Error)
                        {
                            // Prev_SignalPacketCounter is the position this tick had in the cycle.
                            // It selects which byte of which value this tick's byte fills, for
                            // example 0 high and 1 low for HR.
                            byte UpdateRate = (byte)(scaIn.servicechanneldata[i * scaIn.ServiceChannelCount] >> 8);

                            //обработка циклы
                            switch (Prev_SignalPacketCounter)
                            {
                                case 0:
                                    poData.HR.SetHigh(UpdateRate);
                                    break;
                                // HR is complete after its low byte, so it is stored in the CHR
                                // bunch in the same tick.
                                case 1:
                                    poData.HR.SetLow(UpdateRate);
                                    poData.GetCHRBunchValueShort().SetValue(poData.BunchValueIndex, (short)poData.HR.Value);

                                    break;
                                case 2:
                                    poData.GetSatBunchValueShort().SetValue(poData.BunchValueIndex, UpdateRate);
                                    break;

                                case 5:
                                    poData.TMR.SetHigh(UpdateRate);
                                    break;
                                case 6:
                                    poData.TMR.SetLow(UpdateRate);
                                    break;
                                case 7:
                                    F_CHRSatPacketType = UpdateRate;
                                    break;
                                case 8:
                                    poData.GetSatBunchValueShort().SetValue(poData.BunchDValueIndex, UpdateRate);
                                    break;

                                case 13:
                                    poData.E_HR.SetHigh(UpdateRate);
                                    break;
                                case 14:
                                    poData.E_HR.SetLow(UpdateRate);
                                    poData.GetCHRBunchValueShort().SetValue(poData.BunchEValueIndex, (short)poData.E_HR.Value);
                                    break;
                                case 15:
                                    poData.GetSatBunchValueShort().SetValue(poData.BunchEValueIndex, UpdateRate);
                                    break;
                                // Position 16 writes the last saturation slot of the cycle and
                                // then Actualizes the saturation bunch.
                                case 16:

                                    var poData_SatBunchValueShort_16 = poData.GetSatBunchValueShort();
                                    poData_SatBunchValueShort_16.SetValue(poData.BunchEDValueIndex, UpdateRate);
                                    poData_SatBunchValueShort_16.Actualize();
                                    break;

                                case 19:
                                    poData.HR_D.SetHigh(UpdateRate);
                                    break;
                                case 20:
                                    poData.HR_D.SetLow(UpdateRate);
                                    poData.GetCHRBunchValueShort().SetValue(poData.BunchDValueIndex, (short)poData.HR_D.Value);
                                    break;
                                case 21:
                                    poData.E_HR_D.SetHigh(UpdateRate);
                                    break;
                                // Position 22 completes E_HR_D and Actualizes the CHR bunch,
                                // ending that bunch's cycle.
                                case 22:
                                    poData.E_HR_D.SetLow(UpdateRate);
                                    var dPulseOxyDataGetCHRBunchValueShort_22 = poData.GetCHRBunchValueShort();
                                    dPulseOxyDataGetCHRBunchValueShort_22.SetValue(poData.BunchEDValueIndex, (short)poData.E_HR_D.Value);
                                    dPulseOxyDataGetCHRBunchValueShort_22.Actualize();
                                    break;

                            }

                            if (Prev_SignalPacketCounter == 7)
                            {
                                // The low two bits of the byte from position 7 select the power
                                // supply: 0 External, 1 Internal, 2 or 3 Battery4Ch. For example,
                                // 0x05 & 3 = 1 gives Internal.
                                byte F_Src = (byte)(F_CHRSatPacketType & 0x03);
                                PowerSupplyMode F_Mode = PowerSupplyMode.Off4Ch;
                                switch (F_Src)
                                {
                                    case 0: F_Mode = PowerSupplyMode.External; break;
                                    case 1: F_Mode = PowerSupplyMode.Internal; break;
                                    default: F_Mode = PowerSupplyMode.Battery4Ch; break;
                                }

                                Description.SetPowerSupplyMode(F_Mode, false);
                            }
                        }


                        // Any cycle error reports a tick miss and sets the counter to -1, so
                        // decoding restarts at the next frame start.
                        if (Error)
                        {
                            HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                            SignalPacketCounter = -1;
                        }

                        // Info values are refreshed right after their byte arrives in the cycle:
                        // saturation at position 2, CHR at position 1.
                        if (SaturationExternalChannelIndex != -1)
                        {
                            if (Prev_SignalPacketCounter == 2)
                            {
                                short bb = poData.GetSatBunchValueShort().GetActiveIntervalValue(2);
                                if (bb == 127)
                                    bb = 0;
                                UpdateEmitterInfoValue(Resource, SaturationExternalChannelIndex, bb);
                            }
                        }
                        if (CHRExternalChannelIndex != -1)
                        {
                            if (Prev_SignalPacketCounter == 1)
                            {
                                short aa = poData.GetCHRBunchValueShort().GetActiveIntervalValue(2);
                                if (aa == 895)
                                    aa = 0;
                                UpdateEmitterInfoValue(Resource, CHRExternalChannelIndex, aa);

                            }
                        }

                    }
                    // Marks the ticks as consumed; Scan's Diff then leaves them out. It runs even
                    // when ticks were skipped with continue.
                    scaIn.TickFillStartIndex += BufTicks;
                }
            }

            // вручную сформированный 
            int CurTicks = Resource.DataBuffer.TicksReceived;
            // Row index into DataOut; it is reset for each accumulator.
            int k = 0; 
            foreach (StreamChannelAccumulator sca in Core.StreamFactory.StreamAccList)
            {
                // Output indices continue from earlier batches, so the resampling position and the
                // bunch lookups stay continuous across calls.
                int StartIndex = TotalTicksToGrab;
                int StopIndex = TotalTicksToGrab + CurTicks;
                if (StartIndex < StopIndex)
                {
                    int Delay = 0;
                    if (K != 1.0)
                    {
                        // StopIndex / K is the input tick matching the end of the batch. Diff is
                        // how far that tick lies ahead of the last received input tick.
                        double StopIndex_min = StopIndex / K;
                        double Diff = StopIndex_min - sca.TickFillStopIndex;
                        Delay = GetDelay((int)StopIndex_min, (int)Diff);
                    }

                    k = 0;
                    for (int index = StartIndex; index < StopIndex; index++)
                    {
                        if (K != 1.0)
                        {
                            // Maps the output tick back to a fractional input position, shifted by
                            // Delay. Example with K 4 and Delay 10: index 1002 gives 240.5, and
                            // the value is interpolated halfway between ticks 239 and 240.
                            double indexx = index / K - Delay;

                            int indexxx = (int)indexx;
                            double indexOut = indexx - 1.0;

                            // Clamping keeps both interpolation taps within the received ticks. At
                            // the lower end, both taps collapse to tick 0.
                            if (indexxx > sca.TickFillStopIndex - 1) indexxx = sca.TickFillStopIndex - 1;
                            if (indexxx < 0) indexxx = 0;


                            int indexxxx = indexxx - 1;
                            if (indexxxx < 0)
                                indexxxx = 0;

                            // Without clamping, this equals the fractional part of indexx, and it
                            // weights the later of the two taps.
                            double dIndex = indexOut - indexxxx;
                            int indexi1 = indexxxx % sca.TickLength;
                            int indexi2 = indexxx % sca.TickLength;

                            for (int ch = 0; ch < sca.ChannelCount; ch++)
                            {
                                int V0 = (int)sca.channeldata[indexi1 * sca.ChannelCount + ch];
                                double C = (double)(((double)sca.channeldata[indexi2 * sca.ChannelCount + ch] - (double)V0) * dIndex + (double)V0);
                                int ch_hardIndex = sca.DataInChannelBaseIndex + ch;
                                Resource.DataBuffer.DataOut[k * ProtocolDataOutCount + ch_hardIndex] = (int)C;
                            }
                        }
                        else
                        {
                            // With K equal to 1, output tick n reads input tick n directly,
                            // wrapped into the ring.
                            int indexi2 = index % sca.TickLength;
                            for (int ch = 0; ch < sca.ChannelCount; ch++)
                            {
                                int V2 = (int)sca.channeldata[indexi2 * sca.ChannelCount + ch];

                                int ch_hardIndex = sca.DataInChannelBaseIndex + ch;
                                Resource.DataBuffer.DataOut[k * ProtocolDataOutCount + ch_hardIndex] = V2;
                            }
                        }

                        // Saturation and CHR are written on every output row from the bunch value
                        // active at that index, with the same 127 and 895 replacements used for
                        // the info values.
                        if (SaturationExternalChannelIndex != -1)
                        {
                            short satvalue = poData.GetSatBunchValueShort().GetActiveIntervalValue(index);
                            if (satvalue == 127)
                                satvalue = 0;
                            Resource.DataBuffer.DataOut[k * ProtocolDataOutCount + SaturationExternalChannelIndex] =
                                satvalue;
                        }
                        if (CHRExternalChannelIndex != -1)
                        {
                            short chrvalue = poData.GetCHRBunchValueShort().GetActiveIntervalValue(index);
                            if (chrvalue == 895)
                                chrvalue = 0;

                            Resource.DataBuffer.DataOut[k * ProtocolDataOutCount + CHRExternalChannelIndex] =
                                chrvalue;

                        }

                        

                        k++;
                       
                    }

                }
            }
            return true;

        }
        /// <summary>
        /// No service data to update; always reports success.
        /// </summary>
        bool IConveyor.UpdateServiceData()
        {
            return true;
        }




        /// <summary>
        /// All entries start at 0, so PlesmDelay returns its 10-tick margin until GetDelay records
        /// a sample.
        /// </summary>
        void CreatePlesmDelay(int Count)
        {
            PlesmDelayArray = new int[Count];
            PlesmDelayIndex = 0;
        }

        int PlesmDelay
        {
            get
            {
                // A null history means resampling delay is disabled.
                if (PlesmDelayArray == null)
                {
                    return 0;
                }

                double sum = 0;
                int count = 0;

                foreach (int i in PlesmDelayArray)
                {
                    double ii = i;
                    if (ii > 0.0)
                    {
                        sum += ii;
                        count++;
                    }
                    else
                    {
                        break;
                    }
                }

                // Only positive entries from the start of the array are averaged, and the loop
                // stops at the first entry that is zero or negative. The result is that average
                // plus 10 ticks, so entries 40, 42, 44 give 52. If the first entry is not
                // positive, count stays 0 and only the 10-tick margin is returned.
                if (count == 0)
                    return 10;
                return (int)(sum / count + 10.0);
            }
        }
        /// <summary>
        /// Up to input position 500 a fixed 300-tick delay is returned and nothing is recorded.
        /// After that, each call writes Diff into the ring and returns the averaged PlesmDelay.
        /// </summary>
        int GetDelay(int ReqTicks, int Diff)
        {
            if (PlesmDelayArray == null)
            {
                return 0;
            }
            if (ReqTicks > 500)
            {
                int IndexWrap = PlesmDelayIndex % PlesmDelayArray.Length;
                PlesmDelayArray[IndexWrap] = Diff;
                // The first recorded sample fills the whole array, so the average starts from real
                // data and not zeros. For example, a first Diff of 40 makes all 30 entries 40 and
                // returns 50. A non-positive first Diff makes PlesmDelay return only 10.
                if (PlesmDelayIndex == 0)
                {
                    for (int i = 0; i < PlesmDelayArray.Length; i++)
                    {
                        PlesmDelayArray[i] = Diff;
                    }
                }
                PlesmDelayIndex += 1;
                return PlesmDelay;
            }
            return 300;
        }

    }




}
