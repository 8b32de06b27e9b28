/*
 * Runs a POWERLINK managing-node exchange over a raw Ethernet capture device. It builds SoA and
 * ASnd frames, sends them, and reads back only frames with EtherType 0x88AB whose source MAC
 * differs from its own. ReceiveXDDFile drives the whole sequence: it resets the node, waits for an
 * IdentResponse, opens an SDO connection with SDOInit, queries a segment size, then reads objects
 * 0x1022 and 0x1021 segment by segment and decodes the bytes as ASCII. The sequence-layer counters
 * LastSeSeqNum, LastReSeqNum and LastReCon are shared by createSeqLayer, SDOInit, receiveSDOFrame
 * and ReceiveMaximumSegmentSizeResponse, so these calls depend on running in that order. Progress
 * is reported through OnProgressUpdate, and failures surface as exceptions, including
 * AbortException with the slave's abort code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SharpPcap;
using System.Diagnostics;
using System.Threading;


namespace Firmware_uploader
{
    class PowerLinkCom
    {

        /// <summary>
        /// Carries the 32-bit abort code taken from an SDO abort frame, so callers such as
        /// ReceiveXDDFile can map specific codes to their own messages.
        /// </summary>
        public class AbortException : Exception
        {
            public UInt32 abortCode { get; set;}
            public AbortException(UInt32 abortCode,string message) : base(message) {
                this.abortCode = abortCode;
            }


        }
        /// <summary>
        /// Opened in the constructor and used for both sending and receiving until CloseDevice is
        /// called.
        /// </summary>
        private ILiveDevice Device;
        /// <summary>
        /// Source MAC written into every outgoing frame; ReceivePacket drops frames with this
        /// source, so frames the tool sent itself are never returned as replies.
        /// </summary>
        private Byte[] mac = { 0x11, 0x11, 0x11, 0x11, 0x11, 0x11 };
        /// <summary>
        /// Stays 0 when the one-argument constructor is used, so methods that replace a 0 argument
        /// with node then still target 0.
        /// </summary>
        private byte node;
        /// <summary>
        /// Command-layer transaction id, advanced modulo 256 by each SDOReadByIndex call.
        /// </summary>
        private int TransactionID;
        /// <summary>
        /// Last send sequence number accepted from the slave (0..63); createSeqLayer echoes it in
        /// the receive byte, and receiveSDOFrame checks that incoming frames follow it.
        /// </summary>
        private int LastReSeqNum;
        /// <summary>
        /// Connection bits most recently reported by the slave; SDOInit expects 1 and then 2, and
        /// receiveSDOFrame sends an acknowledgement when it is 3.
        /// </summary>
        private int LastReCon;
        /// <summary>
        /// Own send sequence number, kept modulo 64; starting at 63 makes the first increment wrap
        /// to 0.
        /// </summary>
        private int LastSeSeqNum = 63;

        /// <summary>
        /// Opens the device immediately and sets the node used whenever a node argument is passed
        /// as 0.
        /// </summary>
        public PowerLinkCom(int deviceNum, int nodeId)
        {
            Device = NW.GetAndOpenDevice(deviceNum);
            node = (byte)nodeId;
        }

        public PowerLinkCom(int deviceNum)
        {
            Device = NW.GetAndOpenDevice(deviceNum);
        }


        /// <summary>
        /// The captured packet, or null when the read timed out or failed.
        /// </summary>
        private RawCapture GetNextPacket()
        {
            PacketCapture e;
            return Device.GetNextPacket(out e) == GetPacketStatus.PacketRead ? e.GetPacket() : null;
        }

        public void CloseDevice()
        {
            Device.Close();
        }

        /// <summary>
        /// Exceptions from the device pass to the caller unchanged.
        /// </summary>
        public void SendPacket(byte[] frame)
        {
            try
            {
                Device.SendPacket(frame);
            } catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Polls the device until it gets a POWERLINK frame of at least 14 bytes that did not come
        /// from this tool's MAC, then returns it. Frames from any node are returned; Node only
        /// decides which node's SDO close or abort frames raise an exception. maxWait is in
        /// seconds, a Node of 0 means the configured node, and TimeoutException is thrown if
        /// nothing qualifies in time.
        /// </summary>
        public byte[] ReceivePacket(double maxWait = 15, byte Node = 0)
        {
            if (Node == 0)
            {
                Node = node;
            }
            DateTime start = DateTime.Now;
            RawCapture rawCapture = null;
            Byte[] macRawCapture = new byte[6];
            while (DateTime.Now - start < TimeSpan.FromSeconds(maxWait))
            {
                if ((rawCapture = GetNextPacket()) != null && rawCapture.Data.Length >= 14)
                {
                    // Bytes 6..11 of an Ethernet frame hold the source MAC.
                    Array.Copy(rawCapture.Data, 6, macRawCapture, 0, 6);
                    if (!macRawCapture.SequenceEqual(mac) && isPowerLinkFrame(rawCapture.Data))
                    {

                        try
                        {
                            // Returns false for ordinary frames and throws on a close or abort, so
                            // in those cases the caller receives the exception instead of the
                            // frame.
                            SDOCloseOrAbortResponseReceived(rawCapture.Data, Node);
                            return rawCapture.Data;
                        }
                        catch (Exception e)
                        {
                            throw;
                        }
                    }
                }
            }

            throw new TimeoutException("Did not receive any Powerlink frames. Make sure that the slave is still connected to the network");
        }

        /// <summary>
        /// Reads until one read returns nothing, which counts as a quiet network. If frames keep
        /// arriving for the whole maxWait seconds, it throws instead.
        /// </summary>
        public void FlushBuffer(double maxWait=5)
        {
            DateTime start = DateTime.Now;
            while (DateTime.Now - start < TimeSpan.FromSeconds(maxWait))
            {
                if (GetNextPacket() == null)
                {
                    return;
                }
            }
            throw new Exception("Unexpected traffic was detected on the network. Make sure that no other Managing Node is connected, and that there is no non-POWERLINK traffic on the network.");
        }

        /// <summary>
        /// The flush and the listening loop share one start time, so listening only gets whatever
        /// is left of sniffTime. For example, with sniffTime 2 and a flush that ends after 0.5 s,
        /// listening lasts 1.5 s; a flush that uses the full time leaves none, and the method
        /// returns false.
        /// </summary>
        public bool CheckTrafficOnNetwork(double sniffTime)
        {
            DateTime start = DateTime.Now;
            try
            {
                FlushBuffer(sniffTime);
            }
            catch (Exception e)
            {
                throw;
            }
            while (DateTime.Now - start < TimeSpan.FromSeconds(sniffTime))
            {
                if (GetNextPacket() != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks frames of message type 0x06 and service 0x05 from Node. Offsets: 14 is message
        /// type, 16 is source node, 17 is service id, the low two bits of 19 and 20 are the
        /// connection fields, and bit 0x40 of 24 is the abort flag. It returns false for anything
        /// else and throws in the two matching cases.
        /// </summary>
        public bool SDOCloseOrAbortResponseReceived(byte[] packet, byte Node)
        {
            if (packet.Length < 25)
            {
                return false;
            }
            byte MessageType = packet[14];
            byte sourceNode = packet[16];
            byte serviceID = packet[17];
            byte sendCon = (byte)(packet[19] & 0x03);
            byte receiveCon = (byte)(packet[20] & 0x03);
            byte AbortFrame = (byte)((packet[24] & 0x40) >> 6);

            // Both connection fields at 0 means the slave has closed the SDO connection.
            if (MessageType == 0x06 && sourceNode == Node && serviceID == 0x05 && sendCon == 0 && receiveCon == 0)
            {
                throw new Exception("The connection with the slave was closed. Please try again.");
            }

            // The abort code is read little-endian from offset 30 and only when the frame has at
            // least 34 bytes; a shorter abort frame falls through and returns false.
            if (MessageType == 0x06 && sourceNode == Node && serviceID == 0x05 && AbortFrame == 1 && packet.Length >= 34)
            {
                UInt32 abortCode = BitConverter.ToUInt32(packet, 30);
                throw new AbortException(abortCode,"The transfer was aborted of the slave. Make sure that the slave is working correctly.");
            }
            return false;
        }

        /// <summary>
        /// 0x88AB in bytes 12-13 is the POWERLINK EtherType.
        /// </summary>
        public Boolean isPowerLinkFrame(Byte[] data)
        {
            if (data.Length >= 14 && data[12] == 0x88 && data[13] == 0xAB)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Broadcasts an SoA asking the target for an IdentResponse and waits 0.3 s. On a match it
        /// returns the responder's source MAC as six hex pairs joined by colons. A timeout gives an
        /// empty string. A first frame that is not service 1 from the target throws.
        /// </summary>
        public string SendAndReceiveIdentRequest(byte ServiceTarget = 0)
        {
            Byte destination = 0xFF;
            Byte requestedServiceID = 0x1;
            Byte serviceTarget = ServiceTarget;
            Boolean enableAnnounce = false;
            Boolean enableReverse = false;
            byte[] MACAddr = new byte[6];

            if (ServiceTarget == 0)
            {
                serviceTarget = node;
            }

            SoAFrame ir = new SoAFrame(mac, destination, requestedServiceID, serviceTarget, enableAnnounce, enableReverse);
            // Drains pending traffic first so a stale frame is not taken as the reply.
            FlushBuffer();
            SendPacket(ir.GetFrame());
            byte[] packet;

            try
            {
                // Passes the raw argument; when it is 0, ReceivePacket substitutes node itself,
                // matching serviceTarget.
                packet = ReceivePacket(0.3, ServiceTarget);
            }
            catch (System.TimeoutException)
            {
                return string.Empty;
            }

            if (packet.Length > 17 && packet[16] == serviceTarget && packet[17] == 0x1)
            {
                Array.Copy(packet, 6, MACAddr, 0, 6);
                return BitConverter.ToString(MACAddr).Replace("-", ":");
            }
            else
            {
                throw new Exception("Unexpected traffic was detected on the network. Make sure that no other Managing Node is connected, and that there is no non-POWERLINK traffic on the network.");
            }

        }

        /// <summary>
        /// Requested service 0xFF invites Target to send an asynchronous frame. Callers pass 0xF0,
        /// their managingNodeID, just before sending their own ASnd frame, and the slave's id when
        /// they want the slave to answer.
        /// </summary>
        public void SendUnspecifiedInvite(byte ServiceTarget = 0)
        {
            Byte destination = 0xFF;
            Byte requestedServiceID = 0xFF;
            Byte Target = ServiceTarget;
            Boolean enableAnnounce = false;
            Boolean enableReverse = false;

            if (ServiceTarget == 0)
            {
                Target = node;
            }


            SoAFrame ui = new SoAFrame(mac, destination, requestedServiceID, Target, enableAnnounce, enableReverse);
            SendPacket(ui.GetFrame());
        }

        /// <summary>
        /// An SoA with no requested service and target 0; ReceiveXDDFile sends these in bursts
        /// before and after the reset.
        /// </summary>
        public void SendEmptySoA()
        {
            Byte destination = 0xFF;
            Byte targetNode = 0;
            Byte requestedServiceID = 0;
            Boolean enableAnnounce = false;
            Boolean enableReverse = false;
            SoAFrame es = new SoAFrame(mac, destination, requestedServiceID, targetNode, enableAnnounce, enableReverse);
            SendPacket(es.GetFrame());
        }


        public void SendNMTRequestInvite()
        {
            Byte destination = 0xFF;
            Byte requestedServiceID = 0x03;
            Byte target = 0xF0;
            Boolean enableAnnounce = false;
            Boolean enableReverse = false;


            SoAFrame I = new SoAFrame(mac, destination, requestedServiceID, target, enableAnnounce, enableReverse);
            SendPacket(I.GetFrame());
        }

        /// <summary>
        /// Broadcast ASnd with service id 4 and the single command byte 0x28; no reply is awaited.
        /// </summary>
        public void SendNMTResetNode()
        {
            Byte command = 0x28;
            byte[] payload = { command };
            ASndFrame rn = new ASndFrame(mac, 0xFF, 4, payload);
            SendPacket(rn.GetFrame());
        }

        /// <summary>
        /// Sends a StatusRequest and resends it after each frame until a frame of at least 20 bytes
        /// has a nonzero value in the low three bits of byte 19. It only ever returns true; failure
        /// comes as TimeoutException, either from the timeout check here or from ReceivePacket.
        /// timeout is in seconds and is checked only when a 20-byte-or-longer frame arrives with
        /// those bits clear.
        /// </summary>
        private bool SendAndReceiveStatusResponse(int timeout = 10, byte ServiceTar = 0)
        {
            
            if (ServiceTar == 0)
            {
                ServiceTar = node;
            }

            Byte[] packet;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            SendStatusRequest(ServiceTar, false, false);

            while (true)
            {

                packet = ReceivePacket(15, ServiceTar);



                if (packet.Length >= 20)
                {
                    if ((packet[19] & 0x7) > 0)
                    {
                        return true;
                    }
                    else if (sw.ElapsedMilliseconds >= timeout*1000)
                    {

                        throw new TimeoutException("Didn't receive StatusResponse within the timeout. Please check the slaves connection");

                    }
                }
                SendStatusRequest(ServiceTar, false, false);
                
            
            }
        }

        /// <summary>
        /// SoA requesting service 0x02, a status response, from the target; EA and ER become the
        /// announce and reverse flags.
        /// </summary>
        public void SendStatusRequest(byte ServiceTarget = 0, Boolean EA = false, Boolean ER = false)
        {
            Byte destination = 0xFF;
            Byte requestedServiceID = 0x02;
            Byte serviceTarget = ServiceTarget;

            if (ServiceTarget == 0)
            {
                serviceTarget = node;
            }

            SoAFrame sr = new SoAFrame(mac, destination, requestedServiceID, serviceTarget, EA, ER);
            SendPacket(sr.GetFrame());
        }

        /// <summary>
        /// Sends a sequence-layer close; createSeqLayer(close) also resets the local counters, so a
        /// later SDOInit starts again from 63 and 0.
        /// </summary>
        private void SDOCloseFrame(Byte Destination)
        {
            ASndFrame sc = new ASndFrame(mac, Destination, 5, createSeqLayer(false, false, false, true, false));
            Device.SendPacket(sc.GetFrame());
        }

        /// <summary>
        /// Opens an SDO connection to ServiceTarget, sends a hand-built read of index 0x1008
        /// subindex 0, and waits for a status response. Up to three times it then invites the slave
        /// and scans frames for a matching reply. On success it closes the connection and returns
        /// the decoded name; after three empty rounds it throws. The frame is built before SDOInit
        /// but sent after it.
        /// </summary>
        public string GetManufactDevName(byte ServiceTarget)
        {
            string DevName;
            Byte[] packet, seq;
            byte[] size = new byte[2];
            size[0] = 0x04;
            // Fixed sequence bytes rather than createSeqLayer output, so LastSeSeqNum is not
            // advanced. The send byte 0x06 is (1 << 2) | 2: send number 1 with connection bits 2.
            seq = new byte[4] { 0x02, 0x06, 0x00, 0x00 };
            // Command layer with transaction id 0x06 in byte 1, command 0x02 in byte 3, and size 4
            // in bytes 4-5, the same layout SDOReadByIndex uses.
            byte[] payloadCustomizable =  { 0x00, 0x06, 0x00, 0x02, size[0], size[1], 0x00, 0x00 };
            byte[] index = { 0x08, 0x10 };
            byte[] payload = new byte[16];
            Array.Copy(seq, 0, payload, 0, 4);
            Array.Copy(payloadCustomizable, 0, payload, 4, 8);
            Array.Copy(index, 0, payload, 12, 2);
            payload[14] = 0x00;
            payload[15] = 0x00;
            ASndFrame MaD = new ASndFrame(mac, ServiceTarget, 5, payload);
            SDOInit(ServiceTarget);
            SendUnspecifiedInvite(0xF0);
            Device.SendPacket(MaD.GetFrame());

            if (!SendAndReceiveStatusResponse(10, ServiceTarget))
            {
                throw new Exception("Did not recieve a status response from ManufactDevName request");
            }
            for (int i = 0; i < 3; i++)
            {
                SendUnspecifiedInvite(ServiceTarget);
                DevName = string.Empty;
                do
                {
                    try
                    {
                        packet = ReceivePacket(15, ServiceTarget);
                    }
                    catch (TimeoutException)
                    {
                        // A timeout ends only this round; the outer loop sends a new invite and
                        // tries again.
                        break;

                    }
                    
                    // With 6 and 6, the reply must carry 7 in byte 19 and 6 in byte 23.
                    DevName = ReceiveManufactDevNameResponse(packet, 6, 6);
                    
                } while (DevName.Equals(string.Empty));
                if (DevName.Equals(string.Empty))
                {
                    continue;
                }
                SDOCloseFrame(ServiceTarget);
                return DevName;
            }
            throw new System.Exception("Did not get response to ManufactDevName.");

        }

        /// <summary>
        /// Accepts a frame only if byte 19 equals SequenceNumber + 1, byte 23 equals TransactionID,
        /// and byte 24 is 0x80. It reads a little-endian size from bytes 26-27 and that many bytes
        /// from offset 30, drops one trailing NUL, and decodes UTF-8. For example, size 6 with
        /// bytes "Dev01" plus NUL gives "Dev01". A non-matching frame or an out-of-range size
        /// returns an empty string.
        /// </summary>
        public string ReceiveManufactDevNameResponse(byte[] data, int SequenceNumber, int TransactionID)
        {
            int Size;
            Byte[] MaD;

            string DevName = string.Empty;

            // With SequenceNumber 6 the expected byte 19 is 7, which is (1 << 2) | 3: slave send
            // number 1 with connection bits 3.
            if (data.Length >= 30 && data[19] == SequenceNumber + 1 && data[23] == TransactionID && data[24] == 0x80)
            {
                Size = data[27] << 8 | data[26];
                if (Size == 0 || Size > data.Length - 30)
                {
                    return DevName;
                }
                MaD = new byte[Size];
                Array.Copy(data, 30, MaD, 0, Size);
                if (MaD[Size - 1] == 0x00)
                {
                    MaD = new byte[Size - 1];
                    Array.Copy(data, 30, MaD, 0, Size - 1);
                }
                DevName = Encoding.UTF8.GetString(MaD);
            }
            return DevName;
        }

        /// <summary>
        /// Sends a read of index 0x05B0 subindex 0 with transaction id 0x07 and command byte 0x70,
        /// then returns the size from the reply. The sequence layer comes from createSeqLayer, so
        /// LastSeSeqNum advances by one.
        /// </summary>
        public int SendMaximumSegmentSizeRequest(byte ServiceTarget)
        {
            byte[] index = { 0xB0, 0x05 };
            byte[] reserved = new byte[2];
            byte[] size = new byte[2];
            size[0] = 0x04;
            byte[] seq = createSeqLayer(false, false, false, false, false);
            byte[] payloadCustomizable = { 0x00, 0x07, 0x00, 0x70, size[0], size[1], 0x00, 0x00 };
            byte[] payload = new byte[16];
            Array.Copy(seq, 0, payload, 0, 4);
            Array.Copy(payloadCustomizable, 0, payload, 4, 8);
            Array.Copy(index, 0, payload, 12, 2);
            Array.Copy(reserved, 0, payload, 14, 2);
            ASndFrame msr = new ASndFrame(mac, ServiceTarget, 5, payload);
            SendUnspecifiedInvite(0xF0);
            Device.SendPacket(msr.GetFrame());
            return ReceiveMaximumSegmentSizeResponse();
        }
        /// <summary>
        /// Falls back to 0x100 if no matching reply arrives. On success it records the peer's send
        /// sequence number (upper 6 bits of byte 19) so the next SDO frame is accepted in order.
        /// </summary>
        public int ReceiveMaximumSegmentSizeResponse()
        {
            byte[] packet;
            int segmentSize;
            int MSS = 0x100;

            if (!SendAndReceiveStatusResponse(10, node))
            {
                throw new Exception("Did not recieve a status response when trying to get MaximumSegmentSize.");
            }

            SendUnspecifiedInvite(node);
            // Skips frames until one of at least 32 bytes has 0x07 in byte 19, transaction id 0x07
            // in byte 23, and 0x80 in byte 24; a timeout or other exception returns the 0x100
            // default instead.
            do
            {
                try
                {
                    packet = ReceivePacket(15, node);
                }
                catch(Exception e)
                {
                    return MSS;
                }
                
            } while (!(packet.Length >= 32 && packet[19] == 0x07 && packet[23] == 0x07 && packet[24] == 0x80));
            // Little-endian 16-bit value from bytes 30-31; bytes 0x00, 0x01 give 256.
            segmentSize = packet[31] << 8 | packet[30];
            // 0x07 >> 2 gives 1, so receiveSDOFrame will next accept send number 2.
            LastReSeqNum = packet[19] >> 2;
            return segmentSize;
            
        }

        /// <summary>
        /// Sends bursts of empty SoAs, an NMT request invite and a reset, then repeats
        /// IdentRequests until the node answers. It opens SDO, queries the segment size, reads
        /// 0x1022 and then 0x1021 with progress, closes SDO, and returns the 0x1021 bytes as ASCII.
        /// The device is closed only at the end of this path.
        /// </summary>
        public string ReceiveXDDFile()
        {
            List<byte> xdd_out;
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendNMTRequestInvite();
            SendNMTResetNode();
            string MACResponse;
            // Repeats until a MAC comes back; each attempt waits 0.3 s inside
            // SendAndReceiveIdentRequest.
            do
            {
                SendEmptySoA();
                MACResponse = SendAndReceiveIdentRequest(node);
            } while (MACResponse == string.Empty);

            // Raises the event directly rather than through changevalue, so a handler must be
            // attached before this method is called.
            OnProgressUpdate(10, "Initializing");
            
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            SendEmptySoA();
            if (!SDOInit())
            {
                throw new Exception("SDO INIT FAILED");
            }
            // The returned size is not used here; the call matters for the sequence state it
            // updates.
            SendMaximumSegmentSizeRequest(node);

            
            try{
                // This result is replaced by the 0x1021 read below, but the read still advances
                // the transaction id and sequence counters. AbortException comes from
                // ReceivePacket when the slave sends an abort frame of 34 bytes or more.
                xdd_out = SDOReadByIndex(0x1022, 0, false);
            }catch(AbortException e){

                // Abort code 0x060A0000 gets its own message; any other code is shown as eight hex
                // digits, for example 0x06020000.
                if(e.abortCode == 0x060A0000){
                    throw new Exception("The CN does not support uploading XDD file");
                }else{
                    throw new Exception("SDO read of 0x1022 failed with abort code 0x"+e.abortCode.ToString("X8"));

                }
            }catch(Exception e){
                throw;
            }




            try{
                xdd_out = SDOReadByIndex(0x1021, 0, true);
            }catch(AbortException e){
                if(e.abortCode == 0x060A0000){
                    throw new Exception("The CN does not support uploading XDD file");
                }else
                {
                    throw new Exception("SDO read of 0x1021 failed with abort code 0x"+e.abortCode.ToString("X8"));
                }
            }catch (Exception e){
                throw;
            }
            SDOCloseFrame(node);

            // ASCIIEncoding replaces any byte above 0x7F with '?'.
            ASCIIEncoding out_text = new ASCIIEncoding();
            string newString = out_text.GetString(xdd_out.ToArray());
            OnProgressUpdate(100, "Transfer complete");
            CloseDevice();

            return newString;

        }


        /// <summary>
        /// Builds a 4-byte sequence layer and a 12-byte command layer for a read by index with
        /// command 0x02, and sends them. It polls status until a service-2 frame has RequestToSend
        /// 1, then collects the payload of each SDO frame from receiveSDOFrame. It keeps going
        /// while segmentation is 1 or 2. response and abort are fixed false, so byte 2 of the
        /// command layer is always 0.
        /// </summary>
        public List<byte> SDOReadByIndex(ushort inIndex, byte inSubIndex, bool reportProgress = false)
        {
            byte managingNodeID = 0xF0;
            List<byte> dataList = new List<byte>();

            // Wraps around, so 255 becomes 0.
            TransactionID = (TransactionID + 1) % 256;
            byte transactionId = (byte)TransactionID;

            bool response = false;
            bool abort = false;
            byte segmentation = 0x00;
            byte commandID = 0x02;
            ushort size = 0x04;

            byte[] sizeArray = BitConverter.GetBytes(size);
            // BitConverter uses machine byte order; on little-endian hosts 0x1021 becomes 0x21,
            // 0x10.
            byte[] indexBytes = BitConverter.GetBytes(inIndex);
            // Reserved
            byte res = 0x00;

            byte[] data = new byte[12];
            byte[] seq = createSeqLayer(false, false, false, false, false);

            data[0] = res;
            data[1] = transactionId;
            data[2] = (byte)(segmentation << 4);

            if (response)
            {
                data[2] |= 0x80;
            }
            if (abort)
            {
                data[2] |= 0x40;
            }

            data[3] = commandID;

            // Size of frame
            Array.Copy(sizeArray, 0, data, 4, 2);

            data[6] = res;
            data[7] = res;

            // Index
            Array.Copy(indexBytes, 0, data, 8, 2);

            // Subindex
            data[10] = inSubIndex;

            data[11] = res;

            byte[] readObjectSeq = new byte[seq.Length + data.Length];
            Array.Copy(seq, 0, readObjectSeq, 0, seq.Length);
            Array.Copy(data, 0, readObjectSeq, seq.Length, data.Length);

            SendUnspecifiedInvite(managingNodeID);
            ASndFrame rs = new ASndFrame(mac, node, 5, readObjectSeq);

            SendPacket(rs.GetFrame());

            byte[] packet;
            PowerLinkFrame pFrame;
            // There is no overall time limit; each poll waits up to 15 s in ReceivePacket, and
            // polls are 10 ms apart.
            while (true)
            {
                SendStatusRequest(node);
                packet = ReceivePacket(15, node);
                pFrame = new PowerLinkFrame(packet);

                if (pFrame.RequestedServiceID == 0x02 && pFrame.RequestToSend == 0x01)
                {
                    break;
                }
                Thread.Sleep(10);
            }

            try
            {
                pFrame = receiveSDOFrame();
            }
            catch (Exception e)
            {
                throw e;
            }


            foreach (var item in pFrame.SDOData)
            {
                dataList.Add(item);
            }
            int numberOfPackets = 0;
            double packetInterval;
            // Any other segmentation value ends the loop after that frame's data has already been
            // appended.
            while (pFrame.SDOSegmentation == 01 | pFrame.SDOSegmentation == 02)
            {

                if (reportProgress)
                {
                    numberOfPackets++;
                    // Integer division, so progress rises once every 5 frames; for example, frame
                    // 212 gives 42 and reports 52. The cap of 85 keeps reported values between 10
                    // and 95.
                    packetInterval = numberOfPackets/5;
                    if(packetInterval > 85.0)
                    {
                        packetInterval = 85.0;
                    }

                    OnProgressUpdate(10 + (int)packetInterval, "Transferring");
                }


                try
                {
                    pFrame = receiveSDOFrame();
                }
                catch (Exception e)
                {
                    throw e;
                }
                foreach (var item in pFrame.SDOData)
                {
                    dataList.Add(item);
                }
            }

            return dataList;
        }


        /// <summary>
        /// Requests status, invites the node, then reads frames and ignores any whose service is
        /// not 0x05. An abort flag throws. An in-order frame updates LastReCon and LastReSeqNum, is
        /// acknowledged if its connection bits are 3, and is returned. An out-of-order frame
        /// triggers an error frame, and reading continues.
        /// </summary>
        public PowerLinkFrame receiveSDOFrame()
        {
            byte managingNodeID = 0xF0;
            byte[] data;
            PowerLinkFrame pFrame;
            // The boolean result is ignored; a missing status response surfaces as
            // TimeoutException instead.
            SendAndReceiveStatusResponse(20, node);
            SendUnspecifiedInvite(node);
            while (true)
            {

                data = ReceivePacket(15, node);

                pFrame = new PowerLinkFrame(data);

                if (pFrame.RequestedServiceID == 0x05)
                {

                    if (pFrame.SDOAbort)
                    {
                        throw new Exception("ABORT");
                    }
                    else
                    {
                        // In order means exactly one past LastReSeqNum: 5 accepts 6, and 63
                        // accepts 0 after the wrap.
                        if (LastReSeqNum == pFrame.SendSequenceNumber - 1 || (LastReSeqNum == 63 && pFrame.SendSequenceNumber == 0))
                        {

                            LastReCon = pFrame.SendCon;
                            LastReSeqNum = pFrame.SendSequenceNumber;

                            if (LastReCon == 3)
                            {
                                SendUnspecifiedInvite(managingNodeID);

                                // The ack echoes LastReSeqNum and reuses the current send number
                                // without incrementing it.
                                ASndFrame rSDOframe = new ASndFrame(mac, node, 5, createSeqLayer(false, false, false, false, true));
                                SendPacket(rSDOframe.GetFrame());
                            }

                            return pFrame;
                        }
                        else
                        {
                            Console.Write("LastReSeqNum: {0}, PLF.SendSeqNum: {1}", LastReSeqNum, pFrame.SendSequenceNumber);

                            SendUnspecifiedInvite(managingNodeID);

                            // The error frame sets connection bits 3 in the receive byte and does
                            // not advance the own send number.
                            ASndFrame rSDOframe = new ASndFrame(mac, node, 5, createSeqLayer(false, true, false, false, false));
                            SendPacket(rSDOframe.GetFrame());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the two-step connection handshake. Each step sends an init frame, waits for a
        /// status response with RequestToSend 1, invites the slave, and reads until an SDO frame
        /// arrives. The first step must report connection bits 1 and the second 2. It returns false
        /// on any other state or on a non-service-2 status frame, and leaves LastReCon at 2 on
        /// success.
        /// </summary>
        public bool SDOInit(byte inNode = 0)
        {
            byte managingNodeID = 0xF0;
            byte[] packet;
            // With LastReCon 0 and the initial LastSeSeqNum 63, this gives send byte 0x01 (number
            // 0, bits 1) and receive byte 0x00.
            byte[] seq = createSeqLayer(true, false, false, false, false);
            byte serviceTarget;
            if (inNode == 0)
            {
                serviceTarget = node;
            }
            else
            {
                serviceTarget = inNode;
            }

            ASndFrame sdoframe = new ASndFrame(mac, serviceTarget, 5, seq);
            SendUnspecifiedInvite(managingNodeID);

            SendPacket(sdoframe.GetFrame());
            PowerLinkFrame sdoResponse;
            do
            {
                Thread.Sleep(100);
                SendStatusRequest(serviceTarget);
                packet = ReceivePacket(15, serviceTarget);
                sdoResponse = new PowerLinkFrame(packet);
                // ReceivePacket can return any node's frame, so any frame that is not a status
                // response ends the handshake with false.
                if (sdoResponse.RequestedServiceID != 0x02)
                {
                    return false;
                }
            } while (sdoResponse.RequestToSend != 0x01);



            SendUnspecifiedInvite(serviceTarget);
            do
            {
                packet = ReceivePacket(15, serviceTarget);

                sdoResponse = new PowerLinkFrame(packet);
            } while (sdoResponse.RequestedServiceID != 0x05);
            LastReCon = sdoResponse.SendCon;
            LastReSeqNum = sdoResponse.SendSequenceNumber;

            if (LastReCon != 1)
            {
                return false;
            }
            // LastReCon is now 1, so this builds send bits 2 with an unchanged send number and
            // receive byte (LastReSeqNum << 2) | 1. For example, with both numbers 0 the bytes are
            // send 0x02 and receive 0x01.
            seq = createSeqLayer(true, false, false, false, false);

            sdoframe = new ASndFrame(mac, serviceTarget, 5, seq);
            SendUnspecifiedInvite(managingNodeID);

            SendPacket(sdoframe.GetFrame());
            do
            {
                Thread.Sleep(100);
                SendStatusRequest(serviceTarget);
                packet = ReceivePacket(15, serviceTarget);
                sdoResponse = new PowerLinkFrame(packet);
                if (sdoResponse.RequestedServiceID != 0x02)
                {
                    return false;
                }
            } while (sdoResponse.RequestToSend != 0x01);

            SendUnspecifiedInvite(serviceTarget);
            do
            {
                packet = ReceivePacket(15, serviceTarget);

                sdoResponse = new PowerLinkFrame(packet);
            } while (sdoResponse.RequestedServiceID != 0x05);
            LastReCon = sdoResponse.SendCon;
            LastReSeqNum = sdoResponse.SendSequenceNumber;

            if (LastReCon != 2)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Returns [receive byte, send byte, 0, 0], where each byte is (number &lt;&lt; 2) |
        /// connection bits. Flags are tested in order and the first true one wins. Only init with
        /// LastReCon 0, reqAck, and the default branch increment LastSeSeqNum; close resets all
        /// three counters. Default example: LastSeSeqNum 1 and LastReSeqNum 1 give LastSeSeqNum 2,
        /// send 0x0A, receive 0x06.
        /// </summary>
        public byte[] createSeqLayer(bool init = false, bool error = false, bool reqAck = false, bool close = false, bool ack = false)
        {
            byte receiveSeqNum, sendSeqNum;
            byte reserved = 0x00;

            byte[] data = new byte[4];

            if (init)
            {
                if (LastReCon == 0)
                {
                    // Wraps modulo 64, so 63 becomes 0.
                    LastSeSeqNum = (LastSeSeqNum + 1) % 64;
                    sendSeqNum = (byte)(LastSeSeqNum << 2);
                    sendSeqNum |= 0x01;
                    receiveSeqNum = 0x00;

                }
                else
                {
                    sendSeqNum = (byte)(LastSeSeqNum << 2);
                    sendSeqNum |= 0x02;
                    receiveSeqNum = (byte)((LastReSeqNum << 2) | 0x01);
                }
            }
            else if (error)
            {
                sendSeqNum = (byte)((LastSeSeqNum << 2) | 0x02);
                receiveSeqNum = (byte)((LastReSeqNum << 2) | 0x03);
            }
            else if (reqAck)
            {
                LastSeSeqNum = (LastSeSeqNum + 1) % 64;
                sendSeqNum = (byte)((LastSeSeqNum << 2) | 0x03);
                receiveSeqNum = (byte)((LastReSeqNum << 2) | 0x02);
            }
            else if (close)
            {
                LastReCon = 0;
                LastReSeqNum = 0;
                LastSeSeqNum = 63;
                sendSeqNum = 0x00;
                receiveSeqNum = 0x00;
            }
            else if (ack)
            {
                sendSeqNum = (byte)((LastSeSeqNum << 2) | 0x02);
                receiveSeqNum = (byte)((LastReSeqNum << 2) | 0x02);
            }
            else
            {
                LastSeSeqNum = (LastSeSeqNum + 1) % 64;
                sendSeqNum = (byte)((LastSeSeqNum << 2) | 0x02);
                receiveSeqNum = (byte)((LastReSeqNum << 2) | 0x02);
            }

            data[0] = receiveSeqNum;
            data[1] = sendSeqNum;
            data[2] = reserved;
            data[3] = reserved;

            return data;

        }


        public delegate void ProgressUpdate(int value, string status);
        /// <summary>
        /// Receives 10 at initialization, 10 to 95 during the 0x1021 transfer, and 100 on
        /// completion.
        /// </summary>
        public event ProgressUpdate OnProgressUpdate;

        /// <summary>
        /// Raises OnProgressUpdate only when a handler is attached.
        /// </summary>
        public void changevalue(int value, string status){
            if(OnProgressUpdate != null)
                OnProgressUpdate(value,status);
        }
    }
}
