/*
 * Event argument types for device, card reader, card-read and file-transfer notifications, each
 * holding the values passed to its constructor.
 */
using System;

namespace Valnenix.digiDevice
{
    /// <summary>
    /// Devices raises this once per low-battery episode, with the device taken from its table.
    /// </summary>
    public class BatteryLowEventArgs : EventArgs
    {
        public BatteryLowEventArgs(Device device)
        {
            this.Device = device;
        }

        public Device Device { get; private set; }

    }

    public class CardReaderConnectionEventArgs : EventArgs
    {
        public CardReaderConnectionEventArgs(CardReader cardReader)
        {
            this.CardReader = cardReader;
        }

        public CardReader CardReader { get; private set; }
    }

    /// <summary>
    /// Status, Maximum and Value have internal setters, so the library can update one instance as a
    /// read proceeds; Minimum stays as constructed.
    /// </summary>
    public class CardReadProgressEventArgs : EventArgs
    {
        public CardReadProgressEventArgs(string status, int minimum, int maximum, int value)
        {
            Status = status;
            Minimum = minimum;
            Maximum = maximum;
            Value = value;
        }

        public string Status { get; internal set; }

        public int Minimum { get; private set; }

        public int Maximum { get; internal set; }

        public int Value { get; internal set; }
    }

    /// <summary>
    /// Holds the array passed in, not a copy.
    /// </summary>
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(byte[] data)
        {
            this.Data = data;
        }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// Devices uses this for both the connected and the disconnected events.
    /// </summary>
    public class DeviceConnectionEventArgs : EventArgs
    {
        public DeviceConnectionEventArgs(Device device)
        {
            this.Device = device;
        }

        public Device Device
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Unlike CardReadProgressEventArgs, all three values are fixed at construction.
    /// </summary>
    public class FileProgressEventArgs : EventArgs
    {
        public FileProgressEventArgs(int minimum, int maximum, int value)
        {
            Minimum = minimum;
            Maximum = maximum;
            Value = value;
        }

        public int Maximum
        {
            get;
            private set;
        }
        
        public int Minimum
        {
            get;
            private set;
        }

        public int Value
        {
            get;
            private set;
        }

    }

}
