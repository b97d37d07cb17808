/*
 * Exception type for invalid report parameter values; it carries only a message.
 */
using System;


namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    public class InvalidParametersException : Exception
    {
        public InvalidParametersException() { }
        public InvalidParametersException(string message) : base(message) { }
    }
}
