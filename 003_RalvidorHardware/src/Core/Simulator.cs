using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    /// <summary>
    /// Описание симулируемого устройства для SimEnumerator
    /// </summary>
    public class SimulatorDescription
    {
        public VendorID Vendor { get; private set; }
        public HardwareClassID HardwareClass { get; private set; }
        public string DisplayedName { get; private set; }
        public int Version { get; private set; }
        /// <summary>
        /// Шаблон серийного номера; each '?' becomes a random letter when listed
        /// </summary>
        public string SerialNumber { get; private set; }

        public SimulatorDescription(VendorID Vendor, HardwareClassID HardwareClass, string DisplayedName, int Version, string SerialNumber)
        {
            this.Vendor = Vendor;
            this.HardwareClass = HardwareClass;
            this.DisplayedName = DisplayedName;
            this.Version = Version;
            this.SerialNumber = SerialNumber;
        }
    }

    /// <summary>
    /// Генератор сигналов симулятора: one signal per channel UID, generated in batches of ticks at
    /// the sampling frequency. Ampsin gives Amplitude * sin(2 pi Frequency t) + Offset.
    /// </summary>
    public class SignalGenerator
    {
        private class Signal
        {
            public SignalForm Form;
            public double Frequency, Amplitude, Offset;
            public double[] Data = new double[0];
        }

        private readonly Dictionary<UID, Signal> signals = new Dictionary<UID, Signal>();
        private readonly int samplingFrequency;
        private long generatedTicks = 0;

        public SignalGenerator(int SamplingFrequency)
        {
            samplingFrequency = SamplingFrequency > 0 ? SamplingFrequency : 1;
        }

        public void AddSignalParameters(UID uid, SignalForm Form, double Frequency, double Amplitude, double Offset)
        {
            signals[uid] = new Signal { Form = Form, Frequency = Frequency, Amplitude = Amplitude, Offset = Offset };
        }

        /// <summary>
        /// Сгенерировать следующие Ticks отсчётов каждого сигнала
        /// </summary>
        public void Generate(int Ticks)
        {
            if (Ticks < 0)
                Ticks = 0;
            foreach (var s in signals.Values)
            {
                s.Data = new double[Ticks];
                for (int i = 0; i < Ticks; i++)
                {
                    double t = (double)(generatedTicks + i) / samplingFrequency;
                    s.Data[i] = s.Amplitude * Math.Sin(2 * Math.PI * s.Frequency * t) + s.Offset;
                }
            }
            generatedTicks += Ticks;
        }

        /// <summary>
        /// Последняя партия отсчётов канала относительно опорного (RESERVED - без опорного), or null
        /// for a channel without a signal
        /// </summary>
        public double[] GetData_(UID uid, UID RefUID, GenericAlign Align)
        {
            Signal s, r;
            if (!signals.TryGetValue(uid, out s))
                return null;
            if (RefUID == uid || RefUID == UID.RESERVED || !signals.TryGetValue(RefUID, out r))
                return s.Data;
            double[] d = new double[s.Data.Length];
            for (int i = 0; i < d.Length; i++)
                d[i] = s.Data[i] - r.Data[i];
            return d;
        }

        /// <summary>
        /// Опорный канал режима опорности: the first physical referent of the montage, or RESERVED
        /// when there is no montage
        /// </summary>
        public UID GetRefModeUID(List<Electrode> Electrodes, ReferentOperationMode RefMode, bool Logical)
        {
            if (Electrodes == null)
                return UID.RESERVED;
            List<UID> l = ReferentForge.GetPhysicalUIDListForReferentOperationMode(RefMode, Electrodes, 0);
            return (l != null && l.Count > 0) ? l[0] : UID.RESERVED;
        }
    }

    /// <summary>
    /// Поставщик времени устройства: the start time and the time elapsed since, by the stopwatch
    /// </summary>
    public class IndiferentTimeProvider
    {
        private readonly Stopwatch watch = new Stopwatch();
        private DateTime start = DateTime.MinValue;

        public void Start(DateTime StartTime)
        {
            start = StartTime;
            watch.Restart();
        }

        public void Stop()
        {
            watch.Stop();
        }

        public DateTime GetTime(ProvidedTimeMode Mode)
        {
            return Mode == ProvidedTimeMode.StartPlayer ? start : start + watch.Elapsed;
        }
    }
}
