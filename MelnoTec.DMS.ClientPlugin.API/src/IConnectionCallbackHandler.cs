using System.ServiceModel;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// This is the plugin ConnectAPI, obfuscation needs to be turned off completely.
	/// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	[ServiceContract(Namespace = "")]
	public interface IConnectionCallbackHandler
	{
		/// <summary>
		/// A single generic entry point: Type holds an event name from ConnectAPI, and the content
		/// is serialized with ConnectAPI.Serialize.
		/// </summary>
		[OperationContract()]
		CallbackResult Callback(CallbackRequest request);
	}
}
