/*
 * Splits the bytes buffered in the FIFO into Nonin packets: single-byte ACK and NAK, framed
 * operation answers, and fixed-length streaming frames whose length depends on the data format
 * last accepted by the device. ParseNextPacket scans from fifo.ScanStart, refilling through
 * CheckAvailableData, and moves ScanStart past bytes it consumes or cannot use. WaitPacket_
 * repeats that scan until a wanted packet arrives, an error is set or time runs out.
 * ExecuteOperation builds a command, sends it through the subclass Write, then waits through
 * GetPacket with one of the static predicates, resending after a NAK.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Nonin;
using System.Windows.Forms;
using Ralvidor.Hardware.Core;

namespace Ralvidor.Hardware.Protocol.Nonin
{
    internal class NoninCoreBase: PerpetuumCoreBase
    {
        public const string NoninDeviceBaseID = "NONIN";
        /// <summary>
        /// Used both as the wait in WaitAndEnlistThreadablePackets and as the pause before
        /// resending after a NAK.
        /// </summary>
        private const int WaitThreadablePacketTimeOut = 10;
        /// <summary>
        /// While fewer than this many bytes are buffered, ParseNextPacket polls the device through
        /// CheckAvailableData. At or above it, parsing works only on what is already in the FIFO.
        /// </summary>
        private const int AvailableLimitMin = 1024;
        int AvailableLimit = AvailableLimitMin;
        /// <summary>
        /// Scratch copy of FIFO bytes. It is replaced by every GetBYTES call and also used for
        /// debug printing.
        /// </summary>
        private byte[] readbuffer;
        /// <summary>
        /// Length in milliseconds of one ParseNextPacket call. Because it is longer than
        /// WaitThreadablePacketTimeOut, a 10 ms wait still gets at least one full scan.
        /// </summary>
        private const int ExtractNextPacketWaitTime = 20;
        /// <summary>
        /// The wait per attempt, and the number of attempts, in ExecuteOperation.
        /// </summary>
        private const int SendOperationTimeOut = 3000;
        private const int SendOperationIterations = 3;

        public NoninCoreBase()
            : base() { CreateReceiveBuffer(); }


        /// <summary>
        /// Starts as Unknown. Only a successful SetDataFormatAndActivation sets it, and
        /// ClearDataFormat resets it; ParseNextPacket reads it to choose the streaming frame
        /// length.
        /// </summary>
        NoninConst.StreamingDataFormat _format = NoninConst.StreamingDataFormat.Unknown;


        // Common subroutines //////////////////////////////////////////

        public static bool PACKET_ACK_OR_NAK(IThreadablePacket p)
        {
            // These predicates are handed to GetPacket as IsPacketValid. A null packet counts as
            // no match in the first three, but PACKET_SIGNALS treats null as a match.
            if (p != null)
            {
                NoninConst.PacketType packetType = (NoninConst.PacketType)p.GetPacketTypeCode();
                return (packetType == NoninConst.PacketType.ACK) || (packetType == NoninConst.PacketType.NAK);
            }
            else return false;
        }

        public static bool PACKET_ANSWER(IThreadablePacket p)
        {
            if (p != null)
                return p.GetPacketTypeCode() == (byte)NoninConst.PacketType.OperationAnswer;
            else return false;
        }

        public static bool PACKET_ANSWER_OR_NAK(IThreadablePacket p)
        {
            if (p != null)
            {
                NoninConst.PacketType packetType = (NoninConst.PacketType)p.GetPacketTypeCode();
                return (packetType == NoninConst.PacketType.OperationAnswer) || (packetType == NoninConst.PacketType.NAK);
            }
            else return false;
        }

        public static bool PACKET_SIGNALS(IThreadablePacket p)
        {
            return (p == null) || p.GetPacketTypeCode() == (byte)NoninConst.PacketType.Streaming;
        }


        ////////////////////////////////////////////////////////////////

        public override bool WaitAndEnlistThreadablePackets()
        {
            // Accepts a packet of any type within 10 ms. The switch has only a default branch, so
            // every packet received is enlisted, and true means one was.
            PacketBase packet = WaitPacket_(NoninConst.PacketType.Unknown, WaitThreadablePacketTimeOut);
            bool flag = false;
            if (packet != null)
            {
                switch (packet.packetType)
                {
                    default:
                        EnlistPacket(packet);
                        flag = true;
                        break;
                }
            }
            return flag;
        }


        /// <summary>
        /// Returns at most one packet per call and returns null when nothing complete is found
        /// within ExtractNextPacketWaitTime. Consumed bytes are removed by advancing
        /// fifo.ScanStart, so the next call resumes right after them.
        /// </summary>
        private PacketBase ParseNextPacket()
        {
            if (fifo == null) return null;

            Stopwatch time = new Stopwatch();
            time.Restart();
            do
            {
                UInt32 availableBytes = (uint)fifo.AvailableBytes;

                //ANALYZE AVAILABLE AND FLAGS
                if (fifo.AvailableBytes < AvailableLimit)
                {
                    // availableBytes is refreshed only on this path. With AvailableLimit or more
                    // bytes already buffered, the value read at the top of the pass is used.
                    GetAvailableStatus code = CheckAvailableData();
                    availableBytes = (uint)fifo.AvailableBytes;

                    if (code == GetAvailableStatus.DeviceError)
                    {
                        if (errorCode == CoreErrorCode.None)
                        {
                            errorCode = CoreErrorCode.AvailableFail;
                        }
                    }
                    else
                        if (code == GetAvailableStatus.Stopped)
                    {
                        // The device reports no flow, so back off for 30 ms before the next pass
                        // instead of spinning.
                        Thread.Sleep(30);
                    }
                    else if (code == GetAvailableStatus.ConnectionTerminatedByRemote)
                    {
                        if (errorCode == CoreErrorCode.None)
                            errorCode = CoreErrorCode.ConnectionTerminated;
                    }

                    // Any recorded error ends the scan at once and the method returns null. Status
                    // codes only overwrite errorCode when it is still None, so the first error is
                    // kept.
                    if (errorCode != CoreErrorCode.None) break;
                }  //if (fifo.AvailableBytes < AvailableLimit)

                // Something Awailable for reading:
                if (availableBytes > 0)
                {
                    // Scanning uses a local cursor. ScanStart is advanced in step with it, so both
                    // stay equal except where a packet is returned.
                    long startPos = fifo.ScanStart;

                    if (DebugMode)
                    {
                        int len = (int)(fifo.ScanStop - fifo.ScanStart);
                        if (len > 0)
                        {
                            readbuffer = fifo.GetBYTES(startPos, len);
                            Print(readbuffer);
                        }
                    }


                    // Each pass classifies the byte at startPos by its value. The branches either
                    // return a packet, break to wait for more bytes, or fall through to the
                    // one-byte skip at the bottom of the loop.
                    while (true)
                    {
                        if (startPos < fifo.ScanStop)
                        {
                            byte val = fifo.GetBYTE(startPos);
                            if (val == (byte)NoninConst.PacketType.ACK)
                            {
                                if (DebugMode) Debug.WriteLine("ACK");
                                fifo.ScanStart++;
                                return new PacketOperationAnswer(NoninConst.PacketType.ACK);
                            }
                            else if (val == (byte)NoninConst.PacketType.NAK)
                            {
                                if (DebugMode) Debug.WriteLine("NAK");
                                // The NAK byte is consumed before the lookahead. A following ACK
                                // is then consumed too, and the pair is reported as a single ACK.
                                fifo.ScanStart++;
                                //special case of result BlueToothConnectionFailure for OpSetBluetoothTimeout operation answer
                                if (startPos + 1 < fifo.ScanStop && (fifo.GetBYTE(startPos + 1) == (byte)NoninConst.PacketType.ACK))
                                {
                                    fifo.ScanStart++;
                                    return new PacketOperationAnswer(NoninConst.PacketType.ACK);
                                }
                                else
                                    return new PacketOperationAnswer(NoninConst.PacketType.NAK);
                            }
                            else if (val == (byte)NoninConst.PacketType.Operation)
                            {
                                if (DebugMode) Debug.WriteLine("Operation packet");

                                NoninConst.PacketType PacketType = NoninConst.PacketType.OperationAnswer;

                                // The opcode and length bytes are read only once both are buffered;
                                // until then the scan stops and waits for more bytes.
                                if (startPos + 3 > fifo.ScanStop) break;
                                // An opcode that fails OperationCodeValid is not framed. The error
                                // is recorded and the scan moves on by one byte.
                                byte opCodeByte = fifo.GetBYTE(startPos + 1);
                                if (NoninConst.OperationCodeValid(opCodeByte))
                                {
                                    NoninConst.OperationCode OpCode = (NoninConst.OperationCode)opCodeByte;
                                    byte len1 = fifo.GetBYTE(startPos + 2);
                                    // The frame is the three header bytes, len1 bytes, and a
                                    // trailing delimiter. For len1 = 2 that is 6 bytes: header
                                    // 0..2, data at 3, checksum at 4 and the 0x03 delimiter at 5.
                                    int packetByteCount = 3 + len1 + 1;
                                    if (startPos + packetByteCount <= fifo.ScanStop)
                                    {
                                        readbuffer = fifo.GetBYTES(startPos, (int)packetByteCount);
                                        if (readbuffer != null)
                                        {
                                            if (readbuffer.Length == packetByteCount)
                                            {
                                                bool checksumOk = true;
                                                byte crc = 0;
                                                // The checksum is checked only for the two
                                                // operational-mode opcodes with a nonzero length. It
                                                // is the byte sum of indices 3 through length-3,
                                                // compared with the byte at length-2. With len1 = 1
                                                // the sum covers no bytes, so the checksum byte must
                                                // be 0.
                                                if ((OpCode == NoninConst.OperationCode.OpDeviceOperationalModeActive
                                                    || OpCode == NoninConst.OperationCode.OpDeviceOperationalModeSleep)
                                                    && len1 > 0)
                                                {
                                                    //ver 4.11 CRC
                                                    for (int i = 3; i < readbuffer.Length - 2; i++)
                                                        crc += readbuffer[i];
                                                    checksumOk = readbuffer[packetByteCount - 2] == crc;
                                                }
                                                if (checksumOk)
                                                {

                                                    // A frame that passes the checksum must also end
                                                    // with 0x03 before it is accepted and removed from
                                                    // the FIFO.
                                                    if (readbuffer[packetByteCount - 1] == 0x03)
                                                    {
                                                        PacketOperationAnswer packet = (PacketOperationAnswer)ExtractPacket(PacketType, readbuffer);
                                                        fifo.ScanStart += packetByteCount;
                                                        return packet;
                                                    }
                                                    else
                                                    {
                                                        // This and the other error branches below do not
                                                        // return. Control reaches the common advance, so
                                                        // only the leading byte is skipped and the scan
                                                        // retries from the next byte.
                                                        ErrorCode = CoreErrorCode.PacketLastDelimiterError;
                                                        Print(readbuffer);
                                                    }
                                                }
                                                else
                                                {
                                                    Print(readbuffer);
                                                    ErrorCode = CoreErrorCode.PacketCheckSumError;
                                                }
                                            }
                                            else
                                            {
                                                ErrorCode = CoreErrorCode.PacketDataRetrieveError;
                                            }
                                        }
                                        else
                                        {
                                            ErrorCode = CoreErrorCode.PacketDataRetrieveError;
                                        }
                                    }
                                    else
                                    {
                                        // The frame is only partly buffered. Leaving the inner
                                        // loop keeps ScanStart on the operation byte, so the whole
                                        // frame is parsed again once more bytes arrive.
                                        break;
                                    }

                                }
                                else
                                {
                                    Print(readbuffer);
                                    ErrorCode = CoreErrorCode.PacketTypeError;
                                }

                            }
                            else if (val >= 0x7F)
                            {
                                // Bytes of 0x7F or more start streaming frames. Their length
                                // depends on DataFormat, and an incomplete frame always breaks to
                                // wait instead of being skipped.
                                if (DataFormat == NoninConst.StreamingDataFormat.TimestampPDF7)
                                {
                                    const int packetByteCount = 5;
                                    if (startPos + packetByteCount <= fifo.ScanStop)
                                    {
                                        readbuffer = fifo.GetBYTES(startPos, packetByteCount);
                                        // Only this format yields a streaming packet. The three
                                        // 4-byte formats below consume their frame and return
                                        // null, so callers such as WaitPacket_ keep waiting.
                                        PacketBase packet = ExtractPacket(NoninConst.PacketType.Streaming, readbuffer);
                                        fifo.ScanStart += packetByteCount;
                                        startPos += packetByteCount;
                                        return packet;
                                    }
                                    else break;
                                }
                                else
                                if (DataFormat == NoninConst.StreamingDataFormat.PARSED_8BIT)
                                {
                                    const int packetByteCount = 4;
                                    if (startPos + packetByteCount <= fifo.ScanStop)
                                    {
                                        readbuffer = fifo.GetBYTES(startPos, packetByteCount);
                                        fifo.ScanStart += packetByteCount;
                                        startPos += packetByteCount;
                                        return null;
                                    }
                                    else break;
                                }
                                else
                                if (DataFormat == NoninConst.StreamingDataFormat.PARSED_TIMESTAMP_SST_VAL_DST_8BIT)
                                {
                                    const int packetByteCount = 4;
                                    if (startPos + packetByteCount <= fifo.ScanStop)
                                    {
                                        readbuffer = fifo.GetBYTES(startPos, packetByteCount);
                                        fifo.ScanStart += packetByteCount;
                                        startPos += packetByteCount;
                                        return null;
                                    }
                                    else break;
                                }
                                else
                                    if (DataFormat == NoninConst.StreamingDataFormat.PARSED_TIMESTAMP_AND_CONTINUOUS_SC_AND_SEARCH_STATUS)
                                    {
                                        const int packetByteCount = 4;
                                        if (startPos + packetByteCount <= fifo.ScanStop)
                                        {
                                            readbuffer = fifo.GetBYTES(startPos, packetByteCount);
                                            fifo.ScanStart += packetByteCount;
                                            startPos += packetByteCount;
                                            return null;
                                        }
                                        else break;
                                    }
                                    else
                                if (DataFormat == NoninConst.StreamingDataFormat.Unknown)
                                {
                                    // With no known format, the scan jumps over consecutive 5-byte
                                    // frames so it can resynchronise. For 12 buffered bytes with
                                    // 0x7F or more at offsets 0, 5 and 10, i stops at 10 because
                                    // 15 exceeds 12. The decrement gives 9, and the common advance
                                    // adds 1, so 10 bytes are skipped and the last two are kept.
                                    int len = (int)(fifo.ScanStop - startPos);
                                    if (len > 0)
                                    {
                                        readbuffer = fifo.GetBYTES(startPos, len);
                                        if (len >= 5)
                                        {
                                            int i = 0;
                                            while ((i < readbuffer.Length) && (readbuffer[i] >= 0x7F) && (i + 5 <= readbuffer.Length))
                                            {
                                                i += 5;
                                            }
                                            i--;
                                            fifo.ScanStart += i;
                                            startPos += i;
                                        }
                                    }
                                }
                                else
                                {
                                    if (DebugMode)
                                        Debug.WriteLine("DEBUG DataFormat=" + DataFormat.ToString());
                                }
                            }
                            else
                            {
                                if (DebugMode)
                                    Debug.WriteLine("DEBUG Unknown - " + val.ToString());
                            }
                        }
                        else
                        {
                            // The cursor has reached ScanStop. A 1 ms pause before the outer loop
                            // polls again avoids a tight spin.
                            Thread.Sleep(1);
                            break;
                        }

                        // The common skip reached by every branch that neither returned nor broke.
                        // It drops exactly one byte, or completes a multi-byte jump made above.
                        startPos++;
                        fifo.ScanStart++;
                    }
                }

            } while (time.ElapsedMilliseconds <= ExtractNextPacketWaitTime);

            // Reached when the time budget runs out or an error was recorded.
            return null;
        }


        /// <summary>
        /// The raw frame bytes go to the packet constructor, including header and delimiter. The
        /// two callers here pass only OperationAnswer or Streaming.
        /// </summary>
        private PacketBase ExtractPacket(NoninConst.PacketType packetType, byte[] buffer)
        {
            PacketBase packet = null;
            switch (packetType)
            {
                case NoninConst.PacketType.OperationAnswer:
                    packet = new PacketOperationAnswer(buffer);
                    break;

                case NoninConst.PacketType.Streaming:
                    // The precision comes from the current DataFormat, so signal frames are
                    // decoded to match the format that framed them.
                    NoninConst.SignalPacketPrecision precision = NoninConst.GetPrecision(DataFormat);
                    packet = new PacketSignals(buffer, precision);
                    break;

                default:
                    errorCode = CoreErrorCode.PacketTypeUnknown;
                    MessageBox.Show("Smart BT Core. UNKNOWN PACKET TYPE " + packetType.ToString());
                    break;
            }

            return packet;
        }

        /// <summary>
        /// The do-loop runs at least once, and each ParseNextPacket call can take about 20 ms. The
        /// total wait can therefore exceed TimeOutInterval by up to one scan.
        /// </summary>
        private PacketBase WaitPacket_(NoninConst.PacketType packetType, int TimeOutInterval, bool debugs = false)
        {
            Stopwatch time = new Stopwatch();
            time.Restart();
            do
            {
                PacketBase packet = ParseNextPacket();
                if (packet != null) // Awailable packet received
                {
                    // Packets of another type are dropped here, not re-queued. Unknown accepts any
                    // type.
                    if (packetType == packet.packetType || packetType == NoninConst.PacketType.Unknown)
                        return packet;
                }
            } while (errorCode == CoreErrorCode.None && time.ElapsedMilliseconds <= TimeOutInterval);

            return null;
        }


        public bool SendDeviceCommand(NoninConst.OperationCode op, byte[] data = null)
        {
            return SendDeviceCommand_(op, data);

        }

        /// <summary>
        /// Builds the operation frame from the opcode and optional data and writes it in one call.
        /// It returns whatever the transport Write reports.
        /// </summary>
        private bool SendDeviceCommand_(NoninConst.OperationCode op, byte[] data)
        {
            PacketOperation packet = new PacketOperation(op, data);

            return Write(packet.Contents, packet.ContentsLength);
        }

        /// <summary>
        /// Returns the first answer that is not a NAK. It returns null after three failed attempts,
        /// and also when no answer is awaited, so callers cannot tell those cases apart by the
        /// result.
        /// </summary>
        public PacketOperationAnswer ExecuteOperation(NoninConst.OperationCode OpCode, IsPacketValid packetValid, byte[] data, bool WaitAnswerPacketEnabled)
        {

            if (DebugMode)
                Debug.WriteLine(">>ExecuteOperation - Request Operation: " + OpCode.ToString());

            //The device sometimes may return Nak or ACK/NAK without answer
            int i = 0;
            // A failed Write uses up an attempt and retries right away without pausing.
            while (i++ < SendOperationIterations)
            {
                if (SendDeviceCommand(OpCode, data))
                {
                    if (WaitAnswerPacketEnabled)
                    {
                        // A packet that passes the predicate but is not a PacketOperationAnswer
                        // becomes null under the as-cast and is counted as no answer.
                        PacketOperationAnswer answerPacket = GetPacket(packetValid, SendOperationTimeOut) as PacketOperationAnswer;
                        if (answerPacket != null)
                        {
                            if (answerPacket.packetType == NoninConst.PacketType.ACK)
                            {
                                if (DebugMode)
                                    Debug.WriteLine("Nonin Core: Answer = NOK!!");
                                Thread.Sleep(1);
                                return answerPacket;
                            }
                            else if (answerPacket.packetType == NoninConst.PacketType.NAK)
                            {
                                if (DebugMode)
                                    Debug.WriteLine("Nonin Core. Warning: NAK received, try resending request...");
                                // After a NAK, the command is resent following a 10 ms pause, as
                                // long as attempts remain.
                                Thread.Sleep(WaitThreadablePacketTimeOut);
                            }
                            else
                            {
                                if (DebugMode)
                                    Debug.WriteLine("Nonin Core. Опознан ПАКЕТНЫЙ ОТВЕТ!!");
                                return answerPacket;
                            }
                        }
                        else
                        {
                            if (DebugMode)
                                Debug.WriteLine("Nonin Core. Ответ пакет не получен.");
                        }
                    }
                    else
                    {
                        if (DebugMode)
                            Debug.WriteLine("Nonin Core: Команда отправлена. Ответ не требуется.");
                        // The command is sent once, and no answer is waited for.
                        return null;
                    }
                }
                else
                if (DebugMode)
                    Debug.WriteLine("Nonin Core: Команда НЕ отправлена!");
            }

            if (DebugMode)
                Debug.WriteLine("Nonin Core.Timeout превышен.");
            return null;
        }


        public NoninConst.StreamingDataFormat DataFormat
        {
            get { return _format; }
        }

        /// <summary>
        /// Parsing then treats streaming bytes by the Unknown rule until a new format is accepted.
        /// </summary>
        public void ClearDataFormat() { _format = NoninConst.StreamingDataFormat.Unknown; }


        public bool SetDataFormatAndActivation(NoninConst.StreamingDataFormat format)
        {
            if (DebugMode)
            {
                Debug.WriteLine("NoninCore. SetDataFormat(" + format.ToString() + ")");
            }

            //Start (with REPORT every 1sec)  (4.2.3)
            byte flags = 0;
            flags |= 0x01;  // Bit0 = 1(Production) or 0(Engineering)
            flags |= 0x20;  // Bit5 = Post-Ductel-Filtered data
            flags |= 0x40;  // Bit6 = DR 1Hz 
            // The first byte 0x02 and the selected format precede the flags. Together with the
            // bits above, the flags byte is 0x61.
            byte[] data = new byte[] { 0x02, (byte)format, flags };


            // Purge with its defaults clears the device in and out buffers, so older replies
            // cannot be taken as this command's answer. Whether the FIFO is kept depends on the
            // subclass Purge.
            Purge();

            PacketOperationAnswer answer = ExecuteOperation(NoninConst.OperationCode.OpSetDataFormat,
                new IsPacketValid(PACKET_ACK_OR_NAK), data, true);

            if (answer != null)
            {
                if (DebugMode)
                {
                    Debug.WriteLine("Start operation activation -  OK.");
                }

                // ExecuteOperation never returns a NAK, so the format is cached only after an
                // accepting reply. From then on it sets the streaming frame length in
                // ParseNextPacket.
                _format = format;
                return true;
            }
            else
            {
                if (DebugMode)
                    Debug.WriteLine("Start operation activation -  NOK.");
                return false;
            }
        }

        /// <summary>
        /// The result is true whenever any operation answer arrives, after BlueToothTimeoutResult
        /// has been called on it.
        /// </summary>
        public bool SetBluetoothTimeout(int Minutes)
        {
            if (DebugMode)
                Debug.WriteLine("NoninCore. SetBluetoothTimeout(" + Minutes.ToString() + ")");

            // The cast keeps only the low 8 bits of Minutes, so 300 is sent as 44.
            byte[] data = new byte[] { 0x04, 0x00, (byte)Minutes };
            Purge();
            PacketOperationAnswer answer = ExecuteOperation(NoninConst.OperationCode.OpSetBluetoothTimeout, new IsPacketValid(PACKET_ANSWER), data, true);
            if (answer != null)
            {
                answer.BlueToothTimeoutResult();
                if (DebugMode)
                    Debug.WriteLine("SetBluetoothTimeout operation:  OK.  Minutes = " + Minutes.ToString());
                return true;
            }

            if (DebugMode)
                Debug.WriteLine("SetBluetoothTimeout operation:  NOK.  Minutes = " + Minutes.ToString());
            return false;
        }


    }
}
