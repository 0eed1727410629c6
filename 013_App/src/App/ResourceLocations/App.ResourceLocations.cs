/*
 * Hosts an embedded browser on the online 3D Warehouse page and downloads the model the page
 * requests into a temporary file. The constructor writes a per-process browser emulation registry
 * value and sets the session user agent before the browser is created and first navigated.
 * webBrowser_Navigating intercepts two custom URL prefixes: one starts an asynchronous WebClient
 * download, the other redirects the browser. When the download completes, the file name is read
 * from the Content-Disposition header and the form closes with OK. Errors and Cancel clear both
 * outputs and close with Cancel.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace App.ResourceLocations
{
    class WarehouseBrowserForm : Form
    {
        /// <summary>
        /// Navigations with this prefix carry the real download address after it and are always
        /// cancelled.
        /// </summary>
        private const string DownloadPrefix = "skp:getSkp@";
        private const string SignInPrefix = "skp:signIn@";
        private const int UrlMonOptionUserAgent = 0x10000001;
        private const int UrlMonOptionUserAgentRefresh = 0x10000002;

        private string downloadedFileName;
        private string destinationPath;
        /// <summary>
        /// Created for each download and released by ReleaseWebClient on completion or cancel.
        /// </summary>
        private WebClient webClient;

        private IContainer components;
        private WebBrowser webBrowser;
        private Button cancelButton;
        private ProgressBar progressBar;

        [DllImport("urlmon.dll", EntryPoint = "UrlMkSetSessionOption", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int option, string buffer, int bufferLength, int reserved);

        public WarehouseBrowserForm()
        {
            SetBrowserEmulation();
            InitializeComponent();
            webBrowser.ScriptErrorsSuppressed = true;
            ConfigureUserAgent();
            webBrowser.Url = new Uri(WarehouseUrl);
        }

        /// <summary>
        /// Picks a value from the major version of a throwaway WebBrowser: version 11 or later
        /// writes 11001, and versions below 8 fall through to 7000. The value is stored under this
        /// process's executable name.
        /// </summary>
        private static void SetBrowserEmulation()
        {
            int browserVersion;
            int emulationValue;
            using (WebBrowser browser = new WebBrowser())
            {
                browserVersion = browser.Version.Major;
            }

            if (browserVersion >= 11)
            {
                emulationValue = 11001;
            }
            else if (browserVersion == 10)
            {
                emulationValue = 10001;
            }
            else if (browserVersion == 9)
            {
                emulationValue = 9999;
            }
            else if (browserVersion == 8)
            {
                emulationValue = 8888;
            }
            else
            {
                emulationValue = 7000;
            }

            string keyPath = "SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
            if (OperatingSystem.IsWindows())
            {
                // Falls back to CreateSubKey so the value can be written even when the key doesn't
                // exist yet.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true) ?? Registry.CurrentUser.CreateSubKey(keyPath);
                string processName = Process.GetCurrentProcess().ProcessName + ".exe";
                key.SetValue(processName, emulationValue, RegistryValueKind.DWord);
                key.Close();
            }
        }

        public string ClientType
        {
            get { return "sm-ev"; }
        }

        public string ClientVersion
        {
            get { return "p15.3.331"; }
        }

        /// <summary>
        /// ClientType and ClientVersion become the ctyp and cv query parameters.
        /// </summary>
        private string WarehouseUrl
        {
            get { return string.Format("https://3dwarehouse.sketchup.com/index.html?ctyp={0}&cv={1}&&hl=en-US", ClientType, ClientVersion); }
        }

        public string DownloadedFileName
        {
            get { return downloadedFileName; }
        }

        public string DestinationPath
        {
            get { return destinationPath; }
        }

        /// <summary>
        /// The refresh option is sent first, then the agent string with its length. The constructor
        /// calls this before setting Url, so the first request already carries the new agent.
        /// </summary>
        public void ConfigureUserAgent()
        {
            string userAgent = "SketchUp/15.0";
            UrlMkSetSessionOption(UrlMonOptionUserAgentRefresh, null, 0, 0);
            UrlMkSetSessionOption(UrlMonOptionUserAgent, userAgent, userAgent.Length, 0);
        }

        /// <summary>
        /// For the download prefix followed by an https address, navigation is cancelled and that
        /// address is downloaded; the sign-in prefix reloads the browser at the address after it.
        /// Other URLs navigate normally.
        /// </summary>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string url = e.Url.ToString();
            if (url.StartsWith(DownloadPrefix))
            {
                e.Cancel = true;
                string downloadUrl = url.Substring(DownloadPrefix.Length);
                downloadedFileName = null;
                // Each download goes to a new temporary file, and the old name is cleared so a
                // response without a header leaves it null.
                destinationPath = global::App.OwnerGantt.TempFolder.Default.GetTempFile();
                webClient = new WebClient();
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                Cursor previousCursor = Cursor.Current;
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    // Only a failure to start lands in the catch; later errors arrive through
                    // DownloadFileCompleted.
                    webClient.DownloadFileAsync(new Uri(downloadUrl), destinationPath);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Exception while trying to download file: {0}", ex.Message));
                    Cursor.Current = previousCursor;
                    cancelButton_Click(this, EventArgs.Empty);
                }
                Cursor.Current = previousCursor;
                webBrowser.Enabled = false;
                progressBar.Visible = true;
                return;
            }

            if (url.StartsWith(SignInPrefix))
            {
                e.Cancel = true;
                webBrowser.Url = new Uri(url.Substring(SignInPrefix.Length));
            }
        }

        private void ReleaseWebClient()
        {
            if (webClient != null)
            {
                webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
                webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
                webClient.Dispose();
                webClient = null;
            }
        }

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // An error is shown and the dialog closes as if it had been cancelled.
            if (e.Error != null)
            {
                MessageBox.Show(string.Format("There was an error downloading the file. Exception message: {0}\n\nStack Trace:\n{1}", e.Error.Message, e.Error.StackTrace));
                cancelButton_Click(this, EventArgs.Empty);
                return;
            }

            // filename*=UTF-8'' is preferred over filename=, and everything after the marker is
            // taken. For example, filename*=UTF-8''My%20Model.skp gives My Model.skp. Quotes are
            // removed, and slashes and backslashes become underscores.
            if (webClient != null && webClient.ResponseHeaders != null)
            {
                string disposition = webClient.ResponseHeaders["content-disposition"];
                if (disposition != null)
                {
                    string encodedMarker = "filename*=UTF-8''";
                    int encodedIndex = disposition.IndexOf(encodedMarker, StringComparison.CurrentCultureIgnoreCase);
                    if (encodedIndex >= 0)
                    {
                        string name = disposition.Substring(encodedIndex + encodedMarker.Length);
                        name = WebUtility.UrlDecode(name);
                        downloadedFileName = name.Replace("\"", "").Replace('\\', '_').Replace('/', '_');
                    }
                    else
                    {
                        string plainMarker = "filename=";
                        int plainIndex = disposition.IndexOf(plainMarker, StringComparison.CurrentCultureIgnoreCase);
                        if (plainIndex >= 0)
                        {
                            downloadedFileName = disposition.Substring(plainIndex + plainMarker.Length).Replace("\"", "").Replace('\\', '_').Replace('/', '_');
                        }
                    }
                }
            }

            ReleaseWebClient();
            // GetGeometry reads DestinationPath and DownloadedFileName only after this OK result.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Also reached from the error paths. It stops and releases any client and clears both
        /// outputs, and the form closes with Cancel even if that throws.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            try
            {
                progressBar.Value = 0;
                if (webClient != null)
                {
                    webClient.CancelAsync();
                    ReleaseWebClient();
                }
                downloadedFileName = null;
                destinationPath = null;
            }
            catch (Exception ex)
            {
                Trace.TraceError("Exception canceling sketchup warehouse form. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
            }
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The progress bar starts hidden, and Escape triggers cancelButton through the form's
        /// CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            webBrowser = new WebBrowser();
            cancelButton = new Button();
            progressBar = new ProgressBar();
            SuspendLayout();
            //
            // webBrowser
            //
            webBrowser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            webBrowser.Location = new Point(14, 14);
            webBrowser.MinimumSize = new Size(23, 23);
            webBrowser.Name = "webBrowser1";
            webBrowser.Size = new Size(1026, 571);
            webBrowser.TabIndex = 0;
            webBrowser.Navigating += new WebBrowserNavigatingEventHandler(webBrowser_Navigating);
            //
            // cancelButton
            //
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(952, 600);
            cancelButton.Margin = new Padding(4, 3, 4, 3);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new Size(88, 27);
            cancelButton.TabIndex = 1;
            cancelButton.Text = "&Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler(cancelButton_Click);
            //
            // progressBar
            //
            progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(14, 600);
            progressBar.Name = "progressBar1";
            progressBar.Size = new Size(931, 27);
            progressBar.TabIndex = 2;
            progressBar.Visible = false;
            //
            // WarehouseBrowserForm
            //
            AutoScaleDimensions = new SizeF(7f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new Size(1054, 641);
            Controls.Add(progressBar);
            Controls.Add(cancelButton);
            Controls.Add(webBrowser);
            Name = "GoogleWarehouseForm";
            Text = "3D Warehouse";
            ResumeLayout(false);
        }
    }
}
