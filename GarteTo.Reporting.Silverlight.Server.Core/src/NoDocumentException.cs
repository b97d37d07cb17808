/*
 * Raised by ExceptionBuilder.DocumentNotFound when a requested report does not exist, with the
 * standard constructors including the protected one for deserialization.
 */
using System;

using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    public class NoDocumentException : Exception
    {
        public NoDocumentException() { }
        public NoDocumentException(string message) : base(message) { }
        public NoDocumentException(string message, Exception inner) : base(message, inner) { }
        protected NoDocumentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
