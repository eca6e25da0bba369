using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Public interface to plugin classes
	///
	/// This interface allows plugins to resolve commands to create a connection with a remote server.
	/// </summary>
	public interface IConnectionPlugin : IDMSPlugin, IDisposable
	{
		/// <summary>
		/// Create a connection instance
		/// </summary>
		/// <param name="uri">Connection URI</param>
		/// <param name="id">Connection ID</param>
		/// <param name="configuration">Plugin configuration items</param>
		/// <returns></returns>
		IConnectionAddon Createinstance(string uri, string id, Dictionary<string, string> configuration);

		/// <summary>
		/// List of all configurable items for the plugin
		/// </summary>
		Task<ObservableCollection<IConfigItem>> ConfigItems { get; }
	}
}
