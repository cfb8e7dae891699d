/*
 * Wraps the BTHLEFW Bluetooth LE library for the hardware layer. It checks that the library can be
 * loaded, scans for nearby devices, waits for a device to come online and sorts error states into
 * connection errors or not. Enumerate creates a discovery object, starts a scan, polls its error
 * state until the state settles or a timeout passes, then stops and disposes the scanner and maps
 * the final state to a result. All waiting blocks the calling thread with Thread.Sleep polling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Windows.Forms;


using BTHLEFW;

namespace Ralvidor.Hardware
{
    static class BLECommon
    {
        const string LibraryName = "BTHLEFW.dll";

        /// <summary>
        /// This is counted only after the fixed one-second pause in Enumerate, so a scan can take
        /// about six seconds in total.
        /// </summary>
        const int ListTimeOut = 5000; //ms
        const BLEScanMode ScanMode = BLEScanMode.BLE_DISCOVERY_SCAN;
        const int WaitForConnectionTimeOut = 3000;

        /// <summary>
        /// The library type is used in a separate method, so a failure to load the assembly is
        /// thrown at the call inside the try in LibraryAvailable, not when LibraryAvailable itself
        /// is compiled.
        /// </summary>
        static void AccessObject()
        {
            var temp = new BLEDiscovery(BLEScanMode.Unknown);
        }

        /// <summary>
        /// Any exception while creating a discovery object shows a message box and gives false.
        /// </summary>
        public static bool  LibraryAvailable()
        {
            try
            {
                AccessObject();

                return true;
            }
            catch(Exception )
            {
                MessageBox.Show("CHCK BLE FAIL");
            }
            return false;
        }

        internal static BLEEnumerateResult Enumerate(List<BLEDeviceDescription> DevList)
        {
            var result = BLEEnumerateResult.Unknown;

            // The caller's list is emptied first, so it only ever holds devices from this scan.
            DevList.Clear();

            var scanner = (BLEDiscovery)null;
            try
            {
                scanner = new BLEDiscovery(ScanMode);
                scanner.ScanStart();
                Thread.Sleep(1000);

                var sw = new Stopwatch();
                sw.Restart();

                // The loop ends once the state leaves Searching and Unknown, or after 5000 ms.
                // After a timeout the state is still one of those two values.
                while (scanner.ErrorState == BLEErrorState.Searching
                    || scanner.ErrorState == BLEErrorState.Unknown)
                {
                    if (sw.ElapsedMilliseconds > ListTimeOut) break;
                    Thread.Sleep(20);
                }
                
                scanner.ScanStop();

                if (scanner.ErrorState == BLEErrorState.OK)
                {
                    var list = scanner.GetDetectedDevices();
                    // A null list leaves the result as Unknown even though the scan state is OK.
                    if (list != null)
                    {
                        foreach (var item in list)
                        {
                            DevList.Add(item);
                        }

                        result = BLEEnumerateResult.OK;
                    }
                }
                else
                    switch (scanner.ErrorState)
                    {
                        // States not listed here leave the result as Unknown. A scan that timed
                        // out while still Searching gives EnumerateFail. One that timed out while
                        // Unknown never enters this switch and stays Unknown.
                        case BLEErrorState.WinRTAdapterWatcherStartFail:
                        case BLEErrorState.WinRTAdapterWatcherStopFail:
                            result = BLEEnumerateResult.AdapterFail;
                            break;

                        case BLEErrorState.ScanStartFail:
                        case BLEErrorState.WrongScanState:
                        

                        case BLEErrorState.ScanNotAvailableErrorState:
                        case BLEErrorState.WinRTScanStatusUnspecified:
                        case BLEErrorState.Searching:
                            result = BLEEnumerateResult.EnumerateFail;
                            break;

                        // Busy1 is reported as a scan that found no devices, not as a failure.
                        case BLEErrorState.Busy1:
                            result = BLEEnumerateResult.EnumerateNoDevices;
                            break;
                    }

            }
            catch (Exception e)
            {
                MessageBox.Show($"Bluetooth LE discovery exception {  e.ToString()   }");
                result = BLEEnumerateResult.EnumerateException;
            }
            finally
            {
                // This runs on every path. The null check covers a constructor that threw before
                // the scanner was assigned.
                scanner?.ScanDispose();
            }

            return result;
        }

        public enum WaitForConnectionResult
        {
            OK, TimeOut, Error, NoDevice
        }

        /// <summary>
        /// Polls every 10 ms for up to 3000 ms. OK, NotOnline and Closed count as still connecting.
        /// Any other state stops the wait and gives Error. A device that is online gives OK only if
        /// its state is also OK.
        /// </summary>
        public static WaitForConnectionResult WaitForConnection(BLEDevice bledevice)
        {
            if (bledevice == null)
                return WaitForConnectionResult.NoDevice;

            var sw = new Stopwatch();
            sw.Restart();

            while (!bledevice.Online)
            {
                if (bledevice.ErrorState != BLEErrorState.OK
                    && bledevice.ErrorState != BLEErrorState.NotOnline
                    && bledevice.ErrorState != BLEErrorState.Closed)
                    break;

                if (sw.ElapsedMilliseconds > WaitForConnectionTimeOut)
                    return WaitForConnectionResult.TimeOut;

                Thread.Sleep(10);
            }

            if (bledevice.ErrorState == BLEErrorState.OK)
                return WaitForConnectionResult.OK;

            return WaitForConnectionResult.Error;
        }

        /// <summary>
        /// Extension method that gives true only for the listed states, None among them. Every
        /// other state, OK included, gives false.
        /// </summary>
        public static bool IsConnectionError(this BLEErrorState ErrorState)
        {
            switch (ErrorState)
            {
                case BLEErrorState.None:
                case BLEErrorState.NotOnline:
                case BLEErrorState.Closed:
                case BLEErrorState.Busy2:
                case BLEErrorState.BusyNoAccess:
                case BLEErrorState.ConnectionLost:
                case BLEErrorState.ConnectFail:

                case BLEErrorState.WinRTError:
                case BLEErrorState.WinRTDeviceNotAccessGranted:
                case BLEErrorState.WinRTGattCommunicationStatusUnreachable:
                case BLEErrorState.WinRTGattCommunicationStatusProtocolError:
                case BLEErrorState.WinRTGattCommunicationStatusAccessDenied:

                case BLEErrorState.WinRTTimeOut:
                case BLEErrorState.WinRTNoServices:
                case BLEErrorState.WinRTNoCharacteristics:

                case BLEErrorState.WinRTRadioStateNotAccessGranted:
                case BLEErrorState.OsNotConforming:

                case BLEErrorState.ConnectExceptionTooMuchConnections:
                case BLEErrorState.ConnectExceptionAccessDenied:
                case BLEErrorState.ConnectExceptionInvalidPointer:
                case BLEErrorState.ConnectExceptionFileNotFound:
                case BLEErrorState.ConnectExceptionGeneralException:
                case BLEErrorState.ConnectExceptionNotSupported:
                case BLEErrorState.ConnectExceptionTimeOut:
                case BLEErrorState.ConnectExceptionDeviceNotFound:
                    return true;
                default:
                    return false;
            }
        }



    }
}
