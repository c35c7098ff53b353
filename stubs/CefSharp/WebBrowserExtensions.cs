// Stand-in for CefSharp's embedded Chromium: it renders nothing. This file holds the
// extension methods; a script call is not run but written to standard output.
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using CefSharp.WinForms;

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        private static readonly object OutputLock = new object();

        /// <summary>
        /// Writes one line <c>methodName(arg, ...)</c> to standard output and shows it on the control.
        /// Nothing is evaluated: the response is a success with no result.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
            return EvaluateScriptAsync(browser, FormatCall(methodName, args), (TimeSpan?)null);
        }

        /// <summary>
        /// Writes the script as it is, as the line a call would be: a bare function name, with no
        /// parentheses, calls nothing.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null)
        {
            lock (OutputLock)
            {
                Console.Out.WriteLine(script);
                Console.Out.Flush();
            }
            (browser as ChromiumWebBrowser)?.ShowLine(script);
            return Task.FromResult(new JavascriptResponse { Success = true });
        }

        public static IFrame GetMainFrame(this IWebBrowser browser)
        {
            return browser.GetBrowser().MainFrame;
        }

        /// <summary>Does nothing: there are no developer tools without a renderer.</summary>
        public static void ShowDevTools(this IWebBrowser browser)
        {
        }

        /// <summary>
        /// Formats a call as <c>name(arg, ...)</c>, each argument (the app passes text, numbers and
        /// booleans) as a JSON literal.
        /// </summary>
        internal static string FormatCall(string methodName, params object[] args)
        {
            var sb = new StringBuilder(methodName).Append('(');
            for (int i = 0; args != null && i < args.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                AppendValue(sb, args[i]);
            }
            return sb.Append(')').ToString();
        }

        private static void AppendValue(StringBuilder sb, object value)
        {
            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    sb.Append("null");
                    return;
                case TypeCode.Boolean:
                    sb.Append((bool)value ? "true" : "false");
                    return;
                case TypeCode.Single:
                case TypeCode.Double:
                    sb.Append(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
                    return;
                case TypeCode.Char:
                case TypeCode.String:
                case TypeCode.DateTime:
                case TypeCode.Object:
                    AppendString(sb, Convert.ToString(value, CultureInfo.InvariantCulture));
                    return;
                default:
                    sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
                    return;
            }
        }

        private static void AppendString(StringBuilder sb, string text)
        {
            sb.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ' || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
