/*
 * Builds and runs one output chain on a WASAPI or ASIO device. Sources added through AddMixerInput
 * are mixed, metered, gain-reduced by a software compressor, boosted, metered again and played.
 * The pre-compression meter drives setLimiterVolume, which averages recent peaks per channel and
 * passes them through calcGain to set the limiter volume. The post meter feeds the main window's
 * level painters. The settings object is read live, so compressor on/off and factor changes apply
 * at the next notification.
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using NAudio.CoreAudioApi;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;

namespace WelnoDor
{
    /// <summary>
    /// class to enable voice playback w/chosen audio device
    /// customized functions:
    /// - separate channel volume control
    /// - ability to set input sample rate
    /// - filtering mixer inputs without chaining them
    /// - ability to control compressor
    /// - metering function based on output sample provider
    /// - access to pre/post compression 
    /// - move users to ASIO option in some cases based on reactions of Naudio library
    /// </summary>
	internal class PlaybackEngine : IDisposable
    {
        #region Events
        /// <summary>
        /// Invoked without a null check, including from constructor failure paths, so a handler has
        /// to be attached before an engine is built.
        /// </summary>
        public static event TransferString AddToLog_NaudioPBE;
        #endregion

        #region Properties
        private readonly IWavePlayer outputDevice;
        private WaveFormat ieeeFloatWaveFormat;
        private MixingSampleProvider mixer;
        private MeteringSampleProvider preMeter;
        private MeteringSampleProvider postMeter;
        private VolumeSampleProvider limiter;
        private VolumeSampleProvider booster;
        private AppSettings userConfig;

        private string notification = "";
        private float[] mixerOutLevels;
        /// <summary>
        /// setLimiterVolume indexes these queues by channel number, one queue of recent peak values
        /// per channel, up to six channels.
        /// </summary>
        private List<Queue<float>> buffer = new List<Queue<float>>() 
            {new Queue<float>(), new Queue<float>(), new Queue<float>(), new Queue<float>(), new Queue<float>(), new Queue<float>()};

        /// <summary>
        /// Largest averaged peak seen above the compressor threshold. It starts at 1.5, only grows,
        /// and each increase is logged.
        /// </summary>
        private float maxAverageSignal = 1.5f;
        /// <summary>
        /// Offset of the linear part of the compressor curve; with 1.4 the curve gives gain 1
        /// exactly at the threshold.
        /// </summary>
        float k = 1.4f;
        private int channelsToProcess;
        private float compressorThreshold;
        private float compressorFactor;
        private float curveApexX;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates PlaybackEngine with required args
        /// </summary>
        /// <param name="pbDevice"></param>
        /// <param name="sampleRate"></param>
        public PlaybackEngine(MMDevice pbDevice, int sampleRate, AppSettings common)
        {
            userConfig = common;
            channelsToProcess = common.SelectedMaxAudioChannels;

            try
            {
                // One or two channels use the stock WASAPI output, while three or more use
                // WasapiOutA, which is handed the configured channel mask. Both open the device in
                // shared mode, with event sync off and 20 ms latency.
                if (channelsToProcess < 3)
                   outputDevice = new WasapiOut(pbDevice, AudioClientShareMode.Shared, false, 20);
                else
                    outputDevice = new WasapiOutA(pbDevice, AudioClientShareMode.Shared, false, 20, userConfig.ChannelsMask);
                // The mixer works in 32-bit float at this rate and channel count, and every mixer
                // input has to match both.
                ieeeFloatWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channelsToProcess);
                makeSoundChain();
            }
            catch (Exception e)
            {
                AddToLog_NaudioPBE("NaudioPlaybackEngine: could not initialize playback device."+notification+e.Message, false);

                // Known device errors are recognised by their exact message text to choose a user
                // message; any other failure is only logged.
                if (e.Message == "Exception from HRESULT: 0x8889000E")
                {
                    MessageBox.Show("Mission Critical Error: NaudioPlaybackEngine: could not initialize playback device.Please check if exclusive control by applications is allowed at Windows Sound->Playback devices->Your Device->Propeties->Advanced tab.", "SyvaNor Sound Module");
                }
                else if (e.Message == "Exception from HRESULT: 0x8889000A")
                {
                    MessageBox.Show("Mission Critical Error: Another application keeps this sound card busy", "SyvaNor Sound Module");
                }
                else if (e.Message == "Exception from HRESULT: 0x88890004")
                {
                    MessageBox.Show("Could not find sound card by its stored ID", "SyvaNor Sound Module");
                }

                // Forgets the stored device selection before the exception is rethrown.
                userConfig.SelectedAudioDeviceId = "";
                // The device is released and the failure goes on to AudioHandler, which keeps no
                // half-built engine.
                outputDevice?.Dispose();
                throw;
            }            
        }
        //compatibility constructor for ASIO devices
        public PlaybackEngine(int sampleRate, AppSettings common)
        {
            userConfig = common;
            channelsToProcess = common.SelectedMaxAudioChannels;
            
            try
            {
                outputDevice = new AsioOut();
                ieeeFloatWaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, channelsToProcess);
                makeSoundChain();
            }
            catch (ArgumentException)
            { //will be provoked by NUGet ASIO only in case of driver missing
                // Unlike the WASAPI constructor, neither catch here rethrows, so construction
                // completes even when the chain was not built.
                AddToLog_NaudioPBE("NaudioPlaybackEngine: please check if required ASIO driver is presented" +notification, false);
                userConfig.SelectedAudioDeviceId = "";
            }
            catch (Exception e)
            {
                AddToLog_NaudioPBE("NaudioPlaybackEngine ASIO: could not initialize playback device." + notification + e.Message, false);
                if (e.Message == "Exception from HRESULT: 0x8889000E")
                {
                    AddToLog_NaudioPBE("NaudioPlaybackEngine ASIO: could not initialize playback device. Please check if exclusive control by applications is allowed at Windows Sound->Playback devices->Your Device->Propeties->Advanced tab." + notification, false);
                }
            }
        }
        #endregion

        private void makeSoundChain()
        {
            mixer = new MixingSampleProvider(ieeeFloatWaveFormat);
            // ReadFully makes the mixer return full buffers of silence when it has no inputs. This
            // keeps the device playing and the meters firing while sources come and go.
            mixer.ReadFully = true;

            preMeter = new MeteringSampleProvider(mixer);            
            // Notifications count frames, so SampleRate / 100 fires every 10 ms; at 48000 Hz that
            // is every 480 frames.
            preMeter.SamplesPerNotification = ieeeFloatWaveFormat.SampleRate / 100; //100,50,25,20,10
            preMeter.StreamVolume += PreMeter_StreamVolume;

            limiter = new VolumeSampleProvider(preMeter);
            // The booster comes after the limiter, so the user boost set through SetBoostNPE does
            // not change the levels the compressor reacts to.
            booster = new VolumeSampleProvider(limiter);
            
            postMeter = new MeteringSampleProvider(booster);
            // A fixed 960 frames is 20 ms at 48000 Hz; at other sample rates the interval differs.
            postMeter.SamplesPerNotification = 960;
            postMeter.StreamVolume += PostMeter_StreamVolume;
            
            compressorFactor = userConfig.CompressorFactor;

            outputDevice.Init(postMeter);
            outputDevice.Play();
        }

        public void SetBoostNPE(float value)
        {
            // booster is still null when the chain was never built, and in that case the call does
            // nothing.
            if (booster != null)
                booster.Volume = value;
        }

        private void PreMeter_StreamVolume(object sender, StreamVolumeEventArgs e)
        {
            if (userConfig.EnableCompressor)
            {
                mixerOutLevels = e.MaxSampleValues;
                setLimiterVolume();
            } else {
                // With the compressor off, the limiter is reset to unity once; this check stops
                // the reset from being logged on every notification.
                if (limiter.Volume != 1f) {
                    limiter.Volume = 1f;
                    AddToLog_NaudioPBE("Compressor gain is set to " + Math.Round(limiter.Volume * 100,0) + "%", false);
                }
            }
        }

        private void PostMeter_StreamVolume(object sender, StreamVolumeEventArgs e)
        {
            // Channel 0 always feeds the first painter. The other painters are fed only for
            // exactly 2 or 6 channels with a peak array of matching length.
            MainWindow.wfPainter1.AddMax(e.MaxSampleValues[0]);
            if (userConfig.SelectedMaxAudioChannels == 2 && e.MaxSampleValues.Length == 2)
                MainWindow.wfPainter2.AddMax(e.MaxSampleValues[1]);
            if (userConfig.SelectedMaxAudioChannels == 6 && e.MaxSampleValues.Length == 6)
            {
                MainWindow.wfPainter2.AddMax(e.MaxSampleValues[1]);
                MainWindow.wfPainter3.AddMax(e.MaxSampleValues[2]);
                MainWindow.wfPainter4.AddMax(e.MaxSampleValues[3]);
                MainWindow.wfPainter5.AddMax(e.MaxSampleValues[4]);
                MainWindow.wfPainter6.AddMax(e.MaxSampleValues[5]);                
            }
        }        

        private void setLimiterVolume()
        {
            // Each pass appends the channel's latest peak, and a queue that reaches six drops its
            // oldest value, so it holds at most five. Once it holds four or five values, their
            // mean absolute peak goes through calcGain, and the result is capped at 1.
            int bufferMaxSize = 6;
            for (int i = 0; i < channelsToProcess; i++)
            {
                buffer[i].Enqueue(mixerOutLevels[i]);
                if (buffer[i].Count == bufferMaxSize) 
                    buffer[i].Dequeue();
                else if (buffer[i].Count > bufferMaxSize)
                {
                    buffer[i].Clear();
                    buffer[i].TrimExcess();
                }
                

                if (buffer[i].Count > 3)
                {
                    float averageBufferMax = 0;

                    foreach (var item in buffer[i].ToArray()) {
                        averageBufferMax += Math.Abs(item);
                    }
                    var envelopeGainNow = 1f;
                    var calculatedGain = calcGain(averageBufferMax / buffer[i].Count);
                    if (calculatedGain < envelopeGainNow)
                    {
                        envelopeGainNow = calculatedGain;
                    }
                    // One limiter serves every channel, so within a pass each channel may
                    // overwrite the gain and the last one processed sets it. Comparing at two
                    // decimals keeps tiny changes from rewriting and relogging the volume.
                    if (Math.Round(limiter.Volume,2) != Math.Round(envelopeGainNow,2))
                    {
                        limiter.Volume = envelopeGainNow;
                        AddToLog_NaudioPBE("Compressor gain is set to " + Math.Round(limiter.Volume * 100, 0) + "%", false);
                    }
                }
            }
        }

        private float calcGain(float averageSignalValue)
        {
            // The factor is reread on every call so that a settings change applies at once. With
            // factor f, the threshold is 0.4 / f and the apex is 0.7 / f.
            compressorFactor = userConfig.CompressorFactor;
            curveApexX = 7 / (10 * compressorFactor);
            compressorThreshold = -(1f - k) / (compressorFactor);

            
            // Example with f = 1: an average of 0.4 or less gives 1, an average of 0.5 gives 1.4 -
            // 0.5 = 0.9, and the apex 0.7 gives 0.7.
            if (averageSignalValue > compressorThreshold)
            {
                float newVolume;
                if (averageSignalValue < curveApexX)
                    newVolume = (k - averageSignalValue * compressorFactor);
                else
                {
                    // KApex is 1.4 - 0.7 = 0.7 for any factor, and the expression reduces to 0.49
                    // / (f * average). With f = 1, an average of 1.0 gives 0.49, and at the apex
                    // the result equals the linear part's 0.7, so the curve joins without a step.
                    var KApex = k - curveApexX * compressorFactor;
                    newVolume = (KApex - (KApex - KApex * curveApexX)) / averageSignalValue;
                }

                //upper limit of signal
                if (averageSignalValue > maxAverageSignal)
                {
                    maxAverageSignal = averageSignalValue;
                    AddToLog_NaudioPBE("new Max Average Signal Value " + Math.Round(maxAverageSignal,2), true, 3);
                }
                return newVolume;
            }
            else
                return 1f;
        }


        public void AddMixerInput(ISampleProvider input)
        {
            foreach (var item in mixer.MixerInputs)
            {
                ((VolumeSampleProvider)item).ToString();
            }
            // MixingSampleProvider rejects an input whose sample rate or channel count differs
            // from the mixer format.
            mixer.AddMixerInput(input);
        }

        /// <summary>
        /// enables removal of playback sample providers without chaining them
        /// </summary>
        /// <param name="input"></param>
        public void RemoveMixerInput(ISampleProvider input)
        {
            mixer.RemoveMixerInput(input);
        }

        public IEnumerable<ISampleProvider> ReturnMixerInputs ()
        {
            return mixer.MixerInputs;
        }

        public void Dispose()
        {
            // This stops playback and releases the device.
            if (outputDevice != null)
            {
                // When no device was assigned, as after a failed ASIO setup, nothing is stopped or
                // disposed.
                outputDevice.Stop();
                outputDevice.Dispose();
            }
        }
    }
}
