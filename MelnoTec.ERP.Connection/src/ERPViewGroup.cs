/*
 * Describes one view group as a bindable IERPEntity. Id and Timestamp are required, while
 * ApplicationId, ParentId and ViewId are nullable ids that can be absent, which stays distinct
 * from 0.
 */
using MelnoTec.Common.Dynamic;

namespace MelnoTec.ERP.Connection
{
    public class ERPViewGroup : BindableClass, IERPEntity
    {
        public int Id {get {return GetProperty<int>();} set {SetProperty(value);}}
        public System.DateTime Timestamp {get {return GetProperty<System.DateTime>();} set {SetProperty(value);}}
        public int? ApplicationId {get {return GetProperty<int?>();} set {SetProperty(value);}}
        public int? ParentId {get {return GetProperty<int?>();} set {SetProperty(value);}}
        public string DisplayName {get {return GetProperty<string>();} set {SetProperty(value);}}
        public int? ViewId {get {return GetProperty<int?>();} set {SetProperty(value);}}
        public string IconName {get {return GetProperty<string>();} set {SetProperty(value);}}
        public string ExtendedConfiguration {get {return GetProperty<string>();} set {SetProperty(value);}}
        /// <summary>
        /// Has three states: true, false, or null when no value has been set.
        /// </summary>
        public bool? HasChildViewGroups {get {return GetProperty<bool?>();} set {SetProperty(value);}}
        public ERPViewFlags Flags {get {return GetProperty<ERPViewFlags>();} set {SetProperty(value);}}
    }
}
