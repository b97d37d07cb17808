/*
 * Cache entry for a report execution holding its execution id and document name; DocumentId is not
 * set by the constructor and stays null until assigned.
 */
using System;


namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    public class ExecutionCacheObject
    {
        public ExecutionCacheObject(string executionId, string documentName)
        {
            ExecutionID = executionId;
            DocumentName = documentName;
        }

        public string ExecutionID { get; set; }
        public string DocumentName { get; set; }
        public string DocumentId { get; set; }
    }
}
