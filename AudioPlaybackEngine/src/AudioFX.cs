/*
 * Wraps one sound file as a volume-controlled mixer input and sets how often it repeats. Load must
 * run first: it builds the looping provider that the other methods use, and the
 * VolumeSampleProvider exposed as MixerInput; a missing file is logged and nothing is built.
 */
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace AudioPlaybackEngine
{
    public class AudioFX
    {
        private CachedSoundLoopSampleProvider sampleProvider;
        public static event TransferString AddToLog_AFX;

        public VolumeSampleProvider MixerInput { get; set; }

        public string CoupledSample { get; set; } = "";

        public string Id { get; set; }
        public string FilePath { get; set; }

        public void ResetPosition()
        {
            sampleProvider.Position = 0;
        }

        public void AdjustRepsToPlay()
        {
            // The RepsToPlay setter zeroes RepsPlayed, so this leaves only the reps still to play:
            // 3 to play with 1 played becomes 2 to play, 0 played.
            if (sampleProvider.Looped == false)
                sampleProvider.RepsToPlay -= sampleProvider.RepsPlayed;
        }

        public void SetReps(int reps)
        {
            sampleProvider.RepsToPlay = reps;
            if (reps == -1)
            {
                sampleProvider.Looped = true;
            }
            else
            {
                sampleProvider.Looped = false;
            }
        }

        public delegate void TransferInt(int remain);

        public void Load()
        {
            if (!File.Exists(FilePath))
            {
                AddToLog_AFX.Invoke("audioFX Load: Could not find a file: " + FilePath, true, 1);
                return;
            }
            sampleProvider = new CachedSoundLoopSampleProvider(new CachedSound(FilePath));
            MixerInput = new VolumeSampleProvider(sampleProvider);
        }
    }
}
