/*
 * An exception type that passes its message and optional inner cause straight to the base
 * Exception constructors.
 */
namespace FieldTech.Bll
{
    using System;

    public class CfServicesException : Exception
    {
        public CfServicesException() { }

        public CfServicesException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps a caught exception as the inner cause, so its stack trace stays available.
        /// </summary>
        public CfServicesException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
