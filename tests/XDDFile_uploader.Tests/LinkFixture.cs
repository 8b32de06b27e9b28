using System;
using System.Diagnostics;
using System.IO;
using Firmware_uploader;
using SharpPcap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XDDFile_uploader.Tests
{
    /// <summary>
    /// Brings up the veth pair plk0-plk1 and serves two stand-in nodes on plk1: node 1 with the
    /// sample XDD file, node 3 with none. The tests use plk0.
    /// </summary>
    public class LinkFixture : IDisposable
    {
        public const string SampleName = "Sample IO node";
        public const string PlainName = "Plain node";
        private static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string LinkScript = Path.Combine(Here, "../../../../../stubs/link.sh");
        private readonly Process standIn;

        public int DeviceIndex { get; }

        public LinkFixture()
        {
            Run("sh", LinkScript + " up");
            // The adapter list is read once per process; the link may be newer than that.
            CaptureDeviceList.Instance.Refresh();
            DeviceIndex = NW.GetNetworkNames().IndexOf("plk0");
            Assert.True(DeviceIndex >= 0, "plk0 is not listed");
            standIn = Process.Start(new ProcessStartInfo("mono",
                "PowerLinkNode.exe plk1 1 \"" + SampleName + "\" sample.xdd 3 \"" + PlainName + "\" -")
            {
                WorkingDirectory = Here,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // The stand-in prints one line once it listens.
            standIn.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            standIn.Kill();
            Run("sh", LinkScript + " down");
        }

        private static void Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }
    }

    [CollectionDefinition("Link")]
    public class LinkCollection : ICollectionFixture<LinkFixture>
    {
    }
}
