/*
 * Streams an HTTP response into a local file, resizing the read buffer between reads and reporting
 * progress through events. Download checks its arguments, records the target and raises
 * DownloadStartEvent. It then awaits DownloadFileAsync, which reads the response chunk by chunk,
 * writes each chunk, adds its size to ContentLength and raises DownloadProgressChanged. Both
 * methods call ResetState in finally blocks, and Download then raises DownloadCompleted whether or
 * not the transfer threw. The request in progress is kept in a field so Dispose can abort it while
 * IsDownloading is true.
 */
using System;
using System.Net;
using System.IO;
using System.Security.Permissions;
using System.Threading.Tasks;

namespace HttpDownload {
    public class HttpDownloader : IDisposable {
        public delegate void DownloadStartEventHandler(object sender, EventArgs e);
        public event DownloadStartEventHandler DownloadStartEvent;
        public delegate void DownloadCompletEventHandler(object sender, EventArgs e);
        public event DownloadCompletEventHandler DownloadCompleted;
        /// <summary>
        /// Handlers receive the same DownloadEventArgs instance for every chunk of one download, so
        /// a handler that keeps it sees it overwritten by later chunks.
        /// </summary>
        public delegate void DownloadProgressChangedEventHandler(object sender, DownloadEventArgs e);
        public event DownloadProgressChangedEventHandler DownloadProgressChanged;

        private string saveFileName = String.Empty;
        private Uri httpUri = null;
        /// <summary>
        /// Counts bytes actually written to the file, not a length reported by the server;
        /// DownloadFileAsync resets it to 0 at the start.
        /// </summary>
        private long downloadContentLength = 0;

        private bool isDownloading = false;
        /// <summary>
        /// Download sets this before DownloadStartEvent fires, while isDownloading turns true only
        /// inside DownloadFileAsync, so start handlers see IsWorking true and IsDownloading false.
        /// </summary>
        private bool isWork = false;

        private int dynamicIncreaseStepSize = 1024 * 128;           //动态增量Buffer 128 X 1024
        private int dynamicDecreaseStepSize = 1024 * 64;            //动态减量Buffer 64 X 1024
        private int defaultBufferSize = 1024 * 1024;                //默认Buffer大小 1M = 1024 X 1024
        private int bufferSizeMaxValue = 1024 * 1024 * 64;          //动态Buffer允许的最大值 64M = 1024 X 1024 X 64
        private int bufferSizeMinValue = 1024 * 1024;               //动态Buffer允许的最小值 1M = 1024 X 1024
        private int bufferFinalLength = 0;                          //缓冲区长度
        /// <summary>
        /// Holds the last request created, so that Dispose can abort it.
        /// </summary>
        private HttpWebRequest request = null;

        public string FileName {
            get {
                return saveFileName;
            }
            private set {
                this.saveFileName = value;
            }
        }

        public Uri HttpUri {
            get {
                return httpUri;
            }
            private set {
                this.httpUri = value;
            }
        }
        public long ContentLength {
            get {
                return downloadContentLength;
            }
            private set {
                this.downloadContentLength = value;
            }
        }
        public bool IsWorking {
            get {
                return isWork;
            }
            private set {
                this.isWork = value;
            }
        }
        public bool IsDownloading {
            get {
                return isDownloading;
            }
            private set {
                this.isDownloading = value;
            }
        }



        private int IncreaseStepSize {
            get {
                return this.dynamicIncreaseStepSize;
            }
        }

        private int DecreaseStepSize {
            get {
                return this.dynamicDecreaseStepSize;
            }
        }

        private int DefaultBufferSize {
            get {
                return this.defaultBufferSize;
            }
        }

        private int BufferSizeMaxValue {
            get {
                return this.bufferSizeMaxValue;
            }
        }

        private int BufferSizeMinValue {
            get {
                return this.bufferSizeMinValue;
            }
        }

        public int BufferFinalLength {
            get {
                return this.bufferFinalLength;
            }
            private set {
                this.bufferFinalLength = value;
            }
        }

        /// <summary>
        /// 异步下载文件
        /// </summary>
        public async Task<long> Download(Uri address, String fileName) {
            long result = 0;

            if (address == null) {
                throw new ArgumentNullException("address", "address参数不能为空");
            }

            if (!address.IsAbsoluteUri) {
                throw new ArgumentException("Uri 必须是绝对URI", "address");
            }

            // Names made only of whitespace are rejected too, also with ArgumentNullException.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrWhiteSpace(fileName)) {
                throw new ArgumentNullException("fileName", "FileName 参数不能为空或空白字符");
            }

            IsWorking = true;
            HttpUri = address;
            FileName = fileName;
            try {
                DownloadStartEvent?.Invoke(this, new EventArgs());
                result = await DownloadFileAsync(address, fileName);
            } catch (Exception ex) {
                throw ex;
            } finally {
                ResetState();
                // Runs after ResetState even when the download threw, so completion handlers see
                // IsWorking false and cannot tell success from failure by this event alone.
                DownloadCompleted?.Invoke(this, new EventArgs());
            }

            return result;
        }

        private async Task<long> DownloadFileAsync(Uri address, String fileName) {
            IsWorking = true;
            int readCount = 0;
            byte[] buffer = new byte[this.DefaultBufferSize];
            ContentLength = 0;
            DownloadEventArgs args = new DownloadEventArgs();
            IsDownloading = true;

            try {
                // A non-HTTP scheme yields another WebRequest type, so the cast gives null,
                // nothing is read or created, and the method returns 0.
                HttpWebRequest req = this.request = WebRequest.Create(address) as HttpWebRequest;
                if (req != null) {
                    using (WebResponse response = await req.GetResponseAsync()) {
                        using (Stream stream = response.GetResponseStream()) {
                            // The file is opened only after a response arrives, so a failed
                            // request leaves an existing file untouched; otherwise FileMode.Create
                            // truncates it.
                            using (FileStream saveFile = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None)) {
                                while ((readCount = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0) {
                                    saveFile.Write(buffer, 0, readCount);
                                    ContentLength += readCount;

                                    // The buffer grows only when a read filled it completely, by
                                    // 128 KB each time, so 1 MB becomes 1,179,648 bytes. From 1
                                    // MB, 504 steps reach exactly 64 MB, where growth stops. A
                                    // shorter read shrinks it by 64 KB, down to 1 MB.
                                    if (buffer.Length <= readCount) {
                                        if (buffer.Length < this.BufferSizeMaxValue) {
                                            buffer = new byte[buffer.Length + this.IncreaseStepSize];
                                        }
                                    } else if (buffer.Length > this.BufferSizeMinValue) {
                                        // Shrinking happens only above 1 MB, and sizes always
                                        // differ from 1 MB by a multiple of 64 KB, so the buffer
                                        // never drops below 1 MB; e.g. 1,114,112 bytes shrinks to
                                        // 1,048,576.
                                        buffer = new byte[buffer.Length - this.DecreaseStepSize];
                                    }

                                    // ContentLength here is the byte count of this one read, not
                                    // the running total, and BufferSize is the length used for the
                                    // next read.
                                    args.ContentLength = readCount;
                                    args.BufferSize = buffer.Length;
                                    DownloadProgressChanged?.Invoke(this, args);
                                }
                                // Recorded only when the stream ends normally; an exception skips
                                // this and leaves the previous value.
                                this.BufferFinalLength = buffer.Length;
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                throw ex;
            } finally {
                ResetState();
            }

            return ContentLength;
        }

        /// <summary>
        /// Both DownloadFileAsync and Download call this on every exit path; the second call finds
        /// the flags already false.
        /// </summary>
        private void ResetState() {
            IsDownloading = false;
            IsWorking = false;
        }

        public void Dispose() {
            if (this.IsDownloading) {
                // Aborting cancels the pending response or read, so the awaited call fails and the
                // finally blocks still reset state and raise DownloadCompleted; once a download
                // has ended, Dispose does nothing.
                this.request.Abort();
            }
        }

    }
}
