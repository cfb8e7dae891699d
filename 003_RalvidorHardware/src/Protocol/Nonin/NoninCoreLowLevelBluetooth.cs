/*
 * A Nonin core whose transport overrides return fixed values. Connect, Disconnect and Purge return
 * true; Read and GetAvailableForRead return 0; Write and Ping return false; Enumerate returns
 * null. Because Write fails, each of ExecuteOperation's three attempts fails to send and it
 * returns null.
 */
using System;
using System.Collections.Generic;
using Ralvidor.Essentials;
using Ralvidor.Essentials.Nonin;
using System.Windows.Forms;


namespace Ralvidor.Hardware.Protocol.Nonin
{
    internal class NoninCoreLowLevelBluetooth : NoninCoreBase
    {
        protected LowLevelDeviceMode DeviceMode;

        protected IntPtr SocketHandle;

        private int PollIntervalMilliseconds = 20;

        public NoninCoreLowLevelBluetooth()
            : base() { }


        // PerpetuumCoreBase Create/Destroy/Enumerate

        public override void Create(DeviceDescription Description)
        {
            base.Create(Description);
            return;
        }

        internal override void Destroy(bool Shutdown)
        {
            base.Destroy(Shutdown);
        }

        internal override List<DeviceDescription> Enumerate()
        {
            return null;
        }


        // Connect and disconnect device

        public override bool Connect()
        {
            return true;
        }




        public override bool Disconnect()
        {
            return true;
        }

        protected override Int32 Read(UInt32 TargetByteCount, bool TransferToFIFO)
        {
            return 0;
        }


        public override bool Write(byte[] buffer, int Count)
        {
            return false;
        }

        public override bool Purge(bool ClearFIFO = false, bool ClearInBuffer = true, bool ClearOutBuffer = true)
        {
            return true;
        }

        protected override int GetAvailableForRead()
        {
            int retval = 0;
            return retval;
        }

        /// <summary>
        /// GetAvailableForRead returns 0 without setting an error. This status is therefore
        /// DeviceError only when an error was already recorded, and Continued otherwise, which
        /// keeps ParseNextPacket working on bytes already in the FIFO.
        /// </summary>
        protected override GetAvailableStatus CheckAvailableData()
        {
            GetAvailableForRead();
            if (ErrorCode != CoreErrorCode.None)
            {
                return GetAvailableStatus.DeviceError;
            }

            return GetAvailableStatus.Continued;
        }


        public override Boolean Ping()
        {
            return false;
        }



    }
}
