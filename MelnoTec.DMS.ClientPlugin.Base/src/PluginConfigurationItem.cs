/*
 * Describes one plugin setting by name, caption, current value, default value and value type.
 * Values are untyped objects, and ValueType states their kind.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class PluginConfigurationItem : IPluginConfigItem
	{
		#region IPluginConfigurationItem Members

		public string Caption
		{
			get;
			set;
		}

		public string Name
		{
			get;
			set;
		}

		public object Value
		{
			get;
			set;
		}

		public object DefaultValue
		{
			get;
			set;
		}

		public PluginConfigItemValueType ValueType
		{
			get;
			set;
		}

		#endregion
	}
}
