using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
    /// <summary>
    ///     Interaction logic for AdditionalConfigResources.xaml
    /// </summary>
    public partial class AdditionalConfigResources : ResourceDictionary
    {
        /// <summary>
        /// Code-behind for the resource dictionary; the markup defines its content.
        /// </summary>
        public AdditionalConfigResources()
        {
        }
    }
}
