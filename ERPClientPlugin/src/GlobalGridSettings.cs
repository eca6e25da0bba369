/*
 * Holds three grid display flags loaded from configuration, and writes each one back as "True" or
 * "False" text whenever it changes.
 */
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class GlobalGridSettings : ViewModelBase, IGridSettings
	{
		public GlobalGridSettings()
		{
			// These assignments go through the setters. A loaded true differs from the false that
			// GetValue starts with, so SetValue reports a change and the same value is saved back.
			ShowAlternatingBackground = ConfigHelper.Config.GetBoolSetting("VisualSettings.ShowAlternatingBackground", true);
			ShowVerticalLines = ConfigHelper.Config.GetBoolSetting("VisualSettings.ShowVerticalLines");
			ShowHorizontalLines = ConfigHelper.Config.GetBoolSetting("VisualSettings.ShowHorizontalLines");
		}

		public bool ShowAlternatingBackground
		{
			get => GetValue<bool>();
			set
			{
				// Saving happens only when SetValue reports a change.
				if (SetValue(value))
				{
					ConfigHelper.Config.SaveStringSetting("VisualSettings.ShowAlternatingBackground", value.ToString());
				}
			}
		}

		public bool ShowVerticalLines
		{
			get => GetValue<bool>();
			set
			{
				if (SetValue(value))
				{
					ConfigHelper.Config.SaveStringSetting("VisualSettings.ShowVerticalLines", value.ToString());
				}
			}
		}

		public bool ShowHorizontalLines
		{
			get => GetValue<bool>();
			set
			{
				if (SetValue(value))
				{
					ConfigHelper.Config.SaveStringSetting("VisualSettings.ShowHorizontalLines", value.ToString());
				}
			}
		}
	}
}
