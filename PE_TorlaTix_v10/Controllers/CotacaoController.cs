/*
 * Hosts the quotation web module in a second embedded Chromium browser laid over the main form,
 * and links that page with the desktop side. CarregaModulo builds the browser once and keeps it in
 * static fields; later calls only reload it with a new parameter. The main page shows a loading
 * indicator while the quotation browser stays hidden. LoadingStateChanged reveals it when loading
 * ends cleanly, and FrameLoadEnd hides it and reports any HTTP error code. AsyncJSObject is
 * exposed to page script for exiting and saving text files. CotacaoBrowserLifeSpanHandler routes
 * every popup: to the system browser, to a local template download, or to one reusable popup
 * window.
 */
using CefSharp.WinForms;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using PE_TorlaTix_v10.Util;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace PE_TorlaTix_v10.Controllers
{
    public class CotacaoController
    {
        /// <summary>
        /// Assigned on the first CarregaModulo call. Every handler in this file marshals through it
        /// with Invoke, so none of them may fire before that call.
        /// </summary>
        public static frmPrincipal frmPrincipalObj;
        /// <summary>
        /// Null until the module is first loaded. Once it is set, CarregaModulo takes the reload
        /// branch and never builds another browser.
        /// </summary>
        public static ChromiumWebBrowser cotacaoBrowser;
        static string strArquivo = "CotacaoController";
        /// <summary>
        /// Shared by the two load handlers. FrameLoadEnd sets it for each finished frame, and
        /// LoadingStateChanged reads it so that a page which loaded with an HTTP error is never
        /// shown.
        /// </summary>
        private static bool loadError = false;
        /// <summary>
        /// param is appended unencoded to the redirect query string. The same URL pattern is used
        /// on both the first load and the reload.
        /// </summary>
        public static void CarregaModulo(frmPrincipal frmPrincipalObj, string param)
        {
            // First call: creates the browser, attaches every handler once, and adds it to the
            // form.
            if (cotacaoBrowser == null)
            {
                CotacaoController.frmPrincipalObj = frmPrincipalObj;
                cotacaoBrowser = new ChromiumWebBrowser(Functions.urlSistema+"/Cotacao/Redirect/?p="+param);

                cotacaoBrowser.MenuHandler = new CustomContextHandler();
                cotacaoBrowser.JsDialogHandler = new JsDialogHandler();
                cotacaoBrowser.DialogHandler = new DialogHandler();
                cotacaoBrowser.FrameLoadEnd += cotacaoBrowser_FrameLoadEnd;
                // Registered asynchronously under the name winFrmObject, so script calls run off
                // the UI thread. For that reason AsyncJSObject marshals its dialogs back through
                // the form.
                cotacaoBrowser.JavascriptObjectRepository.Register("winFrmObject", new AsyncJSObject(frmPrincipalObj), true);
                cotacaoBrowser.LoadingStateChanged += cotacaoBrowser_LoadingStateChanged;
                cotacaoBrowser.LifeSpanHandler = new CotacaoBrowserLifeSpanHandler();

                // Adding and laying out controls must happen on the form's thread. Invoke blocks
                // the caller until this block has finished.
                frmPrincipalObj.Invoke(new MethodInvoker(() =>
                {
                    try
                    {
                        // Starts the loading indicator in the main page. It is closed again only
                        // by cotacaoBrowser_LoadingStateChanged once the quotation page has
                        // finished loading.
                        frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnIniciaLoadingCotacao()");
                        frmPrincipalObj.Controls.Add(cotacaoBrowser);
                        cotacaoBrowser.Dock = DockStyle.None;
                        // The browser sits 135 px below the top of the form, leaving the main
                        // page's upper strip visible. For example, a 1280x800 form gives a
                        // 1264x666 browser, which then grows and shrinks with the anchors.
                        cotacaoBrowser.Location = new Point(0, 135);
                        cotacaoBrowser.Width = frmPrincipalObj.Width - 16;
                        cotacaoBrowser.Height = frmPrincipalObj.Height - 134;
                        cotacaoBrowser.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
                        // Kept hidden until loading succeeds, so the user never sees a half-loaded
                        // page.
                        cotacaoBrowser.Visible = false;
                        cotacaoBrowser.BringToFront();

                        // The form is set to Normal and then to Maximized, and the resulting size
                        // becomes the minimum. After that the form cannot be shrunk below its
                        // maximized size.
                        frmPrincipalObj.WindowState = System.Windows.Forms.FormWindowState.Normal;
                        frmPrincipalObj.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                        frmPrincipalObj.MinimumSize = frmPrincipalObj.Size;
                    }
                    catch (Exception e)
                    {
                        Functions.SaveException(strArquivo, "CarregaModulo", e.Message);
                    }
                }));
            }
            else
            {
                // Reload path: the handlers are already attached, so only the URL changes and the
                // browser is hidden again until the new load completes.
                frmPrincipalObj.Invoke(new MethodInvoker(() =>
                {
                    try
                    {
                        frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnIniciaLoadingCotacao()");
                        cotacaoBrowser.GetMainFrame().LoadUrl(Functions.urlSistema + "/Cotacao/Redirect/?p=" + param);
                        cotacaoBrowser.Visible = false;
                        cotacaoBrowser.BringToFront();

                        frmPrincipalObj.WindowState = System.Windows.Forms.FormWindowState.Normal;
                        frmPrincipalObj.WindowState = System.Windows.Forms.FormWindowState.Maximized;
                        frmPrincipalObj.MinimumSize = frmPrincipalObj.Size;
                    }
                    catch (Exception e)
                    {
                        Functions.SaveException(strArquivo, "CarregaModulo", e.Message);
                    }
                }));
            }
        }
        private static void cotacaoBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Cleared on every frame end, so an error from an earlier load does not keep a later
            // successful load hidden.
            loadError = false;
            // Status 200 and 0 both count as success. Any other code, for example 404 or 500,
            // marks an error, hides the browser and passes the code to fnSwalError in the main
            // page.
            if (e.HttpStatusCode != 200 && e.HttpStatusCode != 0)
            {
                loadError = true;
                frmPrincipalObj.Invoke(new MethodInvoker(() =>
                {
                    frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnSwalError", e.HttpStatusCode);
                    cotacaoBrowser.Visible = false;
                }));
            }
        }
        private static void cotacaoBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
            // Acts only when loading stopped without an error. The Visible check makes the reveal
            // happen once per load, so fnCloseSwal and Focus are not repeated on later state
            // changes.
            if (!e.IsLoading && !loadError)
            {
                frmPrincipalObj.Invoke(new MethodInvoker(() =>
                {
                    if (!cotacaoBrowser.Visible)
                    {
                        frmPrincipal.chromeBrowser.EvaluateScriptAsync("fnCloseSwal()");
                        cotacaoBrowser.Visible = true;
                        cotacaoBrowser.Focus();
                    }
                }));
            }
        }
        private static void cotacaoBrowser_IsBrowserInitializedChanged(object sender, IsBrowserInitializedChangedEventArgs e)
        {
            if (e.IsBrowserInitialized)
            {
                cotacaoBrowser.ShowDevTools();
            }
        }
    }
    public partial class AsyncJSObject
    {
        /// <summary>
        /// The main form, used to run the save dialog on its thread because script calls arrive on
        /// another thread.
        /// </summary>
        private frmPrincipal frmPrincipalObj = null;
        public AsyncJSObject(frmPrincipal frmPrincipalObj)
        {
            this.frmPrincipalObj = frmPrincipalObj;
        }
        /// <summary>
        /// Asks for confirmation and exits through sair only when the user answers Yes.
        /// </summary>
        public void sairMsgBox()
        {
            if (MessageBox.Show("Atenção: Sair do sistema realmente?\nObs.: Todos os dados não salvos serão perdidos." ,"Pedido Eletrônico", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                sair();
            }
        }
        public void sair()
        {
            Application.Exit();
        }
        /// <summary>
        /// Saves text supplied by the page to a file the user picks. The file is written in
        /// ISO-8859-1, replacing any existing file, and then opened with its default program. Any
        /// failure is shown in the quotation page through fnSwalMsgHtml, with the exception message
        /// embedded in the HTML.
        /// </summary>
        public void geraArquivoTexto(string conteudo, string nomearquivo)
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();

                saveFileDialog.FilterIndex = 2;
                saveFileDialog.RestoreDirectory = true;
                saveFileDialog.FileName = nomearquivo;

                frmPrincipalObj.Invoke(new MethodInvoker(() =>
                {
                    try
                    {
                        if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            string pathArquivo = saveFileDialog.FileName;
                            using (StreamWriter outputFile = new StreamWriter(pathArquivo, false, Encoding.GetEncoding("ISO-8859-1")))
                            {
                                outputFile.Write(conteudo);
                            }

                            Process.Start(pathArquivo);
                        }
                    }catch(Exception e)
                    {
                        // Covers failures of the dialog, the file write, or opening the file.
                        CotacaoController.cotacaoBrowser.EvaluateScriptAsync("fnSwalMsgHtml", "Erro ao gerar arquivo para download." , "<i><b>Detalhes do Erro:</b> "+e.Message+"</i>", "error");
                    }
                }));
            }
            catch(Exception e)
            {
                // Covers failures while building the dialog or invoking onto the form's thread.
                CotacaoController.cotacaoBrowser.EvaluateScriptAsync("fnSwalMsgHtml", "Erro ao gerar arquivo para download.", "<i><b>Detalhes do Erro:</b> " + e.Message + "</i>", "error");
            }
        }
    }
    /// <summary>
    /// Decides where every popup requested by the quotation page goes. It always cancels Chromium's
    /// own popup window and handles the URL itself.
    /// </summary>
    public class CotacaoBrowserLifeSpanHandler : ILifeSpanHandler
    {
        /// <summary>
        /// The one popup window currently open. Opening another popup disposes of this one first.
        /// </summary>
        Form formPopup;
        public bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {
            
            return true;
        }

        public void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {

        }

        public void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser)
        {

        }

        /// <summary>
        /// Every branch returns true with newBrowser set to null, which cancels Chromium's default
        /// popup. Empty URLs are simply dropped.
        /// </summary>
        public bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            newBrowser = null;

            if (string.IsNullOrEmpty(targetUrl))
            {
                return true;
            }
            else
            {
                // Compares the upper-cased target URL with the system URL after stripping its
                // scheme, so http and https links to the system's own host both count as internal.
                if (!targetUrl.ToUpper().Contains(Functions.urlSistema.ToUpper().Replace("https://","").Replace("http://", "")))
                {
                    // A URL outside the system goes to the default browser unless it contains both
                    // fixed markers. Such URLs fall through to the popup window instead.
                    if (!targetUrl.ToUpper().Contains("ASAAS") || !targetUrl.ToUpper().Contains("PDF"))
                    {
                        // Only absolute http or https URLs are handed to the shell. Any other
                        // external target is just suppressed.
                        if (IsWebUrl(targetUrl))
                        {
                            Process.Start(targetUrl);
                        }
                        return true;
                    }
                }

                // Links ending in the two template names, matched case-insensitively, are served
                // from local files instead of the web.
                if (targetUrl.ToUpper().EndsWith("PEDIDOS.XLSX") || targetUrl.ToUpper().EndsWith("PEDIDOS.TXT"))
                {
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    // 1 means the TXT template and 0 the XLSX one. The value picks the filter, the
                    // suggested file name and the source file.
                    int tipo = targetUrl.ToUpper().EndsWith("PEDIDOS.TXT") ? 1 : 0;
                    if(tipo == 0)
                    {
                        saveFileDialog.Filter = "XLSX-File | *.xlsx";
                    }
                    else
                    {
                        saveFileDialog.Filter = "TXT-File | *.txt";
                    }
                    saveFileDialog.FilterIndex = 2;
                    saveFileDialog.RestoreDirectory = true;
                    saveFileDialog.FileName = "Modelo de Importação de Pedidos."+(tipo==0?"xlsx":"txt");

                    CotacaoController.frmPrincipalObj.Invoke(new MethodInvoker(() =>
                    {
                        try
                        {
                            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                // Copies the bundled template from data/content/xls under the
                                // current directory, overwriting the chosen target, and then opens
                                // it. Errors here are swallowed without any message.
                                File.Copy(System.IO.Path.Combine(Environment.CurrentDirectory, "data/content/xls/Modelo de Importação de Pedidos."+ (tipo == 0 ? "xlsx" : "txt")), saveFileDialog.FileName, true);

                                Process.Start(saveFileDialog.FileName);
                            }
                        }
                        catch (Exception) { }
                    }));

                    return true;
                }
                else
                {
                    // The window is made on the main form's thread, which runs its messages.
                    CotacaoController.frmPrincipalObj.Invoke(new MethodInvoker(() =>
                    {
                        // Disposes the old popup's controls, including its browser, before closing
                        // it, so only one popup is ever open.
                        if (formPopup != null)
                        {
                            foreach (Control control in formPopup.Controls.Cast<Control>().ToList())
                                control.Dispose();
                            formPopup.Controls.Clear();
                            formPopup.Close();
                        }

                        formPopup = new Form();
                        // The popup is 80% of the main form's size but never smaller than 980x600.
                        // For example, a 1280x800 form gives a 1024x640 popup.
                        formPopup.Size = new Size(Convert.ToInt32((float)CotacaoController.frmPrincipalObj.Width * 0.8), Convert.ToInt32((float)CotacaoController.frmPrincipalObj.Height * 0.8));
                        formPopup.MinimumSize = new Size(980, 600);
                        ChromiumWebBrowser popupBrowser = new ChromiumWebBrowser(targetUrl);
                        popupBrowser.FrameLoadEnd += popupBrowser_FrameLoadEnd;
                        popupBrowser.Dock = DockStyle.Fill;
                        formPopup.Controls.Add(popupBrowser);
                        formPopup.StartPosition = FormStartPosition.CenterScreen;
                        formPopup.Text = CotacaoController.frmPrincipalObj.Text.Trim() + " (Cotação)";
                        formPopup.Icon = CotacaoController.frmPrincipalObj.Icon;
                        formPopup.Show();
                    }));

                    return true;
                }
            }
        }
        /// <summary>
        /// Returns false for relative or malformed URLs and for non-web schemes such as file or
        /// mailto.
        /// </summary>
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
        private void popupBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Uses the same rule as the main browser: 200 and 0 pass. Otherwise the current popup
            // is closed on the form's thread, and a message box is shown with the status code in
            // its title.
            if (e.HttpStatusCode != 200 && e.HttpStatusCode != 0)
            {
                CotacaoController.frmPrincipalObj.Invoke(new MethodInvoker(formPopup.Close));
                MessageBox.Show("Erro durante ação de consulta externa do módulo de cotação. Por favor, verifique sua conexão com a internet e/ou tente novamente mais tarde.", "Erro " + e.HttpStatusCode, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
        }
    }
}
