// Stand-in for the report server's execution web service (see Program.cs): the operations the viewer
// calls, on executions kept by their ExecutionHeader, with the report server's fault texts.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.ReportingServices.ReportProcessing;
using Microsoft.ReportingServices.ReportRendering;

namespace ReportServer
{
    public class ExecutionService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Ns = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";
        private const string Utilities = "Microsoft.ReportingServices.Diagnostics.Utilities.";
        private readonly string _reports;
        private readonly string _reportServer;
        /// <summary>
        /// Executions stay here for the life of the service and none is ever removed, unlike the
        /// report server, whose sessions expire after their timeout; the ExpirationDateTime that
        /// Info gives is only reported and never acted on.
        /// </summary>
        private readonly Dictionary<string, Execution> _executions = new Dictionary<string, Execution>();

        public ExecutionService(string sqlPath, string reports)
        {
            _reportServer = Path.Combine(sqlPath, "ReportServer");
            _reports = reports;
            // The extensions named in rsreportserver.config, and what they use, load from the instance's bin folder.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(_reportServer, "bin", new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
        }

        private class Execution
        {
            public string Id;
            public string Path;
            public ReportProcessor Processor;
            public Dictionary<string, string[]> Values;
            public Dictionary<string, NetworkCredentials> Credentials = new Dictionary<string, NetworkCredentials>();
            public Dictionary<string, SortOptions> Sorts = new Dictionary<string, SortOptions>();
            public Report Report;
            public StreamCollector Streams;
        }

        private class NetworkCredentials
        {
            public string UserName;
            public string Password;
        }

        private class FaultException : Exception
        {
            public FaultException(string type, string message)
                : base(type + ": " + message)
            {
            }
        }

        /// <summary>Answers a SOAP request; a fault answers with the exception's type and message.</summary>
        public byte[] Handle(XDocument request, out bool fault)
        {
            XElement call = request.Root.Element(Soap + "Body").Elements().First();
            XElement header = request.Root.Element(Soap + "Header");
            string executionId = header == null ? null : (string)header.Descendants(Ns + "ExecutionID").FirstOrDefault();
            XElement response;
            try
            {
                response = new XElement(Ns + (call.Name.LocalName + "Response"), Invoke(call.Name.LocalName, call, executionId));
                fault = false;
            }
            catch (Exception e)
            {
                string text = e is FaultException ? e.Message : e.GetType().FullName + ": " + e.Message;
                // The fault holds only faultcode and faultstring, while the report server's faults
                // also carry a detail element with the error code and further fields.
                response = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", "System.Web.Services.Protocols.SoapException: An error occurred in the report server. ---> " + text + " --- End of inner exception stack trace ---"));
                fault = true;
            }
            // No SOAP Header is written back, so the client gets no ExecutionHeader, unlike the
            // report server, whose LoadReport returns one; here the ID reaches the client only
            // inside ExecutionInfo.
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", response));
            return Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
        }

        private IEnumerable<XElement> Invoke(string operation, XElement call, string executionId)
        {
            Func<string, string> argument = name => (string)call.Element(Ns + name);
            // The report is read from an .rdl or .rdlc file under the reports folder, and any
            // HistoryID argument is ignored, where the report server loads the report from its
            // catalog.
            if (operation == "LoadReport")
                return Result(operation, Info(Load(argument("Report"), null)));
            if (operation == "ListRenderingExtensions")
                return Result(operation, RenderExtensions().Select(e => new XElement(Ns + "Extension", new XElement(Ns + "Name", (string)e.Attribute("Name")))));
            Execution execution;
            if (executionId == null || !_executions.TryGetValue(executionId, out execution))
                throw new FaultException(Utilities + "ExecutionNotFoundException", "The report execution " + executionId + " has expired or cannot be found.");
            switch (operation)
            {
                case "SetExecutionParameters":
                    SetParameters(execution, call.Descendants(Ns + "ParameterValue").GroupBy(p => (string)p.Element(Ns + "Name"), p => (string)p.Element(Ns + "Value")));
                    return Result(operation, Info(execution));
                case "SetExecutionCredentials":
                    foreach (XElement credentials in call.Descendants(Ns + "DataSourceCredentials"))
                        execution.Credentials[(string)credentials.Element(Ns + "DataSourceName")] = new NetworkCredentials { UserName = (string)credentials.Element(Ns + "UserName"), Password = (string)credentials.Element(Ns + "Password") };
                    return Result(operation, Info(execution));
                case "Render":
                    StreamCollector rendered = Render(execution, argument("Format"), argument("DeviceInfo"));
                    // Warnings is always empty here, while the report server lists the warnings of
                    // the rendering.
                    return Result(operation, Convert.ToBase64String(rendered.Result)).Concat(new[]
                    {
                        new XElement(Ns + "Extension", rendered.Extension), new XElement(Ns + "MimeType", rendered.MimeType), new XElement(Ns + "Encoding", rendered.Encoding),
                        new XElement(Ns + "Warnings"), new XElement(Ns + "StreamIds", rendered.Streams.Keys.Select(s => new XElement(Ns + "string", s)))
                    });
                case "RenderStream":
                    KeyValuePair<string, MemoryStream> stream;
                    if (execution.Streams == null || !execution.Streams.Streams.TryGetValue(argument("StreamID"), out stream))
                        throw new FaultException(Utilities + "StreamNotFoundException", "The stream cannot be found.");
                    return Result(operation, Convert.ToBase64String(stream.Value.ToArray())).Concat(new[] { new XElement(Ns + "Encoding"), new XElement(Ns + "MimeType", stream.Key) });
                case "FindString":
                    return Result(operation, FindString(execution, int.Parse(argument("StartPage")), int.Parse(argument("EndPage")), argument("FindValue")));
                case "Sort":
                    string item = argument("SortItem");
                    var textBox = Items(execution).OfType<TextBox>().FirstOrDefault(t => t.UniqueName == item && t.CanSort);
                    if (textBox == null)
                        throw new FaultException(Utilities + "InvalidItemException", "The sort item " + item + " is not valid.");
                    if (argument("Clear") == "true")
                        execution.Sorts.Clear();
                    execution.Sorts[textBox.Name] = (SortOptions)Enum.Parse(typeof(SortOptions), argument("Direction"));
                    Process(execution);
                    // The first page (from 1) that holds the sorted item in the new order.
                    var sorted = Enumerable.Range(0, execution.Report.NumberOfPages)
                        .SelectMany(p => Lines(execution, p).SelectMany(l => l).Select(i => new { Page = p + 1, i.UniqueName, i.Name })).First(i => i.Name == textBox.Name);
                    return Result(operation, sorted.Page).Concat(new[] { new XElement(Ns + "ReportItem", sorted.UniqueName), new XElement(Ns + "NumPages", execution.Report.NumberOfPages) });
                case "LoadDrillthroughTarget":
                    var source = Items(execution).OfType<TextBox>().FirstOrDefault(t => t.UniqueName == argument("DrillthroughID") && t.DrillthroughReport != null);
                    if (source == null)
                        throw new FaultException(Utilities + "InvalidItemException", "The drillthrough item " + argument("DrillthroughID") + " is not valid.");
                    string path = execution.Path.Substring(0, execution.Path.LastIndexOf('/') + 1) + source.DrillthroughReport;
                    return Result(operation, Info(Load(path, source.DrillthroughParameters)));
                default:
                    // Any other operation faults here, including ones that the report server's
                    // execution service does support.
                    throw new FaultException(Utilities + "OperationNotSupportedException", operation + " is not supported by this report server.");
            }
        }

        private static IEnumerable<XElement> Result(string operation, params object[] content)
        {
            return new[] { new XElement(Ns + (operation + "Result"), content) };
        }

        private IEnumerable<XElement> RenderExtensions()
        {
            return XElement.Load(Path.Combine(_reportServer, "rsreportserver.config")).Element("Extensions").Element("Render").Elements("Extension");
        }

        private Execution Load(string path, NameValueCollection parameters)
        {
            string file = new[] { ".rdl", ".rdlc" }.Select(e => Path.Combine(_reports, path.TrimStart('/') + e)).FirstOrDefault(File.Exists);
            if (file == null)
                throw new FaultException(Utilities + "ItemNotFoundException", "The item '" + path + "' cannot be found.");
            var processor = new ReportProcessor(file);
            var execution = new Execution { Id = Guid.NewGuid().ToString("N"), Path = path, Processor = processor, Values = processor.Parameters.ToDictionary(p => p.Name, p => p.DefaultValues) };
            if (parameters != null)
                SetParameters(execution, parameters.AllKeys.Where(execution.Values.ContainsKey).SelectMany(k => parameters.GetValues(k).Select(v => new { k, v })).GroupBy(p => p.k, p => p.v));
            _executions[execution.Id] = execution;
            return execution;
        }

        private static void SetParameters(Execution execution, IEnumerable<IGrouping<string, string>> values)
        {
            foreach (IGrouping<string, string> value in values)
            {
                ParameterDefinition parameter = execution.Processor.Parameters.FirstOrDefault(p => p.Name == value.Key);
                if (parameter == null)
                    throw new FaultException(Utilities + "UnknownReportParameterException", "The report parameter '" + value.Key + "' is not defined.");
                foreach (string text in value.Where(v => v != null))
                {
                    try
                    {
                        ReportProcessor.Convert(text, parameter.DataType);
                    }
                    catch (FormatException)
                    {
                        throw new FaultException(Utilities + "ReportParameterTypeMismatchException", "The value provided for the report parameter '" + value.Key + "' is not valid for its type.");
                    }
                }
                execution.Values[value.Key] = value.ToArray();
            }
            execution.Report = null;
        }

        /// <summary>The content of the ExecutionInfo of an execution.</summary>
        private object[] Info(Execution execution)
        {
            List<DataSourceDefinition> prompts = execution.Processor.DataSources.Where(d => d.Prompt != null).ToList();
            // Dependencies is always written empty, while the report server lists the parameters
            // that each parameter depends on.
            return new object[]
            {
                new XElement(Ns + "ExecutionID", execution.Id),
                new XElement(Ns + "ExecutionDateTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind)),
                new XElement(Ns + "ExpirationDateTime", XmlConvert.ToString(DateTime.Now.AddMinutes(10), XmlDateTimeSerializationMode.RoundtripKind)),
                new XElement(Ns + "NeedsProcessing", "true"),
                new XElement(Ns + "CredentialsRequired", prompts.Any(p => !execution.Credentials.ContainsKey(p.Name)) ? "true" : "false"),
                new XElement(Ns + "ParametersRequired", execution.Processor.Parameters.Any(p => !p.IsValid(execution.Values[p.Name])) ? "true" : "false"),
                new XElement(Ns + "ReportPath", execution.Path),
                new XElement(Ns + "Parameters", execution.Processor.Parameters.Select(p => new XElement(Ns + "ReportParameter",
                    new XElement(Ns + "Name", p.Name), new XElement(Ns + "Type", p.DataType), new XElement(Ns + "Nullable", p.Nullable ? "true" : "false"),
                    new XElement(Ns + "AllowBlank", p.AllowBlank ? "true" : "false"), new XElement(Ns + "MultiValue", p.MultiValue ? "true" : "false"),
                    new XElement(Ns + "Prompt", p.Prompt), new XElement(Ns + "PromptUser", p.Prompt != null ? "true" : "false"), new XElement(Ns + "Dependencies"),
                    new XElement(Ns + "State", p.IsValid(execution.Values[p.Name]) ? "HasValidValue" : "MissingValidValue"),
                    new XElement(Ns + "DefaultValues", execution.Values[p.Name].Select(v => new XElement(Ns + "string", v))),
                    p.ValidValues == null ? null : new XElement(Ns + "ValidValues", p.ValidValues.Select(v => new XElement(Ns + "ValidValue", new XElement(Ns + "Label", v.Label), new XElement(Ns + "Value", v.Value))))))),
                new XElement(Ns + "DataSourcePrompts", prompts.Select(p => new XElement(Ns + "DataSourcePrompt", new XElement(Ns + "Name", p.Name), new XElement(Ns + "DataSourceID", p.Name), new XElement(Ns + "Prompt", p.Prompt))))
            };
        }

        private void Process(Execution execution)
        {
            ParameterDefinition missing = execution.Processor.Parameters.FirstOrDefault(p => !p.IsValid(execution.Values[p.Name]));
            if (missing != null)
                throw new FaultException(Utilities + "ReportParameterValueNotSetException", "The '" + missing.Name + "' parameter is missing a value.");
            execution.Report = execution.Processor.Process(execution.Values, name => Data(execution, name), (name, values) =>
            {
                Execution sub = Load(execution.Path.Substring(0, execution.Path.LastIndexOf('/') + 1) + name, null);
                SetParameters(sub, values.Where(v => sub.Values.ContainsKey(v.Key)).SelectMany(v => v.Value.Select(x => new { v.Key, x })).GroupBy(v => v.Key, v => v.x));
                sub.Credentials = execution.Credentials;
                Process(sub);
                return sub.Report;
            }, execution.Sorts);
        }

        /// <summary>The table of a data set: the one named after it in the XML file of its data source.</summary>
        private object Data(Execution execution, string dataSetName)
        {
            string dataSourceName = execution.Processor.GetDataSourceName(dataSetName);
            DataSourceDefinition dataSource = execution.Processor.DataSources.First(d => d.Name == dataSourceName);
            // The data comes from an XML file and not from the data set's query: the connect
            // string's File key, or a part with no "=", names that file, as in "sales.xml; User
            // Id=a; Password=b". Where the data source prompts, the credentials given must equal
            // that string's User Id and Password.
            Dictionary<string, string> connection = dataSource.ConnectString.Split(';').Select(p => p.Split('='))
                .ToDictionary(p => p.Length > 1 ? p[0].Trim() : "File", p => p[p.Length - 1].Trim());
            NetworkCredentials credentials;
            if (dataSource.Prompt != null && (!execution.Credentials.TryGetValue(dataSource.Name, out credentials)
                || credentials.UserName != connection["User Id"] || credentials.Password != connection["Password"]))
                throw new FaultException("Microsoft.ReportingServices.DataExtensions.ReportServerDataProvider.RSDPException", "Cannot create a connection to data source '" + dataSource.Name + "'. Login failed.");
            string file = Path.Combine(_reports, connection["File"]);
            if (!File.Exists(file))
                throw new FaultException("Microsoft.ReportingServices.DataExtensions.ReportServerDataProvider.RSDPException", "Cannot open the data of data source '" + dataSource.Name + "'.");
            var data = new DataSet();
            data.ReadXml(file);
            return data.Tables[dataSetName];
        }

        private StreamCollector Render(Execution execution, string format, string deviceInfo)
        {
            XElement extension = RenderExtensions().FirstOrDefault(e => string.Equals((string)e.Attribute("Name"), format, StringComparison.OrdinalIgnoreCase));
            if (extension == null)
                throw new FaultException(Utilities + "RenderingExtensionNotFoundException", "The rendering extension " + format + " is not available.");
            Process(execution);
            var renderer = (IRenderingExtension)Activator.CreateInstance(Type.GetType((string)extension.Attribute("Type"), true));
            var collector = new StreamCollector();
            renderer.Render(execution.Report, new NameValueCollection(), StreamCollector.ParseDeviceInfo(deviceInfo), new NameValueCollection(), execution.Processor.EvaluateHeaderFooter, collector.CreateStream);
            execution.Streams = collector;
            return collector;
        }

        /// <summary>The execution's report, processed first where it is not yet.</summary>
        private Report Processed(Execution execution)
        {
            if (execution.Report == null)
                Process(execution);
            return execution.Report;
        }

        private List<List<ReportItem>> Lines(Execution execution, int page)
        {
            return PlainRenderer.GetLines(Processed(execution), page, execution.Processor.EvaluateHeaderFooter);
        }

        private IEnumerable<ReportItem> Items(Execution execution)
        {
            return Enumerable.Range(0, Processed(execution).NumberOfPages).SelectMany(p => Lines(execution, p)).SelectMany(l => l);
        }

        /// <summary>The first page from <paramref name="startPage"/> to <paramref name="endPage"/> (from 1) with the text; 0 where none has it.</summary>
        private int FindString(Execution execution, int startPage, int endPage, string text)
        {
            for (int page = startPage; page <= Math.Min(endPage, Processed(execution).NumberOfPages); page++)
                if (Lines(execution, page - 1).SelectMany(l => l).OfType<TextBox>().Any(t => t.Value != null && t.Value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0))
                    return page;
            return 0;
        }
    }
}
