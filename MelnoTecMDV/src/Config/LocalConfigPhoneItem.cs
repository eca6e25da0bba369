/*
 * Configuration node for telephone settings. It wraps the shared ConfigManager Phone values as
 * ModelValues for the PhoneConfig view, and it reads the available line names once during
 * construction.
 */
using System.Windows;
using TorroNix.Config.Views;
using TorroNix.Controls;
using TorroNix.Models;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;

namespace TorroNix.Config
{
	internal class LocalConfigPhoneItem : ModelValuesItem
	{
		public ModelValue<bool> Enabled { get; } = new ModelValue<bool>(Singleton<ConfigManager, ConfigManager>.Instance.Phone.Enabled);

		public ModelValue<string> Line { get; } = new ModelValue<string>(Singleton<ConfigManager, ConfigManager>.Instance.Phone.Line);

		public ModelValue<string> ExtPrefix { get; } = new ModelValue<string>(Singleton<ConfigManager, ConfigManager>.Instance.Phone.ExtPrefix);

		public ModelValue<string> CountryCode { get; } = new ModelValue<string>(Singleton<ConfigManager, ConfigManager>.Instance.Phone.CountryCode);

		public ModelValue<string> AreaCode { get; } = new ModelValue<string>(Singleton<ConfigManager, ConfigManager>.Instance.Phone.AreaCode);

		public ModelValue<string> IntPhonePrefix { get; } = new ModelValue<string>(Singleton<ConfigManager, ConfigManager>.Instance.Phone.IntPhonePrefix);

		public ModelValue<bool> ShowNotifications { get; } = new ModelValue<bool>(Singleton<ConfigManager, ConfigManager>.Instance.Phone.ShowNotifications);

		public LocalConfigPhoneItem(ConfigTreeItemBase parent) : base(parent, "LocalPhone", tr._("Telephone (TAPI)", new object[0]))
		{
			base.IconName = "Phone";
			// The line names are captured once here, so lines that appear later are listed only in
			// a newly created item.
			this.LineNames = PhoneManager.Instance.GetLineNames();
			base.InitModelValues();
		}

		public string[] LineNames { get; }

		/// <summary>
		/// Each read builds a fresh PhoneConfig view bound to this item.
		/// </summary>
		public override FrameworkElement EditControl
		{
			get
			{
				return new PhoneConfig
				{
					DataContext = this
				};
			}
		}

		public override int SortIndex
		{
			get
			{
				return 130;
			}
		}
	}
}
