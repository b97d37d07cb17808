/*
 * Parses the renderer's device-info settings into properties and builds image URLs from them. The
 * constructor copies only the keys it recognizes and ignores all others. A setting that is absent
 * stays null, except TrialLicenseText, which keeps its built-in default unless overridden.
 * GetImageSource combines the service address, method and parameter names with the execution ID
 * and a resource key, which is how ChartAdapter addresses chart images.
 */
using System.Collections.Specialized;

namespace GarteTo.ReportingService.XamlRendering
{
    public class DeviceInfo
    {
        public DeviceInfo(NameValueCollection deviceInfo)
        {
            TrialLicenseText = "Silverlight Viewer for Reporting Services - Unregistred";

            // The switch compares keys by exact, case-sensitive text, so a key spelled with
            // different casing is ignored.
            foreach (string key in deviceInfo.Keys)
            {
                switch (key)
                {
                    case "ExecutionID":
                        ExecutionID = deviceInfo["ExecutionID"];
                        break;
                    case "WCFServiceUrl":
                        WCFServiceUrl = deviceInfo["WCFServiceUrl"];
                        break;

                    case "ResServicePart":
                        ResourceServicePart = deviceInfo["ResServicePart"];
                        break;

                    case "ResMethodName":
                        ResourceMethodName = deviceInfo["ResMethodName"];
                        break;

                    case "ResExecutionIDName":
                        ResourceExecutionIDName = deviceInfo["ResExecutionIDName"];
                        break;

                    case "ResResourceIDName":
                        ResourceResourceIDName = deviceInfo["ResResourceIDName"];
                        break;

                    case "TrialLicenseText":
                        TrialLicenseText = deviceInfo["TrialLicenseText"];
                        break;
                }
            }
        }

        public string ResourceResourceIDName { get; private set; }

        public string ResourceExecutionIDName { get; private set; }

        public string ResourceMethodName { get; private set; }

        public string ResourceServicePart { get; private set; }

        public string WCFServiceUrl { get; private set; }

        public string ExecutionID { get; private set; }

        public string TrialLicenseText { get; private set; }

        /// <summary>
        /// Produces
        /// WCFServiceUrl/ResourceServicePart/ResourceMethodName?ResourceExecutionIDName=ExecutionID&amp;ResourceResourceIDName=resourceId.
        /// string.Format writes null properties as empty text, so a missing setting leaves an empty
        /// segment instead of throwing.
        /// </summary>
        public string GetImageSource(string resourceId)
        {
            return string.Format(
                "{0}/{1}/{2}?{3}={4}&{5}={6}", 
                WCFServiceUrl, 
                ResourceServicePart, 
                ResourceMethodName, 
                ResourceExecutionIDName, 
                ExecutionID, 
                ResourceResourceIDName, 
                resourceId);
        }
    }
}
