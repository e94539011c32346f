using System.IO;

namespace FlickrUploader
{
    /// <summary>
    /// One scanned file. file_name is the last segment of its parent folder ("C:\Pics\Trip" gives
    /// "Trip"): the album that the per-file upload branch uses.
    /// </summary>
    public class filesToUpload
    {
        public string file_name;
        public string full_path;

        public filesToUpload(string parentFolderPath, string fullPath)
        {
            file_name = Path.GetFileName(parentFolderPath);
            full_path = fullPath;
        }
    }
}
