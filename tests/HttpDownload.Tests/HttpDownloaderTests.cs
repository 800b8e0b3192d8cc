/*
 * Exercises HttpDownloader against local TestServer instances. Each test gets a fresh downloader
 * whose start, progress and completed handlers record the event order in events, and each progress
 * argument's ContentLength and BufferSize in reads. Tests then compare the returned total, the
 * saved file, the recorded events and the downloader's properties with what the server sent.
 * Further cases cover rejected arguments, a 404 answer, disposal in the middle of a download and a
 * file address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace HttpDownload.Tests {
    public class HttpDownloaderTests {
        private List<string> events = new List<string>();
        /// <summary>
        /// Each pair is (ContentLength, BufferSize) of one progress event, in arrival order; the
        /// first item is taken as the byte count of one read and the second as the buffer size
        /// after it.
        /// </summary>
        private List<Tuple<long, int>> reads = new List<Tuple<long, int>>();
        private HttpDownloader downloader = new HttpDownloader();

        /// <summary>
        /// xUnit constructs this class anew for every test, so events, reads and the downloader
        /// start empty each time.
        /// </summary>
        public HttpDownloaderTests() {
            this.downloader.DownloadStartEvent += (s, e) => this.events.Add("start");
            this.downloader.DownloadProgressChanged += (s, e) => {
                this.events.Add("progress");
                this.reads.Add(Tuple.Create(e.ContentLength, e.BufferSize));
            };
            this.downloader.DownloadCompleted += (s, e) => this.events.Add("completed");
        }

        /// <summary>
        /// A random file name in the temp folder, so no two tests share a target and none finds a
        /// leftover file.
        /// </summary>
        private static string TempPath() {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        }

        [Fact]
        public async Task DownloadSavesTheBodyAndRaisesStartProgressCompleted() {
            byte[] body = TestServer.Body(5 * 1024 * 1024 + 123);
            string path = TempPath();
            using (TestServer server = TestServer.Serving(body)) {
                Uri address = new Uri(server.Address + "file");
                long total = await this.downloader.Download(address, path);

                Assert.Equal(body.Length, total);
                Assert.Equal(body, File.ReadAllBytes(path));
                Assert.Equal(path, this.downloader.FileName);
                Assert.Equal(address, this.downloader.HttpUri);
                Assert.Equal("start", this.events.First());
                Assert.Equal("completed", this.events.Last());
                Assert.Equal(this.reads.Count, this.events.Count(e => e == "progress"));
                // Apart from the single start and the single completed, every event must be a
                // progress event with exactly one reads entry.
                Assert.Equal(this.events.Count - 2, this.reads.Count);
                Assert.Equal(total, this.reads.Sum(r => r.Item1));
                Assert.Equal(this.reads.Last().Item2, this.downloader.BufferFinalLength);

                // A read that filled the buffer grows it by 128 KB up to 64 MB; a shorter one
                // shrinks it by 64 KB down to 1 MB.
                int size = 1024 * 1024;
                // Example: a first read of exactly 1048576 bytes expects 1048576 + 131072 =
                // 1179648. If the next read brings 500000 bytes, the expected size is max(1179648
                // - 65536, 1048576) = 1114112.
                foreach (Tuple<long, int> read in this.reads) {
                    int expected = read.Item1 == size ? Math.Min(size + 131072, 64 * 1024 * 1024) : Math.Max(size - 65536, 1024 * 1024);
                    Assert.Equal(expected, read.Item2);
                    size = read.Item2;
                }
            }
            File.Delete(path);
        }

        [Fact]
        public async Task DownloadWorksWithNoHandlers() {
            byte[] body = TestServer.Body(2 * 1024 * 1024);
            string path = TempPath();
            using (TestServer server = TestServer.Serving(body)) {
                Assert.Equal(body.Length, await new HttpDownloader().Download(new Uri(server.Address + "file"), path));
            }
            Assert.Equal(body, File.ReadAllBytes(path));
            File.Delete(path);
        }

        [Theory]
        [InlineData(null, "f", "address")]
        [InlineData("relative/file", "f", "address")]
        [InlineData("http://localhost/file", " ", "fileName")]
        public async Task DownloadRejectsBadArguments(string address, string fileName, string paramName) {
            // A null address and a relative Uri must both fail on address; a whitespace file name
            // must fail on fileName.
            Uri uri = address == null ? null : new Uri(address, UriKind.RelativeOrAbsolute);

            ArgumentException ex = await Assert.ThrowsAnyAsync<ArgumentException>(() => this.downloader.Download(uri, fileName));
            Assert.Equal(paramName, ex.ParamName);
            // A rejected call must leave the downloader idle and raise no event at all, not even
            // start.
            Assert.False(this.downloader.IsWorking);
            Assert.Empty(this.events);
        }

        [Fact]
        public async Task NotFoundThrowsAndStillCompletes() {
            string path = TempPath();
            using (TestServer server = TestServer.Serving(new byte[0])) {
                await Assert.ThrowsAsync<WebException>(() => this.downloader.Download(new Uri(server.Address + "missing"), path));
            }
            // A failed request still raises start and completed, with no progress in between, and
            // leaves no file at the target path.
            Assert.Equal(new[] { "start", "completed" }, this.events);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task DisposeStopsARunningDownload() {
            string path = TempPath();
            using (ManualResetEventSlim release = new ManualResetEventSlim())
            using (TestServer server = new TestServer(context => {
                // The handler announces 1000000 bytes but sends only 1000, flushes them so the
                // client can read them, then blocks for up to 30 seconds with the response still
                // open.
                context.Response.ContentLength64 = 1000000;
                context.Response.OutputStream.Write(new byte[1000], 0, 1000);
                context.Response.OutputStream.Flush();
                release.Wait(30000);
            })) {
                Task<long> download = this.downloader.Download(new Uri(server.Address + "file"), path);
                // Polls until the first progress event shows that the body is being read.
                while (this.reads.Count == 0 && !download.IsCompleted) {
                    await Task.Delay(10);
                }
                Assert.False(download.IsCompleted);
                this.downloader.Dispose();

                // Disposing during the read must make the pending task fail; any exception type is
                // accepted.
                await Assert.ThrowsAnyAsync<Exception>(() => download);
                // Releases the blocked handler before the server is disposed.
                release.Set();
            }
            Assert.Equal("completed", this.events.Last());
            Assert.False(this.downloader.IsDownloading);
            File.Delete(path);
        }

        [Fact]
        public async Task FileAddressReturnsZeroAndCreatesNoFile() {
            string path = TempPath();

            // A file Uri pointing at a nonexistent temp path; the downloader is expected to return
            // 0 and write nothing to the target.
            Assert.Equal(0, await this.downloader.Download(new Uri(TempPath()), path));
            Assert.False(File.Exists(path));
        }
    }
}
