using System.Windows;

namespace TorroNix.Views
{
    /// <summary>The start window: the product and what the start is doing.</summary>
    internal partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
            product.Text = MelnoTec.Common.UtilityFunctions.ApplicationProduct ?? "MelveVo";
        }

        /// <summary>Shows the step; value 0..1 fills the bar, a negative value keeps it running.</summary>
        public void SetStatus(double value, string text)
        {
            status.Text = text;
            progress.IsIndeterminate = value < 0;
            if (value >= 0)
                progress.Value = value * 100;
        }
    }
}
