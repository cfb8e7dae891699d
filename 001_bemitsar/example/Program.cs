// Example: an outside caller of BERalvidor reads five blocks from the first EEG device (the HAL's
// simulated one when no amplifier is attached). Argument 1 reads impedances instead of samples.
using System;
using System.Threading;
using bemitsar;

class Program
{
    static int Main(string[] args)
    {
        var eeg = new BERalvidor();
        string error = eeg.open();
        if (error != null) { Console.WriteLine("open: " + error); return 1; }

        // separated ears, the device's nominal rate, mode 0 = samples or 1 = impedances, 50 Hz notch
        int mode = args.Length > 0 ? int.Parse(args[0]) : 0;
        error = eeg.start(BERalvidor.EARS_SEPARATED, 0, mode, 50);
        if (error != null) { Console.WriteLine("start: " + error); eeg.close(); return 1; }

        int channels = eeg.getChannelCount();
        Console.WriteLine(eeg.getDeviceName().Trim() + " #" + eeg.getSerialNumber() + ": " + channels
            + " channels at " + eeg.getSampleRate() + " Hz, " + eeg.getUnitsPerSample(0) + " uV per unit");
        Console.Write("channels:");
        for (int c = 0; c < channels; c++)
            Console.Write(" " + eeg.getChannelName(c));
        Console.WriteLine();

        for (int block = 0; block < 5; )
        {
            Thread.Sleep(100);
            int ticks = eeg.readAvailable();
            if (ticks == 0) continue;
            // tick t of channel c is at t * channels + c; impedances are in tenths of kOhm
            int[] data = eeg.getData();
            Console.Write("block " + block++ + ": " + ticks + " ticks, last tick of channels 0-7:");
            for (int c = 0; c < 8 && c < channels; c++)
                Console.Write(" " + data[(ticks - 1) * channels + c]);
            Console.WriteLine();
        }

        eeg.stop();
        eeg.close();
        return 0;
    }
}
