/*
 * Talks to a pulse oximetry device over FTDI. Scan drains the bytes the driver reports and pushes
 * them onto a stack. Whenever a 0xC6 arrives right after a 0x04, the stack is handed to a Datagram
 * that unpacks readings and status into DataStorage, and the error flags and battery level are
 * then moved onto the core error code and the resource. Scan turns the tick counts held in
 * DataStorage into TicksReady, and Grab calls Transform to write the latest heart rate and oxygen
 * values into DataOut. Setup must run before Scan, since Setup creates DataStorage.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using Ralvidor.CommonData;
using Ralvidor.Hardware;
using FTD2XX_NET;

namespace Ralvidor.Hardware.Protocol
{
    /// <summary>
    /// A set of functions to work with PULS device.
    /// </summary>
    internal class Protocol_FTDI_Pulse :
        Protocol_FTDI_Base,
        IPowerable,
        IDiscriminable,
        IConveyor
    {
        /// <summary>
        /// Holds the datagram being assembled, with bytes pushed in arrival order. It is replaced
        /// with an empty stack after each complete datagram, so bytes from one Scan call carry over
        /// into the next.
        /// </summary>
        private Stack<Byte> Data = new Stack<byte>();
        private Datagram Received = null;
        internal FTDI_Pulse_DataCache DataStorage;
        /// <summary>
        /// True only when the byte just processed was 0x04, so that a following 0xC6 closes the
        /// datagram. It persists across Scan calls, so a terminator split between two reads is
        /// still found.
        /// </summary>
        private Boolean isDatagramEndExpected = false;

        internal Protocol_FTDI_Pulse(
            DeviceDescription Description)
            :
            base(Description)
        {
            // The buffer limit and intervals are applied only to a multichannel resource, and any
            // other resource is left unchanged.
            if (Description.Resource is Resource_MultiChannel)
            {
                Description.Resource.Vendor = VendorID.None;

                (Description.Resource as Resource_MultiChannel).DataBuffer.BytesMax = 127000;
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 1000;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 1500;
            }
        }

        bool Ralvidor.CommonData.IPowerable.PowerOn()
        {
            FTDI.FT_STATUS ftStatus;
            // Sends the 0xCF command framed by SendCommand, then polls the receive queue for about
            // one second. Any byte arriving counts as readiness, and that byte stays queued for
            // Scan.
            Byte[] CommandPOST = new Byte[] { 0xCF, 0 };
            if (!this.SendCommand(CommandPOST)) return false;
            Int32 StartMoment = Environment.TickCount;
            do
            {
                AvailableForRead = 0;
                ftStatus = this.ftdi.GetRxBytesAvailable(ref AvailableForRead);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                    // If the driver query fails, the code records GetRxFail but still reports
                    // success.
                    return true;
                }
                if (AvailableForRead != 0) return true; // ГОТОВО

                // Ожидание вышло за допустимое время
                if (Environment.TickCount - StartMoment > 1000)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.ReadTimeOut);
                    return false;
                }
            }
            while (true);
        }

        bool Ralvidor.CommonData.IPowerable.PowerOff()
        {
            return true;
        }

        bool Ralvidor.CommonData.IPowerable.PowerUp()
        {
            // Sends the same 0xCF command as PowerOn but does not wait for any reply.
            Byte[] CommandPOST = new Byte[] { 0xCF, 0 };
            return this.SendCommand(CommandPOST);
        }

        bool Ralvidor.CommonData.IDiscriminable.Identify(
            DeviceDescription Description)
        {
            // No exchange takes place with the device: the version is fixed at 2 and
            // identification always succeeds.
            Description.Resource.Version = 2;
            return true;
        }

        bool Ralvidor.CommonData.IConveyor.Setup()
        {

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            Boolean bStatus = true;
            // Channels are built without gaps, and the bytes per sample are taken from the
            // BrainMaster03 layout.
            bStatus = Resource.ConstructEmmitterList(Resource.EmitterList, false, false);

            Resource.Reconcile(Description, ref Resource.CarrierSamplingFrequency);

            Int32 nch = Resource.InputHardwareChannelCountInternal;
            Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(UID.BrainMaster03);

            Resource.PowerMode = Ralvidor.CommonData.PowerSupplyMode.Unknown;

            // A fresh cache discards readings from an earlier session, and both Scan and Transform
            // read from it.
            DataStorage = new FTDI_Pulse_DataCache();
            return bStatus;
        }

        bool Ralvidor.CommonData.IConveyor.Start()
        {
            // Streaming needs no device command here, so only the polling timers are switched on
            // and off.
            EnableTimers();
            return true;
        }

        bool Ralvidor.CommonData.IConveyor.Stop()
        {
            DisableTimers();
            return true;
        }

        bool Ralvidor.CommonData.IConveyor.Scan()
        {
            Resource_MultiChannel data = Description.Resource as Resource_MultiChannel;
            data.DataBuffer.TicksReceived = 0;

            UInt32 bytesInQue = 0;
            FTD2XX_NET.FTDI.FT_STATUS ftStatus;
            ftStatus = this.ftdi.GetRxBytesAvailable(ref bytesInQue);
            if (ftStatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                return true;
            }
            // When more bytes are queued than BytesMax, the method returns true with the Overflow
            // code set. Nothing is read, and TicksReady keeps its value from the previous call.
            if (bytesInQue > data.DataBuffer.BytesMax)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Overflow);
                return true;
            }

            if (bytesInQue != 0)
            {
                Byte[] DataReceivedBytes = new Byte[bytesInQue];
                // Asks for exactly the count reported above, and the shared field
                // BytesActuallyProcessed then holds how many bytes arrived.
                ftStatus = this.ftdi.Read(DataReceivedBytes, bytesInQue, ref BytesActuallyProcessed);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                    return true;
                }

                if (BytesActuallyProcessed != 0)
                {
                    for (int i = 0; i < BytesActuallyProcessed; i++)
                    {
                        Data.Push(DataReceivedBytes[i]);
                        // The check runs after the push, so the 0xC6 terminator is inside the
                        // stack passed to Datagram. A 0xC6 that does not follow a 0x04 is kept as
                        // ordinary data.
                        if (DataReceivedBytes[i] == 0xC6 && isDatagramEndExpected)
                        {
                            Received = new Datagram(Data);
                            Received.Extract(this.DataStorage);
                            this.ProcessErrors();
                            this.ProcessBatteryLevel();
                            Data = new Stack<Byte>();
                        }
                        // Any byte other than 0x04, including a 0xC6 just handled, clears the
                        // expectation, so the 0x04 and 0xC6 must be adjacent.
                        if (DataReceivedBytes[i] == 0x04)
                        {
                            isDatagramEndExpected = true;
                        }
                        else
                        {
                            isDatagramEndExpected = false;
                        }
                    }
                }
                // Receiving any bytes resets the idle level, even when no complete datagram
                // arrived.
                this.Description.Resource.IdleLevel = 0;
            }

            Int32 oxTicks = DataStorage.GetOxymetryTicks();
            Int32 hpmTicks = DataStorage.GetHPMTicks();
            Int32 tickReady = 0;

            // The larger of the two tick counts is used. With 5 oxymetry ticks, 12 heart-rate
            // ticks, TicksMin 10 and TicksMax 50, 12 ticks are ready. With both counts at 0, no
            // ticks are ready.
            if (oxTicks > 0 || hpmTicks > 0)
                tickReady = Math.Max(oxTicks, hpmTicks);
            Int32 iTicksToRead = 0;
            if (tickReady >= data.DataBuffer.TicksMin)
            {
                iTicksToRead = tickReady;
                if (iTicksToRead > data.DataBuffer.TicksMax)
                    iTicksToRead = data.DataBuffer.TicksMax;

                this.Description.Resource.IdleLevel = 0;
            }
            data.DataBuffer.TicksReady = iTicksToRead;
            return data.DataBuffer.TicksReady > 0;
        }

        bool Ralvidor.CommonData.IConveyor.Grab()
        {
            Resource_MultiChannel data = Description.Resource as Resource_MultiChannel;

            // Nothing is produced when Scan found fewer than TicksMin ticks.
            if (data.DataBuffer.TicksReady < data.DataBuffer.TicksMin) return false;

            // Преобразование - все выполняется в функции Transform
            ((IConveyor)this).Transform();
            // All ready ticks count as received, because Transform fills every one of them from
            // the cached values.
            data.DataBuffer.TicksReceived = data.DataBuffer.TicksReady;

            return true;
        }

        /// <summary>
        /// Обработчик для отброса тиков до появления опорного тика.
        /// </summary>
        void Ralvidor.CommonData.IConveyor.Clear()
        {
            // Zeroes the whole output buffer rather than only the ready ticks, and still reports
            // TicksReady ticks as received.
            Resource_MultiChannel data = Description.Resource as Resource_MultiChannel;
            for (Int32 i = 0; i < data.DataBuffer.DataOut.Length; i++)
                data.DataBuffer.DataOut[i] = 0;

            data.DataBuffer.TicksReceived = data.DataBuffer.TicksReady;
        }

        /// <summary>
        /// Moves each one-shot flag from DataStorage onto the core error code and then clears it.
        /// Any sensor or patient error also forces SENSOR_OK to false. A SENSOR_OK of true is
        /// reported once and set to null, so SensorOK is raised again only after it is set to true
        /// again.
        /// </summary>
        private void ProcessErrors(){
            if (DataStorage.PowerLost)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.PowerLost);
                DataStorage.PowerLost = false;
            }

            if (DataStorage.ERROR_MISSING_SENSOR)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.SensorMissing);
                DataStorage.ERROR_MISSING_SENSOR = false;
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

            if (DataStorage.SENSOR_OK == true)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.SensorOK);
                DataStorage.SENSOR_OK = null;
            }
        }

        private void ProcessBatteryLevel()
        {           
            // Maps the battery byte to a power mode: null means unknown and 0xFF means an external
            // supply. Otherwise 80 gives full charge, 70 gives half, 55 gives a quarter, and 50 or
            // less gives empty.
            if (DataStorage.BatteryLevel == null) Description.Resource.PowerMode = PowerSupplyMode.Unknown;
            else if (DataStorage.BatteryLevel == 0xFF) Description.Resource.PowerMode = PowerSupplyMode.CarrierOnExternalSource;
            else if (DataStorage.BatteryLevel > 75) Description.Resource.PowerMode = PowerSupplyMode.Charge100Percent;
            else if (DataStorage.BatteryLevel > 60) Description.Resource.PowerMode = PowerSupplyMode.Charge50Percent;
            else if (DataStorage.BatteryLevel > 50) Description.Resource.PowerMode = PowerSupplyMode.Charge25Percent;
            else Description.Resource.PowerMode = PowerSupplyMode.Charge0Percent;
        }

        bool Ralvidor.CommonData.IConveyor.Transform()
        {
            Resource_MultiChannel data = Description.Resource as Resource_MultiChannel;
            int HCN = data.InputHardwareChannelCountInternal;
            int ECN = data.InputHardwareChannelCountExternal;
            int outputCounter = 0;

            // Writes TicksReady ticks of ECN values each, repeating the latest heart rate and
            // oxygen reading in every tick; with ECN 3 and 4 ticks, 12 slots are filled. Slot 0
            // holds the heart rate, slot 1 the oxygen value and slot 2 zero, and any further slots
            // in a tick are left as they were.
            while (outputCounter < data.DataBuffer.TicksReady * ECN)
            {
                int heartbeatPerMinute = DataStorage.HeartbeatsPerMinute;
                // Heart rates outside 20..250 beats per minute are written as 0.
                if (heartbeatPerMinute < 20 || heartbeatPerMinute > 250) heartbeatPerMinute = 0;
                data.DataBuffer.DataOut[outputCounter] = heartbeatPerMinute;

                int oxymetry = DataStorage.Oxymetry;
                // Oxygen readings outside 20..100 are written as 0.
                if (oxymetry < 20 || oxymetry > 100) oxymetry = 0;
                data.DataBuffer.DataOut[outputCounter + 1] = oxymetry;
                data.DataBuffer.DataOut[outputCounter + 2] = 0;

                outputCounter += ECN;
            }

            return true;
        }

        private bool SendCommand(Byte[] Data)
        {
            // Builds a frame from the payload, a header checksum, the payload checksum, the
            // payload length, a zero byte and the 0x04 0xC6 terminator. For the payload {0xCF, 0}
            // the buffer becomes CF 00 03 31 02 00 04 C6.
            Int32 iTransmitSize = Data.Length + 6;
            Int32 i = 0;

            for (i = 0; i < Data.Length; i++) this.SendBuffer[i] = Data[i];
            i = Data.Length - 1;

            this.SendBuffer[i + 2] = this.controlSum(this.SendBuffer, 0, Data.Length);
            this.SendBuffer[i + 3] = (Byte)Data.Length;
            this.SendBuffer[i + 4] = 0;
            this.SendBuffer[i + 5] = 0x04;
            this.SendBuffer[i + 6] = 0xC6;

            // The header checksum is computed last because it covers the payload checksum written
            // above.
            this.SendBuffer[i + 1] = this.controlSum(this.SendBuffer, Data.Length + 1, 5);
            return SendData(true, false);
        }

        private Byte controlSum(Byte[] buf, int index, int count)
        {
            // Returns the negation of the byte sum, so the covered bytes plus the result add up to
            // 0 modulo 256; for example, 0xCF and 0x00 give 0x31.
            Byte sum = 0;

            for (Int32 i = 0; i < count; i++)
                sum += buf[index + i];

            return (Byte)(-sum);
        }
    }
}
