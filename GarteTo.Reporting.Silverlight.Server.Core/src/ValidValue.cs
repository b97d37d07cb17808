/*
 * Serializable label and value pair, used for a parameter's allowed values and as the base of
 * ReportParameterValue.
 */
using System;
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    [DataContract]
    public class ValidValue
    {
        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
