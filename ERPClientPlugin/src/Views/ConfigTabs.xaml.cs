/*
 * Tab host control with two bindable properties that let the containing view customise its
 * content. MainConfigTemplate is found by ConfigTabSelector through a visual-tree search and
 * replaces the MainTemplate resource for main and headerless tab content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaktionslogik für ConfigTabs.xaml
    /// </summary>
    public partial class ConfigTabs : UserControl
    {
        public ConfigTabs()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null by default, in which case ConfigTabSelector falls back to the MainTemplate
        /// resource.
        /// </summary>
        public static readonly DependencyProperty MainConfigTemplateProperty
            = DependencyProperty.Register("MainConfigTemplate", typeof(DataTemplate),
                typeof(ConfigTabs), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Null by default; set from XAML like MainConfigTemplate.
        /// </summary>
        public static readonly DependencyProperty TabContentGridStyleProperty
            = DependencyProperty.Register("TabContentGridStyle", typeof(Style),
                typeof(ConfigTabs), new FrameworkPropertyMetadata(null));

        public DataTemplate MainConfigTemplate
        {
            get => (DataTemplate)GetValue(MainConfigTemplateProperty);
            set => SetValue(MainConfigTemplateProperty, value);
        }

        public Style TabContentGridStyle
        {
            get => (Style)GetValue(TabContentGridStyleProperty);
            set => SetValue(TabContentGridStyleProperty, value);
        }
    } //class
} //namespace
