using System.Runtime.Serialization;
using System.ServiceModel;

namespace TorroNix.IPC
{
    /// <summary>
    /// What the desktop client offers the Office add-in and its own second instances over its
    /// named pipe ("net.pipe://localhost/com.melnotec.melvevo-ipc-&lt;pid&gt;/MainService"):
    /// the handshake, opening a link, saving a file into the DMS, running a configured action on
    /// files, and hearing of a closed document. The client's IPCInterface is the server side.
    /// </summary>
    [ServiceContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
    public interface IIPCMainService
    {
        [OperationContract]
        InitializeResult Initialize(InitializeRequest req);

        [OperationContract]
        void BringWindowToFront();

        [OperationContract]
        void DocumentClosed(DocumentClosedRequest req);

        [OperationContract]
        void GotoLink(GotoLinkRequest req);

        [OperationContract]
        SaveFileAsResult SaveFileAs(SaveFileAsRequest req);

        [OperationContract]
        PerformFileActionResult PerformFileAction(PerformFileActionRequest req);

        [OperationContract]
        LookupPhoneNumberResult LookupPhoneNumber(LookupPhoneNumberRequest req);
    }

    public enum RequestResultType
    {
        Ok = 0,
        Failed,
        UserCancel,
        InvalidAPIVersion,
        InvalidAction,
        InvalidRequest,
        NotSupported,
        InstanceNotReady,
    }

    /// <summary>
    /// How a link is opened; the same names as the plug-in API's LinkOpenType, which it is mapped to by name.
    /// </summary>
    public enum OpenType
    {
        Goto = 0,
        Open,
        Edit,
        Default,
    }

    /// <summary>
    /// The interface versions the caller speaks (0 as maximum: no upper bound).
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class InitializeRequest : Request
    {
        [DataMember]
        public uint MinAPIVersion;

        [DataMember]
        public uint MaxAPIVersion;
    }

    /// <summary>
    /// The version both sides speak, and the client's program version.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class InitializeResult : RequestResult
    {
        [DataMember]
        public uint APIVersion;

        [DataMember]
        public string ClientVersion;
    }

    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class KeyValueStrStr
    {
        [DataMember]
        public string Key;

        [DataMember]
        public string Value;
    }

    /// <summary>
    /// A file an action is performed on, with the field values it is stored with and the files
    /// that go with it (a mail's attachments).
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class MainFileData : FileData
    {
        [DataMember]
        public KeyValueStrStr[] FieldData;

        [DataMember]
        public bool CreateCheckout;

        [DataMember]
        public FileData[] SubFiles;
    }

    /// <summary>
    /// The link of a stored main file (by its SourceId), the local copy when it was checked out,
    /// and the links of its sub files.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/TelneTec/")]
    public class MainFileDataReturn : FileDataReturn
    {
        [DataMember]
        public string CheckoutFile;

        [DataMember]
        public FileDataReturn[] SubFiles;
    }
}
