/*
 * Handles trend-tagged entries by their first byte. A system-clock marker consumes four more
 * bytes, a trend marker drops the rest of the datagram, and any other marker consumes only itself.
 */
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    internal class TrendExtractor : DatagramExtractor
    {
        internal override void Extract(Stack<byte> Data, FTDI_Pulse_DataCache DataStorage)
        {
            switch (Data.Pop())
            {
                case 0xD0:
                    ExtractSystemClock(Data);
                    break;
                case 0xDC:
                    ExtractTrend(Data);
                    break;
                case 0xDD:
                    ExtractTrend(Data);
                    break;
            }
        }

        private void ExtractSystemClock(Stack<byte> Data)
        {
            // A clock entry with fewer than four bytes after its marker discards the whole
            // remaining body.
            if (Data.Count < 4)
            {
                Data.Clear();
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                Data.Pop();
            }
        }
        private void ExtractTrend(Stack<byte> Data)
        {
            Data.Clear();
            return;
        }
    }
}
