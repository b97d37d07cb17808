/*
 * Creates localized exceptions for documents and executions that are missing or out of cache, and
 * translates SOAP faults from the report server into this library's exception types. Translation
 * searches the SOAP message text for full type names of server-side exceptions and, for processing
 * errors, cuts the readable message out of that text. Text is looked up in the Common.Exceptions
 * section by key, with the quoted English text passed as the third argument.
 */
using System;
using System.Linq;
using System.Text;
using GarteTo.Framework.Localization;
using System.Web.Services.Protocols;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    public static class ExceptionBuilder
    {
        public static Exception DocumentOutOfCache()
        {
            return new NoCachedDocumentException(Language.CurrentLanguage.GetString("Common.Exceptions", "OutOfCache", "The report is out of cache"));
        }

        public static Exception DocumentNotFound()
        {
            return new NoDocumentException(Language.CurrentLanguage.GetString("Common.Exceptions", "DocumentNotFound", "The report is not found"));
        }

        public static Exception ExecutionOutOfCache()
        {
            return new ExecutionOutOfCacheException(Language.CurrentLanguage.GetString("Common.Exceptions", "ExecutionOutOfCache", "The execution is out of cache"));
        }

        /// <summary>
        /// Full type names searched for inside the SOAP fault message; matching is by plain
        /// substring.
        /// </summary>
        readonly static string ExecutionNotFound = "Microsoft.ReportingServices.Diagnostics.Utilities.ExecutionNotFoundException";
        readonly static string SqlException = "System.Data.SqlClient.SqlException";
        readonly static string DataProviderException = "Microsoft.ReportingServices.DataExtensions.ReportServerDataProvider.RSDPException";
        readonly static string ParameterTypeMismatchException = "Microsoft.ReportingServices.Diagnostics.Utilities.ReportParameterTypeMismatchException";

        /// <summary>
        /// Non-SOAP exceptions and SOAP faults that match none of the names are returned unchanged.
        /// The checks run in order, so a message containing both the execution-not-found name and
        /// the SQL name becomes ExecutionNotFoundException.
        /// </summary>
        public static Exception GetConcreteException(Exception exception)
        {
            if (exception is SoapException)
            {
                string soapMessage = exception.Message;
                if (soapMessage.Contains(ExecutionNotFound))
                {
                    return new ExecutionNotFoundException(Language.CurrentLanguage.GetString("Common.Exceptions",
                        "ExecutionNotFound", "The report execution is expired."));
                }
                else
                    if (soapMessage.Contains(SqlException))
                    {
                        return CreateProcessingException(soapMessage, SqlException);
                    }
                    else
                        if (soapMessage.Contains(DataProviderException))
                        {
                            return CreateProcessingException(soapMessage, DataProviderException);
                        }
                        else
                            if (soapMessage.Contains(ParameterTypeMismatchException))
                            {
                                // Parameter type mismatch messages are cut at the first period
                                // after the name, so only the first sentence is kept.
                                return CreateProcessingException(soapMessage, ParameterTypeMismatchException, ".");
                            }
            }
            return exception;
        }

        private static ReportProcessingException CreateProcessingException(string message, string exceptionKey, string token)
        {
            // Skips the key plus two characters, then takes the text up to the token. Example: for
            // '...SqlException: Login failed. --- at ...' with token '--- ', the result is 'Login
            // failed.'. If the token does not occur after the start, IndexOf returns -1 and
            // Substring throws ArgumentOutOfRangeException.
            int msgStart = message.IndexOf(exceptionKey) + exceptionKey.Length + 2;
            int msgEnd = message.IndexOf(token, msgStart);
            return new ReportProcessingException(message.Substring(msgStart, msgEnd - msgStart).Trim());
        }

        private static ReportProcessingException CreateProcessingException(string message, string exceptionKey)
        {
            return CreateProcessingException(message, exceptionKey, "--- ");
        }
    }
}
