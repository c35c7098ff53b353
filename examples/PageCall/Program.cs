using Newtonsoft.Json;
using PE_TorlaTix_v10;
using PE_TorlaTix_v10.Util;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Starts the app as Program.Main does, then calls one method of the page's bound object
/// "winFrmObject" with the arguments given, as a page would:
///   PageCall.exe carregaPaginaHome
///   PageCall.exe realizaSincronizacao DEMO-TOKEN
///   PageCall.exe carregaPedidos 0 0 0 0 -1 2024-01-01 2030-12-31
///   PageCall.exe --save-as /tmp/faltas.txt geraArquivoFaltas "[5001]" 0
///   PageCall.exe getEmpCod --then enviaEmailToken 12345678000190
///   PageCall.exe --save-as /tmp/modelo.txt --popup "http://127.0.0.1:8765/Modelo de Importação de Pedidos.txt" carregaModulo p
/// The browser stand-in prints each fnXxx call the page would get; the return value is printed
/// as "=> json". A message box the call opens is printed as "MessageBox: text" and answered with
/// its default button, and a file dialog is answered with the --save-as path, so the run never
/// waits on a person. --popup asks the quotation browser's popup handler about an address after
/// the calls, as the browser does when the quotation page opens a window or a download.
/// </summary>
static class PageCall
{
    static string saveAs, popup;
    static readonly System.Collections.Generic.HashSet<Form> answered = new System.Collections.Generic.HashSet<Form>();

    [STAThread]
    static int Main(string[] args)
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "data"));
        Functions.CreateUpdateDatabase();

        if (args.Length > 1 && args[0] == "--save-as")
        {
            saveAs = Path.GetFullPath(args[1]);
            args = args.Skip(2).ToArray();
        }
        if (args.Length > 1 && args[0] == "--popup")
        {
            popup = args[1];
            args = args.Skip(2).ToArray();
        }

        var form = new frmPrincipal();
        int exitCode = 0;
        form.Shown += (s, e) => new Thread(() =>
        {
            try
            {
                // Calls joined by "--then" run one after another in the same app, as a page makes them.
                for (var rest = args; rest.Length > 0; rest = rest.SkipWhile(a => a != "--then").Skip(1).ToArray())
                    Call(rest[0], rest.Skip(1).TakeWhile(a => a != "--then").ToArray());
                if (popup != null)
                    form.Invoke(new MethodInvoker(() => Popup(popup)));
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                exitCode = 1;
            }
            // Work the call started on other threads (a save dialog, a load) ends before the window;
            // a window it opened for the user (a popup) does not keep the run.
            for (int quiet = 0; quiet < 3; )
            {
                Thread.Sleep(500);
                quiet = Application.OpenForms.Cast<Form>().Any(f => f != form && f.Modal) ? 0 : quiet + 1;
            }
            form.Invoke(new MethodInvoker(form.Close));
        }) { IsBackground = true }.Start();

        var dialogs = new System.Windows.Forms.Timer { Interval = 200 };
        dialogs.Tick += (s, e) => AnswerDialogs(form);
        dialogs.Start();
        Application.Run(form);
        Console.Out.Flush();
        return exitCode;
    }

    static void Call(string name, string[] args)
    {
        var winFrmObject = frmPrincipal.chromeBrowser.JavascriptObjectRepository.GetObject("winFrmObject");
        var method = winFrmObject.GetType().GetMethods().First(m => m.Name == name && m.GetParameters().Length == args.Length);
        var values = method.GetParameters().Select((p, i) => p.ParameterType == typeof(string) ? args[i]
            : p.ParameterType == typeof(DateTime) ? DateTime.Parse(args[i], CultureInfo.InvariantCulture)
            : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        var result = method.Invoke(winFrmObject, values);
        if (method.ReturnType != typeof(void))
            Console.WriteLine("=> " + JsonConvert.SerializeObject(result));
    }

    // What the browser does when the quotation page opens a window or a link to a download:
    // it asks the quotation browser's LifeSpanHandler, which answers whether it dealt with it.
    static void Popup(string url)
    {
        var browser = PE_TorlaTix_v10.Controllers.CotacaoController.cotacaoBrowser;
        bool noJavascriptAccess = false;
        bool handled = browser.LifeSpanHandler.OnBeforePopup(browser, browser.GetBrowser(), browser.GetBrowser().MainFrame, url, "",
            CefSharp.WindowOpenDisposition.NewPopup, true, null, null, null, ref noJavascriptAccess, out CefSharp.IWebBrowser newBrowser);
        Console.WriteLine("popup => " + JsonConvert.SerializeObject(handled));
    }

    static void AnswerDialogs(Form main)
    {
        // A dialog is answered on its own thread. When that is a thread of the app's own (not the
        // calls' background thread, which waits for this one), this one reads no X events until it
        // ends: two threads using X at once can hang Mono's X11 driver.
        var self = Thread.CurrentThread;
        var threads = new System.Collections.Generic.HashSet<Thread>();
        do
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != main && f.Modal && answered.Add(f)).ToList())
                dialog.Invoke(new MethodInvoker(() =>
                {
                    if (Thread.CurrentThread != self && !Thread.CurrentThread.IsBackground)
                        threads.Add(Thread.CurrentThread);
                    Answer(dialog);
                }));
            threads.RemoveWhere(t => !t.IsAlive);
            if (threads.Count > 0)
                Thread.Sleep(100);
        } while (threads.Count > 0);
    }

    static void Answer(Form dialog)
    {
        // Mono's file dialogs run in a form of their own, with the dialog as its owner.
        if (Field(dialog, "owner") is FileDialog fileDialog)
        {
            Console.WriteLine("FileDialog: " + (saveAs ?? "cancelled"));
            if (saveAs != null)
                ((ComboBox)Field(fileDialog, "fileNameComboBox")).Text = saveAs;
            ((Button)Field(fileDialog, saveAs != null ? "openSaveButton" : "cancelButton")).PerformClick();
            return;
        }
        // Mono's message box paints its text itself, from this field.
        var text = Field(dialog, "msgbox_text");
        Console.WriteLine("MessageBox: " + (text ?? string.Join(" ", Texts(dialog))).ToString().Replace("\n", " "));
        if (dialog.AcceptButton != null)
            dialog.AcceptButton.PerformClick();
        else
            dialog.Close();
    }

    static object Field(object target, string name)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var field = type.GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field != null)
                return field.GetValue(target);
        }
        return null;
    }

    static System.Collections.Generic.IEnumerable<string> Texts(Control control)
    {
        foreach (Control child in control.Controls)
        {
            if (!(child is Button) && !string.IsNullOrWhiteSpace(child.Text))
                yield return child.Text.Replace("\n", " ");
            foreach (var text in Texts(child))
                yield return text;
        }
    }
}
