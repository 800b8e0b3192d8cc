using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace HttpDownload.Tests {
    public class HttpDownloaderTests {
        private List<string> events = new List<string>();
        private List<Tuple<long, int>> reads = new List<Tuple<long, int>>();
        private HttpDownloader downloader = new HttpDownloader();

        public HttpDownloaderTests() {
            this.downloader.DownloadStartEvent += (s, e) => this.events.Add("start");
            this.downloader.DownloadProgressChanged += (s, e) => {
                this.events.Add("progress");
                this.reads.Add(Tuple.Create(e.ContentLength, e.BufferSize));
            };
            this.downloader.DownloadCompleted += (s, e) => this.events.Add("completed");
        }

        private static string TempPath() {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public async Task DownloadSavesTheBodyAndRaisesStartProgressCompleted() {
            byte[] body = TestServer.Body(5 * 1024 * 1024 + 123);
            string path = TempPath();
            using (TestServer server = TestServer.Serving(body)) {
                long total = await this.downloader.Download(new Uri(server.Address + "file"), path);

                Assert.Equal(body.Length, total);
                Assert.Equal(body, File.ReadAllBytes(path));
                Assert.Equal("start", this.events.First());
                Assert.Equal("completed", this.events.Last());
                Assert.Equal(this.reads.Count, this.events.Count(e => e == "progress"));
                Assert.Equal(this.events.Count - 2, this.reads.Count);
                Assert.Equal(total, this.reads.Sum(r => r.Item1));
            }
            File.Delete(path);
        }

        [Theory]
        [InlineData(null, "f")]
        [InlineData("relative/file", "f")]
        [InlineData("http://localhost/file", " ")]
        public async Task DownloadRejectsBadArguments(string address, string fileName) {
            Uri uri = address == null ? null : new Uri(address, UriKind.RelativeOrAbsolute);

            await Assert.ThrowsAnyAsync<ArgumentException>(() => this.downloader.Download(uri, fileName));
            Assert.Empty(this.events);
        }

        [Fact]
        public async Task NotFoundThrowsAndStillCompletes() {
            string path = TempPath();
            using (TestServer server = TestServer.Serving(new byte[0])) {
                await Assert.ThrowsAsync<WebException>(() => this.downloader.Download(new Uri(server.Address + "missing"), path));
            }
            Assert.Equal(new[] { "start", "completed" }, this.events);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task FileAddressReturnsZeroAndCreatesNoFile() {
            string path = TempPath();

            Assert.Equal(0, await this.downloader.Download(new Uri(TempPath()), path));
            Assert.False(File.Exists(path));
        }
    }
}
