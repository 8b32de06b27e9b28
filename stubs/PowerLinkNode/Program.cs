// Stand-in for POWERLINK controlled nodes (CNs), the device this program talks to, which is not
// here. It answers on one adapter, for one or more node IDs, what the managing node sends:
// IdentRequest, StatusRequest, UnspecifiedInvite, NMTResetNode and SDO reads over ASnd.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpPcap;

namespace PowerLinkNode
{
    public static class Program
    {
        /// <summary>
        /// Arguments: the adapter name, then per node its ID, device name and XDD file path ("-"
        /// for a node that holds no XDD file).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 4 || (args.Length - 1) % 3 != 0)
            {
                Console.Error.WriteLine("usage: PowerLinkNode.exe ADAPTER (ID NAME XDD|-)...");
                return 2;
            }
            ILiveDevice device = CaptureDeviceList.Instance.FirstOrDefault(d => d.Name == args[0]);
            if (device == null)
            {
                Console.Error.WriteLine("No adapter named " + args[0]);
                return 2;
            }
            device.Open(DeviceModes.Promiscuous | DeviceModes.MaxResponsiveness, 10);
            var nodes = new List<Node>();
            for (int i = 1; i < args.Length; i += 3)
            {
                byte[] xdd = args[i + 2] == "-" ? null : File.ReadAllBytes(args[i + 2]);
                nodes.Add(new Node(byte.Parse(args[i]), args[i + 1], xdd, f => device.SendPacket(f)));
            }
            Console.WriteLine("Serving {0} node(s) on {1}", nodes.Count, args[0]);
            PacketCapture capture;
            while (true)
            {
                if (device.GetNextPacket(out capture) != GetPacketStatus.PacketRead)
                {
                    continue;
                }
                byte[] frame = capture.GetPacket().Data;
                // Only POWERLINK frames (EtherType 0x88AB) that none of our nodes sent.
                if (frame.Length < 24 || frame[12] != 0x88 || frame[13] != 0xAB || frame[6] == 0x02)
                {
                    continue;
                }
                foreach (Node node in nodes)
                {
                    node.Receive(frame);
                }
            }
        }
    }
}
