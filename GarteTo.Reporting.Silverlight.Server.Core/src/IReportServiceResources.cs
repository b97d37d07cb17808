/*
 * Every operation is marked WebGet, so it is called with an HTTP GET whose query string supplies
 * its arguments, and the returned Stream is sent as the response body.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace GarteTo.Reporting.Silverlight.Server.Core {

	[ServiceContract]
	public interface IReportServiceResources {
		[OperationContract, WebGet]
		Stream Export(string id, string documentName, string format);

		[OperationContract, WebGet]
		Stream Print(string id, string documentName);

		[OperationContract, WebGet]
		Stream GetHtmlImage(string executionId, string imageId);

		/// <summary>
		/// Images are reached by page and control index here, by image id in GetHtmlImage, or by
		/// resource id in GetImageStream.
		/// </summary>
		[OperationContract, WebGet]
		Stream GetImage(string id, int pageIndex, int controlIndex);

		[OperationContract, WebGet]
		Stream GetImageStream(string id, string resourceId);

		[OperationContract, WebGet]
		Stream GetFont(string resourceKey);

		[OperationContract, WebGet]
		Stream GetResource(string culture);
	}

}
