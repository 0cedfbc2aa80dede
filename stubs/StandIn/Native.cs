// Stand-in plumbing: the few libc calls behind the pseudo-terminals that stand in for USB HID devices and for a
// serial port (posix_openpt, termios raw mode, poll, read, write, tcflush, readlink).
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace StandIn
{
    internal static class Libc
    {
        public const int O_RDWR = 2, O_NOCTTY = 0x100, O_CLOEXEC = 0x80000;
        public const int TCSANOW = 0, TCIFLUSH = 0;
        public const short POLLIN = 1, POLLOUT = 4;
        // struct termios (glibc, Linux): four flag words, c_line, then c_cc; VTIME 5 and VMIN 6 on x86-64 and arm64.
        public const int TermiosSize = 256, CcOffset = 17, VTIME = 5, VMIN = 6;

        [StructLayout(LayoutKind.Sequential)]
        public struct PollFd { public int fd; public short events; public short revents; }

        [DllImport("libc", SetLastError = true)] public static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] public static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] public static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] public static extern int ptsname_r(int fd, byte[] buf, IntPtr buflen);
        [DllImport("libc", SetLastError = true)] public static extern int open(byte[] path, int flags);
        [DllImport("libc", SetLastError = true)] public static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] public static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] public static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] public static extern int poll([In, Out] PollFd[] fds, IntPtr nfds, int timeout);
        [DllImport("libc", SetLastError = true)] public static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] public static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] public static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] public static extern int tcflush(int fd, int queue);
        [DllImport("libc", SetLastError = true)] public static extern IntPtr readlink(byte[] path, byte[] buf, IntPtr size);

        public static byte[] Path(string path)
        {
            return Encoding.UTF8.GetBytes(path + "\0");
        }

        public static void MakeRaw(int fd)
        {
            byte[] termios = new byte[TermiosSize];
            if (tcgetattr(fd, termios) != 0)
                throw new InvalidOperationException("tcgetattr: errno " + Marshal.GetLastWin32Error());
            cfmakeraw(termios);
            termios[CcOffset + VMIN] = 1;
            termios[CcOffset + VTIME] = 0;
            if (tcsetattr(fd, TCSANOW, termios) != 0)
                throw new InvalidOperationException("tcsetattr: errno " + Marshal.GetLastWin32Error());
        }

        // The file a descriptor of this process names (/proc/self/fd/N), or null.
        public static string FdTarget(long fd)
        {
            byte[] buf = new byte[4096];
            long n = (long)readlink(Path("/proc/self/fd/" + fd), buf, (IntPtr)buf.Length);
            return n > 0 ? Encoding.UTF8.GetString(buf, 0, (int)n) : null;
        }

        // Waits up to timeout ms for fd to be ready for events; true when it is (or has hung up / failed).
        public static bool Wait(int fd, short events, int timeout)
        {
            PollFd[] fds = { new PollFd { fd = fd, events = events } };
            return poll(fds, (IntPtr)1, timeout) > 0;
        }
    }

    // One pseudo-terminal in raw mode. The device side keeps the master and one descriptor of the slave (so that the
    // pair stays up while the program has no handle open); the program opens SlaveName.
    internal sealed class Pty : IDisposable
    {
        public int Master { get; private set; }
        public string SlaveName { get; private set; }
        private int slave;

        public Pty()
        {
            Master = Libc.posix_openpt(Libc.O_RDWR | Libc.O_NOCTTY | Libc.O_CLOEXEC);
            if (Master < 0)
                throw new InvalidOperationException("posix_openpt: errno " + Marshal.GetLastWin32Error());
            byte[] name = new byte[256];
            if (Libc.grantpt(Master) != 0 || Libc.unlockpt(Master) != 0 || Libc.ptsname_r(Master, name, (IntPtr)name.Length) != 0)
                throw new InvalidOperationException("pty setup: errno " + Marshal.GetLastWin32Error());
            SlaveName = Encoding.UTF8.GetString(name, 0, Array.IndexOf(name, (byte)0));
            slave = Libc.open(Libc.Path(SlaveName), Libc.O_RDWR | Libc.O_NOCTTY | Libc.O_CLOEXEC);
            if (slave < 0)
                throw new InvalidOperationException("open " + SlaveName + ": errno " + Marshal.GetLastWin32Error());
            Libc.MakeRaw(slave);
            Libc.MakeRaw(Master);
        }

        // Reads what is there (blocking until something is); 0 when the slave side is gone.
        public int Read(byte[] buffer)
        {
            long n = (long)Libc.read(Master, buffer, (IntPtr)buffer.Length);
            return n > 0 ? (int)n : 0;
        }

        // Writes all of data; returns false when the other side takes nothing within timeout ms.
        public bool Write(byte[] data, int timeout)
        {
            int done = 0;
            while (done < data.Length)
            {
                if (!Libc.Wait(Master, Libc.POLLOUT, timeout))
                    return false;
                byte[] rest = done == 0 ? data : Sub(data, done, data.Length - done);
                long n = (long)Libc.write(Master, rest, (IntPtr)rest.Length);
                if (n <= 0)
                    return false;
                done += (int)n;
            }
            return true;
        }

        public static byte[] Sub(byte[] data, int offset, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, offset, part, 0, count);
            return part;
        }

        public void Dispose()
        {
            if (Master >= 0) { Libc.close(slave); Libc.close(Master); Master = -1; }
        }
    }
}
