/*
 * Shows an about dialog whose window icon comes from an embedded PNG resource and whose text gives
 * the supplied version and the process bitness.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace AccessSidebar
{
    public partial class AboutWindow : Window
    {
        public AboutWindow(string theme, string version)
        {
            InitializeComponent();

            using (var iconStream = typeof(AboutWindow).Assembly.GetManifestResourceStream("DaldaNix.IconPng"))
            {
                // OnLoad decodes all pixels now, so the image stays usable after the stream is
                // disposed.
                var iconFrame = BitmapFrame.Create(iconStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                iconFrame.Freeze();
                Icon = iconFrame;
            }

            // IntPtr.Size is 4 or 8 bytes, so this shows "32-bits" or "64-bits".
            VersionText.Text = "Version " + version + "  ·  " + (IntPtr.Size * 8) + "-bits";
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
