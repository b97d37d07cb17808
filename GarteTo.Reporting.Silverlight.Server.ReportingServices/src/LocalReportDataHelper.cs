/*
 * Maps between ReportViewer's local-report types and the Core contract types. GetExecutionInfo
 * builds an execution snapshot from a LocalReport's parameters, and GetParameter translates each
 * parameter's dependencies, valid values, state and type. ConvertToParameterValue folds incoming
 * name/value pairs back into WebForms parameters, and the format names become ExportsEnum values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Reporting.WebForms;
using GarteTo.Reporting.Silverlight.Server.Core;
using WebForms = Microsoft.Reporting.WebForms;
using LocalExecutionInfo = GarteTo.Reporting.Silverlight.Server.Core.ReportExecutionInfo;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	internal static class LocalReportDataHelper
	{
		public static LocalExecutionInfo GetExecutionInfo(LocalReport report)
		{
			var param = GetParameters(report.GetParameters());
			var parametersRequired = false;
			foreach (var p in param)
			{
				// DefaultValues holds the parameter's current Values, so a single parameter
				// without any value is enough to mark the whole report as needing parameters.
				if (p.DefaultValues.Length == 0)
				{
					parametersRequired = true;
				}
			}
			
			// Expiration is set to MaxValue and credentials are never required. The id is a new
			// GUID on every call, so repeated calls for one report give different ids.
			var resultInfo = new LocalExecutionInfo
				{
					ExecutionDateTime = DateTime.Now,
					ExpirationDateTime = DateTime.MaxValue,
					ExecutionID = Guid.NewGuid().ToString(),
					CredentialsRequired = false,
					NeedProcessing = true,
					ParametersRequired = parametersRequired,
					ReportName = report.ReportPath,
					Parameters = param
				};
			// An empty array rather than null, so callers can enumerate the prompts without a null
			// check.
			resultInfo.DataSourcePrompts = new Core.ReportDataSource[0];
			return resultInfo;
		}

		public static ExportsEnum ConvertToExportsEnum(Extension extension)
		{
			return ConvertToExportsEnum(extension.Name);
		}

		public static ExportsEnum ConvertToExportsEnum(string format)
		{
			// The match is exact and case-sensitive, so "pdf" or "WORD" both fall through to
			// Custom.
			switch (format)
			{
				case "PDF":
					return ExportsEnum.Pdf;
				case "IMAGE":
					return ExportsEnum.Image;
				case "HTML4.0":
					return ExportsEnum.Html;
				case "EXCEL":
					return ExportsEnum.Excel;
				default:
					return ExportsEnum.Custom;
			}
		}

		public static Core.ReportParameter[] GetParameters(ReportParameterInfoCollection parameters)
		{
			return parameters.Select(p => GetParameter(p)).ToArray();
		}

		private static Core.ReportParameter GetParameter(ReportParameterInfo parameterInfo)
		{
			var parameter = new Core.ReportParameter
				{
					AllowBlank = parameterInfo.AllowBlank,
					DefaultValues = parameterInfo.Values.ToArray(),
					Dependencies = ConvertDependencies(parameterInfo.Dependencies),
					MultiValue = parameterInfo.MultiValue,
					Name = parameterInfo.Name,
					Nullable = parameterInfo.Nullable,
					Prompt = parameterInfo.Prompt,
					PromptUser = parameterInfo.PromptUser,
					State = ConvertParameterState(parameterInfo.State),
					Type = ConvertParameterType(parameterInfo.DataType)
				};
			// When the report supplies no list, ValidValues stays unset on the result.
			if (parameterInfo.ValidValues != null)
			{
				parameter.ValidValues = parameterInfo.ValidValues.Select(pp => GetValidValue(pp)).ToArray();
			}
			return parameter;
		}

		private static string[] ConvertDependencies(ReportParameterInfoCollection parameterInfoCollection)
		{
			var dependencies = new List<string>();
			foreach (ReportParameterInfo info in parameterInfoCollection)
			{
				dependencies.Add(info.Name);
			}
			return dependencies.ToArray();
		}

		private static Core.ValidValue GetValidValue(WebForms.ValidValue validValue)
		{
			return new Core.ValidValue
			{
				Label = validValue.Label,
				Value = validValue.Value
			};
		}

		private static Core.ParameterTypeEnum ConvertParameterType(ParameterDataType typeEnum)
		{
			// Any data type not listed here, including DateTime itself, maps to DateTime.
			switch (typeEnum)
			{
				case ParameterDataType.String:
					return Core.ParameterTypeEnum.String;
				case ParameterDataType.Integer:
					return Core.ParameterTypeEnum.Integer;
				case ParameterDataType.Float:
					return Core.ParameterTypeEnum.Float;
				case ParameterDataType.Boolean:
					return Core.ParameterTypeEnum.Boolean;
				default:
					return Core.ParameterTypeEnum.DateTime;
			}
		}

		private static Core.ParameterStateEnum ConvertParameterState(ParameterState state)
		{
			// Any state not listed here maps to DynamicValuesUnavailable.
			switch (state)
			{
				case ParameterState.HasValidValue:
					return Core.ParameterStateEnum.HasValidValue;
				case ParameterState.MissingValidValue:
					return Core.ParameterStateEnum.MissingValidValue;
				case ParameterState.HasOutstandingDependencies:
					return Core.ParameterStateEnum.HasOutstandingDependencies;
				default:
					return Core.ParameterStateEnum.DynamicValuesUnavailable;
			}
		}

		public static WebForms.ReportParameter[] ConvertToParameterValue(ReportParameterValue[] parameters)
		{
			var dict = new Dictionary<string, WebForms.ReportParameter>();
		    
			foreach (var param in parameters)
			{
				WebForms.ReportParameter reportParameter;
				// Repeated names merge into one multi-value parameter. For example, (Year,2020),
				// (Year,2021), (Region,EU) yields Year with values 2020 and 2021, plus Region with
				// EU.
				if (dict.TryGetValue(param.Name, out reportParameter))
				{
					reportParameter.Values.Add(param.Value);
				}
				else
				{
					dict.Add(param.Name, GetParameterValue(param));
				}
			}
			return dict.Values.ToArray();
		}

		private static WebForms.ReportParameter GetParameterValue(ReportParameterValue value)
		{
			// The values list starts with this first value; later entries with the same name are
			// appended by ConvertToParameterValue.
			return new WebForms.ReportParameter(value.Name, value.Value);
		}
	}
}
