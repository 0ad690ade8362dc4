namespace TaldaVo.ConnectLink.Common.Services.Galberix {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="RTCFile", Namespace="http://schemas.datacontract.org/2004/07/ZalvoRa.FileServices")]
    public partial class RTCFile : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private bool IsOnFileSystemField;
        
        private int MediaPathIDField;
        
        private TaldaVo.ConnectLink.Common.Services.Galberix.FileName NameField;
        
        private TaldaVo.ConnectLink.Common.Services.Galberix.RelativePath RelPathField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsOnFileSystem {
            get {
                return this.IsOnFileSystemField;
            }
            set {
                this.IsOnFileSystemField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MediaPathID {
            get {
                return this.MediaPathIDField;
            }
            set {
                this.MediaPathIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TaldaVo.ConnectLink.Common.Services.Galberix.FileName Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public TaldaVo.ConnectLink.Common.Services.Galberix.RelativePath RelPath {
            get {
                return this.RelPathField;
            }
            set {
                this.RelPathField = value;
            }
        }
    }
}
