/*
 * Creates the files the tests rely on: SQLite databases built from MIS_Constant.sql plus extra
 * SQL, and the INI files with MIS.DB that Green writes once per process. Database returns a
 * connection string in the form the library parses. OpenHandles counts this process's descriptors
 * open on that file through Linux's /proc/self/fd.
 */
using System;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using Mono.Unix;
using NorlaRex.Utilities.Extended;

namespace Tests
{
    /// <summary>
    /// Files that the tests make: SQLite databases, and the INI files of App.config's GreenWebIni chain
    /// </summary>
    public static class TestFiles
    {
        /// <summary>
        /// The flag is set before anything is written, so later calls return at once even if
        /// writing fails.
        /// </summary>
        private static bool greenDone;

        public static string Database(string fileName, string sql)
        {
            string path = Path.GetFullPath(fileName);
            // Deleting first makes every call start from an empty database rather than adding to
            // tables left by an earlier run.
            File.Delete(path);
            using (var cnc = new SqliteConnection("Data Source=" + path))
            {
                cnc.Open();
                // The MIS_Constant.sql script is read from the working directory and runs before
                // the caller's SQL, so every database gets its tables.
                using (var cmd = new SqliteCommand(File.ReadAllText("MIS_Constant.sql") + sql, cnc))
                    cmd.ExecuteNonQuery();
            }
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path;
        }

        /// <summary>
        /// How many of this process's file descriptors are open on the database of a connection string
        /// </summary>
        public static int OpenHandles(string cnc)
        {
            string path = cnc.ExtractDataSource();
            // Database built the path with GetFullPath, so the link targets are compared with that
            // same full path.
            return Directory.GetFileSystemEntries("/proc/self/fd").Count(fd => UnixPath.TryReadLink(fd) == path);
        }

        public static string Clients()
        {
            // A random file name gives each caller its own database. The third row leaves Born and
            // Amount null, and no row sets Note.
            return Database(Guid.NewGuid().ToString("N") + ".db",
                "CREATE TABLE Clients (Counter INTEGER PRIMARY KEY AUTOINCREMENT, Name VARCHAR(50), Active BOOLEAN, Born DATE, " +
                "Amount CURRENCY, Qty INT, Note MEMO);" +
                "INSERT INTO Clients (Name, Active, Born, Amount, Qty) VALUES ('Alice', 1, '1990-05-01', 10.5, 1), " +
                "('Bob', 0, '1985-12-31', 20, 2), ('Carl', 1, NULL, NULL, 3);");
        }

        /// <summary>
        /// GreenWeb.ini (App.config) names GreenConfig.ini, whose [SMART_WINBOOKS] ConnectString reaches MIS.DB through [MAPPINGS]
        /// </summary>
        public static void Green()
        {
            if (greenDone)
                return;
            greenDone = true;
            string config = Path.GetFullPath("GreenConfig.ini");
            File.WriteAllText("GreenWeb.ini", "[MAINGREENWAY]\nconfigini=\"" + config + "\"\n");
            File.WriteAllText(config, "[SMART_WINBOOKS]\nConnectString=Provider=Microsoft.Jet.OLEDB.4.0;Data Source=@MISDB\nMyKey=hello\n\n" +
                                      "[CNCTEST]\nCnc=Data Source=@misdb;Mode=Share\n[MAPPINGS]\n@MISDB=MIS.DB\n" +
                                      "[MAPPING]\nFK=<[GCINI]>MAPPING,FK2\nFK2=F0049\n[GREEN]\nTitle=<[MyKey]> world\n");
            // One general TVA row and two rows for dossier D1 give the precedence and not-found
            // cases that MisConstantsForADossier asserts.
            Database("MIS.DB", "INSERT INTO MIS_Constant (Dossier, Constant, Value, MoreInfo) VALUES (NULL, 'TVA', '21', NULL), " +
                               "('D1', 'TVA', '6', 'reduit'), ('D1', 'PAYS', 'BE', NULL);");
        }
    }
}
