/*
 * Drives MainForm as a user would. The test fills the address and file-name boxes, finding them by
 * control name, then clicks Download. It pumps the message loop until the button is enabled again,
 * which marks the end of the async click handler. A first click against a TestServer must save the
 * body and show its length; a second click with a blank file name must show a message naming
 * fileName and create no file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace HttpDownload.Tests {
    public class MainFormTests {
        [Fact]
        public void DownloadTypedIntoTheWindowSavesTheFileAndShowsItsSize() {
            byte[] body = TestServer.Body(300000);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            using (TestServer server = TestServer.Serving(body))
            using (MainForm form = new MainForm()) {
                form.Show();
                Control status = form.Controls.Find("statusLabel", true)[0];
                form.Controls.Find("addressTextBox", true)[0].Text = server.Address + "file";
                form.Controls.Find("fileNameTextBox", true)[0].Text = path;

                Click(form);
                Assert.Equal(body, File.ReadAllBytes(path));
                Assert.Contains(body.Length.ToString(), status.Text);
                File.Delete(path);

                form.Controls.Find("fileNameTextBox", true)[0].Text = " ";
                Click(form);
                Assert.Contains("fileName", status.Text);
                Assert.False(File.Exists(path));
            }
        }

        /// <summary>
        /// PerformClick runs the async handler only up to its first await. Application.DoEvents
        /// keeps processing messages so the continuation, posted back to this thread, can run and
        /// re-enable the button. The 30-second bound stops a stalled download from hanging the
        /// test.
        /// </summary>
        private static void Click(Form form) {
            Button button = (Button)form.Controls.Find("downloadButton", true)[0];
            button.PerformClick();
            Stopwatch watch = Stopwatch.StartNew();
            while (!button.Enabled && watch.Elapsed < TimeSpan.FromSeconds(30)) {
                Application.DoEvents();
            }
            Assert.True(button.Enabled);
        }
    }
}
