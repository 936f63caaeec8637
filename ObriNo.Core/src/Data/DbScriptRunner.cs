/*
 * Keeps one SQLite file's schema current. CreateDatabaseIfNotExists must run before UpgradeDb,
 * because the connection string refuses to open a missing file. UpgradeDb reads the file's
 * user_version and then runs each newer embedded script in number order, each inside its own
 * transaction.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ObriNo.Core.Data
{
    /// <summary>
    /// Runs against one SQLite file. The schema scripts are the embedded resources under
    /// Data/Scripts, named "NNNN_name.sql" and run in number order; the file's user_version holds
    /// the number of the last script run, so each script runs once.
    /// </summary>
    public class DbScriptRunner : IDbScriptRunner
    {
        private const string ScriptPrefix = "ObriNo.Core.Data.Scripts.";
        private readonly string _databaseFile;

        public DbScriptRunner(string databaseFile)
        {
            _databaseFile = databaseFile;
            // A missing file is not created on open: only CreateDatabaseIfNotExists makes it.
            ConnectionString = new SQLiteConnectionStringBuilder { DataSource = databaseFile, FailIfMissing = true }.ConnectionString;
        }

        public string ConnectionString { get; }

        public void CreateDatabaseIfNotExists()
        {
            if (File.Exists(_databaseFile))
            {
                return;
            }

            // GetFullPath comes first so that a bare file name still yields a folder name to
            // create.
            var folder = Path.GetDirectoryName(Path.GetFullPath(_databaseFile));
            Directory.CreateDirectory(folder);
            SQLiteConnection.CreateFile(_databaseFile);
        }

        public void UpgradeDb()
        {
            var assembly = typeof(DbScriptRunner).Assembly;
            // A matching resource whose four characters after the prefix are not digits makes
            // int.Parse throw before any script runs; for example,
            // ObriNo.Core.Data.Scripts.0002_init.sql gets version 2.
            var scripts = assembly.GetManifestResourceNames()
                .Where(n => n.StartsWith(ScriptPrefix) && n.EndsWith(".sql"))
                .Select(n => new { Name = n, Version = int.Parse(n.Substring(ScriptPrefix.Length, 4)) })
                .OrderBy(s => s.Version)
                .ToList();

            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                int current;
                using (var command = new SQLiteCommand("PRAGMA user_version", connection))
                {
                    current = Convert.ToInt32(command.ExecuteScalar());
                }
                // With scripts 1 to 3 and a user_version of 1, only scripts 2 and 3 run; a newly
                // created file reads 0, so every script runs.
                foreach (var script in scripts.Where(s => s.Version > current))
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        Execute(connection, transaction, Read(assembly, script.Name));
                        // The version is set inside the same transaction, so it commits together
                        // with its script. If the script throws, the uncommitted transaction is
                        // disposed and rolls both back, which leaves the version at the last
                        // script that succeeded and ends the loop.
                        Execute(connection, transaction, "PRAGMA user_version = " + script.Version);
                        transaction.Commit();
                    }
                }
            }
        }

        private static string Read(Assembly assembly, string name)
        {
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
            {
                return reader.ReadToEnd();
            }
        }

        private static void Execute(SQLiteConnection connection, SQLiteTransaction transaction, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection, transaction))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
