using System;
using System.Collections.Generic;
using FTD2XX_NET;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
	/// <summary>
	/// Protocol_FTDI_Base - базовый класс для протоколов с использованием драйвера FTDI
	/// </summary>
	internal abstract class Protocol_FTDI_Base : Protocol_Base
	{
		#region Driver class & ID
		/// <summary>
		/// Типы устройств
		/// </summary>
		private enum DriverClassID : uint
		{
			// общий неизвестный ID
			INVALID = 0,

			// CUSTOM
			USC01 = 0x01000001,
			/// <summary>
			/// USC entries all carry the USCMASK bit, so listing treats any of them as needing a
			/// second lookup by description tag.
			/// </summary>
			USC10 = 0x01000002,
			USC11 = 0x01000003,
			USC14 = 0x01000004,
			USC15 = 0x01000005,

			// маска для CUSTOM устройств
			USCMASK = 0x01000000,

			/// <summary>
			/// These values lack the USCMASK bit, which keeps them from triggering the
			/// description-tag lookup.
			/// </summary>
			EEG_STD = 0x010001,
			EEG_M = 0x020001,
			EEG_EX = 0x030001,
			EEG_L = 0x040001,
			REO_M = 0x050001,
			BIOFB = 0x060001,
			AUDIO = 0x070001,
			PULSE = 0x080001,

			// STD5 Bluetooth
			EEG_BT = 0x0B0001,//720897
		};

		public const string RalvidorVendorStr = "Ralvidor";

		// драйвер FTDI
		protected FTDI ftdi;

		/// <summary>
		/// The driver object is created lazily by listing or opening, so it stays null until one of
		/// them runs.
		/// </summary>
		public Protocol_FTDI_Base(DeviceDescription Description)
			: base(Description)
		{
			ftdi = null;
		}

		/// <summary>
		/// Попробовать распознать тип устройства по его ID
		/// </summary>
		/// <param name="id">ID</param>
		/// <returns></returns>
		private DriverClassID FTDIDriverIDToDriverClassID(UInt32 ID)
		{
			// Raw driver IDs map only to the listed classes; anything else yields INVALID and the
			// device is skipped when listing.
			switch (ID)
			{
				case 0x04036001:
					return DriverClassID.USC01;
				case 0x04036010:
					return DriverClassID.USC10;
				case 0x04036011:
					return DriverClassID.USC11;
				case 0x04036014:
					return DriverClassID.USC14;
				case 0x04036015:
					return DriverClassID.USC15;

				case 0x04030001:
					return DriverClassID.EEG_EX;
				case 0x04030007:
					return DriverClassID.EEG_M;
				case 0x04030002:
					return DriverClassID.EEG_STD;
				case 0x04030004:
					return DriverClassID.PULSE;
				case 0x04032020:
					return DriverClassID.BIOFB;
				default:
					return DriverClassID.INVALID;
			}
		}

		/// <summary>
		/// Попробовать распознать тип устройства по его ID-строке
		/// </summary>
		/// <param name="idstr">ID в строковом представлении</param>
		/// <returns></returns>
		private DriverClassID DescriptionIDToDriverClassID(string IDStr)
		{
			// Tags are matched exactly, brackets included, so callers must extract with
			// IncludeBrackets left true.
			switch (IDStr)
			{
				case "[M010]":
					return DriverClassID.EEG_STD;
				case "[M011]":
					return DriverClassID.EEG_M;
				case "[M012]":
					return DriverClassID.EEG_BT;
				case "[M021]":
					return DriverClassID.REO_M;
				case "[M030]":
					return DriverClassID.PULSE;
				case "[M040]":
					return DriverClassID.EEG_EX;
				case "[M042]":
					return DriverClassID.EEG_L;
				case "[M070]":
					return DriverClassID.AUDIO;
				default:
					return DriverClassID.INVALID;
			}
		}

		/// <summary>
		/// ExtractDescriptionID - получить ID-строку из заголовочной строки устройства
		/// </summary>
		/// <param name="descstr">строка заголовка</param>
		/// <param name="IncludeBrackets">включать ли в результат скобки</param>
		/// <returns></returns>
		internal static string ExtractDescriptionID(string descstr, bool IncludeBrackets = true)
		{
			// Null or empty input gives "-", while a string that is present but not recognised
			// gives "", so the two cases can be told apart.
			if (string.IsNullOrEmpty(descstr))
			{
				return "-";
			}

			string idstr = "";
			if (descstr.StartsWith(RalvidorVendorStr))
			{
				// The last bracket pair is used, and an empty pair such as "[]" is rejected by the
				// l + 1 < r check. For example, with "Ralvidor EEG [M010]", the result is "[M010]"
				// with brackets or "M010" without.
				int l = descstr.LastIndexOf('[');
				int r = descstr.LastIndexOf(']');
				if ((l != -1) &&
					(r != -1) &&
					((l + 1) < r))
				{
					if (!IncludeBrackets)
					{
						idstr = descstr.Substring(l + 1, (r - l - 1));
					}
					else
					{
						idstr = descstr.Substring(l, (r - l + 1));
					}
				}
			}

			return idstr;
		}

		/// <summary>
		/// Преобразовать класс драйвера в класс устройства
		/// </summary>
		/// <param name="id">ID драйвера</param>
		/// <returns></returns>
		private HardwareClassID DriverClassIDToHardwareClassID(DriverClassID ID)
		{
			switch (ID)
			{
				case DriverClassID.EEG_STD:
				case DriverClassID.EEG_M:
				case DriverClassID.EEG_EX:
				case DriverClassID.EEG_L:
				case DriverClassID.EEG_BT:
					return HardwareClassID.ENCEPHALOGRAPH;
				case DriverClassID.PULSE:
					return HardwareClassID.OXIMETER;
				case DriverClassID.AUDIO:
					return HardwareClassID.VIBROACOUSTIC;
				case DriverClassID.BIOFB:
					return HardwareClassID.BIOFEEDBACK;
			}
			// REO_M and the USC classes have no hardware class here and fall through to UNKNOWN.
			return HardwareClassID.UNKNOWN;
		}

		/// <summary>
		/// Преобразовать класс драйвера в режим протокола
		/// </summary>
		/// <param name="id">ID драйвера</param>
		/// <returns></returns>
		private ProtocolMode DriverClassIDToProtocolMode(DriverClassID ID)
		{
			switch (ID)
			{
				case DriverClassID.EEG_STD:
				case DriverClassID.BIOFB:
				case DriverClassID.PULSE:
					return ProtocolMode.BIT_16;

				case DriverClassID.EEG_M:
				case DriverClassID.REO_M:
					return ProtocolMode.BIT_32;

				case DriverClassID.EEG_EX:
					return ProtocolMode.ADAPTIVE_32;

				case DriverClassID.EEG_L:
					return ProtocolMode.BIT_64;

				case DriverClassID.EEG_BT:
					return ProtocolMode.MONO_16;

				case DriverClassID.AUDIO:
					return ProtocolMode.NONE;
			}
			// USC classes and INVALID get BIT_16 as the default.
			return ProtocolMode.BIT_16;
		}
		#endregion

		/// <summary>
		/// ListDevices - получить список устройств
		/// </summary>
		/// <param name="Descriptions">описатели устройств</param>
		/// <returns></returns>
		protected bool ListFTDIDevices(ref List<DeviceDescription> Descriptions)
		{
			if (Descriptions == null)
			{
				Descriptions = new List<DeviceDescription>();
			}
			// The caller's list is reused and emptied, so entries from an earlier listing never
			// survive.
			Descriptions.Clear();

			// perform listing
			ftdi = new FTDI();
			List<FTDI.FT_DEVICE_INFO_NODE> ftdiDevs = FTDICommon.GetDeviceInfoNodes_(ftdi);
			// A null node list is reported as an enumeration failure, while a non-null list with
			// an error already recorded in HALError is passed through unchanged.
			if (ftdiDevs == null)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.EnumerateFail);
				return false;
			}
			else if (HALError.Code != HALError.OK)
			{
				return false;
			}

			for (int i = 0; i < ftdiDevs.Count; i++)
			{
				FTDI.FT_DEVICE_INFO_NODE di = ftdiDevs[i];
				if (di != null)
				{
					VendorID vid = VendorID.RALVIDOR;

					// пробуем распознать
					DriverClassID dcid = FTDIDriverIDToDriverClassID(di.ID);

					// USC IDs are placeholders; the real class comes from the description tag, and
					// an unknown tag turns dcid into INVALID, which drops the device.
					if ((dcid & DriverClassID.USCMASK) == DriverClassID.USCMASK)
					{
						// описание - информативная строка
						string desc = di.Description;
						if (string.IsNullOrEmpty(desc))
						{
							continue;
						}

						// ID - строка внутри квадратных скобок
						string id = ExtractDescriptionID(desc);
						if (string.IsNullOrEmpty(id))
						{
							continue;
						}

						// попробовать распознать по строковому идентификатору
						dcid = DescriptionIDToDriverClassID(id);

						// обнаружен фальшивый EX21
						if (desc.ToLower().StartsWith("mitsareegx21"))
						{
							vid = VendorID.FAKE_SELL;
						}
					}

					if (dcid != DriverClassID.INVALID)
					{
						HardwareClassID hid = DriverClassIDToHardwareClassID(dcid);

						// если принять описатель устройства, то протокол задет по описателю
						ProtocolClassID pid = ProtocolClassID.COREDMODE;
						// When this protocol already has a descriptor, its protocol class is
						// reused so that listed devices match the current protocol.
						if (Description != null)
						{
							pid = Description.ProtocolClass;
						}

						// определить режим работы
						ProtocolMode mid = DriverClassIDToProtocolMode(dcid);

						// сформировать описатель
						DeviceDescription description = new DeviceDescription(hid, pid, mid);
						description.Resource.Vendor = vid;
						description.DriverName = di.Description;
						description.DriverSerialNumber = di.SerialNumber;

						Descriptions.Add(description);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// OpenDriver - открыть драйвер
		/// </summary>
		/// <returns></returns>
		protected bool OpenDriver()
		{
			FTDI.FT_STATUS ret = FTDI.FT_STATUS.FT_OK;

			ftdi = new FTDI();

			// A non-empty serial number takes priority; the driver name is used only when the
			// serial is empty.
			if (Description.DriverSerialNumber != "")
			{
				ret = ftdi.OpenBySerialNumber(Description.DriverSerialNumber);
				if (ret != FTDI.FT_STATUS.FT_OK)
				{
					HALError.AssignCoreCode(HALCoreErrorCode.Open_DirectFail);
					return false;
				}
			}
			else
			{
				ret = ftdi.OpenByDescription(Description.DriverName);
				if (ret != FTDI.FT_STATUS.FT_OK)
				{
					HALError.AssignCoreCode(HALCoreErrorCode.Open_DirectFail);
					return false;
				}
			}

			if (ret == FTDI.FT_STATUS.FT_OK)
			{
				// параметры драйвера
				if (FTDICommon.SetFTDIParameters(ftdi, Description))
				{
					// A short pause after parameters are applied, before the device is used.
					System.Threading.Thread.Sleep(10);
				}
				else
				{
					HALError.AssignCoreCode(HALCoreErrorCode.ParametersFail);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// CloseDriver - закрыть драйвер
		/// </summary>
		/// <returns></returns>
		protected bool CloseDriver()
		{
			// This assumes the driver was opened or listed first; a null driver object would throw
			// here.
			if (ftdi.Close() != FTDI.FT_STATUS.FT_OK)
			{
				HALError.AssignCoreCode(HALCoreErrorCode.CloseFail);
				return false;
			}

			return true;
		}
	}
}
