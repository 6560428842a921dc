// Stand-in of the game server: the HTTP avatar side, POST api/file/uploadimage and GET head/NAME, kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Server
{
    public partial class GameServer
    {
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        private void StartHttp()
        {
            http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
            http.Start();
            Task.Run(async () =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext c;
                    try
                    {
                        c = await http.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    _ = Task.Run(() => Serve(c));
                }
            });
        }

        private void Serve(HttpListenerContext c)
        {
            try
            {
                string path = c.Request.Url.AbsolutePath.TrimStart('/');
                byte[] body = null;
                if (c.Request.HttpMethod == "POST" && path == "api/file/uploadimage")
                {
                    var ms = new MemoryStream();
                    c.Request.InputStream.CopyTo(ms);
                    string name = Upload(c.Request.ContentType, ms.ToArray());
                    body = name == null ? null : Encoding.UTF8.GetBytes(name);
                    c.Response.StatusCode = name == null ? 400 : 200;
                    c.Response.ContentType = "text/plain; charset=utf-8";
                }
                else if (c.Request.HttpMethod == "GET" && path.StartsWith("head/"))
                {
                    lock (sync)
                    {
                        files.TryGetValue(Uri.UnescapeDataString(path.Substring(5)), out body);
                    }
                    c.Response.StatusCode = body == null ? 404 : 200;
                    c.Response.ContentType = "image/jpeg";
                }
                else
                {
                    c.Response.StatusCode = 404;
                }
                if (body != null)
                {
                    c.Response.OutputStream.Write(body);
                }
                c.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Server: HTTP failed: " + e);
            }
        }

        /// <summary>Stores the multipart form's "file" part under a new name (GUID + its extension); null without one.</summary>
        private string Upload(string contentType, byte[] data)
        {
            Match b = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!b.Success)
            {
                return null;
            }
            byte[] sep = Encoding.ASCII.GetBytes("--" + b.Groups[1].Value);
            int at = data.AsSpan().IndexOf(sep);
            while (at >= 0)
            {
                int start = at + sep.Length, next = data.AsSpan(start).IndexOf(sep), headEnd = data.AsSpan(start).IndexOf("\r\n\r\n"u8);
                if (next < 0)
                {
                    return null;
                }
                if (headEnd >= 0 && headEnd < next)
                {
                    string head = Encoding.UTF8.GetString(data, start, headEnd);
                    if (Regex.IsMatch(head, "[; ]name=\"?file\"?(;|\\s|$)"))
                    {
                        string name = Guid.NewGuid().ToString("N") + Path.GetExtension(Regex.Match(head, "filename=\"?([^\";\r\n]*)").Groups[1].Value);
                        lock (sync)
                        {
                            // the part's bytes run from after its headers to the CRLF before the next boundary
                            files[name] = data.AsSpan(start + headEnd + 4, next - headEnd - 6).ToArray();
                        }
                        return name;
                    }
                }
                at = start + next;
            }
            return null;
        }
    }
}
