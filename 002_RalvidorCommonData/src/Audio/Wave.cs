/*
 * Keeps a canonical 44-byte PCM WAV header in RawHeader and exposes its fields as properties that
 * read and write little-endian bytes at fixed offsets, beside two sample buffers. ReadHeader walks
 * a file's chunks and rebuilds that fixed layout, leaving the stream at the first sample byte;
 * SetHeader writes a fresh header. SetSoundDataSize reallocates both buffers, so the header must
 * be copied into byWaveDataOriginal afterwards, which SetHeader does.
 */
using System;
using System.Text;

namespace Ralvidor.CommonData.Audio
{
    public class Wave
    {
        /// <summary>
        /// 512 bytes: the 44-byte header plus room for a larger fmt body, which ReadHeader copies
        /// in at offset 20.
        /// </summary>
        public byte[] RawHeader = new byte[StandardRawHeaderSizeMax];
        /// <summary>
        /// Header followed by samples; SetSoundDataSize resizes both buffers to data size plus 44.
        /// </summary>
        public byte[] byWaveDataOriginal = new byte[StandardRawHeaderSize];
        public byte[] byWaveDataEnveloped = new byte[StandardRawHeaderSize];

        public const string RIFFSignature_ = "RIFF";
        public const string WAVESignature_ = "WAVE";
        public const string FORMATSignature_ = "fmt ";
        public const string DATASignature_ = "data";

        public const int StandardRawHeaderSize = 44;
        internal const int StandardRawHeaderSizeMax = StandardRawHeaderSize + 468;

        /// <summary>
        /// Offsets into the canonical layout: fmt size 16, format tag 20, channels 22, rate 24,
        /// byte rate 28, block align 32, bits 34, data size 40.
        /// </summary>
        private int HeaderLengthOffset = 16; // "fmt ", 4 bytes
        private int FullLengthOffset = 4; // int
        private int DataLengthOffset = 40; // "data", 4 bytes
        private int PCMOffset = 20;

        private int ChannelNumberOffset = 22;
        private int SamplingRateOffset = 24; // int
        private int BitsOffset = 34;
        private int BytesPerSecondOffset = 28; // int
        private int BytesPerSampleOffset = 32;

        private int _SoundDataSize;
        public int SoundDataSize
        {
            get { return _SoundDataSize; }
        }

        /// <summary>
        /// Replaces both buffers with zeroed arrays of size plus 44, dropping header and samples.
        /// </summary>
        public void SetSoundDataSize(int SoundDataSize)
        {
            _SoundDataSize = SoundDataSize;
            byWaveDataOriginal = new byte[_SoundDataSize + StandardRawHeaderSize];
            byWaveDataEnveloped = new byte[_SoundDataSize + StandardRawHeaderSize];
        }


        /// <summary>
        /// Milliseconds by integer arithmetic, so fractions are dropped: 88200 bytes at 44100 Hz
        /// stereo 16-bit give 500. Bits other than 16 count as one byte.
        /// </summary>
        public double DataSizeToLength(long DataSize)
        {
            return (DataSize * 1000 / SamplingRate / ChannelNumber / (Bits == 16 ? 2 : 1));
        }
        /// <summary>
        /// Inverse of DataSizeToLength, truncated to whole bytes and not frame-aligned; 1000 ms at
        /// 22050 Hz mono 8-bit gives 22050.
        /// </summary>
        public int LengthToDataSize(double length)
        {
            return (int)(length * SamplingRate * ChannelNumber * (Bits == 16 ? 2 : 1) / 1000.0);
        }

        /// <summary>
        /// Starts from a fresh 512-byte array and copies the first 12 bytes as read. The fmt body
        /// goes to offset 20 with its id and size stored at 12 and 16. The data id and size go to
        /// 36 and 40 and end the walk. Other chunks are skipped by seeking, which needs a seekable
        /// stream. Returns 1 when an id or size is cut short or the fmt body is too large,
        /// otherwise 0.
        /// </summary>
        public int ReadHeader(System.IO.Stream stream)
        {
            RawHeader = new byte[StandardRawHeaderSizeMax]; // safe

            // "RIFF" + size
            stream.Read(RawHeader, 0, 12);

            byte[] buff = new byte[4];
            string strSignature;
            uint size;
            while (true)
            {
                // Signature, size
                if (stream.Read(buff, 0, 4) < 4)
                {
                    return 1;
                }
                strSignature = CommonProc.BytesToString(buff, 0);

                if (stream.Read(buff, 0, 4) < 4)
                {
                    return 1;
                }
                size = CommonProc.BytesToUInt(buff, 0);

                if (strSignature == Wave.FORMATSignature_)
                {
                    FormatSignature = strSignature;
                    HeaderLength = size;
                    // 492 bytes, the space after offset 20 in RawHeader.
                    if (HeaderLength > StandardRawHeaderSizeMax - 20)
                    {
                        return 1;
                    }
                    stream.Read(RawHeader, 20, (int)HeaderLength);
                }
                else
                    if (strSignature == Wave.DATASignature_)
                    {
                        DataSignature = strSignature;
                        DataLength = size;
                        break;
                    }
                    else
                    {
                        stream.Position += size;
                    }
            }
            return 0;
        }

        /// <summary>
        /// ChannelNumber and SamplingRate are set before Bits because the Bits setter derives byte
        /// rate and block align from them. FullLength is data plus 36 header bytes after the RIFF
        /// id and size, so 176400 gives 176436.
        /// </summary>
        public void SetHeader(int dwDataSize, int SamplingRate, int ChannelNumber, int Bits)
        {
            RIFFSignature = RIFFSignature_;
            WAVESignature = WAVESignature_;
            FormatSignature = FORMATSignature_;
            DataSignature = DATASignature_;
            PCM = 1;
            this.ChannelNumber = ChannelNumber;
            this.SamplingRate = SamplingRate;
            this.Bits = Bits;
            HeaderLength = 16;
            FullLength = (uint)(dwDataSize + 36);
            DataLength = (uint)dwDataSize;

            Buffer.BlockCopy(RawHeader, 0, byWaveDataOriginal, 0, StandardRawHeaderSize);
        }

        public string RIFFSignature
        {
            // Getters decode with Encoding.Default; setters ignore values not exactly 4 characters
            // long and keep each character's low byte.
            get { return Encoding.Default.GetString(RawHeader, 0, 4); }
            set
            {
                if (value.Length == 4)
                {
                    RawHeader[0] = (byte)value[0];
                    RawHeader[1] = (byte)value[1];
                    RawHeader[2] = (byte)value[2];
                    RawHeader[3] = (byte)value[3];
                }
            }
        }

        public string WAVESignature
        {
            get { return Encoding.Default.GetString(RawHeader, 8, 4); }
            set
            {
                if (value.Length == 4)
                {
                    RawHeader[8] = (byte)value[0];
                    RawHeader[9] = (byte)value[1];
                    RawHeader[10] = (byte)value[2];
                    RawHeader[11] = (byte)value[3];
                }
            }
        }

        public string FormatSignature
        {
            get { return Encoding.Default.GetString(RawHeader, 12, 4); }
            set
            {
                if (value.Length == 4)
                {
                    RawHeader[12] = (byte)value[0];
                    RawHeader[13] = (byte)value[1];
                    RawHeader[14] = (byte)value[2];
                    RawHeader[15] = (byte)value[3];
                }
            }

        }

        public string DataSignature
        {
            get { return Encoding.Default.GetString(RawHeader, 36, 4); }
            set
            {
                if (value.Length == 4)
                {
                    RawHeader[36] = (byte)value[0];
                    RawHeader[37] = (byte)value[1];
                    RawHeader[38] = (byte)value[2];
                    RawHeader[39] = (byte)value[3];
                }
            }
        }

        /// <summary>
        /// Four-byte fields are read with CommonProc.BytesToUInt and stored low byte first.
        /// </summary>
        public uint HeaderLength
        {
            get { return CommonProc.BytesToUInt(RawHeader, HeaderLengthOffset); }
            set
            {
                RawHeader[HeaderLengthOffset] = (byte)(value & 0x000000ff);
                RawHeader[HeaderLengthOffset + 1] = (byte)((value & 0x0000ff00) >> 8);
                RawHeader[HeaderLengthOffset + 2] = (byte)((value & 0x00ff0000) >> 16);
                RawHeader[HeaderLengthOffset + 3] = (byte)((value & 0xff000000) >> 24);
            }
        }

        public uint FullLength
        {
            get { return CommonProc.BytesToUInt(RawHeader, FullLengthOffset); }
            set
            {
                RawHeader[FullLengthOffset] = (byte)(value & 0x000000ff);
                RawHeader[FullLengthOffset + 1] = (byte)((value & 0x0000ff00) >> 8);
                RawHeader[FullLengthOffset + 2] = (byte)((value & 0x00ff0000) >> 16);
                RawHeader[FullLengthOffset + 3] = (byte)((value & 0xff000000) >> 24);
            }
        }

        public uint DataLength
        {
            get { return CommonProc.BytesToUInt(RawHeader, DataLengthOffset); }
            set
            {
                RawHeader[DataLengthOffset] = (byte)(value & 0x000000ff);
                RawHeader[DataLengthOffset + 1] = (byte)((value & 0x0000ff00) >> 8);
                RawHeader[DataLengthOffset + 2] = (byte)((value & 0x00ff0000) >> 16);
                RawHeader[DataLengthOffset + 3] = (byte)((value & 0xff000000) >> 24);
            }
        }

        public int PCM
        {
            // Two-byte fields combine the high byte shifted left 8 with the low byte.
            get { return (ushort)(((ushort)RawHeader[PCMOffset + 1] << 8) | RawHeader[PCMOffset] & 0xFF); }
            set
            {
                RawHeader[PCMOffset] = (byte)(value & 0x000000ff);
                RawHeader[PCMOffset + 1] = (byte)((value & 0x0000ff00) >> 8);
            }
        }

        public int ChannelNumber
        {
            get { return (ushort)(((ushort)RawHeader[ChannelNumberOffset + 1] << 8) | RawHeader[ChannelNumberOffset] & 0xFF); }
            set
            {
                RawHeader[ChannelNumberOffset] = (byte)(value & 0x000000ff);
                RawHeader[ChannelNumberOffset + 1] = (byte)((value & 0x0000ff00) >> 8);
            }
        }

        public int SamplingRate
        {
            get { return (int)CommonProc.BytesToUInt(RawHeader, SamplingRateOffset); }
            set
            {
                RawHeader[SamplingRateOffset] = (byte)(value & 0x000000ff);
                RawHeader[SamplingRateOffset + 1] = (byte)((value & 0x0000ff00) >> 8);
                RawHeader[SamplingRateOffset + 2] = (byte)((value & 0x00ff0000) >> 16);
                RawHeader[SamplingRateOffset + 3] = (byte)((value & 0xff000000) >> 24);
            }
        }

        public int Bits
        {
            get { return (ushort)(((ushort)RawHeader[BitsOffset + 1] << 8) | RawHeader[BitsOffset] & 0xFF); }
            set
            {
                RawHeader[BitsOffset] = (byte)(value & 0x000000ff);
                RawHeader[BitsOffset + 1] = (byte)((value & 0x0000ff00) >> 8);

                // For whole-byte sizes it also stores byte rate and block align from the current
                // rate and channels: 44100 Hz, 2 channels, 16 bits give 176400 and 4.
                if (value % 8 == 0)
                {
                    uint uiBytesPerSecond;
                    ushort usBytesPerSample;

                    int size = value / 8;
                    uiBytesPerSecond = (uint)(this.SamplingRate * (size) * this.ChannelNumber);
                    RawHeader[BytesPerSecondOffset] = (byte)(uiBytesPerSecond & 0x000000ff);
                    RawHeader[BytesPerSecondOffset + 1] = (byte)((uiBytesPerSecond & 0x0000ff00) >> 8);
                    RawHeader[BytesPerSecondOffset + 2] = (byte)((uiBytesPerSecond & 0x00ff0000) >> 16);
                    RawHeader[BytesPerSecondOffset + 3] = (byte)((uiBytesPerSecond & 0xff000000) >> 24);

                    usBytesPerSample = (ushort)((size) * (this.ChannelNumber));
                    RawHeader[BytesPerSampleOffset] = (byte)(usBytesPerSample & 0x000000ff);
                    RawHeader[BytesPerSampleOffset + 1] = (byte)((usBytesPerSample & 0x0000ff00) >> 8);
                }
            }
        }
    }
}
