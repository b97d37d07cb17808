/*
 * Serializable outcome of a Find. It holds the search text, type and direction, whether the text
 * was found, the page range and control index of the match, and the match's box as X, Y, Width and
 * Height. FindOptions also uses it as the start location for a search.
 */
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class SearchResult
    {
        [DataMember]
        public SearchTypeEnum SearchType { get; set; }

        [DataMember]
        public SearchDirectionEnum Direction { get; set; }

        [DataMember]
        public string FindText { get; set; }

        [DataMember]
        public int PageIndex { get; set; }

        [DataMember]
        public int EndPageIndex { get; set; }

        [DataMember]
        public int ControlIndex { get; set; }

        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }

        [DataMember]
        public double Width { get; set; }

        [DataMember]
        public double Height { get; set; }

        [DataMember]
        public bool TextFound { get; set; }

        #region NotImplemented
        [DataMember]
        public bool FromBegining { get; set; }
        #endregion
    }
}
