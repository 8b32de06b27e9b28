using System;

namespace Firmware_uploader
{
    /// <summary>
    /// This class can represent a POWERLINK ASnd service Frame and can generate the Ethernetframe.
    /// </summary>
    public class ASndFrame
    {
        /// <summary>
        /// must be 6 bytes long ethernet mac address
        /// </summary>
        private Byte[] sourceMac = new Byte[6];

        /// <summary>
        /// POWERLINK ASnd multicast mac, 6 bytes long
        /// </summary>
        private Byte[] ASndMac = {
            0x01,
            0x11,
            0x1E,
            0x00,
            0x00,
            0x04
        };

        /// <summary>Frame type, index 0 is MSB</summary>
        private Byte[] type = { 0x88, 0xAB };
        /// <summary>POWERLINK message type</summary>
        private Byte MessageType = 0x06;
        /// <summary>Destination NodeID</summary>
        private Byte Destination;
        /// <summary>Source POWERLINK Node ID</summary>
        private Byte Source = 0xF0;
        /// <summary>Requested service ID</summary>
        private Byte ServiceID;
        /// <summary>Raw payload of Frame, can be SDO, NMT, IdentResponse etc.</summary>
        private Byte[] Payload;


        /// <summary>
        /// Simple initializer with mandatory and non alterable data
        /// </summary>
        /// <param name="SourceMac"></param>
        /// <param name="dest"></param>
        public ASndFrame(Byte[] SourceMac, Byte dest, Byte ServiceID, Byte[] payload)
        {
            if (SourceMac.Length != 6)
                throw new ArgumentException("SourceMac must be 6 bytes.");
            if (ASndMac.Length != 6)
                throw new ArgumentException("SourceMac must be 6 bytes.");
            // The upper limit keeps the frame within a 1500 byte Ethernet payload; 1495 bytes of
            // payload gives a 1513 byte frame.
            if (payload.Length > 1495) //1500 - 5 bytes header
                throw new ArgumentException("Payload can't be bigger than 1495 bytes.");
            // Payloads shorter than 42 bytes are padded so that the 18 header bytes plus 42 reach
            // the 60 byte Ethernet minimum.
            if (payload.Length < 42)
            {
                Byte[] tempPayload = new Byte[42];
                // The new array starts zeroed, so a 10 byte payload becomes 10 data bytes followed
                // by 32 zero bytes.
                Array.Copy(payload, 0, tempPayload, 0, payload.Length);
                Payload = tempPayload;
            }
            else
                Payload = payload;


            Destination = dest;
            // The reference is stored rather than copied, so later changes by the caller affect
            // GetFrame output.
            sourceMac = SourceMac;
            this.ServiceID = ServiceID;
        }

        /// <summary>
        /// Create raw Ethernetframe.
        /// Minimum 60 bytes long.
        /// Does not have a CRC.
        /// </summary>
        /// <returns>Raw bytes of POWERLINK node message.</returns>
        public Byte[] GetFrame()
        {
            // The header takes 18 bytes, so a padded 42 byte payload gives 60 bytes and a 1495
            // byte payload gives 1513.
            int len = 18 + Payload.Length;
            Byte[] ret = new Byte[len];
            Array.Copy(ASndMac, 0, ret, 0, 6);
            Array.Copy(sourceMac, 0, ret, 6, 6);
            Array.Copy(type, 0, ret, 12, 2);
            ret[14] = MessageType;
            ret[15] = Destination;
            ret[16] = Source;
            // The service ID is the last header byte, and the payload starts right after it at
            // offset 18.
            ret[17] = ServiceID;
            Array.Copy(Payload, 0, ret, 18, Payload.Length);
            return ret;

        }
    }
}
