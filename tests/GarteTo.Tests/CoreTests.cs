/*
 * Checks how ExceptionBuilder.GetConcreteException turns report server SOAP faults into the
 * viewer's own exception types. Each case wraps a message in a SoapException with an empty fault
 * code, then asserts the resulting type, its message, or that the same object comes back.
 */
using System;
using System.Web.Services.Protocols;
using System.Xml;
using GarteTo.Reporting.Silverlight.Server.Core;
using Xunit;

namespace GarteTo.Tests
{
    public class CoreTests
    {
        private static Exception Concrete(string message)
        {
            return ExceptionBuilder.GetConcreteException(new SoapException(message, XmlQualifiedName.Empty));
        }

        [Fact]
        public void TheReportServersFaultsBecomeTheViewersExceptions()
        {
            // Text after " ---> " that names a known server exception type selects the matching
            // local type.
            Assert.IsType<ExecutionNotFoundException>(Concrete("x ---> Microsoft.ReportingServices.Diagnostics.Utilities.ExecutionNotFoundException: gone"));
            // The SQL message is cut where " --- End of inner exception" begins, and its final
            // period is kept.
            Exception sql = Concrete("x ---> System.Data.SqlClient.SqlException: Invalid object name 'Orders'. --- End of inner exception");
            Assert.IsType<ReportProcessingException>(sql);
            Assert.Equal("Invalid object name 'Orders'.", sql.Message);
            // For a parameter type mismatch the message stops before its first period, so ". More"
            // is dropped.
            Assert.Equal("Parameter 'Top' is wrong", Concrete("x ---> Microsoft.ReportingServices.Diagnostics.Utilities.ReportParameterTypeMismatchException: Parameter 'Top' is wrong. More").Message);
            // This message has no " ---> " and names an unmapped type, so the very same
            // SoapException is returned.
            var other = new SoapException("Microsoft.ReportingServices.Diagnostics.Utilities.ItemNotFoundException: none", XmlQualifiedName.Empty);
            Assert.Same(other, ExceptionBuilder.GetConcreteException(other));
            // An exception that is not a SoapException comes back as is, even when its message
            // names a mapped type.
            var plain = new InvalidOperationException("Microsoft.ReportingServices.Diagnostics.Utilities.ExecutionNotFoundException");
            Assert.Same(plain, ExceptionBuilder.GetConcreteException(plain));
        }
    }
}
