// Stand-in for Microsoft.ReportingServices.Interfaces: the extension and stream types that a rendering extension uses.
using System.IO;
using System.Text;

namespace Microsoft.ReportingServices.Interfaces
{
    public interface IExtension
    {
    }

    public enum StreamOper
    {
        CreateAndRegister,
        CreateForPersistedStreams
    }

    /// <summary>
    /// Creates a stream for a renderer; the first stream created with <see cref="StreamOper.CreateAndRegister"/> is the result.
    /// </summary>
    public delegate Stream CreateAndRegisterStream(string name, string extension, Encoding encoding, string mimeType, bool willSeek, StreamOper operation);
}
