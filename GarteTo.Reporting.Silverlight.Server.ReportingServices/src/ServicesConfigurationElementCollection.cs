/*
 * Holds the configured Service elements, creating each one as a ServiceConfigurationElement and
 * keying it by its Type string, which ServicesConfigurationSection.GetService matches.
 */
using System.Configuration;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
    public class ServicesConfigurationElementCollection : ConfigurationElementCollection
    {
        public override ConfigurationElementCollectionType CollectionType
        {
            // BasicMap lets entries appear as plain Service elements, with no add, remove or clear
            // directives.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
 
        protected override string ElementName
        {
			get { return "Service"; }
        }
 
        protected override ConfigurationElement CreateNewElement()
        {
			return new ServiceConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
			return ((ServiceConfigurationElement)element).Type;
        }
    }
}
