// Stand-in for the Awesomium browser engine (not served): a plain WPF control that hosts WPF's own
// WebBrowser, navigates to Source and raises LoadingFrameComplete with the URL of each page that
// finished loading.
using System;
using System.Windows.Controls;

namespace Awesomium.Core
{
    public class FrameEventArgs : EventArgs
    {
        public Uri Url { get; private set; }

        public FrameEventArgs(Uri url)
        {
            Url = url;
        }
    }
}

namespace Awesomium.Windows.Controls
{
    public class WebControl : ContentControl
    {
        private readonly WebBrowser browser = new WebBrowser();

        public event EventHandler<Awesomium.Core.FrameEventArgs> LoadingFrameComplete;

        public WebControl()
        {
            Content = browser;
            browser.LoadCompleted += (sender, e) => LoadingFrameComplete?.Invoke(this, new Awesomium.Core.FrameEventArgs(e.Uri));
        }

        public Uri Source
        {
            get { return browser.Source; }
            set { browser.Navigate(value); }
        }
    }
}
