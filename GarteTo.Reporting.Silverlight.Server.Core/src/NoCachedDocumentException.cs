/*
 * Raised when a document or execution is no longer cached, by ExceptionBuilder.DocumentOutOfCache
 * and AbstractReportService.GetExecutionCacheObject; the protected constructor supports runtime
 * deserialization.
 */
using System;

using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    public class NoCachedDocumentException : Exception
    {
        public NoCachedDocumentException() { }
        public NoCachedDocumentException(string message) : base(message) { }
        public NoCachedDocumentException(string message, Exception inner) : base(message, inner) { }
        protected NoCachedDocumentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
