using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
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
        public async Task ActualVersionCheckGetsTheVersionOfTheApp()
        {
            // A proxy on this machine answers every plain request with the versions and refuses
            // tunnels, so neither the https nor the http address in the code is reached.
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
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string request = reader.ReadLine();
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        string body = "{\"WelnoDor\":\"2.3.4\"}";
                        string reply = request.StartsWith("CONNECT")
                            ? "HTTP/1.1 502 Bad Gateway\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"
                            : "HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
                        var bytes = Encoding.ASCII.GetBytes(reply);
                        await stream.WriteAsync(bytes, 0, bytes.Length);
                    }
                }
            });
            try
            {
                Assert.Equal("2.3.4", await ActualVersionCheck.Get("WelnoDor"));
                Assert.Equal("", await ActualVersionCheck.Get("OtherApp"));
            }
            finally
            {
                listener.Stop();
            }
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
