/*
 * Talks to smart devices behind a USB bridge through the low-level library wrapper, keyed by
 * DeviceMode and the connection handle kept in ID (-1 when nothing is open). Enumerate asks the
 * library for address strings, turns failure codes into module, adapter or not-found results, and
 * parses each string into a DeviceDescription with address, signal strength and serial number.
 * Connect needs the address that parsing filled in, applies the data rate, stores the new handle
 * and copies adapter parameters back into the description. CheckAvailableData polls and reads at
 * most one receive buffer per call. Subclasses change only DeviceMode, which picks the protocol
 * class.
 */
using System;
using System.Collections.Generic;
using H = Ralvidor.Hardware;
using Re = Ralvidor.Essentials;
using Rs = Ralvidor.Essentials.Smart;

namespace Ralvidor.Hardware.Protocol.Smart
{
    internal class SmartCoreLowLevelFTDIBridge : SmartCoreLowLevelBase
    {
        public SmartCoreLowLevelFTDIBridge()
        {
            DeviceMode = Re.LowLevelDeviceMode.SmartFtdiBridge;
            ID = -1;
        }

        /// <summary>
        /// SilabsCPBridge maps to CL_SmartCL and Bt122 to CL_Bt122; any other mode, including the
        /// SmartFtdiBridge mode set by this class's own constructor, gives NOTHING.
        /// </summary>
        protected H.ProtocolClassID GetProtocolClass()
        {
            if (DeviceMode == Re.LowLevelDeviceMode.SilabsCPBridge)
                return H.ProtocolClassID.CL_SmartCL;
            else if (DeviceMode == Re.LowLevelDeviceMode.Bt122)
                return H.ProtocolClassID.CL_Bt122;
            else
                return H.ProtocolClassID.NOTHING;
        }

        internal override List<DeviceDescription> Enumerate()
        {
            List<String> addresses = new List<string>();
            var descriptions = new List<DeviceDescription>();

            // The library fills addresses with one string per device and reports an overall result
            // in r1.
            var r1 = H.LowLevel.LowLevel_LibraryWrapper.CommonEnumerate((Int32)DeviceMode, ref addresses);

            // Преобразуем коды неудачи в более понятные
            var proto = GetProtocolClass();
            // The check comes after the library call, and for an unmapped mode the caller gets
            // null rather than an empty list.
            if (proto == H.ProtocolClassID.NOTHING)
                return null;
            // The three failure results are refined using the library's last error code, read with
            // ID -1 because no connection exists yet.
            switch (r1)
            {
                case Re.LowLevelLibraryEnumerateResult.EnumerateGetListFail:
                case Re.LowLevelLibraryEnumerateResult.EnumerateNotFound:
                case Re.LowLevelLibraryEnumerateResult.EnumerateHasFail:
                {
                    var fc = H.LowLevel.LowLevel_LibraryWrapper.GetErrorCode((Int32)DeviceMode, -1);
                    // Opening and vacancy errors become EnumerateModuleFail, the listed
                    // adapter-side errors become EnumerateAdapterFail, and any other code becomes
                    // EnumerateNotFound.
                    switch ((H.LowLevel.LowLevelErrorCode)(UInt32)fc)
                    {
                        // Ошибки модуля
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_NOTOPENED:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_NO_VACANT:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_ADAPTER_OPEN_FAIL:
                            r1 = Re.LowLevelLibraryEnumerateResult.EnumerateModuleFail;
                            break;
                        // Ошибки адаптера
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_ADAPTER_SCAN_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_ADAPTER_SETUP_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_CONNECT_TIMEOUT:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_CONNECT_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_BITMODE_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_GETDEVINFO_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_GETCHARS_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_FLOWCONTROL_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_TIMEOUTS_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_BAUDRATE_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_ANSWER_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_ANSWER_TIMEOUT:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_RESET_ANSWER_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_PARSE_BUFFERNULL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_PARSE_UNFAMILIAR:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_RESET_COMMAND_FAIL:
                        case H.LowLevel.LowLevelErrorCode.BGX_ERROR_PARSED_TIMEOUT:
                            r1 = Re.LowLevelLibraryEnumerateResult.EnumerateAdapterFail;
                            break;
                        default: r1 = Re.LowLevelLibraryEnumerateResult.EnumerateNotFound; break;
                    }
                    break;
                }
                default: break;
            }

            // Only EnumerateFind parses addresses; any other result sets errorCode and returns an
            // empty list.
            if (r1 == Re.LowLevelLibraryEnumerateResult.EnumerateFind)
            {
                foreach (String devstring in addresses)
                {
                    // Upper-casing lets the prefix checks below match names in any letter case.
                    String Addr = devstring.ToUpper();
                    // Strings that give no protocol mode for this protocol class are skipped.
                    Re.ProtocolMode PM = Rs.SmartConst.GetProtocolModeForCommonSmartDevice(proto, Addr);
                    if (PM != Re.ProtocolMode.NOTHING)
                    {
                        // Devices default to the USB hardware class; only BluetoothAndroid mode
                        // gives CL_BT.
                        H.HardwareClassID HW = H.HardwareClassID.CL_LOWLVL_USB;
                        if (PM == Re.ProtocolMode.BluetoothAndroid)
                            HW = H.HardwareClassID.CL_BT;
                        // Set from DeviceMode again, so Bt122 gives CL_Bt122 and every other mode
                        // CL_SmartCL.
                        H.ProtocolClassID pro = H.ProtocolClassID.CL_SmartCL;
                        if (DeviceMode == Re.LowLevelDeviceMode.Bt122)
                            pro = H.ProtocolClassID.CL_Bt122;

                        var descr = new DeviceDescription(HW, pro, PM);

                        if(descr.Resource!=null)
                            descr.Resource.Vendor = CommonData.VendorID.VID_BlueGiga;
                        // Both fields start null so a string without '|' parts leaves the device
                        // with no address, and Connect will then refuse it with
                        // OpenTargetParseFail.
                        descr.Address = null;
                        descr.SignalStrength = null;

                        // Strings have the form name|address|signal: "A|B|C" gives LLadr "A",
                        // Address "B", SignalStrength "C"; a blank third part keeps SignalStrength
                        // null, and a string without '|' keeps the whole string as LLadr.
                        var splitter = Addr.Split('|');
                        string LLadr = Addr;

                        if (splitter.Length > 1)
                        {
                            LLadr = splitter[0];
                            descr.Address = splitter[1];
                            if (splitter.Length > 2)
                            {
                                string r = splitter[2];
                                if (!String.IsNullOrWhiteSpace(r))
                                {
                                    descr.SignalStrength = r;
                                }
                            }
                        }

                        // Откуда берется серийный номер? Тут два варианта...
                        if (Addr.StartsWith("MTSR") || Addr.StartsWith("MITSARBT") 
                                || Addr.StartsWith("MBFB") || Addr.StartsWith("SBCI"))
                        {
                            // Вар.1 - мы имеем: MTSR1XXXXXXXXXXXXXXXXXXXXXXXXX
                            string SNNumber = "";
                            // The prefix test uses the full Addr but the serial is cut from LLadr
                            // after its fifth character, e.g. "MTSR112345" gives SNNumber "12345";
                            // five or fewer characters give an empty serial.
                            if (LLadr.Length > 5)
                                SNNumber = LLadr.Substring(5, LLadr.Length - 5);
                            string SNPattern = LLadr;
                            // The first five characters pick the prefix, e.g. "MTSR1..." gives
                            // "1733"; a shorter LLadr is used whole.
                            if (SNPattern.Length > 4)
                                SNPattern = SNPattern.Substring(0, 5);
                            // Stays empty when no pattern matches, as for names starting
                            // "MITSARBT".
                            string VSN_prefix = "";
                            if (SNPattern.StartsWith("MTSR0"))
                                VSN_prefix = "1990";
                            else if (SNPattern.StartsWith("MTSR1"))
                                VSN_prefix = "1733";
                            else if (SNPattern.StartsWith("MTSR2"))
                                VSN_prefix = "1734";
                            else if (SNPattern.StartsWith("SBCI0"))
                                VSN_prefix = "6950";
                            else if (SNPattern.StartsWith("SBCI1"))
                                VSN_prefix = "6960";
                            else if (SNPattern.StartsWith("SBCI2"))
                                VSN_prefix = "6980";
                            else if (SNPattern.StartsWith("SBCI3"))
                                VSN_prefix = "6951";
                            else if (SNPattern.StartsWith("SBCI4"))
                                VSN_prefix = "6961";
                            else if (SNPattern.StartsWith("SBCI5"))
                                VSN_prefix = "6981";
                            else if (SNPattern.StartsWith("MBFB0"))
                                VSN_prefix = "5200";
                            else if (SNPattern.StartsWith("MBFBG"))
                                VSN_prefix = "5972";
                            else if (SNPattern.StartsWith("MBFB1"))
                                VSN_prefix = "5201";
                            else if (SNPattern.StartsWith("MBFB2"))
                                VSN_prefix = "5202";
                            descr.DriverName = LLadr;
                            // Vendor, prefix and the cut digits go to ValidateSerialNumberFull,
                            // which builds the stored serial number.
                            descr.DriverSerialNumber = Resource_Base.ValidateSerialNumberFull(CommonData.VendorID.VID_BlueGiga,
                                    VSN_prefix, SNNumber);
                        }
                        else
                        {
                            // Вар.2 - серийный номер в конце строки
                            descr.DriverName = LLadr;
                            // For other names the serial is taken from the trimmed driver name by
                            // ExtractSerialNumber.
                            descr.DriverSerialNumber = DeviceDescription.ExtractSerialNumber(descr.DriverName.Trim());
                        }

                        descriptions.Add(descr);
                    }
                }
            } // if (r1 == 1)
            else
            {
                // Failure results, including the refined module and adapter ones, become the core
                // error code.
                errorCode = H.LowLevel.LowLevel_LibraryWrapper.EnumerateResultToCoreErrorCode(r1);
            }
            return descriptions;
        }

        public override Boolean Connect()
        {
            // The address only exists if enumeration found a second '|' field or the caller set
            // it.
            if(String.IsNullOrEmpty(Description.Address))
            {
                ErrorCode = CoreErrorCode.OpenTargetParseFail;
                return false;
            }

            // Желательно исключить зависания
            ID = -1;

            var r1=Description.Resource;
            var DataRate = Description.DataRate;

            // The data rate from the description is applied before connecting.
            H.LowLevel.LowLevel_LibraryWrapper.SetDataRate((Int32)DeviceMode, (Int32)DataRate);

            var DevAddr = Description.Address;

            // The library writes the new handle into ffA; -2 is only the starting value.
            var ffA = -2;
            var bSucceed = H.LowLevel.LowLevel_LibraryWrapper.CommonAddressConnect((Int32)DeviceMode, DevAddr, ref ffA);
            if(!bSucceed)
            {
                ErrorCode = H.LowLevel.LowLevel_LibraryWrapper.GetCoreErrorCode(DeviceMode, ID);
            }

            // ID takes the library's handle whether or not the connect succeeded.
            ID = ffA;

            if(bSucceed)
            {
                String adapterSn = "";
                Int32 adapterDr = 255;
                // A zero result means the adapter parameters were read; only then does the
                // description get the adapter serial, the handle as LL_ID and the data rate the
                // adapter reports, otherwise it keeps its earlier values.
                if (H.LowLevel.LowLevel_LibraryWrapper.GetAdapterParameters((Int32)DeviceMode, ID,
                    ref adapterSn, ref adapterDr) == 0)
                {
                    Description.AdapterSerialNumber = adapterSn;
                    Description.LL_ID = ID;
                    Description.DataRate = (Re.LowLevelConnectionDataRate)adapterDr;
                }
            }

            return bSucceed;
        }

        public override Boolean Disconnect()
        {
            // ID is cleared before closing, so the object reads as disconnected even if the close
            // fails; the saved handle is still used to look up the error.
            int ToDisconnect = ID;
            ID = -1;
            if (! H.LowLevel.LowLevel_LibraryWrapper.CommonDisconnect((Int32)DeviceMode, ToDisconnect))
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

            // The in-buffer flag goes before the out-buffer flag, and true is returned whatever
            // the library does.
            H.LowLevel.LowLevel_LibraryWrapper.PurgeDevice((Int32)DeviceMode, ID, ClearInBuffer ? 1 : 0, ClearOutBuffer ? 1 : 0);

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
