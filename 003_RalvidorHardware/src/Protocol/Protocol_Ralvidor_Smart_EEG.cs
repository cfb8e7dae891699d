/*
 * Runs a Smart EEG device through a SmartCoreBase core, covering power and battery status, device
 * setup, stimulation, firmware upload, impedance thresholds and Wi-Fi access point settings. Most
 * operations cast Core to SmartCoreBase, send a device command and wait with a timeout for a
 * confirm or info packet; when the cast gives null, they do nothing or fail.
 * SetupDeviceSpecificParameters prepares the keyboard, channel arrangement, stimulation, power
 * mode, sampling frequency and impedance probing. A firmware upload runs Check, then Init, then
 * Send once per chunk, then DeInit. UpdateThreshold pushes the front LED threshold to the device
 * only when it changes.
 */
using System;

using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
    using HAL = HardwareControlLibrary;
    using Ralvidor.Essentials.Smart;
    using Ralvidor.Hardware.Protocol.Smart;

    /// <summary>
    /// Smart EEG device specific protocol implementation class.
    /// </summary> 
    internal class Protocol_Ralvidor_Smart_EEG : Protocol_Smart_Advanced, IConnectable, IPowerable, IFirmwareUpdater, IConveyor, IStimulationController, IWifiConnectable
    {
        /// <summary>
        /// Byte codes starting at 0x80: one success value followed by six failure causes.
        /// </summary>
        private enum WifiError : byte
        {
            OK                          = 0x80,
            AP_NOT_FOUND                = 0x81,
            ABORTED                     = 0x82,
            CONNECTION_TIMEOUT          = 0x83,
            CONNECTION_REJECTED_BY_AP   = 0x84,
            CONNECTION_AUTH_FAILURE     = 0x85,
            CONNECTION_ATTEMPT_ERROR    = 0x86
        };


        /// <summary>
        /// Each key code is a single bit: bit 25 for threshold up, bit 26 for threshold down and
        /// bit 27 for switch.
        /// </summary>
        private const uint ButtonThresholdUpCode = 0x02000000;
        private const uint ButtonThresholdDownCode = 0x04000000;
        private const uint ButtonSwitchCode = 0x08000000;

        /// <summary>
        /// FW file header size.
        /// </summary>
        private const int HEADER_SIZE = 256;
        /// <summary>
        /// FW file block size.
        /// </summary>
        private const int BLOCK_SIZE = 2048;

        /// <summary>
        /// Protocol_Ralvidor_Smart constructor.
        /// </summary>
        public Protocol_Ralvidor_Smart_EEG(DeviceDescription Description) : base(Description)
        {
            // The intervals and buffer length are set, and the vendor validated, only for a
            // multichannel resource.
            if (Description.Resource is Resource_MultiChannel)
            {
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 1000;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 500;
                (Description.Resource as Resource_MultiChannel).DataBuffer.SetDefaultLength();

                ValidateVendor_(Description);
            }
        }

        #region IPowerable
        /// <summary>
        /// Turn power on.
        /// </summary>  
        public bool PowerOn()
        {
            // Power on and power off send nothing and always succeed.
            return true;
        }

        /// <summary>
        /// Turn power off.
        /// </summary>  
        public bool PowerOff()
        {
            return true;
        }

        /// <summary>
        /// PowerUp.
        /// </summary>  
        public bool PowerUp()
        {
            // Power-up writes one zero byte to the core and reports success whatever the write
            // returns.
            Core.Write(new byte[1], 1);
            return true;
        }
        #endregion

        /// <summary>
        /// Asks for battery information and waits up to 3000 ms. The filter accepts either a
        /// confirm or a DC_CAPACITY info packet, but only an info packet fills the status and
        /// returns true. A bare confirm, no answer or a non-Smart core returns false.
        /// </summary>
        protected bool UpdateInfoBattery(InternalParametersStatus status, Resource_MultiChannel Resource)
        {
            SmartCoreBase C = (this.Core as SmartCoreBase);
            if (C != null)
            {
                IsPacketValid _isPacketValid = (p_) =>
                {
                    return SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.DC_CAPACITY);
                };
                PacketBase p = C.ExecuteCommand_(SmartConst.DeviceCommand.GetBatteryInfo, null, _isPacketValid, true, true, 3000);
                PacketInfoEx packet = p as PacketInfoEx;
                if (packet != null)
                {
                    status.BatteryAvailable = true;
                    status.BatteryPercent = packet.BatteryPercents;
                    return true;
                }
            }
            return false;
        }

        protected override bool UpdateInternalParametersStatus(Resource_MultiChannel Resource)
        {
            if (Description.ParamStatus == null)
                Description.ParamStatus = new InternalParametersStatus();
            bool res = false;
            // Status is gathered only in Smart24BitUSB mode; other modes set ParamStatus to null
            // and report success.
            if (Description.ProtocolMode == Ralvidor.Essentials.ProtocolMode.Smart24BitUSB)
            {
                bool resBattery = UpdateInfoBattery(Description.ParamStatus, Resource);
                // Whether the battery query failed is passed to UpdateInfoExt, and its result
                // alone becomes the return value.
                res = UpdateInfoExt(Description.ParamStatus, Resource, !resBattery);

                Description.ParamStatus.StorageAvailable = false;
                byte x = Resource.GetPowerSupplyMode();
                // BatteryAvailable is overwritten from the ExternalUSB bit of the power-supply
                // mode, replacing the value UpdateInfoBattery set.
                Description.ParamStatus.BatteryAvailable = ((x & (byte)PowerSupplyMode.ExternalUSB) > 0);
            }
            else
            {
                Description.ParamStatus = null;
                res = true;
            }
            return res;
        }

        protected override bool SetupDeviceSpecificParameters()
        {
            //Resource
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            #region Keyboard init
            Resource.Keyboard = new DeviceKeyboard();
            // The chatter count is one hundredth of the sampling rate. Example: 500 Hz gives 5.
            Resource.Keyboard.ChatterCount = (int)(Resource.EmitterFactory.SamplingFrequency / 100.0);
            Resource.Keyboard.AddKey(KeyCode.ThresholdDown, ButtonThresholdDownCode);
            Resource.Keyboard.AddKey(KeyCode.ThresholdUp, ButtonThresholdUpCode);
            #endregion

            // Each UID gets a position number. EEG channels run in reversed groups of four
            // (Ch_1..Ch_4 map to 3, 2, 1, 0 and Ch_5..Ch_8 to 7, 6, 5, 4). Ch_21 and Ch_22 take 21
            // and 20, EMG1 and ECG take 23 and 22, E1 and E2 take 27 and 26, and SyncMarker takes
            // 32.
            uidarrange = new UIDArrange[]{ 
                /*EEG1*/new UIDArrange( UID.EEG_Ch_1,    3),
                /*EEG2*/new UIDArrange( UID.EEG_Ch_2,    2),
                /*EEG3*/new UIDArrange( UID.EEG_Ch_3,    1),
                /*EEG4*/new UIDArrange( UID.EEG_Ch_4,    0),
                /*EEG5*/new UIDArrange( UID.EEG_Ch_5,    7),
                /*EEG6*/new UIDArrange( UID.EEG_Ch_6,    6),
                /*EEG7*/new UIDArrange( UID.EEG_Ch_7,    5),
                /*EEG8*/new UIDArrange( UID.EEG_Ch_8,    4),
                /*EEG9*/new UIDArrange( UID.EEG_Ch_9,    11),
                /*EEG10*/new UIDArrange( UID.EEG_Ch_10,  10),
                /*EEG11*/new UIDArrange( UID.EEG_Ch_11,  9),
                /*EEG12*/new UIDArrange( UID.EEG_Ch_12,  8),
                /*EEG13*/new UIDArrange( UID.EEG_Ch_13,  15),
                /*EEG14*/new UIDArrange( UID.EEG_Ch_14,  14),
                /*EEG15*/new UIDArrange( UID.EEG_Ch_15,  13),
                /*EEG16*/new UIDArrange( UID.EEG_Ch_16,  12),
                /*EEG17*/new UIDArrange( UID.EEG_Ch_17,  19),
                /*EEG18*/new UIDArrange( UID.EEG_Ch_18,  18),
                /*EEG19*/new UIDArrange( UID.EEG_Ch_19,  17),
                /*EEG20*/new UIDArrange( UID.EEG_Ch_20,  16),
                /*EMG1*/new UIDArrange( UID.EMG1,        23),
                /*ECG*/new UIDArrange( UID.ECG,          22),
                /*REF*/new UIDArrange( UID.EEG_Ch_21, 21),
                /*GND*/new UIDArrange( UID.EEG_Ch_22, 20),
                /*Events*/new UIDArrange( UID.E1,       27), 
                /*E2*/new UIDArrange( UID.E2,           26),
                /*SyncMarker*/new UIDArrange( UID.SyncMarker, 32)};


            //Stimulation
            threshold = -1;
            // threshold was just reset to -1, so the next UpdateThreshold sends any nonzero front
            // LED value. Stimulation is initialised only for resource version 0x063 and otherwise
            // stays disabled.
            SmartSyncModeStimulationEnabled = false;
            if (Resource.Version == 0x063)
            {
                SmartSyncModeStimulationEnabled = InitializeStimulation();
            }

            EventsEnabled = true;
            // The four Bluetooth classes run on internal battery. Every other class is treated as
            // mains powered and shows 100 percent when a status object exists.
            if (Description.ProtocolClass == ProtocolClass.RALVIDOR_SMART_EEG_BT ||
                Description.ProtocolClass == ProtocolClass.RALVIDOR_SMART_EEG_BT2 ||
                Description.ProtocolClass == ProtocolClass.RALVIDOR_SMART_EEG_BT3 ||
                Description.ProtocolClass == ProtocolClass.RALVIDOR_SMART_EEG_BT_3161)
            {
                Description.SetPowerSupplyMode(CommonData.PowerSupplyMode.InternalBattery, true);
            }
            else
            {
                Description.SetPowerSupplyMode(CommonData.PowerSupplyMode.ACNetwork, true);
                if (Description.ParamStatus != null)
                    Description.ParamStatus.BatteryPercent = 100;
            }
            
            // A failed sampling-frequency setup aborts the whole setup. After it succeeds,
            // impedance probing is set up only when supported and the firmware is at least 4.24:
            // 4.23 skips it, while 4.24 or 5.0 uses it.
            if (!SetupSamplingFrequency(Resource))
                return false;

            // Imp allocation
            if (Resource.IsImpedanceAlternateProbingSupported && (Resource.FirmwareVersionMajor > 4 || (Resource.FirmwareVersionMajor == 4 && Resource.FirmwareVersionMinor >= 24)))
                SetupImpedanceProbingMode();

            return true;
        }

        bool IStimulationController.SetStimulation(StimulationSettings settings)
        {
            // Version 0x063 devices go through the common stimulation path, and its result is
            // returned.
            if((Description.Resource as Resource_MultiChannel).Version == 0x063)
                return SetStimulationCommon(settings);

            // The Stim command is sent only when no aux type is set, and the method returns true
            // even when nothing was sent.
            if (settings.StimAuxType == 0x00 || settings.StimAuxType == StimulationAuxType.None)
            {
                byte freq = StimOperations.GetStimFreqCode(settings.Frequency);
                byte power = StimOperations.GetStimPowerCode(settings.Power, settings.SamplingFrequency);
                byte mode = StimOperations.GetStimModeCode(settings.Mode);
                byte pattern = StimOperations.GetStimPatternCode(settings.Pattern);

                SmartCoreBase C = (this.Core as SmartCoreBase);
                // The three command bytes are frequency, power, and one byte merging the mode and
                // pattern codes by bitwise OR.
                if (C != null)
                    C.SendDeviceCommand(SmartConst.DeviceCommand.Stim, new byte[] { (byte)freq, (byte)power, (byte)((byte)mode | (byte)pattern) });
            }
            return true;
        }

        #region IFirmwareUpdater
        private byte GetBlockAmount(byte[] _buffer)
        {
            // The block count is the byte at offset 8 of the firmware file; a null buffer counts
            // as zero blocks.
            return _buffer != null ? _buffer[0x08] : (byte)0;
        }

        /// <summary>
        /// FW Check.
        /// </summary> 
        bool IFirmwareUpdater.Check(byte[] _buffer)
        {
            // A null buffer passes the check, which matches Init, where null means reset.
            if (_buffer != null)
            {
                SignatureType st = GetSignatureType(_buffer);
                if (st != SignatureType.BT && st!= SignatureType.WF)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.FW_SignatureFail);
                    return false;
                }
                byte blocks = GetBlockAmount(_buffer);
                // The file must be exactly a 256-byte header plus two 2048-byte halves per block.
                // Example: 3 blocks need 256 + 3 × 4096 = 12544 bytes.
                if (_buffer.Length != HEADER_SIZE + blocks * BLOCK_SIZE * 2)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.FW_FileLengthFail);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// FW Init. 
        /// </summary> 
        bool IFirmwareUpdater.Init(byte[] _buffer, ref int Count, ref int Index)
        {
            SmartCoreBase C = (this.Core as SmartCoreBase);
            if (C == null) return false;
            // Pending input is purged first so that an old confirm cannot be taken as the answer.
            C.Purge();

            //Buffer == null - reset 
            if (_buffer == null) return CommonFirmwareReset(C);
            
            //Start
            if (!CommonFirmwareUpdateStart(C)) return false;
            
            //How many blocks?
            byte blocks = GetBlockAmount(_buffer);
            SmartConst.DeviceCommand COM = SmartConst.DeviceCommand.NotifyDeviceAboutFirmwareSize;
            // The device is told the block count and must confirm that same command within 3000
            // ms.
            PacketConfirm pc = C.ExecuteCommand_(COM, new byte[] { blocks }, (SmartCoreBase.PACKET_CONFIRM), false, true, 3000) as PacketConfirm;
            if (pc == null || pc.Command != COM)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.FW_CommandFail);
                return false;
            }
            // Returns through the refs where the first chunk starts and how long each chunk is:
            // offset 256 and length 4096, which is one block's two halves.
            Index = HEADER_SIZE;
            Count = BLOCK_SIZE * 2;

            return true;
        }

        /// <summary>
        /// FW Send. 
        /// </summary>
        bool IFirmwareUpdater.Send(byte[] buffer, int Count, int Index)
        {
            SmartCoreBase C = (this.Core as SmartCoreBase);
            if (C == null) return false;

            //Create buffer to send
            byte[] B = new byte[Count];
            // Copies Count bytes starting at Index, so Index + Count must stay within the buffer.
            for (int i = 0; i < Count; i++)
            {
                B[i] = buffer[i + Index];
            }

            //send
            C.Purge();
            // The loop waits until the device confirms BlockReceived or Ready, fails on any other
            // confirm, and gives up after about 3 s. A failed write records FW_WriteFail and
            // returns false.
            if (C.Write((byte[])B, Count))
            {
                System.Diagnostics.Stopwatch S = new System.Diagnostics.Stopwatch();
                S.Restart();
                while (true)
                {
                    // Each wait lasts up to 500 ms, and the loop sleeps 10 ms between tries.
                    PacketConfirm pc = C.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
                    if (pc != null)
                    {
                        if (pc.Command == SmartConst.DeviceCommand.BlockReceived || pc.Command == SmartConst.DeviceCommand.Ready)
                            break;
                        HALError.AssignCoreCode(HALCoreErrorCode.FW_CommandFail);
                        return false;
                    }
                    if (S.ElapsedMilliseconds > 3000)
                    {
                        HALError.AssignCoreCode(HALCoreErrorCode.FW_TimeOut_);
                        return false;
                    }
                    System.Threading.Thread.Sleep(10);
                }
            }
            else
            {
                HALError.AssignCoreCode(HALCoreErrorCode.FW_WriteFail);
                return false;
            }
            return true;
        }

        /// <summary>
        /// FW DeInit. 
        /// </summary>
        bool IFirmwareUpdater.DeInit()
        {
            // There is nothing to release after an upload; the call always succeeds.
            return true;
        }
        #endregion

        private void UpdateImpedanceEdge(int ImpEdge)
        {
            SmartCoreBase C = (this.Core as SmartCoreBase);
            if (C != null)
            {
                // The flag is raised during the send so that UpdateThreshold skips while a
                // threshold is in flight, and the finally block clears it even if the send throws.
                SendingNewImpedanceThreshold = true;
                try
                {
                    // The value is clamped to 0..100 before being sent as one byte. Example: 150
                    // is sent as 100, and -5 as 0.
                    if (ImpEdge < 0) ImpEdge = 0; if (ImpEdge > 100) ImpEdge = 100;
                    C.SendDeviceCommand(SmartConst.DeviceCommand.SetImpedanceThr, new byte[] { (byte)ImpEdge });
                }
                finally
                {
                    SendingNewImpedanceThreshold = false;
                }
            }
        }

        private bool SendingNewImpedanceThreshold = false;
        /// <summary>
        /// Keeps the device threshold value.
        /// </summary>
        private int threshold = -1;
        protected override void UpdateThreshold(Resource_MultiChannel Resource)
        {
            // A value is sent only when it is nonzero, differs from the last one and no send is
            // underway. threshold is updated even when no Smart core exists, so that value is not
            // retried.
            if (!SendingNewImpedanceThreshold && threshold != Resource.FrontLedThesholdValue && Resource.FrontLedThesholdValue != 0)
            {
                UpdateImpedanceEdge(Resource.FrontLedThesholdValue);
                threshold = Resource.FrontLedThesholdValue;
            }
        }

        /// <summary>
        /// The info packet must arrive within 3000 ms, followed by an OK confirm within 100 ms.
        /// Only then is settings replaced; otherwise it keeps the value passed in.
        /// </summary>
        public bool ReadAccessPointData(ref WifiSettings settings)
        {
            SmartCoreBase C = (this.Core as SmartCoreBase);
            if (C != null)
            {
                IsPacketValid _isPacketValid = (p_) =>
                {
                    return SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.READ_ACCESS_POINT);
                };
                PacketBase p = C.ExecuteCommand_(SmartConst.DeviceCommand.ReadAccessPoint, null, _isPacketValid, true, true, 3000);
                PacketInfoEx packet = p as PacketInfoEx;
                if (packet != null)
                {
                    PacketConfirm pc = C.GetPacket(SmartCoreBase.PACKET_CONFIRM, 100) as PacketConfirm;
                    if (pc != null && pc.packetType == SmartConst.PacketType.CONFIRM && pc.Status == SmartConst.ConfirmStatus.OK)
                    {
                        settings = packet.Settings;
                        return true;
                    }
                }
            }
            return false;
        }

        public bool WriteAccessPointData(WifiSettings settings)
        {
            bool Result = false;
            SmartCoreBase C = (this.Core as SmartCoreBase);
            if (C != null)
            {
                // Errors, queued packets and unread input are cleared so that the confirm read
                // below belongs to this write.
                C.ClearError();
                C.ClearPacketList(-1);
                C.Purge();
                var contents = settings.GetContents();
                const SmartConst.DeviceCommand Com = SmartConst.DeviceCommand.WriteAccessPoint;
                if(!C.SendDeviceCommand(Com, contents))
                {
                    System.Windows.Forms.MessageBox.Show("WITE. SEND FAIL");
                    return Result;
                }
                // Waits up to 5000 ms. A missing confirm, a confirm for another command or a
                // non-OK status each shows a message box naming the stage and returns false.
                PacketConfirm pc = C.GetPacket(SmartCoreBase.PACKET_CONFIRM, 5000) as PacketConfirm;
                if(pc == null)
                {
                    System.Windows.Forms.MessageBox.Show("WITE. NULL PACKET");
                    return Result;
                }
                if(pc.Command != Com)
                {
                    System.Windows.Forms.MessageBox.Show("WITE. WRONG COMMAND " + pc.Command.ToString());
                    return Result;
                }
                if(pc.Status != SmartConst.ConfirmStatus.OK)
                {
                    System.Windows.Forms.MessageBox.Show("WITE. WRONG Status " + pc.Status.ToString());
                    return Result;
                }
                Result = true;
            }
            return Result;
        }

        /// <summary>
        /// Returns one byte: the device's confirm status, or a SmartCoreErrorCode when no confirm
        /// arrives within 3000 ms, the command cannot be sent, or no Smart core exists.
        /// </summary>
        public byte CheckAccessPointData()
        {
            SmartCoreBase C = (this.Core as SmartCoreBase);
            if (C != null)
            {
                C.ClearError();
                C.ClearPacketList(-1);
                C.Purge();
                const SmartConst.DeviceCommand Com = SmartConst.DeviceCommand.CheckAccessPoint;
                if(C.SendDeviceCommand(Com))
                {
                    IsPacketValid _isPacketValid = (p_) =>
                    {
                        return SmartCoreBase.PACKET_CONFIRM(p_);
                    };
                    PacketConfirm pc = C.GetPacket(_isPacketValid, 3000) as PacketConfirm;
                    if(pc != null)
                    {
                        return (byte)pc.Status;
                    }
                    else return (byte)SmartCoreErrorCode.Responce;
                }
                else return (byte)SmartCoreErrorCode.Command;
            }
            else return (byte)SmartCoreErrorCode.NoCore;
        }
    }
}
