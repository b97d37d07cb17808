using System;
using System.Configuration;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
    /// <summary>
	/// Объект, хранящий конфигурацию сервиса.
	/// </summary>
	public class ServiceConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Тип сервиса.
		/// </summary>
		[ConfigurationProperty("Type", IsKey = true, IsRequired = true)]
		public string Type
		{
			get
			{
				return (string)this["Type"];
			}
			set
			{
				this["Type"] = value;
			}
		}

		/// <summary>
		/// Настройки для сервера MS Reporting.
		/// </summary>
		[ConfigurationProperty("MsReportingServer", IsRequired = true)]
		public MsReportingServerConfigurationElement MsReportingServerConfigurationElement
		{
			get
			{
				return (MsReportingServerConfigurationElement)this["MsReportingServer"];
			}
			set
			{
				this["MsReportingServer"] = value;
			}
		}
	}
}
