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
/// The browser stand-in prints each fnXxx call the page would get; the return value is printed
/// as "=> json". A message box the call opens is printed as "MessageBox: text" and answered with
/// its default button, and a file dialog is answered with the --save-as path, so the run never
/// waits on a person.
/// </summary>
static class PageCall
{
    static string saveAs;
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

        var form = new frmPrincipal();
        int exitCode = 0;
        form.Shown += (s, e) => new Thread(() =>
        {
            try
            {
                if (args.Length > 0)
                    Call(args[0], args.Skip(1).ToArray());
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                exitCode = 1;
            }
            // Work the call started on other threads (a save dialog, a load) ends before the window.
            for (int quiet = 0; quiet < 3; )
            {
                Thread.Sleep(500);
                quiet = Application.OpenForms.Count > 1 ? 0 : quiet + 1;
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

    static void AnswerDialogs(Form main)
    {
        foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != main && f.Modal && answered.Add(f)).ToList())
        {
            // Mono's file dialogs run in a form of their own, with the dialog as its owner.
            if (Field(dialog, "owner") is FileDialog fileDialog)
            {
                Console.WriteLine("FileDialog: " + (saveAs ?? "cancelled"));
                if (saveAs != null)
                    ((ComboBox)Field(fileDialog, "fileNameComboBox")).Text = saveAs;
                ((Button)Field(fileDialog, saveAs != null ? "openSaveButton" : "cancelButton")).PerformClick();
                continue;
            }
            // Mono's message box paints its text itself, from this field.
            var text = Field(dialog, "msgbox_text");
            Console.WriteLine("MessageBox: " + (text ?? string.Join(" ", Texts(dialog))).ToString().Replace("\n", " "));
            if (dialog.AcceptButton != null)
                dialog.AcceptButton.PerformClick();
            else
                dialog.Close();
        }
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
