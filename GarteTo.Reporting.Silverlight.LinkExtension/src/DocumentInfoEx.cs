using System;
using System.Drawing;

namespace GarteTo.Reporting.Silverlight.LinkExtension
{
    /// <summary>
    /// Информация о документе.
    /// </summary>
    [Serializable]
    public class DocumentInfoEx
    {
        #region Properties

        /// <summary>
        /// Размеры страниц документа.
        /// </summary>
        public SizeF[] PagesSizes {set; get;}

        /// <summary>
        /// Название документа.
        /// </summary>
        public string Title { get; set; }

        #endregion
    }
}
