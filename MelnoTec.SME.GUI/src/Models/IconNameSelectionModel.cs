/*
 * Backs an icon picker dialog: it holds the system icons, optionally led by an empty-icon entry,
 * filters them by a search text and tracks the selected icon. Changing SearchString rebuilds the
 * list through BuildIconList, which keeps or replaces the selection and scrolls the dialog's
 * IconCards list to it. Save and Cancel close the window by setting DialogResult through the
 * helper service. SelectedIconName gives the result, with null meaning no icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using MelnoTec.Common.WPF;
using MelnoTec.SME.GUI.Views;

namespace MelnoTec.SME.GUI.Models
{
    public class IconNameSelectionModel : ViewModelBase
    {
        IconNameSelection m_dlg;
        bool m_withEmptyIcon;
        public IconNameSelectionModel(string currentName, IconNameSelection dlg, bool withEmptyIcon = true)
        {
            // Both fields must be set before BuildIconList runs, because it reads the flag and
            // scrolls the dialog's list.
            this.m_withEmptyIcon = withEmptyIcon;
            m_dlg = dlg;
            this.CancelCommand = new DelegateCommand(this.DoCancel);
            this.SaveCommand = new DelegateCommand(this.DoSave, this.CanSave);
            this.BuildIconList();
            // A null name is looked up as an empty string. An unknown name falls back to the first
            // list entry, which is the empty icon when withEmptyIcon is true.
            if (MelnoTec.Common.WPF.Icons.SystemIcons.ContainsKey(currentName ?? String.Empty))
                SelectedIcon = MelnoTec.Common.WPF.Icons.SystemIcons[currentName];
            else
                SelectedIcon = this.Icons.FirstOrDefault();
        }

        public ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Get or sets the name
        /// </summary>
        public String Name
        {
            get => this.GetProperty(() => Name);
            set => this.SetProperty(() => Name, value);
        }

        /// <summary>
        /// Gets or sets if a name editor is showm
        /// </summary>
        public Boolean WithNameEditor
        {
            get => this.GetProperty(() => WithNameEditor);
            set => this.SetProperty(() => WithNameEditor, value);
        }

        public String SearchString
        {
            get => this.GetProperty(() => SearchString);
            set => this.SetProperty(() => SearchString, value, this.BuildIconList);
        }

        /// <summary>
        /// Gets or sets the curernt selected icon
        /// </summary>
        public IconInfo SelectedIcon
        {
            get => this.GetProperty(() => SelectedIcon);
            set
            {
                // SelectedIconName is announced only when the selection actually changed.
                if (this.SetProperty(() => SelectedIcon, value))
                {
                    this.RaisePropertyChanged(nameof(SelectedIconName));
                }
            }
        }
        public string SelectedIconName { get => SelectedIcon == null || SelectedIcon == MelnoTec.Common.WPF.Icons.EmptyIcon ? null : this.SelectedIcon.Name; }

        /// <summary>
        /// Gets or sets the list of available icons
        /// </summary>
        public IEnumerable<IconInfo> Icons
        {
            get => this.GetProperty(() => Icons);
            set => this.SetProperty(() => Icons, value);
        }

        private void DoSave()
        {
            this.HelperService.CurrentWindow.DialogResult = true;
        }

        private bool CanSave()
        {
            // A name is required only when the name editor is shown.
            return !WithNameEditor || !String.IsNullOrEmpty(this.Name);
        }

        private void DoCancel()
        {
            this.HelperService.CurrentWindow.DialogResult = false;
        }

        private void BuildIconList()
        {
            var noChange = this.SelectedIcon;

            var iconCol = new List<IconInfo>();
            if (m_withEmptyIcon)
                iconCol.Add(MelnoTec.Common.WPF.Icons.EmptyIcon);
            if (!String.IsNullOrWhiteSpace(this.SearchString))
            {
                // The lowercased search text must be the start of at least one keyword as stored.
                // Icons whose keywords are null never match.
                var lowerCase = this.SearchString.ToLower();
                iconCol.AddRange(MelnoTec.Common.WPF.Icons.SystemIcons.Values.Where(o => o.SearchKeywords?.Any(x => x.StartsWith(lowerCase)) == true));
            }
            else
                iconCol.AddRange(MelnoTec.Common.WPF.Icons.SystemIcons.Values);
            this.Icons = iconCol;
            // && binds tighter than ||, so the selection is replaced when it left the list, or
            // when it is the empty icon while a search is active. For example, a search matching
            // three icons gives [empty, a, b, c] and selects a; a search with no match selects the
            // empty icon.
            if (!iconCol.Contains(this.SelectedIcon) || SelectedIcon == MelnoTec.Common.WPF.Icons.EmptyIcon && !String.IsNullOrWhiteSpace(this.SearchString))
            {
                if (m_withEmptyIcon)
                {
                    if (iconCol.Count > 1)
                        SelectedIcon = iconCol[1];
                    else
                        SelectedIcon = MelnoTec.Common.WPF.Icons.EmptyIcon;
                }
                else
                {
                    SelectedIcon = iconCol.FirstOrDefault();
                }
            }
            else
            {
                // Otherwise the selection captured before Icons was replaced is set again.
                SelectedIcon = noChange;
            }
            m_dlg.IconCards.ScrollIntoView(this.SelectedIcon);
        }
    }
}
