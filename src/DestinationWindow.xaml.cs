/*
 * Lets the user pick the album a saved folder uploads into and stores that title in the folder's
 * row. The folder's own name is offered first and preselected, followed by the other titles in
 * dictAlbum_Flickr, so the albums should be loaded before this window opens.
 */
using System;
using System.Windows;
using Microsoft.Data.Sqlite;

namespace FlickrUploader
{
    /// <summary>
    /// Chooses the album a folder uploads into: the folder's own name or one of the loaded albums.
    /// </summary>
    public partial class DestinationWindow : Window
    {
        private string folderName;
        private string fullPath;
        private MainWindow mainFrm;

        public DestinationWindow(string folderName, string fullPath, MainWindow mainFrm)
        {
            InitializeComponent();
            this.folderName = folderName;
            this.fullPath = fullPath;
            this.mainFrm = mainFrm;
            // Index 0 is always the folder's own name, and the loop skips an album of the same
            // title so that it is not listed twice.
            cmb_albums.Items.Add(folderName);
            foreach (string album in GlobalConstFile.dictAlbum_Flickr.Keys)
                if (album != folderName)
                    cmb_albums.Items.Add(album);
            cmb_albums.SelectedIndex = 0;
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stores the chosen title even when it is the folder's own name, replacing the ""
                // that addFolderOrAccountDetailsIntoDB wrote.
                pbmSqliteHelper.insertDeleteUpdateQuery("update folderAndAccountInfo set DestinationToUpload=@destination where folderOrUserName=@name and folderFullPath=@fullPath and appUserEmail=@email",
                    new SqliteParameter("@destination", cmb_albums.SelectedItem.ToString()), new SqliteParameter("@name", folderName),
                    new SqliteParameter("@fullPath", fullPath), new SqliteParameter("@email", GlobalConstFile.FlickrUploader_UserEmail));
                // On an exception the window stays open, and the error is swallowed unless
                // ShowCatchException is set.
                mainFrm.GetAddedFolders_exist("folder");
                Close();
            }
            catch (Exception ex)
            {
                if (GlobalConstFile.ShowCatchException)
                    MessageBox.Show(ex.ToString());
            }
        }
    }
}
