using System;

namespace Valnenix.Files
{
    /// <summary>
    /// base exception for the valnenix.files classes
    /// </summary>
    public class TachoFileException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the TachoFileException class.
        /// </summary>
        public TachoFileException()
            : base()
        { }

        /// <summary>
        /// Initializes a new instance of the TachoFileException class with
        /// a specified error message.
        /// </summary>
        public TachoFileException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the TachoFileException class with
        /// a specified error message and a reference to the inner exception that
        /// is the cause of this exception.
        /// </summary>
        public TachoFileException(string message, Exception innerException)
            : base(message, innerException)
        { }

    }

    /// <summary>
    /// Exception relating to failing to open and process
    /// the either a driver or vehicle file
    /// </summary>
    public class ReadFileException : TachoFileException
    {
        /// <summary>
        /// Initializes a new instance of the ReadFileException class with
        /// a specified error message and a reference to the inner exception that
        /// is the cause of this exception.
        /// </summary>
        public ReadFileException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

}
