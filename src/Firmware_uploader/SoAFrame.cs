using System;

namespace Firmware_uploader
{
    /// <summary>
    /// This class represents a POWERLINK SoA Frame and can generate the Ethernetframe.
    /// </summary>
    public class SoAFrame
    {
        /// <summary>
        /// Destination NodeID
        /// </summary>
        private Byte Destination;
        /// <summary>
        /// must be 6 bytes long ethernet mac address
        /// </summary>
        private Byte[] sourceMac = new Byte[6];

        /// <summary>
        /// POWERLINK SoA multicast mac, 6 bytes long
        /// </summary>
        private Byte[] SoAMac = {
            1,
            0x11,
            0x1e,
            0,
            0,
            3
        };
        /// <summary>Frame type, index 0 is MSB</summary>
        private Byte[] type = { 0x88, 0xAB };
        /// <summary>POWERLINK message type</summary>
        private Byte MessageType = 0x05;
        /// <summary>Source POWERLINK Node ID</summary>
        private Byte Source = 0xF0;
        /// <summary>Status of node status, bit 5 must be sent</summary>
        private Byte NMTStatus = 0b_0001_1101;

        /// <summary>POWERLINK protocol version 2</summary>
        private Byte EPLVerision = 0x20;
        /// <summary>
        /// EA and ER flags which must be sent 0, all other bits must be 0.
        /// </summary>
        private Byte EAandER = 0x00;
        /// <summary>Requested service ID</summary>
        private Byte RequestedServiceID;
        /// <summary>SDO depending on RequestedServiceID</summary>
        private Byte RequestedServiceTarget;

        /// <summary>
        /// Simple initializer with mandatory and non alterable data
        /// </summary>
        /// <param name="SourceMac"></param>
        /// <param name="dest"></param>
        public SoAFrame(Byte[] SourceMac, Byte dest, Byte RequestedServiceID, Byte RequestedServiceTarget, Boolean EA = false, Boolean ER = false)
        {
            if (SourceMac.Length != 6)
                throw new ArgumentException("SourceMac must be 6 bytes.");

            // EA sets bit 2 (0x04) and ER sets bit 1 (0x02); with both false the byte is sent as
            // 0x00.
            if (EA)
                EAandER |= 0x04;
            if (ER)
            {
                EAandER |= 0x02;
            }
            // The caller's array reference is kept, so changes to it after construction show up in
            // frames built later.
            sourceMac = SourceMac;
            Destination = dest;
            this.RequestedServiceID = RequestedServiceID;
            this.RequestedServiceTarget = RequestedServiceTarget;
        }

        /// <summary>
        /// Create raw Ethernetframe.
        /// Minimum 60 bytes long.
        /// Does not have a CRC.
        /// </summary>
        /// <returns>Raw bytes of POWERLINK node message.</returns>
        public Byte[] GetFrame()
        {
            // 60 bytes is the minimum Ethernet frame length without CRC; bytes 23 to 59 are never
            // written and stay zero as padding.
            Byte[] ret = new Byte[60];
            // Layout: bytes 0-5 destination MAC, 6-11 source MAC, 12-13 EtherType with the high
            // byte first, then the POWERLINK header from byte 14.
            Array.Copy(SoAMac, 0, ret, 0, 6);
            Array.Copy(sourceMac, 0, ret, 6, 6);
            Array.Copy(type, 0, ret, 12, 2);
            ret[14] = MessageType;
            ret[15] = Destination;
            ret[16] = Source;
            ret[17] = NMTStatus;
            ret[18] = EAandER;
            // This byte is always sent as zero.
            ret[19] = 0x00;
            ret[20] = RequestedServiceID;
            ret[21] = RequestedServiceTarget;
            // The version byte goes after the service target, at offset 22.
            ret[22] = EPLVerision;
            return ret;

        }
    }
}
