// 替身：SQL Server（测试和示例用）。命令行：mono SqlServer.exe --port 14330 --data DIR [--seed FILE]
// 种子文件：一行 "use <Name>"（可带 ;）切换数据库，其余文字到下一个 use 行为止作为一个 SQLite 脚本在该库执行。
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    class Program
    {
        static int Main(string[] args)
        {
            int port = 14330;
            string data = Path.Combine(Path.GetTempPath(), "sqlserver-standin"), seed = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--seed") seed = args[i + 1];
                else { Console.Error.WriteLine("usage: SqlServer.exe --port N --data DIR [--seed FILE]"); return 2; }
            }
            TdsServer server = new TdsServer(port, data);
            try
            {
                if (seed != null) Seed(server, File.ReadAllText(seed));
                server.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("SqlServer stand-in: " + e.Message);
                return 1;
            }
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port + ", data " + Path.GetFullPath(data));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>按 use 行分段执行种子脚本；第一个 use 之前的文字在 master 库执行</summary>
        static void Seed(TdsServer server, string text)
        {
            Regex use = new Regex(@"^\s*use\s+\[?(\w+)\]?\s*;?\s*$", RegexOptions.IgnoreCase);
            string db = "master";
            StringBuilder script = new StringBuilder();
            foreach (string line in text.Replace("\r\n", "\n").Split('\n'))
            {
                Match m = use.Match(line);
                if (!m.Success) { script.Append(line).Append('\n'); continue; }
                if (script.ToString().Trim().Length > 0) server.RunScript(db, script.ToString());
                script.Clear();
                db = m.Groups[1].Value;
            }
            if (script.ToString().Trim().Length > 0) server.RunScript(db, script.ToString());
        }
    }
}
