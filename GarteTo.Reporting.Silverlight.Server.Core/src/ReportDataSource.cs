/*
 * Serializable data source that needs input from the user, with its id, name and the prompt to
 * show.
 */
using System;
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    [DataContract]
    public class ReportDataSource
    {
        [DataMember]
        public string DataSourceID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Prompt { get; set; }
    }
}
