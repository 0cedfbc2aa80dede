// Stand-in program. `StandIn.exe serial-device <serial> <folder>` stands in for a download device (digivu/digidl)
// on a serial port: it opens a pseudo-terminal, prints the path to give the program as its serial port
// (Settings.UseSerialPort) on one line, and serves a DownloadDevice over the raw byte stream until it is killed.
// The same assembly is the managed half of the Windows stand-in (WinApi, loaded by libwinapi.so).
using System;
using System.Threading;

namespace StandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "serial-device")
            {
                ServeSerial(args[1], args[2]);
                return 0;
            }
            Console.Error.WriteLine("usage: mono StandIn.exe serial-device <serial> <folder>");
            return 2;
        }

        private static void ServeSerial(string serial, string folder)
        {
            IFrameDevice device = new DownloadDevice(serial, folder);
            Pty pty = new Pty();
            Console.Out.WriteLine(pty.SlaveName);
            Console.Out.Flush();
            FrameAssembler frames = new FrameAssembler();
            byte[] buffer = new byte[4096];
            while (true)
            {
                if (!Libc.Wait(pty.Master, Libc.POLLIN, 1000))
                    continue;
                frames.Add(buffer, 0, pty.Read(buffer));
                byte[] frame;
                while ((frame = frames.Next()) != null)
                {
                    byte[] reply = FrameAssembler.Process(device, frame);
                    if (reply != null && !pty.Write(reply, 2000))
                        Bus.Log("serial reply not taken, dropped");
                    if (device.RestartPending)
                    {
                        // The device drops the link for a moment: whatever arrives meanwhile is lost.
                        Thread.Sleep(1500);
                        Libc.tcflush(pty.Master, Libc.TCIFLUSH);
                        frames = new FrameAssembler();
                        device.RestartPending = false;
                        break;
                    }
                }
            }
        }
    }
}
