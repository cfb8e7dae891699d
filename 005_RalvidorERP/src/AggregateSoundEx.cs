/*
 * Builds 16-bit PCM WAVE data in two byte buffers held by the shared Wave object. The raw buffer
 * is filled either by Read, which converts a file to 44100 Hz stereo 16-bit, or by Generate, which
 * synthesizes one interleaved channel per ImpulseParameters entry. Envelope then fills the second
 * buffer from the raw one. Both buffers hold a 44-byte header slot followed by little-endian
 * samples. The usual order is Generate, Envelope, then Write with SoundMode.Enveloped, since that
 * Write outputs only what Envelope put in the second buffer. ImpulseList is shared state: its
 * count is the channel count in Generate, Envelope and Write, and Generate stores SamplesCount and
 * Period into its entries.
 */
using System.Collections.Generic;
using Ralvidor.CommonData.Audio;


namespace Ralvidor.ERP
{
    using System;
    using System.IO;


    public class AggregateSoundEx
    {
        /// <summary>
        /// Selects which buffer Write sends: RawAndImpulse (0) writes byWaveDataOriginal, and every
        /// other value, Enveloped included, writes byWaveDataEnveloped.
        /// </summary>
        enum SoundMode  { RawAndImpulse = 0, Enveloped = 1 };

        /// <summary>
        /// Reseeded for each channel in Envelope from that impulse's hash code, so two channels
        /// backed by the same ImpulseParameters instance get the same seed and therefore the same
        /// noise.
        /// </summary>
        Random Noise;
        public Wave wave = new Wave();
        private bool mono = true;
        public List<ImpulseParameters> ImpulseList;
        private bool truncated = false;
        public bool Mono { get { return this.mono; } }  

        void DetectImpulseParameters()
        {
        }

        public AggregateSoundEx()
        {
            ImpulseList = new List<ImpulseParameters>();
        }

        /// <summary>
        /// True after Read when Wave.DataSizeToLength reported more than 1000 for the file's data,
        /// in which case only the data size for 1000 was read.
        /// </summary>
        public bool Truncated
        {
            get { return truncated; }
        }


        /// <summary>
        /// Loads a WAVE file into byWaveDataOriginal. When the three conversion ratios below all
        /// stay 1, the file's header and bytes are copied unchanged. Otherwise the data is
        /// rewritten under a new 44100 Hz, 2-channel, 16-bit header by upsampling, duplicating mono
        /// and widening 8-bit samples. The header fields are echoed to the console first.
        /// </summary>
        public void Read(string FileName)
        {

            FileStream fs = null;
            try
            {
                fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                wave.ReadHeader(fs); //чтение WAVE заголовка файла


                Console.WriteLine("RIFF = " + wave.RIFFSignature);
                Console.WriteLine("FullLength = " + wave.FullLength);
                Console.WriteLine("WAVE = " + wave.WAVESignature);
                Console.WriteLine("fmt = " + wave.FormatSignature);
                Console.WriteLine("PCM = " + wave.PCM);
                Console.WriteLine("Freq = " + wave.SamplingRate);
                Console.WriteLine("Channels = " + wave.ChannelNumber);
                Console.WriteLine("Bits = " + wave.Bits);
                Console.WriteLine("HeaderLength = " + wave.HeaderLength);
                Console.WriteLine("DATA = " + wave.DataSignature);
                Console.WriteLine("DataLength = " + wave.DataLength);
                Console.WriteLine("HeaderLength = " + wave.HeaderLength);



                // Each Proportion is how many times larger the output gets along one axis.
                // ChannelProportion is 2 for mono, AmplitudeProportion is 2 or 4 for 22050 or
                // 11025 Hz, and BitsProportion is 2 for 8-bit. Any value not listed leaves its
                // ratio at 1.
                int ChannelProportion = 1;
                int ChannelNumberSource;

                int AmplitudeProportion = 1;
                int AmplitudeNumberSource;

                int BitsProportion = 1;
                int ByteNumberSource;



                ChannelNumberSource = wave.ChannelNumber;
                if (wave.ChannelNumber == 2)
                    ChannelProportion = 1;
                else
                {
                    if (wave.ChannelNumber == 1)
                        ChannelProportion = 2;
                }

                AmplitudeProportion = 1;
                if (wave.SamplingRate == 44100)
                    AmplitudeProportion = 1;
                else
                {
                    if (wave.SamplingRate == 22050)
                        AmplitudeProportion = 2;
                    else
                    {
                        if (wave.SamplingRate == 11025)
                            AmplitudeProportion = 4;
                    }
                }

                BitsProportion = 1;
                // Bytes per source sample; any depth other than 16 bits is read as one byte.
                ByteNumberSource = (wave.Bits == 16) ? 2 : 1;
                if (wave.Bits == 16) BitsProportion = 1; else { if (wave.Bits == 8) BitsProportion = 2; }

                int ReadLength = (int)(wave.DataLength);
                double Seconds = wave.DataSizeToLength((long)ReadLength);
                truncated = false;
                // Long data is cut to the size LengthToDataSize gives for 1000, and Truncated
                // records the cut.
                if (Seconds > 1000)
                {
                    ReadLength = wave.LengthToDataSize(1000);
                    truncated = true;
                }

                byte[] rawData = new byte[ReadLength];
                fs.Read(rawData, 0, ReadLength);
                // Output size is the source size times all three ratios. For example, 1000 bytes
                // of 8-bit mono at 11025 Hz become 1000 * 4 * 2 * 2 = 16000 bytes of 44100 Hz
                // stereo 16-bit.
                wave.SetSoundDataSize(ReadLength * AmplitudeProportion * ChannelProportion * BitsProportion);

                // Equal sizes mean every ratio is 1, so the source header and samples go in
                // unchanged.
                if (wave.SoundDataSize == ReadLength)
                {
                    Buffer.BlockCopy(wave.RawHeader, 0, wave.byWaveDataOriginal, 0, 44);
                    Buffer.BlockCopy(rawData, 0, wave.byWaveDataOriginal, 44, wave.SoundDataSize);
                }
                else
                {
                    // The header is rebuilt for the converted format before being copied into the
                    // first 44 bytes.
                    wave.SetHeader(wave.SoundDataSize, 44100, 2, 16);

                    Buffer.BlockCopy(wave.RawHeader, 0, wave.byWaveDataOriginal, 0, 44);

                    byte bl, bh;
                    short xl, xr;

                    // These hold the previous frame's left and right values, which are the start
                    // point for interpolation. They begin at 0, and the j = 0 step writes the
                    // previous value, so the output starts with a zero frame.
                    short xl1 = 0, xr1 = 0;
                    // Steps one source frame at a time, i.e. channels times bytes per sample: 4
                    // bytes for 16-bit stereo, 1 byte for 8-bit mono.
                    for (int Sts = 0; Sts < ReadLength; Sts += ChannelNumberSource * ByteNumberSource)
                    {
                        if (ByteNumberSource == 1)
                        {
                            bl = rawData[Sts + 0];
                            // 8-bit WAVE samples are unsigned around 128. Subtracting 128 and
                            // shifting left by 8 maps 0..255 to -32768..32512.
                            xl = (short)((bl - 128) << 8);
                            // Mono input is duplicated to the right channel.
                            xr = xl;
                            if (ChannelNumberSource == 2)
                            {
                                bl = rawData[Sts + 1];
                                xr = (short)((bl - 128) << 8);
                            }
                        }
                        else /* ByteNumber = 2 */
                        {
                            bl = rawData[Sts + 0];
                            bh = rawData[Sts + 1];
                            // 16-bit samples are little-endian, low byte first.
                            xl = (short)(bl | (bh << 8));
                            xr = xl;
                            if (ChannelNumberSource == 2)
                            {
                                bl = rawData[Sts + 2];
                                bh = rawData[Sts + 3];
                                xr = (short)(bl | (bh << 8));
                            }
                        }


                        short x = 0;
                        for (int j = 0; j < AmplitudeProportion; j++)
                        {
                            // Each source frame expands to AmplitudeProportion output frames of 4
                            // bytes. For 8-bit mono at 22050 Hz, Sts = 1 starts at 44 + 1 * 2 * 2
                            // * 2 = 52 and fills the frames at 52 and 56.
                            int pos = 44 + Sts * ChannelProportion * AmplitudeProportion * BitsProportion + j * 2 * 2;
                            // Linear interpolation from the previous frame to this one. With
                            // AmplitudeProportion 4, xl1 = 0 and xl = 400, the steps j = 0..3
                            // write 0, 100, 200 and 300.
                            x = (short)((xl - xl1) * j / AmplitudeProportion + xl1);
                            wave.byWaveDataOriginal[pos + 0] = (byte)(x & 0xFF);
                            // The mask keeps only bits 8 to 15 of the sign-extended value, so the
                            // shift yields the high byte.
                            wave.byWaveDataOriginal[pos + 1] = (byte)((x & 0xFF00) >> 8);
                            x = (short)((xr - xr1) * j / AmplitudeProportion + xr1);
                            wave.byWaveDataOriginal[pos + 2] = (byte)(x & 0xFF);
                            wave.byWaveDataOriginal[pos + 3] = (byte)((x & 0xFF00) >> 8);
                        }
                        xl1 = xl;
                        xr1 = xr;
                    }
                }
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }


        /// <summary>
        /// Creates or overwrites FileName and writes the 44-byte header slot plus SoundDataSize
        /// bytes of the chosen buffer. The header is first set to 44100 Hz, 16 bits and one channel
        /// per ImpulseList entry.
        /// </summary>
        public void Write(String FileName, int Mode = (int)SoundMode.Enveloped)
        {
            int ImpulseNumber = ImpulseList.Count;
            int BytePerChannel = 2;
            wave.SetHeader(wave.SoundDataSize, 44100, ImpulseNumber, BytePerChannel * 8);

            FileStream fs = null;
            try
            {
                fs = new FileStream(FileName, FileMode.Create);
                if (Mode == (int)SoundMode.RawAndImpulse)
                    fs.Write(wave.byWaveDataOriginal, 0, wave.SoundDataSize + 44);
                else
                    fs.Write(wave.byWaveDataEnveloped, 0, wave.SoundDataSize + 44);

            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Works like the other Write, but with caller-given rate and bit depth. The data bytes are
        /// written unchanged, so the header describes them only when these values match the ones
        /// passed to Generate.
        /// </summary>
        public void Write(int SamplingFrequency, int BitsPerSample, String FileName, int Mode = (int)SoundMode.Enveloped)
        {
            int ImpulseNumber = ImpulseList.Count;
            wave.SetHeader(wave.SoundDataSize, SamplingFrequency, ImpulseNumber, BitsPerSample);

            FileStream fs = null;
            try
            {
                fs = new FileStream(FileName, FileMode.Create);

                if (Mode == (int)SoundMode.RawAndImpulse)
                    fs.Write(wave.byWaveDataOriginal, 0, wave.SoundDataSize + 44);
                else
                    fs.Write(wave.byWaveDataEnveloped, 0, wave.SoundDataSize + 44);

            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Synthesizes one channel per ImpulseList entry into byWaveDataOriginal, interleaved frame
        /// by frame. The total size comes from the longest impulse, and each shorter channel stops
        /// after its own SamplesCount. Sample bytes are written only when BitsPerSample is 16;
        /// other depths set the size and header but store no samples here.
        /// </summary>
        public void Generate(int SamplingFrequency, int BitsPerSample)
        {
            List<ImpulseParameters> list = ImpulseList;
            
            int ChannelNumberSource = list.Count;
            int BytePerChannel = BitsPerSample / 8;


            int MaxNumberSamples = 0;

            int i;
            for (i = 0; i < list.Count; i++)
            {
                // Length is divided by 1000 against a per-second rate, so it is treated as
                // milliseconds. The 0.000001 keeps a product that lands just under a whole number
                // from being truncated one short. For example, Length 250 at 44100 Hz, 16-bit, 2
                // channels gives 11025 samples and 11025 * 2 * 2 = 44100 bytes.
                int SourceDataSize = (int)(list[i].Length * SamplingFrequency / 1000 + 0.000001) * BytePerChannel * ChannelNumberSource;
                if (SourceDataSize > MaxNumberSamples) MaxNumberSamples = SourceDataSize;
                // Divides the multiplication back out to get this impulse's own frame count.
                list[i].SamplesCount = SourceDataSize / ChannelNumberSource / BytePerChannel;
            }

            wave.SetSoundDataSize(MaxNumberSamples);
            wave.SetHeader(MaxNumberSamples, SamplingFrequency, ChannelNumberSource, BytePerChannel * 8);
            int DataOffset = 44;
            for (int id = 0; id < ChannelNumberSource; id++)
            {
                double phase = 0;
                // Period is the phase step per sample. At 200 Hz and 44100 Hz it is about 0.0285
                // radians.
                list[id].Period = 2.0 * Math.PI * list[id].Frequency / SamplingFrequency;


                for (int js = 0; js < list[id].SamplesCount; js++)
                {
                    double pval = 0;
                    switch (list[id].Form)
                    {
                        case ImpulseType.Raw:
                            pval = 0;
                            break;
                        case ImpulseType.Sin:
                            // The Sin phase is never wrapped. Its peak of 32768 lies outside short
                            // range and is clamped to 32767 below.
                            pval = 32768.0 * Math.Sin(phase);
                            phase += list[id].Period;
                            break;
                        // A square wave taken from the sign of sin(phase): 32767 in the first half
                        // period and -32768 in the second.
                        case ImpulseType.Menadr:
                            if (Math.Sin(phase) >= 0)
                                pval = 32767.0;
                            else
                                pval = -32768.0;
                            phase += list[id].Period;
                            break;
                        case ImpulseType.Triangle:
                            pval = 0;
                            // Piecewise over one period, with phase in [0, 2*pi). The value rises
                            // from 0 to 32768 up to pi/2, falls to 0 at pi and to -32768 at
                            // 3*pi/2, then climbs back to 0 at 2*pi.
                            if (phase >= 0 && phase < Math.PI * 0.5) pval = (65536.0 * phase) / Math.PI;
                            if (phase >= Math.PI * 0.5 && phase < Math.PI || phase >= Math.PI && phase < Math.PI * 1.5) pval = 65536.0 - ((65536.0 * phase) / Math.PI);
                            if (phase >= (Math.PI * 1.5) && phase < Math.PI * 2) pval = ((65536.0 * phase) / Math.PI) - 131072.0;
                            phase += list[id].Period;
                            // Wrapping once per period keeps the phase inside the ranges tested
                            // above.
                            if (phase >= Math.PI * 2) phase -= Math.PI * 2;
                            break;
                        case ImpulseType.Saw:
                            // Ramps from -32768 at phase 0 toward 32768 at 2*pi.
                            pval = (65536.0 * phase) / (Math.PI * 2) - 32768.0;
                            phase += list[id].Period;
                            if (phase >= Math.PI * 2) phase -= Math.PI * 2;
                            break;
                        case ImpulseType.Rectangle:
                            // R is the phase reached Plato milliseconds into a period, so the
                            // output is 32767 for the first Plato ms of each period and 0 after
                            // that. For example, Frequency 1 with Plato 500 gives R = pi: half
                            // high, half zero.
                            double R = list[id].Plato * 2.0 * Math.PI * list[id].Frequency / 1000.0;
                            if (phase >= 0 && phase <= R) pval = 32767.0; else pval = 0;
                            phase += list[id].Period;
                            if (phase >= Math.PI * 2) phase -= Math.PI * 2;
                            break;
                    }
                    // A 16-bit sample for frame js, channel id is stored little-endian at offset
                    // 44 + (js * channels + id) * 2.
                    if (BytePerChannel == 2)
                    {
                        // Clamping before the cast keeps 32768 from wrapping to a negative short.
                        if (pval < -32768.0) pval = -32768.0;
                        if (pval > 32767.0) pval = 32767.0;
                        short x = (short)(pval);
                        wave.byWaveDataOriginal[DataOffset + (js * ChannelNumberSource + id) * BytePerChannel + 0] = (byte)(x & 0xFF);
                        wave.byWaveDataOriginal[DataOffset + (js * ChannelNumberSource + id) * BytePerChannel + 1] = (byte)((x & 0xFF00) >> 8);
                    }
                }
            }
        }

        /// <summary>
        /// Same synthesis as Generate(int, int), fixed at 44100 Hz and 16 bits.
        /// </summary>
        public void Generate()
        {
            List<ImpulseParameters> list = ImpulseList;

            int ChannelNumberSource = list.Count;
            int BytePerChannel = 2;
            int SamplingFrequency = 44100;


            int MaxNumberSamples = 0;

            int i;
            for (i = 0; i < list.Count; i++)
            {
                int SourceDataSize = (int)(list[i].Length * 44100 / 1000 + 0.000001) * BytePerChannel * ChannelNumberSource;
                if (SourceDataSize > MaxNumberSamples) MaxNumberSamples = SourceDataSize;
                list[i].SamplesCount = SourceDataSize / ChannelNumberSource / BytePerChannel;
            }

            wave.SetSoundDataSize(MaxNumberSamples);
            wave.SetHeader(MaxNumberSamples, 44100, ChannelNumberSource, BytePerChannel * 8);
            int DataOffset = 44;
            for (int id = 0; id < ChannelNumberSource; id++)
            {
                double phase = 0;
                list[id].Period = 2.0 * Math.PI * list[id].Frequency / SamplingFrequency;


                for (int js = 0; js < list[id].SamplesCount; js++)
                {
                    double pval = 0;
                    switch (list[id].Form)
                    {
                        case ImpulseType.Raw:
                            pval = 0;
                            break;
                        case ImpulseType.Sin:
                            pval = 32768.0 * Math.Sin(phase);
                            phase += list[id].Period;
                            break;
                        case ImpulseType.Menadr:
                            if (Math.Sin(phase) >= 0)
                                pval = 32767.0;
                            else
                                pval = -32768.0;
                            phase += list[id].Period;
                            break;
                        case ImpulseType.Triangle:
                            pval = 0;
                            if (phase >= 0 && phase < Math.PI * 0.5) pval = (65536.0 * phase) / Math.PI;
                            if (phase >= Math.PI * 0.5 && phase < Math.PI || phase >= Math.PI && phase < Math.PI * 1.5) pval = 65536.0 - ((65536.0 * phase) / Math.PI);
                            if (phase >= (Math.PI * 1.5) && phase < Math.PI * 2) pval = ((65536.0 * phase) / Math.PI) - 131072.0;
                            phase += list[id].Period;
                            if (phase >= Math.PI * 2) phase -= Math.PI * 2;
                            break;
                        case ImpulseType.Saw:
                            pval = (65536.0 * phase) / (Math.PI * 2) - 32768.0;
                            phase += list[id].Period;
                            if (phase >= Math.PI * 2) phase -= Math.PI * 2;
                            break;
                        case ImpulseType.Rectangle:
                            double R = list[id].Plato * 2.0 * Math.PI * list[id].Frequency / 1000.0;
                            if (phase >= 0 && phase <= R) pval = 32767.0; else pval = 0;
                            phase += list[id].Period;
                            if (phase >= Math.PI * 2) phase -= Math.PI * 2;
                            break;
                    }
                    if (BytePerChannel == 2)
                    {
                        if (pval < -32768.0) pval = -32768.0;
                        if (pval > 32767.0) pval = 32767.0;
                        short x = (short)(pval);
                        wave.byWaveDataOriginal[DataOffset + (js * ChannelNumberSource + id) * BytePerChannel + 0] = (byte)(x & 0xFF);
                        wave.byWaveDataOriginal[DataOffset + (js * ChannelNumberSource + id) * BytePerChannel + 1] = (byte)((x & 0xFF00) >> 8);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts each impulse's SlopeNodes by ascending Pos using pairwise swaps. ActiveSlopeNode
        /// moves with whichever node it indexed, so it keeps pointing at the same node. Nodes with
        /// equal Pos are never swapped with each other directly.
        /// </summary>
        void SortSlopeNodes()
        {
            for (int i = 0; i < ImpulseList.Count; i++)
            {
                for (int j = 0; j < ImpulseList[i].SlopeNodes.Count; j++)
                {
                    for (int k = j + 1; k < ImpulseList[i].SlopeNodes.Count; k++)
                    {
                        if (ImpulseList[i].SlopeNodes[k].Pos < ImpulseList[i].SlopeNodes[j].Pos)
                        {
                            SlopeNode q = ImpulseList[i].SlopeNodes[j];
                            ImpulseList[i].SlopeNodes[j] = ImpulseList[i].SlopeNodes[k];
                            ImpulseList[i].SlopeNodes[k] = q;
                            if (k == ImpulseList[i].ActiveSlopeNode) ImpulseList[i].ActiveSlopeNode = j;
                            else
                            {
                                if (j == ImpulseList[i].ActiveSlopeNode) ImpulseList[i].ActiveSlopeNode = k;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Fills byWaveDataEnveloped from byWaveDataOriginal. Each channel is scaled by a
        /// piecewise-linear gain over a 0..1000 position scale, mixed with optional noise, and
        /// scaled by AmplitudeLevel percent. It assumes 16-bit interleaved frames with one channel
        /// per ImpulseList entry, the layout Generate writes at 16 bits. SlopeNodes are sorted in
        /// place first.
        /// </summary>
        public void Envelope()
        {
            Buffer.BlockCopy(wave.byWaveDataOriginal, 0, wave.byWaveDataEnveloped, 0, 44);
            SortSlopeNodes();
            double x1 = 0, x2 = 1000, y1 = 0, y2 = 0;

            int DataOffset = 44;


            int ChannelNumberSource = ImpulseList.Count;
            int BytePerChannel = 2;
            int ChannelDataSize = ChannelNumberSource * BytePerChannel;
            // Frame count shared by all channels, set by the longest impulse. Positions 0..1000
            // are per-mille fractions of this count, not of each impulse's own length.
            int NumberSamples = wave.SoundDataSize / ChannelDataSize;


            for (int id = 0; id < ImpulseList.Count; id++)
            {
                Noise = new Random(ImpulseList[id].GetHashCode());
                // AmplitudeLevel and NoiseLevel are percentages converted to factors, so 100
                // becomes 1.0.
                double amplitudeLevel = (double)ImpulseList[id].AmplitudeLevel / 100.0;



                double noiseLevel= (double)ImpulseList[id].NoiseLevel / 100.0;
                // ns = -1 is the segment before the first node and ns = Count - 1 is the segment
                // after the last, so n nodes give n + 1 segments.
                for (int ns = -1; ns < ImpulseList[id].SlopeNodes.Count; ns++)
                {
                    if (ns == -1)
                        if (ImpulseList[id].SlopeNodes.Count == 0)
                        {
                            // With no nodes, the gain is a flat 100 across the whole sound.
                            x1 = 0; x2 = 1000;  y1 = 100; y2 = 100;
                        }
                        else
                        {
                            // A node's Value is an attenuation: the gain is 100 - Value, so Value
                            // 0 means full level and Value 100 means silence. This lead-in ramps
                            // from gain 0 at position 0 up to the first node's gain.
                            x1 = 0; x2 = ImpulseList[id].SlopeNodes[0].Pos; y1 = 0; y2 = 100 - ImpulseList[id].SlopeNodes[0].Value;
                        }
                    else if (ns == ImpulseList[id].SlopeNodes.Count - 1)
                    {
                        // The tail ramps from the last node's gain down to 0 at position 1000.
                        // With a single node, that node has both a lead-in and a tail.
                        x1 = ImpulseList[id].SlopeNodes[ns].Pos; x2 = 1000; y1 = 100 - ImpulseList[id].SlopeNodes[ns].Value; y2 = 0;
                    }
                    else
                    {
                        x1 = ImpulseList[id].SlopeNodes[ns].Pos; x2 = ImpulseList[id].SlopeNodes[ns + 1].Pos; y1 = 100 - ImpulseList[id].SlopeNodes[ns].Value; y2 = 100 - ImpulseList[id].SlopeNodes[ns + 1].Value;
                    }
                    // Maps positions to frames: with 44100 frames, Pos 250 is frame 11025. Two
                    // nodes at the same Pos make NS1 equal NS2, so the loop body, and its division
                    // by a zero dx, never runs.
                    int NS1 = (int)(NumberSamples * x1 / 1000);
                    int NS2 = (int)(NumberSamples * x2 / 1000);
                    double dy = (double)(y2 - y1);
                    double dx = NS2 - NS1;

                    for (int js = NS1; js < NS2; js++)
                    {
                        int position = DataOffset + (js * ChannelNumberSource + id) * BytePerChannel;
                        // The gain interpolates linearly from y1 at NS1 toward y2 at NS2.
                        double y = (dy * (js - NS1)) / dx + y1;
                        short X = (short)(wave.byWaveDataOriginal[position] | (wave.byWaveDataOriginal[position + 1] << 8));
                        
                        if (ImpulseList[id].NoiseLevel > 0)
                        {
                            // X -= (X - z) * n equals X * (1 - n) + z * n. So NoiseLevel 10 keeps
                            // 90 % of the signal and adds 10 % of a uniform random value in
                            // -32768..32767.
                            short z = (short)(Noise.Next(65536) - 32768);
                            X -= (short)((X - z) * noiseLevel);
                        }


                        // The result is the sample times the AmplitudeLevel factor times the gain
                        // percent. For example, X = 20000 with AmplitudeLevel 50 and y = 80 gives
                        // 20000 * 0.5 * 80 / 100 = 8000.
                        short x = (short)(X * amplitudeLevel * y / 100.0);
                        wave.byWaveDataEnveloped[position + 0] = (byte)(x & 0xFF);
                        wave.byWaveDataEnveloped[position + 1] = (byte)((x & 0xFF00) >> 8);
                    }
                }
            }
        }

        /// <summary>
        /// Builds six 1000 ms saw channels at 44100 Hz and writes the enveloped result to a fixed
        /// path. The first four (200, 300, 500 and 400 Hz, each with 10 % noise) sound only within
        /// their own quarter of the timeline. The last two are 110 Hz at half amplitude with no
        /// nodes, so they play throughout.
        /// </summary>
        public static void GenerateTestWave()
        {
            String TestFile = @"C:\test.wav";
            AggregateSoundEx aso = new AggregateSoundEx();
            List<SlopeNode> sn = new List<SlopeNode>();
            double sn1 = 200, sn2 = 800;
            sn.Add(new SlopeNode(0, 100));
            sn.Add(new SlopeNode(sn1, 0));
            sn.Add(new SlopeNode(sn2, 100));



            double pulseLenght = 1000;
            ImpulseParameters ip = new ImpulseParameters()
            {
                Form = ImpulseType.Saw,
                Length = pulseLenght,
                Frequency = 200,
                NoiseLevel = 10,
                AmplitudeLevel = 100
            };
            ip.SlopeNodes = new List<SlopeNode>();
            // The quarter's end nodes have Value 100 (silent) and its midpoint has Value 0 (full),
            // giving a fade in and out. The lead-in and tail outside the quarter ramp between
            // gains of 0 and stay silent.
            sn1 = 0; sn2 = 250;
            ip.SlopeNodes.Add(new SlopeNode(sn1, 100));
            ip.SlopeNodes.Add(new SlopeNode(((sn1 + sn2) / 2), 0));
            ip.SlopeNodes.Add(new SlopeNode(sn2, 100));
            aso.ImpulseList.Add(ip);

            ip = new ImpulseParameters()
            {
                Form = ImpulseType.Saw,
                Length = pulseLenght,
                Frequency = 300,
                Plato = 500,
                NoiseLevel = 10, 
                AmplitudeLevel = 100
            };
            ip.SlopeNodes = new List<SlopeNode>();
            sn1 = 250; sn2 = 500;
            ip.SlopeNodes.Add(new SlopeNode(sn1, 100));
            ip.SlopeNodes.Add(new SlopeNode(((sn1 + sn2) / 2), 0));
            ip.SlopeNodes.Add(new SlopeNode(sn2, 100));
            aso.ImpulseList.Add(ip);


            ip = new ImpulseParameters()
            {
                Form = ImpulseType.Saw,
                Length = pulseLenght,
                Frequency = 500,
                Plato = 500,
                NoiseLevel = 10, 
                AmplitudeLevel = 100
            };

            ip.SlopeNodes = new List<SlopeNode>();
            sn1 = 500; sn2 = 750;
            ip.SlopeNodes.Add(new SlopeNode(sn1, 100));
            ip.SlopeNodes.Add(new SlopeNode(((sn1 + sn2) / 2), 0));
            ip.SlopeNodes.Add(new SlopeNode(sn2, 100));

            aso.ImpulseList.Add(ip);


            ip = new ImpulseParameters()
            {
                Form = ImpulseType.Saw,
                Length = pulseLenght,
                Frequency = 400,
                Plato = 500,
                NoiseLevel = 10, 
                AmplitudeLevel = 100
            };
            ip.SlopeNodes = new List<SlopeNode>();
            sn1 = 750; sn2 = 1000;
            ip.SlopeNodes.Add(new SlopeNode(sn1, 100));
            ip.SlopeNodes.Add(new SlopeNode(((sn1 + sn2) / 2), 0));
            ip.SlopeNodes.Add(new SlopeNode(sn2, 100));
            aso.ImpulseList.Add(ip);

            ip = new ImpulseParameters()
            {
                Form = ImpulseType.Saw,
                Length = pulseLenght,
                Frequency = 110,
                Plato = 500,
                NoiseLevel = 0, 
                AmplitudeLevel = 50
            };
            aso.ImpulseList.Add(ip);

            ip = new ImpulseParameters()
            {
                Form = ImpulseType.Saw,
                Length = pulseLenght,
                Frequency = 110,
                Plato = 500,
                NoiseLevel = 0, 
                AmplitudeLevel = 50
            };

            aso.ImpulseList.Add(ip);

            // Order matters: Generate fills and sizes the raw buffer, Envelope reads it to fill
            // the enveloped buffer, and Write outputs the enveloped one.
            aso.Generate();
            aso.Envelope();
            aso.Write(TestFile, (int)SoundMode.Enveloped);
        }
        
        /// <summary>
        /// Writes a two-channel signal. A 1 Hz square over 250 ms never leaves its positive half,
        /// since the phase only reaches pi/2, so both channels hold 32767 before enveloping. The
        /// envelope keeps volume percent for the first 200/1000 of the sound, i.e. 50 ms, and
        /// silences the rest; volume 100 gives 32767 for 50 ms.
        /// </summary>
        public static void Generate_2Ch_Rect_Service_Signal(int SampleRate, int BitsPerSample, String TargetFile, double volume = 100.0)
        {
            AggregateSoundEx aso = new AggregateSoundEx();
            double pulseLenght = 250;
            ImpulseParameters ip = new ImpulseParameters()
            {
                Form = ImpulseType.Menadr,
                Length = pulseLenght,
                Frequency = 1,
                Plato = 500,
                NoiseLevel = 0,
                AmplitudeLevel = 100
            };
            double sn1 = 200, sn2 = 800;
            ip.SlopeNodes = new List<SlopeNode>();
            // Node Value is an attenuation, so 100 - volume produces a gain equal to volume.
            double nsv = 100.0 - volume;
            ip.SlopeNodes.Add(new SlopeNode(0, nsv));
            ip.SlopeNodes.Add(new SlopeNode(sn1, nsv));
            // A second node at Pos 200 forms a zero-width step that the sort leaves in order. The
            // tail after it ramps from gain 0 to 0, which is silence.
            ip.SlopeNodes.Add(new SlopeNode(sn1, 100.0));

            // The same instance is added twice. Both channels therefore share SamplesCount, Period
            // and envelope, and Envelope seeds their noise identically.
            aso.ImpulseList.Add(ip);
            aso.ImpulseList.Add(ip);

            aso.Generate(SampleRate, BitsPerSample);
            aso.Envelope();
            aso.Write(SampleRate, BitsPerSample, TargetFile, (int)SoundMode.Enveloped);
        }
    }
}
