/*
 * Holds process-wide static state that the windows, tiles and upload workers read and write: the
 * Flickr client built from App.config keys, the selected account's id, token and name, the album
 * title-to-id map, and flags for an upload run. Its helpers save and look up folder and account
 * rows through pbmSqliteHelper, recount uploads for the quota check, and send form posts to the
 * configured URLs. None of these fields is locked, and values set when an account is selected are
 * read by later uploads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using FlickrNet;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace FlickrUploader
{
    /// <summary>
    /// State shared by the windows and tiles, the settings read from App.config, and the database
    /// and web calls they all use.
    /// </summary>
    public static class GlobalConstFile
    {
        /// <summary>
        /// When true, the catch blocks across the windows show the full exception in a message box;
        /// when false, most of them swallow it.
        /// </summary>
        public static bool ShowCatchException = false;

        public static string flickr_ApiKey = ConfigurationManager.AppSettings["flickr_ApiKey"];
        public static string flickr_SharedSecret = ConfigurationManager.AppSettings["flickr_SharedSecret"];
        public static string flickr_ServiceRoot = ConfigurationManager.AppSettings["flickr_ServiceRoot"];
        /// <summary>
        /// Static field initialisers run in text order, so the three settings above are read before
        /// the client is built; AuthToken is set later, when an account is selected.
        /// </summary>
        public static Flickr myFlickr = new Flickr(flickr_ApiKey, flickr_SharedSecret) { ServiceRoot = flickr_ServiceRoot };
        /// <summary>
        /// Empty until MainWindow selects an account.
        /// </summary>
        public static string Flickr_User_ID = "";
        public static string Flickr_User_Token = "";
        public static string Flickr_User_Name = "";

        /// <summary>
        /// Every database row carries this email, and every query filters on it.
        /// </summary>
        public static string FlickrUploader_UserEmail = ConfigurationManager.AppSettings["FlickrUploader_UserEmail"];
        public static string tag_accountConnected = "flickr_account_connected";
        public static string token_log_flickr = ConfigurationManager.AppSettings["token_log_flickr"];
        public static string logEntriesUrl = ConfigurationManager.AppSettings["logEntriesUrl"];
        public static string nurturePushUrl = ConfigurationManager.AppSettings["nurturePushUrl"];
        public static string accountInfoUrl = ConfigurationManager.AppSettings["accountInfoUrl"];

        /// <summary>The _busy event of the tile constructed last.</summary>
        public static ManualResetEvent _busy_global;
        public static bool ShouldEnable = false;
        /// <summary>
        /// setUploadButton re-enables Upload only when none of these workers is busy.
        /// </summary>
        public static List<BackgroundWorker> bgws = new List<BackgroundWorker>();
        /// <summary>
        /// Set once the quota message has been shown, so that it appears once per run; the Upload
        /// button clears it.
        /// </summary>
        public static bool informedUser = false;
        /// <summary>
        /// While true, GetAddedFolders_exist builds tiles with source "UPLOAD"; setUploadButton
        /// clears it.
        /// </summary>
        public static bool startClicked = false;
        /// <summary>The account's albums: title to photoset id.</summary>
        public static Dictionary<string, string> dictAlbum_Flickr = new Dictionary<string, string>();
        /// <summary>
        /// subFolderTree makes one check box per entry, so this must be set before that window is
        /// constructed, or its loop throws on null.
        /// </summary>
        public static string[] directoriesArrayInGlobal;

        /// <summary>
        /// Saves one folder or account row. Flags are stored as "True"/"False", isPaused starts
        /// "False" and DestinationToUpload "" (the folder's own name).
        /// </summary>
        public static void addFolderOrAccountDetailsIntoDB(string type, string name, string fullPath, string userId, string token, bool uploadSubFolder)
        {
            // Nothing here prevents a duplicate row; btn_addFolder_Click calls
            // checkFolderOrAccountExist first.
            pbmSqliteHelper.insertDeleteUpdateQuery("insert into folderAndAccountInfo (folderOrAccount, folderOrUserName, folderFullPath, userId, token, uploadSubFolder, isPaused, DestinationToUpload, appUserEmail) values (@type, @name, @fullPath, @userId, @token, @uploadSubFolder, 'False', '', @email)",
                new SqliteParameter("@type", type), new SqliteParameter("@name", name), new SqliteParameter("@fullPath", fullPath), new SqliteParameter("@userId", userId),
                new SqliteParameter("@token", token), new SqliteParameter("@uploadSubFolder", uploadSubFolder.ToString()), new SqliteParameter("@email", FlickrUploader_UserEmail));
        }

        /// <summary>An "account" is matched by its user id, a "folder" by its full path, both for this app user.</summary>
        public static bool checkFolderOrAccountExist(string fullPath, string type, string userId)
        {
            // The column name comes from one of two fixed strings, while the value goes in as a
            // parameter. Any type other than "account" matches on the path: for example, "folder"
            // with "C:\Pics" looks for folderFullPath='C:\Pics'.
            string column = type == "account" ? "userId" : "folderFullPath";
            // ExecuteScalar gives null only when no row matches, so a matching row counts as
            // existing even if its name is NULL, which gives DBNull.
            return pbmSqliteHelper.scalarQuery("select folderOrUserName from folderAndAccountInfo where folderOrAccount=@type and " + column + "=@value and appUserEmail=@email",
                new SqliteParameter("@type", type), new SqliteParameter("@value", type == "account" ? userId : fullPath), new SqliteParameter("@email", FlickrUploader_UserEmail)) != null;
        }

        public static void updateAccountInfoInMainDB(string email, string flickrName, string flickrId)
        {
            // The reply is discarded, and an HTTP error reaches the caller as a WebException.
            post(accountInfoUrl, new NameValueCollection { { "email", email }, { "flickrName", flickrName }, { "flickrId", flickrId } });
        }

        public static JObject NurturePush(string email, string tag)
        {
            // The reply must be a JSON object, or JObject.Parse throws.
            return JObject.Parse(post(nurturePushUrl, new NameValueCollection { { "email", email }, { "tag", tag } }));
        }

        public static void postToLogentries(string token, string message)
        {
            // The token is appended to the URL as it stands, so logEntriesUrl must end where the
            // token belongs.
            post(logEntriesUrl + token, new NameValueCollection { { "message", message } });
        }

        private static string post(string url, NameValueCollection values)
        {
            // UploadValues sends the pairs as a form-encoded POST, and the reply body is decoded
            // as UTF-8.
            using (WebClient client = new WebClient())
                return Encoding.UTF8.GetString(client.UploadValues(url, values));
        }

        /// <summary>Recounts this app user's uploaded files into the local count table.</summary>
        public static void getFlickrSmugmugOrganizerCount()
        {
            // Both statements run in one command, so after it this app user has a single
            // localCount row. count(filePath) skips NULL paths, and with no uploads the stored
            // count is 0.
            pbmSqliteHelper.insertDeleteUpdateQuery("delete from localCount where appUserEmail=@email; insert into localCount (appUserEmail, flickrCount) select @email, count(filePath) from uploadStatus where uploaded='1' and appUserEmail=@email",
                new SqliteParameter("@email", FlickrUploader_UserEmail));
        }
    }
}
