/*
 * Exception created by ExceptionBuilder.ExecutionOutOfCache for an execution no longer in cache;
 * the protected constructor restores it during runtime deserialization, matching the Serializable
 * attribute.
 */
using System;

using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    public class ExecutionOutOfCacheException : Exception
    {
        public ExecutionOutOfCacheException() { }
        public ExecutionOutOfCacheException(string message) : base(message) { }
        public ExecutionOutOfCacheException(string message, Exception inner) : base(message, inner) { }
        protected ExecutionOutOfCacheException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
