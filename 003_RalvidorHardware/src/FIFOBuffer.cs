/*
 * Ring buffer of bytes addressed by absolute positions: ByteStart and ByteStop act as ever-growing
 * counters, and each access maps a position into the array with modulo Length. Write appends at
 * ByteStop. Readers move ScanStart themselves, and the getters read any position without consuming
 * it, wrapping across the end of the array.
 */
using System.Text;

namespace Ralvidor.Hardware
{
    internal class FIFOBuffer
    {
        protected long ByteStart;
        protected long ByteStop;
        protected byte[] FIFO;
        protected int Length;

        internal long ScanStart
        {
            get { return ByteStart; }
            set { ByteStart = value; }
        }
        internal long ScanStop
        {
            get { return ByteStop; }
            set { ByteStop = value; }
        }

        public FIFOBuffer(int Length)
        {
            // Capacity is rounded down to a multiple of 16, so 1000 becomes 992.
            this.Length = (Length / 16) * 16;
            FIFO = new byte[this.Length];
            ByteStart = 0;
            ByteStop = 0;
        }

        public void Clear()
        {
            ByteStart = 0;
            ByteStop = 0;
        }

        public bool Write(byte[] data, int BytesCount)
        {
            bool RebootSignal = false;
            long NewStop = ByteStop + BytesCount;
            // The write goes ahead even when unread bytes would exceed capacity; the oldest unread
            // bytes are overwritten and false is returned.
            if ((NewStop - ByteStart) > Length)
            {
                RebootSignal = true;
            }
            for (int i = 0; i < BytesCount; i++)
            {
                int position = (int)((ByteStop + i) % Length);
                FIFO[position] = data[i];
            }
            ByteStop += BytesCount;
            if (RebootSignal)
            {
                return false;
            }
            return true;
        }

        public long AvailableBytes
        {
            get
            {
                return ByteStop - ByteStart;
            }
        }

        public string ShowBytes(long posstart, long posstop)
        {
            StringBuilder OutStr = new StringBuilder();
            // Each byte becomes two hex digits and a space, so three bytes give nine characters.
            for (int i = 0; i < (posstop - posstart); i++)
            {
                int position = (int)((posstart + i) % Length);
                OutStr.AppendFormat("{0:X2} ", FIFO[position]);
            }
            return OutStr.ToString();
        }
        public byte[] GetBYTES(long pos, int Count)
        {
            byte[] A = new byte[Count];
            for (int i = 0; i < Count; i++)
            {
                A[i] = FIFO[(pos + i) % Length];
            }
            return A;
        }

        public byte GetBYTE(long pos)
        {
            return FIFO[(pos) % Length];
        }

        public ushort GetWORD(long pos)
        {
            // Little-endian: the bytes 0x34 then 0x12 give 0x1234.
            return (ushort)(FIFO[pos % Length] + (FIFO[(pos + 1) % Length] << 8));
        }

        public uint GetDWORD(long pos)
        {
            // Little-endian over four bytes, with each index wrapped on its own, so a value may
            // straddle the end of the array.
            return (uint)(FIFO[pos % Length] + (FIFO[(pos + 1) % Length] << 8) + (FIFO[(pos + 2) % Length] << 16) + (FIFO[(pos + 3) % Length] << 24));
        }

        public override string ToString()
        {
            StringBuilder OutStr = new StringBuilder();
            // Produces "start - stop = available TOTAL: capacity".
            OutStr.Append(ByteStart);
            OutStr.Append(" - ");
            OutStr.Append(ByteStop);
            OutStr.Append(" = ");
            OutStr.Append(ByteStop - ByteStart);
            OutStr.Append(" TOTAL: ");
            OutStr.Append(FIFO.Length);
                return OutStr.ToString();
        }
    }
}
