/*
 * Ties the window to one HttpDownloader. The Download button starts an asynchronous download of
 * the typed address into the typed file name, and the downloader's start and progress events
 * rewrite the status label while it runs. The final status shows either the byte total and saved
 * file name, or the message of any exception thrown.
 */
using System;
using System.Windows.Forms;

namespace HttpDownload {
    public partial class MainForm : Form {
        private HttpDownloader downloader = new HttpDownloader();

        public MainForm() {
            InitializeComponent();
            this.downloader.DownloadStartEvent += this.Downloader_DownloadStart;
            this.downloader.DownloadProgressChanged += this.Downloader_DownloadProgressChanged;
        }

        private async void downloadButton_Click(object sender, EventArgs e) {
            // Disabling the button stops a second click from starting another download on the same
            // downloader while this one is still awaited.
            this.downloadButton.Enabled = false;
            try {
                // The downloader checks the address and the file name itself.
                Uri uri;
                // On a malformed address TryCreate sets uri to null, and that null is passed on to
                // Download; the resulting exception's message is shown by the catch below.
                Uri.TryCreate(this.addressTextBox.Text, UriKind.RelativeOrAbsolute, out uri);
                long total = await this.downloader.Download(uri, this.fileNameTextBox.Text);
                this.statusLabel.Text = String.Format("Downloaded {0} bytes to {1}", total, this.downloader.FileName);
            } catch (Exception ex) {
                this.statusLabel.Text = ex.Message;
            } finally {
                this.downloadButton.Enabled = true;
            }
        }

        private void Downloader_DownloadStart(object sender, EventArgs e) {
            this.statusLabel.Text = "Downloading...";
        }

        private void Downloader_DownloadProgressChanged(object sender, DownloadEventArgs e) {
            // The byte count shown comes from the downloader's ContentLength property, not from
            // the event argument; only the buffer size is taken from e.
            this.statusLabel.Text = String.Format("Downloading: {0} bytes, buffer {1} bytes", this.downloader.ContentLength, e.BufferSize);
        }
    }
}
