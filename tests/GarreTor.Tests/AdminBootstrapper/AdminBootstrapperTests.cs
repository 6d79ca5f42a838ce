using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarreTor.Framework.Messaging;
using GarreTor.Utilities;
using Xunit;

namespace GarreTor.Tests.Bootstrapper
{
    /// <summary>
    /// xUnit never runs two classes of one collection at the same time; these tests share the
    /// licence file and the pipes named after this process.
    /// </summary>
    [Collection("Licence store")]
    public class AdminBootstrapperTests
    {
        /// <summary>
        /// The viewer's pipes are named after this process id, so the tool started by Main finds
        /// the pipe this test opens.
        /// </summary>
        private static readonly string ViewerId = Process.GetCurrentProcess().Id.ToString();

        private static int Main(params string[] args)
        {
            return global::AdminBootstrapper.Program.Main(args);
        }

        [Fact]
        public void RegisterkeyStoresTheKeyUnvalidatedAndUnregisterkeyRemovesIt()
        {
            string path = GarreTorKey.LicenseFilePath;
            // 56 bytes, 200 to 255, so every value fits a byte.
            var key = Enumerable.Range(200, 56).Select(i => (byte)i).ToArray();
            KeptFile.KeepLicense(() =>
            {
                // Two upper-case hex digits per byte, so 112 characters.
                Assert.Equal(0, Main("registerkey", string.Concat(key.Select(b => b.ToString("X2")))));
                Assert.Equal(key, File.ReadAllBytes(path));
                // The file holds the key as written even though it is not a valid one.
                Assert.False(GarreTorKey.IsValid);

                Assert.Equal(0, Main("unregisterkey"));
                Assert.False(File.Exists(path));
            });
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(-1, "installkey")]
        [InlineData(-3, "registerkey")]
        [InlineData(-2, "registerkey", "0a1b")]
        [InlineData(-2, "registerkey", "0g00000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000")]
        [InlineData(-3, "elevate_garretor", "1", "80")]
        public void BadInputReturnsItsErrorCode(int expected, params string[] args)
        {
            Assert.Equal(expected, Main(args));
        }

        [Fact]
        public async Task MimicRunsTheToolAndSendsItsLinesAndExitCodeToTheViewer()
        {
            var output = new List<string>();
            var errors = new List<string>();
            using (var viewer = new GarreTorOutputServerPipe(int.Parse(ViewerId)))
            {
                viewer.WriteStandardOut += output.Add;
                viewer.WriteStandardError += errors.Add;
                // ReceiveOutput runs before Main, so the pipe already listens when the tool
                // connects.
                var received = Task.Run(() => viewer.ReceiveOutput());

                // The tool's exit code 3 comes back as Main's return and from the pipe.
                Assert.Equal(3, Main("mimic_garretor", ViewerId, "4", "/bin/sh", "-c", "echo out one; echo err one >&2; echo two; exit 3"));
                Assert.Equal(3, await received);
            }
            Assert.Equal(new[] { "out ", "one", "two" }, output);
            Assert.Equal(new[] { "err ", "one" }, errors);
        }

        [Fact]
        public async Task StopListeningEndsTheWaitAndReturnsWithThePipeClosed()
        {
            int id = -Process.GetCurrentProcess().Id;
            var server = new GarreTorProxyLogPipeServer(id, 0);
            var listening = Task.Run(() => server.Listen(false));
            server.StopListening();
            await Waits.Within30s(listening);
            // The name is free again at once.
            new GarreTorProxyLogPipeServer(id, 0).StopListening();
        }

        [Fact]
        public async Task ElevateStartsAProxyThatAShutdownCommandStops()
        {
            using (var viewer = new GarreTorOutputServerPipe(int.Parse(ViewerId)))
            {
                var received = Task.Run(() => viewer.ReceiveOutput());
                // For elevate_garretor, Main returns the id of the started proxy.
                var proxy = Process.GetProcessById(Main("elevate_garretor", ViewerId, "0", "/bin/sleep", "40"));
                try
                {
                    Assert.False(proxy.HasExited);
                    new GarreTorProxyLogPipeClient(proxy.Id).SendShutdown();
                    await Waits.Within30s(received);
                    Assert.True(proxy.WaitForExit(30000));
                    // A sleep that ran to its end would exit with 0: it was stopped early.
                    Assert.NotEqual(0, await received);
                    Assert.Equal(await received, proxy.ExitCode);
                }
                finally
                {
                    // A failed assertion would otherwise leave the 40-second sleep running.
                    if (!proxy.HasExited)
                    {
                        proxy.Kill();
                    }
                }
            }
        }
    }
}
