/*
 * Drives a pulse oximeter over an FTDI link and turns its byte stream into saturation and
 * heart-rate samples. Scan reads whatever the chip holds and cuts it into datagrams at each 0x04
 * 0xC6 pair. Each Datagram fills the shared FTDI_Pulse_DataCache, and the cached error flags and
 * battery level are then turned into HAL codes and power-supply modes. Scan reports how many ticks
 * are ready; Grab records how many to take and runs Transform, which copies the cached values into
 * the output buffer and the emitters. Setup must run first, because it creates the cache and finds
 * the channel indexes that the other steps use.
 */
using System;
using System.Collections.Generic;
using Ralvidor.Essentials;
using FTD2XX_NET;

namespace Ralvidor.Hardware.Protocol
{
    using HAL = HardwareControlLibrary;

    /// <summary>
    /// OXPPG1001-02 & MBP1001-02 specific protocol implementation class (based on FTD2XX.NET library).
    /// </summary> 
    internal class Protocol_Ralvidor_FTDI_Pulse : Protocol_Ralvidor_FTDI_Base, IPowerable, IDiscriminable, IConveyor
    {
        /// <summary>
        /// Received datgram.
        /// </summary>
        private Datagram Received = null;
        
        /// <summary>
        /// Unprocessed data.
        /// </summary>
        private Stack<byte> Data = new Stack<byte>();
        
        /// <summary>
        /// Is datagram end expected.
        /// </summary>
        private bool isDatagramEndExpected = false;

        /// <summary>
        /// Circular buffers.
        /// </summary>
        internal FTDI_Pulse_DataCache DataStorage;

        /// <summary>
        /// Generic SAT emitter external index.
        /// For SAT emitter UID is UID.Hemoglobin
        /// </summary>
        private int SatExternalChannelIndex = 0;

        /// <summary>
        /// Generic CHR emitter external index.
        /// For CHR emitter UID is UID.HeartbeatRate 
        /// </summary>
        private int CHRExternalChannelIndex = 0;
        /// <summary>
        /// Accumulator index.
        /// </summary>
        /// 
        private int AccumulatorIndex = 0;

        /// <summary>
        /// Protocol_Ralvidor_FTDI_Pulse constructor.
        /// </summary>
        internal Protocol_Ralvidor_FTDI_Pulse(DeviceDescription Description) : base(Description)
        {
            // The intervals, buffer length and vendor are set only when the description holds a
            // multichannel resource; any other resource is left untouched.
            if (Description.Resource is Resource_MultiChannel)
            {
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 1000;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 1500;
                (Description.Resource as Resource_MultiChannel).DataBuffer.SetDefaultLength();

                Description.Resource.Vendor = CommonData.VendorID.Ralvidor;
            }
        }

        #region IPowerable
        /// <summary>
        /// Turn power on.
        /// </summary>  
        bool IPowerable.PowerOn()
        {
            // This is the same two-byte command that PowerUp sends; SendCommand adds the checksums
            // and the trailer.
            byte[] buffer = new byte[] { 0xCF, 0x00 };
            if (!SendCommand(buffer))
                return false;

            // Polls for up to about 1000 ms, and any received byte is taken as the device's
            // answer.
            int Started = Environment.TickCount;
            do
            {
                // Reset before each query because the call fills it by reference.
                AvailableForRead = 0;
                if (ftdi.GetRxBytesAvailable(ref AvailableForRead) != FTDI.FT_STATUS.FT_OK)
                {
                    // A failed status query is recorded as GetRxFail and the method reports
                    // failure.
                    HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                    return false;
                }
                // The bytes are only counted here, not read, so they stay in the chip for the next
                // Scan.
                if (AvailableForRead > 0)
                    return true;
            } while (Environment.TickCount - Started <= 1000);
            // If no byte arrives within the window, TimeOut is recorded and power-on fails even
            // though the command was sent.
            HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
            return false;
        }

        /// <summary>
        /// Turn power off.
        /// </summary>  
        bool IPowerable.PowerOff()
        {
            // Nothing is sent to switch the device off; the call always succeeds.
            return true;
        }

        /// <summary>
        /// PowerUp.
        /// </summary>  
        bool IPowerable.PowerUp()
        {
            // Sends the power command without waiting for an answer, unlike PowerOn.
            byte[] buffer = new byte[] { 0xCF, 0x00 };
            return SendCommand(buffer);
        }
        #endregion

        #region IDiscriminable
        /// <summary>
        /// Identify device.
        /// </summary>
        bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
        {
            // Device ID must have been read if device exists
            if (Detailed) { Description.Resource.SetSerialNumber(Description.DriverSerialNumber); }

            // The version is always set to 0x02; the serial number is copied only for a detailed
            // identify.
            Description.Resource.Version = 0x02;

            return true;
        }      
        #endregion

        #region IConveyor
        /// <summary>
        /// Setup.
        /// </summary>
        bool IConveyor.Setup()
        {
            //Resource
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            //Emitter factory
            bool Success = (Resource as Resource_MultiChannel).PopulateEmitterFactory(false, Resource.DataType);

            //Reconcile properties
            Resource.Reconcile(Description, CommonData.UTID.Oxymeter);

            // Extract OUT channel indexes
            SatExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(CommonData.UID.Hemoglobin);
            // Transform treats -1 from these lookups as a channel that is not present and skips
            // it.
            CHRExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(CommonData.UID.HeartbeatRate);

            //Reconfigure buffers
            Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(CommonData.UID.ECG);
            // The per-tick size is taken from the ECG sample size before the buffer is deployed.
            Resource.DataBuffer.Deploy();

            // Power Supply Setup
            Description.SetPowerSupplyMode(PowerSupplyMode.InternalBattery, true);

            //Create the cache of data
            DataStorage = new FTDI_Pulse_DataCache();
            // A fresh cache and a zeroed accumulator mean nothing from an earlier session carries
            // into Scan or Transform.
            AccumulatorIndex = 0;

            // Only the emitter-factory result decides success; the reconcile, buffer and power
            // steps are not checked.
            return Success;
        }

        /// <summary>
        /// Start.
        /// </summary>
        bool IConveyor.Start()
        {
            // Start only enables the timers; data arrive through later Scan calls.
            EnableTimers();
            return true;
        }

        /// <summary>
        /// Stop.
        /// </summary>
        bool IConveyor.Stop()
        {
            DisableTimers();

            //Resource
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            // When no buffer exists, the null check skips Destroy, so Stop can still run.
            if (Resource.DataBuffer != null) { Resource.DataBuffer.Destroy(); }

            return true;
        }

        /// <summary>
        /// Scan.
        /// </summary>
        bool IConveyor.Scan()
        {
            //Resource
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            // Cleared first so that no grab count from the previous cycle survives if Scan returns
            // early.
            Resource.DataBuffer.TicksReceived = 0;

            uint bytesAvailable = 0;

            // How many bytes are in the device Receive Buffer
            if (ftdi.GetRxBytesAvailable(ref bytesAvailable) != FTDI.FT_STATUS.FT_OK)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);

                return false;
            }

            // If more bytes are waiting than DataIn can hold, the scan fails with Overflow before
            // anything is read, and the bytes stay in the chip.
            if (((long)bytesAvailable) > Resource.DataBuffer.DataIn.Length)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Overflow);

                return false;
            }

            if (bytesAvailable > 0)
            {
                // bytesAvailable was already checked against DataIn.Length, an int, so the cast
                // stays in range.
                byte[] bytes = new byte[(int)bytesAvailable];

                // Read bytes from device Receive Buffer
                if (ftdi.Read(bytes, bytesAvailable, ref BytesActuallyProcessed) != FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                    return false;
                }
                // BytesActuallyProcessed may be smaller than the requested count, and only that
                // many bytes are walked.
                if (BytesActuallyProcessed > 0)
                {
                    for (int Index = 0; Index < (long)BytesActuallyProcessed; Index++)
                    {
                        // Every byte, trailer included, is pushed before the end check, so the
                        // stack handed to Datagram has its closing 0xC6 on top.
                        Data.Push(bytes[Index]);

                        // A datagram ends at a 0xC6 that directly follows a 0x04, the same pair
                        // SendCommand places last. The flag is a field, so a pair split across two
                        // reads is still found: a 0x04 at the end of one Scan and a 0xC6 first in
                        // the next closes the datagram.
                        if ((bytes[Index] == 0xc6) && isDatagramEndExpected)
                        {
                            //Received
                            Received = new Datagram(Data);
                            // Extract fills DataStorage, and ProcessErrors and ProcessBatteryLevel
                            // then read the flags and battery level it left there.
                            Received.Extract(DataStorage);

                            //Process errors
                            ProcessErrors();

                            //Process battery level
                            ProcessBatteryLevel();

                            //Renew
                            Data = new Stack<byte>();
                        }
                        // Set after the end check, so when the next byte is tested the flag
                        // describes the byte before it.
                        if (bytes[Index] == 0x04)
                            isDatagramEndExpected = true;
                        else
                            isDatagramEndExpected = false;
                    }
                }

                // Any received byte resets IdleLevel to 0.
                Description.Resource.IdleLevel = 0;
            }

            //Count ticks
            int SAT_TicksTried = DataStorage.GetOxymetryTicks();
            // Tick counts come from the cache, not from this read, so ticks cached by earlier
            // scans still count.
            int CHR_TicksTried = DataStorage.GetHPMTicks();
            int TotalTicks = 0;

            if (SAT_TicksTried > 0 || CHR_TicksTried > 0)
            {
                // The larger of the two counts is used. Example: 3 saturation ticks and 12
                // heart-rate ticks give TotalTicks 12.
                TotalTicks = Math.Max(SAT_TicksTried, CHR_TicksTried);
            }

            //Check minimum ticks
            int TicksReady = 0;
            // With fewer than TicksMin ticks, TicksReady stays 0. Example: with TicksMin 1 and
            // TicksMax 10, 12 ticks give TicksReady 10, while TicksTotalReady keeps 12.
            if (TotalTicks >= Resource.DataBuffer.TicksMin)
            {
                //Set ready
                TicksReady = TotalTicks;

                if (TicksReady > Resource.DataBuffer.TicksMax)
                {
                    TicksReady = Resource.DataBuffer.TicksMax;
                }

                Description.Resource.IdleLevel = 0;
            }

            //Assign
            Resource.DataBuffer.TicksTotalReady = TotalTicks;
            Resource.DataBuffer.TicksReady = TicksReady;

            // Returns true only when at least TicksMin ticks are ready, which is the condition
            // Grab needs.
            return (Resource.DataBuffer.TicksReady > 0);
        }

        /// <summary>
        /// Grab.
        /// </summary>
        bool IConveyor.Grab(int TicksToGrab)
        {
            //Resource
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            //Maximum possible
            if (TicksToGrab == 0) { TicksToGrab = Resource.DataBuffer.TicksReady; }

            //Check minimum ticks
            if (TicksToGrab < Resource.DataBuffer.TicksMin) { return false; }
            
            //Assign
            Resource.DataBuffer.TicksReceived = TicksToGrab;

            ((IConveyor)this).Transform();

            // A zero request takes all ready ticks, and a request below TicksMin returns false
            // without changing the buffer. Transform is called through the interface because it is
            // implemented explicitly.
            return true;
        }

        /// <summary>
        /// Update service data (the data, which is received by plugin, but is textual or installed in NonData resource)
        /// </summary>
        bool IConveyor.UpdateServiceData()
        {
            // Nothing is refreshed here; the call always reports success.
            return true;
        }

        /// <summary>
        /// Sets InfoValue on the emitter at a hardware index; an index with no emitter description
        /// is ignored.
        /// </summary>
        private void UpdateEmitterInfoValue(Resource_MultiChannel Resource, int Index, short Value)
        {
            EmitterDescription EmitterDescription = Resource.EmitterFactory.GetEmitterDescription(Index);
            if (EmitterDescription != null)
            {
                EmitterDescription.InfoValue = Value;
            }
        }

        /// <summary>
        /// Transform.
        /// </summary>
        bool IConveyor.Transform()
        {
            //Resource
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            //Specifics
            int InputHardwareChannelCountExternal = Resource.InputHardwareChannelCountExternal;
            // Set by Grab; it decides how many rows Transform writes.
            int TicksReceived = Resource.DataBuffer.TicksReceived;

            //Service vars          
            int CHRValue = 0;
            int SATValue = 0;

            int CHRTicksTried = 0;

            int SATTicksTried = 0;

            int OperationTick = 0;

            //From stored position...        
            AccumulatorIndex = 0;
            // AccumulatorIndex is zeroed just before the loop, so the loop runs TicksReceived
            // times from 0 and OperationTick follows the same row.
            for (int Index = AccumulatorIndex; Index < AccumulatorIndex + TicksReceived; Index++)
            {
                //Oximeter
                if (DataStorage.SENSOR_OK == null)
                {
                    // Cached values are used only while SENSOR_OK is null, which ProcessErrors
                    // sets after reporting a sensor-OK state; a true or false value writes zeros
                    // instead. The same cached pair is written into every row of this grab.
                    CHRTicksTried = DataStorage.HeartbeatsPerMinute;
                    SATTicksTried = DataStorage.Oxymetry;

                    //Sanity check
                    if (SATTicksTried < 10) { SATTicksTried = 0; }
                    // Readings outside 10..100 for saturation or 1..500 for heart rate become 0.
                    // Example: a saturation of 5 or 120 is written as 0, while 97 passes
                    // unchanged.
                    if (SATTicksTried > 100) { SATTicksTried = 0; }
                    if (CHRTicksTried < 1) { CHRTicksTried = 0; }
                    if (CHRTicksTried > 500) { CHRTicksTried = 0; }
                }
                else
                {
                    CHRTicksTried = 0;
                    SATTicksTried = 0;
                }

                //Append OUT > SAT
                if (SatExternalChannelIndex != -1)
                {
                    SATValue = SATTicksTried;
                    // DataOut is row-major, with row OperationTick, column the channel index and
                    // row width InputHardwareChannelCountExternal. Example: with width 2 and
                    // saturation index 0, tick 3 writes DataOut[6].
                    Resource.DataBuffer.DataOut[OperationTick * InputHardwareChannelCountExternal + SatExternalChannelIndex] = SATTicksTried;
                }

                //Append OUT > CHR
                if (CHRExternalChannelIndex != -1)
                {
                    CHRValue = CHRTicksTried;
                    // Follows the same layout; with heart-rate index 1 and width 2, tick 3 writes
                    // DataOut[7].
                    Resource.DataBuffer.DataOut[OperationTick * InputHardwareChannelCountExternal + CHRExternalChannelIndex] = CHRTicksTried;
                }

                //Advance here
                OperationTick++;
            }

            //Advance accumulator
            AccumulatorIndex += TicksReceived;

            //Assign last received values to emitters
            if (CHRExternalChannelIndex != -1)
            {
                // Only the values from the last row reach the emitters, cast to short.
                UpdateEmitterInfoValue(Resource, CHRExternalChannelIndex, (short)CHRValue);
            }

            if (SatExternalChannelIndex != -1)
            {
                UpdateEmitterInfoValue(Resource, SatExternalChannelIndex, (short)SATValue);
            }

            return true;
        }
        #endregion

        #region Service
        /// <summary>
        /// Send command to device.
        /// </summary>
        /// <param name="Data">data</param>
        /// <returns>send status</returns>
        private bool SendCommand(byte[] Data)
        {
            // The payload is copied to the start of SendBuffer, and the whole frame then takes
            // Data.Length + 6 bytes.
            for (int Index = 0; Index < Data.Length; Index++)
                SendBuffer[Index] = Data[Index];

            // For n payload bytes, index n holds the trailer checksum, n+1 the payload checksum,
            // n+2 the length, n+3 a zero, and n+4 and n+5 the 0x04 0xC6 end pair.
            SendBuffer[Data.Length+2-1] = controlSum(SendBuffer, 0, Data.Length);
            SendBuffer[Data.Length + 3-1] = (byte)Data.Length;
            SendBuffer[Data.Length + 4-1] = 0x00;
            SendBuffer[Data.Length + 5-1] = 0x04;
            SendBuffer[Data.Length + 6-1] = 0xC6;

            // Written last because it covers bytes n+1 to n+5, which must already be in place.
            // Example for {0xCF, 0x00}: the payload checksum is 0x31; the trailer 0x31 0x02 0x00
            // 0x04 0xC6 sums to 0xFD, so index 2 gets 0x03.
            SendBuffer[Data.Length + 1-1] = controlSum(SendBuffer, Data.Length + 1, 5);
            BytesToSend = Data.Length + 6;

            return SendData(true);
        }

        /// <summary>
        /// Control sum calculation.
        /// </summary>
        /// <param name="buf">datagram</param>
        /// <param name="index">checksum index</param>
        /// <param name="count">checksum length</param>
        /// <returns>checksum</returns>
        private byte controlSum(byte[] buf, int index, int count)
        {
            // Sums count bytes starting at index, wrapping at 256.
            byte checksum = 0;
            for (int i = 0; i < count; i++)
                checksum += buf[index + i];
            // Negating the sum makes the covered bytes plus the checksum add up to 0 modulo 256.
            // Example: 0xCF gives 0x31, since 0xCF + 0x31 = 0x100.
            return (byte)-checksum;
        }
        /// <summary>
        /// Process error datagrams.
        /// </summary>
        private void ProcessErrors()
        {
            // Each flag set by a datagram is reported once and then cleared, so a later datagram
            // must set it again for it to be reported again.
            if (DataStorage.PowerLost)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.PowerLost);
                DataStorage.PowerLost = false;
            }
            if (DataStorage.ERROR_MISSING_SENSOR)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.SensorMissing);
                DataStorage.ERROR_MISSING_SENSOR = false;
                // Missing-sensor, missing-patient and sensor-failure errors also set SENSOR_OK to
                // false, which makes Transform write zeros.
                DataStorage.SENSOR_OK = false;
            }
            if (DataStorage.ERROR_MISSING_PATIENT)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.PatientMissing);
                DataStorage.ERROR_MISSING_PATIENT = false;
                DataStorage.SENSOR_OK = false;
            }
            if (DataStorage.ERROR_SENSOR_FAILED)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.SensorError);
                DataStorage.ERROR_SENSOR_FAILED = false;
                DataStorage.SENSOR_OK = false;
            }
            // An OK state is reported once and then moved to null, the state in which Transform
            // uses the cached readings.
            if (DataStorage.SENSOR_OK == true)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.SensorOK);
                DataStorage.SENSOR_OK = null;
            }
        }
        /// <summary>
        /// Process battery level.
        /// </summary>
        private void ProcessBatteryLevel()
        {
            PowerSupplyMode BatteryLevel = PowerSupplyMode.InternalBattery;
            // The level maps as follows: null to InternalBattery, 0xFF to charging, above 75 to
            // highly charged, above 60 to weakly charged, above 50 to depleted, and anything else
            // to low. Example: 70 gives BatteryWeaklyCharged and 40 gives BatteryLow.
            if (DataStorage.BatteryLevel == null)
            {
                BatteryLevel = PowerSupplyMode.InternalBattery;
            }
            else if (DataStorage.BatteryLevel == 0xff)
            {
                BatteryLevel = PowerSupplyMode.BatteryCharging;
            }
            else if (DataStorage.BatteryLevel > 75)
            {
                BatteryLevel = PowerSupplyMode.BatteryHighlyCharged;
            }
            else if (DataStorage.BatteryLevel > 60)
            {
                BatteryLevel = PowerSupplyMode.BatteryWeaklyCharged;
            }
            else if (DataStorage.BatteryLevel > 50)
            {
                BatteryLevel = PowerSupplyMode.BatteryDepleted;
            }
            else
            {
                BatteryLevel = PowerSupplyMode.BatteryLow;
            }

            // A null level is passed as 0 along with the mode chosen above. The result is set with
            // a second argument of false, whereas Setup passes true.
            var CurrentMode = BatteryLevel.GetPowerSupplyMode((int)DataStorage.BatteryLevel.GetValueOrDefault(), true);
            Description.SetPowerSupplyMode(CurrentMode, false);
        }
        #endregion
    }
}
