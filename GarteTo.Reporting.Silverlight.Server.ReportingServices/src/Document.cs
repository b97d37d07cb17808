/*
 * Converts a DocumentEx into a serializable Document. The document gets a fresh GUID id and a
 * DocumentInfo holding only its title and page sizes. Each page's XAML bytes are packaged through
 * Packaging.CreatePackage and tagged with the document id, and the resources are carried over as
 * they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarteTo.Reporting.Silverlight.LinkExtension;
using GarteTo.Reporting.Silverlight.Server.Core;
using PageInfo = GarteTo.Reporting.Silverlight.Server.Core.PageInfo;
using ResourceInfo = GarteTo.Reporting.Silverlight.LinkExtension.ResourceEx;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	[Serializable]
	internal class Document
	{
		public Document()
		{ }

		public Document(DocumentEx documentEx)
		{
			// This must run before ConvertToPages, which copies DocumentId into every page;
			// swapping the order would leave each page with a null id.
			DocumentId = System.Guid.NewGuid().ToString();
			DocumentInfo = ConvertToDocumentInfo(documentEx.DocumentInfo);
			Pages = ConvertToPages(documentEx.Pages);
			// The same dictionary instance is kept, not a copy, so later changes to it are shared
			// with the source DocumentEx.
			Resources = documentEx.Resources;

		}

		public string DocumentId { get; set; }
		public DocumentInfo DocumentInfo { get; set; }
		public Dictionary<int, PageInfo> Pages { get; set; }
		public Dictionary<string, ResourceInfo> Resources { get; set; }

		private DocumentInfo ConvertToDocumentInfo(DocumentInfoEx documentInfo)
		{
			return new DocumentInfo
				{
					Title = documentInfo.Title,
					PagesSizes = documentInfo.PagesSizes
				};
		}

		private Dictionary<int, PageInfo> ConvertToPages(Dictionary<int, PageInfoEx> dictionary)
		{
			var pages = new Dictionary<int, PageInfo>();

			var id = DocumentId;

			foreach (var key in dictionary.Keys)
			{
				pages[key] = new PageInfo
					{
						DocumentId = id,
						PageNumber = dictionary[key].PageNumber,
						CompresedXamlPage = Packaging.CreatePackage(new MemoryStream(dictionary[key].XamlPage))
					};
			}
			return pages;

		}
	}
}
