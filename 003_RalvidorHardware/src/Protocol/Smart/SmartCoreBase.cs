/*
 * Turns the raw bytes gathered in the shared fifo into typed Smart protocol packets, and sends
 * device commands. ExtractNextPacket tops up the fifo through CheckAvailableData and scans from
 * fifo.ScanStart for a 0xA5 start byte. It then checks the header checksum, the data length and
 * the 0x5A end byte, advances ScanStart past the consumed bytes and hands the frame to
 * CreatePacket. WaitPacket and WaitPacketPile poll that extractor under a time limit, and
 * WaitAndEnlistThreadablePackets routes what they return: event packets go to ProcessEventPacket,
 * which raises CoreEvent on a separate task, and all other packets are enlisted for later
 * retrieval. ExecuteCommand_ pairs a send with GetPacket and retries, while derived classes supply
 * the transport and InternalConnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using Ralvidor.Hardware.Core;

namespace Ralvidor.Hardware.Protocol.Smart
{
    /// <summary>
    /// Base for Smart protocol cores. Derived transports override Write and CheckAvailableData and
    /// supply InternalConnect and InternalDisconnect, which only return false here.
    /// </summary>
    internal class SmartCoreBase : PerpetuumCoreBase
    {
        public SmartCoreBase()
        {
            CreateReceiveBuffer();
        }

        /// <summary>
        /// The derived constructor sets this from its argument; InternalConnect tries the faster
        /// port setup only when it is true.
        /// </summary>
        public bool HiResInterfacePossible { get; protected set; }

        /// <summary>
        /// True only after the faster port setup has succeeded; every InternalConnect resets it to
        /// false first.
        /// </summary>
        public bool HiResInterfaceActive { get; protected set; }

        /// <summary>
        /// Scratch array reused by ExtractNextPacket, first for the log dump and then for the full
        /// frame; CreatePacket receives this same array.
        /// </summary>
        private byte[] readbuffer;
        /// <summary>
        /// In Perpetuum mode the device is polled only while fewer than this many bytes wait in the
        /// fifo. With Perpetuum off, every pass polls.
        /// </summary>
        private int AvailableLimit = 2048;
        /// <summary>
        /// Limit in milliseconds on how long one ExtractNextPacket call keeps polling and scanning
        /// before it returns null.
        /// </summary>
        private const int ExtractNextPacketWaitTime = 100;
        /// <summary>
        /// Defaults for ExecuteCommand_: wait 3000 ms for an accepted reply on each attempt, for at
        /// most 3 attempts.
        /// </summary>
        private const int SendCommandTimeOutDefault = 3000;
        private const int SendCommandIterationsDefault = 3;
        /// <summary>
        /// Set on the first skipped non-delimiter byte, so the bytes at that spot are logged only
        /// once per instance.
        /// </summary>
        private bool insync;

        /// <summary>
        /// These static predicates act as IsPacketValid filters for GetPacket and ExecuteCommand_;
        /// each one returns false for null.
        /// </summary>
        public static bool PACKET_ANY(IThreadablePacket p)
        {
            return p != null;
        }

        public static bool PACKET_CONFIRM(IThreadablePacket p)
        {
            return (p != null && (SmartConst.PacketType)p.GetPacketTypeCode() == SmartConst.PacketType.Confirm);
        }

        public static bool PACKET_EVENT(IThreadablePacket p)
        {
            return (p != null && (SmartConst.PacketType)p.GetPacketTypeCode() == SmartConst.PacketType.Event);
        }

        /// <summary>
        /// Accepts any Confirm packet, or an Info packet whose subtype equals infoType. Ping uses
        /// it to take either a Confirm or a DeviceID Info reply.
        /// </summary>
        public static bool PACKET_CONFIRM_OR_INFO(IThreadablePacket p, SmartConst.InfoType infoType)
        {
            if (p is null)
                return false;
            SmartConst.PacketType pt = (SmartConst.PacketType)p.GetPacketTypeCode();
            if (pt == SmartConst.PacketType.Confirm)
                return true;
            if (pt == SmartConst.PacketType.Info)
            {
                SmartConst.InfoType Iit = (SmartConst.InfoType)p.GetPacketSubTypeCode();
                return infoType == Iit;
            }
            return false;
        }

        /// <summary>
        /// Matches the Info subtype against a list. A null or empty list lets only Confirm packets
        /// pass.
        /// </summary>
        public static bool PACKET_CONFIRM_OR_INFO(IThreadablePacket p, params SmartConst.InfoType[] infoTypes)
        {
            if (p is null)
                return false;
            SmartConst.PacketType pt = (SmartConst.PacketType)p.GetPacketTypeCode();
            if (pt == SmartConst.PacketType.Confirm)
                return true;
            if (pt == SmartConst.PacketType.Info)
            {
                SmartConst.InfoType Iit = (SmartConst.InfoType)p.GetPacketSubTypeCode();
                if (!(infoTypes is null))
                {
                    foreach (var item in infoTypes)
                    {
                        if (item == Iit)
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// SmartConst.IsSignalPacket also decides which packets the extractor drops when Perpetuum
        /// is off.
        /// </summary>
        public static bool PACKET_SIGNAL(IThreadablePacket p)
        {
            return (p != null && SmartConst.IsSignalPacket((SmartConst.PacketType)p.GetPacketTypeCode()));
        }

        /// <summary>
        /// Called repeatedly to move incoming packets into the packet list. Pile mode drains
        /// packets for up to 50 ms; single mode waits up to 200 ms for one packet. Events go to
        /// ProcessEventPacket and are never enlisted. In pile mode the result is true only if
        /// non-event packets remain, while single mode returns true for any packet, an event
        /// included.
        /// </summary>
        public override bool WaitAndEnlistThreadablePackets()
        {
            if (PacketPileMode)
            {
                List<IThreadablePacket> pile = WaitPacketPile(SmartConst.PacketType.Undefined, 50);
                long lv = fifo.AvailableBytes;
                if (pile != null)
                {
                    bool ev = false;
                    foreach (var item in pile)
                    {
                        if (item.GetPacketTypeCode() == (ushort)SmartConst.PacketType.Event)
                        {
                            ProcessEventPacket(item as PacketEvent);
                            ev = true;
                        }
                    }
                    // Events are removed after the foreach rather than inside it, because the list
                    // is being enumerated; the flag skips the RemoveAll pass when no event
                    // arrived.
                    if (ev)
                        pile.RemoveAll(x => (x.GetPacketTypeCode() == (ushort)SmartConst.PacketType.Event));
                    // Only non-event packets reach EnlistPacketPile, and a pile that held only
                    // events is still passed, now empty.
                    EnlistPacketPile(pile);
                    return (pile.Count > 0);
                }
                else
                    return false;
            }
            else
            {
                PacketBase p = WaitPacket(SmartConst.PacketType.Undefined, 200);
                if (p != null)
                {
                    if (p.packetType != SmartConst.PacketType.Event)
                        EnlistPacket(p);
                    else
                        ProcessEventPacket(p as PacketEvent);
                }
                return (p != null);
            }

        }

        /// <summary>
        /// Returns the first extracted packet of the wanted type; Undefined matches any type.
        /// Packets of other types are dropped, because the fifo has already moved past them. The
        /// loop returns null on any errorCode or once TimeOutInterval ms have passed, sleeping 2 ms
        /// between passes. Each ExtractNextPacket call can itself take about 100 ms, so the real
        /// wait can run past TimeOutInterval by that much.
        /// </summary>
        private PacketBase WaitPacket(SmartConst.PacketType packetType, int TimeOutInterval, bool debugs = false)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();
            while (true)
            {
                PacketBase p = ExtractNextPacket();
                if (p != null)
                {
                    if (packetType == p.packetType || packetType == SmartConst.PacketType.Undefined)
                        return p;
                }
                if (errorCode != CoreErrorCode.NoError)
                    break;
                if (stopwatch.ElapsedMilliseconds > TimeOutInterval)
                    break;
                Thread.Sleep(2);
            }
            return null;
        }

        /// <summary>
        /// Gathers every matching packet from one burst of data. It returns null, not an empty
        /// list, when nothing matched.
        /// </summary>
        private List<IThreadablePacket> WaitPacketPile(SmartConst.PacketType packetType, int TimeOutInterval, bool debugs = false)
        {
            List<IThreadablePacket> flist = null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();
            do
            {
                PacketBase p = ExtractNextPacket();
                if (p != null)
                {
                    if (packetType == p.packetType || packetType == SmartConst.PacketType.Undefined)
                    {
                        if (flist == null)
                            flist = new List<IThreadablePacket>();
                        flist.Add(p);
                    }
                }
                // Fewer than 16 unread bytes counts as a drained burst. The check comes after the
                // extraction, so every call makes at least one attempt.
                if (fifo.AvailableBytes < 16)
                    break;
                if (errorCode != CoreErrorCode.NoError)
                    break;
                if (stopwatch.ElapsedMilliseconds > TimeOutInterval)
                    break;
            } while (true);
            return flist;
        }

        /// <summary>
        /// Scans the fifo for one complete, valid frame and returns it as a packet, or null on
        /// timeout or error. Frame layout: 0xA5, type, address, data count, header checksum, then
        /// the data, then 0x5A, so the size is 5 + data + 1. Each byte that is skipped or consumed
        /// advances ScanStart, so later calls never see it again.
        /// </summary>
        private PacketBase ExtractNextPacket()
        {
            if (fifo is null)
                return null;
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Restart();
            do
            {
                long AvailableBytes = fifo.AvailableBytes;
                // Polls the device when the fifo runs low, or on every pass when Perpetuum is off.
                // Transport failures map to errorCode, and an error code already set is kept,
                // except that NotConnected always overwrites it with AdapterFail.
                if (fifo.AvailableBytes < AvailableLimit || !Perpetuum)
                {
                    GetAvailableStatus status = CheckAvailableData();
                    AvailableBytes = fifo.AvailableBytes;

                    switch (status)
                    {
                        case GetAvailableStatus.Fail:
                            if (errorCode == 0)
                                errorCode = CoreErrorCode.AvailableFail;
                            break;
                        // With no data waiting, a 1 ms pause keeps an idle loop from spinning.
                        case GetAvailableStatus.NoAvailableData:
                            Thread.Sleep(1);
                            break;
                        case GetAvailableStatus.ReadError:
                            if (errorCode == 0)
                                errorCode = CoreErrorCode.ConnectionTerminated;
                            break;
                        case GetAvailableStatus.NotConnected:
                            errorCode = CoreErrorCode.AdapterFail;
                            break;
                        default:
                            break;
                    }
                    if (errorCode != CoreErrorCode.NoError)
                        return null;
                }
                if (AvailableBytes > 0)
                {
                    for (long k = fifo.ScanStart; ; )
                    {
                        // The five header bytes k..k+4 must lie before ScanStop. Otherwise the
                        // scan waits 1 ms and leaves the for loop, so the outer loop can fetch
                        // more data.
                        if (k + 4 >= fifo.ScanStop)
                        {
                            Thread.Sleep(1);
                            break;
                        }
                        if (fifo.GetBYTE(k) == 0xA5)
                        {
                            byte type = fifo.GetBYTE(k + 1);
                            // A start byte followed by an unknown type byte sets PacketTypeError,
                            // and the start byte is then skipped at the bottom of the loop.
                            if (System.Enum.IsDefined(typeof(SmartConst.PacketType), type))
                            {
                                SmartConst.PacketType ptype = (SmartConst.PacketType)type;
                                byte address = fifo.GetBYTE(k + 2);
                                byte dataCount = fifo.GetBYTE(k + 3);
                                byte checkSum = fifo.GetBYTE(k + 4);
                                int datalength = ((int)dataCount);     // data length
                                int contentSize = 5 + datalength + 1;
                                #region logging
                                // Logging only. For SignalDump and SMCalibration the fixed lengths
                                // 778 and 394 replace the count byte. Frames that run past
                                // ScanStop are marked INCOMPLETE, and only the bytes present are
                                // printed.
                                if (PacketLog != null)
                                {
                                    string sp = "";
                                    long packetBeginning = k;
                                    long packetEnd = k;
                                    int bytelen = 0;
                                    if (SmartConst.IsSignalPacket(ptype))
                                    {
                                        int dlen = (int)dataCount;
                                        if (ptype == SmartConst.PacketType.SignalDump)
                                            dlen = 778;
                                        else if (ptype == SmartConst.PacketType.SMCalibration)
                                            dlen = 394;
                                        bytelen = 5 + dlen + 1;
                                        if (k + bytelen > fifo.ScanStop)
                                        {
                                            sp += " INCOMPLETE_";
                                            PacketLog.Add("interrupted_");
                                        }
                                    }
                                    if ((ptype == SmartConst.PacketType.Confirm) || (ptype == SmartConst.PacketType.Info) || (ptype == SmartConst.PacketType.Event))
                                    {
                                        int dlen = (int)dataCount;
                                        bytelen = 5 + dlen + 1;
                                        packetEnd = k + bytelen;
                                        if (packetEnd > fifo.ScanStop)
                                        {
                                            sp += " INCOMPLETE";
                                            PacketLog.Add("interrupted");
                                        }
                                    }
                                    this.readbuffer = fifo.GetBYTES(k, bytelen);
                                    int calc_size = bytelen;
                                    if (k + bytelen > fifo.ScanStop)
                                        calc_size = (int)(fifo.ScanStop - k);

                                    string s1 = String.Format("{0}-{1}  \t>\tPTYPE: {2} DATA: {3} {4}", packetBeginning, packetEnd, type, PrintBuffer(this.readbuffer, calc_size), sp);
                                    PacketLog.Add(s1);
                                }
                                #endregion

                                // The header checksum is the low byte of type + address + count.
                                // For example, type 240, address 32 and count 16 sum to 288, and
                                // 288 & 255 = 32, which must equal byte k+4.
                                int check = type + ((int)address) + dataCount;
                                check = check & (255);
                                if (checkSum == check)
                                {
                                    bool testDataCount = true;
                                    // custom data count test
                                    int mustDataCount = 0;
                                    // SignalDump and SMCalibration carry fixed payloads of 778 and
                                    // 394 bytes whatever the count byte says. Confirm is framed
                                    // with no data, so it takes 6 bytes and its count byte is
                                    // ignored. Every other type uses the count byte.
                                    switch (ptype)
                                    {
                                        case SmartConst.PacketType.Confirm:
                                            break;
                                        case SmartConst.PacketType.SMCalibration:
                                            mustDataCount = 394;
                                            break;
                                        case SmartConst.PacketType.SignalDump:
                                            mustDataCount = 778;
                                            break;
                                        default:
                                            mustDataCount = dataCount;
                                            if (mustDataCount <= 0 && mustDataCount >= 200)
                                            {
                                                testDataCount = false;
                                                PacketLog.Add("data count fail");
                                            }
                                            break;
                                    }
                                    if (testDataCount)
                                    {
                                        // Example: an Info frame with count 4 needs 5 + 4 + 1 = 10
                                        // bytes, with 0x5A expected at index 9. If fewer than 10
                                        // bytes lie between k and ScanStop, the scan stops without
                                        // moving ScanStart and waits for more data.
                                        int packetTotalSize = 5 + mustDataCount + 1;
                                        if (k + packetTotalSize <= fifo.ScanStop)
                                        {
                                            this.readbuffer = fifo.GetBYTES(k, packetTotalSize);
                                            if (this.readbuffer != null)
                                            {
                                                if (this.readbuffer.Length == packetTotalSize)
                                                {
                                                    if (this.readbuffer[packetTotalSize - 1] == 0x5A)
                                                    {
                                                        // remove from fifo
                                                        fifo.ScanStart += packetTotalSize;
                                                        k += packetTotalSize;
                                                        // The frame has now left the fifo whether or not it
                                                        // is returned. With Perpetuum off, a signal frame is
                                                        // discarded here and the scan goes on from the next
                                                        // byte, so stale signal data never reaches callers.
                                                        bool chooseNow = true;
                                                        if (!Perpetuum)
                                                        {
                                                            if (SmartConst.IsSignalPacket(ptype)) // do not process an old signal packet
                                                            {
                                                                chooseNow = false;
                                                            }
                                                        }
                                                        if (!chooseNow)
                                                            continue;
                                                        // finally, now is the moment to create the packet
                                                        return CreatePacket(ptype, this.readbuffer);
                                                    }
                                                    else
                                                    {
                                                        #region Log
                                                        if (PacketLog != null)
                                                            PacketLog.Add("last delim not found at  " + fifo.ShowBytes(k, fifo.ScanStop));
                                                        #endregion
                                                        Print(this.readbuffer);
                                                        // perhaps slow.. but resync to first delimiter found
                                                        long end = fifo.ScanStart;
                                                        long start = fifo.ScanStop;
                                                        bool success = false;
                                                        // The end byte is wrong, so the frame is abandoned.
                                                        // k moves past the failed start byte and then
                                                        // forward to the next 0xA5, and ScanStart advances
                                                        // for each byte skipped on the way. If no start byte
                                                        // is found, PacketLastDelimiterError ends the scan.
                                                        k++;
                                                        for (long m = end; m < start; m++)
                                                        {
                                                            if (fifo.GetBYTE(k) == 0xA5)
                                                            {
                                                                success = true;
                                                                break;
                                                            }
                                                            else
                                                            {
                                                                k++;
                                                                fifo.ScanStart++;
                                                            }
                                                        }
                                                        if (success)
                                                            continue;
                                                        else
                                                        {
                                                            ErrorCode = CoreErrorCode.PacketLastDelimiterError;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    ErrorCode = CoreErrorCode.PacketDataRetrieveError;
                                                    #region Log
                                                    if (PacketLog != null)
                                                        PacketLog.Add("read size to small");
                                                    #endregion
                                                }
                                            }
                                            else
                                            {
                                                ErrorCode = CoreErrorCode.PacketDataRetrieveError;
                                                #region Log
                                                if (PacketLog != null)
                                                    PacketLog.Add("no read");
                                                #endregion
                                            }
                                        }
                                        else
                                        {
                                            #region Log
                                            if (PacketLog != null)
                                                PacketLog.Add("not enough internal data  k+ByteCount=" + (k + packetTotalSize) + " FifoStop=" + fifo.ScanStop);
                                            #endregion
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        #region Log
                                        if (PacketLog != null)
                                            PacketLog.Add("packet status failed");
                                        #endregion
                                        ErrorCode = CoreErrorCode.PacketStatusError;
                                    }
                                }
                                else
                                {
                                    #region Log
                                    if (PacketLog != null)
                                        PacketLog.Add(string.Format("packet Checksum invalid: {0} vs {1} k= {2} ScanStart= {3}", checkSum, check, k, fifo.ScanStart));
                                    #endregion
                                    // A checksum mismatch sets PacketCheckSumError, and the start
                                    // byte is still dropped below.
                                    this.ErrorCode = CoreErrorCode.PacketCheckSumError;
                                }
                            }
                            else
                            {
                                #region Log
                                if (PacketLog != null)
                                {
                                    PacketLog.Add(string.Format("packet type {0} invalid", type));
                                    PacketLog.Add(fifo.ShowBytes(k, fifo.ScanStop));
                                }
                                #endregion
                                this.ErrorCode = CoreErrorCode.PacketTypeError;
                            }
                        }
                        else
                        {
                            // Only the first stray byte per instance triggers the "s>>" dump of
                            // the remaining fifo bytes.
                            if (!insync)
                            {
                                insync = true;
                                if (PacketLog != null)
                                    PacketLog.Add("s>> " + fifo.ShowBytes(k, fifo.ScanStop));
                            }
                        }
                        // Each rejected or non-delimiter byte leaves the fifo as ScanStart
                        // advances together with k.
                        k++;
                        fifo.ScanStart++;
                    } // for loop fifo
                    // Any error raised during the scan ends this call with null instead of polling
                    // again.
                    if (errorCode != CoreErrorCode.NoError)
                        break;
                }
            } while (stopwatch.ElapsedMilliseconds <= ExtractNextPacketWaitTime);
            return null;
        }

        /// <summary>
        /// Builds the typed packet from a validated frame. Signal types become PacketSignals, and
        /// one with a data length of 0 is discarded. Info, Confirm and Event map to their own
        /// classes. Any other type, or an empty signal packet, sets PacketTypeUnknown and shows a
        /// modal message box before returning null.
        /// </summary>
        private PacketBase CreatePacket(SmartConst.PacketType packetType, byte[] buffer)
        {
            PacketBase p = null;
            if (SmartConst.IsSignalPacket(packetType))
            {
                p = new PacketSignals(buffer);
                if (p.GetDataLength() == 0)
                    p = null;
            }
            else
            {
                switch (packetType)
                {
                    case SmartConst.PacketType.Info:
                        p = new PacketInfoEx(buffer);
                        break;
                    case SmartConst.PacketType.Confirm:
                        p = new PacketConfirm(buffer);
                        break;
                    case SmartConst.PacketType.Event:
                        p = new PacketEvent(buffer);
                        break;
                }
            }
            if (p is null)
            {
                errorCode = CoreErrorCode.PacketTypeUnknown;
                MessageBox.Show("Smart Core Base. UNKNOWN PACKET TYPE " + packetType.ToString());
            }

            return p;
        }


        /// <summary>
        /// Forwards only the listed event kinds; all others are dropped silently. Subscribers run
        /// on a separate task, so they do not hold up the reading loop, and they run alongside
        /// further packet extraction.
        /// </summary>
        private void ProcessEventPacket(PacketEvent pe)
        {
            if (pe is null)
                return;
            if (pe.EventType == SmartConst.EventType.NewSharedBatch ||
                pe.EventType == SmartConst.EventType.NewSharedResult ||
                pe.EventType == SmartConst.EventType.SharedBufferStateChanged ||
                pe.EventType == SmartConst.EventType.ErrorEvent ||
                pe.EventType == SmartConst.EventType.MeasurementComplete ||
                pe.EventType == SmartConst.EventType.MeasurementMessage ||
                pe.EventType == SmartConst.EventType.MeasurementTriggered)
            {
                if (this.CoreEvent != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        this.CoreEvent(this, new CoreEventEventArgs(pe));
                        return true;
                    });
                }
            }
        }


        #region CommandSending
        /// <summary>
        /// Sends no payload. Every overload ends in SendDeviceCommand_.
        /// </summary>
        public bool SendDeviceCommand(SmartConst.DeviceCommand cmd)
        {
            return SendDeviceCommand(cmd, null);
        }

        public bool SendDeviceCommand(SmartConst.DeviceCommand cmd, byte[] data = null)
        {
            return SendDeviceCommand_(cmd, data);
        }

        public bool SendDeviceCommand(SmartConst.DeviceCommand cmd, byte data)
        {
            return SendDeviceCommand_(cmd, new byte[] { data });
        }

        /// <summary>
        /// Frames the command in a PacketCommand and writes its Contents in a single Write. The
        /// result is only the write status; no reply is awaited here.
        /// </summary>
        private bool SendDeviceCommand_(SmartConst.DeviceCommand cmd, byte[] data)
        {
            PacketCommand p = new PacketCommand(cmd, data);
            if (PacketLog != null)
            {
                string sp = PrintBuffer(p.Contents, 0);
                PacketLog.Add(sp);
            }
            bool r = Write(p.Contents, p.ContentsLength);
            return r;
        }

        /// <summary>
        /// Sends cmd and waits for a reply that isPacketValid accepts, for up to Iterations
        /// attempts. A timed-out attempt pauses 20 ms before the next one, and a failed send moves
        /// on at once. With AutoProcessConfirm and AutoReconnect, a Confirm whose Command is
        /// DeviceRelease triggers InternalConnect and uses up an attempt. Returns null once every
        /// attempt has failed.
        /// </summary>
        public PacketBase ExecuteCommand_(SmartConst.DeviceCommand cmd, byte[] data, IsPacketValid isPacketValid,
            bool AutoProcessConfirm = true, bool AutoReconnect = true, int TimeOut = SendCommandTimeOutDefault, int Iterations = SendCommandIterationsDefault)
        {
            // Clears queued packets once before the first attempt, so a leftover reply from an
            // earlier exchange cannot satisfy this command.
            ClearPacketList(-1);
            int k = 0;
            // k++ < Iterations gives exactly Iterations attempts; with the default of 3, k enters
            // as 0, 1 and 2.
            while (k++ < Iterations)
            {
                Purge();
                ClearError();
                if (SendDeviceCommand(cmd, data))
                {
                    PacketBase p = GetPacket(isPacketValid, TimeOut) as PacketBase;
                    if (p is null)
                    {
                        Thread.Sleep(20);
                        continue;
                    }
                    if (p.packetType == SmartConst.PacketType.Confirm)
                    {
                        if (AutoProcessConfirm)
                        {
                            PacketConfirm pc_ = p as PacketConfirm;
                            if (pc_ != null)
                            {
                                if ((int)pc_.Command == (int)SmartConst.DeviceCommand.DeviceRelease && AutoReconnect)
                                {
                                    InternalConnect();
                                    continue;
                                }
                            }
                            else
                                return null;
                        }
                    }
                    return p;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Raised from ProcessEventPacket, on a separate task, for the event kinds listed there.
        /// </summary>
        public event CoreEventEventHandler CoreEvent;
        /// <summary>
        /// ExecuteCommand_ calls this to reconnect after a DeviceRelease confirm; derived
        /// transports override it to take the device lock.
        /// </summary>
        public virtual bool InternalConnect()
        {
            return false;
        }
        public virtual bool InternalDisconnect()
        {
            return false;
        }
    }
}
