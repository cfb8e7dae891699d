/*
 * Drives a BLE pulse oximeter: it discovers devices by name prefix, connects, reads identity
 * characteristics and subscribes to plethysmogram and measurement notifications. The notification
 * callback parses raw bytes into packets and queues them under a lock. Scan drains that queue, and
 * ProcessSignalPacket writes pleth samples into a ring buffer at pleth tick positions, each tagged
 * with the latest pulse and saturation. Grab then calls Transform, which resamples the ring from
 * the pleth rate to the master output rate. The expected order is Open, Setup, Start, then
 * repeated Scan and Grab, then Stop.
 */
using System;
using System.Collections.Generic;
using BTHLE;
using System.Diagnostics;
using System.Threading;
using Ralvidor.Essentials.Nonin;
namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// State is split between the notification callback, which only appends to PacketList, and the
	/// Scan/Grab caller, which owns the ring buffer, the sync fields and the alarm state.
	/// </summary>
	internal class Protocol_Nonin_Pulse_BLE : Protocol_Base, IConnectable, IDiscriminable, IConveyor
	{
        /// <summary>
        /// One ring-buffer slot holds a pleth sample plus the pulse and saturation that were
        /// current when it was written; the default value is all zeros, which ClearBuffer relies
        /// on.
        /// </summary>
        private struct OxyElement
        {
            public short Plesm;
            /// <summary>
            /// Pulse and Sat are copied from CurrentPulse and CurrentSat at write time, not taken
            /// from the pleth packet.
            /// </summary>
            public short Pulse;
            public short Sat;
            public OxyElement(short Plesm, short Pulse, short Sat)
            {
                this.Plesm = Plesm;
                this.Pulse = Pulse;
                this.Sat = Sat;
            }
        };

        /// <summary>
        /// Alarm levels kept in alarm_; Transform outputs pulse and saturation only while this is
        /// None.
        /// </summary>
        private enum AlarmState
        {
            None=0,
            SensorAlarm=1,
            PatientAlarm=2,
            DeviceLost=3
        }

        public bool DebugMode;

        private const string NoninDeviceBaseID = "NONIN";
        private const int ListTimeOut = 2000;
        /// <summary>
        /// Scan mode used by List's discovery.
        /// </summary>
        private const BLEScanMode ScanMode = BLEScanMode.PASSIVE;
        /// <summary>
        /// Set by Open and used by every later BLE call; it is null until then, which
        /// UpdateInformation checks.
        /// </summary>
        private BTHLE.Obsolete.BLEDeviceDescription bleDevDesc;
        /// <summary>
        /// Milliseconds passed to Connect in Open.
        /// </summary>
        private const int ConnectTimeOut = 4000;
        private const int ScanTimeOut = 200;

        /// <summary>
        /// FIFO of parsed notification packets: OnCharacteristicsChanged fills it and Scan drains
        /// it through GetPacket; every access goes through packetListLocker.
        /// </summary>
        private List<PacketBleBase> PacketList = null;
		private object packetListLocker = new object();

        /// <summary>
        /// Ring of pleth samples indexed by (pleth tick + PlesmDelayTicks_) modulo
        /// StreamBufferLength; 2000 slots hold about 26 s at a 75 Hz pleth rate.
        /// </summary>
        private OxyElement[] streamBuffer;
        private int StreamBufferLength = 2000;
        /// <summary>
        /// Anchor that pairs a notification timestamp with the pleth tick SyncPlesmTick;
        /// GetPlesmTick_ extrapolates from it.
        /// </summary>
        private DateTimeOffset SyncTimeOffset;
        private int SyncPlesmTick;
        /// <summary>
        /// Tick just past the last sample written to the ring, or -1 after ResetStreamSync when
        /// nothing has been written.
        /// </summary>
        private int LastPlesmTick;
        /// <summary>
        /// When true, the next pleth packet re-anchors. It is set by ResetStreamSync and by a break
        /// in the measurement packet counter.
        /// </summary>
        private bool Syncing = true;

        /// <summary>
        /// A timestamp-derived tick further than this from LastPlesmTick counts as a break: a tick
        /// ahead triggers a resync, and a tick behind drops the packet.
        /// </summary>
        private int PlesmCriticalGapTicks = 50;

        /// <summary>
        /// Writes land this many ticks ahead of the tick Transform reads for the same output
        /// position, so output trails incoming data by 30 pleth ticks.
        /// </summary>
        private int PlesmDelayTicks_ = 30;

        /// <summary>
        /// Latest valid pulse and saturation, or 0 when the reading was invalid; each is stamped
        /// into every ring slot written afterwards.
        /// </summary>
        private short CurrentPulse;
        private short CurrentSat;

        private volatile AlarmState alarm_ = AlarmState.None;

        /// <summary>
        /// Measurement packets handled since Start. Alarm evaluation starts only once this exceeds
        /// PacketCountMin, so the first 8 packets can neither raise nor clear a sensor alarm.
        /// </summary>
        private volatile int PacketCount = 0;
        private int PacketCountMin = 7;

		/// <summary>
		/// Counter value expected in the next measurement packet. A two-byte counter can never
		/// equal -2, so the first packet always forces a resync. The expected value is not wrapped,
		/// so a counter rolling from 65535 to 0 also forces one.
		/// </summary>
		private int SignalPacketCounter = -2;

        /// <summary>
        /// Master output rate and pleth rate, both taken from the emitter factory; their ratio
        /// converts master ticks to pleth ticks.
        /// </summary>
        private double MasterSamplingFrequency;
        private double PlesmSamplingFrequency;
        /// <summary>
        /// Master ticks handed out by Grab since Setup; Transform and the resync anchor use it as
        /// the current output position.
        /// </summary>
        private int TotalTicksToGrab;
        /// <summary>
        /// Hardware channel positions within each interleaved output tick of DataOut, filled by
        /// Setup.
        /// </summary>
        private int PlesmExternalChannelIndex;
        private int SaturationExternalChannelIndex;
        private int PulseExternalChannelIndex;
        /// <summary>
        /// Cleared by Stop so that Scan returns false at once.
        /// </summary>
        private bool Running;

        /// <summary>
        /// Tags a multichannel resource with the vendor ID and clears ParamStatus.
        /// </summary>
        public Protocol_Nonin_Pulse_BLE(DeviceDescription Description)
			: base(Description)
		{
            if (Description.Resource is Resource_MultiChannel)
                Description.Resource.Vendor = Ralvidor.Essentials.VendorID.NONIN;
			Description.ParamStatus = null;
		}

        /// <summary>
        /// Runs a passive scan for up to about 2 s. Each detected device whose upper-cased name
        /// starts with NoninDeviceBaseID becomes a DeviceDescription, and the outcome is reported
        /// through HALError and the return value.
        /// </summary>
        public bool List(ref List<DeviceDescription> Descriptions)
        {
            BLEDiscovery scanner = null;
            try
            {
                scanner = new BLEDiscovery(ScanMode);
                scanner.ScanStart();

                Stopwatch sw = new Stopwatch();
                sw.Restart();
                // Polls every 100 ms until the scanner leaves the active state or 2000 ms have
                // passed.
                while (scanner.ErrorState == BLEErrorState.DISC_SCAN_ACTIVE)
                {
                    if (sw.ElapsedMilliseconds > 2000)
                        break;
                    Thread.Sleep(100);
                }

                scanner.ScanStop();
            }
            catch (Exception ex)
            {
                 // Exceptions are shown in a message box rather than rethrown; if the constructor
                 // threw, scanner stays null and the method reports AdapterFail.
                 System.Windows.Forms.MessageBox.Show("Bluetooth LE discovery exception " + ex.ToString());
            }
            finally
            {
                if (scanner != null)
                    scanner.ScanDispose();
            }
            if (scanner == null)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.AdapterFail);
                return false;
            }
            if (scanner.ErrorState == BLEErrorState.OK)
            {

                // With a null or empty device list the method falls through to return false
                // without assigning a core code.
                List<BLEDeviceDescription> devs = scanner.GetDetectedDevices();
                Descriptions = new List<DeviceDescription>();
                if (devs!=null && devs.Count > 0)
                {
                    foreach (BLEDeviceDescription ddsc in devs)
                    {
                        // Matching is case-insensitive through ToUpper; devices with other names
                        // are skipped.
                        if(ddsc.Name.ToUpper().StartsWith(NoninDeviceBaseID))
                        {
                        DeviceDescription desc = new DeviceDescription(Ralvidor.Essentials.HardwareClassID.NONINPULSE_GENERIC_BLE, Ralvidor.Essentials.ProtocolClassID.SATPULSECHARGER, Ralvidor.Essentials.ProtocolMode.USB);
                        if (desc.Resource != null)
                            desc.Resource.Vendor = Ralvidor.Essentials.VendorID.NONIN;
                        // Splits the advertised name on '_': the first part becomes DriverName and
                        // the last becomes the serial, so P_A_42 gives P and 42. A name without
                        // '_' is used whole, with an empty serial.
                        string[] names=ddsc.Name.Split('_');
                        if (names.Length > 1)
                        {                        
                            desc.DriverName = names[0];
                            desc.DriverSerialNumber = names[names.Length-1];
                        }
                        else{
                            desc.DriverName = ddsc.Name;
                            desc.DriverSerialNumber = "";
                        }
                        // Open parses this string back with UInt64.TryParse, so it must be the
                        // decimal form of the address.
                        desc.Address = ddsc.Address.ToString();
                        Descriptions.Add(desc);
                        }
                    }
                    // Succeeds only if at least one name matched the prefix.
                    if (Descriptions.Count > 0)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.OK);
                        return true;
                    }
                    else
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.EnumerateNoDevices);
                        return false;
                    }
                }
            }
            else
            {
                // Maps scanner failures to HAL codes; a state not listed here leaves the previous
                // code in place.
                switch (scanner.ErrorState)
                {
                    case BLEErrorState.IFACE_TURNEDOFF:
                    case BLEErrorState.IFACE_NOTFOUND:
                        {
                            HALError.AssignCoreCode(HALCoreErrorCode.AdapterFail);
                            break;
                        }

                    case BLEErrorState.ERROR:
                    case BLEErrorState.WRONG_PARAMS:
                    case BLEErrorState.DISC_FAILED:
                    case BLEErrorState.PARSE2NUMERIC:
                    case BLEErrorState.DISC_SCAN_ACTIVE:
                        {
                            HALError.AssignCoreCode(HALCoreErrorCode.EnumerateFail);
                            break;
                        }

                    case BLEErrorState.DISC_NOTFOUND:
                        {
                            HALError.AssignCoreCode(HALCoreErrorCode.EnumerateNoDevices);
                            break;
                        }
                }
            }
            return false;
        }


        /// <summary>
        /// Starts three async reads of the build, model and firmware-revision characteristics,
        /// pausing 20 ms after each, then collects the results. It fails if the device was never
        /// opened, the build is not an integer or the revision is empty.
        /// </summary>
        public bool UpdateInformation()
        {
            if (bleDevDesc == null)
                return false;
            List<TransmitOperation> reads = new List<TransmitOperation>();
            reads.Add(new TransmitOperation(0));
            bleDevDesc.BeginReadValueAsync(reads[0], BTHLE.Obsolete.ServiceShortUUIDEx.GATT_FIRMWARE, BTHLE.Obsolete.CharID.FIRMWARE_BUILD);
            Thread.Sleep(20);
            reads.Add(new TransmitOperation(1));
            bleDevDesc.BeginReadValueAsync(reads[1], BTHLE.Obsolete.ServiceShortUUIDEx.GATT_FIRMWARE, BTHLE.Obsolete.CharID.MODEL_NUMBER);
            Thread.Sleep(20);
            reads.Add(new TransmitOperation(2));
            bleDevDesc.BeginReadValueAsync(reads[2], BTHLE.Obsolete.ServiceShortUUIDEx.GATT_FIRMWARE, BTHLE.Obsolete.CharID.FIRMWARE_REVISION);
            Thread.Sleep(20);
          

            string strBuild = reads[0].GetStringResult();
            int build = 0;
            // A non-integer build fails the whole update before the model and firmware are stored.
            if (int.TryParse(strBuild, out build))
                Description.Resource.Version = build;
            else
                return false;
            string strModel = reads[1].GetStringResult();
            // The model number string is stored as the serial number, replacing the one Identify
            // copied from the advertised name.
            Description.Resource.SerialNumber = strModel;
            string strFirmware = reads[2].GetStringResult();
            if (!String.IsNullOrEmpty(strFirmware))
            {
                // Major comes from the first part; minor and revision default to 0 when absent or
                // non-numeric and are packed as minor*100+revision, so 2.3.15 gives major 2 and
                // minor 315. A non-numeric first part leaves the major unchanged, because the else
                // below pairs with the length check, which Split always passes.
                string[] parts = strFirmware.Split('.');
                if (parts.Length > 0)
                {
                    if (int.TryParse(parts[0], out build))
                        Description.Resource.FirmwareVersionMajor = build;
                }
                    else
                        return false;
                int minVer = 0;
                if (parts.Length > 1 && int.TryParse(parts[1], out build))
                        minVer = build;
                int revision = 0;
                if (parts.Length > 2 && int.TryParse(parts[2], out build))
                        revision = build;
                Description.Resource.FirmwareVersionMinor = minVer*100 + revision;
            }
            else
                return false;
             return true;
        }


        /// <summary>
        /// A non-detailed identify of a resource already at version 3150 skips reading the device.
        /// Otherwise the identity fields are reset, the serial is seeded from the advertised name,
        /// and the result is that of UpdateInformation.
        /// </summary>
        public bool Identify(DeviceDescription Description, bool Detailed)
		{
			bool Result = false;

			Resource_MultiChannel res = Description.Resource as Resource_MultiChannel;

			bool detParam = true;

			if (!Detailed)
				if (res.Version == 3150)
					detParam = false;

			if (detParam)
			{
				Description.Resource.SerialNumber = Description.DriverSerialNumber;
				Description.Resource.Version = 0;
				Description.Resource.FirmwareVersionMajor = 0;
				Description.Resource.FirmwareVersionMinor = 0;
                if (UpdateInformation())
                    Result = true;
			}
			else
				Result = true;

			return Result;
		}

        /// <summary>
        /// Needs Address as a decimal 64-bit number. It connects with OnCharacteristicsChanged as
        /// the notification handler and a 4000 ms timeout.
        /// </summary>
        bool IConnectable.Open()
        {
            if (String.IsNullOrEmpty(Description.Address))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_BySerialFail);
                return false;
            }
            ulong addr;
            if (!UInt64.TryParse(Description.Address, out addr))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_BySerialFail);
                return false;
            }

            bleDevDesc = new BTHLE.Obsolete.BLEDeviceDescription(addr, Description.DriverName);
            bool result = bleDevDesc.Connect(OnCharacteristicsChanged, ConnectTimeOut, true);
            if (result == false)
            {
                // Every listed failure state maps to Open_BySerialFail except DEV_SERV_TIMEOUT,
                // which becomes TimeOut; unlisted states assign nothing.
                switch (bleDevDesc.ErrorState)
                {
                    case BLEErrorState.DEV_CONNECT_FAILED:
                        HALError.AssignCoreCode(HALCoreErrorCode.Open_BySerialFail);
                        break;
                    case BLEErrorState.DEV_NOT_CONNECTED:
                        HALError.AssignCoreCode(HALCoreErrorCode.Open_BySerialFail);
                        break;
                    case BLEErrorState.DEV_ERROR:
                    case BLEErrorState.DEV_INUSE:
                    case BLEErrorState.DEV_NOTFOUND:
                    case BLEErrorState.DEV_NOTPOWERED:
                    case BLEErrorState.DEV_SERV_ERROR:							
                         HALError.AssignCoreCode(HALCoreErrorCode.Open_BySerialFail);
                        break;
                    case BLEErrorState.DEV_NOT_REACHEBLE:
                        HALError.AssignCoreCode(HALCoreErrorCode.Open_BySerialFail);
                        break; 
                    case BLEErrorState.DEV_SERV_TIMEOUT:
                        HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
                        break;
                }
            }
            else
                 SendCommand("ACT=3");
            return result;
        }

        /// <summary>
        /// Disconnects if Open created a device description, and always reports success.
        /// </summary>
        bool IConnectable.Close(bool ShutDown)
        {
            if (bleDevDesc != null)
                bleDevDesc.Disconnect();
            return true;
        }

        /// <summary>
        /// Creates the queue on first use, otherwise empties it, discarding packets left from a
        /// previous run.
        /// </summary>
        private void ClearPacketList()
		{
			lock (packetListLocker)
			{
				if (PacketList == null)
				{
                    PacketList = new List<PacketBleBase>();
				}
				else
					PacketList.Clear();
			}
		}

		private bool PacketListAny
		{
			get
			{
				lock (packetListLocker)
				{
					if (PacketList != null)
						return PacketList.Count > 0;
					else
						return false;
				}
			}
		}

		/// <summary>
		/// Called from OnCharacteristicsChanged; it creates the queue lazily so that a notification
		/// arriving before Setup has somewhere to go.
		/// </summary>
		private void AddToPacketList(PacketBleBase packet)
		{
			lock (packetListLocker)
			{
				if (PacketList == null)
				{
                    PacketList = new List<PacketBleBase>();
				}
				PacketList.Add(packet);
			}
		}

		/// <summary>
		/// Removes the oldest Count packets in one locked step; a Count above the queue length
		/// makes the indexer throw.
		/// </summary>
		private void GetPackets(int Count)
		{
            List<PacketBleBase> packets = new List<PacketBleBase>();
			lock (packetListLocker)
			{
				for (int i = 0; i < Count; i++)
					packets.Add(PacketList[i].Clone() as PacketBleBase);
				PacketList.RemoveRange(0, Count);
			}
		}

        /// <summary>
        /// Dequeues the oldest packet as a clone, or returns null when the queue is empty; it
        /// assumes the queue exists, which ClearPacketList in Setup and Start ensures.
        /// </summary>
        private PacketBleBase GetPacket()
        {
            PacketBleBase packet = null;
            lock (packetListLocker)
            {
                if (PacketList.Count == 0)
                    return null;
                packet = PacketList[0].Clone() as PacketBleBase;
                PacketList.RemoveAt(0);
            }
            return packet;
        }
    
        /// <summary>
        /// Allocates a fresh zeroed ring; this runs in Setup, so ClearBuffer and
        /// ProcessSignalPacket need Setup to have run first.
        /// </summary>
        private void CreateStreamFactory(Resource_MultiChannel Resource)
        {
            this.streamBuffer = new OxyElement[StreamBufferLength];
        }

        /// <summary>
        /// Zeroes every slot. Scan calls this when the device is deemed lost so that stale samples
        /// and values are not replayed.
        /// </summary>
        private void ClearBuffer()
        {
            for (int i = 0; i < streamBuffer.Length; i++)
                this.streamBuffer[i] = new OxyElement();
        }

        /// <summary>
        /// Makes the next pleth packet re-anchor; a LastPlesmTick of -1 marks that nothing has been
        /// written yet.
        /// </summary>
        public void ResetStreamSync()
        {
            Syncing = true;
            this.SyncTimeOffset = DateTimeOffset.MinValue;
            this.SyncPlesmTick = 0;
            this.LastPlesmTick = -1;
        }

        /// <summary>
        /// Converts time since the anchor into pleth ticks. With a pleth rate of 75, SyncPlesmTick
        /// 100 and a timestamp 400 ms after the anchor, it gives 100 + 30 = 130. The added 1e-6
        /// keeps a value such as 29.9999999 from truncating to 29.
        /// </summary>
        private int GetPlesmTick_(DateTimeOffset timeOffset)
        {
            return SyncPlesmTick + (int)((timeOffset - SyncTimeOffset).TotalMilliseconds * PlesmSamplingFrequency / 1000.0 + 1e-6);
        }

        /// <summary>
        /// Accepts 1 to 510; anything else is treated as no reading.
        /// </summary>
        private bool PulseValueValid(short _pulse)
        {
            return (_pulse > 0 && _pulse < 511);
        }

        /// <summary>
        /// Accepts 1 to 126; anything else is treated as no reading.
        /// </summary>
        private bool SatValueValid(short _sat)
        {
            return (_sat > 0 && _sat < 127);
        }
        /// <summary>
        /// Applies one queued packet. Pleth packets are placed in the ring at their tick position.
        /// Measurement packets update pulse, saturation, alarms, battery mode and the activity
        /// level.
        /// </summary>
        private void ProcessSignalPacket(Resource_MultiChannel Resource, PacketBleBase p)
        {
            if (p == null)
                return;

            if (p.PacketType == BLEPacketType.PLETYSMOGRAMM)
            {
                PacketBlePlesm packet = p as PacketBlePlesm;
                if (packet != null)
                {

                    int count = packet.pdata.Length;
                    int plesmTick = 0;
                    // Local copy, so that a resync decided below can be acted on before the shared
                    // flag is touched.
                    bool syncing = Syncing;

                    //calculate ticks
                    if (!Syncing)
                    {
                        // Estimates the packet's position from its timestamp. This is used only to
                        // detect a break larger than PlesmCriticalGapTicks; a tick behind by that
                        // much marks a stale packet, which is dropped.
                        plesmTick = GetPlesmTick_(p.TimeOffset);
                        if (Math.Abs(plesmTick - LastPlesmTick) > PlesmCriticalGapTicks)
                        {
                            if (plesmTick > LastPlesmTick)
                            {
                                syncing = true;
                            }
                            else
                                return;
                        }
                    }

                    if (syncing)
                    {
                        int ETicksToGrab = TotalTicksToGrab;
                        // Re-anchors by tying the packet's timestamp to the pleth tick that
                        // matches the master ticks already grabbed. For example, 400 grabbed ticks
                        // at a 100 Hz master rate and a 75 Hz pleth rate give 300, and
                        // GetPlesmTick_ then returns that same tick for this packet.
                        this.SyncTimeOffset = p.TimeOffset;
                        this.SyncPlesmTick = (int)(ETicksToGrab * PlesmSamplingFrequency / MasterSamplingFrequency + 1e-6);
                        plesmTick = GetPlesmTick_(p.TimeOffset);
                        Syncing = false;
                    }
                    // Without a resync, samples continue contiguously from LastPlesmTick and
                    // timestamp jitter is ignored.
                    if (!syncing)
                        plesmTick = LastPlesmTick;

                    //fill gap
                    if ( LastPlesmTick != plesmTick)
                    {
                        // A gap exists only after a re-anchor. It is filled with a linear ramp
                        // from the last written sample to this packet's first sample: with cgap 4,
                        // previous 100 and new 200, it writes 100, 125, 150 and 175 before the
                        // packet's 200.
                        int cgap = plesmTick - LastPlesmTick; //amount of lost data
                        if (cgap > 0)
                        {
                            short prevplesm = 0;
                            // C# % keeps the sign of a negative operand, so the >= 0 tests skip
                            // reading before the ring start; with LastPlesmTick -1 and the 30-tick
                            // delay the index is 28, which is still read.
                            int prt = (LastPlesmTick + PlesmDelayTicks_ - 1) % StreamBufferLength;
                            if (prt >= 0)                            
                                prevplesm = streamBuffer[prt].Plesm;

                            short newpesm = 0;
                            if ((plesmTick + PlesmDelayTicks_) % StreamBufferLength >= 0)
                                newpesm = (short)packet.pdata[0];


                            // Gap slots take the current pulse and saturation, not the values that
                            // were current when the data went missing.
                            for (int k = 0; k < cgap; k++)
                            {
								int gapIdx = (LastPlesmTick + k + PlesmDelayTicks_) % StreamBufferLength;
								short val = (short)(newpesm - (double)(cgap - k) * (double)(newpesm - prevplesm) / (double)cgap);
                                streamBuffer[gapIdx] = new OxyElement(val, CurrentPulse, CurrentSat);
                            }
                        }
                    }

                    //write packet data into buffer
                    for (int k = 0; k < count; k++)
                    {
                        // Packet samples go to consecutive slots after the delay offset, wrapping
                        // at StreamBufferLength.
                        int gapIdx = (plesmTick + k + PlesmDelayTicks_) % StreamBufferLength;
						streamBuffer[gapIdx] = new OxyElement((short)packet.pdata[k], CurrentPulse, CurrentSat);
                    }
                    // The next contiguous write starts right after this packet; Transform also
                    // caps its reads at LastPlesmTick + PlesmDelayTicks_ - 1.
                    LastPlesmTick = plesmTick + count;
                    return;
                }
            }
            else if (p.PacketType == BLEPacketType.CONTINUOUS)
            {
                PacketBleContinuous packet = p as PacketBleContinuous;
                if (packet != null)
                {
                    // A skipped or repeated measurement packet means notifications were lost, so
                    // the pleth stream is re-anchored on its next packet.
                    if(packet.Counter != SignalPacketCounter)
						Syncing = true;
					SignalPacketCounter = packet.Counter + 1;


                    //alarm determination
                    if (PacketCount > PacketCountMin)
                    {
                        // Searching, a weak signal or a sensor flag raise SensorAlarm once and
                        // report PatientMissing. When all three are clear, any alarm, including
                        // DeviceLost, is dropped and SensorOK is reported.
                        if (packet.Searching || packet.WeakSignal || packet.SensorAlarm)
                        {
                            if (alarm_ == AlarmState.None)
                            {
                                alarm_ = AlarmState.SensorAlarm;
                                 HALError.AssignCoreCode(HALCoreErrorCode.PatientMissing);
                            }
                        }
                        else
                        {
                            if (alarm_ != AlarmState.None)
                            {
                                alarm_ = AlarmState.None;
                                HALError.AssignCoreCode(HALCoreErrorCode.SensorOK);
                            }
                        }
                    }


                    //battery info
                    Ralvidor.Essentials.PowerSupplyMode psm = Ralvidor.Essentials.PowerSupplyMode.UNDEFINED;
                    // Battery byte bands: 31 and up reads as mains, 23 to 30 as full, 18 to 22 as
                    // low, and below 18 as empty.
                    if (packet.Battery >= 31)
                         psm = Ralvidor.Essentials.PowerSupplyMode.MAINS_ADAPTER;
                    else if (packet.Battery >= 23)
                         psm = Ralvidor.Essentials.PowerSupplyMode.REMOVABLE_BATTERY_FULL;
                    else if (packet.Battery >= 18)
                         psm = Ralvidor.Essentials.PowerSupplyMode.REMOVABLE_BATTERY_LOW;
                    else
                        psm = Ralvidor.Essentials.PowerSupplyMode.REMOVABLE_BATTERY_EMPTY;
                    
                    Description.SetPowerSupplyMode(psm, false);

                    //pulse and saturation data
                    if (PulseValueValid(packet.Pulse))
                        CurrentPulse = packet.Pulse;
                    else
                        CurrentPulse = 0;

                    // Invalid readings become 0 before they are pushed to the emitter's info value
                    // and stamped into later ring slots.
                    UpdateEmitterInfoValue(Resource, PulseExternalChannelIndex, CurrentPulse);

                    if (SatValueValid(packet.Sat))
                         CurrentSat = packet.Sat;
                    else
                         CurrentSat = 0;
                    UpdateEmitterInfoValue(Resource, SaturationExternalChannelIndex, CurrentSat);
                }
                // Counts the packet and resets IdleLevel; only measurement packets reach this, so
                // pleth packets never reset IdleLevel.
                PacketCount++;
                Description.Resource.IdleLevel = 0;
            }
        }

        /// <summary>
        /// A channel index for which the factory has no description is skipped silently.
        /// </summary>
        private void UpdateEmitterInfoValue(Resource_MultiChannel Resource, int Index, short Value)
        {
            Essentials.EmitterDescription desc = Resource.EmitterFactory.GetEmitterDescription(Index);
            if (desc != null)
                desc.InfoValue = Value;
        }

        /// <summary>
        /// True only while a device description exists and reports Online.
        /// </summary>
        private bool IsOnline
        {
            get
            {
                return this.bleDevDesc!=null && this.bleDevDesc.Online == true;
            }
        }

        /// <summary>
        /// Order matters here. The emitter factory is populated and reconciled before channel
        /// indices and rates are read from it. Then the data buffer is deployed, the ring is
        /// allocated, and the sync, alarm and grab counters are reset.
        /// </summary>
        public bool Setup()
		{
			Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            ClearPacketList();

            bool requiresEvents = Resource.RequiresEvents;
            Resource.PopulateEmitterFactory(true, Resource.DataType, requiresEvents);
            Resource.Reconcile(this.Description, Ralvidor.Essentials.UTID.STATUS);

			this.SaturationExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(Ralvidor.Essentials.UID.PPG_SAT);
            this.PulseExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(Ralvidor.Essentials.UID.HR_PULSE);
            this.PlesmExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(Ralvidor.Essentials.UID.PLESM);

			// Every emitter is set to the master rate; the pleth rate from
			// CarrierSamplingFrequency is kept only for the ring conversion.
			foreach (Essentials.EmitterDescription ed in Resource.EmitterFactory)
				ed.SamplingFrequency = Resource.EmitterFactory.SamplingFrequency;
            this.MasterSamplingFrequency = Resource.EmitterFactory.SamplingFrequency;
            this.PlesmSamplingFrequency = Resource.EmitterFactory.CarrierSamplingFrequency;

			Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(Ralvidor.Essentials.UID.EXTERNAL_ANALOGUE);
			Resource.DataBuffer.TicksWaitingToSkip = 0;
            Resource.DataBuffer.Deploy();
            CreateStreamFactory(Resource);
            Description.SetPowerSupplyMode(Ralvidor.Essentials.PowerSupplyMode.UNDEFINED, true);
            SignalPacketCounter = -2;
            alarm_ = AlarmState.None;
            // Restarts the output position; the pleth anchor made after Start is computed against
            // this value.
            TotalTicksToGrab = 0;
            return true;
        }

        /// <summary>
        /// Clears queued packets and idle state, and resets sync so the first pleth packet anchors
        /// afresh. It then subscribes to both notifications and only after that marks the conveyor
        /// running; it always returns true.
        /// </summary>
        public bool Start()
        {
            ClearPacketList();
            bool result = true;
            if (true)
            {
                this.Description.Resource.IdlePeriods = 0;
                PacketCount = 0;
                EnableTimers();
                ResetStreamSync();
                this.SubscribeEvents();
                Running = true;
            }
            return result;
        }

        /// <summary>
        /// Running is cleared first so that Scan stops processing; the data buffer is destroyed
        /// here and is deployed again only by Setup.
        /// </summary>
        public bool Stop()
        {
            Running = false;
            DisableTimers();
            UnsubscribeEvents();
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;
            if (Resource.DataBuffer != null)
                Resource.DataBuffer.Destroy();
            return true;
        }

        /// <summary>
        /// Requires Open to have set bleDevDesc.
        /// </summary>
        public void SubscribeEvents()
        {
  			bleDevDesc.SubscribeAsync(BTHLE.Obsolete.ServiceShortUUIDEx.GATT_WATCH, BTHLE.Obsolete.CharID.NONIN_PLESM);
            bleDevDesc.SubscribeAsync(BTHLE.Obsolete.ServiceShortUUIDEx.GATT_WATCH, BTHLE.Obsolete.CharID.NONIN_MEASURE);
        }

        public void UnsubscribeEvents()
        {
            bleDevDesc.UnsubscribeAsync(BTHLE.Obsolete.ServiceShortUUIDEx.GATT_WATCH, BTHLE.Obsolete.CharID.NONIN_MEASURE);
            bleDevDesc.UnsubscribeAsync(BTHLE.Obsolete.ServiceShortUUIDEx.GATT_WATCH, BTHLE.Obsolete.CharID.NONIN_PLESM);
        }

        /// <summary>
        /// Spends up to about 200 ms applying queued packets, or sleeps 10 ms when none are queued,
        /// then updates the device-lost alarm. It offers a fixed 2 ticks, so the output pace is set
        /// by the caller's Scan/Grab cadence rather than by incoming data.
        /// </summary>
        bool IConveyor.Scan()
        {
			if (!Running)
				return false;
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;
            if (PacketListAny)
            {
                Stopwatch sw = new Stopwatch();
                sw.Restart();
                do
                {
                    PacketBleBase p = GetPacket();
                    if (p == null)
                        break;
                    ProcessSignalPacket(Resource, p);
                }
                while (sw.ElapsedMilliseconds <= 200);
            }
            else
            {
                Thread.Sleep(10);
            }
            // TicksReceived is reset on every Scan; Grab sets it again before Transform runs.
            Resource.DataBuffer.TicksReceived = 0;
            // An IdleLevel above 5 raises DeviceLost once, wiping the ring and zeroing pulse and
            // saturation; dropping below 2 clears it. Levels 2 to 5 keep the current state.
            if (this.Description.Resource.IdleLevel > 5)
            {
                if (alarm_ != AlarmState.DeviceLost)
                {
                    this.ClearBuffer();
                    this.UpdateEmitterInfoValue(Resource, this.PulseExternalChannelIndex, 0);
                    this.UpdateEmitterInfoValue(Resource, this.SaturationExternalChannelIndex, 0);
                    alarm_ = AlarmState.DeviceLost;
                    HALError.AssignCoreCode(HALCoreErrorCode.SensorError);
                }
            }
            else if (this.Description.Resource.IdleLevel < 2 && alarm_ == AlarmState.DeviceLost)
            {
                this.alarm_ = AlarmState.None;
                HALError.AssignCoreCode(HALCoreErrorCode.SensorOK);
            }
            // TicksReady is always 2, regardless of how many samples arrived.
            int ready = 2;
            Resource.DataBuffer.TicksTotalReady = 0;
            Resource.DataBuffer.TicksReady = ready;
            return (Resource.DataBuffer.TicksReady > 0);
        }

        /// <summary>
        /// A zero request takes all ready ticks, and fewer than TicksMin fails. Transform runs
        /// before TotalTicksToGrab advances, so it sees the start position of this batch.
        /// </summary>
        public bool Grab(int TicksToGrab)
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            if (TicksToGrab == 0)
                TicksToGrab = Resource.DataBuffer.TicksReady;
            if (TicksToGrab < Resource.DataBuffer.TicksMin)
                return false;

            Resource.DataBuffer.TicksReceived = TicksToGrab;
            ((IConveyor)this).Transform();

            TotalTicksToGrab += TicksToGrab;
            return true;
        }

        /// <summary>
        /// Fills DataOut for the ticks received. Each master tick maps to a fractional pleth tick,
        /// and the pleth value is interpolated between the two neighbouring ring slots. Pulse and
        /// saturation come from the lower slot and stay zero unless the device is online and free
        /// of alarms.
        /// </summary>
        public bool Transform()
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            int outputChannels = Resource.InputHardwareChannelCountExternal;
            int dataTicks = Resource.DataBuffer.TicksReceived;
            int outputTick = 0;

            int prevTicks = TotalTicksToGrab;
            int nextTicks = TotalTicksToGrab + dataTicks;
            bool valuesValid = IsOnline && alarm_ == AlarmState.None;

            // Output is zeroed first, so any tick skipped below stays 0.
            for (int i = 0; i < Resource.DataBuffer.DataOut.Length; i++)
                Resource.DataBuffer.DataOut[i] = 0;

            if (prevTicks < nextTicks)
            {
                for (int dataTick = 0; dataTick < dataTicks; dataTick++)
                {
                    //Master ticks correction
                    double masterTick = prevTicks + dataTick;
                    // This simplifies to masterTick * PlesmSamplingFrequency /
                    // MasterSamplingFrequency. With a 100 Hz master rate and a 75 Hz pleth rate,
                    // master tick 10 gives 7.5, so slots 7 and 8 are averaged.
                    double slaveTick = PlesmSamplingFrequency - ((MasterSamplingFrequency - masterTick) * PlesmSamplingFrequency / MasterSamplingFrequency);

                    int actualTickLower = (int)(slaveTick + 1e-6);
                    if (actualTickLower >= 0)
                    {
                        int actualTickUpper = actualTickLower + 1;
                        double ratio = slaveTick - actualTickLower;

                        // Reads are capped at the last written slot, while ratio keeps its
                        // uncapped value. When the cap is not above the lower slot, the tick is
                        // skipped without advancing outputTick, so later values shift earlier and
                        // the tail of the batch stays zero.
                        if (actualTickUpper > LastPlesmTick + PlesmDelayTicks_ - 1)
                        {
                            actualTickUpper = LastPlesmTick + PlesmDelayTicks_ - 1;
                            if (actualTickUpper <= actualTickLower)
                                continue;
                        }

                        if (ratio > 0)
                        {
                            int idxL = actualTickLower % StreamBufferLength;
                            int idxU = actualTickUpper % StreamBufferLength;
                            double vL = streamBuffer[idxL].Plesm;
                            double vU = streamBuffer[idxU].Plesm;
                            double vActual = (vU - vL) * ratio + vL;
                            // DataOut is interleaved: each output tick occupies outputChannels
                            // entries, indexed by the hardware channel position.
                            Resource.DataBuffer.DataOut[outputTick * outputChannels + PlesmExternalChannelIndex] = (short)vActual;

                            if (valuesValid)
                            {
                                Resource.DataBuffer.DataOut[outputTick * outputChannels + PulseExternalChannelIndex] = streamBuffer[idxL].Pulse;
                                Resource.DataBuffer.DataOut[outputTick * outputChannels + SaturationExternalChannelIndex] = streamBuffer[idxL].Sat;
                            }
                        }
                        else if (ratio == 0)
                        {
                            // An exact pleth tick is copied without interpolation.
                            int idxA = ((int)slaveTick) % StreamBufferLength;
                            double vActual = streamBuffer[idxA].Plesm;
                            Resource.DataBuffer.DataOut[outputTick * outputChannels + PlesmExternalChannelIndex] = (short)vActual;

                            if (valuesValid)
                            {
                                Resource.DataBuffer.DataOut[outputTick * outputChannels + PulseExternalChannelIndex] = streamBuffer[idxA].Pulse;
                                Resource.DataBuffer.DataOut[outputTick * outputChannels + SaturationExternalChannelIndex] = streamBuffer[idxA].Sat;
                            }
                        }
                        if (!valuesValid)
                        {
                            Resource.DataBuffer.DataOut[outputTick * outputChannels + PulseExternalChannelIndex] = 0;
                            Resource.DataBuffer.DataOut[outputTick * outputChannels + SaturationExternalChannelIndex] = 0;
                        }
                        outputTick++;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// No service data is kept for this device; the method always succeeds.
        /// </summary>
        public bool UpdateServiceData()
        {
            return true;
        }
        #region BLE
        /// <summary>
        /// Frames the text with CreateCommand and writes it to the control characteristic
        /// asynchronously; the null frame that empty text produces is passed on as is.
        /// </summary>
        private void SendCommand(string CommandText)
        {
            TransmitOperation Data = new TransmitOperation(0);            
            Data.ByteBuffer = CreateCommand(CommandText);
            bleDevDesc.WriteValueAsync(Data, BTHLE.Obsolete.ServiceShortUUIDEx.GATT_WATCH, BTHLE.Obsolete.CharID.NONIN_CONTROL);               
        }

        /// <summary>
        /// Frame layout: byte 0x60, the ASCII letters N, M and I, a length byte counting the text
        /// plus CR LF, the text at one byte per char, then CR LF. ACT=3 gives 12 bytes with a
        /// length byte of 7. The length is a single byte, so text longer than 253 characters wraps
        /// it.
        /// </summary>
        byte[] CreateCommand(string CommandStr)
        {
            if (String.IsNullOrEmpty(CommandStr))
                return null;
            int length = 5 + CommandStr.Length + 2;
            byte[] commandArr = new byte[length];
            commandArr[0] = 0x60;
            commandArr[1] = (byte)'N';
            commandArr[2] = (byte)'M';
            commandArr[3] = (byte)'I';
            commandArr[4] = (byte)(length - 5);
            int ptr = 5;
            for (int i = 0; i < CommandStr.Length; i++)         
                commandArr[ptr++] = (byte)CommandStr[i];
            commandArr[ptr++] = 0x0D;
            commandArr[ptr++] = 0x0A;
            return commandArr;
        }

        /// <summary>
        /// Parses notification bytes into packets and queues them for Scan; empty buffers and other
        /// characteristics are ignored.
        /// </summary>
        public void OnCharacteristicsChanged(BTHLE.Obsolete.CharID chid, byte[] ByteBuffer, DateTimeOffset timeStamp)
        {
            if (ByteBuffer == null || ByteBuffer.Length == 0)
                return;
            if (chid == BTHLE.Obsolete.CharID.NONIN_PLESM)
            {
                // Byte 0 is the used length, which must be at least 3 and fit within the buffer.
                // Bytes from 1 up to lenByte-3 hold big-endian 16-bit samples offset by 32767, and
                // the last two used bytes hold a big-endian tick. With lenByte 9, bytes 1 to 6
                // give three samples and bytes 7 and 8 give the tick; a raw 0x8000 becomes 1.
                int lenByte = ByteBuffer[0];
                if (lenByte >= 3 && lenByte <= ByteBuffer.Length)
                {
                    short[] values = new short[(lenByte - 3) / 2];
                    int cPtr = 0;             
                    for (int i = 1; i < lenByte - 3; i += 2)
                    {
                        int val = (ByteBuffer[i] << 8) | ByteBuffer[i + 1];
                        values[cPtr] = (short)(val - 32767);
                        cPtr++;
                    }
                    int tPre = lenByte - 1;
                    int tickVal = (ByteBuffer[tPre - 1] << 8) | ByteBuffer[tPre];
                    PacketBlePlesm packet = new PacketBlePlesm(timeStamp, tickVal);
                    packet.SetData(values);
                    AddToPacketList(packet);
                }
            }
            else if (chid == BTHLE.Obsolete.CharID.NONIN_MEASURE)
            {
                // Needs at least 10 bytes: status at 1, battery at 2, big-endian amplitude index
                // at 3 and 4, big-endian counter at 5 and 6, saturation at 7, and big-endian pulse
                // at 8 and 9.
                if (ByteBuffer[0] >= 10 && ByteBuffer.Length >= 10)
                {
                    int cntr = (ByteBuffer[6] | (ByteBuffer[5] << 8));
                    PacketBleContinuous cDat = new PacketBleContinuous(timeStamp, cntr);
                    cDat.Status = ByteBuffer[1];
                    cDat.Battery = ByteBuffer[2];
                    cDat.AmplitudeIndex = (ByteBuffer[4] | (ByteBuffer[3] << 8));
                    cDat.Sat = ByteBuffer[7];
                    cDat.Pulse = (short)(ByteBuffer[9] | (ByteBuffer[8] << 8));
                    AddToPacketList(cDat);
                }
            }
      }
        #endregion

    }
}
