/*
 * Builds SQLite test databases: Create pipes the web folder's schema SQL into sqlite3 to make a
 * file, and Open connects a cDB to it. Root climbs from the test binaries to the folder holding
 * eMis, and TempFolder gives each test its own folder.
 */
using System;
using System.Diagnostics;
using System.IO;

// Test helper: the repository's folders and fresh SQLite databases made from the shipped schema.
public static class TestDb
{
    public static string Root
    {
        get
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "eMis"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }
    }

    public static string WebRoot { get { return Path.Combine(Root, "eMis"); } }

    public static string TempFolder()
    {
        // The "N" format gives 32 hex digits without hyphens, so each call yields a distinct
        // folder.
        string dir = Path.Combine(Path.GetTempPath(), "emis-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // Runs the given SQL files through sqlite3 into the database file.
    public static void Load(string db, params string[] sqlFiles)
    {
        foreach (string file in sqlFiles)
        {
            ProcessStartInfo info = new ProcessStartInfo("sqlite3", "\"" + db + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardError = true;
            using (Process p = Process.Start(info))
            {
                p.StandardInput.Write(File.ReadAllText(file));
                p.StandardInput.Close();
                // Stderr is read to the end before WaitForExit, so a full error pipe cannot stall
                // sqlite3.
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("sqlite3 " + file + ": " + err);
            }
        }
    }

    public static string Create(string folder)
    {
        string db = Path.Combine(folder, "eb111.mdb");
        Load(db, Path.Combine(WebRoot, "database", "eb111.sql"));
        return db;
    }

    public static cDB Open(string db)
    {
        cDB oDB = new cDB();
        oDB.ConnectDatabase("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + db + ";User ID=Admin;Password=;");
        return oDB;
    }
}
