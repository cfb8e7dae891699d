/*
 * Drives a virtual COM port through the same low-level library wrapper as the other smart cores,
 * keyed by DeviceMode VCOM and the connection handle kept in ID (-1 when nothing is open).
 * Enumerate lists plug-and-play ports instead of asking the library. Connect opens the port by
 * Description.Address and stores the handle in ID. CheckAvailableData then polls with
 * GetAvailableForRead and pulls at most one receive buffer per call through Read. Disconnect
 * clears ID before closing.
 */
using System;
using System.Collections.Generic;
using H = Ralvidor.Hardware;
using Re = Ralvidor.Essentials;
using Rs = Ralvidor.Essentials.Smart;
using PNPEnumerator = Ralvidor.Hardware.Common.PNPEnumerator;

namespace Ralvidor.Hardware.Protocol.Smart
{
    internal class SmartCoreLowLevelVCOM : SmartCoreLowLevelBase
    {
        public SmartCoreLowLevelVCOM()
        {
            DeviceMode = Re.LowLevelDeviceMode.VCOM;
            ID = -1;
        }

        /// <summary>
        /// Every port found is described with protocol class CL_BT122_2 and ByteStreamBluetooth
        /// mode; with no ports the empty list is returned, never null.
        /// </summary>
        internal override List<DeviceDescription> Enumerate()
        {
            List<PNPEnumerator.PNPPort> ports = new List<PNPEnumerator.PNPPort>();
            List<DeviceDescription> descriptions = new List<DeviceDescription>();

            ports = PNPEnumerator.GetPlugAndPlayPortList(true);
            if (ports.Count > 0)
            {
                descriptions = PNPEnumerator.PortListToDevicedescriptionList(ports, 
                    H.ProtocolClassID.CL_BT122_2, Re.ProtocolMode.ByteStreamBluetooth);
            }
            return descriptions;
        }
        /// <summary>
        /// Needs an address in the description, otherwise fails with OpenTargetParseFail before
        /// calling the library.
        /// </summary>
        public override Boolean Connect()
        {
            if (String.IsNullOrEmpty(Description.Address))
            {
                ErrorCode = CoreErrorCode.OpenTargetParseFail;
                return false;
            }

            // Желательно исключить зависания
            ID = -1;

            var DevAddr = Description.Address;

            // The library writes the new handle into ffA; -2 is only the starting value.
            var ffA = -2;
            var bSucceed = H.LowLevel.LowLevel_LibraryWrapper.CommonAddressConnect((Int32)DeviceMode, DevAddr, ref ffA);
            if (!bSucceed)
            {
                ErrorCode = H.LowLevel.LowLevel_LibraryWrapper.GetCoreErrorCode(DeviceMode, ID);
            }

            // ID takes the library's handle whether or not the connect succeeded.
            ID = ffA;

            return bSucceed;
        }

        public override Boolean Disconnect()
        {
            // ID is cleared before closing, so the object reads as disconnected even if the close
            // fails; the saved handle is still used to look up the error.
            int ToDisconnect = ID;
            ID = -1;
            if (!H.LowLevel.LowLevel_LibraryWrapper.CommonDisconnect((Int32)DeviceMode, ToDisconnect))
            {
                ErrorCode = H.LowLevel.LowLevel_LibraryWrapper.GetCoreErrorCode(DeviceMode, ToDisconnect);
                return false;
            }
            return true;
        }

        public override Boolean Purge(Boolean ClearFIFO, Boolean ClearInBuffer, Boolean ClearOutBuffer)
        {
            if (ClearFIFO && fifo != null)
                fifo.Clear();

            // Passes the out-buffer flag before the in-buffer flag, and reports true whatever the
            // library does.
            H.LowLevel.LowLevel_LibraryWrapper.PurgeDevice((Int32)DeviceMode, ID, 
                    (ClearOutBuffer ? 1 : 0), (ClearInBuffer ? 1 : 0));

            return true;
        }

        /// <summary>
        /// Returns PhysicalFail or Fail when polling set an error, ErrFromCore when the read did,
        /// NothingAvailableForRead when av is zero or less, Undone for a zero-byte read, and
        /// CodeNone after a successful read.
        /// </summary>
        protected override Re.GetAvailableStatus CheckAvailableData()
        {
            int av = GetAvailableForRead();
            if (errorCode != CoreErrorCode.Success)
            {
                if (errorCode == CoreErrorCode.AdapterFail)
                    return Re.GetAvailableStatus.PhysicalFail;
                else
                    return Re.GetAvailableStatus.Fail;
            }

            Re.GetAvailableStatus ret = Re.GetAvailableStatus.CodeNone;
            if (av > 0)
            {
                int rd = -2;
                // Caps a read at the receive buffer size, e.g. 5000 bytes available with a
                // 4096-byte buffer reads 4096 now and leaves the rest for the next poll.
                UInt32 readAndWriteLength = (UInt32)receivebuffer.Length;
                UInt32 need_read = (UInt32)av;
                if (need_read > readAndWriteLength)
                    need_read = readAndWriteLength;
                rd = Read(need_read, true);
                if (errorCode != CoreErrorCode.Success)
                    return Re.GetAvailableStatus.ErrFromCore;
                if (rd < 0)
                {
                    ret = Re.GetAvailableStatus.Fail;
                }
                else if (rd == 0)
                {
                    ret = Re.GetAvailableStatus.Undone;
                }
            }
            else
            {
                ret = Re.GetAvailableStatus.NothingAvailableForRead;
            }
            return ret;
        }
    }
}
