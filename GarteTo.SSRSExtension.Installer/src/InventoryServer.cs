/*
 * One inventory record. The name and key become attributes of a Server element, while Version
 * (stored as text), SqlPath and IsInstalled become child elements.
 */
using System;
using System.Xml.Serialization;

namespace GarteTo.SSRSExtension.Installer
{
    [XmlRoot(ElementName="Server")]
    public class InventoryServer 
    {
    	[XmlAttribute(AttributeName="name")]
    	public string InstanceName { get; set; }
    	[XmlAttribute(AttributeName="key")]
    	public string InstanceKey { get; set; }
    	[XmlElement]
    	public string Version { get; set; }
    	[XmlElement]
    	public string SqlPath { get; set; }
    	[XmlElement]
    	public bool IsInstalled { get; set; }
    }
}
