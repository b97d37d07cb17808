/*
 * Serializable error detail returned to clients: the message and a chain of inner details. The
 * constructor reads exception.Message, so a null exception throws NullReferenceException.
 */
using System;
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class ExceptionDetailBase
    {
        public ExceptionDetailBase(Exception exception)
            : this(exception, null) { }

        public ExceptionDetailBase(Exception exception, ExceptionDetailBase innerException)
        {
            Exception = exception;
            Message = exception.Message;
            InnerException = innerException;
        }

        [DataMember]
        public ExceptionDetailBase InnerException { get; set; }

        [DataMember]
        public string Message { get; private set; }

        /// <summary>
        /// Not a DataMember, so the exception object stays on the server and only Message and
        /// InnerException are sent.
        /// </summary>
        public Exception Exception { get; private set; }
    }
}
