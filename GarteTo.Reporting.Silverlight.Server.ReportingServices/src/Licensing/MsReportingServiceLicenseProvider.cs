/*
 * Declares a license provider that adds nothing to GarteToLicenseProvider.
 */
using GarteTo.Framework.Licensing;

namespace GarteTo.Reporting.Silverlight.Server.ReportingServices.Licensing
{
	internal class MsReportingServiceLicenseProvider : GarteToLicenseProvider
	{
	}
}
