/*
 * Runs PowerLinkCom on plk0 against the nodes LinkFixture serves on plk1: node 1 with the sample
 * XDD file and node 3 without one. The collection shares that link, and parallel runs are off, so
 * tests run one at a time. Scan, traffic and upload go through the public calls. The
 * sequence-layer check writes private counters by reflection and decodes hand-built replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Firmware_uploader;
using SharpPcap;
using Xunit;

namespace XDDFile_uploader.Tests
{
    /// <summary>
    /// The scan and upload jobs through PowerLinkCom, joined as MainForm joins it, against the
    /// stand-in nodes.
    /// </summary>
    [Collection("Link")]
    public class PowerLinkComTests
    {
        private readonly LinkFixture link;

        public PowerLinkComTests(LinkFixture link)
        {
            this.link = link;
        }

        [Fact]
        public void ScanFindsEachNodeWithItsMacAndName()
        {
            var com = new PowerLinkCom(link.DeviceIndex);
            try
            {
                // The served nodes only answer requests, so a one-second listen sees nothing.
                Assert.False(com.CheckTrafficOnNetwork(1.0));
                com.SendNMTResetNode();
                // No node serves IDs 0 or 2, so those requests end with an empty string.
                Assert.Equal(string.Empty, com.SendAndReceiveIdentRequest(0));
                Assert.Equal("02:00:00:00:00:01", com.SendAndReceiveIdentRequest(1));
                Assert.Equal(LinkFixture.SampleName, com.GetManufactDevName(1));
                Assert.Equal(string.Empty, com.SendAndReceiveIdentRequest(2));
                Assert.Equal("02:00:00:00:00:03", com.SendAndReceiveIdentRequest(3));
                Assert.Equal(LinkFixture.PlainName, com.GetManufactDevName(3));
            }
            finally
            {
                com.CloseDevice();
            }
        }

        [Fact]
        public void TrafficOnTheLinkIsReported()
        {
            ILiveDevice peer = CaptureDeviceList.Instance.Single(d => d.Name == "plk1");
            peer.Open();
            var com = new PowerLinkCom(link.DeviceIndex);
            try
            {
                // The frame is all zero, so the served nodes' EtherType check drops it. Sent every
                // 700 ms from 0, several copies fall inside the three-second window.
                using (new Timer(state => peer.SendPacket(new byte[60]), null, 0, 700))
                {
                    Assert.True(com.CheckTrafficOnNetwork(3.0));
                }
            }
            finally
            {
                com.CloseDevice();
                peer.Close();
            }
        }

        [Fact]
        public void UploadReturnsTheServedFile()
        {
            var com = new PowerLinkCom(link.DeviceIndex, 1);
            var progress = new List<string>();
            com.OnProgressUpdate += (value, status) => progress.Add(value + " " + status);
            Assert.Equal("02:00:00:00:00:01", com.SendAndReceiveIdentRequest(1));

            string xdd = com.ReceiveXDDFile();

            Assert.Equal(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.xdd")), xdd);
            // The last progress report carries 100 and the completion text.
            Assert.Equal("100 Transfer complete", progress[progress.Count - 1]);
        }

        [Fact]
        public void UploadFromNodeWithoutXddNamesTheAbortCode()
        {
            var com = new PowerLinkCom(link.DeviceIndex, 3);
            com.OnProgressUpdate += (value, status) => { };
            try
            {
                Exception e = Assert.ThrowsAny<Exception>(() => com.ReceiveXDDFile());
                // Node 3 holds no XDD file, so its node answers the read with abort code
                // 0x06020000, which the message must carry.
                Assert.Contains("0x06020000", e.Message);
            }
            finally
            {
                com.CloseDevice();
            }
        }

        [Fact]
        public void SequenceLayerAndDeviceNameRules()
        {
            var com = new PowerLinkCom(link.DeviceIndex, 1);
            try
            {
                // First init: send number 0 with connection 1, nothing received yet.
                Assert.Equal(new byte[] { 0x00, 0x01, 0, 0 }, com.createSeqLayer(init: true));
                // The node answered with its send number 5; the second init confirms it.
                SetField(com, "LastReCon", 1);
                SetField(com, "LastReSeqNum", 5);
                // Byte 0 is the received number and connection, and byte 1 our own: 5<<2|1 gives
                // 0x15. The second init keeps send number 0 but moves to connection 2.
                Assert.Equal(new byte[] { 0x15, 0x02, 0, 0 }, com.createSeqLayer(init: true));
                // An error frame sets the receive connection to 3 (5<<2|3 gives 0x17) without
                // advancing the send number.
                Assert.Equal(new byte[] { 0x17, 0x02, 0, 0 }, com.createSeqLayer(error: true));
                // A plain frame advances the send number: 1<<2|2 gives 0x06.
                Assert.Equal(new byte[] { 0x16, 0x06, 0, 0 }, com.createSeqLayer());
                // An ack repeats the same numbers and does not advance again.
                Assert.Equal(new byte[] { 0x16, 0x06, 0, 0 }, com.createSeqLayer(ack: true));
                Assert.Equal(new byte[] { 0x00, 0x00, 0, 0 }, com.createSeqLayer(close: true));
                // Close starts over: the next plain frame is send number 0 again.
                Assert.Equal(new byte[] { 0x02, 0x02, 0, 0 }, com.createSeqLayer());

                byte[] reply = new byte[60];
                reply[19] = 0x07;
                reply[23] = 6;
                reply[24] = 0x80;
                reply[26] = 4;
                new byte[] { (byte)'N', (byte)'o', (byte)'d', 0 }.CopyTo(reply, 30);
                // The reply is a response (0x80) for transaction 6 with 4 data bytes. The trailing
                // zero is dropped, leaving "Nod".
                Assert.Equal("Nod", com.ReceiveManufactDevNameResponse(reply, 6, 6));
                // Changing only the last argument from 6 to 7 gives an empty string instead of the
                // name.
                Assert.Equal(string.Empty, com.ReceiveManufactDevNameResponse(reply, 6, 7));
                reply[26] = 31;
                // 30 + 31 runs past the 60-byte reply, and this call returns an empty string
                // rather than throwing.
                Assert.Equal(string.Empty, com.ReceiveManufactDevNameResponse(reply, 6, 6));
            }
            finally
            {
                com.CloseDevice();
            }
        }

        /// <summary>
        /// The name must match a private instance field exactly, or GetField returns null and the
        /// SetValue call throws.
        /// </summary>
        private static void SetField(PowerLinkCom com, string name, int value)
        {
            typeof(PowerLinkCom).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(com, value);
        }
    }
}
