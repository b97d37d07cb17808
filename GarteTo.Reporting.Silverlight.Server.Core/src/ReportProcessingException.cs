/*
 * Exception ExceptionBuilder creates from a SOAP fault, carrying the processing message cut out of
 * it.
 */
using System;


namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    public class ReportProcessingException : Exception
    {
        public ReportProcessingException() { }
        public ReportProcessingException(string message) : base(message) { }
    }
}
