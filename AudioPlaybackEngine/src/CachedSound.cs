/*
 * Decodes a whole audio file into one float array in memory, with its format and its file name
 * without extension, so it can be replayed without reading the file again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;

namespace AudioPlaybackEngine
{
    public class CachedSound
    {
        public float[] AudioData { get; set; }
        public WaveFormat WaveFormat { get; set; }

        public string Name { get; }

        public CachedSound(string audioFileName)
        {
            Name = Path.GetFileNameWithoutExtension(audioFileName);
            using (var audioFileReader = new AudioFileReader(audioFileName))
            {
                WaveFormat = audioFileReader.WaveFormat;
                // AudioFileReader's Length counts bytes of 4-byte float samples, so this sets the
                // capacity to the sample count.
                var wholeFile = new List<float>((int)(audioFileReader.Length / 4));
                // Holds one second per chunk: 44100 Hz stereo gives 88200 floats.
                var readBuffer = new float[audioFileReader.WaveFormat.SampleRate * audioFileReader.WaveFormat.Channels];
                int samplesRead;
                while ((samplesRead = audioFileReader.Read(readBuffer, 0, readBuffer.Length)) > 0)
                {
                    wholeFile.AddRange(readBuffer.Take(samplesRead));
                }
                AudioData = wholeFile.ToArray();
            }
        }
    }
}
