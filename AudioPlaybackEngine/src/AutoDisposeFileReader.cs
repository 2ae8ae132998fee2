/*
 * Forwards samples from an AudioFileReader and disposes it on the first read that returns nothing;
 * later reads return 0 without touching the disposed reader.
 */
using NAudio.Wave;

namespace AudioPlaybackEngine
{
    class AutoDisposeFileReader : ISampleProvider
    {
        private readonly AudioFileReader reader;
        private bool isDisposed;
        public AutoDisposeFileReader(AudioFileReader reader)
        {
            this.reader = reader;
            // The format is copied at construction, so it stays readable after the reader is
            // disposed.
            WaveFormat = reader.WaveFormat;
        }

        public int Read(float[] buffer, int offset, int count)
        {
            if (isDisposed)
                return 0;
            int read = reader.Read(buffer, offset, count);
            if (read == 0)
            {
                reader.Dispose();
                isDisposed = true;
            }
            return read;
        }

        public WaveFormat WaveFormat { get; set; }
    }
}
