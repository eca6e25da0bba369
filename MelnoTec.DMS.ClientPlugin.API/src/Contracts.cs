/*
 * Defines the WCF message shapes for the connection link: creating a handle, running a named
 * action against it, destroying it, and calling back into the client. Most values travel as
 * message headers. Only the action request and result have a body, a single Stream, since WCF
 * streaming needs the stream to be the only body member. Errors come back in a SerializedException
 * header beside the return fields, not as a fault. Each request stamps
 * ConnectAPI.ConnectAPIVersion by default.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Windows;


namespace MelnoTec.DMS.ClientPlugin.API
{
	#region Actions

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ConnectionActionRequest
	{
		/// <summary>
		/// The handle string is the one ConnectionCreateHandleResult.ConnectionHandle returns;
		/// ConnectionDestroyHandleRequest carries the same value.
		/// </summary>
		[MessageHeader]
		public string ConnectionHandle = null;

		[MessageHeader]
		public string Action = null;

		[MessageHeader]
		public string[] SerializedParameters = null;

		[MessageHeader]
		public IParentWindow ParentWindow = null;

		[MessageHeader]
		public int ConnectionAPI = ConnectAPI.ConnectAPIVersion;

		/// <summary>
		/// Defaults to Stream.Null, so a request without payload sends an empty body instead of a
		/// null stream.
		/// </summary>
		[MessageBodyMember(Order = 1)]
		public System.IO.Stream Data = System.IO.Stream.Null;
	}


	/// <summary>
	/// A data contract, not a message contract, because it is nested inside the Exception header of
	/// the result messages.
	/// </summary>
	[DataContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SerializedException
	{
		[DataMember()]
		public string Type = null;

		[DataMember()]
		public string[] SerializedParameters = null;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ConnectionActionResult
	{
		[MessageHeader]
		public SerializedException Exception = null;

		[MessageHeader]
		public string SerializedReturn = null;

		[MessageBodyMember(Order = 1)]
		public Stream Data = System.IO.Stream.Null;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ConnectionCreateHandleRequest
	{
		[MessageHeader]
		public string ConnectionURI = null;

		[MessageHeader]
		public string ConnectionId = null;

		[MessageHeader]
		public IConnectionCallbackHandler CallbackHandler = null;

		[MessageHeader]
		public int ConnectionAPI = ConnectAPI.ConnectAPIVersion;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class CallbackRequest
	{
		[MessageHeader]
		public string Type = null;

		[MessageHeader]
		public string SerializedContent = null;

		[MessageHeader]
		public int ConnectionAPI = ConnectAPI.ConnectAPIVersion;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ConnectionCreateHandleResult
	{
		[MessageHeader]
		public SerializedException Exception = null;

		[MessageHeader]
		public string ConnectionHandle = null;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class CallbackResult
	{
		[MessageHeader]
		public string SerializedResult = null;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ConnectionDestroyHandleRequest
	{
		[MessageHeader]
		public string ConnectionHandle = null;

		[MessageHeader]
		public bool KeepConnected = false;

		[MessageHeader]
		public int ConnectionAPI = ConnectAPI.ConnectAPIVersion;
	}
	#endregion
}
