namespace ActiveDirectoryLogin.Tests
{
    using System;
    using System.IO;
    using Mono.Data.Sqlite;

    /// <summary>
    /// A fresh main database for each test: a SQLite file made from the shipped schema, in the
    /// folder that the configured connection string names as |DataDirectory|.
    /// </summary>
    public static class TestDatabase
    {
        public static string Create()
        {
            TestHttpContext.Prepare();
            string directory = Path.Combine(Path.GetTempPath(), "rcwebview-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            AppDomain.CurrentDomain.SetData("DataDirectory", directory);
            string file = Path.Combine(directory, "RCWebView.db");

            using (var connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Path.Combine(TestHttpContext.Folder, "Schema.sql"));
                    command.ExecuteNonQuery();
                }
            }

            return file;
        }
    }
}
