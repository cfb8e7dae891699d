/*
 * Plays queued sounds at their scheduled times on one background worker. AddSounds appends
 * SoundTuple items under a lock on the queue and wakes the worker. StartAudioThread starts that
 * worker, which repeatedly takes the entry with the smallest PlayTime and opens a WASAPI output in
 * shared or exclusive mode according to the module parameters. It then waits until PlayTime, plays
 * for the given length and disposes the device. The worker records itself in ThreadList so
 * ThreadExist can block a second start, and it exits when Play is cleared or any exception is
 * thrown.
 */
using System;
using SlimDX.XAudio2;
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Ralvidor.ERP.Services;
using Ralvidor.ERP.Data;
using Ralvidor.ERP.ErrorHandling;
using System.Diagnostics;
using System.Threading;
using NAudio.CoreAudioApi;
using Ralvidor.Win32API;
using Ralvidor.ERP.Sound;
using WasapiOut = NAudio.Output.WasapiOut;

namespace Ralvidor.ERP
{
  
    class AudioEntity
    {
        private ChannelVolumeSampleProvider inputStream;
        public bool Play { get; set; }
        public bool ThreadExist { get { return ThreadList.Any(); } }

        /// <summary>
        /// resetEvent wakes an idle worker. Because it auto-resets, a Set made before the worker
        /// waits is kept, so a sound added just then is not missed. resetEventWait is signaled each
        /// time the worker finds the queue empty.
        /// </summary>
        private AutoResetEvent resetEvent = new AutoResetEvent(false);
        private AutoResetEvent resetEventWait = new AutoResetEvent(false);

        List<SoundTuple> sounds_to_Play_new = new List<SoundTuple>();
        List<Thread> ThreadList = new List<Thread>();
        public void StartAudioThread()
        {
            if (ThreadExist)
                return;
            Play = true;
            float vol = 1;
            ThreadPool.QueueUserWorkItem(x =>
            {
                ThreadList.Add(Thread.CurrentThread);
                // Time-critical priority and a 1 ms system timer resolution serve start-time
                // accuracy. timeEndPeriod in the finally block releases the resolution request on
                // every exit path.
                Win32.SetCurrentThreadPriority(Win32.ThreadPriority.TIME_CRITICAL);
                Win32.timeBeginPeriod(1);
                try
                {
                    SoundTuple currentSound = null;

                    // Play is checked only here, so clearing it takes effect after the current
                    // sound or wait. An idle worker blocked on resetEvent first needs a Set, and
                    // in this class only AddSounds gives one.
                    while (Play)
                    {
                        lock (sounds_to_Play_new)
                        if (sounds_to_Play_new.Any())
                        {
                            //get current sound to play froim queue
                            SoundTuple[] arr_rq_new = sounds_to_Play_new.OrderBy(s => s.PlayTime).ToArray();
                            currentSound = arr_rq_new.First();
                            sounds_to_Play_new.Remove(currentSound);
                        }
                        if (currentSound == null)
                        {
                            resetEventWait.Set();
                            resetEvent.WaitOne();
                            continue;
                        }
                        inputStream = currentSound.Stream;
                        inputStream.Rewind();
                        // A zero length marks a short stimulus: with 4 channels the first two are
                        // muted and the rest keep their volumes. It then plays for
                        // ErpConst.MinAudoStimulLength. Any other length sets every channel's
                        // volume to 1.
                        if (currentSound.SoundLengthInMilliseconds == 0)
                        {
                            if (inputStream.Channels == 4)
                            {
                                inputStream.ChannelsVolumes[0] = 0;
                                inputStream.ChannelsVolumes[1] = 0;
                            }
                        }
                        else for (int count = 0; count < inputStream.Channels; count++) inputStream.ChannelsVolumes[count] = vol;

                        AudioClientShareMode shareMode;

                        if (ErpModuleController.Instance.Params.AudioExclusiveModeEnabled)
                            shareMode = AudioClientShareMode.Exclusive;
                        else
                            shareMode = AudioClientShareMode.Shared;

                        WasapiOut waveOut = WasapCreator.CreateDevice(10, shareMode);

                        waveOut.Init(inputStream);

                        waveOut.Prepare();

                        // The device is created, initialized and prepared before this wait, so
                        // setup does not delay the start at PlayTime.
                        ErpService.WaitTime(currentSound.PlayTime, ErpModuleController.Instance.TimerAccuracyInfo);
                        ErpService.StartWait();
                        int duration = currentSound.SoundLengthInMilliseconds;
                        if (currentSound.SoundLengthInMilliseconds == 0)
                            duration = ErpConst.MinAudoStimulLength;
                        waveOut.Play(duration);

                        waveOut.Dispose();
                        currentSound = null;
                    }
                }
                catch (Exception ex)
                {
                    bool handled = false;
                    string str = ex.Message;
                    string hresult = "";
                    string start_error = "Exception from HRESULT: ";
                    // Known device failures are recognized from the message text. The ten
                    // characters after the prefix are the HRESULT, written as 0x plus eight hex
                    // digits; anything else goes to the unknown-error handler.
                    if (str.StartsWith(start_error))
                    {
                        int start_index = start_error.Length;
                        hresult = str.Substring(start_index, 10);
                        switch (hresult)
                        {
                            case "0x88890008":
                                ErpErrorManager.ProcessError(CommonData.ERP.ErpErrorCode.AudioDeviceUnAvailible);
                                handled = true;
                                break;
                            case "0x8889000E":
                                ErpErrorManager.ProcessError(CommonData.ERP.ErpErrorCode.AudioDeviceInvalidationFormat);
                                handled = true;
                                break;
                            default:
                                break;
                        }
                    }
                    if (!handled)
                        ErpErrorManager.ProcessUnknownError(new string[] { ex.Message, ex.StackTrace });
                }
                finally
                {
                    Win32.timeEndPeriod(1);
                    // Removing itself lets a later StartAudioThread call start a new worker.
                    ThreadList.Remove(Thread.CurrentThread);
                }
            });
        }

        internal void AddSounds(IEnumerable<SoundTuple> sounds)
        {
            lock (sounds_to_Play_new) sounds_to_Play_new.AddRange(sounds);
            resetEvent.Set();
        }

        private void SetAudioLength(AudioBuffer buffer, int samplesPerSecond, double lengthMs)
        {
            // PlayLength becomes samplesPerSecond * lengthMs / 1000 rounded up, capped at
            // AudioBytes. For example, 44100 and 10 ms give 441.
            int requiredLength = (int)Math.Ceiling(((double)samplesPerSecond) / 1000 * lengthMs);
            int actualLength = buffer.AudioBytes;
            if (requiredLength < buffer.AudioBytes)
            {
                buffer.PlayLength = requiredLength;
            }
            else
                buffer.PlayLength = actualLength;
        }
    }

    /// <summary>
    /// One scheduled sound. PlayTime orders the queue and is the target passed to
    /// ErpService.WaitTime, and a zero length selects the worker's short-stimulus handling.
    /// </summary>
    class SoundTuple
    {
        public SoundTuple(long playTime, int soundLengthInMilliseconds, ChannelVolumeSampleProvider stream)
        {
            this.PlayTime = playTime;
            this.SoundLengthInMilliseconds = soundLengthInMilliseconds;
            this.Stream = stream;
        }
        public long PlayTime { get; set; }
        public int SoundLengthInMilliseconds { get; set; }
        public ChannelVolumeSampleProvider Stream { get; set; }
    }
}
