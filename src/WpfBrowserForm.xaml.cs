/*
 * Runs Flickr sign-in in an embedded Awesomium browser. FlickrAuthentication clears cookies, gets
 * a frob and opens the authorization page. When a frame finishes loading at the auth address, the
 * load handler trades the frob for a token through AuthGetToken. It then stores the user id, token
 * and name in GlobalConstFile, records the account, updates the main window and closes.
 * FlickrAuthentication must run before that handler fires, because the frob is kept in a field
 * shared between them.
 */
using Awesomium.Windows.Controls;
using FlickrNet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;
using Newtonsoft.Json;
using FlickrUploader;
using Newtonsoft.Json.Linq;

namespace FlickrUploader
{
    /// <summary>
    /// Interaction logic for WpfBrowserForm.xaml
    /// </summary>
    public partial class WpfBrowserForm : Window
    {
        /// <summary>
        /// Passed to InternetSetOption with a null handle to end the WinINet session, which drops
        /// its session cookies.
        /// </summary>
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);
        
        /// <summary>
        /// Empty until FlickrAuthentication fetches a frob; the load handler later sends this value
        /// to AuthGetToken.
        /// </summary>
        private string tempFlickrFrob = "";
        /// <summary>
        /// Compared without regard to case against "NEW" and "OLD". Any other value skips the main
        /// window list update, but albums are still reloaded.
        /// </summary>
        private string callingWindowP = "";
        private MainWindow mainFrm;
        public WpfBrowserForm(MainWindow mainLoc, string callingWindowL)
        {
            InitializeComponent();
            this.mainFrm = mainLoc;
            this.callingWindowP = callingWindowL;
        }


        public void FlickrAuthentication()
        {

            try
            {
                
                // Every file in the user's Cookies folder is deleted. Each delete has its own
                // catch, so one locked file does not stop the others or the sign-in.
                string[] cookieFiles = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Cookies));
                foreach (string cookie in cookieFiles)
                {
                    try
                    {
                        File.Delete(cookie);
                    }
                    catch (Exception e)
                    {
                        if (GlobalConstFile.ShowCatchException)
                            System.Windows.MessageBox.Show(e.ToString());
                    }

                }
                InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
                grid_AwsmBrowser.Visibility = System.Windows.Visibility.Visible;
                // The authorization URL asks for Delete level permission and carries the frob that
                // the token exchange needs later.
                tempFlickrFrob = GlobalConstFile.myFlickr.AuthGetFrob();
                string sURL = GlobalConstFile.myFlickr.AuthCalcUrl(tempFlickrFrob, AuthLevel.Delete);
                this.Title = "Flickr Authentication";
                // Setting Source starts the navigation that
                // webBrowser_Awesomium_LoadingFrameComplete watches.
                webBrowser_Awesomium.Source = new Uri(sURL);

             
            }
            catch (Exception ex)
            {
                if (GlobalConstFile.ShowCatchException)
                    System.Windows.MessageBox.Show(ex.ToString());
                else
                    System.Windows.MessageBox.Show("Flickr sign-in could not start: " + ex.Message, "Flickr Authentication", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
        /// <summary>
        /// Reaches the private COM browser field of the WPF WebBrowser by reflection and sets its
        /// Silent property. Does nothing if the field is missing or not yet created.
        /// </summary>
        private void SuppressScriptErrors(System.Windows.Controls.WebBrowser wb, bool Hide)
        {
            FieldInfo fiComWebBrowser = typeof(System.Windows.Controls.WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser != null)
            {
                object objComWebBrowser = fiComWebBrowser.GetValue(wb);
                if (objComWebBrowser != null)
                {
                    objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { Hide });
                }
            }
        }
     

        
        /// <summary>
        /// Returns [nsid, token, username] in that order, and the load handler reads the array by
        /// those positions. The URL is built and signed only when a shared secret is set; with an
        /// empty secret, url stays null and the request line throws.
        /// </summary>
        public string[] AuthGetToken(string frob)
        {
            Dictionary<string,string> args =new Dictionary<string,string>();
            args.Add("method", "flickr.auth.getToken");
            args.Add("frob", frob);
            args["api_key"] =GlobalConstFile.flickr_ApiKey;
            Uri url = null;
            if (!String.IsNullOrEmpty(GlobalConstFile.flickr_SharedSecret))
            {
                url = flickrUploaderHelper.CalculateUri(args, true);
            }
          

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.ToString());

            string responseStr = string.Empty;
            // Get the response.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                responseStr = reader.ReadToEnd();
            }

            // The XML reply is turned into JSON, where XML attributes become keys with an "@"
            // prefix, such as rsp.auth.user.@nsid. A reply without an auth element leaves a null
            // along the path, so the indexing throws, and the caller catches it.
            XmlDocument xmlResponse = new XmlDocument();
            xmlResponse.LoadXml(responseStr);

            string jsonText = JsonConvert.SerializeXmlNode(xmlResponse);
            JObject jsonObject = JObject.Parse(jsonText);
            string[] tokenInfo =new string[3] ;
            tokenInfo[0] = jsonObject["rsp"]["auth"]["user"]["@nsid"].ToString();
            tokenInfo[1] = jsonObject["rsp"]["auth"]["token"].ToString();
            tokenInfo[2] = jsonObject["rsp"]["auth"]["user"]["@username"].ToString();
            return tokenInfo;
        }
        

        private void webBrowser_Awesomium_LoadingFrameComplete(object sender, Awesomium.Core.FrameEventArgs e)
        {

            try
            {
                // URLs are compared after upper-casing, so case differences in the loaded address
                // do not matter. The site root matches but does nothing.
                string str = e.Url.ToString();
                if (str.ToUpper().Equals("http://www.flickr.com/".ToUpper()))
                {

                }
                else if (str.ToUpper().Equals("https://www.flickr.com/services/auth/".ToUpper()) || str.ToUpper().Equals("http://www.flickr.com/services/auth/".ToUpper()) || str.ToUpper().Equals("http://www.dravotia.com".ToUpper()))
                {
                    // The frob must still be the one from FlickrAuthentication; this call makes a
                    // blocking web request during the load event.
                    string[] tokenInfo = AuthGetToken(tempFlickrFrob);
                    GlobalConstFile.Flickr_User_ID = tokenInfo[0];
                    GlobalConstFile.Flickr_User_Token = tokenInfo[1];
                    GlobalConstFile.Flickr_User_Name = tokenInfo[2];

                   

                    // Duplicates are found by Flickr user id, so signing in again with an added
                    // account only shows a notice.
                    Boolean accountAlreadyExist = GlobalConstFile.checkFolderOrAccountExist("", "account", GlobalConstFile.Flickr_User_ID);
                    if (!accountAlreadyExist)
                    {
                        GlobalConstFile.addFolderOrAccountDetailsIntoDB("account", GlobalConstFile.Flickr_User_Name, "", GlobalConstFile.Flickr_User_ID,GlobalConstFile.Flickr_User_Token, false);
                        // The new token becomes the active one on the shared Flickr object before
                        // the database and main window updates.
                        GlobalConstFile.myFlickr.AuthToken = GlobalConstFile.Flickr_User_Token;

                        GlobalConstFile.updateAccountInfoInMainDB(GlobalConstFile.FlickrUploader_UserEmail, GlobalConstFile.Flickr_User_Name, GlobalConstFile.Flickr_User_ID);
                        GlobalConstFile.NurturePush(GlobalConstFile.FlickrUploader_UserEmail, GlobalConstFile.tag_accountConnected);
                        if (callingWindowP.ToUpper() == "NEW")
                        {
                            mainFrm.AddNewAccountToList(tokenInfo[2], "NEW");
                            mainFrm.GetAddedFolders_exist("folder");
                        }
                        else if (callingWindowP.ToUpper() == "OLD")
                        {
                            mainFrm.AddNewAccountToList(tokenInfo[2], "OLD");
                            mainFrm.GetAddedFolders_exist("folder");
                        }
                        
                        // Runs for new accounts whatever the calling mode, after any list update.
                        mainFrm.loadFlickrAlbum_ToChoose();

                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Account already added.", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    // Reached after a new or duplicate account; exceptions before this point skip
                    // it and leave the window open.
                    Close();
                   
                }


            }
            catch (Exception ex)
            {
                // Shows the full exception when ShowCatchException is set, otherwise a short
                // message.
                if (GlobalConstFile.ShowCatchException)
                    System.Windows.MessageBox.Show(ex.ToString());
                else
                    System.Windows.MessageBox.Show("The account could not be connected: " + ex.Message, "Flickr Authentication", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

    }
}
