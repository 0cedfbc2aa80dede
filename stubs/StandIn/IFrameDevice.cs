// Stand-in plumbing: the contract between the stand-in bus (USB HID, serial port) and the emulated devices.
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
}
