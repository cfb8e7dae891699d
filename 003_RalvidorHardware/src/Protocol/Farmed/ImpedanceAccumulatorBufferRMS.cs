/*
 * Tracks a per-emitter amplitude as the root mean square of recent filtered samples. Each call
 * copies the newest ticks of the interleaved resource buffer into the base class's circular buffer
 * at Offset. Each sample is then filtered into a second circular buffer of FWidth rows, and the
 * mean-removed RMS over all FWidth rows is stored on the emitter. Offset advances once per call,
 * after every emitter has used the same starting position.
 */
using Ralvidor.Essentials;
using System;

namespace Ralvidor.Hardware.Protocol.Farmed
{
    internal class ImpedanceAccumulatorBufferRMS : ImpedanceAccumulatorBuffer
    {
        Essentials.LowPassSecondOrderFilter_double[] lowlist;
        float[] fdata;
        int Order = 128;
        int FWidth = 200;
        float[] filtercoeff;

        public ImpedanceAccumulatorBufferRMS
            (
            int Width, 
            int ChannelCount
            ) : base(Width, ChannelCount)
        {
            Mode = AmplitudeEvaluationMode.RMS;
        }

        public override void SetBufferSize
            (
            int Width, 
            int ChannelCount
            )
        {
            base.SetBufferSize(Width, ChannelCount);
            // The filtered ring has FWidth rows of ChannelCount values, sized independently of
            // Width.
            fdata = new float[FWidth * ChannelCount];
            filtercoeff = GetFIRCoeffs();
        }

        public override void RecalculateImpedanceAmplitudes(
            Resource_MultiChannel Resource
            )
        {
            int ChannelCount = Resource.InputHardwareChannelCountExternal;
            int NTicksReceived = Resource.DataBuffer.TicksReceived;

            if (NTicksReceived == 0)
            {
                // With no new ticks nothing is changed, Offset included.
                return;
            }

            foreach (EmitterDescription emitter in Resource.EmitterFactory)
            {
                int hind = emitter.HardwareIndex;

                if (hind >= 0)
                {
                    if (emitter.UID == Constants.Axis.Z || emitter.UID == Constants.Axis.I)
                    {
                        continue;
                    }

                    // Scales raw samples; UnitsPerSample 2 gives 2 * 5 / 1000 = 0.01.
                    float scale = emitter.UnitsPerSample * 5f / 1000;

                    int datamin = int.MaxValue;
                    int datamax = int.MinValue;
                    // Any exception stops the copy for this emitter; the RMS below is still
                    // computed from whatever the ring holds.
                    try
                    {
                        for (int h_tick = 0; h_tick < NTicksReceived; h_tick++)
                        {
                            int i = h_tick * ChannelCount + hind;
                            // Row in the circular buffer: with Width 200, ChannelCount 4, Offset
                            // 199, h_tick 1 and hind 2, the row is 200 % 200 = 0, so j = 2.
                            int j = (Offset + h_tick) % Width * ChannelCount + hind;

                            data[j] = Resource.DataBuffer.DataOut[i] * scale;

                            int value = Resource.DataBuffer.DataOut[i];

                            if (value < datamin)
                            {
                                datamin = value;
                            }

                            if (value > datamax)
                            {
                                datamax = value;
                            }

                            float dt = 0;

                            if (filtercoeff != null)
                            {
                                for (int t = 0; t < Order; t++)
                                {
                                    // Taps reach Order rows back. C# keeps the dividend's sign in
                                    // %, so before Order ticks have arrived the index is negative
                                    // unless the remainder is zero, and those taps are skipped.
                                    int a = (Offset + h_tick - Order + t) % Width * ChannelCount + hind;

                                    if (a >= 0)
                                    {
                                        dt += data[a] * filtercoeff[t];
                                    }
                                }
                            }
                            else
                            {
                                // Without FIR coefficients, a per-channel second-order low-pass is
                                // used if present, else the raw scaled sample.
                                if (lowlist != null && lowlist[hind] != null)
                                {
                                    dt = lowlist[hind].Apply(data[j]);
                                }
                                else
                                {
                                    dt = data[j];
                                }
                            }

                            int fj = (Offset + h_tick) % FWidth * ChannelCount + hind;
                            fdata[fj] = dt;
                        }
                    }
                    catch (Exception)
                    {

                    }

                    //Calculate the RMS using the filtered values
                    float n = FWidth;

                    float sum = 0;

                    for (int i = 0; i < FWidth; i++)
                    {
                        sum += fdata[i * ChannelCount + hind];
                    }

                    // Mean over all FWidth rows; subtracting it below keeps a constant offset out
                    // of the RMS.
                    float ev = sum / n;

                    float min = float.MaxValue;
                    float max = float.MinValue;

                    double sumsq = 0;

                    for (int i = 0; i < FWidth; i++)
                    {
                        float value = fdata[i * ChannelCount + hind] - ev;

                        if (value < min)
                        {
                            min = value;
                        }

                        if(value>max)
                        {
                            max= value;
                        }

                        sumsq += value * value;
                    }

                    // Divides by FWidth, not by ticks seen, so rows not yet written still count as
                    // zeros. Samples alternating +1 and -1 over all 200 rows give mean 0 and RMS
                    // 1.
                    float rms = (float)Math.Sqrt(sumsq / n);

                    emitter.AmplitudeValue = rms;
                }
            }

            Offset += NTicksReceived;
        }

        float[] GetFIRCoeffs()
        {
            return null;
        }
    }
}
