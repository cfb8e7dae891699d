/*
 * Decodes the serial device's 80-byte stream packets and holds its acquisition settings.
 * FarmedFIFOBuffer copies packet-sized runs out of the ring buffer it inherits.
 * Farmed24_FIFOBuffer lays each copy over FarmedDataTick24 to expose the counter and 24
 * sign-extended samples. SetDataTickCount must run before Read, because it allocates the tick
 * array and sets the packet size that Read copies by. FarmedSettings rounds rate and gain to the
 * values that SetSettings encodes into its command frame.
 */
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace Ralvidor.Hardware.Protocol.Farmed
{
    internal class FarmedFIFOBuffer : FIFOBuffer
    {
        /// <summary>
        /// Bytes per packet; it stays 0 until a subclass's SetDataTickCount sets it.
        /// </summary>
        public int WholeTickSize;

        public FarmedFIFOBuffer(int Length) : base(Length)
        {

        }

        /// <summary>
        /// Copies TickSize bytes starting at ByteStart, wrapping with modulo FIFO.Length, then
        /// moves ByteStart on. Example: with a 100-byte FIFO, ByteStart 90 and TickSize 80, it
        /// reads indices 90 to 99 and then 0 to 69. ByteStart itself is never wrapped; the modulo
        /// is applied on each read. buf must hold TickSize bytes.
        /// </summary>
        protected unsafe virtual void ReadBytes(byte* buf, int TickSize)
        {
            fixed (byte* pFIFO = &FIFO[0])
            {
                for (int i = 0; i < TickSize; i++)
                {
                    int FIFOIndex = (int)((ulong)(ByteStart + i) % (ulong)FIFO.Length);
                    buf[i] = pFIFO[FIFOIndex];
                }
            }
            ByteStart += TickSize;
        }

        /// <summary>
        /// The base versions of Read and the getters below do nothing and return null or 0;
        /// Farmed24_FIFOBuffer overrides all of them except GetStatus.
        /// </summary>
        public virtual void Read(int TickCount)
        {

        }

        public virtual int[] GetDataInts(int index)
        {
            return null;
        }

        public virtual uint GetStatus(int index)
        {
            return 0;
        }

        public virtual uint GetCounter(int index)
        {
            return 0;
        }

        public virtual void SetDataTickCount(int TickCount)
        {
            WholeTickSize = 0;
        }
    }



    /// <summary>
    /// Lays out one 80-byte packet. DataByte covers all of it; bytes 0 to 2 are the big-endian
    /// counter, byte 3 is DevID, byte 4 is Keys, bytes 5 to 7 are reserved, and Data is the 72
    /// payload bytes after them.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    public unsafe struct FarmedDataTick24
    {
        public const int Count = 80;

        [FieldOffset(0)]
        public fixed byte DataByte[Count];

        [FieldOffset(0)]
        public byte SampleCount1;
        [FieldOffset(1)]
        public byte SampleCount2;
        [FieldOffset(2)]
        public byte SampleCount3;
        [FieldOffset(3)]
        public byte DevID;


        [FieldOffset(4)]
        public byte Keys;
        [FieldOffset(5)]
        public byte res1;
        [FieldOffset(6)]
        public byte res2;
        [FieldOffset(7)]
        public byte res3;


        [FieldOffset(8)]
        public fixed byte Data[Count - 8];

        /// <summary>
        /// Example: bytes 0x01, 0x02, 0x03 give 66051.
        /// </summary>
        public uint Counter
        {
            get
            {
                return (((uint)SampleCount1) << 16) + (((uint)SampleCount2) << 8) + ((uint)SampleCount3);
            }
        }

        /// <summary>
        /// The payload as 24 samples of 3 bytes each, big-endian like the counter and sign
        /// extended, so FF FF FE gives -2.
        /// </summary>
        public int[] GetDataints()
        {
            int[] samples = new int[(Count - 8) / 3];
            for (int i = 0; i < samples.Length; i++)
            {
                int value = (Data[3 * i] << 16) | (Data[3 * i + 1] << 8) | Data[3 * i + 2];
                samples[i] = (value << 8) >> 8;
            }
            return samples;
        }
    }

    internal class Farmed24_FIFOBuffer : FarmedFIFOBuffer
    {
        public FarmedDataTick24[] DataTick;
        public Farmed24_FIFOBuffer(int Length) : base(Length)
        {
        }

        /// <summary>
        /// Marshal.SizeOf of the struct is 80, the length of DataByte, so each tick copies one
        /// whole packet.
        /// </summary>
        public override void SetDataTickCount(int TickCount)
        {
            DataTick = new FarmedDataTick24[TickCount];
            WholeTickSize = Marshal.SizeOf(typeof(FarmedDataTick24));
        }

        /// <summary>
        /// Reads TickCount packets in order into the first TickCount elements of DataTick. The FIFO
        /// must hold that many packets, and TickCount must not exceed the count passed to
        /// SetDataTickCount. temp is reused, but struct assignment copies it, so each element keeps
        /// its own bytes.
        /// </summary>
        public override unsafe void Read(int TickCount)
        {
            FarmedDataTick24 temp = new FarmedDataTick24();

            for (int i = 0; i < TickCount; i++)
            {
                ReadBytes(temp.DataByte, WholeTickSize);

                DataTick[i] = temp;
            }
        }

        public override int[] GetDataInts(int index)
        {
            return (DataTick[index].GetDataints());
        }

        public override uint GetCounter(int index)
        {
            return DataTick[index].Counter;
        }
    }

    public class FarmedSettings
    {
        private const int _chanels_count = 21;
        private const int _exchanels_count = 3;
        private const int _interaction_count = 4;
        /// <summary>
        /// SetSettings sends 0 to 3 as 'C', 'L', 'A' and 'B', and sends any other value as it sends
        /// 0.
        /// </summary>
        public int reference_mode { get; set; } //0: CM; 1: Linked; 2: A1; 3: A2

        public bool test_signal { get; set; } //true: test mode; false: no test mode

        public bool leadoff_mode { get; set; } //true: leadoff mode; false: leadoff mode off

        private int _sampling_rate = 2000; // 250, 500, 1000, 2000
        /// <summary>
        /// The setter rounds up to the next supported rate: 300 becomes 500, 1001 becomes 2000, and
        /// 0 or a negative value becomes 250.
        /// </summary>
        public int sampling_rate
        {
            get { return _sampling_rate; }
            set
            {
                if (value <= 250)
                { _sampling_rate = 250; }
                else if (value > 250 && value <= 500)
                { _sampling_rate = 500; }
                else if (value > 500 && value <= 1000)
                { _sampling_rate = 1000; }
                else if (value > 1000)
                { _sampling_rate = 2000; }
            }
        }

        private int _gain = 24; //1, 2, 4, 6, 8, 12, 24
        /// <summary>
        /// Rounds up in the same way to 1, 2, 4, 6, 8, 12 or 24: 3 becomes 4, 9 becomes 12, and 13
        /// or more becomes 24.
        /// </summary>
        public int gain
        {
            get { return _gain; }
            set
            {
                if (value <= 1)
                { _gain = 1; }
                else if (value > 1 && value <= 2)
                { _gain = 2; }
                else if (value > 2 && value <= 4)
                { _gain = 4; }
                else if (value > 4 && value <= 6)
                { _gain = 6; }
                else if (value > 6 && value <= 8)
                { _gain = 8; }
                else if (value > 8 && value <= 12)
                { _gain = 12; }
                else if (value > 12)
                { _gain = 24; }
            }
        }

        private int _exgain = 24; //1, 2, 4, 6, 8, 12, 24
        /// <summary>
        /// Rounds exactly as gain does; the constructor doesn't set it, so it starts at the field's
        /// 24.
        /// </summary>
        public int exgain
        {
            get { return _exgain; }
            set
            {
                if (value <= 1)
                { _exgain = 1; }
                else if (value > 1 && value <= 2)
                { _exgain = 2; }
                else if (value > 2 && value <= 4)
                { _exgain = 4; }
                else if (value > 4 && value <= 6)
                { _exgain = 6; }
                else if (value > 6 && value <= 8)
                { _exgain = 8; }
                else if (value > 8 && value <= 12)
                { _exgain = 12; }
                else if (value > 12)
                { _exgain = 24; }
            }
        }

        /// <summary>
        /// Public arrays that callers may replace. SetSettings sends only the first 24 channel
        /// flags and the first 8 extra flags, and reads interaction[0] to interaction[3].
        /// </summary>
        public bool[] channels_on = new bool[_chanels_count];
        public bool[] exchannels_on = new bool[_exchanels_count];
        public char[] interaction = new char[_interaction_count];

        /// <summary>
        /// Defaults are rate 250, gain 24, all 21 channels on, extra channels off, reference mode 0
        /// and each interaction entry '0'.
        /// </summary>
        public FarmedSettings()
        {
            test_signal = false;
            reference_mode = 0;
            leadoff_mode = false;
            sampling_rate = 250;
            gain = 24;

            for (int i = 0; i < _chanels_count; i++) { channels_on[i] = true; }
            for (int i = 0; i < _exchanels_count; i++) { exchannels_on[i] = false; }
            for (int i = 0; i < _interaction_count; i++) { interaction[i] = '0'; }
        }
    }


}
