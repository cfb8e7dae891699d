using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using Ralvidor.Essentials.MathObjects;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Объект-реализация симуляций различных реальных устройств, на основе файлов и задания параметров усилители(и).
    /// <para>Для создания всех параметров не определённых в интерфейсе, используется механизм на основе перегрузки виртуальных функций</para>
    /// <para>Для более детального управления используйте интерфейс <see cref="Resource_MultiChannel"/> </para>
    /// </summary>
    [Serializable]
    public class Resource_EEG : Resource_MultiChannel
    {
        #region Реализация полей
        /// <summary>
        /// Виртуальная функция - должна в наследниках реализовывать реальный список версий.
        /// <para>Резидентно хранит список устройств данного типа</para>
        /// </summary>
        /// <returns><see cref="Version_Parameters_Base"/> или NULL, где параметры устройства</returns>
        [XmlIgnore]
        private static List<Version_Parameters_Base> _versionlisteeg;

        /// <summary>
        /// Производитель демонстрационного устройства
        /// </summary>
        private const VendorID DummyVendor = VendorID.Ralvidor;

        /// <summary>
        /// Версия демонстрационного устройства
        /// </summary>
        private const int DummyVersion = 94;

        public override List<Version_Parameters_Base> GetVersionList()
        {
            // This returns the shared static list itself, not a copy. It stays null until some
            // instance has run Reset.
            return _versionlisteeg;
        }
        #endregion //Реализация полей

        #region Реализация и перегрузка реконструкторов
        /// <summary>
        /// Переопределённая функция для создания уникального списка типов ресурсов этого устройства
        /// </summary>
        protected override void Reset()
        {
                // The base reset runs first, so the shared list is prepared only after the base
                // state has been cleared.
                base.Reset();
                // The version table is static and filled only once, on the first Reset of any
                // instance. Later instances reuse the same list object, so changes to it are seen
                // by every Resource_EEG.
                if (_versionlisteeg == null)
                {
                    // Each entry is keyed by vendor and version number. The list order is also the
                    // order GetVersionList hands out. Entries whose first argument is 0 are kept
                    // in the table and marked differently from those with 1.
                    _versionlisteeg = new List<Version_Parameters_Base>()
                {
                    new Version_Parameters_EEG(0, VendorID.Reserved, 0,    0, "", "", "Icon_InputDevice_Unknown", 0, 0,0, 0, -1, 0, 0, 0, 0, -1, -1, 0,0,0, 1, 0x10010101, 1, 0),

                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 1,          102, "%RALVIDOR", "-%EEG", "IconEEG_32",       0,2,0, 0, -1, 0, 0, 0, 0, -1, 0, 0,0,0, 1, 0x10010101, 1, 0),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 2,          104, "%RALVIDOR", "-%EEG_OLD", "IconEEG_32",      20,0,0, 0, -1, 0, 0, 0, 0, -1, 0, 0,0,0, 1, 0x10010101, 1, 0),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 28,         107, "%RALVIDOR", "-%EEG-201", "IconEEG_v28__32",  24,3,0, 5, 5, 0, 0, 4, 6, -1, 0, 0x10130015,0x3,0x50001, 1, 0x10010201, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 29,         106, "%RALVIDOR", "-%EEG-201", "IconEEG_v30__32",  22,3,0, 4, 4, 0, 0, 3, 6, -1, 0, 0x10130015,0x3,0x50001, 1, 0x10010101, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 30,         106, "%RALVIDOR", "-%EEG-201", "IconEEG_v30__32",  22,3,0, 4, 4, 0, 0, 3, 6, -1, 0, 0x10130015,0x3,0x50001, 1, 0x10010101, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 38,         404, "%RALVIDOR", "-%EEG-202", "IconEEG_v38__32",  33,2,1, 6, 6, 1, 2, 8, 0,  2, 2, 0x10130014,0x3,0x50002, 2, 0x10020801, 2, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 39,         406, "%RALVIDOR", "-%EEG-202", "IconEEG_v38__32",  33,2,1, 6, 6, 1, 2, 9, 0,  2, 2, 0x10130014,0x3,0x50002, 2, 0x10020801, 2, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 40,         401, "%RALVIDOR", "-%EEG-202", "IconEEG_v40__32",  33,2,1, 7, 7, 1, 3, 8, 0,  1, 1, 0x10130014,0x3,0x50002, 2, 0x10020404, 2, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 41,         403, "%RALVIDOR", "-%EEG-202", "IconEEG_v40__32",  33,2,1, 7, 7, 1, 3, 9, 0,  1, 1, 0x10130014,0x3,0x50002, 2, 0x10020404, 2, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 50,         150, "%RALVIDOR", "-%EEG-201", "IconEEG_v50__32",  27,3,0,8, 10, 1, 1, 7, 7,0, 3,  0x10130017,0x3,0x40050003, 1, 0x10010202, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 51,         151, "%RALVIDOR", "-%EEG-201", "IconEEG_v51__32",  22,3,0, 4, 8, 1, 1, 5, 7, 0, 3, 0x10130017,0x3,0x40050007, 1, 0x10010101, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 52,         152, "%RALVIDOR", "-%EEG-201", "IconEEG_v52__32",  24,3,0, 5, 9, 1, 1, 6, 7, 0, 3, 0x10130017,0x3,0x40050003, 1, 0x10010201, 1, 1),
                    new Version_Parameters_EEG(0, VendorID.Ralvidor, 53,         152, "%RALVIDOR", "-%EEG-201", "IconEEG_v52__32",  24,3,0, 5, 9, 1, 1, 6, 7, 0, 3, 0x10130017,0x3,0x40050003, 1, 0x10010201, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 60,         160, "%RALVIDOR", "-%EEG-201", "IconEEG_v50__32",  27,3,0, 8, 10, 1, 1 ,7 , 7,0, 3,  0x10130017,0x3,0x40050004, 4, 0x10010202, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 61,         161, "%RALVIDOR", "-%EEG-201", "IconEEG_v51__32",  22,3,0, 4, 8, 1, 1, 5, 7, 0, 3, 0x10130017,0x3,0x40050008, 4, 0x10010101, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 62,         162, "%RALVIDOR", "-%EEG-201", "IconEEG_v52__32",  24,3,0, 5, 9, 1, 1, 6, 7, 0, 3, 0x10130017,0x3,0x40050004, 4, 0x10010201, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 65,         165, "%RALVIDOR", "-%EEG-201", "Ralvidor_201M3_21_4",28,3,3, 13, 11, 2, 0, 7, 8, 4, 4, 0x10130017,0x1330,0x40050005, 4, 0x20040202, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 66,         166, "%RALVIDOR", "-%EEG-201", "Ralvidor_201M3_19_1",23,3,3, 14, 12, 2, 0, 5, 8, 4, 4, 0x10130017,0x1330,0x40050009, 4, 0x20040101, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 67,         167, "%RALVIDOR", "-%EEG-201", "Ralvidor_201M3_21_4",25,3,3, 15, 13, 2, 0, 6, 8, 4, 4, 0x10130017,0x1330,0x40050005, 4, 0x20040201, 1, 1),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 70,         470, "%RALVIDOR", "-%EEG-202", "N202_31",          41,7,3,19, 17, 2, 8, 16, 0, 5, 7, 0x10130017,0x1F130,0x40050006, 4, 0x40040804, 2, 2),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 71,        4710, "%RALVIDOR", "-%EEG-202", "N202_24",          36,7,3,23, 18, 2, 9, 18, 0, 8, 8, 0x10130017,0x1F530,0x40050006, 4, 0x40040404, 2, 2),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 72,        4720, "%RALVIDOR", "-%EEG-202", "N202_31",          43,7,3,24, 19, 10,9, 18, 0, 7, 8, 0x10130017,0x1F530,0x40050006, 4, 0x40040804, 2, 2),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 73,        4711, "%RALVIDOR", "-%EEG-202", "N202_24",          36,7,3,23, 18, 2, 9, 18, 0, 8, 8, 0x10130017,0x1F530,0x40050006, 4, 0x40040404, 8, 2),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 74,        4721, "%RALVIDOR", "-%EEG-202", "N202_31",          43,7,3,24, 19, 10,9, 18, 0, 7, 8, 0x10130017,0x1F530,0x40050006, 4, 0x40040804, 8, 2),
                    new Version_Parameters_EEG(0, VendorID.Ralvidor, 75,         475, "%RALVIDOR", "-%EEG-202", "N202_24",          24,7,3,27, 22, 2, 9, 18, 0, 7, 8, 0x10130017,0x1F530,0x40050006, 4, 0x40040101, 2, 2),
                    new Version_Parameters_EEG(0, VendorID.Ralvidor, 76,         476, "%RALVIDOR", "-%EEG-202", "N202_31",          34,7,3,28, 23, 2, 10,18, 0, 8, 8, 0x10130017,0x1F530,0x40050006, 4, 0x40040408, 2, 2),
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 99999,         0, "RALVIDOR", "-TEST",        "IconEEG_32",      52,5,3,16, 14, 2, 5, 13, 0, -1, -1, 0xFFFF1017,0x1334,0x00000000, 255, 0,65535,255),

                    /// <summary>
                    /// A version of resource constructor for both "SmartBCI 24D" and similar "SmartBCI 32D" with "SBZ3_32EXmy" or "SBZ3_32D" backpacks
                    /// <para> BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 92,  6920, "", " SmartBCI x24", "Nsmartbci", 24, 8, 3, 29, 24, 3,11, 19, 0,-1, -1, 0x1000,0x10001C30,0x80000000, 1, 0x1040310,256,2),
                    /// <summary>
                    /// A version of resource constructor for "SmartBCI 24S" device with "SBZ3_32EXmy" or "SBZ3_32D" backpack
                    /// <para> BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 93,  6921, "", " SmartBCI x24", "Nsmartbci", 24, 12, 3, 29, 24, 3,12, 21, 0,-1, -1, 0x881017,0x10001C30,0x80000000, 1, 0x1040310,256,2),
                    /// <summary>
                    /// A version of resource constructor for "SmartBCI 32S" device with "SBZ3_32EXmy" or "SBZ3_32D" backpack
                    /// <para> BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 96,  6922, "", " SmartBCI x32", "Nsmartbci", 32, 12, 3, 31, 26, 4,14, 21, 0,-1, -1, 0x881017,0x10001C30,0x80000000, 1, 0x1040330,512,2),
                    /// <summary>
                    /// A version of resource constructor for "SmartBCI 64S" device with "SBZ3_64EX" backpack
                    /// <para> BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 98,   698, "", " SmartBCI x64", "BFB_32", 64, 11, 3, 37, 29, 16,15, 23, 0,-1, -1, 0x881017,0x10001C30,0x80000000, 1, 0x10483B0,1024,2),
                    /// <summary>
                    /// A version of resource constructor for "SmartBCI 24S" device with "SBZ3_32EXmy" and "SBZmodB" backpacks configuration
                    /// <para> BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 100,   6927, "", " SmartBCI x24", "Nsmartbci", 24, 12, 3, 29, 24, 3,12, 21, 0,-1, -1, 0x881017,0x10001C30,0x80000000, 1, 0x1040310,256,2),
                    /// <summary>
                    /// A version of resource constructor for "SmartBCI 40S" device with "SBZ3_40EXmy" and "SBZmodB" backpack configuration
                    /// <para> BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 256, 6922, "", " SmartBCI x32", "Nsmartbci", 32, 16, 3, 31, 26, 4,14, 21, 0,-1, -1, 0x881017,0x10001C30,0x80000000, 1, 0x1040330,512,2),

                    /// <summary>
                    /// A base virtual resource constructor for version 97 class
                    /// <para> BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 97,        597, "%RALVIDOR", "-BFB", "BFB_32",           2,13,3,34, 27, 9, 13, 21, 0, -1, -1, 0x00000000, 0x00080000,0x80000000, 1, 0x200000000F,2048,   2),
                    /// <summary>
                    /// A version of resource constructor for version 120 class - the first PC console device
                    /// <para> At the moment the BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 120,       520, "%RALVIDOR", "-BFB x6",  "BFB_32",           6, 13,3,41, 31, 13,18, 21, 0,-1, -1, 0x00000000, 0x10001C30,0x80000000, 1, 0x800000000F, 16384,2),
                    /// <summary>
                    /// A version of resource constructor for version 121 class - the second PC console device
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 121,       521, "%RALVIDOR", "-BFB x8",  "BFB_32",           8, 13,3,40, 28, 11,17, 21, 0,-1, -1, 0x00000000, 0x10001C30,0x80000000, 1, 0x1800000000F, 4096, 2),
                    /// <summary>
                    /// A version of resource constructor for version 122 class - the third PC console device. Unsupported
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 122,       522, "%RALVIDOR", "-CFM x16", "BFB_32",          16, 15,3,39, 32, 14,19, 21, 0,-1, -1, 0x00000000, 0x10001C30,0x80000000, 1, 0x3800000000F, 8192, 2),

                    /// <summary>
                    /// A version of resource constructor for version 84, the first BlueTooth version of device
                    /// <para> At the moment the BCI protocol is not supported</para>
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.WifiBt, 84,        8840, "Ralvidor", "-EEG BT",  "N201_bt",         24,14,3,30, 25, 5,13, 21, 0,-1, -1, 0x10130017, 0x1530,0xC0000000, 5, 0x20040202,1,      2),
                    /// <summary>
                    /// A version of resource constructor for version 85, the second BlueTooth version of device
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.WifiBt, 85,        8850, "Ralvidor", "-EEG",     "N201_bt",         24,14,3,30, 25, 5,13, 21, 0,-1, -1, 0x10130017, 0x1530,0xC0000000, 4, 0x20040202,1,      2),
                    /// <summary>
                    /// A version of resource constructor for the dummy version ONLY used by dummy amplifiers, the supposed BT allowed version of device
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, DummyVersion,        1730, "%RALVIDOR", "-%EEG BT",  "N201_bt", 24,14,3,30, 25, 5 ,13 ,21,0,-1, -1, 0x10130017, 0x1530,0xC0000000, 5, 0x20040202,1, 2),
                    /// <summary>
                    /// A version of resource constructor for version 95, the supposed BT allowed version of device
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 95,        1731, "%RALVIDOR", "-%EEG",     "N201_bt", 24,14,3,30, 25, 5 ,13 ,21,0,-1, -1, 0x10130017, 0x1530,0xC0000000, 4, 0x20040202,1, 2),

                    /// <summary>
                    /// A version of resource constructor for version 99 device
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 99,        199, "%RALVIDOR", "-%EEG BT",     "N201_bt", 24,14,3,36, 25, 5 ,13 ,21,0,-1, -1, 0x11330017, 0x20001530,0xC0000000, 5, 0x20040202,1, 2),

                    /// <summary>
                    /// A version of resource constructor for version 80 device
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Ralvidor, 80,        180, "%RALVIDOR", "-%EEG LAN",     "N201_bt", 24,14,3,36, 25, 5 ,13 ,19,0,-1, -1, 0x11330017, 0x1530,0xC0000000, 4, 0x20040202,1, 2),

                    /// <summary>
                    /// A version of resource constructor for version 4005 device - NVX-52
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.MKS, 4005,           0, "%MKS", " %NVX-52", "MKSEEG_52", 52,4,3, 16, 14, 6 ,5 ,13, 0,-1, -1, 0x80040017, 0x4,0x0, 4, 0x80041002,16,1),
                    /// <summary>
                    /// A version of resource constructor for version 4004 device - NVX-36
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.MKS, 4004,           0, "%MKS", " %NVX-36", "MKSEEG_52", 36,4,3, 17, 15, 8 ,6 ,13, 0,-1, -1, 0x80040017, 0x4,0x0, 4, 0x80042002,16,1),
                    /// <summary>
                    /// A version of resource constructor for version 4003 device - NVX-24
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.MKS, 4003,           0, "%MKS", " %NVX-24", "MKSEEG_52", 24,4,3, 18, 16, 8 ,6 ,13, 0,-1, -1, 0x80040017, 0x4,0x0, 4, 0x80042000,16,1),

                    #region Biotrace support
                    /// <summary>
                    /// A version of resource constructor for version 1299 device - ChannelExLite 24 etc
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Biotrace, 1299,   999, "PLYSM", "_EEG",      "Icon_InputDevice_Unknown", 18,6,3,20, -1, -1, 7 ,14,0,-1, 6, 0,0,0, 0, 8, 4096, 2),
                    /// <summary>
                    /// A version of resource constructor for version 1298 device - ChannelExLite 8
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Biotrace, 1298,   999, "PLYSM", "_ECG",      "Icon_InputDevice_Unknown", 10,6 ,3,21, -1, -1, 7 ,15,0,-1, 6, 0,0,0, 0, 8, 4096, 2),
                    new Version_Parameters_EEG(0, VendorID.Ralvidor, 9999,   999, "PLYSM", "_ECG",      "Icon_InputDevice_Unknown", 24,6 ,3,22, -1, -1, 7 ,17,0, 6, 6, 0,0,0, 0, 8, 4096, 2),
                    #endregion Biotrace support

                    #region BrainMaster support
                    /// <summary>
                    /// A version of resource constructor for version 13 device - BrainMaster Discovery 24E
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.BrainMaster,   13,   0, "BrainMaster", " Discovery 24E", "IconEEG_Discovery_32", 25,1,2,11,-1,-1,4,11,0,-1, -1, 0,      0x1,0x0, 4, 0x10080202,2,0),
                    #endregion BrainMaster support

                    #region Farmed support
                    /// <summary>
                    /// A version of resource constructor for version 26 device -  Farmed
                    /// </summary>
                    new Version_Parameters_EEG(1, VendorID.Farmed,    26,   0, "Farmed", "-EEG-212", "IconEEG_Discovery_32", 24,17,3,38, 30, 12,16, 21, 0,-1, -1, 0,      0xC30,0x50001, 4, 0x10080202,2,2)
                    #endregion Farmed support
                };
                }
        }

        /// <summary>
        /// Ресурс демонстрационного устройства
        /// </summary>
        public static Resource_EEG DummyResource
        {
            get
            {
                // Each read builds a new instance for the demo vendor and version 94. Version 94
                // must stay in the table above, or the demo device will have no parameters.
                return new Resource_EEG(DummyVendor, DummyVersion, DummySerialNumber);
            }
        }
        
        #region конструкторы
        /// <summary>
        /// Требование сериализации. НЕ ИСПОЛЬЗОВАТЬ!
        /// </summary>
        public Resource_EEG()
            : base()
        { }

        /// <summary>
        /// Конструктор "по умолчанию".
        /// </summary>
        /// <param name="Vendor">Идентификатор производителя устройства</param>
        /// <param name="SerialNumber">Серийный номер прибора</param>
        public Resource_EEG(VendorID Vendor, int Version, string SerialNumber = "")
            : base(Vendor, Version, SerialNumber)
        { }

        #region РАБОТА С ИНЖЕКЦИЕЙ ИЗ РЕСУРСА ДРУГОГО УСТРОЙСТВА
        /// <summary>
        /// A null source leaves the object uninitialized, the same as the serialization
        /// constructor. Reset must come before SetIdentification so the version table exists when
        /// the identification is looked up.
        /// </summary>
        public Resource_EEG(Resource_EEG Resource)
        {
            if (Resource != null)
            {
                Reset();
                SetIdentification(Resource.Vendor, Resource.Version, Resource.SerialNumber);
            }
        }

        /// <summary>
        /// Возвращает данные подачи тестового сигнала в терминах табличной архитектуры
        /// <para>Резидентно хранит список устройств данного типа</para>
        /// </summary>
        /// <param name="uid">Электрод, коммутационный элемент или NULL - основные опорные электроды</param>
        /// <returns>Значения подачи тестового сигнала в терминах табличной архитектуры</returns>
        public override int GetGenericAlign(UID? uid)
        {
            // A null uid stands for the main reference electrodes, and they always align to 0.
            if (!uid.HasValue)
            {
                return 0;
            }
            // This guards an index of −1 or a stale index, for instance before a version has been
            // resolved. Such a case returns the neutral 0 rather than throwing.
            if (VersionResourceIndex >= 0 && VersionResourceIndex < VersionCount)
            {
                Version_Parameters_EEG v = versionlist[VersionResourceIndex] as Version_Parameters_EEG;
                if (v != null)
                {
                    int dsupport = v.Support_TableIndex;
                    int dalign = v.GenericAlign_TableIndex;
                    // The search stops after 80 entries, so a UID listed beyond position 79 in the
                    // support table is never found and yields 0. An index is used only if the
                    // align row is long enough to hold it. A shorter align row gives 0 for that
                    // electrode instead of throwing.
                    for (int i = 0; i < 80; i++)
                    {
                        // The first match wins. If a UID appears twice in the support row, the
                        // later align value is never returned.
                        if (VersionResource.UID_Table[dsupport][i] == uid && i < VersionResource.GenericAlign_Table[dalign].Length)
                        {
                            return VersionResource.GenericAlign_Table[dalign][i];
                        }
                    }
                }
            }
            return 0;
        }
        #endregion РАБОТА С ИНЖЕКЦИЕЙ ИЗ РЕСУРСА ДРУГОГО УСТРОЙСТВА
        #endregion конструкторы
        #endregion Реализация и перегрузка реконструкторов

        #region Реализация дополнительных ФУНКЦИЙ
        /// <summary>
        /// Возвращает правила автоопорности для данного ресурса
        /// </summary>
        /// <returns><see cref="ReferentOperationMode"/></returns>
        private uint GetReferentOperationSupportMask()
        {
            // This uses the same bounds check as GetGenericAlign. Anything outside the table, or
            // an entry of a different parameter type, reads as mask 0.
            if (VersionResourceIndex >= 0 && VersionResourceIndex < VersionCount)
            {
                Version_Parameters_EEG v = versionlist[VersionResourceIndex] as Version_Parameters_EEG;
                if (v != null)
                {
                    return v.ReferentOperationSupportMask;
                }
            }
            return 0;
        }

        /// <summary>
        /// Виртуальная функция возвращает список режимов опорности, поддерживаемых данным ресурсом
        /// <para>При реализации пересекается ядром со списком обязательных предефайнов</para>
        /// </summary>
        /// <param name="FreeReferentsEnabled">разрешено ли серьёзное пользователю вмешательство в поведение алгоритма по установке опорностей записей</param>
        /// <param name="FreeReferentsSupported">Выходной флаг - Вовозвращает был ли включен специальный режим, или его игнорирование</param>
        /// <returns>Возвращает <see cref="List{ReferentOperationMode}"/> список, пустой список или NULL, если режимы не заданы</returns>
        public override List<ReferentOperationMode> GetSupportedReferentOperationModeListEx(bool FreeReferentsEnabled, ref bool FreeReferentsSupported)
        {
            List<ReferentOperationMode> ret = new List<ReferentOperationMode>();
            uint FreeReferentsMode = GetReferentOperationSupportMask();
            // A zero mask, which also covers an invalid version index, returns null rather than an
            // empty list. FreeReferentsSupported is left untouched in that case.
            if (FreeReferentsMode == 0)
            {
                return null;
            }
            // From here on the output flag is always written, and it becomes true only inside the
            // free-referent branch.
            FreeReferentsSupported = false;
            ///Если есть разрешение на вмешательство в опорность
            if (FreeReferentsEnabled)
            {
                ReferentBitArray supported = new ReferentBitArray();
                // Bit 0x10000000 turns on the free-referent branch, and that branch returns right
                // away. None of the flag-driven modes below it, including AutoMode, are added in
                // this case. Models whose mask lacks this bit fall through to the flag list even
                // when FreeReferentsEnabled is true.
                if ((FreeReferentsMode & 0x10000000) > 0)
                {
                    FreeReferentsSupported = true;
                    // The allowed channels come from the per-version map. A null result skips
                    // channel modes but still lets the flag-based table, custom and CFM modes
                    // below be added.
                    List<UID> AllowedReferents = supported.GetChannelsForAll(Version);
                    if (AllowedReferents != null)
                    {
                        foreach (var r in AllowedReferents)
                        {
                            UTID type = UIDDefaultsEx.GetType(r);
                            // Only referent and mark channels can become modes. A1 and E1 map to
                            // the same LinkToE1, and A2 and E2 to LinkToE2, so a device exposing
                            // both names in a pair yields a duplicate entry.
                            if (type == UTID.Referent || type == UTID.Mark)
                            {
                                bool add = true;
                                switch (r)
                                {
                                    case UID.A1:
                                    case UID.E1: { ret.Add(ReferentOperationMode.LinkToE1); continue; }
                                    case UID.A2:
                                    case UID.E2: { ret.Add(ReferentOperationMode.LinkToE2); continue; }
                                    // This bipolar pair never gets a custom mode here, whatever
                                    // the 0x800 flag says, because every path through this case
                                    // hits continue. The pair is covered only through LinkToTable,
                                    // which is added below when 0x800 is set.
                                    case UID.LE_BipolarPair19_20:
                                        {
                                            if ((FreeReferentsMode & 0x00000800) == 0)
                                            {
                                                add = false;
                                            }
                                            continue;
                                        }
                                }
                                if (add)
                                {
                                    ret.Add(ReferentForge.CreateCustomReferentOperationMode(r));
                                }
                            }
                        }
                    }
                    // In the free-referent branch, the table, custom and CFM modes are added after
                    // all channel modes. The model-71 firmware limit on CFM does not apply here.
                    if ((FreeReferentsMode & 0x00000800) > 0)
                    {
                        ret.Add(ReferentOperationMode.LinkToTable);
                    }
                    if ((FreeReferentsMode & 0x00000200) > 0)
                    {
                        ret.Add(ReferentOperationMode.CustomLink);
                    }
                    if ((FreeReferentsMode & 0x00000400) > 0)
                    {
                        ret.Add(ReferentOperationMode.CustomLinkCFM);
                    }
                    return ret;
                }
            }
                        /// если стоит флаг по умолчанию AutoMode - его используем
            if ((FreeReferentsMode & 0x80000000) > 0)
            {
                ret.Add(ReferentOperationMode.AutoMode);
            }
            ///  если есть флаг LE - его тоже включаем - контроль совместимости
            if ((FreeReferentsMode & 0x00000001) > 0)
            {
                ret.Add(ReferentOperationMode.LinkToLE);
            }
            ///  если есть флаг LM - возможно и его
            if ((FreeReferentsMode & 0x00000002) > 0)
            {
                ret.Add(ReferentOperationMode.LinkToLM);
            }
            /// если есть флаг TotalTestValue - его тоже включаем
            if ((FreeReferentsMode & 0x00000004) > 0)
            {
                ret.Add(ReferentOperationMode.LinkToTotalTestValue);
            }
            if ((FreeReferentsMode & 0x00000100) > 0)
            {
                ret.Add(ReferentOperationMode.LinkToLETotalTestValue);
            }
            ///  если есть флаг Е1 - возможно и его
            if ((FreeReferentsMode & 0x00000010) > 0)
            {
                ret.Add(ReferentOperationMode.LinkToE1);
            }
            ///  если есть флаг Е2 - возможно и его
            if ((FreeReferentsMode & 0x00000020) > 0)
            {
                ret.Add(ReferentOperationMode.LinkToE2);
            }
            /// если стоит флаг по универсальной таблице - его тоже включаем
            if ((FreeReferentsMode & 0x00000800) > 0)
            {
                ret.Add(ReferentOperationMode.LinkToTable);
            }
            /// если стоит флаг по пользовательским типам - его тоже включаем
            if ((FreeReferentsMode & 0x00001000) > 0)
            {
                ret.Add(ReferentOperationMode.LE_CustomType);
            }
            /// если стоит флаг CustomLink - его тоже включаем
            if ((FreeReferentsMode & 0x00000200) > 0)
            {
                ret.Add(ReferentOperationMode.CustomLink);
            }
            /// если стоит флаг CustomLinkCFM - его тоже включаем, кроме старых прошивок модели 71
            if ((FreeReferentsMode & 0x00000400) > 0)
            {
                bool allowCfm = true;
                // On model 71 the CFM mode is hidden only while both firmware parts are below
                // their thresholds. For example, firmware 74.0 hides it, but 74.1 or 75.0 shows
                // it.
                if (Version == 71 && FirmwareVersionMajor < 75 && FirmwareVersionMinor < 1)
                {
                    allowCfm = false;
                }
                if (allowCfm)
                {
                    ret.Add(ReferentOperationMode.CustomLinkCFM);
                }
            }
            // One flag enables all five bipolar-pair modes together, and they are always added in
            // this fixed order at the end of the list.
            if ((FreeReferentsMode & 0x00080000) > 0)
            {
                ret.Add(ReferentOperationMode.LinkToLE_BipolarPair19_20);
                ret.Add(ReferentOperationMode.LinkToLE_BipolarPair37_38);
                ret.Add(ReferentOperationMode.LinkToLM_BipolarPair19_20);
                ret.Add(ReferentOperationMode.LinkToLM_BipolarPair37_38);
                ret.Add(ReferentOperationMode.LinkToLE_BipolarPairs);
            }
            return ret;
        }

        /// <summary>
        /// Возвращает поддерживаемый и предпочтительный по умолчанию режим опорности ресурса.
        /// Для устройств поддерживающих только нетривиальный режим - для перевода в него необходчима установка опций расширенной настройки
        /// <para>никогда не возвращает NULL</para>
        /// </summary>
        /// <returns><see cref="ReferentOperationMode"/></returns>
        public ReferentOperationMode GetDefaultReferentOperationMode()
        {
            ///предположительно не обязательно
            bool ReferentModeRequired = false;
            // This passes true, so for masks with bit 0x10000000 the default comes from the
            // free-referent list, whose first entry is the first allowed channel mode. The output
            // flag it fills is discarded.
            var ret = GetSupportedReferentOperationModeListEx(true, ref ReferentModeRequired);
            if ((ret != null) && ret.Count > 0)
            {
                return ret[0];
            }
            // An empty or null list maps to Undefined, so this method never returns null.
            return ReferentOperationMode.Undefined;
        }

        /// <summary>
        /// Возвращает нужен ли режим управления короткого замыкания и манипуляции опорностью
        /// </summary>
        /// <returns><see cref="bool"/></returns>
        public override bool IsAutomaticReferentSupported()
        {
            ///Только в модели 97
            return Version == 97;
        }

        /// <summary>
        /// Валидация параметров электродной системы
        /// </summary>
        /// <param name="commSystem_">исходные данные</param>
        /// <returns>чо вернёт то и отдаст в ответ на пакет COM_SetCommutationOptions </returns>
        public override CommutationElectrodeSystem ValidateElectrodeSystem(CommutationElectrodeSystem commSystem_)
        {
            // The defaults apply to every vendor and version not matched below, including the demo
            // model, so an unknown device accepts the full IncRes..Bipolar range.
            CommutationElectrodeSystem minPossibleSystem = CommutationElectrodeSystem.IncRes;
            CommutationElectrodeSystem maxPossibleSystem = CommutationElectrodeSystem.Bipolar;
            if (Vendor == VendorID.Ralvidor)
            {
                // Both the 70–80 and the 38–41 models raise the lower bound to EEG10_20. For these
                // versions a request for IncRes or anything between comes back as EEG10_20.
                if (Version >= 70 && Version <= 80)
                {
                    minPossibleSystem = CommutationElectrodeSystem.EEG10_20;
                }
                if (Version >= 38 && Version <= 41)
                {
                    minPossibleSystem = CommutationElectrodeSystem.EEG10_20;
                }
                // Model 97 gets None as its upper bound. If None orders below IncRes, every
                // request for this model clamps to None, because the upper-bound check runs after
                // the lower one.
                if (Version == 97)
                {
                    maxPossibleSystem = CommutationElectrodeSystem.None;
                }
                // This sets the same upper bound as the default. Model 98 keeps the full range on
                // purpose.
                if (Version == 98)
                {
                    maxPossibleSystem = CommutationElectrodeSystem.Bipolar;
                }

            }
            else if (Vendor == VendorID.MKS)
            {
                minPossibleSystem = CommutationElectrodeSystem.EEG10_20;
            }


            ///Демонстрационная симуляция не может определить формат коммутации - пусть так и будет
            var ret = commSystem_ & (CommutationElectrodeSystem)0xffff;
            if (ret < minPossibleSystem)
            {
                ret = minPossibleSystem;
            }
            if (ret > maxPossibleSystem)
            {
                ret = maxPossibleSystem;
            }
            bool outersLoss = false;

            // The top bit of the requested value is a separate flag, not part of the montage
            // range. It is carried over only when the clamped montage reports
            // IsOutersCompatible(); otherwise it is dropped from the result.
            if (((commSystem_ & (CommutationElectrodeSystem)int.MinValue) != 0) && (ret.IsOutersCompatible()))
            {
                outersLoss = true;
            }
            if (outersLoss)
            {
                ret |= (CommutationElectrodeSystem)int.MinValue;
            }
            return ret;
        }

        #endregion Реализация ФУНКЦИЙ
    }
}
