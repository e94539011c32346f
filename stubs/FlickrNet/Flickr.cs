// Stand-in for the FlickrNet library (not served): only the members the program calls. They make
// real signed REST calls and a multipart upload to the service root they are given, and turn
// Flickr's <rsp stat="fail"> answer into an exception.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace FlickrNet
{
    public enum AuthLevel { None, Read, Write, Delete }

    public class Photoset
    {
        public string PhotosetId { get; set; }
        public string Title { get; set; }
    }

    public class PhotosetCollection : List<Photoset>
    {
    }

    public class Flickr
    {
        private readonly string apiKey;
        private readonly string sharedSecret;

        /// <summary>The root that rest/, upload/ and auth/ hang under, e.g. "https://host/services/".</summary>
        public string ServiceRoot { get; set; }
        public string AuthToken { get; set; }

        public Flickr(string apiKey, string sharedSecret)
        {
            this.apiKey = apiKey;
            this.sharedSecret = sharedSecret;
        }

        public string AuthGetFrob()
        {
            return Call("flickr.auth.getFrob")["frob"].InnerText;
        }

        public string AuthCalcUrl(string frob, AuthLevel authLevel)
        {
            Dictionary<string, string> args = new Dictionary<string, string> { { "api_key", apiKey }, { "perms", authLevel.ToString().ToLower() }, { "frob", frob } };
            return ServiceRoot + "auth/?" + Query(args, true);
        }

        /// <summary>The REST URL with the arguments, and api_sig when includeSignature is true.</summary>
        public Uri CalculateUri(Dictionary<string, string> args, bool includeSignature)
        {
            return new Uri(ServiceRoot + "rest/?" + Query(args, includeSignature));
        }

        public PhotosetCollection PhotosetsGetList()
        {
            PhotosetCollection sets = new PhotosetCollection();
            foreach (XmlElement set in Call("flickr.photosets.getList").GetElementsByTagName("photoset"))
                sets.Add(new Photoset { PhotosetId = set.GetAttribute("id"), Title = set["title"].InnerText });
            return sets;
        }

        public Photoset PhotosetsCreate(string title, string primaryPhotoId)
        {
            XmlElement set = Call("flickr.photosets.create", "title", title, "primary_photo_id", primaryPhotoId)["photoset"];
            return new Photoset { PhotosetId = set.GetAttribute("id"), Title = title };
        }

        public void PhotosetsAddPhoto(string photosetId, string photoId)
        {
            Call("flickr.photosets.addPhoto", "photoset_id", photosetId, "photo_id", photoId);
        }

        /// <summary>Uploads the file as a multipart form and returns the new photo's id.</summary>
        public string UploadPicture(string filename)
        {
            byte[] photo = File.ReadAllBytes(filename);
            Dictionary<string, string> args = new Dictionary<string, string> { { "api_key", apiKey }, { "auth_token", AuthToken } };
            args["api_sig"] = Signature(args);
            string boundary = Guid.NewGuid().ToString("N");
            StringBuilder head = new StringBuilder();
            foreach (KeyValuePair<string, string> arg in args)
                head.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + arg.Key + "\"\r\n\r\n" + arg.Value + "\r\n");
            head.Append("--" + boundary + "\r\nContent-Disposition: form-data; name=\"photo\"; filename=\"" + Path.GetFileName(filename) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] body = Encoding.UTF8.GetBytes(head.ToString()).Concat(photo).Concat(Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n")).ToArray();
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "multipart/form-data; boundary=" + boundary;
                return Answer(Encoding.UTF8.GetString(client.UploadData(ServiceRoot + "upload/", body)))["photoid"].InnerText;
            }
        }

        /// <summary>A signed GET of the method with the name and value pairs that follow it.</summary>
        private XmlElement Call(string method, params string[] namesAndValues)
        {
            Dictionary<string, string> args = new Dictionary<string, string> { { "method", method }, { "api_key", apiKey } };
            if (!String.IsNullOrEmpty(AuthToken))
                args["auth_token"] = AuthToken;
            for (int i = 0; i < namesAndValues.Length; i += 2)
                args[namesAndValues[i]] = namesAndValues[i + 1];
            using (WebClient client = new WebClient())
                return Answer(client.DownloadString(CalculateUri(args, true)));
        }

        private static XmlElement Answer(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlElement rsp = document.DocumentElement;
            // On any stat other than "ok", this stub throws a WebException holding the code and
            // message, whereas the FlickrNet library throws its own FlickrApiException, so a catch
            // for that type would not see these errors.
            if (rsp.GetAttribute("stat") != "ok")
                throw new WebException("Flickr: " + rsp["err"].GetAttribute("code") + " " + rsp["err"].GetAttribute("msg"));
            return rsp;
        }

        private string Query(Dictionary<string, string> args, bool includeSignature)
        {
            string query = String.Join("&", args.Select(arg => arg.Key + "=" + Uri.EscapeDataString(arg.Value ?? "")));
            return includeSignature ? query + "&api_sig=" + Signature(args) : query;
        }

        /// <summary>md5 of the shared secret followed by every name and value, sorted by name.</summary>
        private string Signature(Dictionary<string, string> args)
        {
            string text = sharedSecret + String.Concat(args.OrderBy(arg => arg.Key, StringComparer.Ordinal).Select(arg => arg.Key + arg.Value));
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
        }
    }
}
