/*
 * Static conversions between the report server's execution web service types (the global-namespace
 * ExecutionInfo, ReportParameter, ValidValue, DataSourceCredentials and ParameterValue) and the
 * viewer's Core model. GetExecutionInfo is the inbound entry point: it copies the scalar fields,
 * then fills the data source prompts and parameters through per-item mappers, and each parameter
 * in turn pulls in its valid values and its converted state and type. The outbound methods run the
 * other way, mapping the viewer's credential and parameter value arrays item by item into server
 * arrays for a request. Nothing is shared between calls, so the methods can be used in any order.
 */
using System;
using System.Linq;
using GarteTo.Reporting.Silverlight.Server.Core;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
    /// <summary>
    /// The services data helper.
    /// </summary>
	internal static class ServiceDataHelper
	{
        /// <summary>
        /// Gets the execution info.
        /// </summary>
        /// <param name="executionInfo">The execution info.</param>
        /// <returns>The report execution info.</returns>
        public static ReportExecutionInfo GetExecutionInfo(ExecutionInfo executionInfo)
        {
            // The server's ReportPath becomes the viewer's ReportName, so the name the viewer
            // holds is the full path on the server rather than a short title.
            ReportExecutionInfo info = new ReportExecutionInfo
                                           {
                                               ExecutionDateTime = executionInfo.ExecutionDateTime,
                                               ExpirationDateTime = executionInfo.ExpirationDateTime,
                                               ExecutionID = executionInfo.ExecutionID,
                                               CredentialsRequired = executionInfo.CredentialsRequired,
                                               NeedProcessing = executionInfo.NeedsProcessing,
                                               ParametersRequired = executionInfo.ParametersRequired,
                                               ReportName = executionInfo.ReportPath
                                           };
            // Both collections are built after the initializer by helpers that call Select
            // directly on the server arrays, so a null DataSourcePrompts or Parameters array
            // raises ArgumentNullException from LINQ rather than producing an empty array.
            info.DataSourcePrompts = GetDataSourcePrompts(executionInfo.DataSourcePrompts);
            info.Parameters = GetParameters(executionInfo.Parameters);

            return info;
        }

        /// <summary>
        /// Converts report extension to ExportEnum.
        /// </summary>
        /// <param name="extension">Report extension.</param>
        /// <returns>Export type from ExportEnum.</returns>
        public static ExportsEnum ConvertToExportsEnum(Extension extension)
        {
            // Only the extension's Name is used; the string overload does the actual matching.
            return ConvertToExportsEnum(extension.Name);
        }

        /// <summary>
        /// The match is exact and case-sensitive: "PDF" gives Pdf, but "pdf" or a null string falls
        /// through to the default and gives Unknown.
        /// </summary>
        public static ExportsEnum ConvertToExportsEnum(string format)
        {
            switch (format)
            {
                case "XML":
                    return ExportsEnum.Xml;
                case "PDF":
                    return ExportsEnum.Pdf;
                case "CSV":
                    return ExportsEnum.Csv;
                case "IMAGE":
                    return ExportsEnum.Image;
                // Three renderer names collapse into one Html value, so the mapping cannot be
                // reversed to recover which HTML variant the server offered.
                case "HTML4.0":
                case "HTML3.2":
                case "HTML":
                    return ExportsEnum.Html;
                case "MHTML":
                    return ExportsEnum.Mhtml;
                case "EXCEL":
                    return ExportsEnum.Excel;
                default:
                    return ExportsEnum.Unknown;
            }
        }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The report parameters.</returns>
        private static GarteTo.Reporting.Silverlight.Server.Core.ReportParameter[] GetParameters(global::ReportParameter[] parameters)
        {
            // One Core parameter per server parameter, kept in the same order; an empty array
            // yields an empty array.
            return parameters.Select(p => GetParameter(p)).ToArray();
        }

        /// <summary>
        /// Gets the report data source prompts.
        /// </summary>
        /// <param name="prompts">The prompts.</param>
        /// <returns>The report data sources</returns>
        private static ReportDataSource[] GetDataSourcePrompts(DataSourcePrompt[] prompts)
        {
            // Each prompt maps to exactly one ReportDataSource in the same order, so positions
            // line up with the server's list.
            return prompts.Select(p => GetReportDataSource(p)).ToArray();
        }

        /// <summary>
        /// Gets the report data source.
        /// </summary>
        /// <param name="dataSourcePrompt">The data source prompt.</param>
        /// <returns>The report data source.</returns>
        private static ReportDataSource GetReportDataSource(DataSourcePrompt dataSourcePrompt)
        {
            // A plain field-by-field copy of the id, name and prompt text; no values are checked
            // or changed.
            return new ReportDataSource { DataSourceID = dataSourcePrompt.DataSourceID, Name = dataSourcePrompt.Name, Prompt = dataSourcePrompt.Prompt };
        }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The report parameter.</returns>
        private static GarteTo.Reporting.Silverlight.Server.Core.ReportParameter GetParameter(global::ReportParameter parameter)
        {
            // Most fields are assigned as they stand, while State and Type go through the enum
            // converters below because the server and Core enums are separate types.
            GarteTo.Reporting.Silverlight.Server.Core.ReportParameter reportParameter = new GarteTo.Reporting.Silverlight.Server.Core.ReportParameter
                                                           {
                                                               AllowBlank = parameter.AllowBlank,
                                                               DefaultValues = parameter.DefaultValues,
                                                               Dependencies = parameter.Dependencies,
                                                               MultiValue = parameter.MultiValue,
                                                               Name = parameter.Name,
                                                               Nullable = parameter.Nullable,
                                                               Prompt = parameter.Prompt,
                                                               PromptUser = parameter.PromptUser,
                                                               State = ConvertParameterState(parameter.State),
                                                               Type = ConvertParameterType(parameter.Type)
                                                           };
            // The server may send no valid values, for example for a free-entry parameter; in that
            // case ValidValues is left at its default instead of being set to an empty array.
            if (parameter.ValidValues != null)
            {
                reportParameter.ValidValues = parameter.ValidValues.Select(pp => GetValidValue(pp)).ToArray();                   
            }

            return reportParameter;
        }

        /// <summary>
        /// Gets the valid value.
        /// </summary>
        /// <param name="validValue">The valid value.</param>
        /// <returns>The report valid value.</returns>
        private static GarteTo.Reporting.Silverlight.Server.Core.ValidValue GetValidValue(global::ValidValue validValue)
        {
            // Label and Value are copied as they are, so the label shown to the user and the value
            // sent back stay paired.
            return new GarteTo.Reporting.Silverlight.Server.Core.ValidValue { Label = validValue.Label, Value = validValue.Value };
        }

        /// <summary>
        /// Converts the parameter type.
        /// </summary>
        /// <param name="typeEnum">The type enum.</param>
        /// <returns>The report parameter type.</returns>
        private static GarteTo.Reporting.Silverlight.Server.Core.ParameterTypeEnum ConvertParameterType(global::ParameterTypeEnum typeEnum)
        {
            // Only four members are matched by name; any other server value, String included, maps
            // to String. For example Integer gives Integer, while an unlisted member also gives
            // String.
            switch (typeEnum)
            {
                case global::ParameterTypeEnum.Boolean:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterTypeEnum.Boolean;
                case global::ParameterTypeEnum.DateTime:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterTypeEnum.DateTime;
                case global::ParameterTypeEnum.Float:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterTypeEnum.Float;
                case global::ParameterTypeEnum.Integer:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterTypeEnum.Integer;
                default:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterTypeEnum.String;
            }
        }

        /// <summary>
        /// Converts the parameter state.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>The report parameter state.</returns>
        private static GarteTo.Reporting.Silverlight.Server.Core.ParameterStateEnum ConvertParameterState(global::ParameterStateEnum state)
        {
            // Three states are matched by name; MissingValidValue and any unmatched server state
            // both end up as MissingValidValue.
            switch (state)
            {
                case global::ParameterStateEnum.DynamicValuesUnavailable:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterStateEnum.DynamicValuesUnavailable;
                case global::ParameterStateEnum.HasOutstandingDependencies:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterStateEnum.HasOutstandingDependencies;
                case global::ParameterStateEnum.HasValidValue:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterStateEnum.HasValidValue;
                default:
                    return GarteTo.Reporting.Silverlight.Server.Core.ParameterStateEnum.MissingValidValue;
            }
        }

        /// <summary>
        /// Converts to data source credentials.
        /// </summary>
        /// <param name="credentials">The credentials.</param>
        /// <returns>The data source credentials.</returns>
        public static global::DataSourceCredentials[] ConvertToDataSourceCredentials(ReportDataSourceCredential[] credentials)
        {
            // Outbound counterpart used when the server needs credentials: one server
            // DataSourceCredentials per viewer credential, in the same order, and an empty input
            // yields an empty array.
            return credentials.Select(p => GetDataSourceCredentials(p)).ToArray();
        }

        /// <summary>
        /// Gets the data source credentials.
        /// </summary>
        /// <param name="credential">The credential.</param>
        /// <returns>The data source credentials.</returns>
        private static global::DataSourceCredentials GetDataSourceCredentials(ReportDataSourceCredential credential)
        {
            // The password is copied as plain text into the request object together with the data
            // source name and user name.
            return new global::DataSourceCredentials { DataSourceName = credential.DataSourceName, Password = credential.Password, UserName = credential.UserName };
        }

        /// <summary>
        /// Converts to parameter value.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The report parameter value.</returns>
        public static global::ParameterValue[] ConvertToParameterValue(ReportParameterValue[] parameters)
        {
            // Builds the server's ParameterValue array in the same order as the input; a
            // multi-value parameter is expected to arrive as several entries that share one Name.
            return parameters.Select(p => GetParameterValue(p)).ToArray();
        }

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The parameter value.</returns>
        private static global::ParameterValue GetParameterValue(ReportParameterValue value)
        {
            // Label is carried along with Name and Value, so the display text the user picked
            // travels with the value sent to the server.
            return new global::ParameterValue { Label = value.Label, Name = value.Name, Value = value.Value };
        }
	}
}
