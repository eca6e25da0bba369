/*
 * Keeps the clipboard exporter's one extra setting, the separator, as JSON in the export
 * configuration, and provides a WPF control and view model to edit it. SetData loads the JSON and
 * shows the separator with escape sequences masked, and GetData unmasks the edited text and
 * serializes it back. HasChanged compares the edited text against the value SetData loaded.
 */
using MelnoTec.ERP.Connection;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Mvvm;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ClipboardExport
{
    /// <summary>
    /// JSON shape stored in AdditioanlConfigJson; ClipboardExporter deserializes the same class.
    /// </summary>
    class ClipboardAdditionalConfig
    {
        public string Separator;
    }

    /// <summary>
    /// Логика взаимодействия для ClipboardAdditionalConfigControl.xaml
    /// </summary>
    public partial class ClipboardAdditionalConfigControl : UserControl
    {
        public ClipboardAdditionalConfigControl()
        {
            InitializeComponent();
        }
    }

    class ClipboardAdditionalConfigModel : ViewModelBase, IAdditionalExportConfigModel
    {
        private string m_initSeparator;

        public bool HasChanged
        {
            // Compares with the masked value captured in SetData, so it only makes sense after
            // SetData has run.
            get { return Separator != m_initSeparator; }
        } 
        public string GetData()
        {
            return JsonConvert.SerializeObject(new ClipboardAdditionalConfig
            { 
                Separator = UnmaskText(Separator),
            });
        }

        public void SetData(MgmtExportConfiguration config, MgmtEditExportConfigModel parent)
        {
            Parent = parent;
            ClipboardAdditionalConfig ac = null;
            var json = config.AdditioanlConfigJson;
            // Empty or unparsable JSON falls back to a new config whose Separator is null; parse
            // errors are logged, not thrown.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    ac = JsonConvert.DeserializeObject<ClipboardAdditionalConfig>(json);
                }
                catch (System.Exception e)
                {
                    Logging.WriteException(e);
                }
            }
            if (ac == null)
            {
                ac = new ClipboardAdditionalConfig();
            }
            m_initSeparator = MaskText(ac.Separator);
            // A null separator leaves the Separator property untouched. Otherwise editing starts
            // equal to the initial value, so HasChanged is false until the user edits.
            if (m_initSeparator!=null)
            {
                Separator = string.Copy(m_initSeparator);
            }
            
        }

        public string Separator
        {
            get { return GetValue<string>("Separator"); }
            set { SetValue(value, "Separator"); }
        }

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        public  MgmtEditExportConfigModel Parent
        {
            get { return GetValue<MgmtEditExportConfigModel>("Parent"); }
            set { SetValue(value, "Parent"); }
        }

        private string MaskText(string text)
        {
            // ReSharper disable once StringLiteralTypo
            return text?.Replace(@"\n", @"$n$").Replace(@"\t",@"$t$").Replace(@"\\",@"$\");
        }

        private string UnmaskText(string text)
        {
            // ReSharper disable once StringLiteralTypo
            return text?.Replace(@"$n$", @"\n").Replace(@"$t$", @"\t").Replace(@"$\", @"\\");
        }
    }
}
