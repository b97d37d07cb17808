/*
 * Serves report documents that have already been rendered and cached, and exposes them over WCF
 * web requests: document and page info, embedded resources, fonts, localization files and a
 * printable HTML page. Each per-document call resolves the id through GetExecutionCacheObject,
 * then looks up the rendered Document in ReportCache by the entry's DocumentId, so a derived
 * class's render step must have stored it first. Print depends on a derived class overriding
 * GetHtmlExport, which returns null here. Licensing is checked in the constructor and feeds
 * IsTrialLicence, and the registration-key members act only inside a designer site.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.ServiceModel.Web;
using System.Text;
using System.Windows.Forms;
using GarteTo.Framework;
using GarteTo.Framework.Licensing;
using GarteTo.Reporting.Silverlight.LinkExtension;
using GarteTo.Reporting.Silverlight.Server.Core;
using GarteTo.Reporting.Silverlight.Server.ReportingServices.Licensing;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;
using System.Web;


namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
    /// <summary>
    /// LicenseManager.Validate in ValidateLicense uses the provider named here to produce the
    /// license for this type.
    /// </summary>
    [LicenseProvider(typeof(MsReportingServiceLicenseProvider))]
	[LicenseOption("MsReporting.Silverlight")]
    public abstract class MsReportServiceBase : AbstractReportService
    {
	    /// <summary>
	    /// Stays null when validation threw a LicenseException, and IsTrialLicence then treats the
	    /// instance as trial.
	    /// </summary>
	    private GarteToLicense _license;
        /// <summary>
        /// One-shot designer timer created by SetRegKey; timer_Tick disables it on its first tick.
        /// </summary>
        private Timer _timer;

		/// <summary>
		///  Конструктор.
		/// </summary>
		protected MsReportServiceBase()
		{
			// A LicenseException is swallowed inside ValidateLicense, so a missing license does
			// not stop construction and the instance simply runs as trial.
			ValidateLicense();

		}

		/// <summary>
		/// Получение информации о документе.
		/// </summary>
		/// <param name="id">Идентификатор документа.</param>
		/// <param name="ReportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Информация о документе.</returns>
		public override DocumentInfo GetDocumentInfo(string id, out ExceptionDetailBase ReportError)
		{
			// A null result returns null and leaves ReportError as GetExecutionCacheObject set it.
			ExecutionCacheObject executionCacheObject = GetExecutionCacheObject(id, out ReportError);

			if (executionCacheObject == null)
			{
				return null;
			}

			try
			{
				// The rendered document can be missing from ReportCache even when the execution
				// entry exists. A missing document is raised as DocumentOutOfCache so it takes the
				// same logging and HandleError path as any other failure.
				var document = ReportCache.GetDocumentFromCache(executionCacheObject.DocumentId) as Document;

				if (document == null)
				{
					throw ExceptionBuilder.DocumentOutOfCache();
				}

				return document.DocumentInfo;
			}
			catch (Exception ex)
			{
				CoreLogger.Error("Service::GetDocumentInfo", ex);
				// Errors are handed back through ReportError instead of being thrown, and the
				// method falls through to return null.
				ReportError = HandleError(ex);
			}

			return null;
		}

		/// <summary>
		/// Получение информации о странице.
		/// </summary>
		/// <param name="id">Идентификатор документа.</param>
		/// <param name="pageNumber">Номер страницы.</param>
		/// <param name="ReportError">Ошибка при выполнении, если она была.</param>
		/// <returns>Информация о странице.</returns>
		public override PageInfo GetPageInfo(string id, int pageNumber, out ExceptionDetailBase ReportError)
		{
			ExecutionCacheObject executionCacheObject = GetExecutionCacheObject(id, out ReportError);

			if (executionCacheObject == null)
			{
				return null;
			}

			try
			{
				var document = ReportCache.GetDocumentFromCache(executionCacheObject.DocumentId) as Document;

				if (document == null)
				{
					throw ExceptionBuilder.DocumentOutOfCache();
				}

				// Any exception from the page lookup, such as an index outside Pages, is caught
				// below and turned into ReportError.
				return document.Pages[pageNumber];
			}
			catch (Exception ex)
			{
				CoreLogger.Error("Service::GetPageInfo", ex);
				ReportError = HandleError(ex);
			}

			return null;
		}

		/// <summary>
		/// Инициализация сервиса.
		/// </summary>
		public override void Init()
		{
		}

        /// <summary>
        /// Печать.
        /// </summary>
        /// <param name="id">Идентификатор документа.</param>
        /// <param name="documentName">Имя документа.</param>
        /// <returns>Результат печати.</returns>
	    public override System.IO.Stream Print(string id, string documentName)
	    {
	        // In this class GetHtmlExport returns null, so Print returns null unless a derived
	        // class overrides it.
	        Stream exported = GetHtmlExport(id, documentName);
		    if (exported == null)
		    {
			    return null;
		    }
	        // The export is copied out whole, decoded with code page 1251, patched, and re-encoded
	        // with the same code page so the bytes round-trip.
	        byte[] htmlArray = new byte[exported.Length];
            exported.Position = 0;
	        exported.Read(htmlArray, 0, (int) exported.Length);
		    string html = Encoding.GetEncoding(1251).GetString(htmlArray);
		    // Adds a printPage function before </head> that prints and then closes the window,
		    // unless navigator.appName equals the tested name. That browser is handled by the
		    // script added at </body> instead. Replace matches only the exact lowercase tag, so
		    // HTML without it is left unchanged.
		    html = html.Replace("</head>", "<script type='text/javascript'>function printPage(){ var browser=navigator.appName; if (browser!='Microsoft Internet Explorer') {print();setTimeout(function(){close();}, 0); }}</script></head>");
		    // The onload attribute runs printPage once the page has loaded.
		    html = html.Replace("<body", "<body onload='printPage()' ");
		    // The end-of-body script moves the window to the top-left corner and enlarges it to
		    // the available screen size. For the browser name excluded in printPage, this script
		    // prints and closes, so each browser name takes one of the two print paths.
		    html = html.Replace("</body>", "<script type='text/javascript'>top.window.moveTo(0,0);if (document.all) {top.window.resizeTo(screen.availWidth,screen.availHeight);}else if (document.layers||document.getElementById) {if (top.window.outerHeight<screen.availHeight||top.window.outerWidth<screen.availWidth){top.window.outerHeight = screen.availHeight;top.window.outerWidth = screen.availWidth;}}; var browser=navigator.appName; if (browser=='Microsoft Internet Explorer') {print();setTimeout(function(){close();}, 0);} </script></body>");
		    // The content type is set on the current WCF web response, so this method needs an
		    // active WebOperationContext.
		    WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
	        var stream = new MemoryStream(Encoding.GetEncoding(1251).GetBytes(html)) {Position = 0};
		    return stream;
	    }

	    /// <summary>
		/// Получение изображения документа.
		/// </summary>
		/// <param name="id">Идентификатор документа.</param>
		/// <param name="resourceId">Идентификатор ресурса.</param>
		/// <returns>Изображение документа.</returns>
		public override Stream GetImageStream(string id, string resourceId)
		{
			ExceptionDetailBase reportError;
			// The lookup error is discarded: an unknown id returns null without setting a status
			// code.
			ExecutionCacheObject executionCacheObject = GetExecutionCacheObject(id, out reportError);
			if (executionCacheObject == null)
			{
				return null;
			}
		    Document document = ReportCache.GetDocumentFromCache(executionCacheObject.DocumentId) as Document;
		    if (document == null)
		    {
			    // A document that is no longer in the cache answers 404.
			    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotFound;
			    return null;
		    }
		    // resourceId is the key into the document's Resources dictionary. A match is sent with
		    // its own MIME type; an unknown key answers 404.
		    if (document.Resources.ContainsKey(resourceId))
		    {
			    ResourceEx resource = document.Resources[resourceId];
			    WebOperationContext.Current.OutgoingResponse.ContentType = resource.MimeType;
			    return new MemoryStream(resource.ResourceData);
		    }
		    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotFound;
		    return null;
	    }

		/// <summary>
		/// Получение изображения документа.
		/// </summary>
		/// <param name="id">Идентификатор документа.</param>
		/// <param name="pageIndex">Индекс страницы.</param>
		/// <param name="controlIndex">Индекс контрола.</param>
		/// <returns>Изображение документа.</returns>
		public override Stream GetImage(string id, int pageIndex, int controlIndex)
		{
			return null;
		}

		/// <summary>
		/// Получение шрифта.
		/// </summary>
		/// <param name="resourceKey">Идентификатор ресурса шрифта.</param>
		/// <returns>Поток шрифта.</returns>
		public override Stream GetFont(string resourceKey)
		{
			// Fonts carry the fixed ETag "font", so any request sending If-None-Match: font gets
			// 304 Not Modified with no body, whatever the resourceKey.
			string reqETag = WebOperationContext.Current.IncomingRequest.Headers["If-None-Match"];
			if (reqETag != null && reqETag == "font")
			{
				WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotModified;
				return null;
			}
			var memoryStream = new MemoryStream();
			_fontsProvider.GetFontSource(resourceKey, memoryStream);
			// An empty result from the font provider returns null without changing the status
			// code.
			if (memoryStream.Length == 0)
			{
				return null;
			}

			// The bytes are written straight to the ASP.NET response stream and the MemoryStream
			// is also returned, so this needs a non-null HttpContext.Current.
			HttpContext.Current.Response.OutputStream.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);

			WebOperationContext.Current.OutgoingResponse.ETag = "font";
			WebOperationContext.Current.OutgoingResponse.ContentType = "application/octet-stream";
			return memoryStream;		
		}

		/// <summary>
		/// Получение ресурса.
		/// </summary>
		/// <param name="culture">Язык.</param>
		/// <returns>Результат.</returns>
		public override Stream GetResource(string culture)
		{
            // The culture string doubles as the ETag, so repeating a request for the same culture
            // with If-None-Match set to it gets 304.
            string reqETag = WebOperationContext.Current.IncomingRequest.Headers["If-None-Match"];
		    if (reqETag != null && reqETag == culture)
		    {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotModified;
		        return null;
		    }
			FileStream stream = null;
			try
			{
				// Both paths are normalized with GetFullPath before the prefix test, so a culture
				// that resolves outside ClientBin/RSS_Res (for example one containing ../) answers
				// 404. With culture "en-US" the file read is ClientBin/RSS_Res/en-US.xml under the
				// application base directory.
				string resourceFolder = Path.GetFullPath(string.Format("{0}/ClientBin/RSS_Res/", AppDomain.CurrentDomain.BaseDirectory));
				string resourcePath = Path.GetFullPath(string.Format("{0}/ClientBin/RSS_Res/{1}.xml", AppDomain.CurrentDomain.BaseDirectory, culture));
				if (!resourcePath.StartsWith(resourceFolder, StringComparison.OrdinalIgnoreCase))
				{
					WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotFound;
					return null;
				}
				stream = new FileStream(resourcePath, FileMode.Open, FileAccess.Read);
			}
			catch
			{
			     // Any failure while resolving or opening the file, such as a missing file or a
			     // culture with invalid path characters, becomes 404.
			     WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotFound;
				return null;
			}
			// The whole file is read into memory and closed before anything is written to the
			// response.
			int fileSize = (int)stream.Length;
			var resourceData = new byte[fileSize];
			stream.Read(resourceData, 0, fileSize);
			stream.Close();
		    
		    // As in GetFont, the bytes go to the ASP.NET response stream, and a MemoryStream copy
		    // is also returned.
		    HttpContext.Current.Response.OutputStream.Write(resourceData, 0, resourceData.Length);

		    WebOperationContext.Current.OutgoingResponse.ETag = culture;
		    WebOperationContext.Current.OutgoingResponse.ContentType = "application/octet-stream";
            var resourceStream = new MemoryStream();
            resourceStream.Write(resourceData, 0, resourceData.Length);
		    return resourceStream;
		}


        [System.ComponentModel.Browsable(false)]
        [ExcludeDocumentation]
        internal bool IsTrialLicence
        {
            get
            {
                // Trial when no license was obtained, when the license is marked trial, or when it
                // has expired for this type.
                return _license == null || _license.IsTrial || _license.IsExpire(typeof(MsReportServiceBase));
            }
        }
        
        /// <summary>
        /// Hook used by Print; MsReportServiceLocal overrides it with an HTML export.
        /// </summary>
        protected internal virtual System.IO.Stream GetHtmlExport(string id, string documentName)
        {
            return null;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        [ExcludeDocumentation]
        [Browsable(false)]
        internal string StringRegKey
        {
            get
            {
                // Returns empty while IsTrialLicence holds, so _license is dereferenced only when
                // it is non-null.
                return IsTrialLicence ? string.Empty : _license.RegKey;
            }
            set
            {
                // A null or empty value clears the key; anything else is decoded with
                // LicensingUtilities.DecodeLicenseKey before SetRegKey.
                var newRegKey = string.Empty;
                if (value != null && value != string.Empty)
                {
                    newRegKey = LicensingUtilities.DecodeLicenseKey(value);
                }
                SetRegKey(newRegKey);
                var unused = StringRegKey; //для проверки заполнения
            }
        }

        private void ValidateLicense()
        {
            try
            {
                // A LicenseException leaves _license null; the cast expects the provider to return
                // a GarteToLicense.
                _license = (GarteToLicense)LicenseManager.Validate(typeof(MsReportServiceBase), this);
            }
            catch (LicenseException)
            {
            }
        }

        private void SetRegKey(string newRegKey)
        {
            // Acts only inside a designer site and only when the new key is not already valid for
            // the current license. At run time, setting StringRegKey changes nothing here.
            if (Site != null && Site.DesignMode && !LicensingUtilities.ValidRegKey(_license, newRegKey))
            {
                this._license = LicensingUtilities.CheckRegKey(_license, newRegKey);
                // Delays the change notification by one second (Interval is in milliseconds);
                // timer_Tick raises it.
                _timer = new Timer();
                _timer.Interval = 1000;
                _timer.Tick += new EventHandler(timer_Tick);
                _timer.Enabled = true;
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Disabled on the first tick, so the notification fires once per SetRegKey call.
            _timer.Enabled = false;
            if (Site != null && Site.DesignMode)
            {
                var componentChangeService = (IComponentChangeService)Site.GetService(typeof(IComponentChangeService));
                if (componentChangeService != null)
                {
                    // Reports StringRegKey to the designer as changed, passing the current value
                    // as both the old and the new value.
                    componentChangeService.OnComponentChanged(this, TypeDescriptor.GetProperties(this)["StringRegKey"], StringRegKey, StringRegKey);
                }
            }
        }

		internal Document Deserialize(byte[] data)
		{
			// Expects the bytes of a serialized DocumentEx: any other deserialized type gives
			// null, while malformed data throws from Deserialize. Render in the derived class
			// calls this with the XAML output.
			var binaryFormatter = new BinaryFormatter();
			var memoryStream = new MemoryStream(data);
			DocumentEx documentEx = binaryFormatter.Deserialize(memoryStream) as DocumentEx;
			return documentEx == null ? null : new Document(documentEx);
		}

    }
}
