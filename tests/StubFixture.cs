using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the stand-in (stubs/NasStub) for one test class, on its own NAS folder and state, and stops it at the end.
    /// </summary>
    public sealed class StubFixture : IDisposable
    {
        public const int HttpPort = 18080;
        public static readonly string Site = "http://127.0.0.1:" + HttpPort;
        public string Root { get; }
        private readonly Process _process;

        public StubFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "EasyConnect.slnx")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            Root = Path.Combine(Path.GetTempPath(), "nasstub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            string dll = Path.Combine(dir, "stubs", "NasStub", "bin", "Debug", "net10.0", "NasStub.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --HttpPort {HttpPort} --Root \"{Root}\"")
            {
                UseShellExecute = false
            });
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // Kestrel binds its endpoints one after another: wait for the https one too.
                    using (new TcpClient("127.0.0.1", HttpPort))
                    using (new TcpClient("127.0.0.1", 443)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("the stand-in did not start");
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
            Directory.Delete(Root, true);
        }
    }

    /// <summary>
    /// The classes that start the stand-in run one after another: it listens on fixed ports.
    /// </summary>
    [CollectionDefinition("stub")]
    public class StubCollection
    {
    }
}
