namespace Brarito.TicketServices.Proxy.service
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Request", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Contract.Schema")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GetEmailByCardRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(UpdateTicketLockRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ReleaseTicketLockRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SendNotificationRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TicketLockRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PlaceOrderRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(GetTicketsRequest))]
    internal class Request : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string BundleVersionField;
        
        private Brarito.TicketServices.Proxy.service.ChannelType ChannelTypeField;
        
        private string EngineVersionField;
        
        private int KioskIdField;
        
        private System.DateTime MessageDateTimeUtcField;
        
        private System.Guid MessageIdField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string BundleVersion {
            get {
                return this.BundleVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.BundleVersionField, value) != true)) {
                    this.BundleVersionField = value;
                    this.RaisePropertyChanged("BundleVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Brarito.TicketServices.Proxy.service.ChannelType ChannelType {
            get {
                return this.ChannelTypeField;
            }
            set {
                if ((this.ChannelTypeField.Equals(value) != true)) {
                    this.ChannelTypeField = value;
                    this.RaisePropertyChanged("ChannelType");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string EngineVersion {
            get {
                return this.EngineVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.EngineVersionField, value) != true)) {
                    this.EngineVersionField = value;
                    this.RaisePropertyChanged("EngineVersion");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int KioskId {
            get {
                return this.KioskIdField;
            }
            set {
                if ((this.KioskIdField.Equals(value) != true)) {
                    this.KioskIdField = value;
                    this.RaisePropertyChanged("KioskId");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.DateTime MessageDateTimeUtc {
            get {
                return this.MessageDateTimeUtcField;
            }
            set {
                if ((this.MessageDateTimeUtcField.Equals(value) != true)) {
                    this.MessageDateTimeUtcField = value;
                    this.RaisePropertyChanged("MessageDateTimeUtc");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid MessageId {
            get {
                return this.MessageIdField;
            }
            set {
                if ((this.MessageIdField.Equals(value) != true)) {
                    this.MessageIdField = value;
                    this.RaisePropertyChanged("MessageId");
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TicketLockRequest", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Con" +
        "tract.Schema")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(UpdateTicketLockRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ReleaseTicketLockRequest))]
    internal class TicketLockRequest : Request {
        
        private System.Guid LockGuidField;
        
        private int QuantityField;
        
        private int TicketGroupIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid LockGuid {
            get {
                return this.LockGuidField;
            }
            set {
                if ((this.LockGuidField.Equals(value) != true)) {
                    this.LockGuidField = value;
                    this.RaisePropertyChanged("LockGuid");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Quantity {
            get {
                return this.QuantityField;
            }
            set {
                if ((this.QuantityField.Equals(value) != true)) {
                    this.QuantityField = value;
                    this.RaisePropertyChanged("Quantity");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int TicketGroupId {
            get {
                return this.TicketGroupIdField;
            }
            set {
                if ((this.TicketGroupIdField.Equals(value) != true)) {
                    this.TicketGroupIdField = value;
                    this.RaisePropertyChanged("TicketGroupId");
                }
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UpdateTicketLockRequest", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Con" +
        "tract.Schema.UpdateTicketLock")]
    internal class UpdateTicketLockRequest : TicketLockRequest {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReleaseTicketLockRequest", Namespace="http://schemas.datacontract.org/2004/07/Brarito.Ticketing.ControllerServices.Con" +
        "tract.Schema.ReleaseTicketLock")]
    internal class ReleaseTicketLockRequest : TicketLockRequest {
    }
}
