using System;
using System.Diagnostics.CodeAnalysis;
using MelnoTec.DMS.Connection.CloudServerV2;

namespace MelnoTec.DMS.Connection.CloudServiceV1
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetDetailViewResultType", Namespace="http://schemas.datacontract.org/2004/07/SMECloudServer")]
    public enum GetDetailViewResultType : int {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidClientVersion = 2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="GetUriResultType", Namespace="http://schemas.datacontract.org/2004/07/SMECloudServer")]
    public enum GetUriResultType : int {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        OK = Ok,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidID = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 2,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SendRequestResultType", Namespace="http://schemas.datacontract.org/2004/07/SMECloudServer")]
    public enum SendRequestResultType : int {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 1,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.melnotec.com/MelveVo", ConfigurationName="CloudServiceV1.IDMSCloudService")]
    public interface IDMSCloudService
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.melnotec.com/MelveVo/IDMSCloudService/GetUri", ReplyAction="http://schemas.melnotec.com/MelveVo/IDMSCloudService/GetUriResponse")]
        GetUriResult GetUri(GetUriRequest req);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://schemas.melnotec.com/MelveVo/IDMSCloudService/GetUri", ReplyAction="http://schemas.melnotec.com/MelveVo/IDMSCloudService/GetUriResponse")]
        System.IAsyncResult BeginGetUri(GetUriRequest req, System.AsyncCallback callback, object asyncState);
        
        GetUriResult EndGetUri(System.IAsyncResult result);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://schemas.melnotec.com/MelveVo", ConfigurationName="CloudServiceV1.IDMSRequestService")]
    public interface IDMSRequestService {
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.melnotec.com/MelveVo/IDMSRequestService/SendRequest", ReplyAction="http://schemas.melnotec.com/MelveVo/IDMSRequestService/SendRequestResponse")]
        SendRequestResult SendRequest(SendRequestRequest req);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://schemas.melnotec.com/MelveVo/IDMSRequestService/SendRequest", ReplyAction="http://schemas.melnotec.com/MelveVo/IDMSRequestService/SendRequestResponse")]
        System.IAsyncResult BeginSendRequest(SendRequestRequest req, System.AsyncCallback callback, object asyncState);
        
        SendRequestResult EndSendRequest(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://schemas.melnotec.com/MelveVo/IDMSRequestService/GetDetailView", ReplyAction="http://schemas.melnotec.com/MelveVo/IDMSRequestService/GetDetailViewResponse")]
        GetDetailViewResult GetDetailView(GetDetailViewRequest req);

        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://schemas.melnotec.com/MelveVo/IDMSRequestService/GetDetailView", ReplyAction="http://schemas.melnotec.com/MelveVo/IDMSRequestService/GetDetailViewResponse")]
        System.IAsyncResult BeginGetDetailView(GetDetailViewRequest req, System.AsyncCallback callback, object asyncState);
        
        GetDetailViewResult EndGetDetailView(System.IAsyncResult result);
    }
}
