using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Reads one two-byte channel entry: the high nibble of the first byte selects the channel and
    /// the low nibble with the next byte forms a 12-bit value.
    /// </summary>
    internal class ACPextractor : DatagramExtractor
    {
        internal override void Extract(Stack<byte> Data, FTDI_Pulse_DataCache DataStorage)
        {
            // A short stack is dropped entirely so the caller's loop stops.
            if (Data.Count < 2)
            {
                Data.Clear();
                return;
            }
            byte B1 = Data.Pop();
            short B = Data.Pop();
            B |= (short)((B1 & 0xF) << 8);

            switch (B1 >> 4)
            {
                case 0: // CH1: LSB 2 байта – ответ на команду trend PARAM_SPO2_VAL(5)
                case 1: // CH1: LSB 2 байта – ответ на команду trend PARAM_HBPULSE_VAL(20)
                case 2: // CH1: LSB 2 байта – ответ на команду trendPARAM_EEG_0_FREQ_VAL(30)
                case 3: // CH1: LSB 2 байта – ответ на команду trend PARAM_EEG_0_AMP_VAL(31)
                case 4: // CH1: LSB 2 байта – ответ на команду trend ACCELERATION(35) PARAM_ACCEL_X_POS_ NEG_0(36)
                case 5: // CH2: LSB 2 байта – ответ на команду trendPARAM_ ACCEL_X_POS_NEG _1(37)
                    break;

                case 6: // CH2: LSB 2 байта – ответ на команду trendPARAM_ BAT_VAL(40)
                    {
                        // Only channel 6 is kept; dividing by 10 scales the raw value, e.g. 975
                        // becomes 97.
                        short ResultingBatteryLevel = (short)(B / 10);
                        DataStorage.BatteryLevel = ResultingBatteryLevel;
                    }
                    break;

                case 7: // CH2: LSB 2 байта – ответ на команду trend PARAM_IMP_A_VAL(41)
                case 8: // CH2: LSB 2 байта – ответ на команду trend PARAM_IMP_B_VAL(42)
                case 9: // CH2: LSB 2 байта – ответ на команду trend PARAM_IMP_C_VAL(43)
                case 10: // CH2: LSB 2 байта – ответ на команду trend PARAM_IMP_GND_VAL(44)
                case 11: // INPUT: LSB 2 байта – ответ на команду trend PARAM_SENSOR_VAL(50)
                    break;

                default:
                    break;
            }
        }
    }
}
