// Stand-in for CefSharp's embedded Chromium: it renders nothing. This file holds the
// extension methods; a script call is not run but written to standard output.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CefSharp.WinForms;

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        private const int MaxDepth = 8;
        private static readonly object OutputLock = new object();

        /// <summary>
        /// Writes one line <c>methodName(arg, ...)</c> to standard output and shows it on the control.
        /// Nothing is evaluated: the response is a success with no result.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
            if (browser == null)
                throw new ArgumentNullException(nameof(browser));
            if (methodName == null)
                throw new ArgumentNullException(nameof(methodName));

            string line = FormatCall(methodName, args);
            lock (OutputLock)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
            (browser as ChromiumWebBrowser)?.ShowLine(line);
            return Task.FromResult(new JavascriptResponse { Success = true });
        }

        public static IFrame GetMainFrame(this IWebBrowser browser)
        {
            if (browser == null)
                throw new ArgumentNullException(nameof(browser));
            return browser.GetBrowser().MainFrame;
        }

        /// <summary>Does nothing: there are no developer tools without a renderer.</summary>
        public static void ShowDevTools(this IWebBrowser browser)
        {
        }

        /// <summary>Formats a call as <c>name(arg, ...)</c>, each argument as a JSON-like literal.</summary>
        internal static string FormatCall(string methodName, params object[] args)
        {
            var sb = new StringBuilder(methodName).Append('(');
            for (int i = 0; args != null && i < args.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");
                AppendValue(sb, args[i], 0);
            }
            return sb.Append(')').ToString();
        }

        private static void AppendValue(StringBuilder sb, object value, int depth)
        {
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);

            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    sb.Append("null");
                    return;
                case TypeCode.Boolean:
                    sb.Append((bool)value ? "true" : "false");
                    return;
                case TypeCode.Char:
                case TypeCode.String:
                    AppendString(sb, value.ToString());
                    return;
                case TypeCode.DateTime:
                    AppendString(sb, ((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
                    return;
                case TypeCode.Single:
                case TypeCode.Double:
                    sb.Append(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
                    return;
                case TypeCode.Object:
                    break;
                default:
                    sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
                    return;
            }

            if (depth >= MaxDepth)
            {
                sb.Append("null");
            }
            else if (value is IDictionary dictionary)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    AppendMember(sb, Convert.ToString(entry.Key, CultureInfo.InvariantCulture), entry.Value, depth, ref first);
                }
                sb.Append('}');
            }
            else if (value is IEnumerable sequence)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in sequence)
                {
                    if (!first)
                        sb.Append(',');
                    first = false;
                    AppendValue(sb, item, depth + 1);
                }
                sb.Append(']');
            }
            else
            {
                sb.Append('{');
                bool first = true;
                foreach (FieldInfo field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    AppendMember(sb, field.Name, field.GetValue(value), depth, ref first);
                }
                foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanRead && property.GetIndexParameters().Length == 0)
                        AppendMember(sb, property.Name, ReadProperty(property, value), depth, ref first);
                }
                sb.Append('}');
            }
        }

        private static void AppendMember(StringBuilder sb, string name, object value, int depth, ref bool first)
        {
            if (!first)
                sb.Append(',');
            first = false;
            AppendString(sb, name);
            sb.Append(':');
            AppendValue(sb, value, depth + 1);
        }

        private static object ReadProperty(PropertyInfo property, object target)
        {
            try
            {
                return property.GetValue(target, null);
            }
            catch (TargetInvocationException)
            {
                return null;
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
