/*
 * A WCF service contract for opening a report with LoadReport and then working with it. Most other
 * operations take an id string, and every operation except Init also returns an
 * ExceptionDetailBase through an out parameter alongside its result.
 */
using System.ServiceModel;

namespace GarteTo.Reporting.Silverlight.Server.Core {
	#region Service definition

	/// <summary>
	/// These known types let WCF serialize the three derived exception details wherever the
	/// declared ExceptionDetailBase appears.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType(typeof(ProcessingExceptionDetail))]
	[ServiceKnownType(typeof(ExecutionNotFoundExceptionDetail))]
	[ServiceKnownType(typeof(NoCachedDocumentExceptionDetail))]
	public interface IReportService {
		[OperationContract]
		ReportExecutionInfo LoadReport(string report, out ExceptionDetailBase ReportError);

		[OperationContract]
		ReportExecutionInfo LoadDrillthroughTarget(string id, string DrillthroughID, out ExceptionDetailBase ReportError);

		[OperationContract]
		ReportExecutionInfo SetDataSourcesCredentials(string id, ReportDataSourceCredential[] credentials, out ExceptionDetailBase ReportError);

		[OperationContract]
		ReportExecutionInfo SetParameters(string id, ReportParameterValue[] paramatersValues, string parametersLanguage, out ExceptionDetailBase ReportError);

		[OperationContract]
		ExportsEnum[] ListExportsFormats(out ExceptionDetailBase ReportError);

		[OperationContract]
		DocumentInfo GetDocumentInfo(string id, out ExceptionDetailBase ReportError);

		[OperationContract]
		string Render(string id, out ExceptionDetailBase ReportError);

		[OperationContract]
		PageInfo GetPageInfo(string id, int pageNumber, out ExceptionDetailBase ReportError);

		[OperationContract]
		void Init();

		[OperationContract]
		SearchResult Find(string id, FindOptions findOptions, out ExceptionDetailBase ReportError);

		[OperationContract]
		int Sort(string id, string elementId, SortDirectionEnum sortDirection, out ExceptionDetailBase reportError);
	}

	#endregion
}
