/*
 * Shows a check box for each path in directoriesArrayInGlobal. On Save it records each checked
 * folder and all folders below it in subFolderPath, under this window's folder, then marks that
 * folder's row to upload sub-folders. The window must have MainWindow as its Owner, because Save
 * uses it to walk the folders and rebuild the tiles.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.Sqlite;

namespace FlickrUploader
{
    /// <summary>
    /// A check box for each folder in directoriesArrayInGlobal; Save adds the checked ones, with
    /// every folder below them, to the folder's upload.
    /// </summary>
    public partial class subFolderTree : Window
    {
        private string fullPath;

        public subFolderTree(string fullPath)
        {
            InitializeComponent();
            this.fullPath = fullPath;
            foreach (string dir in GlobalConstFile.directoriesArrayInGlobal)
                panel_subFolders.Children.Add(new CheckBox { Content = dir });
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An Owner of another type throws here; a null Owner fails at the first use of
                // mainFrm.
                MainWindow mainFrm = (MainWindow)Owner;
                List<string> listSubFolders = new List<string>();
                foreach (CheckBox dir in panel_subFolders.Children)
                    if (dir.IsChecked == true)
                        mainFrm.LoadSubDirs(dir.Content.ToString(), listSubFolders, fullPath);
                // The flag is set even when no box is checked.
                pbmSqliteHelper.insertDeleteUpdateQuery("update folderAndAccountInfo set uploadSubFolder=1 where folderFullPath=@fullPath and appUserEmail=@email",
                    new SqliteParameter("@fullPath", fullPath), new SqliteParameter("@email", GlobalConstFile.FlickrUploader_UserEmail));
                mainFrm.GetAddedFolders_exist("folder");
                Close();
            }
            catch (Exception ex)
            {
                // Unlike most handlers, this one reports the failure even when ShowCatchException
                // is false.
                if (GlobalConstFile.ShowCatchException)
                    MessageBox.Show(ex.ToString());
                else
                    MessageBox.Show("Sub-folders could not be added: " + ex.Message, "Add sub-folders", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
