/*
 * Exception that ExceptionBuilder creates when a SOAP fault says the report execution was not
 * found.
 */
using System;


namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    public class ExecutionNotFoundException : Exception
    {
        public ExecutionNotFoundException() { }
        public ExecutionNotFoundException(string message) : base(message) { }
    }
}
