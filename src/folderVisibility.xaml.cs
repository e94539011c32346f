using System.Windows;

namespace FlickrUploader
{
    /// <summary>
    /// The window that a tile's visibility handler opens for a folder.
    /// </summary>
    public partial class folderVisibility : Window
    {
        public folderVisibility(string fullPath)
        {
            InitializeComponent();
            Title = fullPath;
        }
    }
}
