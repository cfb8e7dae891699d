/*
 * Turns raw multichannel samples into per-emitter impedance figures in two stages.
 * ImpedanceAccumulatorBuffer keeps a rolling window of gain-scaled samples per hardware channel
 * and sets each emitter's AmplitudeValue from the spread of that window.
 * ImpedanceModelBase.AmplitudesToImpedances then passes every AmplitudeValue through the virtual
 * ValueToImpedance and subtracts the common referent's result from the other channels.
 * ImpedanceFormulaCanonical is a three-point hyperbola y = C/(x + A) + B that converts between a
 * measured value and an impedance and is fitted the first time it is used. Offset persists between
 * calls, so each call continues the ring where the previous one stopped.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    internal class ImpedanceAccumulatorBuffer
    {
        /// <summary>
        /// Width is the ring length in ticks. Rows are ticks and columns are channels, so the slot
        /// for a given tick and channel is at tick * stride + channel.
        /// </summary>
        protected int Width, ChannelCount;
        protected float[] data;
        /// <summary>
        /// Ring write position in ticks. It is reduced modulo Width when indexing and advanced by
        /// the received tick count after each recalculation.
        /// </summary>
        protected int Offset;
        protected AmplitudeEvaluationMode Mode;

        public ImpedanceAccumulatorBuffer(int Width, int ChannelCount)
        {
            SetBufferSize(Width, ChannelCount);

            Offset = 0;
            Mode = AmplitudeEvaluationMode.MinMax;
        }

        /// <summary>
        /// Reallocates the ring, which discards every accumulated sample. Widths below 100 are
        /// raised to 100, so SetBufferSize(20, 8) yields a 100 × 8 array.
        /// </summary>
        public virtual void SetBufferSize(int Width, int ChannelCount)
        {
            this.Width = Width;

            if (this.Width < 100)
                this.Width = 100;

            this.ChannelCount = ChannelCount;

            data = new float[this.Width * ChannelCount];
        }

        /// <summary>
        /// Accumulates the received samples of each emitter in a ring buffer and assigns AmplitudeValue
        /// as twice the mean absolute deviation of the buffered samples.
        /// </summary>
        /// <param name="Resource">Resourse</param>
        public virtual void RecalculateImpedanceAmplitudes(Resource_MultiChannel Resource)
        {
            int EmitterCount = Resource.InputHardwareChannelCountExternal;
            int InputTicksReceived = Resource.DataBuffer.TicksReceived;

            foreach (EmitterDescription x in Resource.EmitterFactory)
            {
                int j = x.HardwareIndex;
                // Channels with a negative hardware index and the two ear referents are skipped,
                // so their AmplitudeValue keeps whatever it held before.
                if (j >= 0 && x.UID != UID.ReferentLeftEar && x.UID != UID.ReferentRightEar)
                {
                    // The calibration gain scales every stored sample. A missing calibration entry
                    // or a zero gain falls back to 1, so a channel's amplitude is not forced to
                    // zero.
                    float ccev_eeg = 1;
                    if (x.CalEntryLink != null && x.CalEntryLink.ITGain != 0)
                        ccev_eeg = x.CalEntryLink.ITGain;

                    /* Пересчет данных по формуле */
                    int hwidx, databufidx;

                    for (int r = 0; r < InputTicksReceived; r++)
                    {
                        hwidx = r * EmitterCount + j;
                        // Incoming tick r goes to ring row (r + Offset) mod Width. For example,
                        // with Width 100 and Offset 95, ten ticks fill rows 95–99 and then wrap to
                        // rows 0–4, overwriting the oldest samples.
                        databufidx = ((r + Offset) % Width) * EmitterCount + j;

                        this.data[databufidx] = (float)Resource.DataBuffer.DataOut[hwidx] * ccev_eeg;
                    }

                    int width = Width;
                    float sum = 0, avg;

                    // The mean covers all Width rows, not only the rows filled so far. Until Width
                    // ticks have arrived, the zero-initialised rows pull both the mean and the
                    // deviation toward zero.
                    for (int s = 0; s < Width; s++)
                        sum += (float)data[s * EmitterCount + j];

                    avg = sum / width;
                    sum = 0;

                    for (int s = 0; s < Width; s++)
                    {
                        float temp = (float)data[s * EmitterCount + j] - avg;
                        if (temp < 0)
                            temp = -temp;
                        sum += temp;
                    }

                    // The amplitude is twice the mean absolute deviation. For a window alternating
                    // +5 and −5, the mean is 0 and each deviation is 5, so the amplitude is 10,
                    // the peak-to-peak span.
                    x.AmplitudeValue = (sum / width) * 2;
                }
            }
            // Offset is advanced once, after all emitters, so every emitter in this call writes to
            // the same ring rows.
            Offset += InputTicksReceived;
        }
    }

    public struct ImpedanceFormulaCanonical
    {
        public UID uid;

        const double
            y1 = 0,
            y2 = 10,
            y3 = 30;
        double
            x1, x2, x3,
            A, B, C;

        void Recalculate()
        {
            // Fits the curve through the points (x1, 0), (x2, 10) and (x3, 30); the −20 and −30
            // are y2 − y3 and y1 − y3. For example, x1 = 3, x2 = 2, x3 = 1 gives k = 0.05, t =
            // 0.75, A = 1, C = 120 and B = −30, so y(2) = 120/3 − 30 = 10.
            double k = (x3 - x2) / -20;
            double t = k * -30 / (x3 - x1);
            A = (t * x1 - x2) / (1 - t);
            C = (x2 + A) * (x3 + A) / k;
            B = y3 - C / (x3 + A);
        }

        public ImpedanceFormulaCanonical(UID uid, double x1, double x2, double x3)
        {
            this.uid = uid;

            this.x1 = x1;
            this.x2 = x2;
            this.x3 = x3;
            A = B = C = 0;
        }

        const double YMax = 10000, YMin = 0;

        public static double ImpedanceMax { get { return YMax; } }

        public double GetY(double x)
        {
            // Inputs at or below −A give YMax and inputs at or above x1 give 0, so the hyperbola
            // is only evaluated between those bounds.
            if (x <= -A) return YMax;
            if (x >= x1)
                return 0;
            // C stays 0 until the first fit, and that zero is what triggers Recalculate.
            if (C == 0)
                Recalculate();

            return C / (x + A) + B;
        }

        public double GetX(double y)
        {
            if (C == 0)
                Recalculate();

            // This is the inverse of GetY, solved for x, with no clamping. With the example fit,
            // GetX(10) = −120/(−30 − 10) − 1 = 2.
            return -C / (B - y) - A;
        }
    }

    public class ImpedanceModelBase
    {
        bool TestMode = false;

        public int ModelIndex { get; private set; }
        public int MethodIndex { get; private set; }

        /// <summary>
        /// Returns true only when both the model index and the method index match.
        /// </summary>
        public bool Is(int ModelIndex, int MethodIndex)
        {
            return this.ModelIndex == ModelIndex && this.MethodIndex == MethodIndex;
        }

        public ImpedanceModelBase(int ModelIndex, int MethodIndex)
        {
            this.ModelIndex = ModelIndex;
            this.MethodIndex = MethodIndex;
        }

        /// <summary>
        /// The base mapping ignores its arguments and returns a fixed constant.
        /// AmplitudesToImpedances calls this virtual for every included emitter.
        /// </summary>
        public virtual double ValueToImpedance(UID uid, double XValue)
        {
            return 12.3456792831420898437;
        }

        public virtual double ImpedanceToValue(UID uid, double RValue)
        {
            return 0;
        }

        /// <summary>
        /// Two passes are needed because the ReferentCommon value must be known before it is
        /// subtracted from the others. Values above 1000 become 9999, which marks a saturated
        /// reading, and subtraction is skipped when either the emitter or the referent is
        /// saturated. For example, a referent of 200 and an emitter of 350 give 150, while an
        /// emitter at 1500 stays 9999.
        /// </summary>
        internal virtual void AmplitudesToImpedances(Resource_MultiChannel Resource)
        {
            if (TestMode)
            {
                double referent = 0;
                foreach (EmitterDescription x in Resource.EmitterFactory)  
                    if (x.HardwareIndex >= 0 && x.UID != UID.ReferentLeftEar && x.UID != UID.ReferentRightEar)
                    {
                        double gdt=1;
                        
                        x.ImpedancePreliminaryValue = ValueToImpedance(x.UID, x.AmplitudeValue*gdt);
                        
                        if(x.ImpedancePreliminaryValue>1000)
                            x.ImpedancePreliminaryValue = 9999;

                        if (x.UID == UID.ReferentCommon)
                            referent = x.ImpedancePreliminaryValue;
                    }

                foreach (EmitterDescription x in Resource.EmitterFactory)
                    if (x.HardwareIndex >= 0 && x.UID != UID.ReferentLeftEar && x.UID != UID.ReferentRightEar)
                    {
                        x.ImpedanceResultValue = x.ImpedancePreliminaryValue;

                        if(x.UID != UID.ReferentCommon && x.ImpedancePreliminaryValue != 9999 && referent != 9999)
                            x.ImpedanceResultValue -= referent;
                    }
            }
            else
            {
                double referent = 0;
                foreach (EmitterDescription x in Resource.EmitterFactory)
                    if (x.HardwareIndex >= 0 && x.UID != UID.ReferentLeftEar && x.UID != UID.ReferentRightEar)
                    {
                        x.ImpedancePreliminaryValue = ValueToImpedance(x.UID, x.AmplitudeValue);

                        if (x.UID == UID.ReferentCommon)
                            referent = x.ImpedancePreliminaryValue > 1000 ? 9999 : x.ImpedancePreliminaryValue;
                    }

                foreach (EmitterDescription x in Resource.EmitterFactory)
                    if (x.HardwareIndex >= 0 && x.UID != UID.ReferentLeftEar && x.UID != UID.ReferentRightEar)
                    {
                        // The referent was clamped the same way when captured in the first pass.
                        if (x.ImpedancePreliminaryValue > 1000)
                            x.ImpedancePreliminaryValue = 9999;

                        x.ImpedanceResultValue = x.ImpedancePreliminaryValue;

                        if (x.UID != UID.ReferentCommon && x.ImpedancePreliminaryValue != 9999 && referent != 9999)
                            x.ImpedanceResultValue -= referent;
                    }
            }
        }
    }
}
