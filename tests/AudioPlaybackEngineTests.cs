using System.Collections.Generic;
using System.IO;
using System.Linq;
using AudioPlaybackEngine;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Xunit;

namespace Tests
{
    public class AudioPlaybackEngineTests
    {
        internal static string WriteWav(string name, float[] samples, int sampleRate = 8000)
        {
            string path = Path.Combine(Path.GetTempPath(), name + ".wav");
            using (var writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, 1)))
                writer.WriteSamples(samples, 0, samples.Length);
            return path;
        }

        // The sound 1..10, as the mixer input of a loaded AudioFX.
        private static AudioFX LoadedFx(string name)
        {
            var fx = new AudioFX { Id = name, FilePath = WriteWav(name, Enumerable.Range(1, 10).Select(i => (float)i).ToArray()) };
            fx.Load();
            return fx;
        }

        // Reads a mixer set up as PlaybackEngine sets it up, in requests of chunk samples.
        private static List<float> Mix(MixingSampleProvider mixer, int chunk, int reads)
        {
            var output = new List<float>();
            var buffer = new float[chunk];
            for (int i = 0; i < reads; i++)
            {
                mixer.Read(buffer, 0, chunk);
                output.AddRange(buffer);
            }
            return output;
        }

        private static MixingSampleProvider Mixer(ISampleProvider input)
        {
            var mixer = new MixingSampleProvider(input.WaveFormat) { ReadFully = true };
            mixer.AddMixerInput(input);
            return mixer;
        }

        private static float[] Sound(int times, int silence)
        {
            return Enumerable.Repeat(Enumerable.Range(1, 10).Select(i => (float)i), times).SelectMany(s => s)
                .Concat(new float[silence]).ToArray();
        }

        [Fact]
        public void CachedSoundLoadsEverySampleAndTakesItsName()
        {
            var samples = Enumerable.Range(0, 8000 * 2 + 37).Select(i => (i % 200) / 200f).ToArray();
            var sound = new CachedSound(WriteWav("cached_sound", samples));

            Assert.Equal("cached_sound", sound.Name);
            Assert.Equal(samples, sound.AudioData);
        }

        [Theory]
        [InlineData(3, 2, 8)]   // the second end falls inside a request
        [InlineData(5, 2, 6)]   // the second end falls exactly on a request boundary
        [InlineData(25, 3, 2)]  // one request is longer than the rest of the sound plus one whole sound
        public void RepsToPlayPlaysTheSoundThatManyTimesThenTheInputEnds(int chunk, int reps, int reads)
        {
            var provider = new CachedSoundLoopSampleProvider(new CachedSound(WriteWav("reps", Sound(1, 0)))) { RepsToPlay = reps };
            var mixer = Mixer(provider);

            var output = Mix(mixer, chunk, reads);

            Assert.Equal(Sound(reps, chunk * reads - 10 * reps), output);
            Assert.Empty(mixer.MixerInputs);
        }

        [Fact]
        public void LoopedKeepsGoing()
        {
            var provider = new CachedSoundLoopSampleProvider(new CachedSound(WriteWav("looped", Sound(1, 0)))) { Looped = true };
            var mixer = Mixer(provider);

            Assert.Equal(Sound(7, 0), Mix(mixer, 7, 10));
            Assert.Single(mixer.MixerInputs);
        }

        [Fact]
        public void AudioFXLoopsAndResumesOnlyItsRemainingReps()
        {
            var fx = LoadedFx("fx");
            fx.SetReps(-1);
            var mixer = Mixer(fx.MixerInput);
            Assert.Equal(Sound(5, 0), Mix(mixer, 10, 5));
            Assert.Single(mixer.MixerInputs);

            // Three reps; one and a half are played, then the sound is resumed from the start.
            fx.SetReps(3);
            mixer.RemoveMixerInput(fx.MixerInput);
            fx.ResetPosition();
            mixer.AddMixerInput(fx.MixerInput);
            Mix(mixer, 15, 1);
            fx.ResetPosition();
            fx.AdjustRepsToPlay();
            mixer.RemoveMixerInput(fx.MixerInput);
            mixer.AddMixerInput(fx.MixerInput);

            Assert.Equal(Sound(2, 10), Mix(mixer, 6, 5));
            Assert.Empty(mixer.MixerInputs);
        }

        [Fact]
        public void LoadOfAMissingFileReportsItAndLeavesNoMixerInput()
        {
            var log = new List<string>();
            TransferString handler = (str, forced, colorCode) => log.Add(str + "|" + forced + "|" + colorCode);
            AudioFX.AddToLog_AFX += handler;
            try
            {
                var fx = new AudioFX { Id = "missing", FilePath = Path.Combine(Path.GetTempPath(), "no_such_sample.wav") };
                fx.Load();

                Assert.Null(fx.MixerInput);
                Assert.Equal(new[] { "audioFX Load: Could not find a file: " + fx.FilePath + "|True|1" }, log);
            }
            finally
            {
                AudioFX.AddToLog_AFX -= handler;
            }
        }
    }
}
