/*
 * Connects to BLE EMG sensors whose advertised name begins with EMG-SENS, starts acquisition and
 * turns their notifications into ticks for a multichannel data buffer. Notifications arrive
 * through OnCharacteristicsChanged. EMG packets are delta-decoded and queued in a locked packet
 * list, while the events and second data characteristics only update the shared AccelValue and
 * evalue fields. Scan drains that queue into the EMG ring buffer for up to 200 ms and reports how
 * many ticks are ready; Grab then calls Transform to copy them into DataOut and polls the battery.
 * Calls go Open, Setup (which creates the ring buffer and packet list), Start (which sends the
 * start command and builds the settings the decoder reads, then subscribes), Scan and Grab, and
 * finally Stop and Close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Ralvidor.Essentials;

using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using BTHLEFW;
using Ralvidor.Essentials.Format;
using Ralvidor.Essentials.MKS;
using System.Runtime.CompilerServices;
using Ralvidor.Hardware.Protocol.MKS;
using System.ComponentModel;

namespace Ralvidor.Hardware.Protocol
{
    // --------------
    // HEAD DEFINITIONS
    // --------------

    internal class Protocol_MKS_EMG_BLE : Protocol_Base, IConnectable, IDiscriminable, IConveyor
    {
        #region Fields
        /// <summary>
        /// Compared with the upper-cased advertised name in List, so the device's name matches
        /// regardless of its case.
        /// </summary>
        private const string BaseDeviceName = "EMG-SENS";

        private BLEDevice bleDevice;
        /// <summary>
        /// Milliseconds given to BLEDevice.Connect in Open.
        /// </summary>
        private const Int32 ConnectTimeOut = 4 * 1000;

        /// <summary>
        /// Guards PacketList, which the notification handler fills and Scan empties.
        /// </summary>
        private object packetListLocker = new object();

        private List<PacketBleBase> PacketList;
        private int SignalPacketCounter = -2;

        /// <summary>
        /// Ring buffer of decoded EMG samples, created in Setup; Scan writes to it, and Transform
        /// reads from its ScanStart and then advances ScanStart.
        /// </summary>
        private EMGFIFOBuffer fifo;

        private const int EMGPacketSize = 32; //bytes
        /// <summary>
        /// Running total of ticks handed out by Grab; compared with BatTickTarget to pace battery
        /// polling.
        /// </summary>
        private int TotalTicksToGrab;
        /// <summary>
        /// Set by Start only after the start command is sent, and cleared first in Stop; Scan
        /// returns false while it is false.
        /// </summary>
        private bool Running;

        /// <summary>
        /// Longest time, in milliseconds, one Scan call spends moving queued packets into the ring
        /// buffer.
        /// </summary>
        private const int ScanTimeOut = 200;
        /// <summary>
        /// Built when acquisition starts; the Data2 decoder reads its EnabledChannels, so Data2
        /// notifications need Start to have run.
        /// </summary>
        private Settings settings;
        /// <summary>
        /// Accelerometer reading packed as X&lt;&lt;16 | Y&lt;&lt;8 | Z by the events handler and
        /// copied into every tick by Transform.
        /// </summary>
        private uint AccelValue;
        /// <summary>
        /// Last decoded EMG sample; it carries across packets, so the first one-byte delta of a
        /// packet is added to the last sample of the previous packet.
        /// </summary>
        private int prev;
        /// <summary>
        /// Latest scaled channel-0 value from a Data2 packet; Transform writes this one value into
        /// output channel 1 of every tick of a grab.
        /// </summary>
        private int evalue;
        /// <summary>
        /// Tick total at which UpdateBattery next reads the battery; Setup sets it to -1 so the
        /// first Grab triggers a read.
        /// </summary>
        private int BatTickTarget;
        /// <summary>
        /// Hardware index of the accelerometer output channel, or -1 when none is configured, in
        /// which case accelerometer data is neither decoded nor written.
        /// </summary>
        private int AccelExternalChannelIndex = -1;
        /// <summary>
        /// Previous value of each of the four Data2 channels, kept raw before any scaling.
        /// </summary>
        private int[] prevs = new int[8];
        private TransmitOperation op_onlineBattery = new TransmitOperation();
        /// <summary>
        /// Seconds between battery reads, turned into ticks by multiplying by the sampling
        /// frequency.
        /// </summary>
        private int BatterySecondsInterval = 30;
        #endregion



        //// Constructor

        public Protocol_MKS_EMG_BLE(DeviceDescription Description) : base(Description)
        {
            Description.Resource.Vendor = VendorID.MKS;
        }

        //------------// IConnectable

        /// <summary>
        /// List all EMG devices (use scan list for bluetooth)
        /// </summary>
        bool IConnectable.List(ref List<DeviceDescription> Descriptions)
        {
            Descriptions.Clear();

            bool b = false;


            // Matches go into a new list assigned through the ref parameter, so the caller's
            // variable ends up pointing at it.
            Descriptions = new List<DeviceDescription>();

            List<BLEDeviceDescription> list = new List<BLEDeviceDescription>();


            BLEEnumerateResult er = BLECommon.Enumerate(list);
            if (er == BLEEnumerateResult.OK)
            {

                bool found = false;

                foreach (var item in list)
                {


                    // Only advertisements whose upper-cased name starts with EMG-SENS become
                    // descriptions; all others are ignored.
                    if (item.Name.ToUpper().StartsWith(BaseDeviceName))
                    {



                        DeviceDescription dd = new DeviceDescription(HardwareClassID.Signal_BLE, ProtocolClassID.MKS_EMG16, ProtocolMode.EEG);


                        if (dd.Resource != null)
                            dd.Resource.Vendor = VendorID.MKS;

                        // The name is split at dashes: the first part becomes the driver name and
                        // the last part the serial, e.g. EMG-SENS-0042 gives EMG and 0042.
                        string[] parts = item.Name.Split(new char[] { '-' });

                        if (parts.Length > 1)
                        {
                            dd.DriverName = parts[0];
                            dd.DriverSerialNumber = parts[parts.Length - 1];
                        }
                        else
                        {
                            dd.DriverName = item.Name;
                            dd.DriverSerialNumber = "";
                        }


                        dd.SignalStrength = item.SignalStrength.ToString();
                        // Stored as a string; Open parses it back into a UInt64 MAC.
                        dd.Address = item.Address.ToString();

                        Descriptions.Add(dd);
                        found = true;
                    }
                }

                // An enumeration that succeeds but matches no sensor is reported as
                // EnumerateNoDevices, and the method returns false.
                if (!found)
                    er = BLEEnumerateResult.EnumerateNoDevices;
                else
                    b = true;
            }


            // Maps the BLE result onto the shared HAL error code; Unknown and any unlisted value
            // become EnumerateFail.
            switch (er)
            {
                case BLEEnumerateResult.OK: HALError.AssignCoreCode(HALCoreErrorCode.OK); break;
                case BLEEnumerateResult.EnumerateNoDevices: HALError.AssignCoreCode(HALCoreErrorCode.EnumerateNoDevices); break;
                case BLEEnumerateResult.AdapterFail: HALError.AssignCoreCode(HALCoreErrorCode.AdapterFail); break;
                case BLEEnumerateResult.Unknown:
                default: HALError.AssignCoreCode(HALCoreErrorCode.EnumerateFail); break;
            }

            return b;
        }

        /// <summary>
        /// Reads the device information and battery characteristics of the connected sensor and
        /// copies model, serial, battery level and firmware version into Description. The reads are
        /// issued with short pauses, and their results are taken only after a further wait. Returns
        /// false when there is no device, when the model string is not an integer or when the
        /// firmware string is empty.
        /// </summary>
        public bool UpdateInformation()
        {

            if (bleDevice == null)
                return false;

            byte[] cmdLed = new byte[] { 0x00, 0x40, 0x00 };

            cmdLed[2] = 0x00;

            SendCommand(MKS.EMGCommand.SetLed);



            BTHLEFW.OperationFlags operationFlags = BTHLEFW.OperationFlags.ForceRead;



            TransmitOperation opMan = new TransmitOperation();
            bleDevice.Read(_guidManufacturer, opMan, operationFlags);
            System.Threading.Thread.Sleep(5);

            TransmitOperation opModel = new TransmitOperation();
            bleDevice.Read(_guidModel, opModel, operationFlags);
            System.Threading.Thread.Sleep(5);

            TransmitOperation opSerial = new TransmitOperation();
            bleDevice.Read(_guidSerial, opSerial, operationFlags);
            System.Threading.Thread.Sleep(5);

            TransmitOperation opFirmware = new TransmitOperation();
            bleDevice.Read(_guidFirmware, opFirmware, operationFlags);
            System.Threading.Thread.Sleep(5);

            TransmitOperation opHardware = new TransmitOperation();
            bleDevice.Read(_guidHardware, opHardware, operationFlags);
            System.Threading.Thread.Sleep(5);


            TransmitOperation opName = new TransmitOperation();
            bleDevice.Read(_guidDeviceName, opName, operationFlags);
            System.Threading.Thread.Sleep(5);


            TransmitOperation opBattery = new TransmitOperation();
            bleDevice.Read(_guidBattery, opBattery, operationFlags);
            System.Threading.Thread.Sleep(5);


            // Extra pause before the results of the seven reads are taken below.
            System.Threading.Thread.Sleep(100);

            if (Description.ParamStatus == null)
                Description.ParamStatus = new InternalParametersStatus();
                


            string strModel = opModel.GetStringResult();
            int modelno = 0;
            // The model must parse as an integer; otherwise the method stops here and serial,
            // battery and firmware keep their earlier values.
            if (Int32.TryParse(strModel, out modelno))
                Description.Resource.Version = modelno;
            else
                return false;

            string strSerial = opSerial.GetStringResult();
            Description.Resource.SerialNumber = strSerial;


            // The battery level is the first byte of the read; an empty result leaves
            // BatteryAvailable false.
            Description.ParamStatus.BatteryAvailable = false;
            if ((opBattery.ByteBuffer != null) && (opBattery.ByteBuffer.Length > 0))
            {
                Description.ParamStatus.BatteryAvailable = true;
                Description.ParamStatus.BatteryPercent = opBattery.ByteBuffer[0];
            }



            // A "major.minor.sub" firmware string fills two fields: "2.3.15" gives major 2 and
            // minor 3*100+15 = 315; missing or non-numeric minor and sub parts count as 0, so "2"
            // gives minor 0.
            string strFirmware = opFirmware.GetStringResult();

            if (!string.IsNullOrEmpty(strFirmware))
            {
                string[] parts = strFirmware.Split(new char[] { '.' });
                if (parts.Length > 0)
                {
                    if (Int32.TryParse(parts[0], out modelno))
                        Description.Resource.FirmwareVersionMajor = modelno;
                }
                else
                    return false;

                int min = 0;
                int sub = 0;
                if ((parts.Length > 1) && Int32.TryParse(parts[1], out modelno))
                    min = modelno;
                if ((parts.Length > 2) && Int32.TryParse(parts[2], out modelno))
                    sub = modelno;

                Description.Resource.FirmwareVersionMinor = min * 100 + sub;

            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Resets the version fields and takes the serial from the one parsed out of the advertised
        /// name, then lets UpdateInformation overwrite them from the device; needs an open
        /// connection and returns UpdateInformation's result.
        /// </summary>
        public bool Identify(DeviceDescription Description, bool Detailed)
        {
            bool b = false;


            var r = Description.Resource;

            Description.Resource.SerialNumber = Description.DriverSerialNumber;

            Description.Resource.Version = (int)0;
            Description.Resource.FirmwareVersionMajor = 0;
            Description.Resource.FirmwareVersionMinor = 0;

            if (UpdateInformation())
                b = true;


            return b;
        }

        /// <summary>
        /// connect with BLE EMG, external loop reads MAC from scan list
        /// </summary>
        bool IConnectable.Open()
        {
            bool logging = false;

            // Address must hold the MAC as an integer string, as List writes it; an empty or
            // unparsable value fails with Open_ParseFail before any connection attempt.
            if (string.IsNullOrEmpty(Description.Address))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_ParseFail);
                return false;
            }

            //-read MAC->UInt64

            UInt64 MAC;

            if (!UInt64.TryParse(Description.Address, out MAC))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_ParseFail);
                return false;
            }

            // Create description object for native connection

            BLEDeviceDescription bld = new BLEDeviceDescription(MAC, "", 0);

            // Create device object from the description

            bleDevice = new BLEDevice(bld);

            //connect

            bool b = bleDevice.Connect(this.OnCharacteristicsChanged, ConnectTimeOut, logging);

            HALCoreErrorCode errCode = HALCoreErrorCode.OK;

            // A successful Connect is followed by WaitForConnection; a timeout there returns false
            // at once.
            if (b)
            {
                if (BLECommon.WaitForConnection(bleDevice) == BLECommon.WaitForConnectionResult.TimeOut)
                {
                    errCode = HALCoreErrorCode.TimeOut;
                    return false;
                }
            }
            else if (!b)
            {
                // Failure is classified from the device error state: a native open failure maps to
                // AdapterFail, a connection error to Open_DirectFail, and anything else shows a
                // message box and maps to Open_UnknownFail.
                if (bleDevice.ErrorState == DeviceErrorState.Open_NativeFail)
                {
                    errCode = HALCoreErrorCode.AdapterFail;
                }

                else if (BLECommon.IsConnectionError(bleDevice.ErrorState))
                {
                    errCode = HALCoreErrorCode.Open_DirectFail;
                }

                else
                {
                    
                    MessageBox.Show("Open unknown ERROR " + bleDevice.ErrorState.ToString());

                    errCode = HALCoreErrorCode.Open_UnknownFail;
                }

            }

            HALError.AssignCoreCode(errCode);


            return b;
        }


        /// <summary>
        /// Disconnect BLE
        /// </summary>       
        bool IConnectable.Close(bool ShutDown)
        {
            // Disconnects and waits; an error state afterwards is reported only through HALError,
            // with a message box for unknown states, and the method returns true in every case.
            if (bleDevice != null)
            {
                bleDevice.Disconnect(wait: true);
            }


            HALCoreErrorCode errCode = HALCoreErrorCode.OK;

            if (bleDevice != null && BLECommon.IsConnectionError(bleDevice.ErrorState))
            {
                errCode = HALCoreErrorCode.CloseFail;
            }

            else if (bleDevice != null && bleDevice.ErrorState != BLEErrorState.OK)
            {
                MessageBox.Show("unknown ERROR " + bleDevice.ErrorState.ToString());

                errCode = HALCoreErrorCode.CloseFail;
            }



            HALError.AssignCoreCode(errCode);


            return true;
        }

        /// <summary>
        /// Creates the list on first use and empties it; Setup and Start call it so packets
        /// received before acquisition are never scanned.
        /// </summary>
        private void ClearPacketList()
        {
            lock (packetListLocker)
            {
                if (PacketList == null)
                    PacketList = new List<PacketBleBase>();


                this.PacketList.Clear();
            }
        }
        /// <summary>
        /// Reports whether any packet is queued; false while the list has not been created.
        /// </summary>
        private bool PacketListAny
        {
            get
            {
                lock (packetListLocker)
                {
                    if (this.PacketList != null)
                        return this.PacketList.Count > 0;
                    else return false;
                }
            }
        }
        /// <summary>
        /// Add new packet to packet list
        /// </summary>
        private void AddToPacketList(PacketBleBase packet)
        {
            // The notification handler adds here; the lock keeps adds from interleaving with
            // Scan's removals.
            lock (packetListLocker)
            {
                if (PacketList == null)
                    PacketList = new List<PacketBleBase>();

                this.PacketList.Add(packet);
            }
        }
        /// <summary>
        /// Get packets from packet list
        /// </summary>
        private void GetPackets(int Count)
        {


            List<PacketBleBase> Packets = new List<PacketBleBase>();
            lock (packetListLocker)
            {

                for (int i = 0; i < Count; i++)
                {
                    Packets.Add(this.PacketList[i].Clone() as PacketBleBase);
                }

                this.PacketList.RemoveRange(0, Count);

            }
        }
        /// <summary>
        /// Removes the oldest queued packet and returns a clone of it, or null when the queue is
        /// empty, so packets leave in arrival order. The list must already exist, as Setup and
        /// Start create it.
        /// </summary>
        private PacketBleBase GetPacket()
        {
            PacketBleBase p = null;
            lock (packetListLocker)
            {
                if (this.PacketList.Count == 0)
                    return null;

                p = this.PacketList[0].Clone() as PacketBleBase;
                this.PacketList.RemoveAt(0);
            }

            return p;

            
        }
        /// <summary>
        /// Capacity in ticks: 131072 holds about 131 s of EMG at 1000 Hz or about 26 s at 5000 Hz.
        /// </summary>
        private void CreateFIFO()
        {
            int tickCapacity = 131072; //ring buffer capacity

            fifo = new EMGFIFOBuffer(tickCapacity);

        }

        /// <summary>
        /// Writes the 32 samples of a Signal packet into the ring buffer; null packets and other
        /// packet types are dropped, and Resource is not read.
        /// </summary>
        private void ProcessSignalPacket(Resource_MultiChannel Resource, PacketBleBase p)
        {
            if (p == null)
                return;

            var c = p as PacketEMG;




            if (p.PacketType == BLEPacketType.Signal)
            {
                this.fifo.Write(c.Values, EMGPacketSize);
            }
        }
        /// <summary>
        /// False while no device object exists.
        /// </summary>
        private bool IsOnline
        {
            get
            {

                return bleDevice == null ? false : this.bleDevice.Online;
            }
        }

        /// <summary>
        /// Prepares buffers before Start. It empties the packet queue, rebuilds the emitters and
        /// looks up the accelerometer channel, and gives every emitter the factory's sampling
        /// frequency. It then deploys the data buffer, creates a new ring buffer and resets the
        /// tick counters used for battery polling. Scan and Transform read the ring buffer created
        /// here, so this must run first.
        /// </summary>
        public bool Setup()
        {
            Resource_MultiChannel mr = (this.Description.Resource as Resource_MultiChannel);



            this.ClearPacketList();

            mr.PopulateEmitterFactory(true, mr.DataType);
            mr.Reconcile(Description, (UTID)512);

            AccelExternalChannelIndex = mr.EmitterFactory.GetHardwareIndex(UID.A0108RAW_HAZ);

            foreach (EmitterDescription item in mr.EmitterFactory)
                item.SamplingFrequency = mr.EmitterFactory.SamplingFrequency;
            mr.DataBuffer.BytesPerTick = mr.Interface_GetBytesPerSample(UID.URM300_HbT);
            mr.DataBuffer.TicksWaitingToSkip = 0;
            mr.DataBuffer.Deploy();



            this.CreateFIFO();

            Description.SetPowerSupplyMode();

            TotalTicksToGrab = 0;

            this.BatTickTarget = -1;

            TotalTicksToGrab = 0;

            return true;
        }


        /// <summary>
        /// Sends the start command first, which also fixes the sampling frequency and builds
        /// settings, and only then subscribes, so the Data2 decoder never runs without settings.
        /// The battery read started here gives the first Grab a result to take.
        /// </summary>
        public bool Start()
        {
            this.ClearPacketList();


            bool b = SendCommand(EMGCommand.AcquisitionStart);

            if (b)
            {
                EnableTimers();
                SubscribeEvents();
                RequestBattery();

                this.Running = true;
            }

            return b;
        }


        /// <summary>
        /// Clears Running before anything else so later Scan calls return false, then stops the
        /// device, unsubscribes and destroys the data buffer, which Setup deploys again.
        /// </summary>
        public bool Stop()
        {

            this.Running = false;

            SendCommand(EMGCommand.AcquisitionStop);


            DisableTimers();
            UnsubscribeEvents();

            Resource_MultiChannel mr = this.Description.Resource as Resource_MultiChannel;


            if (mr.DataBuffer != null)
            {
                mr.DataBuffer.Destroy();
            }

            return true;
        }

        /// <summary>
        /// Subscribes the three receive characteristics under codes 5, 6 and 7, the values
        /// OnCharacteristicsChanged reads back through CharCode; short pauses separate the
        /// requests.
        /// </summary>
        public void SubscribeEvents()
        {


            BTHLEFW.OperationFlags operationFlags = BTHLEFW.OperationFlags.ForceRead | BTHLEFW.OperationFlags.EnableNotify;


            bleDevice.Subscribe(_guidReceiveCharsEvents, 5, operationFlags);
            System.Threading.Thread.Sleep(10);


            bleDevice.Subscribe(_guidReceiveCharsData1, 6, operationFlags);
            System.Threading.Thread.Sleep(10);

            bleDevice.Subscribe(_guidReceiveCharsData2, 7, operationFlags);
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Undoes SubscribeEvents for the same three characteristics, without flags.
        /// </summary>
        public void UnsubscribeEvents()
        {

            BTHLEFW.OperationFlags operationFlags = BTHLEFW.OperationFlags.None;

            bleDevice.Unsubscribe(_guidReceiveCharsEvents, operationFlags);
            System.Threading.Thread.Sleep(10);

            bleDevice.Unsubscribe(_guidReceiveCharsData1, operationFlags);
            System.Threading.Thread.Sleep(10);


            bleDevice.Unsubscribe(_guidReceiveCharsData2, operationFlags);
            System.Threading.Thread.Sleep(10);
        }




        bool IConveyor.Scan()
        {
            // Returns false outside Start and Stop. Queued packets move into the ring buffer one
            // at a time until the queue is empty or 200 ms have passed. The time is checked after
            // each packet, so at least one is taken. With an empty queue it only sleeps 10 ms.
            if (!this.Running) return false;

            Resource_MultiChannel Resource = (this.Description.Resource as Resource_MultiChannel);


            if (this.PacketListAny)
            {
                //-------
                //wait 200 ms: try grab as much samples as can (grab early packets)
                //-------               


                Stopwatch SW = new Stopwatch();
                SW.Restart();

                do
                {
                    PacketBleBase p = this.GetPacket();
                    if (p == null)
                        break;

                    


                    ProcessSignalPacket(Resource, p);

                } while (SW.ElapsedMilliseconds <= ScanTimeOut);
            }


            else Thread.Sleep(10);



            Resource.DataBuffer.TicksReceived = 0;


            int count = (int)this.fifo.AvailableValues;


            int ready = 0;


            // Ticks are reported only once at least TicksMin are buffered, and never more than
            // TicksMax: with TicksMin 50 and TicksMax 200, 350 available gives 200 ready, while 30
            // gives 0 and Scan returns false.
            if (count >= Resource.DataBuffer.TicksMin)
            {
                ready = count;

                if (ready > Resource.DataBuffer.TicksMax)
                    ready = Resource.DataBuffer.TicksMax;

                this.Description.Resource.IdleLevel = 0;
            }


            Resource.DataBuffer.TicksTotalReady = 0;
            Resource.DataBuffer.TicksReady = ready;


            return Resource.DataBuffer.TicksReady > 0;

        }


        /// <summary>
        /// Copies ticks out of the ring buffer. A request of 0 means the count the last Scan found;
        /// a count below TicksMin returns false and consumes nothing. Otherwise TicksReceived is
        /// set, Transform fills DataOut and advances the ring buffer, the tick total grows and the
        /// battery may be polled.
        /// </summary>
        public bool Grab(int TicksToGrab)
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            if (TicksToGrab == 0)
                TicksToGrab = Resource.DataBuffer.TicksReady;

            if (TicksToGrab < Resource.DataBuffer.TicksMin)
                return false;

            /////////////
            Resource.DataBuffer.TicksReceived = TicksToGrab;



            ((IConveyor)this).Transform();




            TotalTicksToGrab += TicksToGrab;

            UpdateBattery(Resource);



            return true;


        }

        /// <summary>
        /// Lays out TicksReceived ticks as rows of InputHardwareChannelCountExternal values in
        /// DataOut, which is zeroed first so unfilled channels read 0. Row x gets the ring buffer
        /// sample at ScanStart+x in channel 0, the current evalue in channel 1 and, if configured,
        /// AccelValue at the accelerometer index; with 3 channels, row 2 starts at index 6.
        /// ScanStart is advanced at the end, so the same ticks are not read twice.
        /// </summary>
        public bool Transform()
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            int externalChannelsCount = Resource.InputHardwareChannelCountExternal;
            int ticksReceived = Resource.DataBuffer.TicksReceived;




            for (int i = 0; i < Resource.DataBuffer.DataOut.Length; i++)
                Resource.DataBuffer.DataOut[i] = 0;


            int CHS_EMGOnly = 2; //count channels in sensor




            long ticksStart = this.fifo.ScanStart;


            int FinalChannels = CHS_EMGOnly;


            int x = 0;

            for (int j = 0; j < ticksReceived; j++)
            {
                long tick = ticksStart + j;
                for (int i = 0; i < FinalChannels; i++)
                {
                    
                    int SensChoosed = i;
                    int value1 = 0;
                    switch (i)
                    {
                        case 0: value1 = (int)this.fifo.GetValue(tick); break;
                        case 1: value1 = this.evalue; break;

                    }

                    Resource.DataBuffer.DataOut[(x * externalChannelsCount) + SensChoosed] = value1;
                }


                if (this.AccelExternalChannelIndex != -1)
                {
                    Resource.DataBuffer.DataOut[x * externalChannelsCount + this.AccelExternalChannelIndex] = (int)this.AccelValue;
                    Resource.EmitterFactory.GetEmitterDescription(this.AccelExternalChannelIndex).InfoValue = (int)this.AccelValue;
                }

                x++;


            }



            this.fifo.ScanStart += ticksReceived;


            return true;
        }

        /// <summary>
        /// Nothing to update here; the call always succeeds.
        /// </summary>
        public bool UpdateServiceData()
        {
            return true;
        }



        //------------//Tasks API, internal

        private bool SendCommand(EMGCommand Cmd)
        {

            // Only AcquisitionStart and AcquisitionStop send anything; other commands are ignored,
            // and every call returns true.
            switch (Cmd)
            {
                case EMGCommand.AcquisitionStart:




                    Resource_MultiChannel Resource = (this.Description.Resource as Resource_MultiChannel);

                    int SamplingFrequency = (int)Resource.EmitterFactory.SamplingFrequency;

                    // The device is driven only at 1000, 2000 or 5000 Hz. Any other rate, e.g.
                    // 500, becomes 1000 and is written back to the emitter factory, so battery
                    // pacing and emitters use the same rate.
                    switch (SamplingFrequency)
                    {
                        case 1000:
                        case 2000:
                        case 5000:
                            break;

                        default:
                            Resource.EmitterFactory.SamplingFrequency = SamplingFrequency = 1000;
                            break;
                    }

                    // These settings supply both the payload of the start command and the
                    // EnabledChannels mask the Data2 decoder reads.
                    this.settings = new Settings(SamplingFrequency);


                    SendControlPackage(EMGCommand.AcquisitionStart, settings.ToByteArray());

                    break;



                case EMGCommand.AcquisitionStop:
                    SendControlPackage(EMGCommand.AcquisitionStop, null);

                    break;
            }

            return true;
        }


        /// <summary>
        /// Wraps the command and optional payload with EMGCrypt.CreateControlPackage and writes it
        /// to the control characteristic as a synchronous transmit operation; returns true whatever
        /// the write does.
        /// </summary>
        private bool SendControlPackage(EMGCommand Cmd, byte[] data)
        {
            byte[] bytes = EMGCrypt.CreateControlPackage(Cmd, data);

            BTHLEFW.OperationFlags operationFlags = BTHLEFW.OperationFlags.TransmitOperationSync;

            bleDevice.Write(_guidControlCharsCommand, bytes, operationFlags);


            return true;



        }

        /// <summary>
        /// Sends the three colour bytes as the payload of a SetLed control package.
        /// </summary>
        private void SetLedColor(byte R, byte G, byte B)
        {
            byte[] Data = new byte[] { R, G, B };
            SendControlPackage(EMGCommand.SetLed, Data);



        }

        /// <summary>
        /// Dispatches BLE notifications by their subscription code. Events update AccelValue, EMG
        /// packets are decoded and queued for Scan, and Data2 packets only refresh evalue; other
        /// codes are ignored.
        /// </summary>
        public void OnCharacteristicsChanged(object sender, CharacteristicValueChangedEventArgs Args)
        {
            CharCode code = (CharCode)Args.Code;
            byte[] data = Args.Data;
            DateTimeOffset timeStamp = Args.TimeStamp;

            if (code == CharCode.Events)
            {
                MKS.Event ev = new MKS.Event(Args.Data);

                if (AccelExternalChannelIndex != -1)
                {
                    // Only the high byte of each axis is kept and packed as X<<16 | Y<<8 | Z: X
                    // 0x1234, Y 0xABCD and Z 0x00FF give 0x12AB00.
                    byte accelX = (byte)(ev.X >> 8);
                    byte accelY = (byte)(ev.Y >> 8);
                    byte accelZ = (byte)(ev.Z >> 8);
                    AccelValue = accelZ | (uint)accelY << 8 | (uint)accelX << 16;
                }
            }
            else if (code == CharCode.DataEMG)
            {
                // An EMG packet starts with a 2-byte packet number and a 4-byte mask, so anything
                // shorter than 6 bytes is dropped.
                if (data == null || data.Length < 6)
                    return;

                int offset = 0;
                int packetNumber = ByteProcess.GetUshort(data, offset);
                offset += 2;
                uint fullValueMask = ByteProcess.GetUInt4Backward(data, offset);
                offset += 4;

                int value = 0;
                int[] values = new int[EMGPacketSize];

                // Bit i of the mask picks the coding of sample i: 0 means one signed byte added to
                // the previous sample, 1 means a full 16-bit value in the platform byte order.
                // E.g. bit 0 set with bytes 10 00 gives 16 on a little-endian host, then bit 1
                // clear with byte FE gives 16 + (-2) = 14. A packet that runs short is dropped
                // whole, but prev keeps the samples already decoded.
                for (int i = 0; i < EMGPacketSize; i++)
                {
                    if (((fullValueMask >> i) & 1u) == 0)
                    {
                        if (offset + 1 > data.Length)
                            return;
                        value = prev + (sbyte)data[offset];
                        offset++;
                    }
                    else
                    {
                        if (offset + 2 > data.Length)
                            return;
                        value = BitConverter.ToInt16(data, offset);
                        offset += 2;
                    }

                    prev = value;
                    values[i] = value;
                }

                PacketEMG packet = new PacketEMG(timeStamp, values, packetNumber);
                AddToPacketList(packet);
            }
            else if (code == CharCode.Data2)
            {
                if (data == null || data.Length < 2)
                    return;

                // The 2-byte header is skipped; eight blocks follow, each a mask byte and then
                // values for the enabled channels.
                int offset = 0;
                ByteProcess.GetUshort(data, offset);
                offset += 2;

                byte enabledChannels = settings.EnabledChannels;
                int value = 0;
                bool firstTaken = false;

                for (int block = 0; block < 8; block++)
                {
                    if (offset + 1 > data.Length)
                        return;
                    byte fullValueMask = data[offset];
                    offset++;

                    for (int channel = 0; channel < 4; channel++)
                    {
                        // Channel c is enabled by bit c+1 of EnabledChannels, so bit 0 is not
                        // consulted. Enabled channels use the same delta-or-full coding as EMG,
                        // with a separate previous value per channel.
                        if (((enabledChannels >> (channel + 1)) & 1) == 1)
                        {
                            if ((fullValueMask & (1 << channel)) == 0)
                            {
                                if (offset + 1 > data.Length)
                                    return;
                                value = prevs[channel] + (sbyte)data[offset];
                                offset++;
                            }
                            else
                            {
                                if (offset + 2 > data.Length)
                                    return;
                                value = BitConverter.ToInt16(data, offset);
                                offset += 2;
                            }

                            // Stored before scaling, so later deltas apply to the raw device
                            // value.
                            prevs[channel] = value;

                            if (channel == 0)
                            {
                                // Scaled by 2.42e6/310/65535, about 0.1191 (the value of
                                // EMGResolution), and truncated: raw 1000 gives 119. Only the
                                // first channel-0 value of a packet reaches evalue; later ones
                                // update prevs only.
                                value = (int)(value * 2.42 * 1e+06 / 310d / 65535d);
                                if (!firstTaken)
                                {
                                    evalue = value;
                                    firstTaken = true;
                                }
                            }
                        }
                    }
                }
            }
        }



        #region UPGRADE
        /// <summary>
        /// Starts a battery read into op_onlineBattery; UpdateBattery takes its result on a later
        /// Grab.
        /// </summary>
        private void RequestBattery()
        {
            BTHLEFW.OperationFlags operationFlags = BTHLEFW.OperationFlags.ForceRead;
            bleDevice.Read(_guidBattery, op_onlineBattery, operationFlags);
        }

        #endregion


        /// <summary>
        /// Runs once the tick total passes BatTickTarget, then moves the target 30 s of ticks
        /// ahead: at 1000 Hz, a total of 5000 sets the next target to 35000. It passes the last
        /// read's byte to SetPowerSupplyMode and starts the next read on the same operation object.
        /// </summary>
        private void UpdateBattery(Resource_MultiChannel Resource)
        {
            if (this.TotalTicksToGrab > this.BatTickTarget)
            {
                this.BatTickTarget = this.TotalTicksToGrab + (int)(this.BatterySecondsInterval * Resource.EmitterFactory.SamplingFrequency);
                int value = op_onlineBattery.GetByteResult();
                Description.SetPowerSupplyMode(value, reset: true, playSound: false);
                this.RequestBattery();
            }
        }





        #region Fields

        public const double EMGResolution = 0.11911881609679141;

        #endregion

        #region Services
        //Device information
        static System.Guid _guidDeviceName = new System.Guid("{00002a00-0000-1000-8000-00805f9b34fb}");//current device name
        static System.Guid _guidBattery = new System.Guid("{00002a19-0000-1000-8000-00805f9b34fb}"); //BYTE battery level
        static System.Guid _guidManufacturer = new System.Guid("{00002a29-0000-1000-8000-00805f9b34fb}"); //String
        static System.Guid _guidModel = new System.Guid("{00002a24-0000-1000-8000-00805f9b34fb}"); //String
        static System.Guid _guidSerial = new System.Guid("{00002a25-0000-1000-8000-00805f9b34fb}"); //String
        static System.Guid _guidFirmware = new System.Guid("{00002a26-0000-1000-8000-00805f9b34fb}"); //String
        static System.Guid _guidHardware = new System.Guid("{00002a27-0000-1000-8000-00805f9b34fb}"); //String

        //Control
        static System.Guid _guidControlService = new System.Guid("{a183c5a7-1e93-8deb-a113-e8d5bb5581db}");
        /// <summary>
        /// Every package from SendControlPackage is written to this characteristic.
        /// </summary>
        static System.Guid _guidControlCharsCommand = new System.Guid("{7395ca15-5997-5a1b-a138-75a7a573b8e5}");


        //Receive
        static System.Guid _guidReceiveService = new System.Guid("{5775ab91-ee53-57e1-a77b-1c87183bd78c}");

        // Characteristic 1: events
        static System.Guid _guidReceiveCharsEvents = new System.Guid("{f553739f-9f1f-538d-a7d3-cd987b395eb5}");
        // Characteristic 2: EMG data
        static System.Guid _guidReceiveCharsData1 = new System.Guid("{75851135-953a-7739-c781-5a935531397a}");
        // Characteristic 3: additional channels data
        static System.Guid _guidReceiveCharsData2 = new System.Guid("{a397cc38-e8c3-5d7c-9353-31bae53881ff}");
        #endregion

        /// <summary>
        /// The values must equal the codes passed to Subscribe in SubscribeEvents, since
        /// OnCharacteristicsChanged casts Args.Code to this type.
        /// </summary>
        private enum CharCode : int
        {
            Events = 5,
            DataEMG = 6,
            Data2 = 7,
        }

    }



}
