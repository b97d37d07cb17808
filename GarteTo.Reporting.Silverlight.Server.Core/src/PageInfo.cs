/*
 * One rendered page of a document as compressed XAML bytes. XSerializable marks the members for
 * XSerializationManager, which FileSystemCache uses, and DocumentId links the page to its document
 * in AspNetCache.
 */
using System;

using System.Runtime.Serialization;
using GarteTo.Framework.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    [DataContract]
    public class PageInfo
    {
        [XSerializable]
        [DataMember]
        public string DocumentId { get; set; }

        [XSerializable]
        [DataMember]
        public int PageNumber { get; set; }

        [DataMember]
        [XSerializable]
        public byte[] CompresedXamlPage { get; set; }
    }
}
