/*
 * Exercises the two cached REST downloads of the local report service: resources per culture and
 * packaged font files. Both run through the ServicesHost shared by the "services" collection. Each
 * download answers with an ETag. Repeating the request with that ETag as the second Rest argument
 * gets 304 Not Modified instead of the body again.
 */
using System.IO;
using System.IO.Packaging;
using System.Net;
using Xunit;

namespace GarteTo.Tests
{
    [Collection("services")]
    public class HostTests
    {
        private readonly ServiceClient _client;

        public HostTests(ServicesHost host)
        {
            _client = host.Client("LocalReportService.svc");
        }

        [Fact]
        public void GetResourceGivesTheCulturesResourcesOnceAndNothingOutsideTheirFolder()
        {
            // The ETag here is the culture name itself.
            RestResponse resources = _client.Rest("GetResource?culture=en-US");
            Assert.Equal("en-US", resources.Headers[HttpResponseHeader.ETag]);
            Assert.Contains("<Resources Culture=\"en-US\">", resources.Text);
            Assert.Equal(HttpStatusCode.NotModified, _client.Rest("GetResource?culture=en-US", "en-US").Status);
            // A culture value that climbs out of the resource folder gets 404, the same as a
            // culture that has no resources.
            Assert.Equal(HttpStatusCode.NotFound, _client.Rest("GetResource?culture=../../web").Status);
            Assert.Equal(HttpStatusCode.NotFound, _client.Rest("GetResource?culture=xx-XX").Status);
        }

        [Fact]
        public void GetFontGivesThePackagedFontFilesOfAFamilysWeightOnce()
        {
            // The key names a font family and a weight separated by a semicolon, URL-encoded:
            // "DejaVu Sans; Bold".
            RestResponse font = _client.Rest("GetFont?resourceKey=DejaVu%20Sans;%20Bold");
            Assert.Equal("font", font.Headers[HttpResponseHeader.ETag]);
            // The body is an Open Packaging Conventions package. It must hold at least one part,
            // and every part must belong to the bold weight.
            using (Package package = Package.Open(new MemoryStream(font.Body)))
            {
                Assert.NotEmpty(package.GetParts());
                Assert.All(package.GetParts(), p => Assert.Contains("Bold", p.Uri.ToString()));
            }
            Assert.Equal(HttpStatusCode.NotModified, _client.Rest("GetFont?resourceKey=DejaVu%20Sans;%20Bold", "font").Status);
        }
    }
}
