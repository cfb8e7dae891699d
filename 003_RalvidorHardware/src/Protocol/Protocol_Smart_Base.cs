using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Format.Smart;
using Ralvidor.Essentials.Smart;
using Ralvidor.Hardware.LowLevel;
using Ralvidor.Hardware.Protocol.Smart;

namespace Ralvidor.Hardware.Protocol
{
    /// <summary>
    /// Subclasses supply the device-specific steps through the virtual hooks.
    /// SetupDeviceSpecificParameters returns false here, so IConveyor.Setup fails unless a subclass
    /// overrides it, while SetupAccelerometerMode, SetupStandByTimeout, PreStop, UpdateThreshold
    /// and ProcessCoreEvent do nothing beyond returning. The conveyor, switching and identification
    /// members are explicit interface implementations, so they are reached only through those
    /// interfaces, as Grab does with (this as IConveyor).Transform().
    /// </summary>
    internal class Protocol_Smart_Base : Protocol_Cored_Base, IConnectable, ITestSignalSwitcher, IImpedanceSwitcher, IShortable, IDiscriminable, IConveyor
    {
        /// <summary>
        /// When true, SetupGains, SetupImpedanceMode, ShortElectrodes and SetupImpedanceProbingMode
        /// return true at once without sending anything, so the device keeps its present settings.
        /// </summary>
        protected bool FastInit;
        /// <summary>
        /// Chosen by SetupInputMode from the data type, the test-signal state and Density. Start
        /// and SwitchTestSignal send it and accept only a confirm whose Command equals it.
        /// </summary>
        protected SmartConst.DeviceCommand StartCommand;
        /// <summary>
        /// Ticks carried by one signal packet: X1 = 1, X2 = 2, X4 = 4, X8 = 8. ProcessSignalPacket
        /// uses it to spread a packet over ring slots, and Transform uses it to tell primary ticks
        /// (service data decoded) from secondary ones. Transform compares Density with 0, which is
        /// X1.
        /// </summary>
        protected DataDensity Density;
        /// <summary>
        /// Setup sets this only for version 98. Transform then checks packet continuity with the
        /// counter in service word 4 instead of the small sub counter. CreateStreamFactory gives
        /// that version five service channels, so index 4 exists.
        /// </summary>
        protected bool BigCounterEnabled;
        /// <summary>
        /// Meaningful only with BigCounterEnabled, and set when DataCompensationMode is Provided. A
        /// forward jump of the big counter is then filled with zero rows instead of being reported
        /// as a tick miss, and a backward or repeated counter drops the tick.
        /// </summary>
        protected bool AmendsEnabled;
        protected bool EventsEnabled;
        /// <summary>
        /// In NetworkV2 mode, false makes Transform decode three event bits directly from service
        /// word 2; true routes events through EventSP, as in NetworkV1.
        /// </summary>
        protected bool SmartSyncModeStimulationEnabled;
        /// <summary>
        /// Setup clears this, so the first ProcessElectrodeFlagsChange call acts even when the
        /// reported flags equal the stored ones.
        /// </summary>
        protected bool ElectrodeTypeDetected;
        /// <summary>
        /// Hardware indexes of the extra channels, found by SetupExtraModes. -1 means the channel
        /// is absent, which the Involved properties test. Transform writes their values into the
        /// output row at Used * channel count + index.
        /// </summary>
        protected int InfoValueChannelIndex;
        protected int AccelExternalChannelIndex;
        protected int PulseExternalChannelIndex;
        protected int SaturationExternalChannelIndex;
        protected int EventExternalChannelIndex;
        /// <summary>
        /// Passed to Resource.PrepareImpedanceArray during Setup to arrange the impedance elements.
        /// </summary>
        protected UIDArrange[] uidarrange;

        private int UserButton1EchoLength;
        private int UserButton2EchoLength;
        private const int EchoLength = 10;
        /// <summary>
        /// Setup creates it from the sampling frequency and 5. Transform passes the masked event
        /// word through it in NetworkV1 and in NetworkV2 sync stimulation mode.
        /// </summary>
        private DataEventSpreader EventSP;

        //to access sampling frequency, sample property and states
        protected InfoChannelElementArrayOutData InfoChannelArray;

        private bool DebugGains;
        private bool DebugShorts;
        protected bool Running;
        /// <summary>
        /// In milliseconds. Scan keeps pulling signal packets until more than this has elapsed
        /// since the call began, checking after each pull.
        /// </summary>
        private const int ScanTimeOut = 30;
        /// <summary>
        /// Gate for Scan. It is set only after Start gets a valid confirm and is cleared first
        /// thing in Stop, so Scan returns false outside a run.
        /// </summary>
        private bool ScanEnabled;
        /// <summary>
        /// Ticks during which counter mismatches are not flagged as misses. Transform subtracts the
        /// ticks it receives and clamps at 0. After a restart, SwitchTestSignal sets it to a
        /// quarter second of ticks rounded down to a multiple of 16; e.g. 500 Hz gives 125, then
        /// 112.
        /// </summary>
        protected int TickMissIgnoreCounter;

        /// <summary>
        /// Transform moves only between None and SensorAlarm. The state makes the PatientMissing
        /// and SensorOK codes fire once per transition instead of on every pulse tick.
        /// </summary>
        private enum AlarmState
        {
            None = 0,
            SensorAlarm = 1,
            PatientAlarm = 2
        }

        private AlarmState Alarm;

        /// <summary>
        /// Last accepted pulse and saturation. They are held between the sub-counter-7 ticks that
        /// carry them and written into every primary output row.
        /// </summary>
        private short pulseValue;
        private short satValue;
        /// <summary>
        /// 0xFF marks that no state has been seen yet, so the first decoded NetworkV1 card state is
        /// adopted without raising SDCardStateChanged. Setup restores the marker.
        /// </summary>
        private SDCardState CurrentSDState = (SDCardState)0xFF;
        /// <summary>
        /// Referent index decoded for version 97 (device value minus one). SetImpedancesBFB
        /// compares element indexes with it to mark hardware referents. Setup resets it to -1.
        /// </summary>
        private int ReferentIndexLast = -100;
        /// <summary>
        /// Last electrode flags handled by ProcessElectrodeFlagsChange. -1 matches no byte value,
        /// so the first nonzero flags byte after Setup is processed.
        /// </summary>
        private int DryFlagsLast = -1;
        /// <summary>
        /// Impedance decoding state. The cast of -1 marks "not yet classified", and Transform
        /// treats it as WorkingNormal. SetupExtraModes picks the start state, and Transform and
        /// ProcessElectrodeFlagsChange move it.
        /// </summary>
        private ImpedanceProcessingState ImpProcState = (ImpedanceProcessingState)(-1);

        /// <summary>
        /// Sub counter values whose ticks carry battery, accelerometer and ground impedance data,
        /// plus the wrap value and mask of the sub counter. SetupInputConveyorParameters overwrites
        /// all of them per device version, so these initial values matter only before Setup.
        /// </summary>
        protected int BatterySubCounter = 4;
        protected int AccelSubCounter = 6;
        protected int GNDSubCounter = 3;
        protected int TotalSubCounter = 7;
        protected int TotalSubCounterMask = 7;
        /// <summary>
        /// Expected next small and big packet counters. -1 means unsynchronised, so Transform
        /// adopts the next counter it sees instead of comparing.
        /// </summary>
        protected int Req_SmallCounter = -1;
        protected int Req_BigCounter = -1;
        /// <summary>
        /// Divisor that Transform applies after the 8-bit right shift of each sample.
        /// SetupInputMode sets it to 10 in test-signal mode and to 1 otherwise.
        /// </summary>
        protected int DataDivider = 1;
        /// <summary>
        /// Value of service bit 7 (BatteryActive in Transform) at the end of the last Transform, or
        /// -1 after Start. Transform compares against it to detect a change, and SwitchImpedance
        /// turns impedance off only when it is 1.
        /// </summary>
        protected int LastImpedanceOn = -1;

        /// <summary>
        /// Eight-byte patterns that GetSignatureType compares against the start of a buffer.
        /// </summary>
        private static byte[] signature_bt = { (byte)'M', (byte)'I', (byte)'T', (byte)'S', (byte)'A', (byte)'R', (byte)'B', (byte)'T' };
        private static byte[] signature_wf = { (byte)'M', (byte)'I', (byte)'T', (byte)'S', (byte)'A', (byte)'R', (byte)'W', (byte)'F' };
        private static byte[] signature_bfbnxp = { (byte)'B', (byte)'F', (byte)'B', (byte)'N', (byte)'X', (byte)'P', (byte)'0', (byte)'1' };

        private bool SWITCHED;

        //for wireless devices
        protected const int SignatureLength = 8;

        /// <summary>
        /// Result of GetSignatureType; Unknown when no pattern matches.
        /// </summary>
        public enum SignatureType
        {
            Unknown,
            BT,
            WF,
            BFB_NXP
        }

        protected enum DataDensity
        {
            X1,
            X2,
            X4,
            X8
        }

        /// <summary>
        /// The vendor correction runs only for multichannel resources. ParamStatus is cleared so
        /// that UpdateInternalParametersStatus builds a fresh InternalParametersStatus at the next
        /// identification instead of keeping an earlier one.
        /// </summary>
        public Protocol_Smart_Base(DeviceDescription Description) : base(Description)
        {
            if (Description.Resource is Resource_MultiChannel)
            {
                ValidateVendor_(Description);
            }
            Description.ParamStatus = null;
        }

        /// <summary>
        /// Leaves a null description or resource alone. The vendor is overwritten only when the
        /// resource's vendor check reports false; a recognised vendor is kept as is.
        /// </summary>
        protected override void ValidateVendor_(DeviceDescription Description)
        {
            if (Description != null && Description.Resource != null && !Description.Resource.Vendor.IsRalvidor())
            {
                Description.Resource.Vendor = VendorID.Ralvidor;
            }
        }

        /// <summary>
        /// Adjusts the requested link rate, for SmartBLE descriptions only. With SmartAIRMbitMode
        /// 0, the default, RLE1000_1_25M and RLE2000_2M rates are kept, RLE4000_2M is lowered to
        /// RLE2000_2M, and any other value becomes RLE1000_1_25M. A nonzero mode overrides the
        /// request instead: 1000 and 2000 map to their rates, and any other value writes the
        /// current rate back unchanged.
        /// </summary>
        protected override void CheckConnectionDataRate(DeviceDescription DevDesc)
        {
            if (DevDesc.ProtocolClass != ProtocolClass.SmartBLE)
            {
                return;
            }

            LowLevelConnectionDataRate CurrentRate = DevDesc.DataRate;

            if (LowLevel_LibrarySupport.SmartAIRMbitMode == 0)
            {
                if (CurrentRate == LowLevelConnectionDataRate.CdrDefault)
                {
                    // do nothing
                }
                else if (CurrentRate == LowLevelConnectionDataRate.RLE4000_2M)
                {
                    LowLevelConnectionDataRate Rate2M = LowLevelConnectionDataRate.RLE2000_2M;
                    DevDesc.DataRate = Rate2M;
                }
                else if (CurrentRate == LowLevelConnectionDataRate.RLE1000_1_25M ||
                    CurrentRate == LowLevelConnectionDataRate.RLE2000_2M)
                {
                    // do nothing
                }
                else
                {
                    LowLevelConnectionDataRate Rate1M = LowLevelConnectionDataRate.RLE1000_1_25M;
                    DevDesc.DataRate = Rate1M;
                }
            }
            else
            {
                // Example: mode 2000 with a request of RLE4000_2M gives RLE2000_2M, whatever the
                // request was.
                switch (LowLevel_LibrarySupport.SmartAIRMbitMode)
                {
                    case 1000:
                        CurrentRate = LowLevelConnectionDataRate.RLE1000_1_25M;
                        break;
                    case 2000:
                        CurrentRate = LowLevelConnectionDataRate.RLE2000_2M;
                        break;
                }
                DevDesc.DataRate = CurrentRate;
            }
        }

        /// <summary>
        /// Moves a core out of bootloader mode. Only a SmartCoreLowLevelBase in Bootloader mode
        /// gets SWITCH_ADVANCED; other cores return true at once. The confirm must arrive within
        /// 500 ms and echo the command. SUCCESS and NOT_SUPPORTED_IN_CURRENT_MODE count as done,
        /// while UNSUPPORTED, other statuses, a timeout or a failed send give false.
        /// </summary>
        bool SwitchToAdvanced(SmartCoreBase _core)
        {
            SmartCoreLowLevelBase _core_LowLevel = _core as SmartCoreLowLevelBase;

            if (_core_LowLevel != null)
            {
                if (_core_LowLevel.DeviceMode != LowLevelDeviceMode.Bootloader)
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            //switch to advanced mode and get confirmation
            bool Result = false;

            SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.SWITCH_ADVANCED;

            if (_core.SendDeviceCommand(cmd))
            {
                PacketConfirm pconf;

                if ((pconf = _core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm) != null)
                {
                    if (pconf.Command == cmd)
                    {
                        if (pconf.Status == SmartConst.ConfirmStatus.SUCCESS)
                        {
                            Result = true;
                        }
                        else if (pconf.Status == SmartConst.ConfirmStatus.NOT_SUPPORTED_IN_CURRENT_MODE)
                        {
                            Result = true;
                        }
                        else if (pconf.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                        {
                            Result = false;
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// For a new core, cores other than SmartCoreFTDI are first switched out of bootloader, and
        /// the core is accepted whatever the switch returns. For an existing core, the result is
        /// the core's Ping. Cores that are not SmartCoreBase are accepted.
        /// </summary>
        protected override bool CheckCore(CoreBase _Core, bool Existing)
        {
            SmartCoreBase _core = _Core as SmartCoreBase;

            if (_core != null)
            {
                if (!Existing)
                {
                    if (!(_core is SmartCoreFTDI))
                    {
                        SwitchToAdvanced(_core);
                    }
                }
                else
                {
                    return _core.Ping();
                }
            }
            return true;
        }

        /// <summary>
        /// The core event handler is attached only after the base open succeeds, and Close detaches
        /// it before the base close, so OnCoreEvent sees events only while the protocol is open.
        /// The cast expects a SmartCoreBase core.
        /// </summary>
        public override bool Open()
        {
            bool ret = base.Open();

            if (ret)
            {
                if (Core != null)
                {
                    (Core as SmartCoreBase).CoreEvent += OnCoreEvent;
                }
            }

            return ret;
        }

        public override bool Close(bool ShutDownEnabled)
        {
            if (Core != null)
            {
                (Core as SmartCoreBase).CoreEvent -= OnCoreEvent;
            }
            return base.Close(ShutDownEnabled);
        }

        /// <summary>
        /// Reads CURRENT_STATE info with READ_INFO, allowing 3000 ms per try and three tries. An
        /// info packet updates Chip_ChannelCount and returns true. An UNSUPPORTED confirm also
        /// returns true but leaves the count as it was. Any other reply, a timeout or a non-smart
        /// core returns false.
        /// </summary>
        protected bool UpdateChannelInfo(InternalParametersStatus status, Resource_MultiChannel Resource)
        {
            SmartCoreBase _core = Core as SmartCoreBase;

            if (_core != null)
            {
                IsPacketValid ipv = p_ => SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.CURRENT_STATE);

                PacketBase pb = _core.ExecuteCommand_(SmartConst.DeviceCommand.READ_INFO,
                    null,
                    ipv,
                    true,
                    true,
                    3000,
                    3);

                if (pb is PacketInfoEx pi)
                {
                    Resource.Chip_ChannelCount = pi.ChannelCount;
                    return true;
                }
                else if (pb is PacketConfirm pconf && pconf.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the identification command. The advanced command is used only when Detailed is
        /// set and the protocol class is one of the six listed; otherwise READ_INFO_IDS is used.
        /// SmartBFB therefore gets READ_INFO_IDS here, though UpdateIDS_ still handles its serial
        /// number.
        /// </summary>
        private bool UpdateIDS(Resource_MultiChannel Resource, bool Detailed)
        {
            SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.READ_INFO_IDS;

            if (Detailed)
            {
                if (Description.ProtocolClass == ProtocolClass.Direct ||
                    Description.ProtocolClass == ProtocolClass.Standby ||
                    Description.ProtocolClass == ProtocolClass.SmartBLE ||
                    Description.ProtocolClass == ProtocolClass.SmartBLE_Standby ||
                    Description.ProtocolClass == ProtocolClass.SmartToms ||
                    Description.ProtocolClass == ProtocolClass.SmartUpper)
                {
                    cmd = SmartConst.DeviceCommand.READ_INFO_ADVANCED;
                }
            }

            return UpdateIDS_(Resource, cmd, Detailed);
        }

        /// <summary>
        /// Sends cmd and waits for info of the matching type (IDS_EXTENDED for the advanced
        /// command), allowing 2000 ms per try and three tries. The device ID in the reply sets
        /// ProtocolMode and Resource.Version, which later select command variants, counter layout
        /// and impedance decoding. If the advanced command is UNSUPPORTED, it retries once with
        /// READ_INFO_IDS; that retry cannot recurse again because its command is not the advanced
        /// one.
        /// </summary>
        private bool UpdateIDS_(Resource_MultiChannel Resource, SmartConst.DeviceCommand cmd, bool Detailed)
        {
            bool Result = false;
            SmartCoreBase _core = Core as SmartCoreBase;

            if (_core != null)
            {
                SmartConst.InfoType Type = SmartConst.InfoType.IDS;

                if (cmd == SmartConst.DeviceCommand.READ_INFO_ADVANCED)
                {
                    Type = SmartConst.InfoType.IDS_EXTENDED;
                }

                IsPacketValid ipv = p_ => SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, Type);

                PacketBase pb = _core.ExecuteCommand_(cmd,
                    null,
                    ipv,
                    true,
                    true,
                    2000,
                    3);

                if (pb is PacketInfoEx pi)
                {
                    // Firmware numbers are copied only when at least one is nonzero, so a reply
                    // without them keeps the value already there (Identify zeroes it first).
                    if (pi.ProgramVersion > 0 || pi.ProgramSubVersion > 0)
                    {
                        Description.Resource.FirmwareVersionMajor = pi.ProgramVersion;
                        Description.Resource.FirmwareVersionMinor = pi.ProgramSubVersion;
                    }

                    int DeviceID = pi.DeviceID;

                    Description.ProtocolMode = SmartConst.GetProtocolModeForVersion(DeviceID);
                    Description.Resource.Version = DeviceID;

                    if (Detailed)
                    {
                        // True means the serial number falls back to DriverSerialNumber at the
                        // end. It becomes false only when a seven-character serial number has been
                        // stored.
                        bool sn_saved = true;

                        if (Description.ProtocolClass == ProtocolClass.Direct ||
                            Description.ProtocolClass == ProtocolClass.Standby ||
                            Description.ProtocolClass == ProtocolClass.SmartBLE ||
                            Description.ProtocolClass == ProtocolClass.SmartBLE_Standby ||
                            Description.ProtocolClass == ProtocolClass.SmartToms ||
                            Description.ProtocolClass == ProtocolClass.SmartUpper ||
                            Description.ProtocolClass == ProtocolClass.SmartBFB)
                        {
                            // The device's own serial number wins when nonzero; otherwise the
                            // driver's serial number is used.
                            string ds = "";

                            if (pi.DeviceSerialNumber != 0)
                            {
                                ds = pi.DeviceSerialNumber.ToString();
                            }

                            if (String.IsNullOrEmpty(ds))
                            {
                                ds = Description.DriverSerialNumber;
                            }

                            bool success = false;

                            if (!String.IsNullOrEmpty(ds) || ds.Length > 0)
                            {
                                // Seven characters are taken as a complete serial number. Up to
                                // four characters are treated as a short number: it is combined
                                // with the descriptor extracted from the present serial number
                                // through ValidateSerialNumberFull, and the result is kept only if
                                // it has seven characters; otherwise the short value is stored as
                                // given. Five or six characters store nothing here and fall back
                                // to the driver serial number.
                                if (ds.Length == 7)
                                {
                                    Description.Resource.SetSerialNumber(ds);
                                    sn_saved = false;
                                }
                                else if (ds.Length <= 4)
                                {
                                    if (!String.IsNullOrWhiteSpace(Description.Resource.SerialNumber))
                                    {
                                        string old_des = Resource_Base.ExtractDescriptor(Description.Resource.SerialNumber);
                                        string new_ser = "";
                                        if (!String.IsNullOrEmpty(old_des))
                                        {
                                            new_ser = Resource_Base.ValidateSerialNumberFull(Description.Resource.Vendor,
                                                old_des,
                                                ds);
                                            if (!String.IsNullOrEmpty(new_ser))
                                            {
                                                if (new_ser.Length == 7)
                                                {
                                                    Description.Resource.SerialNumber = new_ser;
                                                    success = true;
                                                }
                                            }
                                        }
                                    }

                                    if (!success)
                                    {
                                        Description.Resource.SetSerialNumber(ds);
                                    }

                                    // After the short-number path, the driver serial number
                                    // fallback is avoided only when the stored serial number ended
                                    // up with seven characters.
                                    if (!String.IsNullOrEmpty(Description.Resource.SerialNumber))
                                    {
                                        if (Description.Resource.SerialNumber.Length == 7)
                                        {
                                            sn_saved = false;
                                        }
                                    }
                                }

                            }
                        }

                        if (sn_saved)
                        {
                            Description.Resource.SerialNumber = Description.DriverSerialNumber.ToString();
                        }
                    }

                    Result = true;
                }
                else if (pb is PacketConfirm pconf)
                {
                    // Only UNSUPPORTED on the advanced command triggers the fallback; any other
                    // confirm leaves Result false.
                    if (pconf.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                    {
                        if (cmd == SmartConst.DeviceCommand.READ_INFO_ADVANCED)
                        {
                            return UpdateIDS_(Resource, SmartConst.DeviceCommand.READ_INFO_IDS, Detailed);
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Reads RELEASE info with one try of 2000 ms. The program and base firmware versions are
        /// each copied only when one of their two numbers is nonzero. NOT_SUPPORTED_IN_CURRENT_MODE
        /// and UNSUPPORTED confirms count as success with nothing changed. Identify calls this only
        /// for a detailed identification and does not use the result.
        /// </summary>
        private bool UpdateFirmwareVersions(Resource_MultiChannel Resource)
        {
            bool Result = false;
            SmartCoreBase _core = Core as SmartCoreBase;

            if (_core != null)
            {
                SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.READ_RELEASE;
                SmartConst.InfoType Type = SmartConst.InfoType.RELEASE;

                IsPacketValid ipv = p_ => SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, Type);

                PacketBase pb = _core.ExecuteCommand_(cmd,
                    null,
                    ipv,
                    true,
                    true,
                    2000,
                    1);

                if (pb is PacketInfoEx pi)
                {
                    int maj, min;

                    maj = pi.ProgramVersion;
                    min = pi.ProgramSubVersion;

                    if (maj > 0 || min > 0)
                    {
                        Description.Resource.FirmwareVersionMajor = maj;
                        Description.Resource.FirmwareVersionMinor = min;
                    }

                    maj = pi.ProgramBaseVersion;
                    min = pi.ProgramBaseSubVersion;

                    if (maj > 0 || min > 0)
                    {
                        Description.Resource.FirmwareVersionMajorBase = maj;
                        Description.Resource.FirmwareVersionMinorBase = min;
                    }

                    Result = true;
                }
                else if (pb is PacketConfirm pconf)
                {
                    if (pconf.Status == SmartConst.ConfirmStatus.NOT_SUPPORTED_IN_CURRENT_MODE || pconf.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                    {
                        Result = true;
                    }
                }
            }
            return Result;
        }


        /// <summary>
        /// Makes sure ParamStatus exists. For NetworkV1 and NetworkV3 devices it then refreshes the
        /// dry-electrode restriction and, if the device reports that it is recording, infers the
        /// referent mode from the device's bits. Result is not assigned after its declaration, so
        /// this implementation returns false; Identify does not use the return value.
        /// </summary>
        protected virtual bool UpdateInternalParametersStatus(Resource_MultiChannel Resource)
        {
            if (Description.ParamStatus == null)
            {
                Description.ParamStatus = new InternalParametersStatus();
            }

            bool Result = false;

            if (Description.ProtocolMode == ProtocolMode.NetworkV1 ||
                Description.ProtocolMode == ProtocolMode.NetworkV3)
            {
                if (Description.ParamStatus != null)
                {
                    if (Description.ParamStatus.DeviceIsRecording)
                    {
                        UpdateReferentOperationMode(Resource);
                    }

                    UpdateOnlineImpedanceRestrictionForElectrodeType(Resource);
                }
            }

            return Result;
        }

        /// <summary>
        /// Finds the supported referent mode that matches the referent bits held in ParamStatus.
        /// ReferentMode first gets a fixed sentinel value, which stays when nothing matches.
        /// Otherwise the first mode in list order that ReferentBitsTheSame accepts is stored in
        /// both the emitter factory and ParamStatus, and the search stops.
        /// </summary>
        protected void UpdateReferentOperationMode(Resource_MultiChannel resource)
        {
            Description.ParamStatus.ReferentMode = unchecked((ReferentOperationMode)0xFFFD0000);

            bool halSetting = true;
            bool invertCheck = false;
            List<ReferentOperationMode> SupportedModes = resource.GetSupportedReferentOperationModeListEx(halSetting, ref invertCheck);

            if (SupportedModes != null)
            {
                foreach (ReferentOperationMode m in SupportedModes)
                {
                    ReferentBitArray rba = GetReferentBitArray(m, resource);

                    if (Description.ParamStatus.ReferentBitsTheSame(rba))
                    {
                        Resource_MultiChannel rmc = Description.Resource as Resource_MultiChannel;
                        if (rmc != null)
                        {
                            rmc.EmitterFactory.RefMode = m;
                        }
                        Description.ParamStatus.ReferentMode = m;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the device identity into the description. A driver serial number seeds an empty
        /// resource serial number, and the firmware numbers are zeroed so that only values read now
        /// remain. Without a core it returns false. The core is purged before and after so that
        /// replies to these commands do not mix with other traffic. Release versions and internal
        /// status are read only after the IDS read succeeds, because they depend on the
        /// ProtocolMode and Version it sets.
        /// </summary>
        bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (!String.IsNullOrEmpty(Description.DriverSerialNumber))
            {
                if (String.IsNullOrEmpty(Description.Resource.SerialNumber))
                {
                    Description.Resource.SetSerialNumber(Description.DriverSerialNumber);
                }
            }

            Description.Resource.FirmwareVersionMajor = 0;
            Description.Resource.FirmwareVersionMinor = 0;

            if (Core == null)
            {
                return false;
            }
            Core.Purge();
            Core.ClearError();

            bool Result = UpdateIDS(Resource, Detailed);

            if (Result)
            {
                if (Detailed)
                {
                    UpdateFirmwareVersions(Resource);
                }
                UpdateInternalParametersStatus(Resource);
            }

            Core.Purge();

            return Result;
        }

        /// <summary>
        /// An extra channel takes part when SetupExtraModes found a hardware index for it; -1 means
        /// the emitter factory has no such channel.
        /// </summary>
        protected bool InfoValueChannelInvolved { get { return (InfoValueChannelIndex != -1); } }
        protected bool AccelChannelInvolved { get { return (AccelExternalChannelIndex != -1); } }
        protected bool PulseChannelInvolved { get { return (PulseExternalChannelIndex != -1); } }
        protected bool SaturationChannelInvolved { get { return (SaturationExternalChannelIndex != -1); } }
        protected bool EventChannelInvolved { get { return (EventExternalChannelIndex != -1); } }

        /// <summary>
        /// Prepares a run, and the order of steps matters. Queued packets and errors are dropped,
        /// the dry-electrode restriction is refreshed and the regime-not-on restriction cleared.
        /// Then device-specific and extra-mode setup write to the device, and any false aborts.
        /// Only after that, with the emitter factory populated, are the impedance, DC and battery
        /// elements built, the buffer deployed and the stream accumulator sized;
        /// SetupInputConveyorParameters sets the counter layout last. ParamStatus must already
        /// exist, which UpdateInternalParametersStatus ensures.
        /// </summary>
        bool IConveyor.Setup()
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            Core.Purge();
            Core.ClearError();
            Core.ClearPacketList();

            UpdateOnlineImpedanceRestrictionForElectrodeType(Resource, true);

            Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.ImpedanceRegimeWasNotSwitchedOn, false, false);

            if (!SetupDeviceSpecificParameters())
            {
                return false;
            }

            if (!SetupExtraModes(Resource))
            {
                return false;
            }

            //preparing input data interpretation
            double fs = Resource.EmitterFactory.SamplingFrequency;

            // The frequency is truncated to int for the element arrays; e.g. 250.0 Hz gives 250.
            Resource.ImpedanceArray = new ImpedanceElementArray(Resource.EmitterFactory.ElectrodeList, null, (int)fs);

            // BaseSet is passed by ref through the Prepare calls in the order impedance, DC,
            // battery, so each set of elements continues the arrangement where the previous one
            // stopped.
            int BaseSet = 0;
            Resource.PrepareImpedanceArray(uidarrange, ref BaseSet);

            Resource.DCArray = new DCElementArray(Resource.ImpedanceArray.GetOutData(), (int)fs);

            Resource.PrepareDCArray(ref BaseSet);

            Resource.PrepareBatteryInfoElement(ref BaseSet);
            // InfoChannelArray refers to the same impedance array. Transform reads per-tick info
            // values from it, and SetBatteryInfoValue writes the battery value into it.
            InfoChannelArray = Resource.ImpedanceArray;

            foreach (EmitterDescription d in Resource.EmitterFactory)
            {
                d.SamplingFrequency = Resource.EmitterFactory.SamplingFrequency;
            }

            // Back to the no-state marker, so the first card state of this run is adopted without
            // a change event.
            CurrentSDState = (SDCardState)0xFF;

            BigCounterEnabled = false;
            AmendsEnabled = false;
            // Only version 98 uses the big counter, and only then can zero-fill amendments be
            // enabled.
            if (Is64Mode_(Resource.Version))
            {
                BigCounterEnabled = true;

                if (Resource.EmitterFactory.DataCompensationMode == DataCompensationModeExtentions.Provided)
                {
                    AmendsEnabled = true;
                }
            }

            // TicksWaitingToSkip starts at TicksSkip, so ProcessSignalPacket discards that many
            // leading ticks before the ring advances.
            Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(UID.EMITTER_INFO_FIELD);
            Resource.DataBuffer.TicksWaitingToSkip = Resource.DataBuffer.TicksSkip;

            Resource.DataBuffer.Deploy();

            // The event spreader and the stream accumulator depend on the final sampling
            // frequency, so they are created after the emitter factory is populated.
            EventSP = new DataEventSpreader((int)Resource.EmitterFactory.SamplingFrequency, 5);
            CreateStreamFactory(Resource);

            // Per-run trackers are reset so that values from a previous run cannot suppress the
            // first referent or dry-flag update of this one.
            ReferentIndexLast = -1;
            DryFlagsLast = -1;

            UserButton1EchoLength = 0;
            UserButton2EchoLength = 0;
            ElectrodeTypeDetected = false;

            SetupInputConveyorParameters(Resource);

            return true;
        }

        /// <summary>
        /// Puts both expected counters back to unsynchronised. The next primary tick in Transform
        /// is then adopted instead of compared, so a restart or a detected miss does not flag a
        /// second miss.
        /// </summary>
        protected void ResetPacketCounters()
        {
            Req_SmallCounter = -1;
            Req_BigCounter = -1;
        }

        /// <summary>
        /// Populates and reconciles the emitter factory, finds the extra-channel indexes and
        /// classifies impedance processing. It then writes referents, gains, shorts, impedance mode
        /// and accelerometer mode in that order, returning false at the first step that fails.
        /// </summary>
        protected bool SetupExtraModes(Resource_MultiChannel Resource)
        {
            Resource.PopulateEmitterFactory(true, Resource.DataType);
            Resource.Reconcile(Description);

            InfoValueChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.DC4i);
            AccelExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.ACCELEROMETER4);
            EventExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.STIMULATION_REGIME_1);
            PulseExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.PULSE_RATE);
            SaturationExternalChannelIndex = Resource.EmitterFactory.GetHardwareIndex(UID.SATURATION);

            // RestrictionsClear is true when bit 0 of ImpedanceRestrictions is set or the factory
            // lacks the SMART_AIR_INTERFACE flag; in that case impedance processing starts as
            // WorkingRestricted. Otherwise it starts as WorkingNormal when IsImpedanceAllowed
            // holds, and as WorkingLimited when it does not.
            bool RestrictionsClear = ((int)Resource.ImpedanceRestrictions & 1) > 0 || 
                !Resource.EmitterFactory.IsExtraChannelConfigFlagSet(ExtraChannelConfig.SMART_AIR_INTERFACE);

            bool ImpedanceAllowed = IsImpedanceAllowed(Resource);

            ImpProcState = (ImpedanceProcessingState)(-1);

            if (!RestrictionsClear)
            {
                if (ImpedanceAllowed)
                {
                    ImpProcState = ImpedanceProcessingState.WorkingNormal;
                }
                else
                {
                    ImpProcState = ImpedanceProcessingState.WorkingLimited;
                }
            }
            else
            {
                ImpProcState = ImpedanceProcessingState.WorkingRestricted;
            }

            // DeviceIsNotReady is raised when impedance is disabled on the resource, or when EEG
            // data has no info value channel to carry impedances; otherwise it is lowered.
            bool NeedLimit = !Resource.ImpedanceEnabled || (!InfoValueChannelInvolved && Resource.DataType == InputDataType.EEG);

            Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.DeviceIsNotReady, NeedLimit, false);

            if (!SetupReferents_Mode(Resource))
            {
                return false;
            }

            if (!SetupGains(Resource))
            {
                return false;
            }

            if (!SetupShorts())
            {
                return false;
            }

            // The impedance command reflects both conditions: allowed by the checks above and
            // enabled on the resource. Otherwise IMPEDANCE_DISABLE is sent.
            bool ImpedanceOn = ImpedanceAllowed && Resource.ImpedanceEnabled;

            if (!SetupImpedanceMode(Resource, ImpedanceOn, true, true))
            {
                return false;
            }

            if (!SetupAccelerometerMode(Resource))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false here, which makes IConveyor.Setup fail; a subclass supplies the
        /// device-specific writes and returns true.
        /// </summary>
        protected virtual bool SetupDeviceSpecificParameters()
        {
            return false;
        }

        /// <summary>
        /// Sets the sub counter layout per version. Version 98 uses a 4-bit sub counter (mask and
        /// wrap 15), with battery on 6 and accelerometer and ground on 5. Other versions use a
        /// 3-bit counter (mask and wrap 7), with battery on 4 and ground on 3. Their accelerometer
        /// is on 3, or on 6 for version 92, the only version IsSmart1AdvancedMode rejects. The
        /// packet counters are reset afterwards.
        /// </summary>
        protected virtual void SetupInputConveyorParameters(Resource_MultiChannel Resource)
        {
            TotalSubCounter = 7;
            TotalSubCounterMask = 7;
            BatterySubCounter = 4;
            AccelSubCounter = 3;
            GNDSubCounter = 3;

            if (Is64Mode_(Resource.Version))
            {
                TotalSubCounterMask = 15;
                TotalSubCounter = 15;
                BatterySubCounter = 6;
                AccelSubCounter = 5;
                GNDSubCounter = 5;
            }
            else
            {
                BatterySubCounter = 4;
                if (IsSmart1AdvancedMode(Resource.Version))
                {
                    AccelSubCounter = 3;
                }
                else
                {
                    AccelSubCounter = 6;
                }
                GNDSubCounter = 3;
            }

            ResetPacketCounters();
        }

        /// <summary>
        /// Picks StartCommand and DataDivider. Any data type other than Code is handled as EEG. In
        /// test-signal mode, X4 and X8 have their own commands and every other density uses
        /// START_TEST_SIGNAL, with samples divided by 10. For EEG, X1 and other unlisted densities
        /// use START_EEG_SYNC in NetworkV2 and START elsewhere; X2 uses START on version 98 and
        /// START_EEG_X2 otherwise. Code data ignores Density.
        /// </summary>
        protected virtual void SetupInputMode(InputDataType dataType, bool TestSignalEnabled)
        {
            Resource_MultiChannel resource_multichannel = Description.Resource as Resource_MultiChannel;

            DataDivider = 1;

            switch (dataType)
            {
                case InputDataType.EEG:
                default:
                    if (TestSignalEnabled)
                    {
                        switch (Density)
                        {
                            case DataDensity.X1:
                            default:
                                StartCommand = SmartConst.DeviceCommand.START_TEST_SIGNAL;
                                break;
                            case DataDensity.X4:
                                StartCommand = SmartConst.DeviceCommand.START_TEST_SIGNAL_X4;
                                break;
                            case DataDensity.X8:
                                StartCommand = SmartConst.DeviceCommand.START_TEST_SIGNAL_X8;
                                break;
                        }

                        DataDivider = 10;
                    }
                    else
                    {
                        switch (Density)
                        {
                            default:
                                if (Description.ProtocolMode == ProtocolMode.NetworkV2)
                                {
                                    StartCommand = SmartConst.DeviceCommand.START_EEG_SYNC;
                                }
                                else
                                {
                                    StartCommand = SmartConst.DeviceCommand.START;
                                }
                                break;
                            case DataDensity.X2:
                                if (Is64Mode_(resource_multichannel.Version))
                                {
                                    StartCommand = SmartConst.DeviceCommand.START;
                                }
                                else
                                {
                                    StartCommand = SmartConst.DeviceCommand.START_EEG_X2;
                                }
                                break;
                            case DataDensity.X4:
                                StartCommand = SmartConst.DeviceCommand.START_EEG_X4;
                                break;
                            case DataDensity.X8:
                                StartCommand = SmartConst.DeviceCommand.START_EEG_X8;
                                break;
                        }
                    }
                    break;
                case InputDataType.Code:
                    if (Description.ProtocolMode == ProtocolMode.NetworkV2)
                    {
                        StartCommand = SmartConst.DeviceCommand.START_EEG_SYNC;
                    }
                    else
                    {
                        StartCommand = SmartConst.DeviceCommand.START;
                    }
                    break;
            }
        }

        /// <summary>
        /// Number of gain slots sent in one WRITE_GAIN for a device version; SetupGains packs two
        /// slots per byte. A result of 0, for versions not listed, means no gain write.
        /// </summary>
        public static int GetSetAllGainCount(int version)
        {
            switch (version)
            {
                case 80:
                case 84:
                case 85:
                case 94:
                case 95:
                case 96:
                    return 32;
                case 98:
                    return 64;
                case 93:
                case 100:
                    return 24;
                case 120:
                    return 6;
                case 121:
                    return 8;
                case 122:
                    return 16;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads the device's gain codes, works out the required code for each emitter, and writes
        /// all gains at once when any differ. When the device is already recording, nothing is
        /// written: units per sample follow the existing codes, and the factory's EEG, poly and
        /// referent codes are taken from the device. Returns true when gains are skipped or
        /// unsupported, and false when the read or the write fails.
        /// </summary>
        protected virtual bool SetupGains(Resource_MultiChannel Resource)
        {
            if (FastInit)
            {
                return true;
            }

            if (!Resource.IsGainsSupported)
            {
                return true;
            }

            bool ForceGainSet = true;

            if (Description.ParamStatus != null)
            {
                ForceGainSet = !Description.ParamStatus.DeviceIsRecording;
            }

            bool Result = false;

            ReferentOperationMode CurrentRefMode = Resource.EmitterFactory.RefMode;

            // Physical UIDs of the current referents. Emitters in this list get the referent gain
            // code instead of the EEG or poly code.
            List<UID> ReferentList = ReferentForge.GetPhysicalUIDListForReferentOperationMode(
                CurrentRefMode,
                Resource.EmitterFactory.ElectrodeList,
                0);

            // The reply must carry at least 64 gain bytes, one per slot; slot positions follow the
            // emitter order used below.
            int QueryCount = 64;
            GainWrench[] gw = new GainWrench[QueryCount];

            SmartCoreBase _core = Core as SmartCoreBase;

            if (_core != null)
            {
                IsPacketValid ipv = p_ => SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.GAINS);

                _core.ClearPacketList(2);
                PacketBase pb = _core.ExecuteCommand_(SmartConst.DeviceCommand.READ_GAIN,
                    null,
                    ipv,
                    true,
                    true,
                    3000,
                    3);

                // Any other confirm status leaves Result false and returns false below, as does a
                // missing reply.
                if (pb is PacketInfoEx pi)
                {
                    byte[] ADSGains = pi.ADSGains;

                    for (int i = 0; i < QueryCount; i++)
                    {
                        gw[i] = new GainWrench(ADSGains[i]);
                    }
                    Result = true;
                }
                else if (pb is PacketConfirm pc)
                {
                    if (pc.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }

                if (!Result)
                {
                    return false;
                }

                int CurrentDeviceIndex = Resource.DeviceIndex;

                byte gEEG = 0;
                byte gPoly = 0;
                byte gRef = 0;

                int NeedSetGain = 0;
                int GanIndex = 0;

                bool GainProvided;

                // GanIndex advances once per emitter, so gain slot n belongs to the nth emitter in
                // the factory.
                foreach (EmitterDescription ed in Resource.EmitterFactory)
                {
                    GainProvided = false;
                    UTID t = UIDDefaultsEx.GetType(ed.UID);

                    byte UseGainCode = 0;

                    // For marker and poly physical channels, the code depends on the logical
                    // electrode type, and A1 and A2 use the EEG code. Membership in the referent
                    // list overrides that with the referent code and marks the slot as a referent.
                    if (t == UTID.MARK || t == UTID.POLY_CHANNEL)
                    {
                        Electrode eld = Electrode.GetElectrodeInstanceForPhysical(
                            Resource.EmitterFactory.ElectrodeList,
                            ed.UID,
                            CurrentDeviceIndex,
                            true);

                        UTID TheType = UIDDefaultsEx.GetType(eld.LogicalUID);

                        if (TheType == UTID.MARK)
                        {
                            gEEG = gw[GanIndex].ExistingValue;
                            UseGainCode = Resource.EmitterFactory.GainCodeEEG;
                        }
                        else if (TheType == UTID.POLY_CHANNEL)
                        {
                            gPoly = gw[GanIndex].ExistingValue;
                            UseGainCode = Resource.EmitterFactory.GainCodePoly;
                        }
                        else if (eld.LogicalUID == UID.A1 || eld.LogicalUID == UID.A2)
                        {
                            gEEG = gw[GanIndex].ExistingValue;
                            UseGainCode = Resource.EmitterFactory.GainCodeEEG;
                        }

                        gw[GanIndex].IsReferent = false;
                        if (ReferentList != null)
                        {
                            if (ReferentList.Contains(ed.UID))
                            {
                                gRef = gw[GanIndex].ExistingValue;
                                UseGainCode = Resource.EmitterFactory.GainCodeREF;
                                gw[GanIndex].IsReferent = true;
                            }
                        }

                        GainProvided = true;
                    }
                    else if (GanIndex == 23 && Description.ProtocolMode == ProtocolMode.NetworkV2 && CurrentRefMode == ReferentOperationMode.SYSTEM)
                    {
                        gRef = gw[GanIndex].ExistingValue;

                        UseGainCode = Resource.EmitterFactory.GainCodeREF;

                        gw[GanIndex].IsReferent = true;

                        GainProvided = true;
                    }


                    if (GainProvided)
                    {
                        // Codes outside 1 to 7 are replaced by 6 before use.
                        if (UseGainCode < 1 || UseGainCode > 7)
                        {
                            UseGainCode = 6;//LOW
                        }

                        gw[GanIndex].RequiredValue = UseGainCode;

                        // Counts slots whose required code differs from the code read, so the
                        // write below happens only when at least one slot changes.
                        if (!gw[GanIndex].Coincide)
                        {
                            NeedSetGain++;
                        }

                        int gainUsed = gw[GanIndex].RequiredValue;

                        // While the device is recording, units per sample follow the code it
                        // already has, since nothing will be written.
                        if (!ForceGainSet)
                        {
                            gainUsed = gw[GanIndex].ExistingValue;
                        }

                        ed.UnitsPerSample = SmartConst.GetStandardUnitsPerSample(gainUsed);
                    }

                    GanIndex++;
                }

                if (!ForceGainSet)
                {
                    Resource.EmitterFactory.GainCodeEEG = gEEG;
                    Resource.EmitterFactory.GainCodePoly = gPoly;
                    Resource.EmitterFactory.GainCodeREF = gRef;
                }

                if (ForceGainSet)
                {
                    int SetAll = GetSetAllGainCount(Resource.Version);

                    if (SetAll > 0 && NeedSetGain > 0)
                    {
                        // Two 4-bit codes per byte: even slots in the low nibble, odd slots in the
                        // high one. Slots with no required code keep their existing code. Example:
                        // SetAll 24 gives 12 bytes; slot 0 with code 6 and slot 1 with code 3 give
                        // byte 0 = 6 | (3 << 4) = 0x36.
                        byte[] Gains = new byte[SetAll / 2];

                        for (int i = 0; i < SetAll; i++)
                        {
                            int j = i / 2;
                            byte u = gw[i].RequiredValue;
                            if (u == 0)
                            {
                                u = gw[i].ExistingValue;
                            }

                            if (i % 2 == 0)
                            {
                                Gains[j] |= u;
                            }
                            else
                            {
                                Gains[j] |= (byte)(u << 4);
                            }
                        }

                        if (_core.SendDeviceCommand(SmartConst.DeviceCommand.WRITE_GAIN, Gains))
                        {
                            // The confirm must arrive within 500 ms and echo WRITE_GAIN; its
                            // status is not examined.
                            PacketConfirm pc = _core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
                            if (pc == null || pc.Command != SmartConst.DeviceCommand.WRITE_GAIN)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            return Result;
        }


        /// <summary>
        /// Impedance is allowed only with an info value channel or Code data, restrictions exactly
        /// Clear, the SMART_AIR_INTERFACE flag set, and no test signal.
        /// </summary>
        protected bool IsImpedanceAllowed(Resource_MultiChannel resource)
        {
            if (InfoValueChannelInvolved || resource.DataType == InputDataType.Code)
            {
                if (resource.ImpedanceRestrictions == ImpedanceRestrictionCode.Clear && resource.EmitterFactory.IsExtraChannelConfigFlagSet(ExtraChannelConfig.SMART_AIR_INTERFACE))
                {
                    if (!resource.TestSignal)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends IMPEDANCE_ENABLE or IMPEDANCE_DISABLE and records the outcome in ParamStatus. With
        /// CheckRecordingModeEnabled, a recording device is left alone, marked Restricted, and true
        /// is returned. With CheckResultEnabled, success needs a confirm echoing the command within
        /// 2000 ms (its status is not examined); without it, a successful send is enough. Every
        /// failure records SwitchError and returns false.
        /// </summary>
        protected virtual bool SetupImpedanceMode(Resource_MultiChannel Resource, bool ImpedanceEnabled, bool CheckResultEnabled, bool CheckRecordingModeEnabled)
        {
            if (FastInit)
            {
                return true;
            }

            if (CheckRecordingModeEnabled)
            {
                bool ForceImpSet = true;

                if (Description.ParamStatus != null)
                {
                    ForceImpSet = !Description.ParamStatus.DeviceIsRecording;
                }

                if (!ForceImpSet)
                {
                    if (Description.ParamStatus != null)
                    {
                        Description.ParamStatus.ImpSwitchResult = ImpedanceSwitchResult.Restricted;
                    }
                    return true;
                }
            }

            SmartConst.DeviceCommand cmd = ImpedanceEnabled ? SmartConst.DeviceCommand.IMPEDANCE_ENABLE : SmartConst.DeviceCommand.IMPEDANCE_DISABLE;

            if (Core is SmartCoreBase _core)
            {
                _core.ClearPacketList(2);
                if (_core.SendDeviceCommand(cmd))
                {
                    if (CheckResultEnabled)
                    {
                        PacketConfirm pc;

                        if ((pc = _core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 2000) as PacketConfirm) != null)
                        {
                            if (pc.Command == cmd)
                            {
                                if (Description.ParamStatus != null)
                                {
                                    Description.ParamStatus.SetSuccesfullImpedanceSwitchResult(cmd == SmartConst.DeviceCommand.IMPEDANCE_ENABLE);
                                }
                                return true;
                            }
                        }
                    }
                    else
                    {
                        if (Description.ParamStatus != null)
                        {
                            Description.ParamStatus.SetSuccesfullImpedanceSwitchResult(cmd == SmartConst.DeviceCommand.IMPEDANCE_ENABLE);
                        }

                        return true;
                    }
                }
            }

            if (Description.ParamStatus != null)
            {
                Description.ParamStatus.ImpSwitchResult = ImpedanceSwitchResult.SwitchError;
            }
            return false;
        }

        protected virtual bool SetupAccelerometerMode(Resource_MultiChannel Resource)
        {
            return true;
        }

        /// <summary>
        /// Writes the referent bit array unless the device is recording, in which case it returns
        /// true without writing. An invalid array fails with ReferentsFail unless the processing
        /// mode's integer value is int.MinValue. Success needs a confirm echoing WRITE_REFERENTS
        /// within 5000 ms, and a core that is not SmartCoreBase gives false.
        /// </summary>
        protected virtual bool SetupReferents_Mode(Resource_MultiChannel Resource)
        {
            if (Core is SmartCoreBase smartcore)
            {
                smartcore.ClearPacketList();

                bool ForceRefSet = true;

                if (Description.ParamStatus != null)
                {
                    ForceRefSet = !Description.ParamStatus.DeviceIsRecording;
                }

                if (!ForceRefSet)
                {
                    return true;
                }

                ReferentBitArray rba = GetReferentBitArray(Resource);

                if (rba != null)
                {
                    if (!rba.Valid)
                    {
                        if ((int)Resource.EmitterFactory.RefMode.ProcessingMode() != int.MinValue)
                        {
                            HALError.AssignCoreCode(HALCoreErrorCode.ReferentsFail);
                            return false;
                        }
                    }

                    byte[] b = rba.GetByteArray();

                    if (smartcore.SendDeviceCommand(SmartConst.DeviceCommand.WRITE_REFERENTS, b))
                    {
                        PacketConfirm pc;

                        if ((pc = smartcore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 5000) as PacketConfirm) != null)
                        {
                            if (pc.Command == SmartConst.DeviceCommand.WRITE_REFERENTS)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }


        protected ReferentBitArray GetReferentBitArray(Resource_MultiChannel Resource)
        {
            ReferentOperationMode RefMode = Resource.EmitterFactory.RefMode;

            return GetReferentBitArray(RefMode, Resource);
        }

        /// <summary>
        /// Builds the referent bit array for a mode. When ReferentForge maps the mode to physical
        /// UIDs, those are used. Otherwise a fixed UID set is chosen by processing mode, with
        /// SYSTEM and unknown modes giving the EMPTY set. The array's layout depends on
        /// Resource.Version.
        /// </summary>
        protected ReferentBitArray GetReferentBitArray(ReferentOperationMode refMode, Resource_MultiChannel Resource) 
        {
            List<UID> ReferentList = ReferentForge.GetPhysicalUIDListForReferentOperationMode(
                refMode,
                Resource.EmitterFactory.ElectrodeList,
                0);

            ReferentBitArray rba = null;

            if (ReferentList == null)
            {
                switch (refMode.ProcessingMode())
                {
                    case ReferentOperationMode.SYSTEM:
                        {
                            rba = new ReferentBitArray(UID.EMPTY, Resource.Version);
                            break;
                        }
                    case ReferentOperationMode.AVERAGE:
                    case ReferentOperationMode.M1M2:
                        {
                            rba = new ReferentBitArray(new UID[]
                                {
                                UID.DC3,
                                UID.DC9,
                            }, Resource.Version);
                            break;
                        }
                    case ReferentOperationMode.BIP_SHORTS:
                        {
                            rba = new ReferentBitArray(new UID[]
                                {
                                UID.BIP_MARK_REF_1,
                                UID.BIP_MARK_REF_2,
                            }, Resource.Version);
                            break;
                        }
                    case ReferentOperationMode.M1:
                        {
                            rba = new ReferentBitArray(UID.DC3, Resource.Version);
                            break;
                        }
                    case ReferentOperationMode.M2:
                        {
                            rba = new ReferentBitArray(UID.DC9, Resource.Version);
                            break;
                        }
                    case ReferentOperationMode.SYSTEM_EXT:
                        {
                            rba = new ReferentBitArray(UID.EX8, Resource.Version);
                            break;
                        }
                   case ReferentOperationMode.SPECIAL:
                        {
                            rba = new ReferentBitArray(refMode.GetUID(), Resource.Version);
                            if (!rba.Valid)
                            {
                                // An invalid SPECIAL mask shows a Windows Forms message box, which
                                // blocks the calling thread until it is dismissed. The invalid
                                // array is still returned, and SetupReferents_Mode then decides
                                // whether to fail.
                                System.Windows.Forms.MessageBox.Show("Smart Setup: Unknown REFERENT mask " + refMode.ProcessingMode().ToString() + " " 
                                    + refMode.GetUID().ToString());
                            }
                            break;
                        }
                        default:
                        {
                            rba = new ReferentBitArray(UID.EMPTY, Resource.Version);
                            break;
                        }
                }
            }
            else
            {
                rba = new ReferentBitArray(ReferentList.ToArray(), Resource.Version);
            }

            return rba;
        }

        protected virtual bool SetupSamplingFrequency(Resource_MultiChannel resource)
        {
            return false;
        }

        protected bool SetupShorts()
        {
            return ShortElectrodes(null);
        }

        /// <summary>
        /// With a null list (as SetupShorts passes), the byte array of an empty set is sent. With a
        /// list, the UIDs are mapped to physical ones and the inverted byte array is sent. It
        /// returns true without sending when FastInit is set, shorting is unsupported or the device
        /// is recording, and false when ParamStatus is missing. Success needs a confirm echoing
        /// SHORT_OUTPUTS within 500 ms; its status is not examined.
        /// </summary>
        public bool ShortElectrodes(List<UID> UIDList)
        {
            if (FastInit)
            {
                return true;
            }

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (!Resource.IsShortingSupported)
            {
                return true;
            }

            if (Description.ParamStatus == null)
            {
                return false;
            }

            if (Description.ParamStatus.DeviceIsRecording)
            {
                return true;
            }

            ShortsBitArray sba = null;

            if (UIDList != null)
            {
                sba = new ShortsBitArray(ShortedForge.GetPhysicalUIDList(UIDList,
                    Resource.EmitterFactory.ElectrodeList,
                    0).ToArray(), Resource.Version);
            }
            else
            {
                sba = new ShortsBitArray(null, Resource.Version);
            }

            if (sba == null)
            {
                return false;
            }

            byte[] b = null;

            if (UIDList != null)
            {
                b = sba.GetInvertedByteArray();
            }
            else
            {
                b = sba.GetByteArray();
            }

            SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.SHORT_OUTPUTS;

            if (Core is SmartCoreBase smartcore)
            {
                smartcore.ClearPacketList(2);
                if (smartcore.SendDeviceCommand(cmd, b))
                {
                    PacketConfirm pc;

                    if ((pc = smartcore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm) != null)
                    {
                        if (pc.Command != cmd)
                        {
                            return false;
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        protected virtual bool SetupStandByTimeout(int StandByTimeOutMinutes)
        {
            return true;
        }

        /// <summary>
        /// Sends the factory's impedance probing mode byte. SUCCESS, NOT_SUPPORTED_IN_CURRENT_MODE
        /// and UNSUPPORTED all count as success. Other statuses, a mismatched command, or no
        /// confirm within 500 ms give false.
        /// </summary>
        protected bool SetupImpedanceProbingMode()
        {
            if (FastInit)
            {
                return true;
            }

            byte b = (Description.Resource as Resource_MultiChannel).EmitterFactory.ImpedanceProbingMode;

            SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.SET_IMP_PULSE_MODE;
            bool Result = false;

            SmartCoreBase _core = Core as SmartCoreBase;

            if (_core.SendDeviceCommand(cmd, b))
            {
                PacketConfirm pc;
                if ((pc = _core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm) != null)
                {
                    if (pc.Command == cmd)
                    {
                        if (pc.Status == SmartConst.ConfirmStatus.SUCCESS)
                        {
                            Result = true;
                        }
                        else if (pc.Status == SmartConst.ConfirmStatus.NOT_SUPPORTED_IN_CURRENT_MODE)
                        {
                            Result = true;
                        }
                        else if (pc.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                        {
                            Result = true;
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Enables the output for the current sampling frequency after disabling the other one. At
        /// 250 Hz, the 500 Hz output is switched off when supported, and the 250 Hz output gets
        /// Mode. At 500 Hz, support is required; Mode is forced to 1, and the caller sees that
        /// through ref. Any other frequency sends nothing and returns true.
        /// </summary>
        protected bool SetupDataCompressionMode(bool Mode500Supported, ref byte Mode)
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            bool Result = true;

            if (Resource.EmitterFactory.SamplingFrequency == 250)
            {
                if (Mode500Supported)
                {
                    if (!SetCompressionMode(SmartConst.DeviceCommand.SET_500HZ_OUT_ENABLED, 0))
                    {
                        return false;
                    }
                }

                if (!SetCompressionMode(SmartConst.DeviceCommand.SET_250HZ_OUT_ENABLED, Mode))
                {
                    return false;
                }
            }
            else if (Resource.EmitterFactory.SamplingFrequency == 500)
            {
                if (Mode500Supported)
                {
                    Mode = 1;
                    if (!SetCompressionMode(SmartConst.DeviceCommand.SET_250HZ_OUT_ENABLED, 0))
                    {
                        return false;
                    }

                    if (!SetCompressionMode(SmartConst.DeviceCommand.SET_500HZ_OUT_ENABLED, Mode))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return Result;
        }

        private bool DebugCompression = true;

        /// <summary>
        /// A confirm echoing either Cmd or FIRST_SWITCH is accepted with SUCCESS or
        /// NOT_SUPPORTED_IN_CURRENT_MODE. Anything else, including no confirm within 500 ms, gives
        /// false.
        /// </summary>
        private bool SetCompressionMode(SmartConst.DeviceCommand Cmd, byte Mode)
        {
            bool Result = false;

            SmartCoreBase _core = Core as SmartCoreBase;

            if (_core.SendDeviceCommand(Cmd, Mode))
            {
                PacketConfirm pc;
                if ((pc = _core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm) != null)
                {
                    if (pc.Command == Cmd || pc.Command == SmartConst.DeviceCommand.FIRST_SWITCH)
                    {
                        if (pc.Status == SmartConst.ConfirmStatus.SUCCESS)
                        {
                            return true;
                        }
                        else if (pc.Status == SmartConst.ConfirmStatus.NOT_SUPPORTED_IN_CURRENT_MODE)
                        {
                            return true;
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Starts acquisition: buffers and errors are cleared, the start command is chosen and
        /// sent, and a confirm echoing it must arrive within 2000 ms with a status other than the
        /// two not-supported ones. Only then are timers enabled, Scan unlocked and the core's
        /// Perpetuum set.
        /// </summary>
        bool IConveyor.Start()
        {
            Core.Purge();
            Core.ClearError();
            Core.ClearPacketList();

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            SetupInputMode(Resource.DataType, Resource.TestSignal);

            bool Result = false;

            if (Core is SmartCoreBase smartcore)
            {
                if (smartcore.SendDeviceCommand(StartCommand))
                {
                    Thread.Sleep(10);
                    PacketConfirm pc = smartcore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 2000) as PacketConfirm;

                    if (pc == null ||
                        pc.Command != StartCommand ||
                        pc.Status == SmartConst.ConfirmStatus.NOT_SUPPORTED_IN_CURRENT_MODE ||
                        pc.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                    {
                        return false;
                    }

                    Result = true;
                }

                if (Result)
                {
                    EnableTimers();

                    ScanEnabled = true;
                    Running = true;

                    // -1 matches no bit value, so the first tick Transform sees counts as a change
                    // of the impedance bit.
                    LastImpedanceOn = -1;

                    smartcore.Perpetuum = true;
                }
            }

            return Result;
        }

        /// <summary>
        /// The flags are cleared first so that Scan stops returning data at once. The core is
        /// quieted and its queued packets cleared before STOP is sent; the result is true only when
        /// a confirm echoing STOP arrives within 5000 ms. The standby timeout is written whatever
        /// that result, and the stream factory and data buffer are torn down even when the core is
        /// not a SmartCoreBase.
        /// </summary>
        bool IConveyor.Stop()
        {
            bool Result = false;
            Running = false;
            ScanEnabled = false;

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (Core is SmartCoreBase smartcore)
            {
                PreStop();

                smartcore.Perpetuum = false;

                smartcore.ClearPacketList();

                DisableTimers();

                SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.STOP;

                if (smartcore.SendDeviceCommand(cmd))
                {
                    PacketConfirm pc;

                    if ((pc = smartcore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 5000) as PacketConfirm) != null)
                    {
                        if (pc.Command != cmd)
                        {
                            Result = false;
                        }
                        else
                        {
                            Result = true;
                        }
                    }
                }

                if (Resource.StandByTimeOutMinutes >= 0)
                {
                    SetupStandByTimeout(Resource.StandByTimeOutMinutes);
                }
            }

            ClearStreamFactory();

            if (Resource.DataBuffer != null)
            {
                Resource.DataBuffer.Destroy();
            }

            return Result;
        }

        protected virtual void PreStop()
        {
        }

        /// <summary>
        /// Switches the test signal on or off by restarting acquisition. With StopEnabled, the
        /// device is stopped first (confirm within 6000 ms), queues and counters are reset, and a
        /// tick-miss grace period starts. The new state then picks StartCommand and DataDivider,
        /// the command is sent, and success needs a confirm echoing it within 3000 ms that is not a
        /// not-supported status.
        /// </summary>
        bool ITestSignalSwitcher.SwitchTestSignal(bool State, bool StopEnabled)
        {
            Core.ClearError();

            if (!(Core is SmartCoreBase smartcore))
            {
                return false;
            }

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (StopEnabled)
            {
                smartcore.Perpetuum = false;
                smartcore.ClearPacketList(2);

                if (smartcore.SendDeviceCommand(SmartConst.DeviceCommand.STOP))
                {
                    PacketConfirm pc = smartcore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 6000) as PacketConfirm;

                    if (pc == null ||
                        pc.Command != SmartConst.DeviceCommand.STOP ||
                        pc.Status == SmartConst.ConfirmStatus.NOT_SUPPORTED_IN_CURRENT_MODE ||
                        pc.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                    {
                        return false;
                    }
                }

                Core.ClearError();
                Core.ClearPacketList();
                Core.Purge(true, true, true);

                ResetPacketCounters();

                // Grace period of a quarter second of ticks, rounded down to a multiple of 16;
                // e.g. 250 Hz gives 62, then 48.
                TickMissIgnoreCounter = (int)Resource.EmitterFactory.SamplingFrequency / 4;

                TickMissIgnoreCounter = (TickMissIgnoreCounter / 16) * 16;
            }

            if (!smartcore.Perpetuum)
            {
                smartcore.Perpetuum = true;
            }

            Resource.TestSignal = State;

            SetupInputMode(Resource.DataType, Resource.TestSignal);

            smartcore.ClearPacketList(2);
            bool Result = smartcore.SendDeviceCommand(StartCommand);

            if (Result)
            {
                PacketConfirm pc = smartcore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 3000) as PacketConfirm;

                if (pc == null ||
                    pc.Command != StartCommand || 
                    pc.Status == SmartConst.ConfirmStatus.NOT_SUPPORTED_IN_CURRENT_MODE ||
                    pc.Status == SmartConst.ConfirmStatus.UNSUPPORTED)
                {
                    Result = false;
                }
                else
                {
                    Result = true;
                }
            }
            return Result;
        }

        /// <summary>
        /// One accumulator holds ten seconds of ticks (e.g. 2500 at 250 Hz) for the internal
        /// hardware channel count. There are 4 service channels, or 5 on version 98 so that
        /// Transform can read the big counter at index 4.
        /// </summary>
        protected virtual void CreateStreamFactory(Resource_MultiChannel Resource)
        {
            Core.StreamFactory.Clear();

            int cc = Resource.InputHardwareChannelCountInternal;

            int sc = 4;

            if (Is64Mode_(Resource.Version))
            {
                sc = 5;
            }

            int size = (int)(Resource.EmitterFactory.SamplingFrequency * 10);

            Core.StreamFactory.AddStreamAccumulator(ChannelStreamID.DATA_1_HANDSET,
                size,
                cc,
                sc);
        }

        protected virtual void ClearStreamFactory()
        {
            Core.StreamFactory.Clear();
        }

        /// <summary>
        /// Copies one signal packet into the ring at TickFillStopIndex modulo TickLength. Service
        /// data is written only to the packet's first tick slot, which is why Transform decodes
        /// service words only on ticks where i % SubIndex is 0. For multi-tick packets, the samples
        /// of tick j start at j * ChannelCount in the packet. In X4 and X8, packets other than D1X4
        /// and D1X8 repeat their first tick's samples into every slot.
        /// </summary>
        protected virtual void ProcessSignalPacket(Resource_MultiChannel Resource, PacketSignals p)
        {
            StreamChannelAccumulator sca = Core.StreamFactory.StreamAccList[0];

            // Only StreamAccList[0] is filled; a null accumulator drops the packet.
            if (sca == null)
            {
                return;
            }

            int ticks = 1;

            int Stop = sca.TickFillStopIndex;

            int Index = Stop % sca.TickLength;

            for (int i = 0; i < sca.ServiceChannelCount; i++)
            {
                sca.servicechanneldata[(Index * sca.ServiceChannelCount) + i] = p.GetServiceData(i);
            }

            if (Density == DataDensity.X1)
            {
                ticks = 1;

                for (int j = 0; j < ticks; j++)
                {
                    for (int i = 0; i < sca.ChannelCount; i++)
                    {
                        sca.channeldata[(Index * sca.ChannelCount) + i] = p.GetSignalData(i);
                    }
                }
            }
            else if (Density == DataDensity.X2)
            {
                ticks = 2;

                if (p.packetType == SmartConst.PacketType.SIGNAL_D1X2)
                {
                    for (int j = 0; j < ticks; j++)
                    {
                        int CurIndex = (Stop + j) % sca.TickLength;

                        for (int i = 0; i < sca.ChannelCount; i++)
                        {
                            sca.channeldata[(CurIndex * sca.ChannelCount) + i] = p.GetSignalData((j * sca.ChannelCount) + i);
                        }
                    }

                }
                else if (p.packetType == SmartConst.PacketType.SIGNAL_D2X2)
                {
                    for (int j = 0; j < ticks; j++)
                    {
                        int CurIndex = (Stop + j) % sca.TickLength;

                        for (int i = 0; i < sca.ChannelCount; i++)
                        {
                            sca.channeldata[(CurIndex * sca.ChannelCount) + i] = p.GetSignalData((j * sca.ChannelCount) + i);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < ticks; j++)
                    {
                        int CurIndex = (Stop + j) % sca.TickLength;

                        for (int i = 0; i < sca.ChannelCount; i++)
                        {
                            sca.channeldata[(CurIndex * sca.ChannelCount) + i] = p.GetSignalData((j * sca.ChannelCount) + i);
                        }
                    }
                }
            }
            else if (Density == DataDensity.X4)
            {
                ticks = 4;

                if (p.packetType == SmartConst.PacketType.SIGNAL_D1X4)
                {
                    for (int j = 0; j < ticks; j++)
                    {
                        int CurIndex = (Stop + j) % sca.TickLength;

                        for (int i = 0; i < sca.ChannelCount; i++)
                        {
                            sca.channeldata[(CurIndex * sca.ChannelCount) + i] = p.GetSignalData((j * sca.ChannelCount) + i);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < ticks; j++)
                    {
                        int CurIndex = (Stop + j) % sca.TickLength;

                        for (int i = 0; i < sca.ChannelCount; i++)
                        {
                            sca.channeldata[(CurIndex * sca.ChannelCount) + i] = p.GetSignalData(i);
                        }
                    }
                }
            }
            else if (Density == DataDensity.X8)
            {
                ticks = 8;

                if (p.packetType == SmartConst.PacketType.SIGNAL_D1X8)
                {
                    for (int j = 0; j < ticks; j++)
                    {
                        int CurIndex = (Stop + j) % sca.TickLength;

                        for (int i = 0; i < sca.ChannelCount; i++)
                        {
                            sca.channeldata[(CurIndex * sca.ChannelCount) + i] = p.GetSignalData((j * sca.ChannelCount) + i);
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < ticks; j++)
                    {
                        int CurIndex = (Stop + j) % sca.TickLength;

                        for (int i = 0; i < sca.ChannelCount; i++)
                        {
                            sca.channeldata[(CurIndex * sca.ChannelCount) + i] = p.GetSignalData(i);
                        }
                    }
                }
            }

            // During the start-up skip, the slots are written but the ring does not advance, so
            // the next packet overwrites them. Example: TicksWaitingToSkip 8 at X2 swallows four
            // packets (8 - 2 - 2 - 2 - 2 = 0).
            if (Resource != null)
            {
                if (Resource.DataBuffer.TicksWaitingToSkip > 0)
                {
                    Resource.DataBuffer.TicksWaitingToSkip -= ticks;
                    ticks = 0;
                }
            }

            sca.Advance(ticks);
        }

        /// <summary>
        /// Collects packets for a little over ScanTimeOut, then reports how many ticks are ready.
        /// Each GetPacket can wait up to 500 ms, and the elapsed time is checked only after a pull,
        /// so one call can last about that long. A null packet with no error just loops. Parse,
        /// termination, adapter and other receive errors set a HAL code and return false.
        /// </summary>
        bool IConveyor.Scan()
        {
            if (!ScanEnabled)
            {
                return false;
            }

            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            SmartCoreBase _core = Core as SmartCoreBase;

            if (_core != null)
            {
                //next tick
                bool SkipCounterMiss = Resource.DataBuffer.TicksWaitingToSkip > 0;

                Stopwatch Stopper = new Stopwatch();

                Stopper.Restart();

                while (true)
                {
                    IThreadablePacket p = _core.GetPacket(SmartCoreBase.PACKET_SIGNAL, 500);

                    if (p != null)
                    {
                        ProcessSignalPacket(Resource, p as PacketSignals);
                    }
                    else
                    {
                        if (_core.ErrorCode != CoreErrorCode.Clear)
                        {
                            if (Core.IsPacketParseError(Core.ErrorCode))
                            {
                                // While start-up ticks are still being skipped (SkipCounterMiss,
                                // taken at entry), checksum errors are cleared and the loop
                                // continues, bypassing the time check for that pass. Other parse
                                // errors become TickMiss.
                                if (Core.ErrorCode == CoreErrorCode.PacketCheckSumError)
                                {
                                    if (SkipCounterMiss)
                                    {
                                        Core.ClearError();
                                        continue;
                                    }
                                }
                                Core.ClearError();
                                HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                            }
                            else if (_core.ErrorCode == CoreErrorCode.ConnectionTerminated)
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.Terminated);
                            }
                            else if (_core.ErrorCode == CoreErrorCode.AdapterFail)
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.AdapterFail);
                            }
                            else
                            {
                                HALError.AssignCoreCode(HALCoreErrorCode.GetRxFail);
                            }
                            return false;
                        }
                    }

                    if (Stopper.ElapsedMilliseconds > ScanTimeOut)
                    {
                        break;
                    }
                }
            }

            Resource.DataBuffer.TicksReceived = 0;
            // The ready count is the smallest fill across accumulators, so every stream can supply
            // it. It is used only when it reaches TicksMin and is capped at TicksMax; e.g. start
            // 100, stop 160, TicksMin 10 and TicksMax 50 give 50 ready ticks. Below TicksMin, 0
            // ticks are ready and Scan returns false.
            int MinTicks = 100000000;
            int MaxTicks = 0;

            foreach (StreamChannelAccumulator sca in Core.StreamFactory.StreamAccList)
            {
                int Diff = sca.TickFillStopIndex - sca.TickFillStartIndex;

                if (Diff < MinTicks)
                {
                    MinTicks = Diff;
                }
                if (Diff > MaxTicks)
                {
                    MaxTicks = Diff;
                }
            }

            int useticks = MinTicks;

            int SampledTicks = 0;

            if (useticks >= Resource.DataBuffer.TicksMin)
            {
                SampledTicks = useticks;

                if (SampledTicks > Resource.DataBuffer.TicksMax)
                {
                    SampledTicks = Resource.DataBuffer.TicksMax;
                }

                // IdleLevel is reset only when enough ticks arrived.
                Description.Resource.IdleLevel = 0;
            }

            Resource.DataBuffer.TicksTotalReady = 0;
            Resource.DataBuffer.TicksReady = SampledTicks;

            return Resource.DataBuffer.TicksReady > 0;
        }

        /// <summary>
        /// A request of 0, or one above TicksReady, means all ready ticks. A count below TicksMin
        /// returns false without transforming.
        /// </summary>
        bool IConveyor.Grab(int TicksToGrab)
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (TicksToGrab == 0)
            {
                TicksToGrab = Resource.DataBuffer.TicksReady;
            }
            else if (TicksToGrab > Resource.DataBuffer.TicksReady)
            {
                TicksToGrab = Resource.DataBuffer.TicksReady;
            }

            if (TicksToGrab < Resource.DataBuffer.TicksMin)
            {
                return false;
            }

            // Transform reads this count and runs synchronously on the calling thread.
            Resource.DataBuffer.TicksReceived = TicksToGrab;
            (this as IConveyor).Transform();

            return true;
        }

        /// <summary>
        /// A missing emitter description is ignored.
        /// </summary>
        private void UpdateEmitterInfoValue(Resource_MultiChannel Resource, int Index, short Value)
        {
            EmitterDescription edes1 = Resource.EmitterFactory.GetEmitterDescription(Index);
            if (edes1 != null)
            {
                edes1.InfoValue = Value;
            }
        }

        /// <summary>
        /// Unpacks TicksReceived ticks from each accumulator into DataOut rows of
        /// InputHardwareChannelCountExternal columns; sample values are shifted right 8 bits, then
        /// divided by DataDivider. Only primary ticks (the first of each packet) get service
        /// decoding: counter check, battery, SD card, impedance state and values, events, pulse and
        /// saturation, accelerometer and electrode flags. Used counts output rows and can differ
        /// from the ticks consumed, because amendments insert zero rows and drop stale ones. Every
        /// write is bounded by the DataOut length.
        /// </summary>
        bool IConveyor.Transform()
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            int TicksReceived = Resource.DataBuffer.TicksReceived;

            int _out_channel_num = Resource.InputHardwareChannelCountExternal;

            // Density != 0 means not X1. Multi-tick densities do not write every column on every
            // row, and event values are written up to seven rows ahead, so the rows are zeroed
            // first.
            if (this.Density != 0)
            {
                int Size = TicksReceived * _out_channel_num;
                for (int i = 0; i < Size; i++)
                {
                    Resource.DataBuffer.DataOut[i] = 0;
                }
            }

            int BatteryActive = -1;

            // The grace period shrinks by the ticks of this batch and never goes below 0;
            // mismatches are flagged only once it reaches 0.
            if (TickMissIgnoreCounter > 0)
            {
                TickMissIgnoreCounter -= TicksReceived;
                if (TickMissIgnoreCounter < 0)
                {
                    TickMissIgnoreCounter = 0;
                }
            }

            int tmpVal = 0;
            int OutIndex = 0;

            int MaxSize = Resource.DataBuffer.DataOut.Length;
            foreach (StreamChannelAccumulator sca in Core.StreamFactory.StreamAccList)
            {
                int TicksStart = sca.TickFillStartIndex;

                // TicksReceived here is the local copy taken at entry, so the ring is consumed by
                // that count even when amendments change the reported one.
                int TicksStop = TicksStart + TicksReceived;

                int Used = 0;

                for (int i = TicksStart; i < TicksStop; i++)
                {
                    int Index = i % sca.TickLength;

                    int SubIndex = 1;

                    if (Density == DataDensity.X2)
                    {
                        SubIndex = 2;
                    }
                    else if (Density == DataDensity.X4)
                    {
                        SubIndex = 4;
                    }
                    else if (Density == DataDensity.X8)
                    {
                        SubIndex = 8;
                    }

                    // Secondary ticks of a multi-tick packet copy only samples and the info value,
                    // because ProcessSignalPacket did not write their service slots.
                    if (SubIndex > 1 && i % SubIndex != 0)
                    {
                        for (int j = 0; j < sca.ChannelCount; j++)
                        {
                            tmpVal = sca.channeldata[(Index * sca.ChannelCount) + j];
                            OutIndex = (Used * _out_channel_num) + sca.DataInChannelBaseIndex + j;
                            if (OutIndex < MaxSize)
                            {
                                // Arithmetic shift, then division; e.g. raw 0x00123400 gives
                                // 0x1234 = 4660, or 466 with the test-signal divisor 10.
                                Resource.DataBuffer.DataOut[OutIndex] = (tmpVal >> 8) / DataDivider;
                            }
                        }

                        if (InfoValueChannelIndex != -1)
                        {
                            if (InfoChannelArray != null)
                            {
                                OutIndex = (Used * _out_channel_num) + InfoValueChannelIndex;
                                if (OutIndex < MaxSize)
                                {
                                    Resource.DataBuffer.DataOut[OutIndex] = (int)InfoChannelArray.GetOutData(i);
                                }
                            }
                        }
                        Used++;
                    }
                    else
                    {
                        bool TickMissResult = false;

                        int rowbyte = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 0];
                        // The low bits of service word 0 are the sub counter; e.g. with mask 7,
                        // rowbyte 0x8D gives sub counter 5.
                        int SubCounter = rowbyte & TotalSubCounterMask;

                        int BigCounter = 0;
                        // Big counter check; a counter of 0 is not checked. The first counter is
                        // adopted. A mismatch either amends (zero rows for a forward gap, a drop
                        // for a backward or repeated counter) or flags a miss once the grace
                        // period is over. The expected value then becomes the received counter
                        // plus one; e.g. expected 41 and received 44 inserts three zero rows and
                        // expects 45 next.
                        if (BigCounterEnabled)
                        {
                            BigCounter = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 4];
                            if (BigCounter > 0)
                            {
                                if (Req_BigCounter != -1)
                                {
                                    if (Req_BigCounter != BigCounter)
                                    {
                                        int DiffBC = BigCounter - Req_BigCounter;

                                        if (AmendsEnabled)
                                        {
                                            int SkipCount = DiffBC;

                                            if (SkipCount > 0)
                                            {
                                                // Each inserted row zeroes the data columns. In
                                                // counter debug mode, the accelerometer column shows
                                                // the counter value the missing tick should have
                                                // had. TicksReceived grows by the gap so that
                                                // callers count the inserted rows.
                                                for (int InsertPacket = 0; InsertPacket < SkipCount; InsertPacket++)
                                                {
                                                    for (int j = 0; j < sca.ChannelCount; j++)
                                                    {
                                                        OutIndex = (Used * _out_channel_num) + sca.DataInChannelBaseIndex + j;
                                                        if (OutIndex < MaxSize)
                                                        {
                                                            Resource.DataBuffer.DataOut[OutIndex] = 0;
                                                        }
                                                    }

                                                    if (LowLevel_LibrarySupport.CounterDebugMode)
                                                    {
                                                        if (AccelChannelInvolved)
                                                        {
                                                            OutIndex = (Used * _out_channel_num) + sca.DataInChannelBaseIndex + AccelExternalChannelIndex;
                                                            if (OutIndex < MaxSize)
                                                            {
                                                                Resource.DataBuffer.DataOut[OutIndex] = Req_BigCounter + InsertPacket;
                                                            }
                                                        }
                                                    }

                                                    Used++;
                                                }

                                                Resource.DataBuffer.TicksReceived += SkipCount;

                                                // A gap of 470 or more raises TickOverflowComp
                                                // instead of TickComp.
                                                if (SkipCount >= 470)
                                                {
                                                    HALError.AssignCoreCode(HALCoreErrorCode.TickOverflowComp);
                                                }
                                                else
                                                {
                                                    HALError.AssignCoreCode(HALCoreErrorCode.TickComp);
                                                }

                                            }
                                            else
                                            {
                                                // A backward or repeated counter drops the tick: no
                                                // row is written, the reported count shrinks by one
                                                // (not below 0), and the expected counter is left as
                                                // it was.
                                                Resource.DataBuffer.TicksReceived--;
                                                if (Resource.DataBuffer.TicksReceived >= 0)
                                                {
                                                    continue;
                                                }
                                                Resource.DataBuffer.TicksReceived = 0;
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (TickMissIgnoreCounter == 0)
                                            {
                                                TickMissResult = true;
                                            }
                                        }

                                        Req_BigCounter = BigCounter;
                                    }
                                }
                                else
                                {
                                    Req_BigCounter = BigCounter;
                                }
                                //algorithmically
                                Req_BigCounter++;
                            }
                        }
                        else
                        {
                            // Small counter check: a mismatch flags a miss once the grace period
                            // is over, and resynchronises. The expected value then steps by one.
                            // Example with wrap 7: expected 3 and received 5 gives a miss and
                            // expects 6 next. BigCounter takes the sub counter for the debug
                            // output below.
                            int Counter = SubCounter;

                            if (Req_SmallCounter != -1)
                            {//do packet test for small counter only
                                if (Req_SmallCounter != Counter)
                                {
                                    if (TickMissIgnoreCounter == 0)
                                    {
                                        TickMissResult = true;
                                    }

                                    Req_SmallCounter = Counter;
                                }
                            }
                            else
                            {
                                Req_SmallCounter = Counter;
                            }
                            //algorithmically
                            Req_SmallCounter++;
                            // Past TotalSubCounter the expected value wraps to 0, so it cycles
                            // from 0 to TotalSubCounter.
                            if (Req_SmallCounter > TotalSubCounter)
                            {
                                Req_SmallCounter = 0;
                            }

                            BigCounter = Counter;
                        }

                        // Status decoding runs only for ticks that passed the counter check; a
                        // missed tick still gets its samples copied below.
                        if (!TickMissResult)
                        {
                            int CardState = -1;

                            BatteryActive = -1;

                            PowerSupplyMode BatteryMode = PowerSupplyMode.NoChange;

                            // NetworkV3: bit 7 of service word 0 is the impedance bit. On version
                            // 97, the referent index arrives on sub counter 1, and the battery
                            // value arrives on BatterySubCounter as the whole of service word 1;
                            // other versions take the battery from bits 16 to 23. SmartBFB skips
                            // battery decoding, and externally powered resources report mains.
                            if (Description.ProtocolMode == ProtocolMode.NetworkV3)
                            {
                                BatteryActive = (rowbyte & 128) > 0 ? 1 : 0;

                                if (SubCounter == 1)
                                {
                                    if (Resource.Version == 97)
                                    {
                                        int ReferentIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1];//int, 4 bytes ADC set by AIR device
                                        ReferentIndex--;

                                        if (ReferentIndex != ReferentIndexLast)
                                        {
                                            ReferentIndexLast = ReferentIndex;
                                        }
                                    }
                                }

                                if (SubCounter == BatterySubCounter)
                                {
                                    if (Description.ProtocolClass != ProtocolClass.SmartBFB)
                                    {
                                        if (!Description.Resource.ExternalPowerProvided)
                                        {
                                            int BatterySet = 0;

                                            if (Resource.Version == 97)
                                            {
                                                BatterySet = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1];
                                            }
                                            else
                                            {
                                                BatterySet = (sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1] & 0x00FF0000) >> 16;
                                            }

                                            Description.SetPowerSupplyMode(BatterySet, true, false);
                                            BatteryMode = Resource.PowerMode;
                                        }
                                        else
                                        {
                                            Description.SetPowerSupplyMode(PowerSupplyMode.MainsPowered, true);
                                        }
                                    }

                                }
                            }
                            else if (Description.ProtocolMode == ProtocolMode.NetworkV2 || IsSmart1AdvancedMode(Resource.Version))
                            {
                                //for all BT type devices, bit 7
                                BatteryActive = (rowbyte & 128) > 0 ? 1 : 0;

                                // SD card state comes from bits 19 to 21 of service word 1 on sub
                                // counter 6 for version 98. On other versions it comes from bits 3
                                // to 5 of service word 0 on every primary tick; e.g. rowbyte 0x18
                                // gives state 3.
                                if (Is64Mode_(Resource.Version))
                                {
                                    if (SubCounter == 6)
                                    {
                                        CardState = (sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1] & 0x380000) >> 19;
                                        if (Description.ParamStatus != null)
                                        {
                                            Description.ParamStatus.UpdateSDState((SDCardState)CardState);
                                        }
                                    }
                                }
                                else
                                {
                                    CardState = (rowbyte & 0x38) >> 3;
                                    if (Description.ParamStatus != null)
                                    {
                                        Description.ParamStatus.UpdateSDState((SDCardState)CardState);
                                    }
                                }

                                // The battery is decoded here only for SmartBLE, SmartToms and
                                // SmartUpper, from the top byte of service word 1.
                                if (SubCounter == BatterySubCounter)
                                {
                                    if (Description.ProtocolClass == ProtocolClass.SmartBLE ||
                                        Description.ProtocolClass == ProtocolClass.SmartToms ||
                                        Description.ProtocolClass == ProtocolClass.SmartUpper)
                                    {
                                        if (!Description.Resource.ExternalPowerProvided)
                                        {
                                            int BatterySet = (int)((sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1] & 0xFF000000) >> 24);

                                            Description.SetPowerSupplyMode(BatterySet, true, false);
                                            BatteryMode = Resource.PowerMode;
                                        }
                                        else
                                        {
                                            Description.SetPowerSupplyMode(PowerSupplyMode.MainsPowered, true);
                                        }
                                    }
                                }

                                // When the impedance bit differs from the stored value, the test
                                // signal is on and the bit is 1, TestSignalModeSwitchedInternally
                                // is raised. This happens only once TicksStart exceeds a fifth of
                                // a second of ticks, e.g. 100 at 500 Hz. Every tick in a batch is
                                // compared with the same stored value, because LastImpedanceOn is
                                // updated only after the loop.
                                if (Description.ProtocolMode == ProtocolMode.NetworkV2 || (Description.ProtocolMode == ProtocolMode.NetworkV1 && Is64Mode_(Resource.Version)))
                                {
                                    if (LastImpedanceOn != BatteryActive)//!= because of first switch
                                    {
                                        if (Resource.TestSignal)
                                        {
                                            if (BatteryActive == 1)
                                            {
                                                if (TicksStart > (Resource.EmitterFactory.SamplingFrequency / 5))
                                                {
                                                    HALError.AssignCoreCode(HALCoreErrorCode.TestSignalModeSwitchedInternally);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The remaining case is version 92 outside NetworkV2 and
                                // NetworkV3. All values come from service word 0: card state from
                                // bits 27 to 29, the impedance bit from bit 31, and a battery
                                // state from bits 24 to 26, converted to percent.
                                CardState = (rowbyte & 939524096) >> 27;
                                BatteryActive = (rowbyte & 0x80000000) > 0 ? 1 : 0;
                                if (Description.ParamStatus != null)
                                {
                                    Description.ParamStatus.UpdateSDState((SDCardState)CardState);
                                }

                                byte btr = (byte)(((rowbyte & 117440512) >> 24).BatteryStateToBatteryPercent());

                                Description.SetPowerSupplyMode(btr, false, false);
                                BatteryMode = Resource.PowerMode;
                            }

                            // Only the low 7 bits of the power mode value go into the battery info
                            // element; NoChange writes nothing.
                            if (BatteryMode != PowerSupplyMode.NoChange)
                            {
                                SetBatteryInfoValue(Resource, (int)(BatteryMode) & 0b01111111, false);
                            }



                            // NetworkV1 SD card tracking accepts only three transitions: into
                            // RECORDING, from RECORDING to READY_TO_RECORD, and into FORMATTING;
                            // any other leaves CurrentSDState as it was. Each accepted change
                            // raises SDCardStateChanged, and leaving RECORDING also zeroes the
                            // record length.
                            if (Description.ProtocolMode == ProtocolMode.NetworkV1)
                            {
                                if (CardState != -1)
                                {
                                    SDCardState NewState = (SDCardState)CardState;
                                    bool StateChanged = false;

                                    if (CurrentSDState == (SDCardState)0xFF)//AIR module just connected
                                    {
                                        CurrentSDState = NewState;
                                    }
                                    else if (
                                        CurrentSDState != SDCardState.RECORDING &&
                                        NewState == SDCardState.RECORDING
                                        )
                                    {
                                        CurrentSDState = NewState;
                                        StateChanged = true;
                                    }
                                    else if
                                    (
                                        CurrentSDState == SDCardState.RECORDING &&
                                        NewState == SDCardState.READY_TO_RECORD
                                    )
                                    {//for v1 SD-дежурный моды просто идет RECORDING -> READY_TO_RECORD without post store
                                        CurrentSDState = NewState;
                                        StateChanged = true;
                                    }
                                    else if
                                    (
                                        CurrentSDState != SDCardState.FORMATTING &&
                                        NewState == SDCardState.FORMATTING
                                    )
                                    {
                                        CurrentSDState = NewState;
                                        StateChanged = true;
                                    }

                                    if (StateChanged)
                                    {
                                        if (CurrentSDState != SDCardState.RECORDING)
                                        {
                                            if (Description.ParamStatus != null)
                                            {
                                                Description.ParamStatus.SetRecordLength(0, 0);
                                            }
                                        }
                                        HALError.AssignCoreCode(HALCoreErrorCode.SDCardStateChanged);
                                    }
                                }
                            }

                            // Impedance state machine. In WorkingNormal (or unset), an impedance
                            // bit of 0 sets a restriction and drops to WorkingLimited. The
                            // restriction is InTestSignalMode in test-signal mode,
                            // ImpedanceRegimeWasNotSwitchedOn while recording (unless the switch
                            // result is SwitchedOff), and DeviceIsNotReady otherwise. Still in
                            // WorkingNormal, impedance values are decoded according to the
                            // protocol mode and version.
                            if (ImpProcState == ImpedanceProcessingState.WorkingNormal || ImpProcState == (ImpedanceProcessingState)(-1))
                            {
                                if (BatteryActive == 0)
                                {
                                    if (Resource.TestSignal)
                                    {
                                        Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.InTestSignalMode, true, false);
                                    }
                                    else
                                    {
                                        bool NeedLimit = false;
                                        if (Description.ParamStatus != null)
                                        {
                                            if (Description.ParamStatus.StorageState == InternalStorageState.RecordOn || CurrentSDState == SDCardState.RECORDING)
                                            {
                                                NeedLimit = true;
                                            }
                                            if (Description.ParamStatus.ImpSwitchResult == ImpedanceSwitchResult.SwitchedOff)
                                            {
                                                NeedLimit = false;
                                            }
                                        }

                                        if (NeedLimit)
                                        {
                                            Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.ImpedanceRegimeWasNotSwitchedOn, true, false);
                                        }
                                        else
                                        {
                                            Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.DeviceIsNotReady, true, false);
                                        }
                                    }

                                    ImpProcState = ImpedanceProcessingState.WorkingLimited;
                                }

                                // Values come from service word 3, indexed by the sub counter;
                                // versions 97 and 120 in NetworkV3 use word 2 instead. On
                                // GNDSubCounter, service word 1 also carries the ground value,
                                // which is passed with index -1. Version 92 in NetworkV1 instead
                                // takes words 1 and 2 on sub counters 1 to 5 and has no ground
                                // call.
                                if (ImpProcState == ImpedanceProcessingState.WorkingNormal)
                                {
                                    if (Description.ProtocolMode == ProtocolMode.NetworkV2)
                                    {
                                        int ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 3];

                                        SetImpedancesBTEx(Resource, ElectrodeIndex, 0, SubCounter);

                                        if (SubCounter == GNDSubCounter)
                                        {
                                            ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1];

                                            SetImpedancesBTEx(Resource, ElectrodeIndex, 0, -1);
                                        }
                                    }
                                    else if (Description.ProtocolMode == ProtocolMode.NetworkV1)
                                    {
                                        if (IsSmart1AdvancedMode(Resource.Version))
                                        {
                                            int ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 3];

                                            SetImpedancesBCIADV(Resource, ElectrodeIndex, 0, SubCounter);

                                            if (SubCounter == GNDSubCounter)
                                            {
                                                ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1];

                                                SetImpedancesBCIADV(Resource, ElectrodeIndex, 0, -1);
                                            }
                                        }
                                        else
                                        {
                                            if (SubCounter >= 1 && SubCounter <= 5)
                                            {
                                                int ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1];
                                                SetImpedancesBCI(Resource, ElectrodeIndex, 1, SubCounter);

                                                ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 2];
                                                SetImpedancesBCI(Resource, ElectrodeIndex, 2, SubCounter);
                                            }
                                        }
                                    }
                                    else if (Description.ProtocolMode == ProtocolMode.NetworkV3)
                                    {
                                        if (Resource.Version == 97)
                                        {
                                            int ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 2];

                                            SetImpedancesBFB(Resource, ElectrodeIndex, SubCounter);

                                            if (SubCounter == GNDSubCounter)
                                            {
                                                ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1];

                                                SetImpedancesBFB(Resource, ElectrodeIndex, -1);
                                            }
                                        }
                                        else if (Resource.Version == 120)
                                        {
                                            int ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 2];

                                            SetImpedancesBFB6(Resource, ElectrodeIndex, SubCounter);

                                            if (SubCounter == GNDSubCounter)
                                            {
                                                ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1];

                                                SetImpedancesBFB6(Resource, ElectrodeIndex, -1);
                                            }
                                        }
                                        else
                                        {
                                            int ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 3];

                                            SetImpedancesBFBAdv(Resource, ElectrodeIndex, SubCounter);

                                            if (SubCounter == GNDSubCounter)
                                            {
                                                ElectrodeIndex = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1];

                                                SetImpedancesBFBAdv(Resource, ElectrodeIndex, -1);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (ImpProcState == ImpedanceProcessingState.WorkingLimited)
                            {
                                // In WorkingLimited, all impedances read -1. An impedance bit of 1
                                // lowers the regime-not-on and not-ready restrictions, and the
                                // test-signal restriction follows Resource.TestSignal. Once no
                                // restriction remains, processing returns to WorkingNormal from
                                // the next primary tick.
                                if (Resource.ImpedanceArray != null)
                                {
                                    Resource.ImpedanceArray.SetAllValues(-1, false);
                                }

                                if (BatteryActive == 1)
                                {
                                    Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.ImpedanceRegimeWasNotSwitchedOn | ImpedanceRestrictionCode.DeviceIsNotReady, false, false);
                                }


                                if (Resource.TestSignal)
                                {
                                    if ((Resource.ImpedanceRestrictions & ImpedanceRestrictionCode.InTestSignalMode) == 0)
                                    {
                                        Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.InTestSignalMode, true, false);
                                    }
                                }
                                else
                                {
                                    if ((Resource.ImpedanceRestrictions & ImpedanceRestrictionCode.InTestSignalMode) > 0)
                                    {
                                        Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.InTestSignalMode, false, false);
                                    }
                                }

                                if (Resource.ImpedanceRestrictions == ImpedanceRestrictionCode.Clear)
                                {
                                    ImpProcState = ImpedanceProcessingState.WorkingNormal;
                                }
                            }

                            UpdateThreshold(Resource);

                            if (InfoValueChannelIndex != -1)
                            {
                                if (InfoChannelArray != null)
                                {
                                    OutIndex = (Used * _out_channel_num) + InfoValueChannelIndex;
                                    if (OutIndex < MaxSize)
                                    {
                                        Resource.DataBuffer.DataOut[OutIndex] = (int)InfoChannelArray.GetOutData(i);
                                    }
                                }
                            }

                            // NetworkV2 without sync stimulation: bits 24, 28 and 29 of service
                            // word 2 become event values 1, 2 and 4; e.g. 0x11000000 gives 3. A
                            // zero word writes nothing.
                            if (Description.ProtocolMode == ProtocolMode.NetworkV2 && !SmartSyncModeStimulationEnabled)
                            {
                                int eventvalue = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 2];
                                if (eventvalue != 0)
                                {//states not the events-stimulation on going add nonzero sensitivity

                                    int filtered = 0;

                                    if ((eventvalue & 0x1000000) > 0)//0x1000000
                                    {
                                        filtered |= 1;
                                    }

                                    if ((eventvalue & 0x10000000) > 0)//0x10000000
                                    {
                                        filtered |= 2;
                                    }

                                    if ((eventvalue & 0x20000000) > 0)//0x20000000
                                    {
                                        filtered |= 4;
                                    }

                                    if (EventExternalChannelIndex != -1)
                                    {
                                        // For multi-tick densities, the primary row gets all three
                                        // values. Values 2 and 4 are also copied into the next
                                        // seven rows, to cover the secondary ticks of the packet,
                                        // which write no event column; value 1 stays on the
                                        // primary row.
                                        if (Density != DataDensity.X1)
                                        {
                                            //only primary button
                                            OutIndex = (Used * _out_channel_num) + EventExternalChannelIndex;
                                            if (OutIndex < MaxSize)
                                            {
                                                Resource.DataBuffer.DataOut[OutIndex] = filtered;
                                            }

                                            //even a little stimulus
                                            filtered &= 6;

                                            if (filtered > 0)
                                            {
                                                for (int d = 1; d < 8; d++)
                                                {
                                                    OutIndex = ((Used + d) * _out_channel_num) + EventExternalChannelIndex;
                                                    if (OutIndex < MaxSize)
                                                    {
                                                        Resource.DataBuffer.DataOut[OutIndex] = filtered;
                                                    }
                                                }
                                            }

                                        }
                                        else
                                        {
                                            OutIndex = (Used * _out_channel_num) + EventExternalChannelIndex;
                                            if (OutIndex < MaxSize)
                                            {
                                                Resource.DataBuffer.DataOut[OutIndex] = filtered;
                                            }
                                        }
                                    }

                                    // The raw event word also goes to the keyboard state check
                                    // when a keyboard is attached.
                                    if (Resource.Keyboard != null)
                                    {
                                        Resource.Keyboard.CheckKeyStates((UInt32)eventvalue);
                                    }
                                }
                            }
                            else if (Description.ProtocolMode == ProtocolMode.NetworkV1 || (Description.ProtocolMode == ProtocolMode.NetworkV2 && SmartSyncModeStimulationEnabled))
                            {
                                // Versions other than 92 pass the upper 16 bits of service word 2
                                // through EventSP; the result goes to the event column of the
                                // primary row.
                                if (IsSmart1AdvancedMode(Resource.Version))
                                {
                                    int eventvalue = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 2] & unchecked((int)0xFFFF0000);

                                    int filtered = EventSP.GetData(eventvalue);

                                    if (EventExternalChannelIndex != -1)
                                    {
                                        OutIndex = (Used * _out_channel_num) + EventExternalChannelIndex;
                                        if (OutIndex < MaxSize)
                                        {
                                            Resource.DataBuffer.DataOut[OutIndex] = filtered;
                                        }
                                    }
                                }
                            }

                            if (PulseExternalChannelIndex != -1)
                            {
                                // Pulse data arrives on sub counter 7 in service word 3. Bits 16
                                // to 22 give the low seven bits of the pulse, and bits 24 and 25,
                                // shifted by 17, give bits 7 and 8. Saturation is bits 8 to 15,
                                // and bit 5 of the low byte is the alarm. Example: 0x01480000
                                // gives 72 | 128 = 200.
                                if (SubCounter == 7)
                                {
                                    int pulsevalue = sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 3];
                                    ushort Pulse_07 = (ushort)((pulsevalue & 0x7F0000) >> 16);
                                    ushort Pulse_89 = (ushort)((pulsevalue & 0x3000000) >> (16 + 1));
                                    Int16 Pulse = (Int16)(Pulse_07 | Pulse_89);

                                    byte Sat = (byte)((pulsevalue & 0xFF00) >> 8);

                                    bool Alarming = (((byte)(pulsevalue & 0xFF) & 32) > 0);

                                    if (Alarming)
                                    {
                                        if (Alarm == AlarmState.None)
                                        {
                                            Alarm = AlarmState.SensorAlarm;
                                            HALError.AssignCoreCode(HALCoreErrorCode.PatientMissing);
                                        }
                                    }
                                    else
                                    {
                                        if (Alarm != AlarmState.None)
                                        {
                                            Alarm = AlarmState.None;
                                            HALError.AssignCoreCode(HALCoreErrorCode.SensorOK);
                                        }
                                    }

                                    // A pulse reading of 511 or more, or a saturation reading of
                                    // 127 or more, is ignored and the held value stays. During an
                                    // alarm, accepted readings are stored as 0.
                                    if (Pulse < 511)
                                    {
                                        if (!Alarming)
                                        {
                                            pulseValue = Pulse;
                                        }
                                        else
                                        {
                                            pulseValue = 0;
                                        }
                                    }

                                    if (Sat < 127)
                                    {
                                        if (!Alarming)
                                        {
                                            satValue = Sat;
                                        }
                                        else
                                        {
                                            satValue = 0;
                                        }
                                    }

                                    if (PulseExternalChannelIndex != -1)
                                    {
                                        OutIndex = (Used * _out_channel_num) + PulseExternalChannelIndex;
                                        if (OutIndex < MaxSize)
                                        {
                                            Resource.DataBuffer.DataOut[OutIndex] = pulseValue;
                                        }

                                        UpdateEmitterInfoValue(Resource, PulseExternalChannelIndex, pulseValue);
                                    }
                                    if (SaturationExternalChannelIndex != -1)
                                    {
                                        OutIndex = (Used * _out_channel_num) + SaturationExternalChannelIndex;
                                        if (OutIndex < MaxSize)
                                        {
                                            Resource.DataBuffer.DataOut[OutIndex] = satValue;
                                        }

                                        UpdateEmitterInfoValue(Resource, SaturationExternalChannelIndex, satValue);
                                    }
                                }
                                else
                                {
                                    // Ticks without pulse data repeat the held values so the
                                    // columns stay continuous.
                                    if (PulseExternalChannelIndex != -1)
                                    {
                                        OutIndex = (Used * _out_channel_num) + PulseExternalChannelIndex;
                                        if (OutIndex < MaxSize)
                                        {
                                            Resource.DataBuffer.DataOut[OutIndex] = pulseValue;
                                        }
                                    }
                                    if (SaturationExternalChannelIndex != -1)
                                    {
                                        OutIndex = (Used * _out_channel_num) + SaturationExternalChannelIndex;
                                        if (OutIndex < MaxSize)
                                        {
                                            Resource.DataBuffer.DataOut[OutIndex] = satValue;
                                        }
                                    }
                                }
                            }

                            // The accelerometer is decoded only in NetworkV1 and outside counter
                            // debug mode. On AccelSubCounter ticks it is service word 1 shifted
                            // right 8 as unsigned; other primary ticks write 0. Unlike pulse, its
                            // column index adds DataInChannelBaseIndex.
                            if (AccelChannelInvolved)
                            {
                                if (Description.ProtocolMode == ProtocolMode.NetworkV1)
                                {
                                    if (!LowLevel_LibrarySupport.CounterDebugMode)
                                    {
                                        OutIndex = (Used * _out_channel_num) + sca.DataInChannelBaseIndex + AccelExternalChannelIndex;
                                        if (OutIndex < MaxSize)
                                        {
                                            if (SubCounter == AccelSubCounter)
                                            {
                                                uint accelvalue = ((uint)sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1]) >> 8;
                                                if (AccelExternalChannelIndex != -1)
                                                {
                                                    Resource.EmitterFactory.GetEmitterDescription(AccelExternalChannelIndex).InfoValue = (int)accelvalue;
                                                }
                                                Resource.DataBuffer.DataOut[OutIndex] = (int)accelvalue;
                                            }
                                            else
                                            {
                                                Resource.DataBuffer.DataOut[OutIndex] = 0;
                                            }
                                        }
                                    }
                                }
                            }

                        }

                        // Electrode flags are read in NetworkV1 once ElectrodeFlags is something
                        // other than None. They are the low byte of service word 1 on sub counter
                        // 2, and a nonzero byte that differs from the last handled one goes to
                        // ProcessElectrodeFlagsChange. This runs even on missed ticks.
                        if (Description.ProtocolMode == ProtocolMode.NetworkV1)
                        {
                            if (Description.ParamStatus.ElectrodeFlags != ElectrodeHardwareFlags.None)
                            {
                                if (SubCounter == 2)//DryOrNot
                                {
                                    byte Flags = (byte)(sca.servicechanneldata[(Index * sca.ServiceChannelCount) + 1] & 255);

                                    if (Flags != 0)//if we passed check of invalid flags, the following must work
                                    {
                                        if (Flags != DryFlagsLast)
                                        {
                                            ProcessElectrodeFlagsChange((ElectrodeHardwareFlags)Flags);
                                        }
                                    }
                                }
                            }
                        }

                        // A miss resets both expected counters, so the next primary tick
                        // resynchronises instead of flagging again.
                        if (TickMissResult)
                        {
                            this.ResetPacketCounters();
                            HALError.AssignCoreCode(HALCoreErrorCode.TickMiss);
                        }

                        for (int j = 0; j < sca.ChannelCount; j++)
                        {
                            tmpVal = sca.channeldata[(Index * sca.ChannelCount) + j];
                            OutIndex = (Used * _out_channel_num) + sca.DataInChannelBaseIndex + j;
                            if (OutIndex < MaxSize)
                            {
                                Resource.DataBuffer.DataOut[OutIndex] = (tmpVal >> 8) / DataDivider;
                            }
                        }

                        // In counter debug mode, the accelerometer column carries this tick's
                        // counter, big or small.
                        if (LowLevel_LibrarySupport.CounterDebugMode)
                        {
                            if (AccelChannelInvolved)
                            {
                                OutIndex = (Used * _out_channel_num) + sca.DataInChannelBaseIndex + AccelExternalChannelIndex;
                                if (OutIndex < MaxSize)
                                {
                                    Resource.DataBuffer.DataOut[OutIndex] = BigCounter;
                                }
                            }
                        }

                        Used++;
                    }
                }

                // Only the last decoded tick's impedance bit survives the batch; it is -1 when no
                // tick of the batch passed the counter check. The ring start then advances by the
                // ticks consumed.
                LastImpedanceOn = BatteryActive;
                sca.TickFillStartIndex += TicksReceived;
            }

            return true;
        }

        /// <summary>
        /// Version 92 impedances: bytes 1 to 3 of the word go to consecutive slots starting at
        /// ((DeviceIndex - 1) * 5 + (Counter - 1)) * 4. Example: DeviceIndex 2 and Counter 3 give
        /// slots 28 to 30. A negative start is ignored.
        /// </summary>
        protected void SetImpedancesBCI(Resource_MultiChannel Resource, int Value, int DeviceIndex, int Counter)
        {
            if (Resource.ImpedanceArray != null)
            {
                int To = ((DeviceIndex - 1) * 5 + (Counter - 1)) * 4;

                if (To < 0)
                {
                    return;
                }

                for (int i = 0; i < 3; i++)
                {
                    int fval = 0;
                    switch (i)
                    {
                        case 0:
                            fval = (Value & 0x0000FF00) >> 8;
                            break;
                        case 1:
                            fval = (Value & 0x00FF0000) >> 16;
                            break;
                        case 2:
                            fval = (int)((Value & 0xFF000000) >> 24);
                            break;
                    }
                    float val = fval;
                    Resource.ImpedanceArray.SetValue(val, To + i, Resource.ImpedancesActive, true);
                }
            }
        }

        /// <summary>
        /// Ground (Counter -1) takes the low byte into slot 32, or slot 64 on version 98. Other
        /// words fill slots from Counter * 4: versions 96 and 98 use all four bytes, and others use
        /// bytes 1 to 3. Example: version 96, Counter 2 and Value 0x04030201 give slots 8 to 11 =
        /// 1, 2, 3, 4.
        /// </summary>
        protected void SetImpedancesBCIADV(Resource_MultiChannel Resource, int Value, int DeviceIndex, int Counter)
        {
            if (Resource.ImpedanceArray != null)
            {
                if (Counter == -1)
                {
                    int GndIndex = 32;
                    if (Is64Mode_(Resource.Version))
                    {
                        GndIndex = 64;
                    }
                    float val = Value & 0x000000FF;
                    Resource.ImpedanceArray.SetValue(val, GndIndex, Resource.ImpedancesActive, true);
                    return;
                }


                int ModeUsed = 3;
                if (Is32Mode_(Resource.Version) || Is64Mode_(Resource.Version))
                {
                    ModeUsed = 4;
                }


                int To = Counter * 4;

                if (To < 0)
                {
                    return;
                }

                if (ModeUsed == 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        int fval = 0;
                        switch (i)
                        {
                            case 0:
                                fval = (Value & 0x0000FF00) >> 8;
                                break;
                            case 1:
                                fval = (Value & 0x00FF0000) >> 16;
                                break;
                            case 2:
                                fval = (int)((Value & 0xFF000000) >> 24);
                                break;
                        }
                        float val = fval;
                        Resource.ImpedanceArray.SetValue(val, To + i, Resource.ImpedancesActive, true);
                    }
                }
                else if (ModeUsed == 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        int fval = 0;
                        switch (i)
                        {
                            case 0:
                                fval = (Value & 0x000000FF) >> 0;
                                break;
                            case 1:
                                fval = (Value & 0x0000FF00) >> 8;
                                break;
                            case 2:
                                fval = (Value & 0x00FF0000) >> 16;
                                break;
                            case 3:
                                fval = (int)((Value & 0xFF000000) >> 24);
                                break;
                        }
                        float val = fval;
                        Resource.ImpedanceArray.SetValue(val, To + i, Resource.ImpedancesActive, true);
                    }
                }
            }
        }

        /// <summary>
        /// Writes four bytes, low byte first, into slots starting at Counter * 4, or at 32 for
        /// ground; e.g. Counter 5 fills slots 20 to 23.
        /// </summary>
        protected void SetImpedancesBTEx(Resource_MultiChannel Resource, int Value, int DeviceIndex, int Counter)
        {
            if (Resource.ImpedanceArray != null)
            {
                int To = Counter * 4;

                if (Counter == -1)
                {
                    To = 32;
                }

                for (int i = 0; i < 4; i++)
                {
                    int fval = 0;
                    switch (i)
                    {
                        case 0:
                            fval = (Value & 0x000000FF) >> 0;
                            break;
                        case 1:
                            fval = (Value & 0x0000FF00) >> 8;
                            break;
                        case 2:
                            fval = (Value & 0x00FF0000) >> 16;
                            break;
                        case 3:
                            fval = (int)((Value & 0xFF000000) >> 24);
                            break;
                    }
                    float val = fval;
                    Resource.ImpedanceArray.SetValue(val, To + i, Resource.ImpedancesActive, true);
                }
            }
        }

        /// <summary>
        /// Writes the whole Value to element Index, or to element 4 for ground. The hardware
        /// referent flag follows ReferentIndexLast: a value of 4 marks elements 1 and 3, and any
        /// other value marks the element whose Index equals it. Missing elements are ignored.
        /// </summary>
        protected void SetImpedancesBFB(Resource_MultiChannel Resource, int Value, int Index)
        {
            if (Resource.ImpedanceArray != null)
            {
                int To = Index;

                if (Index == -1)
                {
                    To = 4;
                }

                ImpedanceElement ie = Resource.ImpedanceArray.GetElement(To);

                if (ie != null)
                {
                    if (ReferentIndexLast == 4)
                    {//FP1-2 with BIP
                        ie.HardwareReferent = (Index == 1 || Index == 3);
                    }
                    else
                    {
                        ie.HardwareReferent = (Index == ReferentIndexLast);
                    }

                    ie.Active = Resource.ImpedancesActive;
                    Resource.ImpedanceArray.SetValue(Value, ie, true);
                }
            }
        }

        /// <summary>
        /// Ground takes the top byte into slot 6; other indexes get the whole Value as a float.
        /// </summary>
        protected void SetImpedancesBFB6(Resource_MultiChannel Resource, int Value, int Index)
        {
            if (Resource.ImpedanceArray != null)
            {
                if (Index == -1)
                {
                    float val = (Value & 0xFF000000) >> 24;
                    Resource.ImpedanceArray.SetValue(val, 6, Resource.ImpedancesActive, true);
                    return;
                }

                int To = Index;
                float v = Value;
                Resource.ImpedanceArray.SetValue(v, To, Resource.ImpedancesActive, true);
            }
        }

        /// <summary>
        /// Ground takes the top byte into slot 16. Other indexes put the low byte and the second
        /// byte into slots Index * 2 and Index * 2 + 1; e.g. Index 3 fills slots 6 and 7.
        /// </summary>
        protected void SetImpedancesBFBAdv(Resource_MultiChannel Resource, int Value, int Index)
        {
            if (Resource.ImpedanceArray != null)
            {
                int To;
                if (Index == -1)
                {
                    float val = (Value & 0xFF000000) >> 24;
                    Resource.ImpedanceArray.SetValue(val, 16, Resource.ImpedancesActive, true);
                    return;
                }

                To = Index * 2;

                for (int i = 0; i < 2; i++)
                {
                    int iVal = 0;
                    switch (i)
                    {
                        case 0:
                            iVal = (Value & 0x000000FF) >> 0;
                            break;
                        case 1:
                            iVal = (Value & 0x0000FF00) >> 8;
                            break;
                    }

                    float val = iVal;

                    Resource.ImpedanceArray.SetValue(val, To + i, Resource.ImpedancesActive, true);
                }
            }
        }

        /// <summary>
        /// Marks the battery element active, then packs its high and low parts into the info array
        /// at the element's arrange index, so Transform's info channel output carries the battery
        /// value. It needs InfoChannelArray, which Setup assigns.
        /// </summary>
        protected void SetBatteryInfoValue(Resource_MultiChannel Resource, int Value, bool Charging)
        {
            if (Resource.BatteryElement != null)
            {
                InfoBatteryElement ibe = Resource.BatteryElement;

                ibe.ResultValue = Value;
                ibe.Active = true;
                ibe.Charging = Charging;

                InfoChannelArray.UpdateOutData(ibe.ArrangeIndex, ibe.GetHighPartData() | ibe.GetLowPartData());
            }
        }

        /// <summary>
        /// Copies preliminary and result impedance values to the emitters they belong to. Elements
        /// with EmitterIndex -1, or without a description, are skipped.
        /// </summary>
        bool IConveyor.UpdateServiceData()
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (Resource.ImpedanceArray != null)
            {
                foreach (ImpedanceElement ie in Resource.ImpedanceArray)
                {
                    EmitterDescription edes = null;

                    if (ie.EmitterIndex != -1)
                    {
                        edes = Resource.EmitterFactory.GetEmitterDescription(ie.EmitterIndex);
                    }

                    if (edes != null)
                    {
                        edes.ImpedancePreliminaryValue = ie.PreliminaryValue;
                        edes.ImpedanceResultValue = ie.ResultValue;
                    }
                }
            }

            return true;
        }

        protected virtual void UpdateThreshold(Resource_MultiChannel Resource)
        {
        }

        /// <summary>
        /// Toggles impedance: off when the last transformed batch reported the impedance bit as 1,
        /// and on otherwise (including -1 before any tick). It is allowed only with an info channel
        /// or Code data, neither of the two low restriction bits set, the SMART_AIR_INTERFACE flag
        /// present, and no test signal. The command is sent without a recording check and without
        /// waiting for a confirm. DeviceIsNotReady is raised when switching off and lowered when
        /// switching on.
        /// </summary>
        SwitchImpedanceResult IImpedanceSwitcher.SwitchImpedance(bool State)
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            bool RestrictionsClear = ((int)Resource.ImpedanceRestrictions & 0b0011) > 0;

            bool ImpedanceAllowed = (InfoValueChannelInvolved || Resource.DataType == InputDataType.Code) && (!RestrictionsClear &&
                Resource.EmitterFactory.IsExtraChannelConfigFlagSet(ExtraChannelConfig.SMART_AIR_INTERFACE)) && !Resource.TestSignal;

            int Prev = LastImpedanceOn;

            bool ForceImpSet = false;

            SwitchImpedanceResult Result = SwitchImpedanceResult.Failed;

            if (ImpedanceAllowed)
            {
                bool ImpedanceOn = Prev == 1 ? false : true;

                if (SetupImpedanceMode(Resource, ImpedanceOn, false, ForceImpSet))
                {
                    Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.DeviceIsNotReady, !ImpedanceOn, false);
                    Result = SwitchImpedanceResult.OK;
                }
            }
            else
            {
                Result = SwitchImpedanceResult.NotAllowed;
            }

            return Result;
        }

        /// <summary>
        /// Acts on a change of flags, or on the first report after Setup. Invalid flags raise the
        /// dry restriction and fix processing at WorkingRestricted, after which later calls skip
        /// the impedance part. For Code data with valid flags, impedance is enabled without a
        /// confirm; after 100 ms on the calling thread, the dry and not-ready restrictions are
        /// lowered, and processing returns to WorkingNormal when none remain. Every handled change
        /// raises ElectrodeTypeChanged.
        /// </summary>
        protected void ProcessElectrodeFlagsChange(ElectrodeHardwareFlags newFlags)
        {
            if (Description.ParamStatus.ElectrodeFlags != newFlags || !ElectrodeTypeDetected)
            {
                ElectrodeTypeDetected = true;

                Description.ParamStatus.ElectrodeFlags = newFlags;

                if (ImpProcState != ImpedanceProcessingState.WorkingRestricted)
                {
                    Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

                    if (Resource != null)
                    {
                        if (newFlags == ElectrodeHardwareFlags.Invalid)
                        {
                            Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.DryEarOnSomeElectrode, true, true);

                            //electrodes masks and flags are not reliable
                            ImpProcState = ImpedanceProcessingState.WorkingRestricted;
                        }
                        else
                        {
                            if (Resource.DataType == InputDataType.Code)
                            {//change impedance restriction for MK-4 dry flags
                                SetupImpedanceMode(Resource, true, false, false);
                                Thread.Sleep(100);
                                Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.DryEarOnSomeElectrode, false, true);
                                //can be predefined - otherwise complete setup must be done
                                Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.DeviceIsNotReady, false, true);

                                if (Resource.ImpedanceRestrictions == ImpedanceRestrictionCode.Clear)
                                {
                                    ImpProcState = ImpedanceProcessingState.WorkingNormal;
                                }
                            }
                        }
                    }
                }
                HALError.AssignCoreCode(HALCoreErrorCode.ElectrodeTypeChanged);
                DryFlagsLast = (int)newFlags;
            }
        }

        /// <summary>
        /// The dry restriction is raised exactly when ElectrodeFlags is Invalid and lowered
        /// otherwise; ParamStatus must exist.
        /// </summary>
        protected void UpdateOnlineImpedanceRestrictionForElectrodeType(Resource_MultiChannel Resource, bool Initial = false)
        {
            bool flags = Description.ParamStatus.ElectrodeFlags == ElectrodeHardwareFlags.Invalid;
            Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.DryEarOnSomeElectrode, flags, true);
        }



        /// <summary>
        /// Compares the first SignatureLength bytes, so buf needs at least that many.
        /// </summary>
        private bool SignatureConforms(byte[] buf, byte[] sbuf)
        {
            for (int i = 0; i < SignatureLength; i++)
            {
                if (buf[i] != sbuf[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Patterns are tried in a fixed order, and the first match wins.
        /// </summary>
        protected SignatureType GetSignatureType(byte[] buf)
        {
            if (SignatureConforms(buf, signature_bt))
            {
                return SignatureType.BT;
            }

            if (SignatureConforms(buf, signature_wf))
            {
                return SignatureType.WF;
            }

            if (SignatureConforms(buf, signature_bfbnxp))
            {
                return SignatureType.BFB_NXP;
            }

            return SignatureType.Unknown;
        }

        protected virtual void ProcessCoreEvent(PacketEvent pe)
        {
        }

        /// <summary>
        /// Forwards event packets to the ProcessCoreEvent hook; other payloads are ignored.
        /// </summary>
        private void OnCoreEvent(object sender, CoreEventEventArgs Args)
        {
            PacketEvent pe = Args.EventPacketObj as PacketEvent;

            if (pe != null)
            {
                ProcessCoreEvent(pe);
            }
        }

        /// <summary>
        /// Every version except 92 counts as advanced; Is32Mode_ and Is64Mode_ single out versions
        /// 96 and 98.
        /// </summary>
        public bool IsSmart1AdvancedMode(int version)
        {
            return version != 92;
        }

        public bool Is32Mode_(int version)
        {
            return version == 96;
        }

        public bool Is64Mode_(int version)
        {
            return version == 98;
        }
    }
}
