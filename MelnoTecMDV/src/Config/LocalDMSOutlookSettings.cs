/*
 * Outlook app settings node under the local client node. The edit control and its model are
 * created together on first access, and the model is loaded from the local Outlook and Office
 * action strings. A save applies the model values, saves ConfigManager, writes the actions back to
 * the collector and records the saved state. Until the control has been created there is no model,
 * so HasChanged and CanRevertToDefault report false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TorroNix.Config.Views;
using TorroNix.Controls;
using TorroNix.Models;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;

namespace TorroNix.Config
{
	internal class LocalDMSOutlookSettings : ConfigTreeItemBase
	{
		public LocalDMSOutlookSettings(LocalConfigItem parent) : base(parent, parent.Id + "_OutlookSettings", tr._("Configure Outlook app", new object[0]))
		{
			base.IconName = "0.Outlook32.png";
			// CanRevertToDefault reports false until the edit control has been created.
			this.RevertToDefaultCommand = new DelegateCommand(new Action(this.PerformRevertToDefault), () => this.CanRevertToDefault, null);
		}

		/// <summary>
		/// The DataContext is cleared so the discarded view stops referencing the model.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.m_EditControl != null)
				{
					this.m_EditControl.DataContext = null;
				}
				this.m_EditControl = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Needs m_Model to exist. It feeds both action strings into the model and then calls
		/// RollBackModelValues; rollback reuses this same path.
		/// </summary>
		private void LoadData()
		{
			this.m_Model.UpdateActions(Singleton<OutlookAddinSettingsCollector, OutlookAddinSettingsCollector>.Instance.GetLocalOutlookActionsConfigString(), Singleton<OutlookAddinSettingsCollector, OutlookAddinSettingsCollector>.Instance.GetLocalOfficeActionsConfigString());
			this.m_Model.RollBackModelValues();
		}

		public override int SortIndex
		{
			get
			{
				return 150;
			}
		}

		public override FrameworkElement EditControl
		{
			get
			{
				if (this.m_EditControl == null)
				{
					this.m_Model = new LocalActionsOutlookAddinSettingsModel(() => base.HelperService);
					this.m_Model.IsEditable = true;
					this.m_EditControl = new OutlookAddinSettings
					{
						DataContext = this.m_Model
					};
					// Loads only when the control is first created, so unsaved edits survive
					// when the page is shown again.
					this.LoadData();
				}
				return this.m_EditControl;
			}
		}

		public override bool HasChanged
		{
			get
			{
				return this.m_Model != null && this.m_Model.HasChanges;
			}
		}

		/// <summary>
		/// The steps run in this order so that SaveState marks the model unchanged only after every
		/// step has succeeded. With allowException the error propagates; otherwise it is shown as a
		/// save error.
		/// </summary>
		public override void PerformSave(bool allowException)
		{
			try
			{
				this.m_Model.ApplyModelValues();
				Singleton<ConfigManager, ConfigManager>.Instance.Save();
				Singleton<OutlookAddinSettingsCollector, OutlookAddinSettingsCollector>.Instance.UpdateLocalActions(this.m_Model.GetActionsConfigString(true), this.m_Model.SaveAsMsg.Value);
				this.m_Model.SaveState();
			}
			catch (Exception ex)
			{
				if (allowException)
				{
					throw;
				}
				base.ShowSaveError(ex.Message);
			}
		}

		public override void PerformRollback()
		{
			this.LoadData();
		}

		/// <summary>
		/// Runs the base revert first, then reverts the model's own values.
		/// </summary>
		public override void PerformRevertToDefault()
		{
			base.PerformRevertToDefault();
			this.m_Model.RevertModelValuesToDefault();
		}

		public override bool CanRevertToDefault
		{
			get
			{
				return this.m_Model != null && this.m_Model.CanRevertModelValuesToDefault;
			}
		}

		private LocalActionsOutlookAddinSettingsModel m_Model;

		private Control m_EditControl;
	}
}
