// Stand-in for Microsoft ReportViewer's LocalReport (Microsoft.Reporting.WebForms), which no package
// registry here serves: it processes a local .rdlc with ReportProcessor and renders it with a registered
// rendering extension: the plain built-in PDF and HTML4.0 renderers, or one that the caller adds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.ReportingServices.ReportProcessing;
using Microsoft.ReportingServices.ReportRendering;

namespace Microsoft.Reporting
{
    /// <summary>A rendering extension that a local report can render with.</summary>
    internal sealed class LocalRenderingExtensionInfo
    {
        private string m_name;
        private bool m_isVisible;
        private Type m_type;
        private bool m_isExposedExternally;

        // The signature that MsReportServiceLocal.AddExtension reflects on; nothing reads the localized name.
        internal LocalRenderingExtensionInfo(string name, string localizedName, bool isVisible, Type type, bool isExposedExternally)
        {
            m_name = name;
            m_isVisible = isVisible;
            m_type = type;
            m_isExposedExternally = isExposedExternally;
        }

        public string Name { get { return m_name; } }
        public bool IsVisible { get { return m_isVisible && m_isExposedExternally; } }
        public Type Type { get { return m_type; } }
    }

    internal sealed class PreviewService
    {
        /// <summary>
        /// This stub lists only these two plain renderers. ReportViewer's own list holds its
        /// built-in renderers, Excel among them, which this stub lacks.
        /// </summary>
        private readonly List<LocalRenderingExtensionInfo> _extensions = new List<LocalRenderingExtensionInfo>
        {
            new LocalRenderingExtensionInfo("PDF", "Acrobat (PDF) file", true, typeof(PlainPdfRenderer), true),
            new LocalRenderingExtensionInfo("HTML4.0", "HTML 4.0", false, typeof(PlainHtmlRenderer), false)
        };

        internal IList ListRenderingExtensions()
        {
            return _extensions;
        }
    }
}

namespace Microsoft.Reporting.WebForms
{
    using Microsoft.Reporting;

    public enum ParameterDataType
    {
        Boolean,
        DateTime,
        Integer,
        Float,
        String
    }

    public enum ParameterState
    {
        HasValidValue,
        MissingValidValue,
        HasOutstandingDependencies,
        DynamicValuesUnavailable
    }

    public class ValidValue
    {
        public ValidValue(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; private set; }
        public string Value { get; private set; }
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string value)
            : this(name, new[] { value })
        {
        }

        public ReportParameter(string name, string[] values)
        {
            Name = name;
            Values = new List<string>(values ?? new string[0]);
        }

        public string Name { get; private set; }
        public List<string> Values { get; private set; }
    }

    public class ReportParameterInfo
    {
        public string Name { get; internal set; }
        public ParameterDataType DataType { get; internal set; }
        public string Prompt { get; internal set; }
        public bool PromptUser { get; internal set; }
        public bool AllowBlank { get; internal set; }
        public bool Nullable { get; internal set; }
        public bool MultiValue { get; internal set; }
        public IList<string> Values { get; internal set; }
        public IList<ValidValue> ValidValues { get; internal set; }
        public ReportParameterInfoCollection Dependencies { get; internal set; }
        public ParameterState State { get; internal set; }
    }

    /// <summary>
    /// Parameters here are found by index only, whereas ReportViewer's collection also has an
    /// indexer by parameter name.
    /// </summary>
    public class ReportParameterInfoCollection : ReadOnlyCollection<ReportParameterInfo>
    {
        internal ReportParameterInfoCollection(IList<ReportParameterInfo> list)
            : base(list)
        {
        }
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    /// <summary>
    /// This class carries nothing in this stub, whereas ReportViewer's Warning reports a code, a
    /// message and a severity.
    /// </summary>
    public class Warning
    {
    }

    public class RenderingExtension
    {
        public string Name { get; internal set; }
    }

    public class LocalProcessingException : Exception
    {
        public LocalProcessingException(string message)
            : base(message)
        {
        }
    }

    public class SubreportProcessingEventArgs : EventArgs
    {
        internal SubreportProcessingEventArgs(string reportPath, ReportParameterInfoCollection parameters)
        {
            ReportPath = reportPath;
            Parameters = parameters;
            DataSources = new ReportDataSourceCollection();
        }

        public string ReportPath { get; private set; }
        public ReportParameterInfoCollection Parameters { get; private set; }
        public ReportDataSourceCollection DataSources { get; private set; }
    }

    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    public class LocalReport
    {
        internal PreviewService m_previewService = new PreviewService();
        private string _reportPath;
        private ReportProcessor _processor;
        private Dictionary<string, string[]> _values;

        public LocalReport()
        {
            DataSources = new ReportDataSourceCollection();
        }

        public event SubreportProcessingEventHandler SubreportProcessing;

        /// <summary>
        /// Both flags are stored but never read in this stub. ReportViewer refuses external images
        /// and hyperlinks unless these flags enable them.
        /// </summary>
        public bool EnableExternalImages { get; set; }
        public bool EnableHyperlinks { get; set; }
        public ReportDataSourceCollection DataSources { get; private set; }

        public string ReportPath
        {
            get { return _reportPath; }
            set
            {
                _reportPath = value;
                _processor = null;
            }
        }

        private ReportProcessor Processor
        {
            get
            {
                if (_processor == null)
                {
                    _processor = new ReportProcessor(ReportPath);
                    _values = _processor.Parameters.ToDictionary(p => p.Name, p => p.DefaultValues);
                }
                return _processor;
            }
        }

        public ReportParameterInfoCollection GetParameters()
        {
            return GetParameters(Processor, _values);
        }

        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (ReportParameter parameter in parameters)
            {
                if (!Processor.Parameters.Any(p => p.Name == parameter.Name))
                    throw new ArgumentException(string.Format("An attempt was made to set a report parameter '{0}' that is not defined in this report.", parameter.Name));
                _values[parameter.Name] = parameter.Values.ToArray();
            }
        }

        public RenderingExtension[] ListRenderingExtensions()
        {
            return m_previewService.ListRenderingExtensions().Cast<LocalRenderingExtensionInfo>().Where(e => e.IsVisible)
                .Select(e => new RenderingExtension { Name = e.Name }).ToArray();
        }

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding, out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            LocalRenderingExtensionInfo info = m_previewService.ListRenderingExtensions().Cast<LocalRenderingExtensionInfo>()
                .FirstOrDefault(e => string.Equals(e.Name, format, StringComparison.OrdinalIgnoreCase));
            if (info == null)
                throw new ArgumentOutOfRangeException("format", string.Format("The rendering extension '{0}' is not available.", format));
            ReportProcessor processor = Processor;
            if (GetParameters(processor, _values).Any(p => p.State != ParameterState.HasValidValue))
                throw new LocalProcessingException("One or more parameters required to run the report have not been specified.");
            Report report = processor.Process(_values, name => Data(DataSources, name), ProcessSubreport, null);

            var collector = new StreamCollector();
            var extension = (IRenderingExtension)Activator.CreateInstance(info.Type);
            extension.Render(report, new System.Collections.Specialized.NameValueCollection(), StreamCollector.ParseDeviceInfo(deviceInfo),
                new System.Collections.Specialized.NameValueCollection(), processor.EvaluateHeaderFooter, collector.CreateStream);
            mimeType = collector.MimeType;
            encoding = collector.Encoding;
            fileNameExtension = collector.Extension;
            streams = collector.Streams.Keys.ToArray();
            // Warnings are always empty here, whereas ReportViewer returns the warnings that
            // processing and rendering raise.
            warnings = new Warning[0];
            return collector.Result;
        }

        private Report ProcessSubreport(string reportName, IDictionary<string, string[]> parameters)
        {
            var processor = new ReportProcessor(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(ReportPath)), reportName + Path.GetExtension(ReportPath)));
            var values = processor.Parameters.ToDictionary(p => p.Name, p => parameters.ContainsKey(p.Name) ? parameters[p.Name] : p.DefaultValues);
            var args = new SubreportProcessingEventArgs(reportName, GetParameters(processor, values));
            if (SubreportProcessing != null)
                SubreportProcessing(this, args);
            return processor.Process(values, name => Data(args.DataSources, name), ProcessSubreport, null);
        }

        private static object Data(ReportDataSourceCollection dataSources, string dataSetName)
        {
            ReportDataSource dataSource = dataSources.FirstOrDefault(d => d.Name == dataSetName);
            if (dataSource == null)
                throw new LocalProcessingException(string.Format("A data source instance has not been supplied for the data source '{0}'.", dataSetName));
            return dataSource.Value;
        }

        private static ReportParameterInfoCollection GetParameters(ReportProcessor processor, Dictionary<string, string[]> values)
        {
            // Dependencies are always empty here, and State is only ever HasValidValue or
            // MissingValidValue. ReportViewer fills in dependencies and can also report
            // outstanding dependencies.
            return new ReportParameterInfoCollection(processor.Parameters.Select(p => new ReportParameterInfo
            {
                Name = p.Name,
                DataType = (ParameterDataType)Enum.Parse(typeof(ParameterDataType), p.DataType),
                Prompt = p.Prompt,
                PromptUser = p.Prompt != null,
                AllowBlank = p.AllowBlank,
                Nullable = p.Nullable,
                MultiValue = p.MultiValue,
                Values = values[p.Name],
                ValidValues = p.ValidValues,
                Dependencies = new ReportParameterInfoCollection(new ReportParameterInfo[0]),
                State = p.IsValid(values[p.Name]) ? ParameterState.HasValidValue : ParameterState.MissingValidValue
            }).ToList());
        }
    }
}
