// Stand-in for the Screencast.com web service: answers the client library stand-in
// (stubs/ObsaDex.Screencast.Api) on 127.0.0.1. Accounts come from the command line; sign-in is plain (no mail,
// no activation). It keeps folders and uploads in memory and serves each upload and its thumbnail.
//   Server.exe PORT email:password[:connectId:token] ...
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;

namespace Server
{
    class ServiceException : Exception
    {
        public ServiceException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }

    class Account
    {
        public string Email, Password, ConnectId, Token;
        public readonly List<XElement> Folders = new List<XElement>();
    }

    class Media
    {
        public string FileName;
        public byte[] Bytes;
    }

    static class Program
    {
        private static readonly List<Account> Accounts = new List<Account>();
        private static readonly Dictionary<string, Account> AuthCodes = new Dictionary<string, Account>();
        private static readonly Dictionary<string, Media> Uploads = new Dictionary<string, Media>();
        private static string _root;

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Server.exe PORT email:password[:connectId:token] ...");
                return 2;
            }
            foreach (var parts in args.Skip(1).Select(a => a.Split(':')))
            {
                Accounts.Add(new Account { Email = parts[0], Password = parts[1], ConnectId = parts.ElementAtOrDefault(2), Token = parts.ElementAtOrDefault(3) });
            }
            _root = "http://127.0.0.1:" + args[0] + "/";
            var listener = new HttpListener();
            listener.Prefixes.Add(_root);
            listener.Start();
            Console.WriteLine("listening on " + _root + "api/rest.ashx");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            try
            {
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
                Media media;
                lock (Uploads)
                {
                    Uploads.TryGetValue(path.ElementAtOrDefault(1) ?? "", out media);
                }
                if (path[0] == "media" && media != null)
                {
                    Send(context, media.Bytes, MimeMapping(media.FileName));
                }
                else if (path[0] == "thumb" && media != null)
                {
                    Send(context, Thumbnail(media.Bytes, int.Parse(context.Request.QueryString["size"])), "image/png");
                }
                else if (path[0] == "media" || path[0] == "thumb")
                {
                    context.Response.StatusCode = 404;
                }
                else
                {
                    XElement reply;
                    try
                    {
                        reply = new XElement("rsp", new XAttribute("stat", "ok"), Call(context.Request));
                    }
                    catch (ServiceException ex)
                    {
                        reply = new XElement("rsp", new XAttribute("stat", "fail"), new XElement("err", new XAttribute("code", ex.Code), new XAttribute("msg", ex.Message)));
                    }
                    Send(context, System.Text.Encoding.UTF8.GetBytes(reply.ToString()), "text/xml");
                }
                Console.WriteLine(context.Request.HttpMethod + " " + (context.Request.QueryString["method"] ?? context.Request.Url.AbsolutePath) + " " + context.Response.StatusCode);
            }
            catch (Exception ex)
            {
                Console.WriteLine("request dropped: " + ex.Message);
            }
            finally
            {
                context.Response.Close();
            }
        }

        private static void Send(HttpListenerContext context, byte[] bytes, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static string MimeMapping(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".jpg": return "image/jpeg";
                case ".bmp": return "image/bmp";
                case ".mp4": return "video/mp4";
                default: return "application/octet-stream";
            }
        }

        private static string Need(HttpListenerRequest request, string name)
        {
            string value = request.QueryString[name];
            if (string.IsNullOrEmpty(value))
            {
                throw new ServiceException("ARequiredParameterIsMissing", "Missing parameter: " + name);
            }
            return value;
        }

        private static object Call(HttpListenerRequest request)
        {
            Need(request, "api_key");
            string method = Need(request, "method");
            // A body (an upload's) is read before the lock, so that other calls go on while it comes in.
            var body = new byte[request.ContentLength64];
            int read = 0;
            while (read < body.Length)
            {
                int chunk = request.InputStream.Read(body, read, body.Length - read);
                if (chunk == 0)
                {
                    throw new ServiceException("IncompleteRequest", "The upload ended early.");
                }
                read += chunk;
            }
            lock (Accounts)
            {
                if (method == "auth.getCode")
                {
                    string connectId = request.QueryString["connect_id"];
                    Account account = connectId != null
                        ? Accounts.FirstOrDefault(a => a.ConnectId == connectId && a.Token == request.QueryString["token"])
                        : Accounts.FirstOrDefault(a => a.Email == request.QueryString["email"] && a.Password == request.QueryString["password"]);
                    if (account == null)
                    {
                        throw new ServiceException("AccessDenied", "Your email and password do not match.");
                    }
                    string code = Guid.NewGuid().ToString("N");
                    AuthCodes[code] = account;
                    return new XElement("authCode", code);
                }
                Account user;
                if (!AuthCodes.TryGetValue(Need(request, "auth_code"), out user) ||
                    (request.QueryString["account_type"] == "ConnectId" ? user.ConnectId : user.Email) != request.QueryString["account"])
                {
                    throw new ServiceException("AccessDenied", "The auth code is not valid for this account.");
                }
                switch (method)
                {
                    case "folders.list":
                        return user.Folders;
                    case "folders.create":
                        string title = Need(request, "title");
                        if (user.Folders.Any(f => (string)f.Attribute("title") == title))
                        {
                            throw new ServiceException("AFolderWithThatNameAlreadyExists", "A folder with that name already exists.");
                        }
                        var folder = new XElement("folder", new XAttribute("id", Guid.NewGuid().ToString("N")), new XAttribute("title", title),
                            new XAttribute("description", request.QueryString["description"] ?? ""));
                        user.Folders.Add(folder);
                        return folder;
                    case "media.upload":
                        string folderId = Need(request, "folder_id");
                        if (user.Folders.All(f => (string)f.Attribute("id") != folderId))
                        {
                            throw new ServiceException("TheFolderDoesNotExist", "The folder does not exist.");
                        }
                        var media = new Media { FileName = Need(request, "file_name"), Bytes = body };
                        string id = Guid.NewGuid().ToString("N");
                        string url = _root + "media/" + id + "/" + Uri.EscapeDataString(media.FileName);
                        lock (Uploads)
                        {
                            Uploads[id] = media;
                        }
                        return new XElement("media", new XAttribute("id", id), new XAttribute("url", url),
                            new XAttribute("embed", "<iframe src=\"" + url + "\" width=\"640\" height=\"480\" frameborder=\"0\" allowfullscreen></iframe>"));
                    case "media.getThumbnailUrl":
                        string mediaId = Need(request, "media_id");
                        if (!Uploads.ContainsKey(mediaId))
                        {
                            throw new ServiceException("TheMediaDoesNotExist", "The media does not exist.");
                        }
                        return new XElement("thumbnail", new XAttribute("url", _root + "thumb/" + mediaId + "?size=" + int.Parse(Need(request, "max_size"))));
                    default:
                        throw new ServiceException("TheMethodSpecifiedInTheCallIsNotValid", "Unknown method: " + method);
                }
            }
        }

        /// <summary>The image scaled to fit size x size; a file that is no image (a video) gets a blank one.</summary>
        private static byte[] Thumbnail(byte[] bytes, int size)
        {
            Image image = null;
            try
            {
                image = Image.FromStream(new MemoryStream(bytes));
            }
            catch (ArgumentException)
            {
            }
            double scale = image == null ? 1 : Math.Min(1.0, (double)size / Math.Max(image.Width, image.Height));
            using (var thumbnail = image == null ? new Bitmap(size, size * 3 / 4) : new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
            using (var graphics = Graphics.FromImage(thumbnail))
            using (var png = new MemoryStream())
            {
                graphics.Clear(Color.White);
                if (image != null)
                {
                    graphics.DrawImage(image, 0, 0, thumbnail.Width, thumbnail.Height);
                    image.Dispose();
                }
                thumbnail.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }
    }
}
