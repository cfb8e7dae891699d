/*
 * Keeps an XML-serializable list of device descriptions without repeats. GetDeviceDescription
 * matches entries on hardware class, protocol class, protocol mode, address and driver serial
 * number. AddNewDeviceDescription sets a driver name by protocol and appends only unmatched
 * descriptions; AddDevices feeds it freshly built copies, and UpdateDeviceDescription refreshes a
 * match in place. ExtractDevices deduplicates and normalises the stored list and hands out clones
 * for one protocol class, while the Remove methods drop entries and clear their Enroll flag.
 * Static helpers parse and format IPv4 addresses, and Clone copies each entry.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    public class DeviceDescriptionDepository : ICloneable
    {
        bool DebugMode;
        /// <summary>
        /// Each entry serializes as a repeated DevDesc element directly inside the depository
        /// element, with no wrapping list element.
        /// </summary>
        [XmlElement(ElementName = "DevDesc")]
        public List<DeviceDescription> List;

        #region Access To Device Description
        /// <summary>
        /// Matches on hardware class, protocol class, protocol mode, address and driver serial.
        /// </summary>
        public DeviceDescription GetDeviceDescription(DeviceDescription DevDesc)
        {
            // Returns the first stored entry that is equal on all five fields; DriverName, state
            // and resource are not compared. List must be non-null, because the loop does not
            // check it.
            DeviceDescription Result = null;
            foreach (DeviceDescription pair in List)
            {
                if (pair.HardwareClass != DevDesc.HardwareClass)
                    continue;
                if (pair.ProtocolClass != DevDesc.ProtocolClass)
                    continue;
                if (pair.ProtocolMode != DevDesc.ProtocolMode)
                    continue;
                if (pair.Address != DevDesc.Address)
                    continue;

                if (pair.DriverSerialNumber != DevDesc.DriverSerialNumber)
                    continue;
                Result = pair;
                break;
            }
            return Result;
        }

        /// <summary>
        /// On the stored match, refreshes only DriverName and, when both sides have a resource, its
        /// Version and SerialNumber. Nothing is added when no match exists. Null input, a null list
        /// or a protocol class not stored in the depository returns at once.
        /// </summary>
        public void UpdateDeviceDescription(DeviceDescription DevDesc)
        {
            if (DevDesc == null)
                return;
            if (DevDesc.ProtocolClass.StoredInDepository() == false)
                return;
            if (List == null)
                return;
            DeviceDescription LocalDevDesc = GetDeviceDescription(DevDesc);
            if (LocalDevDesc != null)
            {
                LocalDevDesc.DriverName = DevDesc.DriverName;
                if (LocalDevDesc.Resource != null && DevDesc.Resource != null)
                {
                    LocalDevDesc.Resource.Version = DevDesc.Resource.Version;
                    LocalDevDesc.Resource.SerialNumber = DevDesc.Resource.SerialNumber;
                }
            }
        }

        /// <summary>
        /// Добавление устройств из списка в хранилище
        /// </summary>
        /// <param name="devDescList">Список устройств</param>
        /// <returns>Достатки ли новых устройств</returns>
        public bool AddDevices(List<DeviceDescription> devDescList)
        {
            // Each qualifying input is rebuilt as a new description, so the caller's objects never
            // enter the list. The hardware class starts as EEG and becomes FBC for mode I. MCS_EMG
            // is tested last, so it becomes EMG even in mode I. The "?" driver name stays only
            // when AddNewDeviceDescription has no case for the protocol class. Returns true when
            // at least one input was new.
            bool res = false;
            if (devDescList != null)
            {
                foreach (DeviceDescription DevDesc in devDescList)
                {
                    ProtocolClassID protocolClass = DevDesc.ProtocolClass;
                    if (protocolClass.StoredInDepository())
                    {
                        HardwareClassID hardware = HardwareClassID.EEG;
                        if (DevDesc.ProtocolMode == ProtocolMode.ProtocolMode_I)
                        {
                            hardware = HardwareClassID.FBC;
                        }
                        if (protocolClass == ProtocolClassID.MCS_EMG)
                        {
                            hardware = HardwareClassID.EMG;
                        }
                        DeviceDescription dev = new DeviceDescription(hardware);
                        dev.ProtocolClass = protocolClass;
                        dev.ProtocolMode = DevDesc.ProtocolMode;
                        dev.Address = DevDesc.Address;
                        dev.DriverName = "?";
                        dev.DriverSerialNumber = DevDesc.DriverSerialNumber;
                        // Only the vendor is carried over from the input's resource.
                        if (dev.Resource != null && DevDesc.Resource != null)
                        {
                            dev.Resource.Vendor = DevDesc.Resource.Vendor;
                        }

                        DeviceDescription __curr = null;
                        if (AddNewDeviceDescription(dev, ref __curr))
                            res = true;
                    }
                }
            }
            return res;
        }

        public bool AddNewDeviceDescription(DeviceDescription SourceDevDesc)
        {
            DeviceDescription ResultDevDesc = null;
            return AddNewDeviceDescription(SourceDevDesc, ref ResultDevDesc);
        }

        /// <summary>
        /// Добавляет информацию об устройстве в протокол устройства.
        /// Проверяет наличие устройства в протоколе <see cref="List"/>, если его там нет, то добавляет
        /// </summary>
        /// <param name="SourceDevDesc">Устройство которое хотим добавить в протокол</param>
        /// <returns>Новый ли девайс добавлен (false - если нет, true - устройство добавлено)</returns>
        public bool AddNewDeviceDescription(DeviceDescription SourceDevDesc, ref DeviceDescription ResultDevDesc)
        {
            // On return this holds the newly added entry or the existing match; it stays null only
            // for null input.
            ResultDevDesc = null;
            if (SourceDevDesc == null)
                return false;

            if (List == null)
            {
                List = new List<DeviceDescription>();
            }

            // No copy is made: the driver name written below changes the caller's object, and that
            // same object is what gets added to the list.
            DeviceDescription DevDesc = SourceDevDesc;

            switch (SourceDevDesc.ProtocolClass)
            {
                case ProtocolClassID.MCS_EMG:
                    DevDesc.DriverName = "MCS-EMG";
                    break;
                case ProtocolClassID.module_TCP:
                case ProtocolClassID.module_BT:
                case ProtocolClassID.Silabs_None:
                case ProtocolClassID.Silabs_Unknown:
                    {
                        switch (SourceDevDesc.ProtocolMode)
                        {
                            case ProtocolMode.ProtocolMode_N:
                            default:
                                DevDesc.DriverName = "SmartBCI";
                                break;
                            case ProtocolMode.ProtocolMode_M:
                                DevDesc.DriverName = "%RALVIDOR-%EEG";
                                break;
                            case ProtocolMode.ProtocolMode_I:
                                DevDesc.DriverName = "SmartBFB";
                                break;
                        }
                    }
                    break;
                case ProtocolClassID.Nonin:
                    DevDesc.DriverName = "Nonin";
                    break;
                case ProtocolClassID.net_LAN:
                    DevDesc.DriverName = "%RALVIDOR-%EEG LAN";
                    break;
            }

            // The driver name is not part of the match, so renaming above never changes which
            // entry is found.
            DeviceDescription CurrentDevDesc = GetDeviceDescription(DevDesc);

            if (CurrentDevDesc == null)
            {
                // New entries always enter with state Undefined; an existing match is left
                // unchanged and false is returned.
                DevDesc.State = DeviceState.Undefined;
                List.Add(DevDesc);
                ResultDevDesc = DevDesc;
                return true;
            }
            else
            {
                ResultDevDesc = CurrentDevDesc;
                return false;
            }
        }
        #endregion

        #region Access To Device Lists
        /// <summary>
        /// Works in four steps. It clears every Tag, tags each later entry equivalent to an earlier
        /// untagged one, and removes tagged entries from the stored list itself. It then normalises
        /// each survivor and appends clones of those with the requested protocol class that are not
        /// equivalent to anything already in devDescList. Returns true if anything was appended. An
        /// empty list, or a class not stored in the depository, returns false before devDescList is
        /// created.
        /// </summary>
        public bool ExtractDevices(ProtocolClassID ProtocolID, ref List<DeviceDescription> devDescList)
        {
            bool res = false;

            if (List == null || List.Count == 0)
                return false;
            if (ProtocolID.StoredInDepository() == false)
                return false;
            if (devDescList == null)
                devDescList = new List<DeviceDescription>();
            foreach (DeviceDescription curr in List)
            {
                curr.Tag = 0;
            }

            // Tag is a scratch mark and overwrites any value it held. Example: with A, B, C where
            // B and C are both equivalent to A, the pass for A tags B and C, their own passes are
            // skipped, and only A survives removal.
            for (int i = 0; i < List.Count; i++)
            {
                DeviceDescription curr1 = List[i];
                if (curr1.Tag == 0)
                    for (int j = i+1; j < List.Count; j++)
                    {
                        DeviceDescription curr2 = List[j];
                        if (curr1.IsEquivalent(curr2, false))
                            curr2.Tag = 1;
                    }
            }
            List.RemoveAll(x => x.Tag > 0);

            foreach (DeviceDescription DevDesc in List)
            {
                // These fixes change the stored entries, not only the clones handed out.
                if (DevDesc.ProtocolMode == ProtocolMode.ProtocolMode_I) // Special case
                    DevDesc.HardwareClass = HardwareClassID.FBC;
                // A Resource_EEG is created so the vendor check below always has a resource to
                // read.
                if (DevDesc.Resource == null)
                    DevDesc.Resource = new Resource_EEG();
                // An undefined vendor is set to RALVIDOR only for modes I, M and N.
                if (DevDesc.Resource.Vendor == VendorID.Undefined)
                {
                    if (DevDesc.ProtocolMode == ProtocolMode.ProtocolMode_I ||
                        DevDesc.ProtocolMode == ProtocolMode.ProtocolMode_M ||
                        DevDesc.ProtocolMode == ProtocolMode.ProtocolMode_N)
                        DevDesc.Resource.Vendor = VendorID.RALVIDOR;
                }
                if (DevDesc.ProtocolClass == ProtocolID)
                {
                    bool wasEquivalent = false;
                    foreach (DeviceDescription dev in devDescList)
                        if (dev.IsEquivalent(DevDesc, false))
                        {
                            wasEquivalent = true;
                            break;
                        }
                    if (!wasEquivalent)
                    {
                        // A clone is handed out so the caller's edits do not reach the stored
                        // entry; only the clone's state is reset.
                        DeviceDescription NewDevDesc = DevDesc.Clone() as DeviceDescription;
                        NewDevDesc.State = DeviceState.Undefined;
                        devDescList.Add(NewDevDesc);
                        res = true;
                    }
                }
            }
            return res;
        }
        #endregion

        #region DisengageIndexes
        /// <summary>
        /// The Enroll flag is cleared on the passed object even when no stored match exists; only
        /// the first match is removed.
        /// </summary>
        public bool RemoveDeviceDescription(DeviceDescription DevDesc)
        {
            if (List != null && DevDesc != null)
            {
                DevDesc.Flags = DevDesc.Flags & ~DeviceDescriptionLinkFlags.Enroll;
                DeviceDescription dd = GetDeviceDescription(DevDesc);
                if (dd != null)
                {
                    List.Remove(dd);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears Enroll only on links that are DeviceDescription objects of the given class, then
        /// removes every stored entry of that class. Returns true whenever the list exists, even if
        /// nothing was removed.
        /// </summary>
        public bool RemoveAllDeviceDescriptions(List<IDeviceDescriptionLink> DevLinkList, ProtocolClassID protocolClass)
        {
            if (List != null)
            {
                if (DevLinkList != null)
                {
                    foreach (IDeviceDescriptionLink devLink in DevLinkList)
                    {
                        DeviceDescription DevLinkDevDesc = devLink as DeviceDescription;
                        if (DevLinkDevDesc != null)
                        {
                            if (DevLinkDevDesc.ProtocolClass == protocolClass)
                                DevLinkDevDesc.Flags = DevLinkDevDesc.Flags & ~DeviceDescriptionLinkFlags.Enroll;
                        }

                    }
                }
                List.RemoveAll(x => x.ProtocolClass == protocolClass);
                return true;
            }
            return false;
        }
        #endregion

        #region Test Response

        static void AddTestSilabs()
        {
        }
        #endregion

        #region IP

        public static uint StringToIP(string IpAddressStr)
        {
            try
            {
                IPAddress IpAddress = IPAddress.Parse(IpAddressStr);
                if (IpAddress != null)
                {
                    return (uint)IpAddress.Address;
                }
            }
            catch
            {

            }
            return 0;
        }

        public static string ValidateIPAddress(string address, bool Aligned, ref IPAddressParseError error)
        {
            error = IPAddressParseError.NoError;
            if (string.IsNullOrEmpty(address))
            {
                error = IPAddressParseError.WrongNumberOfParts;
                return null;
            }
            string[] parts = address.Split(new char[] { '.' });
            int[] AddressParts = new int[4];
            if (parts.Length == 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    int ipValue = 0;
                    // A blank or whitespace-only part, as in "1..2.3", stops the check with
                    // PartIsEmpty.
                    if (!string.IsNullOrWhiteSpace(parts[i]))
                    {
                        if (int.TryParse(parts[i], out ipValue))
                        {
                            if (ipValue >= 0 && ipValue <= 255)
                            {
                                AddressParts[i] = ipValue;
                                continue;
                            }
                            else
                            {
                                error = IPAddressParseError.PartHasInvalidNumber;
                            }
                        }
                        else
                        {
                            error = IPAddressParseError.PartIsNotANumber;
                        }
                        break;
                    }
                    else
                    {
                        error = IPAddressParseError.PartIsEmpty;
                        break;
                    }
                }
            }
            else
            {
                error = IPAddressParseError.WrongNumberOfParts;
            }
            if (error == IPAddressParseError.NoError)
            {
                string res = "";
                if (Aligned)
                    res = string.Format("{0,3:D}.{1,3:D}.{2,3:D}.{3,3:D}", AddressParts[0], AddressParts[1], AddressParts[2], AddressParts[3]);
                else
                    res = string.Format("{0}.{1}.{2}.{3}", AddressParts[0], AddressParts[1], AddressParts[2], AddressParts[3]);
                return res;
            }
            return null;
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// MemberwiseClone copies the fields, then the list is rebuilt from each entry's own Clone,
        /// so the copy shares no entries with the original; a null list stays null.
        /// </summary>
        public object Clone()
        {
            DeviceDescriptionDepository res = this.MemberwiseClone() as DeviceDescriptionDepository;
            if (this.List != null)
            {
                res.List = new List<DeviceDescription>();
                foreach (DeviceDescription devDesc in this.List)
                {
                    res.List.Add(devDesc.Clone() as DeviceDescription);
                }
            }
            return res;
        }
        #endregion
    }
}
