namespace ACCSupportMonitor.WS_UAT_GREGV2 {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:acergroup.registration")]
    public class RegisterProductV4 : object, System.ComponentModel.INotifyPropertyChanged {
        
        private Registration registrationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public Registration registration {
            get {
                return this.registrationField;
            }
            set {
                this.registrationField = value;
                this.RaisePropertyChanged("registration");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:acergroup.registration")]
    public class RegisterProductV4Response : object, System.ComponentModel.INotifyPropertyChanged {
        
        private RegistrationStatus registerProductV4ResultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RegistrationStatus RegisterProductV4Result {
            get {
                return this.registerProductV4ResultField;
            }
            set {
                this.registerProductV4ResultField = value;
                this.RaisePropertyChanged("RegisterProductV4Result");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:acergroup.registration")]
    public enum BrandEnum {
        
        /// <remarks/>
        Pb,
        
        /// <remarks/>
        Alririo,
        
        /// <remarks/>
        Gateway,
        
        /// <remarks/>
        Quadelios,
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterProductV4Request {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:acergroup.registration", Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4 RegisterProductV4;
        
        public RegisterProductV4Request() {
        }
        
        public RegisterProductV4Request(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4 RegisterProductV4) {
            this.RegisterProductV4 = RegisterProductV4;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterProductV4Response1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:acergroup.registration", Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response RegisterProductV4Response;
        
        public RegisterProductV4Response1() {
        }
        
        public RegisterProductV4Response1(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response RegisterProductV4Response) {
            this.RegisterProductV4Response = RegisterProductV4Response;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.webml.org/webservices/wsdl", ConfigurationName="WS_UAT_GREGV2.WebServiceCustomerRegistrationType")]
    public interface WebServiceCustomerRegistrationType {
        
        // CODEGEN: Generating message contract since the operation RegisterEmailOOBE is neither RPC nor document wrapped.
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1 RegisterEmailOOBE(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1> RegisterEmailOOBEAsync(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest request);
        
        // CODEGEN: Generating message contract since the operation RegisterEmailOOBEV2 is neither RPC nor document wrapped.
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1 RegisterEmailOOBEV2(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1> RegisterEmailOOBEV2Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request request);
        
        // CODEGEN: Generating message contract since the operation RegisterProductV4 is neither RPC nor document wrapped.
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1 RegisterProductV4(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1> RegisterProductV4Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request request);
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class WebServiceCustomerRegistrationTypeClient : System.ServiceModel.ClientBase<ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType>, ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType {
        
        public WebServiceCustomerRegistrationTypeClient() {
        }
        
        public WebServiceCustomerRegistrationTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WebServiceCustomerRegistrationTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceCustomerRegistrationTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceCustomerRegistrationTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1 ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterEmailOOBE(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest request) {
            return base.Channel.RegisterEmailOOBE(request);
        }
        
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse RegisterEmailOOBE(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBE RegisterEmailOOBE1) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest();
            inValue.RegisterEmailOOBE = RegisterEmailOOBE1;
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1 retVal = ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterEmailOOBE(inValue);
            return retVal.RegisterEmailOOBEResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1> ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterEmailOOBEAsync(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest request) {
            return base.Channel.RegisterEmailOOBEAsync(request);
        }
        
        public System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse1> RegisterEmailOOBEAsync(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBE RegisterEmailOOBE) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBERequest();
            inValue.RegisterEmailOOBE = RegisterEmailOOBE;
            return ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterEmailOOBEAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1 ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterEmailOOBEV2(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request request) {
            return base.Channel.RegisterEmailOOBEV2(request);
        }
        
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response RegisterEmailOOBEV2(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2 RegisterEmailOOBEV21) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request();
            inValue.RegisterEmailOOBEV2 = RegisterEmailOOBEV21;
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1 retVal = ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterEmailOOBEV2(inValue);
            return retVal.RegisterEmailOOBEV2Response;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1> ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterEmailOOBEV2Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request request) {
            return base.Channel.RegisterEmailOOBEV2Async(request);
        }
        
        public System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response1> RegisterEmailOOBEV2Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2 RegisterEmailOOBEV2) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Request();
            inValue.RegisterEmailOOBEV2 = RegisterEmailOOBEV2;
            return ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterEmailOOBEV2Async(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1 ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterProductV4(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request request) {
            return base.Channel.RegisterProductV4(request);
        }
        
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response RegisterProductV4(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4 RegisterProductV41) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request();
            inValue.RegisterProductV4 = RegisterProductV41;
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1 retVal = ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterProductV4(inValue);
            return retVal.RegisterProductV4Response;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1> ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType.RegisterProductV4Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request request) {
            return base.Channel.RegisterProductV4Async(request);
        }
        
        public System.Threading.Tasks.Task<ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Response1> RegisterProductV4Async(ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4 RegisterProductV4) {
            ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request inValue = new ACCSupportMonitor.WS_UAT_GREGV2.RegisterProductV4Request();
            inValue.RegisterProductV4 = RegisterProductV4;
            return ((ACCSupportMonitor.WS_UAT_GREGV2.WebServiceCustomerRegistrationType)(this)).RegisterProductV4Async(inValue);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:acergroup.registration")]
    public class RegisterEmailOOBE : object, System.ComponentModel.INotifyPropertyChanged {
        
        private Registration registrationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public Registration registration {
            get {
                return this.registrationField;
            }
            set {
                this.registrationField = value;
                this.RaisePropertyChanged("registration");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:acergroup.registration")]
    public class RegisterEmailOOBEResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private RegistrationStatus registerEmailOOBEResultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RegistrationStatus RegisterEmailOOBEResult {
            get {
                return this.registerEmailOOBEResultField;
            }
            set {
                this.registerEmailOOBEResultField = value;
                this.RaisePropertyChanged("RegisterEmailOOBEResult");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterEmailOOBERequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:acergroup.registration", Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBE RegisterEmailOOBE;
        
        public RegisterEmailOOBERequest() {
        }
        
        public RegisterEmailOOBERequest(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBE RegisterEmailOOBE) {
            this.RegisterEmailOOBE = RegisterEmailOOBE;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterEmailOOBEResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:acergroup.registration", Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse RegisterEmailOOBEResponse;
        
        public RegisterEmailOOBEResponse1() {
        }
        
        public RegisterEmailOOBEResponse1(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEResponse RegisterEmailOOBEResponse) {
            this.RegisterEmailOOBEResponse = RegisterEmailOOBEResponse;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:acergroup.registration")]
    public class RegisterEmailOOBEV2 : object, System.ComponentModel.INotifyPropertyChanged {
        
        private Registration registrationField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public Registration registration {
            get {
                return this.registrationField;
            }
            set {
                this.registrationField = value;
                this.RaisePropertyChanged("registration");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:acergroup.registration")]
    public class RegisterEmailOOBEV2Response : object, System.ComponentModel.INotifyPropertyChanged {
        
        private RegistrationStatus registerEmailOOBEV2ResultField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public RegistrationStatus RegisterEmailOOBEV2Result {
            get {
                return this.registerEmailOOBEV2ResultField;
            }
            set {
                this.registerEmailOOBEV2ResultField = value;
                this.RaisePropertyChanged("RegisterEmailOOBEV2Result");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterEmailOOBEV2Request {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:acergroup.registration", Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2 RegisterEmailOOBEV2;
        
        public RegisterEmailOOBEV2Request() {
        }
        
        public RegisterEmailOOBEV2Request(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2 RegisterEmailOOBEV2) {
            this.RegisterEmailOOBEV2 = RegisterEmailOOBEV2;
        }
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegisterEmailOOBEV2Response1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:acergroup.registration", Order=0)]
        public ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response RegisterEmailOOBEV2Response;
        
        public RegisterEmailOOBEV2Response1() {
        }
        
        public RegisterEmailOOBEV2Response1(ACCSupportMonitor.WS_UAT_GREGV2.RegisterEmailOOBEV2Response RegisterEmailOOBEV2Response) {
            this.RegisterEmailOOBEV2Response = RegisterEmailOOBEV2Response;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:acergroup.registration")]
    public class Registration : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string serialNumberField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string serialNumber {
            get {
                return this.serialNumberField;
            }
            set {
                this.serialNumberField = value;
                this.RaisePropertyChanged("serialNumber");
            }
        }
        
        private string brandField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string brand {
            get {
                return this.brandField;
            }
            set {
                this.brandField = value;
                this.RaisePropertyChanged("brand");
            }
        }
        
        private string countryField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string country {
            get {
                return this.countryField;
            }
            set {
                this.countryField = value;
                this.RaisePropertyChanged("country");
            }
        }
        
        private string languageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
                this.RaisePropertyChanged("language");
            }
        }
        
        private string osField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string os {
            get {
                return this.osField;
            }
            set {
                this.osField = value;
                this.RaisePropertyChanged("os");
            }
        }
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:acergroup.registration")]
    public class RegistrationStatus : object, System.ComponentModel.INotifyPropertyChanged {
        
        /// <remarks/>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
