/*
 * Decodes register entries, each a two-byte pair: the first byte, from 0xE0 to 0xEF, selects the
 * parameter and the second carries its value. Range checks zero out implausible readings before
 * they are stored in the cache, and codes with no handler are still consumed.
 */
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    internal class RegisterExtractor : DatagramExtractor
    {
        internal override void Extract(Stack<byte> Data, FTDI_Pulse_DataCache DataStorage)
        {
            // With fewer than two bytes, the rest of the datagram is dropped.
            if (Data.Count < 2)
            {
                Data.Clear();
                return;
            }

            byte B1 = Data.Pop();
            byte B = Data.Pop();
            switch (B1)
            {
                case 0xE0: // PARAM_HBPULSE_VAL
                    {
                        //Autocorrection...
                        if (B < 20 || B > 250) { B = 0; }
                        DataStorage.HeartbeatsPerMinute = B;
                    }
                    break;

                case 0xE1: // PARAM_SPO2_VAL
                    {
                        //Autocorrection...
                        if (B < 20 || B > 100) { B = 0; }
                        DataStorage.Oxymetry = B;
                    }
                    break;

                case 0xE2: // PARAM_DEVICE_CONFIG
                    {
                        ExtractDeviceConfig(B,DataStorage);
                    }
                    break;

                case 0xEB: // PARAM_BATTERY_PARAM
                    //Autocorrection...
                    if (B < 0 || (B < 0xFF && B > 100)) { B = 0; }                          
                    DataStorage.BatteryLevel = B;
                    break;

                case 0xEC: // PARAM_WARNING_STATUS
                    {
                        // Only bit 7 is read; it sets PowerLost, and nothing here clears it.
                        if ((B & 0x80) == 0x80)
                        {
                            DataStorage.PowerLost = true;
                        }
                    }
                    break;

                case 0xEF:
                    ExtractTrends(B);
                    break;

                // These codes are consumed without effect.
                case 0xE3:
                case 0xE4:
                case 0xE5:
                case 0xE6:
                case 0xE7:
                case 0xE8:
                case 0xE9:
                case 0xEA:
                case 0xED:
                case 0xEE:
                    break;
            }
        }

        private void ExtractDeviceConfig(byte Data, FTDI_Pulse_DataCache DataStorage)
        {
            // Each of the eight bits maps to one flag, from bit 0 to VTYPE_DEV up to bit 7 to
            // RESERVED_2; 0x05 sets VTYPE_DEV and ENABLE_TRENDS.
            DataStorage.VTYPE_DEV =				    (Data & 0x01) == 0x01;
            DataStorage.EXTERNAL_CLOCK =			(Data & 0x02) == 0x02;
            DataStorage.ENABLE_TRENDS =				(Data & 0x04) == 0x04;
            DataStorage.ENABLE_FRAM =				(Data & 0x08) == 0x08;
            DataStorage.ENABLE_BLUETOOTH =			(Data & 0x10) == 0x10;
            DataStorage.SEND_12BIT_AMPLITUDE =		(Data & 0x20) == 0x20;
            DataStorage.RESERVED_1 =				(Data & 0x40) == 0x40;
            DataStorage.RESERVED_2 =				(Data & 0x80) == 0x80;
        }

        private void ExtractTrends(byte Data)
        {
            switch (Data)
            {
                case 0: // general data like interval, buffer size etc
                    break;
                case 1: // version
                    break;
                case 2: // ADC 
                    break;
                case 3: // WARNING
                    break;
                case 4: // trends data
                    break;
                case 5: //spo data 
                    break;
            }
        }
    }
}
