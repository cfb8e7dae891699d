/*
 * Drives a multichannel acquisition device over an FTDI link using the base class's shared
 * SendBuffer, CheckBuffer and SendData exchange. Each command fills SendBuffer, sets BytesToSend
 * and, where a reply is expected, BytesToReceive and CheckBuffer, then calls SendData. Setup
 * builds the emitter list and sends the mode, channel and frequency configuration, and Start
 * begins streaming and enables timers. After that, Scan counts whole ticks waiting in the receive
 * queue, Grab reads them into DataBuffer.DataIn, and Transform unpacks them into
 * DataBuffer.DataOut according to ProtocolMode. When Transform reports TickMiss, Grab discards the
 * batch and reads one extra byte to shift the stream alignment.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Ralvidor.Hardware.Protocol
{
    class Protocol_FTDI_EEG : Protocol_FTDI_Base, IPowerable, IDiscriminable, IConveyor, IStimulator, ILedFlasher, ITransmitter
    {
        /// <summary>
        /// Byte codes laid out with one row per sampling frequency and one column per channel
        /// count, as the trailing comments label them.
        /// </summary>
        static byte[,] FREQ_CODE_USB_1 =
            {
                                   {   58, 68,  76,  84 },  //125Hz      
                                   { 0x85, 0x8A, 0x90, 0x95 },  //200Hz   
                                   { 0x9E, 0xA3, 0xA6, 0xAB },  //250Hz                                    
                                   { 0xCF, 0xD2, 0xD4, 0xD6 }   //500Hz      
                                    /*ChannelCount{  10  15   20   25 }*/
            };

        /// <summary>
        /// 16-bit codes indexed as [frequency row, channel-count column]. GetFrequencyCode picks
        /// one and Setup sends it low byte first, for example 250 Hz with 22 channels gives row 2,
        /// column 2, which is 726.
        /// </summary>
        static UInt16[,] FREQ_CODE_USB_EXT =
            {
                                //ChannelCount 20   21    22   23   24
                                { 1598, 1522, 1453, 1390, 1330},  //125Hz
                                {  999,  951,  908,  868,  829},  //200Hz
                                {  799,  761,  726,  694,  666},  //250Hz
                                {  399,  380,  362,  347,  333}   //500Hz
            };

        /// <summary>
        /// Receive waits for exactly this many bytes and copies exactly this many into the caller's
        /// new array.
        /// </summary>
        const int FLASH_BUFFER_SIZE = 512;

        /// <summary>
        /// Emitters with this UID are skipped when Setup writes hardware channel codes.
        /// </summary>
        const int UID_CODE_EXCLUDED = 250;
        /// <summary>
        /// SetLedState skips this UID in the per-channel loop and looks it up separately to send
        /// the four flash bits.
        /// </summary>
        const int UID_CODE_FLASH = 251;
        /// <summary>
        /// Passed as the UID to Interface_GetBytesPerSample in Setup, and compared with the flash
        /// entry's UID in SetLedState to decide whether the flash bits are sent.
        /// </summary>
        const int UID_CODE_GUIDE = 990;

        /// <summary>
        /// True only while SetLedState is filling and sending SendBuffer. PowerUp checks it and
        /// returns without writing the same SendBuffer and BytesToSend during that span.
        /// </summary>
        private bool SendingLedState = false;
        /// <summary>
        /// Kept across samples, ticks and Grab calls so that a run of consecutive samples with bit
        /// 31 set marks only its first tick with status bit 0x1. Any sample with bit 31 clear
        /// rearms it.
        /// </summary>
        private bool StimEventEncountered = false;

        public Protocol_FTDI_EEG(DeviceDescription Description) :
            base(Description)
        {
            // Only a multichannel resource is configured. BytesMax, 127000 here, is the limit that
            // Scan compares with the queued byte count before it reports Overflow.
            if (Description.Resource is Resource_MultiChannel)
            {
                Description.Resource.Vendor = CommonData.VendorID.Default;
                (Description.Resource as Resource_MultiChannel).DataBuffer.BytesMax = 127 * 1000;
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 500;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 500;
            }
        }

        #region Interface_POWERABLE

        bool IPowerable.PowerOn()
        {
            // In Modified mode the FTDI bit mode is switched twice, with pauses, before the power
            // command is sent. PowerOff restores the first of these two settings.
            if (Description.ProtocolMode == ProtocolMode.Modified)
            {
                ftdi.SetBitMode(0x80, 0x20);
                Thread.Sleep(10);
                ftdi.SetBitMode(0x88, 0x20);
                Thread.Sleep(50);
            }
            // The power-on command is 04 FF, and the exchange expects a 3-byte reply whose content
            // is placed in CheckBuffer.
            BytesToSend = 2;
            SendBuffer[0] = 0x04;
            SendBuffer[1] = 0xFF;

            BytesToReceive = 3;
            CheckBuffer[0] = 0x04;
            CheckBuffer[1] = 0xFF;
            CheckBuffer[2] = 0x5C;

            bool b = SendData(true, true);

            // The pause after the command is 250 ms in Extended mode and 60 ms otherwise. The
            // method returns only the SendData result.
            if (Description.ProtocolMode == ProtocolMode.Extended) Thread.Sleep(250);
            else Thread.Sleep(60);

            return b;
        }

        bool IPowerable.PowerOff()
        {
            // The power-off command is 04 00. The SendData result is ignored and the method
            // reports true whatever happens.
            BytesToSend = 2;
            SendBuffer[0] = 0x04;
            SendBuffer[1] = 0x00;

            BytesToReceive = 2;
            CheckBuffer[0] = 0x04;
            CheckBuffer[1] = 0x00;

            SendData(true, false);
            Thread.Sleep(20);

            if (Description.ProtocolMode == ProtocolMode.Modified)
                ftdi.SetBitMode(0x80, 0x20);

            return true;
        }

        bool IPowerable.PowerUp()
        {
            // Returns early without sending while SetLedState owns SendBuffer.
            if (SendingLedState) return true;

            // The single-byte 0x20 command is sent only in Standard and Modified modes. Extended
            // mode sends nothing, and every path returns true.
            if (Description.ProtocolMode != ProtocolMode.Extended)
            {
                BytesToSend = 1;
                SendBuffer[0] = 0x20;
                SendData(false, false);
            }

            return true;
        }

        #endregion

        bool IDiscriminable.Identify(DeviceDescription Description)
        {
            string serial;
            // The FTDI serial number is stored on the resource before the exchange, so it is set
            // even when the identify command fails.
            ftdi.GetSerialNumber(out serial);
            Description.Resource.SerialNumber = serial;

            // The identify command is the single byte 0x03. After a successful exchange, the
            // second received byte is stored as the resource Version.
            BytesToSend = 1;
            SendBuffer[0] = 0x03;

            BytesToReceive = 2;
            CheckBuffer[0] = 0x03;
            CheckBuffer[1] = 0xFF;

            bool result = false;

            if (SendData(true, true))
            {
                int UnitType = ReceiveBuffer[1];
                Description.Resource.Version = UnitType;
                result = true;
            }

            return result;
        }

        #region Interface_CONVEYOR
        ushort GetFrequencyCode(int ChannelCount, int Frequency)
        {
            // Frequencies of 125, 200 and 250 select rows 0 to 2. Any other frequency falls
            // through to row 3, the 500 Hz row.
            int LocalFrequencyIndex = 3;

            switch (Frequency)
            {
                case 125: LocalFrequencyIndex = 0; break;
                case 200: LocalFrequencyIndex = 1; break;
                case 250: LocalFrequencyIndex = 2; break;
            }

            // Any channel count outside 20 to 28 returns this fixed entry, 399, regardless of
            // frequency. For example, 125 Hz with 10 channels yields 399.
            ushort GivenFrequencyCode = FREQ_CODE_USB_EXT[3, 0]; // default 500
            switch (ChannelCount)
            {
                case 20: GivenFrequencyCode = FREQ_CODE_USB_EXT[LocalFrequencyIndex, 0]; break;
                case 21: GivenFrequencyCode = FREQ_CODE_USB_EXT[LocalFrequencyIndex, 1]; break;
                case 22: GivenFrequencyCode = FREQ_CODE_USB_EXT[LocalFrequencyIndex, 2]; break;
                case 23: GivenFrequencyCode = FREQ_CODE_USB_EXT[LocalFrequencyIndex, 3]; break;
                case 24: GivenFrequencyCode = FREQ_CODE_USB_EXT[LocalFrequencyIndex, 4]; break;
                // Counts from 25 to 28 reuse column 0, so 125 Hz with 26 channels yields 1598, the
                // same as with 20 channels.
                case 25:
                case 26:
                case 27:
                case 28: GivenFrequencyCode = FREQ_CODE_USB_EXT[LocalFrequencyIndex, 0]; break;
            }
            return GivenFrequencyCode;
        }

        bool IConveyor.Setup()
        {
            Resource_MultiChannel ResourceMultiChannel = Description.Resource as Resource_MultiChannel;
            bool result = true;

            // Extended mode builds the emitter list dynamically, and the other modes do not.
            bool DynamicList = (Description.ProtocolMode == ProtocolMode.Extended);
            result = ResourceMultiChannel.ConstructEmmitterList(ResourceMultiChannel.EmitterList, DynamicList, false);

            // Reconcile receives the carrier frequency by ref and may adjust it. It must run
            // before the frequency is mapped to a selector or table code further down.
            ResourceMultiChannel.Reconcile(Description, ref ResourceMultiChannel.CarrierSamplingFrequency);

            // The internal hardware channel count sets the number of channel-code bytes, the value
            // sent in SendBuffer[3], and the column passed to GetFrequencyCode.
            int InputHardwareChannelCountInternalLocal = ResourceMultiChannel.InputHardwareChannelCountInternal;
            // BytesPerTick here is bytes per sample, and Scan and Grab multiply it by the internal
            // channel count. Extended impedance mode forces 2 to match the 2-byte decoding in
            // Transform.
            ResourceMultiChannel.DataBuffer.BytesPerTick = ResourceMultiChannel.Interface_GetBytesPerSample((CommonData.UID)UID_CODE_GUIDE);
            if (Description.ProtocolMode == ProtocolMode.Extended && ResourceMultiChannel.Mode == InputMode.Impedance)
                ResourceMultiChannel.DataBuffer.BytesPerTick = 2;

            // Arms the skip counter. Grab subtracts each received batch from it and passes nothing
            // to Transform until it is no longer positive.
            ResourceMultiChannel.DataBuffer.TicksWaitingToSkip = ResourceMultiChannel.DataBuffer.TicksSkip;

            // Byte 0 is command 1. Byte 1 carries mode flags: 0x00 for data, 0x80 for data with
            // the test signal, and 0x40 for impedance.
            SendBuffer[0] = 1;

            switch (ResourceMultiChannel.Mode)
            {
                case InputMode.Data: SendBuffer[1] = 0; if (ResourceMultiChannel.TestSignal) SendBuffer[1] = 0x80; break;
                case InputMode.Impedance: SendBuffer[1] = (byte)0x40; break;
            }

            BytesToSend = 2;

            // Bit 0x8 has opposite polarity in the two families. Extended mode sets it when AA is
            // off, and Standard and Modified modes set it when AA is on.
            bool AA_ON = (Description.AAState != CommonData.AAChannelsState.Off);
            if (Description.ProtocolMode == ProtocolMode.Extended)
            {
                if (!AA_ON) SendBuffer[1] |= 0x8;
            }
            else
            {
                if (AA_ON) SendBuffer[1] |= 0x8;
            }

            ResourceMultiChannel.PowerMode = 0;
            // Extended mode sends only the two-byte header and records the InternalExtended power
            // mode.
            if (Description.ProtocolMode == ProtocolMode.Extended)
            {
                BytesToSend = 2;
                ResourceMultiChannel.PowerMode = CommonData.PowerSupplyMode.InternalExtended;
            }

            // Standard and Modified commands are laid out as follows: the command byte, the flags,
            // a frequency selector (Modified) or 0, the internal channel count, one hardware code
            // per internal channel, and then two trailing bytes.
            if (Description.ProtocolMode == ProtocolMode.Standard || Description.ProtocolMode == ProtocolMode.Modified)
            {
                SendBuffer[2] = 0;
                SendBuffer[3] = 0;
                BytesToSend = 4;

                int FlashChannelCode = 0;

                // A is the write index, starting after the 4 header bytes, and B counts the
                // channel-code bytes written so far.
                int A = 4;
                int B = 0;

                for (int i = 0; i < ResourceMultiChannel.EmitterList.Count; ++i)
                {
                    CommonData.EmitterDescription Emitter = ResourceMultiChannel.EmitterList.GetEmitterDescription(i);
                    CommonData.UID? UID = Emitter.UID;

                    // Emitters are skipped if they carry the excluded UID or a null UID (which
                    // also shows a message box), or if they have a negative hardware index.
                    switch (UID)
                    {
                        case (CommonData.UID)UID_CODE_EXCLUDED: continue;
                        case null: MessageBox.Show("INVALID NULL UID IN CHANNEL LIST"); continue;
                    }
                    if (Emitter.HardwareIndex < 0)
                        continue;

                    int UIDHardwareCode = ResourceMultiChannel.GetUIDHardwareCode(UID, ResourceMultiChannel.Mode);
                    // Remembers the most recent hardware code, which becomes the filler byte when
                    // the list is padded up to the internal channel count.
                    FlashChannelCode = UIDHardwareCode;
                    // A code must fit in one byte. Codes outside 0 to 255 are reported and left
                    // out, so B stays lower.
                    if (UIDHardwareCode < 0 || UIDHardwareCode >= 256)
                    {
                        MessageBox.Show("INVALID CHANNEL CODE " + UIDHardwareCode.ToString());
                        continue;
                    }

                    SendBuffer[A++] = (byte)UIDHardwareCode;
                    B++;
                }

                // 2011.10.27 Краевой эффект вылез при записи большого количества каналов в формате 50,50,50,75,75, ... Все заполняем как надо.
                // Например, при 26 отводах и 34 ячейках массива из по 12 тиков заполняется без этого цикла лишь 360 из 408 ячеек.
                for (int i = B; i < InputHardwareChannelCountInternalLocal; ++i)
                {
                    // Repeats the last code until the internal count is reached. For example, 20
                    // written codes with 24 internal channels add four copies, which leaves A at
                    // 28.
                    SendBuffer[A++] = (byte)FlashChannelCode;
                    B++;
                }

                SendBuffer[3] = (byte)InputHardwareChannelCountInternalLocal;
                // The header was 4 bytes, so BytesToSend now covers the header plus one byte per
                // internal channel.
                BytesToSend += InputHardwareChannelCountInternalLocal;

                // A mismatch between the external channel count and the emitter list size is only
                // shown in a message box, and setup still continues.
                if (ResourceMultiChannel.InputHardwareChannelCountExternal != ResourceMultiChannel.EmitterList.Count) 
                    MessageBox.Show(string.Format("FATAL ERROR: CHANNEL COUNT MISMATCH, IHCCE: {0}, RCC {1}",
                        ResourceMultiChannel.InputHardwareChannelCountExternal, B));

                if (Description.ProtocolMode == ProtocolMode.Modified)
                {
                    byte sfrequency;

                    // The carrier frequency maps to a fixed selector byte, for example 1000 Hz
                    // gives 17. Frequencies not listed send 0.
                    switch (ResourceMultiChannel.CarrierSamplingFrequency)
                    {
                        case 125:  sfrequency = 1; break;
                        case 200:  sfrequency = 2; break;
                        case 250:  sfrequency = 3; break;
                        case 1000: sfrequency = 17; break;
                        case 2000: sfrequency = 18; break;
                        case 3000: sfrequency = 19; break;
                        case 4000: sfrequency = 20; break;
                        case 5000: sfrequency = 21; break;
                        case 10000: sfrequency = 32; break;
                        default: sfrequency = 0; break;
                    }
                    SendBuffer[2] = sfrequency;
                    // Modified mode ends the command with the fixed pair AA 00.
                    SendBuffer[A++] = 0xAA;
                    SendBuffer[A++] = 0x00;
                    BytesToSend += 2;
                }
                else
                {
                    SendBuffer[2] = 0;
                    // Standard mode takes the table code, low byte first. For example, 250 Hz with
                    // 22 internal channels gives 726 (0x02D6), which is sent as D6 then 02.
                    ushort freqCode = GetFrequencyCode(InputHardwareChannelCountInternalLocal, ResourceMultiChannel.CarrierSamplingFrequency);
                    SendBuffer[A++] = (byte)(freqCode & 0xFF);
                    SendBuffer[A++] = (byte)((freqCode & 0xFF00) >> 8);
                    BytesToSend += 2;
                }

                // A supply type of 1024 from the resource marks the power mode Disabled.
                int SupplyType = ResourceMultiChannel.GetPowerSupplyMode();
                if (SupplyType == 1024)
                {
                    ResourceMultiChannel.PowerMode = CommonData.PowerSupplyMode.Disabled;
                }
            }

            // The device is expected to echo the whole command. For example, a Standard command
            // with 20 internal channels is 4+20+2=26 bytes, and 26 matching bytes are expected
            // back.
            BytesToReceive = (uint)BytesToSend;

            for (int i = 0; i < BytesToSend; ++i) CheckBuffer[i] = SendBuffer[i];
            result = SendData(true, true);

            // Pauses 50 ms after the exchange before returning the SendData result.
            Thread.Sleep(50);
            return result;
        }

        bool IConveyor.Start()
        {
            BytesToSend = 1;
            // The start command is the single byte 0x02. Timers are enabled after a 20 ms pause
            // even when the send fails, and the send result is returned.
            SendBuffer[0] = 0x02;

            bool result = SendData(true, false);
            Thread.Sleep(20);
            EnableTimers();
            return result;
        }

        bool IConveyor.Stop()
        {
            // Timers are disabled before the stop byte 0x00 is sent. The method always returns
            // true.
            DisableTimers();

            BytesToSend = 1;
            SendBuffer[0] = 0x00;
            SendData(false, false);
            Thread.Sleep(10);

            return true;
        }

        bool ITransmitter.Send(byte[] buffer, int Count)
        {
            return true;
        }

        bool ITransmitter.Receive(ref byte[] buffer, int Count)
        {
            // Sends the single byte 0x08, then polls the receive queue continuously until
            // FLASH_BUFFER_SIZE bytes are available, giving up after 2000 ms.
            BytesToSend = 1;
            BytesToReceive = FLASH_BUFFER_SIZE;
            SendBuffer[0] = 0x08;
            SendData(true, false);

            bool result = false;
            int NowTickCount = System.Environment.TickCount;

            while (true)
            {
                FTD2XX_NET.FTDI.FT_STATUS ftstatus = ftdi.GetRxBytesAvailable(ref AvailableForRead);

                if (ftstatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                    return false;
                }

                if (AvailableForRead >= BytesToReceive)
                {
                    ftstatus = ftdi.Read(ReceiveBuffer, BytesToReceive, ref BytesActuallyProcessed);

                    if (ftstatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                        return false;
                    }
                    result = true;
                    break;
                }

                if (System.Environment.TickCount - NowTickCount > 2000)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.ReadTimeOut);
                    return false;
                }
            }

            // On success the caller's reference is replaced by a new array holding the first
            // FLASH_BUFFER_SIZE bytes of ReceiveBuffer.
            buffer = new byte[FLASH_BUFFER_SIZE];
            Buffer.BlockCopy(ReceiveBuffer, 0, buffer, 0, FLASH_BUFFER_SIZE);
            return result;
        }


        void IStimulator.SetStimulationMode(byte Mode, byte Freq, byte Power, byte Mask)
        {
            // A 4-byte command: 0x05, power, frequency, and the mode OR'd with the mask. No reply
            // is checked.
            BytesToSend = 4;
            SendBuffer[0] = 0x05;
            SendBuffer[1] = Power;
            SendBuffer[2] = Freq;
            SendBuffer[3] = (byte)(Mode | Mask);
            SendData(false, false);
        }

        void ILedFlasher.SetLedState()
        {
            // Only Modified mode supports LED commands. In other modes the method returns without
            // setting the busy flag.
            if (Description.ProtocolMode != ProtocolMode.Modified) return;
            SendingLedState = true;

            Resource_MultiChannel ResourceMultiChannel = Description.Resource as Resource_MultiChannel;

            int CommandWriteCount = 0;

            foreach (CommonData.EmitterDescription Emitter in ResourceMultiChannel.EmitterList)
            {
                // Each remaining emitter adds two bytes, 0x40 OR its impedance hardware code, then
                // 0x80 OR its Led value. Emitters are skipped if they are the flash UID, absent
                // from the montage, of Reference type, or have no code (-1).
                if ((int)Emitter.UID == UID_CODE_FLASH) continue;
                if (!Emitter.IsPresent_InMontage) continue;
                if (CommonData.UIDDefaultsEx.GetType(Emitter.UID) == CommonData.UTID.Reference) continue;

                int HardwareCode = ResourceMultiChannel.GetUIDHardwareCode(Emitter.UID, InputMode.Impedance); if (HardwareCode == -1) continue;
                SendBuffer[CommandWriteCount++] = (byte)(0x40 | HardwareCode);
                SendBuffer[CommandWriteCount++] = (byte)(0x80 | Emitter.Led);
            }

            CommonData.EmitterDescription Flash = ResourceMultiChannel.EmitterList.GetEmitterDescription((CommonData.UID)UID_CODE_FLASH);
            // Unless the entry for the flash UID carries UID 990, addresses 0x7C to 0x7F each get
            // 0x80 OR one bit of Flash.Led. For example, Led 5 sends 7C 81, 7D 80, 7E 81, 7F 80.
            if ((int)Flash.UID != UID_CODE_GUIDE)
            {
                SendBuffer[CommandWriteCount++] = 0x7C;
                SendBuffer[CommandWriteCount++] = (byte)(0x80 | ((Flash.Led & 1) > 0 ? 1 : 0));
                SendBuffer[CommandWriteCount++] = 0x7D;
                SendBuffer[CommandWriteCount++] = (byte)(0x80 | ((Flash.Led & 2) > 0 ? 1 : 0));
                SendBuffer[CommandWriteCount++] = 0x7E;
                SendBuffer[CommandWriteCount++] = (byte)(0x80 | ((Flash.Led & 4) > 0 ? 1 : 0));
                SendBuffer[CommandWriteCount++] = 0x7F;
                SendBuffer[CommandWriteCount++] = (byte)(0x80 | ((Flash.Led & 8) > 0 ? 1 : 0));
            }

            // The whole LED command goes out as one write sized by the bytes built, and the busy
            // flag is then cleared.
            BytesToSend = CommandWriteCount;
            SendData(false, false);
            SendingLedState = false;
        }

        bool IConveyor.Scan()
        {
            Resource_MultiChannel ResourceMultiChannel = Description.Resource as Resource_MultiChannel;
            // Clears the previous batch count so that nothing stale is transformed if this scan
            // finds no data.
            ResourceMultiChannel.DataBuffer.TicksReceived = 0;

            uint AvailableForRead = 0;
            FTD2XX_NET.FTDI.FT_STATUS ftstatus = ftdi.GetRxBytesAvailable(ref AvailableForRead);

            // A status failure or an over-limit queue records an error but still returns true.
            if (ftstatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                return true;
            }
            if (AvailableForRead > (uint)ResourceMultiChannel.DataBuffer.BytesMax)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Overflow);
                return true;
            }

            // Only whole ticks are counted. For example, 24 channels at 2 bytes give 48 bytes per
            // tick, so 1000 queued bytes give 20 ticks, and the other 40 bytes wait for the next
            // scan.
            int BytesPerTickLocal = ResourceMultiChannel.InputHardwareChannelCountInternal * ResourceMultiChannel.DataBuffer.BytesPerTick;

            int TicksWaiting = (int)AvailableForRead / BytesPerTickLocal;

            int TicksToGrab = 0;

            // Fewer ticks than TicksMin leaves TicksReady at 0 and returns false. Otherwise the
            // count is clamped to TicksMax and IdleLevel is reset.
            if (TicksWaiting >= ResourceMultiChannel.DataBuffer.TicksMin)
            {
                TicksToGrab = TicksWaiting;
                if (TicksToGrab > ResourceMultiChannel.DataBuffer.TicksMax) TicksToGrab = ResourceMultiChannel.DataBuffer.TicksMax;
                Description.Resource.IdleLevel = 0;
            }

            ResourceMultiChannel.DataBuffer.TicksReady = TicksToGrab;
            return ResourceMultiChannel.DataBuffer.TicksReady > 0;
        }

        bool IConveyor.Grab()
        {
            Resource_MultiChannel ResourceMultiChannel = Description.Resource as Resource_MultiChannel;
            // Grab relies on the TicksReady set by Scan and refuses to read less than TicksMin
            // ticks.
            if (ResourceMultiChannel.DataBuffer.TicksReady < ResourceMultiChannel.DataBuffer.TicksMin) return false;

            ResourceMultiChannel.DataBuffer.TicksReceived = 0;

            int BytesPerTickLocal = ResourceMultiChannel.InputHardwareChannelCountInternal * ResourceMultiChannel.DataBuffer.BytesPerTick;
            // Requests exactly TicksReady whole ticks, for example 20 ticks × 24 channels × 2
            // bytes = 960 bytes.
            uint BytesToGet = (uint)(ResourceMultiChannel.DataBuffer.TicksReady * ResourceMultiChannel.InputHardwareChannelCountInternal * ResourceMultiChannel.DataBuffer.BytesPerTick);
            
            int NowTickCount = System.Environment.TickCount;


            while (true)
            {
                // Retries while a read returns zero bytes, giving up after 1000 ms. A read error
                // or a timeout records an error code and still returns true.
                FTD2XX_NET.FTDI.FT_STATUS ftstatus = ftdi.Read(ResourceMultiChannel.DataBuffer.DataIn, BytesToGet, ref BytesActuallyProcessed);

                if (ftstatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                    return true;
                }

                if (BytesActuallyProcessed > 0)
                    break;
                else
                {
                    if (System.Environment.TickCount - NowTickCount > 1000)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.ReadTimeOut);
                        return true;
                    }
                    Console.WriteLine("second iteration");
                }
            }


            // Integer division counts only the complete ticks that were actually read, so a
            // trailing partial tick is not counted.
            int TicksReceived = (int)BytesActuallyProcessed / (ResourceMultiChannel.InputHardwareChannelCountInternal * ResourceMultiChannel.DataBuffer.BytesPerTick);
            ResourceMultiChannel.DataBuffer.TicksReceived = TicksReceived;
            // While the skip counter set by Setup is still positive, received ticks only reduce
            // it, and TicksReceived is zeroed so that Transform converts nothing.
            if (ResourceMultiChannel.DataBuffer.TicksWaitingToSkip > 0)
            {
                ResourceMultiChannel.DataBuffer.TicksWaitingToSkip -= ResourceMultiChannel.DataBuffer.TicksReceived;
                ResourceMultiChannel.DataBuffer.TicksReceived = 0;
            }

            (this as IConveyor).Transform();
            // On a marker mismatch the batch is discarded and one byte is consumed, which shifts
            // the framing by one byte for the next Grab.
            if (HALError.CoreCode == HALCoreErrorCode.TickMiss)
            {
                SkipTicks();
                ResourceMultiChannel.DataBuffer.TicksReceived = 0;
            }
            return true;
       }

        void SkipTicks()
        {
            // Waits up to 2000 ms for a single byte and reads it into ReceiveBuffer. Status
            // failures set GetRxFail or ReadFail.
            uint BytesToGet = 1;
            int NowTickCount = System.Environment.TickCount;

            while (true)
            {
                FTD2XX_NET.FTDI.FT_STATUS ftstatus = ftdi.GetRxBytesAvailable(ref AvailableForRead);

                if (ftstatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                    return;
                }

                if (AvailableForRead < BytesToGet)
                {
                    if (System.Environment.TickCount - NowTickCount > 2000)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.ReadTimeOut);
                        return;
                    }
                    continue;
                }

                ftstatus = ftdi.Read(ReceiveBuffer, BytesToGet, ref BytesActuallyProcessed);

                if (ftstatus != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                    return;
                }
                return;
            }
        }

        bool IConveyor.Transform()
        {
            Resource_MultiChannel ResourceMultiChannel = Description.Resource as Resource_MultiChannel;

            // DataIn is tick-major with a stride of the internal channel count. DataOut is
            // tick-major with a stride of the external channel count, and the last slot of each
            // output tick holds status bits.
            int InputHardwareChannelCountInternalLocal = ResourceMultiChannel.InputHardwareChannelCountInternal;
            int InputHardwareChannelCountExternalLocal = ResourceMultiChannel.InputHardwareChannelCountExternal;

            if (Description.ProtocolMode == ProtocolMode.Modified)
            {
                for (int i = 0; i < ResourceMultiChannel.DataBuffer.TicksReceived; i++)
                {
                    for (int j = 0; j < InputHardwareChannelCountInternalLocal; j++)
                    {
                        // Two bytes per sample, for example tick 2 and channel 3 with 24 internal
                        // channels start at (2*24+3)*2=102.
                        int Offset = (i * InputHardwareChannelCountInternalLocal + j) * 2;
                        if (j == 0)
                        {
                            byte HB = ResourceMultiChannel.DataBuffer.DataIn[Offset + 1];
                            byte LB = ResourceMultiChannel.DataBuffer.DataIn[Offset];
                            // Channel 0 is a status word whose second byte must be 0x55. Any other
                            // value means the frame is misaligned, so Transform reports TickMiss.
                            if (HB != 0x55)
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                return false;
                            }
                            // Bits 5 and 6 of the status byte set the power mode only while the
                            // high nibble of the current mode is zero. The low three bits go to
                            // the tick's status slot.
                            if (((int)Description.Resource.PowerMode & 0xF0) == 0)
                            {
                                switch (LB & 0x60)
                                {
                                    case 0: Description.Resource.PowerMode = CommonData.PowerSupplyMode.External; break;
                                    case 32: Description.Resource.PowerMode = CommonData.PowerSupplyMode.Local; break;
                                    case 64: Description.Resource.PowerMode = CommonData.PowerSupplyMode.Internal; break;
                                    case 96: Description.Resource.PowerMode = CommonData.PowerSupplyMode.InternalBattery; break;
                                }
                            }
                            ResourceMultiChannel.DataBuffer.DataOut[((i + 1) * InputHardwareChannelCountExternalLocal) - 1] = (byte)(LB & 0x7);
                        }
                        else
                        {
                            // Data channels are big-endian signed 16-bit values stored at the same
                            // channel index in the output.
                            Int16 Sample = (Int16)((ResourceMultiChannel.DataBuffer.DataIn[Offset] << 8) + ResourceMultiChannel.DataBuffer.DataIn[Offset + 1]);
                            ResourceMultiChannel.DataBuffer.DataOut[(i * InputHardwareChannelCountExternalLocal) + j] = Sample;
                        }
                    }
                }
            }

            if (Description.ProtocolMode == ProtocolMode.Extended)
            {
                if (ResourceMultiChannel.Mode == InputMode.Data)
                {
                    for (int i = 0; i < ResourceMultiChannel.DataBuffer.TicksReceived; i++)
                    {
                        for (int j = 0; j < InputHardwareChannelCountInternalLocal; j++)
                        {
                            // Extended data samples are 4 bytes little-endian. Bits 24 to 26 must
                            // be zero on channel 0 and nonzero on every other channel, otherwise
                            // the frame is treated as misaligned.
                            int Offset = (i * InputHardwareChannelCountInternalLocal + j) * 4;
                            UInt32 Sample = ((UInt32)(ResourceMultiChannel.DataBuffer.DataIn[Offset + 3]) << 24) +
                                            ((UInt32)(ResourceMultiChannel.DataBuffer.DataIn[Offset + 2]) << 16) +
                                            ((UInt32)(ResourceMultiChannel.DataBuffer.DataIn[Offset + 1]) << 8) +
                                            ((UInt32)(ResourceMultiChannel.DataBuffer.DataIn[Offset + 0]) << 0);
                            int DestinationDataOutOffset = InputHardwareChannelCountExternalLocal * (i + 1) - 1;
                            if (j == 0)
                            {
                                if ((Sample & 0x07000000) != 0)
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;
                                }
                                // Channel 0 clears the status slot, and then every channel of the
                                // tick can OR marker bits into it.
                                ResourceMultiChannel.DataBuffer.DataOut[DestinationDataOutOffset] = 0;
                            }
                            else
                            {
                                if ((Sample & 0x07000000) == 0)
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;
                                }
                            }
                            // Вытаскиваем маркеры, 0 - Defib, 1 - Check LOW, 2 - Check HIGH
                            if ((Sample & 0x80000000) != 0)
                            {
                                if (StimEventEncountered == false)
                                {
                                    ResourceMultiChannel.DataBuffer.DataOut[DestinationDataOutOffset] |= (0x1);
                                    StimEventEncountered = true;
                                }
                            }
                            else
                                StimEventEncountered = false;

                            // Bit 29 clear sets status 0x2, and bit 28 clear sets status 0x4.
                            if ((Sample & 0x20000000) == 0)
                            {
                                ResourceMultiChannel.DataBuffer.DataOut[DestinationDataOutOffset] |= (0x2);
                            }
                            if ((Sample & 0x10000000) == 0)
                            {
                                ResourceMultiChannel.DataBuffer.DataOut[DestinationDataOutOffset] |= (0x4);
                            }

                            // Sign-extends the low 24 bits by shifting left 8 then arithmetically
                            // right 8, and stores the negated value. For example, 0xFFFFFE becomes
                            // -2 and is stored as 2.
                            Int32 SExtSample = ((Int32)Sample << 8) >> 8;
                            ResourceMultiChannel.DataBuffer.DataOut[(i * InputHardwareChannelCountExternalLocal) + j] = -SExtSample;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < ResourceMultiChannel.DataBuffer.TicksReceived; i++)
                    {
                        for (int j = 0; j < InputHardwareChannelCountInternalLocal; j++)
                        {
                            // Extended impedance samples are 2 bytes big-endian. Bit 0 must be set
                            // on channel 0 and clear on the others.
                            int Offset = (i * InputHardwareChannelCountInternalLocal + j) * 2;
                            Int16 Sample = (Int16)((ResourceMultiChannel.DataBuffer.DataIn[Offset] << 8) + ResourceMultiChannel.DataBuffer.DataIn[Offset + 1]);

                            if (j == 0)
                            {
                                if ((Sample & 0x1) != 0x1)
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;
                                }
                            }
                            else
                            {
                                if ((Sample & 0x1) != 0)
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;
                                }
                            }

                            // The arithmetic shift drops the two low flag bits and keeps the sign,
                            // for example 0xFFF8 (-8) becomes -2.
                            Int16 SExtSample = (Int16)(Sample >> 2);
                            ResourceMultiChannel.DataBuffer.DataOut[(i * InputHardwareChannelCountExternalLocal) + j] = SExtSample;
                        }
                    }
                }
            }

            if (Description.ProtocolMode == ProtocolMode.Standard)
            {
                for (int i = 0; i < ResourceMultiChannel.DataBuffer.TicksReceived; i++)
                {
                    for (int j = 0; j < InputHardwareChannelCountInternalLocal; j++)
                    {
                        int Offset = (i * InputHardwareChannelCountInternalLocal + j) * 2;
                        if (j == 0)
                        {
                            byte HB = ResourceMultiChannel.DataBuffer.DataIn[Offset + 1];
                            byte LB = ResourceMultiChannel.DataBuffer.DataIn[Offset];
                            if (HB != 0x55)
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                return false;
                            }
                            // Bit 5 of the status byte selects the Local or External supply.
                            if ((LB & 0x20) > 0) Description.Resource.PowerMode = CommonData.PowerSupplyMode.Local;
                            else Description.Resource.PowerMode = CommonData.PowerSupplyMode.External;
                            // Keeps bits 0 and 1, copies bit 4 into bit 2, then inverts bits 1 and
                            // 2. For example, 0x13 gives 3, then 7, then 5, and finally 1.
                            byte XLB = (byte)((LB & 0x7) & 0xFB);
                            if ((LB & 0x10) > 0) XLB |= 0x4;
                            XLB ^= 0x2;
                            XLB ^= 0x4;
                            ResourceMultiChannel.DataBuffer.DataOut[((i + 1) * InputHardwareChannelCountExternalLocal) - 1] = XLB;
                        }
                        else
                        {
                            Int16 Sample = (Int16)((ResourceMultiChannel.DataBuffer.DataIn[Offset] << 8) + ResourceMultiChannel.DataBuffer.DataIn[Offset + 1]);
                            // Data samples are stored negated. Other modes store half the value
                            // divided by 3, for example 100 becomes 16.
                            if (ResourceMultiChannel.Mode == InputMode.Data)
                                ResourceMultiChannel.DataBuffer.DataOut[(i * InputHardwareChannelCountExternalLocal) + j] = -Sample;
                            else
                                ResourceMultiChannel.DataBuffer.DataOut[(i * InputHardwareChannelCountExternalLocal) + j] = (Int16)((Sample >> 1) / 3);
                        }
                    }
                }
            }

            // Reached when every tick passed its marker checks, and also for any mode not handled
            // above, which converts nothing.
            return true;
        }

        void IConveyor.Clear()
        {
        }
        #endregion
    }
}
