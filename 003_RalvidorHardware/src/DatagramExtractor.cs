/*
 * Base for extractors that pop one entry from a datagram body.
 */
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    internal abstract class DatagramExtractor
    {
        internal abstract void Extract(Stack<byte> Data, FTDI_Pulse_DataCache DataStorage);
    }
}
