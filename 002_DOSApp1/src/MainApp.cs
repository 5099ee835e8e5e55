/*
 * Console entry point that reads StartID, OverID and ThreadNum from the application settings,
 * splits the inclusive ID range into consecutive parts and runs one Grabber per part on its own
 * thread.
 */
using System;
using System.Threading;
using System.Configuration;

namespace DOSApp1
{
    /// <summary>
    /// 测试入口程序
    /// </summary>
    class MainApp
    {
        /// <summary>
        /// 程序入口，启动程序，按指定的参数抓取单词的音节结构
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // Start returns once the threads are launched, so the prompt may appear mid-run; they
            // are foreground threads, so the process waits for them.
            new MainApp().Start();
            Console.WriteLine("press 'ENTER' exit");
            Console.ReadLine();
        }

        #region 通过多线程抓取指定范围内的所有单词的音节结构
        /// <summary>
        /// 通过多线程抓取指定范围内的所有单词的音节结构
        /// </summary>
        public void Start()
        {
            //起始读取ID
            int startID = GetStartID();
            //结束读取ID
            int overID = GetOverID();

            //合法性检查
            if(overID < startID)
            {
                return;
            }

            //读取线程数量
            int threadNum = GetThreadNum();

            //每个线程读取的个数
            int step = (overID - startID) / threadNum;

            //启动抓取线程
            for (int i = 1; i <= threadNum; i++)
            {
                Grabber grabber = null;
                //如果是最后一个线程，需要处理剩余的部分
                if(i == threadNum)
                {
                    // The last thread takes everything left up to OverID: 1..100 with 3 threads
                    // gives step 33 and parts 1-33, 34-66 and 67-100. A ThreadNum of 0 makes the
                    // division throw, and a step of 0 leaves earlier grabbers an empty range.
                    grabber = new Grabber(startID, overID);
                }
                else
                {
                    grabber = new Grabber(startID, startID + step - 1);
                }

                //启动抓取线程
                Thread thread = new Thread(new ThreadStart(grabber.StartGrab));
                thread.Start();

                //将起始位置后移一个线程需要赋值的数量
                startID += step;
            }
        }
        #endregion

        #region 从配置文件中读取读取的起始ID
        /// <summary>
        /// 从配置文件中读取读取的起始ID
        /// </summary>
        /// <returns>起始ID</returns>
        private int GetStartID()
        {
            string id = ConfigurationManager.AppSettings["StartID"];
            // A missing key converts to 0, and text that is not a number throws.
            return Convert.ToInt32(id);
        }
        #endregion

        #region 从配置文件中读取读取的结束ID
        /// <summary>
        /// 从配置文件中读取读取的结束ID
        /// </summary>
        /// <returns>结束ID</returns>
        private int GetOverID()
        {
            string id = ConfigurationManager.AppSettings["OverID"];
            return Convert.ToInt32(id);
        }
        #endregion

        #region 从配置文件中读取用于读取数据的线程数量
        /// <summary>
        /// 从配置文件中读取用于读取数据的线程数量
        /// </summary>
        /// <returns>线程数量</returns>
        private int GetThreadNum()
        {
            string num = ConfigurationManager.AppSettings["ThreadNum"];
            return Convert.ToInt32(num);
        }
        #endregion
    }
}
