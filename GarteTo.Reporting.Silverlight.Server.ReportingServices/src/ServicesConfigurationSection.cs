/*
 * Exposes the configured Service entries as the section's required default collection and looks
 * one up by its Type string.
 */
using System.Configuration;
using System.Linq;


namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
    public class ServicesConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true, IsRequired = true)]
        public ServicesConfigurationElementCollection Services { get { return (ServicesConfigurationElementCollection)base[""]; } }

        public System.Collections.Generic.List<ServiceConfigurationElement> ServicesList
        {
            get { return Services.OfType<ServiceConfigurationElement>().ToList(); }
        }

        public ServiceConfigurationElement GetService(string type)
        {
            // First throws InvalidOperationException when no entry has exactly this Type.
            // MsReportServiceRemote builds the key as "FullName, AssemblyName".
            return Services.OfType<ServiceConfigurationElement>().First(element => element.Type== type);
        }		
    }
}
