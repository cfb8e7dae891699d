/*
 * Implements the byte-level transport of a Smart device core on top of LowLevel_LibraryWrapper,
 * addressing one open connection by DeviceMode and ID. Read fills receivebuffer and can append to
 * the shared fifo, GetAvailableForRead polls the waiting byte count, and CheckAvailableData chains
 * the two into one status. Every transfer method refuses to run while ID equals INVALID_ID, so a
 * subclass must set DeviceMode and a valid ID when connecting. Failures are reported through the
 * inherited error code, not exceptions.
 */
using System;

using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using Ralvidor.Hardware.LowLevel;

namespace Ralvidor.Hardware.Protocol.Smart
{
    /// <summary> Core of device </summary>
    internal class SmartCoreLowLevelBase : SmartCoreBase
    {
        #region Public data

        public LowLevelDeviceMode DeviceMode { get; protected set; }
        public int ID { get; protected set; }
        #endregion

        /// <summary>
        /// These timeouts are passed unchanged to the wrapper's read, write and poll calls; Purge
        /// uses its own fixed values instead.
        /// </summary>
        private int ReadTimeOut = 1000;
        private int WriteTimeOut = 1000;
        private int PollTimeOut = 50;

        /// <summary>
        /// ID of no connection; the wrapper also takes -1 as a connection never opened.
        /// </summary>
        public const int INVALID_ID = -1;
        /// <summary>
        /// Placeholder for a byte count not read yet.
        /// </summary>
        protected const int INT32_INVALID = int.MinValue;

        public SmartCoreLowLevelBase() : base()
        {
            ID = INVALID_ID;
            DeviceMode = LowLevelDeviceMode.None;
        }

        #region Overriden Read() / Write() / Purge() / GetAvailableForRead() / CheckAvailableData() members

        /// <summary>
        /// Reads at most TargetByteCount bytes through a pinned pointer to receivebuffer, so
        /// callers must not ask for more than its length. Returns the count read, or 0 on both
        /// timeout and failure; callers tell these apart by the error code.
        /// </summary>
        protected override unsafe int Read(uint TargetByteCount, bool TransferToFIFO)
        {
            if (receivebuffer == null) return 0;
            if (ID == INVALID_ID) { errorCode = CoreErrorCode.ReadFail; return 0; }
            int readBytes = 0;
            fixed (byte* receiveBufferPointer = &receivebuffer[0])
            {
                readBytes = LowLevel_LibraryWrapper.ReadFromDevice((int)DeviceMode, ID, receiveBufferPointer, (int)TargetByteCount, ReadTimeOut);
                if (TransferToFIFO == true)
                {
                    if (readBytes > 0)
                    {
                        // Only a positive count is copied into the fifo; a false result from
                        // fifo.Write is recorded but does not change the returned count.
                        if (fifo.Write(receivebuffer, readBytes) == false)
                        {
                            ErrorCode = CoreErrorCode.VirtualFIFOCollapse;
                        }
                    }
                }
                if (readBytes < 0)
                {
                    ErrorCode = LowLevel_LibraryWrapper.GetCoreErrorCode(DeviceMode, ID); return 0;
                }
            }
            return readBytes;
        }

        /// <summary>
        /// Succeeds only when the wrapper reports exactly Count bytes sent; a short write is a
        /// failure that carries the wrapper's error code.
        /// </summary>
        public override unsafe bool Write(byte[] buffer, int Count)
        {
            if (ID == INVALID_ID) { errorCode = CoreErrorCode.WriteFail; return false; }
            int writtenBytes = -1;
            if (buffer != null)
            {
                fixed (void* bufferPointer = buffer)
                {
                    writtenBytes = LowLevel_LibraryWrapper.SendToDevice((int)DeviceMode, ID, bufferPointer, Count, WriteTimeOut);
                }
            }
            if (writtenBytes == Count) return true;
            ErrorCode = LowLevel_LibraryWrapper.GetCoreErrorCode(DeviceMode, ID); return false;
        }
        /// <summary>
        /// Drains pending input by polling once and, if bytes are waiting, reading up to 64 KiB
        /// into a scratch buffer that is then dropped. Anything beyond that one read stays pending.
        /// Returns true regardless of what the wrapper reports.
        /// </summary>
        public override unsafe bool Purge(bool ClearFIFO, bool ClearInBuffer, bool ClearOutBuffer)
        {
            // ClearOutBuffer parameter not used here because Write function operates through LowLevel_LibraryWrapper only
            // ClearInBuffer parameter not used here because Read function operates through LowLevel_LibraryWrapper only
            if (ClearFIFO && (fifo != null))
            {
                fifo.Clear();
            }
            // Flushing Receive buffer
            int FlushBufferSize = 65536;
            byte[] FlushBuffer = new byte[FlushBufferSize];
            // find all available bytes to receive
            int Available = LowLevel_LibraryWrapper.PollDevice((int)DeviceMode, ID, 10);
            if (Available > 0)
            {
                fixed (byte* bufferPointer = &FlushBuffer[0])
                {
                    int targetByteArraySize = FlushBufferSize;
                    int readBytesCount = LowLevel_LibraryWrapper.ReadFromDevice((int)DeviceMode, ID, bufferPointer, targetByteArraySize, 1000);
                }
            }
            return true;
        }


        /// <summary>
        /// Returns 0 both when nothing is waiting and when polling fails, so the error code is the
        /// only way to tell them apart.
        /// </summary>
        protected override int GetAvailableForRead()
        {
            if (ID == INVALID_ID) { errorCode = CoreErrorCode.AvailableFail; return 0; }
            int AvailableBytes = LowLevel_LibraryWrapper.PollDevice((int)DeviceMode, ID, PollTimeOut);
            if (AvailableBytes >= 0)
            {
                return AvailableBytes;
            }
            ErrorCode = LowLevel_LibraryWrapper.GetCoreErrorCode(DeviceMode, ID); return 0;

        }

        /// <summary>
        /// Maps one poll-and-read cycle to a status. InvalidCoreSetting means the error code is set
        /// after polling; this includes a code left by an earlier call, because it is not cleared
        /// here. The other results are ReadError when the read sets the code, TimeoutReadResult for
        /// a 0-byte read, NothingAvailable when none are waiting, and DataAvailable after a
        /// successful read.
        /// </summary>
        protected override GetAvailableStatus CheckAvailableData()
        {
            int availableByteCount = GetAvailableForRead();
            if (errorCode != CoreErrorCode.Nothing)
            {
                return GetAvailableStatus.InvalidCoreSetting;
            }

            GetAvailableStatus res = GetAvailableStatus.DataAvailable;
            if (availableByteCount > 0)
            {
                int readBytes = INT32_INVALID;
                uint receiveBufferByteCount = (uint)receivebuffer.Length;
                uint targetByteCount = (uint)(availableByteCount);
                targetByteCount = (uint)receivebuffer.Length;
                if (targetByteCount > receiveBufferByteCount) targetByteCount = receiveBufferByteCount;
                // The read appends what arrives to the fifo, so consumers take the data from
                // there, not from readBytes.
                readBytes = Read(targetByteCount, true);
                if (errorCode != CoreErrorCode.Nothing)
                {
                    return GetAvailableStatus.ReadError;
                }

                if (readBytes < 0)
                {
                    res = GetAvailableStatus.InvalidCoreSetting;
                }
                else if (readBytes == 0)
                {
                    res = GetAvailableStatus.TimeoutReadResult;
                }
            }
            else
            {
                res = GetAvailableStatus.NothingAvailable;
            }
            return res;
        }



        #endregion

    /// <summary>
    /// Sends GetStatus and accepts only a confirm or device-info reply. The link counts as alive
    /// only for a PacketInfoEx whose DeviceID equals Description.Resource.Version; any other reply
    /// yields false.
    /// </summary>
    public override Boolean Ping()
        {
            _ = DebugMode;
            if (ID == INVALID_ID)
            {
                _ = DebugMode;
                errorCode = CoreErrorCode.AvailableFail; return false;
            }
            IsPacketValid checkPingAcknownledge = delegate (IThreadablePacket p_)
            {
                return PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.Device);
            };

            PacketBase receivedPacket = ExecuteCommand_(SmartConst.DeviceCommand.GetStatus, null, checkPingAcknownledge, true, true, 3000, 3);
            PacketInfoEx pInfoEx = receivedPacket
            as PacketInfoEx;
            if (pInfoEx != null)
            {
                if (pInfoEx.DeviceID == Description.Resource.Version)
                {
                    _ = DebugMode;
                    return true;
                }
                PacketConfirm pConfirm = receivedPacket
                    as PacketConfirm;
                if (pConfirm != null)
                {
                    if (pConfirm.Status == SmartConst.ConfirmStatus.Error)
                    {
                        return false;
                    }
                }
                _ = DebugMode;
            }
            _ = DebugMode;
            return false;
        }
    }
}
