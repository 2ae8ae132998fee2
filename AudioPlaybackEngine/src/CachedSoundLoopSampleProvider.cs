/*
 * Plays a CachedSound from memory a set number of times, or without end when Looped, by copying
 * from its array at Position. Setting RepsToPlay zeroes RepsPlayed. Each Read that reaches the end
 * of the data counts one rep and, if reps remain, wraps to the start within the same buffer. After
 * the last rep, Read returns fewer samples than asked for, or 0 when the end fell exactly on the
 * buffer edge.
 */
using System;
using System.Linq;
using NAudio.Utils;
using NAudio.Wave;

namespace AudioPlaybackEngine
{
    public class CachedSoundLoopSampleProvider : ISampleProvider
    {
        private readonly CachedSound cachedSound;
        private int repsToPlay;
        public String Name { get; }
        public static event TransferString AddToLog_CSL;

        public long Position { get; set; }

        public int RepsToPlay 
        { 
            get { return repsToPlay; }
            set
            {
                repsToPlay = value;
                RepsPlayed = 0;
            }
        }

        public bool Looped { get; set; }
        public int RepsPlayed { get; private set; }

        public CachedSoundLoopSampleProvider(CachedSound _cachedSound)
        {
            cachedSound = _cachedSound;
            RepsToPlay = 1;
            Name = cachedSound.Name;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            try
            {
                var availableSamples = cachedSound.AudioData.Length - Position;
                var samplesToCopy = Math.Min(availableSamples, count);
                // This is where the request reaches the end of the data: with 1000 samples,
                // Position 900 and count 300, 100 are available.
                if (availableSamples <= count)
                {
                    if (RepsPlayed < repsToPlay || Looped)
                    {
                        //still complete reps required, so read as much as we currently can:
                        Array.Copy(cachedSound.AudioData, Position, buffer, offset, (int)availableSamples);
                        RepsPlayed++;

                        // When the last rep is done and the buffer was filled exactly, Position
                        // stays at the end so the next Read copies nothing. Otherwise Position
                        // rewinds to 0 and the short count is returned.
                        if (RepsPlayed >= repsToPlay && !Looped)
                        {
                            if (availableSamples == count)
                                Position += samplesToCopy;
                            else
                                Position = 0;
                            return (int)availableSamples;
                        }

                        Position = 0;
                        // Wraps to the start and fills the rest of the buffer: in the example, 200
                        // samples come from the start, Position becomes 200, and Read returns 300.
                        if (count - availableSamples < cachedSound.AudioData.Length)
                        {
                            Array.Copy(cachedSound.AudioData, Position, buffer, offset + availableSamples, (int)(count - availableSamples));
                            Position += count - availableSamples;
                            return count;
                        }
                        else
                        {
                            // The rest is at least one whole sound, so the rest of the request is
                            // read again from the start, counting each rep it completes.
                            return (int)availableSamples + Read(buffer, offset + (int)availableSamples, count - (int)availableSamples);
                        }
                    }
                }
                // Also reached when no reps remain, copying whatever is left, possibly nothing.
                Array.Copy(cachedSound.AudioData, Position, buffer, offset, (int)samplesToCopy);
                Position += samplesToCopy;

                return (int)samplesToCopy;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as 0 samples read.
                AddToLog_CSL.Invoke("CSL exception: " + ex.Message, true, 1);
                return 0;
            }
        }
        public WaveFormat WaveFormat { get { return cachedSound.WaveFormat; } }
    }

}
