using PE_TorlaTix_v10.Util;
using System;
using System.IO;
using System.Windows.Forms;

namespace PE_TorlaTix_v10
{
    static class Program
    {
        /// <summary>
        /// Runs from the app's own folder, since the database, logs and downloads are kept relative
        /// to the working directory.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "data"));
            Functions.CreateUpdateDatabase();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmPrincipal());
        }
    }
}
