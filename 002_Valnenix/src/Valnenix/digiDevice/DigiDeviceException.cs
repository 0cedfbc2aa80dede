/*
 * Defines the device communication error types, all derived from DigiDeviceException so that
 * callers can catch them together. Most subclasses take fixed, localized text from the resources
 * when they are constructed. The connect and send failures also keep the underlying exception as
 * InnerException, and FirmwareFileException takes the caller's message instead.
 */
using System;

namespace Valnenix.digiDevice
{
    public class DigiDeviceException : Exception
    {
        public DigiDeviceException() : base()
        {
        }

        public DigiDeviceException(string message) : base(message)
        {
        }

        public DigiDeviceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AcknowledgeTimeoutException : DigiDeviceException
    {
        public AcknowledgeTimeoutException() : base(Properties.Resources.AcknowledgeTimeout)
        {
        }
    }

    public class ChecksumFailureException : DigiDeviceException
    {
        public ChecksumFailureException() : base(Properties.Resources.ChecksumFailure)
        {
        }
    }

    public class CommandNotRecognisedException : DigiDeviceException
    {
        public CommandNotRecognisedException() : base(Properties.Resources.CommandNotRecognised)
        {
        }
    }

    public class CommandReplyNotRecognisedException : DigiDeviceException
    {
        public CommandReplyNotRecognisedException() : base(Properties.Resources.CommandReplyNotRecognised)
        {
        }
    }

    /// <summary>
    /// Keeps the exception that stopped the connection as InnerException, under the fixed
    /// ConnectFailure text.
    /// </summary>
    public class ConnectFailureException : DigiDeviceException
    {
        public ConnectFailureException(Exception innerException)
            : base(Properties.Resources.ConnectFailure, innerException)
        {
        }
    }

    public class ConnectionClosedException : DigiDeviceException
    {
        public ConnectionClosedException() : base(Properties.Resources.ConnectionClosed)
        {
        }
    }

    public class FileSizeExceededException : DigiDeviceException
    {
        public FileSizeExceededException()
            : base(Properties.Resources.FileSizeExceeded)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown when a problem arises while touching the firmware file.
    /// </summary>
    public class FirmwareFileException : DigiDeviceException
    {
        public FirmwareFileException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The exception that is thrown when an attempt to write the file is made 
    /// but the memory is full.
    /// </summary>
    public class MemoryFullException : DigiDeviceException
    {
        /// <summary>
        /// Plain form with the fixed MemoryFull text and no figures.
        /// </summary>
        public MemoryFullException()
            : base(Properties.Resources.MemoryFull)
        {
        }

        /// <summary>
        /// Formats MemoryNearlyFull with the free block count and the number of blocks the file
        /// needs, computed in integer arithmetic as fileSize / 65,536 + 1. So 10 bytes give 1,
        /// 70,000 bytes give 2, and exactly 65,536 bytes also give 2.
        /// </summary>
        public MemoryFullException(int freeBlocks, long fileSize)
            : base(string.Format(Properties.Resources.MemoryNearlyFull, freeBlocks, fileSize / (64 * 1024) + 1))
        {
        }
    }

    public class SendFailureException : DigiDeviceException
    {
        /// <summary>
        /// Keeps the exception raised while sending as InnerException, under the fixed SendFailure
        /// text.
        /// </summary>
        public SendFailureException(Exception innerException)
            : base(Properties.Resources.SendFailure, innerException)
        {
        }
    }
}
