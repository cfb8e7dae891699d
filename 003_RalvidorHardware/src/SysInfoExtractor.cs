/*
 * Consumes a three-byte system-information entry, a code byte followed by a signed value, without
 * storing anything in the cache.
 */
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    internal class SysInfoExtractor : DatagramExtractor
    {
        internal override void Extract(Stack<byte> Data, FTDI_Pulse_DataCache DataStorage)
        {
            if (Data.Count < 3)
            {
                Data.Clear();
                return;
            }
            byte B1 = Data.Pop();
            byte low = Data.Pop();
            int B = low;
            byte high = Data.Pop();
            // Sign-magnitude value: the low byte plus seven bits of the high byte, with the high
            // byte's top bit as the sign; low 0x10 and high 0x81 give -272.
            B |= ((high & 0x7F) << 8);

            bool negative = (high & 0x80) == 0x80;
            if (negative) { B = -B; }
            switch (B1)
            {
                case 0xF0: //  ACPSTART
                    break;
                case 0xF1: // RPM_RDYDELTA_INIT
                    break;
                case 0xF2: //  TRD_INIT
                    break;
                case 0xF3: //  MAIN_SENSOR_FAIL
                    break;
                case 0xF4: // ADC16_SENSOR_FAIL
                    break;
                case 0xF5: // CARDIOMONITOR_INVALID
                    break;
            }
        }
    }
}
