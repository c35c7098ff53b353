using CefSharp.WinForms;
using PE_TorlaTix_v10.Controllers;
using System;
using System.IO;
using System.Windows.Forms;

namespace PE_TorlaTix_v10
{
    /// <summary>
    /// Main window: one browser, docked, showing the app's HTML pages, which call the controllers
    /// through the bound object "winFrmObject".
    /// </summary>
    public class frmPrincipal : Form
    {
        public static ChromiumWebBrowser chromeBrowser;
        public static bool runningSincroniza = false;

        public frmPrincipal()
        {
            Text = "Pedido Eletrônico";
            WindowState = FormWindowState.Maximized;

            chromeBrowser = new ChromiumWebBrowser(Path.Combine(Environment.CurrentDirectory, "html", "index.html"));
            chromeBrowser.MenuHandler = new CustomContextHandler();
            chromeBrowser.JsDialogHandler = new JsDialogHandler();
            chromeBrowser.DialogHandler = new DialogHandler();
            chromeBrowser.JavascriptObjectRepository.Register("winFrmObject", new AsyncJSObject(this), true);
            chromeBrowser.Dock = DockStyle.Fill;
            Controls.Add(chromeBrowser);
        }
    }
}
