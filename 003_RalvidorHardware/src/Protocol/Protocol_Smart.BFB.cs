/*
 * Implements the BFB device protocol on top of the advanced Smart protocol. It sets multichannel
 * defaults, maps input UIDs by firmware version, chooses the start command and packet counters,
 * and negotiates the sampling frequency. In protocol mode 2.16 it reads battery, electrode and
 * update-mode state through GetInfo2. It also runs a firmware update in the order Check, Init,
 * Send per block, then DeInit. Description.ParamStatus is shared state: its UpdateMode is written
 * by ProcessCoreEvent and by UpdateInfo2_16, and Check reads it to decide whether the device is
 * ready for flashing.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using Ralvidor.Hardware.Protocol.Smart;
namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// Протокол устройства BFB
	/// </summary>
	internal class Protocol_Smart_BFB : Protocol_Smart_Advanced, IFirmwareUpdater
	{
		/// <summary>
		/// Размер заголовка файла прошивки
		/// </summary>
		private const int HEADER_SIZE = 0x100;
		/// <summary>
		/// Размер блока прошивки
		/// </summary>
		private const int BLOCK_SIZE = 0x200;
		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="Description">Описание устройства</param>
		public Protocol_Smart_BFB(DeviceDescription Description)
			: base(Description)
		{
			// Defaults are applied only for multichannel resources; any other resource keeps its
			// values and skips ValidateVendor_.
			if (Description.Resource is Resource_MultiChannel)
			{
				(Description.Resource as Resource_MultiChannel).PowerUpInterval = 0;
				(Description.Resource as Resource_MultiChannel).IdleInterval = 500;
				(Description.Resource as Resource_MultiChannel).DataBuffer.SetDefaultLength();
				ValidateVendor_(Description);
			}
		}
		/// <summary>
		/// Обёртывание метода обновления информации о старшей версии протокола
		/// </summary>
		/// <param name="status">Состояние</param>
		/// <param name="Resource">Ресурс</param>
		/// <returns>Результат обновления</returns>
		private bool UpdateInfo2_16(InternalParametersStatus status, Resource_MultiChannel Resource)
		{
			// If Core is not a SmartCoreBase, the method returns false and leaves the status
			// untouched.
			SmartCoreBase core = Core as SmartCoreBase;
			if (core != null)
			{
				// The predicate lets ExecuteCommand_ accept a packet that PACKET_CONFIRM_OR_INFO
				// matches for either of the two listed info types, so the reply can be a
				// confirmation as well as an info packet.
				IsPacketValid isGain = (p_) =>
				{
					return SmartCoreBase.PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.EmitterParameters, SmartConst.InfoType.EmitterAnData);
				};
				// The reply is tested first as an info packet and then as a confirmation; any
				// other result ends in false.
				PacketBase ResponseBase = core.ExecuteCommand_(SmartConst.DeviceCommand.GetInfo2, null, isGain, true, true, 3000, 3);
				PacketInfoEx ResponseInfo = ResponseBase as PacketInfoEx;
				if (ResponseInfo != null)
				{
					status.BatteryAvailable = true;
					status.StorageAvailable = false;
					status.BatteryPercent = ResponseInfo.BatteryPercents;
					// When the electrode bit array for this version needs one byte, only the first
					// byte of each array is stored and success is cleared. This stops the full
					// arrays from overwriting that one byte at the check below. If both arrays are
					// null or empty, the full, possibly null, arrays are passed on instead.
					int count = new ElectrodeBitArray().GetByteCount(Resource.Version);
					bool success = true;
					if (count == 1)
					{
						if ((ResponseInfo.RefBytes != null) && (ResponseInfo.RefBytes.Length > 0))
						{
							status.SetReferentBytes(new byte[] { ResponseInfo.RefBytes[0] });
							success = false;
						}
						if ((ResponseInfo.ShortsBytes != null) && (ResponseInfo.ShortsBytes.Length > 0))
						{
							status.SetShortsBytes(new byte[] { ResponseInfo.ShortsBytes[0] });
							success = false;
						}
					}
					if (success)
					{
						status.SetReferentBytes(ResponseInfo.RefBytes);
						status.SetShortsBytes(ResponseInfo.ShortsBytes);
					}
					status.UpdateSDState(SDCardState.SD_FLAG_ALL);
					status.ElectrodeFlags = ResponseInfo.ElectrodeFlags;
					// A device that answers with info is marked as not in update mode, so Check
					// will refuse to flash it.
					status.UpdateMode = 0;
					return true;
				}
				PacketConfirm ResponseConfirm = ResponseBase as PacketConfirm;
				if (ResponseConfirm != null)
				{
					// An Accepted confirmation counts as success without changing any status
					// field.
					if (ResponseConfirm.Status == SmartConst.ConfirmStatus.Accepted)
					{
						return true;
					}
					else
					{
						// AccessDenied is read as update mode: UpdateMode becomes 1 and the
						// battery is marked unavailable, yet the method still returns false.
						if (ResponseConfirm.Status == SmartConst.ConfirmStatus.AccessDenied)
						{
							status.BatteryAvailable = false;
							status.UpdateMode = 0x01;
						}
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Обновление информации о состоянии внутренних параметров устройства
		/// </summary>
		/// <param name="Resource">Информация о входе устройства</param>
		/// <remarks>К сожалению информация о внутренних параметрах устройства разкинута по разным командам старшей и младшей версий
		/// протокола Smart, поэтому обновление происходит непосредственно в данном методе</remarks>
		protected override bool UpdateInternalParametersStatus(Resource_MultiChannel Resource)
		{
			// The status object is created lazily because events and firmware checks also depend
			// on it.
			if (Description.ParamStatus == null)
			{
				Description.ParamStatus = new InternalParametersStatus();
			}
			bool success = false;
			if (Description.ProtocolMode == ProtocolMode.Protocol_2_16)
			{
				success = UpdateInfo2_16(Description.ParamStatus, Resource);
				// A zero battery reading triggers a single retry after 10 ms, and the second
				// result replaces the first.
				if (success && (Description.ParamStatus.BatteryPercent == 0))
				{
					Thread.Sleep(10);
					success = UpdateInfo2_16(Description.ParamStatus, Resource);
				}
			}
			else
			{
				// Other protocol modes discard the status and report success, so the referent and
				// impedance updates below are skipped.
				Description.ParamStatus = null;
				success = true;
			}
			if (Description.ParamStatus != null)
			{
				if (Description.ParamStatus.DeviceIsRecording)
				{
					UpdateReferentOperationMode(Resource);
				}
				UpdateOnlineImpedanceRestrictionForElectrodeType(Resource, false);
			}
			return success;
		}
		/// <summary>
		/// Настройка специфических параметров
		/// </summary>
		/// <returns>Результат настройки относительно поддержки устройством данной модификации признаков</returns>
		/// <remarks>Вызывается после того как установлен DataType и NumberOfChanels на основании переключательных 
		/// признаков Features</remarks>
		protected override bool SetupDeviceSpecificParameters()
		{
			Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;
			// The UID-to-index map depends on the version. Versions other than 0x61, 0x78, 0x79
			// and 0x7A leave uidarrange as it was. In 0x79 and 0x7A the indices are swapped in
			// pairs, for example Input_D is at 1 and Input_C is at 0.
			if (Description.Resource.Version == 0x61)
			{
				uidarrange = new UIDArrange[]
				{
					new UIDArrange(UID.Refs_5_18_4_8_F_Out,0),
					new UIDArrange(UID.Refs_5_18_4_8_M_OutABC,1),
					new UIDArrange(UID.Refs_5_18_3_9_F_Out,2),
					new UIDArrange(UID.Refs_5_18_3_9_M_OutABC,3),
					new UIDArrange(UID.InputsInformation,4)
				};
			}
			else if (Description.Resource.Version == 0x78)
			{
				uidarrange = new UIDArrange[]
				{
					new UIDArrange(UID.Inputs_1_16, 0x00),
					new UIDArrange(UID.Inputs_21_36, 0x01),
					new UIDArrange(UID.Inputs_17_32, 0x02),
					new UIDArrange(UID.Inputs_25_40, 0x03),
					new UIDArrange(UID.Refs_5_18_4_8_F_Out, 0x04),
					new UIDArrange(UID.Inputs_17_26, 0x05),
					new UIDArrange(UID.InputsInformation, 0x06)
				};
			}
			else if (Description.Resource.Version == 0x79)
			{
				uidarrange = new UIDArrange[]
				{
					new UIDArrange(UID.Input_D, 0x01),
					new UIDArrange(UID.Input_C, 0x00),
					new UIDArrange(UID.Input_B, 0x03),
					new UIDArrange(UID.Input_A, 0x02),
					new UIDArrange(UID.USB_DAC_A, 0x05),
					new UIDArrange(UID.USB_DAC_B, 0x04),
					new UIDArrange(UID.USB_DAC_C, 0x07),
					new UIDArrange(UID.USB_DAC_D, 0x06),
					new UIDArrange(UID.InputsInformation, 0x08)
				};
			}
			else if (Description.Resource.Version == 0x7A)
			{
				uidarrange = new UIDArrange[]
				{
					new UIDArrange(UID.Inputs_1_16, 0x01),
					new UIDArrange(UID.Inputs_21_36, 0x00),
					new UIDArrange(UID.Inputs_17_32, 0x03),
					new UIDArrange(UID.Inputs_25_40, 0x02),
					new UIDArrange(UID.Refs_5_18_4_8_F_Out, 0x05),
					new UIDArrange(UID.Inputs_17_26, 0x04),
					new UIDArrange(UID.USB_Trigger, 0x07),
					new UIDArrange(UID.USB_Isoelectric, 0x06),
					new UIDArrange(UID.Battery, 0x09),
					new UIDArrange(UID.Gnd_1_2_3, 0x08),
					new UIDArrange(UID.Refs_5_18_3_9_F_Out, 0x0B),
					new UIDArrange(UID.Elictrode_2_16_Exterior, 0x0A),
					new UIDArrange(UID.Refs_1_15_3_9_F_Out, 0x0D),
					new UIDArrange(UID.Elictrode_1_15_Exterior, 0x0C),
					new UIDArrange(UID.Gnd_4_5_6, 0x0F),
					new UIDArrange(UID.Refs_1_15_4_8_F_Out, 0x0E),
					new UIDArrange(UID.InputsInformation, 0x10)
				};
			}
			EventsEnabled = false;
			// Class 1049122 devices are set to USB power, and every other class to battery.
			if (Description.ProtocolClass == ProtocolClass.Protocol_1049122)
			{
				Description.SetPowerSupplyMode(PowerSupplyMode.USB, true);
			}
			else
			{
				Description.SetPowerSupplyMode(PowerSupplyMode.Battery, true);
			}
			// Setup succeeds only if the device accepted the sampling-frequency command.
			if (!SetupSamplingFrequency(Resource))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Настройка параметров конвейера данных
		/// </summary>
		/// <param name="Resource">Информация о входе</param>
		protected override void SetupInputConveyorParameters(Resource_MultiChannel Resource)
		{
			// Version 0x78 uses the same counters as 0x79 and 0x7A. All other versions use 3
			// total, 2 battery and 3 GND. The reset comes last so that counting starts from the
			// new values.
			TotalSubCounterMask = 0x0F;
			if ((Resource.Version == 0x79) || (Resource.Version == 0x7A))
			{
				TotalSubCounter = 0x07;
				BatterySubCounter = 0x02;
				GNDSubCounter = 0x02;
			}
			else if (Resource.Version == 0x78)
			{
				TotalSubCounter = 0x07;
				BatterySubCounter = 0x02;
				GNDSubCounter = 0x02;
			}
			else
			{
				TotalSubCounter = 0x03;
				BatterySubCounter = 0x02;
				GNDSubCounter = 0x03;
			}
			ResetPacketCounters();
		}
		/// <summary>
		/// Настройка режима ввода
		/// </summary>
		/// <param name="dataType">Тип входных данных</param>
		/// <param name="TestSignalEnabled">Включён ли тестовый сигнал</param>
		protected override void SetupInputMode(InputDataType dataType, bool TestSignalEnabled)
		{
			// The divider is reset to 1 on every call. External input returns early with
			// StartExternalED. Internal input, and any other type, falls through to the
			// test-signal choice, where a test signal selects StartInternalTestED3 with divider
			// 10.
			DataDivider = 0x01;
			switch (dataType)
			{
				case InputDataType.Internal:
					{
						break;
					}
				case InputDataType.External:
					{
						StartCommand = SmartConst.DeviceCommand.StartExternalED;
						return;
					}
			}
			if (TestSignalEnabled)
			{
				StartCommand = SmartConst.DeviceCommand.StartInternalTestED3;
				DataDivider = 0x0A;
			}
			else
			{
				StartCommand = SmartConst.DeviceCommand.StartExternalED;
			}
		}
		/// <summary>
		/// Настройка частота дискретизации
		/// </summary>
		/// <param name="Resource">Параметры ресурса</param>
		/// <returns>Результат настройки</returns>
		protected override bool SetupSamplingFrequency(Resource_MultiChannel Resource)
		{
			bool staticGainSelector = true;
			Density = DataDensity.X1;
			// Dynamic gain is tried only when the requested rate is 2000 and the input is
			// internal, and only then is SetSamplingFrequency24 sent instead of
			// SetSamplingFrequency1.
			bool dynamicGainSelector = (Resource.EmitterFactory.SamplingFrequency == 2000) && (Resource.DataType == InputDataType.Internal);
			SmartConst.DeviceCommand command = SmartConst.DeviceCommand.SetSamplingFrequency1;
			if (dynamicGainSelector)
			{
				command = SmartConst.DeviceCommand.SetSamplingFrequency24;
			}
			bool commandAccepted = false;
			SmartCoreBase core = Core as SmartCoreBase;
			if (core.SendDeviceCommand(command))
			{
				// The second argument to GetPacket here is 0x7D0, that is 2000. A confirmation
				// counts only if it echoes the same command.
				PacketConfirm ConfirmResult = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 0x7D0) as PacketConfirm;
				if (ConfirmResult != null)
				{
					if (ConfirmResult.Command == command)
					{
						if (ConfirmResult.Status == SmartConst.ConfirmStatus.Successfull)
						{
							commandAccepted = true;
						}
						else
						{
							// AccessDenied is treated as acceptance here, just like Successfull.
							if (ConfirmResult.Status == SmartConst.ConfirmStatus.AccessDenied)
							{
								commandAccepted = true;
							}
						}
					}
				}
			}
			// Only an accepted dynamic command keeps the requested 2000 rate, and it also applies
			// the Restrict_500 impedance limit. In every other case the rate falls back to 0xFA,
			// which is 250, on both the carrier and the sampling frequency. The return value still
			// reports whether the command was accepted.
			if (commandAccepted)
			{
				if (dynamicGainSelector)
				{
					staticGainSelector = false;
					Resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.Restrict_500, true, true);
				}
				else
				{
					staticGainSelector = true;
				}
			}
			if (staticGainSelector)
			{
				int SamplingFrequency = 0xFA;
				Resource.EmitterFactory.CarrierSamplingFrequency = SamplingFrequency;
				Resource.EmitterFactory.SamplingFrequency = SamplingFrequency;
			}
			return commandAccepted;
		}
		/// <summary>
		/// A null buffer skips the file checks and only verifies update mode. Byte 8 of the file
		/// holds the region count. A file is valid only when its length is 256 plus 1024 per
		/// region, so with 4 regions that is 256 + 4*512*2 = 4352 bytes.
		/// </summary>
		bool IFirmwareUpdater.Check(byte[] _buffer)
		{
			if (_buffer != null)
			{
				if (GetSignatureType(_buffer) != SignatureType.BFB_NXP)
				{
					HALError.AssignCoreCode(HALCoreErrorCode.FW_SignatureFail);
					return false;
				}
				int RegionsCount = _buffer[8];
				if (_buffer.Length != (HEADER_SIZE + (RegionsCount * BLOCK_SIZE) * 2))
				{
					HALError.AssignCoreCode(HALCoreErrorCode.FW_FileLengthFail);
					return false;
				}
			}
			SmartCoreBase core = Core as SmartCoreBase;
			if (core == null)
			{
				return false;
			}
			core.Purge();
			if (Description.ParamStatus == null)
			{
				Description.ParamStatus = new InternalParametersStatus();
			}
			// While UpdateMode is -1, incoming packets are pumped every 10 ms until the mode
			// changes or more than 0x1388, that is 5000, ms pass. After that only UpdateMode 1
			// lets the update proceed.
			if (Description.ParamStatus.UpdateMode == -0x01)
			{
				Stopwatch stopwatch = Stopwatch.StartNew();
				do
				{
					core.WaitAndEnlistThreadablePackets();
					if ((Description.ParamStatus.UpdateMode != -0x01)
						|| (stopwatch.ElapsedMilliseconds > 0x1388))
					{
						break;
					}
					else
					{
						Thread.Sleep(0x0A);
					}
				} while (true);
			}
			if (Description.ParamStatus.UpdateMode != 0x01)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.FW_UpdateModeFail);
				return false;
			}
			return true;
		}
		/// <summary>
		/// A null buffer resets the firmware through CommonFirmwareReset. Otherwise the first 9
		/// header bytes, including the region count at offset 8, start the update. Index then
		/// points just past the 256-byte header, and Count is 0x400, that is 1024 bytes or two
		/// BLOCK_SIZE blocks, which matches the per-region size checked in Check.
		/// </summary>
		bool IFirmwareUpdater.Init(byte[] _buffer, ref int Count, ref int Index)
		{
			SmartCoreBase core = Core as SmartCoreBase;
			if (core == null)
			{
				return false;
			}
			core.Purge();
			if (_buffer == null)
			{
				return CommonFirmwareReset(core);
			}
			else
			{
				byte[] data = new byte[9];
				Array.Copy(_buffer, data, data.Length);
				if (!CommonFirmwareUpdateStart(core, data))
				{
					return false;
				}
				Index = HEADER_SIZE;
				Count = 0x400;
			}
			return true;
		}
		/// <summary>
		/// Count bytes are copied starting at Index, so the buffer must hold at least Index+Count
		/// bytes.
		/// </summary>
		bool IFirmwareUpdater.Send(byte[] buffer, int Count, int Index)
		{
			SmartCoreBase core = Core as SmartCoreBase;
			if (core == null)
			{
				return false;
			}
			byte[] packet = new byte[Count];
			for (int i = 0; i < Count; i++)
			{
				packet[i] = buffer[i + Index];
			}
			core.Purge();
			if (core.Write(packet, Count))
			{
				Stopwatch stopWatch = new Stopwatch();
				stopWatch.Restart();
				while (true)
				{
					// Each read waits 0x1F4, that is 500, ms, within an overall limit of 0xBB8,
					// that is 3000, ms. The block succeeds only when an UpdateFLashCommand
					// confirmation reports FirmwareDataBlockSaved. Any other confirmation fails at
					// once with its own error code.
					PacketConfirm confirm = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 0x01F4) as PacketConfirm;
					if (confirm != null)
					{
						if (confirm.Command == SmartConst.DeviceCommand.UpdateFLashCommand)
						{
							if (confirm.Status == SmartConst.ConfirmStatus.FirmwareDataBlockSaved)
							{
								break;
							}
							else if (confirm.Status == SmartConst.ConfirmStatus.FirmwareTimeoutExchange)
							{
								HALError.AssignCoreCode(HALCoreErrorCode.FW_TimeOutResult);
								return false;
							}
							else
							{
								HALError.AssignCoreCode(HALCoreErrorCode.FW_StatusFail);
								return false;
							}
						}
						else
						{
							HALError.AssignCoreCode(HALCoreErrorCode.FW_CommandFail);
							return false;
						}
					}
					if (stopWatch.ElapsedMilliseconds > 0xBB8)
					{
						HALError.AssignCoreCode(HALCoreErrorCode.FW_TimeOut_);
						return false;
					}
					Thread.Sleep(0x0A);
				}
			}
			else
			{
				HALError.AssignCoreCode(HALCoreErrorCode.FW_WriteFail);
				return false;
			}
			return true;
		}
		bool IFirmwareUpdater.DeInit()
		{
			SmartCoreBase core = Core as SmartCoreBase;
			if (core == null)
			{
				return false;
			}
			// A 500 ms pause comes before polling for the final confirmation.
			Thread.Sleep(0x1F4);
			Stopwatch stopWatch = new Stopwatch();
			stopWatch.Restart();
			while (true)
			{
				PacketConfirm confirm = core.GetPacket(SmartCoreBase.PACKET_CONFIRM, 0x01F4) as PacketConfirm;
				if (confirm != null)
				{
					// Success needs the matching pair: FirmwareExchangeOK with the flash command,
					// or FirmwareSignatureOK with the alternate-signature command. A crossed pair
					// returns false without setting an error. Confirmations for other commands are
					// ignored and the polling goes on.
					if ((confirm.Command == SmartConst.DeviceCommand.UpdateFLashCommand)
						|| (confirm.Command == SmartConst.DeviceCommand.UpdateAlternateSignatureCommand))
					{
						if (confirm.Status == SmartConst.ConfirmStatus.FirmwareExchangeOK)
						{
							return confirm.Command == SmartConst.DeviceCommand.UpdateFLashCommand;
						}
						else
						{
							if (confirm.Status == SmartConst.ConfirmStatus.FirmwareSignatureOK)
							{
								return confirm.Command == SmartConst.DeviceCommand.UpdateAlternateSignatureCommand;
							}
							else
							{
								if (confirm.Status == SmartConst.ConfirmStatus.FirmwareTimeoutExchange)
								{
									HALError.AssignCoreCode(HALCoreErrorCode.FW_TimeOutResult);
									return false;
								}
								else
								{
									if (confirm.Status == SmartConst.ConfirmStatus.AccessDenied)
									{
										HALError.AssignCoreCode(HALCoreErrorCode.FW_Ignored);
										return false;
									}
									else
									{
										HALError.AssignCoreCode(HALCoreErrorCode.FW_StatusFail);
										return false;
									}
								}
							}
						}
					}
				}
				else
				{
					// A 500 ms read with no confirmation keeps the wait going until the
					// 3000 ms limit is passed.
					if (stopWatch.ElapsedMilliseconds > 0xBB8)
					{
						HALError.AssignCoreCode(HALCoreErrorCode.FW_CommandFail);
						return false;
					}
				}
				// This check also catches confirmations for other commands that arrive past 3000
				// ms, and reports them as a general TimeOut rather than FW_CommandFail.
				if (stopWatch.ElapsedMilliseconds > 0xBB8)
				{
					HALError.AssignCoreCode(HALCoreErrorCode.TimeOut);
					return false;
				}
				Thread.Sleep(0x0A);
			}
		}
		/// <summary>
		/// Обработка пакета события
		/// </summary>
		/// <param name="pe">Пакет события</param>
		protected override void ProcessCoreEvent(PacketEvent pe)
		{
			// Event types not listed are ignored.
			switch (pe.EventType)
			{
				case SmartConst.EventType.ElectrodesFlags:
					{
						ProcessElectrodeFlagsChange(pe.ElectodeFlags);
						break;
					}
				case SmartConst.EventType.USBDetection:
				case SmartConst.EventType.BatteryStatusChanged:
					{
						if (Description.ParamStatus == null)
						{
							Description.ParamStatus = new InternalParametersStatus();
						}
						// These events set UpdateMode to 1 or 0, which Check relies on. Bit 0 of
						// BatteryFlags marks external power, so 0x03 gives true and 0x02 gives
						// false.
						Description.ParamStatus.UpdateMode = pe.UdpateMode ? 1 : 0;
						Description.Resource.ExternalPowerProvided = (pe.BatteryFlags & 0x01) > 0;
						break;
					}
			}
		}
	}
}
