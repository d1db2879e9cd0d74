// 替身：邮件服务器。测试用它代替公司的 SMTP 服务器：在 127.0.0.1 上收 SmtpClient 发来的邮件，
// 每封邮件（收件人信封 + 原文）写成文件夹里的一个 .eml 文件，不转发。
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpStandIn
{
    public class SmtpServer
    {
        private readonly int _port;
        private readonly string _folder;
        private TcpListener _listener;
        private int _count;

        public SmtpServer(int port, string folder)
        {
            _port = port;
            _folder = folder;
        }

        public void Start()
        {
            Directory.CreateDirectory(_folder);
            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            Thread t = new Thread(Accept);
            t.IsBackground = true;
            t.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    Thread t = new Thread(delegate () { Serve(client); });
                    t.IsBackground = true;
                    t.Start();
                }
            }
            catch (SocketException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII);
                writer.NewLine = "\r\n";
                writer.AutoFlush = true;
                writer.WriteLine("220 localhost stand-in SMTP");
                StringBuilder envelope = new StringBuilder();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string cmd = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    if (cmd == "EHLO" || cmd == "HELO")
                        writer.WriteLine("250 localhost");
                    else if (cmd == "MAIL")
                    {
                        envelope.Length = 0;
                        envelope.Append("X-Envelope-From: " + line.Substring(10).Trim()).Append("\r\n");
                        writer.WriteLine("250 OK");
                    }
                    else if (cmd == "RCPT")
                    {
                        envelope.Append("X-Envelope-To: " + line.Substring(8).Trim()).Append("\r\n");
                        writer.WriteLine("250 OK");
                    }
                    else if (cmd == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        StringBuilder data = new StringBuilder(envelope.ToString());
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
                        int n = Interlocked.Increment(ref _count);
                        string name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + n.ToString() + ".eml";
                        File.WriteAllText(Path.Combine(_folder, name), data.ToString(), Encoding.ASCII);
                        writer.WriteLine("250 OK queued");
                    }
                    else if (cmd == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        break;
                    }
                    else
                        writer.WriteLine("250 OK");
                }
            }
        }
    }
}
