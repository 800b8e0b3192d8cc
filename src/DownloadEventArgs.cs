using System;

namespace HttpDownload {
    /// <summary>
    /// Argument of HttpDownloader's progress event: the bytes of one read and the buffer size after it.
    /// </summary>
    public class DownloadEventArgs : EventArgs {
        public long ContentLength { get; set; }
        public int BufferSize { get; set; }
    }
}
