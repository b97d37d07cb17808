/*
 * Serializable description of a rendered document: its title and one size per page.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace GarteTo.Reporting.Silverlight.Server.Core
{
    [Serializable]
    [DataContract]
    public class DocumentInfo
    {
        [DataMember]
        public SizeF[] PagesSizes { get; set; }

        [DataMember]
        public String Title { get; set; }
    }
}
