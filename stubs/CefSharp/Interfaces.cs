// Stand-in for CefSharp's embedded Chromium: it renders nothing. This file holds the
// browser, frame and handler contracts, the event arguments and the script result.
using System;

namespace CefSharp
{
    /// <summary>A browser control: the browser behind it.</summary>
    public interface IWebBrowser
    {
        IBrowser GetBrowser();
    }

    /// <summary>The browser behind a control.</summary>
    public interface IBrowser
    {
        IFrame MainFrame { get; }
    }

    /// <summary>A frame of a page; the stand-in only has a main frame.</summary>
    public interface IFrame
    {
        void LoadUrl(string url);
    }

    /// <summary>Handles the page's context menu. The stand-in never shows one.</summary>
    public interface IContextMenuHandler
    {
        /// <returns>true to suppress the default menu.</returns>
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
    }

    /// <summary>Handles the page's alert, confirm and prompt. The stand-in never raises one.</summary>
    public interface IJsDialogHandler
    {
        /// <returns>true when the handler dealt with the dialog.</returns>
        bool OnJSDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, string messageText);
    }

    /// <summary>Handles the page's file dialogs. The stand-in never opens one.</summary>
    public interface IDialogHandler
    {
        /// <returns>true when the handler dealt with the dialog.</returns>
        bool OnFileDialog(IWebBrowser chromiumWebBrowser, IBrowser browser, string title, string defaultFilePath);
    }

    /// <summary>Browser creation and popup notifications.</summary>
    public interface ILifeSpanHandler
    {
        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl,
            string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture,
            IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings,
            ref bool noJavascriptAccess, out IWebBrowser newBrowser);
    }

    /// <summary>Features a page asked for when opening a popup.</summary>
    public interface IPopupFeatures
    {
    }

    /// <summary>Window a popup would be created in.</summary>
    public interface IWindowInfo
    {
    }

    /// <summary>Settings a popup would be created with.</summary>
    public interface IBrowserSettings
    {
    }

    /// <summary>Where a page asked to open a link.</summary>
    public enum WindowOpenDisposition
    {
        NewPopup
    }

    /// <summary>A frame finished loading; HttpStatusCode is 0 when no response was received.</summary>
    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(int httpStatusCode)
        {
            HttpStatusCode = httpStatusCode;
        }

        public int HttpStatusCode { get; }
    }

    /// <summary>The browser started (IsLoading true) or finished (false) loading.</summary>
    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }

    /// <summary>The browser behind a control became ready; the stand-in raises no such event.</summary>
    public class IsBrowserInitializedChangedEventArgs : EventArgs
    {
        public bool IsBrowserInitialized { get; }
    }

    /// <summary>Result of a script call; the stand-in always reports success with no result.</summary>
    public class JavascriptResponse
    {
        public bool Success { get; set; }
    }
}
