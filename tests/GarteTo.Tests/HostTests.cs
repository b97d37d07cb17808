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
            RestResponse resources = _client.Rest("GetResource?culture=en-US");
            Assert.Equal("en-US", resources.Headers[HttpResponseHeader.ETag]);
            Assert.Contains("<Resources Culture=\"en-US\">", resources.Text);
            Assert.Equal(HttpStatusCode.NotModified, _client.Rest("GetResource?culture=en-US", "en-US").Status);
            Assert.Equal(HttpStatusCode.NotFound, _client.Rest("GetResource?culture=../../web").Status);
            Assert.Equal(HttpStatusCode.NotFound, _client.Rest("GetResource?culture=xx-XX").Status);
        }

        [Fact]
        public void GetFontGivesThePackagedFontFilesOfAFamilyOnce()
        {
            RestResponse font = _client.Rest("GetFont?resourceKey=DejaVu%20Sans;%20Normal");
            Assert.Equal("font", font.Headers[HttpResponseHeader.ETag]);
            Assert.Equal("PK", font.Text.Substring(0, 2));
            Assert.Equal(HttpStatusCode.NotModified, _client.Rest("GetFont?resourceKey=DejaVu%20Sans;%20Normal", "font").Status);
        }

        [Fact]
        public void TheHostKeepsServingAfterAFailingRestCall()
        {
            _client.Rest("GetImage?id=x&pageIndex=first&controlIndex=0");
            Assert.Equal(HttpStatusCode.OK, _client.Rest("GetResource?culture=en-US").Status);
        }
    }
}
