/*
 * Client side of the named-pipe IPC link to another process's main service. The pipe address comes
 * from the target process id. The service proxy is created lazily, and it is checked on each
 * access so that a faulted or closed channel is replaced. Call Initialize first to agree on API
 * version 2. The request helpers then fill a contract object, send it, and pass any result through
 * HandleResult, which turns failures into IPCException. Dispose closes the proxy and then its
 * factory.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using MelnoTec.Common;
namespace TorroNix.IPC;
internal sealed class IPCConnection : IDisposable
{
    private const uint MinSupportedAPIVersion = 2u;
    private const uint MaxSupportedAPIVersion = 2u;
    private IIPCMainService m_mainService;
    private ChannelFactory<IIPCMainService> m_mainService_channel;
    private string m_address;
    /// <summary>
    /// Every access checks the cached proxy and rebuilds it when needed. The channel factory is
    /// built only once and then reused for each new proxy.
    /// </summary>
    public IIPCMainService MainService
    {
        get
        {
            CheckCommunicationObject(ref m_mainService);
            if (m_mainService == null)
            {
                if (m_mainService_channel == null)
                {
                    EndpointAddress address = new EndpointAddress(m_address + "/MainService");
                    NetNamedPipeBinding netNamedPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    MelnoTec.DMS.IPCGlobals.SetupBindingLimits(netNamedPipeBinding, false);
                    m_mainService_channel = new ChannelFactory<IIPCMainService>(netNamedPipeBinding, address);
                    // Raises the serializer's object-graph limit on every operation of the
                    // contract.
                    SetupChannel(m_mainService_channel);
                }
                m_mainService = m_mainService_channel.CreateChannel();
            }
            return m_mainService;
        }
    }

    public IPCConnection(int processId)
    {
        // The address is fixed when the connection is created, so one connection always talks to
        // one process.
        m_address = "net.pipe://localhost/" + processId;
    }

    public bool Initialize()
    {
        try
        {
            InitializeRequest req = new InitializeRequest();
            req.MinAPIVersion = 2u;
            req.MaxAPIVersion = 2u;
            // Asks for exactly version 2 as both minimum and maximum. Only an Ok result counts as
            // success.
            return MainService.Initialize(req).Type == RequestResultType.Ok;
        }
        catch (Exception ex)
        {
            // Any failure is logged and reported as false instead of being thrown.
            MelnoTec.Common.Logging.WriteException(ex);
        }
        return false;
    }

    public void GotoLink(string link, OpenType type = OpenType.Goto)
    {
        GotoLinkRequest r = CreateRequest<GotoLinkRequest>();
        r.Action = type;
        r.Uri = link;
        // The result is not checked, and channel exceptions reach the caller.
        MainService.GotoLink(r);
    }

    public string SaveFileAs(string sourceFile, string fileName, bool doCheckout, out string checkoutFile)
    {
        checkoutFile = null;
        SaveFileAsRequest r = CreateRequest<SaveFileAsRequest>();
        r.SourceFile = sourceFile;
        r.FileName = fileName;
        r.CreateCheckout = doCheckout;
        SaveFileAsResult ret = MainService.SaveFileAs(r);
        // On user cancel the method returns null, and checkoutFile keeps the null it was set to
        // above. Any other failure throws IPCException.
        if (!HandleResult(ret))
        {
            return null;
        }
        checkoutFile = ret.CheckoutPath;
        return ret.FileLink;
    }

    /// <summary>
    /// Returns the server's lookup results, or null when the user cancels.
    /// </summary>
    public PhoneServerLookupResult[] LookupPhoneNumber(string phoneNumber, string[] connectionUris)
    {
        LookupPhoneNumberRequest r = CreateRequest<LookupPhoneNumberRequest>();
        r.PhoneNumber = phoneNumber;
        r.ConnectionUris = connectionUris;
        LookupPhoneNumberResult ret = MainService.LookupPhoneNumber(r);
        if (!HandleResult(ret))
        {
            return null;
        }
        return ret.Results;
    }

    /// <summary>
    /// Best effort: any exception is swallowed.
    /// </summary>
    public void BringWindowToFront()
    {
        try
        {
            MainService.BringWindowToFront();
        }
        catch
        {
        }
    }
    public void DocumentClosed(string file)
    {
        try
        {
            DocumentClosedRequest r = CreateRequest<DocumentClosedRequest>();
            r.FilePath = file;
            // StopAfterUpdate is left unset, so the receiver treats it as false. Any exception is
            // swallowed.
            MainService.DocumentClosed(r);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Ok gives true and UserCancel gives false. Every other result type throws IPCException built
    /// from the result.
    /// </summary>
    public bool HandleResult(RequestResult res)
    {
        if (res.Type == RequestResultType.Ok)
        {
            return true;
        }
        if (res.Type == RequestResultType.UserCancel)
        {
            return false;
        }
        throw new IPCException(res, null);
    }

    public T CreateRequest<T>() where T : Request, new()
    {
        return new T();
    }

    /// <summary>
    /// Keeps the proxy only while it is Created or Opened. Any other state drops the reference and
    /// aborts the channel, so the next MainService access makes a new proxy.
    /// </summary>
    private void CheckCommunicationObject<T>(ref T obj) where T : class
    {
        if (!(obj is ICommunicationObject communicationObject))
        {
            return;
        }
        CommunicationState state = communicationObject.State;
        // Re-reads the state up to 100 times while it is still Opening, so a channel that is just
        // finishing its open is not thrown away.
        for (int i = 0; state == CommunicationState.Opening && i < 100; i++)
        {
            state = communicationObject.State;
        }
        if (state == CommunicationState.Opened || state == CommunicationState.Created)
        {
            return;
        }
        obj = null;
        try
        {
            communicationObject.Abort();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Raises MaxItemsInObjectGraph to int.MaxValue on each operation that has a data-contract
    /// serializer behavior, so large result graphs can be read.
    /// </summary>
    private void SetupChannel(ChannelFactory channel)
    {
        foreach (OperationDescription operation in channel.Endpoint.Contract.Operations)
        {
            DataContractSerializerOperationBehavior dataContractSerializerOperationBehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
            if (dataContractSerializerOperationBehavior != null)
            {
                dataContractSerializerOperationBehavior.MaxItemsInObjectGraph = int.MaxValue;
            }
        }
    }

    private void CloseChannel<T>(ref T obj) where T : class
    {
        if (!(obj is ICommunicationObject communicationObject))
        {
            return;
        }
        if (communicationObject.State != CommunicationState.Closed || communicationObject.State != CommunicationState.Closing)
        {
            try
            {
                communicationObject.Close();
            }
            catch
            {
            }
        }
        obj = null;
    }

    /// <summary>
    /// When the object is already Closing or Closed, the method returns early and leaves the
    /// reference set. Otherwise it tries Close, ignores any error and clears the reference.
    /// </summary>
    private void CloseConnection<T>(ref T obj) where T : class
    {
        if (!(obj is ICommunicationObject communicationObject))
        {
            return;
        }
        if (communicationObject.State == CommunicationState.Closing || communicationObject.State == CommunicationState.Closed)
        {
            return;
        }
        try
        {
            communicationObject.Close();
        }
        catch
        {
        }
        obj = null;
    }

    /// <summary>
    /// The proxy is closed before the factory that created it.
    /// </summary>
    public void Dispose()
    {
        CloseConnection(ref m_mainService);
        CloseChannel(ref m_mainService_channel);
    }
}
