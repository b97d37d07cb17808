using System;

namespace GarteTo.Reporting.Silverlight.LinkExtension
{
    /// <summary>
    /// Класс описывающий ресурс, содержащий документ.
    /// </summary>
    [Serializable]
    public class ResourceEx
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="T:GarteTo.Reporting.Silverlight.LinkExtension.ResourceEx"/>
        /// </summary>
        /// <param name="mimeType">Тип документа.</param>
        /// <param name="resourceData">Данные ресурса, которые подлежат передачеи.</param>
        public ResourceEx(string mimeType, byte[] resourceData)
        {
            MimeType = mimeType;
            ResourceData = resourceData;
        }

        /// <summary>
        /// Тип документа.
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Данные ресурса, которые подлежат передачеи.
        /// </summary>
        public byte[] ResourceData { get; set; }
    }
}
