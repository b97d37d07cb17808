/*
 * State of one report execution returned by the service. It holds the execution's id and creation
 * and expiration times, the report name, the parameters and data source prompts, and flags saying
 * whether parameters or credentials are required and whether processing is needed.
 */
using System;
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    [DataContract]
    public class ReportExecutionInfo
    {
        [DataMember]
        public string ExecutionID { get; set; }
        [DataMember]
        public DateTime ExecutionDateTime { get; set; }
        [DataMember]
        public DateTime ExpirationDateTime { get; set; }

        [DataMember]
        public bool NeedProcessing { get; set; }

        [DataMember]
        public ReportParameter[] Parameters { get; set; }
        [DataMember]
        public bool ParametersRequired { get; set; }

        [DataMember]
        public ReportDataSource[] DataSourcePrompts { get; set; }
        [DataMember]
        public bool CredentialsRequired { get; set; }

        [DataMember]
        public string ReportName { get; set; } 
    }
}
