/*
 * Runs a console diagnostic of one acquisition device through the HAL: it writes an XML-like
 * report, then streams data until told to stop. Main enumerates devices and picks the first one of
 * the PhysiologyVisualization class. It then takes that device through Open, PowerOn, Identify,
 * optional ROM calibration, configuration and Start, ending with a FAIL element at the first step
 * that fails. After Start, a ThreadSupport worker polls Scan and Grab and prints power warnings
 * and samples. Meanwhile Main reads commands from standard input and passes the test-signal
 * setting to the worker through a shared field. Stop and Join end the worker before the finally
 * block stops, powers off and closes whatever was set up.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

using Ralvidor.Hardware;
using Ralvidor.CommonData;

namespace HALTEST
{
    class Program
    {
        /// <summary>
        /// The try/finally around everything after the version query means every exit path reaches
        /// the same teardown, early returns included.
        /// </summary>
        static void Main(string[] args)
        {
            DeviceInput device = new DeviceInput();
            // GetHALVersion fills both numbers, which are printed with a dot between them; for
            // example 4 and 12 print as 4.12.
            int v = 0, vv = 0;
            device.GetHALVersion(ref v, ref vv);
            Thread.Sleep(300);
            Console.WriteLine("<?xml version=\"1.0\"?>");
            Console.WriteLine("<Ralvidor>");
            Console.WriteLine("<HAL><Version>{0}.{1}</Version></HAL>", v, vv);
            Console.WriteLine("<Information>");

            try
            {
                List<DeviceDescription> l = new List<DeviceDescription>();
                Console.WriteLine("<Status>");
                // The Status element brackets the Enumerate call, so any console output that call
                // produces lands inside it. The list passed by ref holds the devices that are
                // found.
                device.Enumerate((ProtocolClassID)(0x00010000), ref l);
                Console.WriteLine("</Status>");
                Console.WriteLine("<Devices>");
                foreach (DeviceDescription d in l)
                {
                    Console.WriteLine("<Device>");
                    Console.WriteLine("<Model>" + d.ToString() + "</Model>");
                    Console.WriteLine("<Name>" + d.GetDeviceDriverName(false) + "</Name>");
                    Console.WriteLine("<SerialNumber>" + d.DriverSerialNumber + "</SerialNumber>");
                    Console.WriteLine("<State>" + d.State.ToString() + "</State>");
                    Console.WriteLine("</Device>");
                }

                // Devices is closed before this check, so an empty list writes an empty Devices
                // element and the document is closed before exiting.
                Console.WriteLine("</Devices>");
                if (l.Count == 0)
                {
                    Console.WriteLine("<FAIL>no devices. exitting</FAIL>");
                    Console.WriteLine("</Information>");
                    Console.WriteLine("</Ralvidor>");
                    return;
                }

                // Only the first device of the matching hardware class is used; any later matches
                // and all devices of other classes are listed but ignored.
                DeviceDescription test = null;
                foreach (DeviceDescription d in l)
                {
                    if (d.HardwareClass == HardwareClassID.PhysiologyVisualization)
                    {
                        test = d;
                        break;
                    }
                }
                if (test == null)
                {
                    Console.WriteLine("<FAIL>no EEG devices. exitting</FAIL>");
                    Console.WriteLine("</Information>");
                    Console.WriteLine("</Ralvidor>");
				    return;
                }

                bool b;
                b = device.Open(test);
                // On each failed step the HAL error code is printed and the Information and Ralvidor
                // elements are closed before returning, so finally cleans up only what has been set up.
                if (!b)
                {
                    Console.WriteLine("<FAIL>");
                    Console.WriteLine("Open fail. exitting Error Code "+device.HALError.Code.ToString());
                    Console.WriteLine("</FAIL>");
                    Console.WriteLine("</Information>");
                    Console.WriteLine("</Ralvidor>");
				    return;
                }

                b = device.PowerOn();
                if (!b)
                {
                    Console.WriteLine("<FAIL>");
                    Console.WriteLine("Power fail. exitting Error Code " + device.HALError.Code.ToString());
                    Console.WriteLine("</FAIL>");
                    Console.WriteLine("</Information>");
                    Console.WriteLine("</Ralvidor>");
                    return;
                }
                Console.WriteLine("<Power>ON</Power>");

                b = device.Identify();
                if (!b)
                {
                    Console.WriteLine("<FAIL>");
                    Console.WriteLine("Identify fail. exitting Error Code " + device.HALError.Code.ToString());
                    Console.WriteLine("</FAIL>");
                    Console.WriteLine("</Information>");
                    Console.WriteLine("</Ralvidor>");
                    return;
                }
                // Identify can succeed and still leave a version of 0, which is treated as
                // unidentified; the reserved version is printed to show what the device reported.
                if (device.ActiveDeviceDescription.Resource.Version == 0)
                {
                    Console.WriteLine("<FAIL>");
                    Console.WriteLine("Version unknown: ({0}). exitting", device.ActiveDeviceDescription.Resource.ReservedVersion);
                    Console.WriteLine("Error Code " + device.HALError.Code.ToString());
                    Console.WriteLine("</FAIL>");
                    Console.WriteLine("</Information>");
                    Console.WriteLine("</Ralvidor>");
                    return;
                }

                Console.WriteLine("<CurrentDevice>");
                Console.WriteLine("<Name>" + device.ActiveDeviceDescription.Resource.GetDeviceName() + "</Name>");
                Console.WriteLine("<Serial>" + device.ActiveDeviceDescription.Resource.SerialNumber + "</Serial>");
                Console.WriteLine("<Version>" + device.ActiveDeviceDescription.Resource.Version + "</Version>");
                Console.WriteLine("</CurrentDevice>");

                // Everything from here on, in Main and in the worker, uses the resource as a
                // Resource_MultiChannel for its buffer, emitter and frequency settings.
                Resource_MultiChannel resource = device.ActiveDeviceDescription.Resource as Resource_MultiChannel;
                // Calibration is read only when the resource reports ROM support. A failed read or
                // a nonzero decode code clears the calibration, and the run goes on without it,
                // because the FAIL line here does not return. On success the calibration is
                // stamped with the identified version and serial number.
                if (resource.IsROMSupported())
                {
                    Byte[] memory = null;
                    if (device.ReadMemory(ref memory))
                    {
                        int code = CalibrationProfile.Read(ref device.ActiveDeviceDescription.Calibration, resource, memory);
                        if (code == 0)
                        {
                            device.ActiveDeviceDescription.Calibration.Parameters.Version = device.ActiveDeviceDescription.Resource.Version;
                            device.ActiveDeviceDescription.Calibration.Parameters.FullSerialNumber = device.ActiveDeviceDescription.Resource.SerialNumber;
                            Console.WriteLine("<Calibration>successfull</Calibration>");
                        }
                        else
                        {
                            Console.WriteLine("<Calibration>failed</Calibration>");
                            Console.WriteLine("<FAIL>Calibration decode failed</FAIL>");
                            device.ActiveDeviceDescription.Calibration.Clear();
                        }
                    }
                    else
                    {
                        Console.WriteLine("<Calibration>failed</Calibration>");
                        Console.WriteLine("<FAIL>Calibration read failed</FAIL>");
                        device.ActiveDeviceDescription.Calibration.Clear();
                    }
                }

                // The static mode field also decides the buffer sizes below, and whether the
                // worker prints individual samples.
                resource.Mode = GlobalInputMode;

                // The command-line match is exact and case-sensitive, unlike the stdin commands,
                // which are uppercased; only an argument spelled TestMode turns the test signal
                // on.
                foreach (string s in args)
                {
                    if (s == "TestMode")
                    {
                        resource.TestSignal = true;
                    }
                }

                device.ActiveDeviceDescription.RefMode = (ReferentOperationMode)(0x00010000);
                device.ActiveDeviceDescription.RefMode = ReferentOperationMode.WithWire;


                // Carrier and practical frequencies are both set to the nominal value, so the
                // Configuration report shows the same number for both.
                int r = resource.GetNominalFrequency();
                resource.CarrierSamplingFrequency = r;
                resource.PracticalSamplingFrequency = r;

                // Bytes per tick come from the input interface's bytes per sample; the worker's
                // 16-bit clamping depends on this value being 2.
                resource.DataBuffer.BytesPerTick = resource.Interface_GetBytesPerSample(UID.Input);

                // Demand mode transmits small batches of 2 to 50 ticks with a skip of 10. Other
                // modes wait for 75 to 150 ticks and skip none.
                if (GlobalInputMode == InputMode.Demand)
                {
                    resource.DataBuffer.TicksMin = 2;
                    resource.DataBuffer.TicksMax = 50;
                    resource.DataBuffer.TicksSkip = 10;
                }
                else
                {
                    resource.DataBuffer.TicksMin = 75;
                    resource.DataBuffer.TicksMax = 150;
                    resource.DataBuffer.TicksSkip = 0;
                }

                // All mode, reference, frequency and buffer settings are written before Start, so
                // they are in place when input begins.
                b = device.Start();
                if (!b)
                {
                    Console.WriteLine("<FAIL>");
                    Console.WriteLine("Start fail. exitting");
                    Console.WriteLine("Error Code " + device.HALError.Code.ToString());
                    Console.WriteLine("</FAIL>");
                    Console.WriteLine("</Information>");
                    Console.WriteLine("</Ralvidor>");
                    return;
                }

                // Information is closed only on this success path. Ralvidor is closed once the
                // Emitters and Configuration elements have been written, and everything the worker
                // and input loop print after that is plain text outside the XML.
                Console.WriteLine("</Information>");
                Console.WriteLine();
                Console.WriteLine("<Emitters>");
                
                // Each emitter's calibration entry is printed only when one is linked, so emitters
                // without calibration show no Calibration element.
                foreach (EmitterDescription e in resource.EmitterList)
                {
                    Console.WriteLine("<Emitter UID=\"" + e.UID.ToString() + "\">");
                    Console.WriteLine("<UID>" + e.UID.ToString() + "</UID>");
                    Console.WriteLine("<Index>" + e.HardwareIndex.ToString() + "</Index>");
                    Console.WriteLine("<Align>" + e.Align.ToString() + "</Align>");
                    Console.WriteLine("<BPS>" + e.BytesPerSample.ToString() + "</BPS>");
                    Console.WriteLine("<HighPass>" + e.HardHighPass.ToString() + "</HighPass>");
                    Console.WriteLine("<LowPass>" + e.HardLowPass.ToString() + "</LowPass>");
                    Console.WriteLine("<Notch>" + e.HardNotch.ToString() + "</Notch>");
                    Console.WriteLine("<UnitsPerSample>" + e.UnitsPerSample.ToString() + "</UnitsPerSample>");
                    if (e.CalEntryLink != null)
                    {
                        Console.WriteLine("<Calibration>");
                        Console.WriteLine(e.CalEntryLink.ToString());
                        Console.WriteLine("</Calibration>");
                    }
                    Console.WriteLine("</Emitter>");
                }

                Console.WriteLine("</Emitters>");
                Console.WriteLine();

                Console.WriteLine("<Configuration>");
                Console.WriteLine("<Mode>" + resource.Mode.ToString() + "</Mode>");
                Console.WriteLine("<CarrierSamplingFrequency>" + resource.CarrierSamplingFrequency.ToString() + "</CarrierSamplingFrequency>");
                Console.WriteLine("<ResultingSamplingFrequency>" + resource.PracticalSamplingFrequency + "</ResultingSamplingFrequency>");
                Console.WriteLine("<ProbesPerTick>" + resource.DataBuffer.ProbesPerTick.ToString() + "</ProbesPerTick>");
                Console.WriteLine("<BytesPerTick>" + resource.DataBuffer.BytesPerTick.ToString() + "</BytesPerTick>");
                Console.WriteLine("<MinimumTicksToTransmit>" + resource.DataBuffer.TicksMin + "</MinimumTicksToTransmit>");
                Console.WriteLine("<MaximumTicksToTransmit>" + resource.DataBuffer.TicksMax + "</MaximumTicksToTransmit>");
                Console.WriteLine("<InternalNumberOfChannels>" + resource.InputHardwareChannelCountInternal.ToString() + "</InternalNumberOfChannels>");
                Console.WriteLine("<ExternalNumberOfChannels>" + resource.InputHardwareChannelCountExternal.ToString() + "</ExternalNumberOfChannels>");
                Console.WriteLine("</Configuration>");
                Console.WriteLine("</Ralvidor>");
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine(">> Input thread");



                // The worker shares this device object with Main. It is started only after the
                // device has started, and it is joined before the finally block stops it.
                ThreadSupport c = new ThreadSupport(device);
                Thread t = new Thread(c.Run);
                t.Start();
                // This is written after the worker starts, so the worker's first reads may still
                // see 0. The worker reports the value it sees when data first arrives either way,
                // because its own copy starts at -1.
                c.testMode = resource.TestSignal ? 1 : 0;
                try
                {
                    var cin = Console.In;
                    String s = "";
                    // The loop checks the worker's stop flag only after a line has been read, so a
                    // worker that stops on an error is noticed at the next input line or at end of
                    // input.
                    while (!c.stop)
                    {
                        s = cin.ReadLine();
                        if (s == null)
                        {
                            break;
                        }
                        // Line endings are stripped and the text uppercased, so commands are
                        // case-insensitive.
                        s = s.Replace("\r", "");
                        s = s.Replace("\n", "");
                        s = s.ToUpper();

                        // An empty line ends the session just as EXIT or # does, and so does end
                        // of input, which returns null above.
                        if (s == "EXIT" || s == "" || s == "#")
                        {
                            break;
                        }

                        // OK is accepted and does nothing itself, but it still reaches the
                        // test-mode refresh below.
                        if (s == "OK")
                        {
                        }
                        else if (s.Length >= 8 && s.Substring(0, 8) == "TESTMODE")
                        {
                            // The text after TESTMODE must be exactly one character at index 9.
                            // For example, "TESTMODE 1" has length 10 and Substring(9) is "1", so
                            // the test signal turns on; "TESTMODE" or "TESTMODE 0" turns it off.
                            resource.TestSignal = device.ActiveDeviceDescription.Resource.TestSignal = (s.Length > 9 && s.Substring(9) == "1");
                        }

                        s = "";

                        // The worker's copy is refreshed after every command, from the device's
                        // active resource.
                        c.testMode = device.ActiveDeviceDescription.Resource.TestSignal ? 1 : 0;
                    }
                }
                catch (System.IO.IOException e)
                {
                    // A read failure ends the loop the same way EXIT does; the worker is still
                    // stopped and joined below.
                    Console.WriteLine("<FAIL> " + e.ToString());
                }


                // Setting the flag and then joining makes sure the worker has left its Scan and
                // Grab loop before the finally block stops and closes the device.
                c.Stop();
                t.Join();
                Console.WriteLine("<< Input thread");
                // Power mode is read after the join, so only this thread touches the device at
                // this point.
                Console.WriteLine("Power state: " + device.ActiveDeviceDescription.Resource.PowerMode);
                
            }
            finally
            {
                // Teardown runs in reverse order of setup, and each step is guarded by its state
                // flag, so only the stages that were reached are undone.
                if (device.IsStarted)
                {
                    device.Stop();
                    Console.WriteLine("Stopped.");

                }
                if (device.IsPowered)
                {
                    device.PowerOff();
                    Console.WriteLine("Powered OFF");
                }
                if (device.IsOpened)
                {
                    device.Close();
                    Console.WriteLine("Closed");
                }
            }
        }

        /// <summary>
        /// The worker's state is shared with Main: Main sets testMode and stop, and the worker
        /// reads both and may also set stop itself.
        /// </summary>
        class ThreadSupport
        {
            /// <summary>
            /// Volatile, so a stop set by either thread is seen by the other's loop check.
            /// </summary>
            public volatile bool stop = false;
            /// <summary>
            /// This is written by Main after each command and compared by Run against its local
            /// copy to print a TestMode line when the value changes.
            /// </summary>
            public int testMode = 0;
            DeviceInput device;

            public ThreadSupport(DeviceInput device)
            {
                this.device = device;
            }

            public void Stop()
            {
                stop = true;
            }

            /// <summary>
            /// Each pass scans the device, reports power level and HAL errors, and then grabs data.
            /// When ticks arrive it prints counts, plus per-tick samples in Demand mode.
            /// </summary>
            public void Run()
            {
                int testMode = -1;
                while (!stop)
                {
                    if (device.Scan())
                    {
                        // The three power checks are separate ifs on the same value, so at most
                        // one message prints per scan, each describing a different level.
                        if (device.ActiveDeviceDescription.Resource.PowerMode == PowerSupplyMode.Critical)
                        {
                            Console.WriteLine("Power level critical. Input should be stopped");
                        }
                        if (device.ActiveDeviceDescription.Resource.PowerMode == PowerSupplyMode.Low)
                        {
                            Console.WriteLine("Power level low.");
                        }
                        if (device.ActiveDeviceDescription.Resource.PowerMode == PowerSupplyMode.Battery)
                        {
                            Console.WriteLine("Power level begins to lower.");
                        }
                        
                        // A HAL error after a scan ends the worker and sets stop, which Main's
                        // loop sees at its next input line.
                        if (device.HALError.Code != HALErrorCode.OK)
                        {
                            Console.WriteLine("<FAIL> " + "Critical error, while inputing data " + device.HALError.Code.ToString() + " Core error: " + device.HALError.CoreCode.ToString());
                            Stop();
                            return;
                        }


                        Resource_MultiChannel resource = device.ActiveDeviceDescription.Resource as Resource_MultiChannel;
                        if (device.Grab())
                        {
                            // Counts are printed only when at least one tick arrived, which also
                            // prevents empty batches in Demand output.
                            if (resource.DataBuffer.TicksReceived > 0)
                            {
                                if (testMode != this.testMode)
                                {
                                    Console.WriteLine("TestMode " + this.testMode.ToString());
                                    testMode = this.testMode;
                                }
                                Console.WriteLine("DataTicksReady " + resource.DataBuffer.TicksReady);
                                Int64 ticks = resource.DataBuffer.TicksReceived;
                                Console.WriteLine("DataTicksReceived " + resource.DataBuffer.TicksReceived);
                                int NC = resource.InputHardwareChannelCountExternal;
                                try
                                {
                                    if (GlobalInputMode == InputMode.Demand)
                                    {
                                        // The Index and UID header lines list the emitters in
                                        // EmitterList order, which is the order of fields on every
                                        // DATA line below.
                                        string s = "Index";
                                        string S = "UID";
                                        foreach (EmitterDescription e in resource.EmitterList)
                                        {
                                            s += " " + e.HardwareIndex.ToString();
                                            S += " " + e.UID.ToString();
                                        }
                                        Console.WriteLine(s);
                                        Console.WriteLine(S);
                                        for (Int64 i = 0; i < ticks; i++)
                                        {
                                            string ss = "DATA";
                                            foreach (EmitterDescription e in resource.EmitterList)
                                            {
                                                ss += " ";
                                                int idx = e.HardwareIndex;
                                                // An emitter with a negative hardware index keeps
                                                // its field position on the DATA line as an empty
                                                // field (the space was added above).
                                                if (idx >= 0)
                                                {
                                                    // Samples are interleaved by tick with NC external
                                                    // channels per tick; for example, with NC 8, tick 2
                                                    // and index 3, the sample is at 2*8+3 = 19.
                                                    int value = resource.DataBuffer.DataOut[i * NC + idx];
                                                    //this needed for VERSION == 1 && BytesPerTick == 2
                                                    if (resource.DataBuffer.BytesPerTick == 2)
                                                    {
                                                        Int16 v = 0;
                                                        // With 2 bytes per tick, the value is clamped to the
                                                        // 16-bit range; for example, 40000 becomes 32767 and
                                                        // -40000 becomes -32768.
                                                        if (value >= Int16.MaxValue)
                                                        {
                                                            v = Int16.MaxValue;
                                                        }
                                                        else if (value <= Int16.MinValue)
                                                        {
                                                            v = Int16.MinValue;
                                                        }
                                                        else
                                                        {
                                                            v = (Int16)value;
                                                        }
                                                        value = v;
                                                    }

                                                    if (e.CalEntryLink != null)
                                                    {
                                                        // Calibrated output adds the offset before applying
                                                        // the gain; for example, value 100, offset -20 and
                                                        // gain 0.5 give (100-20)*0.5 = 40.
                                                        float F = (float)(value + e.CalEntryLink.Offset) * e.CalEntryLink.Gain;
                                                        ss += F.ToString();
                                                    }
                                                    else
                                                    {
                                                        ss += value.ToString();
                                                    }
                                                }
                                            }
                                            Console.WriteLine(ss);
                                        }
                                        Console.WriteLine();
                                    }
                                }
                                catch (System.IO.IOException)
                                {
                                    // A console write failure stops the worker and closes
                                    // Console.In, then leaves the loop at once.
                                    stop = true;
                                    Console.In.Close();
                                    break;
                                }
                            }
                        }
                        // This 10 ms pause lies inside the successful-scan branch, so it follows
                        // only scans that returned true.
                        Thread.Sleep(10);
                    }
                }
            }
        }

        /// <summary>
        /// The mode is read both by Main during configuration and by the worker when it decides
        /// whether to print samples.
        /// </summary>
        static InputMode GlobalInputMode;
    }
}
