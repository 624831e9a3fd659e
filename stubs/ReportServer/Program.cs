// Stand-in for the SSRS report server: answers the REST API's report content request
//   GET /api/v2.0/CatalogItems(Path='/<report path>')/Content/$value
// with <folder>/<report path>.rdl, or 404 when there is no such file.
// Usage: dotnet run --project stubs/ReportServer -- <port> <folder>
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace ReportServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Report server stand-in on http://localhost:{0}/ serving {1}", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(int port, string folder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    // Only the report content request gets an answer, with any HTTP method and any
                    // path prefix because the pattern is not anchored at the start. Every other
                    // request gets 404, where a real report server's REST API serves many other
                    // resources.
                    var match = Regex.Match(Uri.UnescapeDataString(context.Request.Url.AbsolutePath), @"/api/v2\.0/CatalogItems\(Path='/(.+)'\)/Content/\$value$");
                    var file = match.Success ? Path.Combine(folder, match.Groups[1].Value + ".rdl") : null;
                    if (file != null && File.Exists(file))
                    {
                        var content = File.ReadAllBytes(file);
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
