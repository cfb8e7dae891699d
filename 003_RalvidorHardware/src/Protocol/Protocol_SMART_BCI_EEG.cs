/*
 * Drives a multichannel acquisition device through a SmartCoreBase core: it sends device commands
 * and waits for matching confirm or info packets. During setup it chooses a channel arrangement
 * table by resource version and configures stimulation, sampling density, standby timeout and data
 * compression. Status refreshes run a chain of query commands that fill the shared
 * Description.ParamStatus, and core events keep that object current afterwards. Internal
 * (on-device) recording is switched by SwitchInternalRecord, which may upload a header in blocks.
 * The two volatile flags link that upload with AbortInternalRecord and with PreStop, which waits
 * for the upload to end before stopping.
 */
using System;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using Ralvidor.Hardware.Protocol.Smart;
using System.Diagnostics;

namespace Ralvidor.Hardware.Protocol
{
	using HALThread = System.Threading.Thread;

	/// <summary>
	/// Protocol for one device family on top of Protocol_Smart_Advanced; each device exchange sends
	/// one command and then reads one confirm packet with a timeout in milliseconds.
	/// </summary>
	internal class Protocol_Smart_BCI_EEG: Protocol_Smart_Advanced, IConnectable, IStimulationController, IInternalStatusOperations
    {
		private int StimulatorBatteryPercent = 0;
		private bool RecordDebug = false;
		/// <summary>
		/// Upper bound in milliseconds for WaitValidStorageState; it is compared against
		/// Stopwatch.ElapsedMilliseconds.
		/// </summary>
		private int WaitValidStoragetStatusTimeOut = 2000;

		public Protocol_Smart_BCI_EEG(DeviceDescription Description)
			: base(Description)
		{
			// Timing and buffer defaults and vendor validation apply only to multichannel
			// resources; any other resource is left untouched.
			if (Description.Resource is Resource_MultiChannel Resource)
			{
				Resource.PowerUpInterval = 0;
				// A leading zero is not an octal prefix in C#, so this value is 500.
				Resource.IdleInterval = 0500;
				Resource.DataBuffer.SetDefaultLength();
				ValidateVendor_(Description);
			}
		}

		/// <summary>
		/// Queries GetDeviceInfo and copies the reply into status. The verifier accepts either a
		/// confirm or a DeviceInfo info packet. An info packet gives true; a confirm whose status
		/// is Fail also gives true, so the caller's chain goes on; a missing core, a timeout or any
		/// other confirm status gives false.
		/// </summary>
		private bool UpdateDeviceInfo(InternalParametersStatus status, Resource_MultiChannel Resource)
		{
			if (this.Core is SmartCoreBase core)
			{
				IsPacketValid Verify = (p_) => { return SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.DeviceInfo); };
				PacketBase Packet = core.ExecuteCommand_(SmartConst.DeviceCommand.GetDeviceInfo, null, Verify);
				if (Packet is PacketInfoEx DeviceInfo)
				{
					status.BatteryAvailable = true;
					status.StorageAvailable = true;
					status.SetReferentBytes(DeviceInfo.RefBytes);
					// The 250 Hz mode takes its byte count from the device reply, while the 500 Hz
					// mode below uses fixed byte counts chosen by resource version.
					status.SetSampleMode(250, 250, DeviceInfo.GetBytesPerSample(250));
                    if (Resource.Version == 96)
                    {
                        status.SetSampleMode(500, 500, 202);
                    }
                    else
                    {
                        status.SetSampleMode(500, 500, 153);
                    }
					status.HeaderSize = 2030;
					// Disk geometry comes as cluster counts plus bytes per cluster, so capacity is
					// clusters times BytesPerCluster.
					status.SetDiskInfo(DeviceInfo.TotalClusters, DeviceInfo.FreeClusters, DeviceInfo.BytesPerCluster);
					status.UpdateSDState(DeviceInfo.SDState);
					status.ElectrodeFlags = DeviceInfo.ElectrodeFlags;
					return true;
				}
				else
				{
					if (Packet is PacketConfirm PacketNoContents)
					{
						if (PacketNoContents.Status == SmartConst.ConfirmStatus.Fail)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Queries GetSD and registers three sample modes whose byte counts come from the reply.
		/// Unlike UpdateDeviceInfo, the second argument is 250 for the 500 and 2000 Hz modes, and
		/// the header size differs. Return values follow the same rules as UpdateDeviceInfo.
		/// </summary>
		private bool UpdateDiskInfo(InternalParametersStatus status, Resource_MultiChannel Resource)
		{
			if (Core is SmartCoreBase core)
			{
				IsPacketValid Verify = (p_) => { return (SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.SDInfo)); };
				PacketBase Packet = core.ExecuteCommand_(SmartConst.DeviceCommand.GetSD, null, Verify);
				if (Packet is PacketInfoEx DeviceInfo)
				{
					status.BatteryAvailable = true;
					status.StorageAvailable = true;
					status.SetSampleMode(250, 250, DeviceInfo.GetBytesPerSample(250));
					status.SetSampleMode(500, 250, DeviceInfo.GetBytesPerSample(500));
					status.SetSampleMode(2000, 250, DeviceInfo.GetBytesPerSample(2000));
					status.HeaderSize = 8000;
					status.SetDiskInfo(DeviceInfo.TotalClusters, DeviceInfo.FreeClusters, DeviceInfo.BytesPerCluster);
					return true;
				}
				else if (Packet is PacketConfirm PacketNoContents)
				{
					if (PacketNoContents.Status == SmartConst.ConfirmStatus.Fail)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Queries GetState and fills the live fields: battery, record length and its limit,
		/// standby timeout and SD state. A confirm with Fail still returns true.
		/// </summary>
		private bool UpdateStateInfo(InternalParametersStatus status, Resource_MultiChannel Resource)
		{
			if (Core is SmartCoreBase core)
			{
				IsPacketValid Verify = (p_) => { return (SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.DeviceState)); };
				PacketBase Packet = core.ExecuteCommand_(SmartConst.DeviceCommand.GetState, null, Verify);
				if (Packet is PacketInfoEx DeviceInfo)
				{
					status.BatteryAvailable = true;
					status.StorageAvailable = true;
					status.BatteryPercent = DeviceInfo.BatteryPercents;
					status.SetRecordLength(DeviceInfo.RecordLengthSeconds, DeviceInfo.RecordLengthLimitSeconds);
					status.StandByTimeOut = DeviceInfo.StandByTimeOutMinutes;
					status.UpdateSDState(DeviceInfo.SDState);
					return true;
				}
				else
				{
					if (Packet is PacketConfirm PacketNoContents)
					{
						if (PacketNoContents.Status == SmartConst.ConfirmStatus.Fail)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Queries GetInfo64 and takes only the referent bytes from it. Returns true on an info
		/// packet or a Fail confirm.
		/// </summary>
		protected bool UpdateInfo64(InternalParametersStatus status, Resource_MultiChannel Resource)
		{
			if (Core is SmartCoreBase core)
			{
				IsPacketValid Verify = (p_) => { return (SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.SmartRecorder64Info)); };
				PacketBase Packet = core.ExecuteCommand_(SmartConst.DeviceCommand.GetInfo64, null, Verify);
				if (Packet is PacketInfoEx DeviceInfo)
				{
					status.BatteryAvailable = true;
					status.StorageAvailable = true;
					status.SetReferentBytes(DeviceInfo.RefBytes);
					return true;
				}
				else
				{
					if (Packet is PacketConfirm PacketNoContents)
					{
						if (PacketNoContents.Status == SmartConst.ConfirmStatus.Fail)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Refreshes Description.ParamStatus and creates it first if it is null. In Advanced mode
        /// the query chain depends on the resource version. Non-Smart1 versions use the base
        /// UpdateInfoExt. 64-mode versions run state, then disk, then Info64. Other Smart1 versions
        /// run device info, then state. Each step runs only while the previous one returned true.
        /// In any other mode the status object is dropped and the result is true.
        /// </summary>
        protected override bool UpdateInternalParametersStatus(Resource_MultiChannel Resource)
        {
            bool Result = false;
            if (Description.ParamStatus == null)
            {
                Description.ParamStatus = new InternalParametersStatus();
            }
            if (Description.ProtocolMode == ModeFlags.Advanced)
            {
                if (!IsSmart1AdvancedMode(Description.Resource.Version))
                {
					// The third argument is true; its meaning lies in the base implementation.
					Result = UpdateInfoExt(Description.ParamStatus, Resource, true);
                }
                else if (Is64Mode_(Description.Resource.Version))
                {
                    // State runs before disk info here. A false from it skips both later queries,
                    // so the sample modes and referent bytes keep their previous values.
                    Result = UpdateStateInfo(Description.ParamStatus, Resource);
                    if (Result)
                    {
                        Result = UpdateDiskInfo(Description.ParamStatus, Resource);
                    }
                    if (Result)
                    {
                        Result = UpdateInfo64(Description.ParamStatus, Resource);
                    }
                }
                else
                {
                    Result = UpdateDeviceInfo(Description.ParamStatus, Resource);
                    if (Result)
                    {
                        Result = UpdateStateInfo(Description.ParamStatus, Resource);
                    }
                }
            }
            else
            {
                // Outside Advanced mode no internal status is kept, so the post-processing below
                // is skipped.
                Description.ParamStatus = null;
                Result = true;
            }
            // Post-processing uses whatever the queries filled, even when Result is false: the
            // referent mode is refreshed only during a device recording, and the online impedance
            // restriction is recomputed for the electrode type.
            if (Description.ParamStatus != null)
            {
				if (Description.ParamStatus.DeviceIsRecording)
                {
                    UpdateReferentOperationMode(Resource);
                }
                UpdateOnlineImpedanceRestrictionForElectrodeType(Resource, false);
            }
            return Result;
        }

        /// <summary>
        /// Device-specific setup, run in this order: channel arrangement, stimulation, power state,
        /// events, sampling frequency, standby timeout, then compression. A false return from
        /// sampling or compression ends setup as failed. Versions other than 96, 93, 100, 92 and 98
        /// leave uidarrange unchanged.
        /// </summary>
        protected override bool SetupDeviceSpecificParameters()
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
            if (Description.Resource.Version == 96)
            {
                // Version 96: 33 entries. Positions 0 to 31 are each used once, filled in reversed
                // groups of four (3,2,1,0 then 7,6,5,4 and so on), and UID 70 takes position 32.
                uidarrange = new UIDArrange[]
                {
            new UIDArrange((UID)128, 3),
            new UIDArrange((UID)129, 2),
            new UIDArrange((UID)131, 1),
            new UIDArrange((UID)133, 0),
            new UIDArrange((UID)136, 7),
            new UIDArrange((UID)138, 6),
            new UIDArrange((UID)141, 5),
            new UIDArrange((UID)143, 4),
            new UIDArrange((UID)145, 11),
            new UIDArrange((UID)146, 10),
            new UIDArrange((UID)130, 9),
            new UIDArrange((UID)134, 8),
            new UIDArrange((UID)135, 15),
            new UIDArrange((UID)139, 14),
            new UIDArrange((UID)140, 13),
            new UIDArrange((UID)144, 12),
            new UIDArrange((UID)137, 19),
            new UIDArrange((UID)132, 18),
            new UIDArrange((UID)142, 17),
            new UIDArrange((UID)706, 16),
            new UIDArrange((UID)710, 23),
            new UIDArrange((UID)708, 22),
            new UIDArrange((UID)709, 21),
            new UIDArrange((UID)707, 20),
            new UIDArrange((UID)703, 27),
            new UIDArrange((UID)704, 26),
            new UIDArrange((UID)705, 25),
            new UIDArrange((UID)701, 24),
            new UIDArrange((UID)702, 31),
            new UIDArrange((UID)83,  30),
            new UIDArrange((UID)84, 29),
            new UIDArrange((UID)501, 28),
            new UIDArrange((UID)70,  32)
                };
            }
            else
                if (Description.Resource.Version == 93 || Description.Resource.Version == 100)
                {
                    // Versions 93 and 100: 25 entries in reversed groups of three (2,1,0 then
                    // 6,5,4 and so on). Positions 3, 7, 11 through 31 are left unassigned, and UID
                    // 70 takes position 32.
                    uidarrange = new UIDArrange[]
                    {
						new UIDArrange((UID)(140), 2),
						new UIDArrange((UID)(135), 1),
						new UIDArrange((UID)(130), 0),
						new UIDArrange((UID)(131), 6),
						new UIDArrange((UID)(136), 5),
						new UIDArrange((UID)(141), 4),
						new UIDArrange((UID)(128),10),
						new UIDArrange((UID)(701), 9),
						new UIDArrange((UID)(83), 8),
						new UIDArrange((UID)(145),14),
						new UIDArrange((UID)(137),13),
						new UIDArrange((UID)(702),12),
						new UIDArrange((UID)(132),18),
						new UIDArrange((UID)(142),17),
						new UIDArrange((UID)(146),16),
						new UIDArrange((UID)(84), 22),
						new UIDArrange((UID)(129),21),
						new UIDArrange((UID)(143),20),
						new UIDArrange((UID)(138),26),
						new UIDArrange((UID)(133),25),
						new UIDArrange((UID)(134),24),
						new UIDArrange((UID)(139),30),
						new UIDArrange((UID)(144),29),
						new UIDArrange((UID)(501),28),
						new UIDArrange((UID)70, 32)
           			};
            }
			else 
			if (Description.Resource.Version == 92)
			{
				// Version 92: 25 entries in ascending positions from 0 to 34. Positions 3, 7, 11,
				// 15, 16, 17, 19, 23, 27 and 31 are skipped, and UID 70 sits at 18 rather than at
				// the end.
				uidarrange = new UIDArrange[]
				{
					new UIDArrange((UID)(138), 0),
					new UIDArrange((UID)(143), 1),
					new UIDArrange((UID)(129), 2),
					new UIDArrange((UID)(83),  4),
					new UIDArrange((UID)(501), 5),
					new UIDArrange((UID)(144), 6),
					new UIDArrange((UID)(146), 8),
					new UIDArrange((UID)(142), 9),
					new UIDArrange((UID)(132),10),
					new UIDArrange((UID)(136),12),
					new UIDArrange((UID)(131),13),
					new UIDArrange((UID)(130),14),
					new UIDArrange((UID)(70), 18),

					new UIDArrange((UID)(139),20),
					new UIDArrange((UID)(134),21),
					new UIDArrange((UID)(133),22),
					new UIDArrange((UID)(702),24),
					new UIDArrange((UID)(137),25),
					new UIDArrange((UID)(145),26),
					new UIDArrange((UID)(135),28),
					new UIDArrange((UID)(140),29),
					new UIDArrange((UID)(84),30),
					new UIDArrange((UID)(701),32),
					new UIDArrange((UID)(128),33),
					new UIDArrange((UID)(141), 34)
				};
			}
            else
            if(Description.Resource.Version == 98)
                {
                    // Version 98: UIDs 701 to 764 fill positions 0 to 63 in reversed groups of
                    // four, and UID 70 takes position 64. Each 0+0+n offset evaluates to n.
                    uidarrange = new UIDArrange[]
                    {
                        new UIDArrange((UID)(701), 0+0+3),
						new UIDArrange((UID)(702), 0+0+2),
						new UIDArrange((UID)(705), 0+0+1),
						new UIDArrange((UID)(706), 0+0+0),
						new UIDArrange((UID)(709), 0+0+7),
						new UIDArrange((UID)(710), 0+0+6),
						new UIDArrange((UID)(713), 0+0+5),
						new UIDArrange((UID)(714), 0+0+4),
						new UIDArrange((UID)(715), 0+0+11),
						new UIDArrange((UID)(716), 0+0+10),
						new UIDArrange((UID)(703), 0+0+9),
						new UIDArrange((UID)(704), 0+0+8),
						new UIDArrange((UID)(707), 0+0+15),
						new UIDArrange((UID)(708), 0+0+14),
						new UIDArrange((UID)(711), 0+0+13),
						new UIDArrange((UID)(712), 0+0+12),
						new UIDArrange((UID)(718), 0+0+19),
						new UIDArrange((UID)(717), 0+0+18),
						new UIDArrange((UID)(719), 0+0+17),
						new UIDArrange((UID)(728), 0+0+16),
						new UIDArrange((UID)(732), 0+0+23),
						new UIDArrange((UID)(730), 0+0+22),
						new UIDArrange((UID)(731), 0+0+21),
						new UIDArrange((UID)(729), 0+0+20),
						new UIDArrange((UID)(725), 0+0+27),
						new UIDArrange((UID)(726), 0+0+26),
						new UIDArrange((UID)(727), 0+0+25),
						new UIDArrange((UID)(723), 0+0+24),
						new UIDArrange((UID)(724), 0+0+31),
						new UIDArrange((UID)(721), 0+0+30),
						new UIDArrange((UID)(722), 0+0+29),
						new UIDArrange((UID)(720), 0+0+28),
						new UIDArrange((UID)(733), 0+0+35),
						new UIDArrange((UID)(734), 0+0+34),
						new UIDArrange((UID)(737), 0+0+33),
						new UIDArrange((UID)(738), 0+0+32),
						new UIDArrange((UID)(741), 0+0+39),
						new UIDArrange((UID)(742), 0+0+38),
						new UIDArrange((UID)(745), 0+0+37),
						new UIDArrange((UID)(746), 0+0+36),
						new UIDArrange((UID)(747), 0+0+43),
						new UIDArrange((UID)(748), 0+0+42),
						new UIDArrange((UID)(735), 0+0+41),
						new UIDArrange((UID)(736), 0+0+40),
						new UIDArrange((UID)(739), 0+0+47),
						new UIDArrange((UID)(740), 0+0+46),
						new UIDArrange((UID)(743), 0+0+45),
						new UIDArrange((UID)(744), 0+0+44),
						new UIDArrange((UID)(750), 0+0+51),
						new UIDArrange((UID)(749), 0+0+50),
						new UIDArrange((UID)(751), 0+0+49),
						new UIDArrange((UID)(760), 0+0+48),
						new UIDArrange((UID)(764), 0+0+55),
						new UIDArrange((UID)(762), 0+0+54),
						new UIDArrange((UID)(763), 0+0+53),
						new UIDArrange((UID)(761), 0+0+52),
						new UIDArrange((UID)(757), 0+0+59),
						new UIDArrange((UID)(758), 0+0+58),
						new UIDArrange((UID)(759), 0+0+57),
						new UIDArrange((UID)(755), 0+0+56),
						new UIDArrange((UID)(756), 0+0+63),
						new UIDArrange((UID)(753), 0+0+62),
						new UIDArrange((UID)(754), 0+0+61),
						new UIDArrange((UID)(752), 0+0+60),

						new UIDArrange((UID)70, 64)
					};
                }

            // Stimulation is enabled only when the resource reports the AuxStimulator hardware bit
            // and InitializeStimulation succeeds; otherwise it stays false.
            SmartSyncModeStimulationEnabled = false;
            if (((ushort)Resource.GetAuxiliarySupportHardwareCodes() & (ushort)SmartConst.AuxiliarySupportHardwareCode.AuxStimulator)
                > 0)
            {
                SmartSyncModeStimulationEnabled = this.InitializeStimulation();
            }
            // Passing -1 fails the BatteryPercent > 0 test, so every stimulator sub-device starts
            // as CHARGING_NOT_CHARGING until a BatteryUsage event arrives.
            UpdateStimulatorPowerState(-1);
            StimulatorBatteryPercent = 0;
            // Device events are enabled only for versions outside Smart1 advanced mode.
            EventsEnabled = !IsSmart1AdvancedMode(Description.Resource.Version);
            Description.SetPowerSupplyMode((PowerSupplyMode)unchecked((int)0xFFFE0000), true);

            if (!SetupSamplingFrequency(Resource))
            {
                return false;
            }
            // A negative timeout leaves the device setting alone. The return value of
            // SetupStandByTimeout is not checked, so a refused timeout does not fail setup.
            if (Resource.StandByTimeOutMinutes >= 0)
            {
                SetupStandByTimeout(Resource.StandByTimeOutMinutes);
            }

			// Compression is negotiated only when the resource supports it. Firmware below major 6
			// cannot run compression at 500 Hz, so setup fails there. Negotiation happens only
			// from firmware 4.1 upward. Examples: 4.0 at 250 Hz skips negotiation and keeps mode
			// 0; 5.2 at 500 Hz fails; 6.0 negotiates at any rate.
			byte DataCompressionMode = 0;
			if (Resource.IsDataCompressionSupported)
			{
				const int MinRequiredVersion = 6;
				bool IsSpecial = (Resource.FirmwareVersionMajor >= MinRequiredVersion);
				if (!IsSpecial)
				{
					if (Resource.EmitterFactory.SamplingFrequency == 500)
					{ //do not overload
						return false;
					}
				}
				if ((Resource.FirmwareVersionMajor == 4 && Resource.FirmwareVersionMinor >= 1) || (Resource.FirmwareVersionMajor > 4))
				{
					byte Mode = Resource.EmitterFactory.DataCompressionMode;
					// SetupDataCompressionMode may change Mode through ref. The returned value,
					// not the requested one, is what gets stored.
					if (SetupDataCompressionMode(IsSpecial, ref Mode))
					{
						DataCompressionMode = Mode;
					}
					else
					{
						DataCompressionMode = 0;
						return false;
					}
				}
			}
			// Writes back the mode in effect. It is 0 when compression is unsupported or the
			// firmware is below 4.1.
			Resource.EmitterFactory.DataCompressionMode = DataCompressionMode;

            return true;
        }

        /// <summary>
        /// Switches the accelerometer on or off to match AccelChannelInvolved. This is skipped with
        /// success under FastInit or outside Advanced mode. The packet queue is cleared first so an
        /// older confirm cannot answer this command. Success needs a confirm for the same command
        /// within 500 ms; its status is not checked.
        /// </summary>
        protected override bool SetupAccelerometerMode(Resource_MultiChannel Resource)
        {
           	if (FastInit) return true;
            if (Description.ProtocolMode != ModeFlags.Advanced)
            {
                return true;
            }
            SmartConst.DeviceCommand CommandCode = AccelChannelInvolved ? SmartConst.DeviceCommand.SetAccelOn : SmartConst.DeviceCommand.SetAccelOff;
			if (this.Core is SmartCoreBase core)
            {
                core.ClearPacketList(2);
                if (core.SendDeviceCommand(CommandCode))
                {
                    PacketConfirm Packet = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
                    if (Packet == null || Packet.Command != CommandCode)
                    {
                        return false;
                    }
				}
				else return false;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Chooses the data density multiplier. For UInt16 data above 250 Hz the rate is kept,
        /// online impedance is restricted to 250 Hz mode, and density is set to 500 Hz to X2, 1000
        /// Hz to X4, 2000 Hz to X8. Any other rate stays X1. Every other case forces 250 Hz. The
        /// method returns true in all cases.
        /// </summary>
        protected override bool SetupSamplingFrequency(Resource_MultiChannel resource)
        {
            bool Result = false;
            bool IsNativeFrequency = true;
            Density = DataDensity.X1;
            if (resource.DataType == InputDataType.UInt16 && resource.EmitterFactory.SamplingFrequency > 250)
            {
                IsNativeFrequency = false;
                if (this.Core is SmartCoreBase)
                {

                    resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.Restricted_250HZ, true, true);
                    switch (resource.EmitterFactory.SamplingFrequency)
                    {
                        case 500: Density = DataDensity.X2; break;
                        case 1000: Density = DataDensity.X4; break;
                        case 2000: Density = DataDensity.X8; break;
                    }
                    Result = true;
                }
                // Reached only when the core is not a SmartCoreBase. The error code is recorded,
                // but the frequency is left as requested and the method still returns true.
                if (!Result)
                {
                    HALError.AssignCoreCode(HALCoreErrorCode.SamplingRateFail);
                }
            }
            if (IsNativeFrequency)
            {
                const int NewFrequency = 250;
                resource.EmitterFactory.CarrierSamplingFrequency = NewFrequency;
                resource.EmitterFactory.SamplingFrequency = NewFrequency;
            }
            return true;
        }

        /// <summary>
        /// Sends SetStandByTime with the minutes as one byte, so values above 255 wrap, for example
        /// 300 becomes 44. Both OK and FlagsDoesNotChange count as success. Only on success is
        /// ParamStatus updated, and it receives the original int value, not the wrapped byte.
        /// </summary>
        protected override bool SetupStandByTimeout(int StandByTimeOutMinutes)
        {
            if (FastInit) return true;
            byte TimeOutMinutes = (byte)StandByTimeOutMinutes;
            SmartConst.DeviceCommand CommandCode = SmartConst.DeviceCommand.SetStandByTime;
            bool Result = false;
            SmartCoreBase Core = this.Core as SmartCoreBase;
            if (Core.SendDeviceCommand(CommandCode, TimeOutMinutes))
            {
                PacketConfirm Packet = Core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
                if (Packet != null && Packet.Command == CommandCode)
                {
                    if (Packet.Status == SmartConst.ConfirmStatus.OK)
                    {
                        Result = true;
                    }
                    else if (Packet.Status == SmartConst.ConfirmStatus.FlagsDoesNotChange)
                    {
                        Result = true;
                    }
                }
            }
            if (Result)
            {
                InternalParametersStatus ps = Description.ParamStatus;
                if (ps != null)
                {
                    ps.StandByTimeOut = StandByTimeOutMinutes;
                }
            }
            return Result;
        }

        /// <summary>
        /// Before stopping, waits for any header upload in SwitchInternalRecord to finish, bounded
        /// by WaitValidStoragetStatusTimeOut.
        /// </summary>
        protected override void PreStop()
        {
            WaitValidStorageState();
        }

        #region IStimulationController
        bool IStimulationController.SetStimulation(StimulationSettings settings) => SetStimulationCommon(settings);
        #endregion

        #region IInternalStatusOperations
        /// <summary>
        /// Public entry for a status refresh. It passes the multichannel resource to
        /// UpdateInternalParametersStatus and returns its result.
        /// </summary>
        public bool UpdateInternalStatus()
        {
            Resource_MultiChannel Resource = (Description.Resource as Resource_MultiChannel);
            return UpdateInternalParametersStatus(Resource);
        }

        /// <summary>
        /// Only raises a flag and returns true at once. SwitchInternalRecord checks the flag
        /// between header blocks, so the block in flight still completes. Each new
        /// SwitchInternalRecord call clears the flag, so an abort requested before that call has no
        /// effect.
        /// </summary>
        public bool AbortInternalRecord()
        {
			_InternalRecordAbortWrittingHeaders = true;
            return true;
        }

        /// <summary>
        /// Returns at once when no header upload is running or no status object exists. Otherwise
        /// it polls every 10 ms until the upload flag clears or more than 2000 ms pass, which is
        /// about 200 polls. It does not report which of the two ended the wait.
        /// </summary>
        private void WaitValidStorageState()
        {
            if (!_InternalRecordWrittingHeaders) return;
            if (Description.ParamStatus != null)
            {
				Stopwatch Wait = new Stopwatch();
                Wait.Restart();
                for (; ; )
                {
                    if (!_InternalRecordWrittingHeaders) {
						break;
                    }
					if (Wait.ElapsedMilliseconds > WaitValidStoragetStatusTimeOut) {
						break;
					}
                    HALThread.Sleep(10);
                }
            }
		}

        /// <summary>
        /// Outcome of the SetHeader handshake that opens an extended-header recording; Fail also
        /// covers a timeout.
        /// </summary>
        private enum SetHeaderResult
		{
			OK, Fail, DiskFull
		};

        /// <summary>
        /// Written by AbortInternalRecord and read by the upload loop. volatile makes each thread
        /// read the current value instead of a cached one.
        /// </summary>
        protected volatile bool _InternalRecordAbortWrittingHeaders;
        /// <summary>
        /// True while SwitchInternalRecord talks to the device. It is cleared in a finally block so
        /// WaitValidStorageState cannot wait on a stale true.
        /// </summary>
        protected volatile bool _InternalRecordWrittingHeaders;
		/// <summary>
		/// Starts (State 1) or stops (any other State) internal recording. Starting with an
		/// extended header mode runs four steps: a SetHeader handshake, a chunked upload of the
		/// header bytes, the start command carrying a SmartStartHeader, and StopSetHeader cleanup
		/// on failure. Otherwise a single Start or ToggleSD command is sent. The callback, if
		/// given, gets Initialize, BlockCountDetect, WrittingBlock and WrittingComplete stages.
		/// Returns Unknown when the core is not a SmartCoreBase.
		/// </summary>
		public SwitchRecordResult SwitchInternalRecord(int State, SmartHeaderMode headerMode, DateTime HeaderDateTime_, byte[] HeaderUserData, int RecordSecondsTimeOut, DeviceLongOperationCallBack CallBack)
		{
			SwitchRecordResult Result = SwitchRecordResult.Unknown;
			Resource_MultiChannel Resource = (Description.Resource as Resource_MultiChannel);
			InternalParametersStatus ParamStatus = Description.ParamStatus;
			if (ParamStatus == null)
			{
				return SwitchRecordResult.StorageNotAvailable;
			}
			if (!ParamStatus.StorageAvailable)
			{
				return SwitchRecordResult.StorageNotAvailable;
			}
			// Only State values 1 and 0 are checked against the current storage state. Any other
			// value skips both checks and goes on as a ToggleSD stop.
			if (ParamStatus.StorageState == InternalStorageState.RecordOn && State == 1)
			{
				return SwitchRecordResult.WrongStateAlreadyOn;
			}
			if (ParamStatus.StorageState == InternalStorageState.RecordOff && State == 0)
			{
				return SwitchRecordResult.WrongStateAlreadyOff;
			}
			if (CallBack != null)
			{
				CallBack(DeviceLongOperationStage.Initialize, 0);
			}
			// Stays null on the stop path, so ToggleSD is sent without a payload.
			byte[] HeaderUserDataToSet = null;
			SmartConst.DeviceCommand cc = SmartConst.DeviceCommand.ToggleSD;
            if ((State == 1))
            {
                if (HeaderUserData == null)
                {
                    return SwitchRecordResult.HeaderError;
                }
                byte[] HeaderUserDataToSetTmp = HeaderUserData;
                // Extended header modes send the user data unchanged through the chunked upload
                // path. The other modes use the single Start command.
                if (Ralvidor.Essentials.Smart.HeaderModeExtentions.IsExtended(headerMode))
                {
                    switch (headerMode)
                    {
                        case Ralvidor.Essentials.Smart.SmartHeaderMode.Short: { cc = SmartConst.DeviceCommand.StartShortHeader; break; }
                        case Ralvidor.Essentials.Smart.SmartHeaderMode.Medium: { cc = SmartConst.DeviceCommand.StartMediumHeader; break; }
                        case Ralvidor.Essentials.Smart.SmartHeaderMode.Full: { cc = SmartConst.DeviceCommand.StartFullHeader; break; }
                        // Any extended mode not listed falls back to the short header command.
                        default: { cc = SmartConst.DeviceCommand.StartShortHeader; break; }
                    }
                    HeaderUserDataToSet = HeaderUserDataToSetTmp;
                }
                else
				{
                    cc = SmartConst.DeviceCommand.Start;
                    // Non-Smart1 devices get one extra trailing byte carrying the record limit in
                    // tens of minutes. For 3600 s the byte is 3600/60/10 = 6. For 300 s the
                    // division gives 0, which is raised to 1. A timeout of 0 or -1 leaves 0. The
                    // byte cast wraps large values: 200000 s gives 333, stored as 77.
                    if (!IsSmart1AdvancedMode(Description.Resource.Version))
                    {
                        HeaderUserDataToSet = new byte[HeaderUserDataToSetTmp.Length + 1];
                        Array.Copy(HeaderUserDataToSetTmp, HeaderUserDataToSet, HeaderUserDataToSetTmp.Length);
                        byte LimitValue = 0;
                        if (RecordSecondsTimeOut > 0)
                        {
                            byte TimeLimitOfRecord10SectionsOfMinutes = (byte)(RecordSecondsTimeOut / 60 / 10);
                            if (TimeLimitOfRecord10SectionsOfMinutes == 0)
                                TimeLimitOfRecord10SectionsOfMinutes = 1;
                            LimitValue = TimeLimitOfRecord10SectionsOfMinutes;
                        }
                        HeaderUserDataToSet[HeaderUserDataToSet.Length - 1] = LimitValue;
                    }
                    else
                    {
                        HeaderUserDataToSet = HeaderUserDataToSetTmp;
                    }
                }
            }
            // Extra modes are set up only when starting while the device is not already streaming.
            if ((State == 1) && (!Running))
            {
                SetupExtraModes(Resource);
            }
            if (this.Core is SmartCoreBase core)
			{
                bool Cancelled = false;
                try
                {
					// Set inside the try so the finally always clears it, including after the
					// early returns below. The abort flag is reset here for this run.
					_InternalRecordWrittingHeaders = true;
                    _InternalRecordAbortWrittingHeaders = false;
                    if (cc == SmartConst.DeviceCommand.StartMediumHeader || cc == SmartConst.DeviceCommand.StartShortHeader || cc == SmartConst.DeviceCommand.StartFullHeader)
                    {
						// Optimistic result; each later step downgrades it on failure, and later
						// steps run only while it is still SwitchedToOn.
						Result = SwitchRecordResult.SwitchedToOn;
                        SmartConst.DeviceCommand CurrentCommand = SmartConst.DeviceCommand.SetHeader;
                        if (core.SendDeviceCommand(CurrentCommand))
                        {
                            SetHeaderResult SetHeaderResult_ = SetHeaderResult.Fail;
                            bool Exit = false;

                            // Reads confirms with a 3000 ms wait each. StopSetHeader confirms are
                            // skipped. A SetHeader confirm with OK or DiskFull ends the loop;
                            // other statuses, or confirms for other commands, keep it waiting. A
                            // timeout ends the loop with Fail.
                            while (!Exit)
                            {
                                PacketConfirm Packet1 = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 3000) as PacketConfirm;
                                if (Packet1 != null)
                                {
									if (Packet1.Command == SmartConst.DeviceCommand.StopSetHeader)
                                    {
                                        continue;
                                    }
                                    else
                                        if (Packet1.Command == CurrentCommand)
                                    {
                                        if (Packet1.Status == SmartConst.ConfirmStatus.OK)
                                        {
                                            SetHeaderResult_ = SetHeaderResult.OK;
                                            Exit = true;
                                        }
                                        else if (Packet1.Status == SmartConst.ConfirmStatus.DiskFull)
                                        {
                                            SetHeaderResult_ = SetHeaderResult.DiskFull;
                                            Exit = true;
                                        }
                                    }
                                }
								else
								{
									Exit = true;
								}
                            }
                            switch (SetHeaderResult_)
                            {
                                case SetHeaderResult.OK: { break; }
                                case SetHeaderResult.Fail: { Result = SwitchRecordResult.ConfirmCommandFail; break; }
                                case SetHeaderResult.DiskFull: { Result = SwitchRecordResult.DiskFull; break; }
                            }
                        }
                        else
                        {
                            Result = SwitchRecordResult.SendCommandFail;
                        }
                        if (Result == SwitchRecordResult.SwitchedToOn)
                        {
                            //send header by blocks
                            int ItemsToReceive = HeaderUserData.Length;
                            // Header bytes go out in 128-byte blocks, or 36-byte blocks for dongle
                            // connections.
                            int BlockSize = 0x80; //to avoid HOLES
                            if (ProtocolClassExtentions.IsDongle(Description.ProtocolClass))
                            {
                                BlockSize = 0x24; //0x24 is the best value for USB stability!
                            }
                            int ReturnedValuesNum = 0;
                            bool Terminate = false;
							if (CallBack != null)
                            {
                                // Integer division under-counts a partial last block: 300 bytes at
                                // 128 reports 2 blocks, while three chunks are sent (128, 128 and
                                // 44 bytes).
                                int BlocksCount = ItemsToReceive / BlockSize;
                                CallBack(DeviceLongOperationStage.BlockCountDetect, BlocksCount);
                            }
                            for (int InterationID = 0; ; )
                            {
                                // The last block is detected when the next end reaches the total.
                                // For 256 bytes the ends are 128 and then 256, so exactly two
                                // chunks are sent. An empty header still sends one zero-length
                                // chunk.
                                int EndIndex = ReturnedValuesNum + BlockSize;
                                if (EndIndex >= ItemsToReceive)
                                {
                                    Terminate = true;
                                    EndIndex = ItemsToReceive;
                                }
                                byte[] Packet = new byte[EndIndex - ReturnedValuesNum];
                                Array.Copy(HeaderUserDataToSet, ReturnedValuesNum, Packet, 0, Packet.Length);

								bool FlagOk = false;
                                CurrentCommand = SmartConst.DeviceCommand.SetHeaderChunk;

                                if (core.SendDeviceCommand(CurrentCommand, Packet))
                                {
                                    PacketConfirm Packet1 = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 2000) as PacketConfirm;
                                    if (Packet1 != null)
                                    {
										if (Packet1.Command == CurrentCommand && Packet1.Status == SmartConst.ConfirmStatus.OK)
                                        {
                                            FlagOk = true;
                                        }
										// Counts every confirm received, including failed ones, so
										// the progress index can advance on a failed block.
										InterationID++;
										if (CallBack != null)
										{
											CallBack(DeviceLongOperationStage.WrittingBlock, InterationID);
										}
									}

									if (!FlagOk)
                                    {
                                        Result = SwitchRecordResult.ConfirmCommandFail;
                                    }
                                }
                                else
                                {
									Result = SwitchRecordResult.SendCommandFail;
                                }
                                if (Terminate || Result != SwitchRecordResult.SwitchedToOn)
                                {
                                    break;
                                }
                                // The abort flag is checked only after the offset advances and a
                                // next block remains, so an abort during the final block does not
                                // cancel the start.
                                ReturnedValuesNum += BlockSize;
                                if (_InternalRecordAbortWrittingHeaders)
                                {
                                    Cancelled = true;
                                    Result = SwitchRecordResult.Aborted;
									break;
                                }
                            }
                        }
                        if (Result == SwitchRecordResult.SwitchedToOn)
                        {
                            //start
                            SmartStartHeader StartHeader = new SmartStartHeader();
                            StartHeader.HeaderDateTime = HeaderDateTime_;
                            // -1 means an endless record and is sent as 0xFFFFFFFE. Any other
                            // value is cast to uint, so other negative values wrap to large
                            // lengths.
                            if (RecordSecondsTimeOut == -1 /*Enless record*/)
                            {
                                StartHeader.RecordLength = 0xFFFFFFFFu - 1;
                            }
                            else
                            {
                                StartHeader.RecordLength = (uint)RecordSecondsTimeOut;
                            }
                            byte[] Packet = StartHeader.GetContents();
                            bool FlagOk = false;
                            CurrentCommand = cc;
							if (core.SendDeviceCommand(CurrentCommand, Packet))
                            {
                                PacketConfirm Packet1 = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 3000) as PacketConfirm;
                                if (Packet1 != null)
                                {
									// A confirm naming either the header start command or plain
									// Start, with status OK, counts as success.
									if ((Packet1.Command == CurrentCommand || Packet1.Command == SmartConst.DeviceCommand.Start) && Packet1.Status == SmartConst.ConfirmStatus.OK)
                                    {
                                        FlagOk = true;
                                    }
                                }

								if (!FlagOk)
                                {
                                    Result = SwitchRecordResult.ConfirmCommandFail;
                                }
                            }
                            else
                            {
								Result = SwitchRecordResult.SendCommandFail;
                            }
                        }

                        //finish
                        if (!Cancelled)
                        {
                            if (CallBack != null)
                            {
                                CallBack(DeviceLongOperationStage.WrittingComplete, 0);
                            }
                        }
                        // After any failure, including an abort, the queue is cleared and
                        // StopSetHeader is sent. Its reply is read but does not change Result.
                        if (Result != SwitchRecordResult.SwitchedToOn)
                        {
							core.ClearPacketList(2);
                            CurrentCommand = SmartConst.DeviceCommand.StopSetHeader;
                            if (core.SendDeviceCommand(CurrentCommand))
                            {
                                PacketConfirm Packet1 = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 3000) as PacketConfirm;
                                if (Packet1 != null)
                                {
									if (!(Packet1.Command == CurrentCommand && Packet1.Status == SmartConst.ConfirmStatus.OK))
                                    {
                                        //Delivery not finished normally
                                    }
                                }
                            }
                            else
                            {
								//Delivery did not finished normally
							}
						}
					}
					else if (cc == SmartConst.DeviceCommand.ToggleSD || cc == SmartConst.DeviceCommand.Start)
                {
                    if (cc == SmartConst.DeviceCommand.Start)
                    {
                       Result = SwitchRecordResult.SwitchedToOn;
                    }
                    else
                    {
                        if (cc == SmartConst.DeviceCommand.ToggleSD)
                        {
                            Result = SwitchRecordResult.SwitchedToOff;
                        }
                    }
                    bool FlagOk = false;
                    int Timeout = 4000;
					if (core.SendDeviceCommand(cc, HeaderUserDataToSet))
                    {
                        PacketConfirm Packet1 = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, Timeout) as PacketConfirm;
						if (Packet1 != null)
                        {
							// A confirm naming another command, or a FlagsDoesNotChange status,
							// returns SendCommandFail. Any other non-OK status returns Error. A
							// timeout falls through to ConfirmCommandFail.
							if (Packet1.Command != cc)
                            {
                                return SwitchRecordResult.SendCommandFail;
                            }
                            if (Packet1.Status == SmartConst.ConfirmStatus.OK)
                            {
                                FlagOk = true;
                            }
                            else if (Packet1.Status == SmartConst.ConfirmStatus.FlagsDoesNotChange)
                            {
                                return SwitchRecordResult.SendCommandFail;
                            }
                            else
                            {
                                return SwitchRecordResult.Error;
                            }
                        }

						if (!FlagOk)
                        {
                            return SwitchRecordResult.ConfirmCommandFail;
                        }
                    }
                    else
                    {
						return SwitchRecordResult.SendCommandFail;
                    }
                }

                // The online impedance restriction is applied after a full or medium header start
                // while streaming; a short header start does not apply it. It is lifted after a
                // stop only at 250 Hz while streaming. The plain Start path changes nothing here.
                if (cc == SmartConst.DeviceCommand.StartFullHeader || cc == SmartConst.DeviceCommand.StartMediumHeader)
                {
                    if (Result == SwitchRecordResult.SwitchedToOn && Running)
                    {
                        Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.Restricted_250HZ, true, false);
                    }
                }
                else
                    if (cc == SmartConst.DeviceCommand.ToggleSD)
                {
                    if (Result == SwitchRecordResult.SwitchedToOff)
                    {
                        if ((Resource.EmitterFactory.SamplingFrequency == 250) && Running)
                        {
                            Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.Restricted_250HZ, false, false);
                        }
                    }
                }
			}
			finally
			{
				_InternalRecordWrittingHeaders = false;
            }
		}
			// Still Unknown when the core was not a SmartCoreBase, since no command was sent.
			return Result;
		}
		#endregion

		/// <summary>
		/// Applies device events to local state. RecordLengthUpdate and BatteryUsage both refresh
		/// the SD state before the switch. StimulationUsage sets AuxState to connected for states A
		/// and B and to disconnected for Disconnected; any other state leaves it unchanged.
		/// BatteryUsage updates the main power mode and the stimulator sub-device.
		/// </summary>
		protected override void ProcessCoreEvent(PacketEvent pe)
        {
            if (pe.EventType == SmartConst.EventType.RecordLengthUpdate || pe.EventType == SmartConst.EventType.BatteryUsage)
            {
                if (Description.ParamStatus != null)
                {
                    Description.ParamStatus.UpdateSDState(pe.SDState);
                }
            }
            switch (pe.EventType)
            {
                case SmartConst.EventType.RecordLengthUpdate:
                    {
                        if (Description.ParamStatus != null)
                        {
                            Description.ParamStatus.SetRecordLength(pe.RecordLengthSeconds, pe.RecordLengthLimitSeconds);
                        }
                        break;
                    }
                case SmartConst.EventType.StimulationUsage:
                    {
                        if (pe.StimState == StimulatorState.A || pe.StimState == StimulatorState.B)
                        {
                            AuxState = AuxiliaryConnectionState.Connected;
                        }
                        else
                            if (pe.StimState == StimulatorState.Disconnected)
                        {
                            AuxState = AuxiliaryConnectionState.Disconnected;
                        }
                        break;
                    }
                case SmartConst.EventType.ElectrodeFlagsUpdated:
                    {
                        ProcessElectrodeFlagsChange(pe.ElectodeFlags);
                        break;
                    }
                case SmartConst.EventType.BatteryUsage:
                    {
                        Description.SetPowerSupplyMode(pe.BatteryPercents, true, false);
                        UpdateStimulatorPowerState(pe.StimBatteryPercents);
                        break;
                    }
            }
        }

        /// <summary>
        /// Updates only the first stimulator sub-device that has a resource, then stops. A percent
        /// of 0 or below, including the -1 used during setup, maps to CHARGING_NOT_CHARGING; a
        /// positive percent is converted into a power mode.
        /// </summary>
        protected void UpdateStimulatorPowerState(int BatteryPercent)
        {
            if (Description.subdevices != null)
            {
                foreach (var dd in Description.subdevices)
                {
                    if (dd.HardwareClass.IsStimulator() && dd.Resource != null)
                    {
                        PowerSupplyMode psm = PowerSupplyMode.CHARGING_NOT_CHARGING;
                        if (BatteryPercent > 0)
                        {
                            psm = ExtendedPowerSupplyModeExtentions.BatteryPercentToPowerSupplyMode(BatteryPercent).GetPowerSupplyMode(BatteryPercent, true);
                        }
                        dd.SetPowerSupplyMode(psm, false);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The hardware class argument is ignored. The result reflects only AuxState, which
        /// StimulationUsage events maintain.
        /// </summary>
        public override bool AuxDeviceConnected(HardwareClassID auxHardwareClass) => AuxState ==
                AuxiliaryConnectionState.Connected;
    }
}
