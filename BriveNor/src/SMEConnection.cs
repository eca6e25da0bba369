using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

using MelnoTec.DMS;
using TorroNix.IPC;
using MelnoTec.Common;

namespace BriveNor
{
	/// <summary>
	/// Connection object for the SME service.
	/// </summary>
	internal sealed class SMEConnection : IDisposable
	{
		/// <summary>
		/// The minimal supported IPC API version.
		/// </summary>
		const uint MinSupportedAPIVersion = 1;

		/// <summary>
		/// The maximal supported IPC API version.
		/// </summary>
		const uint MaxSupportedAPIVersion = 2;

		/// <summary>
		/// The main service.
		/// </summary>
		IIPCMainService m_mainService;
		ChannelFactory<IIPCMainService> m_mainService_channel;

		/// <summary>
		/// The IPC address.
		/// </summary>
		string m_address;

		/// <summary>
		/// Initializes a new instance of the <see cref="BriveNor.SMEConnection"/> class.
		/// </summary>
		/// <param name="processId">Process identifier of the connection.</param>
		public SMEConnection(int processId)
		{
			// The pipe name is tied to the client process. For example, process 1234 gives
			// ".../com.melnotec.melvevo-ipc-1234".
			m_address = "net.pipe://localhost/com.melnotec.melvevo-ipc-" + processId;
		}

		/// <summary>
		/// Gets the main service connection.
		/// </summary>
		/// <value>The main service connection.</value>
		public IIPCMainService MainService
		{
			get
			{
				// A faulted or closed channel is discarded here, and a new one is created from the
				// cached factory.
				CheckCommunicationObject(ref m_mainService);
				if (m_mainService == null)
				{
					if (m_mainService_channel == null)
					{
						var endpointAddress = new EndpointAddress(m_address + "/MainService");
						var b = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
						IPCGlobals.SetupBindingLimits(b, false);
						m_mainService_channel = new ChannelFactory<IIPCMainService>(b, endpointAddress);
						// Must run before the first CreateChannel, while the factory description
						// can still be changed. It lifts MaxItemsInObjectGraph to int.MaxValue for
						// every operation.
						SetupChannel(m_mainService_channel);
					}
					m_mainService = m_mainService_channel.CreateChannel();
				}
				return m_mainService;
			}
		}

		/// <summary>
		/// Gets the API version.
		/// </summary>
		/// <value>The API version.</value>
		public uint APIVersion { get; private set; }

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		/// <returns><c>true</c> if the application is supported, <c>false</c> otherwise</returns>
		public bool Initialize()
		{
			try
			{
				var request = new InitializeRequest();
				// Offers API versions 1 to 2, and the version the service returns is kept in
				// APIVersion.
				request.MinAPIVersion = MinSupportedAPIVersion;
				request.MaxAPIVersion = MaxSupportedAPIVersion;
				var result = MainService.Initialize(request);
				APIVersion = result.APIVersion;
				return result.Type == RequestResultType.Ok;
			}
			catch (Exception ex)
			{
				// Any failure, including an unreachable pipe, is logged and reported as false.
				Logging.WriteException(ex);
			}

			return false;
		}

		/// <summary>
		/// Goes to a specific link
		/// </summary>
		/// <param name="link">URL to open.</param>
		/// <param name="type">How to open the URL</param>
		public void GotoLink(string link, OpenType type = OpenType.Goto)
		{
			var request = CreateRequest<GotoLinkRequest>();
			request.Action = type;
			request.Uri = link;
			MainService.GotoLink(request);
		}

		/// <summary>
		/// Save the given file as another file in the MelveVo
		/// </summary>
		/// <param name="sourceFile">Source file.</param>
		/// <param name="fileName">File name.</param>
		/// <param name="doCheckout">Do checkout?</param>
		/// <param name="checkoutFile">Checkout file.</param>
		public string SaveFileAs(string sourceFile, string fileName, bool doCheckout, out string checkoutFile)
		{
			checkoutFile = null;

			var request = CreateRequest<SaveFileAsRequest>();
			request.SourceFile = sourceFile;
			request.FileName = fileName;
			request.CreateCheckout = doCheckout;
			var result = MainService.SaveFileAs(request);

			// A user cancel returns null and leaves checkoutFile null. Any other non-OK result
			// throws IPCException from HandleResult.
			if (!HandleResult(result)) {
				return null;
			}

			checkoutFile = result.CheckoutPath;
			return result.FileLink;
		}

		/// <summary>
		/// Brings the SME window into focus on the desktop
		/// </summary>
		public void BringWindowToFront()
		{
			// Failures are ignored, so this call never throws to the caller.
			try
			{
				MainService.BringWindowToFront();
			}
			catch
			{
			}
		}

		public void DocumentClosed(string file, bool closeChanged)
		{
			// Failures are ignored, so reporting a closed document never throws to the caller.
			try
			{
				var request = CreateRequest<DocumentClosedRequest>();
				request.FilePath = file;
				request.StopAfterUpdate = closeChanged;
				MainService.DocumentClosed(request);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Handles the result. Will throw an exception if result type is neither OK nor a user cancel.
		/// </summary>
		/// <param name="res">Result.</param>
		public bool HandleResult(RequestResult res)
		{
			// Only Ok and UserCancel return. Every other result type throws.
			if (res.Type == RequestResultType.Ok)
				return true;

			if (res.Type == RequestResultType.UserCancel)
				return false;

			throw new IPCException(res);
		}

		/// <summary>
		/// Creates an default request object.
		/// </summary>
		/// <returns>The request object.</returns>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public T CreateRequest<T>()
			where T : Request, new()
		{
			return new T();
		}

		/// <summary>
		/// Keeps a channel that is Created or Opened. A channel still Opening is re-read up to 100
		/// times. Any other state is aborted and obj is set to null, so the caller builds a new
		/// channel. A null or non-communication object is left as it is.
		/// </summary>
		private void CheckCommunicationObject<T>(ref T obj) where T : class
		{
			var co = obj as ICommunicationObject;
			if (co == null)
				return;

			var state = co.State;
			for (int i = 0; state == CommunicationState.Opening && i < 100; i++)
				state = co.State;

			// Ok, just leave
			if (state == CommunicationState.Opened || state == CommunicationState.Created)
				return;

			// Reset to forget and check again
			obj = null;
			try
			{
				co.Abort();
			}
			catch
			{
				// Resetting is an optional action - ignore all errors
			}
		}

		private void SetupChannel(ChannelFactory channel)
		{
			var ce = channel.Endpoint.Contract;
			foreach (var op in ce.Operations)
			{
				var dcsob = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
				if (dcsob != null)
					dcsob.MaxItemsInObjectGraph = int.MaxValue;
			}
		}

		private void CloseChannel<T>(ref T obj) where T : class
		{
			var co = obj as ICommunicationObject;
			if (co == null)
				return;
			if (co.State != CommunicationState.Closed || co.State != CommunicationState.Closing)
			{
				try 
				{
					co.Close();
				} catch {}
			}
			obj = null;
		}

		private void CloseConnection<T>(ref T obj) where T : class
		{
			var co = obj as ICommunicationObject;
			if (co == null)
				return;
			if (co.State == CommunicationState.Closing || co.State == CommunicationState.Closed)
				return;

			try
			{
				co.Close();
			}
			catch {}

			obj = null;
		}

		public void Dispose()
		{
			// The service channel is closed before the factory that created it.
			CloseConnection(ref m_mainService);
			CloseChannel(ref m_mainService_channel);
		}
	}
}
