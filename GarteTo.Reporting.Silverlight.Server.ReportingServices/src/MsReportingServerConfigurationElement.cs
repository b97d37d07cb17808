/*
 * Defines the configuration for a reporting server connection.
 * MsReportingServerConfigurationElement holds the required Url, an optional Timeout and a nested
 * Credentials element. Its Domain, UserName and Password default to empty strings when their
 * attributes are omitted.
 */
using System.Configuration;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices
{
	public class CredentialsConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("Domain", IsRequired = false, DefaultValue = "")]
		public string Domain
		{
			get { return (string)this["Domain"]; }
			set { this["Domain"] = value; }
		}

		[ConfigurationProperty("UserName", IsRequired = false, DefaultValue = "")]
		public string UserName
		{
			get { return (string)this["UserName"]; }
			set { this["UserName"] = value; }
		}

		[ConfigurationProperty("Password", IsRequired = false, DefaultValue = "")]
		public string Password
		{
			get { return (string)this["Password"]; }
			set { this["Password"] = value; }
		}

		public bool IsEmpty
		{
			get
			{
				// True only when all three values are empty, as they are by default; setting any
				// one of them makes it false.
				if (Domain == string.Empty && UserName == string.Empty && Password == string.Empty)
				{
					return true;
				}
				return false;
			}
		}
	}

	public class MsReportingServerConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("Url", IsRequired = true)]
		public string Url
		{
			get { return (string)this["Url"]; }
			set { this["Url"] = value; }
		}

		/// <summary>
		/// No default is declared, so an omitted attribute reads as the int default, 0.
		/// </summary>
		[ConfigurationProperty("Timeout", IsRequired = false)]
		public int Timeout
		{
			get { return (int)this["Timeout"]; }
			set { this["Timeout"] = value; }
		}

		[ConfigurationProperty("Credentials")]
		public CredentialsConfigurationElement Credentials
		{
			get { return (CredentialsConfigurationElement)this["Credentials"]; }
			set { this["Credentials"] = value; }
		}
	}
}
