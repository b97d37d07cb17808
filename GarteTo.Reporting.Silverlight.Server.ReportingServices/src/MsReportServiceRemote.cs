using System;
using System.Linq;
using System.Net;
using System.IO;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using GarteTo.Framework.Localization;
using GarteTo.Reporting.Silverlight.Server.Core;
using GarteTo.Reporting.Silverlight.Server.ReportingServices.Licensing;
using Microsoft.ReportingServices.ReportRendering;
using Microsoft.ReportingServices.ReportProcessing;
namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	/// <summary>
	/// Предоставляет методы для работы с сервисом SQL Server Reporting Services, установленным 
	/// на удалённом компьютере.
	/// </summary>
	[global::System.ComponentModel.LicenseProvider(typeof(MsReportingServiceLicenseProvider))]
	public class MsReportServiceRemote : MsReportServiceBase
	{
		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public MsReportServiceRemote()
		{
		}

		/// <summary>
		/// Загружает в память отчет, определенный описанием <paramref name="report"/>.
		/// </summary>
		/// <param name="report">
		/// Sql Server Expression отчета, который надо загрузить,
		/// с указанием пути к отчету прим. "/SalesOrderDetail/SalesOrderDetail"
		/// </param>
		/// <param name="ReportError">Объект <see cref="T:ExceptionDetailBase"/>.</param>
		/// <returns>
		/// Информация о загруженном отчете или <b>null</b>, если произошла ошибка.
		/// </returns>
		public override ReportExecutionInfo LoadReport(string report, out ExceptionDetailBase ReportError)
		{
			ReportError = null;

			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout()))
			{
				try
				{
					ReportExecutionInfo remoteReportExecutionInfo = service.LoadReport(report, null);
					ReportCache.AddExecutionToCache(remoteReportExecutionInfo.ExecutionID, new ExecutionCacheObject(remoteReportExecutionInfo.ExecutionID, report));
					return remoteReportExecutionInfo;
				}
				catch (Exception ex)
				{
					ReportError = HandleError(ex);
				}
			}
			return null;
		}

		/// <summary>
		/// Получает отчёт в случае cross-отчёта (отчёта связанного с другим отчётом).
		/// </summary>
		/// <param name="id">Id родительского отчета.</param>
		/// <param name="DrillthroughID">Id cross-отчета.</param>
		/// <param name="ReportError">Объект, описывающий ошибку, если она произошла.
		/// Если ошибки не произошло, равно <see langword="null"/>.</param>
		/// <returns>
		/// Информация о новом отчёте в случае успеха или <see langword="null"/>,
		/// если произошла ошибка.
		/// </returns>
		public override ReportExecutionInfo LoadDrillthroughTarget(string id, string DrillthroughID, out ExceptionDetailBase ReportError)
		{
			ExecutionCacheObject executionCacheObject = GetExecutionCacheObject(id, out ReportError);
			if (executionCacheObject == null) return null;
			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout(), id))
			{
				try
				{
					ReportExecutionInfo remoteReportExecutionInfo = service.LoadDrillthroughTarget(DrillthroughID);
					ReportCache.AddExecutionToCache(remoteReportExecutionInfo.ExecutionID, new ExecutionCacheObject(remoteReportExecutionInfo.ExecutionID, remoteReportExecutionInfo.ReportName));
					return remoteReportExecutionInfo;
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::LoadDrillthroughTarget", ex);
					ReportError = this.HandleError(ex);
				}
			}
			return null;
		}

		/// <summary>
		/// Устанавливает restricted выбранному источнику данных для текущего отчета.
		/// </summary>
		/// <param name="id">Id отчета.</param>
		/// <param name="credentials">
		/// Restricted источникам данных, которые необходимо передать отчету.
		/// </param>
		/// <param name="ReportError">
		/// Объект, описывающий ошибку, если она произошла.
		/// Если ошибки не произошло, равно <see langword="null"/>.
		/// </param>
		/// <returns>
		/// Информацию об отчете с обновлённым состоянием в случае успеха или
		/// <see langword="null"/>, если произошла ошибка.
		/// </returns>
		public override ReportExecutionInfo SetDataSourcesCredentials(string id,
			ReportDataSourceCredential[] credentials,
			out ExceptionDetailBase ReportError)
		{
			ExecutionCacheObject executionCacheObject = this.GetExecutionCacheObject(id, out ReportError);
			if (executionCacheObject == null) return null;
			using (ServiceConnection service = new ServiceConnection(this.GetServiceUrl(), this.GetServiceCredentials(), GetServiceTimeout(), id))
			{
				try
				{
					return service.SetExecutionCredentials(credentials);
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::SetDataSourcesCredentials", ex);
					ReportError = this.HandleError(ex);
				}
			}
			return null;
		}

		/// <summary>
		/// Устанавливает параметры для текущего отчета.
		/// </summary>
		/// <param name="id">Id отчета.</param>
		/// <param name="paramatersValues">
		/// Параметры, которые необходимо передать отчету на сервер.
		/// </param>
		/// <param name="parametersLanguage">
		/// Язык(и) параметров, указанных через запятую.
		/// При указании нескольких языков, таблица переводов для динамических текстовых записей
		/// формирующиеся непосредственно сервером отчетов, будет содержать записи для указанных языков.
		/// Если язык не указан, то будет использоваться язык отчета по умолчанию.
		/// </param>
		/// <param name="ReportError">
		/// Объект, описывающий ошибку, если она произошла.
		/// Если ошибки не произошло, равно <see langword="null"/>.
		/// </param>
		/// <returns>
		/// Информацию об отчете с обновлённым состоянием в случае успеха или
		/// <see langword="null"/>, если произошла ошибка.
		/// </returns>
		public override ReportExecutionInfo SetParameters(string id, ReportParameterValue[] paramatersValues, string parametersLanguage, out ExceptionDetailBase ReportError)
		{
			ExecutionCacheObject executionCacheObject = GetExecutionCacheObject(id, out ReportError);
			if (executionCacheObject == null) return null;

			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout(), id))
			{
				try
				{
					return service.SetExecutionParameters(paramatersValues, parametersLanguage);
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::SetParameters", ex);
					ReportError = HandleError(ex);
				}
			}
			return null;
		}

		/// <summary>
		/// Получает список форматов, в которых можно экспортировать отчёт.
		/// </summary>
		/// <param name="ReportError">
		/// Объект, описывающий ошибку, если она произошла.
		/// Если ошибки не произошло, равно <see langword="null"/>.
		/// </param>
		/// <returns>Массив <see cref="ExportsEnum"/>, определяющий доступные форматы.</returns>
		public override ExportsEnum[] ListExportsFormats(out ExceptionDetailBase ReportError)
		{
			ReportError = null;

			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout()))
			{
				try
				{
					return service.ListRenderingExtensions();
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::ListExportsFormats", ex);
					ReportError = HandleError(ex);
				}
			}
			return new ExportsEnum[0];
		}

		/// <summary>
		/// Осуществляет рендер отчета в формат Xaml.
		/// </summary>
		/// <param name="id">Id отчета.</param>
		/// <param name="ReportError">
		/// Объект, описывающий ошибку, если она произошла.
		/// Если ошибки не произошло, равно <see langword="null"/>.
		/// </param>
		/// <returns>Id рендер-сессии.</returns>
		public override string Render(string id, out ExceptionDetailBase ReportError)
		{
			ExecutionCacheObject executionCacheObject = GetExecutionCacheObject(id, out ReportError);
			if (executionCacheObject == null) return null;

			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout(), id))
			{
				try
				{
					string extension, mimeType, encoding;
					Warning[] warnings;
					string[] streamIds;
					string deviceinfo = string.Format(@"
                                        <DeviceInfo>
                                            <ExecutionID>{0}</ExecutionID>
                                            <WCFServiceUrl>{1}</WCFServiceUrl>
                                            <ResServicePart>rest</ResServicePart>
                                            <ResMethodName>GetImageStream</ResMethodName>
                                            <ResExecutionIDName>id</ResExecutionIDName>
                                            <ResResourceIDName>resourceId</ResResourceIDName>
                                            <IsTrialLicense>{2}</IsTrialLicense>
                                            <TrialLicenseText>Silverlight Viewer for Reporting Services - Unregistred</TrialLicenseText>
                                        </DeviceInfo>", id, System.Web.HttpContext.Current.Request.Url.AbsoluteUri, IsTrialLicence);
					byte[] xamlData = service.Render("XAML", deviceinfo, out extension, out mimeType, out encoding, out warnings, out streamIds);

					if (xamlData != null && xamlData.Length > 0)
					{
						Document doc = Deserialize(xamlData);
						if (doc == null) throw new NoDocumentException(Language.CurrentLanguage.GetString("Common.Exceptions", "DocumentRenderingError",
																						 "Unable to render the document"));
						executionCacheObject.DocumentId = doc.DocumentId;
						ReportCache.AddDocumentToCache(executionCacheObject.DocumentId, doc);
					}
					return executionCacheObject.ExecutionID;
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::Render", ex);
					ReportError = HandleError(ex);
				}

			}
			return null;
		}

		/// <summary>
		/// Осуществляет сортировку отчета.
		/// </summary>
		/// <param name="id">Id отчета.</param>
		/// <param name="elementId">Id элемента.</param>
		/// <param name="sortDirection">Направление сортировки.</param>
		/// <param name="reportError">
		/// Объект, описывающий ошибку, если она произошла.
		/// Если ошибки не произошло, равно <see langword="null"/>.
		/// </param>
		/// <returns>Номер страницы для начала отображения.</returns>
		public override int Sort(string id, string elementId, Core.SortDirectionEnum sortDirection, out ExceptionDetailBase reportError)
		{
			ExecutionCacheObject executionCacheObject = GetExecutionCacheObject(id, out reportError);
			if (executionCacheObject == null) return -1;

			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout(), id))
			{
				try
				{
					string actualReportItem;
					int numPages;
					return service.Sort(elementId, GetSortDirection(sortDirection), false, out actualReportItem, out numPages);
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::Sort", ex);
					reportError = HandleError(ex);
				}
			}
			return -1;
		}

		public override SearchResult Find(string id, FindOptions findOptions, out ExceptionDetailBase ReportError)
		{
			ExecutionCacheObject executionCacheObject = GetExecutionCacheObject(id, out ReportError);
			if (executionCacheObject == null) return null;

			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout(), id))
			{
				try
				{
					Document document = ReportCache.GetDocumentFromCache(executionCacheObject.DocumentId) as Document;
					if (document == null) throw ExceptionBuilder.DocumentOutOfCache();

					int startPageIndex = findOptions.StartLocation.PageIndex + 1;
					int endPageIndex = document.DocumentInfo.PagesSizes.Length;
					if (findOptions.StartLocation.EndPageIndex >= 0)
						endPageIndex = findOptions.StartLocation.EndPageIndex + 1;

					int index = service.FindString(startPageIndex, endPageIndex, findOptions.FindText);
					if(index > 0)
						return new SearchResult
						{
							TextFound = true,
							SearchType = SearchTypeEnum.Document,
							PageIndex = index - 1,
							Direction = findOptions.Direction,
							FindText = findOptions.FindText,
							FromBegining = findOptions.FromBegining
						};
				    return new SearchResult
				           	{
				           		TextFound = false,
				           		SearchType = SearchTypeEnum.Document,
				           		PageIndex = findOptions.StartLocation.PageIndex,
				           		Direction = findOptions.Direction,
				           		FindText = findOptions.FindText,
				           		FromBegining = findOptions.FromBegining
				           	};
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::Find", ex);
					ReportError = HandleError(ex);
				}
			}
			return null;
		}

		#region Вспомогательные методы.

		/// <summary>
		/// Позволяет преобразовать значения <see cref="Core.SortDirectionEnum"/> в <see cref="SortDirectionEnum"/>.
		/// </summary>
		/// <param name="direction"><see cref="Core.SortDirectionEnum"/> для преобразования.</param>
		/// <returns>Объект соответствующего типа</returns>
		private SortDirectionEnum GetSortDirection(Core.SortDirectionEnum direction)
		{
			switch (direction)
			{
				case Core.SortDirectionEnum.Ascending: return SortDirectionEnum.Ascending;
				case Core.SortDirectionEnum.Descending: return SortDirectionEnum.Descending;
				case Core.SortDirectionEnum.None: return SortDirectionEnum.None;
			}
			return SortDirectionEnum.None;
		}

		#endregion

		/// <summary>
		/// Получает объект представляющий стрим сервиса
		/// </summary>
		/// <param name="id">Id рендер-сессии.</param>
		/// <param name="documentName">Наименование документа.</param>
		/// <param name="format">Формат в который рендерить.</param>
		/// <returns>Объект представляющий стрим сервиса.</returns>
		public override Stream Export(string id, string documentName, string format)
		{
			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout(), id))
			{
				try
				{
					ExportsEnum exportFormat = ServiceDataHelper.ConvertToExportsEnum(format.ToUpper());
					// Если с сервиса не получен список форматов или данный формат экспорта не поддерживается,
					// то выдаём сообщение об этом.
					if (exportFormat == ExportsEnum.Unknown || service.ListRenderingExtensions().Where(p => p == exportFormat).Count() == 0)
					{
						WebOperationContext.Current.OutgoingResponse.ContentType = @"text/html";
						return new MemoryStream(Encoding.GetEncoding(1251).GetBytes(Language.CurrentLanguage
							.GetString("Common.Exceptions", "UnsupportedExportFormat",
									   "Unsupported export format")))
						{
							Position = 0
						};
					}
					else
					{
						string extension, mimeType, encoding;
						Warning[] warnings;
						string[] streamIDs;

						string deviceinfo = null;
						if (exportFormat == ExportsEnum.Html)
						{
							Uri requestUri = HttpContext.Current.Request.Url;
							string parentUrl = requestUri.ToString();
							int index = parentUrl.IndexOf(requestUri.Segments[requestUri.Segments.Length - 1]);
							parentUrl = parentUrl.Substring(0, index);

							string imageUrl = string.Format(@"{0}GetHtmlImage?executionId={1}&amp;imageId=", parentUrl, id);
							deviceinfo = string.Format(@"<DeviceInfo><StreamRoot>{0}</StreamRoot></DeviceInfo>", imageUrl);
							// При экспорте в формат HTML всегда передаём, что содержимое экспорта HTML3.2, потому что от сервиса
							// зашиты ссылки связанные с этой версией.
							format = "HTML3.2";
						}
						MemoryStream result = new MemoryStream(service.Render(format, deviceinfo, out extension, out mimeType,
															  out encoding,
															  out warnings, out streamIDs));
						WebOperationContext.Current.OutgoingResponse.ContentType = mimeType;

						string expFileName = documentName;
						if (documentName.Contains(@"/"))
						{
							int index = documentName.LastIndexOf('/');
							expFileName = documentName.Substring(index + 1);
						}
						expFileName = string.Format("\"{0}.{1}\"", expFileName, extension);

						switch (exportFormat)
						{
							case ExportsEnum.Html:
							case ExportsEnum.Image:
								WebOperationContext.Current.OutgoingResponse.Headers.Add("Content-Disposition", "inline; filename=" + expFileName);
								break;
							default:
								WebOperationContext.Current.OutgoingResponse.Headers.Add("Content-Disposition", "attachment; filename=" + expFileName);
								break;
						}
						WebOperationContext.Current.OutgoingResponse.ContentLength = result.Length;
						return result;
					}
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::Export", ex);
				}
			}
			return null;
		}

		/// <summary>
		/// Получает объект представляющий стрим сервиса
		/// </summary>
		/// <param name="executionId">Id сессии.</param>
		/// <param name="imageId">Id картинки в HTML отчёта на клиенте.</param>
		/// <returns>Объект представляющий стрим сервиса.</returns>
		public override System.IO.Stream GetHtmlImage(string executionId, string imageId)
		{
			using (ServiceConnection service = new ServiceConnection(GetServiceUrl(), GetServiceCredentials(), GetServiceTimeout(), executionId))
			{
				try
				{
					string mimeType, encoding;
					MemoryStream result = new MemoryStream(service.RenderStream("HTML3.2", imageId, null, out encoding, out mimeType));
					WebOperationContext.Current.OutgoingResponse.ContentType = mimeType;
					return result;
				}
				catch (Exception ex)
				{
					CoreLogger.Error("Service::GetHtmlImage", ex);
					return null;
				}
			}
		}

		#region Параметры сервиса

		/// <summary>
		/// Получает учётные данные для подключения к серверу отчётов.
		/// </summary>
		protected virtual ICredentials GetServiceCredentials()
		{
			var type = GetType();
			string assemblyName = type.Assembly.GetName().Name;
			string typeName = string.Format("{0}, {1}", type.FullName, assemblyName);
			var service = ServicesConfigurationManager.ServicesConfigurationSection.GetService(typeName);

			if (service.MsReportingServerConfigurationElement.Credentials.IsEmpty) return CredentialCache.DefaultCredentials;

			string domain = service.MsReportingServerConfigurationElement.Credentials.Domain;
			string userName = service.MsReportingServerConfigurationElement.Credentials.UserName;
			string password = service.MsReportingServerConfigurationElement.Credentials.Password;

			return new NetworkCredential(userName, password, domain);
		}

		/// <summary>
		/// Вывод для адреса с сервера
		/// </summary>
		protected virtual string GetServiceUrl()
		{
			var type = GetType();
			string assemblyName = type.Assembly.GetName().Name;
			string typeName = string.Format("{0}, {1}", type.FullName, assemblyName);
			var service = ServicesConfigurationManager.ServicesConfigurationSection.GetService(typeName);

			return service.MsReportingServerConfigurationElement.Url;
		}

		/// <summary>
		/// Вывод таймаута
		/// </summary>
		protected int GetServiceTimeout()
		{
			var type = GetType();
			string assemblyName = type.Assembly.GetName().Name;
			string typeName = string.Format("{0}, {1}", type.FullName, assemblyName);
			var service = ServicesConfigurationManager.ServicesConfigurationSection.GetService(typeName);

			return service == null || service.MsReportingServerConfigurationElement == null ?
				0 : service.MsReportingServerConfigurationElement.Timeout;
		}

		/// <summary>
		/// Получает stream, связанный c экспортом Html.
		/// </summary>
		/// <param name="documentName">Название экспортируемого документа.</param>
		/// <returns>Объект <see cref="Stream"/>.</returns>
		protected internal override Stream GetHtmlExport(string id, string documentName)
		{
			return Export(id, documentName, "HTML3.2");
		}

		#endregion
	}
}
