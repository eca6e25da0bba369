using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelnoTec.Common;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Asks for one file extension of the prefer-open list (written with its leading dot, lower case); an empty one
    /// or one of ForbiddenExtensions is refused.
    /// </summary>
    public partial class EditFileType : Window
    {
        public EditFileType()
        {
            InitializeComponent();
        }

        /// <summary>Extensions the list already has.</summary>
        public IEnumerable<string> ForbiddenExtensions { get; set; } = Enumerable.Empty<string>();

        public string Extension
        {
            get => (string)GetValue(ExtensionProperty);
            set => SetValue(ExtensionProperty, value);
        }

        public static readonly DependencyProperty ExtensionProperty = DependencyProperty.Register(nameof(Extension), typeof(string), typeof(EditFileType));

        /// <summary>The extension as the list keeps it: ".ext", lower case.</summary>
        public string GetExtension()
        {
            var ext = (Extension ?? string.Empty).Trim().ToLowerInvariant();
            return ext.Length == 0 || ext.StartsWith(".") ? ext : "." + ext;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var ext = GetExtension();
            if (ext.Length <= 1)
                errorText.Text = tr._("Bitte geben Sie eine Dateierweiterung ein.");
            else if (ForbiddenExtensions.Any(a => string.Equals(a, ext, StringComparison.OrdinalIgnoreCase)))
                errorText.Text = tr._("Die Dateierweiterung \"{0}\" ist bereits in der Liste.", ext);
            else
                DialogResult = true;
        }
    }
}
