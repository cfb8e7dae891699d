/*
 * Drives two kinds of devices through their native call sets: an EEG amplifier reached through NVX
 * calls, and a flash stimulator reached through FSS calls. For the amplifier, List enumerates
 * devices and records each serial number, Open turns that serial back into the IDHandle every
 * later call uses, and Close releases it. Start and Stop bracket acquisition. Each Scan decides
 * how many whole ticks are ready, and Grab reads them from the fifo and calls Transform, which
 * unpacks channel values and a lead-fail word into DataBuffer.DataOut. Transform also keeps a
 * tick-counter sync and the stimulator-line tracking in fields across calls. Impedance mode takes
 * a shorter path that delivers one tick per scan from impbuf.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;

using Ralvidor.Essentials;
using Ralvidor.Essentials.Markers.Filter;

using Ralvidor.Hardware.Protocol.MKS;

namespace Ralvidor.Hardware.Protocol
{
    #region MKS Protocols

    /// <summary>
    /// MKS.EEG - based device.
    /// </summary>
    /// ------
    internal partial class Protocol_MKS_EEG : Protocol_MKS_Base, IConnectable, IDiscriminable, IConveyor
    {
        #region Internals

        #region Constants

        /// <summary>
        /// Start and Stop both sleep this many milliseconds (20) after their device calls, before
        /// returning.
        /// </summary>
        private const int ReadRetryCount = 20;

        /// <summary>
        /// Caps impedance read attempts in Scan at 10, and also sets the 10 ms pause between count
        /// polls in GetDeviceCount.
        /// </summary>
        private const int ImpedanceValuesRetryCount = 10;

        #endregion //Constants

        #region Fields

        /// <summary>
        /// Device id from GetHandle. Zero means no device is open: Close skips the device call, and
        /// Stop reports success without touching the device.
        /// </summary>
        private int IDHandle;

        /// <summary>
        /// Capacity in bytes that Scan checks against. A pending byte count above this minus one
        /// whole tick is treated as overflow.
        /// </summary>
        private int FIFOLength = 6000000; // bytes // 2020-05-18

        private MKSFIFOBuffer fifo;

        private int ReadFails;

        /// <summary>
        /// Counter value the next tick must carry. Zero means no expectation yet, so the next tick
        /// adopts its own counter. For example, a first tick reading 500 sets this to 501 for the
        /// following tick.
        /// </summary>
        private uint RequiredIndicator;

        /// <summary>
        /// Last seen stimulator line level: 1 while active (status bit 8 clear), -1 while released,
        /// 0 before any tick or after ClearTransformParameters.
        /// </summary>
        private int stimlevel = 0;

        /// <summary>
        /// Consecutive released ticks; reset to zero by any active tick.
        /// </summary>
        private int upcount = 0;

        /// <summary>
        /// Consecutive active ticks; reset to zero by any released tick.
        /// </summary>
        private int downcount = 0;

        /// <summary>
        /// Selects which stimulator handling Transform applies to status bit 8. Any class other
        /// than Polyamp or PolyampDC ignores that bit.
        /// </summary>
        private HardwareClassID AuxHardwareClass;

        /// <summary>
        /// Number of consecutive same-state ticks that must be exceeded before AuxState flips. With
        /// 1000, the 1001st tick in a row triggers the change.
        /// </summary>
        private int StimulatorActivityTickInterval = 1000;

        /// <summary>
        /// Together with StartRetryCount, sets how long Start keeps calling NVX.Start: it continues
        /// while under 500 ms have passed or fewer than 3 attempts have been made.
        /// </summary>
        private int StartRetryMilliseconds = 500;

        private int StartRetryCount = 3;

        /// <summary>
        /// Filled by GetImpedanceValues in Scan and read back element by element in Transform; the
        /// struct's size is the length passed to the device.
        /// </summary>
        private NVX.ImpedanceBuffer impbuf;

        #endregion //Fields

        #region Initialization

        /// <summary>
        /// Only multichannel resources are adjusted: vendor, zero power-up interval, idle interval
        /// of 500 and a default-length data buffer. Other resource types pass through unchanged.
        /// </summary>
        public Protocol_MKS_EEG(DeviceDescription Description)
            : base(Description)
        {
            if (Description.Resource is Resource_MultiChannel)
            {
                Description.Resource.Vendor = VendorID.MKS;
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 0;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 500; // 20.01.2021
                (Description.Resource as Resource_MultiChannel).DataBuffer.SetDefaultLength();
            }
        }

        #endregion //Initialization

        #region Transform Parameters

        /// <summary>
        /// Result of GetAvailableData. Scan maps every value except OK to its own error code and
        /// returns false.
        /// </summary>
        public enum GetAvailableStatus
        {
            OK,
            Fail,
            Exceed,
            Exception
        }

        #endregion //Transform Parameters

        #endregion //Internals

        /// <summary>
        /// Polls the device count and returns it, or 0 with NVXLibraryFail on an exception. On the
        /// first pass a zero count keeps polling until a positive count appears or 3 s elapse;
        /// later passes accept zero. A count from 0 to 99 ends the search; otherwise it retries, up
        /// to five passes. The 3 s window is measured from the first poll, so once it has passed,
        /// the remaining passes re-test the last count without polling again. The result can
        /// therefore still be -1 or 100 or more.
        /// </summary>
        private int GetDeviceCount()
        {
            int count = -1;

            try
            {
                int StartTimeMs = Environment.TickCount;
                int Retries = 0;

                while (Retries < 5)
                {
                    while (Environment.TickCount - StartTimeMs < 3000)
                    {
                        count = NVX.GetCount();

                        if (Retries == 0)
                        {
                            if (count > 0)
                                break;
                        }
                        else
                        {
                            if (count >= 0)
                                break;
                        }

                        Thread.Sleep(ImpedanceValuesRetryCount);
                    }

                    if ((count < 100) && (count >= 0))
                        break;

                    Retries++;
                }
            }
            catch
            {
                HALError.AssignCoreCode(HALCoreErrorCode.NVXLibraryFail);
                return 0;
            }

            return count;
        }

        /// <summary>
        /// Builds one EEG description per device index. Only a count of exactly zero is reported as
        /// no devices; a negative count skips the loop and returns true with an empty list. Any
        /// failure while reading an id abandons the whole listing.
        /// </summary>
        bool IConnectable.List(ref List<DeviceDescription> Descriptions)
        {
            Descriptions.Clear();

            int NVXCount = GetDeviceCount();

            if (NVXCount == 0)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.EnumerateNoDevices);
                return false;
            }

            for (int i = 0; i < NVXCount; i++)
            {
                uint Index = (uint)i;
                int id = 0;

                try
                {
                    id = NVX.GetId(Index);
                }
                catch (Exception )
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.NVXLibraryFail);
                    return false;
                }

                NVX.Information information = new NVX.Information();

                NVX.GetInformation(id, ref information);

                HardwareClassID deviceClass = HardwareClassID.EEG;

                ProtocolMode PrMode = ProtocolMode.EEG;

                // Each entry shares this instance's protocol class. The serial string stored below
                // is what Open later parses to find the same device again.
                DeviceDescription _description = new DeviceDescription(deviceClass, this.Description.ProtocolClass, PrMode);

                _description.Resource.Vendor = VendorID.MKS;

                _description.DriverName = "NVX";

                _description.DriverSerialNumber = information.SerialNumber.ToString();
                
                Descriptions.Add(_description);
            }

            return true;
        }

        /// <summary>
        /// Finds the device id whose reported serial matches, by walking every index. Returns 0
        /// when nothing matches, the count is not positive, or an id read throws. Devices whose
        /// information read does not return 0 are skipped rather than compared.
        /// </summary>
        private int GetHandle(int SerialNumber)
        {
            int count = GetDeviceCount();

            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    uint Index = (uint)i;
                    int id = 0;

                    try
                    {
                        id = NVX.GetId(Index);
                    }
                    catch (Exception )
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.NVXLibraryFail);
                        return 0;
                    }

                    NVX.Information information = new NVX.Information();

                    if (NVX.GetInformation(id, ref information) == 0)
                    {
                        if (information.SerialNumber == SerialNumber)
                            return id;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Requires DriverSerialNumber to be an integer, as List writes it. The serial is resolved
        /// to an id with GetHandle and then opened; a zero id and a failed open both report
        /// Open_DirectFail.
        /// </summary>
        bool IConnectable.Open()
        {
            int DriverSerial;

            if (!int.TryParse(Description.DriverSerialNumber, out DriverSerial))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_ParseFail);
                return false;
            }

            IDHandle = GetHandle(DriverSerial);

            if (IDHandle == 0)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_DirectFail);
                return false;
            }

            if (NVX.Open(IDHandle) != (int)NVX.Errors.OK)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Open_DirectFail);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With no handle this returns true without any device call. The handle is cleared even
        /// when closing fails, so a second Close then returns true.
        /// </summary>
        bool IConnectable.Close(bool ShutDown)
        {
            bool result = true;

            if (IDHandle != 0)
            {
                if (NVX.Close(IDHandle) != (int)NVX.Errors.OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.CloseFail);
                    result = false;
                }
            }
            else
                return true;
            
            IDHandle = 0;

            return result;
        }

        /// <summary>
        /// When detailed, the driver serial is copied first as a fallback and then replaced by the
        /// serial the device reports. If the information read fails, the method returns false,
        /// leaving that fallback serial and the version untouched.
        /// </summary>
        bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
        {
            if (Detailed)
                Description.Resource.SerialNumber = Description.DriverSerialNumber;

            NVX.Information information = new NVX.Information();

            if (NVX.GetInformation(this.IDHandle, ref information) == (int)NVX.Errors.OK)
            {
                if (Detailed)
                {
                    Description.Resource.SerialNumber = information.SerialNumber.ToString();
                }

                Description.Resource.Version = information.Model;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Maps a sampling rate in Hz to a device code: higher rates get lower codes, so 500 gives
        /// 4 and 5000 gives 1. Any unlisted rate gives 0, and ChannelCount does not affect the
        /// result.
        /// </summary>
        private ushort GetFrequencyCode(int ChannelCount, int Frequency)
        {
            switch (Frequency)
            {
                case 125:
                    return 6;
                case 250:
                    return 5;
                case 500:
                    return 4;
                case 1000:
                    return 3;
                case 2000:
                    return 2;
                case 5000:
                    return 1;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Puts the device into the requested mode (test signal for EEG when enabled, or
        /// impedance), then starts it. Timers are enabled only after a successful start and the 20
        /// ms settle pause. If the start never succeeds, the method returns false with the mode
        /// already set.
        /// </summary>
        bool IConveyor.Start()
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;
            
            switch (Resource.DataType)
            {
                case InputDataType.EEG:               
                    if (Resource.TestSignal)
                        NVX.StartTestSignal(IDHandle, 0);
                    break;
                case InputDataType.Impedance:
                    NVX.StartImpedance(IDHandle);
                    break;
                default:
                    ;
                break;
            }

            Stopwatch sw = new Stopwatch();
            sw.Reset();
            sw.Start();

            int result = -1;
            // The loop runs at least StartRetryCount times and keeps going until
            // StartRetryMilliseconds have passed. For example, fast failing calls are retried for
            // the full 500 ms, while calls taking 300 ms each still get three attempts.
            for (int retries = 0;
                (result != (int)NVX.Errors.OK)&&
                ((sw.ElapsedMilliseconds < StartRetryMilliseconds) || (retries < StartRetryCount));
                 retries++)
            {
                result = NVX.Start(IDHandle);
            }

            if (result != (int)NVX.Errors.OK)
                return false;

            Thread.Sleep(Protocol_MKS_EEG.ReadRetryCount);

            this.EnableTimers();

            return true;
        }

        /// <summary>
        /// Timers are disabled first so that no scan runs during teardown. The reported result
        /// depends only on NVX.Stop, because its return value replaces the one from stopping the
        /// test signal or impedance mode. With no handle the result is true. The data buffer is
        /// destroyed in every case.
        /// </summary>
        bool IConveyor.Stop()
        {
            bool result = false;
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            DisableTimers();

            int res = -1;
            if (this.IDHandle != 0)
            {
                
                switch (Resource.DataType)
                {
                    case InputDataType.EEG:
                        if (Resource.TestSignal)
                            res = NVX.StopTestSignal(IDHandle);
                        break;
                    case InputDataType.Impedance:
                        res = NVX.StopImpedance(IDHandle);
                        break;
                    default:
                    ;
                    break;
                }

                res = NVX.Stop(IDHandle);
            }
            else
            { result = true; }

            if (res == (int)NVX.Errors.OK)
                result = true;

            if (Resource.DataBuffer != null)
                Resource.DataBuffer.Destroy();

            Thread.Sleep(Protocol_MKS_EEG.ReadRetryCount);

            return result;
        }

        /// <summary>
        /// In impedance mode, reads the whole impedance buffer, trying up to 10 times, and on
        /// success marks exactly one tick ready. In other modes it converts the pending byte count
        /// into whole ticks and publishes how many to grab.
        /// </summary>
        bool IConveyor.Scan()
        {            
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            if (Resource.DataType == InputDataType.Impedance)
            {
                int size = Marshal.SizeOf(typeof(NVX.ImpedanceBuffer));
                uint len = (uint)size;

                int result = -1;
                for (int retries = 0; 
                    (result != (int)NVX.Errors.OK) && 
                    (retries < Protocol_MKS_EEG.ImpedanceValuesRetryCount);
                     retries++)
                {
                    result = NVX.GetImpedanceValues(IDHandle, ref impbuf, len);
                }

                if (result == (int)NVX.Errors.OK)
                {
                    Resource.IdleLevel = 0;
                    Resource.DataBuffer.TicksReady = 1;
                }
                else
                {
                    // Return codes -1 and -2 clear the handle, so a later Close or Stop treats the
                    // device as already closed.
                    if ((result == -1) || (result == -2))
                    {
                        IDHandle = 0;
                    }
                    HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                    return false;
                }                        

                return true;
            }

            // Cleared before polling so that a Grab that ends up reading nothing leaves no stale
            // tick count behind.
            Resource.DataBuffer.TicksReceived = 0;

            uint RequestCount = 0U;
            GetAvailableStatus status = GetAvailableData(Resource.DataBuffer.DataIn, ref RequestCount);

            switch (status)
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
            }

            // Rejects a backlog that would not leave room for one more whole tick in FIFOLength.
            if ((RequestCount > this.FIFOLength - this.fifo.WholeTickSize))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Overflow);
                return false;
            }

            int size1 = this.fifo.WholeTickSize;

            // Only whole ticks count; leftover bytes wait for the next scan. For example, 1050
            // bytes at 100 bytes per tick gives 10 ticks. With TicksMin 4 and TicksMax 8,
            // TicksReady becomes 8 and TicksTotalReady 10, while 3 ticks would give TicksReady 0
            // and a false return with no error code.
            int readyticks = (int)(RequestCount / size1);

            int ReadyToGrab = 0;

            if (readyticks >= Resource.DataBuffer.TicksMin)
            {
                ReadyToGrab = readyticks;

                if (ReadyToGrab > Resource.DataBuffer.TicksMax)
                    ReadyToGrab = Resource.DataBuffer.TicksMax;

                Resource.IdleLevel = 0;
            }

            Resource.DataBuffer.TicksTotalReady = readyticks;
            Resource.DataBuffer.TicksReady = ReadyToGrab;

            return Resource.DataBuffer.TicksReady > 0;
        }

        /// <summary>
        /// Impedance mode always delivers a single tick, copied by Transform from impbuf. Otherwise
        /// a request of 0 means everything ready, larger requests are clamped to TicksReady, and
        /// anything below TicksMin is refused.
        /// </summary>
        bool IConveyor.Grab(int TicksToGrab)
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            if (Resource.DataType == InputDataType.Impedance)
            {
                Resource.DataBuffer.TicksReceived = 1;
                (this as IConveyor).Transform();
                return true;
            }

            if (TicksToGrab == 0)
                TicksToGrab = Resource.DataBuffer.TicksReady;
            else
            {
                if (TicksToGrab > Resource.DataBuffer.TicksReady)
                    TicksToGrab = Resource.DataBuffer.TicksReady;
            }

            if (TicksToGrab < Resource.DataBuffer.TicksMin)
                return false;

            int size = this.fifo.WholeTickSize;

            int CanGrabBytes = (int)this.fifo.AvailableBytes;
            int WouldGrabBytes = TicksToGrab * size;

            // A fifo shorter than the requested bytes records ReadFail but still returns true.
            // TicksReceived then stays at the 0 that Scan set.
            if ((WouldGrabBytes > CanGrabBytes))
            {
                HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                return true;
            }

            this.fifo.Read(TicksToGrab);

            Resource.DataBuffer.TicksReceived = TicksToGrab;

            // While ticks are pending to be skipped, the grabbed ticks are counted against that
            // total and reported as none received. For example, 10 waiting and 4 grabbed leaves 6
            // waiting, and Transform then copies nothing.
            if (Resource.DataBuffer.TicksWaitingToSkip > 0)
            {
                Resource.DataBuffer.TicksWaitingToSkip -= Resource.DataBuffer.TicksReceived;
                Resource.DataBuffer.TicksReceived = 0;
            }

            (this as IConveyor).Transform();

            // A counter gap clears RequiredIndicator so the next tick re-synchronises, and the
            // whole grab is reported as zero ticks received.
            if (HALError.CoreCode == HALCoreErrorCode.TickMiss)
            {
                RequiredIndicator = 0;
                Resource.DataBuffer.TicksReceived = 0;
            }

            return true;
        }

        /// <summary>
        /// In impedance mode each emitter with a valid hardware index, cathode excepted, gets its
        /// raw value and that value divided by 1000 as both its preliminary and its result
        /// impedance; 5000 becomes 5.0. ImpedanceArray elements then copy the values of the
        /// emitters they reference. The copy runs once per qualifying emitter, so elements end up
        /// with the values present after the last pass.
        /// </summary>
        bool IConveyor.UpdateServiceData()
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            if (Resource.DataType == InputDataType.Impedance)
            {
                foreach (EmitterDescription emdesc in Resource.EmitterFactory)
                {
                    int hardwareIndex = emdesc.HardwareIndex;

                    if ((hardwareIndex < 0) ||
                        (emdesc.UID == UID.Cathode))
                    {
                        continue;
                    }

                    int hardwareValue = Resource.DataBuffer.DataOut[hardwareIndex];
                    emdesc.AmplitudeValue = hardwareValue;

                    emdesc.ImpedancePreliminaryValue = emdesc.ImpedanceResultValue = hardwareValue / 1E3f;

                    if (Resource.ImpedanceArray == null)
                    {
                        continue;
                    }

                    foreach (ImpedanceElement element in Resource.ImpedanceArray)
                    {
                        EmitterDescription emDesc = null;

                        if (element.EmitterIndex != -1)
                        {
                            emDesc = Resource.EmitterFactory.GetEmitterDescription(element.EmitterIndex);
                        }

                        if (emDesc == null)
                        {
                            continue;
                        }

                        element.PreliminaryValue = emDesc.ImpedancePreliminaryValue;
                        element.ResultValue = emDesc.ImpedanceResultValue;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Resets the tick sync and stimulator tracking so the next Transform adopts the first
        /// counter it sees and treats the auxiliary device as undetermined.
        /// </summary>
        private void ClearTransformParameters()
        {
            this.AuxState = AuxiliaryConnectionState.Undetermined;
            this.RequiredIndicator = 0;
            this.stimlevel = 0;
            this.upcount = 0;
            this.downcount = 0;
        }

        /// <summary>
        /// Impedance mode copies one impbuf value per emitter index into DataOut, pinning the
        /// struct field with fixed. Otherwise each received tick is first checked for counter
        /// continuity, and the first gap stops the transform with TickMiss. The tick is then
        /// written as a row of InputHardwareChannelCountExternal ints, and any slot at or past
        /// bufferLength is skipped.
        /// </summary>
        unsafe bool IConveyor.Transform()
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            int TicksReceived = Resource.DataBuffer.TicksReceived;

            int InputHardwareChannelCountInternal = Resource.InputHardwareChannelCountInternal;
            int InputHardwareChannelCountExternal = Resource.InputHardwareChannelCountExternal;

            int k = 0;
            int bufferLength = Resource.DataBuffer.DataOut.Length; 

            if (Resource.DataType == InputDataType.Impedance)
            {
                for (int i = 0; i < Resource.EmitterFactory.EmitterCount; i++)
                {
                    EmitterDescription ed = Resource.EmitterFactory.GetEmitterDescription(i);
                    
                    fixed (uint* values = &this.impbuf.ImpedanceValue.FixedElementField)
                    {
                        Resource.DataBuffer.DataOut[i] = (int)values[i];
                    }
                }
                return true;
            }

            for (int i = 0; i < TicksReceived; i++)
            {
                uint indicator = fifo.GetCounter(i); //32 bits

                // tick synchronization check
                if (RequiredIndicator != 0)
                {
                    if (RequiredIndicator != indicator)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                        return false;
                    }
                }
                else
                {
                    RequiredIndicator = indicator;
                }

                RequiredIndicator++;

                for (int j = 0; j < InputHardwareChannelCountInternal; j++) 
                {
                    int value = fifo.GetDataInts(i)[j];

                    // Channel j of tick i goes to i × External + j. With External 10 and Internal
                    // 8, tick 2 fills slots 20 to 27 and leaves 28 as it was.
                    k = i * InputHardwareChannelCountExternal + j;
                    if (k < bufferLength)
                        Resource.DataBuffer.DataOut[k] = value;
                }

                uint status = fifo.GetStatus(i);

                int leadfails = 0;
                // Status bits are active-low: a cleared bit 0 to 3 sets lead-fail bits 1 to 4, and
                // a cleared bit 4 to 7 sets bits 20 to 23.
                if ((status & 0x001) == 0)
                    leadfails |= (1 << 1);
                if ((status & 0x002) == 0)
                    leadfails |= (1 << 2);
                if ((status & 0x004) == 0)
                    leadfails |= (1 << 3);
                if ((status & 0x008) == 0)
                    leadfails |= (1 << 4);

                if ((status & 0x010) == 0)
                    leadfails |= (1 << 20);
                if ((status & 0x020) == 0)
                    leadfails |= (1 << 21);
                if ((status & 0x040) == 0)
                    leadfails |= (1 << 22);
                if ((status & 0x080) == 0)
                    leadfails |= (1 << 23);

                // Stimulator line active when status bit 8 is clear.
                bool stimstate = (status & 0x100) == 0;

                if (this.AuxHardwareClass == HardwareClassID.Polyamp)
                {
                    if (stimstate)
                    {
                        stimlevel = 1;
                        downcount++;
                        upcount = 0;
                    }
                    else
                        if (!stimstate)
                        {
                            // Bit 0 flags the first released tick after an active or unknown
                            // level, but only while the auxiliary device is Connected.
                            if((stimlevel != -1)&&(this.AuxState == AuxiliaryConnectionState.Connected))                                
                                leadfails |= 1;

                            stimlevel = -1;
                            upcount++;
                            downcount = 0;
                        }

                    // After more than StimulatorActivityTickInterval consecutive released ticks,
                    // the device is marked Disconnected. SlaveDeviceError is raised only when this
                    // ends a Connected state.
                    if (this.AuxState != AuxiliaryConnectionState.Disconnected)
                    {
                        if (upcount > this.StimulatorActivityTickInterval)
                        {
                            if(this.AuxState == AuxiliaryConnectionState.Connected)
                                HALError.AssignCoreCode(HALCoreErrorCode.SlaveDeviceError);

                            this.AuxState = AuxiliaryConnectionState.Disconnected;
                        }
                    }

                    // Symmetrically, more than StimulatorActivityTickInterval consecutive active
                    // ticks mark the device Connected.
                    if (this.AuxState != AuxiliaryConnectionState.Connected)
                    {
                        if (downcount > this.StimulatorActivityTickInterval)
                        {
                            this.AuxState = AuxiliaryConnectionState.Connected;
                        }
                    }
                }
                else if (this.AuxHardwareClass == HardwareClassID.PolyampDC)
                {
                    // For PolyampDC every active tick sets bit 0, with no state tracking.
                    if(stimstate)
                    {
                        leadfails |= 1;
                    }
                }

                // The lead-fail word occupies the last slot of the tick's row; with External 10,
                // tick 2 writes slot 29.
                k = ((i + 1) * InputHardwareChannelCountExternal) - 1;
                if (k < bufferLength)
                    Resource.DataBuffer.DataOut[k] = leadfails;
            }

            return true;
        }

        /// <summary>
        /// Only Polyamp depends on the state tracked in Transform. PolyampDC and Unknown always
        /// count as connected, and any other class does not.
        /// </summary>
        public override bool AuxDeviceConnected(HardwareClassID auxHardwareClass)
        {
            if (auxHardwareClass == HardwareClassID.Polyamp)
                return this.AuxState == AuxiliaryConnectionState.Connected;
            else
            if (auxHardwareClass == HardwareClassID.PolyampDC)
                return true;
            else
            if (auxHardwareClass == HardwareClassID.Unknown)
                return true;

            return false;
        }
    } //Protocol_MKS_EEG

    /// <summary>
    /// MKS.FLASH - based device.
    /// </summary>
    /// ------
    internal class Protocol_MKS_FLASH : Protocol_MKS_Base, IConnectable, IDiscriminable, IStimulationController
    {
        #region Internals

        /// <summary>
        /// The native module is loaded at construction; a load failure records NVXLibraryFail
        /// instead of throwing.
        /// </summary>
        public Protocol_MKS_FLASH(DeviceDescription Description)
            : base(Description)
        {
            Description.Resource.Vendor = VendorID.MKS;
            InitializeLibrary();
        }

        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string LibraryFileName);

        /// <summary>
        /// Standard Win32 call that stops thread attach and detach notifications from being sent to
        /// the given module.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DisableThreadLibraryCalls([In] IntPtr hModule);

        /// <summary>
        /// A zero module handle is turned into an exception so that it shares the catch path with
        /// load errors and only sets the error code.
        /// </summary>
        private void InitializeLibrary()
        {
            try
            {
                IntPtr pmod = LoadLibrary("FSS3.DLL"); 

                if (pmod  == IntPtr.Zero)
                    throw new Exception("dll not found");

                DisableThreadLibraryCalls(pmod);
            }
            catch (Exception ) 
            {
                HALError.AssignCoreCode(HALCoreErrorCode.NVXLibraryFail);
            }
        }

        /// <summary>
        /// The device counts as reachable only when FSS.Create returns exactly 1; any exception
        /// reports NVXLibraryFail and false.
        /// </summary>
        private bool AccessDevice()
        {
            int Driver = 0;
            
            try {
                   Driver = FSS.Create();                
                } 
            catch (Exception ) {
                                HALError.AssignCoreCode(HALCoreErrorCode.NVXLibraryFail);
                                return false;
                               } 

            return Driver == 1; 
        }

        #endregion //Internals

        /// <summary>
        /// At most one device is listed, as a Polyamp-class entry with a fixed placeholder serial.
        /// An unreachable device records EnumerateNoDevices and returns false.
        /// </summary>
        bool IConnectable.List(ref List<DeviceDescription> Descriptions)
        {
            Descriptions.Clear();

            if (AccessDevice())
            {
                HardwareClassID deviceClass = HardwareClassID.Polyamp;

                ProtocolMode PrMode = ProtocolMode.EEG;

                DeviceDescription _description = new DeviceDescription(deviceClass, this.Description.ProtocolClass, PrMode);

                _description.Resource.Vendor = VendorID.MKS;

                _description.DriverSerialNumber = "no serial";
                _description.DriverName = "mks fss3";

                Descriptions.Add(_description);
            }
            else
            {
                HALError.AssignCoreCode(HALCoreErrorCode.EnumerateNoDevices);
                return false;
            }

            return true;
        }

        /// <summary>
        /// When detailed, the firmware version number is stored as the serial string. The version
        /// is always set to 4, and the method always returns true.
        /// </summary>
        bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
        {
            if (Detailed)
            {
                int code = FSS.GetCurrentDevNumber();
                int version=FSS.GetFirmWareVer();

                Description.Resource.SerialNumber = version.ToString();
            }

            Description.Resource.Version = 4;

            return true;
        }

        /// <summary>
        /// Input sync is switched on even when the device could not be reached; the caller still
        /// gets the access result.
        /// </summary>
        bool IConnectable.Open() 
        {
            bool answer = AccessDevice();

            FSS.SetInputSyncState(true);

            return answer;                    
        }

        /// <summary>
        /// Turns off input sync, zeroes all four parameters and releases the device, returning true
        /// whatever ShutDown is.
        /// </summary>
        bool IConnectable.Close(bool ShutDown)
        {
            FSS.SetInputSyncState(false);
            FSS.SetParameter(0,0,0,0);
            FSS.Done();

            return true;
        }

        /// <summary>
        /// Off mode or a zero frequency only stops output. Otherwise power maps Low to 25, Medium
        /// to 50 and High to 75, with 100 for any other value. Create is called again before
        /// parameters are set, and the result is always true.
        /// </summary>
        bool IStimulationController.SetStimulation(StimulationSettings Settings)
        {
            if((Settings.Mode == StimMode.Off) ||
               (Settings.Frequency == 0))
            {
                FSS.Stop();
                return true;
            }
            double f = 100.0;    // Power
            if (Settings.Power == StimPower.Low)
                f = 25.0;
            else
                if (Settings.Power == StimPower.Medium)
                f = 50.0;
            else
                if (Settings.Power == StimPower.High)
                f = 75.0;
            FSS.Create();

            int outs = 0; // pattern

            switch (Settings.Pattern)
            {
                default:
                    outs = 0;
                    break;

                case StimPattern.Square:
                    outs = 1;
                    break;

                case StimPattern.Flash:
                    outs = 2;
                    break;

                case StimPattern.XS1:
                    outs = 3;
                    break;
            }

            // Brightness scales with frequency: 18 gives 10.0.
            double BrightPct = Settings.Frequency/1.8;

            FSS.SetParameter(Settings.Frequency, BrightPct, f, outs);

            int mode = 0; // single, 0 = natural

            // Burst selects mode 1 and Small mode 2; every other mode runs as 0.
            if (Settings.Mode == StimMode.Burst)   mode = 1;
            else if (Settings.Mode == StimMode.Small)   mode = 2;  // long burst
                        
            FSS.Start(mode);
            return true;
        }
    } //Protocol_MKS_FLASH

    #endregion //MKS Protocols

} //Ralvidor.Hardware.Protocol
