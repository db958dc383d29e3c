// Stands in for the image host behind STR_LOGIN and STR_UPLOAD (src/Backend/EpicImageHost.cs),
// which can't be had here. The program reaches it through its proxy setting, so requests name the
// image host's address and are answered by path:
//   POST /login   form username, password: a known account gets a new epic_cookie session.
//   POST /upload  multipart/form-data under such a session: the file part is stored and a page
//                 answers with <input tabindex="5" value="LINK">, LINK on the requested host.
//   GET  LINK     the stored bytes, with the image's content type.
// Start: ImageHost.exe PORT USER:PASSWORD [USER:PASSWORD ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace ImageHost
{
    public class ImageHostServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IDictionary<string, string> _accounts;
        private readonly HashSet<string> _sessions = new HashSet<string>();
        private readonly Dictionary<string, byte[]> _images = new Dictionary<string, byte[]>();

        public static void Main(string[] args)
        {
            new ImageHostServer(
                int.Parse(args[0]),
                args.Skip(1).Select(a => a.Split(new[] { ':' }, 2)).ToDictionary(a => a[0], a => a[1]));
            Console.WriteLine("Image host stand-in listening on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts listening on every host name at the port and answers on a background thread.
        /// </summary>
        public ImageHostServer(int port, IDictionary<string, string> accounts)
        {
            _accounts = accounts;
            _listener.Prefixes.Add("http://*:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (true)
            {
                var context = _listener.GetContext();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath;
            byte[] image;
            if (request.HttpMethod == "POST" && path == "/login")
            {
                Login(request, response);
            }
            else if (request.HttpMethod == "POST" && path == "/upload")
            {
                Upload(request, response);
            }
            else if (_images.TryGetValue(path, out image))
            {
                response.ContentType = "image/" + Path.GetExtension(path).Substring(1);
                response.OutputStream.Write(image, 0, image.Length);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private void Login(HttpListenerRequest request, HttpListenerResponse response)
        {
            string form;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                form = reader.ReadToEnd();
            }
            var fields = HttpUtility.ParseQueryString(form, Encoding.UTF8);
            string password;
            if (_accounts.TryGetValue(fields["username"] ?? string.Empty, out password) && password == fields["password"])
            {
                var token = Guid.NewGuid().ToString("N");
                _sessions.Add(token);
                response.AppendHeader("Set-Cookie", "epic_cookie=" + token + "; path=/");
                WritePage(response, "<p>Logged in.</p>");
            }
            else
            {
                WritePage(response, "<p>Wrong user name or password.</p>");
            }
        }

        private void Upload(HttpListenerRequest request, HttpListenerResponse response)
        {
            var session = request.Cookies["epic_cookie"];
            if (session == null || !_sessions.Contains(session.Value))
            {
                WritePage(response, "<p>Log in to upload.</p>");
                return;
            }

            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }

            // The file part runs from the first delimiter, through its headers and a blank line,
            // to the line break before the next delimiter.
            var delimiter = "--" + Regex.Match(request.ContentType, "boundary=(.+)").Groups[1].Value;
            var headersStart = IndexOf(body, delimiter, 0) + delimiter.Length;
            var dataStart = IndexOf(body, "\r\n\r\n", headersStart) + 4;
            var dataEnd = IndexOf(body, "\r\n" + delimiter, dataStart);
            var headers = Encoding.UTF8.GetString(body, headersStart, dataStart - headersStart);
            var type = Regex.Match(headers, @"Content-Type:\s*image/(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            if (type.Length == 0)
            {
                WritePage(response, "<p>Only images can be uploaded.</p>");
                return;
            }

            var name = "/i/" + Guid.NewGuid().ToString("N") + "." + type.ToLowerInvariant();
            _images[name] = body.Skip(dataStart).Take(dataEnd - dataStart).ToArray();
            var link = "http://" + request.UserHostName + name;
            WritePage(response, "<p>Uploaded.</p><input type=\"text\" tabindex=\"5\" value=\"" + HttpUtility.HtmlAttributeEncode(link) + "\" />");
        }

        /// <summary>
        /// Index of text's bytes in data from start on; throws when they are missing.
        /// </summary>
        private static int IndexOf(byte[] data, string text, int start)
        {
            var pattern = Encoding.UTF8.GetBytes(text);
            for (var i = start; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            throw new InvalidDataException("Missing " + text);
        }

        private static void WritePage(HttpListenerResponse response, string content)
        {
            var page = Encoding.UTF8.GetBytes("<html><body>" + content + "</body></html>");
            response.ContentType = "text/html; charset=utf-8";
            response.OutputStream.Write(page, 0, page.Length);
        }
    }
}
