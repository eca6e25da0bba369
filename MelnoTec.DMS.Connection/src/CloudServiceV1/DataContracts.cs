// GetUriRequest and SendRequestResult, the data contracts of IDMSCloudService.GetUri and
// IDMSRequestService.SendRequest, in the form of the generated contracts beside them.
namespace MelnoTec.DMS.Connection.CloudServiceV1
{
    /// <summary>
    /// Wird vom Client an die Funktion GetUri übergeben
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetUriRequest", Namespace="http://schemas.melnotec.com/MelveVo/")]
    [System.SerializableAttribute()]
    public class GetUriRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Holds members the data contract serializer did not recognise, so they survive a round
        /// trip. Binary serialization skips it.
        /// </summary>
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// Lets binary deserialization accept data written before this field existed.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClientIdField;
        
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
        public string ClientId {
            get {
                return this.ClientIdField;
            }
            set {
                // Compares references, so assigning an equal string in a new instance still raises
                // PropertyChanged.
                if ((object.ReferenceEquals(this.ClientIdField, value) != true)) {
                    this.ClientIdField = value;
                    this.RaisePropertyChanged("ClientId");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            // The handler is copied to a local first. A handler removed on another thread between
            // the check and the call then cannot cause a null call.
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Antwort der Funktion SendRequest
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SendRequestResult", Namespace="http://schemas.melnotec.com/MelveVo/")]
    [System.SerializableAttribute()]
    public class SendRequestResult : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrormessageField;
        
        /// <summary>
        /// When absent from the message, Result keeps the enum's default value.
        /// </summary>
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private SendRequestResultType ResultField;
        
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
        public string Errormessage {
            get {
                return this.ErrormessageField;
            }
            set {
                if ((object.ReferenceEquals(this.ErrormessageField, value) != true)) {
                    this.ErrormessageField = value;
                    this.RaisePropertyChanged("Errormessage");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SendRequestResultType Result {
            get {
                return this.ResultField;
            }
            set {
                // Enum Equals compares values, so the event fires only on a real change.
                if ((this.ResultField.Equals(value) != true)) {
                    this.ResultField = value;
                    this.RaisePropertyChanged("Result");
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
