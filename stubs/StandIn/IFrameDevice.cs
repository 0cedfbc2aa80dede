// Stand-in plumbing: the contract between the stand-in bus (USB HID, serial port) and the emulated devices.
using System;
using System.IO;

namespace StandIn
{
    // One emulated device behind the frame protocol of 002 Protocol.cs: 55 INS LENhi LENlo data CS.
    internal interface IFrameDevice
    {
        // frame: one complete request frame. Returns the complete reply frame (55 INS len data cs), or null for none.
        byte[] Process(byte[] frame);

        // Set true by Process when the device must drop off the bus after this reply; the bus takes it off, waits
        // about 1.5 s, plugs the same object back under the same entry and sets it false again.
        bool RestartPending { get; set; }
    }

    // What both emulated devices do with a frame before their own commands: the frame checks and the failure reply
    // when one of the device's files cannot be read or written.
    internal abstract class FrameDevice : IFrameDevice
    {
        public bool RestartPending { get; set; }

        public byte[] Process(byte[] frame)
        {
            byte ins;
            byte[] data;
            byte[] error = Frames.Parse(frame, out ins, out data);
            if (error != null)
                return error;

            try {
                return Execute(ins, data);
            } catch (IOException) {
                return Frames.Failure();
            } catch (UnauthorizedAccessException) {
                return Frames.Failure();
            }
        }

        protected abstract byte[] Execute(byte ins, byte[] data);
    }
}
