/*
 * Holds per-device data objects. StreamChannelAccumulator sizes flat buffers for a window of ticks
 * and tracks how far that window has been filled as ticks arrive. InternalParametersStatus keeps
 * device state: storage card state, disk clusters, battery, record length, electrode bit arrays
 * and a list of SampleMode entries keyed by ticks per second. It turns cluster counts into seconds
 * of recording through those modes. StimulationSettings holds one stimulation request, and its
 * Validate method pulls the request back to what a given resource reports it can do.
 */
using Ralvidor.Essentials;
using Ralvidor.Essentials.Smart;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralvidor.Hardware
{
    // uncouple this thing gives the way to use the future
    public class StreamChannelAccumulator
    {

        /// <summary>
        /// Each buffer group is flat, with size TickLength times its channel count; a group whose
        /// count is zero or less keeps a null array. Example: TickLength 3000 and ChannelCount 8
        /// give 24000 ints in channeldata. CounterChannelCount defaults to 1, so counterchanneldata
        /// gets 3000 uints unless 0 is passed.
        /// </summary>
        public StreamChannelAccumulator(ChannelStreamID streamID, int TickLength, int ChannelCount, int ServiceChannelCount, int CounterChannelCount = 1)
        {
            this.streamID = streamID;
            this.TickLength = TickLength;

            this.ChannelCount = ChannelCount;
            this.ServiceChannelCount = ServiceChannelCount;
            this.CounterChannelCount = CounterChannelCount;

            // Fill indexes and the counter start at zero; only Advance moves the stop index and
            // the counter, and Advance or a caller moves the start index.
            TickFillStartIndex = 0;
            TickFillStopIndex = 0;
            SampleCounter = 0;

            if (ChannelCount > 0)
            {
                channeldata = new int[TickLength * ChannelCount];
            }

            if (ServiceChannelCount > 0)
            {
                servicechanneldata = new int[TickLength * ServiceChannelCount];
            }

            if (CounterChannelCount > 0)
            {
                counterchanneldata = new uint[TickLength * CounterChannelCount];
            }
        }

        public ChannelStreamID streamID; // CHANNEL_STREAM_EEG = CHANNEL_STREAM_BIONICS = CHANNEL_STREAM_EMG

        /// <summary>
        /// The 3000 default is replaced by the constructor argument, since the only constructor
        /// assigns this field.
        /// </summary>
        public int TickLength = 3000;

        /// <summary>
        /// Running total of every tickCount passed to Advance since construction; Clear does not
        /// reset it.
        /// </summary>
        public int SampleCounter { get; private set; }

        public int DataInChannelBaseIndex;
        public int ChannelCount;
        public int[] channeldata;

        public int ServiceChannelCount;
        public int[] servicechanneldata;

        public int CounterChannelCount;
        public uint[] counterchanneldata;

        public int TickFillStartIndex;
        public int TickFillStopIndex { get; private set; }

        /// <summary>
        /// Only the arrays are dropped; counts, indexes and SampleCounter stay as they were, so
        /// code that indexes the buffers after Clear finds null.
        /// </summary>
        public void Clear()
        {
            channeldata = null;
            servicechanneldata = null;
            counterchanneldata = null;
        }

        // check that TickFillStopIndex + tickCount doesnt exceed TickLength (could process without this crap)
        // after getting some data it becomes complete. then data just written. 
        // This is what we have depends on SamplesPerPacket
        // you can treat checks as calls FillStart for example when you get data
        public bool Advance(int tickCount)
        {
            // The indexes are not wrapped by TickLength here; they keep growing with each call.
            SampleCounter += tickCount;
            TickFillStopIndex += tickCount;

            //this may never happen
            if (TickFillStopIndex - TickFillStartIndex > TickLength - tickCount)
            {
                // When the filled span exceeds TickLength minus this call's ticks, the start is
                // pulled to half a window behind the stop. Example: TickLength 3000, start 0, stop
                // 2900, Advance(200) makes stop 3100; 3100 > 2800, so start becomes 3100 - 1500 =
                // 1600 and false is returned.
                TickFillStartIndex = TickFillStopIndex - TickLength / 2;
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// InternalParametersStatus keeps one of these per TicksPerSecond value and finds them by that
    /// value alone.
    /// </summary>
    public class SampleMode
    {
        public SampleMode(int TicksPerSecond, int SamplesPerSecond, int BytesPerSample)
        {
            Set(TicksPerSecond, SamplesPerSecond, BytesPerSample);
        }

        public void Set(int TicksPerSecond, int SamplesPerSecond, int BytesPerSample)
        {
            this.TicksPerSecond = TicksPerSecond;
            this.SamplesPerSecond = SamplesPerSecond;
            this.BytesPerSample = BytesPerSample;
        }

        public int TicksPerSecond;
        public int SamplesPerSecond;
        public int BytesPerSample;

        public bool Valid
        {
            get
            {
                // All three must be positive; GetSeconds returns 0 for an invalid mode, which also
                // keeps its divisions by BytesPerSample and SamplesPerSecond away from zero.
                return (TicksPerSecond > 0) && (SamplesPerSecond > 0) && (BytesPerSample > 0);
            }
        }

        public override string ToString()
        {
            return "TpS:" + TicksPerSecond.ToString() + " SpS:" + SamplesPerSecond.ToString() + " BpS:" + BytesPerSample.ToString();
        }
    }

    public class InternalParametersStatus : System.ICloneable
    {
        #region ---------------- SDHC ----------------

        private void ResetSampleModes()
        {
            sampleModeList = null;
        }

        /// <summary>
        /// A null or empty list is first reseeded with the 250/250/10 mode, so index 0 is always
        /// the 250-ticks mode, possibly with values changed by SetSampleMode. The first mode whose
        /// TicksPerSecond matches is returned; otherwise index 0 or null, depending on
        /// ReturnDefaultIfNotExists.
        /// </summary>
        public SampleMode GetSampleMode(int TicksPerSecond, bool ReturnDefaultIfNotExists)
        {
            // проверка
            if ((sampleModeList == null) || (sampleModeList.Count == 0))
            {
                sampleModeList = new List<SampleMode>();
                AddDefaultSampleMode(); // 250T / 250S / 10BPS
            }

            foreach (SampleMode next_mode in sampleModeList)
                if (next_mode.TicksPerSecond == TicksPerSecond)
                    return next_mode;

            if (ReturnDefaultIfNotExists)
                return sampleModeList[0];

            return null;
        }

        private void AddDefaultSampleMode()
        {
            if (sampleModeList != null)
            {

                sampleModeList.Add(new SampleMode(250, 250, 10));
            }
        }

        /// <summary>
        /// Updates an existing mode in place or appends a new one, so this path keeps one mode per
        /// TicksPerSecond. The empty list made below is replaced inside GetSampleMode, which seeds
        /// the default first. Example: on a fresh status, SetSampleMode(500, 500, 12) leaves
        /// [250/250/10, 500/500/12].
        /// </summary>
        public void SetSampleMode(int TicksPerSecond, int SamplesPerSecond, int BytesPerSample)
        {
            // проверка
            if (sampleModeList == null)
                sampleModeList = new List<SampleMode>();

            SampleMode mode = GetSampleMode(TicksPerSecond, false);

            if (mode == null)
            {

                mode = new SampleMode(TicksPerSecond, SamplesPerSecond, BytesPerSample);
                sampleModeList.Add(mode);
            }
            else
            {
                mode.Set(TicksPerSecond, SamplesPerSecond, BytesPerSample);
            }

        }

        // обновлем данные о состоянии карты ( записывает или не пишет? ) и выбираем что происходит
        public static SDCardState oldSDState = SDCardState.SDHC_Switch;
        public void UpdateSDState(SDCardState SDState)
        {
            if (oldSDState != SDState)
            {
                oldSDState = SDState;
            }

            // None gives RecordOff; the three SDHC transitional states all give Switch; Record
            // gives RecordOn; any other value gives Error.
            switch (SDState)
            {
                case SDCardState.None:
                    StorageState = InternalStorageState.RecordOff;
                    break;

                case SDCardState.SDHC_Record:     // начался записоно но только что
                case SDCardState.SDHC_NoRecord:  // записывалось но закончилось сейчас
                case SDCardState.SDHC_Switch:   // развернулось переключение
                    StorageState = (InternalStorageState.Switch);
                    break;

                case SDCardState.Record:
                    StorageState = (InternalStorageState.RecordOn);
                    break;

                default:
                    StorageState = (InternalStorageState.Error);
                    break;
            }
        }

        public bool DeviceIsRecording
        {
            get
            {
                // Switch counts as recording, so the transitional card states also read as
                // recording.
                return (StorageState == InternalStorageState.RecordOn) || (StorageState == InternalStorageState.Switch);
            }
        }

        public bool MemoryInfoValid
        {
            get
            {
                // не получили инфу о карте
                if (TotalClusters <= 0)
                    return false;

                // объем данных больше размера
                if (TotalClusters < FreeClusters)
                    return false;

                // нет параметров кластера
                if (BytesPerCluster <= 0)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// SamplingFrequency is matched against TicksPerSecond; with no match the default mode at
        /// index 0 is used.
        /// </summary>
        public double GetFreeSeconds(int SamplingFrequency)
        {
            SampleMode mode = GetSampleMode(SamplingFrequency, true);

            return GetSeconds(mode, FreeClusters);
        }

        public double GetSeconds(int SamplingFrequency, long Clusters)
        {
            SampleMode mode = GetSampleMode(SamplingFrequency, true);
            return GetSeconds(mode, Clusters);
        }

        // находит число секунд записи для заданного числа кластеров и режима.
        public double GetSeconds(SampleMode mode, long Clusters)
        {
            if (mode == null) return 0;

            if (!mode.Valid)
                return 0;

            // The byte total minus HeaderSize is divided by BytesPerSample in long arithmetic,
            // truncating to whole samples before the double division. Example: 1000 clusters of
            // 4096 bytes give 4096000 - 2048 = 4093952, /10 = 409395 samples, /250 = 1637.58
            // seconds.
            double ValidSeconds = (double)((Clusters * BytesPerCluster - HeaderSize) / mode.BytesPerSample) / (double)mode.SamplesPerSecond;
            return ValidSeconds;
        }

        public int CardLoadPercent
        {
            get
            {
                if (TotalClusters <= 0)
                    return -1;  // not valid yet

                // Integer percent of used clusters, truncated. Example: total 1000, free 250 gives
                // 750 * 100 / 1000 = 75. A free count below zero reads as total, giving 0.
                int percent = (int)((int)(TotalClusters - FreeClusters) * 100 / TotalClusters);
                return percent;
            }
        }

        public int RecordLengthPercent
        {
            get
            {
                if (RecordLengthLimit <= 0)
                    return -1; // not valid yet

                // Example: RecordLength 30 with limit 120 gives 25. A limit of 0 (as after
                // ResetParameters) or -2 returns -1.
                int percent = RecordLength * 100 / RecordLengthLimit;
                return percent;
            }
        }

        // storage parameters
        public bool StorageAvailable;
        public InternalStorageState StorageState;
        #endregion

        #region ---------------- BitArray ----------------
        public ReferentBitArray refBitArray { get; private set; }
        public void SetReferentBytes(byte[] refBytes)
        {
            refBitArray = new ReferentBitArray(refBytes);
        }

        public void SetReferentBytes(ReferentBitArray bitArray)
        {
            // Stores the result of Clone on the argument, not the argument itself.
            refBitArray = (bitArray as ElectrodeBitArray).Clone() as ReferentBitArray;
        }

        public bool ReferentBitsTheSame(ReferentBitArray bitArray)
        {
            // False when no referent array has been stored yet, whatever the argument.
            if (refBitArray == null)
                return false;
            return refBitArray.TheSameAs(bitArray);
        }

        public ShortsBitArray shortsBitArray { get; private set; }
        public void SetShortsBytes(byte[] shBytes)
        {
            shortsBitArray = new ShortsBitArray(shBytes);
        }


        #endregion

        #region ---------------- SPECIFIC ----------------

        /// <summary>
        /// Read as a signed 32-bit int this is -2, the RecordLengthLimit value RecordLengthEnabled
        /// treats as disabled.
        /// </summary>
        public const uint RECORD_LENGTH_DISABLED = 0xFFFFFFFE;

        public void SetRecordLength(int RecordLength, int RecordLengthLimit)
        {
            this.RecordLength = RecordLength;
            this.RecordLengthLimit = RecordLengthLimit;
        }

        public bool RecordLengthEnabled  // можно ли устанавливать время записи
        {
            get
            {
                // Only -2 disables; the 0 set by ResetParameters still counts as enabled.
                return !(RecordLengthLimit == -2);
            }
        }

        #endregion

        #region ---------------- DISK INFO ----------------
        public void SetDiskInfo(long totalClusters, long freeClusters, long bytesPerCluster, int FatType = 0)
        {
            this.totalClusters = totalClusters;
            this.freeClusters = freeClusters;
            this.bytesPerCluster = bytesPerCluster;
            this.fatType = FatType;
        }

        public long TotalClusters { get { return totalClusters; } }

        /// <summary>
        /// A negative stored free count is reported as the total, so the card reads as empty rather
        /// than negative.
        /// </summary>
        public long FreeClusters { get { return (freeClusters < 0) ? totalClusters : freeClusters; } }

        public long BytesPerCluster { get { return bytesPerCluster; } }

        public long FatType { get { return fatType; } }

        long totalClusters;
        long freeClusters;
        long bytesPerCluster;
        int fatType;

        // microcontroller loses fractions apparently
        // 2560 = 2048 + 512. It seems that system header takes 1 sector = 512 bytes. micro losses 1 sector on this little piece of crap
        const long DefaultHeaderSize = 2048; 
        /// <summary>
        /// Subtracted once from every byte total in GetSeconds; public, so callers may set another
        /// size per device.
        /// </summary>
        public long HeaderSize = DefaultHeaderSize;

        #endregion

        #region ---------------- DEBUG ----------------
        /// <summary>
        ///  GENERAL
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // The hash code in eight hex digits tells instances apart in logs, for example a clone
            // from its source.
            sb.AppendFormat("#PARAMSTATUS [{0}] ", GetHashCode().ToString("X8"));

            sb.Append("\nStageState: " + StorageState.ToString());
            sb.Append("\nIsRecording: " + DeviceIsRecording.ToString());

            sb.Append("\nUPDATE_MODE: " + UpdateMode.ToString());
            sb.Append(" Bat: " + BatteryPercent.ToString());

            return sb.ToString();
        }

        public ReferentOperationMode ReferentMode = ReferentOperationMode.None;
        #endregion

        #region	----------------	COMPONENTS	----------------

        public ElectrodeHardwareFlags ElectrodeFlags;
        public bool HiResModeInvolved;

        /// <summary>
        /// ResetParameters also clears BatteryAvailable, so both constructors end with it false;
        /// StorageAvailable is the only flag they set differently.
        /// </summary>
        public InternalParametersStatus()
        {
            this.StorageAvailable = false;
            this.BatteryAvailable = false;
            ResetParameters();
        }

        public InternalParametersStatus(bool StorageAvailable)
        {
            this.StorageAvailable = StorageAvailable;
            ResetParameters();
        }

        #region BATTERY
        public bool BatteryAvailable;
        #endregion

        public int StandByTimeOut;

        // EEG42
        public int UpdateMode;
        public int BatteryPercent;
        public int StimBatteryPercent;
        public int RecordLength;
        public int RecordLengthLimit;

        #region ImpedanceSwitchResult
        public ImpedanceSwitchResult ImpSwitchResult;

        public void SetSuccesfullImpedanceSwitchResult(bool State)
        {
            if (State)
                ImpSwitchResult = ImpedanceSwitchResult.SwitchedOn;
            else
                ImpSwitchResult = ImpedanceSwitchResult.SwitchedOff;
        }
        #endregion

        private List<SampleMode> sampleModeList;

        /// <summary>
        /// Leaves fatType, HeaderSize, bit arrays, ElectrodeFlags, ImpSwitchResult, ReferentMode
        /// and StorageAvailable untouched. Dropping the sample modes means the next GetSampleMode
        /// reseeds the default.
        /// </summary>
        public void ResetParameters()
        {
            StorageState = InternalStorageState.None;

            totalClusters = 0;
            freeClusters = 0;
            bytesPerCluster = 0;

            SetRecordLength(0, 0);

            StandByTimeOut = 0;
            UpdateMode = -1;

            BatteryAvailable = false;
            BatteryPercent = 0;
            StimBatteryPercent = 0;

            ResetSampleModes();
        }

        public Object Clone()
        {
            // clone without reference array
            InternalParametersStatus internalparametersstatus = this.MemberwiseClone() as InternalParametersStatus;
            // MemberwiseClone leaves sampleModeList and shortsBitArray shared with the original. A
            // SetSampleMode that updates a mode in place on either one changes both, until one of
            // them resets its list.
            if (this.refBitArray != null)
                internalparametersstatus.refBitArray = (this.refBitArray as ElectrodeBitArray).Clone() as ReferentBitArray;
            else
                internalparametersstatus.refBitArray = null;

            // memberwise возвращает копию
            return internalparametersstatus;
        }

        #endregion
    }

    public class StimulationSettings
    {
        /// <summary>
        /// Power, Pattern, Frequency and Period are set to fixed defaults here, so the field
        /// initializers never decide them.
        /// </summary>
        public StimulationSettings(StimulationAuxType StimAuxType, StimMode Mode)
        {
            this.StimAuxType = StimAuxType;
            this.Mode = Mode;

            Power = StimPower.Auto;
            Pattern = StimPattern.NoOperation;
            Frequency = 0;

            ImpParams = null;
            Period = 0;
        }

        public StimulationSettings(StimulationAuxType StimAuxType, StimMode Mode, StimPower Power, StimPattern Pattern, int Frequency)
        {
            this.StimAuxType = StimAuxType;
            this.Mode = Mode;
            this.Power = Power;
            this.Pattern = Pattern;
            this.Frequency = Frequency;

            // A zero frequency forces Mode to None whatever Mode was passed.
            if (this.Frequency == 0)
                this.Mode = StimMode.None;

            ImpParams = null;
            Period = 0;
        }

        public StimulationSettings(StimulationAuxType StimAuxType, StimMode Mode, List<Ralvidor.ERP.ImpulseParameters> ImpParams, string WaveSoundFile, int Period)
        {
            this.StimAuxType = StimAuxType;
            this.Mode = Mode;
            this.Power = StimPower.Auto;
            this.Pattern = StimPattern.NoOperation;
            // Frequency is fixed at 1 in this form, so the zero-frequency rule of the other
            // constructor cannot switch Mode off. Each impulse entry is added as its Clone, not as
            // the caller's object.
            this.Frequency = 1;
            this.WaveSoundFile = WaveSoundFile;

            if (ImpParams != null)
            {
                this.ImpParams = new List<Ralvidor.ERP.ImpulseParameters>();
                foreach (Ralvidor.ERP.ImpulseParameters next in ImpParams)
                    this.ImpParams.Add(next.Clone() as Ralvidor.ERP.ImpulseParameters);
            }
            else
                this.ImpParams = null;

            this.Period = Period;
        }

        public StimulationAuxType StimAuxType = StimulationAuxType.None;

        public StimMode Mode = StimMode.RawSignal;
        public StimPower Power = StimPower.Auto;
        public StimPattern Pattern;
        public int Frequency;


        public string WaveSoundFile;
        public int SamplingFrequency;
        public int Period;
        public List<Ralvidor.ERP.ImpulseParameters> ImpParams;

        // Temporary solution to workaround a timing lack
        public void Validate(Resource_Base resource)
        {
            // может существовать состояние когда in mode = mode.rawsignal; и нет embeddesupport.
            if (resource != null)
            {
                // For the embedded stimulator, each feature the resource does not flag is pulled
                // back: Mode to RawSignal unless it is None, Power to Auto, Pattern to
                // NoOperation.
                if (StimAuxType == StimulationAuxType.EmbeddedStimulator)
                {
                    StimulatorSupportModes support = resource.GetStimulationSupportModes();

                    if ((Mode != StimMode.None) && ((support & StimulatorSupportModes.Mode) == 0))
                        Mode = StimMode.RawSignal;

                    if ((support & StimulatorSupportModes.Power) == 0)
                        Power = StimPower.Auto;

                    if ((support & StimulatorSupportModes.Pattern) == 0)
                        Pattern = StimPattern.NoOperation;
                }

                // Without split-channel generator support only the second impulse entry is
                // deactivated; the first and any later entries keep their Active state.
                if (resource is Resource_Audio)
                {
                    Resource_Audio res = resource as Resource_Audio;       

                    // можем ли мы одновременно работать с правым и левым каналом
                    if ((res.GetAudioCapabilities() & AudioCapabilitiesFlags.GeneratorSplitChannelSupport) == 0)
                        {
                        if (ImpParams != null)
                             if(ImpParams.Count > 1)
                            ImpParams[1].Active = false;
                    }

                }
            }

            // Runs even with a null resource, so after Validate Period is never 0.
            if (Period == 0)
                Period = 1;
        }

        public static HardwareClassID StimAuxTypeToHardwareClass(StimulationAuxType _StimAuxType)
        {
            // Only the embedded stimulator and audio types map to a hardware class; every other
            // type gives HARDWARECLASS_UNKNOWN.
            switch (_StimAuxType)
            {
                case StimulationAuxType.EmbeddedStimulator:
                    return HardwareClassID.HARDWARECLASS_EEG42_EMBEDDEDSTIM;
                case StimulationAuxType.Audio:
                    return HardwareClassID.HARDWARECLASS_AUDIO;
            }
            return HardwareClassID.HARDWARECLASS_UNKNOWN;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("StimAuxType: {0} ", StimAuxType);
            sb.AppendFormat("Mode: {0} ", Mode);
            sb.AppendFormat("Freq: {0} ", Frequency);
            sb.AppendFormat("Period: {0} ", Period);
            sb.AppendFormat("Pattern: {0} ", Pattern);

            return sb.ToString();
        }
    }
}
