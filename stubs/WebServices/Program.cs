// Stand-in of the outside web servers that the programs call: a small HTTP proxy on 127.0.0.1
// that answers, whatever the host in the URL, the Bank of Russia's rates service
// (/DailyInfoWebServ/DailyInfo.asmx, see DailyInfo.cs) and the update dispatcher
// (/code/Dispatcher.php, see Dispatcher.cs). Start it with `mono HB.WebServices.exe [port]`
// (8089 by default) and point the programs at it with http_proxy=http://127.0.0.1:8089.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HB.WebServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = Start(args.Length > 0 ? int.Parse(args[0]) : 8089);
            Console.WriteLine("HB.WebServices: http_proxy=http://127.0.0.1:{0}", port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 (port 0 picks a free one) on a background thread; returns the port.
        /// </summary>
        public static int Start(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                // Request line and headers, e.g. "POST http://www.cbr.ru/DailyInfoWebServ/DailyInfo.asmx HTTP/1.1".
                var lines = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                var target = lines[0].Split(' ')[1];
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (int i = 1; i < lines.Length; i++)
                {
                    int colon = lines[i].IndexOf(':');
                    if (colon > 0) headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                }
                string value;
                if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                {
                    Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                }
                var body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
                for (int read = 0; read < body.Length; )
                {
                    int n = stream.Read(body, read, body.Length - read);
                    if (n == 0) break;
                    read += n;
                }
                string text = Encoding.UTF8.GetString(body);
                string path = target.StartsWith("/") ? target : new Uri(target).AbsolutePath;

                int status = 200;
                string contentType = "text/xml; charset=utf-8", answer;
                try
                {
                    if (path.Equals("/DailyInfoWebServ/DailyInfo.asmx", StringComparison.OrdinalIgnoreCase))
                    {
                        answer = DailyInfo.Answer(text);
                    }
                    else if (path.Equals("/code/Dispatcher.php", StringComparison.OrdinalIgnoreCase))
                    {
                        headers.TryGetValue("User-Agent", out value);
                        answer = Dispatcher.Answer(text, value);
                    }
                    else
                    {
                        status = 404;
                        contentType = "text/plain; charset=utf-8";
                        answer = "HB.WebServices has no " + target;
                    }
                }
                catch (Exception exc)
                {
                    // A SOAP fault, as an .asmx service gives for a request that it cannot answer.
                    status = 500;
                    answer = DailyInfo.Fault(exc.Message);
                }
                Console.WriteLine("{0} {1} -> {2}", lines[0].Split(' ')[0], target, status);
                var bytes = Encoding.UTF8.GetBytes(answer);
                // Mono's client reads Proxy-Connection, not Connection, from a proxy; without it, it
                // sends the next request on this closed connection now and then.
                Write(stream, string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\nProxy-Connection: close\r\n\r\n",
                    status, status == 200 ? "OK" : status == 404 ? "Not Found" : "Internal Server Error", contentType, bytes.Length));
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        static string ReadHead(Stream stream)
        {
            var head = new MemoryStream();
            int b, matched = 0;
            while (matched < 4 && (b = stream.ReadByte()) >= 0)
            {
                head.WriteByte((byte)b);
                matched = (b == (matched % 2 == 0 ? '\r' : '\n')) ? matched + 1 : (b == '\r' ? 1 : 0);
            }
            return Encoding.ASCII.GetString(head.ToArray()).TrimEnd();
        }

        static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
