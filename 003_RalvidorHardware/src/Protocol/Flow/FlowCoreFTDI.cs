/*
 * Connects the FlowCoreBase read, write, purge and byte-count hooks to an FTDI device handle. Each
 * hook passes the handle and the shared errorCode to FTDICommon, so Assign has to be called before
 * any I/O. Read can also copy the received bytes into the FIFO.
 */
using System;
using FTD2XX_NET;

namespace Ralvidor.Hardware.Protocol.Flow
{
    internal class FlowCoreFTDI : FlowCoreBase
    {
        private FTDI ftdi;

        public FlowCoreFTDI()
            : base() { }

        public bool Assign(FTDI ftdi)
        {
            this.ftdi = ftdi;
            return true;
        }

        public void Dismiss()
        {
            ftdi = null;
        }

        /// <summary>
        /// The bytes land in receivebuffer first. They are copied into the FIFO only when
        /// TransferToFIFO is set and at least one byte came in. If that copy fails, errorCode is
        /// set but the read count is still returned.
        /// </summary>
        protected override Int32 Read(UInt32 TargetByteCount, bool TransferToFIFO)
        {
            int readbytes = FTDICommon.Read(ftdi, receivebuffer, TargetByteCount, ref errorCode);
            if (TransferToFIFO && (readbytes > 0))
                if (!fifo.Write(receivebuffer, readbytes))
                    errorCode = CoreErrorCode.VirtualFIFOCollapse;
            return readbytes;
        }

        public override bool Write(byte[] buffer, int Count)
        {
            return FTDICommon.Write(ftdi, buffer, Count, ref errorCode);
        }


        public override bool Purge(bool ClearFIFO = false, bool ClearInBuffer = true, bool ClearOutBuffer = true)
        {
            if (ClearFIFO) fifo.Clear();
            return FTDICommon.Purge(ftdi, ClearInBuffer, ClearOutBuffer, ref errorCode);
        }

        protected override int GetAvailableForRead()
        {
            return FTDICommon.GetAvailableForRead(ftdi, ref errorCode);
        }

        /// <summary>
        /// A plain byte sum from Offset to the end of the buffer, which wraps modulo 2^32. For
        /// example, {0x10, 0xF0, 0x05} with Offset 1 gives 0xF5. Offset at or past the buffer
        /// length gives 0.
        /// </summary>
        protected override UInt32 CalcCRC(byte[] buffer, int Offset)
        {
            int pos;
            UInt32 crc = 0;
            for (pos = Offset; pos < buffer.Length; pos++)
            {
                crc += buffer[pos];
            }
            return crc;
        }
    }
}
