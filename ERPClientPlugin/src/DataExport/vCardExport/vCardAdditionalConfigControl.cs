using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;
using System;
using System.Windows.Controls;

using Common = MelnoTec.Common;  


namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.vCardExport
{
    /// <summary>
    /// Serialized as JSON into the export configuration; SingleFile holds an expression string, not
    /// a bool.
    /// </summary>
    class vCardAdditionalConfig
    {
        /// <summary>
        /// use inline formatting or create an extra file
        /// </summary>
        public string SingleFile;
        /// <summary>
        /// Defcalt Constructor
        /// </summary>
        public vCardAdditionalConfig() : this(false.ToString()) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="singleFile">use inline formatting or create an extra file</param>
        public vCardAdditionalConfig(string singleFile)
        {
            SingleFile = singleFile;
        }
    }

    /// <summary>
    /// Logic for vCardAdditionalConfigControl.xaml
    /// </summary>
    public partial class vCardAdditionalConfigControl : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public vCardAdditionalConfigControl( )
        {
            InitializeComponent( );
        }
    }

    class vCardAdditionalConfigModel : AdditionalConfigModelBase
    {
        /// <summary>
        /// initial configuration, set via SetData
        /// </summary>
        private vCardAdditionalConfig m_initConfig;

        /// <summary>
        /// Constructor -> ViewModel for vCardAdditionalConfigControl
        /// </summary>
        public vCardAdditionalConfigModel() { }

        /// <summary>
        /// Checks comparision between the initial configuration and the current data of
        /// vCardAdditionalConfigModel
        /// </summary>
        public override bool HasChanged
        {
            get
            {
                // Without a loaded configuration the model always counts as changed.
                if (m_initConfig == null)
                {
                    return true;
                }
                // The initial value is unmasked before comparison because the property holds the
                // unmasked form.
                return SingleFileExpression != UnmaskExpression(m_initConfig.SingleFile); 
            }
        }

        /// <summary>
        /// Converts Configuration to Json format for Additional Configuration
        /// </summary>
        /// <returns></returns>
        public override string GetData()
        {
            // The expression is masked before storing, which is the form SetData recognises as
            // already migrated.
            return JsonConvert.SerializeObject(new vCardAdditionalConfig(MaskExpression(SingleFileExpression))); 
        }

        /// <summary>
        /// Reads the configuration and fills the viewModel
        /// </summary>
        /// <param name="config">export configuration holding the json string AdditioanlConfigJson</param>
        /// <param name="parent">"Parent View-ViewModel" MgmtEditExportConfigModel</param>
        public override void SetData(MgmtExportConfiguration config, MgmtEditExportConfigModel parent)
        {
            string data = config.AdditioanlConfigJson;
            Parent = parent; 
            vCardAdditionalConfig init = null;
            if (!string.IsNullOrEmpty(data))
            {
                // Unreadable JSON is logged and the default configuration is used instead of
                // failing.
                try
                {
                    init = JsonConvert.DeserializeObject<vCardAdditionalConfig>(data);
                }
                catch (Exception ex)
                {
                    Common.Logging.WriteException(ex);
                }
            }
            if (init == null)
                init = new vCardAdditionalConfig();

            // An unmasked value is treated as an older plain boolean and converted to an
            // expression; empty values are left unchanged.
            if (!string.IsNullOrEmpty(init.SingleFile) && !IsMaskedExpression(init.SingleFile))
            {
                init.SingleFile = MigrateExpression(Common.UtilityFunctions.ToBool(init.SingleFile));
            }

            // The initial configuration keeps the masked form so HasChanged can unmask it for
            // comparison.
            m_initConfig = init; 
            SingleFileExpression = UnmaskExpression(init.SingleFile); 

        }
        /// <summary>
        /// Has datatype string, 
        /// true = use inline formatting
        /// false -> create an extra file
        /// </summary>
        public string SingleFileExpression
        {
            get => GetValue<string>( );
            set => SetValue( value );
        }
    }
}
