/*
 * Holds connection defaults: the language taken from the current thread's UI culture when the
 * object is made, request timeouts of 2 for HID and serial port and 80 for smart card, and no
 * serial port chosen (null). Only this assembly can create it.
 */
using System.Globalization;
using System.Threading;

namespace Valnenix.digiDevice
{
    public class Settings
    {
        internal Settings()
        {
            this.Language = Thread.CurrentThread.CurrentUICulture;
            this.HIDDefaultRequestTimeout = 2;
            this.SerialPortDefaultRequestTimeout = 2;
            this.SmartCardRequestTimeout = 80;
            this.UseSerialPort = null;
        }

        public CultureInfo Language { get; set; }
        public int HIDDefaultRequestTimeout { get; set; }
        public int SerialPortDefaultRequestTimeout { get; set; }
        public int SmartCardRequestTimeout { get; set; }
        public string UseSerialPort { get; set; }
    }
}
