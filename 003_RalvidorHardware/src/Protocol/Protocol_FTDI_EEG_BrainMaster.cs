using System;
using System.Collections.Generic;
using System.IO.Ports;
using Ralvidor.CommonData;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ralvidor.Hardware.Protocol
{
    /// <summary>
    /// Protocol interface for FTDI devices.
    /// BrainMaster version
    /// </summary>
    internal class Protocol_FTDI_EEG_BrainMaster : Protocol_Base, IConnectable, IPowerable, IDiscriminable, IConveyor
    {
        /// <summary>
        /// Passed unchanged as the code key on every BmrLoginDevice call; Identify depends on it.
        /// </summary>
        private const string APPLICATION_CODE_KEY = "XXXX-XXXX-XXXX";
        /// <summary>
        /// Baud rate for the streaming port opened by AtlOpenPort in Open; the probe step before it
        /// uses AtlSetBaudRate(16) instead.
        /// </summary>
        private const Int32 BaudRate = 460800;

        #region Driver external functions
        // int BMRAPI BmrOpenPort(int PortIndex, HANDLE ParentHandle);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BmrOpenPort(Int32 PortIndex, IntPtr pHandle);

        // int BMRAPI BmrClosePort(int PortIndex);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BmrClosePort(Int32 PortIndex);

        // int BMRAPI BmrStartModule(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BmrStartModule();

        // int BMRAPI BmrStopModule(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BmrStopModule();

        // int BMRAPI BmrLoginDevice(const char *pCodeKey, const char *pSrlNumb, const char *pPassKey);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern Int32 BmrLoginDevice(string CodeKey, string SerialNumber, string PassKey);
        
        // int BMRAPI BmrQueryFirmware(int Authorization);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BmrQueryFirmware(Int32 Authorization);
        
        // BOOLEAN BMRAPI BmrSelectChannels(uint32_t ChannelFlags);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Boolean BmrSelectChannels(UInt32 ChannelFlags);

        // uint32_t BMRAPI BmrGetBytesInQue(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 BmrGetBytesInQue();

        // void BMRAPI BmrFlush(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void BmrFlush();

        // int BMRAPI BmrWriteDefaultSamplingRate(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool BmrWriteDefaultSamplingRate();

        // int BMRAPI BmrReadDataAsync(const uint8_t *pBuffer, int Count, int SampleSize);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BmrReadDataAsync([MarshalAs(UnmanagedType.LPArray)]Byte[] Buffer, Int32 Count, Int32 SampleSize);
        
        // int BMRAPI BmrReadData(const uint8_t *pBuffer, int Count);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 BmrReadData([MarshalAs(UnmanagedType.LPArray)]Byte[] Buffer, Int32 Count);

        // int BMRAPI AtlOpenPort(int PortIndex, int BaudRate, HANDLE ParentHandle);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool AtlOpenPort(Int32 PortIndex, Int32 BaudRate, IntPtr pHandle);

        // int BMRAPI AtlClosePort(int PortIndex);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool AtlClosePort(Int32 PortIndex);

        // int BMRAPI AtlSetBaudRate(int BaudRateCode);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool AtlSetBaudRate(Int32 BaudRateCode);

        // int BMRAPI AtlWriteDefaultSamplingRate(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool AtlWriteDefaultSamplingRate();

        // int BMRAPI AtlStartModule(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool AtlStartModule();

        // int BMRAPI AtlStopModule(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool AtlStopModule();

        // int BMRAPI DiscStartModule(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DiscStartModule();

        // int BMRAPI DiscStopModule(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DiscStopModule();
       
        // BOOLEAN BMRAPI AtlGetBytesInQue(void);
        [DllImport("bmrcm.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 AtlGetBytesInQue(); 

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="Description">Device description instance.</param>
        public Protocol_FTDI_EEG_BrainMaster(DeviceDescription Description)
            : base(Description)
        {
            // Buffer limits and intervals are set only when the resource is multichannel; any
            // other resource keeps its defaults.
            if (Description.Resource is Resource_MultiChannel)
            {
                Description.Resource.Vendor = VendorID.BrainMaster;

                (Description.Resource as Resource_MultiChannel).DataBuffer.BytesMax = 127000;
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 500;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 500;
            }
        }
        /// <summary>
        /// Expected indicator byte in the next tick's marker channel; 0 means no tick has been seen
        /// yet, so the next one sets the start value.
        /// </summary>
        Byte RequiredTickIndicator = 0;

        /// <summary>
        /// Extracts COM port number from serial number. Example: for serial number "COM10" returns 10.
        /// </summary>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        Int32 ExtractComIndex(String SerialNumber)
        {
            // Returns 0 when the name is empty, has another length or has no number after the
            // first three characters; callers treat 0 as "no port".
            Int32 i = 0;
            if (SerialNumber != "")
            {
                String s;

                // Only names of four or five characters are parsed, so ports above 99 also give 0.
                // Example: "COM10" gives 10, "COM7" gives 7.
                if (SerialNumber.Length == 5) // COM10-99
                {
                    s = SerialNumber.Substring(3, 2);
                    if (!Int32.TryParse(s, out i)) i = 0;
                }
                else if (SerialNumber.Length == 4) // COM1-9
                    {
                    s = SerialNumber.Substring(3, 1);
                    if (!Int32.TryParse(s, out i)) i = 0;
                }
            }
            return i;
        }

        /// <summary>
        /// Find all available instances of the device.
        /// </summary>
        /// <param name="Descriptions">Device description instance.</param>
        /// <returns>True in case of success, otherwise false.</returns>
        bool Ralvidor.CommonData.IConnectable.List(
            ref List<DeviceDescription> Descriptions)
        {
            // Every serial port is probed, so each one that opens and takes the baud command is
            // listed, whatever device is on it.
            String[] SerialNumberList = SerialPort.GetPortNames();
            IntPtr ParentHandle = new IntPtr(0);
            foreach (String SerialNumber in SerialNumberList)
            {
                Int32 nPort = ExtractComIndex(SerialNumber);

                // Checking for errors do not translate into log.
                if (nPort == 0)  continue;

                // The port is held open only while it is probed and is closed again before the
                // next name.
                bool bStatus = BmrOpenPort(nPort, ParentHandle);

                if (bStatus)
                {
                    // When the baud command fails the loop moves on without calling BmrClosePort,
                    // so that port stays open.
                    bStatus = AtlSetBaudRate(16);
                    if (!bStatus) continue;
                    DeviceDescription item = new DeviceDescription(HardwareClassID.EEG, Description.ProtocolClass);
                    item.DriverSerialNumber = SerialNumber;
                    item.DriverName = "BrainMaster unknown device";
                    Descriptions.Add(item);
                    bStatus = BmrClosePort(nPort);
                }
            }
            // Always returns true; finding no device leaves Descriptions as it was.
            return true;
        }

        /// <summary>
        /// Open device.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Open()
        {
            // The driver serial number holds the port name, such as "COM10", and the index comes
            // from that name.
            Int32 nPort = ExtractComIndex(Description.DriverSerialNumber);
            if (nPort == 0) return false;

            IntPtr ParentHandle = new IntPtr(0);
            
            // Order matters: open the port in command mode, set the baud code, close it, then
            // reopen it for streaming at BaudRate.
            bool bStatus = BmrOpenPort(nPort, ParentHandle);
            System.Console.WriteLine("OPEN: Open port returns {0}\n", bStatus);
            if (!bStatus) return false;
           
            bStatus = AtlSetBaudRate(16);
            System.Console.WriteLine("OPEN: Set baud rate returns {0}\n", bStatus);
            if (!bStatus) return false;

            // The result of this close is logged but not checked, so a failed close does not stop
            // the reopen.
            bStatus = BmrClosePort(nPort);
            System.Console.WriteLine("OPEN: Close port returns {0}\n", bStatus);

            bStatus = AtlOpenPort(nPort, BaudRate, ParentHandle);
            System.Console.WriteLine("OPEN: Open port returns {0}\n", bStatus);
            if (!bStatus) return false;
            return true;
        }

        /// <summary>
        /// Gives the command to open the device search by serial number.
        /// This function should be called periodically in the device search, if the list of available devices is not empty.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Ralvidor.CommonData.IConnectable.Open()
        {
            // Maps any failure in the open sequence to a single OpenBySerialFail code.
            if (!Open())
            {
                HALError.AssignCoreCode(HALCoreErrorCode.OpenBySerialFail);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Close device.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Ralvidor.CommonData.IConnectable.Close()
        {
            // A port name that gives no index is reported as CloseFail.
            Int32 nPort = ExtractComIndex(Description.DriverSerialNumber);
            if (nPort == 0)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.CloseFail);
                return false;
            }

            // Only BmrClosePort is called and its result is just logged; Close returns true
            // whenever the index is valid.
            bool bStatus = BmrClosePort(nPort);
            System.Console.WriteLine("CLOSE: ClosePort returns {0}\n", bStatus);

            return true;
        }

        /// <summary>
        /// Activates power supply of the device, and to put it in a state of readiness. Return False if the power on failed.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Ralvidor.CommonData.IPowerable.PowerOn()
        {
            return true;
        }

        /// <summary>
        /// Stroke power supply.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Ralvidor.CommonData.IPowerable.PowerOff()
        {
            return true;
        }

        /// <summary>
        /// Stroke power supply.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Ralvidor.CommonData.IPowerable.PowerUp()
        {
            return true;
        }

        /// <summary>
        /// Identifies device by its serial number.
        /// </summary>
        /// <param name="Description">Device description instance.</param>
        /// <returns>True, if identification succeded otherwise false.</returns>
        bool Ralvidor.CommonData.IDiscriminable.Identify(DeviceDescription Description)
        {
            // Stays false unless the login returns a positive version.
            bool bStatus = false;
            // Without both a serial number and a pass key, login is not tried and the version is
            // reset to 0.
            if (String.IsNullOrEmpty(Description.Resource.SerialNumber) || String.IsNullOrEmpty(Description.Resource.DevicePassKey))
            {
                // No pass key, no serial number, no success
                Description.Resource.Version = 0;
                return false;
            }

            Console.WriteLine(Description.Resource.SerialNumber);

            // Returns the device version when positive; zero or a negative result counts as
            // failure and leaves Version as it was.
            Int32 ver = BmrLoginDevice(
                APPLICATION_CODE_KEY,
                Description.Resource.SerialNumber,
                Description.Resource.DevicePassKey);

            if (ver > 0)
            {
                Description.Resource.Version = ver;
                bStatus = true;
            }
            
            return bStatus;
        }

        /// <summary>
        /// Set device parameters.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Ralvidor.CommonData.IConveyor.Setup()
        {
            // Assumes a multichannel resource; any other kind gives null here and the calls below
            // throw.
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            Boolean bStatus = true;
            Boolean hasChannelGaps = true;

            // Channel gaps are allowed for this device, unlike the pulse protocol, which passes
            // false.
            bStatus = Resource.ConstructEmmitterList(Resource.EmitterList, hasChannelGaps, false);

            // Reconcile may change the carrier sampling frequency through the ref argument, so it
            // runs before the bytes per tick are read.
            Resource.Reconcile(Description, ref Resource.CarrierSamplingFrequency);

            Int32 nch = Resource.InputHardwareChannelCountInternal;
            // Bytes per sample for UID.BrainMaster03; Scan, Grab and Transform all take their
            // sizes from this value.
            Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(UID.BrainMaster03);

            // The result is only logged; a failure here does not make Setup fail.
            bool bFlag2 =  BmrWriteDefaultSamplingRate();
            System.Console.WriteLine("Write default sampling rate {0}\n", bFlag2);

            // Reset to Unknown first, so PowerMode changes only when the power source reports a
            // battery.
            Resource.PowerMode = Ralvidor.CommonData.PowerSupplyMode.Unknown;

            if (Resource.GetPowerSupplyMode() == Control.PowerSourceType.Battery)
            {
                Resource.PowerMode = Ralvidor.CommonData.PowerSupplyMode.CarrierOnBatteries;
            }

            return bStatus;
        }

        /// <summary>
        /// Activate data transfer from the device. Return False if start failed
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Ralvidor.CommonData.IConveyor.Start()
        {
            bool bStatus = false;
           
            // DiscStartModule's result is what Start returns, yet the wait and the timers below
            // run even when it fails.
            bStatus = DiscStartModule();
            System.Console.WriteLine("Start module returns {0}\n", bStatus);
            
            Byte[] buf = new byte[100];
            // Waits for one full read of 11 bytes before streaming starts; the bytes read are
            // thrown away.
            Int32 scanReq = 11, scanned;
            Int32 sequenceBeginMark = Environment.TickCount;

            // This loop gives up after one second if the device never returns 11 bytes.
            do
            {
                scanned = BmrReadData(buf, scanReq);
                if (scanned == scanReq) break;
                if (Environment.TickCount - sequenceBeginMark > 1000)
                {
                    // The module was started above, and a failed Start is not followed by Stop.
                    DiscStopModule();
                    return false;
                }
            }
            while (true);

            // Reset so the first tick after a start sets the expected marker value rather than
            // being checked against an old one.
            RequiredTickIndicator = 0;

            EnableTimers();
            return bStatus;
        }

        /// <summary>
        /// Deactivate data transfer from the device.
        /// </summary>
        /// <returns>True, if operation is successfull otherwise false</returns>
        bool Ralvidor.CommonData.IConveyor.Stop()
        {
            // Timers are stopped before the module so no more Scan or Grab calls reach a stopped
            // device.
            DisableTimers();

            bool bStatus = DiscStopModule();
            System.Console.WriteLine("Stop module returns {0}\n", bStatus);
            // Always returns true; DiscStopModule's result is only logged.
            return true;
        }

        /// <summary>
        /// Searches input channel to fill minimal amount of data.
        /// If there is enough data in input stream Data.TicksReady should be filled with a number of ready ticks and returns true. 
        /// Otherwise returns false in case of error or waiting.
        /// </summary>
        /// <returns></returns>
        bool Ralvidor.CommonData.IConveyor.Scan()
        {
            Resource_MultiChannel data = Description.Resource as Resource_MultiChannel;
            // Cleared at the start of every scan so an earlier batch is never counted again.
            data.DataBuffer.TicksReceived = 0;
            
            UInt32 bytesInQue = BmrGetBytesInQue();
            // A backlog larger than BytesMax sets Overflow but still returns true, and TicksReady
            // keeps its last value.
            if (bytesInQue > data.DataBuffer.BytesMax)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Overflow);
                return true;
            }

            // One tick is one sample per hardware channel. Example: 4 channels at 3 bytes each
            // give 12 bytes per tick.
            Int32 nBytesPerTick = data.InputHardwareChannelCountInternal * data.DataBuffer.BytesPerTick;
            // Integer division drops any partial tick left in the queue. Example: 100 bytes at 12
            // per tick give 8 ticks.
            Int32 ticksInBuffer = (Int32)bytesInQue / nBytesPerTick;

            Int32 iTicksToRead = 0;
            // Fewer than TicksMin ticks leaves TicksReady at 0, so Scan returns false and waits.
            if (ticksInBuffer >= data.DataBuffer.TicksMin)
            {
                iTicksToRead = ticksInBuffer;
                if (iTicksToRead > data.DataBuffer.TicksMax) 
                    iTicksToRead = data.DataBuffer.TicksMax;

                // Reset only when enough ticks have arrived.
                Description.Resource.IdleLevel = 0;
            }
            // Capped at TicksMax, so DataIn never has to hold more than that many ticks.
            data.DataBuffer.TicksReady = iTicksToRead;
            return data.DataBuffer.TicksReady > 0;
        }

        /// <summary>
        /// Reads data from input stream.
        /// </summary>
        /// <returns></returns>
        bool Ralvidor.CommonData.IConveyor.Grab()
        {
            Resource_MultiChannel data = Description.Resource as Resource_MultiChannel;

            // Guards against a Grab without a Scan that found enough data.
            if (data.DataBuffer.TicksReady < data.DataBuffer.TicksMin) return false;

            // Read data from device
            data.DataBuffer.TicksReceived = 0;
            Int32 nBytesPerTick = data.InputHardwareChannelCountInternal * data.DataBuffer.BytesPerTick;
            // Size of the read request, built the same way as in Scan, from TicksReady.
            UInt32 NumBytesForRead = (UInt32)(data.DataBuffer.TicksReady * 
                data.InputHardwareChannelCountInternal * data.DataBuffer.BytesPerTick);

            Int32 bytesRead = 0;
            // Start time for the one-second read timeout.
            Int32 sequenceBeginMark = Environment.TickCount;
            do
            {
                // The last argument is the sample size in bytes, 3 here.
                bytesRead = BmrReadDataAsync(data.DataBuffer.DataIn, (Int32)NumBytesForRead, 3);

                // Any positive count ends the wait, even when it is less than the amount
                // requested.
                if (bytesRead > 0)
                {
                    break;
                }

                // Read timeout
                if (Environment.TickCount - sequenceBeginMark > 1000)
                {
                    // A timeout sets ReadTimeOut but still returns true, with TicksReceived left
                    // at 0.
                    HALError.AssignCoreCode(HALCoreErrorCode.ReadTimeOut);
                    return true;
                }
            }
            while (true);

            // расчитываем кол-во принятых отсчетов
            Int32 NumberOfTicksReceived = bytesRead / (data.InputHardwareChannelCountInternal * data.DataBuffer.BytesPerTick);
            // Bytes of a partial tick do not count.
            data.DataBuffer.TicksReceived = NumberOfTicksReceived;

            // Преобразование - все выполняется в функции Transform
            ((IConveyor)this).Transform();

            // A bad marker anywhere in the batch drops the whole batch.
            if (HALError.CoreCode == HALCoreErrorCode.TickMiss)
            {
                SkipTicks();
                // The next tick starts a new marker sequence.
                RequiredTickIndicator = 0;
                // Setting this to 0 stops ticks decoded before the miss from being used.
                data.DataBuffer.TicksReceived = 0;
            }

            return true;
        }

        /// <summary>
        /// Обработчик для отброса тиков до появления опорного тика.
        /// </summary>
        void Ralvidor.CommonData.IConveyor.Clear()
        {
        }

        /// <summary>
        /// Empty on purpose; after a TickMiss, Grab calls it before it clears TicksReceived.
        /// </summary>
        private void SkipTicks()
        {
        }

        bool Ralvidor.CommonData.IConveyor.Transform()
        {
            Resource_MultiChannel data = Description.Resource as Resource_MultiChannel;
            // Hardware channel count; channel 0 of every tick carries the marker and is not sample
            // data.
            Int32 HCN = data.InputHardwareChannelCountInternal;
            // Output stride per tick; DataOut is indexed by t * ECN + h, so ECN must be at least
            // HCN.
            Int32 ECN = data.InputHardwareChannelCountExternal;

            // In any mode but Data nothing is decoded and Transform returns true.
            if (data.Mode == InputMode.Data)
            {
                for (Int32 t = 0; t < data.DataBuffer.TicksReceived; t++)
                {
                    for (Int32 h = 0; h < HCN; h++)
                    {
                        // Восстановление данных из 18-битного отсчета в 32-битный сигнед 
                        Int32 index = (t * HCN + h) * data.DataBuffer.BytesPerTick;
                        // Little-endian 3-byte sample: the byte at index + 2 is the most
                        // significant.
                        UInt32 dat =
                            ((UInt32)(data.DataBuffer.DataIn[index + 2])) << 16 |
                            ((UInt32)(data.DataBuffer.DataIn[index + 1])) << 8 |
                            ((UInt32)(data.DataBuffer.DataIn[index]));
          
                        // Moves the 24-bit value to the top of the word so the sign bit is bit 31.
                        dat = (dat & 0xFFFFFF) << 8;

                        // Маркер, индикатор и проверка
                        if (h == 0)
                        {
                            // The top two bytes of the marker channel must be 0xAA 0x55; anything
                            // else means the stream has lost alignment.
                            if ((dat & 0xFFFF0000) != 0xAA550000)
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                return false;
                            }
                            // Third byte of the marker sample, used as the tick counter.
                            Byte b = (Byte)((dat & 0xFF00) >> 8);
                            // After the first tick each indicator must go up by 32, so the value
                            // cycles through 32, 64, ..., 224 and back to 32.
                            if (RequiredTickIndicator > 0)
                            {
                                if (RequiredTickIndicator != b)
                                {
                                    // Маркеры не совпали - тика потерялся
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;
                                }
                                // Byte arithmetic wraps 224 + 32 to 0, and the next line skips 0
                                // because 0 stands for "not yet seen".
                                RequiredTickIndicator += 32;
                                if (RequiredTickIndicator == 0) RequiredTickIndicator = 32;
                            }
                            else
                            {
                                RequiredTickIndicator = (Byte)(b + 32);
                                if (RequiredTickIndicator == 0) RequiredTickIndicator = 32;
                            }
                        }
                        else
                        {
                            // Arithmetic right shift brings the sample back to 24 bits with its
                            // sign. Example: bytes 00 00 80 give -8388608.
                            Int32 data2 = ((Int32)dat) >> 8;
                            data.DataBuffer.DataOut[t * ECN + h] = data2;
                        }
                    }
                }
            }

            // Returns false only on a marker error, and then leaves TickMiss in HALError.
            return true;
        }
    }
}
