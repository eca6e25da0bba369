using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;

namespace TorroNix.Views
{
    /// <summary>
    /// A help window showing an HTML page kept as a resource of the client (HTMLResourceName: the end of
    /// the manifest resource's name). A page that is not among the resources leaves the window empty.
    /// </summary>
    internal class ShowHtml : Window
    {
        private readonly WebBrowser m_Browser = new WebBrowser();

        public ShowHtml()
        {
            Width = 600;
            Height = 480;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = m_Browser;
            Loaded += (s, e) => ShowPage();
        }

        public string HTMLResourceName { get; set; }

        private void ShowPage()
        {
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                var name = string.IsNullOrEmpty(HTMLResourceName) ? null
                    : assembly.GetManifestResourceNames().FirstOrDefault(a => a.EndsWith(HTMLResourceName, StringComparison.OrdinalIgnoreCase));
                if (name == null)
                {
                    Logging.WriteError("Help page not found: " + HTMLResourceName);
                    return;
                }
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                    m_Browser.NavigateToString(reader.ReadToEnd());
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
    }
}
