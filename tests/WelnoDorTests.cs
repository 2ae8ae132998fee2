using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;
using WelnoDor;
using Xunit;

namespace Tests
{
    public class WelnoDorTests
    {
        [Fact]
        public async Task ActualVersionCheckGetsTheVersionOfTheAppOverHttpsOnly()
        {
            // A proxy on this machine answers every request with the versions: plain ones as they
            // come, and tunnels over TLS with a test certificate that the test trusts, until secure
            // is off and it refuses them. The address in the code is never reached.
            var certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates.example.pfx"), "");
            // Mono's TLS trusts the certificates in .mono/new-certs/Trust of the config folder, each
            // named by OpenSSL's subject hash.
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(config, ".mono/new-certs/Trust"));
            File.WriteAllText(Path.Combine(config, ".mono/new-certs/Trust/1716fa3f.0"), "-----BEGIN CERTIFICATE-----\n"
                + Convert.ToBase64String(certificate.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            bool secure = true;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string proxy = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            Environment.SetEnvironmentVariable("http_proxy", proxy);
            Environment.SetEnvironmentVariable("https_proxy", proxy);
            Environment.SetEnvironmentVariable("no_proxy", null);
            var server = Task.Run(async () =>
            {
                while (true)
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    {
                        Stream stream = client.GetStream();
                        string request = ReadHead(stream);
                        if (request.StartsWith("CONNECT") && !secure)
                        {
                            await Reply(stream, "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            continue;
                        }
                        if (request.StartsWith("CONNECT"))
                        {
                            await Reply(stream, "HTTP/1.1 200 Connection established\r\n\r\n");
                            var tls = new SslStream(stream);
                            await tls.AuthenticateAsServerAsync(certificate);
                            ReadHead(stream = tls);
                        }
                        string body = "{\"WelnoDor\":\"2.3.4\"}";
                        await Reply(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                        stream.Close();
                    }
                }
            });
            try
            {
                Assert.Equal("2.3.4", await ActualVersionCheck.Get("WelnoDor"));
                Assert.Equal("", await ActualVersionCheck.Get("OtherApp"));
                // With only plain requests answered, no version is taken.
                secure = false;
                Assert.Equal("", await ActualVersionCheck.Get("WelnoDor"));
            }
            finally
            {
                listener.Stop();
                Directory.Delete(config, true);
            }
        }

        // Reads a request's head a byte at a time, so nothing after it is taken from the stream.
        private static string ReadHead(Stream stream)
        {
            var head = new StringBuilder();
            int next;
            while (!head.ToString().EndsWith("\r\n\r\n") && (next = stream.ReadByte()) >= 0)
                head.Append((char)next);
            return head.ToString();
        }

        private static Task Reply(Stream stream, string reply)
        {
            var bytes = Encoding.ASCII.GetBytes(reply);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }

        [Fact]
        public void AppSettingsSavesReadsBackAndReportsAFileItCannotOpen()
        {
            var saved = new AppSettings(AppSettings.ConfigFile) { EnableLogging = true, SelectedMaxAudioChannels = 6, Boost = 1.5f, EnableCouples = false, ChannelsMask = 63 };
            try
            {
                Assert.True(saved.SaveToFile());
                var read = new AppSettings(AppSettings.ConfigFile);
                Assert.True(read.ReadFromFile());
                Assert.True(read.EnableLogging);
                Assert.Equal(6, read.SelectedMaxAudioChannels);
                Assert.Equal(1.5f, read.Boost);
                Assert.False(read.EnableCouples);
                Assert.Equal(63, read.ChannelsMask);

                // A file held by another program is reported and not saved.
                using (new FileStream(AppSettings.ConfigFile, FileMode.Open, FileAccess.Read, FileShare.None))
                    Assert.False(saved.SaveToFile());
            }
            finally
            {
                File.Delete(AppSettings.ConfigFile);
                Directory.Delete(AppSettings.ConfigFolder);
            }
        }

        [Fact]
        public void AudioHandlerLoadsEveryEffectThatItCan()
        {
            var log = new List<string>();
            AudioHandler.AddToLog_ADH += (line, forced, colorCode) => log.Add(line);
            PlaybackEngine.AddToLog_NaudioPBE += (line, forced, colorCode) => { };
            // No ASIO driver is here, so the engine has no device, as on a PC without one.
            var handler = new AudioHandler(new AppSettings(AppSettings.ConfigFile) { EnableASIOaudio = true, EnableCouples = false });
            // With couples disabled, the couples file is not looked for.
            Samples.SamplesFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            handler.MakeCouplesDic();

            // A repeated Id skips that sample alone.
            string wav = AudioPlaybackEngineTests.WriteWav("effect", new[] { 0.5f });
            handler.MakeFXs(new List<Sample> { new Sample { Id = "a", File = wav }, new Sample { Id = "a", File = wav }, new Sample { Id = "b", File = wav } });
            handler.PlayEffect("b", EffectActions.SetGain, 20);
            handler.PlayEffect("c", EffectActions.SetGain, 20);

            Assert.Equal(2, log.Count);
            Assert.StartsWith("MakeFXs a: ", log[0]);
            Assert.Equal("Audio sample c not found", log[1]);
        }

        [Fact]
        public void Converter2to6CopiesLeftAndRightToThreePairs()
        {
            string name = Guid.NewGuid() + ".wav";
            // The input path is the code's own: a missing input names it.
            string input = Assert.Throws<FileNotFoundException>(() => new Converter2to6(name)).FileName;
            using (var writer = new WaveFileWriter(input, WaveFormat.CreateIeeeFloatWaveFormat(8000, 2)))
                writer.WriteSamples(new[] { 0.1f, -0.2f, 0.3f, -0.4f }, 0, 4);

            new Converter2to6(name);

            string output = input.Replace(@"\2\" + name, @"\c\" + name);
            using (var reader = new WaveFileReader(output))
            {
                Assert.Equal(6, reader.WaveFormat.Channels);
                var frames = new float[2][];
                for (int i = 0; i < 2; i++)
                    frames[i] = reader.ReadNextSampleFrame();
                Assert.Equal(new[] { 0.1f, -0.2f, 0.1f, -0.2f, 0.1f, -0.2f }, frames[0]);
                Assert.Equal(new[] { 0.3f, -0.4f, 0.3f, -0.4f, 0.3f, -0.4f }, frames[1]);
                Assert.Null(reader.ReadNextSampleFrame());
            }
            File.Delete(input);
            File.Delete(output);
        }
    }
}
