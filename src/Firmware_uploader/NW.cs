using System;
using System.Collections.Generic;
using SharpPcap;
using SharpPcap.LibPcap;



namespace Firmware_uploader
{
    public class NW
    {
        /// <summary>
        /// Entry i of the returned list describes CaptureDeviceList.Instance[i], which is the index
        /// GetAndOpenDevice expects.
        /// </summary>
        public static List<string> GetNetworkNames()
        {
            List<string> result = new List<string>();
            CaptureDeviceList devices = CaptureDeviceList.Instance;
            
            foreach (ICaptureDevice dev in devices)
            {
                Console.WriteLine(dev.ToString());
            }
            

            int idx;
            string devString;
            foreach (ICaptureDevice dev in devices)
            {
                
                devString = dev.ToString();
                if (devString.IndexOf("FriendlyName: ") != -1)
                {
                    idx = devString.IndexOf("FriendlyName: ") + "FriendlyName: ".Length;
                }
                else if (devString.IndexOf("Description: ") != -1)
                {
                    idx = devString.IndexOf("Description: ") + "Description: ".Length;
                }
                else
                {
                    idx = 0;
                }
                    
                // The name is the text after the label up to the next newline, so entries follow
                // the layout of the device's ToString output.
                devString = devString.Substring(idx);
                idx = devString.IndexOf("\n");
                devString = devString.Substring(0, idx);

                result.Add(devString);
            }
            return result;
        }


        public static ILiveDevice GetAndOpenDevice(int index)
        {
            CaptureDeviceList devices = CaptureDeviceList.Instance;
            // Read timeout in milliseconds. Without traffic a read returns once SharpPcap's own
            // wait for the adapter (half a second) has passed.
            int readTimeout = 50;
            // The index is taken in the same order as the names from GetNetworkNames.
            ILiveDevice dev = devices[index];
            //Open the device
            dev.Open(DeviceModes.Promiscuous, readTimeout);
            // Non-blocking, so a read that libpcap cannot serve returns instead of waiting for a
            // packet.
            ((LibPcapLiveDevice)dev).NonBlockingMode = true;
            return dev;
        }
    }
}
