/*
 * A folder tile that finds the photo and video files of one added folder, shows how many of them
 * are already uploaded, and uploads the rest to Flickr albums on background workers. The
 * constructor reads the folder's destination album from the SQLite table folderAndAccountInfo and
 * starts the scan worker. The scan fills collection_of_files from the folder and, when enabled,
 * the sub-folders listed in subFolderPath, then counts matching uploadStatus rows. If the tile was
 * built with source "UPLOAD", the scan starts the upload worker, which copies that list and drains
 * it one file at a time. The shared ManualResetEvent _busy pauses and resumes that loop, and the
 * Unloaded event cancels it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Threading;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.ComponentModel;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography.X509Certificates;
using Awesomium.Core;
using Awesomium.Windows.Controls;
using System.Data;
using System.Timers;

namespace FlickrUploader
 {
     /// <summary>
     /// Interaction logic for ucAddFolder.xaml
     /// </summary>
     public partial class ucAddFolder : System.Windows.Controls.UserControl
     {
         /// <summary>
         /// Carries a key string and a value string as one worker argument; bgwUpload1_DoWork reads
         /// Key as a folder key and Value as a destination name.
         /// </summary>
         private class KeyAndValue
         {
             public string Key { get; set; }
             public string Value { get; set; }
         }

         /// <summary>
         /// Main window that owns this tile; the upload loop asks it for the quota check and the
         /// current-file display, and the click handlers use it as dialog owner and to rebuild the
         /// folder list.
         /// </summary>
         private MainWindow mainFrm;
         /// <summary>
         /// Scans the disk for this folder's files. It is started by the constructor, by the resume
         /// click and by the sub-folder icon, each time behind an IsBusy check so that a second
         /// scan never overlaps a running one.
         /// </summary>
         private System.ComponentModel.BackgroundWorker bgw_getFilesFromFolder;
         /// <summary>
         /// The upload worker is the only one here that accepts CancelAsync. Because the log worker
         /// is started only when idle, a log message sent while it is still posting the previous
         /// one is dropped. The count worker refreshes the global upload counts.
         /// </summary>
         private System.ComponentModel.BackgroundWorker bgw_UploadToFlickrEachFolder ,bgw_putIntoLogEntries,bgw_getAllCountAndUpdate;
         /// <summary>
         /// Alias for the XAML progress bar: the resume click sets it to indeterminate and the
         /// pause click turns that off.
         /// </summary>
         private System.Windows.Controls.ProgressBar progressBarP;
         /// <summary>
         /// Recreated on every scan, then filled with each accepted file path from every scanned
         /// folder in scan order.
         /// </summary>
         List<string> listOfFilesToUpload;
         private System.ComponentModel.BackgroundWorker bgwUpload1, bgwUpload2, bgwUpload3, bgwUpload4, bgwUpload5;
         private static readonly Object _object = new object();
         private static AutoResetEvent resetEvent = new AutoResetEvent(false);

         /// <summary>
         /// Absolute path of the folder this tile stands for. It is the folderFullPath key in every
         /// query here and the tooltip of the name label.
         /// </summary>
         private string fullFolderPathToShow = "";
         /// <summary>
         /// Folder name as shown on the tile. Every mode choice below compares it
         /// case-insensitively with DestinationFolderToUpload: equal means each file goes to an
         /// album named after its own folder, different means every file goes to one custom album.
         /// </summary>
         private string selectedFolderName_ = "";
         bool isNewFolder = false;

         /// <summary>
         /// Starts signaled, so a new upload loop runs without waiting. PauseWorker resets it and
         /// StartWorker sets it; the loop calls WaitOne before taking each file.
         /// </summary>
         readonly ManualResetEvent _busy = new ManualResetEvent(true);

         /// <summary>
         /// Only the text "UPLOAD", in any case, lets a finished scan go on to start the upload
         /// worker.
         /// </summary>
         private string sourceRecvd = "";
         /// <summary>
         /// Album name for this folder: the stored DestinationToUpload value, or the folder name
         /// when that value is empty. In this class it is assigned only in the constructor.
         /// </summary>
         private string DestinationFolderToUpload = "";
         /// <summary>
         /// Photo and video totals from the last scan; they are packed into the "photos,videos"
         /// argument of the upload worker.
         /// </summary>
         private int photoFileCountToPass = 0;
         private int videoFileCountToPass = 0;

         /// <summary>
         /// Written only by the scan worker, which clears it first, and copied by the upload worker
         /// at the start of each upload run.
         /// </summary>
         List<filesToUpload> collection_of_files = new List<filesToUpload>();
         /// <summary>
         /// Keyed by each scanned folder's own name (DirectoryInfo.Name); two scanned folders with
         /// the same name share one key and the later write wins.
         /// </summary>
         Dictionary<string, List<string>> dictAlbumAndFilePath_Loc = new Dictionary<string, List<string>>();

         /// <summary>
         /// Totals parsed from the upload worker's argument; they are the denominators in the
         /// status text while uploading.
         /// </summary>
         int photoCount_full = 0;
         int videoCount_full = 0;
         /// <summary>
         /// Uploaded counts read by the scan; the two halves of the status label are written from
         /// them in turn.
         /// </summary>
         int uploadedPhCount = 0;
         int uploadedVdCount = 0;

         /// <summary>
         /// Builds the tile for one added folder: it shows the names, resolves the destination
         /// album, creates the four workers and starts the scan last, because a finished scan may
         /// start the upload worker, which in turn uses the log and count workers. FolderName and
         /// fullPath together select the folder's row in folderAndAccountInfo; source decides
         /// whether the scan goes on to upload.
         /// </summary>
         public ucAddFolder(string FolderName, MainWindow MainLoc,string fullPath,bool isPaused,bool IsNewFolder,string source)
         {
             // Must run first so that the named XAML elements used below exist.
             InitializeComponent();
             try
             {
                 this.mainFrm = MainLoc;
                 this.isNewFolder = IsNewFolder;

                 progressBarP = progressBarForUpload;
                 // Each new tile overwrites the global reference with its own event. No upload
                 // waits on it: each tile's upload loop waits on its own _busy.
                 GlobalConstFile._busy_global = _busy;
                 this.sourceRecvd = source;
              
                   selectedFolderName_ = FolderName;
             
                 fullFolderPathToShow = fullPath;
          
                 // Dispatcher.Invoke runs the action synchronously, so the labels are set before
                 // the destination query runs; called from the UI thread it runs inline.
                 this.Dispatcher.Invoke(new Action(() =>
                 {
                     this.lbl_folderName.Text = FolderName;
                     this.lbl_folderName.ToolTip = fullFolderPathToShow;
                 }));

               

                 ///checks whether the user has given or changed the destination name for this folder

                     string destinationQuery = "Select DestinationToUpload from folderAndAccountInfo where folderOrUserName='" + selectedFolderName_.Replace("'","''")+ "' and folderFullPath='" + this.fullFolderPathToShow.Replace("'", "''") + "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                     // The query doubles each single quote in the name and path so they stay
                     // inside the SQL string literals. An empty result text means no custom
                     // destination was chosen, and the folder name is used instead.
                     object destinationField = pbmSqliteHelper.scalarQuery(destinationQuery);
                     if (destinationField.ToString() != "")
                     {
                         DestinationFolderToUpload = destinationField.ToString();
                         // The stored destination is shown under the folder name and kept for the
                         // album choice in the upload loop.
                         this.Dispatcher.Invoke(new Action(() =>
                         {
                             this.lbl_DestinationfolderName.Visibility = Visibility.Visible;
                             this.lbl_DestinationfolderName.Text = destinationField.ToString();
                         }));
                     }
                     else
                     {
                         // DestinationFolderToUpload is assigned inside this synchronous Invoke,
                         // so it is set before the scan worker below can read it.
                         this.Dispatcher.Invoke(new Action(() =>
                         {
                             this.lbl_DestinationfolderName.Visibility = Visibility.Visible;
                             this.lbl_DestinationfolderName.Text = selectedFolderName_;
                             DestinationFolderToUpload = selectedFolderName_;
                         }));
                     }




                 // Each worker's DoWork runs on a pool thread, so its UI work goes through
                 // Dispatcher.Invoke; the completed handlers run on the thread that started the
                 // worker.
                 bgw_getFilesFromFolder = new System.ComponentModel.BackgroundWorker();
                 bgw_getFilesFromFolder.DoWork += new System.ComponentModel.DoWorkEventHandler(bgw_getFilesFromFolder_DoWork);
                 bgw_getFilesFromFolder.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_getFilesFromFolder_RunWorkerCompleted);

                 bgw_UploadToFlickrEachFolder = new System.ComponentModel.BackgroundWorker();
                 bgw_UploadToFlickrEachFolder.DoWork += new System.ComponentModel.DoWorkEventHandler(bgw_UploadToFlickrEachFolder_DoWork);
                 bgw_UploadToFlickrEachFolder.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_UploadToFlickrEachFolder_RunWorkerCompleted);
                 // Needed for the CancelAsync call in UserControl_Unloaded, which the upload loop
                 // checks with CancellationPending after each wait on _busy.
                 bgw_UploadToFlickrEachFolder.WorkerSupportsCancellation = true;
                 // Removing the tile from the window raises Unloaded, which ends any upload run of
                 // this tile.
                 this.Unloaded += new RoutedEventHandler(UserControl_Unloaded);

                 // Posts short event texts (user email, event, time) to a remote log without
                 // holding up the calling worker.
                 bgw_putIntoLogEntries = new System.ComponentModel.BackgroundWorker();
                 bgw_putIntoLogEntries.DoWork += new System.ComponentModel.DoWorkEventHandler(bgw_putIntoLogEntries_DoWork);
                 bgw_putIntoLogEntries.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_putIntoLogEntries_RunWorkerCompleted);

                 // Refreshes the global upload counts after each uploaded file and once more at
                 // the end of an upload run.
                 bgw_getAllCountAndUpdate = new System.ComponentModel.BackgroundWorker();
                 bgw_getAllCountAndUpdate.DoWork += new System.ComponentModel.DoWorkEventHandler(bgw_getAllCountAndUpdate_DoWork);
                 bgw_getAllCountAndUpdate.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bgw_getAllCountAndUpdate_RunWorkerCompleted);


                 // The scan runs right away, so the tile shows "Finding files..." and then the
                 // uploaded counts without any click.
                 if (!bgw_getFilesFromFolder.IsBusy)
                     bgw_getFilesFromFolder.RunWorkerAsync();

             }
             catch (Exception ex)
             {
                 // Exceptions reach the user only when ShowCatchException is on; otherwise they
                 // are dropped. A failure before the workers are created leaves them unassigned.
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }


         /// <summary>
         /// Sends one log text with the fixed log token. The catch is empty, so a failed post is
         /// ignored and never reaches the worker that asked for it.
         /// </summary>
         private void bgw_putIntoLogEntries_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
         {
             try
             {
                 // Callers pass strings built from the user email, an event name and DateTime.Now.
                 string stringPassed = e.Argument.ToString();
                 GlobalConstFile.postToLogentries(GlobalConstFile.token_log_flickr,stringPassed);
             }
             catch (Exception ex)
             {
             }
         }

         private void bgw_putIntoLogEntries_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
         {
         }

         /// <summary>
         /// Sets _busy so that an upload loop blocked in WaitOne continues with its next file; on
         /// an event that is already set this has no effect.
         /// </summary>
         private void StartWorker()
         {
             try
             {
                 _busy.Set();
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }

         /// <summary>
         /// ShouldEnable is raised before the reset. After Reset the upload loop finishes the file
         /// it is on and then blocks at its next WaitOne.
         /// </summary>
         private void PauseWorker()
         {
             try
             {
                 GlobalConstFile.ShouldEnable = true;
                 _busy.Reset();
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }

         /// <summary>
         /// The order matters: CancelAsync runs first, so when StartWorker releases a paused loop,
         /// CancellationPending is already true and the loop breaks instead of taking another file.
         /// </summary>
         private void UserControl_Unloaded(object sender, RoutedEventArgs e)
         {
             try
             {
                 // A tile that leaves the window ends its upload run after the current file; a
                 // paused run is let go so that it reaches the cancellation check.
                 bgw_UploadToFlickrEachFolder.CancelAsync();
                 StartWorker();
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }


         /// <summary>
         /// Reads the uploadSubFolder flag for this path and user. Only a value whose text is
         /// "FALSE" in any case counts as no; a null result or a failed query also gives false, and
         /// every other text, such as "True" or "1", gives true.
         /// </summary>
         public bool checkFolderContainsSubFolderAdded(string fullPath)
         {
             try
             {
                 // Unlike the destination query, this one matches on the path alone, not on the
                 // folder name.
                 string query = "select uploadSubFolder from folderAndAccountInfo where folderFullPath='" + fullPath.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                 object field = pbmSqliteHelper.scalarQuery(query);
                 if (field != null)
                 {
                     if (field.ToString().ToUpper() == "FALSE")
                     {
                         return false;
                     }
                     else
                         return true;
                 }
                 else
                     return false;

             }
             catch (Exception ex)
             {
                 return false;
             }
         }

         /// <summary>
         /// Asks whether sub-folders should be added; Yes opens the modal sub-folder tree, No
         /// leaves everything as it was.
         /// </summary>
         public void showSubfolderDialog()
         {
             MessageBoxResult m = MessageBox.Show("Would you like to add sub-folders too for the upload?", "Add sub-folders",
                      MessageBoxButton.YesNo, MessageBoxImage.Question);

             if (m == MessageBoxResult.Yes)
             {
                 this.showSubFolderTreeStructure();
             }
             else
             {

             }
         }

         /// <summary>
         /// Scan run: show a status, build the list of folders, list their files smallest first,
         /// keep photo and video extensions, count what uploadStatus already records as uploaded,
         /// then start the upload when the tile was built for uploading. Each folder and each file
         /// has its own try, so one unreadable entry does not end the scan.
         /// </summary>
         private void bgw_getFilesFromFolder_DoWork(object sender, DoWorkEventArgs e)
         {
             try
             {
                 this.Dispatcher.Invoke(new Action(() =>
                 {
                     lbl_showCountStatus.Content = "Finding files...";
                 }));

                 // Cleared so that a rescan started by resume or the sub-folder icon does not add
                 // every file a second time.
                 this.collection_of_files.Clear();
                 List<string> selectedFolderPaths = new List<string>();

                 // The tile's own folder is always scanned first; registered sub-folders come
                 // after it.
                 selectedFolderPaths.Add(fullFolderPathToShow);
                 bool containsSubFolders = false;

                 // Sub-folders are read from the subFolderPath table, not from the disk, so only
                 // folders registered earlier are scanned.
                 if (checkFolderContainsSubFolderAdded(fullFolderPathToShow))
                 {
                     containsSubFolders = true;
                     this.Dispatcher.Invoke(new Action(() =>
                     {
                         // The icon changes to the sub-folder image so the tile shows that
                         // sub-folders are included.
                         img_Folder.Source = new BitmapImage(new Uri("pack://application:,,,/Soltetix;component/Images/folderSub.png"));
                     }));

                     //get all sub-folders which this folder contains ... and add to file-to-upload
                     DataTable dt = this.getSubFoldersList(fullFolderPathToShow);
                     // Each row's fullPathSubFolder is added; a row that fails to read is shown
                     // (when enabled) and skipped alone.
                     if (dt.Rows.Count > 0)
                     {
                         for (int i = 0; i < dt.Rows.Count; i++)
                         {
                             try
                             {
                                 selectedFolderPaths.Add(dt.Rows[i]["fullPathSubFolder"].ToString());
                             }
                             catch (Exception ex)
                             {
                                 if (GlobalConstFile.ShowCatchException)
                                     MessageBox.Show(ex.ToString());
                             }
                         }
                     }
                 }


                 int photoFileTemp = 0;
                 int videoFileTemp = 0;

                 if (selectedFolderPaths.Count > 0)
                 {
                     // Registers this tile's upload worker in the shared list; the upload
                     // completion handler removes it again.
                     GlobalConstFile.bgws.Add(bgw_UploadToFlickrEachFolder);
                     // A new list per scan, so the progress count in the status label starts from
                     // zero.
                     listOfFilesToUpload = new List<string>();

                     for (int c = 0; c < selectedFolderPaths.Count; c++)
                     {
                         try
                         {
                             // GetFiles is not recursive, so only the folder's top-level files are
                             // listed. OrderBy sorts by size ascending, and since getFileToUpload
                             // takes from the end, the largest file of the last scanned folder is
                             // uploaded first: sizes 10 KB, 2 MB and 500 KB become 10 KB, 500 KB,
                             // 2 MB, and 2 MB is taken first.
                             var files = Directory.GetFiles(selectedFolderPaths[c]).OrderBy(f => new FileInfo(f).Length);

                             foreach (string currentFile in files)
                             {
                                 try
                                 {
                                     // Shows how many files were accepted so far, counted before
                                     // the current file is checked.
                                     this.Dispatcher.Invoke(new Action(() =>
                                     {
                                         lbl_showCountStatus.Content = "Finding files..." + listOfFilesToUpload.Count;
                                     }));

                                     // GetExtension keeps the dot and returns "" for a name
                                     // without one, which matches neither list and is skipped.
                                     string fileExtension = Path.GetExtension(currentFile);


                                     // Extensions are compared in upper case, so ".jpg" and ".JPG"
                                     // are both counted as photos.
                                     if (fileExtension.ToUpper() == ".JPG" || fileExtension.ToUpper() == ".JPEG" || fileExtension.ToUpper() == ".PNG" || fileExtension.ToUpper() == ".GIF" || fileExtension.ToUpper() == ".BMP" || fileExtension.ToUpper() == ".TIFF" || fileExtension.ToUpper() == ".TIF")
                                     {
                                         photoFileTemp++;
                                         listOfFilesToUpload.Add(currentFile);
                                         // DirectoryInfo is built on the file path only to reach
                                         // Parent, the folder that holds the file; its text and
                                         // the path go to filesToUpload.
                                         DirectoryInfo dinf = new DirectoryInfo(currentFile);
                                         filesToUpload fileToUpload = new filesToUpload(dinf.Parent.ToString(), currentFile);
                                         collection_of_files.Add(fileToUpload);
                                     }
                                     else if (fileExtension.ToUpper() == ".AVI" || fileExtension.ToUpper() == ".MP4" || fileExtension.ToUpper() == ".MOV" || fileExtension.ToUpper() == ".3GP" || fileExtension.ToUpper() == ".MPEG" || fileExtension.ToUpper() == ".FLV" || fileExtension.ToUpper() == ".WMV" || fileExtension.ToUpper() == ".WAV" || fileExtension.ToUpper() == ".MKV")
                                     {
                                         videoFileTemp++;
                                         listOfFilesToUpload.Add(currentFile);
                                         DirectoryInfo dinf = new DirectoryInfo(currentFile);
                                         filesToUpload fileToUpload = new filesToUpload(dinf.Parent.ToString(), currentFile);
                                         collection_of_files.Add(fileToUpload);
                                     }

                                 }
                                 catch (Exception ex)
                                 {
                                     // A file that fails here is left out of the lists and the
                                     // counts; the loop goes on with the next one.
                                     if(GlobalConstFile.ShowCatchException)
                                         MessageBox.Show(ex.ToString());
                                 }
                             }

                             // Runs after every file of the folder has been checked, so each
                             // folder gets its key once per scan.
                             string key = new DirectoryInfo(selectedFolderPaths[c]).Name;
                             dictAlbumAndFilePath_Loc[key] = listOfFilesToUpload;
                         }
                         catch (Exception ex)
                         {
                             // A folder that cannot be listed, for example one removed since it
                             // was registered, is skipped and the other folders are still scanned.
                             if(GlobalConstFile.ShowCatchException)
                                 MessageBox.Show(ex.ToString());
                         }
                     }
                     // Written only after all folders are done, so the totals never reflect a
                     // half-finished scan.
                     photoFileCountToPass = photoFileTemp;
                     videoFileCountToPass = videoFileTemp;

                     // The upload worker splits this on the comma: 12 photos and 3 videos give
                     // "12,3".
                     string combined = photoFileCountToPass.ToString() + "," + videoFileCountToPass.ToString();

                     // The count queries keep only rows marked uploaded='1' that have both a photo
                     // id and a photoset id, for this folder path, app user and account user.
                     try
                     {
                         object objPhoto = null;
                         object objVideo = null;

                         // With sub-folders and the folder name as destination, files go to albums
                         // named after their own folders, so rows for the main destination or for
                         // any registered sub-folder's name are counted. For C:\Trips with
                         // sub-folders Rome and Oslo the condition becomes
                         // (DestinationToUpload='Trips' or DestinationToUpload='Rome' or
                         // DestinationToUpload='Oslo').
                         if (containsSubFolders && DestinationFolderToUpload.ToUpper()==this.selectedFolderName_.ToUpper()) //this is to show status
                         {
                             string queryFinal = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and (DestinationToUpload='" + DestinationFolderToUpload.Replace("'", "''") + "'";
                             string queryVideoFinal = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''") + "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and (DestinationToUpload='" + DestinationFolderToUpload.Replace("'", "''") + "'";
                             DataTable dt = this.getSubFoldersList(fullFolderPathToShow);
                             if (dt.Rows.Count > 0)
                             {
                                 for (int i = 0; i < dt.Rows.Count; i++)
                                 {
                                     try
                                     {
                                         // The last path segment is the sub-folder's album name; a
                                         // stored path ending in a separator would give an empty
                                         // segment here.
                                         string foldername = dt.Rows[i]["fullPathSubFolder"].ToString().Split(Path.DirectorySeparatorChar).Last();
                                         queryFinal = queryFinal + " or DestinationToUpload='" + foldername.Replace("'", "''") + "'";
                                         queryVideoFinal = queryVideoFinal + " or DestinationToUpload='" + foldername.Replace("'", "''") + "'";
                                     }
                                     catch (Exception ex)
                                     {
                                         if(GlobalConstFile.ShowCatchException)
                                             MessageBox.Show(ex.ToString());
                                     }
                                 }

                                 // Both branches close the parenthesis opened in the base query,
                                 // so it is added whether or not sub-folder rows exist.
                                 queryFinal = queryFinal + ")";
                                 queryVideoFinal = queryVideoFinal + ")";
                             }
                             else
                             {
                                 queryFinal = queryFinal + ")";
                                 queryVideoFinal = queryVideoFinal + ")";
                             }
                             objPhoto = pbmSqliteHelper.scalarQuery(queryFinal);
                             objVideo = pbmSqliteHelper.scalarQuery(queryVideoFinal);

                         }
                         else if (containsSubFolders && DestinationFolderToUpload.ToUpper() != this.selectedFolderName_.ToUpper())
                         {

                             string queryPhoto = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                             objPhoto = pbmSqliteHelper.scalarQuery(queryPhoto);

                             string queryVideo = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                             objVideo = pbmSqliteHelper.scalarQuery(queryVideo);
                         }
                         else
                         {
                             string queryPhoto = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                             objPhoto = pbmSqliteHelper.scalarQuery(queryPhoto);

                             string queryVideo = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                             objVideo = pbmSqliteHelper.scalarQuery(queryVideo);
                         }

                         // The fields are set inside Invoke on the UI thread. The first write may
                         // still show the video count from an earlier scan; the second Invoke
                         // rewrites the label with both new counts right after.
                         if (objPhoto != null)
                         {
                             this.Dispatcher.Invoke(new Action(() =>
                             {
                                 this.uploadedPhCount = Convert.ToInt32(objPhoto);
                                 this.lbl_showCountStatus.Content = this.uploadedPhCount + "/" + photoFileTemp + " photos & " + this.uploadedVdCount + "/" + videoFileTemp + " videos";
                             }));
                         }
                         if (objVideo != null)
                         {
                             this.Dispatcher.Invoke(new Action(() =>
                             {
                                 this.uploadedVdCount = Convert.ToInt32(objVideo);
                                 this.lbl_showCountStatus.Content = this.uploadedPhCount + "/" + photoFileTemp + " photos & " + this.uploadedVdCount + "/" + videoFileTemp + " videos";
                             }));
                         }
                     }
                     catch (Exception ex)
                     {
                         if(GlobalConstFile.ShowCatchException)
                             MessageBox.Show(ex.ToString());
                     }

                   // A tile built with any other source, or a resume click on such a tile, only
                   // rescans and refreshes the counts. The IsBusy check keeps a running upload
                   // from being started twice.
                   if (sourceRecvd.ToUpper() == "UPLOAD")
                         if (!bgw_UploadToFlickrEachFolder.IsBusy)
                             bgw_UploadToFlickrEachFolder.RunWorkerAsync(combined);
                 }
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
           
         }

         /// <summary>
         /// Returns the registered sub-folder rows for a parent path and this user. If the query
         /// throws, the empty DataTable made at the start is returned, so callers that test
         /// Rows.Count first see no rows.
         /// </summary>
         public DataTable getSubFoldersList(string parentPath)
         {
             DataTable dt = new DataTable();
             try
             {
                 string query = "select fullPathSubFolder from subFolderPath where parentFolderAdded='" + parentPath.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                 dt = pbmSqliteHelper.readerQuery(query);
                 return dt;

             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
                 return dt;
             }
         }

         /// <summary>
         /// Tells whether uploadStatus has any row for this file path, app user, account user and
         /// folder path, whatever its uploaded flag; a failed query gives false, so the file is
         /// tried again. When sub-folders are on and the folder name is the destination, the
         /// destination is not compared, because those files go to per-folder albums.
         /// </summary>
         public bool checkPhotoUploadedBefore(string filePath,string userId)
         {
             try
             {
                 object field = null;

                 if (checkFolderContainsSubFolderAdded(fullFolderPathToShow))
                 {
                     if (DestinationFolderToUpload.ToUpper() == this.selectedFolderName_.ToUpper())
                     {
                         string query = "select filePath from uploadStatus where filePath='" + filePath.Replace("'","''") + "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''") + "'";
                         field = pbmSqliteHelper.scalarQuery(query);
                     }
                     else if (DestinationFolderToUpload.ToUpper() != this.selectedFolderName_.ToUpper())
                     {
                         string query = "select filePath from uploadStatus where filePath='" + filePath.Replace("'","''") + "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''") + "' "
                                         + " and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''") + "'";
                         field = pbmSqliteHelper.scalarQuery(query);
                     }
                 }
                 else
                 {
                     string query = "select filePath from uploadStatus where filePath='" + filePath.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''") + "' "
                                     + " and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''") + "'";
                     field = pbmSqliteHelper.scalarQuery(query);
                 }

                 // scalarQuery returns the first column of the first row, so any matching row
                 // gives a non-null value here.
                 if (field != null)
                 {
                     return true;
                 }
                 else
                     return false;

             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
                 return false;
             }
         }

         private void bgw_getFilesFromFolder_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
         {
         }

         /// <summary>
         /// Only writes a line to the console.
         /// </summary>
         private void bgwUpload1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
         {
             Console.WriteLine("COMPLETED.......................");
         }

         /// <summary>
         /// The argument is cast with as, so any argument that is not a KeyAndValue makes
         /// keyAndValue null and the property reads throw into the empty catch.
         /// </summary>
         private void bgwUpload1_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
         {
             try
             {
                 KeyAndValue keyAndValue = e.Argument as KeyAndValue;

                 string dictKey = keyAndValue.Key;
                 string destinationRecvdToUpload = keyAndValue.Value;
             }
             catch (Exception ex)
             {
             }
         }

         /// <summary>
         /// Counts this folder's uploaded photos with the same three destination cases as the scan.
         /// A null result makes ToString throw, and the catch turns that, like any query failure,
         /// into 0. The upload loop calls it inside Dispatcher.Invoke, so the query runs on the UI
         /// thread.
         /// </summary>
         private int getUploadedPhCount()
         {
             try
             {
                 object field = null;
                 if (checkFolderContainsSubFolderAdded(fullFolderPathToShow))
                 {
                     // Sub-folders on and the folder name as destination: count rows for the main
                     // album or any registered sub-folder's album.
                     if (DestinationFolderToUpload.ToUpper() == this.selectedFolderName_.ToUpper())
                     {
                         string queryFinal = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and (DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";

                         DataTable dt = this.getSubFoldersList(fullFolderPathToShow);
                         if (dt.Rows.Count > 0)
                         {

                             for (int i = 0; i < dt.Rows.Count; i++)
                             {
                                 try
                                 {
                                     string foldername = dt.Rows[i]["fullPathSubFolder"].ToString().Split(Path.DirectorySeparatorChar).Last();
                                     queryFinal = queryFinal + " or DestinationToUpload='" + foldername.Replace("'", "''") + "'";
                                 }
                                 catch (Exception ex)
                                 {
                                     if(GlobalConstFile.ShowCatchException)
                                         MessageBox.Show(ex.ToString());
                                 }
                             }
                             queryFinal = queryFinal + ")";
                         }
                         else
                         {
                             queryFinal = queryFinal + ")";
                         }
                         field = pbmSqliteHelper.scalarQuery(queryFinal);
                     }
                     else if (DestinationFolderToUpload.ToUpper() != this.selectedFolderName_.ToUpper())
                     {
                         string query = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                         field = pbmSqliteHelper.scalarQuery(query);
                     }
                 }
                 else {
                       string query = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                 field = pbmSqliteHelper.scalarQuery(query);
                 }
                 return Convert.ToInt32(field.ToString());
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
                 return 0;
             }
         }

         /// <summary>
         /// Video counterpart of getUploadedPhCount with photoOrVideo='video'; it uses the same
         /// three cases and the same 0 on any failure.
         /// </summary>
         private int getUploadedVdCount()
         {
             try
             {
                 object field = null;
                 if (checkFolderContainsSubFolderAdded(fullFolderPathToShow))
                 {
                     if (DestinationFolderToUpload.ToUpper() == this.selectedFolderName_.ToUpper())
                     {
                         string queryFinal = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and (DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";

                         DataTable dt = this.getSubFoldersList(fullFolderPathToShow);
                         if (dt.Rows.Count > 0)
                         {

                             for (int i = 0; i < dt.Rows.Count; i++)
                             {
                                 try
                                 {
                                     string foldername = dt.Rows[i]["fullPathSubFolder"].ToString().Split(Path.DirectorySeparatorChar).Last();
                                     queryFinal = queryFinal + " or DestinationToUpload='" + foldername.Replace("'", "''") + "'";
                                 }
                                 catch (Exception ex)
                                 {
                                     if(GlobalConstFile.ShowCatchException)
                                         MessageBox.Show(ex.ToString());
                                 }
                             }
                             queryFinal = queryFinal + ")";
                         }
                         else
                         {
                             queryFinal = queryFinal + ")";
                         }
                         field = pbmSqliteHelper.scalarQuery(queryFinal);
                     }
                     else if (DestinationFolderToUpload.ToUpper() != this.selectedFolderName_.ToUpper())
                     {
                         string queryFinal = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                         field = pbmSqliteHelper.scalarQuery(queryFinal);
                     }
                 }
                 else {
                       string query = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                 field = pbmSqliteHelper.scalarQuery(query);
                 }
                 return Convert.ToInt32(field.ToString());
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
                 return 0;
             }
         }

         /// <summary>
         /// Work list of one upload run: cleared and filled from collection_of_files at its start,
         /// then drained from the end by getFileToUpload.
         /// </summary>
         public List<filesToUpload> liFilesPhotoTemp = new List<filesToUpload>();
         private readonly object _objectFolAlbumLoad = new object();

         /// <summary>
         /// Takes the last entry under lock(this) and removes it, or returns null when the list is
         /// empty. For the list [a, b, c] it returns c and leaves [a, b].
         /// </summary>
         private filesToUpload getFileToUpload()
         {
             lock (this)
             {
                 filesToUpload f = null;
                 // The counts before and after the removal are written to the console for tracing.
                 Console.WriteLine("file count above >> " + liFilesPhotoTemp.Count);
                 if (liFilesPhotoTemp.Count > 0)
                 {
                     f = liFilesPhotoTemp[liFilesPhotoTemp.Count - 1];
                     liFilesPhotoTemp.RemoveAt(liFilesPhotoTemp.Count - 1);
                 }
                 Console.WriteLine("file count below >> " + liFilesPhotoTemp.Count);
                 return f;
             }
         }

         /// <summary>
         /// Calls the global count refresh; any exception is ignored so a failed refresh does not
         /// affect uploads.
         /// </summary>
         private void bgw_getAllCountAndUpdate_DoWork(object sender, DoWorkEventArgs e)
         {
             try
             {
                 GlobalConstFile.getFlickrSmugmugOrganizerCount();
             }
             catch (Exception ex)
             {
             }
         }

         private void bgw_getAllCountAndUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
         {
         }

         /// <summary>
         /// Upload run: parse the totals, stop at once if the informedUser flag is set, load the
         /// albums, copy the scanned files, then upload one file per loop pass until the list is
         /// empty or a stop condition breaks the loop. The closing queries then write the final
         /// uploaded counts to the label.
         /// </summary>
         private void bgw_UploadToFlickrEachFolder_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
         {
             try
             {
                 // Cleared first so that files left over from an earlier, stopped run are not
                 // uploaded twice.
                 liFilesPhotoTemp.Clear();
                 if (e.Argument != null)
                 {
                     // The "photos,videos" text from the scan: "12,3" gives photoCount_full 12 and
                     // videoCount_full 3. Without an argument the totals of the previous run stay.
                     string receivedArg = e.Argument.ToString();
                     string photoArg = receivedArg.Split(',')[0];
                     string videoArg = receivedArg.Split(',')[1];
                     photoCount_full = Convert.ToInt32(photoArg);
                     videoCount_full = Convert.ToInt32(videoArg);
                 }

                 // With informedUser set, no file is uploaded; the tick turns green and the
                 // completion handler still runs after the return.
                 if (GlobalConstFile.informedUser)
                 {
                     GlobalConstFile.ShouldEnable = true;
                     this.setTickToGreen();
                     return;
                 }

                 // Logs the start of the run with the counts it received.
                 if (!bgw_putIntoLogEntries.IsBusy)
                     bgw_putIntoLogEntries.RunWorkerAsync(GlobalConstFile.FlickrUploader_UserEmail + "  Upload method > count > " + e.Argument.ToString() + " > " + DateTime.Now);


                 // Called before the loop, which then checks album names in
                 // GlobalConstFile.dictAlbum_Flickr.
                 flickrUploaderHelper.loadFlickrAlbum();

                 // A copy, so draining it leaves the scan's list intact for later runs.
                 foreach (filesToUpload fileGlobal in collection_of_files)
                     liFilesPhotoTemp.Add(fileGlobal);


                 // A custom destination sends every file to that one album. In this mode only
                 // files whose destination album is listed in dictAlbum_Flickr are uploaded; the
                 // others are taken from the list and passed over.
                 if (this.DestinationFolderToUpload.ToUpper() != this.selectedFolderName_.ToUpper())
                 {
                     while (liFilesPhotoTemp.Count > 0)
                     {
                         try
                         {
                             // Blocks while paused. The checks below come after the wait, so a
                             // cancel or stop made during a pause is seen before another file is
                             // taken.
                             _busy.WaitOne();
                             if (bgw_UploadToFlickrEachFolder.CancellationPending)
                                 break;

                             // Clearing startClicked elsewhere ends the run at the next pass.
                             if (GlobalConstFile.startClicked)
                             {

                             }
                             else
                                 break;

                             string returnIdsOfUploaded = "";

                             // Without an account user id no upload is tried and the loop ends.
                             if (GlobalConstFile.Flickr_User_ID == "")
                             {
                                 break;
                             }

                             // The list holds at least one entry here, because the loop condition
                             // was checked and this loop is the only one shown taking from it.
                             filesToUpload fileTemp = getFileToUpload();

                             if (GlobalConstFile.dictAlbum_Flickr.ContainsKey(DestinationFolderToUpload))
                             {
                                 // Files that uploadStatus already records for this folder are
                                 // skipped without any call to the server.
                                 if (!checkPhotoUploadedBefore(fileTemp.full_path, GlobalConstFile.Flickr_User_ID))
                                 {
                                     // A true result from the main window's check ends the run:
                                     // the tick turns green and ShouldEnable is raised before the
                                     // break.
                                     if (!mainFrm.performQuotaFunc("upload"))
                                     {

                                         mainFrm.updateCurrentUploadingFile(fileTemp.full_path);
                                         // A non-empty returned text counts as a successful
                                         // upload; an empty one leaves the counts and label
                                         // unchanged.
                                         returnIdsOfUploaded = flickrUploaderHelper.uploadFLICKRPhoto(this.DestinationFolderToUpload, fileTemp.full_path,false,this.fullFolderPathToShow);

                                         if (returnIdsOfUploaded != "")
                                         {
                                             // The label is rebuilt from the database through
                                             // getUploadedPhCount and getUploadedVdCount, so it
                                             // shows stored counts rather than a running tally.
                                             this.Dispatcher.Invoke(new Action(() =>
                                             {
                                                  lbl_showCountStatus.Content = getUploadedPhCount().ToString() + "/" + photoCount_full + " photos & " + getUploadedVdCount().ToString() + "/" + videoCount_full + " videos";
                                             }));
                                             // The global refresh starts only when the count
                                             // worker is idle, so a quick run of uploads skips
                                             // some refreshes; the one after the loop catches up.
                                             mainFrm.GetTotalBackedUpFiles();
                                            if (!bgw_getAllCountAndUpdate.IsBusy)
                                                 bgw_getAllCountAndUpdate.RunWorkerAsync();
                                         }
                                     }
                                     else
                                     {
                                         GlobalConstFile.ShouldEnable = true;
                                         this.setTickToGreen();
                                         break;
                                     }
                                 }
                             }
                         }
                         catch (Exception ex)
                         {
                             // The failing file was already removed from the list, so the loop
                             // goes on with the next file instead of retrying it.
                             if(GlobalConstFile.ShowCatchException)
                                 MessageBox.Show(ex.ToString());
                             //continue from next file
                         }
                     }
                 }
                 else
                 {
                     // Folder name as destination: each file's own file_name value is its album
                     // name, so files from each sub-folder go to their own albums.
                     while (liFilesPhotoTemp.Count > 0)
                     {
                         try
                         {
                             _busy.WaitOne();
                             if (bgw_UploadToFlickrEachFolder.CancellationPending)
                                 break;
                             if (GlobalConstFile.startClicked)
                             {

                             }
                             else
                                 break;

                             string returnIdsOfUploaded = "";

                             if (GlobalConstFile.Flickr_User_ID == "")
                             {
                                 break;
                             }

                             filesToUpload fileTemp = getFileToUpload();

                             // When that album is already listed, the file is uploaded with false
                             // as the third argument.
                             if (GlobalConstFile.dictAlbum_Flickr.ContainsKey(fileTemp.file_name))
                             {
                                 if (!checkPhotoUploadedBefore(fileTemp.full_path, GlobalConstFile.Flickr_User_ID))
                                 {
                                     if (!mainFrm.performQuotaFunc("upload"))
                                     {

                                         mainFrm.updateCurrentUploadingFile(fileTemp.full_path);
                                         returnIdsOfUploaded = flickrUploaderHelper.uploadFLICKRPhoto(fileTemp.file_name, fileTemp.full_path,false,this.fullFolderPathToShow);

                                         if (returnIdsOfUploaded != "")
                                         {
                                             this.Dispatcher.Invoke(new Action(() =>
                                             {
                                                  lbl_showCountStatus.Content = getUploadedPhCount().ToString() + "/" + photoCount_full + " photos & " + getUploadedVdCount().ToString() + "/" + videoCount_full + " videos";
                                              }));
                                             mainFrm.GetTotalBackedUpFiles();
                                            if (!bgw_getAllCountAndUpdate.IsBusy)
                                                 bgw_getAllCountAndUpdate.RunWorkerAsync();
                                         }
                                     }
                                     else
                                     {
                                         GlobalConstFile.ShouldEnable = true;
                                         this.setTickToGreen();
                                         break;
                                     }
                                 }
                             }
                             else
                             {
                                 if (!checkPhotoUploadedBefore(fileTemp.full_path, GlobalConstFile.Flickr_User_ID))
                                 {
                                     if (GlobalConstFile.Flickr_User_ID == "")
                                     {
                                         break;
                                     }
                                     if (!mainFrm.performQuotaFunc("upload"))
                                     {
                                         mainFrm.updateCurrentUploadingFile(fileTemp.full_path);
                                         // Same success rule as above: a non-empty returned text
                                         // triggers the label and count refresh.
                                         returnIdsOfUploaded = flickrUploaderHelper.uploadFLICKRPhoto(fileTemp.file_name, fileTemp.full_path,true,this.fullFolderPathToShow);

                                         if (returnIdsOfUploaded != "")
                                         {
                                             this.Dispatcher.Invoke(new Action(() =>
                                             {
                                                 lbl_showCountStatus.Content = getUploadedPhCount().ToString() + "/" + photoCount_full + " photos & " + getUploadedVdCount().ToString() + "/" + videoCount_full + " videos";
                                             }));
                                             mainFrm.GetTotalBackedUpFiles();
                                            if (!bgw_getAllCountAndUpdate.IsBusy)
                                                 bgw_getAllCountAndUpdate.RunWorkerAsync();
                                         }
                                     }
                                     else
                                     {
                                         GlobalConstFile.ShouldEnable = true;
                                         this.setTickToGreen();
                                         break;
                                     }
                                 }
                             }
                         }
                         catch (Exception ex)
                         {
                             // As in the other loop, the failed file is dropped and the next one
                             // follows.
                             if(GlobalConstFile.ShowCatchException)
                                 MessageBox.Show(ex.ToString());
                             //continue from next file
                         }
                     }
                 }

                 // Reached after every loop exit: an empty list, cancel, stop, missing user id or
                 // a true quota check.
                 GlobalConstFile.ShouldEnable = true;
                 if (!bgw_getAllCountAndUpdate.IsBusy)
                     bgw_getAllCountAndUpdate.RunWorkerAsync();  //to update local count table if something is left behind

                 object objPhoto = null;
                 object objVideo = null;
                 // The same three destination cases as the scan, so the final label matches the
                 // counts the scan would show.
                 if (checkFolderContainsSubFolderAdded(fullFolderPathToShow))
                 {
                     if (DestinationFolderToUpload.ToUpper() == this.selectedFolderName_.ToUpper())
                     {
                         string queryPhotoFinal = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and (DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";
                         string queryVideoFinal = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and (DestinationToUpload='" + DestinationFolderToUpload.Replace("'","''")+ "'";

                         DataTable dt = this.getSubFoldersList(fullFolderPathToShow);
                         if (dt.Rows.Count > 0)
                         {

                             for (int i = 0; i < dt.Rows.Count; i++)
                             {
                                 try
                                 {
                                     string foldername = dt.Rows[i]["fullPathSubFolder"].ToString().Split(Path.DirectorySeparatorChar).Last();
                                     queryPhotoFinal = queryPhotoFinal + " or DestinationToUpload='" + foldername.Replace("'", "''") + "'";
                                     queryVideoFinal = queryVideoFinal + " or DestinationToUpload='" + foldername.Replace("'", "''") + "'";
                                 }
                                 catch (Exception ex)
                                 {
                                     if(GlobalConstFile.ShowCatchException)
                                         MessageBox.Show(ex.ToString());
                                 }
                             }

                             queryPhotoFinal = queryPhotoFinal + ")";
                             queryVideoFinal = queryVideoFinal + ")";
                         }
                         else
                         {
                             queryPhotoFinal = queryPhotoFinal + ")";
                             queryVideoFinal = queryVideoFinal + ")";
                         }
                         objPhoto = pbmSqliteHelper.scalarQuery(queryPhotoFinal);
                         objVideo = pbmSqliteHelper.scalarQuery(queryVideoFinal);


                     }
                     else if (DestinationFolderToUpload.ToUpper() != this.selectedFolderName_.ToUpper())
                     {
                         string queryPhoto = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='"+ DestinationFolderToUpload.Replace("'","''") +"'";
                         objPhoto = pbmSqliteHelper.scalarQuery(queryPhoto);

                         string queryVideo = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='"+ DestinationFolderToUpload.Replace("'","''") +"'";
                         objVideo = pbmSqliteHelper.scalarQuery(queryVideo);
                     }
                 }
                 else
                 {
                     string queryPhoto = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='"+ DestinationFolderToUpload.Replace("'","''")+ "'";
                     objPhoto = pbmSqliteHelper.scalarQuery(queryPhoto);

                     string queryVideo = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and photoId <>'' and photosetId<>'' and folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "' and userId='"+GlobalConstFile.Flickr_User_ID+"' and DestinationToUpload='"+ DestinationFolderToUpload.Replace("'","''") +"'";
                     objVideo = pbmSqliteHelper.scalarQuery(queryVideo);
                 }


                 // Convert.ToInt32 turns a null result into 0, so a failed count shows "0/12
                 // photos" rather than throwing.
                 this.Dispatcher.Invoke(new Action(() =>
                 {
                     lbl_showCountStatus.Content = Convert.ToInt32(objPhoto) + "/" + photoCount_full + " photos & " + Convert.ToInt32(objVideo) + "/" + videoCount_full + " videos";
                 }));
             }
             catch (Exception ex)
             {
                if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }

         }

         /// <summary>
         /// Counts uploaded photos over all folders of this app user, with no folder or destination
         /// filter; a null result or a failed query gives 0.
         /// </summary>
         public int GetPhotosUploadedCount()
         {
             try
             {
                 string query = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='photo' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                 object field = pbmSqliteHelper.scalarQuery(query);
                 if (field != null)
                 {
                     return Convert.ToInt32(field);
                 }
                 else
                     return 0;
             }
             catch (Exception ex)
             {
                 return 0;
             }
         }

         /// <summary>
         /// Video counterpart of GetPhotosUploadedCount with the same 0 on null or failure.
         /// </summary>
         public int GetVideosUploadedCount()
         {
             try
             {
                 string query = "select count(filePath) from uploadStatus where uploaded='1' and photoOrVideo='video' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                 object field = pbmSqliteHelper.scalarQuery(query);
                 if (field != null)
                 {
                     return Convert.ToInt32(field);
                 }
                 else
                     return 0;
             }
             catch (Exception ex)
             {
                 return 0;
             }
         }

         /// <summary>
         /// Goes through Dispatcher.Invoke, so it can be called from the upload worker thread as
         /// well as from the UI thread.
         /// </summary>
         public void setTickToGreen()
         {
             this.Dispatcher.Invoke(new Action(() =>
             {
                 this.img_greenTick.Visibility = Visibility.Visible;
                 this.img_greenTick.Source = new BitmapImage(new Uri("pack://application:,,,/Soltetix;component/Images/green-tick.png"));
             }));
         }

         /// <summary>
         /// Runs after every upload run, however it ended, on the thread that started the worker.
         /// It logs the end, takes the worker out of the shared list, shows the tick, and lets the
         /// main window refresh its upload button and album list.
         /// </summary>
         private void bgw_UploadToFlickrEachFolder_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
         {
             if (!bgw_putIntoLogEntries.IsBusy)
                 bgw_putIntoLogEntries.RunWorkerAsync(GlobalConstFile.FlickrUploader_UserEmail + " bgw_uploadCompleted " + DateTime.Now);

             System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
             // sender is the upload worker, the one that the scan added to GlobalConstFile.bgws.
             GlobalConstFile.bgws.Remove(worker);

             setTickToGreen();

             mainFrm.setUploadButton();
             mainFrm.loadFlickrAlbum_ToChoose();
         }

         /// <summary>
         /// Reads the isPaused flag for this folder row. Only text "FALSE" in any case gives false;
         /// if the query yields null, ToString throws and the catch also returns false.
         /// </summary>
         public bool checkFolderIsPaused(string folderName, string folderFullPath)
         {
             try
             {
                 string query = "select isPaused from folderAndAccountInfo where folderOrUserName='" + folderName.Replace("'","''")+ "' and folderFullPath='" + folderFullPath.Replace("'","''") + "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                 object field = pbmSqliteHelper.scalarQuery(query);
                 if (field.ToString().ToUpper() == "FALSE")
                 {
                     return false;
                 }
                 else
                     return true;
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
                 return false;
             }
         }

         /// <summary>
         /// Opens the visibility settings of this folder as a modal dialog owned by the main
         /// window.
         /// </summary>
         private void img_ShowVisibility_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             try
             {

                 folderVisibility popUpWindow = new folderVisibility(fullFolderPathToShow);
                 popUpWindow.Owner = mainFrm;
                 popUpWindow.ShowDialog();
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }

         /// <summary>
         /// Refuses while this tile's upload worker is busy; otherwise it asks for confirmation,
         /// and No returns at once.
         /// </summary>
         private void img_BackUpAgain_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             try
             {
                 if (bgw_UploadToFlickrEachFolder.IsBusy)
                 {
                     System.Windows.MessageBox.Show("Upload is running", "Uploading",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                     return;
                 }

                 MessageBoxResult resultBx = MessageBox.Show("DravoTia will upload all photos (and or videos) from this folder from start." +
                     "Do you still want to Proceed?", "Backup Again", MessageBoxButton.YesNo, MessageBoxImage.None);
                 if (resultBx == MessageBoxResult.Yes)
                 {
                 }
                 else
                 {
                     return;
                 }
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }

         /// <summary>
         /// Toggles pause and resume by comparing the icon's source text with the pause image URI,
         /// so the icon is the only record of the state in this class. Either branch builds an
         /// isPaused update, and it is run after the if.
         /// </summary>
         private void img_PausePlay_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             string query = "";
             try
             {
                 // Pause icon shown means the upload is running: switch to the play icon, store
                 // isPaused=1 and hold the loop.
                 if (img_PausePlay.Source.ToString() == "pack://application:,,,/Soltetix;component/Images/pauseP.png")
                 {
                     this.img_PausePlay.Source = new BitmapImage(new Uri("pack://application:,,,/Soltetix;component/Images/play.png"));

                     query = "update folderAndAccountInfo set isPaused=1 where folderOrUserName='" + selectedFolderName_.Replace("'", "''") + "' and folderFullPath='" + fullFolderPathToShow.Replace("'", "''") + "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                     this.Dispatcher.Invoke(new Action(() =>
                     {
                     lbl_showCountStatus.Content = "Upload is paused.";
                              img_PausePlay.ToolTip = "Click to Resume upload.";
                              // Stops the progress animation while paused.
                              progressBarP.IsIndeterminate = false;
                     }));
                     // PauseWorker resets this tile's _busy event, so its upload loop holds
                     // before the next file until StartWorker sets it again.
                     PauseWorker();
                 }
                 else if (img_PausePlay.Source.ToString() == "pack://application:,,,/Soltetix;component/Images/play.png")
                 {
                     // Play icon shown means paused: switch back, store isPaused=0 and release the
                     // loop.
                     this.img_PausePlay.Source = new BitmapImage(new Uri("pack://application:,,,/Soltetix;component/Images/pauseP.png"));
                     img_PausePlay.ToolTip = "Click to Pause upload.";
                     progressBarP.IsIndeterminate = true;
                     query = "update folderAndAccountInfo set isPaused=0 where folderOrUserName='" + selectedFolderName_.Replace("'", "''") + "' and folderFullPath='" + fullFolderPathToShow.Replace("'", "''") + "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";


                     // Releases a paused loop first. The rescan then starts a new upload only if
                     // the upload worker is idle and the tile's source is "UPLOAD".
                     StartWorker();
                     
                     if (!bgw_getFilesFromFolder.IsBusy)
                         bgw_getFilesFromFolder.RunWorkerAsync();
                 }
                 // The flag is written after the UI change, so a failed update leaves the icon
                 // changed but the stored flag unchanged.
                 pbmSqliteHelper.insertDeleteUpdateQuery(query);
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }

         /// <summary>
         /// Rescans so the tile picks up changes in the folder or its sub-folders; it refuses while
         /// the upload worker is busy. The scan does not read its "byicon" argument.
         /// </summary>
         private void img_ShowSubFolders_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             try
             {
                 if (bgw_UploadToFlickrEachFolder.IsBusy)
                 {
                     System.Windows.MessageBox.Show("Upload is running", "Uploading",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                     return; 
                 }
                 if (!bgw_getFilesFromFolder.IsBusy)
                     bgw_getFilesFromFolder.RunWorkerAsync("byicon");
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }

         /// <summary>
         /// Stores the folder's top-level sub-directories in a global array and then opens the
         /// sub-folder tree dialog on this path, modal and owned by the main window. A failure,
         /// such as a missing folder, shows the full exception or a short message depending on
         /// ShowCatchException.
         /// </summary>
         public void showSubFolderTreeStructure()
         {
             try
             {
                 GlobalConstFile.directoriesArrayInGlobal = Directory.GetDirectories(fullFolderPathToShow);
                 subFolderTree popUpWindow = new subFolderTree(fullFolderPathToShow);
                 popUpWindow.Owner = mainFrm;
                 popUpWindow.ShowDialog();
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
                 else
                     MessageBox.Show("Sub-folders could not be added: " + ex.Message, "Add sub-folders", MessageBoxButton.OK, MessageBoxImage.Error);
             }
         }

         /// <summary>
         /// Removes this folder after confirmation. An upload that is running and not paused (pause
         /// icon shown) blocks removal; a paused one does not.
         /// </summary>
         private void img_removeFolder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             try
             {

                 if (!bgw_putIntoLogEntries.IsBusy)
                     bgw_putIntoLogEntries.RunWorkerAsync(GlobalConstFile.FlickrUploader_UserEmail + "  Remove folder clicked " + DateTime.Now);

                 if (bgw_UploadToFlickrEachFolder.IsBusy)
                 {
                     if (img_PausePlay.Source.ToString() == "pack://application:,,,/Soltetix;component/Images/pauseP.png")
                     {
                         System.Windows.MessageBox.Show("Upload is running. Kindly Pause this upload and then remove", "Uploading",
                                        MessageBoxButton.OK, MessageBoxImage.Information);
                         return;
                     }
                 }

                 MessageBoxResult result =
                    MessageBox.Show("Do you want to remove <" + selectedFolderName_ + "> folder", "Remove",
                                       MessageBoxButton.YesNo, MessageBoxImage.Question);
                 if (result == MessageBoxResult.Yes)
                 {
                     if (!bgw_putIntoLogEntries.IsBusy)
                         bgw_putIntoLogEntries.RunWorkerAsync(GlobalConstFile.FlickrUploader_UserEmail + "  folder removed " + DateTime.Now);

                     // Matches on name, path and user; only exactly one deleted row makes the main
                     // window rebuild its folder list, and zero or several rows leave the tiles
                     // unchanged.
                     string query = "delete from folderAndAccountInfo where folderOrUserName='" + selectedFolderName_.Replace("'", "''") + "' and folderFullPath='" + fullFolderPathToShow.Replace("'", "''") + "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                     int deletedRows = pbmSqliteHelper.insertDeleteUpdateQuery(query);
                     if (deletedRows == 1)
                     {
                         mainFrm.GetAddedFolders_exist("folder");
                         GlobalConstFile.ShouldEnable = true;
                     }
                 }
                 else
                 {
                     return;
                 }
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }

         /// <summary>
         /// Process.Start with a directory path hands it to the Windows shell, which opens the
         /// folder.
         /// </summary>
         private void lbl_folderName_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             try
             {
                 System.Diagnostics.Process.Start(fullFolderPathToShow);
             }
             catch (Exception ex)
             {
                 if(GlobalConstFile.ShowCatchException)
                     MessageBox.Show(ex.ToString());
             }
         }

         /// <summary>
         /// After a Yes, every top-level sub-directory is passed to the main window's LoadSubDirs
         /// with a shared list that starts with this folder's path; then the sub-folder flag is
         /// stored and the main window rebuilds its folder tiles. Failures are always shown to the
         /// user here.
         /// </summary>
         private void img_addSubFolders_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             try
             {
                 MessageBoxResult m = MessageBox.Show("Would you like to add sub-folders too for the upload?", "Add sub-folders",
                          MessageBoxButton.YesNo, MessageBoxImage.Question);

                 if (m == MessageBoxResult.Yes)
                 {
                     List<string> listSubFolders = new List<string>();
                     listSubFolders.Add(fullFolderPathToShow);
                     string[] dirs = Directory.GetDirectories(fullFolderPathToShow);
                     foreach (string dir in dirs)
                     {
                         mainFrm.LoadSubDirs(dir, listSubFolders, fullFolderPathToShow);
                     }
                     updateSubFolderTerm();
                     mainFrm.GetAddedFolders_exist("folder");
                 }
             }
             catch (Exception ex)
             {
                 MessageBox.Show("Sub-folders could not be added: " + ex.Message, "Add sub-folders", MessageBoxButton.OK, MessageBoxImage.Error);
             }
         }

         /// <summary>
         /// Sets uploadSubFolder=1 on every row with this path for the user, so
         /// checkFolderContainsSubFolderAdded now returns true, since "1" is not "FALSE".
         /// </summary>
         private void updateSubFolderTerm()
         {
             try
             {
                 string query = "Update folderAndAccountInfo set uploadSubFolder=1 where folderFullPath='" + this.fullFolderPathToShow.Replace("'","''")+ "' and appUserEmail='" + GlobalConstFile.FlickrUploader_UserEmail + "'";
                 pbmSqliteHelper.insertDeleteUpdateQuery(query);
             }
             catch (Exception ex)
             {
                 MessageBox.Show("Sub-folders could not be added: " + ex.Message, "Add sub-folders", MessageBoxButton.OK, MessageBoxImage.Error);
             }
         }

         /// <summary>
         /// Opens the destination window for this folder as a modal dialog; any exception is
         /// ignored. DestinationFolderToUpload is assigned only in the constructor, so this tile
         /// keeps its current destination.
         /// </summary>
         private void img_settings_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
         {
             try
             {
                 DestinationWindow destinationW = new DestinationWindow(selectedFolderName_, fullFolderPathToShow,mainFrm);
                 destinationW.ShowDialog();
             }
             catch (Exception ex)
             {
             }
         }

     }
 }
