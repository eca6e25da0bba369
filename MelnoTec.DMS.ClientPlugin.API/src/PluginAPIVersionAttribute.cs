using System;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Declares the plugin API version used by a plugin assembly
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class PluginAPIVersionAttribute : Attribute
	{
		/// <summary>
		/// The version stays a free-form string here; nothing in this type parses or checks it.
		/// </summary>
		public PluginAPIVersionAttribute(string version)
		{
			Version = version;
		}

		public string Version { get; private set; }
	}
}
