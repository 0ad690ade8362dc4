namespace TaldaVo.ConnectLink.Common.Services.Galberix {
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Name of an uploaded file inside RTCFile. The client reads nothing of it: the content the
    /// server sent is kept as it came and sent back unchanged with each chunk.
    /// </summary>
    public partial class FileName : IXmlSerializable {
        private string mContent = string.Empty;
        
        public XmlSchema GetSchema() {
            return null;
        }
        
        public void ReadXml(XmlReader reader) {
            mContent = reader.ReadInnerXml();
        }
        
        public void WriteXml(XmlWriter writer) {
            writer.WriteRaw(mContent);
        }
    }
    
    /// <summary>
    /// Folder of an uploaded file inside RTCFile, kept as the server sent it (see FileName).
    /// </summary>
    public partial class RelativePath : IXmlSerializable {
        private string mContent = string.Empty;
        
        public XmlSchema GetSchema() {
            return null;
        }
        
        public void ReadXml(XmlReader reader) {
            mContent = reader.ReadInnerXml();
        }
        
        public void WriteXml(XmlWriter writer) {
            writer.WriteRaw(mContent);
        }
    }
    
    /// <summary>
    /// Fault detail of IJob.Save when the account's report limit is reached.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportOverLimitFault", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.BusinessInterfaces")]
    public partial class ReportOverLimitFault : object, System.Runtime.Serialization.IExtensibleDataObject {
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
    }
}
