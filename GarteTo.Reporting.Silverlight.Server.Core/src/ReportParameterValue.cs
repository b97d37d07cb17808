/*
 * A value the client sets for the parameter with this Name, reusing ValidValue's label and value.
 */
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [DataContract]
    public class ReportParameterValue : ValidValue
    {       
        [DataMember]
        public string Name { get; set; }
    }
}
