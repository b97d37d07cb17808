/*
 * Runs local report definitions through Microsoft.Reporting LocalReport and serves the results
 * through the base service. LoadReport and SetParameters put execution entries into ReportCache
 * that hold the report path and execution info. Render rebuilds a LocalReport from that info,
 * attaches data sources, and renders with a XAML extension registered by reflection. It then
 * deserializes the output into a Document cached under its DocumentId and keeps the LocalReport on
 * the entry, from which Export renders other formats. Data for the main report and every subreport
 * comes from the virtual GetReportDataSources, which supplies nothing here and is where a derived
 * class binds data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using Microsoft.Reporting.WebForms;
using GarteTo.Framework;
using GarteTo.Framework.Localization;
using GarteTo.Reporting.Silverlight.Server.Core;
using GarteTo.Reporting.Silverlight.Server.ReportingServices.Licensing;
using GarteTo.Framework.Licensing;
using GarteTo.ReportingService.XamlRendering;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
    using ReportParameter=GarteTo.Reporting.Silverlight.Server.Core.ReportParameter;
    using SortDirectionEnum = GarteTo.Reporting.Silverlight.Server.Core.SortDirectionEnum;
    using ReportDataSource = Microsoft.Reporting.WebForms.ReportDataSource;
    using Warning = Microsoft.Reporting.WebForms.Warning;

    [LicenseProvider(typeof(MsReportingServiceLicenseProvider))]
    public class MsReportServiceLocal : MsReportServiceBase
	{
	    #region Public Members

		/// <summary>
		/// Загрузка отчета.
		/// </summary>
		/// <param name="report">Имя отчета.</param>
		/// <param name="ReportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Информация о выполнении.</returns>
		public override ReportExecutionInfo LoadReport(string report, out ExceptionDetailBase ReportError)
		{
			ReportError = null;
			try
			{
				// External images and hyperlinks are enabled here and in CreateLocalReport, so
				// every LocalReport the service builds behaves alike.
				var localReport = new LocalReport { EnableExternalImages = true, EnableHyperlinks = true };

                // Registers the XAML renderer on this report; Render later asks for the "XAML"
                // format by this name.
                AddExtension(localReport, "XAML", "Xaml", typeof(XamlRenderer));

				localReport.ReportPath = report;
				// GetExecutionInfo supplies the ExecutionID used as the cache key, and the report
				// path is kept as the entry's document name.
				var info = LocalReportDataHelper.GetExecutionInfo(localReport);
				var executionCacheObject = new ExecutionCacheObjectLocal(info.ExecutionID, report, info);
				// Only the execution info is cached here, not the LocalReport; later calls rebuild
				// the report from this info.
				ReportCache.AddExecutionToCache(executionCacheObject.ExecutionID, executionCacheObject);
				return info;
			}
			catch (Exception ex)
			{
				CoreLogger.Error("Service::LoadReport", ex);
				ReportError = HandleError(ex);
			}

			return null;
		}

		/// <summary>
		/// Загрузка данных для вычисления выражения.
		/// </summary>
		/// <param name="id">Идентификатор отчета.</param>
		/// <param name="DrillthroughID">Идентификатор DrillThrough.</param>
		/// <param name="ReportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Информация о выполнении.</returns>
		public override ReportExecutionInfo LoadDrillthroughTarget(string id, string DrillthroughID, out ExceptionDetailBase ReportError)
		{
			// Returns the cached execution info unchanged; DrillthroughID is not consulted.
			var executionCacheObject = GetExecutionCacheObject(id, out ReportError) as ExecutionCacheObjectLocal;
			if (executionCacheObject == null)
				return null;
			return executionCacheObject.ExecutionInfo;
		}

		/// <summary>
		/// Задать credentials для источников данных.
		/// </summary>
		/// <param name="id">Идентификатор отчета.</param>
		/// <param name="credentials">Credentials.</param>
		/// <param name="ReportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Информация о выполнении.</returns>
		public override ReportExecutionInfo SetDataSourcesCredentials(string id, ReportDataSourceCredential[] credentials, out ExceptionDetailBase ReportError)
		{
			// Credentials are not handled: ReportError and the result are both null.
			ReportError = null;
			return null;
		}

		/// <summary>
		/// Задать параметры для отчета.
		/// </summary>
		/// <param name="id">Идентификатор отчета.</param>
		/// <param name="paramatersValues">Параметры.</param>
		/// <param name="parametersLanguage">Язык параметров.</param>
		/// <param name="ReportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Информация о выполнении.</returns>
		public override ReportExecutionInfo SetParameters(string id, ReportParameterValue[] paramatersValues, string parametersLanguage, out ExceptionDetailBase ReportError)
		{
			var executionCacheObject = GetExecutionCacheObject(id, out ReportError) as ExecutionCacheObjectLocal;
			if (executionCacheObject == null)
				return null;

			try
			{
				// Rebuilds the report from the cached path and parameter defaults, then applies
				// the client's values on top.
				var report = CreateLocalReport(executionCacheObject.ExecutionInfo);

				//параметры
				report.SetParameters(LocalReportDataHelper.ConvertToParameterValue(paramatersValues));

				//отчет
				var info = LocalReportDataHelper.GetExecutionInfo(report);

				// The result is cached under the ExecutionID from the fresh info and keeps the
				// original document name. If that ID differs from id, the earlier entry stays as
				// it is, and later calls such as Render must use the returned ID to see these
				// parameters.
				var newExecutionCacheObject = new ExecutionCacheObjectLocal(info.ExecutionID, executionCacheObject.DocumentName, info);
				ReportCache.AddExecutionToCache(newExecutionCacheObject.ExecutionID, newExecutionCacheObject);

				return info;
			}
			catch (Exception ex)
			{
				CoreLogger.Error("Service::SetParameters", ex);
				ReportError = HandleError(ex);
			}

			return null;
		}

        /// <summary>
        /// Перечень доступных форматов экспорта.
        /// </summary>
        /// <param name="ReportError">Ошибка при выполнении, если она была.</param>
        /// <returns>Список форматов экспорта.</returns>
        public override ExportsEnum[] ListExportsFormats(out ExceptionDetailBase ReportError)
        {
            ReportError = null;

            try
            {
                // The private overload builds a throwaway LocalReport to list formats. On failure
                // the client gets an empty array plus ReportError.
                return ListExportsFormats();
            }
            catch (Exception ex)
            {
                CoreLogger.Error("Service::ListExportsFormats", ex);
                ReportError = HandleError(ex);
            }

            return new ExportsEnum[0];
        }

		/// <summary>
		/// Свести расчетные части и осуществить рендер всего документа.
		/// </summary>
		/// <param name="id">Идентификатор отчета.</param>
		/// <param name="ReportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Идентификатор выполнения.</returns>
		public override string Render(string id, out ExceptionDetailBase ReportError)
		{
			var executionCacheObject = GetExecutionCacheObject(id, out ReportError) as ExecutionCacheObjectLocal;
			
			if (executionCacheObject == null)
			{
				return null;
			}

			try
			{
				// Device info for the XAML renderer. It holds the execution id and the full
				// request URL, plus the route parts rest, GetImageStream, id and resourceId, which
				// match GetImageStream(id, resourceId) in the base. It also carries the trial
				// flag, formatted by bool.ToString as True or False, and a fixed trial text.
				string deviceInfo = string.Format(@"
                                    <DeviceInfo>
                                        <ExecutionID>{0}</ExecutionID>
                                        <WCFServiceUrl>{1}</WCFServiceUrl>
                                        <ResServicePart>rest</ResServicePart>
                                        <ResMethodName>GetImageStream</ResMethodName>
                                        <ResExecutionIDName>id</ResExecutionIDName>
                                        <ResResourceIDName>resourceId</ResResourceIDName>
                                        <IsTrialLicense>{2}</IsTrialLicense>
                                        <TrialLicenseText>Silverlight Viewer for Reporting Services - Unregistred</TrialLicenseText>
                                    </DeviceInfo>", id, HttpContext.Current.Request.Url.AbsoluteUri, IsTrialLicence);

                // A fresh LocalReport is built for each render, with parameters taken from the
                // cached info's default values.
                var report = CreateLocalReport(executionCacheObject.ExecutionInfo);
                // Subreports request their own data through LocalReportOnSubreportProcessing,
                // which uses the same GetReportDataSources hook.
                report.SubreportProcessing += LocalReportOnSubreportProcessing;

                // Sources are cleared, then refilled from GetReportDataSources with the report's
                // current parameter values; a null return leaves the report with none.
                report.DataSources.Clear();

				var dataSources = GetReportDataSources(report.ReportPath, LocalReportDataHelper.GetParameters(report.GetParameters()));
                if (dataSources != null)
                {
                    foreach (LocalReportDataSource dataSource in dataSources)
                    {
                        report.DataSources.Add(new ReportDataSource(dataSource.Name, dataSource.Value));
                    }
                }

                String mimeType;
                String encoding;
                String fileNameExtension;
                String[] streams;
                Warning[] warnings;

                // "XAML" is the extension name registered by AddExtension in CreateLocalReport.
                var renderedDocument = report.Render("XAML", deviceInfo, out mimeType, out encoding, out fileNameExtension,
				                                  out streams, out warnings);
		        // A null or empty render caches no document, yet the ExecutionID is still
		        // returned; later document lookups use whatever DocumentId the entry already had.
		        if (renderedDocument != null && renderedDocument.Length > 0)
		        {
		            var document = Deserialize(renderedDocument);
		            // A result that is not a serialized DocumentEx throws here and is reported
		            // through HandleError like any other failure.
		            if (document == null)
		                throw new Exception();

		            // The entry now points to the rendered document and keeps the LocalReport,
		            // which Export renders from.
		            executionCacheObject.DocumentId = document.DocumentId;
		            executionCacheObject.LocalReport = report;
		            ReportCache.AddDocumentToCache(executionCacheObject.DocumentId, document);
		        }
				return executionCacheObject.ExecutionID;
			}
			catch (Exception ex)
			{
				CoreLogger.Error("Service::Render", ex);
				ReportError = HandleError(ex);
			}

			return null;
		}

		/// <summary>
		/// Сортировка.
		/// </summary>
		/// <param name="id">Идентификатор отчета.</param>
		/// <param name="elementId">Идентификатор сортируемого элемента.</param>
		/// <param name="sortDirection">Направление сортировки.</param>
		/// <param name="reportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Информация о выполнении.</returns>
		public override int Sort(string id, string elementId, SortDirectionEnum sortDirection, out ExceptionDetailBase reportError)
		{
			// Sorting is not handled: there is no error and the result is -1.
			reportError = null;
			return -1;
		}

		/// <summary>
		/// Метод, осущещствляющий поиск в документе.
		/// </summary>
		/// <param name="id">Идентификатор отчета.</param>
		/// <param name="findOptions">Опции для поиска.</param>
		/// <param name="ReportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Результат поиска.</returns>
		public override SearchResult Find(string id, FindOptions findOptions, out ExceptionDetailBase ReportError)
		{
			// Search is not handled: there is no error and the result is null.
			ReportError = null;
			return null;
		}

		/// <summary>
		/// Метод, осуществляющий экспорт.
		/// </summary>
		/// <param name="id">Идентификатор отчета.</param>
		/// <param name="documentName">Имя сохраняемого документа.</param>
		/// <param name="format">Формат.</param>
		/// <returns>Поток с выгруженным документом.</returns>
		public override Stream Export(string id, string documentName, string format)
		{
			ExceptionDetailBase reportError;
			// An unknown id returns null; the lookup error is dropped because Export returns only
			// a stream.
			var executionCacheObject = GetExecutionCacheObject(id, out reportError) as ExecutionCacheObjectLocal;
			if (executionCacheObject == null)
				return null;

			try
			{
                // Format names are upper-cased before conversion. A format that converts to
                // Unknown, or that ListExportsFormats does not offer, gets a localized text
                // message sent as text/html in place of a file, with the status code unchanged.
                var formatEnum = ServiceDataHelper.ConvertToExportsEnum(format.ToUpper());
                if (formatEnum == ExportsEnum.Unknown || ListExportsFormats().Where(p => p == formatEnum).Count() == 0)
                {
                    WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
                    return new MemoryStream(Encoding.GetEncoding(1251).GetBytes(Language.CurrentLanguage.GetString("Common.Exceptions", "UnsupportedExportFormat", "Unsupported export format"))) { Position = 0 };
                }

                string deviceInfo = null;
                if (formatEnum == ExportsEnum.Html)
                {
		            var uri = HttpContext.Current.Request.Url;
		            var root = uri.ToString();
		            var indexOfLastSegment = root.IndexOf(uri.Segments[uri.Segments.Length - 1]);
		            root = root.Substring(0, indexOfLastSegment);

		            // The ampersand is written as &amp; because streamRoot is embedded in the XML
		            // device info.
		            var streamRoot = string.Format("{0}GetImageStream?id={1}&amp;resourceId=", root, id);
		            deviceInfo = string.Format("<DeviceInfo><StreamRoot>{0}</StreamRoot></DeviceInfo>", streamRoot);
                    // HTML requests are rendered with LocalReport's HTML4.0 extension, whatever
                    // spelling the client sent.
                    format = "HTML4.0";
                }
                // Uses the LocalReport stored by Render. If none is stored, the Render call below
                // throws, the exception is caught, and the method returns null.
                var report = executionCacheObject.LocalReport;
                String mimeType;
                String encoding;
                String fileNameExtension;
                String[] streams;
                Warning[] warnings;
                // deviceInfo stays null for formats other than HTML, so they render with default
                // settings.
                var stream = new MemoryStream(report.Render(format, deviceInfo, out mimeType, out encoding, out fileNameExtension, out streams, out warnings));
			    WebOperationContext.Current.OutgoingResponse.ContentType = mimeType;
			    var documentOutName = documentName;
				// The file name drops any path before the last '/' and removes ".rdlc" when the
				// name ends with it, then adds the renderer's extension in quotes. For example,
				// Reports/Sales.rdlc rendered with fileNameExtension pdf gives "Sales.pdf".
				if(documentName.Contains("/"))
				{
					var index = documentName.LastIndexOf('/');
					documentOutName = documentName.Substring(index+1);				
				}
                if (documentName.EndsWith(".rdlc"))
                {
                    documentOutName = documentOutName.Replace(".rdlc", "");
                }
                documentOutName = string.Format("\"{0}.{1}\"", documentOutName, fileNameExtension);
				// PDF and HTML open in the browser (inline); every other format is offered as a
				// download (attachment).
				switch (formatEnum)
				{
			        case ExportsEnum.Pdf:
			        case ExportsEnum.Html:
                        WebOperationContext.Current.OutgoingResponse.Headers.Add("Content-Disposition", "inline; filename=" + documentOutName);
                        break;
                    default:
                        WebOperationContext.Current.OutgoingResponse.Headers.Add("Content-Disposition", "attachment; filename=" + documentOutName);
                        break;
				}
			    WebOperationContext.Current.OutgoingResponse.ContentLength = stream.Length;
                return stream;
			}
			catch (Exception ex)
			{
				// Failures are only logged: the client receives null and no ReportError.
				CoreLogger.Error("Service::Export", ex);
			}

			return null;
		    }

        /// <summary>
        /// Получение изображения документа.
        /// </summary>
        /// <param name="executionId">Идентификатор документа.</param>
        /// <param name="imageId">Идентификатор изображения документа.</param>
        /// <returns>Изображение документа.</returns>
        public override Stream GetHtmlImage(string executionId, string imageId)
        {
            return null;
        }

        /// <summary>
        /// Возвращает перечень источников данных отчета
        /// </summary>
        /// <param name="reportName">Имя отчета</param>
        /// <param name="reportParameters">Передаваемые параметры</param>
        /// <returns>Источники данных</returns>
        public virtual IList<LocalReportDataSource> GetReportDataSources(string reportName, ReportParameter[] reportParameters)
	    {
            // The default supplies no data sources; overriding this is how data reaches reports.
            // It is called for the main report in Render and for each subreport, keyed by report
            // path and parameter values.
            return new List<LocalReportDataSource>();
	    }
	    #endregion

		#region Private Members

        protected internal override Stream GetHtmlExport(string id, string documentName)
	    {
            // Routes the base class's Print through Export, so Print receives whatever Export
            // returns for HTML4.0.
            return Export(id, documentName, "HTML4.0");
	    }

        private void AddExtension(LocalReport report, string name, string localizedName, Type extensionType)
        {
            // Reflection reads LocalReport's private m_previewService field and calls its
            // ListRenderingExtensions; the returned IList is then modified in place. These member
            // names must exist in the loaded reporting assembly, because a null from GetField or
            // GetMethod makes the next line throw.
            var fieldInfo = report.GetType().GetField("m_previewService", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            MethodInfo methodInfo = fieldInfo.FieldType.GetMethod("ListRenderingExtensions", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var list = methodInfo.Invoke(fieldInfo.GetValue(report), null) as IList;

            if (list != null)
            {
                var coreAssembly = typeof(Microsoft.ReportingServices.ReportRendering.IRenderingExtension).Assembly;
                // Builds an internal LocalRenderingExtensionInfo through its non-public
                // five-argument constructor, passing the name, the localized name, the extension
                // type and two true flags.
                var infoType = coreAssembly.GetType("Microsoft.Reporting.LocalRenderingExtensionInfo");

                var ctor = infoType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                                                   new[] { typeof(string), typeof(string), typeof(bool), typeof(Type), typeof(bool) }, null);

                var info = ctor.Invoke(new object[] { name, localizedName, true, extensionType, true });
                if (info != null)
                {
                    list.Add(info);
                }

                // Every entry in the list, including the built-in ones, gets its private
                // m_isVisible and m_isExposedExternally fields set to true.
                foreach (var ext in list)
                {
                    var visibleProperty = ext.GetType().GetField("m_isVisible", BindingFlags.Instance | BindingFlags.NonPublic);
                    var externalProperty = ext.GetType().GetField("m_isExposedExternally", BindingFlags.Instance | BindingFlags.NonPublic);
                    visibleProperty.SetValue(ext, true);
                    externalProperty.SetValue(ext, true);
                }
            }
        }

		/// <summary>
		/// Создает отчет.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		private LocalReport CreateLocalReport(ReportExecutionInfo info)
		{
			// Parameters are restored from each cached parameter's DefaultValues, so the rebuilt
			// report starts from the values recorded in the execution info.
			LocalReport localReport = CreateLocalReport(info.ReportName);

			var parameters = new List<Microsoft.Reporting.WebForms.ReportParameter>();
			foreach (var p in info.Parameters)
			{
				parameters.Add(new Microsoft.Reporting.WebForms.ReportParameter(p.Name, p.DefaultValues));
			}

			localReport.SetParameters(parameters);

			return localReport;
		}

		private LocalReport CreateLocalReport(string reportName)
		{
			// Same settings as LoadReport, including the XAML extension, so every rebuilt report
			// can render XAML.
			var localReport = new LocalReport { EnableExternalImages = true, EnableHyperlinks = true, ReportPath = reportName };

			AddExtension(localReport, "XAML", "Xaml", typeof(XamlRenderer));
			return localReport;
		}

        private ExportsEnum[] ListExportsFormats()
        {
            var exportFormats = new List<ExportsEnum>();
            // A throwaway report is used only to list extensions. It receives the XAML extension
            // and the visibility changes from AddExtension before the list is read.
            var localReport = new LocalReport { EnableExternalImages = true, EnableHyperlinks = true };

            AddExtension(localReport, "XAML", "Xaml", typeof(XamlRenderer));

            var formats = localReport.ListRenderingExtensions();
            foreach (var format in formats.AsEnumerable())
            {
                // Names are upper-cased before mapping, and any name ServiceDataHelper cannot map
                // to a known ExportsEnum is dropped.
                var formatEnum = ServiceDataHelper.ConvertToExportsEnum(format.Name.ToUpper());
                if (formatEnum != ExportsEnum.Unknown)
                {
                    exportFormats.Add(formatEnum);
                }
            }
            return exportFormats.ToArray();
        }

        private void LocalReportOnSubreportProcessing(object sender, SubreportProcessingEventArgs args)
        {
            // Clears the data sources the subreport already had and refills them from
            // GetReportDataSources with the subreport's path and parameters; a null return leaves
            // it without data.
            args.DataSources.Clear();

            var dataSources = GetReportDataSources(args.ReportPath, LocalReportDataHelper.GetParameters(args.Parameters));
            if (dataSources != null)
            {
                foreach (LocalReportDataSource dataSource in dataSources)
                {
                    args.DataSources.Add(new ReportDataSource(dataSource.Name, dataSource.Value));
                }
            }
        }
        #endregion
    }
}
