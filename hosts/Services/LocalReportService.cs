using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using GarteTo.Reporting.Silverlight.Server.ReportingServices;
namespace GarteTo.Reporting.Silverlight.Host
{
    using ReportParameter = GarteTo.Reporting.Silverlight.Server.Core.ReportParameter;

    /// <summary>
    /// The local report service of this site. The deployer's part: the data of a report's data sets are the
    /// tables of the XML file named after the report in the site's Reports folder.
    /// </summary>
    public class LocalReportService : MsReportServiceLocal
    {
        public override IList<LocalReportDataSource> GetReportDataSources(string reportName, ReportParameter[] reportParameters)
        {
            var dataSources = new List<LocalReportDataSource>();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Reports", Path.GetFileNameWithoutExtension(reportName) + ".xml");
            if (File.Exists(file))
            {
                var data = new DataSet();
                data.ReadXml(file);
                foreach (DataTable table in data.Tables)
                    dataSources.Add(new LocalReportDataSource(table.TableName, table));
            }
            return dataSources;
        }
    }
}
