namespace Companion.digiCentral.Website {
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="digiCentral.Website", ConfigurationName="digiCentral.Website.ServiceSoap")]
    public interface ServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="digiCentral.Website/IsApplicationUpgradeAvailable", ReplyAction="*")]
        IsApplicationUpgradeAvailableResponse IsApplicationUpgradeAvailable(IsApplicationUpgradeAvailableRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="digiCentral.Website/GetApplicationUpgrade", ReplyAction="*")]
        GetApplicationUpgradeResponse GetApplicationUpgrade(GetApplicationUpgradeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="digiCentral.Website/IsFirmwareUpgradeAvailable", ReplyAction="*")]
        IsFirmwareUpgradeAvailableResponse IsFirmwareUpgradeAvailable(IsFirmwareUpgradeAvailableRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="digiCentral.Website/GetFirmwareUpgrade", ReplyAction="*")]
        GetFirmwareUpgradeResponse GetFirmwareUpgrade(GetFirmwareUpgradeRequest request);
    }
}
