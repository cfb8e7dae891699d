/*
 * Simulates a multi-channel acquisition device behind the connect, power, identify and conveyor
 * interfaces. When FailsEnabled is set, Open, PowerOn and Start may report failure at random;
 * Close, PowerOff and PowerUp always succeed. Setup must run first: it deploys the resource
 * buffers, restarts the stopwatch and builds the SignalGenerator with one signal per emitter. Scan
 * converts elapsed stopwatch time into a simulated count of queued bytes and publishes how many
 * ticks are ready. Grab consumes some of those ticks and calls Transform, which writes generated
 * samples into sim_dataout and copies them into DataBuffer.DataOut.
 */
using Ralvidor.Essentials;
using Ralvidor.Hardware.Common;
using System;
using System.Collections.Generic;

namespace Ralvidor.Hardware
{
    //Generic SIM device
    internal class Protocol_SIM_Base : Protocol_Base, IConnectable, IPowerable, IDiscriminable, IConveyor
    {
        protected bool UseLogicalForSignals = true;
        protected Random random;
        protected bool FailsEnabled = false;
        /// <summary>
        /// A probability N means failure when random.Next(N) returns 1, about one chance in N (one
        /// in six here); none of them apply while FailsEnabled is false.
        /// </summary>
        protected int OpenFailProbability = 6;
        protected int PowerFailProbability = 3;
        protected int StartFailProbability = 5;
        protected int IdentifyFailProbability = 6;

        protected HardwareClassID enumHardwareClass;
        protected int ImpedanceExternalChannelIndex = -1;
        //---------------------------------

        //Power Demo
        protected int aw = -1;
        protected int acceldata;
        protected int EventExternalChannelIndex = -1;
        /// <summary>
        /// Simulated count of bytes waiting in the device: Scan adds what the elapsed time would
        /// have produced and Grab subtracts what it takes.
        /// </summary>
        private int InternalFIFOFilled = 0;
        protected int TargetTotalTicks;
        protected int[] sim_dataout = null;
        private System.Diagnostics.Stopwatch QSW = new System.Diagnostics.Stopwatch();

        //Power Dependent Data Generator
        protected SignalGenerator gen;

        /// <summary>
        /// Ticks that Scan has counted as produced since the last Setup; Scan compares this with
        /// the stopwatch to find how far it lags.
        /// </summary>
        protected int TotalGeneratedTicks { get; private set; } = 0;
        protected int TotalTransformedTicks { get; private set; } = 0;
        private int VolumeBase = 75; //Default v
        private int Volume = 100; //Default v
        //---------------------------------

        public Protocol_SIM_Base(DeviceDescription Description) : base(Description)
        {
            // The seed varies with the description's hash as well as with the start time.
            random = new Random(Environment.TickCount + Description.GetHashCode());
            // For multi-channel resources the buffers are set to five times the default lengths,
            // which gives 655360 input bytes and 2621440 output values once Setup deploys them.
            if (Description.Resource is Resource_MultiChannel)
            {
                (Description.Resource as Resource_MultiChannel).PowerUpInterval = 750;
                (Description.Resource as Resource_MultiChannel).IdleInterval = 0;
                (Description.Resource as Resource_MultiChannel).DataBuffer.SetCustomLength(5);
                sim_dataout = null;
            }
        }

        protected int GetRandom(int C) { return random.Next(C); }

        protected virtual void PopulateList(List<DeviceDescription> Descriptions)
        {
            Descriptions.Clear();
            var Items = Common.SimEnumerator.GetList(enumHardwareClass);
            Descriptions.AddRange(Items);
        }

        bool IConnectable.List(ref List<DeviceDescription> Descriptions)
        {
            PopulateList(Descriptions);
            return true;
        }

        bool IConnectable.Open()
        {
            bool Success = true;
            // The failure is only reported; the fake adapter data below is filled in either way.
            if (OpenFailProbability > 0 && FailsEnabled && random.Next(OpenFailProbability) == 1)
            {
                Success = false;
            }

            //Fake Device
            Description.AdapterSerialNumber = random.Next(0x1000000).ToString("x8");
            // The serial above has eight lowercase hex digits, and the first two are always 0
            // because the value stays below 0x1000000; the rate is a value from 0 to 254 cast to
            // the enum.
            Description.DataRate = (LowLevelConnectionDataRate)random.Next(255);
            Description.LL_ID = -1;
            return Success;
        }

        bool IConnectable.Close(bool ShutDown)
        {
            return true;
        }

        bool IPowerable.PowerOn()
        {
            bool Success = true;
            if (PowerFailProbability > 0 && FailsEnabled && random.Next(PowerFailProbability) == 1)
            {
                Success = false;
            }
            return Success;
        }

        bool IPowerable.PowerOff()
        {
            return true;
        }

        bool IPowerable.PowerUp()
        {
            return true;
        }

        bool IDiscriminable.Identify(DeviceDescription Description, bool Detailed)
        {
            bool Success = true;
            if (1 == 1)
            {
                // Always succeeds: it adopts the reserved version and, for a detailed query, a
                // fixed serial number.
                Description.Resource.Version = Description.Resource.ReservedVersion;
                if (Detailed)
                {
                    Description.Resource.SerialNumber = "SIMX";
                }
            }
            return Success;
        }

        virtual protected bool DeviceSpecificSetup(Resource_MultiChannel Resource)
        {
            return true;
        }

        bool IConveyor.Setup()
        {
            var Resource = Description.Resource as Resource_MultiChannel;
            // The subclass hook runs before the buffers are deployed; its result is what Setup
            // returns, and the generator steps below run regardless.
            var Success = DeviceSpecificSetup(Resource);

            //Set up Signal Generator
            InitializeDataGenerator(Resource);
            // Deploys the buffers a second time with the same lengths, so DataOut is replaced by a
            // fresh array of the length that sim_dataout was sized from.
            InitalizeSignalGenerator(Resource);
            UpdateBatteries(Resource, true);

            return Success;
        }

        bool IConveyor.Start()
        {
            bool Success = true;
            if (StartFailProbability > 0 && FailsEnabled && random.Next(StartFailProbability) == 1)
            {
                Success = false;
            }

            EnableTimers();

            return Success;
        }

        bool IConveyor.Stop()
        {
            DisableTimers();

            Resource_MultiChannel r = (Description.Resource as Resource_MultiChannel);
            if (r.DataBuffer != null)
            {
                // Stop drops both buffers, so Setup has to run again before another Grab or
                // Transform.
                r.DataBuffer.Destroy();
            }
            return true;
        }

        bool IConveyor.Scan()
        {
            var Resource = Description.Resource as Resource_MultiChannel;
            int SamplingFrequency = (int)Resource.EmitterFactory.CarrierSamplingFrequency;

            //Document how many ticks have been generated so far
            long TimeMSGenerated = (int)((1000d * TotalGeneratedTicks) / SamplingFrequency);

            //Find out how far behind the curve the scan is
            long delay = QSW.ElapsedMilliseconds - TimeMSGenerated;

            // Returns early while generation is ahead of the clock. At 500 Hz, 1000 generated
            // ticks count as 2000 ms, so at 2300 ms on the stopwatch the delay is 300 ms.
            if (delay <= 0) { return false; }

            //Find out the amount of data available
            long MsToGenerate = delay + (random.Next(500) - 250);
            // A random jitter from -250 to +249 ms is added first; 300 ms plus 50 gives 350 ms,
            // which at 500 Hz is 175 ticks and, with 8 channels of 2 bytes, adds 2800 bytes to the
            // simulated fill.
            int TicksToGenerate = (int)((SamplingFrequency * MsToGenerate) / 1000);
            int NumChannels = Resource.InputHardwareChannelCountInternal;
            int BytesPerTick = Resource.DataBuffer.BytesPerTick;
            int DataGenerated = TicksToGenerate * NumChannels * BytesPerTick;
            InternalFIFOFilled += DataGenerated;

            System.Threading.Thread.Sleep(1);

            //Allocate the available data available
            int TicksGathered = TicksToGenerate;
            TotalGeneratedTicks += TicksGathered;

            Resource.DataBuffer.TicksReceived = 0;

            int BytesPerTickTotal = Resource.InputHardwareChannelCountInternal * Resource.DataBuffer.BytesPerTick;
            // Counts whole ticks waiting in the simulated fill; bytes of a partial tick stay
            // counted for the next Scan.
            int FifoDataTicks = InternalFIFOFilled / BytesPerTickTotal;
            int TicksToReport = 0;
            // Nothing is reported below TicksMin, and at most TicksMax ticks are reported; 175
            // waiting with TicksMax 100 reports 100, and the rest stays in the fill.
            if (FifoDataTicks >= Resource.DataBuffer.TicksMin)
            {
                TicksToReport = FifoDataTicks;
                if (TicksToReport > Resource.DataBuffer.TicksMax) { TicksToReport = Resource.DataBuffer.TicksMax; }
                Description.Resource.IdleLevel = 0;
            }

            //Skip as needed
            if (Resource.DataBuffer.TicksWaitingToSkip > 0)
            {
                // Skipping only withholds the report; the fill is not reduced, so later Scans
                // still count the withheld ticks.
                Resource.DataBuffer.TicksWaitingToSkip -= TicksToReport;
                TicksToReport = 0;
            }

            Resource.DataBuffer.TicksTotalReady = 0;
            // Grab reads this value, so each Grab is limited to what the latest Scan published.
            Resource.DataBuffer.TicksReady = TicksToReport;
            return (Resource.DataBuffer.TicksReady > 0);
        }

        bool IConveyor.Grab(int TicksToGrab)
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            if (TicksToGrab == 0)
            {
                // Zero asks for every ready tick; larger requests are cut down to TicksReady.
                TicksToGrab = Resource.DataBuffer.TicksReady;
            }
            else
            {
                if (TicksToGrab > Resource.DataBuffer.TicksReady)
                {
                    TicksToGrab = Resource.DataBuffer.TicksReady;
                }
            }
            // A request below TicksMin fails without taking anything from the simulated fill.
            if (TicksToGrab < Resource.DataBuffer.TicksMin)
            {
                return false;
            }

            int BytesPerTick = Resource.InputHardwareChannelCountInternal * Resource.DataBuffer.BytesPerTick;
            InternalFIFOFilled -= TicksToGrab * BytesPerTick;

            Resource.DataBuffer.TicksReceived = TicksToGrab;
            (this as IConveyor).Transform();
            TotalTransformedTicks += Resource.DataBuffer.TicksReceived;
            return true;
        }

        bool IConveyor.Transform()
        {
            Resource_MultiChannel Resource = Description.Resource as Resource_MultiChannel;

            int OutputChannels = Resource.InputHardwareChannelCountExternal;
            int PrimaryChannelCount = Resource.InputHardwareChannelCountInternal;

            int TicksInData = Resource.DataBuffer.TicksReceived;

            // Asks the generator for TicksInData ticks before any emitter reads its data.
            gen.Generate(TicksInData);
            foreach (EmitterDescription Emitter in Resource.EmitterFactory)
            {
                UID phys_uid = Emitter.UID;
                switch (phys_uid)
                {
                    case UID.IN_ACC:
                        // While aw is -1, no acceleration data is written.
                        if (aw != -1)
                        {
                            for (int i = 0; i < TicksInData; i++) 
                            {
                                // The value is held, and at about one tick in a thousand it is
                                // replaced by a new random one, which makes a step-like channel.
                                if (random.Next(1000) == 9)
                                {
                                    acceldata = random.Next(int.MaxValue);
                                }
                                // Output is interleaved by tick: with 4 output channels, tick 2 of
                                // channel 1 lands at index 2*4+1 = 9.
                                sim_dataout[(i * OutputChannels) + aw] = acceldata;
                                Resource.EmitterFactory.GetEmitterDescription(aw).InfoValue = acceldata;
                            }
                        }
                        break;

                    // Channels with this UID are left as they were.
                    case UID.OUT_EEG_PROTOTYPE:
                        break;

                    //DEFAULT values
                    default:
                        UID SignalUID = phys_uid;
                        if ((UseLogicalForSignals) && Resource.EmitterFactory.ElectrodeList != null)
                        {
                            // With logical mapping on, the signal is looked up under the
                            // electrode's logical UID, the same UID it was registered under in
                            // AssignGenerationData.
                            SignalUID = Electrode.GetElectrodeInstanceForPhysical(Resource.EmitterFactory.ElectrodeList, Emitter.UID, Resource.DeviceIndex, true).LogicalUID;
                        }
                        //Get data for subjects, or Basic Electrode Signals
                        UIDType uid_type = UIDDefaultsEx.GetType(phys_uid);
                        UID phys_uid_ref = UID.RESERVED;
                        phys_uid_ref = gen.GetRefModeUID(Resource.EmitterFactory.ElectrodeList, Emitter.RefMode, UseLogicalForSignals);
                        double[] outSig = gen.GetData_(SignalUID, phys_uid_ref,(GenericAlign)Emitter.Align);
                        // A channel with no generated data keeps whatever sim_dataout already held
                        // for it.
                        if (outSig != null)
                        {
                            for (int i = 0; i < TicksInData; i++)
                            {
                                sim_dataout[(i * OutputChannels) + Emitter.HardwareIndex] = (int)outSig[i];
                            }
                        }
                        break;
                }
            }

            // Copies all of sim_dataout, not only the ticks generated now, so sim_dataout must be
            // at least as long as DataOut.
            for (int p = 0; p < Resource.DataBuffer.DataOut.Length; p++)
            {
                Resource.DataBuffer.DataOut[p] = sim_dataout[p];
            }
            //---------------------------------

            return true;
        }

        bool IConveyor.UpdateServiceData()
        {
            return false;
        }

        protected void InitializeDataGenerator(Resource_MultiChannel Resource)
        {
            // Bytes per tick come from the interface's sample size for MAIN_SIG_REF; any value
            // other than 2, 3 or 4 turns into 2.
            Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(UID.MAIN_SIG_REF);
            Resource.DataBuffer.Deploy();

            //Power demo
            QSW.Restart();
            double DataRate = Resource.InputHardwareChannelCountInternal;
            DataRate *= VolumeBase / 22d;
            DataRate *= Resource.EmitterFactory.CarrierSamplingFrequency / 500d;
            Volume = (int)((DataRate * 1.384 * Resource.DataBuffer.BytesPerTick) + 0.5);
            // Resetting these counters together with the stopwatch restart above lets Scan start
            // from zero lag.
            InternalFIFOFilled = 0;
            TargetTotalTicks = -1;
            TotalGeneratedTicks = 0;
            TotalTransformedTicks = 0;
            int TotalData = Resource.DataBuffer.DataOut.Length;
            // Sized from DataOut so that Transform can copy it index for index.
            sim_dataout = new int[TotalData];
        }

        protected void InitalizeSignalGenerator(Resource_MultiChannel Resource)
        {
            gen = new SignalGenerator(Resource.EmitterFactory.CarrierSamplingFrequency);

            Resource.DataBuffer.BytesPerTick = Resource.Interface_GetBytesPerSample(UID.MAIN_SIG_REF);
            Resource.DataBuffer.Deploy();
            AssignGenerationData(Resource);
        }

        protected virtual void AddSignal(UID uid, double Amp, double UnitsPerSample)
        {
            // The two scalings cancel to 0.5 * Amp / UnitsPerSample, so Amp 100 with 0.5 units per
            // sample gives 100.
            double trueAmp = 0.5 * (Amp / 0.044726);
            trueAmp *= 0.044726 / UnitsPerSample;

            gen.AddSignalParameters(uid, SignalForm.Ampsin, 4.123E-1, trueAmp, 0d);
        }

        protected virtual void AddAdditionalSignals(Resource_MultiChannel Resource, double A)
        {

        }

        protected void AssignGenerationData(Resource_MultiChannel Resource)
        {
            foreach (EmitterDescription Emitter in Resource.EmitterFactory)
            {
                UID uid = Emitter.UID;
                if ((UseLogicalForSignals) && Resource.EmitterFactory.ElectrodeList != null)
                {
                    uid = Electrode.GetElectrodeInstanceForPhysical(Resource.EmitterFactory.ElectrodeList, Emitter.UID, Resource.DeviceIndex, true).LogicalUID;
                }
                // Every emitter gets a signal of amplitude 100 under the same UID that Transform
                // later asks for.
                AddSignal(uid, 100,Emitter.UnitsPerSample);
            }
            // Hook for subclasses; the base version adds nothing.
            AddAdditionalSignals(Resource, 100);
        }

        protected Int32 batPercent = 97;
        protected virtual void GenerateBatteries()
        {
            // Gives 20 to 99 percent; until it runs, batPercent stays at 97.
            batPercent = random.Next(80) + 20;
        }

        /// <summary>
        /// Reports batPercent as a battery that is present and not charging.
        /// </summary>
        protected virtual void UpdateBatteries(Resource_MultiChannel Resource, bool Forced)
        {
            //1.30 BAT Support
            Description.SetPowerSupplyMode(percent: batPercent, present: true, charging: false);
        }
    }
}
