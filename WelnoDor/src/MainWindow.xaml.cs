using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using AudioPlaybackEngine;
using NAudio.CoreAudioApi;
using NAudio.Gui;

namespace WelnoDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: the program's start. It reads the settings, loads the
    /// effects into the AudioHandler and shows the level meters, the log and the settings.
    /// </summary>
    public partial class MainWindow : Window
    {
        // Level meters fed by PlaybackEngine, one per output channel.
        public static WaveformPainter wfPainter1, wfPainter2, wfPainter3, wfPainter4, wfPainter5, wfPainter6;

        private readonly AppSettings settings;
        private readonly AudioHandler audioHandler;
        private readonly List<Sample> samples = Samples.demoEffectsList.Concat(Samples.registeredEffectsList).ToList();
        private readonly System.Windows.Forms.NotifyIcon notifyIcon;

        public MainWindow()
        {
            InitializeComponent();
            foreach (var painter in new[] { wfPainter1 = new WaveformPainter(), wfPainter2 = new WaveformPainter(), wfPainter3 = new WaveformPainter(),
                wfPainter4 = new WaveformPainter(), wfPainter5 = new WaveformPainter(), wfPainter6 = new WaveformPainter() })
            {
                meters.Children.Add(new WindowsFormsHost { Child = painter, Height = 40 });
            }

            // MakeCouplesDic writes into these folders.
            foreach (string subfolder in Samples.SamplesSubfolders)
                Directory.CreateDirectory(Samples.SamplesFolder + subfolder);
            settings = new AppSettings(AppSettings.ConfigFile);
            settings.ReadFromFile();

            effects.ItemsSource = samples;
            channels.ItemsSource = new[] { 1, 2, 6 };
            devices.ItemsSource = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)
                .Select(device => new DeviceRepresentation { FriendlyName = device.FriendlyName, Id = device.ID }).ToList();
            DataContext = settings;

            AudioHandler.AddToLog_ADH += AddToLog;
            PlaybackEngine.AddToLog_NaudioPBE += AddToLog;
            AudioFX.AddToLog_AFX += AddToLog;
            CachedSoundLoopSampleProvider.AddToLog_CSL += AddToLog;

            audioHandler = new AudioHandler(settings);
            audioHandler.MakeCouplesDic();
            // A customized sample for the channel count is taken before the base one.
            string channelsFolder = settings.SelectedMaxAudioChannels + "\\";
            foreach (Sample sample in samples)
            {
                sample.File = Samples.SamplesFolder + Samples.SamplesSubfolders[5] + channelsFolder + sample.Id + ".wav";
                if (!File.Exists(sample.File))
                    sample.File = Samples.SamplesFolder + Samples.SamplesSubfolders[1] + channelsFolder + sample.Id + ".wav";
            }
            audioHandler.MakeFXs(samples);
            ApplyBoost(null, null);

            notifyIcon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Text = Title };
            notifyIcon.DoubleClick += (sender, e) => WindowState = WindowState.Normal;
            if (settings.StartMinimized)
                WindowState = WindowState.Minimized;
            HideIfMinimized(null, null);
        }

        /// <summary>
        /// Adds a line to the log when logging is on or the line is forced: red for colour code 1,
        /// blue for 3. The audio thread calls it too, so the line is added through the Dispatcher.
        /// </summary>
        private void AddToLog(string str, bool forced = false, int colorCode = 0)
        {
            if (!settings.EnableLogging && !forced)
                return;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var line = new ListBoxItem { Content = str };
                if (colorCode == 1)
                    line.Foreground = Brushes.Red;
                else if (colorCode == 3)
                    line.Foreground = Brushes.Blue;
                log.Items.Add(line);
                log.ScrollIntoView(line);
            }));
        }

        private void ApplyBoost(object sender, DataTransferEventArgs e)
        {
            audioHandler.SetBoost(settings.EnableBooster ? settings.Boost : 1);
        }

        private void PlayEffect(object sender, RoutedEventArgs e)
        {
            if (effects.SelectedItem is Sample sample)
                audioHandler.PlayEffect(sample.Id, EffectActions.Start, (int)gain.Value, loop.IsChecked == true ? -1 : 1);
        }

        private void StopEffect(object sender, RoutedEventArgs e)
        {
            if (effects.SelectedItem is Sample sample)
                audioHandler.PlayEffect(sample.Id, EffectActions.Stop);
        }

        private void SetGain(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (effects?.SelectedItem is Sample sample)
                audioHandler.PlayEffect(sample.Id, EffectActions.SetGain, (int)gain.Value);
        }

        private async void CheckForUpdates(object sender, RoutedEventArgs e)
        {
            if (!settings.CheckForUpdates)
                return;
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            string version = await ActualVersionCheck.Get(assembly.Name);
            if (version != "" && version != assembly.Version.ToString())
                AddToLog("Version " + version + " is available, this is " + assembly.Version, true);
        }

        /// <summary>
        /// With HideWhenMinimized, a minimized window leaves the taskbar for the tray icon, and
        /// comes back when the icon is double-clicked.
        /// </summary>
        private void HideIfMinimized(object sender, EventArgs e)
        {
            bool hidden = WindowState == WindowState.Minimized && settings.HideWhenMinimized;
            ShowInTaskbar = !hidden;
            notifyIcon.Visible = hidden;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            settings.SaveToFile();
            audioHandler.Stop();
            notifyIcon.Dispose();
            base.OnClosing(e);
        }
    }
}
