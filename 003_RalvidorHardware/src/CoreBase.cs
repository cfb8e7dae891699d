/*
 * Base for a device core that stores a device description and owns a byte FIFO, a stream-channel
 * factory, an error code, a command counter and an optional in-memory packet log. Create builds
 * these in a fixed order and ends by starting the packet processing loop. Destroy stops the loop,
 * drops the FIFO and writes the log to a file. The transport, enumeration, purge and ping members
 * are virtual and here only return false, zero, null or ERROR, so a subclass supplies the real
 * behaviour.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    internal class CoreBase
    {
        public bool DebugMode;

        /// <summary>
        /// Only CreatePacketLog reads this, during Create, so it must be set before Create for the
        /// log list to exist.
        /// </summary>
        protected bool PacketLogEnabled = false;
        protected int CommandCounter;
        protected CoreErrorCode errorCode;

        /// <summary>
        /// Capacity of 1,048,576 that the parameterless CreateFIFO passes to FIFOBuffer.
        /// </summary>
        const int FIFOLength = 1024 * 1024;
        protected FIFOBuffer fifo;

        protected string PacketLogFileName = "D:\\PacketLog.txt";

        public bool PacketPileMode = true;

        /// <summary>
        /// Set by CheckForRestore; the base version always leaves it false.
        /// </summary>
        public bool Restored { get; protected set; }

        public virtual bool CheckForRestore()
        {
            Restored = false;
            return false;
        }

        public DeviceDescription Description { get; private set; }

        /// <summary>
        /// Name that log lines give the core: the driver name of the device it serves.
        /// </summary>
        public string Username
        {
            // Empty until Create has stored a description.
            get { return Description != null ? Description.DriverName : string.Empty; }
        }

        #region Transactions
        public void ClearCommandCounter()
        {
            CommandCounter = 0;
        }
        #endregion

        #region ConnentableInterface
        /// <summary>
        /// Description is stored first so Username is valid for the rest of setup. The processing
        /// loop starts last, after the FIFO, stream factory, cleared error, zeroed counter and
        /// packet log exist, so an overriding loop finds them ready. Calling Create again replaces
        /// the FIFO and stream factory with new ones.
        /// </summary>
        public virtual void Create(DeviceDescription Description)
        {
            this.Description = Description;
            CreateFIFO();
            CreateStreamFactory();

            ClearError();
            ClearCommandCounter();

            CreatePacketLog();

            StartPacketProcessingLoop();
        }


        /// <summary>
        /// The loop is stopped before the FIFO is cleared and dropped, and the packet log is
        /// written out last.
        /// </summary>
        internal virtual void Destroy(bool Shutdown)
        {
            StopPacketProcessingLoop();
            DestroyFIFO();
            DestroyPacketLog();
        }

        protected virtual void StartPacketProcessingLoop()
        {
        }

        protected virtual void StopPacketProcessingLoop()
        {
        }

        /// <summary>
        /// The default ~0 has every bit set (-1); the base does nothing with it.
        /// </summary>
        public virtual void ClearPacketList(int PacketTypeCode = ~0)
        {
        }

        /// <summary>
        /// The base returns null rather than an empty list, so callers must check for null.
        /// </summary>
        internal virtual List<DeviceDescription> Enumerate()
        {
            return null;
        }

        public virtual bool Connect()
        {
            return false;
        }

        public virtual bool Disconnect()
        {
            return false;
        }

        protected virtual int Read(uint TargetByteCount, bool TransferToFIFO)
        {
            return 0;
        }

        public virtual bool Write(byte[] buffer, int Count)
        {
            return false;
        }
        #endregion

        #region IDevice
        public virtual bool Purge(bool ClearFIFO, bool ClearInBuffer, bool ClearOutBuffer)
        {
            return false;
        }
        #endregion

        #region Read routines
        protected virtual int GetAvailableForRead()
        {
            return 0;
        }

        protected virtual GetAvailableStatus CheckAvailableData()
        {
            return GetAvailableStatus.ERROR;
        }

        /// <summary>
        /// Asks to clear the FIFO and both device buffers at once; the base overload returns false.
        /// </summary>
        public void Purge()
        {
            Purge(true, true, true);
        }
        #endregion

        public CoreErrorCode ErrorCode
        {
            get
            {
                return errorCode;
            }
            protected set
            {
                errorCode = value;
            }
        }
        internal void ClearError()
        {
            errorCode = CoreErrorCode.OK;
        }

        /// <summary>
        /// Tests the argument, which shadows the errorCode field, not the stored error. Returns
        /// true only for the seven PacketParse codes listed, and false for OK and every other code.
        /// </summary>
        public bool IsPacketParseError(CoreErrorCode errorCode)
        {
            switch (errorCode)
            {
                case CoreErrorCode.PacketParse_InsufficentDataLength:
                case CoreErrorCode.PacketParse_InvalidCRC:
                case CoreErrorCode.PacketParse_InvalidData:
                case CoreErrorCode.PacketParse_InvalidLength:
                case CoreErrorCode.PacketParse_InvalidPacketType:
                case CoreErrorCode.PacketParse_StateMachineError:
                case CoreErrorCode.PacketParse_UnsupportedOptionTag:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the FIFO's ScanStart, so it throws NullReferenceException before Create or after
        /// Destroy, while fifo is null.
        /// </summary>
        public long GetStart()
        {
            return fifo.ScanStart;
        }

        #region FIFO
        protected void CreateFIFO()
        {
            CreateFIFO(FIFOLength);
        }

        private void CreateFIFO(int Length)
        {
            fifo = new FIFOBuffer(Length);
        }

        protected void ClearFIFO()
        {
            fifo.Clear();
        }

        /// <summary>
        /// The null check lets Destroy run more than once; the FIFO is cleared before its reference
        /// is dropped.
        /// </summary>
        protected void DestroyFIFO()
        {
            if (fifo != null)
            {
                fifo.Clear();
                fifo = null;
            }
        }

        /// <summary>
        /// 131,072 bytes. Create does not allocate this buffer, so a subclass must call
        /// CreateReceiveBuffer before using receivebuffer.
        /// </summary>
        protected const int ReceiveBufferLength = 128 * 1024;
        protected byte[] receivebuffer;
        protected void CreateReceiveBuffer()
        {
            receivebuffer = new byte[ReceiveBufferLength];
        }
        #endregion

        #region StreamFactory
        public StreamChannelAccumulatorFactory StreamFactory { get; private set; }
        protected void CreateStreamFactory()
        {
            StreamFactory = new StreamChannelAccumulatorFactory();
        }
        #endregion

        #region PacketLog
        protected List<string> PacketLog;
        /// <summary>
        /// The list exists only when logging was enabled at Create; otherwise it stays null and
        /// DestroyPacketLog does nothing.
        /// </summary>
        private void CreatePacketLog()
        {
            if (PacketLogEnabled)
                PacketLog = new List<string>();
        }

        /// <summary>
        /// Writes the collected lines to PacketLogFileName, replacing the file, but only when there
        /// is at least one line. The list is then replaced by an empty one rather than null, so a
        /// later Destroy writes nothing.
        /// </summary>
        private void DestroyPacketLog()
        {
            if (PacketLog != null)
            {
                if (PacketLog.Count > 0)
                {
                    File.WriteAllLines(PacketLogFileName, PacketLog);
                }
                PacketLog = new List<string>();
            }
        }
        #endregion

        #region Packet Debug
        /// <summary>
        /// Writes each byte as two uppercase hex digits plus a space. Count 0 means the whole
        /// buffer, otherwise the first Count bytes, so {0x0A, 0xFF} gives "0A FF ". A null buffer
        /// gives an empty string, and a Count larger than the buffer throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected string PrintBuffer(byte[] buf, int Count = 0)
        {
            var sb = new System.Text.StringBuilder();
            if (buf != null)
            {
                if (Count == 0)
                {
                    foreach (byte b in buf)
                    {
                        sb.Append(b.ToString("X2"));
                        sb.Append(" ");
                    }
                }
                else
                {
                    for (int i = 0; i < Count; i++)
                    {
                        sb.Append(buf[i].ToString("X2"));
                        sb.Append(" ");
                    }
                }
            }
            return sb.ToString();
        }

        protected void Print(byte[] buf)
        {
        }
        #endregion


        /// <summary>
        /// The base always returns false; a subclass overrides it.
        /// </summary>
        public virtual bool Ping()
        {
            return false;
        }
    }
}
