using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;

using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    ///     Model für das Erzeugen oder Bearbeiten einer Exportierten Funktion einer Anwendung.
    /// </summary>    
    internal class MgmtExportedFunctionModel : ViewModelBase
    {
        /// <summary>
        ///     Initialisiert eine neue Instanz der <see cref="MgmtExportedFunctionModel"/> Klasse.
        /// </summary>
        /// <param name="parent">Das übergeordnete <see cref="EditMgmtAppModel"/>.</param>
        /// <param name="create">Ob die neue <see cref="ExportedFunction"/> angelegt werden soll.</param>
        /// <param name="exportedFunction">Die <see cref="ExportedFunction"/>, wenn diese bearbeitet werden soll.</param>
        public MgmtExportedFunctionModel(EditMgmtAppModel parent, bool create, ExportedFunction exportedFunction)
        {
            m_parent = parent;
            m_Create = create;
            m_Function = exportedFunction;

            Name = exportedFunction.Name;
            Method = exportedFunction.Method;

            // Computed once at construction; names added to the parent later are not in this list.
            m_NotAllowedNames = GetNotAllowedExportedActionNames();
            // The method choices depend on the action type of the function and are fixed for the
            // life of the dialog.
            m_AllowedMethodNames = GetAllowedMethods(exportedFunction.ActionType);

            SaveCommand = new DelegateCommand(PerformSave, CanSave);
        }

        /// <summary>
        ///     Ermittelt oder bestimmt das Save-Command.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get { return GetValue<DelegateCommand>(); }
            set { SetValue(value); }
        }

        /// <summary>
        ///     Ermittelt oder bestimmt das Reset-Method-Command.
        /// </summary>
        public DelegateCommand ResetMethod
        {
            // A new command is built on every read; it only clears Method, which disables saving
            // until a method is chosen again.
            get { return new DelegateCommand(() => Method = string.Empty); }
        }

        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Method
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public IEnumerable<string> AllowedMethods
        {
            get { return m_AllowedMethodNames; }
        }

        public string TitleText
        {
            get
            {
                if (!m_Create) return tr._(@"Bearbeiten...");

                return tr._(@"Neue Methode");
            }
        }

        public string ButtonText
        {
            get
            {
                if (!m_Create) return tr._(@"_Speichern");

                return tr._(@"_Hinzufügen");
            }
        }

        public bool NameIsReadOnly
        {
            get { return m_Function.NameIsReadOnly; }
        }

        /// <summary>
        ///     Ermittelt alle nicht erlaubten Namen für exportierte Funktionen.
        /// </summary>
        private IEnumerable<string> GetNotAllowedExportedActionNames()
        {
            // Starts from the names of all editable functions of the parent; functions with
            // read-only names do not block a name.
            var Ergebnis = new List<string>(m_parent.ExportedFunctions.Where(a => !a.NameIsReadOnly).Select(a => a.Name))
                {
            @"New",
            @"LoadData",
            @"UnLoadData"
            };

            // When editing, the function's own current name is removed so it can be saved without
            // a rename.
            if (!m_Create) Ergebnis.Remove(m_Function.Name);

            // Added after the removal, so these names stay blocked even if the function being
            // edited already carries one of them.
            Ergebnis.Add(@"OpenData");
            Ergebnis.Add(@"OpenSearchData");
            Ergebnis.Add(@"OpenSearchDataById");
            Ergebnis.Add(@"SaveData");

            return Ergebnis;
        }

        /// <summary>
        ///     Ermittelt alle Methoden für den gewählten ActionType.
        /// </summary>
        /// <param name="actionType">Der aktuelle <see cref="MgmtScriptActionType"/>.</param>
        /// <returns>Alle Methoden als <see cref="IEnumerable{string}"/>.</returns>
        private IEnumerable<string> GetAllowedMethods(MgmtScriptActionType actionType)
        {
            // Each step type offers only script functions of the matching kind; unlisted action
            // types fall back to search functions.
            switch (actionType)
            {
                case MgmtScriptActionType.OpenDataStep:
                    return m_parent.GetScriptFunctions(BaseScriptFunctionType.NewData);
                case MgmtScriptActionType.LoadDataStep:
                case MgmtScriptActionType.SaveDataStep:
                    return m_parent.GetScriptFunctions(BaseScriptFunctionType.SaveData);
                case MgmtScriptActionType.NodeExecuted:
                    return m_parent.GetScriptFunctions(BaseScriptFunctionType.NewData, BaseScriptFunctionType.SaveData);
                default:
                    return m_parent.GetScriptFunctions(BaseScriptFunctionType.SearchData);
            }
        }

        /// <summary>
        /// Ermittelt den HelperService.
        /// </summary>
        public ISMEHelperService HelperService
        {
            get { return this.GetService<ISMEHelperService>(); }
        }

        /// <summary>
        /// The name and method are written to the given ExportedFunction only on save; cancelling
        /// leaves it unchanged.
        /// </summary>
        private void PerformSave()
        {
            m_Function.Name = Name;
            m_Function.Method = Method;
            HelperService.CurrentWindow.DialogResult = true;
        }

        private bool CanSave()
        {
            // A read-only name skips the name checks, but a method must always be set. The check
            // is case-sensitive, so "new" is not blocked by "New".
            return (NameIsReadOnly || (!string.IsNullOrEmpty(Name) && !m_NotAllowedNames.Contains(Name)))
                   && !string.IsNullOrEmpty(Method);
        }

        #region • private fields



        private EditMgmtAppModel m_parent;
        private bool m_Create;

        private IEnumerable<string> m_NotAllowedNames;
        private IEnumerable<string> m_AllowedMethodNames;

        /// <summary>
        /// Interne Variable zum Halten und Steuern der exportierten Funktion.
        /// </summary>
        private ExportedFunction m_Function;

        #endregion private fields
    }
}
