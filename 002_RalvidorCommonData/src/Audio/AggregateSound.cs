/*
 * Holds one sound as a Wave buffer plus two impulse-parameter sets, one per stereo channel, and
 * moves it between a WAV file, a synthesized waveform and an enveloped copy. Read checks for PCM
 * WAV at 44100, 22050 or 11025 Hz, mono or stereo, 8 or 16 bit, and stores it as 44100 Hz 16-bit
 * stereo in wave.byWaveDataOriginal. It then loads impulse parameters written as XML after the
 * samples, or derives defaults. Generate instead synthesizes that buffer from Imp. Envelope shapes
 * byWaveDataOriginal into wave.byWaveDataEnveloped, so it must follow Read or Generate, and Write
 * saves either buffer.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ralvidor.CommonData.Audio
{
    public class AggregateSound
    {
        /// <summary>
        /// Starts true, is set false by Read, and is set true by Generate when both channels share
        /// one impulse; when true, Envelope processes only channel 0 and copies it to the right.
        /// </summary>
        public bool Mono
        {
            get
            {
                return mono;
            }
        }

        /// <summary>
        /// Fallback when no impulse XML can be read: both channels get an ImpulseType.None shape
        /// lasting the whole sound, no slope nodes, no noise and amplitude 100. It relies on the
        /// 44100 Hz 16-bit stereo layout Read leaves behind: 4 bytes per frame after the 44-byte
        /// header.
        /// </summary>
        private void DetectImpulseParameters()
        {
            short[] MaxVal = new short[2] { 0, 0 };
            int Len;
            int DataSize;
            int bi, i;
            int m;
            int SamplesNumber;

            // Finds each channel's largest absolute sample, reading little-endian 16-bit values at
            // 44 + n*4 + bi*2, with bi 0 for left and 1 for right.
            for (bi = 0; bi < 2; bi++)
            {
                Len = wave.SoundDataSize / 4;
                SamplesNumber = 44;

                int n_start = 0;
                int n_end = Len;
                MaxVal[bi] = 0;
                for (int n = n_start; n < n_end; n++)
                {
                    i = SamplesNumber + n * 4 + bi * 2;
                    short a = (short)(wave.byWaveDataOriginal[i] | (wave.byWaveDataOriginal[i + 1] << 8));
                    short av = a;
                    if (a < 0)
                    {
                        av = (short)(-a);
                    }
                    if (av > MaxVal[bi])
                    {
                        MaxVal[bi] = av;
                    }
                }
            }

            DataSize = 1;
            if (wave.Bits == 16)
            {
                DataSize = 2;
            }
            // Duration in whole milliseconds by integer division, e.g. 176400 bytes give
            // 176400*1000/44100/2/2 = 1000.
            m = wave.SoundDataSize * 1000 / wave.SamplingRate / wave.ChannelNumber / DataSize;

            for (bi = 0; bi < 2; bi++)
            {
                // With no nodes and AmplitudeLevel 100, Envelope later leaves these samples
                // unchanged.
                Imp[bi].Shape = Ralvidor.ERP.ImpulseType.None;
                Imp[bi].Length = (double)m;
                Imp[bi].Frequency = 0.0;
                Imp[bi].Plato = 0.0;
                Imp[bi].NoiseLevel = 0;
                Imp[bi].Period = 0.0;
                Imp[bi].SlopeNodes.Clear();
                Imp[bi].ActiveSlopeNode = 0;
                Imp[bi].AmplitudeLevel = 100;
            }
        }

        /// <summary>
        /// Values of Write's int Mode argument: 0 writes raw samples plus impulse XML, 1 writes the
        /// enveloped buffer.
        /// </summary>
        private enum SoundWriteMode
        {
            RawAndImpulse,
            Enveloped
        }

        /// <summary>
        /// Shared by every method here: Read and Generate size and fill byWaveDataOriginal,
        /// Envelope fills byWaveDataEnveloped, and Write saves one of them.
        /// </summary>
        public Wave wave = new Wave();
        private bool mono = true;
        /// <summary>
        /// Index 0 drives the left channel and 1 the right, swapped when Generate or Envelope gets
        /// ImpsReversed in stereo. The constructor leaves Imp[1] null.
        /// </summary>
        public Ralvidor.ERP.ImpulseParameters[] Imp;

        public AggregateSound()
        {
            Imp = new Ralvidor.ERP.ImpulseParameters[2];
            Imp[0] = new Ralvidor.ERP.ImpulseParameters();
            Imp[1] = null;
        }

        /// <summary>
        /// Ensures a two-element Imp with no null entries, filling gaps with ImpulseType.Null
        /// parameters. A null or one-element array is replaced by a fresh pair, so a one-element
        /// array's entry is not kept.
        /// </summary>
        public void ValidateImpulseParameters()
        {
            if (this.Imp == null || this.Imp.Length == 1)
            {
                this.Imp = new Ralvidor.ERP.ImpulseParameters[2];
            }
            if (this.Imp[0] == null)
            {
                this.Imp[0] = new Ralvidor.ERP.ImpulseParameters(Ralvidor.ERP.ImpulseType.Null);
            }
            if (this.Imp[1] == null)
            {
                this.Imp[1] = new Ralvidor.ERP.ImpulseParameters(Ralvidor.ERP.ImpulseType.Null);
            }
        }

        /// <summary>
        /// Set by Read when the file held more than 1000 ms and only the first 1000 ms was loaded.
        /// </summary>
        public bool Truncated
        {
            get
            {
                return truncated;
            }
        }
        private bool truncated;

        /// <summary>
        /// Builds a new instance on every access, so changes to one result never appear in another.
        /// </summary>
        public static AggregateSound Empty
        {
            get
            {
                return new AggregateSound();
            }
        }

        public void Read(string FileName)
        {
            int bi;
            // Both impulses are reset to Null with zero length before parsing.
            for (bi = 0; bi < 2; bi++)
            {
                if (Imp[bi] == null)
                    Imp[bi] = new Ralvidor.ERP.ImpulseParameters();
                Imp[bi].Shape = Ralvidor.ERP.ImpulseType.Null;
                Imp[bi].Length = 0.0;
            }
            mono = false;

            // The stream stays open after the samples because the impulse XML follows them in the
            // same file.
            using (FileStream myStream = new FileStream(FileName, FileMode.Open, FileAccess.Read))
            {
                // ReadHeader returns 1 when a chunk header is cut short or the fmt chunk is too
                // large; otherwise the stream sits at the first sample byte.
                if (wave.ReadHeader(myStream) == 1)
                {
                    CommonProc.RaiseEncodedException(0x00100000);
                }

                // Each failed format check calls CommonProc.RaiseEncodedException with its own
                // code.
                if (wave.RIFFSignature != "RIFF")
                {
                    CommonProc.RaiseEncodedException(0x00010000);
                }
                if (wave.WAVESignature != "WAVE")
                {
                    CommonProc.RaiseEncodedException(0x00020000);
                }
                if (wave.FormatSignature != "fmt ")
                {
                    CommonProc.RaiseEncodedException(0x00030000);
                }
                if (wave.DataSignature != "data")
                {
                    CommonProc.RaiseEncodedException(0x00040000);
                }
                if (wave.PCM != 1)
                {
                    CommonProc.RaiseEncodedException(0x00060000);
                }

                // The three coefficients give how many output bytes each input byte becomes in
                // 44100 Hz 16-bit stereo. For 22050 Hz 8-bit mono it is 2*2*2 = 8: one input byte
                // yields two frames of two 16-bit channels.
                int ChannelCoeff = 1;
                int ChannelNumber = wave.ChannelNumber;
                if (wave.ChannelNumber == 2)
                {
                }
                else if (wave.ChannelNumber == 1)
                {
                    ChannelCoeff = 2;
                }
                else
                {
                    CommonProc.RaiseEncodedException(0x00090000);
                }

                int SamplingCoeff = 1;
                if (wave.SamplingRate == 44100)
                {
                }
                else if (wave.SamplingRate == 22050)
                {
                    SamplingCoeff = 2;
                }
                else if (wave.SamplingRate == 11025)
                {
                    SamplingCoeff = 4;
                }
                else
                {
                    CommonProc.RaiseEncodedException(0x00070000);
                }

                int BitsCoeff = 1;
                int DataSizeMultiplier = wave.Bits == 16 ? 2 : 1;
                if (wave.Bits == 16)
                {
                    BitsCoeff = 1;
                }
                else if (wave.Bits == 8)
                {
                    BitsCoeff = 2;
                }
                else
                {
                    CommonProc.RaiseEncodedException(0x00080000);
                }

                int FileSoundDataSize = (int)wave.DataLength;

                // Above 1000 ms the data is cut to exactly 1000 ms, e.g. 176400 bytes at 44100 Hz
                // stereo 16-bit, and DataLength follows.
                double EffectiveLength = wave.DataSizeToLength((long)wave.DataLength);

                this.truncated = false;
                if (EffectiveLength > 1000.0)
                {
                    FileSoundDataSize = wave.LengthToDataSize(1000.0);
                    wave.DataLength = (uint)FileSoundDataSize;
                    this.truncated = true;
                }

                // Drops a partial trailing frame so the conversion loop, which reads up to i+3 and
                // steps whole frames, stays inside the buffer; 16-bit stereo with 10003 bytes
                // keeps 10000.
                int BlockAlign = ChannelNumber * DataSizeMultiplier;
                if (FileSoundDataSize % BlockAlign != 0)
                {
                    FileSoundDataSize -= FileSoundDataSize % BlockAlign;
                    wave.DataLength = (uint)FileSoundDataSize;
                }

                byte[] abySoundData = new byte[FileSoundDataSize];
                myStream.Read(abySoundData, 0, FileSoundDataSize);

                // Allocates zeroed target buffers at the converted size.
                wave.SetSoundDataSize(FileSoundDataSize * SamplingCoeff * ChannelCoeff * BitsCoeff);

                byte b1, b2, b3, b4;

                // Equal sizes mean every coefficient is 1: the file is already 44100 Hz 16-bit
                // stereo and is copied unchanged.
                if (wave.SoundDataSize == FileSoundDataSize)
                {
                    Buffer.BlockCopy(wave.RawHeader, 0, wave.byWaveDataOriginal, 0, Wave.StandardRawHeaderSize);
                    Buffer.BlockCopy(abySoundData, 0, wave.byWaveDataOriginal, Wave.StandardRawHeaderSize, wave.SoundDataSize);
                }
                else
                {
                    wave.SetHeader(wave.SoundDataSize, 44100, 2, 16);
                    Buffer.BlockCopy(wave.RawHeader, 0, wave.byWaveDataOriginal, 0, 44);

                    short Left;
                    short Right;
                    // Previous-frame values start at 0, so the first output frames ramp up from
                    // silence.
                    short LeftOld = 0;
                    short RightOld = 0;

                    int i = 0;
                    while (i < FileSoundDataSize)
                    {
                        if (DataSizeMultiplier == 1)
                        {
                            // Unsigned 8-bit samples centre on 128: 0 maps to -32768, 255 to
                            // 32512. For mono, Right repeats Left.
                            Left = (short)((abySoundData[i] - 128) << 8);
                            Right = Left;
                            if (ChannelNumber == 2)
                            {
                                Right = (short)((abySoundData[i + 1] - 128) << 8);
                            }
                        }
                        else
                        {
                            b1 = abySoundData[i];
                            b2 = abySoundData[i + 1];
                            Left = (short)(b1 + (b2 << 8));
                            Right = Left;
                            if (ChannelNumber == 2)
                            {
                                b3 = abySoundData[i + 2];
                                b4 = abySoundData[i + 3];
                                Right = (short)(b3 + (b4 << 8));
                            }
                        }
                        short Chinky;
                        // Emits SamplingCoeff frames per input frame, stepping linearly from the
                        // previous value; j = 0 repeats it. With SamplingCoeff 4, LeftOld 0 and
                        // Left 400 it writes 0, 100, 200, 300, trailing the input by one frame.
                        for (int j = 0; j < SamplingCoeff; j++)
                        {
                            // Each input byte maps to the coefficient product in output bytes, and
                            // j adds one 4-byte frame; 22050 Hz 16-bit stereo at i = 4 gives 52
                            // for j = 0 and 56 for j = 1.
                            int start = Wave.StandardRawHeaderSize + i * ChannelCoeff * SamplingCoeff * BitsCoeff + j * 2 * 2;
                            // LEFT
                            Chinky = (short)((Left - LeftOld) * j / SamplingCoeff + LeftOld);
                            wave.byWaveDataOriginal[start] = (byte)(Chinky & 0xff);
                            wave.byWaveDataOriginal[start + 1] = (byte)((Chinky & 0xff00) >> 8);
                            // RIGHT
                            Chinky = (short)((Right - RightOld) * j / SamplingCoeff + RightOld);
                            wave.byWaveDataOriginal[start + 2] = (byte)(Chinky & 0xff);
                            wave.byWaveDataOriginal[start + 2 + 1] = (byte)((Chinky & 0xff00) >> 8);
                        }
                        LeftOld = Left;
                        RightOld = Right;
                        i = i + ChannelNumber * DataSizeMultiplier;
                    }
                }

                XmlSerializer xmlser = Ralvidor.CommonData.XmlSerialization.XmlSerializerService.GetXmlSerializer(Imp[0].GetType());
                // One fragment reader takes both impulses: a reader reads ahead, so a second one on
                // the same stream would find nothing left. At the end it yields null, not an error.
                XmlReader xr = XmlReader.Create(myStream, new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment });
                // A failed or null first impulse falls back to DetectImpulseParameters; a good
                // first with a bad or missing second copies the first into Imp[1].
                bool DeserializationSuccess = false;
                try
                { 
                    Imp[0] = (Ralvidor.ERP.ImpulseParameters)xmlser.Deserialize(xr) ?? throw new XmlException();
                    DeserializationSuccess = true;
                }
                catch (Exception)
                {
                }
                if (DeserializationSuccess)
                {
                    try
                    {
                        Imp[1] = (Ralvidor.ERP.ImpulseParameters)xmlser.Deserialize(xr) ?? throw new XmlException();
                    }
                    catch (Exception)
                    {
                        Imp[1] = Imp[0].Clone() as Ralvidor.ERP.ImpulseParameters;
                    }
                }
                if (!DeserializationSuccess)
                {
                    DetectImpulseParameters();
                }
            }
        }

        public void Write(string FileName, int Mode = (int)SoundWriteMode.Enveloped)
        {
            // Sets a 44100 Hz 16-bit stereo header and copies it into byWaveDataOriginal only; the
            // enveloped buffer keeps the header Envelope copied into it.
            wave.SetHeader(wave.SoundDataSize, 44100, 2, 16);
            using (FileStream file = new FileStream(FileName, FileMode.Create))
            {
                // Mode 0 writes header and raw samples, then both impulses as XML when Imp[0] has
                // a shape other than Null or None. Any other Mode writes the enveloped buffer,
                // which needs a prior Envelope.
                if (Mode == (int)SoundWriteMode.RawAndImpulse)
                {
                    file.Write(wave.byWaveDataOriginal, 0, wave.SoundDataSize + 44);
                    if ((Imp[0].Shape != Ralvidor.ERP.ImpulseType.Null) && (Imp[0].Shape != Ralvidor.ERP.ImpulseType.None))
                    {
                        XmlSerializer xmlser = Ralvidor.CommonData.XmlSerialization.XmlSerializerService.GetXmlSerializer(Imp[0].GetType());
                        xmlser.Serialize(file, Imp[0]);
                        // No second XML declaration: a reader rejects one after the first element.
                        xmlser.Serialize(XmlWriter.Create(file, new XmlWriterSettings { OmitXmlDeclaration = true }), Imp[1]);
                    }
                }
                else
                {
                    file.Write(wave.byWaveDataEnveloped, 0, wave.SoundDataSize + 44);
                }
            }
        }

        public void Generate(bool ImpsReversed)
        {
            int i, m, mod2;
            int SamplesNumber;
            int[] ImpsNumber = new int[2] { 0, 0 };
            int SampleNo;
            int buffer_offset;
            int Channels = 2;
            int DataSize = 2;
            short ShortValue;

            if (this.Imp == null)
            {
                return;
            }
            if (this.Imp[0] == null)
            {
                return;
            }
            this.Imp[0].Validate();

            mono = false;
            // Imp[1] is generated separately only when it exists, is not Null-shaped and is
            // Active; otherwise it becomes a clone of Imp[0] and the sound is mono.
            bool ImpulseISynched = true;
            if (Imp[1] != null && Imp[1].Shape != Ralvidor.ERP.ImpulseType.Null && Imp[1].Active)
            {
                ImpulseISynched = false;
            }

            if (ImpulseISynched)
            {
                this.Imp[1] = this.Imp[0].Clone() as Ralvidor.ERP.ImpulseParameters;
                mono = true;
            }
            else
            {
                this.Imp[1].Validate();
            }

            // Length in ms times 44.1 samples per ms, truncated, times 4 bytes per stereo frame;
            // the small addend guards against float error just below a whole frame. Length 500
            // gives 22050 frames, 88200 bytes. The larger size wins, and the shorter channel's
            // tail stays zero.
            int SoundDataSizeMax = (int)(this.Imp[0].Length * 44100 / 1000 + 0.000001) * 2 * 2;
            int SoundDataSizeMin = (int)(this.Imp[1].Length * 44100 / 1000 + 0.000001) * 2 * 2;
            int SoundDataSizeTemp = SoundDataSizeMax;
            if (SoundDataSizeMin > SoundDataSizeMax)
            {
                SoundDataSizeTemp = SoundDataSizeMin;
            }
            // SetSoundDataSize reallocates both buffers, so SetHeader must follow to put the
            // header into the new one.
            wave.SetSoundDataSize(SoundDataSizeTemp);
            wave.SetHeader(SoundDataSizeTemp, 44100, 2, 16);

            // Формирование данных импульса в массиве byWaveData[]
            ImpsNumber[0] = SoundDataSizeMax / Channels / DataSize;
            ImpsNumber[1] = SoundDataSizeMin / Channels / DataSize;

            for (i = 0; i < 2; i++)
            {
                // Phase step in radians per sample: 441 Hz gives 2π/100, a cycle every 100
                // samples.
                this.Imp[i].Period = 2.0 * Math.PI * (double)this.Imp[i].Frequency / 44100;
            }

            // In mono only channel 0 is computed and mirrored right; in stereo, ImpsReversed makes
            // Imp[1] drive the left channel.
            int mn = mono ? 1 : 2;
            SamplesNumber = 44;
            for (m = 0; m < mn; m++)
            {
                mod2 = m;
                if (ImpsReversed && mn == 2)
                {
                    mod2 = 1 - m;
                }
                double Angle = 0;

                for (SampleNo = 0; SampleNo < ImpsNumber[mod2]; SampleNo++)
                {
                    double ShortD = 0.0;

                    // Shapes without a case, such as None, leave the sample at 0.
                    switch (Imp[mod2].Shape)
                    {
                        case Ralvidor.ERP.ImpulseType.Null:
                            ShortD = 0.0;
                            break;
                        // Peaks reach 32768, clamped to 32767 below; this phase is never wrapped.
                        case Ralvidor.ERP.ImpulseType.Sine:
                            ShortD = 32768.0 * Math.Sin(Angle);
                            Angle = Angle + Imp[mod2].Period;
                            break;
                        case Ralvidor.ERP.ImpulseType.Pulse:
                            if (Math.Sin(Angle) >= 0.0)
                            {
                                ShortD = 32767.0;
                            }
                            else
                            {
                                ShortD = -32768.0;
                            }
                            Angle = Angle + Imp[mod2].Period;
                            break;
                        case Ralvidor.ERP.ImpulseType.Triangle:
                            ShortD = 0.0;
                            // Rises from 0 to 32768 up to π/2, falls to -32768 by 1.5π, and
                            // returns to 0 at 2π; Angle π/4 gives 16384.
                            if (Angle >= 0.0 && Angle < Math.PI / 2)
                            {
                                ShortD = 65536.0 * Angle / Math.PI;
                            }
                            if ((Angle >= Math.PI / 2 && Angle < Math.PI)
                                || (Angle >= Math.PI && Angle < Math.PI * 1.5))
                            {
                                ShortD = 65536.0 - 65536.0 * Angle / Math.PI;
                            }
                            if (Angle >= Math.PI * 1.5 && Angle < Math.PI * 2)
                            {
                                ShortD = 65536.0 * Angle / Math.PI - 131072.0;
                            }
                            Angle += Imp[mod2].Period;
                            if (Angle >= 2 * Math.PI)
                            {
                                Angle -= 2 * Math.PI;
                            }
                            break;
                        case Ralvidor.ERP.ImpulseType.Saw:
                            // Ramps from -32768 at phase 0 toward 32768 at 2π; phase π gives 0.
                            ShortD = 65536.0 * Angle / (2.0 * Math.PI) - 32768.0;
                            Angle += Imp[mod2].Period;
                            if (Angle >= 2 * Math.PI)
                            {
                                Angle -= 2 * Math.PI;
                            }
                            break;
                        case Ralvidor.ERP.ImpulseType.Square:
                            // Phase covered by Plato milliseconds, during which the output is
                            // high. At 10 Hz with Plato 20 it is 0.4π, a fifth of the 100 ms
                            // cycle.
                            double PlatoCorrectedF = (Imp[mod2].Plato * 2 * Math.PI * Imp[mod2].Frequency / 1000);
                            if (Angle >= 0 && Angle <= PlatoCorrectedF)
                            {
                                ShortD = 32767.0;
                            }
                            else
                            {
                                ShortD = 0.0;
                            }
                            Angle += Imp[mod2].Period;
                            if (Angle >= 2 * Math.PI)
                            {
                                Angle -= 2 * Math.PI;
                            }
                            break;
                    }

                    // DataSize is fixed at 2: the value is clamped to 16 bits and stored
                    // little-endian at 44 + SampleNo*4 + m*2.
                    if (DataSize == 2)
                    {
                        if (ShortD < -32768.0)
                        {
                            ShortD = -32768.0;
                        }
                        if (ShortD > 32767.0)
                        {
                            ShortD = 32767.0;
                        }

                        ShortValue = (short)ShortD;
                        wave.byWaveDataOriginal[SamplesNumber + (int)SampleNo * Channels * DataSize + m * DataSize] = (byte)(ShortValue & 0xff);
                        wave.byWaveDataOriginal[SamplesNumber + (int)SampleNo * Channels * DataSize + m * DataSize + 1] = (byte)((ShortValue & 0xff00) >> 8);
                        if (mono)
                        {
                            buffer_offset = SamplesNumber + (int)SampleNo * Channels * DataSize + m * DataSize;
                            wave.byWaveDataOriginal[SamplesNumber + (int)SampleNo * Channels * DataSize + 1 * DataSize] = wave.byWaveDataOriginal[buffer_offset];
                            wave.byWaveDataOriginal[SamplesNumber + (int)SampleNo * Channels * DataSize + 1 * DataSize + 1] = wave.byWaveDataOriginal[buffer_offset + 1];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Exchange-sorts each impulse's SlopeNodes by ascending Pos, because Envelope builds
        /// segments from neighbours in list order; both Imp entries must be non-null.
        /// </summary>
        void SortSlopeNodes()
        {
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < Imp[i].SlopeNodes.Count; j++)
                {
                    for (int k = j + 1; k < Imp[i].SlopeNodes.Count; k++)
                    {
                        if (Imp[i].SlopeNodes[k].Pos < Imp[i].SlopeNodes[j].Pos)
                        {
                            // ActiveSlopeNode follow their SlopeNode
                            SlopeNode Chinky = Imp[i].SlopeNodes[j];
                            Imp[i].SlopeNodes[j] = Imp[i].SlopeNodes[k];
                            Imp[i].SlopeNodes[k] = Chinky;
                            // Only indices j and k trade places, so an active index elsewhere
                            // still names the same node.
                            if (k == Imp[i].ActiveSlopeNode)
                            {
                                Imp[i].ActiveSlopeNode = j;
                            }
                            else if (j == Imp[i].ActiveSlopeNode)
                            {
                                Imp[i].ActiveSlopeNode = k;
                            }
                        }
                    }
                }
            }
        }

        System.Random Noise;

        public void Envelope(bool ImpsReversed)
        {
            int Len;
            int i, j, m, mod2;
            int SamplesNumber;
            int l1;
            int l2;
            int k;
            // Both impulses are required; Read, Generate and ValidateImpulseParameters fill
            // Imp[1].
            if (Imp[0] == null || Imp[1] == null)
            {
                return;
            }
            // copy raw data to enveloped data to preserve header
            Buffer.BlockCopy(wave.byWaveDataOriginal, 0, wave.byWaveDataEnveloped, 0, Wave.StandardRawHeaderSize);

            SortSlopeNodes();

            double pos_prev = 0;
            double pos_next = 1000;
            double val_prev = 0;
            double val_next = 0;

            SamplesNumber = Wave.StandardRawHeaderSize;
            // Stereo frame count; slope positions are on a 0 to 1000 scale of it.
            Len = (int)(wave.SoundDataSize / 4);
            int mn = mono ? 1 : 2;
            for (m = 0; m < mn; m++)
            {
                mod2 = m;
                if (ImpsReversed && mn == 2)
                {
                    mod2 = 1 - m;
                }
                // The seed is the impulse's GetHashCode result, so the noise sequence follows that
                // value.
                Noise = new System.Random(Imp[mod2].GetHashCode());
                double AmplCoef = Imp[mod2].AmplitudeLevel / 100.0;
                double NoiseCoef = Imp[mod2].NoiseLevel / 100.0;

                // Walks Count+1 segments: 0 to the first node, node to node, last node to 1000.
                // Levels are 100 minus a node's Value, the ends are 0, and no nodes gives a flat
                // 100. Len 44100 with one node at Pos 500, Value 20 ramps frames 0 to 22049 from 0
                // to 80, then back to 0.
                for (j = -1; j < Imp[mod2].SlopeNodes.Count; j++)
                {
                    if (j == -1)
                    {
                        if (Imp[mod2].SlopeNodes.Count == 0)
                        {
                            pos_prev = 0;
                            pos_next = 1000;
                            val_prev = 100;
                            val_next = 100;
                        }
                        else
                        {
                            pos_prev = 0;
                            pos_next = Imp[mod2].SlopeNodes[0].Pos;
                            val_prev = 0;
                            val_next = 100 - Imp[mod2].SlopeNodes[0].Value;
                        }
                    }
                    else
                        if (j == Imp[mod2].SlopeNodes.Count - 1)
                        {
                            pos_prev = Imp[mod2].SlopeNodes[j].Pos;
                            pos_next = 1000;
                            val_prev = 100 - Imp[mod2].SlopeNodes[j].Value;
                            val_next = 0;
                        }
                        else
                        {
                            pos_prev = Imp[mod2].SlopeNodes[j].Pos;
                            pos_next = Imp[mod2].SlopeNodes[j + 1].Pos;
                            val_prev = 100 - Imp[mod2].SlopeNodes[j].Value;
                            val_next = 100 - Imp[mod2].SlopeNodes[j + 1].Value;
                        }

                    l1 = (int)(Len * pos_prev / 1000);
                    l2 = (int)(Len * pos_next / 1000);

                    // linear interpolation between points

                    double dZ = val_next - val_prev;
                    // Nodes sharing a Pos give l1 equal to l2, so the loop never divides by a zero
                    // dL.
                    double dL = l2 - l1;

                    for (i = l1; i < l2; i++)
                    {
                        k = SamplesNumber + i * 4 + m * 2;
                        double Z = dZ * (i - l1) / dL + val_prev;

                        short iData = (short)(wave.byWaveDataOriginal[k] + (wave.byWaveDataOriginal[k + 1] << 8));
                        // Equals iData*(1-c) + n*c with c = NoiseCoef and n uniform in
                        // -32768..32767; NoiseLevel 25 keeps 75% of the signal.
                        if (Imp[mod2].NoiseLevel > 0)
                        {
                            // noize percentage must fade the original signal too:
                            iData -= (short)((iData - (Noise.Next(0x10000) - 0x8000)) * NoiseCoef);
                        }
                        // AmplitudeLevel and the level Z are percentages; 100 and 100 leave the
                        // sample unchanged.
                        short iNewShortData = (short)((iData) * AmplCoef * Z / 100);

                        wave.byWaveDataEnveloped[k] = (byte)(iNewShortData & 0xff);
                        wave.byWaveDataEnveloped[k + 1] = (byte)((iNewShortData & 0xff00) >> 8);
                        if (mono)
                        {
                            wave.byWaveDataEnveloped[SamplesNumber + i * 4 + 2] = wave.byWaveDataEnveloped[k];
                            wave.byWaveDataEnveloped[SamplesNumber + i * 4 + 2 + 1] = wave.byWaveDataEnveloped[k + 1];
                        }
                    }
                }
            }
        }

        public static void GenerateTestWave()
        {
        }
    }
}
