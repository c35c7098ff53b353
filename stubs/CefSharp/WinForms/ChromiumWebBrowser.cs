// Stand-in for CefSharp's embedded Chromium: it renders nothing. The control shows its
// address, its loads and the script calls it receives as text; a load only requests the
// address (http/https) or checks that the file exists, then raises the load events.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private const int MaxShownLineLength = 2000;
        private const int LoadWithoutHandleDelayMs = 1000;
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private readonly TextBox textBox;
        private readonly StringBuilder pendingText = new StringBuilder();
        private readonly Frame mainFrame;
        private readonly Browser browser;
        private string pendingAddress;
        private int initialized;

        /// <summary>
        /// Creates the control and loads <paramref name="address"/> once its handle is created
        /// (or after a second without one), so handlers attached right after construction see the events.
        /// </summary>
        public ChromiumWebBrowser(string address)
        {
            mainFrame = new Frame(this);
            browser = new Browser(mainFrame);
            textBox = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill
            };
            Controls.Add(textBox);
            Navigate(address);
        }

        /// <summary>Raised from a background thread when a load ends, with the HTTP status (0: no response).</summary>
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        /// <summary>Raised from a background thread when a load starts (IsLoading true) and after FrameLoadEnd (false).</summary>
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public JavascriptObjectRepository JavascriptObjectRepository { get; } = new JavascriptObjectRepository();
        public IContextMenuHandler MenuHandler { get; set; }
        public IJsDialogHandler JsDialogHandler { get; set; }
        public IDialogHandler DialogHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }

        public IBrowser GetBrowser() => browser;

        /// <summary>Shows one line of text on the control; safe from any thread.</summary>
        internal void ShowLine(string line)
        {
            if (line.Length > MaxShownLineLength)
                line = line.Substring(0, MaxShownLineLength) + "...";
            lock (pendingText)
                pendingText.Append(line).Append(Environment.NewLine);
            if (IsHandleCreated)
            {
                try
                {
                    BeginInvoke(new MethodInvoker(FlushText));
                }
                catch (InvalidOperationException)
                {
                    // The handle went away meanwhile: nothing left to show the text on.
                }
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            FlushText();
            StartPendingLoad();
        }

        private void Navigate(string url)
        {
            ShowLine("Address: " + url);
            Interlocked.Exchange(ref pendingAddress, url);
            if (IsHandleCreated)
                StartPendingLoad();
            else
                Task.Delay(LoadWithoutHandleDelayMs).ContinueWith(t => StartPendingLoad());
        }

        private void StartPendingLoad()
        {
            string url = Interlocked.Exchange(ref pendingAddress, null);
            if (url == null)
                return;
            Task.Run(() => LoadAsync(url)).ContinueWith(
                t => Console.Error.WriteLine("ChromiumWebBrowser: load event handler failed: " + t.Exception.GetBaseException()),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        private async Task LoadAsync(string url)
        {
            if (Interlocked.Exchange(ref initialized, 1) == 0)
                LifeSpanHandler?.OnAfterCreated(this, browser);
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));

            int status;
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    using (HttpResponseMessage response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        status = (int)response.StatusCode;
                }
                catch (Exception)
                {
                    status = 0; // No response at all (network error, timeout): no HTTP status.
                }
            }
            else
            {
                string path = uri != null && uri.IsFile ? uri.LocalPath : url;
                status = File.Exists(path) ? 200 : 404;
            }

            ShowLine("FrameLoadEnd " + status + " " + url);
            if (IsDisposed || Disposing)
                return;
            FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(status));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }

        private void FlushText()
        {
            string text;
            lock (pendingText)
            {
                text = pendingText.ToString();
                pendingText.Clear();
            }
            if (text.Length == 0)
                return;
            if (textBox.IsHandleCreated)
                textBox.AppendText(text);
            else
                textBox.Text += text;
        }

        private sealed class Browser : IBrowser
        {
            public Browser(IFrame mainFrame)
            {
                MainFrame = mainFrame;
            }

            public IFrame MainFrame { get; }
        }

        private sealed class Frame : IFrame
        {
            private readonly ChromiumWebBrowser owner;

            public Frame(ChromiumWebBrowser owner)
            {
                this.owner = owner;
            }

            public void LoadUrl(string url) => owner.Navigate(url);
        }
    }
}
