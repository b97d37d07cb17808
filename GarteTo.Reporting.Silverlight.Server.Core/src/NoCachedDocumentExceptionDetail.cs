/*
 * Error detail that AbstractReportService.HandleError builds for a NoCachedDocumentException,
 * including the one GetExecutionCacheObject reports on a cache miss.
 */
using System;
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class NoCachedDocumentExceptionDetail : ExceptionDetailBase
    {
        public NoCachedDocumentExceptionDetail(Exception exception)
            : base(exception) { }

        public NoCachedDocumentExceptionDetail(Exception exception, ExceptionDetailBase innerException)
            : base(exception, innerException) { }
    }
}
