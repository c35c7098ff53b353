/*
 * Starts the app executable in a fresh folder with no server and checks that it builds its SQLite
 * database. The test polls until the EDI layout table holds its ten rows, then kills the
 * still-running process and checks the tables and layout codes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartCreatesTheDatabaseWithItsTablesAndTheEdiLayouts()
    {
        using (var app = new AppFolder())
        {
            // Starting from the temp folder shows the database still lands in the app's own data
            // folder.
            var process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(app.Dir, "PE_TorlaTix_v10.exe") + "\"") { WorkingDirectory = Path.GetTempPath(), UseShellExecute = false });
            var db = Path.Combine(app.Dir, "data", "db.sqlite");
            // The app runs from its own folder, wherever it is started from.
            for (int i = 0; i < 300 && !LayoutsWritten(app, db); i++)
                Thread.Sleep(100);
            // The process must still be running a second after setup.
            Thread.Sleep(1000);
            Assert.False(process.HasExited);
            process.Kill();

            Assert.Contains("Pedido", app.Query("SELECT name FROM sqlite_master WHERE type = 'table'"));
            Assert.Contains("DevolucaoPedido", app.Query("SELECT name FROM sqlite_master WHERE type = 'table'"));
            Assert.Equal(new object[] { 8L, 13L, 15L, 16L, 23L, 26L, 35L, 39L, 58L, 69L }, app.Query("SELECT EDILayoutCod FROM EDILayout ORDER BY EDILayoutCod"));
        }
    }

    // While the app creates the schema, the database may be locked for a moment.
    static bool LayoutsWritten(AppFolder app, string db)
    {
        // A locked database throws SQLiteException, which counts as not yet written so the polling
        // goes on.
        try
        {
            // Looking up the table in sqlite_master first avoids counting rows of a table that
            // does not exist yet.
            return File.Exists(db) && app.Query("SELECT COUNT(*) FROM sqlite_master WHERE name = 'EDILayout'")[0].ToString() == "1"
                && app.Query("SELECT COUNT(*) FROM EDILayout")[0].ToString() == "10";
        }
        catch (System.Data.SQLite.SQLiteException)
        {
            return false;
        }
    }
}
