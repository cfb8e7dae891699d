/*
 * Talks to a Nonin pulse oximeter over Bluetooth LE. List finds advertised devices whose names
 * start with the Nonin prefix, Open connects and registers OnCharacteristicsChanged, and Identify
 * reads the model, serial and firmware strings through UpdateInformation. After Setup and then
 * Start subscribe to the PPG and oximetry characteristics, the notification callback parses raw
 * bytes into packets and queues them under packetListLocker. Scan drains that queue: plethysmogram
 * samples go into a ring buffer indexed by a 75 Hz tick clock, and oximetry packets update the
 * latest pulse, saturation, battery and alarm state. Grab then calls Transform, which resamples
 * the ring buffer to the master sampling frequency and writes interleaved plethysmogram, pulse and
 * saturation values into the resource's output buffer.
 */
namespace Ralvidor.Hardware.Protocol
{
    using BTHLEFW;
    using Essentials;
    using Essentials.Format;
    using Essentials.Format.Nonin;
    using Essentials.Nonin;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows.Forms;
    using static BLECommon;
    using static BTHLEFW.BLECore;
    using static FTDevice;

internal class Protocol_Nonin_Pulse_BLE2 : Protocol_Base, IConnectable, IDiscriminable, IConveyor
{
    public bool DebugMode;

    /// <summary>
    /// Prefix that an advertised name must start with, compared after upper-casing, for List to
    /// accept the device.
    /// </summary>
    private const string NoninDeviceBaseID = "NONIN";

    private BLEDevice bleDevice;

    /// <summary>
    /// Milliseconds passed to BLEDevice.Connect in Open.
    /// </summary>
    private const int ConnectTimeOut = 4000;
    private const string charDescPPG = "Nonin PPG";
    private const string charDescOximetry = "Nonin Continuous Oximetry";
    /// <summary>
    /// Queue of parsed packets. OnCharacteristicsChanged adds to it and Scan drains it, and every
    /// access goes through packetListLocker.
    /// </summary>
    private List<PacketBleBase> PacketList;

    private object packetListLocker = new object();
    /// <summary>
    /// Size of the plethysmogram ring buffer in 75 Hz ticks. Every write and read index is taken
    /// modulo this value.
    /// </summary>
    private int StreamBufferLength = 2000;

    /// <summary>
    /// One ring-buffer slot: a plethysmogram sample plus the pulse and saturation values that were
    /// current when it was written.
    /// </summary>
    private struct OxyElement
    {
        public short Plesm;
        public short Pulse;
        public short Sat;

        public OxyElement(short Plesm, short Pulse, short Sat)
        {
            this.Plesm = Plesm;
            this.Pulse = Pulse;
            this.Sat = Sat;
        }
    }

    private OxyElement[] streamBuffer;

    /// <summary>
    /// While true, the next plethysmogram packet re-anchors the tick clock. It is set by
    /// ResetStreamSync and when an oximetry packet counter arrives out of sequence.
    /// </summary>
    private bool Syncing = true;

    /// <summary>
    /// Timestamp and tick of the last anchor point, used by GetPlesmTick_ to turn a packet
    /// timestamp into a plethysmogram tick.
    /// </summary>
    private DateTimeOffset SyncTimeOffset;
    private int SyncPlesmTick;
    /// <summary>
    /// One past the last plethysmogram tick written. ResetStreamSync sets it to -1.
    /// </summary>
    private int LastPlesmTick;

    /// <summary>
    /// A packet whose timestamp-derived tick is more than this many ticks from LastPlesmTick forces
    /// a resync if it is later, or is dropped if it is earlier.
    /// </summary>
    private int PlesmCriticalGapTicks = 50;
    /// <summary>
    /// Samples are written this many ticks ahead of their tick, while Transform reads at the plain
    /// tick. Output therefore trails the incoming data by this amount.
    /// </summary>
    private int PlesmDelayTicks_ = 30;

    private short CurrentPulse;
    private short CurrentSat;
    private enum AlarmState
    {
        None,
        SensorAlarm,
        PatientAlarm,
        DeviceLost
    }
    /// <summary>
    /// Written from packet processing in Scan and read in Transform. The HALError code is assigned
    /// only when the state changes.
    /// </summary>
    private volatile AlarmState alarm_;
    /// <summary>
    /// Counts oximetry packets since Start. Alarm evaluation begins only once it exceeds
    /// PacketCountMin.
    /// </summary>
    private volatile int PacketCount;
    private int PacketCountMin = 7;
    /// <summary>
    /// Expected counter of the next oximetry packet. Parsed counters are masked to 0..65535, so the
    /// initial -2 never matches and the first packet always sets Syncing.
    /// </summary>
    private int SignalPacketCounter = -2;

    private double MasterSamplingFrequency;
    private double PlesmSamplingFrequency;

    /// <summary>
    /// Master ticks handed out by Grab so far. Transform uses it as the index of the first tick in
    /// the current batch.
    /// </summary>
    private int TotalTicksToGrab;

    private int PlesmExternalChannelIndex, SaturationExternalChannelIndex, PulseExternalChannelIndex;

    private bool Running;

        public Protocol_Nonin_Pulse_BLE2(DeviceDescription Description)
            : base(Description)
        {
            // The vendor is assigned only when the resource is multichannel. ParamStatus is
            // cleared in every case.
            if (Description.Resource is Resource_MultiChannel)
            {
                Description.Resource.Vendor = VendorID.ITL;
            }
            Description.ParamStatus = null;
        }

        /// <summary>
        /// Replaces Descriptions with the matching devices. Returns true only if at least one
        /// advertised name matched, and maps the enumeration status to a HALError code.
        /// </summary>
        public bool List(ref List<DeviceDescription> Descriptions)
        {
            bool Result = false;
            Descriptions = new List<DeviceDescription>();
            List<BLEDeviceDescription> bleDescriptions = new List<BLEDeviceDescription>();
            BLEEnumerateResult statusEnum = Enumerate(bleDescriptions);

            if (statusEnum == BLEEnumerateResult.OK)
            {
                bool Filter = false;
                foreach (BLEDeviceDescription dd in bleDescriptions)
                {

                    // The match ignores case. For an advertised name such as "Nonin_X_123", the
                    // split below gives driver name "Nonin" and serial "123", taking the last
                    // underscore part however many there are.
                    if (dd.Name.ToUpper().StartsWith(NoninDeviceBaseID))
                    {
                        DeviceDescription desc = new DeviceDescription(HardwareClassID.Nonin, ProtocolClassID.Nonin_Pulse_BLE_V1, ProtocolMode.Protocol_Nonin_Pulse_BLE_v1);
                        if (desc.Resource != null)
                        {
                            desc.Resource.Vendor = VendorID.ITL;
                        }

                        string[] words = dd.Name.Split('_');
                        if (words.Length > 1)
                        {
                            desc.DriverName = words[0];
                            desc.DriverSerialNumber = words[words.Length - 1];
                        }
                        else
                        {
                            desc.DriverName = dd.Name;
                            desc.DriverSerialNumber = "";
                        }
                        desc.SignalStrength = dd.SignalStrength.ToString();
                        // The address is stored as its decimal string, which Open parses back with
                        // ulong.TryParse.
                        desc.Address = dd.Address.ToString();
                        Descriptions.Add(desc);
                        Filter = true;
                    }
                }
                // The adapter answered but nothing matched, so this is reported as
                // EnumerateNoDevices rather than OK.
                if (!Filter)
                {
                    statusEnum = BLEEnumerateResult.EnumerateNoDevices;
                }
                else
                {
                    Result = true;
                }
            }
            switch (statusEnum)
            {
                case BLEEnumerateResult.OK:
                    HALError.AssignCoreCode(HALCoreErrorCode.OK);
                    break;
                case BLEEnumerateResult.EnumerateNoDevices:
                    HALError.AssignCoreCode(HALCoreErrorCode.EnumerateNoDevices);
                    break;
                case BLEEnumerateResult.AdapterFail:
                    HALError.AssignCoreCode(HALCoreErrorCode.AdapterFail);
                    break;
                case BLEEnumerateResult.Unknown:
                default:
                    HALError.AssignCoreCode(HALCoreErrorCode.EnumerateFail);
                    break;
            }

            return Result;
        }

        /// <summary>
        /// Reads the standard Device Information strings (model number, serial number, firmware
        /// revision) from an open device into the resource. Returns false if no device is open, if
        /// the model number is not an integer, or if the firmware string is empty.
        /// </summary>
        public bool UpdateInformation()
        {
            if (bleDevice == null)
            {
                return false;
            }

            List<TransmitOperation> transmitOperations = new List<TransmitOperation>();
            // The three reads are issued in order with a short pause after each. Their results are
            // read back by operation index below.
            OperationFlags flags = OperationFlags.Detailed | OperationFlags.MakeThreadSafe;

            transmitOperations.Add(new TransmitOperation(0));
            bleDevice.Read(0x2A24, transmitOperations[0], flags);
            System.Threading.Thread.Sleep(10);

            transmitOperations.Add(new TransmitOperation(1));
            bleDevice.Read(0x2A25, transmitOperations[1], flags);
            System.Threading.Thread.Sleep(10);

            transmitOperations.Add(new TransmitOperation(2));
            bleDevice.Read(0x2A26, transmitOperations[2], flags);
            System.Threading.Thread.Sleep(10);

            // model number
            string res = transmitOperations[0].GetByteResultAsString();
            string s = transmitOperations[0].GetStringResult();
            int v = 0;
                if (int.TryParse(s, out v))
                {
                    Description.Resource.Version = v;
                }
                else
                {
                    return false;
                }

            // serial number
            s = transmitOperations[1].GetStringResult();
            Description.Resource.SerialNumber = s;

            // firmware version
            s = transmitOperations[2].GetStringResult();
            // Firmware "a.b.c" maps to major a and minor b*100+c, so "2.3.14" gives major 2 and
            // minor 314. Missing or non-numeric parts after the first count as 0.
            if (!string.IsNullOrEmpty(s))
            {
                string[] words = s.Split('.');
                if (words.Length > 0)
                {
                    if (int.TryParse(words[0], out v))
                    {
                        Description.Resource.FirmwareVersionMajor = v;
                    }
                }
                else
                {
                    return false;
                }
                int FWMedium = 0;
                if (words.Length > 1)
                {
                    if (int.TryParse(words[1], out v))
                    {
                        FWMedium = v;
                    }
                }
                int FWMinor = 0;
                if (words.Length > 2)
                {
                    if (int.TryParse(words[2], out v))
                    {
                        FWMinor = v;
                    }
                }

                Description.Resource.FirmwareVersionMinor = FWMedium * 100 + FWMinor;
            }
            else
            {
                return false;
            }


            return true;
        }


        /// <summary>
        /// Unless the version already holds the value checked below and no detailed query is asked
        /// for, resets the serial (to the one taken from the advertised name), the version and the
        /// firmware fields. It then refreshes them from the device, so the device must already be
        /// open.
        /// </summary>
        public bool Identify(DeviceDescription Description, bool Detailed)
        {
            bool Return = false;

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            bool connectionRequired = true;
            // Если был найден до открытия, то информацию уже подставили
            if (Detailed == false && Resource.Version == 3150)
            {
                connectionRequired = false;
            }
            if (connectionRequired)
            {
                Description.Resource.SerialNumber = Description.DriverSerialNumber;
                Description.Resource.Version = 0;
                Description.Resource.FirmwareVersionMajor = 0;
                Description.Resource.FirmwareVersionMinor = 0;

                if (UpdateInformation())
                {
                    Return = true;
                }
            }
            else
            {
                Return = true;
            }

            return Return;
        }

        /// <summary>
        /// Connects to the address stored by List, with OnCharacteristicsChanged as the
        /// notification handler and a non-persistent connection. The result is reported both as the
        /// return value and as a HALError code.
        /// </summary>
        bool IConnectable.Open()
        {
            if (string.IsNullOrEmpty(Description.Address))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_ParseFail);
                return false;
            }

            ulong addr;
            // An empty address or one that does not parse as a decimal ulong fails before any BLE
            // object is created.
            if (!ulong.TryParse(Description.Address, out addr))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_ParseFail);
                return false;
            }

            BLEDeviceDescription bledesc = new BLEDeviceDescription(addr, "", 0);

            bleDevice = new BLEDevice(bledesc);

            bool persistentConnection = false;
            bool updated = bleDevice.Connect(OnCharacteristicsChanged, ConnectTimeOut, persistentConnection);

            HALCoreErrorCode coreErrorCode = HALCoreErrorCode.OK;

            // A successful Connect is still followed by a wait for the connection. A timeout there
            // returns false immediately with the TimeOut code.
            if (updated && WaitForConnection(bleDevice) == WaitForConnectionResult.TimeOut)
            {
                coreErrorCode = HALCoreErrorCode.TimeOut;
                HALError.AssignCoreCode(coreErrorCode);
                return false;
            }

            if (updated)
            {
                SendCommand("ACT=3");
            }


            if (!updated && !updated)
            {
                // A failed Connect is classified by the device's error state: Unknown means the
                // adapter, connection errors mean a direct open failure, and anything else shows a
                // message box and is reported as unknown.
                if (bleDevice.ErrorState == BLERuntimeErrorCode.Unknown)
                {
                    coreErrorCode = HALCoreErrorCode.AdapterFail;
                }
                else if (IsConnectionError(bleDevice.ErrorState))
                {
                    coreErrorCode = HALCoreErrorCode.Open_DirectFail;
                }
                else
                {
                    MessageBox.Show("Open unknown ERROR " + bleDevice.ErrorState.ToString());
                    coreErrorCode = HALCoreErrorCode.Open_UnknownFail;
                }
            }

            HALError.AssignCoreCode(coreErrorCode);

            return coreErrorCode == HALCoreErrorCode.OK;
        }

        /// <summary>
        /// Disconnects if a device exists and records CloseFail in HALError on any error state. The
        /// return value is true in every case, so callers must check HALError.
        /// </summary>
        bool IConnectable.Close(bool ShutDown)
        {
            if (bleDevice != null)
            {
                bleDevice.Disconnect(true, OperationFlags.Transactional);
            }
            HALCoreErrorCode coreErrorCode = HALCoreErrorCode.OK;

            if (bleDevice != null && IsConnectionError(bleDevice.ErrorState))
            {
                coreErrorCode = HALCoreErrorCode.CloseFail;

            }
            else if (bleDevice != null && bleDevice.ErrorState != BLEErrorState.OK)
            {
                MessageBox.Show("unknown ERROR " + bleDevice.ErrorState.ToString());
                coreErrorCode = HALCoreErrorCode.CloseFail;
            }

            HALError.AssignCoreCode(coreErrorCode);

            return true;
        }

    /// <summary>
    /// Creates the list on first use. Setup and Start call this before any packet is consumed, so
    /// GetPacket can index it.
    /// </summary>
    private void ClearPacketList()
    {
        lock (packetListLocker)
        {
            if (PacketList == null)
            {
                PacketList = new List<PacketBleBase>();
            }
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
                {
                    return PacketList.Count > 0;
                }
                else
                {
                    return false;
                }
            }
        }
    }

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

    private void GetPackets(int Count)
    {
        List<PacketBleBase> Result = new List<PacketBleBase>();
        lock(packetListLocker)
        {
            for (int i = 0; i < Count; i++)
            {
                Result.Add(PacketList[i].Clone() as PacketBleBase);
            }
            PacketList.RemoveRange(0, Count);
        }
    }

    /// <summary>
    /// Removes the oldest packet and returns a clone of it, or null when the queue is empty.
    /// </summary>
    private PacketBleBase GetPacket()
    {
        PacketBleBase actual = null;
        lock (packetListLocker)
        {
            if (PacketList.Count == 0)
            {
                return null;
            }

            actual = PacketList[0].Clone() as PacketBleBase;
            PacketList.RemoveAt(0);

        }
        return actual;
    }

    /// <summary>
    /// The ring buffer is created here, in Setup, so Start and Scan depend on Setup having run.
    /// </summary>
    private void CreateStreamFactory(Resource_MultiChannel Resource)
    {
        streamBuffer = new OxyElement[StreamBufferLength];
    }

    /// <summary>
    /// Called when the device is treated as lost, so Transform reads zeros until new samples
    /// arrive.
    /// </summary>
    private void ClearBuffer()
    {
        for (int i = 0; i < streamBuffer.Length; i++)
        {
            streamBuffer[i] = new OxyElement();
        }
    }

    /// <summary>
    /// The next plethysmogram packet will re-anchor the clock. LastPlesmTick of -1 makes the first
    /// gap fill start at slot PlesmDelayTicks_-1.
    /// </summary>
    public void ResetStreamSync()
    {
        Syncing = true;
        SyncTimeOffset = DateTimeOffset.MinValue;
        SyncPlesmTick = 0;
        LastPlesmTick = -1;

    }

    /// <summary>
    /// Elapsed time since the anchor, converted to 75 Hz ticks and truncated, with a small epsilon
    /// against rounding just below an integer. For example, 2000 ms after the anchor gives
    /// SyncPlesmTick+150.
    /// </summary>
    private int GetPlesmTick_(DateTimeOffset timeOffset)
    {
        return SyncPlesmTick + (int)((timeOffset - SyncTimeOffset).TotalMilliseconds * PlesmSamplingFrequency / 1000 + 0.000001);
    }

    private bool PulseValueValid(short _pulse)
    {
        // Accepts 1..510. Any other value is replaced by 0 by the caller.
        return _pulse > 0 && _pulse < 511;
    }

    private bool SatValueValid(short _sat)
    {
        // Accepts 1..126. Any other value is replaced by 0 by the caller.
        return _sat > 0 && _sat < 127;
    }

    /// <summary>
    /// Applies one queued packet. Plethysmogram packets are written into the ring buffer, and
    /// oximetry packets update the pulse, saturation, battery and alarm state that later samples
    /// carry.
    /// </summary>
    private void ProcessSignalPacket(Resource_MultiChannel Resource, PacketBleBase p)
    {
        if (p == null)
        {
            return;
        }

        if (p.PacketType == BLEPacketType.ExtendedSignal) // Plesm
        {
            PacketBlePlesm pplesm = p as PacketBlePlesm;
            if (pplesm != null)
            {
                int plesmLength = pplesm.pdata.Length;
                int t0 = 0;
                bool sync = Syncing;
                // Once synced, the timestamp is only used to detect large jumps. Packets that stay
                // within the gap limit are written contiguously at LastPlesmTick.
                if (!Syncing)
                {
                    t0 = GetPlesmTick_(p.TimeOffset);
                    if (Math.Abs(t0 - LastPlesmTick) > PlesmCriticalGapTicks) // значит идет по кругу
                    {
                        if (t0 > LastPlesmTick)
                        {
                            sync = true;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                if (sync)
                {
                    int totalTicksToGrab = TotalTicksToGrab;

                    SyncTimeOffset = p.TimeOffset;
                    // The anchor tick is the master ticks already grabbed, converted to the 75 Hz
                    // scale. For example, 1000 grabbed ticks at a 500 Hz master give tick 150,
                    // keeping writes aligned with where Transform is reading.
                    SyncPlesmTick = (int)(totalTicksToGrab * PlesmSamplingFrequency / MasterSamplingFrequency + 0.000001);
                    t0 = GetPlesmTick_(p.TimeOffset);

                    Syncing = false;
                }
                    if (!sync)
                    {
                        t0 = LastPlesmTick;
                    }

                    // After a resync jumps ahead, the skipped slots are filled with a straight
                    // ramp from the last written sample l to the new first sample r. For example,
                    // l=100, r=200 and Delta=4 give 100, 125, 150 and 175.
                    if (LastPlesmTick != t0)
                    {
                        int Delta = t0 - LastPlesmTick;
                        if (Delta > 0)
                        {
                            short l = 0;
                            int IDX0 = (LastPlesmTick + PlesmDelayTicks_ - 1) % StreamBufferLength;
                            if (IDX0 >= 0)
                            {
                                l = streamBuffer[IDX0].Plesm;
                            }


                            short r = 0;
                            if (plesmLength > 0 && (t0 + PlesmDelayTicks_) % StreamBufferLength >= 0)
                            {
                                r = pplesm.pdata[0];
                            }

                            for (int i = 0; i < Delta; i++)
                            {
                                int IDX = (LastPlesmTick + i + PlesmDelayTicks_) % StreamBufferLength;
                                short v = (short)(r - (Delta - i) * (double)(r - l) / Delta);
                                streamBuffer[IDX] = new OxyElement(v, CurrentPulse, CurrentSat);
                            }
                        }

                    }
                    for (int i = 0; i < plesmLength; i++)
                    {
                        int IDX = (t0 + i + PlesmDelayTicks_) % StreamBufferLength;
                        streamBuffer[IDX] = new OxyElement(pplesm.pdata[i], CurrentPulse, CurrentSat);
                    }

                    LastPlesmTick = t0 + plesmLength;
                    return;
                
            }
        }
        else if (p.PacketType == BLEPacketType.ContinuousSignal) // OSAT
        {
            PacketBleContinuous pcont = p as PacketBleContinuous;
            if (pcont != null)
            {
                // A counter that is not the previous one plus one forces the next plethysmogram
                // packet to re-anchor the tick clock.
                if (pcont.Counter != SignalPacketCounter) // неожидаемый сбой порядка трнациии данных, нарушается логика инкремента счетчика.
                {
                    Syncing = true; // тупо, но эффективно - такое происходит редко
                }
                SignalPacketCounter = pcont.Counter + 1;
                // The sensor alarm is evaluated from the ninth oximetry packet after Start on.
                // Raising it and clearing it each set a HALError code once, on the transition.
                if (PacketCount > PacketCountMin)
                {
                    if (pcont.Searching || pcont.WeakSignal || pcont.SensorAlarm)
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

                PowerSupplyMode mode = PowerSupplyMode.PowerSupply;
                // Battery thresholds: 31 and above is okay, 23..30 low, 18..22 critical and below
                // 18 empty. For example, 25 maps to BatteryLow.
                if (pcont.Battery >= 31)
                {
                    mode = PowerSupplyMode.BatteryOkay;
                }
                else if (pcont.Battery >= 23)
                {
                    mode = PowerSupplyMode.BatteryLow;
                }
                else if (pcont.Battery>=18)
                {
                    mode = PowerSupplyMode.BatteryCritical;
                }
                else
                {
                    mode = PowerSupplyMode.BatteryEmpty;
                }

                Description.SetPowerSupplyMode(mode, false);


                if (PulseValueValid(pcont.Pulse))
                {
                    CurrentPulse = pcont.Pulse;
                }
                else
                {
                    CurrentPulse = 0;
                }
                // The latest value is also published as the emitter's info value. OxyElements
                // written after this carry it into Transform's pulse channel.
                UpdateEmitterInfoValue(Resource, PulseExternalChannelIndex, CurrentPulse);


                if (SatValueValid(pcont.Sat))
                {
                    CurrentSat = pcont.Sat;
                }
                else
                {
                    CurrentSat = 0;
                }
                UpdateEmitterInfoValue(Resource, SaturationExternalChannelIndex, CurrentSat);

            }
            PacketCount++;
            // Resetting the idle level on each oximetry packet is what Scan uses to detect a lost
            // device.
            Description.Resource.IdleLevel = 0;

        }

    }

    /// <summary>
    /// Does nothing if the factory has no emitter for the index.
    /// </summary>
    private void UpdateEmitterInfoValue(Resource_MultiChannel Resource, int Index, short Value)
    {
        var emitter = Resource.EmitterFactory.GetEmitterDescription(Index);
        if (emitter != null)
        {
            emitter.InfoValue = Value;
        }
    }


        private bool IsOnline => bleDevice != null && bleDevice.Online;

        /// <summary>
        /// The emitter factory must be populated and reconciled before the hardware indices are
        /// looked up, because Transform writes output columns at those indices. It also fixes the
        /// plethysmogram rate at 75 Hz, deploys the data buffer, creates the ring buffer and resets
        /// the counter and alarm state.
        /// </summary>
        public bool Setup()
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

                ClearPacketList();

                Resource.PopulateEmitterFactory(true, Resource.DataType);

                Resource.Reconcile(Description, UTID.SpO2);

            SaturationExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.SpO2_Saturation);
            PulseExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.SpO2_HR);
            PlesmExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.SpO2);

            foreach (EmitterDescription emi in Resource.EmitterFactory)
            {
                emi.SamplingFrequency = Resource.EmitterFactory.SamplingFrequency;
            }
            MasterSamplingFrequency = Resource.EmitterFactory.SamplingFrequency;
            PlesmSamplingFrequency = 75;
            Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(UID.SpO2_Sensor);
            Resource.DataBuffer.TicksWaitingToSkip = 0;
            Resource.DataBuffer.Deploy();

            CreateStreamFactory(Resource);

            Description.SetPowerSupplyMode(PowerSupplyMode.PowerSupply, true);
            SignalPacketCounter = -2;
            alarm_ = AlarmState.None;
            TotalTicksToGrab = 0;

            return true;
        }

        /// <summary>
        /// Requires Setup first. Packets received before this are discarded, the sync state is
        /// reset, and only then are notifications subscribed and Running set, so Scan starts from a
        /// clean clock.
        /// </summary>
        public bool Start()
        {

            ClearPacketList();

            bool bRes = true;

            if (bRes)
            {
                Description.Resource.IdlePeriods = 0;

                PacketCount = 0;

                EnableTimers();
                ResetStreamSync();

                SubscribeEvents();

                Running = true;

            }


            return bRes;
        }


        /// <summary>
        /// Clearing Running first makes Scan return false before the data buffer is destroyed.
        /// </summary>
        public bool Stop()
        {
            Running = false;

            DisableTimers();

            UnsubscribeEvents();
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (Resource.DataBuffer != null)
            {
                Resource.DataBuffer.Destroy();
            }

            return true;
        }


        public void SubscribeEvents()
        {
            OperationFlags flags = OperationFlags.MakeThreadSafe;
            bleDevice.Subscribe(charDescPPG, (ushort)CharCode.PPG, flags);
            bleDevice.Subscribe(charDescOximetry, (ushort)CharCode.Oxymetry, flags);
        }

        public void UnsubscribeEvents()
        {
            OperationFlags flags = OperationFlags.MakeThreadSafe;
            bleDevice.Unsubscribe(charDescPPG, flags);
            bleDevice.Unsubscribe(charDescOximetry, flags);
        }

        private const int ScanTimeOut = 200;

        /// <summary>
        /// Drains queued packets for at most ScanTimeOut milliseconds per call, or sleeps 10 ms
        /// when the queue is empty. It then applies device-lost hysteresis and reports two master
        /// ticks ready on every call.
        /// </summary>
        bool IConveyor.Scan()
        {
            if (!Running)
            {
                return false;
            }
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (PacketListAny)
            {
                Stopwatch sw = new Stopwatch();
                sw.Restart();

                do
                {
                    var packet = GetPacket();
                    if (packet == null)
                    {
                        break;
                    }
                    ProcessSignalPacket(Resource, packet);
                }
                while (sw.ElapsedMilliseconds <= ScanTimeOut);

            }
            else
            {
                System.Threading.Thread.Sleep(10);
            }

            Resource.DataBuffer.TicksReceived = 0;

            // An idle level above 5 marks the device lost and zeroes the ring buffer and the pulse
            // and saturation info values. Recovery needs the level back below 2, so levels 2..5
            // keep the current state.
            if (Description.Resource.IdleLevel > 5)
            {
                if (alarm_ != AlarmState.DeviceLost)
                {
                    ClearBuffer();
                    UpdateEmitterInfoValue(Resource, PulseExternalChannelIndex, 0);
                    UpdateEmitterInfoValue(Resource, SaturationExternalChannelIndex, 0);
                    alarm_ = AlarmState.DeviceLost;
                    HALError.AssignCoreCode(HALCoreErrorCode.SensorError);
                }
            }
            else if ((Description.Resource.IdleLevel < 2) && (alarm_ == AlarmState.DeviceLost))
            {
                alarm_ = AlarmState.None;
                HALError.AssignCoreCode(HALCoreErrorCode.SensorOK);
            }

            int TicksReady = 2;
            Resource.DataBuffer.TicksTotalReady = 0;
            Resource.DataBuffer.TicksReady = TicksReady;
            return Resource.DataBuffer.TicksReady > 0;
        }


        /// <summary>
        /// Zero means take the ticks Scan reported ready. Transform runs before the total advances:
        /// with a total of 100 and 2 ticks, it emits master ticks 100 and 101, and the total then
        /// becomes 102.
        /// </summary>
        public bool Grab(int TicksToGrab)
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
            if (TicksToGrab == 0)
            {
                TicksToGrab = Resource.DataBuffer.TicksReady;
            }

            if (TicksToGrab < Resource.DataBuffer.TicksMin)
            {
                return false;
            }

            Resource.DataBuffer.TicksReceived = TicksToGrab;
            ((IConveyor)this).Transform();

            TotalTicksToGrab += TicksToGrab;

            return true;
        }

        /// <summary>
        /// Resamples the ring buffer at each master tick of the current batch into DataOut, whose
        /// row for output sample n starts at n*ChannelCount. Pulse and saturation are written only
        /// while the device is online with no alarm, and are zero otherwise.
        /// </summary>
        public bool Transform()
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            int ChannelCount = Resource.InputHardwareChannelCountExternal;
            int MasterTicksReady = Resource.DataBuffer.TicksReceived;
            int outCounter = 0;
            int FirstMasterTick = TotalTicksToGrab;
            int MasterTickTo = TotalTicksToGrab + MasterTicksReady;
            bool connectionLive = IsOnline && alarm_ == AlarmState.None;

            // Zeroing first leaves any rows that are skipped below as zeros.
            for (int i = 0; i < Resource.DataBuffer.DataOut.Length; i++)
            {
                Resource.DataBuffer.DataOut[i] = 0;
            }

            if (FirstMasterTick < MasterTickTo)
            {
                for (int mt = 0; mt < MasterTicksReady; mt++)
                {
                    // This reduces to (FirstMasterTick+mt)*75/Master. For example, master tick 10
                    // at 500 Hz gives 1.5, so slots 1 and 2 are interpolated halfway.
                    double pt = PlesmSamplingFrequency - (MasterSamplingFrequency - (FirstMasterTick + mt)) * PlesmSamplingFrequency / MasterSamplingFrequency;


                    int tm0 = (int)(pt + 0.000001);

                    if (tm0 >= 0)
                    {
                        int tm1 = tm0 + 1;
                        double dt = pt - tm0;

                        // Slots past LastPlesmTick+PlesmDelayTicks_-1 have not been written yet.
                        // If clamping leaves no upper neighbour, the tick is skipped without
                        // advancing outCounter.
                        if (tm1 > LastPlesmTick + PlesmDelayTicks_ - 1)
                        {
                            tm1 = LastPlesmTick + PlesmDelayTicks_ - 1;
                            if (tm1 <= tm0)
                            {
                                continue;
                            }
                        }

                        if (dt > 0)
                        {
                            int IDX0 = tm0 % StreamBufferLength;
                            int IDX1 = tm1 % StreamBufferLength;
                            double pl0 = streamBuffer[IDX0].Plesm;
                            double pl1 = streamBuffer[IDX1].Plesm;
                            double v = (pl1 - pl0) * dt + pl0;
                            Resource.DataBuffer.DataOut[outCounter * ChannelCount + PlesmExternalChannelIndex] = (short)v;

                            if (connectionLive)
                            {
                                Resource.DataBuffer.DataOut[outCounter * ChannelCount + PulseExternalChannelIndex] = streamBuffer[IDX0].Pulse;
                                Resource.DataBuffer.DataOut[outCounter * ChannelCount + SaturationExternalChannelIndex] = streamBuffer[IDX0].Sat;
                            }
                        }
                        else if (dt == 0)
                        {

                            int IDXt = (int)pt % StreamBufferLength;
                            double plt = streamBuffer[IDXt].Plesm;

                            Resource.DataBuffer.DataOut[outCounter * ChannelCount + PlesmExternalChannelIndex] = (short)plt;

                            if (connectionLive)
                            {
                                Resource.DataBuffer.DataOut[outCounter * ChannelCount + PulseExternalChannelIndex] = streamBuffer[IDXt].Pulse;
                                Resource.DataBuffer.DataOut[outCounter * ChannelCount + SaturationExternalChannelIndex] = streamBuffer[IDXt].Sat;

                            }
                        }

                        if (!connectionLive)
                        {
                            Resource.DataBuffer.DataOut[outCounter * ChannelCount + PulseExternalChannelIndex] = 0;
                            Resource.DataBuffer.DataOut[outCounter * ChannelCount + SaturationExternalChannelIndex] = 0;
                        }

                        outCounter++;
                    }
                }
            }

            return true;
        }

        public bool UpdateServiceData()
        {
            return true;
        }

    /// <summary>
    /// Frame layout: four fixed header bytes, a length byte equal to the command length plus 2, the
    /// command characters truncated to bytes, then CR LF. For "ACT=3", the array is 12 bytes with
    /// byte 4 set to 7.
    /// </summary>
    private byte[] CreateCommand(string CommandStr)
    {
      if (string.IsNullOrEmpty(CommandStr))
      {
        return null;
      }

      int len =  
          
          5 + CommandStr.Length + 2;
      byte[] arr = new byte[len];
      arr[0] = 0x60;
      arr[1] = 0x4E;
      arr[2] = 0x4D;
      arr[3] = 0x49;
      arr[4] = (byte)(len - 5);

      int nIndex = 5;
      for (int j = 0; j < CommandStr.Length; ++j)
      {
        arr[nIndex++] =  (byte) CommandStr[j];
      }

      arr[nIndex++] = (byte) '\r';
      arr[nIndex++] = (byte) '\n';


      return arr;
    }

    private void SendCommand(string CommandText)
    {
    }

    #region Nonin Values

    /// <summary>
    /// Codes passed to Subscribe and compared against Args.Code in OnCharacteristicsChanged.
    /// </summary>
    private enum CharCode
    {
        PPG = 5,
        Oxymetry = 6
    }

    #endregion

    /// <summary>
    /// Parses each notification into a packet and queues it for Scan. Empty data, unknown codes and
    /// packets shorter than their layout needs are dropped.
    /// </summary>
    public void OnCharacteristicsChanged(object sender, CharacteristicValueChangedEventArgs Args)
    {
        CharCode code = (CharCode)Args.Code;
        byte[] packetData = Args.Data;
        DateTimeOffset timeOffset = Args.TimeStamp;
        if (packetData == null || packetData.Length == 0)
        {
            return;
        }
        switch (code)
        {
            case CharCode.PPG:
                // Layout: byte 0 holds the packet size, then big-endian 16-bit samples, then a
                // two-byte big-endian counter in the last two bytes. Size 11 gives four samples
                // from bytes 1..8 and the counter from bytes 9..10.
                int packetSize = packetData[0];
                if (packetSize >= 3 && packetSize <= packetData.Length) // not sure why, but usually the first packet is incomplete and of length 3
                {
                    short[] data = new short[(packetSize - 3) / 2];
                    int ind = 0;

                    for (int i = 1; i < packetSize - 3; i += 2)
                    {
                        int val = ((packetData[i] << 8) | (packetData[i + 1]));
                        // Unsigned samples are shifted down by short.MaxValue, so 32767 becomes 0.
                        data[ind] = (short)(val - short.MaxValue);
                        ind++;
                    }

                    int ctr0Ind = packetSize - 1;
                    int ctr0 = (packetData[ctr0Ind - 1] << 8) | (packetData[ctr0Ind]);
                    PacketBlePlesm packet = new PacketBlePlesm(timeOffset, ctr0);
                    packet.SetData(data);
                    AddToPacketList(packet);
                }
                break;

            case CharCode.Oxymetry:
                // Layout: status in byte 1, battery in byte 2, amplitude in bytes 3..4, counter in
                // bytes 5..6, saturation in byte 7 and pulse in bytes 8..9, with multi-byte fields
                // big-endian. Both the size byte and the actual length must be at least 10.
                if (packetData[0] >= 10 && packetData.Length >= 10)
                {
                    int ctr = (packetData[6] | packetData[5] << 8) & 0xffff;
                    PacketBleContinuous packet = new PacketBleContinuous(timeOffset, ctr)
                    {
                        Status = (byte)packetData[1],
                        Battery = (byte)packetData[2],
                        AmplitudeIndex = (UInt16)(packetData[4] | packetData[3] << 8),
                        Sat = packetData[7],
                        Pulse = (short)((packetData[9] | packetData[8] << 8))
                    };
                    AddToPacketList(packet);
                }
                break;
        }

    }
}
}
