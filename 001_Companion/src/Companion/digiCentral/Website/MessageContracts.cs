namespace Companion.digiCentral.Website {
    using System.Diagnostics;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.CodeDom.Compiler;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class IsApplicationUpgradeAvailableRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsApplicationUpgradeAvailable", Namespace="digiCentral.Website", Order=0)]
        public Companion.digiCentral.Website.IsApplicationUpgradeAvailableRequestBody Body;
        
        public IsApplicationUpgradeAvailableRequest() {
        }
        
        public IsApplicationUpgradeAvailableRequest(Companion.digiCentral.Website.IsApplicationUpgradeAvailableRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class IsApplicationUpgradeAvailableResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsApplicationUpgradeAvailableResponse", Namespace="digiCentral.Website", Order=0)]
        public Companion.digiCentral.Website.IsApplicationUpgradeAvailableResponseBody Body;
        
        public IsApplicationUpgradeAvailableResponse() {
        }
        
        public IsApplicationUpgradeAvailableResponse(Companion.digiCentral.Website.IsApplicationUpgradeAvailableResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetApplicationUpgradeResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetApplicationUpgradeResponse", Namespace="digiCentral.Website", Order=0)]
        public Companion.digiCentral.Website.GetApplicationUpgradeResponseBody Body;
        
        public GetApplicationUpgradeResponse() {
        }
        
        public GetApplicationUpgradeResponse(Companion.digiCentral.Website.GetApplicationUpgradeResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class IsFirmwareUpgradeAvailableRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsFirmwareUpgradeAvailable", Namespace="digiCentral.Website", Order=0)]
        public Companion.digiCentral.Website.IsFirmwareUpgradeAvailableRequestBody Body;
        
        public IsFirmwareUpgradeAvailableRequest() {
        }
        
        public IsFirmwareUpgradeAvailableRequest(Companion.digiCentral.Website.IsFirmwareUpgradeAvailableRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="digiCentral.Website")]
    public class IsFirmwareUpgradeAvailableResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool IsFirmwareUpgradeAvailableResult;
        
        public IsFirmwareUpgradeAvailableResponseBody() {
        }
        
        public IsFirmwareUpgradeAvailableResponseBody(bool IsFirmwareUpgradeAvailableResult) {
            this.IsFirmwareUpgradeAvailableResult = IsFirmwareUpgradeAvailableResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetFirmwareUpgradeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetFirmwareUpgrade", Namespace="digiCentral.Website", Order=0)]
        public Companion.digiCentral.Website.GetFirmwareUpgradeRequestBody Body;
        
        public GetFirmwareUpgradeRequest() {
        }
        
        public GetFirmwareUpgradeRequest(Companion.digiCentral.Website.GetFirmwareUpgradeRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetFirmwareUpgradeResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetFirmwareUpgradeResponse", Namespace="digiCentral.Website", Order=0)]
        public Companion.digiCentral.Website.GetFirmwareUpgradeResponseBody Body;
        
        public GetFirmwareUpgradeResponse() {
        }
        
        public GetFirmwareUpgradeResponse(Companion.digiCentral.Website.GetFirmwareUpgradeResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="digiCentral.Website")]
    public class GetFirmwareUpgradeResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public byte[] GetFirmwareUpgradeResult;
        
        public GetFirmwareUpgradeResponseBody() {
        }
        
        public GetFirmwareUpgradeResponseBody(byte[] GetFirmwareUpgradeResult) {
            this.GetFirmwareUpgradeResult = GetFirmwareUpgradeResult;
        }
    }
}
