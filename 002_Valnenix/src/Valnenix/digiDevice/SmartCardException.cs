/*
 * Defines smart card errors as a hierarchy separate from DigiDeviceException and rooted directly
 * at Exception, so catching one base type does not catch the other. Each subclass takes its
 * message from the localized resources when constructed, except CardReadingException, which takes
 * the caller's text.
 */
using System;

using Properties = Valnenix.digiDevice.Properties;

namespace Valnenix.digiDevice
{
    public class SmartCardException : Exception
    {
        public SmartCardException() : base() {}
        public SmartCardException(string message) : base(message) { }
        public SmartCardException(string message, Exception innerException) :
            base(message, innerException) { }
    }

    public class ReaderNotFoundException : SmartCardException
    {
        public ReaderNotFoundException() : base(Properties.Resources.ReaderNotFound) { }
    }

    public class CardRemovedException : SmartCardException
    {
        public CardRemovedException() : base(Properties.Resources.CardRemoved) { }
    }

    public class CardReadingException : SmartCardException
    {
        public CardReadingException(string message) : base(message) { }
    }

    public class ProtocolMismatchException : SmartCardException
    {
        public ProtocolMismatchException() :
            base(Properties.Resources.ProtocolMismatch) { }
    }

    public class UnresponsiveCardException : SmartCardException
    {
        public UnresponsiveCardException() :
            base(Properties.Resources.UnresponsiveCard) { }
    }
}
