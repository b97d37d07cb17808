/*
 * User name and password the client supplies for a named data source, passed in
 * SetDataSourcesCredentials.
 */
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class ReportDataSourceCredential
    {
        [DataMember]
        public string DataSourceName { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string Password { get; set; }
    }
}
