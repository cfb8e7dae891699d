/*
 * Runs the Smart protocol over an FTDI USB device through the FTD2XX_NET wrapper. Connect opens
 * the device, applies port parameters through FTDICommon and calls InternalConnect.
 * InternalConnect keeps requesting the device lock and, when the device allows it, switches to a
 * faster port setup at 2,000,000 baud. The Read, Write, Purge and availability overrides form the
 * transport under the base extractor: CheckAvailableData reads what the driver reports into
 * receivebuffer and appends it to the fifo. Disconnect releases the lock before closing, and Ping
 * compares the reported device ID with the description.
 */
using System;
using System.Diagnostics;
using System.Threading;
using FTD2XX_NET;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using Ralvidor.Hardware.Core;

namespace Ralvidor.Hardware.Protocol.Smart
{
    internal class SmartCoreFTDI : SmartCoreBase
    {
        private bool DebugMessages;
        /// <summary>
        /// A new instance is created on each Connect; the transport overrides and Ping all use this
        /// field.
        /// </summary>
        protected FTDI ftdi;

        public SmartCoreFTDI(bool HiResPossible) : base()
        {
            this.HiResInterfacePossible = HiResPossible;
        }

        /// <summary>
        /// Opens by serial number when one is set, else by driver description, then applies port
        /// parameters and takes the device lock. When the lock fails the port is closed again and
        /// errorCode holds OpenConnectFail.
        /// </summary>
        public override bool Connect()
        {
            FTD2XX_NET.FTDI.FT_STATUS status = 0;
            ftdi = new FTDI();
            // An empty serial number selects the description path. A failed open returns at once,
            // so nothing is left open to close.
            if (this.Description.DriverSerialNumber != "")
            {
                status = ftdi.OpenBySerialNumber(this.Description.DriverSerialNumber);
                if (status != 0)
                {
                    errorCode = CoreErrorCode.OpenBySerialNumberFail;
                    return false;
                }
            }
            else
            {
                status = ftdi.OpenByDescription(Description.DriverName);
                if (status != 0)
                {
                    this.errorCode = CoreErrorCode.OpenByDescFail;
                    return false;
                }
            }
            if (status == FTDI.FT_STATUS.FT_OK)
            {
                // Parameters are applied only after the open succeeds, followed by a 10 ms pause
                // before the lock request.
                if (FTDICommon.SetFTDIParameters(ftdi, Description))
                {
                    Thread.Sleep(10);
                }
                else
                {
                    this.errorCode = CoreErrorCode.OpenParametersFail;
                    return false;
                }
            }
            bool connRes = InternalConnect();

            if (!connRes)
                ftdi.Close();

            return connRes;
        }

        /// <summary>
        /// Releases the lock first, while the device is still open, then closes it.
        /// InternalDisconnect always returns true, so only a failed close makes this return false.
        /// </summary>
        public override bool Disconnect()
        {
            InternalDisconnect();
            if (ftdi.Close() != FTD2XX_NET.FTDI.FT_STATUS.FT_OK)
            {
                this.errorCode = CoreErrorCode.CloseFail;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requests the device lock for up to 5000 ms, with 100 ms between rounds.
        /// AcceptedAndLocked succeeds, NotYetDefined gives up at once, and a round with no confirm
        /// adds a 500 ms pause. After success, a device marked as HiRes-capable is asked to set its
        /// port, and only if that succeeds is the local baud rate raised after a 500 ms settle.
        /// </summary>
        public override bool InternalConnect()
        {
            HiResInterfaceActive = false;

            bool res = false;
            int to = 5000;
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            while (true)
            {
                res = false;
                Purge();
                ClearError();
                ClearPacketList(-1);
                if (SendDeviceCommand(SmartConst.DeviceCommand.DeviceRequestLock))
                {
                    PacketConfirm pc = GetPacket(SmartCoreBase.PACKET_CONFIRM, 1500) as PacketConfirm;
                    if (pc != null)
                    {
                        if (pc.Status == SmartConst.ConfirmStatus.AcceptedAndLocked) // yes
                        {
                            res = true;
                            break;
                        }
                        else if (pc.Status == SmartConst.ConfirmStatus.Locked)
                        {
                            // On Locked, a core registered in CoreStock under the same serial
                            // number is removed and the request is retried without the 100 ms
                            // pause. If no such core is found, the loop keeps retrying until the
                            // timeout.
                            CoreBase core = CoreStock.GetCore(this.Description.DriverSerialNumber) as SmartCoreBase;
                            if (core != null)
                            {
                                CoreStock.Remove(core.Description, true);
                                continue;
                            }
                        }
                        else if (pc.Status == SmartConst.ConfirmStatus.NotYetDefined)
                        {
                            break;
                        }
                    }
                    else
                    {
                        Thread.Sleep(500);
                    }
                }
                if (sw.ElapsedMilliseconds > to)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            if (!res)
            {
                this.errorCode = CoreErrorCode.OpenConnectFail;
            }
            if (res)
            {
                // A failed port setup keeps the normal rate; res stays true and the connection
                // still counts as successful.
                if (this.HiResInterfacePossible)
                {
                    if (SetupPort())
                    {
                        Thread.Sleep(500);
                        UInt32 speed = 2000000;
                        ftdi.SetBaudRate(speed);

                        HiResInterfaceActive = true;
                    } // else it works in a slow way
                }
            }
            return res;
        }

        /// <summary>
        /// Always returns true. A release with no confirm within 500 ms is recorded only as
        /// CloseDisconnectFail in errorCode.
        /// </summary>
        public override bool InternalDisconnect()
        {
            Purge();
            ClearError();
            ClearPacketList(-1);
            if (SendDeviceCommand(SmartConst.DeviceCommand.DeviceRelease))
            {
                PacketConfirm pc = GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
                if (pc == null)
                {
                    this.errorCode = CoreErrorCode.CloseDisconnectFail;
                }
            }
            return true;
        }


        /// <summary>
        /// Asks the device to switch its port, retrying for up to 5000 ms. AcceptedAndLocked means
        /// success, Error or NotYetDefined end the attempt with false at once, and no reply or any
        /// other status repeats after 100 ms.
        /// </summary>
        private bool SetupPort()
        {
            bool res = false;
            int to = 5000;
            Stopwatch sw = new Stopwatch();
            sw.Restart();
            while (true)
            {
                res = false;
                Purge();
                ClearError();
                ClearPacketList(-1);
                if (SendDeviceCommand(SmartConst.DeviceCommand.DeviceSetPort))
                {
                    PacketConfirm pc = GetPacket(SmartCoreBase.PACKET_CONFIRM, 500) as PacketConfirm;
                    if (pc != null)
                    {
                        if (pc.Status == SmartConst.ConfirmStatus.AcceptedAndLocked) // yes
                        {
                            res = true;
                            break;
                        }
                        else if (pc.Status == SmartConst.ConfirmStatus.Error)
                        {
                            break;
                        }
                        else if (pc.Status == SmartConst.ConfirmStatus.NotYetDefined)
                        {
                            break;
                        }
                    }
                }
                if (sw.ElapsedMilliseconds > to)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            return res;
        }


        #region Read Write  Purge  Available
        /// <summary>
        /// Reads up to TargetByteCount bytes into receivebuffer. With TransferToFIFO the bytes are
        /// appended to the fifo, and if the fifo refuses them VirtualFIFOCollapse is set while n is
        /// still returned.
        /// </summary>
        protected override int Read(uint TargetByteCount, bool TransferToFIFO)
        {
            int n = FTDICommon.Read(ftdi, this.receivebuffer, TargetByteCount, ref errorCode);
            if (TransferToFIFO)
            {
                if (n > 0)
                {
                    if (!fifo.Write(this.receivebuffer, n))
                    {
                        this.errorCode = CoreErrorCode.VirtualFIFOCollapse;
                    }
                }
            }
            return n;
        }

        public override bool Write(byte[] buffer, int Count)
        {
            return FTDICommon.Write(ftdi, buffer, Count, ref this.errorCode);
        }

        public override bool Purge(bool ClearFIFO, bool ClearInBuffer, bool ClearOutBuffer)
        {
            // Clears the software fifo as well as the driver buffers when asked; a null fifo is
            // skipped.
            if (ClearFIFO && this.fifo != null)
                fifo.Clear();
            return FTDICommon.Purge(ftdi, ClearInBuffer, ClearOutBuffer, ref this.errorCode);
        }

        protected override int GetAvailableForRead()
        {
            return FTDICommon.GetAvailableForRead(ftdi, ref this.errorCode);
        }

        /// <summary>
        /// Maps driver state onto the extractor's statuses. A failed availability query gives Fail
        /// and nothing waiting gives NoAvailableData. After the read, an error gives Fail2, a
        /// negative count Fail and zero bytes ReadError. A successful read leaves UnKnown, which
        /// the extractor treats as data ready to scan.
        /// </summary>
        protected override GetAvailableStatus CheckAvailableData()
        {
            int ba = GetAvailableForRead();
            GetAvailableStatus status = GetAvailableStatus.UnKnown;
            if (this.errorCode != 0)
            {
                return GetAvailableStatus.Fail;
            }
            if (ba > 0)
            {
                int bcRd = -2;
                uint tb = (uint)receivebuffer.Length;
                uint tr = (uint)ba;
                // The read is capped at the buffer length; any bytes beyond that stay in the
                // driver for the next poll.
                if (tr > tb)
                    tr = tb;
                bcRd = Read(tr, true);
                if (errorCode != CoreErrorCode.NoError)
                {
                    return GetAvailableStatus.Fail2;
                }
                if (bcRd < 0)
                {
                    status = GetAvailableStatus.Fail;
                }
                else if (bcRd == 0)
                {
                    status = GetAvailableStatus.ReadError;
                }
            }
            else
            {
                status = GetAvailableStatus.NoAvailableData;
            }
            return status;
        }
        #endregion

        /// <summary>
        /// Makes one Ping attempt with a 1000 ms wait and no auto-reconnect, accepting a Confirm or
        /// a DeviceID Info reply. Only an Info reply whose DeviceID equals
        /// Description.Resource.Version counts as success; any other reply, a Confirm included,
        /// gives false.
        /// </summary>
        public override bool Ping()
        {
            // With no device opened yet, Ping fails with AvailableFail and sends nothing.
            if (this.ftdi is null)
            {
                this.errorCode = CoreErrorCode.AvailableFail;
                return false;
            }
            #region IsPacketValid
            IsPacketValid isPacketValid = new IsPacketValid((IThreadablePacket p_) =>
                {
                    return PACKET_CONFIRM_OR_INFO(p_, SmartConst.InfoType.DeviceID);
                });
            #endregion
            PacketBase pb = ExecuteCommand_(SmartConst.DeviceCommand.Ping, null, isPacketValid, true, false, 1000, 1);
            PacketInfoEx pf = pb as PacketInfoEx;
            if (pf != null)
            {
                if (pf.DeviceID == this.Description.Resource.Version)
                {
                    return true;
                }
                else
                {
                    PacketConfirm pc = pb as PacketConfirm;
                    if (pc != null)
                    {
                        if (pc.Status == SmartConst.ConfirmStatus.Error)
                        {
                            return false;
                        }
                    }
                }
            }
            return false;
        }
    }
}
