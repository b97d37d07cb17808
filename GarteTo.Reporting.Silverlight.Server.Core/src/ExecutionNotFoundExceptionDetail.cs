/*
 * Error detail that AbstractReportService builds for an ExecutionNotFoundException, so clients can
 * tell an expired execution from other errors by the detail's type alone.
 */
using System;
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class ExecutionNotFoundExceptionDetail : ExceptionDetailBase
    {
        public ExecutionNotFoundExceptionDetail(Exception exception)
            : base(exception) { }

        public ExecutionNotFoundExceptionDetail(Exception exception, ExceptionDetailBase innerException)
            : base(exception, innerException) { }
    }
}
