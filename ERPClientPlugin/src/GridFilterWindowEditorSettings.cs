/*
 * Settings for a popup editor in a filter window that switch it into a function mode when its
 * value names a known custom function. CreateEditor sets a minimum width, records the new editor
 * as CurrentEditor and hooks its activation and value-change events. Both handlers update
 * CurrentEditor and call AdjustEditor, which shows the editor's buttons and makes it read-only in
 * function mode, or hides the buttons and unlocks it otherwise. A value change also raises
 * PropertyChanged before the adjustment.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
public class GridFilterWindowEditorSettings : PopupBaseEditSettings, INotifyPropertyChanged
{
	public GridFilterWindowEditorSettings()
		: base()
	{
	}
	public event PropertyChangedEventHandler PropertyChanged;
	public override IBaseEdit CreateEditor(bool assignEditorSettings, IDefaultEditorViewInfo defaultViewInfo, DevExpress.Xpf.Editors.Helpers.EditorOptimizationMode optimizationMode)
	{
		IBaseEdit editor = base.CreateEditor(assignEditorSettings, defaultViewInfo, optimizationMode);
		FrameworkElement fwElement = editor as FrameworkElement;
		if (fwElement != null)
		{
			fwElement.MinWidth = 100;
		}
		// The editor most recently created, activated or changed is remembered; settings shared by
		// several editors adjust that one.
		this.CurrentEditor = editor;
		this.AdjustEditor();
		editor.EditorActivated += (s, e) =>
		{
			this.CurrentEditor = editor;
			AdjustEditor();
		};
		editor.EditValueChanged += Editor_EditValueChanged;
		return editor;
	}

	private void Editor_EditValueChanged(object sender, EditValueChangedEventArgs e)
	{
		IBaseEdit senderEditor = sender as IBaseEdit;
		if (senderEditor != null)
			this.CurrentEditor = senderEditor;
		OnPropertyChanged(w.bcm(-643553915));
		this.AdjustEditor();			
	}

	void AdjustEditor()
	{
			PopupBaseEdit editor = this.CurrentEditor as PopupBaseEdit;
			if (editor == null)
				return;
		
			foreach (ButtonInfoBase button in editor.Buttons)
				button.Visibility = this.IsFunctionValue ? Visibility.Visible : Visibility.Collapsed;
		
			editor.IsReadOnly = this.IsFunctionValue;
	}

	public IBaseEdit CurrentEditor { get; set; }
	void OnPropertyChanged(string propertyName) {
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
	public Dictionary<string, IERPCustomFunction> KnownFunctions { get; set; }
	/// <summary>
	/// True when the current editor's value as text ends with the text from w.bcm(-643553858) and,
	/// with its last two characters cut off, is a key in KnownFunctions. It is false when there is
	/// no editor, the value is null or KnownFunctions is null.
	/// </summary>
	public bool IsFunctionValue
	{
		get
		{
			if (CurrentEditor == null || CurrentEditor.EditValue == null)
				return false;
			string operatorName = CurrentEditor.EditValue.ToString();
			if (this.KnownFunctions != null &&  operatorName.EndsWith(w.bcm(-643553858))) {
				operatorName = operatorName.Substring(0, operatorName.Length - 2);
				if (this.KnownFunctions.ContainsKey(operatorName)) {
					return true;
				}
			}
			return false;
		}
	}


/// <summary>
/// The inverse of IsFunctionValue, read against whichever editor is current when it is asked.
/// </summary>
public bool PopupButtonVisible
{
	get
	{
		return !this.IsFunctionValue;
	}
}


		

}
}
