namespace UploadService.Services.Galberix {
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// The server's handle of a file being uploaded. The client reads none of its members: what the
    /// server puts in it is kept in ExtensionData and sent back unchanged with each chunk.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="RTCFile", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.FileServices")]
    public class RTCFile : object, System.Runtime.Serialization.IExtensibleDataObject {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    /// <summary>
    /// Contact record of IContact; no member is read here.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="SimpleContact", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
    public class SimpleContact : object, System.Runtime.Serialization.IExtensibleDataObject {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    /// <summary>
    /// Contact list filter of IContact.GetContactList; no member is read here.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="SimpleContactFilter", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
    public class SimpleContactFilter : object, System.Runtime.Serialization.IExtensibleDataObject {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    /// <summary>
    /// Job list filter of IJob.GetList; no member is read here.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="SimpleJobFilter", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces.Public")]
    public class SimpleJobFilter : object, System.Runtime.Serialization.IExtensibleDataObject {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
    
    /// <summary>
    /// Fault detail of IJob.Save when the account's report limit is reached.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportOverLimitFault", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public class ReportOverLimitFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
}
