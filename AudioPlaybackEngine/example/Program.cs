using System;
using System.IO;
using AudioPlaybackEngine;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace Example
{
    /// <summary>
    /// Plays a wav through an AudioFX and a mixer, as the program does, into another wav:
    /// Example.exe input.wav reps output.wav (reps -1 loops, cut at ten seconds).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("usage: Example.exe input.wav reps output.wav (reps -1 loops, cut at ten seconds)");
                return 2;
            }
            TransferString log = (str, forced, colorCode) => Console.WriteLine(str);
            AudioFX.AddToLog_AFX += log;
            CachedSoundLoopSampleProvider.AddToLog_CSL += log;

            var fx = new AudioFX { Id = Path.GetFileNameWithoutExtension(args[0]), FilePath = args[0] };
            fx.Load();
            if (fx.MixerInput == null)
                return 1;
            fx.SetReps(int.Parse(args[1]));

            var mixer = new MixingSampleProvider(fx.MixerInput.WaveFormat);
            mixer.AddMixerInput(fx.MixerInput);
            WaveFileWriter.CreateWaveFile(args[2], mixer.Take(TimeSpan.FromSeconds(10)).ToWaveProvider());
            Console.WriteLine("Wrote " + args[2]);
            return 0;
        }
    }
}
