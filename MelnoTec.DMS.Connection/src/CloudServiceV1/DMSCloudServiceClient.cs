using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MelnoTec.DMS.Connection.CloudServiceV1
{
    internal class DMSCloudServiceClientExt : DMSCloudServiceClient
    {
        public DMSCloudServiceClientExt(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

		protected override IDMSCloudService CreateChannel()
        {
            return new DMSCloudServiceClientChannel(this);
        }

        private class DMSCloudServiceClientChannel : ChannelBase<IDMSCloudService>, IDMSCloudService
        {
            public DMSCloudServiceClientChannel(System.ServiceModel.ClientBase<IDMSCloudService> client) :
            base(client)
            {
            }

            public System.IAsyncResult BeginGetUri(GetUriRequest req, System.AsyncCallback callback, object asyncState)
            {
                object[] _args = new object[1];
                _args[0] = req;
                return base.BeginInvoke("GetUri", _args, callback, asyncState);
            }

            public GetUriResult EndGetUri(System.IAsyncResult result)
            {
                object[] _args = new object[1];
                return ((GetUriResult)(base.EndInvoke("GetUri", _args, result)));
            }

            public GetUriResult GetUri(GetUriRequest req)
            {
                return this.EndGetUri(this.BeginGetUri(req, null, null));
            }
        }
    }
}



namespace MelnoTec.DMS.Connection.CloudServiceV1
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetUriResult", Namespace="http://schemas.melnotec.com/MelveVo/")]
    [System.SerializableAttribute()]
    public class GetUriResult : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private GetUriResultType ResultField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UriField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public GetUriResultType Result {
            get {
                return this.ResultField;
            }
            set {
                if ((this.ResultField.Equals(value) != true)) {
                    this.ResultField = value;
                    this.RaisePropertyChanged("Result");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Uri {
            get {
                return this.UriField;
            }
            set {
                if ((object.ReferenceEquals(this.UriField, value) != true)) {
                    this.UriField = value;
                    this.RaisePropertyChanged("Uri");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}


namespace MelnoTec.DMS.Connection.CloudServiceV1
{
    /// <summary>
    /// Wird vom Client an die Funktion SendRequest übergeben
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SendRequestRequest", Namespace="http://schemas.melnotec.com/MelveVo/")]
    [System.SerializableAttribute()]
    public class SendRequestRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClientVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string HashField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string JsonRequestField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UpdateIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClientVersion {
            get {
                return this.ClientVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.ClientVersionField, value) != true)) {
                    this.ClientVersionField = value;
                    this.RaisePropertyChanged("ClientVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Hash {
            get {
                return this.HashField;
            }
            set {
                if ((object.ReferenceEquals(this.HashField, value) != true)) {
                    this.HashField = value;
                    this.RaisePropertyChanged("Hash");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string JsonRequest {
            get {
                return this.JsonRequestField;
            }
            set {
                if ((object.ReferenceEquals(this.JsonRequestField, value) != true)) {
                    this.JsonRequestField = value;
                    this.RaisePropertyChanged("JsonRequest");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UpdateID {
            get {
                return this.UpdateIDField;
            }
            set {
                if ((object.ReferenceEquals(this.UpdateIDField, value) != true)) {
                    this.UpdateIDField = value;
                    this.RaisePropertyChanged("UpdateID");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}


namespace MelnoTec.DMS.Connection.CloudServiceV1
{
    /// <summary>
    /// Wird vom Client an die Funktion GetDetailView übergeben
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetDetailViewRequest", Namespace="http://schemas.melnotec.com/MelveVo/")]
    [System.SerializableAttribute()]
    public class GetDetailViewRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClientVersionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string UpdateIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ClientVersion {
            get {
                return this.ClientVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.ClientVersionField, value) != true)) {
                    this.ClientVersionField = value;
                    this.RaisePropertyChanged("ClientVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string UpdateID {
            get {
                return this.UpdateIDField;
            }
            set {
                if ((object.ReferenceEquals(this.UpdateIDField, value) != true)) {
                    this.UpdateIDField = value;
                    this.RaisePropertyChanged("UpdateID");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
