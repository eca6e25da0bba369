/*
 * Declares one entry of a simple configuration dialog for a settings type and display name; a
 * class may carry several.
 */
using System;
using System.Runtime.CompilerServices;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	internal class SimpleConfigDialogAttribute : ConfigDialogAttribute
	{
		/// <summary>
		/// The compiler fills position with the source line of the attribute, and that line is
		/// handed to the base attribute.
		/// </summary>
		public SimpleConfigDialogAttribute(SettingsType settingsType, string displayName, [CallerLineNumber] int position = 0) : base(position)
		{
			SettingsType = settingsType;
			DisplayName = displayName;
			AllowFieldsInExpression = false;
		}

		public SettingsType SettingsType { get; private set; }
		public string[] PropertyNames { get; set; }
		public bool ControlInNewLine { get; set; }
		public bool WithoutLabel { get; set; }
		public string DisplayName { get; private set; }
		public string ExpressionProperty { get; set; }
		public bool AllowFieldsInExpression { get; set; }
	}
}
