/*
 * Detail that AbstractReportService builds for a ReportProcessingException, such as a data
 * provider or parameter type error cut out of a SOAP fault.
 */
using System;

using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class ProcessingExceptionDetail : ExceptionDetailBase
    {
        public ProcessingExceptionDetail(Exception exception) 
            : base(exception) { }

        public ProcessingExceptionDetail(Exception exception, ExceptionDetailBase innerException)
            : base(exception, innerException) { }
    }
}
