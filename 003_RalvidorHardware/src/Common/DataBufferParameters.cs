/*
 * Holds the buffer sizes and per-tick layout of a multi-channel resource's raw input bytes
 * (DataIn) and output values (DataOut). It also keeps the tick counters that a conveyor updates
 * while it scans and grabs. SetCustomLength, SetDefaultLength and BytesMax only record a length;
 * Deploy allocates the arrays and Destroy releases them, so a new length takes effect at the next
 * Deploy. The setters coerce out-of-range values rather than reject them.
 */
using System;

namespace Ralvidor.Hardware.Common
{
    [Serializable]
    public class DataBufferParameters
    {
        private const int DataInBufferSize = 32000;
        private const int DataOutBufferSize = 128000;
        //---------------------------------

        public const int DataInBufferDefaultLength = 131072;
        public const int DataOutBufferDefaultLength = 524288;
        /// <summary>
        /// Zero until a length is set; at zero, Deploy leaves the matching array unchanged, which
        /// is null on a new instance.
        /// </summary>
        private int InBufferSize = 0;
        private int OutBufferSize = 0;

        public byte[] DataIn = null;
        public int[] DataOut = null;

        private int bytespertick = 2;
        private int probespertick = 1;
        private int ticksMin = 2;
        private int ticksMax = 100;
        public int TicksSkip = 0;
        /// <summary>
        /// Ticks still to be withheld; while this is above zero, each Scan subtracts the ticks it
        /// would have reported and reports none.
        /// </summary>
        internal int TicksWaitingToSkip = 0;

        public DataBufferParameters()
        {
            TicksTotalReady = 0;
            TicksReady = 0;
            TicksReceived = 0;
        }
        public int BytesPerTick
        {
            get { return bytespertick; }
            set
            {
                // Only 2, 3 or 4 bytes per sample are kept; any other value, such as 1 or 8,
                // becomes 2.
                if (value == 2 || value == 3 || value == 4)
                {
                    bytespertick = value;
                }
                else { bytespertick = 2; }
            }
        }
        public int ProbesPerTick
        {
            get { return probespertick; }
            set
            {
                // Accepts 1, 2 or 4; any other value becomes 2, not the initial 1.
                if (value == 1 || value == 2 || value == 4)
                {
                    probespertick = value;
                }
                else { probespertick = 2; }
            }
        }
        public int TicksMin
        {
            get { return ticksMin; }
            set
            {
                // Clamped first to 1..1000 and then to TicksMax, so with TicksMax at 100 a request
                // of 500 yields 100; to raise both limits, set TicksMax first.
                ticksMin = value;
                if (ticksMin < 1) { ticksMin = 1; }
                if (ticksMin > 1000) { ticksMin = 1000; }
                if (ticksMin > ticksMax) { ticksMin = ticksMax; }
            }
        }
        public int TicksMax
        {
            get { return ticksMax; }
            set
            {
                // Clamped to 1..10000 and never below TicksMin, so with TicksMin at 20 a request
                // of 5 leaves 20.
                ticksMax = value;
                if (ticksMax < 1) { ticksMax = 1; }
                if (ticksMax > 10000) { ticksMax = 10000; }
                if (ticksMax < ticksMin) { ticksMax = ticksMin; }
            }
        }
        public int TicksTotalReady { get; internal set; }
        public int TicksReady { get; internal set; }
        public int TicksReceived { get; internal set; }

        public void SetCustomLength(int InBufferSize, int OutBufferSize)
        {
            this.InBufferSize = InBufferSize;
            this.OutBufferSize = OutBufferSize;
        }

        public void SetCustomLength(int Multiplier)
        {
            // Scales both defaults; a multiplier of 5 gives 655360 input bytes and 2621440 output
            // values.
            InBufferSize = DataInBufferDefaultLength * Multiplier;
            OutBufferSize = DataOutBufferDefaultLength * Multiplier;
        }

        public void SetDefaultLength()
        {
            InBufferSize = DataInBufferDefaultLength;
            OutBufferSize = DataOutBufferDefaultLength;
        }

        /// <summary>
        /// Capacity of DataIn in bytes, the most that one read may take; like SetCustomLength it
        /// takes effect at the next Deploy.
        /// </summary>
        public int BytesMax
        {
            get { return InBufferSize; }
            set { InBufferSize = value; }
        }

        internal void Deploy()
        {
            // Each call with a positive length allocates a fresh array, so references taken before
            // a second Deploy still point at the old arrays.
            if (InBufferSize > 0)
            {
                DataIn = new byte[InBufferSize];
            }

            if (OutBufferSize > 0)
            {
                DataOut = new int[OutBufferSize];
            }
        }

        internal void Destroy()
        {
            DataIn = null;
            DataOut = null;
        }
    }
}
