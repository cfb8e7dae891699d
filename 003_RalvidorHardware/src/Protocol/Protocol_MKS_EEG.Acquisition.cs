using System;

using Ralvidor.Essentials;

using Ralvidor.Hardware.Protocol.MKS;

namespace Ralvidor.Hardware.Protocol
{
    /// <summary>
    /// MKS.EEG - based device: acquisition setup and reading the driver's data into the FIFO.
    /// </summary>
    internal partial class Protocol_MKS_EEG
    {
        /// <summary>
        /// Builds the emitters and the data buffer, picks the FIFO whose tick layout holds the
        /// device's channels, and sends the sampling rate to the driver.
        /// </summary>
        bool IConveyor.Setup()
        {
            Resource_MultiChannel Resource = this.Description.Resource as Resource_MultiChannel;

            bool result = Resource.PopulateEmitterFactory(true, Resource.DataType);
            Resource.Reconcile(Description, UTID.Binary);

            int ChannelCount = Resource.InputHardwareChannelCountInternal;

            // The samples arrive as whole ticks of 32-bit values, kept in the FIFO rather than in
            // DataIn, which only receives each read.
            Resource.DataBuffer.BytesPerTick = 4;
            Resource.DataBuffer.TicksWaitingToSkip = Resource.DataBuffer.TicksSkip;
            Resource.DataBuffer.Deploy();

            if (ChannelCount > NVX.DataTick36.Count)
                fifo = new MKSFIFOBuffer52(FIFOLength);
            else if (ChannelCount > NVX.DataTick24.Count)
                fifo = new MKSFIFOBuffer36(FIFOLength);
            else
                fifo = new MKSFIFOBuffer24(FIFOLength);
            fifo.SetDataTickCount(Resource.DataBuffer.TicksMax);

            ClearTransformParameters();
            ReadFails = 0;

            // Only the rate is changed; the driver keeps its current data mode.
            uint Mode = 0;
            NVX.GetDataMode(IDHandle, ref Mode);
            NVX.DataSettings Settings = new NVX.DataSettings();
            Settings.DataRate = GetFrequencyCode(ChannelCount, (int)Resource.EmitterFactory.SamplingFrequency);
            if (NVX.SetDataMode(IDHandle, Mode, ref Settings) != (int)NVX.Errors.OK)
            {
                HALError.AssignCoreCode(HALCoreErrorCode.ParametersFail);
                return false;
            }

            return result;
        }

        /// <summary>
        /// Reads what the driver holds into Buffer and appends it to the FIFO; RequestCount is
        /// then the number of bytes waiting in the FIFO. The driver returns the byte count, or a
        /// negative code on failure; after ReadRetryCount failed reads in a row the scan gives up
        /// with Exceed.
        /// </summary>
        private unsafe GetAvailableStatus GetAvailableData(byte[] Buffer, ref uint RequestCount)
        {
            if ((IDHandle == 0) || (Buffer == null) || (fifo == null))
                return GetAvailableStatus.Fail;

            try
            {
                int received = -1;
                for (int retries = 0; retries < ReadRetryCount; retries++)
                {
                    fixed (byte* data = Buffer)
                    {
                        received = NVX.GetData(IDHandle, (IntPtr)data, (uint)Buffer.Length);
                    }
                    if (received >= 0)
                        break;
                    ReadFails++;
                }

                if (received < 0)
                    return GetAvailableStatus.Exceed;

                if (received > 0)
                    fifo.Write(Buffer, Math.Min(received, Buffer.Length));

                RequestCount = (uint)fifo.AvailableBytes;
                return GetAvailableStatus.OK;
            }
            catch (Exception)
            {
                return GetAvailableStatus.Exception;
            }
        }
    }
}
