/*
 * Reads the GarteToServices configuration section on first access and keeps it in a static field
 * for later calls.
 */
using System.Configuration;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	internal static class ServicesConfigurationManager
	{
		private static ServicesConfigurationSection _servicesConfigurationSection;
		public static ServicesConfigurationSection ServicesConfigurationSection
		{
			get
			{
				// If the section is missing, GetSection returns null and the read repeats on each
				// access.
				if (_servicesConfigurationSection == null)
				{
					_servicesConfigurationSection = (ServicesConfigurationSection)ConfigurationManager.GetSection("GarteToServices");
				}
				
				return _servicesConfigurationSection;
			}
		}
	}
}
