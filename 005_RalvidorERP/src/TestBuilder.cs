/*
 * Builds textures and playable sounds from files, embedded resources and rendered text, and
 * assembles a test's whole audio track. Images are decoded by XNA or by GDI+, and every bitmap
 * goes through Convert, which reorders the pixel bytes into a texture. The sound builders bring a
 * WAV to 44100 Hz 16-bit stereo. They then place a generated two-channel signal beside it as
 * channels 2 and 3 of a four-channel file, and wrap the result for SlimDX XAudio2 or for the
 * NAudio sample chain. BuildCommonFile walks a test's commands and writes silences and sounds in
 * order into one four-channel file through WriteSound and WriteEmpty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Ralvidor.ERP.Data;
using Ralvidor.ERP.Data.Commands;
using Ralvidor.ERP.Sound;
using NAudio.Dsp;
using NAudio.SoundFont;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using SlimDX.Multimedia;
using SlimDX.XAudio2;
using Encoding = System.Text.Encoding;
using IOFile = System.IO.File;
using Path = System.IO.Path;
using WaveFormat = NAudio.Wave.WaveFormat;


namespace Ralvidor.ERP
{
    class TestBuilder
    {

        /// <summary>
        /// Decodes with Texture2D.FromStream first; if that throws for any reason, the file is
        /// opened again through GDI+ and its pixels are copied by Convert. The file is opened
        /// read-only with shared read, so other readers of the same file are not blocked.
        /// </summary>
        public static Texture2D BuildImage(GraphicsDevice device, string path)
        {
            Texture2D texture;
            try
            {
                using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    texture = Texture2D.FromStream(device, stream);
                }
            }
            catch
            {
                using (var img = System.Drawing.Image.FromFile(path))
                {
                    using (var bitmap = new Bitmap(img))
                    {
                        texture = Convert(device, bitmap);
                    }
                }
            }
            return texture;
        }

        public static Texture2D BuildInnerImage(GraphicsDevice device, string name)
        {
            // The named resource is cast to Bitmap, so it must be stored as an image resource.
            return Convert(device, (Bitmap)Resource.ResourceManager.GetObject(name));
        }

        public static SoundEffect BuildSoundEffect(string path)
        {
            SoundEffect textur;
            // FromStream reads the sound before the using block closes the file.
            using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                textur = SoundEffect.FromStream(stream);
            }
            return textur;
        }

        /// <summary>
        /// The caller keeps ownership of the stream; it is not disposed here.
        /// </summary>
        public static SoundEffect BuildSoundEffect(System.IO.Stream stream)
        {
            SoundEffect textur = SoundEffect.FromStream(stream);
            return textur;
        }

        public static SoundEffect BuildInnerSoundEffect(string name)
        {
            return SoundEffect.FromStream(Resource.ResourceManager.GetStream(name));
        }

        /// <summary>
        /// Produces a four-channel XAudio2 sound: channels 0 and 1 carry the file's audio and
        /// channels 2 and 3 carry a generated signal. Any input in another format is first
        /// converted to 44100 Hz 16-bit stereo in a temp file. As a result, the audio always fills
        /// exactly two channels and the signal lands on the other two.
        /// </summary>
        public static SoundDescription BuildSoundEffect_new(string path)
        {
            var wavFileReader = new NAudio.Wave.WaveFileReader(path);
            string str_convert = null;
            WaveFormat wf = new WaveFormat(44100, 16, 2);
            // WaveFormat.Equals compares encoding, sample rate, channels and bit depth, so a 48000
            // Hz file or a mono file both take the conversion path.
            if (!wavFileReader.WaveFormat.Equals(wf))
            {
                //пока конвертим в 16-битный 44100 
                str_convert = Path.GetTempFileName();
                using (WaveFormatConversionStream wfStream = new WaveFormatConversionStream(wf, wavFileReader))
                {
                    WaveFileWriter.CreateWaveFile(str_convert, wfStream);
                }
                wavFileReader.Close();
                wavFileReader = new WaveFileReader(str_convert);
            }


            string app_data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            // These fixed names in the local application data folder are shared with BuildWasap,
            // BuildTestSound and BuildTestSoundWasap. Two of these calls running at the same time
            // would write the same files.
            string signalsound = app_data + "\\2Ch_Temp_Service_Signal.wav";
            // The signal is generated at the reader's own rate and bit depth, which after the
            // conversion above are 44100 and 16. MultiplexingWaveProvider needs all of its inputs
            // to agree on these.
            AggregateSoundEx.Generate_2Ch_Rect_Service_Signal(wavFileReader.WaveFormat.SampleRate, wavFileReader.WaveFormat.BitsPerSample, signalsound, 100);
            var signal = new WaveFileReader(signalsound);

            // With two stereo inputs and four outputs, the default mapping sends input channels 0
            // to 3 straight to output channels 0 to 3: the audio's left and right, then the
            // signal's two channels.
            var multiplex = new MultiplexingWaveProvider(new[] {wavFileReader, signal}, 4);
            string str   = app_data + "\\4Merge_test.wav";

            WaveFileWriter.CreateWaveFile(str, multiplex);
            wavFileReader.Close();
            signal.Close();

            // The merged file is read back into a SlimDX WaveStream, whose Length in bytes becomes
            // the buffer size. The EndOfStream flag marks this buffer as the last one XAudio2 gets
            // for the sound.
            var sound = System.IO.File.OpenRead(str);
            SlimDX.Multimedia.WaveStream waveStream = new SlimDX.Multimedia.WaveStream(sound);
            sound.Close();

            AudioBuffer audioBuffer = new AudioBuffer{ AudioData = waveStream, AudioBytes = (int)waveStream.Length, Flags = BufferFlags.EndOfStream };
            var res = new SoundDescription(audioBuffer, waveStream.Format, str, null);

            // str_convert is set only when a conversion happened, so only then is there a
            // converted file to delete.
            if (!String.IsNullOrEmpty(str_convert))
            {
                System.IO.File.Delete(str_convert);
            }
            System.IO.File.Delete(signalsound);
            System.IO.File.Delete(str);

            return res;
        }



        /// <summary>
        /// Runs the same conversion and multiplexing as BuildSoundEffect_new, but hands the merged
        /// file to SampleProviderCreator.CreateInputStream for NAudio playback. Paths here are
        /// built with Path.Combine.
        /// </summary>
        public static ChannelVolumeSampleProvider BuildWasap(string path)
        {
            var wavFileReader = new NAudio.Wave.WaveFileReader(path);
            string str_convert = null;
            WaveFormat wf = new WaveFormat(44100, 16, 2);
            if (!wavFileReader.WaveFormat.Equals(wf))
            {
                //пока конвертим в 16-битный 44100 
                str_convert = Path.GetTempFileName();
                using (WaveFormatConversionStream wfStream = new WaveFormatConversionStream(wf, wavFileReader))
                {
                    WaveFileWriter.CreateWaveFile(str_convert, wfStream);
                }
                wavFileReader.Close();
                wavFileReader = new WaveFileReader(str_convert);
            }


            string app_data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

            string signalsound = Path.Combine(app_data, "2Ch_Temp_Service_Signal.wav");
            AggregateSoundEx.Generate_2Ch_Rect_Service_Signal(wavFileReader.WaveFormat.SampleRate, wavFileReader.WaveFormat.BitsPerSample, signalsound, 100);
            var signal = new WaveFileReader(signalsound);

            var multiplex = new MultiplexingWaveProvider(new[] { wavFileReader, signal }, 4);
            string str = Path.Combine(app_data, "4Merge_test.wav");

            WaveFileWriter.CreateWaveFile(str, multiplex);
            wavFileReader.Close();
            signal.Close();

            var res = SampleProviderCreator.CreateInputStream(str);

            // The temp files are deleted only after CreateInputStream has been given the merged
            // file.
            if (!String.IsNullOrEmpty(str_convert))
            {
                System.IO.File.Delete(str_convert);
            }
            System.IO.File.Delete(signalsound);
            System.IO.File.Delete(str);
          
            return res;
        }
        /// <summary>
        /// NAudio computes TotalTime from the data length and AverageBytesPerSecond. For example,
        /// 352800 bytes of 44100 Hz 16-bit stereo (176400 bytes per second) gives 2 seconds.
        /// </summary>
        public static TimeSpan GetWavFileDuration(string fileName)
        {
            using (var reader = new WaveFileReader(fileName))
            {
                return reader.TotalTime;
            }
        }
        /// <summary>
        /// Builds a four-channel test sound with no file audio. Both halves are the same generated
        /// signal at 44100 Hz 16-bit: signal2 goes on channels 0 and 1 and signal on 2 and 3. The
        /// matrix is passed to SoundDescription unchanged.
        /// </summary>
        public static SoundDescription BuildTestSound(float[] matrix)
        {
            string app_data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string signalsound = app_data + "\\2Ch_Temp_Service_Signal.wav";
            string signalsound2 = app_data + "\\2Ch_Temp_Service_Signal2.wav";

            AggregateSoundEx.Generate_2Ch_Rect_Service_Signal(44100, 16, signalsound2, 100);
            AggregateSoundEx.Generate_2Ch_Rect_Service_Signal(44100, 16, signalsound, 100);
            var signal = new WaveFileReader(signalsound);
            var signal2 = new WaveFileReader(signalsound2);

            var multiplex = new MultiplexingWaveProvider(new[] { signal2, signal }, 4);
            string str = app_data + "\\4Merge_test.wav";

            WaveFileWriter.CreateWaveFile(str, multiplex);
            signal.Close();
            signal2.Close();

            var sound = System.IO.File.OpenRead(str);
            SlimDX.Multimedia.WaveStream waveStream = new SlimDX.Multimedia.WaveStream(sound);
            sound.Close();

            AudioBuffer audioBuffer = new AudioBuffer
            {
                AudioData = waveStream,
                AudioBytes = (int)waveStream.Length,
                Flags = BufferFlags.EndOfStream
            };
            var res = new SoundDescription(audioBuffer, waveStream.Format,str,matrix);
            System.IO.File.Delete(signalsound);
            System.IO.File.Delete(signalsound2);
            System.IO.File.Delete(str);

            return res;
        }
        /// <summary>
        /// Counterpart of BuildTestSound for the NAudio path. Here signal2, on channels 0 and 1, is
        /// generated with 0 as its last argument instead of 100, so the two halves are built
        /// differently.
        /// </summary>
        public static ChannelVolumeSampleProvider BuildTestSoundWasap(float[] matrix)
        {
            string app_data = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            string signalsound = Path.Combine(app_data, "2Ch_Temp_Service_Signal.wav");
            string signalsound2 = Path.Combine(app_data, "2Ch_Temp_Service_Signal2.wav");

            AggregateSoundEx.Generate_2Ch_Rect_Service_Signal(44100, 16, signalsound2, 0);
            AggregateSoundEx.Generate_2Ch_Rect_Service_Signal(44100, 16, signalsound, 100);
            var signal = new WaveFileReader(signalsound);
            var signal2 = new WaveFileReader(signalsound2);

            var multiplex = new MultiplexingWaveProvider(new[] { signal2, signal }, 4);
            string str = Path.Combine(app_data, "4Merge_test.wav");

            WaveFileWriter.CreateWaveFile(str, multiplex);
            signal.Close();
            signal2.Close();

            var res = SampleProviderCreator.CreateInputStream(str);
            System.IO.File.Delete(signalsound);
            System.IO.File.Delete(signalsound2);
            System.IO.File.Delete(str);

            return res;
        }

        /// <summary>
        /// Renders text into a texture sized to the measured string. A throwaway 1x1 bitmap
        /// supplies the Graphics that MeasureString needs, and the measured width and height are
        /// truncated to whole pixels.
        /// </summary>
        public static Texture2D BuildText(GraphicsDevice device, string text, Font font, Color color)
        {
            var bitmap = new Bitmap(1, 1);

            Graphics flagGraphics = Graphics.FromImage(bitmap);
            SizeF textSize = flagGraphics.MeasureString(text, font);
            flagGraphics.Dispose();
            bitmap.Dispose();

            bitmap = new Bitmap((int)textSize.Width, (int)textSize.Height, PixelFormat.Format32bppArgb);
            // The background stays transparent, so only the drawn glyphs cover what lies under the
            // texture.
            bitmap.MakeTransparent();

            Graphics g = Graphics.FromImage(bitmap);

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            g.DrawString(text, font, new SolidBrush(color), 0, 0);

            // Convert locks the bitmap's bits, so it must run before the Graphics and the bitmap
            // are disposed.
            var returnBitmap = Convert(device, bitmap);

            g.Dispose();
            bitmap.Dispose();
            return returnBitmap;
        }

        /// <summary>
        /// Copies a bitmap's pixels into a new Color texture. GDI+ stores Format32bppArgb pixels in
        /// memory as B, G, R, A bytes, while SurfaceFormat.Color expects R, G, B, A. The loop
        /// therefore swaps bytes 0 and 2 of every pixel.
        /// </summary>
        public static Texture2D Convert(GraphicsDevice device, Bitmap bitmap)
        {
            BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
                                                    PixelFormat.Format32bppArgb);
            // With 32-bit pixels the stride of a row is width*4, so size equals width*height*4,
            // the byte count SetData needs for the whole texture. For example, a 10x3 bitmap gives
            // 120 bytes.
            int size = bitmapData.Height * bitmapData.Stride;

            var data = new byte[size];
            Marshal.Copy(bitmapData.Scan0, data, 0, data.Length);

            var texture = new Texture2D(device, bitmap.Width, bitmap.Height, false, SurfaceFormat.Color);

            for (int i = 0; i < data.Length; i += 4)
            {
                byte temp = data[i];
                data[i] = data[i + 2];
                data[i + 2] = temp;
            }

            texture.SetData(data);
            bitmap.UnlockBits(bitmapData);

            return texture;
        }
       
        /// <summary>
        /// Appends the audio data of several WAV streams into one file, in the order given. The
        /// first stream fixes the output format, and any later stream in another format stops the
        /// copy with InvalidOperationException. If sourceFiles is empty, no writer is created and
        /// no file is written.
        /// </summary>
        public static void Concatenate(string outputFile, IEnumerable<System.IO.Stream> sourceFiles)
        {
            byte[] buffer = new byte[1024];
            WaveFileWriter waveFileWriter = null;

            try
            {
                foreach (System.IO.Stream sourceFile in sourceFiles)
                {
                    using (WaveFileReader reader = new WaveFileReader(sourceFile))
                    {
                        if (waveFileWriter == null)
                        {
                            // first time in create new Writer
                            waveFileWriter = new WaveFileWriter(outputFile, reader.WaveFormat);
                        }
                        else
                        {
                            if (!reader.WaveFormat.Equals(waveFileWriter.WaveFormat))
                            {
                                throw new InvalidOperationException("Can't concatenate WAV Files that don't share the same format");
                            }
                        }
                        int read;
                        while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            waveFileWriter.Write(buffer, 0, read);
                        }
                    }
                }
            }
            finally
            {
                // Disposing the writer writes the final header sizes. Because this runs even when
                // a format mismatch throws, the output is a readable WAV of the streams copied so
                // far.
                if (waveFileWriter != null)
                {
                    waveFileWriter.Dispose();
                }
            }
        }

        /// <summary>
        /// Renders a whole test as one 44100 Hz 16-bit four-channel track by walking test.Commands
        /// in order. A StartTrialCommand lays out its trial's sounds on a timeline, a WaitCommand
        /// adds silence, and other commands add nothing. Every sound ID in a trial must be a key of
        /// sounds, or the lookup throws KeyNotFoundException. Those sounds' bytes must already be
        /// in this format, because WriteSound copies them raw.
        /// </summary>
        internal static SoundDescription BuildCommonFile(Test test, Dictionary<string, SoundDescription> sounds)
        {
            var outFile = new List<System.IO.Stream>();
            string tmp = Path.GetTempFileName();
            WaveFormat waveFormat = new WaveFormat(44100, 16, 4);
            var writer = new WaveFileWriter(tmp, waveFormat);
            foreach (var command in test.Commands)
            {
                if (command is StartTrialCommand)
                {
                    var stc = command as StartTrialCommand;
                    // A command whose ID matches no trial writes nothing and adds no time to the
                    // track.
                    var trial = test.Trials.FirstOrDefault(x => (x.ID == stc.ID));
                    if (trial != null)
                    {
                        // pos is the trial-relative time in milliseconds where the written audio
                        // ends. Example: a 1500 ms trial has sounds at 200 ms lasting 500 and at
                        // 1000 ms lasting 300. This writes 200 silence, 500 sound, 300 silence,
                        // 300 sound, then 200 silence. A sound starting before pos gets no gap.
                        double pos = 0;
                        foreach (var sound in trial.Sounds)
                        {
                            WriteEmpty(writer, sound.StartTimeInMilliseconds - pos, waveFormat);
                            WriteSound(writer, sound.ExpositionInMilliseconds, sounds[sound.ID]);
                            pos = sound.StartTimeInMilliseconds + sound.ExpositionInMilliseconds;
                        }
                        WriteEmpty(writer, trial.ExpositionInMilliseconds - pos, waveFormat);
                    }
                }
                else if (command is WaitCommand)
                {
                    var wc = command as WaitCommand;

                    WriteEmpty(writer, wc.ExpositionInMilliseconds, waveFormat);
                }
            }
            // Closing the writer fills in the header sizes so the file can be read back as a valid
            // WAV.
            writer.Close();
         
            {
                var waveStreamfs = System.IO.File.OpenRead(tmp);
                SlimDX.Multimedia.WaveStream waveStream = new SlimDX.Multimedia.WaveStream(waveStreamfs);
                
                waveStreamfs.Close();
                System.IO.File.Delete(tmp);
                
                AudioBuffer audioBuffer = new AudioBuffer { AudioData = waveStream, AudioBytes = (int)waveStream.Length, Flags = BufferFlags.EndOfStream };

                return new SoundDescription(audioBuffer, waveStream.Format, tmp, null);
            }
        }

        /// <summary>
        /// Writes one sound so it takes up exactly exposition milliseconds of the track. Longer
        /// sounds are trimmed through a temp file; shorter ones are copied whole and followed by
        /// silence. Example: an 800 ms sound with 500 ms exposition is cut to 500 and gets no
        /// padding, while a 300 ms sound gets 200 ms of silence after it.
        /// </summary>
        private static void WriteSound(WaveFileWriter writer, double exposition, SoundDescription soundDescription)
        {
            byte[] buffer = new byte[1024];
            WaveFileWriter waveFileWriter = null;
            string tmpPath = Path.GetTempFileName();
            // Rewinding lets the WAV reader start at the header even when the same sound was
            // already written earlier in the test.
            soundDescription.ResultWavStream.Seek(0, System.IO.SeekOrigin.Begin);
         
            try
            {
                // A sound longer than the exposition is cut to the exposition length. A shorter or
                // equal one copies the whole stream.
                if (soundDescription.Length.TotalMilliseconds - exposition>0)
                    WavFileUtils.TrimWavFile(soundDescription.ResultWavStream, tmpPath, TimeSpan.Zero, TimeSpan.FromMilliseconds(exposition));
                else
                    IOFile.WriteAllBytes(tmpPath, soundDescription.ResultWavStream.ToArray());
                using (WaveFileReader reader = new WaveFileReader(tmpPath))
                {
                    // The exposition is reduced by the written length rounded to whole
                    // milliseconds, and whatever is left becomes trailing silence.
                    exposition -= (int)Math.Round(reader.TotalTime.TotalMilliseconds);
                    int read;
                    while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, read);
                    }
                }
                WriteEmpty(writer, exposition, writer.WaveFormat);
                writer.Flush();
            }
            catch (Exception ex)
            {
                if (waveFileWriter != null)
                    waveFileWriter.Dispose();
                throw;
            }
            finally
            {
                // The temp copy is deleted whether the write succeeded or threw.
                IOFile.Delete(tmpPath);
            }
        }

        /// <summary>
        /// Appends silence as zero bytes, which for 16-bit PCM is the zero sample level.
        /// </summary>
        private static void WriteEmpty(WaveFileWriter writer, double silenceTime, WaveFormat waveFormat)
        {
            // Zero or negative times write nothing. These come from overlapping sounds or from a
            // trial shorter than its sounds.
            if (silenceTime <= 0)
                return;
            double averageBytesPerMS = waveFormat.AverageBytesPerSecond / 1000.0;
            // Rounding up means a gap always gets at least the requested time. At 352800 B/s, 1 ms
            // gives 352.8, rounded up to 353 bytes and then to 360, a whole number of frames.
            int byteLen = (int)Math.Ceiling(averageBytesPerMS * silenceTime);
            // A partial frame would shift every later sample into the wrong channel, so the length
            // is padded to a whole BlockAlign.
            byteLen = ((byteLen + waveFormat.BlockAlign - 1) / waveFormat.BlockAlign) * waveFormat.BlockAlign;

            byte[] buffer = new byte[byteLen];
            writer.Write(buffer, 0, buffer.Length);
            writer.Flush();
        }
    }
}
