/*
 * Specializes the low-level core for Bluetooth links. It lists reachable devices through the
 * wrapper's common enumeration, turns each reported name into a DeviceDescription, and opens or
 * closes a connection by device address. When the description has no address, Connect calls
 * Enumerate and matches entries by DriverSerialNumber to fill one in. A successful connect stores
 * the wrapper's handle in ID, which the base class's read, write and poll methods then use.
 * Disconnect returns ID to INVALID_ID.
 */
using System;
using System.Collections.Generic;

using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using Ralvidor.Hardware.LowLevel;

namespace Ralvidor.Hardware.Protocol.Smart
{
    /// <summary> Core of device </summary>
    internal class SmartCoreLowLevelBluetooth : SmartCoreLowLevelBase
    {

        public SmartCoreLowLevelBluetooth() : base()
        {
            DeviceMode = LowLevelDeviceMode.Bluetooth;
            ID = INVALID_ID;
        }

        #region Public members

        public override void Create(DeviceDescription Description)
        {
            base.Create(Description);
            _ = DebugMode;
        }

        internal override void Destroy(bool Shutdown)
        {
            _ = DebugMode;
            if (Shutdown)
            {
                _ = DebugMode;
            }
            base.Destroy(Shutdown);
        }

        #endregion

        #region Overriden Enumerate() / Connect() / Disconnect() members

        // Returns list of available devices
        internal override List<DeviceDescription> Enumerate()
        {
            // On failure the list comes back empty and the reason is recorded in the error code.
            // On success it holds one entry per name with a recognised protocol mode; names whose
            // mode is Unknown are skipped.
            List<string> foundDevicesNames = new List<string>();
            List<DeviceDescription> res = new List<DeviceDescription>();
            LowLevelLibraryEnumerateResult enumResult = LowLevel_LibraryWrapper.CommonEnumerate((int)DeviceMode, ref foundDevicesNames);
            if (enumResult == LowLevelLibraryEnumerateResult.NoDevices ||
                enumResult == LowLevelLibraryEnumerateResult.Fail ||
                enumResult == LowLevelLibraryEnumerateResult.None)
            {
                // check what happened
                uint errorNum = (uint)LowLevel_LibraryWrapper.GetErrorCode((int)DeviceMode, -1);
                // This local errorCode shadows the class field inside the block; the field is only
                // assigned later, outside it. The wrapper is queried with -1 because no connection
                // exists during enumeration.
                LowLevelErrorCode errorCode = (LowLevelErrorCode)errorNum;
                // Refines a generic failure into a specific reason. Service errors become
                // ServiceNotStarted, socket, lookup and connect errors become ConnectionFail, and
                // any other code becomes NoDevices. None of these is OK, so the error branch below
                // always runs afterwards.
                switch (errorCode)
                {
                    case LowLevelErrorCode.WSA_ERROR_SERVICE_NOT_INITIALIZED:
                    case LowLevelErrorCode.WSA_ERROR_SERVICE_NOT_FOUND:
                        // Communication infrastructure bumped
                        enumResult = LowLevelLibraryEnumerateResult.ServiceNotStarted;
                        break;
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_CONNECT_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_CONNECT_EXCEPTION:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_ADDESS_IN_USE:
                    case LowLevelErrorCode.WSA_ERROR_CONNECT_TIMEOUT:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_INVALID:
                    case LowLevelErrorCode.WSA_ERROR_SERVICE_ENET_DOWN:
                    case LowLevelErrorCode.WSA_ERROR_LOOKUP_BEGIN_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_LOOKUP_END_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_LOOKUP_EXCEPTION:
                    case LowLevelErrorCode.WSA_ERROR_CONNECT_INVALID_ARGUMENT:
                    case LowLevelErrorCode.WSA_ERROR_CONNECTION_OCCUPIED:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_CREATE_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_SHUTDOWN_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_WAITEVENTTIMEOUT:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_CLOSE_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_CLOSE_EXCEPTION:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_SELECT_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_SELECT_EXCEPTION:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_IOCTL_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_READ_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_WRITE_FAIL:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_READ_EXCEPTION:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_WRITE_EXCEPTION:
                    case LowLevelErrorCode.WSA_ERROR_SOCKET_POLL_FAIL:
                        enumResult = LowLevelLibraryEnumerateResult.ConnectionFail;
                        break;
                    default:
                        enumResult = LowLevelLibraryEnumerateResult.NoDevices;
                        break;
                }
            }
            if (enumResult == LowLevelLibraryEnumerateResult.OK)
            {
                foreach (string sn in foundDevicesNames)
                {
                    ProtocolMode proto = SmartConst.GetProtocolModeForCommonSmartDevice(ProtocolClassID.Smart, sn);
                    if (proto == ProtocolMode.Unknown) continue;
                    HardwareClassID hw_id = HardwareClassID.RalvidorMF;
                    // Only the TMSi protocol maps to its own hardware class; every other
                    // recognised protocol is described as RalvidorMF.
                    if (proto == ProtocolMode.TMSi) hw_id = HardwareClassID.TMSi;
                    DeviceDescription deviceTable = new DeviceDescription(hw_id, ProtocolClassID.Smart, proto);
                    if (deviceTable.Resource != null) deviceTable.Resource.Vendor = VendorID.Ralvidor;
                    // The string "naming" format is "driver name [| device address]" if the device address is included
                    // For this driver only: the string "driver name | device address" is the address because for such type of device to connect with specific user name we should use address
                    // For other drivers the Address is null and user will use the whole driver string to connect
                    string[] strParts = sn.Split('|');
                    // Example: "A|B" gives DriverName "A" and Address "B", while a name without
                    // '|' keeps the whole string as DriverName and no address. Text after a second
                    // '|' is ignored.
                    if (strParts.Length > 1)
                    {
                        deviceTable.DriverName = strParts[0];
                        deviceTable.Address = strParts[1];
                    }
                    else
                    {
                        deviceTable.DriverName = sn;
                        deviceTable.Address = null;
                    }
                    // The serial number comes from the trimmed driver name, and Connect later
                    // matches a stored description against it.
                    deviceTable.DriverSerialNumber = DeviceDescription.ExtractSerialNumber(deviceTable.DriverName.Trim());
                    res.Add(deviceTable);
                }
            }
            else
            {
                errorCode = LowLevel_LibraryWrapper.EnumerateResultToCoreErrorCode(enumResult);
            }
            return res;

        }

        /// <summary>
        /// An empty address is resolved by enumerating and taking the first entry with the same
        /// DriverSerialNumber. If none matches, or the match has no address either, the call fails
        /// with OpenByAddressFail before any connection is attempted.
        /// </summary>
        public override Boolean Connect()
        {
            if (string.IsNullOrEmpty(Description.Address))
            {
                List<DeviceDescription> list = Enumerate();
                if (list != null)
                {
                    foreach (DeviceDescription dd in list)
                    {
                        if (Description.DriverSerialNumber == dd.DriverSerialNumber)
                        {
                            Description.Address = dd.Address;
                            break;
                        }
                    }
                }
                if (string.IsNullOrEmpty(Description.Address))
                {
                    ErrorCode = CoreErrorCode.OpenByAddressFail;
                    return false;
                }
            }
            // ID is cleared first, so the core reads as unconnected during the wrapper call. The
            // handle returned through tempID is stored in ID afterwards.
            ID = INVALID_ID;
            string address = Description.Address;
            int tempID = INT32_INVALID;
            bool ok = LowLevel_LibraryWrapper.CommonAddressConnect((int)DeviceMode, address, ref tempID);
            if (!ok)
            {
                ErrorCode = LowLevel_LibraryWrapper.GetCoreErrorCode(DeviceMode, ID);
            }
            ID = tempID;
            return ok;
        }

        public override Boolean Disconnect()
        {
            // ID is cleared before the wrapper call, so the core counts as unconnected even when
            // the disconnect reports failure.
            int OldID = ID; ID = INVALID_ID;
            if (!LowLevel_LibraryWrapper.CommonDisconnect((int)DeviceMode, OldID))
            {
                ErrorCode = LowLevel_LibraryWrapper.GetCoreErrorCode(DeviceMode, ID);
                return false;
            }
            return true;
        }
        #endregion
    }
}
