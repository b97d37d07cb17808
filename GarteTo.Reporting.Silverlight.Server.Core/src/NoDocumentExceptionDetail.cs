/*
 * Serializable detail type for a NoDocumentException; it adds no fields to ExceptionDetailBase and
 * is distinguished only by its type.
 */
using System;
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class NoDocumentExceptionDetail : ExceptionDetailBase
    {
        public NoDocumentExceptionDetail(Exception exception)
            : base(exception) { }

        public NoDocumentExceptionDetail(Exception exception, ExceptionDetailBase innerException)
            : base(exception, innerException) { }
    }
}
