/*
 * Abstract base for menu view models, each supplying a string identifier.
 */
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    abstract class MenuModelBase : ViewModelBase
    {
        public abstract string Id { get; }
    }
}
