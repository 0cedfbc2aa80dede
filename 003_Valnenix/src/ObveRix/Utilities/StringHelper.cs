using System;
using System.Resources;

namespace ObveRix.Utilities
{
    /// <summary>
    /// Class that provides utility functions for management of string variables, based on C# syntax
    /// </summary>
    internal sealed class StringHelper
    {
        #region Public Methods: Convert Functions

        /// <summary>
        /// Returns at most the first length characters; a value shorter than length comes back
        /// whole instead of throwing, so "abc" with length 5 gives "abc".
        /// </summary>
        public static String Left(String value, Int32 length)
        {
            length = Math.Min(value.Length, length);

            return value.Substring(0, length);
        }
        #endregion
    }
}
