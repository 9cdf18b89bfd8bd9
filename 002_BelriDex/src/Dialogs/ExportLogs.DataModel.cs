/*
 * Turns one pipe-separated log line into time, level, thread, logger, title and details fields.
 */
using System;

namespace BelriDex.Dialogs
{
    public class LogData
    {
        public DateTime time { get; set; }

        public string level { get; set; }

        public string thread { get; set; }

        public string logger { get; set; }

        public string title { get; set; }

        public string details { get; set; }

        public LogData(string data)
        {
            // The limit of six keeps later pipes inside details: "t|INFO|1|L|T|a|b" gives "a|b".
            // Fewer than six parts make the indexing throw.
            string[] datas = data.Split("|".ToCharArray(), 6);
            this.time = DateTime.Parse(datas[0]);
            this.level = datas[1];
            this.thread = datas[2];
            this.logger = datas[3];
            this.title = datas[4];
            this.details = datas[5];
        }
    }
}
