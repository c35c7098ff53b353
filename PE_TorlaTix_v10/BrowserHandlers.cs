using CefSharp;

namespace PE_TorlaTix_v10
{
    /// <summary>
    /// The pages have no right-click menu: the browser's default one is suppressed.
    /// </summary>
    public class CustomContextHandler : IContextMenuHandler
    {
        public bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
        {
            return true;
        }
    }

    /// <summary>
    /// alert/confirm from the pages keep the browser's default dialog.
    /// </summary>
    public class JsDialogHandler : IJsDialogHandler
    {
        public bool OnJSDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, string messageText)
        {
            return false;
        }
    }

    /// <summary>
    /// File inputs of the pages keep the browser's default file dialog.
    /// </summary>
    public class DialogHandler : IDialogHandler
    {
        public bool OnFileDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, string title, string defaultFilePath)
        {
            return false;
        }
    }
}
