/*
 * Drives one EEG acquisition device through a hardware abstraction layer, and hands its samples to
 * the caller as interleaved integer arrays. The calls must come in order. `open` picks and opens
 * the first EEG device among those enumerated. `start` powers it on, identifies it, loads
 * calibration, configures mode, ear reference, sampling and buffering, then starts it and sets
 * `resource`. `getChannelCount` stores `channelCount`. Then `readAvailable` and `getData`
 * alternate. `stop` or `close` end the session. The `resource`, `channelCount`,
 * `availablePerChannel` and `samples` fields carry state from one step to the next, so reading
 * before `start` and `getChannelCount` yields no usable data.
 */
using System;
using System.Collections.Generic;

using Ralvidor.CommonData;
using Ralvidor.Hardware;

namespace bemitsar
{
    public class BERalvidor
    {
        /// <summary>
        /// Values for the `ears` argument of `start`, which maps them onto `AAChannelsState`;
        /// `EARS_DEFAULT`, or any other value, matches no case and leaves the device's ear setting
        /// untouched.
        /// </summary>
        public const int EARS_DEFAULT = -1;
        public const int EARS_SEPARATED = 0;
        public const int EARS_JOINED = 1;
        public const int EARS_SPLET = 2;

        /// <summary>
        /// Static, so `setDebug` on any instance switches logging for every instance.
        /// </summary>
        private static bool debug = false;

        private DeviceInput device = null;
        private DeviceDescription SelectedDescription = null;
        private Resource_MultiChannel resource = null;

        private int channelCount = 0;
        /// <summary>
        /// Reusable output buffer returned by `getData()`; `readAvailable` replaces it when a block
        /// does not fit or when reads stay small.
        /// </summary>
        private int[] samples = new int[432];
        private int availablePerChannel = 0;
        private int availableAll = 0;
        /// <summary>
        /// Total sample count seen at the last resize; starting at 1000, above a third of 432
        /// (144), stops the first small read from shrinking the buffer.
        /// </summary>
        private int prevAvailableAll = 1000;

        /// <summary>
        /// Cache mapping channel index to its emitter, used only in correlation mode.
        /// </summary>
        private EmitterDescription[] channelEmitters = null;

        public void setDebug(bool state)
        {
            debug = state;
        }

        /// <summary>
        /// Returns null on success or an error message otherwise; it does not power on or start the
        /// device. Any device already held is closed first, and on failure the new instance stays
        /// in `device`, so a later `open` closes it too.
        /// </summary>
        public String open()
        {
            if (device != null)
            {
                close();
            }

            if (debug) Console.WriteLine("Opening Ralvidor device");

            if (debug) Console.WriteLine("Creating device instance");
            device = new DeviceInput();

            try
            {
                if (debug)
                {
                    int hi = -1, lo = -1;
                    device.GetHALVersion(ref hi, ref lo);
                    Console.WriteLine("Hal version: " + hi + " Release: " + lo);
                }

                List<DeviceDescription> deviceList = new List<DeviceDescription>();

                if (debug) Console.WriteLine("Enumerating devices");
                // Only devices on the LPT protocol class are enumerated.
                device.Enumerate(ProtocolClassID.LPT, ref deviceList);

                if (debug)
                {
                    Console.WriteLine("Showing descriptions:");
                    foreach (DeviceDescription desc in deviceList)
                    {
                        Console.WriteLine(desc);
                        Console.WriteLine("Driver Name: " + desc.DriverName);
                        Console.WriteLine("Driver SerialNumber: "
                            + desc.DriverSerialNumber);
                        Console.WriteLine("State: " + desc.State);
                        Console.WriteLine("----");
                    }
                }

                if (debug)
                    Console.WriteLine("Enumerated device count: " + deviceList.Count);

                if (deviceList.Count == 0)
                {
                    return "Device not found";
                }

                if (debug) Console.WriteLine("Selecting device");
                SelectedDescription = null;
                // The first entry with the EEG hardware class wins, in enumeration order.
                foreach (DeviceDescription desc in deviceList)
                {
                    if (desc.HardwareClass == HardwareClassID.EEG)
                    {
                        SelectedDescription = desc;
                        break;
                    }
                }

                if (SelectedDescription == null)
                {
                    return "EEG device not found";
                }

                if (debug) Console.WriteLine("Opening device");
                if (!device.Open(SelectedDescription))
                {
                    return "Device open failed, code=" + device.HALError.Code;
                }
            }
            catch (Exception e)
            {
                if (debug) Console.WriteLine("Device open Exception: " + e);
                return "Device open Exception: " + e;
            }

            if (debug) Console.WriteLine("Open returned OK");
            // start comes later
            return null;
        }

        /// <summary>
        /// Returns -2 until `start` has assigned `resource`.
        /// </summary>
        public int getSampleRate()
        {
            if (resource == null)
                return -2;
            return resource.CarrierSamplingFrequency;
        }

        /// <summary>
        /// Returns -1 without an opened device object and -2 before `start`; otherwise it also
        /// stores the external channel count that `readAvailable` and `getData` multiply by.
        /// </summary>
        public int getChannelCount()
        {
            if (device == null)
                return -1;
            if (resource == null)
                return -2;

            if (debug)
            {
                Console.WriteLine("Channels external: "
                    + resource.InputHardwareChannelCountExternal);
                Console.WriteLine("Channels internal: "
                    + resource.InputHardwareChannelCountInternal);
            }

            return channelCount = resource.InputHardwareChannelCountExternal;
        }

        public String getDeviceName()
        {
            if (device == null || !device.IsOpened)
                return "Device not opened";
            if (!device.IsStarted)
                return "Device not started";
            if (resource == null)
                return "Resource not set";

            return resource.GetDeviceName();
        }

        public String getSerialNumber()
        {
            if (resource == null)
                return null;
            return resource.SerialNumber;
        }

        /// <summary>
        /// Requires `resource`, so call it only after a successful `start`.
        /// </summary>
        public int getBytesPerTick()
        {
            return resource.DataBuffer.BytesPerTick;
        }

        /// <summary>
        /// Returns null on success or an error message. `operationMode` 0 or less selects sample
        /// mode, 1 selects impedance (correlation) mode, and larger values leave the mode
        /// unchanged. `sampleRate` 0 or less requests the device's nominal rate.
        /// </summary>
        public String start(int ears, int sampleRate, int operationMode,
            double notchFrequency)
        {
            if (device == null || !device.IsOpened)
                return "Device not opened";

            if (debug) Console.WriteLine("Starting Ralvidor device");

            try
            {
                if (!device.PowerOn())
                {
                    return "PowerON failed. Error Code " + device.HALError.Code;
                }

                if (debug) Console.WriteLine("Device powered ON");

                if (!device.Identify())
                {
                    return "Identify fail. Error Code "
                        + device.HALError.Code.ToString();
                }

                if (debug) Console.WriteLine("Identified.");

                if (device.ActiveDeviceDescription.Resource.Version
                        == OperationModeVersion.Unknown)
                {
                    return "Version unknown: "
                        + device.ActiveDeviceDescription.Resource.ReservedVersion
                        + ". Error Code " + device.HALError.Code;
                }

                if (debug)
                {
                    Console.WriteLine("Device Name: "
                        + device.ActiveDeviceDescription.Resource.GetDeviceName());
                    Console.WriteLine("SerialNumber: "
                        + device.ActiveDeviceDescription.Resource.SerialNumber);
                    Console.WriteLine("Version: "
                        + device.ActiveDeviceDescription.Resource.Version);
                }

                // reset calibration
                device.ActiveDeviceDescription.InitializeCalibration();

                // read calibration from EEPROM if ROM operational mode supported
                if ((device.ActiveDeviceDescription.Resource as Resource_MultiChannel)
                    .IsROMSupported())
                {
                    // Calibration comes from device memory only when the ROM mode is supported; a
                    // failed read or decode clears the calibration and aborts the start.
                    byte[] serialROMData = null;
                    if (device.ReadMemory(ref serialROMData))
                    {
                        // A result of 0 means the ROM data decoded; the version and serial number
                        // are then copied from the identified resource.
                        int res = CalibrationFile.Read(ref device.ActiveDeviceDescription
                            .Calibration, serialROMData);
                        if (res == 0)
                        {
                            // copy the main identification parameters
                            device.ActiveDeviceDescription.Calibration.Parameters
                                .Version = device.ActiveDeviceDescription.Resource
                                .Version;
                            device.ActiveDeviceDescription.Calibration.Parameters
                                .FullSerialNumber = device.ActiveDeviceDescription
                                .Resource.SerialNumber;

                            if (debug) Console.WriteLine("Calibration read successfull.");
                        }
                        else
                        {
                            device.ActiveDeviceDescription.Calibration.Clear();
                            return "Calibration decode failed";
                        }
                    }
                    else
                    {
                        device.ActiveDeviceDescription.Calibration.Clear();
                        return "Calibration read failed";
                    }
                }

                if (!(device.ActiveDeviceDescription.Resource is Resource_MultiChannel))
                {
                    return "Not a multichannel device";
                }

                resource = device.ActiveDeviceDescription.Resource
                    as Resource_MultiChannel;

                bool isCorrelationMode = false;
                // With `operationMode` above 1, `isCorrelationMode` stays false and `Mode` keeps
                // its prior value.
                if (operationMode <= 0)
                {
                    resource.Mode = InputMode.Sample;
                }
                else if (operationMode == 1)
                {
                    resource.Mode = InputMode.Potency;
                    isCorrelationMode = true;
                }

                switch (ears)
                {
                    case EARS_SEPARATED:
                        device.ActiveDeviceDescription.AAState
                            = AAChannelsState.Separated;
                        break;
                    case EARS_JOINED:
                        device.ActiveDeviceDescription.AAState
                            = AAChannelsState.Unified;
                        break;
                    case EARS_SPLET:
                        device.ActiveDeviceDescription.AAState
                            = AAChannelsState.DoubleAverage;
                        break;
                }

                if (debug)
                    Console.WriteLine(
                        "Ears: "+device.ActiveDeviceDescription.AAState);

                int nominalFrequency;
                // Correlation mode always uses the nominal frequency. In sample mode, for example,
                // `sampleRate` 250 gives 250 while 0 gives the device's nominal rate.
                if (sampleRate <= 0 || isCorrelationMode)
                    nominalFrequency = resource.GetNominalFrequency();
                else
                    nominalFrequency = sampleRate;

                // Carrier and practical frequencies are set to the same value, and
                // `getSampleRate()` later reports the carrier one.
                resource.CarrierSamplingFrequency = nominalFrequency;
                resource.PracticalSamplingFrequency = nominalFrequency;
                if (debug) Console.WriteLine("Ralvidor NominalFrequency="
                    + nominalFrequency);

                // set data buffer parameters
                resource.DataBuffer.BytesPerTick = resource
                    .Interface_GetBytesPerSample((UID)990);
                resource.DataBuffer.TicksMin = 2;
                resource.DataBuffer.TicksMax = 50;

                if (debug)
                    Console.WriteLine("OperationMode: " + resource.Mode);

                // The notch and sampling frequency are pushed to every emitter before `Start` only
                // in sample mode; in correlation mode the emitters keep their settings.
                if (!isCorrelationMode)
                {
                    foreach(EmitterDescription ed in resource.EmitterList)
                    {
                        ed.HardNotch = notchFrequency;
                        ed.SamplingFrequency = nominalFrequency;
                    }
                }

                if (debug) Console.WriteLine("Starting...");

                if (!device.Start())
                {
                    return "Start failed. Error Code " + device.HALError.Code
                        .ToString();
                }

                if (debug)
                    Console.WriteLine("Started.");

                if (debug)
                {
                    Console.WriteLine("Emitters");
                    foreach (EmitterDescription em in resource.EmitterList)
                    {
                        String s = em.UID.ToString();
                        s += em.HardwareIndex.ToString() + " ";
                        s += em.Align.ToString() + " ";
                        s += em.HardHighPass.ToString() + " ";
                        s += em.HardLowPass.ToString() + " ";
                        s += em.HardNotch.ToString() + " ";
                        s += em.UnitsPerSample.ToString() + " ";
                        Console.WriteLine(s);
                    }

                    Console.WriteLine("Mode: " + resource.Mode);
                    Console.WriteLine("Carrier: " + resource.CarrierSamplingFrequency);
                    Console.WriteLine("SamplingFrequency: "
                        + resource.PracticalSamplingFrequency);
                    Console.WriteLine("ProbesPerTick: " + resource.DataBuffer
                        .ProbesPerTick);
                    Console.WriteLine("BytesPerTick: "
                        + resource.DataBuffer.BytesPerTick);
                    Console.WriteLine("TicksMin: " + resource.DataBuffer.TicksMin);
                    Console.WriteLine("TicksMax: " + resource.DataBuffer.TicksMax);
                    Console.WriteLine("Channel count internal: "
                        + resource.InputHardwareChannelCountInternal);
                    Console.WriteLine("Channel count external: "
                        + resource.InputHardwareChannelCountExternal);
                }

            }
            catch (Exception e)
            {
                // Any exception becomes a message, and the device may be left powered; `stop` or
                // `close` shut it down.
                return "Exception: " + e;
            }

            return null; // OK!
        }

        /// <summary>
        /// Unlike `close`, this keeps the device opened and referenced, so `start` can be called
        /// again without `open`.
        /// </summary>
        public void stop()
        {
            if (device == null)
                return;

            if (debug) Console.WriteLine("Stopping Ralvidor device");

            if (device.IsStarted)
                device.Stop();
            if (device.IsPowered)
                device.PowerOff();
        }

        /// <summary>
        /// Steps down in reverse order of setup (stop, power off, close), each only if the device
        /// reports that state, then drops the reference so `open` creates a new instance.
        /// </summary>
        public void close()
        {
            if (device == null)
                return;

            if (debug) Console.WriteLine("Closing Ralvidor device");

            if (device.IsStarted)
                device.Stop();
            if (device.IsPowered)
                device.PowerOff();
            if (device.IsOpened)
                device.Close();

            device = null;
        }

        /// <summary>
        /// The caller's array must hold at least `availablePerChannel * channelCount` values from
        /// the last `readAvailable`; the data is copied raw, with no correction applied in either
        /// mode.
        /// </summary>
        public void getData(ref int[] samples)
        {
            Array.Copy(resource.DataBuffer.DataOut, samples,
                availablePerChannel * channelCount);
        }

        /// <summary>
        /// The channel accessors index `EmitterList` directly and need `resource` from a successful
        /// `start`.
        /// </summary>
        public double getUnitsPerSample(int channel)
        {
            return resource.EmitterList.GetEmitterDescription(channel)
                .UnitsPerSample;
        }

        /// <summary>
        /// Per-emitter rate, unlike `getSampleRate()`, which returns the carrier frequency.
        /// </summary>
        public double getSampleRate(int channel)
        {
            return resource.EmitterList.GetEmitterDescription(channel)
                .SamplingFrequency;
        }

        public String getChannelName(int channel)
        {
            return resource.EmitterList.GetEmitterDescription(channel)
                .UID.ToString();
        }

        public double getHardNotch(int channel)
        {
            return resource.EmitterList.GetEmitterDescription(channel)
                .HardNotch;
        }

        public void setHardNotch(int channel, double value)
        {
            resource.EmitterList.GetEmitterDescription(channel).HardNotch = value;
        }

        /// <summary>
        /// Returns ticks per channel in the grabbed block, or 0 when `Scan` or `Grab` fails. A HAL
        /// error after a successful scan is only printed, and the grab still runs.
        /// </summary>
        public int readAvailable()
        {
            if (!device.Scan())
                return 0;

            if (device.HALError.Code != HALErrorCode.ErrorNone)
            {
                Console.WriteLine(
                    "Ralvidor critical error, while inputing data "
                    +device.HALError.Code+" Core error: "
                    +device.HALError.CoreCode);
            }

            if (!device.Grab())
                return 0;

            // Ticks are per channel, so the total interleaved count is ticks times channels; with
            // `channelCount` still 0 the total is 0.
            availablePerChannel = resource.DataBuffer.TicksReceived;
            availableAll = availablePerChannel * channelCount;
            // Growth example: 60 ticks times 8 channels gives 480, which exceeds 432, so the
            // buffer becomes 480*3/2 = 720.
            if (availableAll > samples.Length)
            {
                // increase buffer beyond readAvailable because
                // getChannelCount can be called from a different thread
                // and excessive buffer length tests won't catch it
                samples = new int[availableAll*3/2];
                if (debug)
                    Console.WriteLine("Increased buffer size to "
                        + samples.Length);
                prevAvailableAll = availableAll;
            }
            else if (availableAll <= samples.Length/3
                && prevAvailableAll <= samples.Length/3)
            {
                // Shrinks only when this read and the total at the last resize are both within a
                // third of the buffer. Example: with 720 slots (third 240), totals of 200 and 200
                // give (200+200)*3/4 = 300 slots.
                samples = new int[(availableAll + prevAvailableAll)*3/4];
                if (debug)
                    Console.WriteLine("Decreased buffer size to "
                        + samples.Length);
                prevAvailableAll = availableAll;
            }


            return availablePerChannel;
        }

        /// <summary>
        /// Returns the shared `samples` field, laid out tick-major as `p*channelCount + c`; a later
        /// `readAvailable` may swap in a new array, so callers must not keep the reference.
        /// </summary>
        public int[] getData()
        {
            if (resource.Mode == InputMode.Sample)
            {
                Array.Copy(resource.DataBuffer.DataOut, samples,
                    availablePerChannel * channelCount);
                return samples;
            }
            else // correlation
            {
                EmitterDescription ed = null;
                // The channel-to-emitter map is built on the first correlation read and reused
                // afterwards. A later change in channel count rebuilds it; a change in the emitter
                // list alone does not.
                if (channelEmitters == null || channelEmitters.Length != channelCount)
                {
                    // Channels are scanned from highest to lowest and matched by `HardwareIndex`.
                    // `ed` is only overwritten on a match, so once a higher channel has matched, a
                    // lower channel with no match takes that previous emitter, and the warning
                    // prints only while nothing has matched yet.
                    channelEmitters = new EmitterDescription[channelCount];
                    for (int c=channelCount-1; c>=0; --c)
                    {
                        foreach(EmitterDescription ed2 in resource.EmitterList)
                            if (ed2.HardwareIndex == c)
                            {
                                ed = ed2;
                                break;
                            }
                        if (ed == null)
                        {
                            Console.WriteLine("Ralvidor warning - not found emitter for channel="+c);

                            // should be ok in this application, but not generic
                            // for example first "empty" channels scanned from high channel nr
                            // may cause deeper ones to be empty too, while they are not
                            if (c<channelCount-1)
                                ed = channelEmitters[c+1];
                        }
                        else
                        {
                            channelEmitters[c] = ed;
                        }
                    }
                }

                // Each value is corrected by the emitter's calibration offset and gain when
                // present, made non-negative, and converted to impedance. It is then scaled by 10,
                // clamped to 32767 and truncated to int. Example: an impedance of 1234.56 gives
                // 12345, and 4000 gives 40000, clamped to 32767.
                for (int c = channelCount-1; c>=0; --c)
                {
                    ed = channelEmitters[c];
                    for (int p=availablePerChannel-1; p>=0; --p)
                    {
                        // The raw values are read from `DataOut`, and the results are written to
                        // `samples` at the same interleaved index.
                        float value = resource.DataBuffer.DataOut[p*channelCount+c];
                        if (ed != null && ed.CalEntryLink != null)
                        {
                            value = (value - ed.CalEntryLink.ITOffset)
                                * ed.CalEntryLink.ITGain;
                        }
                        if (value<0) value = -value;
                        value = (float) device.ValueToImpedance(value) * 10;
                        if (value > 32767) value = 32767;
                        samples[p*channelCount+c] = (int) value;
                    }
                }
                return samples;
            }
        }

        /// <summary>
        /// Smoke test: opens and closes the device without starting it, and ignores the message
        /// that `open` returns.
        /// </summary>
        public static void Main(String[] args)
        {
            Console.WriteLine("main now");

            BERalvidor beRalvidor1 = new BERalvidor();

            beRalvidor1.open();

            beRalvidor1.close();

            Console.WriteLine("finished");
        }

    }


}
