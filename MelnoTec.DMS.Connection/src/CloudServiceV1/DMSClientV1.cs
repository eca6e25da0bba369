namespace MelnoTec.DMS.Connection.CloudServiceV1 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetDetailViewResult", Namespace="http://schemas.melnotec.com/MelveVo/")]
    public class GetDetailViewResult : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] CheckTemplateField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CheckTemplateSignatureField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DetailViewField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DetailViewSignatureField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ErrormessageField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string MinClientVersionField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] ProcessTemplateField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ProcessTemplateSignatureField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private GetDetailViewResultType ResultField;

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
        public string[] CheckTemplate {
            get {
                return this.CheckTemplateField;
            }
            set {
                if ((object.ReferenceEquals(this.CheckTemplateField, value) != true)) {
                    this.CheckTemplateField = value;
                    this.RaisePropertyChanged("CheckTemplate");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CheckTemplateSignature {
            get {
                return this.CheckTemplateSignatureField;
            }
            set {
                if ((object.ReferenceEquals(this.CheckTemplateSignatureField, value) != true)) {
                    this.CheckTemplateSignatureField = value;
                    this.RaisePropertyChanged("CheckTemplateSignature");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DetailView {
            get {
                return this.DetailViewField;
            }
            set {
                if ((object.ReferenceEquals(this.DetailViewField, value) != true)) {
                    this.DetailViewField = value;
                    this.RaisePropertyChanged("DetailView");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DetailViewSignature {
            get {
                return this.DetailViewSignatureField;
            }
            set {
                if ((object.ReferenceEquals(this.DetailViewSignatureField, value) != true)) {
                    this.DetailViewSignatureField = value;
                    this.RaisePropertyChanged("DetailViewSignature");
                }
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
        public string MinClientVersion {
            get {
                return this.MinClientVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.MinClientVersionField, value) != true)) {
                    this.MinClientVersionField = value;
                    this.RaisePropertyChanged("MinClientVersion");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ProcessTemplate {
            get {
                return this.ProcessTemplateField;
            }
            set {
                if ((object.ReferenceEquals(this.ProcessTemplateField, value) != true)) {
                    this.ProcessTemplateField = value;
                    this.RaisePropertyChanged("ProcessTemplate");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ProcessTemplateSignature {
            get {
                return this.ProcessTemplateSignatureField;
            }
            set {
                if ((object.ReferenceEquals(this.ProcessTemplateSignatureField, value) != true)) {
                    this.ProcessTemplateSignatureField = value;
                    this.RaisePropertyChanged("ProcessTemplateSignature");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public GetDetailViewResultType Result {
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

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetUriCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public GetUriCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public GetUriResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GetUriResult)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SendRequestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public SendRequestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public SendRequestResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SendRequestResult)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetDetailViewCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        public GetDetailViewCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public GetDetailViewResult Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((GetDetailViewResult)(this.results[0]));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DMSCloudServiceClient : System.ServiceModel.ClientBase<IDMSCloudService>, IDMSCloudService {

        private System.ServiceModel.ClientBase<IDMSCloudService>.BeginOperationDelegate onBeginGetUriDelegate;

        private System.ServiceModel.ClientBase<IDMSCloudService>.EndOperationDelegate onEndGetUriDelegate;

        private System.Threading.SendOrPostCallback onGetUriCompletedDelegate;

        public event System.EventHandler<GetUriCompletedEventArgs> GetUriCompleted;

        public DMSCloudServiceClient() {
        }

        public DMSCloudServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public DMSCloudServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public DMSCloudServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public DMSCloudServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public GetUriResult GetUri(GetUriRequest req) {
            return base.Channel.GetUri(req);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUri(GetUriRequest req, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUri(req, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetUriResult EndGetUri(System.IAsyncResult result) {
            return base.Channel.EndGetUri(result);
        }

        private System.IAsyncResult OnBeginGetUri(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetUriRequest req = ((GetUriRequest)(inValues[0]));
            return this.BeginGetUri(req, callback, asyncState);
        }

        private object[] OnEndGetUri(System.IAsyncResult result) {
            GetUriResult retVal = this.EndGetUri(result);
            return new object[] {
                    retVal};
        }

        private void OnGetUriCompleted(object state) {
            if ((this.GetUriCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetUriCompleted(this, new GetUriCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetUriAsync(GetUriRequest req) {
            this.GetUriAsync(req, null);
        }

        public void GetUriAsync(GetUriRequest req, object userState) {
            if ((this.onBeginGetUriDelegate == null)) {
                this.onBeginGetUriDelegate = new System.ServiceModel.ClientBase<IDMSCloudService>.BeginOperationDelegate(this.OnBeginGetUri);
            }
            if ((this.onEndGetUriDelegate == null)) {
                this.onEndGetUriDelegate = new System.ServiceModel.ClientBase<IDMSCloudService>.EndOperationDelegate(this.OnEndGetUri);
            }
            if ((this.onGetUriCompletedDelegate == null)) {
                this.onGetUriCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUriCompleted);
            }
            base.InvokeAsync(this.onBeginGetUriDelegate, new object[] {
                        req}, this.onEndGetUriDelegate, this.onGetUriCompletedDelegate, userState);
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class DMSRequestServiceClient : System.ServiceModel.ClientBase<IDMSRequestService>, IDMSRequestService {

        private System.ServiceModel.ClientBase<IDMSRequestService>.BeginOperationDelegate onBeginSendRequestDelegate;

        private System.ServiceModel.ClientBase<IDMSRequestService>.EndOperationDelegate onEndSendRequestDelegate;

        private System.Threading.SendOrPostCallback onSendRequestCompletedDelegate;

        private System.ServiceModel.ClientBase<IDMSRequestService>.BeginOperationDelegate onBeginGetDetailViewDelegate;

        private System.ServiceModel.ClientBase<IDMSRequestService>.EndOperationDelegate onEndGetDetailViewDelegate;

        private System.Threading.SendOrPostCallback onGetDetailViewCompletedDelegate;

        public event System.EventHandler<SendRequestCompletedEventArgs> SendRequestCompleted;

        public event System.EventHandler<GetDetailViewCompletedEventArgs> GetDetailViewCompleted;

        public DMSRequestServiceClient() {
        }

        public DMSRequestServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }

        public DMSRequestServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public DMSRequestServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public DMSRequestServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public SendRequestResult SendRequest(SendRequestRequest req) {
            return base.Channel.SendRequest(req);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSendRequest(SendRequestRequest req, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSendRequest(req, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public SendRequestResult EndSendRequest(System.IAsyncResult result) {
            return base.Channel.EndSendRequest(result);
        }

        private System.IAsyncResult OnBeginSendRequest(object[] inValues, System.AsyncCallback callback, object asyncState) {
            SendRequestRequest req = ((SendRequestRequest)(inValues[0]));
            return this.BeginSendRequest(req, callback, asyncState);
        }

        private object[] OnEndSendRequest(System.IAsyncResult result) {
            SendRequestResult retVal = this.EndSendRequest(result);
            return new object[] {
                    retVal};
        }

        private void OnSendRequestCompleted(object state) {
            if ((this.SendRequestCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.SendRequestCompleted(this, new SendRequestCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void SendRequestAsync(SendRequestRequest req) {
            this.SendRequestAsync(req, null);
        }

        public void SendRequestAsync(SendRequestRequest req, object userState) {
            if ((this.onBeginSendRequestDelegate == null)) {
                this.onBeginSendRequestDelegate = new System.ServiceModel.ClientBase<IDMSRequestService>.BeginOperationDelegate(this.OnBeginSendRequest);
            }
            if ((this.onEndSendRequestDelegate == null)) {
                this.onEndSendRequestDelegate = new System.ServiceModel.ClientBase<IDMSRequestService>.EndOperationDelegate(this.OnEndSendRequest);
            }
            if ((this.onSendRequestCompletedDelegate == null)) {
                this.onSendRequestCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSendRequestCompleted);
            }
            base.InvokeAsync(this.onBeginSendRequestDelegate, new object[] {
                        req}, this.onEndSendRequestDelegate, this.onSendRequestCompletedDelegate, userState);
        }

        public GetDetailViewResult GetDetailView(GetDetailViewRequest req) {
            return base.Channel.GetDetailView(req);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetDetailView(GetDetailViewRequest req, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetDetailView(req, callback, asyncState);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public GetDetailViewResult EndGetDetailView(System.IAsyncResult result) {
            return base.Channel.EndGetDetailView(result);
        }

        private System.IAsyncResult OnBeginGetDetailView(object[] inValues, System.AsyncCallback callback, object asyncState) {
            GetDetailViewRequest req = ((GetDetailViewRequest)(inValues[0]));
            return this.BeginGetDetailView(req, callback, asyncState);
        }

        private object[] OnEndGetDetailView(System.IAsyncResult result) {
            GetDetailViewResult retVal = this.EndGetDetailView(result);
            return new object[] {
                    retVal};
        }

        private void OnGetDetailViewCompleted(object state) {
            if ((this.GetDetailViewCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetDetailViewCompleted(this, new GetDetailViewCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }

        public void GetDetailViewAsync(GetDetailViewRequest req) {
            this.GetDetailViewAsync(req, null);
        }

        public void GetDetailViewAsync(GetDetailViewRequest req, object userState) {
            if ((this.onBeginGetDetailViewDelegate == null)) {
                this.onBeginGetDetailViewDelegate = new System.ServiceModel.ClientBase<IDMSRequestService>.BeginOperationDelegate(this.OnBeginGetDetailView);
            }
            if ((this.onEndGetDetailViewDelegate == null)) {
                this.onEndGetDetailViewDelegate = new System.ServiceModel.ClientBase<IDMSRequestService>.EndOperationDelegate(this.OnEndGetDetailView);
            }
            if ((this.onGetDetailViewCompletedDelegate == null)) {
                this.onGetDetailViewCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetDetailViewCompleted);
            }
            base.InvokeAsync(this.onBeginGetDetailViewDelegate, new object[] {
                        req}, this.onEndGetDetailViewDelegate, this.onGetDetailViewCompletedDelegate, userState);
        }
    }
}
