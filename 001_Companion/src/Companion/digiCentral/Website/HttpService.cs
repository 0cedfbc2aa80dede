namespace Companion.digiCentral.Website {
    using System.Diagnostics;
    using System.ComponentModel;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.ServiceModel.Channels;

    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="digiCentral.Website")]
    public class GetApplicationUpgradeResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string GetApplicationUpgradeResult;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public byte newMajor;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public byte newMinor;
        
        public GetApplicationUpgradeResponseBody() {
        }
        
        public GetApplicationUpgradeResponseBody(string GetApplicationUpgradeResult, byte newMajor, byte newMinor) {
            this.GetApplicationUpgradeResult = GetApplicationUpgradeResult;
            this.newMajor = newMajor;
            this.newMinor = newMinor;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="digiCentral.Website")]
    public class GetFirmwareUpgradeRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string serialNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public byte major;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public byte minor;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public char build;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public byte languageMajor;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public byte languageMinor;
        
        public GetFirmwareUpgradeRequestBody() {
        }
        
        public GetFirmwareUpgradeRequestBody(string serialNumber, byte major, byte minor, char build, byte languageMajor, byte languageMinor) {
            this.serialNumber = serialNumber;
            this.major = major;
            this.minor = minor;
            this.build = build;
            this.languageMajor = languageMajor;
            this.languageMinor = languageMinor;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="digiCentral.Website")]
    public class IsApplicationUpgradeAvailableRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string applicationTitle;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public byte major;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public byte minor;
        
        public IsApplicationUpgradeAvailableRequestBody() {
        }
        
        public IsApplicationUpgradeAvailableRequestBody(string applicationTitle, byte major, byte minor) {
            this.applicationTitle = applicationTitle;
            this.major = major;
            this.minor = minor;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="digiCentral.Website")]
    public class IsFirmwareUpgradeAvailableRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string serialNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public byte major;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public byte minor;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public char build;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public byte languageMajor;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public byte languageMinor;
        
        public IsFirmwareUpgradeAvailableRequestBody() {
        }
        
        public IsFirmwareUpgradeAvailableRequestBody(string serialNumber, byte major, byte minor, char build, byte languageMajor, byte languageMinor) {
            this.serialNumber = serialNumber;
            this.major = major;
            this.minor = minor;
            this.build = build;
            this.languageMajor = languageMajor;
            this.languageMinor = languageMinor;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="digiCentral.Website")]
    public class IsApplicationUpgradeAvailableResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool IsApplicationUpgradeAvailableResult;
        
        public IsApplicationUpgradeAvailableResponseBody() {
        }
        
        public IsApplicationUpgradeAvailableResponseBody(bool IsApplicationUpgradeAvailableResult) {
            this.IsApplicationUpgradeAvailableResult = IsApplicationUpgradeAvailableResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class IsFirmwareUpgradeAvailableResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IsFirmwareUpgradeAvailableResponse", Namespace="digiCentral.Website", Order=0)]
        public Companion.digiCentral.Website.IsFirmwareUpgradeAvailableResponseBody Body;
        
        public IsFirmwareUpgradeAvailableResponse() {
        }
        
        public IsFirmwareUpgradeAvailableResponse(Companion.digiCentral.Website.IsFirmwareUpgradeAvailableResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="digiCentral.Website")]
    public class GetApplicationUpgradeRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string applicationTitle;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public byte major;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public byte minor;
        
        public GetApplicationUpgradeRequestBody() {
        }
        
        public GetApplicationUpgradeRequestBody(string applicationTitle, byte major, byte minor) {
            this.applicationTitle = applicationTitle;
            this.major = major;
            this.minor = minor;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetApplicationUpgradeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetApplicationUpgrade", Namespace="digiCentral.Website", Order=0)]
        public Companion.digiCentral.Website.GetApplicationUpgradeRequestBody Body;
        
        public GetApplicationUpgradeRequest() {
        }
        
        public GetApplicationUpgradeRequest(Companion.digiCentral.Website.GetApplicationUpgradeRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServiceSoapClient : System.ServiceModel.ClientBase<Companion.digiCentral.Website.ServiceSoap>, Companion.digiCentral.Website.ServiceSoap {
        
        public ServiceSoapClient() {
        }
        
        public ServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Companion.digiCentral.Website.IsApplicationUpgradeAvailableResponse Companion.digiCentral.Website.ServiceSoap.IsApplicationUpgradeAvailable(Companion.digiCentral.Website.IsApplicationUpgradeAvailableRequest request) {
            return base.Channel.IsApplicationUpgradeAvailable(request);
        }
        
        public bool IsApplicationUpgradeAvailable(string applicationTitle, byte major, byte minor) {
            Companion.digiCentral.Website.IsApplicationUpgradeAvailableRequest inValue = new Companion.digiCentral.Website.IsApplicationUpgradeAvailableRequest();
            inValue.Body = new Companion.digiCentral.Website.IsApplicationUpgradeAvailableRequestBody();
            inValue.Body.applicationTitle = applicationTitle;
            inValue.Body.major = major;
            inValue.Body.minor = minor;
            Companion.digiCentral.Website.IsApplicationUpgradeAvailableResponse retVal = ((Companion.digiCentral.Website.ServiceSoap)(this)).IsApplicationUpgradeAvailable(inValue);
            return retVal.Body.IsApplicationUpgradeAvailableResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Companion.digiCentral.Website.GetApplicationUpgradeResponse Companion.digiCentral.Website.ServiceSoap.GetApplicationUpgrade(Companion.digiCentral.Website.GetApplicationUpgradeRequest request) {
            return base.Channel.GetApplicationUpgrade(request);
        }
        
        public string GetApplicationUpgrade(string applicationTitle, byte major, byte minor, out byte newMajor, out byte newMinor) {
            Companion.digiCentral.Website.GetApplicationUpgradeRequest inValue = new Companion.digiCentral.Website.GetApplicationUpgradeRequest();
            inValue.Body = new Companion.digiCentral.Website.GetApplicationUpgradeRequestBody();
            inValue.Body.applicationTitle = applicationTitle;
            inValue.Body.major = major;
            inValue.Body.minor = minor;
            Companion.digiCentral.Website.GetApplicationUpgradeResponse retVal = ((Companion.digiCentral.Website.ServiceSoap)(this)).GetApplicationUpgrade(inValue);
            newMajor = retVal.Body.newMajor;
            newMinor = retVal.Body.newMinor;
            return retVal.Body.GetApplicationUpgradeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Companion.digiCentral.Website.IsFirmwareUpgradeAvailableResponse Companion.digiCentral.Website.ServiceSoap.IsFirmwareUpgradeAvailable(Companion.digiCentral.Website.IsFirmwareUpgradeAvailableRequest request) {
            return base.Channel.IsFirmwareUpgradeAvailable(request);
        }
        
        public bool IsFirmwareUpgradeAvailable(string serialNumber, byte major, byte minor, char build, byte languageMajor, byte languageMinor) {
            Companion.digiCentral.Website.IsFirmwareUpgradeAvailableRequest inValue = new Companion.digiCentral.Website.IsFirmwareUpgradeAvailableRequest();
            inValue.Body = new Companion.digiCentral.Website.IsFirmwareUpgradeAvailableRequestBody();
            inValue.Body.serialNumber = serialNumber;
            inValue.Body.major = major;
            inValue.Body.minor = minor;
            inValue.Body.build = build;
            inValue.Body.languageMajor = languageMajor;
            inValue.Body.languageMinor = languageMinor;
            Companion.digiCentral.Website.IsFirmwareUpgradeAvailableResponse retVal = ((Companion.digiCentral.Website.ServiceSoap)(this)).IsFirmwareUpgradeAvailable(inValue);
            return retVal.Body.IsFirmwareUpgradeAvailableResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Companion.digiCentral.Website.GetFirmwareUpgradeResponse Companion.digiCentral.Website.ServiceSoap.GetFirmwareUpgrade(Companion.digiCentral.Website.GetFirmwareUpgradeRequest request) {
            return base.Channel.GetFirmwareUpgrade(request);
        }
        
        public byte[] GetFirmwareUpgrade(string serialNumber, byte major, byte minor, char build, byte languageMajor, byte languageMinor) {
            Companion.digiCentral.Website.GetFirmwareUpgradeRequest inValue = new Companion.digiCentral.Website.GetFirmwareUpgradeRequest();
            inValue.Body = new Companion.digiCentral.Website.GetFirmwareUpgradeRequestBody();
            inValue.Body.serialNumber = serialNumber;
            inValue.Body.major = major;
            inValue.Body.minor = minor;
            inValue.Body.build = build;
            inValue.Body.languageMajor = languageMajor;
            inValue.Body.languageMinor = languageMinor;
            Companion.digiCentral.Website.GetFirmwareUpgradeResponse retVal = ((Companion.digiCentral.Website.ServiceSoap)(this)).GetFirmwareUpgrade(inValue);
            return retVal.Body.GetFirmwareUpgradeResult;
        }
    }
}
