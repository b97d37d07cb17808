/*
 * Search request sent by the client: the text to find, the direction, and a SearchResult giving
 * the start location, plus a from-beginning flag.
 */
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public struct FindOptions
    {
        [DataMember]
        public SearchDirectionEnum Direction { get; set; }
        [DataMember]
        public string FindText { get; set; }
        [DataMember]
        public SearchResult StartLocation { get; set; }

        #region NotImplemented
        [DataMember]
        public bool FromBegining { get; set; }
        #endregion
    }

 
}
