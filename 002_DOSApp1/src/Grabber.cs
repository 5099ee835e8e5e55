/*
 * Fills in syllable breakdowns for rows of the all_word table within an inclusive ID range fixed
 * at construction. StartGrab walks that range in batches. For each batch it reads the words from
 * MySQL, posts them as one form to a remote syllabifier page, and cuts the hyphenated forms out of
 * the returned HTML. It then matches those forms back to the words by spelling, writes them to the
 * syllable column and reports each word on the console. Instances keep no shared state, so several
 * can run on separate threads over disjoint ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using System.Net;
using System.IO;

namespace DOSApp1
{
    /// <summary>
    /// 读取单词，讲读取结果显示在屏幕上
    /// </summary>
    public class Grabber
    {
        #region 待抓取的目标URL
        /// <summary>
        /// Every batch is posted here, and the reply must contain the textarea that ExtractSyllable
        /// searches for.
        /// </summary>
        const string TARGET_URL = @"http://www.syllabifier.example/syllables/";
        #endregion

        #region 读取单词的SQL
        /// <summary>
        /// Both bounds are inclusive and rows come back in ID order; StartGrab passes bounds at
        /// most 19 apart.
        /// </summary>
        const string SQL_GetWordList = "SELECT `id`, `english` FROM `all_word` WHERE `id` >= @startID AND `id` <= @overID ORDER BY `id` ASC";
        /// <summary>
        /// Run once per word of a batch by one reused command.
        /// </summary>
        const string SQL_UpdateWordList = "UPDATE `all_word` SET `syllable` = @syllable WHERE `id` = @id";
        #endregion

        #region 属性
        private int startID;
        public int StartID
        {
            get { return startID; }
            protected set { startID = value; }
        }

        private int overID;
        /// <summary>
        /// Inclusive upper bound; if it is below StartID, StartGrab runs no batch.
        /// </summary>
        public int OverID
        {
            get { return overID; }
            protected set { overID = value; }
        }
        #endregion

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="startID"></param>
        /// <param name="overID"></param>
        public Grabber(int startID, int overID)
        {
            this.StartID = startID;
            this.OverID = overID;
        }

        /// <summary>
        /// 开始抓取
        /// </summary>
        public void StartGrab()
        {
            // Walks the inclusive range in batches of 20 IDs, so a range of 1..45 asks for 1-20,
            // 21-40 and 41-45; the last batch ends at OverID.
            for (int i = StartID; i <= OverID; i += 20)
            {
                //读取指定范围内，待抓取的单词
                IList<Word> wordList = GetWordList(i, Math.Min(i + 19, OverID));
                // An ID span with no rows, such as a gap in the table, is skipped without any web
                // request.
                if (wordList == null || wordList.Count <= 0)
                {
                    continue;
                }

                //发送请求，获取响应结果
                string result = PostWord(wordList);
                // Nothing here catches exceptions, so a failing query or web request ends all
                // remaining batches of this instance.
                if (string.IsNullOrEmpty(result))
                {
                    continue;
                }

                //从返回页面中提取单词及音节结构
                IList<string> syllableList = ExtractSyllable(result);

                //将获取结果与读取的单词匹配
                PutWordSyllable(wordList, syllableList);

                //更新数据
                UpdateWordList(wordList);

                PrintResult(wordList);
            }
        }

        #region 读取需要抓取的单词
        /// <summary>
        /// 读取需要抓取的单词
        /// </summary>
        /// <param name="startID"></param>
        /// <param name="overID"></param>
        /// <returns>List of Word</returns>
        private IList<Word> GetWordList(int startID, int overID)
        {
            // Each call opens its own connection and closes it in finally, so no connection
            // outlives the call even when reading throws.
            MySqlConnection mysqlConn = new MySqlConnection(ConfigurationManager.ConnectionStrings["MySQL5"].ConnectionString);
            MySqlCommand mysqlCmd = new MySqlCommand(SQL_GetWordList, mysqlConn);
            mysqlCmd.Parameters.AddWithValue("@startID", startID);
            mysqlCmd.Parameters.AddWithValue("@overID", overID);
            List<Word> list = new List<Word>();
            try
            {
                mysqlConn.Open();
                MySqlDataReader reader = mysqlCmd.ExecuteReader();
                while (reader.Read())
                {
                    Word w = new Word();
                    w.ID = Convert.ToInt32(reader["id"]);
                    w.English = Convert.ToString(reader["english"]);
                    list.Add(w);
                }
            }
            catch
            {
                // The error reaches StartGrab unchanged, with finally closing the connection on
                // the way out.
                throw;
            }
            finally
            {
                mysqlConn.Close();
            }

            return list;
        }
        #endregion

        #region 发送请求获取响应
        /// <summary>
        /// 发送请求获取响应
        /// </summary>
        /// <param name="wordList"></param>
        /// <returns></returns>
        private string PostWord(IList<Word> wordList)
        {
            #region 参数合法性检查
            if (wordList == null || wordList.Count <= 0)
            {
                return "";
            }

            #endregion

            #region 构造发送的单词
            string englishList = "";
            // The pattern matches any character that is neither a word character nor a
            // parenthesis, so 'ice-cream' or 'New York' is left out of the request while 'word(s)'
            // is kept; left-out words are still written back later.
            Regex reg = new Regex(@"[^(\w)]+");
            foreach (Word w in wordList)
            {
                //去掉特殊符号，否则无法正确识别
                if (!reg.IsMatch(w.English))
                {
                    // Each kept word is followed by CRLF, so 'a' and 'b' give 'a\r\nb\r\n';
                    // ExtractSyllable splits the reply on the same separator.
                    englishList += w.English + "\r\n";
                }
                
            }
            #endregion

            #region 发送请求，获取响应
            //请求目标URL
            WebRequest request = WebRequest.Create(TARGET_URL);

            //构造POST数据
            byte[] data = System.Text.Encoding.UTF8.GetBytes(string.Format("inputText={0}", englishList));

            //设置POST头
            request.ContentType = "application/x-www-form-urlencoded";
            // The length comes from the encoded bytes, not the string, since UTF-8 may use several
            // bytes per character, and it must be set before GetRequestStream.
            request.ContentLength = data.LongLength;
            request.Method = "POST";

            //发送POST数据
            Stream streamObj = request.GetRequestStream();
            streamObj.Write(data, 0, data.Length);
            streamObj.Flush();
            streamObj.Close();

            //获取响应
            using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    //返回响应
                    return reader.ReadToEnd();
                }
            }
            #endregion
        }
        #endregion

        #region 提取响应数据
        /// <summary>
        /// 提取响应数据
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private IList<string> ExtractSyllable(string src)
        {
            #region 参数合法性检查
            if (string.IsNullOrEmpty(src))
            {
                return null;
            }
            #endregion

            #region 获取音节
            // Only a textarea with exactly these attributes in this order is found; Singleline
            // lets .*? cross line breaks, and the lazy quantifier stops at the first closing tag.
            Regex reg = new Regex(@"<textarea cols=""48"" rows=""10"" id=""inputText"" name=""inputText"">.*?<\/textarea>", RegexOptions.Singleline);
            Match match = reg.Match(src);
            if (match == null)
            {
                return null;
            }

            string syllableList = match.Value;

            // With no match, Value is empty and null is returned, which PutWordSyllable treats as
            // nothing to assign.
            if (string.IsNullOrEmpty(syllableList))
            {
                return null;
            }

            //去掉所有的标签
            syllableList = new Regex(@"<[^>]*>").Replace(syllableList, "");
            //将换行符转化为音节分隔符
            syllableList = syllableList.Replace("\r\n", ";");

            // Example: '<textarea ...>syl-la-ble\r\nhel-lo\r\n</textarea>' becomes
            // 'syl-la-ble;hel-lo;' and splits into 'syl-la-ble', 'hel-lo' and a trailing empty
            // entry.
            return syllableList.Split(';');
            #endregion
        }
        #endregion

        #region 将获取的单词结构与读取的单词匹配
        /// <summary>
        /// 将获取的单词结构与读取的单词匹配
        /// </summary>
        /// <param name="wordList"></param>
        /// <param name="syllableList"></param>
        private void PutWordSyllable(IList<Word> wordList, IList<string> syllableList)
        {
            #region 参数合法性检查
            if (wordList == null || wordList.Count <= 0)
            {
                return;
            }
            if (syllableList == null || syllableList.Count <= 0)
            {
                return;
            }
            #endregion

            // Each English spelling is a key once; every Word of the batch with that spelling gets
            // the form below.
            Dictionary<string, Word> dict = new Dictionary<string, Word>();
            foreach (Word w in wordList)
            {
                if (!dict.ContainsKey(w.English))
                {
                    dict.Add(w.English, w);
                }
            }

            foreach (string syllable in syllableList)
            {
                // Removing hyphens recovers the spelling: 'syl-la-ble' becomes 'syllable', which
                // must equal English exactly, case included, for an assignment.
                string english = syllable.Replace("-", "");
                if (dict.ContainsKey(english))
                {
                    // If the reply lists a spelling twice, the later entry wins; words with no
                    // matching entry keep their previous Syllable, null for words built by
                    // GetWordList.
                    foreach (Word w in wordList.Where(x => x.English == english))
                    {
                        w.Syllable = syllable;
                    }
                }
            }
        }
        #endregion

        #region 更新数据到数据库
        /// <summary>
        /// 更新数据到数据库
        /// </summary>
        /// <param name="wordList"></param>
        private void UpdateWordList(IList<Word> wordList)
        {
            #region 参数合法性检查
            if (wordList == null || wordList.Count <= 0)
            {
                return;
            }
            #endregion

            MySqlConnection mysqlConn = new MySqlConnection(ConfigurationManager.ConnectionStrings["MySQL5"].ConnectionString);
            MySqlCommand mysqlCmd = new MySqlCommand(SQL_UpdateWordList, mysqlConn);
            // The parameters are created once with placeholder values, and only their values
            // change per word, so one command and connection serve the whole batch.
            mysqlCmd.Parameters.AddWithValue("@syllable", "");
            mysqlCmd.Parameters.AddWithValue("@id", "");
            try
            {
                mysqlConn.Open();

                // Every word of the batch is written, including unmatched ones, whose Syllable is
                // still null.
                foreach (Word w in wordList)
                {
                    mysqlCmd.Parameters["@id"].Value = w.ID;
                    mysqlCmd.Parameters["@syllable"].Value = w.Syllable;

                    mysqlCmd.ExecuteNonQuery();
                }
            }
            catch
            {
                // No transaction is used, so rows updated before a failure stay changed.
                throw;
            }
            finally
            {
                mysqlConn.Close();
            }
        }
        #endregion

        #region 打印处理结果到屏幕
        /// <summary>
        /// 打印处理结果到屏幕
        /// </summary>
        /// <param name="wordList"></param>
        private void PrintResult(IList<Word> wordList)
        {
            #region 参数合法性检查
            if (wordList == null || wordList.Count <= 0)
            {
                return;
            }
            #endregion

            foreach (Word w in wordList)
            {
                // For example, 'syllable => Yes' when a form was assigned, or 'No' otherwise.
                Console.WriteLine("{0} => {1}", w.English, (string.IsNullOrEmpty(w.Syllable) ? "No" : "Yes"));
            }
        }
        #endregion
    }
}
