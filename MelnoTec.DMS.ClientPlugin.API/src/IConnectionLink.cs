using System.ServiceModel;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// This is the plugin ConnectAPI, obfuscation needs to be turned off completely.
	/// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	[ServiceContract(Namespace = "")]
	public interface IConnectionLink
	{
		/// <summary>
		/// Each of these operations takes and returns a single message contract, so new fields can
		/// be added as headers without changing the signatures.
		/// </summary>
		[OperationContract()]
		ConnectionCreateHandleResult ConnectionCreateHandle(ConnectionCreateHandleRequest request);

		[OperationContract()]
		void ConnectionDestroyHandle(ConnectionDestroyHandleRequest request);

		[OperationContract()]
		ConnectionActionResult ConnectionAction(ConnectionActionRequest request);
	}
}
