using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FlickrNet;
using Microsoft.Data.Sqlite;

namespace FlickrUploader
{
    /// <summary>
    /// The Flickr calls of the upload: albums, the upload itself and its uploadStatus row.
    /// </summary>
    public static class flickrUploaderHelper
    {
        /// <summary>The same video extensions as the folder scan; every other scanned file is a photo.</summary>
        private static readonly string[] videoExtensions = { ".AVI", ".MP4", ".MOV", ".3GP", ".MPEG", ".FLV", ".WMV", ".WAV", ".MKV" };

        /// <summary>The REST URL with the arguments, signed with api_sig when sign is true.</summary>
        public static Uri CalculateUri(Dictionary<string, string> args, bool sign)
        {
            return GlobalConstFile.myFlickr.CalculateUri(args, sign);
        }

        /// <summary>Fills dictAlbum_Flickr with the current account's albums.</summary>
        public static void loadFlickrAlbum()
        {
            Dictionary<string, string> albums = new Dictionary<string, string>();
            foreach (Photoset album in GlobalConstFile.myFlickr.PhotosetsGetList())
                albums[album.Title] = album.PhotosetId;
            GlobalConstFile.dictAlbum_Flickr = albums;
        }

        /// <summary>
        /// Uploads the file into the album of that title, which is created with this photo first
        /// when createAlbum is true and it is missing. Only after that is the upload recorded.
        /// Returns "photoId,photosetId", or "" on any failure.
        /// </summary>
        public static string uploadFLICKRPhoto(string album, string filePath, bool createAlbum, string folderFullPath)
        {
            try
            {
                string photosetId;
                bool albumExists = GlobalConstFile.dictAlbum_Flickr.TryGetValue(album, out photosetId);
                if (!albumExists && !createAlbum)
                    return "";
                string photoId = GlobalConstFile.myFlickr.UploadPicture(filePath);
                if (albumExists)
                    GlobalConstFile.myFlickr.PhotosetsAddPhoto(photosetId, photoId);
                else
                {
                    photosetId = GlobalConstFile.myFlickr.PhotosetsCreate(album, photoId).PhotosetId;
                    GlobalConstFile.dictAlbum_Flickr[album] = photosetId;
                }

                string photoOrVideo = videoExtensions.Contains(Path.GetExtension(filePath).ToUpper()) ? "video" : "photo";
                pbmSqliteHelper.insertDeleteUpdateQuery("insert into uploadStatus (filePath, folderFullPath, DestinationToUpload, photoOrVideo, photoId, photosetId, uploaded, userId, appUserEmail) values (@filePath, @folderFullPath, @album, @photoOrVideo, @photoId, @photosetId, '1', @userId, @email)",
                    new SqliteParameter("@filePath", filePath), new SqliteParameter("@folderFullPath", folderFullPath), new SqliteParameter("@album", album), new SqliteParameter("@photoOrVideo", photoOrVideo),
                    new SqliteParameter("@photoId", photoId), new SqliteParameter("@photosetId", photosetId), new SqliteParameter("@userId", GlobalConstFile.Flickr_User_ID), new SqliteParameter("@email", GlobalConstFile.FlickrUploader_UserEmail));
                return photoId + "," + photosetId;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
    }
}
