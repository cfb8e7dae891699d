/*
 * Extends the SMART protocol base with shared routines for reading battery, electrode and storage
 * status, choosing sampling frequency and data density, driving flash or sound stimulation, and
 * starting firmware updates. Device traffic goes through Core cast to SmartCoreBase: a command is
 * sent, then a confirm packet whose Command echoes it is awaited. Stimulation keeps state across
 * calls in sParams, currentStimAuxType and currentStimulationmode. InitializeStimulation creates
 * sParams and resets both modes to None, so it must run before StartStimulation, which builds its
 * packets from sParams. StopStimulation reads the same state to decide what to stop.
 */
using System;
using System.Linq;
using System.Threading;
using Ralvidor.Hardware.Protocol.Smart;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;

namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// Protocol_Smart_Advanced - класс расширения протокола SMART дополнительными возможностями
	/// </summary>
	internal abstract class Protocol_Smart_Advanced : Protocol_Smart_Base
	{
		#region FIELDS

		#region Protocol_Smart_Advanced - stimulation

		// стимуляция
		private StimulationParameters sParams;

		/// <summary>
		/// Only Periodic changes what StopStimulation sends, and only a confirmed periodic start
		/// sets it.
		/// </summary>
		private enum LocalStimulationMode
		{
			None,
			Periodic,
			Single
		}
		private LocalStimulationMode currentStimulationmode = LocalStimulationMode.None;

		/// <summary>
		/// None means nothing has been started, which makes StopStimulation return true at once.
		/// </summary>
		protected StimulationAuxType currentStimAuxType = StimulationAuxType.None;
		#endregion

		#endregion

		#region Protocol_Smart_Advanced - constructor
		// конструктор
		public Protocol_Smart_Advanced(DeviceDescription Description)
			: base(Description)
		{
		}
		#endregion

		#region Protocol_Smart_Advanced - members

		#region Protocol_Smart_Advanced - update info
		/// <summary>
		/// Обновить батарею, электроды, наличие карты
		/// </summary>
		/// <param name="status">статус</param>
		/// <param name="Resource">ресурс</param>
		/// <param name="UpdateBatteryEnabled">разрешить обновление батареи</param>
		/// <returns></returns>
		protected bool UpdateInfoExt(InternalParametersStatus status, Resource_MultiChannel Resource, bool UpdateBatteryEnabled)
		{
			// ret becomes true as soon as any info reply arrives, so three replies with a zero
			// battery still return true, holding the last values.
			var ret = false;

			// используем ExecuteCommand
			for (int trial = 0; trial < 3; trial++)
			{
				// If Core is not a SmartCoreBase, every trial is skipped and the result is false.
				SmartCoreBase SmartCore = Core as SmartCoreBase;
				if (SmartCore != null)
				{
					// Either a confirm or a FullElParams info reply ends the wait; the two are
					// told apart below.
					IsPacketValid isResponseValid = p => SmartCoreBase.PACKET_CONFIRM_OR_INFO(p, SmartConst.InfoType.FullElParams);
					var packet = SmartCore.ExecuteCommand_(SmartConst.DeviceCommand.GET_COMMON_EL_INFO, null, isResponseValid,
						true, true, 3000, 3);

					var info = packet as PacketInfoEx;
					if (info != null)
					{
						// Status fields are written on every info reply, even one that triggers a
						// retry, so a later reply overwrites them.
						status.BatteryAvailable = true;
						status.StorageAvailable = true;
						if (UpdateBatteryEnabled)
						{
							status.BatteryPercent = info.BatteryPercents;
						}
						status.SetReferentBytes(info.RefBytes);
						status.UpdateSDState(info.SDState);
						status.ElectrodeFlags = info.ElectrodeFlags;

						ret = true;

						// если разрешено обновление батареи, то проверить её процент заряда, если он нулевой, то считаем, что данные не получены
						if (UpdateBatteryEnabled && (info.BatteryPercents == 0))
						{
							// не было полных данных, попробуем еще раз
							Thread.Sleep(100);
							// A zero percent with battery updates enabled counts as incomplete:
							// wait 100 ms and try again while keeping ret true.
							continue;
						}

						// всё хорошо
						break;
					}
					else
					{
						// A NOLINK confirm returns true at once. Any other confirm, or no packet,
						// leads to another trial.
						var confirm = packet as PacketConfirm;
						if ((confirm != null) && (confirm.Status == SmartConst.ConfirmStatus.NOLINK))
						{
							// нет доступа к файловой системе, но считаем, что наличие батареи получено
							// выход с успехом
							return true;
						}
					}
				}
			}

			return ret;
		}
		#endregion

		#region Protocol_Smart_Advanced - configuration
		/// <summary>
		/// In RAW mode, rates above 250 need the high-resolution interface and pick a denser
		/// packing. A rate of 500 gives X2, 1000 gives X4 and 2000 gives X8. Any other rate above
		/// 250 keeps X1 but still succeeds. Every other case falls back to 250.
		/// </summary>
		protected override bool SetupSamplingFrequency(Resource_MultiChannel resource)
		{
			var ret = false;

			bool is_default = true;

			// Reset first, so failed and default paths never keep a density from an earlier call.
			Density = DataDensity.X1;

			// For example, RAW at 1000 enters here, while RAW at 250 or a non-RAW type takes the
			// default path.
			if ((resource.DataType == InputDataType.RAW) && (resource.EmitterFactory.SamplingFrequency > 250))
			{
				is_default = false;

				// есть возможность
				SmartCoreBase SmartCore = Core as SmartCoreBase;
				// Without the high-resolution interface, ret stays false and SamplingRateFail is
				// recorded. The frequency is left unchanged because is_default is already false.
				if ((SmartCore != null) && SmartCore.HiResInterfaceActive)
				{
					// калибровку по запросу
					resource.SetImpedanceOnlineRestriction(ImpedanceRestrictionCode.HWHIRES_ONDEMAND_ONLY, true, forced: true);

					// выставить параметры
					double fd = resource.EmitterFactory.SamplingFrequency;
					if (fd == 500)
					{
						Density = DataDensity.X2;
					}
					else if (fd == 1000)
					{
						Density = DataDensity.X4;
					}
					else if (fd == 2000)
					{
						Density = DataDensity.X8;
					}

					ret = true;
				}

				if (!ret)
				{
					// инфо
					HALError.AssignCoreCode(HALCoreErrorCode.SamplingRateFail);
				}
			}

			// The default path overwrites both the carrier and the sampling frequency with 250.
			if (is_default)
			{
				int fd = 250;
				resource.EmitterFactory.CarrierSamplingFrequency = fd;
				resource.EmitterFactory.SamplingFrequency = fd;
				ret = true;
			}

			return ret;
		}
		#endregion

		#region Protocol_Smart_Advanced - stimulation
		/// <summary>
		/// Установка параметров стимуляции
		/// </summary>
		/// <returns></returns>
		protected bool InitializeStimulation()
		{
			// With FastInit the device is not programmed, sParams is not created and the
			// stimulation state is not reset.
			if (FastInit)
			{
				return true;
			}

			bool ret = false;

			// параметры
			Resource_MultiChannel resource = Description.Resource as Resource_MultiChannel;
			// Default flash and sound settings fill sParams, and GetContents serialises them as
			// the INIT_STIM_PARMS payload.
			sParams = new StimulationParameters(resource.EmitterFactory.SamplingFrequency);
			sParams.SetFlashParameters(10, StimPower.MIDDLE, StimPattern.TERCETS);
			sParams.SetSoundParameters(2, 1000, 100, 200, 0, 10);

			byte[] data = sParams.GetContents();

			SmartCoreBase SmartCore = Core as SmartCoreBase;
			if (SmartCore != null)
			{
				// pending...
				SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.INIT_STIM_PARMS;
				bool snd = SmartCore.SendDeviceCommand(cmd, data);
				if (snd)
				{
					// Success needs a confirm within 500 whose Command echoes INIT_STIM_PARMS; its
					// Status is not inspected.
					PacketConfirm confirm = SmartCore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
					if (confirm != null)
					{
						if (confirm.Command == cmd)
						{
							// ok
							ret = true;
						}
					}
				}
			}

			// Both modes are reset whether or not the device confirmed.
			currentStimAuxType = StimulationAuxType.None;
			currentStimulationmode = LocalStimulationMode.None;

			return ret;
		}

		/// <summary>
		/// TURN_OFF only stops. TURN_ON skips the stop and goes straight to setup. Every other mode
		/// stops first, then reprograms and starts. Without the aux device connected, only TURN_OFF
		/// is accepted, and it then forces the stop.
		/// </summary>
		protected bool StartStimulation(StimulationSettings Settings)
		{
			// режим стимуляции
			if (!SmartSyncModeStimulationEnabled)
			{
				// не разрешена стимуляция в этом режиме
				return false;
			}

			// проверить на наличие нужного устройства в составе
			HardwareClassID hid = StimulationSettings.StimAuxTypeToHardwareClass(Settings.StimAuxType);

			// abnormal marks a TURN_OFF for a disconnected device, so the stop is sent with forced
			// set.
			var abnormal = false;
			if (!AuxDeviceConnected(hid))
			{
				if (Settings.Mode != StimMode.TURN_OFF)
				{
					// устройство не подключено, включать нечего
					return false;
				}
				else
				{
					// принудительное выключение
					abnormal = true;
				}
			}

			Resource_MultiChannel resource = Description.Resource as Resource_MultiChannel;

			// остановка
			bool ret = false;
			// For TURN_OFF and forced cases the stop result is the answer. For other modes it is
			// replaced below whenever the core is available.
			if (Settings.Mode != StimMode.TURN_ON)
			{
				ret = StopStimulation(forced: abnormal);
				if (abnormal || (Settings.Mode == StimMode.TURN_OFF))
				{
					return ret;
				}
			}
			else
			{
				ret = true;
			}

			// Recorded before the device confirms, so a later stop targets this type even if the
			// setup fails.
			currentStimAuxType = Settings.StimAuxType;

			// запуск
			SmartCoreBase SmartCore = Core as SmartCoreBase;
			if ((SmartCore != null) && (Settings.Mode != StimMode.TURN_OFF))
			{
				ret = false;

				byte[] data = null;
				// Only Flash and Audio build a packet. Any other type leaves data null, and the
				// result stays false.
				if (currentStimAuxType == StimulationAuxType.Flash) // Флеш
				{
					data = sParams.SetFlashParameters(Settings.Frequency, Settings.Power, Settings.Pattern);
				}
				else if (currentStimAuxType == StimulationAuxType.Audio) // Звук
				{
					int frequency = 1000;
					int width = 100;
					int offset = 10;
					int volume = 0;

					// All values come from the first impulse only. The defaults apply when there
					// is none.
					if ((Settings.ImpParams != null) && (Settings.ImpParams.Count > 0))
					{
						frequency = (int)(Settings.ImpParams[0].Frequency);
						width = (int)(Settings.ImpParams[0].Length);

						if ((Settings.ImpParams[0].SlopeNodes != null) && (Settings.ImpParams[0].SlopeNodes.Count > 0))
						{
							// Example: Length 100 and a first slope node Pos of 200 give offset
							// 20.
							offset = (int)((Settings.ImpParams[0].Length * Settings.ImpParams[0].SlopeNodes[0].Pos) / 1000);
						}

						// Volume is inverted, so AmplitudeLevel 30 gives 70.
						volume = 100 - Settings.ImpParams[0].AmplitudeLevel;
					}

					// Period is multiplied by 1000 before the cast to short; Period 0.5 gives 500.
					data = sParams.SetSoundParameters(3, (short)frequency, (short)width, (short)(Settings.Period * 1000), (byte)volume, (byte)offset);
				}

				// The packet list is cleared before sending, so the confirm read next belongs to
				// this command and not to an older reply.
				if (data != null)
				{
					// очистить буфер пакетов перед командой
					SmartCore.ClearPacketList();

					// pending...
					bool b_ensure = false;
					SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.SETUP_STIM_PARMS;
					bool snd = SmartCore.SendDeviceCommand(cmd, data);
					if (snd)
					{
						PacketConfirm confirm = SmartCore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
						if (confirm != null)
						{
							if (confirm.Command == cmd)
							{
								b_ensure = true;
								ret = true;
							}
						}
					}

					// A start command is sent only after SETUP_STIM_PARMS is confirmed. Plain
					// TURN_ON, or TURN_ON_PERIODIC with periodic mode already recorded, ends with
					// the setup result.
					if (b_ensure)
					{
						// установили параметры, можно запускать
						if ((Settings.Mode == StimMode.TURN_ON_SINGLE_AND_WAIT_IMPEDANCE_ANSWER)
							|| (Settings.Mode == StimMode.TURN_ON_SINGLE)
							|| ((Settings.Mode == StimMode.TURN_ON_PERIODIC) && (currentStimulationmode != LocalStimulationMode.Periodic)))
						{
							// установить или поменять режим
							ret = false;
							SmartConst.DeviceCommand cmd_;
							if (Settings.Mode == StimMode.TURN_ON_SINGLE_AND_WAIT_IMPEDANCE_ANSWER)
							{
								cmd_ = SmartConst.DeviceCommand.STIM_SINGLE_AND_AWAIT;
							}
							else if (Settings.Mode == StimMode.TURN_ON_PERIODIC)
							{
								cmd_ = SmartConst.DeviceCommand.CMD_START_STIM_PERIODIC;
							}
							else
							{
								cmd_ = SmartConst.DeviceCommand.STIM_SINGLE;
							}

							// NOLINK is the default, so a missing or mismatched confirm means
							// failure. BUSY counts as success without changing the recorded mode.
							// SUCCESS records Periodic only for the periodic start command.
							SmartConst.ConfirmStatus result = SmartConst.ConfirmStatus.NOLINK;
							if (SmartCore.SendDeviceCommand(cmd_, (byte)currentStimAuxType))
							{
								PacketConfirm confirm = SmartCore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
								if (confirm != null)
								{
									if (confirm.Command == cmd_)
									{
										result = confirm.Status;
									}
								}
							}

							if (result == SmartConst.ConfirmStatus.BUSY)
							{
								ret = true;
							}
							else if (result == SmartConst.ConfirmStatus.SUCCESS)
							{
								if ((int)cmd_ == (int)SmartConst.DeviceCommand.CMD_START_STIM_PERIODIC)
								{
									currentStimulationmode = LocalStimulationMode.Periodic;
								}
								ret = true;
							}
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// CMD_STOP_STIM_PERIODIC is sent only when Periodic is recorded. Single or None needs no
		/// command and returns true. The device must be connected unless forced. The recorded mode
		/// is cleared before sending, whatever the reply, and currentStimAuxType is kept.
		/// </summary>
		private bool StopStimulation(bool forced)
		{
			if (currentStimAuxType == StimulationAuxType.None)
			{
				// ничего не включалось
				return true;
			}

			bool ret = false;

			// проверить на наличие нужного устройства в составе
			HardwareClassID hid = StimulationSettings.StimAuxTypeToHardwareClass(currentStimAuxType);

			SmartCoreBase SmartCore = Core as SmartCoreBase;
			if ((SmartCore != null) &&
				(AuxDeviceConnected(hid) | forced))
			{
				if (currentStimulationmode == LocalStimulationMode.Periodic)
				{
					currentStimulationmode = LocalStimulationMode.None;
					SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.CMD_STOP_STIM_PERIODIC;
					if (SmartCore.SendDeviceCommand(cmd, (byte)currentStimAuxType))
					{
						PacketConfirm confirm = SmartCore.GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
						if (confirm != null)
						{
							if (confirm.Command == cmd)
							{
								ret = true;
							}
						}
					}
				}
				else if ((currentStimulationmode == LocalStimulationMode.Single) || (currentStimulationmode == LocalStimulationMode.None))
				{
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// A None aux type is replaced by the current one in the caller's settings object itself.
		/// The &amp;&amp; short-circuits, so StartStimulation runs only for Flash or Audio.
		/// </summary>
		protected bool SetStimulationCommon(StimulationSettings settings)
		{
			// check for auxtype
			if (settings.StimAuxType == StimulationAuxType.None)
			{
				if (currentStimAuxType == StimulationAuxType.Flash)
				{
					settings.StimAuxType = StimulationAuxType.Flash;
				}
				else if (currentStimAuxType == StimulationAuxType.Audio)
				{
					settings.StimAuxType = StimulationAuxType.Audio;
				}
			}

			return
				((settings.StimAuxType == StimulationAuxType.Flash)
				|| (settings.StimAuxType == StimulationAuxType.Audio))
				&& StartStimulation(settings);
		}
		#endregion

		#region Protocol_Smart_Advanced - firmware

		/// <summary>
		/// Only sends CMD_WAKEUP_BOOT with no confirm awaited, so true means only that the send
		/// succeeded.
		/// </summary>
		protected bool CommonFirmwareReset(SmartCoreBase SmartCore)
		{
			if (SmartCore == null)
			{
				return false;
			}

			SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.CMD_WAKEUP_BOOT;
			if (!SmartCore.SendDeviceCommand(cmd))
			{
				// error
				HALError.AssignCoreCode(HALCoreErrorCode.FW_CommandFail);
				return false;
			}

			return true;
		}

		protected bool CommonFirmwareUpdateStart(SmartCoreBase SmartCore, byte[] Data = null)
		{
			SmartConst.DeviceCommand cmd = SmartConst.DeviceCommand.CMD_START_FIRMWARE;

			PacketConfirm confirm = SmartCore.ExecuteCommand_(cmd, Data, SmartCoreBase.PACKET_CONFIRM,
				false, true, 3000, 3) as PacketConfirm;

			// A missing confirm, or one echoing a different command, gives FW_CommandFail.
			if ((confirm != null) && (confirm.Command == cmd))
			{
				// всё кроме нуля - ошибка
				if (confirm.Status != SmartConst.ConfirmStatus.SUCCESS)
				{
					// BUSY maps to FW_Ignored, NOTCOMLPETE to FW_TimeOutResult and any other
					// non-success status to FW_StatusFail.
					if (confirm.Status == SmartConst.ConfirmStatus.BUSY)
					{
						HALError.AssignCoreCode(HALCoreErrorCode.FW_Ignored);
					}
					else if (confirm.Status == SmartConst.ConfirmStatus.NOTCOMLPETE)
					{
						HALError.AssignCoreCode(HALCoreErrorCode.FW_TimeOutResult);
					}
					else
					{
						HALError.AssignCoreCode(HALCoreErrorCode.FW_StatusFail);
					}

					return false;
				}
			}
			else
			{
				HALError.AssignCoreCode(HALCoreErrorCode.FW_CommandFail);
				return false;
			}

			return true;
		}
		#endregion

		#endregion
	}
}
