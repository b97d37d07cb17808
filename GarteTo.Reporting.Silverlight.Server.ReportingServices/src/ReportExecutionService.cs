/*
 * The client of the report server's execution web service (ReportExecution2005.asmx) and the types it
 * carries, with the operations that ServiceConnection calls. Each call is a document/literal SOAP
 * request; the ExecutionHeader names the execution that the call works on.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

[WebServiceBinding(Name = "ReportExecutionServiceSoap", Namespace = ReportExecutionService.Namespace)]
public class ReportExecutionService : SoapHttpClientProtocol
{
    /// <summary>
    /// This value is both the prefix of every SOAP action, as in Namespace + "/Render", and the XML
    /// namespace of every request and response, so it must match the namespace the server
    /// publishes.
    /// </summary>
    public const string Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

    /// <summary>
    /// Only the endpoint is set here; ServiceConnectionPoolGroup assigns Credentials after
    /// construction, and ExecutionHeaderValue starts out empty.
    /// </summary>
    public ReportExecutionService(string url)
    {
        Url = url;
    }

    /// <summary>
    /// Sent with each operation marked SoapHeader("ExecutionHeaderValue"). Operations without that
    /// mark, such as LoadReport, LogonUser and ListRenderingExtensions, carry no execution id.
    /// </summary>
    public ExecutionHeader ExecutionHeaderValue;

    /// <summary>
    /// With the wrapped style the parameter names become the element names of the request, so
    /// renaming StartPage, EndPage or FindValue changes the message the server receives. Invoke
    /// returns the return value first in its result array.
    /// </summary>
    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/FindString", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public int FindString(int StartPage, int EndPage, string FindValue)
    {
        return (int)Invoke("FindString", new object[] { StartPage, EndPage, FindValue })[0];
    }

    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/GetDocumentMap", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public DocumentMapNode GetDocumentMap()
    {
        return (DocumentMapNode)Invoke("GetDocumentMap", new object[0])[0];
    }

    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/GetExecutionInfo", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExecutionInfo GetExecutionInfo()
    {
        return (ExecutionInfo)Invoke("GetExecutionInfo", new object[0])[0];
    }

    [SoapDocumentMethod(Namespace + "/GetRenderResource", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public byte[] GetRenderResource(string Format, string DeviceInfo, out string MimeType)
    {
        // Invoke returns the return value first and then each out parameter in declaration order,
        // so results[0] holds the resource bytes and results[1] holds MimeType.
        object[] results = Invoke("GetRenderResource", new object[] { Format, DeviceInfo });
        MimeType = (string)results[1];
        return (byte[])results[0];
    }

    [SoapDocumentMethod(Namespace + "/ListRenderingExtensions", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public Extension[] ListRenderingExtensions()
    {
        return (Extension[])Invoke("ListRenderingExtensions", new object[0])[0];
    }

    [SoapDocumentMethod(Namespace + "/ListSecureMethods", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public string[] ListSecureMethods()
    {
        return (string[])Invoke("ListSecureMethods", new object[0])[0];
    }

    /// <summary>
    /// Sends no execution header. The ExecutionID in the returned info names the execution that the
    /// header-carrying calls then work on.
    /// </summary>
    [SoapDocumentMethod(Namespace + "/LoadReport", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExecutionInfo LoadReport(string Report, string HistoryID)
    {
        return (ExecutionInfo)Invoke("LoadReport", new object[] { Report, HistoryID })[0];
    }

    /// <summary>
    /// Sends the current execution header together with the drillthrough id, and returns the
    /// ExecutionInfo that the server reports for the target.
    /// </summary>
    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/LoadDrillthroughTarget", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExecutionInfo LoadDrillthroughTarget(string DrillthroughID)
    {
        return (ExecutionInfo)Invoke("LoadDrillthroughTarget", new object[] { DrillthroughID })[0];
    }

    [SoapDocumentMethod(Namespace + "/LoadReportDefinition", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExecutionInfo LoadReportDefinition(byte[] Definition, out Warning[] warnings)
    {
        // results[0] is the ExecutionInfo and results[1] the warnings array, following the order
        // of the signature.
        object[] results = Invoke("LoadReportDefinition", new object[] { Definition });
        warnings = (Warning[])results[1];
        return (ExecutionInfo)results[0];
    }

    [SoapDocumentMethod(Namespace + "/Logoff", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public void Logoff()
    {
        Invoke("Logoff", new object[0]);
    }

    /// <summary>
    /// The user name, password and authority travel in the request body, with no execution header.
    /// </summary>
    [SoapDocumentMethod(Namespace + "/LogonUser", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public void LogonUser(string userName, string password, string authority)
    {
        Invoke("LogonUser", new object[] { userName, password, authority });
    }

    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/NavigateBookmark", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public int NavigateBookmark(string BookmarkID, out string UniqueName)
    {
        // results[0] is the int result and results[1] the UniqueName out value.
        object[] results = Invoke("NavigateBookmark", new object[] { BookmarkID });
        UniqueName = (string)results[1];
        return (int)results[0];
    }

    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/NavigateDocumentMap", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public int NavigateDocumentMap(string DocMapID)
    {
        return (int)Invoke("NavigateDocumentMap", new object[] { DocMapID })[0];
    }

    /// <summary>
    /// After the rendered bytes the out values arrive in signature order: results[1] Extension, [2]
    /// MimeType, [3] Encoding, [4] Warnings, [5] StreamIds. Reordering the out parameters also
    /// reorders this array, so these reads have to follow any such change.
    /// </summary>
    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/Render", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public byte[] Render(string Format, string DeviceInfo, out string Extension, out string MimeType, out string Encoding, out Warning[] Warnings, out string[] StreamIds)
    {
        object[] results = Invoke("Render", new object[] { Format, DeviceInfo });
        Extension = (string)results[1];
        MimeType = (string)results[2];
        Encoding = (string)results[3];
        Warnings = (Warning[])results[4];
        StreamIds = (string[])results[5];
        return (byte[])results[0];
    }

    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/RenderStream", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public byte[] RenderStream(string Format, string StreamID, string DeviceInfo, out string Encoding, out string MimeType)
    {
        // Here Encoding comes before MimeType, the reverse of Render, so results[1] is Encoding
        // and results[2] is MimeType.
        object[] results = Invoke("RenderStream", new object[] { Format, StreamID, DeviceInfo });
        Encoding = (string)results[1];
        MimeType = (string)results[2];
        return (byte[])results[0];
    }

    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/ResetExecution", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExecutionInfo ResetExecution()
    {
        return (ExecutionInfo)Invoke("ResetExecution", new object[0])[0];
    }

    /// <summary>
    /// Sends one entry per data source, each entry named by DataSourceName, and returns the updated
    /// ExecutionInfo.
    /// </summary>
    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/SetExecutionCredentials", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExecutionInfo SetExecutionCredentials(DataSourceCredentials[] Credentials)
    {
        return (ExecutionInfo)Invoke("SetExecutionCredentials", new object[] { Credentials })[0];
    }

    /// <summary>
    /// The parameter values are sent together with ParameterLanguage as a single wrapped request.
    /// </summary>
    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/SetExecutionParameters", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public ExecutionInfo SetExecutionParameters(ParameterValue[] Parameters, string ParameterLanguage)
    {
        return (ExecutionInfo)Invoke("SetExecutionParameters", new object[] { Parameters, ParameterLanguage })[0];
    }

    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/Sort", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public int Sort(string SortItem, SortDirectionEnum Direction, bool Clear, out string ReportItem, out int NumPages)
    {
        // results[0] is the int result, results[1] ReportItem and results[2] NumPages. Clear is
        // sent as given, next to the sort item and direction.
        object[] results = Invoke("Sort", new object[] { SortItem, Direction, Clear });
        ReportItem = (string)results[1];
        NumPages = (int)results[2];
        return (int)results[0];
    }

    [SoapHeader("ExecutionHeaderValue")]
    [SoapDocumentMethod(Namespace + "/ToggleItem", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
    public bool ToggleItem(string ToggleID)
    {
        return (bool)Invoke("ToggleItem", new object[] { ToggleID })[0];
    }
}

/// <summary>
/// The SOAP header that carries the execution id; ReportExecutionService sends it through
/// ExecutionHeaderValue.
/// </summary>
public class ExecutionHeader : SoapHeader
{
    public string ExecutionID { get; set; }
}

/// <summary>
/// The execution state that LoadReport and the calls that change an execution return. Its
/// ExecutionID is the value that belongs in ExecutionHeader, and its flags show whether credentials
/// or parameters are still required.
/// </summary>
public class ExecutionInfo
{
    public string ExecutionID { get; set; }
    public System.DateTime ExecutionDateTime { get; set; }
    public System.DateTime ExpirationDateTime { get; set; }
    public bool NeedsProcessing { get; set; }
    public bool CredentialsRequired { get; set; }
    public bool ParametersRequired { get; set; }
    public string ReportPath { get; set; }
    public ReportParameter[] Parameters { get; set; }
    public DataSourcePrompt[] DataSourcePrompts { get; set; }
}

/// <summary>
/// One report parameter as the server describes it. Dependencies lists other parameters by name,
/// State is one of ParameterStateEnum, and ValidValues pairs each label with its value.
/// </summary>
public class ReportParameter
{
    public string Name { get; set; }
    public ParameterTypeEnum Type { get; set; }
    public bool Nullable { get; set; }
    public bool AllowBlank { get; set; }
    public bool MultiValue { get; set; }
    public string Prompt { get; set; }
    public bool PromptUser { get; set; }
    public string[] Dependencies { get; set; }
    public ParameterStateEnum State { get; set; }
    public string[] DefaultValues { get; set; }
    public ValidValue[] ValidValues { get; set; }
}

public class ValidValue
{
    public string Label { get; set; }
    public string Value { get; set; }
}

public class DataSourcePrompt
{
    public string Name { get; set; }
    public string DataSourceID { get; set; }
    public string Prompt { get; set; }
}

/// <summary>
/// Credentials for one data source, matched to it by DataSourceName.
/// </summary>
public class DataSourceCredentials
{
    public string DataSourceName { get; set; }
    public string UserName { get; set; }
    public string Password { get; set; }
}

public class ParameterValue
{
    public string Name { get; set; }
    public string Value { get; set; }
    public string Label { get; set; }
}

public class Extension
{
    public string Name { get; set; }
}

public class Warning
{
}

public class DocumentMapNode
{
}

/// <summary>
/// The XML serializer writes enum members by name, so these names, not their numbers, must match
/// the values the server sends.
/// </summary>
public enum ParameterTypeEnum
{
    Boolean,
    DateTime,
    Integer,
    Float,
    String
}

public enum ParameterStateEnum
{
    HasValidValue,
    MissingValidValue,
    HasOutstandingDependencies,
    DynamicValuesUnavailable
}

/// <summary>
/// Sort sends one of these as its Direction argument.
/// </summary>
public enum SortDirectionEnum
{
    None,
    Ascending,
    Descending
}
