using System;
using System.Collections.Generic;
using System.Drawing;

namespace GarteTo.Reporting.Silverlight.LinkExtension
{
    /// <summary>
    /// Класс, который определяет документ для предпросмотра.
    /// </summary>
    [Serializable]
    public class DocumentEx
    {
        #region Fields

        private string _documentId;
        private DocumentInfoEx _documentInfo;
        private Dictionary<int, PageInfoEx> _pages = new Dictionary<int, PageInfoEx>();
        private Dictionary<string, ResourceEx> _resources = new Dictionary<string, ResourceEx>();

        #endregion

        #region .Ctor

        /// <summary>
        /// Создает новый экземпляр класса <see cref="T:GarteTo.Reporting.Silverlight.LinkExtension.DocumentEx"/>.
        /// </summary>
        /// <param name="documentTitle">Название документа</param>
        /// <param name="pageCount">Кол-во страниц в документе.</param>
        public DocumentEx(string documentTitle, int pageCount)
        {
            _documentId = Guid.NewGuid().ToString();
            _documentInfo = new DocumentInfoEx
                                {
                                    PagesSizes = new SizeF[pageCount],
                                    Title = documentTitle,
                                };
            for (int i = 0; i < pageCount; i++)
                _pages[i] = new PageInfoEx
                                {
                                    PageNumber = i,
                                    DocumentId = _documentId
                                };
        }

        #endregion

        #region Properties

        /// <summary>
        /// Идентификатор документа.
        /// </summary>
        public string DocumentId
        {
            get { return _documentId; }
        }

        /// <summary>
        /// Информация о документе.
        /// </summary>
        public DocumentInfoEx DocumentInfo
        {
            get { return _documentInfo; }
        }

        /// <summary>
        /// Известные страницы. 
        /// Номер страницы является ключом.
        /// </summary>
        public Dictionary<int, PageInfoEx> Pages
        {
            get { return _pages; }
        }

        /// <summary>
        /// Ресурсы документа.
        /// </summary>
        /// <remarks>
        /// <para>Уникалным ключом ресурса является его название.</para>
        /// </remarks>
        public Dictionary<string, ResourceEx> Resources
        {
            get { return _resources; }
        }

        #endregion
    }
}
