using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace DOSApp.Tests
{
    /// <summary>
    /// Runs the built programs against MariaDB and the syllable-service stub. Both tests use
    /// table all_word, so they stay in this one class, whose tests xunit runs one at a time.
    /// </summary>
    public class ProgramTests
    {
        private const string MYSQL_CONN = "Database=temp_test;Data Source=127.0.0.1;User Id=root;Password=";
        private const string STUB_PROXY = "http://127.0.0.1:8085";

        [Fact]
        public void DOSApp0WritesTheFormOfEachPlainWord()
        {
            FillWords(new[] { "hello", "ice cream", "computer" });

            string output = Run("001_DOSApp0", "DOSApp0.dll");

            Assert.Contains("hello --> Yes", output);
            Assert.Contains("ice cream --> No", output);
            Assert.Contains("computer --> Yes", output);
            var rows = ReadRows();
            Assert.Equal("hel-lo", rows[1].Syllable);
            Assert.Null(rows[2].Syllable);
            Assert.Equal("computer", rows[3].Syllable.Replace("-", ""));
        }

        [Fact]
        public void DOSApp1WritesEveryRowFromStartIDToOverIDAndNoneAfter()
        {
            // App.config sets StartID 1, OverID 100 and 4 threads; rows run on to 105.
            string[] stems = { "garden", "beautiful", "computer", "syllable", "program", "hyphen", "library",
                "connection", "database", "window", "develop", "paper", "water", "morning", "thunder",
                "pencil", "answer", "silver", "rabbit", "yellow", "number" };
            string[] suffixes = { "", "s", "ing", "er", "ed" };
            var words = Enumerable.Range(0, 105).Select(i => stems[i % 21] + suffixes[i / 21]).ToArray();
            words[4] = "ice cream";
            words[11] = words[2];
            FillWords(words);

            string output = Run("002_DOSApp1", "DOSApp1.dll");

            var rows = ReadRows();
            for (int id = 1; id <= 105; id++)
            {
                if (id > 100 || rows[id].English == "ice cream")
                {
                    Assert.Null(rows[id].Syllable);
                }
                else
                {
                    Assert.Equal(rows[id].English, rows[id].Syllable.Replace("-", ""));
                }
            }
            Assert.Equal("com-put-er", rows[12].Syllable);
            var expected = Enumerable.Range(1, 100)
                .Select(id => rows[id].English + " => " + (rows[id].Syllable == null ? "No" : "Yes"))
                .OrderBy(l => l, StringComparer.Ordinal);
            var printed = output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Contains(" => "))
                .OrderBy(l => l, StringComparer.Ordinal);
            Assert.Equal(expected, printed);
        }

        private static void FillWords(IList<string> words)
        {
            using (var conn = new MySqlConnection(MYSQL_CONN))
            {
                conn.Open();
                new MySqlCommand("TRUNCATE TABLE `all_word`", conn).ExecuteNonQuery();
                var insert = new MySqlCommand("INSERT INTO `all_word` (`id`, `english`) VALUES (@id, @english)", conn);
                insert.Parameters.AddWithValue("@id", 0);
                insert.Parameters.AddWithValue("@english", "");
                for (int i = 0; i < words.Count; i++)
                {
                    insert.Parameters["@id"].Value = i + 1;
                    insert.Parameters["@english"].Value = words[i];
                    insert.ExecuteNonQuery();
                }
            }
        }

        private static Dictionary<int, (string English, string Syllable)> ReadRows()
        {
            var rows = new Dictionary<int, (string English, string Syllable)>();
            using (var conn = new MySqlConnection(MYSQL_CONN))
            {
                conn.Open();
                var reader = new MySqlCommand("SELECT `id`, `english`, `syllable` FROM `all_word`", conn).ExecuteReader();
                while (reader.Read())
                {
                    rows[reader.GetInt32(0)] = (reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2));
                }
            }
            return rows;
        }

        /// <summary>
        /// Runs a built program, from the same configuration as this test, through the stub as
        /// its proxy and with no standard input, and returns what it printed.
        /// </summary>
        private static string Run(string folder, string dll)
        {
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(root.FullName, folder)))
            {
                root = root.Parent;
            }
            string outputDir = Path.GetRelativePath(Path.Combine(root.FullName, "tests"), AppContext.BaseDirectory);
            var start = new ProcessStartInfo("dotnet", Path.Combine(root.FullName, folder, outputDir, dll))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["http_proxy"] = STUB_PROXY;
            using (var process = Process.Start(start))
            {
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the program did not end");
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }
    }
}
