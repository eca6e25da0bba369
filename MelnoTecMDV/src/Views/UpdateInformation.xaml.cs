namespace TorroNix.Views
{
    using DevExpress.Xpf.Core;

    /// <summary>
    /// AboutBox for Show the About Dialog
    /// </summary>
    public partial class AboutBox : ThemedWindow
    {
        /// <summary>
        /// Initialize new About Box
        /// </summary>
        public AboutBox()
        {
            this.InitializeComponent();
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => Close();

        /// <summary>
        /// Called when [stylesheet load].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TheArtOfDev.HtmlRenderer.WPF.RoutedEvenArgs{TheArtOfDev.HtmlRenderer.Core.Entities.HtmlStylesheetLoadEventArgs}"/> instance containing the event data.</param>
        private void OnStylesheetLoad(object sender, TheArtOfDev.HtmlRenderer.WPF.RoutedEvenArgs<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlStylesheetLoadEventArgs> e)
        {
            // Only a stylesheet requested as "win" is replaced by the application stylesheet.
            // Other sources are left to the renderer.
            if (e.Data?.Src?.Equals("win") ?? false)
            {
                e.Data.SetStyleSheet = HtmlBridge.StyleSheet;
                e.Handled = true;
            }
        }
    }
}
