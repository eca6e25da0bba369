/*
 * Holds one boolean setting, ShowPreview, whose storage goes through the base class's GetValue and
 * SetValue; the class attribute ties the dialog's boolean setting to that property by name.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	[SimpleConfigDialog(SettingsType.Boolean, "Vorschau anzeigen", 783, PropertyNames = new string[] { nameof(ShowPreview) })]
	class DocumentDialogModel : ConfigModelBase
	{
		private static readonly string[] _attributeTranslationMarking = new string[] { tr._("Vorschau anzeigen") };
		[ConfigValue("show_preview", MelnoTec.ERP.Connection.ERPConfigType.Overview, true)]
		public bool ShowPreview
		{
			get
			{ return GetValue<bool>(); }
			set
			{ SetValue<bool>(value); }
		}
	}
}
