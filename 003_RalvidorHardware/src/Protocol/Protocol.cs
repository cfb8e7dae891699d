using System;
using Ralvidor.Hardware.LowLevel;
using Ralvidor.Hardware.Protocol.MKS;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware.Protocol
{
    /// <summary>
    /// Sets when and how long core maintenance runs while a device records.
    /// </summary>
    public enum CoreMaintainMode
    {
        /// <summary>
        /// Не использовать CoreMaintain
        /// </summary>
        None = 0,

        /// <summary>
        /// Использовать CoreMaintain только в single-режиме
        /// (устройство записывает только один сеанс, после остановки записи процесс CoreMaintain завершится)
        /// </summary>
        Single = 1,

        /// <summary>
        /// Использовать CoreMaintain в multi-режиме
        /// (устройство может записывать несколько сеансов пока открыт протокол, после закрытия записи процесс CoreMaintain завершится)
        /// </summary>
        Multi = 2,

        /// <summary>
        /// Устройство будет использовать CoreMaintain только для контроля беглости ядер
        /// </summary>
        CoreStockDetect = 3
    }

    /// <summary>
    /// тип короткой характеристики (для MLWsystem)
    /// </summary>
    public enum ShortCharID : uint
    { 
        /// <summary>
        /// Не определен - для передачи в методы, не различающие тип объекта через аргумент charID
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Values are 16-bit Bluetooth characteristic identifiers, kept in a uint so the zero
        /// Unknown value is available.
        /// </summary>
        GenericAccess1 = 0x2A00,
        GenericAccess2 = 0x2A01,
        GenericAttribute1 = 0x2A05,
        DeviceInformationSystemID = 0x2A23,
        DeviceInformationVersion = 0x2A24,
        DeviceInformationSerialNumber = 0x2A25,
        DeviceInformationFirmwareRevision = 0x2A26,
        DeviceInformationHardwareRevision = 0x2A27,
        DeviceInformationSoftwareRevision = 0x2A28,
        DeviceInformationManufacturer = 0x2A29,
        DeviceInformationSertification = 0x2A2A,

        PLX_Continuous_Oximetry = 0x2A5F,
        PLX_Continuous_Features = 0x2A60,

        /// <summary>
        /// Listed after the PLX entries although 0x2A19 is below them; lookups go by value, not by
        /// order.
        /// </summary>
        Battery1 = 0x2A19,
        HeartRate1 = 0x2A37
    }
}
