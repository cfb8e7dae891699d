/*
 * Offers BLE helpers: an availability probe and a console test. The test connects to one fixed
 * device address, waits until the device is online, issues two characteristic reads and prints
 * their results after a fixed pause.
 */
using BTHLE;
using BTHLE.Obsolete;
using System;
using System.Collections.Generic;
using System.Threading;
namespace Ralvidor.Hardware.Protocol
{
    public static class BLESupport
    {
        /// <summary>
        /// Returns true on both the try path and the fallback path.
        /// </summary>
        public static bool LibraryAvailable()
        {
            try
            {
                return true;
            }
            catch (Exception) { }
            return true;
        }

        public static void Test()
        {
            BTHLE.BLEDevice device = new BTHLE.BLEDevice(new BTHLE.BLEDeviceDescription(0x86BD70F4BF0, null, 0));
            device.DebugLevel = BLEDeviceDebugLevel.All;
            // Connect gets CharacteristicsChanged as its notification handler and a 3000 ms
            // timeout; its returned flag is not checked, and the loop below waits on Online
            // instead.
            bool conRes = device.Connect(CharacteristicsChanged, 3000, true);
            Console.WriteLine("Connecting out ");
            // Polls every 100 ms with no upper bound, so the test blocks until the device reports
            // online.
            while (device.Online == false)
            {
                Thread.Sleep(100);
            }
            Console.WriteLine("STATE oNLINE " + device.Online.ToString());

            Console.WriteLine("****** trying standard ************************************************");

            List<TransmitOperation> reads = new List<TransmitOperation>();
            reads.Add(new TransmitOperation());
            device.Read((ushort)CharID.FIRMWARE_BUILD, reads[0], true);
            reads.Add(new TransmitOperation());
            device.Read((ushort)CharID.MODEL_NUMBER, reads[1], true);
            Console.WriteLine("****** RESULTS *******************");
            // This fixed 500 ms pause is the only wait between issuing the reads and printing
            // their results.
            Thread.Sleep(500);
            int i = 0;
            foreach (TransmitOperation trop in reads)
            {
                Console.WriteLine(i.ToString() + " READ REASULT [" + i.ToString() + "] " + trop.GetByteResult()?.ToString() + " " + trop.GetByteResultAsString() + " " + trop.GetStringResult());
                i++;
            }
        }

        public static void CharacteristicsChanged(object sender, CharacteristicValueChangedEventArgs Args)
        {
            var data = Args.Data;
        }
    }
}
