/*
 * Lists the saved Flickr accounts, shows one ucAddFolder tile per saved folder, and starts
 * uploads. Choosing an account copies its id and token into GlobalConstFile and the shared Flickr
 * client, which later album loads and uploads use. Adding a folder saves a row, rebuilds the tiles
 * and opens the new tile's sub-folder dialog; Upload sets startClicked and rebuilds the tiles so
 * each is created with source "UPLOAD". Upload workers call back into performQuotaFunc,
 * updateCurrentUploadingFile and setUploadButton, which is why some members go through
 * Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.Sqlite;

namespace FlickrUploader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>The free plan's upload limit. There is no paid plan here, and nothing lifts it.</summary>
        private const int freePlanUploadLimit = 500;

        /// <summary>
        /// The account is selected before the albums load because the album list comes from the
        /// shared client, which uses the selected account's token.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            try
            {
                DataTable accounts = pbmSqliteHelper.readerQuery("select folderOrUserName from folderAndAccountInfo where folderOrAccount='account' and appUserEmail=@email",
                    new SqliteParameter("@email", GlobalConstFile.FlickrUploader_UserEmail));
                foreach (DataRow account in accounts.Rows)
                    cmb_accounts.Items.Add(account["folderOrUserName"].ToString());
                if (cmb_accounts.Items.Count > 0)
                    cmb_accounts.SelectedIndex = 0;
                GetAddedFolders_exist("folder");
                loadFlickrAlbum_ToChoose();
                // This runs after the tiles exist because the counts are read from the first tile.
                GetTotalBackedUpFiles();
            }
            catch (Exception ex)
            {
                if (GlobalConstFile.ShowCatchException)
                    MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>Makes the selected account the one that uploads.</summary>
        private void cmb_accounts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Rows are matched by display name and app user; if two accounts share a name, the
                // first row returned is used.
                DataTable account = pbmSqliteHelper.readerQuery("select userId, token from folderAndAccountInfo where folderOrAccount='account' and folderOrUserName=@name and appUserEmail=@email",
                    new SqliteParameter("@name", cmb_accounts.SelectedItem.ToString()), new SqliteParameter("@email", GlobalConstFile.FlickrUploader_UserEmail));
                GlobalConstFile.Flickr_User_Name = cmb_accounts.SelectedItem.ToString();
                GlobalConstFile.Flickr_User_ID = account.Rows[0]["userId"].ToString();
                GlobalConstFile.Flickr_User_Token = account.Rows[0]["token"].ToString();
                // The shared client sends this token with later calls, so album loads and uploads
                // now act for this account.
                GlobalConstFile.myFlickr.AuthToken = GlobalConstFile.Flickr_User_Token;
            }
            catch (Exception ex)
            {
                if (GlobalConstFile.ShowCatchException)
                    MessageBox.Show(ex.ToString());
            }
        }

        private void btn_addAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes "NEW" when no account is listed yet, and "OLD" otherwise; the window is
                // shown before sign-in starts in it.
                WpfBrowserForm browserForm = new WpfBrowserForm(this, cmb_accounts.Items.Count == 0 ? "NEW" : "OLD");
                browserForm.Show();
                browserForm.FlickrAuthentication();
            }
            catch (Exception ex)
            {
                if (GlobalConstFile.ShowCatchException)
                    MessageBox.Show(ex.ToString());
            }
        }

        private void btn_addFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A cancelled dialog returns without any change.
                System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (folderDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                string fullPath = folderDialog.SelectedPath;
                // Matching is by full path for this app user, so this button never adds the same
                // folder twice.
                if (GlobalConstFile.checkFolderOrAccountExist(fullPath, "folder", ""))
                {
                    MessageBox.Show("Folder already added.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // The tile name is the path's last segment, for example "C:\Pics\Trip" gives
                // "Trip", and sub-folder upload starts off.
                GlobalConstFile.addFolderOrAccountDetailsIntoDB("folder", new DirectoryInfo(fullPath).Name, fullPath, "", "", false);
                GetAddedFolders_exist("folder");
                // Rows come back in the order they were saved, so the new folder's tile is the last.
                panel_folders.Children.OfType<ucAddFolder>().Last().showSubfolderDialog();
            }
            catch (Exception ex)
            {
                if (GlobalConstFile.ShowCatchException)
                    MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>Reloads the tiles with source "UPLOAD", so that each one uploads after its scan.</summary>
        private void btn_upload_Click(object sender, RoutedEventArgs e)
        {
            // informedUser is cleared so that the quota message can show again during this run.
            // The button stays disabled until setUploadButton finds no busy worker.
            GlobalConstFile.startClicked = true;
            GlobalConstFile.informedUser = false;
            btn_upload.IsEnabled = false;
            GetAddedFolders_exist("folder");
        }

        public void AddNewAccountToList(string name, string type)
        {
            cmb_accounts.Items.Add(name);
            cmb_accounts.SelectedItem = name;
        }

        /// <summary>Rebuilds the panel with one tile for each saved row of this type.</summary>
        public void GetAddedFolders_exist(string type)
        {
            try
            {
                // Clearing first means the tiles are rebuilt rather than updated, so any state
                // held by the old tiles is dropped.
                panel_folders.Children.Clear();
                DataTable folders = pbmSqliteHelper.readerQuery("select folderOrUserName, folderFullPath, isPaused from folderAndAccountInfo where folderOrAccount=@type and appUserEmail=@email",
                    new SqliteParameter("@type", type), new SqliteParameter("@email", GlobalConstFile.FlickrUploader_UserEmail));
                // isPaused is compared with "FALSE" ignoring case, so any other value, including
                // NULL (which gives ""), makes a paused tile.
                foreach (DataRow folder in folders.Rows)
                    panel_folders.Children.Add(new ucAddFolder(folder["folderOrUserName"].ToString(), this, folder["folderFullPath"].ToString(),
                        folder["isPaused"].ToString().ToUpper() != "FALSE", false, GlobalConstFile.startClicked ? "UPLOAD" : ""));
            }
            catch (Exception ex)
            {
                if (GlobalConstFile.ShowCatchException)
                    MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>Reloads the albums that DestinationWindow offers.</summary>
        public void loadFlickrAlbum_ToChoose()
        {
            try
            {
                // loadFlickrAlbum swaps in a new map only after the whole list has loaded, so if
                // it fails the previous albums stay.
                flickrUploaderHelper.loadFlickrAlbum();
            }
            catch (Exception ex)
            {
                if (GlobalConstFile.ShowCatchException)
                    MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// True once the app user's uploaded files reach the free plan's limit; the user is told
        /// once. Called from upload workers.
        /// </summary>
        public bool performQuotaFunc(string type)
        {
            // This reads the count that getFlickrSmugmugOrganizerCount last stored; it is not
            // refreshed here.
            object uploaded = pbmSqliteHelper.scalarQuery("select flickrCount from localCount where appUserEmail=@email",
                new SqliteParameter("@email", GlobalConstFile.FlickrUploader_UserEmail));
            // No row gives null, which Convert.ToInt32 turns into 0. For example, a stored "499"
            // returns false and "500" returns true.
            if (Convert.ToInt32(uploaded) < freePlanUploadLimit)
                return false;
            if (!GlobalConstFile.informedUser)
            {
                GlobalConstFile.informedUser = true;
                // Invoke is synchronous, so the calling worker waits until the user closes the
                // message box.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show("The free plan's limit of " + freePlanUploadLimit + " uploads is reached.", "Upload limit", MessageBoxButton.OK, MessageBoxImage.Information);
                }));
            }
            // Returns true even after the message was shown once, so every later caller is stopped
            // as well.
            return true;
        }

        public void updateCurrentUploadingFile(string filePath)
        {
            // Workers call this, so the label is set on the UI thread; Invoke waits until that is
            // done.
            this.Dispatcher.Invoke(new Action(() =>
            {
                lbl_currentFile.Text = "Uploading " + filePath;
            }));
        }

        public void GetTotalBackedUpFiles()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The counts come from the first tile only, and the label keeps its text while the
                // panel is empty.
                ucAddFolder tile = panel_folders.Children.OfType<ucAddFolder>().FirstOrDefault();
                if (tile != null)
                    lbl_totalBackedUp.Text = "Backed up: " + tile.GetPhotosUploadedCount() + " photos & " + tile.GetVideosUploadedCount() + " videos";
            }));
        }

        /// <summary>Turns the Upload button back on once no upload worker is busy.</summary>
        public void setUploadButton()
        {
            // btn_upload is set directly, so this must be called on the UI thread, unlike the
            // members above that use the dispatcher.
            if (!GlobalConstFile.bgws.Any(worker => worker.IsBusy))
            {
                GlobalConstFile.startClicked = false;
                btn_upload.IsEnabled = true;
            }
        }

        /// <summary>
        /// Adds dir and every folder below it to the list, and to subFolderPath for that parent
        /// unless it stands there already.
        /// </summary>
        public void LoadSubDirs(string dir, List<string> list, string parentPath)
        {
            // Each folder is added before the ones below it, for example "C:\A", "C:\A\B",
            // "C:\A\B\C", then "C:\A\D".
            list.Add(dir);
            // The insert runs only where no row has this path, parent and app user, so walking the
            // same folders again adds no duplicate rows.
            pbmSqliteHelper.insertDeleteUpdateQuery("insert into subFolderPath (fullPathSubFolder, parentFolderAdded, appUserEmail) select @dir, @parent, @email " +
                "where not exists (select 1 from subFolderPath where fullPathSubFolder=@dir and parentFolderAdded=@parent and appUserEmail=@email)",
                new SqliteParameter("@dir", dir), new SqliteParameter("@parent", parentPath), new SqliteParameter("@email", GlobalConstFile.FlickrUploader_UserEmail));
            // An exception from GetDirectories, such as access denied, ends the whole walk; rows
            // saved before it stay, since each insert runs on its own connection.
            foreach (string subDir in Directory.GetDirectories(dir))
                LoadSubDirs(subDir, list, parentPath);
        }
    }
}
