using System;

namespace GarteTo.Reporting.Silverlight.LinkExtension
{
    /// <summary>
    /// Информация об страницах документа.
    /// </summary>
    [Serializable]
    public class PageInfoEx
    {
        #region Properties

        /// <summary>
        /// Идентификатор документа.
        /// </summary>
        public string DocumentId { get; set; }

        /// <summary>
        /// Номер страницы. Нумерация начинается с 0.
        /// </summary>
        public int PageNumber { get; set; }

        /// <summary>
        /// XAML документ, который содержит страницу.
        /// </summary>
        public byte[] XamlPage { get; set; }

        #endregion
    }
}
