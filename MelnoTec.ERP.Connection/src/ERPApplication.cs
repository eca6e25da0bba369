/*
 * Describes an application as a bindable IERPEntity with a non-nullable Id and Timestamp, a root
 * ERPViewGroup, free-form configuration strings, and a menu typed as an array of IERPMenu.
 */
using MelnoTec.Common.Dynamic;

namespace MelnoTec.ERP.Connection
{
    public class ERPApplication : BindableClass, IERPEntity
    {
        public int Id {get {return GetProperty<int>();} set {SetProperty(value);}}
        public System.DateTime Timestamp {get {return GetProperty<System.DateTime>();} set {SetProperty(value);}}
        public string Name {get {return GetProperty<string>();} set {SetProperty(value);}}
        public string DisplayName {get {return GetProperty<string>();} set {SetProperty(value);}}
        public ERPViewGroup RootViewGroup {get {return GetProperty<ERPViewGroup>();} set {SetProperty(value);}}
        public string ExtendedConfiguration {get {return GetProperty<string>();} set {SetProperty(value);}}
        public string UserConfiguration {get {return GetProperty<string>();} set {SetProperty(value);}}
        /// <summary>
        /// The elements are interface-typed, so any IERPMenu implementation can appear in the menu.
        /// </summary>
        public IERPMenu[] Menu {get {return GetProperty<IERPMenu[]>();} set {SetProperty(value);}}
    }
}
