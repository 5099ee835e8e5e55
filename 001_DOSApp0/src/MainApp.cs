using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace DOSApp0 {
    class MainApp {
        #region ---Global Consts---
        private const string TARGET_URL = "http://www.syllable-service.example/syllables/";
        private const string MYSQL_CONN = "Database=temp_test;Data Source=127.0.0.1;User Id=root;Password=";
        private const string SQL_GetWordList = "SELECT `english` FROM `all_word`";
        private const string SQL_UpdateWord = "UPDATE `all_word` SET `syllable` = @syllable WHERE `english` = @word";
        #endregion

        static void Main(string[] args) {
            new MainApp().Start();
            Console.WriteLine("press 'ENTER' exit");
            Console.ReadLine();
        }

        public void Start() {
            var wordList = this.GetWordList();
            foreach (var word in wordList) {
                Console.Write(word);

                if (!this.CanGrab(word)) {
                    Console.WriteLine(" --> No");
                    continue;
                }

                var postResp = this.PostWord(word);
                if (string.IsNullOrEmpty(postResp)) {
                    Console.WriteLine(" --> No");
                    continue;
                }

                var syllable = this.ExtractSyllable(postResp);
                if (string.IsNullOrEmpty(syllable)) {
                    Console.WriteLine(" --> No");
                    continue;
                }

                this.UpdateWord(word, syllable);
                Console.WriteLine(" --> Yes");
            }
        }

        #region ---Private Methods---
        private IList<string> GetWordList() {
            var conn = new MySqlConnection(MYSQL_CONN);
            var sqlCmd = new MySqlCommand(SQL_GetWordList, conn);
            List<string> retList = new List<string>();

            try {
                conn.Open();
                var rs = sqlCmd.ExecuteReader();
                while (rs.Read()) {
                    retList.Add(Convert.ToString(rs["english"]));
                }
            } catch { throw; } finally { conn.Close(); }

            return retList;
        }

        private bool CanGrab(string word) {
            var regex = new Regex(@"[^(\w)]+");
            return !regex.IsMatch(word);
        }

        private string PostWord(string word) {
            if (string.IsNullOrEmpty(word)) return "";

            var request = WebRequest.Create(TARGET_URL);
            byte[] byteArray = Encoding.UTF8.GetBytes(string.Format("inputText={0}", word));
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = byteArray.LongLength;
            request.Method = "POST";

            Stream stream = request.GetRequestStream();
            stream.Write(byteArray, 0, byteArray.Length);
            stream.Flush();
            stream.Close();

            using (WebResponse response = request.GetResponse()) {
                using (var reader = new StreamReader(response.GetResponseStream())) {
                    return reader.ReadToEnd();
                }
            }
        }

        private string ExtractSyllable(string src) {
            if (string.IsNullOrEmpty(src)) return "";

            var regex = new Regex("<textarea cols=\"48\" rows=\"10\" id=\"inputText\" name=\"inputText\">(.*)<\\/textarea>");
            var match = regex.Match(src);
            if (match == null) return "";

            var syllable = match.Value;
            if (string.IsNullOrEmpty(syllable)) return "";

            syllable = new Regex("<[^>]*>").Replace(syllable, "");
            return syllable;
        }

        private void UpdateWord(string word, string syllable) {
            if (string.IsNullOrEmpty(word) || string.IsNullOrEmpty(syllable)) return;

            var conn = new MySqlConnection(MYSQL_CONN);
            var sqlCmd = new MySqlCommand(SQL_UpdateWord, conn);
            sqlCmd.Parameters.AddWithValue("@syllable", syllable);
            sqlCmd.Parameters.AddWithValue("@word", word);

            try {
                conn.Open();
                sqlCmd.ExecuteNonQuery();
            } catch { throw; } finally { conn.Close(); }
        }
        #endregion
    }
}
