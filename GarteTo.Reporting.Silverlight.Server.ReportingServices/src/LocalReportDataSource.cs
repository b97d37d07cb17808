using GarteTo.Reporting.Silverlight.Server.Core;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	/// <summary>
	/// Определяет класс, содержащий данные для значения локального отчёта.
	/// </summary>
	public class LocalReportDataSource
	{
		public LocalReportDataSource() { }
		public LocalReportDataSource(string name) { Name = name; }
		public LocalReportDataSource(string name, object value)
		{
			Name = name;
			Value = value;
		}
		public string Name { get; set; }
		public object Value { get; set; }
	}
}
