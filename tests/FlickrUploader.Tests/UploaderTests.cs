/*
 * Runs the program's Flickr helpers, account and folder records, upload bookkeeping and local
 * counts against a StandInServer on a free loopback port and a fresh SQLite file in a temporary
 * folder. The constructor starts the server and points the program's static settings (API key,
 * secret, Flickr client, push URL, database path) at it before any test body runs. Dispose stops
 * the server and deletes the folder. Because those settings are static, tests must not run at the
 * same time; xUnit runs the methods of one class one after another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using FlickrNet;
using FlickrServer;
using Microsoft.Data.Sqlite;
using Xunit;

namespace FlickrUploader.Tests
{
    /// <summary>
    /// Each test runs the program's own classes against a stand-in server of its own, on a free
    /// loopback port, and a database file of its own.
    /// </summary>
    public class UploaderTests : IDisposable
    {
        private const string Key = "test-key", Secret = "test-secret", UserId = "12345@N01", UserName = "alice", Email = "user@example.com";
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string serviceRoot;
        private readonly StandInServer server;

        public UploaderTests()
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped so the
            // server's HttpListener can take that same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new StandInServer(port, Key, Secret, UserId, UserName);
            serviceRoot = "http://127.0.0.1:" + port + "/services/";
            GlobalConstFile.flickr_ApiKey = Key;
            GlobalConstFile.flickr_SharedSecret = Secret;
            GlobalConstFile.myFlickr = new Flickr(Key, Secret) { ServiceRoot = serviceRoot };
            GlobalConstFile.nurturePushUrl = "http://127.0.0.1:" + port + "/push";
            GlobalConstFile.FlickrUploader_UserEmail = Email;
            GlobalConstFile.dictAlbum_Flickr = new Dictionary<string, string>();
            Directory.CreateDirectory(folder);
            pbmSqliteHelper.databasePath = Path.Combine(folder, "uploader.db");
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>What WpfBrowserForm.AuthGetToken reads: the signed flickr.auth.getToken answer.</summary>
        private static XmlElement GetToken(string frob)
        {
            Dictionary<string, string> args = new Dictionary<string, string> { { "method", "flickr.auth.getToken" }, { "frob", frob }, { "api_key", GlobalConstFile.flickr_ApiKey } };
            XmlDocument answer = new XmlDocument();
            using (WebClient client = new WebClient())
                answer.LoadXml(client.DownloadString(flickrUploaderHelper.CalculateUri(args, true).ToString()));
            return answer.DocumentElement;
        }

        [Fact]
        public void ConnectAccount_TradesTheFrobForTheTokenAndSavesTheAccountOnce()
        {
            XmlElement auth = GetToken(GlobalConstFile.myFlickr.AuthGetFrob());
            Assert.Equal(UserId, auth["auth"]["user"].GetAttribute("nsid"));
            Assert.NotEqual("", auth["auth"]["token"].InnerText);

            Assert.False(GlobalConstFile.checkFolderOrAccountExist("", "account", UserId));
            GlobalConstFile.addFolderOrAccountDetailsIntoDB("account", UserName, "", UserId, auth["auth"]["token"].InnerText, false);
            Assert.True(GlobalConstFile.checkFolderOrAccountExist("", "account", UserId));
            Assert.False(GlobalConstFile.checkFolderOrAccountExist("", "account", "999@N01"));
            Assert.Equal(GlobalConstFile.tag_accountConnected, (string)GlobalConstFile.NurturePush(Email, GlobalConstFile.tag_accountConnected)["tag"]);

            string frob = GlobalConstFile.myFlickr.AuthGetFrob();
            // Only the client changes, not flickr_SharedSecret, so the expected invalid-signature
            // error (96) shows that CalculateUri signs with the current client's secret.
            GlobalConstFile.myFlickr = new Flickr(Key, "wrong secret") { ServiceRoot = serviceRoot };
            XmlElement refused = GetToken(frob);
            Assert.Equal("fail", refused.GetAttribute("stat"));
            Assert.Equal("96", refused["err"].GetAttribute("code"));
        }

        [Fact]
        public void Upload_CreatesTheAlbumForTheFirstFileAndRecordsEachUpload()
        {
            GlobalConstFile.myFlickr.AuthToken = GetToken(GlobalConstFile.myFlickr.AuthGetFrob())["auth"]["token"].InnerText;
            GlobalConstFile.Flickr_User_ID = UserId;
            string trip = Path.Combine(folder, "Trip");
            Directory.CreateDirectory(trip);
            File.WriteAllBytes(Path.Combine(trip, "a.jpg"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(trip, "b.MP4"), new byte[] { 4, 5 });
            filesToUpload photo = new filesToUpload(trip, Path.Combine(trip, "a.jpg"));
            filesToUpload video = new filesToUpload(trip, Path.Combine(trip, "b.MP4"));

            // Each test has a new server, so no albums exist yet.
            flickrUploaderHelper.loadFlickrAlbum();
            Assert.Empty(GlobalConstFile.dictAlbum_Flickr);
            Assert.NotEqual("", flickrUploaderHelper.uploadFLICKRPhoto(photo.file_name, photo.full_path, true, trip));
            string albumId = GlobalConstFile.dictAlbum_Flickr["Trip"];
            // A second upload into the existing album returns text ending in a comma and that
            // album's id.
            Assert.EndsWith("," + albumId, flickrUploaderHelper.uploadFLICKRPhoto(video.file_name, video.full_path, false, trip));
            // A missing file gives an empty result, and the row check below shows it records no
            // row.
            Assert.Equal("", flickrUploaderHelper.uploadFLICKRPhoto("Trip", Path.Combine(trip, "missing.jpg"), false, trip));

            DataTable rows = pbmSqliteHelper.readerQuery("select * from uploadStatus order by rowid");
            Assert.Equal(new[] { "photo", "video" }, rows.Rows.Cast<DataRow>().Select(row => row["photoOrVideo"].ToString()));
            foreach (DataRow row in rows.Rows)
            {
                Assert.Equal("1", row["uploaded"]);
                Assert.NotEqual("", row["photoId"]);
                Assert.Equal(albumId, row["photosetId"]);
                Assert.Equal("Trip", row["DestinationToUpload"]);
                Assert.Equal(UserId, row["userId"]);
            }

            // Clearing the map and reloading proves the album id comes back from the server's
            // album list, not from memory.
            GlobalConstFile.dictAlbum_Flickr = new Dictionary<string, string>();
            flickrUploaderHelper.loadFlickrAlbum();
            Assert.Equal(albumId, GlobalConstFile.dictAlbum_Flickr["Trip"]);
        }

        [Fact]
        public void Counts_RecountsOnlyThisAppUsersUploadedFiles()
        {
            // Of these four rows, two are uploaded files of this user; the unuploaded one and the
            // other user's are expected to be left out, giving 2.
            foreach (string[] upload in new[] { new[] { "1", Email }, new[] { "1", Email }, new[] { "0", Email }, new[] { "1", "other@example.com" } })
                pbmSqliteHelper.insertDeleteUpdateQuery("insert into uploadStatus (filePath, uploaded, appUserEmail) values ('f', @uploaded, @email)",
                    new SqliteParameter("@uploaded", upload[0]), new SqliteParameter("@email", upload[1]));

            // Run twice so a single row holding 2 shows the count is replaced, not added to or
            // duplicated.
            GlobalConstFile.getFlickrSmugmugOrganizerCount();
            GlobalConstFile.getFlickrSmugmugOrganizerCount();

            DataTable counts = pbmSqliteHelper.readerQuery("select flickrCount from localCount where appUserEmail=@email", new SqliteParameter("@email", Email));
            Assert.Equal("2", Assert.Single(counts.Rows.Cast<DataRow>())["flickrCount"].ToString());
        }

        [Fact]
        public void Database_CreatesItsTablesAndBindsQuotedValues()
        {
            // The database file is new, so a null answer (no rows, no error) shows the tables are
            // created on first use.
            Assert.Null(pbmSqliteHelper.scalarQuery("select folderOrUserName from folderAndAccountInfo"));

            // An apostrophe and double quotes in the name and path check that values are bound,
            // not pasted into SQL.
            string path = Path.Combine(folder, "Bob's \"Pics\"");
            GlobalConstFile.addFolderOrAccountDetailsIntoDB("folder", "Bob's \"Pics\"", path, "", "", false);
            Assert.True(GlobalConstFile.checkFolderOrAccountExist(path, "folder", ""));
            // The parent folder must not match: paths are compared whole.
            Assert.False(GlobalConstFile.checkFolderOrAccountExist(folder, "folder", ""));
            // ucAddFolder reads this flag as "no sub-folders" only when it is the text "FALSE" in any case.
            Assert.Equal("False", pbmSqliteHelper.scalarQuery("select uploadSubFolder from folderAndAccountInfo where folderFullPath='" + path.Replace("'", "''") + "'"));
        }
    }
}
