/*
 * Describes one scripted function of a schema for display and editing: its name, method,
 * parameters and the action type that triggers it. Setting ActionType fills in a fixed Name for
 * known trigger types and raises change notices for the derived ActionTypeString. NameIsReadOnly
 * tells the view which names the user may not edit. GetActionTypeString maps each type to a
 * translated label and is shared as a static helper.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class ExportedFunction : ViewModelBase
    {

        public ExportedFunction()
        {

        }

        public string Name
        {
            get => this.GetValue<string>();
            set =>this.SetValue(value);
        }

        public string Method
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        public MgmtScriptActionType ActionType
        {
            get => this.GetValue<MgmtScriptActionType>();
            set
            {
                // SetValue returns true only when the value actually changed, so assigning the
                // same type again keeps any name the user typed.
                if(SetValue(value))
                {
                    RaisePropertyChanged(nameof(ActionTypeString));

                    // Known types overwrite Name with a fixed label; Other and any unlisted type
                    // leave the current Name untouched.
                    switch(value)
                    {
                        case MgmtScriptActionType.FormTypeSave:
                            this.Name = "Vor dem Speichern in die Datenbank";
                            break;
                        case MgmtScriptActionType.FormTypeLoaded:
                            this.Name = "Nach dem Laden";
                            break;                       
                        case MgmtScriptActionType.BindingSource:
                            this.Name = "Beim Lesen";
                            break;
                        case MgmtScriptActionType.BindingSourceRefresh:
                            this.Name = "Beim Aktualisieren";
                            break;
                        case MgmtScriptActionType.BindingSourceSave:
                            this.Name = "Beim Abspeichern";
                            break;
                        case MgmtScriptActionType.DocumentGenerate:
                            this.Name = "Mit Dokument generieren";
                            break;                      
                        case MgmtScriptActionType.Export:
                            this.Name = "Beim Export als XLS";
                            break;
                        
                    }

                    // Raises the Name notice for exactly the types that received a fixed label in
                    // the switch above.
                    switch (value)
                    {
                        case MgmtScriptActionType.FormTypeSave:
                        case MgmtScriptActionType.FormTypeLoaded:
                        case MgmtScriptActionType.BindingSource:
                        case MgmtScriptActionType.BindingSourceRefresh:
                        case MgmtScriptActionType.BindingSourceSave:
                        case MgmtScriptActionType.DocumentGenerate:
                        case MgmtScriptActionType.Export:
                            this.RaisePropertyChanged(nameof(Name));
                            break;
                          
                    }
                }
            }
        }

        /// <summary>
        /// Types without their own case, including BindingSourceRefresh, fall to default and get
        /// the same label as Other.
        /// </summary>
        internal static string GetActionTypeString(MgmtScriptActionType actionType)
        {
            switch (actionType)
            {
                case MgmtScriptActionType.FormTypeSave:
                    return tr._("Vor dem Speichern");
                case MgmtScriptActionType.FormTypeLoaded:
                    return tr._("Lesen Dataset");
                case MgmtScriptActionType.BindingSource:
                    return tr._("Lesen Datenumstand");
                case MgmtScriptActionType.BindingSourceSave:
                    return tr._("Abspeichern");
                case MgmtScriptActionType.DocumentGenerate:
                    return tr._("Dokumentation erzeugen");
                default:
                case MgmtScriptActionType.Other:
                    return tr._("Sonstige");
                case MgmtScriptActionType.Export:
                    return tr._("XLS Export");
                
            }
        }

        public string Params
        {
            get => this.GetValue<string>();
            set => this.SetValue(value);
        }

        /// <summary>
        /// Recomputed on every read; the ActionType setter raises its change notice so bound views
        /// update.
        /// </summary>
        public string ActionTypeString => GetActionTypeString(this.ActionType);

        /// <summary>
        /// True for the types with fixed names except BindingSourceRefresh, whose generated name
        /// stays editable; Other and unlisted types are editable as well.
        /// </summary>
        public bool NameIsReadOnly
        {
            get
            {
                switch (this.ActionType)
                {
                    case MgmtScriptActionType.FormTypeSave:
                    case MgmtScriptActionType.FormTypeLoaded:
                    case MgmtScriptActionType.BindingSource:
                    case MgmtScriptActionType.BindingSourceSave:
                    case MgmtScriptActionType.DocumentGenerate:
                    case MgmtScriptActionType.Export:
                        return true;
                    default:
                        return false;
                }
            }
        }
    }

   
}
