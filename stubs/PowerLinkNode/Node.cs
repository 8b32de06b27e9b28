// Part of the stand-in for POWERLINK controlled nodes: one node, its object dictionary and its
// SDO connection.
using System;
using System.Text;

namespace PowerLinkNode
{
    /// <summary>
    /// One controlled node. It holds at most one frame to send; a StatusRequest reports it with
    /// RequestToSend 1 and an UnspecifiedInvite for the node sends it.
    /// </summary>
    public class Node
    {
        private const byte ManagingNode = 0xF0;
        /// <summary>Largest command-layer payload this node sends in one segment.</summary>
        private const int MaxSegmentSize = 1456;
        private const uint AbortObjectMissing = 0x06020000;
        private const uint AbortCommandUnknown = 0x05040001;

        private readonly byte id;
        private readonly byte[] mac;
        private readonly string name;
        private readonly byte[] xdd;
        private readonly Action<byte[]> send;

        private byte[] held;
        private int connection;
        private int sendSequence;
        private int peerSequence;
        private int segmentSize = MaxSegmentSize;
        private byte[] transfer;
        private int transferOffset;
        private byte transferTransaction;
        private byte transferCommand;

        public Node(byte id, string name, byte[] xdd, Action<byte[]> send)
        {
            this.id = id;
            this.mac = new byte[] { 0x02, 0x00, 0x00, 0x00, 0x00, id };
            this.name = name;
            this.xdd = xdd;
            this.send = send;
        }

        public void Receive(byte[] frame)
        {
            if (frame[14] == 0x05)
            {
                ReceiveSoA(frame[20], frame[21]);
            }
            else if (frame[14] == 0x06 && frame[17] == 0x04 && frame[18] == 0x28 && (frame[15] == id || frame[15] == 0xFF))
            {
                Reset();
            }
            else if (frame[14] == 0x06 && frame[17] == 0x05 && frame[15] == id && frame.Length >= 30)
            {
                ReceiveSdo(frame);
            }
        }

        private void ReceiveSoA(byte service, byte target)
        {
            if (target != id)
            {
                return;
            }
            if (service == 0x01)
            {
                // IdentResponse; the managing node reads only the sender's MAC and node ID.
                send(Frame(0x01, new byte[46]));
            }
            else if (service == 0x02)
            {
                // StatusResponse: 72 bytes, RequestToSend in the low 3 bits of byte 19, NMT state
                // PreOperational2 in byte 20.
                byte[] status = new byte[54];
                status[1] = (byte)(held != null ? 1 : 0);
                status[2] = 0x5D;
                send(Frame(0x02, status));
            }
            else if (service == 0xFF && held != null)
            {
                send(held);
                held = null;
                if (transfer != null)
                {
                    NextSegment();
                }
            }
        }

        private void Reset()
        {
            held = null;
            transfer = null;
            connection = 0;
            sendSequence = 0;
            segmentSize = MaxSegmentSize;
        }

        /// <summary>
        /// Sequence layer at bytes 18 and 19 (number in the upper 6 bits, connection in the low
        /// 2), command layer from byte 22.
        /// </summary>
        private void ReceiveSdo(byte[] frame)
        {
            int receiveCon = frame[18] & 0x03;
            int sendCon = frame[19] & 0x03;
            peerSequence = frame[19] >> 2;
            if (frame[18] == 0 && frame[19] == 0)
            {
                Reset();
            }
            else if (sendCon == 1)
            {
                connection = 1;
                sendSequence = 0;
                held = Sdo(1, null);
            }
            else if (sendCon == 2 && receiveCon == 1 && connection == 1)
            {
                connection = 2;
                held = Sdo(2, null);
            }
            else if (connection == 2 && frame[25] != 0)
            {
                Command(frame[23], frame[25], frame);
            }
        }

        private void Command(byte transaction, byte command, byte[] frame)
        {
            if (command == 0x70)
            {
                segmentSize = Math.Min(MaxSegmentSize, frame[30] | frame[31] << 8);
                held = Response(transaction, command, 0, BitConverter.GetBytes((uint)segmentSize));
                return;
            }
            int index = frame[30] | frame[31] << 8;
            byte subIndex = frame[32];
            byte[] value = null;
            if (command == 0x02 && subIndex == 0)
            {
                if (index == 0x1008)
                {
                    value = Encoding.UTF8.GetBytes(name);
                }
                else if (index == 0x1022 && xdd != null)
                {
                    // Format of the stored device description: 0, a plain XDD file.
                    value = new byte[2];
                }
                else if (index == 0x1021)
                {
                    value = xdd;
                }
            }
            if (value == null)
            {
                uint code = command == 0x02 ? AbortObjectMissing : AbortCommandUnknown;
                held = Response(transaction, command, 0x40, BitConverter.GetBytes(code));
            }
            else if (value.Length <= segmentSize)
            {
                held = Response(transaction, command, 0, value);
            }
            else
            {
                transfer = value;
                transferTransaction = transaction;
                transferCommand = command;
                byte[] first = new byte[segmentSize];
                BitConverter.GetBytes(value.Length).CopyTo(first, 0);
                Array.Copy(value, 0, first, 4, segmentSize - 4);
                transferOffset = segmentSize - 4;
                held = Response(transaction, command, 0x10, first);
            }
        }

        /// <summary>
        /// Prepares the next segment of a running transfer: 0x20 for a middle one, 0x30 for the
        /// last.
        /// </summary>
        private void NextSegment()
        {
            int length = Math.Min(segmentSize, transfer.Length - transferOffset);
            byte[] segment = new byte[length];
            Array.Copy(transfer, transferOffset, segment, 0, length);
            transferOffset += length;
            byte segmentation = (byte)(transferOffset == transfer.Length ? 0x30 : 0x20);
            held = Response(transferTransaction, transferCommand, segmentation, segment);
            if (transferOffset == transfer.Length)
            {
                transfer = null;
            }
        }

        /// <summary>
        /// A command-layer response: flags 0x80 (response) with the segmentation or abort bits,
        /// the segment size at bytes 26-27 and the data from byte 30.
        /// </summary>
        private byte[] Response(byte transaction, byte command, byte flags, byte[] data)
        {
            byte[] layer = new byte[8 + data.Length];
            layer[1] = transaction;
            layer[2] = (byte)(0x80 | flags);
            layer[3] = command;
            layer[4] = (byte)data.Length;
            layer[5] = (byte)(data.Length >> 8);
            data.CopyTo(layer, 8);
            sendSequence = (sendSequence + 1) % 64;
            return Sdo(3, layer);
        }

        /// <summary>
        /// An SDO frame: our receive number and connection, then our send number and connection.
        /// </summary>
        private byte[] Sdo(int sendCon, byte[] command)
        {
            int receiveCon = sendCon == 3 ? 2 : sendCon;
            byte[] payload = new byte[4 + (command == null ? 0 : command.Length)];
            payload[0] = (byte)(peerSequence << 2 | receiveCon);
            payload[1] = (byte)(sendSequence << 2 | sendCon);
            if (command != null)
            {
                command.CopyTo(payload, 4);
            }
            return Frame(0x05, payload);
        }

        /// <summary>
        /// An ASnd frame from this node to the managing node, padded to 60 bytes.
        /// </summary>
        private byte[] Frame(byte service, byte[] payload)
        {
            byte[] frame = new byte[Math.Max(60, 18 + payload.Length)];
            byte[] asndMac = { 0x01, 0x11, 0x1E, 0x00, 0x00, 0x04 };
            asndMac.CopyTo(frame, 0);
            mac.CopyTo(frame, 6);
            frame[12] = 0x88;
            frame[13] = 0xAB;
            frame[14] = 0x06;
            frame[15] = ManagingNode;
            frame[16] = id;
            frame[17] = service;
            payload.CopyTo(frame, 18);
            return frame;
        }
    }
}
