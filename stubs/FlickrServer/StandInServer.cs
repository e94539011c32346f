// Stand-in server for Flickr's API and sign-in, and for the program's log, push and account
// endpoints. State lives in memory. Sign-in is not rebuilt: its page only asks its one user, named
// on the command line, to authorize the app, and every frob it issued is granted to that user.
// HOST_NAME, when given, is a name it also answers for on the same port (such as Flickr's, pointed
// at this machine by the hosts file).
//   FlickrServer.exe PORT API_KEY SHARED_SECRET USER_ID USER_NAME [HOST_NAME]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace FlickrServer
{
    public class StandInServer
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string apiKey, sharedSecret, userId, userName;
        private readonly HashSet<string> frobs = new HashSet<string>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly HashSet<string> photos = new HashSet<string>();
        private readonly Dictionary<string, string> setTitles = new Dictionary<string, string>();
        private readonly Dictionary<string, List<string>> setPhotos = new Dictionary<string, List<string>>();
        private int lastId = 1000;

        /// <summary>What each log, push or account path was sent, in order.</summary>
        public readonly Dictionary<string, List<NameValueCollection>> Posts = new Dictionary<string, List<NameValueCollection>>();

        public static void Main(string[] args)
        {
            new StandInServer(int.Parse(args[0]), args[1], args[2], args[3], args[4], args.Length > 5 ? args[5] : null);
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/ ; press Enter to stop.");
            Console.ReadLine();
        }

        public StandInServer(int port, string apiKey, string sharedSecret, string userId, string userName, string hostName = null)
        {
            this.apiKey = apiKey;
            this.sharedSecret = sharedSecret;
            this.userId = userId;
            this.userName = userName;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            if (hostName != null)
                listener.Prefixes.Add("http://" + hostName + ":" + port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                string path = context.Request.Url.AbsolutePath;
                string contentType = "text/xml";
                string answer;
                if (path == "/services/rest/")
                    answer = Rest(Arguments(context.Request));
                else if (path == "/services/upload/")
                    answer = Upload(Multipart(context.Request));
                else if (path == "/services/auth/")
                {
                    contentType = "text/html";
                    answer = Authorize(context.Request);
                }
                else
                {
                    NameValueCollection sent = Arguments(context.Request);
                    if (!Posts.ContainsKey(path))
                        Posts[path] = new List<NameValueCollection>();
                    Posts[path].Add(sent);
                    contentType = "application/json";
                    answer = JsonConvert.SerializeObject(sent.AllKeys.ToDictionary(key => key, key => sent[key]));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = contentType;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The sign-in page: a GET asks the one user to authorize the app with a button whose form
        /// posts the frob back here; that POST answers that the app is authorized.
        /// </summary>
        private string Authorize(HttpListenerRequest request)
        {
            NameValueCollection args = Arguments(request);
            if (request.HttpMethod == "POST")
                return "<html><body><p>You have authorized the app.</p></body></html>";
            return "<html><body><p>Signed in as " + WebUtility.HtmlEncode(userName) + ". The app asks for access to your photos and albums.</p>" +
                "<form method=\"post\" action=\"/services/auth/\"><input type=\"hidden\" name=\"frob\" value=\"" + WebUtility.HtmlEncode(args["frob"]) + "\" />" +
                "<input type=\"submit\" value=\"Authorize\" /></form></body></html>";
        }

        private static NameValueCollection Arguments(HttpListenerRequest request)
        {
            NameValueCollection args = HttpUtility.ParseQueryString(request.Url.Query);
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                args.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            return args;
        }

        /// <summary>The fields of a multipart form; a file field's value is its file name.</summary>
        private static NameValueCollection Multipart(HttpListenerRequest request)
        {
            NameValueCollection fields = new NameValueCollection();
            string boundary = "--" + request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1];
            string body;
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.GetEncoding("ISO-8859-1")))
                body = reader.ReadToEnd();
            foreach (string part in body.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                    continue;
                string head = part.Substring(0, split);
                string name = head.Split(new[] { "name=\"" }, StringSplitOptions.None)[1].Split('"')[0];
                string[] file = head.Split(new[] { "filename=\"" }, StringSplitOptions.None);
                fields[name] = file.Length > 1 ? file[1].Split('"')[0] : part.Substring(split + 4, part.Length - split - 6);
            }
            return fields;
        }

        private static string Fail(int code, string message)
        {
            return "<rsp stat=\"fail\"><err code=\"" + code + "\" msg=\"" + message + "\" /></rsp>";
        }

        private static string Ok(string content)
        {
            return "<rsp stat=\"ok\">" + content + "</rsp>";
        }

        /// <summary>Checks api_key and api_sig (and auth_token where needed); null when they pass.</summary>
        private string Refusal(NameValueCollection args, bool needsToken)
        {
            if (args["api_key"] != apiKey)
                return Fail(100, "Invalid API Key");
            string signed = sharedSecret + String.Concat(args.AllKeys.Where(key => key != "api_sig" && key != "photo").OrderBy(key => key, StringComparer.Ordinal).Select(key => key + args[key]));
            using (MD5 md5 = MD5.Create())
                if (args["api_sig"] != BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(signed))).Replace("-", "").ToLower())
                    return Fail(96, "Invalid signature");
            if (needsToken && !tokens.Contains(args["auth_token"] ?? ""))
                return Fail(98, "Invalid auth token");
            return null;
        }

        private string Rest(NameValueCollection args)
        {
            string method = args["method"] ?? "";
            string refusal = Refusal(args, !method.StartsWith("flickr.auth."));
            if (refusal != null)
                return refusal;
            switch (method)
            {
                case "flickr.auth.getFrob":
                    string frob = (++lastId).ToString();
                    frobs.Add(frob);
                    return Ok("<frob>" + frob + "</frob>");
                case "flickr.auth.getToken":
                    // Flickr trades a frob for a token only after its user has approved it on the
                    // sign-in page; here the approving POST records nothing, so an unapproved frob
                    // works just as well.
                    if (!frobs.Remove(args["frob"] ?? ""))
                        return Fail(108, "Invalid frob");
                    string token = Guid.NewGuid().ToString("N");
                    tokens.Add(token);
                    // The token always reports delete permission, whatever the app asked for,
                    // whereas Flickr reports the permission the user granted.
                    return Ok("<auth><token>" + token + "</token><perms>delete</perms><user nsid=\"" + WebUtility.HtmlEncode(userId) + "\" username=\"" + WebUtility.HtmlEncode(userName) + "\" /></auth>");
                case "flickr.photosets.getList":
                    // Each album here carries only its id, photo count and title; Flickr's answer
                    // also gives fields such as the primary photo and description.
                    return Ok("<photosets>" + String.Concat(setTitles.Select(set => "<photoset id=\"" + set.Key + "\" photos=\"" + setPhotos[set.Key].Count + "\"><title>" + WebUtility.HtmlEncode(set.Value) + "</title></photoset>")) + "</photosets>");
                case "flickr.photosets.create":
                    if (!photos.Contains(args["primary_photo_id"] ?? ""))
                        return Fail(2, "Invalid primary photo id");
                    string setId = (++lastId).ToString();
                    setTitles[setId] = args["title"];
                    setPhotos[setId] = new List<string> { args["primary_photo_id"] };
                    return Ok("<photoset id=\"" + setId + "\" />");
                case "flickr.photosets.addPhoto":
                    if (!setPhotos.ContainsKey(args["photoset_id"] ?? ""))
                        return Fail(1, "Photoset not found");
                    if (!photos.Contains(args["photo_id"] ?? ""))
                        return Fail(2, "Photo not found");
                    setPhotos[args["photoset_id"]].Add(args["photo_id"]);
                    return Ok("");
                default:
                    return Fail(112, "Method \"" + method + "\" not found");
            }
        }

        private string Upload(NameValueCollection fields)
        {
            string refusal = Refusal(fields, true);
            if (refusal != null)
                return refusal;
            if (String.IsNullOrEmpty(fields["photo"]))
                return Fail(2, "No photo specified");
            // The uploaded bytes are not kept, only a new id, so later calls can check that a
            // photo exists but nothing about it.
            string photoId = (++lastId).ToString();
            photos.Add(photoId);
            return Ok("<photoid>" + photoId + "</photoid>");
        }
    }
}
