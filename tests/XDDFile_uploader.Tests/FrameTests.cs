/*
 * Pins the byte layouts of SoAFrame, ASndFrame and PowerLinkFrame. It builds frames from fixed
 * inputs, reads bytes at known offsets, and checks the lengths at which the constructors throw.
 */
using System;
using Firmware_uploader;
using Xunit;

namespace XDDFile_uploader.Tests
{
    /// <summary>
    /// The frame layouts the protocol rests on.
    /// </summary>
    public class FrameTests
    {
        private static readonly byte[] Mac = { 0x11, 0x11, 0x11, 0x11, 0x11, 0x11 };

        [Fact]
        public void SoAFrameLayout()
        {
            byte[] frame = new SoAFrame(Mac, 0xFF, 0x01, 7, true, true).GetFrame();
            Assert.Equal(60, frame.Length);
            // The last byte of the multicast destination is 3 for SoA and 4 for ASnd.
            Assert.Equal(new byte[] { 1, 0x11, 0x1E, 0, 0, 3 }, new ArraySegment<byte>(frame, 0, 6));
            Assert.Equal(Mac, new ArraySegment<byte>(frame, 6, 6));
            Assert.Equal(new byte[] { 0x88, 0xAB, 0x05, 0xFF, 0xF0, 0x1D, 0x06, 0x00, 0x01, 7, 0x20 }, new ArraySegment<byte>(frame, 12, 11));
            // Without the two true flags byte 18 is 0, so those flags account for its 0x06.
            Assert.Equal(0x00, new SoAFrame(Mac, 0xFF, 0x01, 7).GetFrame()[18]);
        }

        [Fact]
        public void ASndFrameLayoutPaddingAndLimit()
        {
            byte[] frame = new ASndFrame(Mac, 3, 5, new byte[] { 0xAA, 0xBB }).GetFrame();
            Assert.Equal(60, frame.Length);
            Assert.Equal(new byte[] { 1, 0x11, 0x1E, 0, 0, 4 }, new ArraySegment<byte>(frame, 0, 6));
            // Byte 15 is the target node, 16 the managing node 0xF0 and 17 the service. The
            // payload follows, and the frame is zero-padded up to 60 bytes.
            Assert.Equal(new byte[] { 0x88, 0xAB, 0x06, 3, 0xF0, 5, 0xAA, 0xBB, 0 }, new ArraySegment<byte>(frame, 12, 9));
            // The payload cap is 1495 bytes: 18 + 1495 gives 1513, and one byte more throws.
            Assert.Equal(18 + 1495, new ASndFrame(Mac, 3, 5, new byte[1495]).GetFrame().Length);
            Assert.Throws<ArgumentException>(() => new ASndFrame(Mac, 3, 5, new byte[1496]));
        }

        [Fact]
        public void PowerLinkFrameDecodesStatusResponse()
        {
            byte[] data = new byte[72];
            data[17] = 0x02;
            data[18] = 0x10;
            // 0x2B is 00101011: bits 3 to 5 give priority 5 and the low three bits give
            // RequestToSend 3.
            data[19] = 0x2B;
            data[20] = 0x5D;
            var frame = new PowerLinkFrame(data);
            Assert.True(frame.ExceptionNew);
            Assert.False(frame.ExceptionClear);
            Assert.Equal(5, frame.Prio);
            Assert.Equal(3, frame.RequestToSend);
            Assert.Equal(0x5D, frame.NMTStatus);
            byte[] shorter = new byte[60];
            shorter[17] = 0x02;
            // A status response needs all 72 bytes, so a 60-byte frame is rejected.
            Assert.Throws<ArgumentException>(() => new PowerLinkFrame(shorter));
        }

        [Fact]
        public void PowerLinkFrameDecodesSdoSegments()
        {
            byte[] data = new byte[60];
            data[17] = 0x05;
            // 0x0E is 3<<2|2, giving receive number 3 and connection 2; 0x0D is 3<<2|1, giving
            // send number 3 and connection 1.
            data[18] = 0x0E;
            data[19] = 0x0D;
            data[23] = 9;
            data[24] = 0x90;
            data[26] = 6;
            // 0x90 marks a response with segmentation 1, so bytes 30 to 33 carry the total size of
            // 1000. The 6 bytes at byte 26 then leave 2 data bytes from byte 34.
            BitConverter.GetBytes(1000).CopyTo(data, 30);
            data[34] = 0xAB;
            data[35] = 0xCD;
            var frame = new PowerLinkFrame(data);
            Assert.Equal(3, frame.ReceiveSequenceNumber);
            Assert.Equal(2, frame.ReceiveCon);
            Assert.Equal(3, frame.SendSequenceNumber);
            Assert.Equal(1, frame.SendCon);
            Assert.Equal(9, frame.SDOTransactionID);
            Assert.True(frame.SDOResponse);
            Assert.Equal(1, frame.SDOSegmentation);
            Assert.Equal(1000, frame.SDODataSize);
            Assert.Equal(new byte[] { 0xAB, 0xCD }, frame.SDOData);
            // 30 + 31 runs past the 60-byte frame, which throws.
            data[26] = 31;
            Assert.Throws<ArgumentException>(() => new PowerLinkFrame(data));
        }
    }
}
