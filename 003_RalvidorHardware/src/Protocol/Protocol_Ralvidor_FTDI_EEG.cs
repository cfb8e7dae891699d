/*
 * Drives a multichannel EEG amplifier over an FTDI USB link in three protocol modes:
 * EEG_USB_CLASSIC, EEG_USB_NEW and EEG_10_32_USB_USER_PROTOCOL. Each command builds a short frame
 * in the inherited SendBuffer, puts the expected reply in CheckBuffer and hands both to the base
 * SendData. The expected call order is PowerOn, Identify, Setup (which sends the acquisition
 * configuration and deploys the data buffer), Start, repeated Scan and Grab cycles, then Stop,
 * which disables timers and destroys the buffer. Grab reads raw bytes into DataBuffer.DataIn, and
 * Transform decodes them per mode into DataBuffer.DataOut, with one status or event slot at the
 * end of each tick. A failed alignment check raises TickMiss, after which SkipTicks resynchronises
 * the stream; impedance runs also drive electrode and front LEDs, and the ITransmitter members
 * move 512-byte flash blocks.
 */
using System;
using FTD2XX_NET;
using Ralvidor.Essentials;
using System.Windows.Forms;

namespace Ralvidor.Hardware.Protocol
{
    /// <summary>
    /// SendBuffer, CheckBuffer, ReceiveBuffer, the ftdi handle and the byte counters come from the
    /// base class and are shared by every command here, so each method sets the lengths and bytes
    /// it needs before calling SendData.
    /// </summary>
    class Protocol_Ralvidor_FTDI_EEG : Protocol_Ralvidor_FTDI_Base, IPowerable, IDiscriminable, IConveyor, IStimulationController, ITransmitter
    {
        private static byte[,] FREQ_CODE_USB_1 = 
            {
                    {0x3a, 0x44, 0x4c, 0x54 },
                    {0x85, 0x8a, 0x90, 0x95 },
                    {0x9e, 0xa3, 0xa6, 0xab },
                    {0xcf, 0xd2, 0xd4, 0xd6 }
            };

        /// <summary>
        /// GetFrequencyCode indexes this table by sampling-frequency row and channel-count column;
        /// the selected 16-bit code is sent low byte first in the EEG_USB_NEW setup frame.
        /// </summary>
        private static ushort[,] FREQ_CODE_USB_EXT =
            {
                    {0x63e, 0x5f2, 0x5ad, 0x56e, 0x532},
                    {0x3e7, 0x3b7, 0x38c, 0x364, 0x33d},
                    {0x31f, 0x2f9, 0x2d6, 0x2b6, 0x29a},
                    {0x18f, 0x17c, 0x16a, 0x15b, 0x14d}
            };

        /// <summary>
        /// These are EEPROM word offsets of the seven-character serial number. The older offset is
        /// used for EEG_USB_NEW and the other offset for every other mode.
        /// </summary>
        private const uint SerialNumberOffset = 47;
        private const uint SerialNumberOffsetOld = 44;
        private const uint SerialNumberLength = 7;
        /// <summary>
        /// This is the size in bytes of one flash block moved by ITransmitter.Send and Receive.
        /// </summary>
        private const int FLASH_BUFFER_SIZE = 512;

        /// <summary>
        /// Holds the last front-LED bit set sent by UpdateLedStates. Setup resets it to 0, so a new
        /// impedance run resends any nonzero front state.
        /// </summary>
        byte OldFrontLedState;
        /// <summary>
        /// Records whether the previous classic sample word had bit 31 set and keeps that across
        /// Transform calls, so a stimulus flag is marked once per rising edge rather than on every
        /// word.
        /// </summary>
        bool StimEventEncountered;


        public Protocol_Ralvidor_FTDI_EEG(DeviceDescription Description): base(Description)
        {

        }

        public override void SetDescription(DeviceDescription Description)
        {
            base.SetDescription(Description);
            // Only multichannel resources get the 500 ms power-up and idle intervals, the default
            // buffer length and the vendor; other resource types keep what the base class set.
            if (Description.Resource is Resource_MultiChannel)
            {
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 500;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 500;
                (Description.Resource as Resource_MultiChannel).DataBuffer.SetDefaultLength();
                Description.Resource.Vendor = VendorID.Ralvidor;
            }
            
        }

        bool IPowerable.PowerOn()
        {
            // In this mode the FTDI bit mode is toggled with two masks, 10 ms apart, followed by a
            // 50 ms wait before the power command is sent.
            if (Description.ProtocolMode == ProtocolMode.EEG_10_32_USB_USER_PROTOCOL)
            {
                ftdi.SetBitMode(0x80, 0x20);
                System.Threading.Thread.Sleep(10);
                ftdi.SetBitMode(0x88, 0x20);
                System.Threading.Thread.Sleep(50);
            }
            // The power command is the two bytes 0x04 0xff; the reply is expected to echo them
            // followed by 0x5c, three bytes in all.
            BytesToSend = 2;
            SendBuffer[0] = 0x04;
            SendBuffer[1] = 0xff;
            BytesToReceive = 3;
            CheckBuffer[0] = 4;
            CheckBuffer[1] = 0xff;
            CheckBuffer[2] = 0x5c;
            bool result = SendData(true, true);
            // The classic device gets a 250 ms settle time against 60 ms for the other modes; the
            // SendData result is returned in both cases.
            if (Description.ProtocolMode == ProtocolMode.EEG_USB_CLASSIC)
            {
                System.Threading.Thread.Sleep(250);
                return result;
            }
            System.Threading.Thread.Sleep(60);
            return result;
          
        }

        bool IPowerable.PowerOff()
        {

            // The power-off command 0x04 0x00 expects a two-byte echo, but its outcome is not
            // checked and the method always returns true after a 20 ms pause.
            BytesToSend = 2;
            SendBuffer[0] = 0x04;
            SendBuffer[1] = 0x00;
            BytesToReceive = 2;
            CheckBuffer[0] = 4;
            CheckBuffer[1] = 0x00;
            SendData(true, false);
            System.Threading.Thread.Sleep(20);
            if (Description.ProtocolMode == ProtocolMode.EEG_10_32_USB_USER_PROTOCOL)
            {
                // This restores the first bit mask that PowerOn used for this mode.
                ftdi.SetBitMode(0x80, 0x20);
            }
            return true;
            
        }

        bool IPowerable.PowerUp()
        {
            // Returns at once while UpdateLedStates has its LED frame in SendBuffer, so PowerUp
            // does not overwrite that buffer during the send.
            if (SendingLedState)
                return true;

            // Classic devices get no command here; the other modes are sent the single byte 0x20
            // with no reply expected.
            if (Description.ProtocolMode != ProtocolMode.EEG_USB_CLASSIC)
            {
                BytesToSend = 1;
                SendBuffer[0] = 0x20;

                SendData(false, false);                
            }    
            return true;
        }

        string ExtractSerialFromRom(ProtocolMode Mode)
        {
            string result = "";
            
            try
            {
                uint Offset = 0;
                if (Mode == ProtocolMode.EEG_USB_NEW)
                    Offset = SerialNumberOffsetOld;
                else
                    Offset = SerialNumberOffset;
                // Example: for EEG_USB_NEW the loop reads words 44 through 50. Each word
                // contributes only its low byte as one character, giving a seven-character string.
                for (uint i = Offset; i < Offset + SerialNumberLength; i++)
                {
                    ushort a = 0;
                    ftdi.ReadEEPROMLocation(i, ref a);
                    char oneChar = (char)(a & 0xFF);

                    result += oneChar.ToString();
                }
            }
            catch (Exception)
            {
                // Any exception from the EEPROM reads yields an empty serial instead of a partial
                // one.
                result = "";
            }
            return result;
        }

        bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
        {

           
            // The serial from the FTDI descriptor is preferred; the EEPROM is read only when that
            // comes back null or empty.
            if (Detailed)
            {
                string S;
                ftdi.GetSerialNumber(out S);
                if (string.IsNullOrEmpty(S))
                    S = ExtractSerialFromRom(Description.ProtocolMode);
                
                Description.Resource.SetSerialNumber(S);
            }
            // Command 0x03 asks for the version, with 3 expected as the first reply byte. The
            // second reply byte is stored as Resource.Version, and Setup later tests it (0x41 to
            // 0x43) to decide whether a device keyboard is created.
            BytesToSend = 1;
            SendBuffer[0] = 0x03;
            BytesToReceive = 2;
            CheckBuffer[0] = 3;
            CheckBuffer[1] = 0xff;
            bool result = false;
            if (SendData(true, true))
            {
                int V = ReceiveBuffer[1];
                Description.Resource.Version = V;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// The sampling frequency selects a row: 125, 200 and 250 Hz give rows 0 to 2, and any
        /// other value gives row 3. The channel count selects a column: 20 to 24 give columns 0 to
        /// 4, and 25 to 28 fall back to column 0. Example: 200 Hz with 22 channels returns
        /// FREQ_CODE_USB_EXT[1,2], while any count outside 20 to 28 returns FREQ_CODE_USB_EXT[3,0]
        /// whatever the frequency.
        /// </summary>
        ushort GetFrequencyCode(int ChannelCount, int Frequency)
        {
            int frequency_row = 3;
            switch (Frequency)
            {
                case 125:
                    frequency_row = 0;
                    break;
                case 200:
                    frequency_row = 1;
                    break;
                case 250:
                    frequency_row = 2;
                    break;
                default: break;
            }

            ushort result = FREQ_CODE_USB_EXT[3, 0];
            switch (ChannelCount)
            {
                case 20:
                    result = FREQ_CODE_USB_EXT[frequency_row, 0];
                    break;
                case 21:
                    result = FREQ_CODE_USB_EXT[frequency_row, 1];
                    break;
                case 22:
                    result = FREQ_CODE_USB_EXT[frequency_row, 2];
                    break;
                case 23:
                    result = FREQ_CODE_USB_EXT[frequency_row, 3];
                    break;
                case 24:
                    result = FREQ_CODE_USB_EXT[frequency_row, 4];
                    break;
                case 25:
                case 26:
                case 27:
                case 28:
                    result = FREQ_CODE_USB_EXT[frequency_row, 0];
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Setup prepares the resource (emitters, keyboard, data buffer, impedance buffers), then
        /// builds the configuration frame for the active mode and sends it, expecting a
        /// byte-for-byte echo.
        /// </summary>
        bool IConveyor.Setup()
        {
            Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;

            bool ESV = Description.ProtocolMode == ProtocolMode.EEG_USB_CLASSIC;
            // The emitter factory is populated and reconciled first, because the keyboard chatter
            // count, the reference mode and the channel code list below are all read from it.
            r.PopulateEmitterFactory(ESV, r.DataType);
            r.Reconcile(Description, UTID.FlashBuffer);

            bool VSupportsKeyboard = r.Version == 0x41 || r.Version == 0x42 || r.Version == 0x43;
            if (VSupportsKeyboard)
            {
                r.Keyboard = new DeviceKeyboard();
                // The chatter count scales with the sampling rate: 500 Hz gives 5 ticks, and 250
                // Hz gives 2 because the cast drops the fraction of 2.5.
                r.Keyboard.ChatterCount = (int)(r.EmitterFactory.SamplingFrequency / 100);
                // These masks are matched against the status byte that Transform passes to
                // CheckKeyStates in EEG_10_32_USB_USER_PROTOCOL mode.
                r.Keyboard.AddKey(KeyCode.SwitchState,  0x80);
                r.Keyboard.AddKey(KeyCode.ThresholdDown,0x10);
                r.Keyboard.AddKey(KeyCode.ThresholdUp,  0x08);
            }
            else
                r.Keyboard = null;

            int IHCC = r.InputHardwareChannelCountInternal;            
            // BytesPerTick here means bytes per channel per tick. Classic impedance samples are
            // forced to 2 bytes to match the 16-bit parsing in Transform, whose classic UInt16
            // path reads 4 bytes per channel.
            r.DataBuffer.BytesPerTick = r.Interface_GetBytesPerSample(UID.Timing);
            if ((Description.ProtocolMode == ProtocolMode.EEG_USB_CLASSIC) && (r.DataType == InputDataType.Impedance))
                r.DataBuffer.BytesPerTick = 2;
            // Arms the skip counter that Grab decrements, so the first ticks after a start are
            // dropped.
            r.DataBuffer.TicksWaitingToSkip = r.DataBuffer.TicksSkip;
            r.DataBuffer.Deploy();

            if (Description.Resource.DataType == InputDataType.Impedance)
            {
                PrepareImpedanceBuffer(r);
            }
            else
            {
                // Non-impedance runs drop both impedance buffers; UpdateLedStates returns early
                // when ImpedanceArray is null.
                ImpBuffer = null;
                r.ImpedanceArray = null;
            }
            OldFrontLedState = 0;

            

            // Setup command 0x01; byte 1 is 0 for normal data, 0x80 with the test signal, or 0x40
            // for impedance, and it may be ORed with 0x08 below.
            SendBuffer[0] = 0x01;
            switch (r.DataType)
            {
                case InputDataType.UInt16:
                default:
                    SendBuffer[1] = 0;
                    if (r.TestSignal)
                        SendBuffer[1] = 0x80;                    
                    break;

                case InputDataType.Impedance:
                    SendBuffer[1] = 0x40;
                    break;
            }
            BytesToSend = 2;

            bool DiffEnabled = r.EmitterFactory.RefMode != ReferentOperationMode.Common;
            // The 0x08 flag has opposite sense by mode: classic sets it when the reference is
            // Common, while the other modes set it for any non-Common reference.
            if( Description.ProtocolMode == ProtocolMode.EEG_USB_CLASSIC)
            {
                if (!DiffEnabled)
                    SendBuffer[1] |= 0x8;

            }
            else
            {
                if (DiffEnabled)
                    SendBuffer[1] |= 0x8;
            }


            if (Description.ProtocolMode == ProtocolMode.EEG_USB_CLASSIC)
            {
                // Only the classic stream routes its event slot through an EventDelayBuffer at the
                // end of Transform; null disables that step in the other modes.
                EventBuffer = new EventDelayBuffer(1500, 64, 0);
                
            }
            else EventBuffer = null;

            // Classic devices are fixed to ContinuousFixedMode. The other modes start Undefined,
            // and Transform then updates the mode from the status bits it decodes.
            PowerSupplyMode continuousFixedMode = PowerSupplyMode.Undefined;
            if (Description.ProtocolMode == ProtocolMode.EEG_USB_CLASSIC)
            {
                                
                BytesToSend = 2;
                continuousFixedMode = PowerSupplyMode.ContinuousFixedMode;
                
            }
            
            Description.SetPowerSupplyMode(continuousFixedMode, true);

            // The extended frame for the newer modes has an operation code in byte 2 and the
            // internal channel count in byte 3. One hardware code byte per internal channel
            // follows from byte 4, then two mode-specific bytes. Example: 21 internal channels
            // give 4 + 21 + 2 = 27 bytes.
            if ((Description.ProtocolMode == ProtocolMode.EEG_USB_NEW) || (Description.ProtocolMode == ProtocolMode.EEG_10_32_USB_USER_PROTOCOL))
            {
                SendBuffer[2] = 0;
                SendBuffer[3] = 0;
                BytesToSend = 4;
                int LogicalCode = 0;
                int PosIndex = 4;
                int HardwareCount = 0;
                // Trigger emitters and emitters without a hardware index take no slot. Codes
                // outside 0 to 255 are not written, yet they still become the last LogicalCode.
                for (int i = 0; i < r.EmitterFactory.EmitterCount; i++)
                {
                    EmitterDescription Ed = r.EmitterFactory.GetEmitterDescription(i);
                    if (Ed.UID != (UID)Ralvidor.CommonData.UID.Trigger)
                        if (Ed.HardwareIndex >= 0)
                        {
                            LogicalCode = r.GetUIDHardwareCode((UID)Ed.UID, r.DataType);
                            if (LogicalCode >= 0 && LogicalCode < 256)
                            {
                                SendBuffer[PosIndex++] = (byte)LogicalCode;
                                HardwareCount++;
                            }
                        }
                }

                // Remaining internal channels are padded with the last code computed above (0 if
                // none was), so the list reaches IHCC entries when fewer emitters matched.
                for (int i = HardwareCount; i < IHCC; i++)
                {
                    SendBuffer[PosIndex++] = (byte)LogicalCode;
                    HardwareCount++;
                }
                SendBuffer[3] = (byte)IHCC;
                BytesToSend += IHCC;
                
                
                //If situation is fine, the following may not happen:
                if (r.InputHardwareChannelCountExternal != r.EmitterFactory.EmitterCount)
                {
                    // The mismatch is only reported in a message box; the frame is still completed
                    // and sent.
                    System.Windows.Forms.MessageBox.Show(string.Format("FATAL ERROR: CHANNEL COUNT MISMATCH, IHCCE: {0}, RCC {1}", r.InputHardwareChannelCountExternal, HardwareCount));
                }

                if (Description.ProtocolMode == ProtocolMode.EEG_10_32_USB_USER_PROTOCOL)
                {
                    //0 = 500 Hz    1 = 125 Hz
                    //2 = 200 Hz    3 = 250 Hz
                    //0x11 = 1000 Hz
                    //0x12 = 2000 Hz
                    //0x13 = 3000 Hz
                    //0x14 = 4000 Hz
                    //0x15 = 5000 Hz
                    byte OperationModeCode;                
                    // Rates not listed here fall to code 0. The rate 10000 Hz maps to 0x20, which
                    // the table in the comment above does not include.
                    switch (r.EmitterFactory.CarrierSamplingFrequency)
                    {
                        case 125:
                            OperationModeCode = 0x01;
                            break;
                        case 200:
                            OperationModeCode = 0x02;
                            break;
                        case 250:
                            OperationModeCode = 0x03;
                            break;
                        case 1000:
                            OperationModeCode = 0x11;
                            break;
                        case 2000:
                            OperationModeCode = 0x12;
                            break;
                        case 3000:
                            OperationModeCode = 0x13;
                            break;
                        case 4000:
                            OperationModeCode = 0x14;
                            break;
                        case 5000:
                            OperationModeCode = 0x15;
                            break;
                        case 10000:
                            OperationModeCode = 0x20;
                            break;
                        default:
                            OperationModeCode = 0x00;
                            break;

                    }
                    SendBuffer[2] = OperationModeCode;
                    // 0xAA and the montage code follow the channel code list; the BytesToSend += 2
                    // below counts both bytes.
                    SendBuffer[PosIndex++] = 0xAA;
                    byte MontageModeCode;
                    // FA1 and FA1Ex share code 1, and Differential1 and Differential2 share code
                    // 5; Common and any other mode send 0.
                    switch (r.EmitterFactory.RefMode)
                    {
                        case ReferentOperationMode.FA1:
                        case ReferentOperationMode.FA1Ex:
                            MontageModeCode = 1;
                            break;
                        case ReferentOperationMode.FA2:
                            MontageModeCode = 2;
                            break;
                        case ReferentOperationMode.FA1Ps:
                            MontageModeCode = 3;
                            break;
                        case ReferentOperationMode.Differential:
                            MontageModeCode = 4;
                            break;
                        case ReferentOperationMode.Differential1:
                        case ReferentOperationMode.Differential2:
                            MontageModeCode = 5;
                            break;
                        default:
                            MontageModeCode = 0;
                            break;
                    }

                        SendBuffer[PosIndex++] = MontageModeCode;
                        BytesToSend += 2;


                }
                else
                {
                    SendBuffer[2] = 0;
                    //fixed frequency
                    ushort FreqCode = GetFrequencyCode(IHCC, (int)r.EmitterFactory.CarrierSamplingFrequency);
                    SendBuffer[PosIndex++] = (byte)(FreqCode & 0xff);
                    SendBuffer[PosIndex++] = (byte)((FreqCode & 0xff00) >> 8);
                    BytesToSend += 2;
                }

                if (r.GetPowerSupplyMode() == 4)
                {                    
                    Description.SetPowerSupplyMode(PowerSupplyMode.ContinuousModeOnNotSupport, true);
                }
                
            }
            // Every setup frame expects an echo of the same length and content: classic frames are
            // 2 bytes, and the other modes send 4 + IHCC + 2 bytes.
            BytesToReceive = (uint)BytesToSend;
            
            for (int i = 0; i < BytesToSend; i++)
                CheckBuffer[i] = SendBuffer[i];
            bool R = SendData(true, true);
            System.Threading.Thread.Sleep(50);
            return R;
        }

        bool IConveyor.Start()
        {
            BytesToSend = 1;
            // Command 0x02 starts streaming. Timers are enabled after a 20 ms pause even when
            // SendData failed, and R only reports that failure.
            SendBuffer[0] = 0x02;
            bool R = SendData(true, false);
            System.Threading.Thread.Sleep(20);
            EnableTimers();
            return R;
        }

        bool IConveyor.Stop()
        {
            DisableTimers();

            
            BytesToSend = 1;
            SendBuffer[0] = 0x00;
            SendData(false, false);

            // The DataBuffer is destroyed here, so Setup, which calls Deploy, must run again
            // before the next Start.
            Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;
            if (r.DataBuffer != null)
                r.DataBuffer.Destroy();
            System.Threading.Thread.Sleep(10);
            return true;
        }





        bool IStimulationController.SetStimulation(StimulationSettings Settings)
        {
            // A non-positive frequency forces StimOff on the passed settings before the codes are
            // computed, so the mode code sent is the off code.
            if (Settings.Frequency <= 0)
                Settings.Mode = StimMode.StimOff;
            byte SF = StimOperations.GetStimFreqCode(Settings.Frequency);
            byte SP = StimOperations.GetStimPowerCode(Settings.Power, Settings.SamplingFrequency);
            byte SM = StimOperations.GetStimModeCode(Settings.Mode);
            byte SPa = StimOperations.GetStimPatternCode(Settings.Pattern);

            // The four-byte frame is 0x05, the power code, the frequency code, then the mode and
            // pattern codes ORed into one byte. No reply is expected, and true is returned
            // regardless.
            BytesToSend = 4;
            SendBuffer[0] = 0x05;
            SendBuffer[1] = SP;
            SendBuffer[2] = SF;
            SendBuffer[3] = (byte)(SM | SPa);

            SendData(false, false);

            return true;
        }

        bool ITransmitter.Init()
        {
            // Init always reports failure; neither Send nor Receive checks its result.
            return false;
        }

        bool ITransmitter.Send(byte[] buffer, int Count, int Index)
        {
            // The frame is command 0x07 plus exactly 512 data bytes taken from the start of
            // buffer, which must hold at least that many. The single reply byte is compared
            // against 0x07.
            BytesToSend = 513;
            BytesToReceive = 1;
            SendBuffer[0] = 0x07;
            CheckBuffer[0] = SendBuffer[0];
            for (int i = 0; i < FLASH_BUFFER_SIZE; i++)
                SendBuffer[i + 1] = buffer[i];

            SendData(true, false);

            bool Confirmed = false;
            // Polls for up to 2500 ms. The TickCount difference stays correct across the int wrap
            // because int subtraction is unchecked by default.
            int StartConfirmationTime = System.Environment.TickCount;
            do
            {
                if (ftdi.GetRxBytesAvailable(ref AvailableForRead) != FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                    return false;
                }

                if (AvailableForRead >= BytesToReceive)
                {
                    if (ftdi.Read(ReceiveBuffer, BytesToReceive, ref BytesActuallyProcessed) != FTDI.FT_STATUS.FT_OK)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                        return false;
                    }
                    else
                    {
                        // A wrong reply byte records DataMismatch but still counts as
                        // confirmation, so the method returns true in that case.
                        if (ReceiveBuffer[0] != CheckBuffer[0])
                            HALError.AssignCoreCode(HALCoreErrorCode.DataMismatch);
                        Confirmed = true;
                        break;
                    }
                }
            }
            while ((System.Environment.TickCount - StartConfirmationTime) <= 2500);
            if (!Confirmed)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
                return false;
            }
           
            return true;
        }

        bool ITransmitter.Receive(ref byte[] buffer, int Count, int Index)
        {
            // Command 0x08 asks for one flash block. The method polls up to 5000 ms until all 512
            // bytes are waiting, then reads them in a single call.
            BytesToSend = 1;
            BytesToReceive = FLASH_BUFFER_SIZE;
            SendBuffer[0] = 0x08;

            SendData(true, false);

            bool DataFetched = false;
            int StartConfirmationTime = System.Environment.TickCount;
            do
            {
                if (ftdi.GetRxBytesAvailable(ref AvailableForRead) != FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                    return false;
                }

                if (AvailableForRead >= BytesToReceive)
                {
                    if (ftdi.Read(ReceiveBuffer, BytesToReceive, ref BytesActuallyProcessed) != FTDI.FT_STATUS.FT_OK)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                        return false;
                    }
                    DataFetched = true;
                    break;
                }
            }                
            while ((System.Environment.TickCount - StartConfirmationTime) <= 5000);
            if (!DataFetched)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
                return false;
            }
           



            // The caller's array reference is replaced with a fresh 512-byte copy, leaving
            // ReceiveBuffer free for the next command.
            buffer = new byte[FLASH_BUFFER_SIZE];
            Buffer.BlockCopy(ReceiveBuffer, 0, buffer, 0, FLASH_BUFFER_SIZE);

            return (DataFetched);
        }

        bool IConveyor.Scan()
        {
            Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;
            // TicksReceived is cleared first, so an early failure here leaves no stale batch count
            // behind.
            r.DataBuffer.TicksReceived = 0;

            uint FTAvailableBytes = 0;
            if (ftdi.GetRxBytesAvailable(ref FTAvailableBytes) != FTDI.FT_STATUS.FT_OK)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                return false;
            }


            // More waiting bytes than DataIn can hold is reported as Overflow, and no ticks are
            // marked ready.
            if (FTAvailableBytes > r.DataBuffer.DataIn.Length)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.Overflow);
                return false;
            }
            int TickByteCount = r.InputHardwareChannelCountInternal * r.DataBuffer.BytesPerTick;
            // Only whole ticks count: with 21 channels at 2 bytes per channel a tick is 42 bytes,
            // so 1000 waiting bytes give 23 ticks.
            int TicksAvail = (int)((double)FTAvailableBytes / TickByteCount);
            int TicksToReceive = 0;
            // Below TicksMin no ticks are offered, and above TicksMax the count is capped.
            // IdleLevel is reset to 0 whenever enough data has arrived.
            if (TicksAvail >= r.DataBuffer.TicksMin)
            {
                TicksToReceive = TicksAvail;
                if (TicksToReceive > r.DataBuffer.TicksMax)
                    TicksToReceive = r.DataBuffer.TicksMax;
                (Description.Resource as Resource_MultiChannel).IdleLevel = 0;
            }

            // Grab later caps its read at TicksReady; a false return means fewer than TicksMin
            // whole ticks were waiting.
            r.DataBuffer.TicksTotalReady = 0;
            r.DataBuffer.TicksReady = TicksToReceive;
            return (r.DataBuffer.TicksReady > 0);
        }

        bool IConveyor.Grab(int TicksToGrab)
        {
            Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;

            // Zero means take everything Scan found, and larger requests are clamped to
            // TicksReady. Anything below TicksMin is refused with false.
            if (TicksToGrab == 0)
                TicksToGrab = r.DataBuffer.TicksReady;
            else
                if (TicksToGrab > r.DataBuffer.TicksReady)
                    TicksToGrab = r.DataBuffer.TicksReady;

            if (TicksToGrab < r.DataBuffer.TicksMin)
                return false;

            int IHCC = r.InputHardwareChannelCountInternal;
            int BPT = r.DataBuffer.BytesPerTick;

            // Example: 10 ticks with 21 channels at 2 bytes each request 420 bytes.
            uint bytesToRead = (uint)(TicksToGrab * r.InputHardwareChannelCountInternal * r.DataBuffer.BytesPerTick);
            int T0 = Environment.TickCount;
            // Loops until Read returns at least one byte or 1000 ms pass. Read failures and the
            // timeout record an error code but still return true.
            while (true)
            {

                if (ftdi.Read(r.DataBuffer.DataIn, bytesToRead, ref BytesActuallyProcessed) != FTDI.FT_STATUS.FT_OK)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                    return true;
                }
                else
                {
                    if (BytesActuallyProcessed > 0)
                        break;
                    if (Environment.TickCount - T0 > 1000)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
                        return true;
                    }
                }
            }

            // Partial ticks are dropped by integer division: 430 bytes at 42 bytes per tick count
            // as 10 ticks.
            int TicksReceivedEx = (int)BytesActuallyProcessed / (r.InputHardwareChannelCountInternal * r.DataBuffer.BytesPerTick);
            r.DataBuffer.TicksReceived = TicksReceivedEx;
            // While startup ticks remain to be skipped, the counter is reduced by this batch and
            // the batch count is zeroed, so Transform decodes nothing.
            if (r.DataBuffer.TicksWaitingToSkip > 0)
            {
                r.DataBuffer.TicksWaitingToSkip -= r.DataBuffer.TicksReceived;
                r.DataBuffer.TicksReceived = 0;
            }
            (this as IConveyor).Transform();
            // A TickMiss from Transform triggers resynchronisation. SkipTicks may decode realigned
            // ticks itself, but TicksReceived is zeroed afterwards.
            if (HALError.CoreCode == HALCoreErrorCode.TickMiss)
            {
                SkipTicks();                
                r.DataBuffer.TicksReceived = 0;
            }

            return true;
        }

        bool IConveyor.UpdateServiceData()
        {
            Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;
            // Only impedance runs do work here: values are refreshed from ImpBuffer, the front LED
            // is enabled, and the LED frame is updated.
            if (r.DataType == InputDataType.Impedance)
            {
                UpdateImpedanceServiceData(ImpBuffer, r);
                r.FrontLedEnabled = true;
                UpdateLedStates(r);
            }
            return true;
        }

        /// <summary>
        /// In EEG_10_32_USB_USER_PROTOCOL mode this recomputes each electrode LED and the four
        /// front LED bits from the impedance threshold. It sends a frame only when at least one of
        /// them changed since the last call.
        /// </summary>
        void UpdateLedStates(Resource_MultiChannel Resource )
        {            
            byte NewFrontLedState = 0;
            bool SendLedStates = false;
            if (Resource.FrontLedEnabled && (Description.ProtocolMode == ProtocolMode.EEG_10_32_USB_USER_PROTOCOL))
            {
                if (Resource.ImpedanceArray == null)
                    return;
                float thv = Resource.FrontLedThesholdValue;

                // A front LED bit is set only when the threshold equals exactly 5, 10, 20 or 40
                // (bits 0 to 3): 10 gives 2, while 15 gives 0.
                if (Resource.FrontLedEnabled)
                    NewFrontLedState = (byte)(((thv == 5) ? 1 : 0) | ((thv == 10) ? 2 : 0) | ((thv == 20) ? 4 : 0) | ((thv == 40) ? 8 : 0));

                bool SFLSDetected = false;

                if (OldFrontLedState != NewFrontLedState)
                {
                    SFLSDetected = true;
                }
                // Electrodes with a negative LedIndex are ignored. An LED is lit only when the
                // electrode's value exceeds the threshold and the electrode is in the montage; any
                // LED change, or a change in the front bits, triggers a send.
                foreach (ImpedanceElement ie in Resource.ImpedanceArray)
                {
                    if (ie.LedIndex >= 0)
                    {                                                                        
                        byte OldLedState = ie.LedState;
                        bool Fail = ie.ResultValue > thv;
                        ie.LedState = (byte)((Fail && ie.PresentInMontage )? 1 : 0);
                        if (OldLedState != ie.LedState)
                            SFLSDetected = true;
                       
                    }
                }
                SendLedStates = SFLSDetected;

            }
            if (SendLedStates)
            {
                // This flag keeps PowerUp from sending while this frame occupies SendBuffer.
                SendingLedState = true;
                int SendIndex = 0;
                // Each non-trigger electrode with a hardware code contributes a pair: 0x40 ORed
                // with its code, then 0x80 plus its 0 or 1 LED state.
                foreach (ImpedanceElement ie in Resource.ImpedanceArray)
                {
                    if (UIDDefaultsEx.GetType(ie.LogicalUID) != UTID.Trigger)
                    {
                        int Phys = Resource.GetUIDHardwareCode(ie.LogicalUID, InputDataType.Impedance);
                        if (Phys != -1)
                        {
                            SendBuffer[SendIndex++] = (byte)(0x40 | Phys);
                            SendBuffer[SendIndex++] = (byte)(0x80 + ie.LedState);
                        }
                    }
                }
                // Four fixed pairs, 0x7C to 0x7F, carry front bits 0 to 3. With threshold 10 only
                // the 0x7D pair gets 0x81, and the other three get 0x80.
                SendBuffer[SendIndex++] = 0x7C;
                SendBuffer[SendIndex++] = (byte)(0x80 + ((NewFrontLedState & 0x1) > 0 ? 1 : 0));
                SendBuffer[SendIndex++] = 0x7D;
                SendBuffer[SendIndex++] = (byte)(0x80 + ((NewFrontLedState & 0x2) > 0 ? 1 : 0));
                SendBuffer[SendIndex++] = 0x7E;
                SendBuffer[SendIndex++] = (byte)(0x80 + ((NewFrontLedState & 0x4) > 0 ? 1 : 0));
                SendBuffer[SendIndex++] = 0x7F;
                SendBuffer[SendIndex++] = (byte)(0x80 + ((NewFrontLedState & 0x8) > 0 ? 1 : 0));
                

                OldFrontLedState = NewFrontLedState;
                BytesToSend = SendIndex;
                SendData(false, false);

                SendingLedState = false;
                
            }
        }


        /// <summary>
        /// SkipTicks resynchronises the stream after a TickMiss. In EEG_10_32_USB_USER_PROTOCOL
        /// mode it searches for the 0x55 marker and decodes three realigned ticks; in the other
        /// modes it discards one byte.
        /// </summary>
        void SkipTicks()
        {
            if (Description.ProtocolMode == ProtocolMode.EEG_10_32_USB_USER_PROTOCOL)
            {
            
                int StartTimeOut = Environment.TickCount;
                int TStartIndex = -1;
                uint TickTransfer = 0;

                Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;
                // Here BytesPerTick is the whole tick size (channels times bytes per channel),
                // unlike DataBuffer.BytesPerTick. Three ticks are read at once so that a marker
                // and its repeat one tick later fit in a single read.
                int BytesPerTick = r.InputHardwareChannelCountInternal * r.DataBuffer.BytesPerTick;


                uint NeededTicks = 3;
                uint NeededBytes = (uint)(BytesPerTick * NeededTicks);

                byte[] b = new byte[NeededBytes];
                uint BytesToRead = NeededBytes;

                do
                {
                    if (ftdi.GetRxBytesAvailable(ref AvailableForRead) != FTDI.FT_STATUS.FT_OK)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                        return;
                    }
                    if (AvailableForRead >= BytesToRead)
                    {

                        if (ftdi.Read(b, BytesToRead, ref BytesActuallyProcessed) == FTDI.FT_STATUS.FT_OK)
                        {
                            // A 0x55 at index i marks a tick starting at i - 1, matching
                            // Transform's check of the second byte of channel 0. TStartIndex keeps
                            // the latest candidate, and the scan stops early only when the byte
                            // one tick further on is also 0x55.
                            for (int i = 1; i < BytesToRead; i++)
                            {
                                if (b[i] == 0x55)
                                {
                                    TStartIndex = i - 1;
                                    int CheckTimingIndex = i + BytesPerTick;
                                    if (CheckTimingIndex >= BytesToRead)
                                        continue;
                                    if (b[CheckTimingIndex] == 0x55)
                                        break;
                                }
                            }
                            // Reads that contain no marker are discarded, and another three ticks
                            // are read, for up to 2000 ms in total.
                            if (TStartIndex != -1)
                                break;

                        }
                    }
                }
                while ((Environment.TickCount - StartTimeOut) <= 2000);

                if (TStartIndex == -1)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
                    return;
                }


                if (TStartIndex != -1)
                {
                    
                    // Example: with 42-byte ticks, 126 bytes are read. A start at index 10 keeps
                    // 116 bytes, which move to the front of DataIn, and 10 more are read to
                    // complete exactly three ticks.
                    int SizeToFix = (int)BytesToRead - TStartIndex;

                    for (int i = 0; i < SizeToFix; i++)
                        r.DataBuffer.DataIn[i] = b[i + TStartIndex];
                    TickTransfer = (uint)SizeToFix;

                    if (SizeToFix != NeededBytes)
                    {
                        BytesToRead = NeededBytes - (uint)SizeToFix;
                        StartTimeOut = Environment.TickCount;
                        bool RestFetched = false;
                        do
                        {
                            if (ftdi.GetRxBytesAvailable(ref AvailableForRead) != FTDI.FT_STATUS.FT_OK)
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                                return;
                            }
                            if (AvailableForRead >= BytesToRead)
                            {
                                if (ftdi.Read(b, BytesToRead, ref BytesActuallyProcessed) == FTDI.FT_STATUS.FT_OK)
                                {
                                    for (int i = 0; i < BytesToRead; i++)
                                        r.DataBuffer.DataIn[i + TickTransfer] = b[i];
                                    TickTransfer += BytesToRead;
                                    RestFetched = true;
                                    break;
                                }
                                else
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                                    return;
                                }
                            }
                        }
                        while ((Environment.TickCount - StartTimeOut) <= 2000);
                        if (!RestFetched)
                        {
                            HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
                            return;
                        }
                    }

                    // TickTransfer now equals three ticks' worth, so Transform decodes three
                    // realigned ticks straight away.
                    r.DataBuffer.TicksReceived = (int)TickTransfer / BytesPerTick;
                    (this as IConveyor).Transform();




                }
            }
            else
            {
                // The other modes resynchronise by discarding a single byte, which shifts the next
                // read by one byte. Each later TickMiss in Grab drops one more byte.
                uint RA = 1;
                bool Fetched = false;
                int StartTimeOut = Environment.TickCount;
                do
                {
                    if (ftdi.GetRxBytesAvailable(ref AvailableForRead) != FTDI.FT_STATUS.FT_OK)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                        return;
                    }
                    if (AvailableForRead >= RA)
                    {

                        if (ftdi.Read(ReceiveBuffer, RA, ref BytesActuallyProcessed) == FTDI.FT_STATUS.FT_OK)
                        {
                            Fetched = true;
                            break;
                        }
                        else
                        {
                            HALError.AssignCoreCode(HALCoreErrorCode.ReadFail);
                            return;
                        }
                    }
                }
                while ((Environment.TickCount - StartTimeOut) <= 2000);
                if (!Fetched)
                    HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
                
            }
        }



        /// <summary>
        /// Decodes TicksReceived ticks from DataIn into DataOut, where tick i owns slots i*IHCE to
        /// i*IHCE + IHCE - 1. Hardware channel j goes to slot i*IHCE + j, and the last slot of each
        /// tick holds status or event bits. A failed alignment check returns false with TickMiss at
        /// once, leaving earlier ticks already written.
        /// </summary>
        bool IConveyor.Transform()
        {
            Resource_MultiChannel r = Description.Resource as Resource_MultiChannel;
            int TicksReceivedEx = r.DataBuffer.TicksReceived;
            int IHCC = r.InputHardwareChannelCountInternal;
            int IHCE = r.InputHardwareChannelCountExternal;

            int LogicalResultIndex = 0;
            int psl = r.DataBuffer.DataOut.Length;

            if (Description.ProtocolMode == ProtocolMode.EEG_10_32_USB_USER_PROTOCOL)
            {
                for (int i = 0; i < TicksReceivedEx; i++)
                {
                    for (int j = 0; j < IHCC; j++)
                    {
                        // Each channel takes two bytes, and channel 0 is a status byte T followed
                        // by the 0x55 marker.
                        int HardwareIndex = (i * IHCC + j) * 2;
                        if (j == 0)
                        {
                            byte T = (byte)(r.DataBuffer.DataIn[HardwareIndex]);
                            
                            if (r.DataBuffer.DataIn[HardwareIndex + 1] != 0x55)
                            {
                                if (r.Keyboard != null)
                                {

                                    r.Keyboard.Clear();
                                }
                                HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                return false;
                            }
                            // Bits 5 and 6 of T give the supply mode unless the resource has a
                            // static power source; for example, T = 0x43 gives ContinuousMode.
                            if (!Description.Resource.PowerMode.IsStaticPowerSource())
                            {
                                PowerSupplyMode NPSM = PowerSupplyMode.Undefined;
                                switch (T & 0x60)
                                {
                                    case 0: NPSM = PowerSupplyMode.BatteryOn;
                                        break;
                                    case 0x20: NPSM = PowerSupplyMode.BatteryOff;
                                        break;
                                    case 0x40: NPSM = PowerSupplyMode.ContinuousMode;
                                        break;
                                    case 0x60: NPSM = PowerSupplyMode.CableMode;
                                        break;
                                }
                                Description.SetPowerSupplyMode(NPSM, false);
                            }

                            if (r.Keyboard != null)
                                r.Keyboard.CheckKeyStates(T);
                            // The low three bits of T go into the tick's last slot, so T = 0x43
                            // stores 3.
                            LogicalResultIndex = (i + 1) * IHCE - 1;
                            if (LogicalResultIndex < psl)
                                r.DataBuffer.DataOut[LogicalResultIndex] = T & 7;

                        }
                        else
                        {
                            // Data channels are big-endian signed 16-bit samples: the bytes 0xFF
                            // 0xFE give -2.
                            short V = (short)((r.DataBuffer.DataIn[HardwareIndex] << 8) + r.DataBuffer.DataIn[HardwareIndex + 1]);
                            r.DataBuffer.DataOut[i * IHCE + j] = V;

                        }
                    }
                }
            }
            else if (Description.ProtocolMode == ProtocolMode.EEG_USB_CLASSIC)
            {
                if (r.DataType == InputDataType.UInt16)
                {

                    for (int i = 0; i < TicksReceivedEx; i++)
                    {
                        for (int j = 0; j < IHCC; j++)
                        {
                            // Classic data words are four bytes, little-endian. Bits 24 to 26
                            // serve as an alignment check: they must be zero on channel 0 and
                            // nonzero on every other channel.
                            int HardwareIndex = (i * IHCC + j) * 4;
                            uint V =
                                ((uint)r.DataBuffer.DataIn[HardwareIndex + 3] << 24) +
                                ((uint)r.DataBuffer.DataIn[HardwareIndex + 2] << 16) +
                                ((uint)r.DataBuffer.DataIn[HardwareIndex + 1] << 8) +
                                ((uint)r.DataBuffer.DataIn[HardwareIndex]);


                            long LogicalResultIndex3 = IHCE * (i + 1) - 1;
                            if (j == 0)
                            {

                                if ((V & 0x07000000 ) != 0)
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;
                                }
                                else
                                {
                                    // Channel 0 clears the tick's event slot before any flag bits
                                    // are ORed into it.
                                    if(LogicalResultIndex3 < psl)
                                        r.DataBuffer.DataOut[LogicalResultIndex3] = (int)(0);
                                }
                            }
                            else
                            {
                                if ((V & 0x07000000) == 0)
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;
                                }
                            }

                            // Bit 31 sets event bit 0 only on the first word that has it after a
                            // word that did not. The edge state is tracked per word across all
                            // channels and carries into the next Transform call.
                            if ((V & 0x80000000) > 0)
                            {
                                if (!StimEventEncountered)
                                {
                                    if(LogicalResultIndex3 < psl)
                                        r.DataBuffer.DataOut[LogicalResultIndex3] = (r.DataBuffer.DataOut[LogicalResultIndex3] | 0x1);
                                    StimEventEncountered = true;
                                }

                            }
                            else
                                StimEventEncountered = false;





                            if (LogicalResultIndex3 < psl)
                            {
                                // Bits 28 and 29 are active low: a clear bit 28 sets event bit 1,
                                // and a clear bit 29 sets event bit 2.
                                if ((V & 0x10000000) == 0)
                                    r.DataBuffer.DataOut[LogicalResultIndex3] = r.DataBuffer.DataOut[LogicalResultIndex3] | 2;
                                if ((V & 0x20000000) == 0)
                                    r.DataBuffer.DataOut[LogicalResultIndex3] = r.DataBuffer.DataOut[LogicalResultIndex3] | 4;
                            }




                            // The low 24 bits are sign-extended by a left shift and an arithmetic
                            // right shift of 8, then negated, so a low part of 0x000005 gives -5
                            // and 0xFFFFFF gives 1.
                            int LogicalCode = -(((int)V << 8) >> 8);
                            LogicalResultIndex = i * IHCE + j;
                            if (LogicalResultIndex < psl)
                                r.DataBuffer.DataOut[LogicalResultIndex] = LogicalCode;

                        }

                    }
                    // After the whole batch, each tick's event slot is passed through the delay
                    // buffer and replaced with the value it returns.
                    if (EventBuffer != null)
                        for (int i = 0; i < TicksReceivedEx; i++)
                        {
                            long PHI = IHCE * (i + 1) - 1;
                            if (PHI < psl)
                                r.DataBuffer.DataOut[PHI] = (int)EventBuffer.Get((uint)r.DataBuffer.DataOut[PHI]);
                        }
                }
                else
                {
                    // Classic impedance data are big-endian 16-bit words whose bit 0 is set only
                    // on channel 0. The value is the word shifted right by 2 with its sign kept,
                    // so 0x0105 on channel 0 gives 65.
                    for (int i = 0; i < TicksReceivedEx; i++)
                    {
                        for (int j = 0; j < IHCC; j++)
                        {
                            int HardwareIndex = (i * IHCC + j) * 2;
                            short V =
                                (short)((r.DataBuffer.DataIn[HardwareIndex] << 8) + r.DataBuffer.DataIn[HardwareIndex + 1]);

                            if (j == 0)
                            {
                                if ((V & 0x0001) != 0x0001)
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;
                                }
                            }
                            else
                            {
                                if ((V & 0x0001) != 0)
                                {
                                    HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                    return false;                                  
                                }
                            }


                            int LogicalCode = (short)(V >> 2);
                            LogicalResultIndex = i * IHCE + j;
                            if (LogicalResultIndex < psl)
                                r.DataBuffer.DataOut[LogicalResultIndex] = LogicalCode;

                        }
                    }
                }
            }
            else if (Description.ProtocolMode == ProtocolMode.EEG_USB_NEW)
            {
                for (int i = 0; i < TicksReceivedEx; i++)
                {
                    for (int j = 0; j < IHCC; j++)
                    {
                        int HardwareIndex = (i * IHCC + j) * 2;
                        if (j == 0)
                        {
                            // In this mode the 0x55 marker is the second byte and the status byte
                            // TM is the first.
                            byte T = (byte)(r.DataBuffer.DataIn[HardwareIndex + 1]);
                            byte TM = (byte)(r.DataBuffer.DataIn[HardwareIndex]);
                            if (r.DataBuffer.DataIn[HardwareIndex + 1] != 0x55)
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                                return false;
                            }
                            // Bit 5 of TM chooses between the two battery modes on every tick.
                            PowerSupplyMode PSMS;
                            if ((TM & 0x20) > 0)//2 V
                                PSMS = PowerSupplyMode.BatteryOff;
                            else //5V
                                PSMS = PowerSupplyMode.BatteryOn;
                            Description.SetPowerSupplyMode(PSMS, false);


                            // The status code keeps TM bits 0 and 1, takes bit 2 from TM bit 4,
                            // then inverts bits 1 and 2. Example: TM = 0x13 gives 0b011, TM bit 4
                            // makes it 0b111, and the two inversions leave 1.
                            byte CC = (byte)(TM & 0x07);
                            CC = (byte)(CC & ~0x4);
                            if ((TM & 0x10) > 0)
                                CC |= 0x4;
                            CC ^= 0x2;
                            CC ^= 0x4;


                            LogicalResultIndex = ((i + 1) * IHCE) - 1;

                            if (LogicalResultIndex < psl)
                                r.DataBuffer.DataOut[LogicalResultIndex] = CC;

                        }
                        else
                        {
                            
                            // UInt16 data are stored negated. Other data types store (V >> 1) / 3,
                            // so V = 300 gives 50.
                            short V = (short)((r.DataBuffer.DataIn[HardwareIndex] << 8) + r.DataBuffer.DataIn[HardwareIndex + 1]);
                            LogicalResultIndex = i * IHCE + j;
                            if (LogicalResultIndex < psl)
                                if (r.DataType == InputDataType.UInt16)
                                    r.DataBuffer.DataOut[LogicalResultIndex] = -V;
                                else
                                    r.DataBuffer.DataOut[LogicalResultIndex] = (short)((V >> 1) / 3);
                        }
                    }
                }

            }
            return true;
        }
    }
}
