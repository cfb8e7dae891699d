/*
 * Serves as the shared base for hardware devices: it picks a protocol object that matches a device
 * description, then drives that object through open, power, identify, memory access, firmware
 * update and internal-record calls. The chosen protocol is kept in the Protocol property, and the
 * device's live description is read through it. The opened, powered and started flags are shared
 * state that gate most operations. The expected order is Enumerate or Open, then PowerOn, then
 * Identify and the other operations, then PowerOff and Close. Each failure goes through SetError,
 * which stores a HAL error code and, when a protocol is bound, maps that code onto the
 * description's DeviceState.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

using Ralvidor;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using Ralvidor.Essentials.FTDI;
using Ralvidor.Essentials.Scanner;

using Ralvidor.Hardware.LowLevel;
using Ralvidor.Hardware.LowLevel.Bluetooth;
using Ralvidor.Hardware.Protocol.Syncable;
using Ralvidor.Hardware.Protocol.MKS;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Базовый класс для аппаратных устройств
    /// </summary>
    public abstract class DeviceBase
    {
        /// <summary>
        /// Блокировка изменения FW при принудительной отладке
        /// </summary>
        public const bool DebugFlash = false;
        /// <summary>
        /// Флаг актуальности предыдущих параметров связи и длительности буфера
        /// </summary>
        protected bool opened = false;
        /// <summary>
        /// Флаг включенного питания
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected bool powered = false;
        /// <summary>
        /// Флаг запущенного устройства
        /// </summary>
        protected bool started = false;

        // состояние соединения
        /// <summary>
        /// Флаг наличия связи
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected bool connected = false;

        /// <summary>
        /// Версия HAL
        /// </summary>
        private static int Version = 17;
        /// <summary>
        /// Выпуск HAL
        /// </summary>
        private static int Release = 88;

        /// <summary>
        /// Получить версию и выпуск HAL
        /// </summary>
        /// <param name="version">Версия</param>
        /// <param name="release">Выпуск</param>
        public static void GetHALVersion(ref int version, ref int release)
        {
            // Copies the two static HAL numbers into the caller's ref variables; with the values
            // set above, the caller gets version 17 and release 88.
            version = Version;
            release = Release;
        }

        // обработка ошибок
        /// <summary>
        /// Кодировка ошибок текущего класса
        /// </summary>
        public HALErrorContainer HALError = new HALErrorContainer();
        /// <summary>
        /// Назначить и вернуть код ошибки с обновлением состояния устройства
        /// </summary>
        /// <param name="Code">Код ошибки</param>
        protected bool SetError(HALErrorCode Code, DeviceDescription Description)
        {
            // The error is recorded first, even when no protocol is bound; only the device-state
            // update below needs Protocol. Because the method always returns false, callers can
            // write "return SetError(...)" to fail and record the cause in one statement.
            HALError.Assign(Description, Code);
            if (Protocol != null)
            {
                Protocol_Base p = Protocol as Protocol_Base;

                // обновление признака состояния устройства по коду ошибки
                if ((Code == HALErrorCode.ScanFail) || (Code == HALErrorCode.MemoryReadFail) || (Code == HALErrorCode.MemoryWriteFail))
                {
                    // состояние устройства не меняется
                }
                else
                    if (Code == HALErrorCode.OK)
                {
                    // A code of OK marks the bound description as healthy, so a later successful
                    // call can clear an earlier failure state.
                    p.Description.State = DeviceState.Ok;
                }
                else
                        if (Code == HALErrorCode.AlreadyOpened)
                {
                    // The Attached state set here is the same state that Open checks, so a
                    // description that has reported AlreadyOpened is refused by later Open calls
                    // until its state is changed elsewhere.
                    p.Description.State = DeviceState.Attached;
                }
                else
                            if ((Code == HALErrorCode.OpenFail) || (Code == HALErrorCode.AdapterFail) || (Code == HALErrorCode.ProtocolFail) ||
                    (Code == HALErrorCode.HAL_Library_FTDIFail) || (Code == HALErrorCode.HAL_Library_SmartFail) || (Code == HALErrorCode.HAL_Library_NVXFail))
                {
                    // Failures to open, reach the adapter, bind a protocol or load one of the
                    // low-level libraries are all grouped as AccessFail. The BLE library code
                    // HAL_Library_BLEFail is not in this list and falls to UnknownFail.
                    p.Description.State = DeviceState.AccessFail;
                }
                else
                                if ((Code == HALErrorCode.PowerBatteryFail) || (Code == HALErrorCode.PowerWiredFail) || (Code == HALErrorCode.PowerUSBFail))
                {
                    // The three power failure codes raised by PowerOn are grouped as a SubSystem
                    // fault.
                    p.Description.State = DeviceState.SubSystem;
                }
                else
                                    if (Code == HALErrorCode.IdentifyFail)
                {
                    p.Description.State = DeviceState.IdentifyFail;
                }
                else
                                        if (Code == HALErrorCode.Unsupported)
                {
                    p.Description.State = DeviceState.Unsupported;
                }
                else
                                            if ((Code == HALErrorCode.StartFail) || (Code == HALErrorCode.SetupFail))
                {
                    // Start and setup failures both count as a core fault of the device.
                    p.Description.State = DeviceState.CoreFail;
                }
                else
                {
                    // Any code not handled above lands here, for example NotOpened,
                    // DetectRestricted, EnumerateNoDevices, CloseFail or the firmware-update
                    // codes. All of them turn into UnknownFail.
                    p.Description.State = DeviceState.UnknownFail;
                }
            }

            // The return is always false, whatever the code, including OK; callers that need
            // success return true themselves.
            return false;
        }
        /// <summary>
        /// Завершение работы низкоуровневых библиотек, общее для всех устройств
        /// </summary>
        public static void Shutdown()
        {
            // Static and not tied to one device, so calling it affects every device that uses the
            // low-level libraries. The libraries are shut down before any process cleanup runs.
            LowLevel_LibraryWrapper.Shutdown();
            // завершающие действия, при необходимости
            if (CoreStock.KillAllRequired)
            {
                // The cleanup runs only when CoreStock reports that it is required.
                CoreStock.KillAll();
            }
        }

        /// <summary>
        /// Доступ к значению текущего состояния устройства
        /// </summary>
        public bool IsOpened
        {
            // Set by OpenExplicit after the protocol opens, and cleared by Close before the
            // protocol itself is closed.
            get { return opened; }
        }
        /// <summary>
        /// Доступ к значению текущего состояния устройства
        /// </summary>
        public bool IsPowered
        {
            // Set by PowerOn and cleared by PowerOff. For protocols without IPowerable it is only
            // a bookkeeping flag.
            get { return powered; }
        }
        /// <summary>
        /// Доступ к значению текущего состояния запуска устройства
        /// </summary>
        public bool IsStarted
        {
            // Used by PowerOff and Identify to block or stop work while acquisition runs; this
            // class only reads it.
            get { return started; }
        }

        /// <summary>
        /// Доступ к значению текущего состояния устройства
        /// </summary>
        // ReSharper disable once ConvertToAutoProperty
        public bool Connected
        {
            // OpenExplicit sets this to true. Close does not reset it, so after Close it keeps its
            // last value unless something assigns it through the setter.
            get { return connected; }
            set { connected = value; }
        }

        /// <summary>
        /// Доступ к выбранному описанию устройства
        /// </summary>
        public DeviceDescription ActiveDeviceDescription
        {
            get
            {
                // With no protocol bound, for example before the first Enumerate or Open, there is
                // no active description and callers receive null.
                if (Protocol != null)
                {
                    // The description is owned by the protocol object. After Enumerate it is the
                    // probe description built there, not a device from the list; after Open it is
                    // the caller's description passed to BindProtocol.
                    return (Protocol as Protocol_Base).Description;
                }
                return null;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public DeviceBase()
        {
        }
        /// <summary>
        /// Переключаемый подключаемый модуль
        /// </summary>
        public IConnectable Protocol
        {
            // Only the binding methods of this class replace it. Each Enumerate and each
            // OpenExplicit call rebinds it, and a failed bind stores null.
            get; private set;
        }

        /// <summary>
        /// Проверка доступности необходимых библиотек
        /// </summary>
        /// <param name="Description">Дескриптор устройства</param>
        /// <returns>Успешность проверки</returns>
        public bool CheckProtocolLibrary(DeviceDescription Description)
        {
            // The library checks run in a fixed order and the first missing library stops the
            // check. For example, a protocol that needs both FTDI and BLE while neither is present
            // reports only HAL_Library_FTDIFail. The error is assigned directly rather than
            // through SetError, so the description's DeviceState is left unchanged here.
            if (Description.ProtocolClass.RequiresFTDILibrary())
            {
                if (!FTDIChecker.LibraryAvailable)
                {
                    HALError.Assign(Description, HALErrorCode.HAL_Library_FTDIFail);
                    return false;
                }
            }
            if (Description.ProtocolClass.RequiresSmartLowLevelLibrary())
            {
                if (!LowLevel_LibrarySupport.SmartLowLevelLibraryAvailable)
                {
                    HALError.Assign(Description, HALErrorCode.HAL_Library_SmartFail);
                    return false;
                }
            }
            if (Description.ProtocolClass.RequiresNVXLibrary())
            {
                if (!NVX.NVXLibraryAvailable)
                {
                    HALError.Assign(Description, HALErrorCode.HAL_Library_NVXFail);
                    return false;
                }
            }
            if (Description.ProtocolClass.RequiresBTHLELibrary())
            {
                if (!BLECommon.LibraryAvailable())
                {
                    HALError.Assign(Description, HALErrorCode.HAL_Library_BLEFail);
                    return false;
                }
            }
            // Protocol classes that need none of the four libraries always pass.
            return true;
        }

        /// <summary>
        /// Выбрать соответствующий модуль связи
        /// </summary>
        internal IConnectable BindProtocol(DeviceDescription Description)
        {
            // A null result can mean a missing library, with HALError already set, or an
            // unsupported combination. Callers tell the two apart by checking whether
            // HALError.Code is still OK.
            if (!CheckProtocolLibrary(Description))
                return null;
            // BindProtocolCore only builds the protocol object; opening the device is left to the
            // caller.
            return BindProtocolCore(Description);
        }

        /// <summary>
        /// Выбрать соответствующий модуль связи
        /// </summary>
        private IConnectable BindProtocolCore(DeviceDescription Description)
        {
            // m stays null for any protocol class that has no case here, and for the branches that
            // assign null on purpose. Both lead to the message box below.
            IConnectable m = null;
            switch (Description.ProtocolClass)
            {
                case ProtocolClassID.PROTOCOL_VOID:
                    {
                        m = new Protocol_Void(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_RALVIDOR_FTDI:
                    {
                        // FTDI descriptions are split by hardware class before protocol mode.
                        // Pulse and audio hardware get their own protocols, whatever mode is set.
                        if (Description.HardwareClass == HardwareClassID.DEVICE_ANY_PULSE)
                        {
                            m = new Protocol.Protocol_Ralvidor_FTDI_Pulse(Description);
                        }
                        else
                        if (Description.HardwareClass == HardwareClassID.DEVICE_RALVIDOR_AUDIO_FTDI)
                        {
                            m = new Ralvidor.Hardware.Protocol.Protocol_Ralvidor_FTDI_AUDIO(Description);
                        }
                        else
                        {
                            // For the remaining FTDI hardware the mode decides. The flow EEG mode
                            // is tested before the smart-mode test, so it wins if a mode satisfies
                            // both.
                            if (Description.ProtocolMode == ProtocolMode.OPERATE_FLOW_EEG)
                            {
                                m = new Protocol.Protocol_Ralvidor_FTDI_Flow_EEG(Description);
                            }
                            else
                            if (Description.ProtocolMode.IsSmart())
                            {
                                // FTDI hardware in a smart mode uses the smart EEG protocol, the
                                // same class the smart USB family uses for OPERATE_SMART.
                                m = new Protocol.Protocol_Ralvidor_Smart_EEG(Description);
                            }
                            else
                            {
                                // Any other mode falls back to the plain FTDI EEG protocol.
                                m = new Protocol.Protocol_Ralvidor_FTDI_EEG(Description);
                            }
                        }
                    }
                    break;

                case ProtocolClassID.PROTOCOL_BRAINMASTER_FTDI:
                    {
                        m = new Hardware.Protocol.Protocol_BrainMaster_FTDI_EEG(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_MKS_EEG:
                    {
                        m = new Ralvidor.Hardware.Protocol.Protocol_MKS_EEG(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_MKS_FLASH:
                    {
                        m = new Protocol.Protocol_MKS_FLASH(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_MKS_EMG_BLE:
                    {
                        m = new Ralvidor.Hardware.Protocol.Protocol_MKS_EMG_BLE(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_SMART_USB:
                case ProtocolClassID.PROTOCOL_SMART_WINUSB:
                case ProtocolClassID.PROTOCOL_SMART_REMOTE:
                case ProtocolClassID.PROTOCOL_SMART_REMOTE_USB:
                case ProtocolClassID.PROTOCOL_SMART_REMOTE_BLE:
                    {
                        // The five smart transports share one mapping: the vendor check selects a
                        // mode-specific protocol, and any other vendor always gets the generic
                        // smart base.
                        if (Description.Resource.Vendor.IsRalvidor())
                        {
                            switch (Description.ProtocolMode)
                            {
                                case ProtocolMode.OPERATE_SMART:
                                    m = new Protocol.Protocol_Ralvidor_Smart_EEG(Description);
                                    break;

                                case ProtocolMode.OPERATE_SMART_BCI:
                                    m = new Protocol.Protocol_Smart_BCI_EEG(Description);
                                    break;

                                case ProtocolMode.OPERATE_SMART_BFB:
                                    m = new Protocol.Protocol_Smart_BFB(Description);
                                    break;

                                default:
                                    // Modes with no dedicated class still get a working generic
                                    // smart protocol rather than null.
                                    m = new Protocol.Protocol_Smart_Base(Description);
                                    break;
                            }
                        }
                        else
                        {
                            // For other vendors the mode is ignored.
                            m = new Protocol.Protocol_Smart_Base(Description);
                        }

                    }
                    break;

                case ProtocolClassID.PROTOCOL_SMART_BLE2:
                    {
                        if (Description.Resource.Vendor.IsRalvidor())
                        {
                            // Over the second BLE transport only the BFB mode has a dedicated
                            // class; OPERATE_SMART and BCI both use the generic base here, unlike
                            // the USB family above.
                            if (Description.ProtocolMode == ProtocolMode.OPERATE_SMART_BFB)
                            {
                                m = new Protocol.Protocol_Smart_BFB(Description);
                            }
                            else
                            {
                                m = new Protocol.Protocol_Smart_Base(Description);
                            }
                        }
                        else
                        {
                            m = new Protocol.Protocol_Smart_Base(Description);
                        }
                    }
                    break;

                case ProtocolClassID.PROTOCOL_SMART_BLE:
                    {
                        // On the first BLE transport both OPERATE_SMART and the default case
                        // produce the same base class, so only BFB behaves differently.
                        if (Description.Resource.Vendor.IsRalvidor())
                        {
                            switch (Description.ProtocolMode)
                            {
                                case ProtocolMode.OPERATE_SMART:
                                    m = new Protocol.Protocol_Smart_Base(Description);
                                    break;

                                case ProtocolMode.OPERATE_SMART_BFB:
                                    m = new Protocol.Protocol_Smart_BFB(Description);
                                    break;

                                default:
                                    m = new Protocol.Protocol_Smart_Base(Description);
                                    break;
                            }
                        }
                        else
                        {
                            // Other vendors on the smart BLE transport are sorted by VendorID.
                            // This vendor gets its own EEG protocol.
                            if (Description.Resource.Vendor == VendorID.FARM)
                            {
                                m = new Protocol.Protocol_Farmed_EEG(Description);
                            }
                            else
                                    if (Description.Resource.Vendor == VendorID.QIANG)
                            {
                                // This vendor is recognised but deliberately left without a
                                // protocol, so binding ends in the unsupported-combination
                                // message.
                                m = null;
                            }
                            else
                            {
                                // Any other vendor falls back to the generic smart protocol.
                                m = new Protocol.Protocol_Smart_Base(Description);
                            }
                        }
                    }
                    break;

                case ProtocolClassID.PROTOCOL_FARMED_BLE:
                    {
                        // On this BLE protocol class only the two listed vendors are handled.
                        // Every other vendor also leaves m null and reaches the message box.
                        if (Description.Resource.Vendor == VendorID.FARM)
                        {
                            m = new Protocol.Protocol_Farmed_EEG(Description);
                        }
                        else
                            if (Description.Resource.Vendor == VendorID.QIANG)
                        {
                            m = null;
                        }
                    }
                    break;

                case ProtocolClassID.PROTOCOL_NONIN_BLE:
                    {
                        m = new Protocol.Protocol_Nonin_Pulse(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_CALLIBRI:
                    {
                        m = new Protocol.Protocol_Callibri(Description);
                    }
                    break;


                case ProtocolClassID.PROTOCOL_RALVIDOR_USBN:
                    {
                        m = new Protocol_Ralvidor_USBN(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_RALVIDOR_COM:
                case ProtocolClassID.PROTOCOL_RALVIDOR_COM_BT:
                    {
                        m = new Protocol_Ralvidor_COM(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_NONIN_BLE2:
                    {
                        m = new Protocol.Protocol_Nonin_Pulse_BLE2(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_ACOUSTIC:
                    {
                        m = new Protocol_WindowsAudio(Description);
                    }
                    break;

                case ProtocolClassID.PROTOCOL_SIMULATOR:
                    {
                        // The simulator mimics the hardware class it is asked for. Classes not
                        // listed below are simulated as EEG.
                        switch (Description.HardwareClass)
                        {
                            case HardwareClassID.DEVICE_ANY_POLY:
                                m = new Hardware.Protocol.Protocol_SIM_Poly(Description);
                                break;

                            case HardwareClassID.DEVICE_ANY_PULSE:
                                m = new Hardware.Protocol.Protocol_SIM_Pulse(Description);
                                break;

                            case HardwareClassID.DEVICE_RALVIDOR_AUDIO_FTDI:
                            case HardwareClassID.DEVICE_RALVIDOR_SMART_AUX:
                                // Both the audio FTDI class and the smart auxiliary class share
                                // the auxiliary simulator.
                                m = new Hardware.Protocol.Protocol_SIM_Aux(Description);
                                break;

                            // the stimulators it lists: flash, phono and MCS
                            case HardwareClassID.SIMULATION:
                            case HardwareClassID.PHONO:
                            case HardwareClassID.MCS:
                                m = new Hardware.Protocol.Protocol_SIM_STIM(Description);
                                break;

                            case HardwareClassID.DEVICE_NONIN_BLE:
                                // This hardware class under the simulator binds the empty Void
                                // protocol rather than a simulation.
                                m = new Protocol_Void(Description);
                                break;

                            default:
                                // Every other hardware class under the simulator falls back to the
                                // EEG simulator.
                                m = new Protocol_SIM_EEG(Description);
                                break;
                        }
                    }
                    break;

                case ProtocolClassID.PROTOCOL_SIMULATOR_ZERO:
                    {
                        // This class is accepted only for pulse hardware. Other classes return
                        // null straight away, skipping the message box, so the caller sees only a
                        // null protocol.
                        if (Description.HardwareClass != HardwareClassID.DEVICE_ANY_PULSE)
                            return null;
                        m = new Protocol.Protocol_ZERO_Pulse(Description);
                    }
                    break;

                // устаревший случай
                case ProtocolClassID.PROTOCOL_MULTISTREAM:
                    {
                        // Kept as a case so the protocol class is recognised, but no object is
                        // created and the message box reports it.
                        m = null;
                    }
                    break;

                // отладочный случай
                case ProtocolClassID.PROTOCOL_RDP_PACKETS:
                    {
                        // Treated the same as the case above: m stays null and binding fails.
                        m = null;
                    }
                    break;

            }
            if (m == null)
            {
                // MessageBox.Show is modal, so the calling thread waits until the user closes the
                // dialog. Scripted or background enumeration of an unsupported combination stops
                // at this point.
                MessageBox.Show("Hardware combination not supported:\n" +
                    "Vendor: " + Description.Resource.Vendor + "\n" +
                    "HardwareClass: " + Description.HardwareClass + "\n" +
                    "Protocol: " + Description.ProtocolClass + "\n" +
                    "Mode: " + Description.ProtocolMode);
            }
            // The result is returned as-is. Checking libraries and recording errors is left to
            // BindProtocol and its callers.
            return m;
        }

        /// <summary>
        /// Обновление времени для устройства
        /// </summary>
        /// <param name="Mode">Операция, по которой обновляется время</param>
        public void UpdateTime(UpdateTimeMode Mode)
        {
            // Times are copied only when the bound protocol derives from Protocol_Base and has a
            // time provider. Otherwise the call does nothing.
            Protocol_Base p = Protocol as Protocol_Base;
            if (p != null)
                if (p.TimeProvider != null)
                    switch (Mode)
                    {
                        // Only Scan is handled. The current and start player times are copied into
                        // the active description's resource. A Grab request matches no case and
                        // changes nothing.
                        case UpdateTimeMode.Scan:
                            ActiveDeviceDescription.Resource.deviceCurrentTime = p.TimeProvider.GetTime(ProvidedTimeMode.CurrentPlayer);
                            ActiveDeviceDescription.Resource.deviceStartTime = p.TimeProvider.GetTime(ProvidedTimeMode.StartPlayer);
                            break;
                    }
        }

        /// <summary>
        /// Перечисление существующих устройств без деактивации устройства
        /// </summary>
        /// <param name="Vendor">VID шины или устройства</param>
        /// <param name="HardwareClass">Описатель класса устройства</param>
        /// <param name="ProtocolClass">Описатель протокола устройства</param>
        /// <param name="Descriptions">Список найденных устройств</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool Enumerate(VendorID Vendor, HardwareClassID HardwareClass, ProtocolClassID ProtocolClass,
            ref List<DeviceDescription> Descriptions)
        {
            // Enumerating would rebind Protocol and replace the open device's protocol, so it is
            // refused while a device is open.
            if (opened)
            {
                return SetError(HALErrorCode.DetectRestricted, ActiveDeviceDescription);
            }
            // The error is reset to OK before binding. That lets the check in the else branch
            // below tell a library failure, which leaves a non-OK code, from an unsupported
            // combination, which leaves OK.
            HALError.Assign(null, HALErrorCode.OK);

            // A probe description is built from the requested vendor, hardware class and protocol
            // class. It is used only to choose and bind a protocol that can list devices.
            DeviceDescription d = new DeviceDescription(HardwareClass, ProtocolClass);
            d.Resource.Vendor = Vendor;
            // определение объекта FTDI в зависимости от задания
            Protocol = BindProtocol(d);
            if (Protocol != null)
            {
                Protocol_Base pb = Protocol as Protocol_Base;
                if (pb != null)
                {
                    // The protocol gets the same error container, so core error codes it records,
                    // such as EnumerateNoDevices, are visible through this object's HALError and
                    // read back a few lines below.
                    pb.HALError = HALError;
                }

                // перечисление устройств
                if (Protocol != null)
                {
                    List<DeviceDescription> c = new List<DeviceDescription>();
                    // The protocol fills a fresh list. The listing result r is kept so the found
                    // descriptions can still be handed back when listing fails.
                    bool r = Protocol.List(ref c);

                    if (c != null)
                        foreach (var item in c)
                        {
                        // Every listed description is marked Detected, which tells it apart from a
                        // description that has been opened (Attached) or identified (Ok).
                        item.State = DeviceState.Detected;
                    }

                    // The caller's list is replaced whether listing succeeded or not, so it can be
                    // partial or empty on failure.
                    Descriptions = c;
                    if (!r)
                    {
                        // "No devices" is kept apart from a general listing failure so the caller
                        // can tell an empty bus from a broken one.
                        if (pb.HALError.CoreCode == HALCoreErrorCode.EnumerateNoDevices)
                        {
                            return SetError(HALErrorCode.EnumerateNoDevices, ActiveDeviceDescription);
                        }
                        return SetError(HALErrorCode.EnumerateFail, ActiveDeviceDescription);
                    }
                }
                else
                {
                    return SetError(HALErrorCode.ProtocolFail, ActiveDeviceDescription);
                }
            }
            else
            {
                // If binding failed without setting an error, the combination was unsupported and
                // ProtocolFail is recorded. Otherwise the library error set by
                // CheckProtocolLibrary is kept.
                if (HALError.Code == HALErrorCode.OK)
                    return SetError(HALErrorCode.ProtocolFail, ActiveDeviceDescription);
                return false;
            }

            // Success means binding and listing worked; the list may still be empty only if the
            // protocol returned true with no items.
            return true;
        }

        /// <summary>
        /// Открытие устройства по идентификатору производителя
        /// </summary>
        /// <param name="Description">Дескриптор устройства</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool Open(DeviceDescription Description)
        {
            // A second Open is refused both when this object is already open and when the
            // description is marked Attached by an earlier AlreadyOpened error.
            if (opened || Description.State == DeviceState.Attached)
            {
                return SetError(HALErrorCode.AlreadyOpened, Description);
            }
            // определение параметров связи для заданного прибора в пределах класса
            // производится перечисление всех подходящих устройств
            if (Description.ProtocolClass == ProtocolClassID.PROTOCOL_SMART_USB)
                return OpenExplicit(Description);

            // The smart USB class has already gone straight to OpenExplicit above. For other
            // classes an empty driver serial number means "first matching device": the class is
            // enumerated and the first compatible serial number is copied into the caller's
            // description.
            if (Description.DriverSerialNumber == "")
            {

                List<DeviceDescription> Descriptions = new List<DeviceDescription>();
                // The result of Enumerate is not checked. A failed listing leaves the list empty,
                // and the search below then reports DescriptionFail. Enumerate also rebinds
                // Protocol to its probe description, which OpenExplicit replaces next.
                Enumerate(Description.Resource.Vendor, Description.HardwareClass, Description.ProtocolClass, ref Descriptions);

                // поиск первого подходящего класса

                bool found = false;
                if (Descriptions != null)
                    if (Descriptions.Count > 0)
                        for (int i = 0; i < Descriptions.Count; i++)
                        {
                            // A match needs the same hardware class, protocol class and protocol
                            // mode; the vendor is not compared. For example, a request for an EEG
                            // class in flow mode skips a listed device of the same class that
                            // reports smart mode.
                            if (Descriptions[i].HardwareClass == Description.HardwareClass &&
                                Descriptions[i].ProtocolClass == Description.ProtocolClass &&
                                Descriptions[i].ProtocolMode == Description.ProtocolMode)
                            {
                                // The serial number is written into the caller's own description,
                                // so it stays filled in after Open returns, even if the open then
                                // fails.
                                Description.DriverSerialNumber = Descriptions[i].DriverSerialNumber;
                                found = true;
                                break;
                            }
                        }
                if (!found)
                {
                    // No compatible device was listed, so the open fails before any protocol open
                    // is tried.
                    return SetError(HALErrorCode.DescriptionFail, Description);
                }
            }

            // Either the caller supplied a serial number or one was found above; from here on both
            // paths open the same way.
            return OpenExplicit(Description);
        }

        /// <summary>
        /// Открытие устройства по идентификатору производителя
        /// </summary>
        /// <param name="Description">Дескриптор устройства</param>
        /// <returns>Признак возможности выполнить команду</returns>
        private bool OpenExplicit(DeviceDescription Description)
        {
            // определение объекта FTDI в зависимости от задания
            Protocol = BindProtocol(Description);
            // BindProtocol runs its library checks again here, so a description with a serial
            // number that skipped Enumerate is still checked.
            if (Protocol != null)
            {
                (Protocol as Protocol_Base).HALError = HALError;
                // открытие FTDI по серийному номеру
                if (!Protocol.Open())
                {
                    // An adapter fault reported by the protocol through the shared error container
                    // is kept apart from other open failures.
                    if ((Protocol as Protocol_Base).HALError.CoreCode == HALCoreErrorCode.AdapterFail)
                    {
                        return SetError(HALErrorCode.AdapterFail, Description);
                    }
                    return SetError(HALErrorCode.OpenFail, Description);
                }
            }
            else
            {
                // As in Enumerate, a null protocol with an OK error means an unsupported
                // combination; otherwise the library error is kept.
                if (HALError.Code == HALErrorCode.OK)
                    return SetError(HALErrorCode.ProtocolFail, Description);
                return false;
            }

            // Devices opened without a calibration get an empty cleared profile, so later code can
            // use Calibration without checking for null.
            if (Description.Calibration == null)
            {
                Description.Calibration = new CalibrationProfile();
                Description.Calibration.Clear();
            }

            // Both flags are set only after the protocol opens successfully, so every failure path
            // above leaves the object closed.
            opened = true;
            connected = true;
            return true;
        }
        /// <summary>
        /// Закрытие устройства
        /// </summary>
        /// <param name="ShutDownEnabled">Завершать независимые библиотеки работы с низким уровнем при закрытии устройства</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool Close(bool ShutDownEnabled = true)
        {
            // Power is switched off first; PowerOff also stops acquisition on input devices, so
            // Close leaves nothing running.
            if (powered)
            {
                PowerOff();
            }
            if (!opened)
            {
                // Closing a device that was never opened is reported as NotOpened, which SetError
                // maps to UnknownFail when a protocol is bound.
                return SetError(HALErrorCode.NotOpened, ActiveDeviceDescription);
            }
            // The flag is cleared before the protocol close, so even when closing fails the object
            // counts as closed and Open can be called again.
            opened = false;
            // ShutDownEnabled is passed through to the protocol, which decides whether its
            // low-level library is shut down as well.
            if (!Protocol.Close(ShutDownEnabled))
            {
                return SetError(HALErrorCode.CloseFail, ActiveDeviceDescription);
            }
            return true;
        }
        /// <summary>
        /// Включение питания устройства
        /// </summary>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool PowerOn()
        {
            // Power can be switched on only after a successful Open.
            if (!opened)
            {
                return SetError(HALErrorCode.NotOpened, ActiveDeviceDescription);
            }
            // Protocols without IPowerable have no power control; for them only the powered flag
            // is set, below.
            if (Protocol is IPowerable)
            {
                if (powered)
                {
                    return SetError(HALErrorCode.AlreadyPowered, ActiveDeviceDescription);
                }
                if (!(Protocol as IPowerable).PowerOn())
                {
                    // The failure kind comes from the descriptor extracted from the driver serial
                    // number, divided by ten with integer division. A descriptor of 405 gives 40,
                    // which is reported as a wired power failure; 163 gives 16, the USB case;
                    // anything else, such as 52, counts as a battery failure.
                    int code = DeviceDescription.ExtractDescriptor(ActiveDeviceDescription.DriverSerialNumber) / 10;
                    if (code == 40)
                    {
                        return SetError(HALErrorCode.PowerWiredFail, ActiveDeviceDescription);
                    }
                    else
                        if (code == 16)
                    {
                        // The USB power failure is recorded but not returned. Execution falls
                        // through, powered becomes true and the call reports success.
                        SetError(HALErrorCode.PowerUSBFail, ActiveDeviceDescription);
                        // ошибка не передается прикладной программе
                    }
                    else
                    {
                        return SetError(HALErrorCode.PowerBatteryFail, ActiveDeviceDescription);
                    }
                }
            }
            // Reached on success, for protocols without power control, and after the USB power
            // failure above.
            powered = true;
            return true;
        }

        /// <summary>
        /// Отключение питания устройства
        /// Если устройство запущено, выполняется также приостановка сбора данных
        /// </summary>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool PowerOff()
        {
            // Acquisition is stopped before any other check, even if the call then fails as
            // NotOpened or NotPowered.
            if (started && (this is Ralvidor.Hardware.DeviceInput))
            {
                (this as DeviceInput).Stop();
            }
            if (!opened)
            {
                return SetError(HALErrorCode.NotOpened, ActiveDeviceDescription);
            }
            if (Protocol is IPowerable)
            {
                if (!powered)
                {
                    return SetError(HALErrorCode.NotPowered, ActiveDeviceDescription);
                }
                // The flag is cleared before the protocol call, and the protocol's result is not
                // checked, so the object always counts as unpowered after this point.
                powered = false;
                (Protocol as IPowerable).PowerOff();
            }
            else
            {
                // Without IPowerable the flag is simply cleared, even when it was already false,
                // and no error is raised.
                powered = false;
            }
            return true;
        }

        /// <summary>
        /// Получить описание устройства
        /// </summary>
        /// <param name="Detailed">Указывает на необходимость полного обновления</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool Identify(bool Detailed = true)
        {
            // Uses the bound protocol's description; when no protocol is bound it is null and the
            // overload below returns false.
            return Identify(ActiveDeviceDescription, Detailed);
        }

        /// <summary>
        /// Получить описание устройства
        /// </summary>
        /// <param name="Detailed">Указывает на необходимость полного обновления</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool Identify(DeviceDescription Description, bool Detailed)
        {
            // A null description fails without recording any error.
            if (Description == null)
                return false;
            if (!opened)
            {
                return SetError(HALErrorCode.NotOpened, Description);
            }
            // Protocols with power control must be powered before identification.
            if (Protocol is IPowerable)
            {
                if (!powered)
                {
                    return SetError(HALErrorCode.NotPowered, Description);
                }
            }
            // Protocols that stream data (IConveyor) cannot be identified while acquisition is
            // running; other protocols can.
            if (Protocol is IConveyor)
                if (started)
                {
                    return SetError(HALErrorCode.IdentifyRestricted, Description);
                }

            // обновление узнаваемых параметров устройства
            if (Protocol is IDiscriminable)
            {
                // The protocol fills in vendor, version and the other identity fields of the
                // description; a failure marks it IdentifyFail.
                if (!(Protocol as IDiscriminable).Identify(Description, Detailed))
                {
                    return SetError(HALErrorCode.IdentifyFail, Description);
                }
                // валидация распознанного устройства
                if (Description.Resource.Version == 0)
                {
                    // A version of 0 after a successful identify means an unrecognised device. The
                    // description is marked Unsupported, yet the call returns true, and the Ok
                    // state below is skipped so the Unsupported mark remains.
                    SetError(HALErrorCode.Unsupported, Description);
                    return true;
                }
            }
            else
            {
                // Protocols that cannot identify devices get cleared identity fields, and the
                // description is then still marked Ok.
                Description.Resource.Vendor = VendorID.NO_VENDOR;
                Description.Resource.Version = 0;
                Description.Resource.SerialNumber = "";
            }

            // Reached after a valid identify or for protocols that cannot identify; either way the
            // description is marked Ok.
            Description.State = DeviceState.Ok;
            return true;
        }

        /// <summary>
        /// Чтение памяти устройства в виде массива байтов
        /// </summary>
        /// <param name="buffer">Массив  байтов для чтения из устройства</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool ReadMemory(ref byte[] buffer)
        {
            // Memory access is allowed only for master hardware classes; other classes return
            // false without recording any error.
            if (!ActiveDeviceDescription.HardwareClass.IsMaster())
            {
                return false;
            }

            if (!(Protocol is ITransmitter))
            {
                // A protocol without ITransmitter also fails silently, with no error recorded.
                return false;
            }
            // The protocol sizes and fills the buffer through the ref argument; both numeric
            // arguments are passed as zero.
            if ((Protocol as ITransmitter).Receive(ref buffer, 0, 0))
            {
                return true;
            }
            // SetError does not change the device state for MemoryReadFail, so a read failure
            // leaves the description's state as it was.
            return SetError(HALErrorCode.MemoryReadFail, ActiveDeviceDescription);
        }

        /// <summary>
        /// Запись памяти устройства из массива байтов
        /// </summary>
        /// <param name="buffer">Массив  байтов для записи в каждый канал устройства</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool WriteMemory(byte[] buffer)
        {
            if (!ActiveDeviceDescription.HardwareClass.IsMaster())
            {
                return false;
            }

            // Unlike ReadMemory, a failed or unsupported write returns false without recording any
            // error.
            return (Protocol is ITransmitter) &&
                (Protocol as ITransmitter).Send(buffer, 0, 0);
        }

        #region реализация обновления ПО устройства
        
        /// <summary>
        /// Буфер образа памяти
        /// </summary>
        private byte[] updateBuffer;
        /// <summary>
        /// Объект взаимодействия с устройством
        /// </summary>
        private IFirmwareUpdater flasher;
        /// <summary>
        /// Обработчик хода длительной операции
        /// </summary>
        private DeviceLongOperationCallBack CallBack;

        /// <summary>
        /// Минимальная длина образа памяти прошивки с заголовком
        /// </summary>
        private const int FirmwareLengthMin = 256; //(256*8 = 2048 bit = 0x800)
        /// <summary>
        /// Максимальная длина образа памяти прошивки с заголовком
        /// </summary>
        private const int FirmwareLengthMax = 1048576; //2 ^ 20 = 0x100000
        /// <summary>
        /// Сброс режима обновления ПО устройства
        /// </summary>
        /// <param name="description">Описатель устройства</param>
        /// <returns></returns>
        public bool FirmwareReset(DeviceDescription description)
        {
            // открытие аппарата
            if (Open(description))
            {
                // Every path after a successful Open, including the early returns inside, passes
                // through the finally block, so the device is always closed at the end of a reset.
                try
                {
                    if (ActiveDeviceDescription == null)
                    {
                        SetError(HALErrorCode.DescriptionFail, null);
                        return false;
                    }

                    // запрос реализации IFirmwareUpdater
                    IFirmwareUpdater flasher = Protocol as IFirmwareUpdater;
                    // This local variable hides the flasher field, so a reset does not disturb a
                    // firmware update prepared by FirmwareUpdateBegin.
                    if (flasher == null)
                    {
                        SetError(HALErrorCode.ProtocolFail, ActiveDeviceDescription);
                        return false;
                    }

                    // включение питания -- после открытия
                    if (PowerOn())
                    {
                        // идентификация устройства не обязательно в полном виде
                        if (Identify(false))
                        {
                            // Updaters rely on the internal parameter status filled in by
                            // identification, so a missing status stops the reset.
                            if (ActiveDeviceDescription.ParamStatus != null)
                            {
                                try
                                {

                                    // проверка образа памяти на возможность записи
                                    if (flasher.Check(null))
                                    {
                                        int blockLength = 0;
                                        int updateOffset = 0;

                                        // инициализация устройства для записи образа
                                        if (!flasher.Init(null, ref blockLength, ref updateOffset))
                                        {
                                            // Init failures are translated from the core code left
                                            // by the updater into a firmware-update HAL code.
                                            ConvertError(HALError.CoreCode);
                                            return false;
                                        }

                                        flasher.DeInit();
                                    }
                                    else
                                    {
                                        ConvertError(HALError.CoreCode);
                                        return false;
                                    }
                                }
                                catch (Exception)
                                {
                                    // An exception from the updater becomes FWUpdate_Exception,
                                    // and the finally block still closes the device.
                                    SetError(HALErrorCode.FWUpdate_Exception, ActiveDeviceDescription);
                                    return false;
                                }
                            }
                            else
                            {
                                SetError(HALErrorCode.FWUpdate_Init_ParamStatusError, ActiveDeviceDescription);
                                return false;
                            }
                        }
                        else
                        {
                            // Identification failures are reported with their own init-stage code.
                            SetError(HALErrorCode.FWUpdate_Init_IdentifyError, ActiveDeviceDescription);
                            return false;
                        }

                        // выключение питания
                        PowerOff();
                    }
                    else
                    {
                        // A failed PowerOn inside the reset is reported as the power-on init
                        // error.
                        SetError(HALErrorCode.FWUpdate_Init_PowerOnError, ActiveDeviceDescription);
                        return false;
                    }
                }
                finally
                {
                    // закрытие аппарата
                    Close(true);
                }
            }
            else
            {
                // Open failed, so nothing has to be closed. The error is recorded against whatever
                // description is currently bound, which may be null or a previous one.
                SetError(HALErrorCode.FWUpdate_Init_OpenError, ActiveDeviceDescription);
                return false;
            }

            // Success means the update mode was entered and left, and the device was powered off
            // and closed.
            return true;
        }

        /// <summary>
        /// Начать обновление ПО устройства
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        public bool FirmwareUpdateBegin(DeviceDescription description, string FileName, DeviceLongOperationCallBack CallBack)
        {
            // проверка существования файла
            if (!File.Exists(FileName))
            {
                // The file is checked before the device is touched, so a missing image leaves the
                // device state as it was.
                SetError(HALErrorCode.FWUpdate_FileAbsent, ActiveDeviceDescription);
                return false;
            }

            // чтение файла образа памяти
            try
            {
                // The buffer is cleared first, so a size or read failure leaves no image from an
                // earlier call.
                updateBuffer = null;
                using (FileStream fs = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    long size = fs.Length;
                    // Images from 256 to 1048576 bytes inclusive are accepted. For example, 200
                    // bytes or 2000000 bytes both fail with FWUpdate_FileLimitsError, while 65536
                    // bytes is read in full.
                    if (size > FirmwareLengthMax)
                    {
                        SetError(HALErrorCode.FWUpdate_FileLimitsError, ActiveDeviceDescription);
                        return false;
                    }
                    else
                        if (size < FirmwareLengthMin)
                    {
                        SetError(HALErrorCode.FWUpdate_FileLimitsError, ActiveDeviceDescription);
                        return false;
                    }
                    else
                    {
                        updateBuffer = new byte[size];
                        fs.Read(updateBuffer, 0, updateBuffer.Length);
                    }
                }
            }
            catch (Exception)
            {
                // Any I/O exception while opening or reading the file is reported as a file read
                // error with no description.
                SetError(HALErrorCode.FWUpdate_FileReadError, null);
                return false;
            }

            // открытие аппарата
            if (Open(description))
            {
                // From here on, every failure closes the device itself, because there is no
                // finally block as in FirmwareReset.
                if (ActiveDeviceDescription == null)
                {
                    SetError(HALErrorCode.DescriptionFail, null);
                    Close(true);
                    return false;
                }

                // запрос реализации IFirmwareUpdater
                flasher = Protocol as IFirmwareUpdater;
                // Stored in the field rather than a local variable, because FirmwareUpdateProcess
                // later uses this same updater on the still-open device.
                if (flasher == null)
                {
                    SetError(HALErrorCode.ProtocolFail, ActiveDeviceDescription);
                    Close(true);
                    return false;
                }

                // включение питания -- после открытия
                if (PowerOn())
                {
                    // идентификация устройства
                    if (Identify(false))
                    {
                        // Without the internal parameter status the image cannot be checked, so
                        // the update is not started.
                        if (ActiveDeviceDescription.ParamStatus != null)
                        {
                            // проверка образа памяти на возможность записи
                            if (flasher.Check(updateBuffer))
                            {
                                // The progress callback is stored only after the image passes the
                                // check, and FirmwareUpdateProcess reads it from this field.
                                this.CallBack = CallBack;
                            }
                            else
                            {
                                ConvertError(HALError.CoreCode);
                                Close(true);
                                return false;
                            }
                        }
                        else
                        {
                            SetError(HALErrorCode.FWUpdate_Init_ParamStatusError, ActiveDeviceDescription);
                            Close(true);
                            return false;
                        }
                    }
                    else
                    {
                        // Reached when identification fails; it records the power-on init code,
                        // the same as the failed PowerOn branch below.
                        SetError(HALErrorCode.FWUpdate_Init_PowerOnError, ActiveDeviceDescription);
                        Close(true);
                        return false;
                    }

                    // выключение питания
                    PowerOff();
                }
                else
                {
                    SetError(HALErrorCode.FWUpdate_Init_PowerOnError, ActiveDeviceDescription);
                    Close(true);
                    return false;
                }
            }
            else
            {
                // Open failed, so nothing is closed here.
                SetError(HALErrorCode.FWUpdate_Init_OpenError, ActiveDeviceDescription);
                return false;
            }

            // On success the device is powered off but left open with updateBuffer, flasher and
            // the callback kept. FirmwareUpdateProcess must come next, and FirmwareUpdateEnd
            // closes the device.
            return true;
        }
        /// <summary>
        /// Процесс обновления ПО устройства
        /// </summary>
        /// <returns></returns>
        public bool FirmwareUpdateProcess()
        {
            // Relies on FirmwareUpdateBegin having stored flasher and updateBuffer. Any exception,
            // including one from a missing updater, becomes FWUpdate_Exception.
            try
            {
                // инициализация устройства для записи образа
                if (CallBack != null)
                    CallBack(DeviceLongOperationStage.Initialize, 0);

                int updateOffset = 0;
                int blockLength = 0;
                // Init switches the device into update mode and returns, through its ref
                // arguments, the block size and the offset of the first block to send.
                if (flasher.Init(updateBuffer, ref blockLength, ref updateOffset))
                {
                    // блоки flash-памяти передаются аппарату по очереди,
                    // пока не будет передан последний полный блок
                    int blockCount = (updateBuffer.Length - updateOffset) / blockLength;
                    // blockCount counts only whole blocks after the offset. With a 4096-byte
                    // image, offset 256 and 512-byte blocks: (4096 - 256) / 512 = 7, and the
                    // callback is told 7.
                    if (CallBack != null)
                        CallBack(DeviceLongOperationStage.BlockCountDetect, blockCount);
                    int blockIndex = 0;

                    while (true)
                    {
                        // The loop stops before a block would run past the end of the image. In
                        // the example above, blocks start at 256, 768, ..., 3328; the next start,
                        // 3840, plus 512 exceeds 4096, so the last 256 bytes are not sent.
                        if (updateOffset + blockLength > updateBuffer.Length)
                            break;
                        // уведомление о записи очередного блока
                        if (CallBack != null)
                            CallBack(DeviceLongOperationStage.WrittingBlock, blockIndex);

                        // A failed block stops the transfer at once without calling DeInit, and
                        // the core code left by the updater is translated into a HAL code.
                        if (!flasher.Send(updateBuffer, blockLength, updateOffset))
                        {
                            ConvertError(HALError.CoreCode);
                            return false;
                        }
                        // The offset moves by one block per successful send, so blocks go out in
                        // order with no gaps.
                        updateOffset += blockLength;
                        blockIndex++;
                    }

                    // деинициализация 
                    if (flasher.DeInit())
                    {
                    }
                    else
                    {
                        // Leaving update mode can itself fail, and that counts as a failed update
                        // even after every block was sent.
                        ConvertError(HALError.CoreCode);
                        return false;
                    }
                }
                else
                {
                    ConvertError(HALError.CoreCode);
                    return false;
                }

                // Completion is reported only when Init, every block and DeInit have all
                // succeeded.
                if (CallBack != null)
                    CallBack(DeviceLongOperationStage.WrittingComplete, 0);
            }
            catch (Exception)
            {
                SetError(HALErrorCode.FWUpdate_Exception, ActiveDeviceDescription);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Конец обновления ПО устройства
        /// </summary>
        /// <returns></returns>
        public bool FirmwareUpdateEnd()
        {
            // The updater and callback are released and the device is closed. The image stays in
            // updateBuffer until the next FirmwareUpdateBegin clears it.
            flasher = null;
            CallBack = null;
            Close(true);
            return true;
        }

        /// <summary>
        /// Конвертер кодов ядра HAL в коды ошибок HAL
        /// </summary>
        /// <param name="code">Код ошибки ядра HAL</param>
        private void ConvertError(HALCoreErrorCode code)
        {
            // The switch reads the shared container's core code; the updater leaves that code
            // there when Check, Init, Send or DeInit fails.
            switch (HALError.CoreCode)
            {
                case HALCoreErrorCode.FW_SignatureFail:
                case HALCoreErrorCode.FW_FileLengthFail:
                    // Signature and length problems both mean the image file itself was rejected.
                    SetError(HALErrorCode.FWUpdate_FileError, ActiveDeviceDescription);
                    break;

                case HALCoreErrorCode.FW_UpdateModeFail:
                    SetError(HALErrorCode.FWUpdate_UpdateModeError, ActiveDeviceDescription);
                    break;

                case HALCoreErrorCode.FW_TimeOut_:
                case HALCoreErrorCode.FW_Ignored:
                case HALCoreErrorCode.FW_TimeOutResult:
                case HALCoreErrorCode.FW_CommandFail:
                case HALCoreErrorCode.FW_StatusFail:
                    // Timeouts, ignored commands, command failures and status failures are all
                    // reported as a failure to prepare the memory for writing.
                    SetError(HALErrorCode.FWUpdate_MemoryWriteInitError, ActiveDeviceDescription);
                    break;

                case HALCoreErrorCode.FW_WriteFail:
                    SetError(HALErrorCode.FWUpdate_MemoryWriteError, ActiveDeviceDescription);
                    break;

                default:
                    // Any other core code, including OK, becomes FWUpdate_UnknownError, so a
                    // failing call always leaves a firmware-update code.
                    SetError(HALErrorCode.FWUpdate_UnknownError, ActiveDeviceDescription);
                    break;
            }
        }

        #endregion

        #region синхронизация

        /// <summary>
        /// Предельное время ожидания стабильного состояния внутренней памяти, мс
        /// </summary>
        private const int WaitValidStoragetStatusTimeOut = 1000;

        /// <summary>
        /// Операция ожидания внутренних параметров устройства для длительных инициализаций
        /// </summary>
        /// <param name="UpdateEnabled">Флаг запроса обновления параметров у устройства при каждой проверке</param>
        /// <param name="RequiredStates">Требуемые состояния, для которых срабатывает ожидание</param>
        /// <returns>Текущие параметры устройства</returns>
        public InternalParametersStatus WaitForStableInternalStatus(bool UpdateEnabled, InternalStorageState RequiredStates)
        {
            InternalParametersStatus p = null;

            // Protocols without internal status operations skip the wait and get a default status
            // object from the end of the method.
            var prot = Protocol as IInternalStatusOperations;
            if (prot != null)
            {
                if (ActiveDeviceDescription.ParamStatus != null)
                {
                    // With no required state the current status is returned at once, without
                    // polling or refreshing it.
                    if (InternalStorageState.None != RequiredStates)
                    {
                        Stopwatch sw = new Stopwatch();
                        // The stopwatch limits the wait to WaitValidStoragetStatusTimeOut, 1000
                        // ms.
                        sw.Restart();

                        while (true)
                        {
                            // With UpdateEnabled the device is asked to refresh its status on
                            // every pass; without it the loop only re-reads whatever the protocol
                            // updates elsewhere.
                            if (UpdateEnabled)
                                prot.UpdateInternalStatus();
                            // The status is read again on each pass because the protocol may
                            // replace the object in the description.
                            var ps = ActiveDeviceDescription.ParamStatus;
                            // RequiredStates is treated as a flag set: any shared bit ends the
                            // wait. For example, asking for two states stops as soon as either of
                            // them is reported.
                            if ((ps.StorageState & RequiredStates) > 0)
                            {
                                p = ps;
                                break;
                            }
                            else
                                if (sw.ElapsedMilliseconds > WaitValidStoragetStatusTimeOut)
                            {
                                // On timeout the last status is returned even though it does not
                                // match, so callers must check StorageState themselves.
                                p = ps;
                                break;
                            }

                            // A 10 ms poll interval gives roughly a hundred checks before the
                            // one-second timeout, plus the time each refresh takes.
                            Thread.Sleep(10);
                        }
                    }
                    else
                    {
                        p = ActiveDeviceDescription.ParamStatus;
                    }
                }
            }
            // Callers always receive an object; without protocol support or a status they get a
            // new one built with false.
            if (p == null)
                p = new InternalParametersStatus(false);

            return p;
        }
        /// <summary>
        /// Прерывание инициализации записи во внутреннюю память устройства
        /// </summary>
        /// <returns>Признак успешного выполнения</returns>
        public bool AbortRecordInit()
        {
            var prot = Protocol as IInternalStatusOperations;
            // A protocol without internal record support has nothing to abort, so the call counts
            // as successful.
            return (prot == null) || prot.AbortInternalRecord();
        }

        /// <summary>
        /// Операция выключения записи во внутреннюю память устройства
        /// </summary>
        public SwitchRecordResult SwitchInternalRecordStateOff()
        {
            var prot = Protocol as IInternalStatusOperations;
            if (prot != null)
            {
                // Passing 0 as the first argument turns recording off. The header mode, time,
                // data, length and callback are placeholders the protocol receives with this call.
                return prot.SwitchInternalRecord(0, SmartHeaderMode.HEADER_AUTO, DateTime.Now, null, 0, null);
            }
            // Protocols without internal status operations report that storage is not available,
            // rather than failure.
            return SwitchRecordResult.StorageNotAvailable;
        }

        /// <summary>
        /// Операция включения записи во внутреннюю память устройства
        /// </summary>
        /// <param name="Mode">Режим заголовка записи</param>
        /// <param name="HeaderDateTime">Время в заголовке записи</param>
        /// <param name="HeaderUserData">Пользовательские данные заголовка записи</param>
        /// <param name="TimeLengthSeconds">Длина записываемого файла в секундах</param>
        /// <param name="CallBackAction">Обработчик хода операции</param>
        /// <returns></returns>
        public SwitchRecordResult SwitchInternalRecordStateOn(SmartHeaderMode Mode, DateTime HeaderDateTime, byte[] HeaderUserData, int TimeLengthSeconds, DeviceLongOperationCallBack CallBackAction)
        {
            var prot = Protocol as IInternalStatusOperations;
            if (prot != null)
            {
                // Passing 1 turns recording on with the caller's header settings, duration and
                // progress callback.
                return prot.SwitchInternalRecord(1, Mode, HeaderDateTime, HeaderUserData, TimeLengthSeconds, CallBackAction);
            }
            return SwitchRecordResult.StorageNotAvailable;
        }

        #endregion

        /// <summary>
        /// Операция переключения режима измерения импеданса
        /// </summary>
        /// <param name="State">Требуемое состояние режима</param>
        /// <returns></returns>
        public SwitchImpedanceResult SwitchImpedanceState(bool State)
        {
            var prot = Protocol as IImpedanceSwitcher;
            if (prot != null)
            {
                // The protocol decides how to enter or leave impedance mode and reports the
                // outcome itself.
                return prot.SwitchImpedance(State);
            }
            // A protocol without impedance support returns Failed, with no HAL error recorded.
            return SwitchImpedanceResult.Failed;
        }

        /// <summary>
        /// Задание режима стимуляции (встроенный или отдельный стимулятор)
        /// </summary>
        /// <param name="Settings">Параметры стимуляции</param>
        /// <returns>Признак возможности выполнить команду</returns>
        public bool SetStimulation(StimulationSettings Settings)
        {
            if (!opened)
            {
                // Stimulation settings need an open device; that is the only state checked here.
                return SetError(HALErrorCode.NotOpened, ActiveDeviceDescription);
            }
            var prot = Protocol as IStimulationController;
            // A protocol that cannot control stimulation returns false with no error recorded, the
            // same result the protocol gives when it rejects the settings.
            return (prot != null) && prot.SetStimulation(Settings);
        }

        /// <summary>
        /// Операция, по которой обновляется время устройства
        /// </summary>
        public enum UpdateTimeMode : int
        {
            /// <summary>
            /// Сканирование
            /// </summary>
            Scan = 0,
            /// <summary>
            /// Захват
            /// </summary>
            Grab = 1,
        }
    }
}
