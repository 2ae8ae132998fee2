/*
 * Converts one two-channel WAV file into a six-channel copy. The whole conversion runs in the
 * constructor: it reads the named file from a fixed input folder, routes its channels through a
 * NAudio multiplexer, and writes a file with the same name to a fixed output folder.
 */
using System.Collections.Generic;
using System.Linq;
using NAudio.Wave;

namespace WelnoDor
{
    /// <summary>
    /// function to convert one wav file from 2 channels to 6 channels for development purpose
    /// </summary>
    public class Converter2to6
    {
        private string input;
        private string output;

        private List<IWaveProvider> source;
        private MultiplexingWaveProvider converter;

        public Converter2to6(string fileName)
        {
            input =  @"Y:\YandexDisk\VS 2015\SyvaNor Sound Module\SyvaNor Sound Module\wav_files\2\" + fileName ;
            output = @"Y:\YandexDisk\VS 2015\SyvaNor Sound Module\SyvaNor Sound Module\wav_files\c\" + fileName ;

            var reader = new WaveFileReader(input);
            source = new List<IWaveProvider>() { reader };
            converter = new MultiplexingWaveProvider(source, 6);
            // Left input channel 0 feeds outputs 0, 2 and 4, and right channel 1 feeds outputs 1,
            // 3 and 5, so the stereo pair is repeated three times.
            converter.ConnectInputToOutput(0, 0);
            converter.ConnectInputToOutput(1, 1);
            converter.ConnectInputToOutput(0, 2);
            converter.ConnectInputToOutput(1, 3);
            converter.ConnectInputToOutput(0, 4);
            converter.ConnectInputToOutput(1, 5);
            WaveFileWriter.CreateWaveFile(output, converter);
            reader.Dispose();
        }
    }
}
