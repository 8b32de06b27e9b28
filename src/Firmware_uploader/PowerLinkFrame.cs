using System;

namespace Firmware_uploader
{
    /// <summary>
    /// This class represents a POWERLINK Frame and decodes the Ethernetframe.
    /// </summary>
    public class PowerLinkFrame
    {
        /// <summary>Frame type, index 0 is MSB</summary>
        public int Type;
        /// <summary>POWERLINK message type</summary>
        public int MessageType;
        /// <summary>Destination NodeID</summary>
        public int Dest;
        /// <summary>Source POWERLINK Node ID</summary>
        public int Source;
        /// <summary>Requested service ID</summary>
        public int RequestedServiceID;
        /// <summary>Destination MAC, 6 bytes long</summary>
        public Byte[] DestMac = new Byte[6];
        /// <summary>Source MAC, 6 bytes long</summary>
        public Byte[] SourceMac = new Byte[6];

        /// <summary>Exception new, flag in response frame</summary>
        public bool ExceptionNew;
        /// <summary>Exception clear, flag in response frame</summary>
        public bool ExceptionClear;
        /// <summary>Priority of response frame</summary>
        public int Prio;
        /// <summary>Request to send flags for PReq frame, specifies how many async frames are going to be sent.</summary>
        public int RequestToSend;
        /// <summary>Node status field</summary>
        public int NMTStatus;
        /// <summary>Static errors, must be 8 bytes long, defined in EPSG DS 301 Chapter 6.5.5.3, indxex 0 is most significant bit.</summary>
        public Byte[] StaticErrorBitfield = new Byte[8];
        /// <summary>Dynamic errors, must be 40 bytes long, defined in EPSG DS 301 Chapter 6.5.5.3</summary>
        public Byte[] ErrorCodeList = new Byte[40];

        /// <summary>Receive sequence number, must be off by one of last successful mapping.</summary>
        public int ReceiveSequenceNumber;
        /// <summary>Receive confirmation, must be same as in PReq</summary>
        public int ReceiveCon;
        /// <summary>Send sequence number, used to alternate send sequence number with 0x2 = last successful received was a sdo:invalid, 0x3 last successful received was 0x3:SDOvalid</summary>
        public int SendSequenceNumber;
        /// <summary>Send confirmation, 0 if nothing is being sent as ASnd as response, 0x3 if something being sent as ASnd e.g. Valid SDO, 0x2 invalid SDO.</summary>
        public int SendCon;

        /// <summary>SDO Transaction ID, between 0x1 and 0xfe</summary>
        public int SDOTransactionID;
        /// <summary>Flag to show that is SDO payload is an invalid response, normally used for Abort response.</summary>
        public bool SDOResponse;
        /// <summary>Flag for initiating or confirming an abort.</summary>
        public bool SDOAbort;
        /// <summary>SDO segmentation, use 0x2 reponse or request and 0x3 last segment. </summary>
        public int SDOSegmentation;
        /// <summary>SDO command ID, use 0x04 for sending firmware, 0x05 for device to host </summary>
        public int SDOCommandID;
        /// <summary>SDO segment size, which must be less or equeal to POWERLINK maximum payload size, this contains the total size of the SDO frame.</summary>
        public int SDOSegmentSize;
        /// <summary>Only to be used in conjunction with Segmentation, this is the total size of data to be sent, not including the POWERLINK header.</summary>
        public int SDODataSize;
        /// <summary>SDO payload.</summary>
        public Byte[] SDOData;


        /// <summary>
        /// Decode Frame from raw frame
        /// </summary>
        /// <param name="dataArr">at least 18 bytes long byte array.</param>
        public PowerLinkFrame(Byte[] dataArr)
        {
            // The header fields are read before any length check, so dataArr must hold at least 18
            // bytes or indexing throws IndexOutOfRangeException.
            Array.Copy(dataArr, 0, DestMac, 0, 6);
            Array.Copy(dataArr, 6, SourceMac, 0, 6);
            // The EtherType is big-endian: 0x88, 0xAB gives 0x88AB.
            Type = dataArr[12] * 0x100 + dataArr[13];
            MessageType = dataArr[14];
            Dest = dataArr[15];
            Source = dataArr[16];
            RequestedServiceID = dataArr[17];
            // Service 0x02 is a status response; its layout is fixed and needs exactly 72 bytes:
            // 32 header bytes plus the 40 byte error code list.
            if (RequestedServiceID == 0x02)
            {
                if (dataArr.Length != 72)
                    throw new ArgumentException(
                        "Not a Status Response Frame");
                // Both exception flags stay false unless their bits (0x10 and 0x08) are set.
                if ((dataArr[18] & 0x10) != 0)
                {
                    ExceptionNew = true;
                }
                if ((dataArr[18] & 0x8) != 0)
                {
                    ExceptionClear = true;
                }
                // Bits 5 to 3 hold the priority and bits 2 to 0 the request-to-send count. For
                // example, 0x2B gives Prio 5 and RequestToSend 3.
                Prio = (dataArr[19] & 0x38) >> 3;
                RequestToSend = (dataArr[19] & 0x7);
                NMTStatus = dataArr[20];
                // Bytes 21 to 23 are skipped; the static error bitfield starts at 24 and the error
                // code list at 32.
                Array.Copy(dataArr, 24, StaticErrorBitfield, 0, 8);
                Array.Copy(dataArr, 32, ErrorCodeList, 0, 40);
            }
            else if (RequestedServiceID == 0x05)
            {
                // Service 0x05 is SDO; 30 bytes is the smallest frame that holds the header fields
                // read below.
                if (dataArr.Length < 30)
                    throw new ArgumentException(
                        "Not a SDO Frame");
                // Each byte holds a 6 bit sequence number above a 2 bit confirmation field. For
                // example, 0x0D gives sequence 3 and confirmation 1.
                ReceiveSequenceNumber = (dataArr[18] & 0xfc) >> 2;
                ReceiveCon = (dataArr[18] & 0x3);
                SendSequenceNumber = (dataArr[19] & 0xfc) >> 2;
                SendCon = (dataArr[19] & 0x3);
                // Bytes 20 to 22 are skipped; the transaction ID is at 23.
                SDOTransactionID = dataArr[23];
                if ((dataArr[24] & 0x80) != 0)
                {
                    SDOResponse = true;
                }
                if ((dataArr[24] & 0x40) != 0)
                {
                    SDOAbort = true;
                }
                // Bits 5 and 4 of byte 24 hold the segmentation mode (0 to 3); bit 7 is the
                // response flag and bit 6 the abort flag.
                SDOSegmentation = (dataArr[24] & 0x30) >> 4;
                SDOCommandID = dataArr[25];
                // The segment size is little-endian: bytes 0x10, 0x01 give 272.
                SDOSegmentSize = dataArr[26] + dataArr[27] * 0x100;
                // The SDO data starts at byte 30, so the segment must fit in what follows; without
                // this check the copies below would read past the array.
                if (SDOSegmentSize > dataArr.Length - 30)
                    throw new ArgumentException(
                        "SDO segment size exceeds frame length");
                // In mode 1 the first 4 segment bytes carry the total data size, and the payload
                // follows at byte 34.
                if (SDOSegmentation == 1)
                {
                    // A size below 4 would give a negative array length for SDOData.
                    if (SDOSegmentSize < 4)
                        throw new ArgumentException(
                            "SDO segment size too small for segmented transfer");
                    // BitConverter uses the machine's byte order, which is little-endian on x86
                    // and x64.
                    SDODataSize = BitConverter.ToInt32(dataArr, 30);
                    // For example, a segment size of 20 gives 16 data bytes copied from byte 34
                    // on.
                    SDOData = new Byte[SDOSegmentSize - 4];
                    Array.Copy(dataArr, 34, SDOData, 0, SDOSegmentSize - 4);
                }
                else
                {
                    // In the other modes the whole segment is data; a segment size of 0 gives an
                    // empty array.
                    SDOData = new Byte[SDOSegmentSize];
                    Array.Copy(dataArr, 30, SDOData, 0, SDOSegmentSize);
                }

            }
        }
    }
}
