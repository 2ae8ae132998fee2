/*
 * Holds the sound module's user settings in memory and stores them as one XML document in a fixed
 * file under the user's documents folder. SaveToFile writes each listed property as an attribute
 * of its own element under an App_Settings root. ReadFromFile looks up each of those element names
 * again and copies the parsed value back into the matching property, so the two methods must agree
 * on element and attribute names. Float values go through a shared NumberFormatInfo that fixes '.'
 * as the decimal separator. Failures to open, write or load the file are shown in a message box
 * and give false, while a bad single value is skipped without notice.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace WelnoDor
{
    /// <summary>
    /// The initializers (one audio channel, factors of 1.0, EnableCouples and Surround true) are
    /// the values an instance has before any file is read; ReadFromFile leaves most of them as they
    /// are when their element is absent.
    /// </summary>
    public class AppSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The null-conditional call skips raising the event when nobody has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public bool DebugMode;
        public bool EnableLogging { get; set; }
        public string Comment { get; set; } = "";
        public string Message1 { get; set; } = "";
        public int NicNumber { get; set; }
        public int ActivationMethod { get; set; }
        public string NicAddress { get; set; } = "";
        public string Prenumerata_ { get; set; } = "";
        public string Info1234 { get; set; } = "";
        public bool EnableASIOaudio { get; set; }
        public string SelectedAudioDeviceId { get; set; } = "";
        public int SelectedMaxAudioChannels { get; set; } = 1;
        public bool EnableCompressor { get; set; }
        public bool EnableBooster { get; set; }
        public float CompressorFactor { get; set; } = 1.0f;
        public float Boost { get; set; } = 1.0f;
        public int Num { get; set; }
        public bool StartMinimized { get; set; }
        public bool HideWhenMinimized { get; set; }
        public bool CheckForUpdates { get; set; }
        public bool EnableCouples { get; set; } = true;
        public bool Surround { get; set; } = true;
        public int ChannelsMask { get; set; } = 0;


        /// <summary>
        /// Makes the float settings culture-independent on the write side: 1.5f is written as "1.5"
        /// even where the current culture uses ',' as decimal separator.
        /// </summary>
        private NumberFormatInfo formatProvider = new NumberFormatInfo { NumberDecimalSeparator = "." };

        public AppSettings(string path)
        {

        }
        /// <summary>
        /// Environment.SpecialFolder.Personal resolves to the user's documents folder, so every
        /// instance reads and writes the same ConfigFile below it.
        /// </summary>
        public static string ConfigFolder { get; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + "SyvaNor for Aviators";
        public static string ConfigFile { get; } = ConfigFolder + "\\" + "Soundmodule.cfg";

        /// <summary>
        /// Returns true only when the whole document was written to the file. CreateDirectory does
        /// nothing when the folder already exists, so it is called on every save.
        /// </summary>
        public bool SaveToFile()
        {
            // FileMode.Create truncates an existing file, so the old contents are gone before the
            // new document is written. When the file can't be opened, stream stays null.
            FileStream stream = null;
            try
            {
                Directory.CreateDirectory(ConfigFolder);
                stream = new FileStream(ConfigFile, FileMode.Create);
            }
            catch (Exception ex)
            {
                // After this message the method still builds the document but returns false at the
                // stream check below, without a second message.
                MessageBox.Show($"Could not save settings to {ConfigFile}. Reason: {ex.Message}");
            }
            // Comment goes out as an XML comment ahead of the root element, and ReadFromFile does
            // not read it back. Booleans are written through ToString as "True" or "False", which
            // Convert.ToBoolean accepts on load. Message1 is stored as the Key attribute of
            // "License" and Info1234 under "Info_123", so renaming an element here alone would
            // lose that value on the next read.
            var xml = new XDocument(
                new XComment(Comment),
                new XElement("App_Settings",
                    new XElement("Enable_Log", new XAttribute("Value", EnableLogging.ToString())),
                    new XElement("License", new XAttribute("Key", Message1)),
                    new XElement("Nic", new XAttribute("Address", NicAddress)),
                    new XElement("NicNum", new XAttribute("Value", NicNumber)),
                    new XElement("Activation_Method", new XAttribute("Value", ActivationMethod)),
                    new XElement("Prenumerata_", new XAttribute("Value", Prenumerata_)),
                    new XElement("Info_123", new XAttribute("Value", Info1234)),
                    new XElement("Enable_ASIO_Audio", new XAttribute("Value", EnableASIOaudio.ToString())),
                    new XElement("Selected_Audio_Device", new XAttribute("Value", SelectedAudioDeviceId)),
                    new XElement("Selected_Max_Audio_Channels", new XAttribute("Number", SelectedMaxAudioChannels)),
                    new XElement("Enable_Compressor", new XAttribute("Value", EnableCompressor.ToString())),
                    new XElement("Enable_Booster", new XAttribute("Value", EnableBooster.ToString())),
                    new XElement("Compressor_Factor", new XAttribute("Value", CompressorFactor.ToString(formatProvider))),
                    new XElement("Boost", new XAttribute("Value", Boost.ToString(formatProvider))),
                    new XElement("Num", new XAttribute("Value", Num.ToString())),
                    new XElement("Start_Minimized", new XAttribute("Value", StartMinimized.ToString())),
                    new XElement("Hide_When_Minimized", new XAttribute("Value", HideWhenMinimized.ToString())),
                    new XElement("Check_For_Updates", new XAttribute("Value", CheckForUpdates.ToString())),
                    new XElement("Enable_Couples", new XAttribute("Value", EnableCouples.ToString())),
                    new XElement("Surround_", new XAttribute("Value", Surround.ToString())),
                    new XElement("Channels_Mask", new XAttribute("Value", ChannelsMask.ToString()))
                )
            );

            if (stream != null)
            {
                try
                {
                    // If Save throws, the catch shows the message and returns false, and finally
                    // closes the stream on both paths. FileMode.Create has already emptied the
                    // file, so a failed save leaves an empty or partial file behind.
                    xml.Save(stream);
                    stream.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Could not save settings to {ConfigFile}. Reason: {ex.Message}");
                    return false;
                }
                finally
                {
                    stream.Close();
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Returns false without touching any property when the file does not exist. Otherwise each
        /// element is looked up on its own, so a missing, duplicated or unparsable value affects
        /// only that one property.
        /// </summary>
        public bool ReadFromFile()
        {
            if (File.Exists(ConfigFile))
            {
                FileStream stream = null;
                try
                {
                    stream = new FileStream(ConfigFile, FileMode.Open);
                    if (stream != null)
                    {
                        // Load failures, such as malformed XML, are caught by the outer catch.
                        // That catch closes the file, shows a message and returns false.
                        // Properties set before the failure keep their new values.
                        XDocument xml = XDocument.Load(stream);

                        // The query is deferred: Convert.ToBoolean runs only when Single()
                        // enumerates it, so a value such as "yes" throws inside the try below and
                        // is swallowed. Descendants searches the whole tree, and Single() throws
                        // on zero or several matching elements, so in each of these cases
                        // EnableLogging keeps its current value.
                        var _enableLogging = from c in xml.Root.Descendants("Enable_Log") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            EnableLogging = _enableLogging.Single();
                        }
                        catch (Exception) { }

                        var _msg1 = from c in xml.Root.Descendants("License") where c.Attribute("Key") != null let res = c.Attribute("Key").Value select res;
                        try
                        {
                            Message1 = _msg1.Single(); ;
                        }
                        catch (Exception) { }


                        var _nicAddress = from c in xml.Root.Descendants("Nic") where c.Attribute("Address") != null let res = c.Attribute("Address").Value select res;
                        try
                        {
                            NicAddress = _nicAddress.Single();
                        }
                        catch (Exception) { }

                        var _nicnum = from c in xml.Root.Descendants("NicNum") where c.Attribute("Value") != null let res = c.Attribute("Value").Value select res;
                        try
                        {
                            // Convert.ToInt16 accepts only -32768 to 32767, so a stored "40000"
                            // overflows. NicNumber and ActivationMethod then reset to 0 rather
                            // than keeping their old value, unlike the boolean and string
                            // settings.
                            NicNumber = Convert.ToInt16(_nicnum.Single());
                        }
                        catch (Exception)
                        {
                            NicNumber = 0;
                        }

                        var _actMeth = from c in xml.Root.Descendants("Activation_Method") where c.Attribute("Value") != null let res = c.Attribute("Value").Value select res;
                        try
                        {
                            ActivationMethod = Convert.ToInt16(_actMeth.Single());
                        }
                        catch (Exception)
                        {
                            ActivationMethod = 0;
                        }

                        var _enableASIOaudio = from c in xml.Root.Descendants("Enable_ASIO_Audio") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            EnableASIOaudio = _enableASIOaudio.Single();
                        }
                        catch (Exception) { }

                        var _selectedAudioDeviceId = from c in xml.Root.Descendants("Selected_Audio_Device") where c.Attribute("Value") != null let res = c.Attribute("Value").Value select res;
                        try
                        {
                            SelectedAudioDeviceId = _selectedAudioDeviceId.Single();
                        }
                        catch (Exception) { }

                        // The conversion sits in the let clause, so a non-numeric Number also
                        // throws from Single() and falls back to 1.
                        var _selectedMaxChannels = from c in xml.Root.Descendants("Selected_Max_Audio_Channels") where c.Attribute("Number") != null let res = Convert.ToInt16(c.Attribute("Number").Value) select res;
                        try
                        {
                            SelectedMaxAudioChannels = _selectedMaxChannels.Single();
                            // Only an upper limit is applied: a stored 8 becomes 6, while 0 or a
                            // negative number is kept as read.
                            if (SelectedMaxAudioChannels > 6)
                            {
                                SelectedMaxAudioChannels = 6;
                            }
                        }
                        catch (Exception)
                        {
                            SelectedMaxAudioChannels = 1;
                        }

                        var _enableCompressor = from c in xml.Root.Descendants("Enable_Compressor") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            EnableCompressor = _enableCompressor.Single();
                        }
                        catch (Exception) { }

                        var _enableBooster = from c in xml.Root.Descendants("Enable_Booster") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            EnableBooster = _enableBooster.Single();
                        }
                        catch (Exception) { }

                        // Floats are written with "." and read through stringToDouble, so they load
                        // the same under any culture, and a "," from an older file reads as ".".
                        var _compressorFactor = from c in xml.Root.Descendants("Compressor_Factor") where c.Attribute("Value") != null let res = (float)stringToDouble(c.Attribute("Value").Value) select res;
                        try
                        {
                            // If the value is missing or cannot be parsed, CompressorFactor keeps
                            // what it held before, 1.0 on a fresh instance; Boost below behaves
                            // the same way.
                            CompressorFactor = _compressorFactor.Single();
                        }
                        catch (Exception) { }

                        var _Boost = from c in xml.Root.Descendants("Boost") where c.Attribute("Value") != null let res = (float)stringToDouble(c.Attribute("Value").Value) select res;
                        try
                        {
                            Boost = _Boost.Single();
                        }
                        catch (Exception) { }

                        var _Num = from c in xml.Root.Descendants("Num") where c.Attribute("Value") != null let res = Convert.ToInt16(c.Attribute("Value").Value) select res;
                        try
                        {
                            // Num is written with Num.ToString() but read through Convert.ToInt16,
                            // so a stored value above 32767 fails to load and Num resets to 0.
                            Num = _Num.Single();
                        }
                        catch (Exception)
                        {
                            Num = 0;
                        }

                        var _startMinimized = from c in xml.Root.Descendants("Start_Minimized") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            StartMinimized = _startMinimized.Single();
                        }
                        catch (Exception) { }

                        var _hideWhenMinimized = from c in xml.Root.Descendants("Hide_When_Minimized") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            HideWhenMinimized = _hideWhenMinimized.Single();
                        }
                        catch (Exception) { }

                        var _checkforUpdates = from c in xml.Root.Descendants("Check_For_Updates") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            CheckForUpdates = _checkforUpdates.Single();
                        }
                        catch (Exception) { }


                        var _EnableCouples = from c in xml.Root.Descendants("Enable_Couples") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            // Unlike the other booleans, EnableCouples and Surround fall back to
                            // true, their initializer value, when their element is missing or
                            // invalid.
                            EnableCouples = _EnableCouples.Single();
                        }
                        catch (Exception)
                        {
                            EnableCouples = true;
                        }

                        var _surround = from c in xml.Root.Descendants("Surround_") where c.Attribute("Value") != null let res = Convert.ToBoolean(c.Attribute("Value").Value) select res;
                        try
                        {
                            Surround = _surround.Single();
                        }
                        catch (Exception)
                        {
                            Surround = true;
                        }

                        var _channelsMask = from c in xml.Root.Descendants("Channels_Mask") where c.Attribute("Value") != null let res = Convert.ToInt32(c.Attribute("Value").Value) select res;
                        try
                        {
                            // Convert.ToInt32 covers the full int range, so any mask written by
                            // SaveToFile converts back; on failure the mask keeps its previous
                            // value.
                            ChannelsMask = _channelsMask.Single();
                        }
                        catch (Exception) { }



                        var _prenumerata = from c in xml.Root.Descendants("Prenumerata_") where c.Attribute("Value") != null let res = c.Attribute("Value").Value select res;
                        try
                        {
                            // Prenumerata_ and Info1234 are plain strings with no conversion, so
                            // only a missing or duplicated element leaves them unchanged.
                            Prenumerata_ = _prenumerata.Single();
                        }
                        catch (Exception) { }

                        var _info123 = from c in xml.Root.Descendants("Info_123") where c.Attribute("Value") != null let res = c.Attribute("Value").Value select res;
                        try
                        {
                            Info1234 = _info123.Single();
                        }
                        catch (Exception) { }

                        // True means the document loaded, not that every value was found; the
                        // per-value failures above are not reported.
                        stream.Close();
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception ex)
                {
                    // stream is still null here when the FileStream constructor itself threw, for
                    // example when the file is in use, so the null-conditional keeps the handler
                    // from throwing again.
                    stream?.Close();
                    MessageBox.Show($"Could not read settings from {ConfigFile}. Reason: {ex.Message}");
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Turns every ',' into '.' before parsing with the '.'-based formatProvider, so "1,5" and
        /// "1.5" both give 1.5.
        /// </summary>
        private double stringToDouble(string input)
        {
            return Convert.ToDouble(input.Replace(',', '.'), formatProvider);
        }

    }
}
