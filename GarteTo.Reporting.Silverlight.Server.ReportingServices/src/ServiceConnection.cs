/*
 * Wraps one ReportExecutionService proxy borrowed from ServiceConnectionPool for the lifetime of
 * the object. The constructor pops a proxy for the URL and credentials, optionally sets a timeout,
 * and can bind it to an existing server execution through the execution header. Dispose or Close
 * pushes the proxy back to the pool. Most methods forward straight to the proxy, while several
 * convert arguments or results through ServiceDataHelper into the Core types. All calls must
 * happen before Close, which clears the field.
 */
using System;
using System.Linq;
using GarteTo.Reporting.Silverlight.Server.Core;
using GarteTo.Reporting.Silverlight.Server.ReportingServices;
using Microsoft.ReportingServices.ReportRendering;
using Microsoft.ReportingServices.ReportProcessing;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	/// <summary>
	/// Represents the execution service interface.
	/// </summary>
	internal class ServiceConnection : System.ComponentModel.Component, IDisposable
	{
		/// <summary>
		/// The pooled proxy, set to null once Close has returned it to the pool.
		/// </summary>
		ReportExecutionService _connection;

		public ServiceConnection(string url, System.Net.ICredentials credentials, int timeout) : this(url, credentials, timeout, null) { }

		public ServiceConnection(string url, System.Net.ICredentials credentials, int timeout, string executionID)
		{
			_connection = ServiceConnectionPool.Instance.Pop(url, credentials);
			// A timeout of zero or less leaves the proxy's timeout as it is; GetServiceTimeout in
			// MsReportServiceRemote gives 0 when no configuration element is found.
			if (timeout > 0)
			{
				_connection.Timeout = timeout;
			}
			// With an ID, later calls act on that server-side execution. LoadReport and
			// ListExportsFormats use the constructor without one, because no execution exists yet.
			if (!string.IsNullOrEmpty(executionID))
			{
				_connection.ExecutionHeaderValue = new ExecutionHeader()
				{
					ExecutionID = executionID
				};
			}
		}

		/// <summary>
		/// Disposes the object. Ajax call needs closing service connection to release unmanaed resources, e.g. windows handle.
		/// </summary>
		/// <param name="disposing">If true managed objects disposed else unmanaged.</param>
		protected override void Dispose(bool disposing)
		{
			// Only the managed path returns the proxy to the pool.
			if (disposing)
			{
				Close();
			}
			base.Dispose(disposing);
		}

		public void Close()
		{
			// Makes Close safe to repeat, so a Dispose after an explicit Close does not push the
			// same proxy twice.
			if (_connection == null)
				return;

			ServiceConnectionPool.Instance.Push(_connection);
			_connection = null;
		}

		public int FindString(int StartPage, int EndPage, string FindValue)
		{
			return _connection.FindString(StartPage, EndPage, FindValue);
		}

		public DocumentMapNode GetDocumentMap()
		{
			return _connection.GetDocumentMap();
		}

		public ExecutionInfo GetExecutionInfo()
		{
			return _connection.GetExecutionInfo();
		}

		public byte[] GetRenderResource(string Format, string DeviceInfo, out string MimeType)
		{
			return _connection.GetRenderResource(Format, DeviceInfo, out MimeType);
		}

		public ExportsEnum[] ListRenderingExtensions()
		{
			// Server extension names are converted to ExportsEnum. Distinct keeps one copy when
			// several names convert to the same value, for example two that both become Unknown.
			return _connection.ListRenderingExtensions().Select(p => ServiceDataHelper.ConvertToExportsEnum(p)).Distinct().ToArray();
		}

		public string[] ListSecureMethods()
		{
			return _connection.ListSecureMethods();
		}

		public ReportExecutionInfo LoadReport(string Report, string HistoryID)
		{
			// The ExecutionID of the converted result is the key callers cache and later pass back
			// to bind new connections to this execution.
			return ServiceDataHelper.GetExecutionInfo(_connection.LoadReport(Report, HistoryID));
		}

		public ReportExecutionInfo LoadDrillthroughTarget(string DrillthroughID)
		{
			ExecutionInfo info = _connection.LoadDrillthroughTarget(DrillthroughID);
			return ServiceDataHelper.GetExecutionInfo(info);
		}

		public ExecutionInfo LoadReportDefinition(byte[] Definition, out Warning[] warnings)
		{
			return _connection.LoadReportDefinition(Definition, out warnings);
		}

		public void Logoff()
		{
			_connection.Logoff();
		}

		public void LogonUser(string userName, string password, string authority)
		{
			_connection.LogonUser(userName, password, authority);
		}

		public int NavigateBookmark(string BookmarkID, out string UniqueName)
		{
			return _connection.NavigateBookmark(BookmarkID, out UniqueName);
		}

		public int NavigateDocumentMap(string DocMapID)
		{
			return _connection.NavigateDocumentMap(DocMapID);
		}

		public byte[] Render(string Format, string DeviceInfo, out string Extension, out string MimeType,
			out string Encoding, out Warning[] Warnings, out string[] StreamIds)
		{

			return _connection.Render(Format, DeviceInfo, out Extension, out MimeType, out Encoding, out Warnings, out StreamIds);
		}

		public byte[] RenderStream(string Format, string StreamID, string DeviceInfo, out string Encoding,
			out string MimeType )
		{
			return _connection.RenderStream(Format, StreamID, DeviceInfo, out Encoding, out MimeType);
		}

		public ExecutionInfo ResetExecution()
		{
			return _connection.ResetExecution();
		}

		public ReportExecutionInfo SetExecutionCredentials(ReportDataSourceCredential[] Credentials)
		{
			// The credentials are converted to the proxy's types, and the updated execution info
			// is converted back to ReportExecutionInfo.
			return ServiceDataHelper.GetExecutionInfo(_connection.SetExecutionCredentials(ServiceDataHelper.ConvertToDataSourceCredentials(Credentials)));
		}

		public ReportExecutionInfo SetExecutionParameters(ReportParameterValue[] Parameters, string ParameterLanguage)
		{
			// The parameter values go through the same two-way conversion as the credentials
			// above.
			return ServiceDataHelper.GetExecutionInfo(_connection.SetExecutionParameters(ServiceDataHelper.ConvertToParameterValue(Parameters), ParameterLanguage));
		}

		public int Sort(string SortItem, SortDirectionEnum Direction, bool Clear,
			out string ReportItem, out int NumPages)
		{
			// The returned page number is what MsReportServiceRemote.Sort hands to the client as
			// the page to show.
			return _connection.Sort(SortItem, Direction, Clear, out ReportItem, out NumPages);
		}

		public bool ToggleItem(string ToggleID)
		{
			return _connection.ToggleItem(ToggleID);
		}
	}
}
