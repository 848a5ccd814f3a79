using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ant_HR_App.Tests
{
    static class TestSupport
    {
        // Writes a replay file for the receiver stand-in and points ANT_REPLAY at it.
        public static void Replay(params string[] lines)
        {
            string path = Path.GetFullPath("replay_test.txt");
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("ANT_REPLAY", path);
        }

        // Pumps the UI thread's messages until the condition holds or the time is up.
        public static bool Until(Func<bool> condition, int timeoutMs = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return true;
        }

        // The first value of a query, by default on the AppData.db beside the tests.
        public static object Scalar(string sql, string database = "AppData.db")
        {
            using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + database))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public static string DataFile(string suffix)
        {
            return "data\\" + MainForm.dateForName.ToString("yyyyMMdd_HHmmss") + suffix;
        }
    }
}
