/*
 * Loads sound samples into a string-keyed dictionary and starts, stops or changes the gain of each
 * one by adding it to, removing it from or adjusting it in a playback engine's mixer. The
 * constructor picks an ASIO engine or an active render device (the stored device id, or else the
 * default multimedia endpoint) and reports problems through the static log event. MakeCouplesDic
 * has to run before MakeFXs, because MakeFXs copies each sample's partner id from the couples
 * dictionary as it loads the sample. PlayEffect looks samples up in the shared fx dictionary and
 * works on Player, and Stop disposes that engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using AudioPlaybackEngine;
using NAudio.CoreAudioApi;
using NAudio.Wave.SampleProviders;

namespace WelnoDor
{
    /// <summary>
    /// Stop is 0. PlayEffect has a branch only for these three values, so any other value does
    /// nothing.
    /// </summary>
    public enum EffectActions { Stop, Start = 1, SetGain = 4 }

    /// <summary>
    /// Signature of every log message: forced and colorCode are passed on to subscribers unchanged,
    /// and the constructor's error paths use colorCode 1.
    /// </summary>
    public delegate void TransferString(string str, bool forced = false, int colorCode = 0);

    class AudioHandler
    {
        /// <summary>
        /// Handed to both PlaybackEngine constructors, so loaded samples are expected at this rate;
        /// PlayEffect's ArgumentException message asks the user to check sample rate and format.
        /// </summary>
        const int sampleRate = 48000;
        AppSettings commonSettings;

        public PlaybackEngine Player { get; set; }
        MMDevice playbackDevice;

        /// <summary>
        /// Keyed by sample Id and shared by MakeFXs, which fills it, and PlayEffect, which reads
        /// it.
        /// </summary>
        Dictionary<string, AudioFX> fxDictionary = new Dictionary<string, AudioFX>(); 
        Dictionary<string, string> couplesDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Static, so the messages of every instance, including those raised during construction,
        /// reach whatever handlers are subscribed at that time.
        /// </summary>
        public static event TransferString AddToLog_ADH;

        #region MAIN
        // Maybe wave player should be created in another class, not AudioController.
        // Leave it the way it is now while I learn how to use it properly
        public AudioHandler(AppSettings appSettings)
        {
            commonSettings = appSettings;

            // PlaybackEngine
            if (commonSettings.EnableASIOaudio)
            {
                Player = new PlaybackEngine(sampleRate, commonSettings);
            }
            else
            {
                //
                // MMDevice
                //
                MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

                try
                {
                    // An unknown stored id throws ArgumentException, which leads to the
                    // default-endpoint fallback below.
                    playbackDevice = enumerator.GetDevice(commonSettings.SelectedAudioDeviceId);
                }
                catch (ArgumentException)
                {
                    if (enumerator.HasDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia))
                    {
                        playbackDevice = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                        AddToLog_ADH($"Could not find stored output device. Trying to use default output device {playbackDevice.DeviceFriendlyName}", forced: true);
                        // The stored id is blanked in both fallback branches, so the settings no
                        // longer name the missing device.
                        commonSettings.SelectedAudioDeviceId = "";
                    }
                    else
                    {
                        AddToLog_ADH("Could not find default Multimedia Output Device on this PC", true, colorCode: 1);              
                        commonSettings.SelectedAudioDeviceId = "";
                    }
                }
                catch (COMException)
                {
                    // When external audio interface is in the middle of its initial boot sequence.
                    // Do nothing, shouldn't happen often
                }
                catch (Exception e)
                {
                    AddToLog_ADH(e.Message, true, colorCode: 1);
                }
                // playbackDevice is still null after a COMException, any other exception, or when
                // there is no default endpoint, and Player then stays null too.
                if (playbackDevice != null)
                {
                    try
                    {
                        Player = new PlaybackEngine(playbackDevice, sampleRate, commonSettings);
                    }
                    catch (COMException)
                    {
                        AddToLog_ADH("Couldn't enable audio due to COMException. Please check your playback devices conformance");
                    }
                    catch (NotSupportedException)
                    {
                        AddToLog_ADH("Couldn't enable audio due to NotSupportedException. Please check your playback devices conformance");
                    }
                    catch (Exception e)
                    {
                        // Unexpected engine failures open a message box instead of being logged.
                        MessageBox.Show("AudioHandler constructor: " + e.Message, "SyvaNor Sound Module");
                    }
                }
                else
                {
                    AddToLog_ADH("Could not set Output Device. Please try to select the dedicated sound card in SyvaNor Sound Module settings and restart the application", true, colorCode: 1);
                }                
            }
        }

        /// <summary>
        /// Forwards its arguments unchanged to the static log event.
        /// </summary>
        private void AddUpToLog(string str, bool forced = false, int colorCode = 0)
        {
            AddToLog_ADH(str, forced, colorCode);
        }

        /// <summary>
        /// Each Sample yields one AudioFX that holds its Id and file path; the loading pass below
        /// then fills fxDictionary.
        /// </summary>
        internal void MakeFXs(List<Sample> filesToLoadList)
        {
            List<AudioFX> listOfFx = new List<AudioFX>();

            //Make list of AudioFX for each file
            foreach (var item in filesToLoadList)
            {
                listOfFx.Add(new AudioFX() { Id=item.Id, FilePath = item.File});
            }

            //Load all samples and copy them into their corresponding AudioFX instances.
            foreach (var item in listOfFx)
            {
                try
                {
                    // Adding to the dictionary before Load means a sample whose Load throws stays
                    // registered. A duplicate Id throws and skips only that sample, since the
                    // catch wraps each one.
                    fxDictionary.Add(item.Id, item);
                    item.Load();
                    // A partner is set only when MakeCouplesDic has already put this Id in
                    // couplesDictionary.
                    if (couplesDictionary.ContainsKey(item.Id))
                    {
                        item.CoupledSample = couplesDictionary[item.Id];
                    }
                }
                catch (Exception e)
                {
                    AddToLog_ADH("MakeFXs " + item.Id + ": " + e.Message, true, colorCode: 1);
                }
            }
        }

        internal void MakeCouplesDic()
        {
            // Couples are read from a text file in the samples folder.
            string couplesSource = Samples.SamplesFolder + @"\Couples.txt";
            // With couples disabled no sample gets a partner, and the file is neither copied nor
            // read.
            if (!commonSettings.EnableCouples)
                return;
            if (!File.Exists(couplesSource))
            {
                // When that file is missing, a template Couples.txt from the working directory is
                // copied there without overwriting anything.
                File.Copy(@"Couples.txt", couplesSource, false);
            }

            foreach (string couple in File.ReadLines(couplesSource))
            {
                // Keeps lines longer than five characters that contain '+' and don't start with
                // '#'. For example, "kick + snare" gives "kick" and "snare", and with "a+b+c" only
                // "a" and "b" are used.
                if (File.Exists(couplesSource) && couple != null && couple.Length > 5 
                    && couple.Contains(@"+") && !couple.StartsWith(@"#"))
                {
                    string firstOne = couple.Split('+')[0].Trim();
                    string secondOne = couple.Split('+')[1].Trim();

                    // Each pair is stored in both directions so either sample can find its
                    // partner. A sample listed in two lines keeps the partner of the last one.
                    couplesDictionary[firstOne] = secondOne;
                    AddToLog_ADH(firstOne + " sample is coupled with " + secondOne);
                    couplesDictionary[secondOne] = firstOne;
                }
            }
        }

        #endregion
        /*---------------------------------------------------------------------------------------------------------------------*/

        public void Stop()
        {
            if (Player != null)
            {
                Player.Dispose();
            }
        }



        //Now play the file from FxDictionary
        public void PlayEffect(string sample, EffectActions action, int gain1_100 = 50, int repetitions = 1)
        {
            try
            {
                // Start skips a sample that is already playing, reapplies gain and repetitions,
                // rewinds it and adds it to the mixer.
                if (action == EffectActions.Start)
                {

                    //check if we are playing this already and cancel
                    foreach (VolumeSampleProvider item in Player.ReturnMixerInputs())
                    {
                        if (item == fxDictionary[sample].MixerInput)
                        {
                            AddToLog_ADH(sample + " sample is already playing, start command skipped");
                            return;
                        }
                    }

                    // Maps 1–100 onto a 0.01–1.0 volume, so the default of 50 gives 0.5. The value
                    // is not clamped, and 150 gives 1.5.
                    fxDictionary[sample].MixerInput.Volume = gain1_100 / 100.0f;

                    fxDictionary[sample].ResetPosition();
                    fxDictionary[sample].SetReps(repetitions);

                    if (fxDictionary[sample].CoupledSample.Length > 0)
                    {
                        string whatsCoupled = fxDictionary[sample].CoupledSample;

                        // The partner is rewound and put back into the mixer only if it is playing
                        // at that moment, so both samples start in step. A partner that isn't
                        // playing is left alone.
                        foreach (var item in Player.ReturnMixerInputs())
                        {
                            if (item == fxDictionary[whatsCoupled].MixerInput)
                            {
                                fxDictionary[whatsCoupled].ResetPosition();
                                fxDictionary[whatsCoupled].AdjustRepsToPlay();
                                AddToLog_ADH("Syncing coupled samples " + sample + " and " + whatsCoupled);
                                Player.RemoveMixerInput(fxDictionary[whatsCoupled].MixerInput);  //HAVE TO DELETE AND REINSERT TO RESET THE POSITION (STUPID AUDIOPLAYBACK CORE)
                                Player.AddMixerInput(fxDictionary[whatsCoupled].MixerInput);
                                break;
                            }
                        }
                    }

                    Player.AddMixerInput(fxDictionary[sample].MixerInput);
                }
                //New SetGain option
                else if (action == EffectActions.SetGain)
                {
                    // Changes the volume whether or not the sample is in the mixer, so it also
                    // sets the level for the next Start.
                    fxDictionary[sample].MixerInput.Volume = gain1_100 / 100.0f;
                }
                else if (action == EffectActions.Stop)
                {
                    // Removes the input without rewinding it; the rewind happens at the next
                    // Start.
                    Player.RemoveMixerInput(fxDictionary[sample].MixerInput);
                }
            }
            catch (KeyNotFoundException)
            {
                // Raised when the sample, or its coupled partner, has no entry in fxDictionary.
                AddToLog_ADH("Audio sample " + sample + " not found");
            }
            catch (NullReferenceException)
            {
                // Reached when no engine was created, because Player is then null.
                AddToLog_ADH("Some object are not initinialized properly. Application may not work", forced: true, colorCode: 1);
            }
            catch (ArgumentException ae)
            {
                AddToLog_ADH(ae.Message + ". Please check format and rate of " + sample + " sample", forced: true, colorCode: 1);
            }
            catch (Exception e)
            {
                AddToLog_ADH(e.Message);
            }
        }

        public void SetBoost(float value)
        {
            if (Player != null)
            {
                // Passes the boost value to the engine when one exists; with no engine it does
                // nothing.
                Player.SetBoostNPE(value);
            }
        }
    }
}
