/*
 * Export formats a service can report through ListExportsFormats.
 */
namespace GarteTo.Reporting.Silverlight.Server.Core
{
    public enum ExportsEnum { Pdf, Rtf, Html, Xps, Excel, Word, Image, Csv, Mhtml, Xml, Null, Unknown, Custom }
}
