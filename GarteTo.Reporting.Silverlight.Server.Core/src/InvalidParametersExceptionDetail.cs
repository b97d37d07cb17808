/*
 * Serializable error detail for an InvalidParametersException; it adds nothing to
 * ExceptionDetailBase, so clients tell it apart only by its type.
 */
using System;

using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class InvalidParametersExceptionDetail : ExceptionDetailBase
    {
        public InvalidParametersExceptionDetail(Exception exception)
            : base(exception) { }

        public InvalidParametersExceptionDetail(Exception exception, ExceptionDetailBase innerException)
            : base(exception, innerException) { }
    }
}
