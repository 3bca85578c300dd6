namespace dravodor.solteto.wsgecfdi {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="svCFDISoap", Namespace="https://stamp-service.example/wsgecfdi/")]
    public partial class svCFDI : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback obtenerCFDIOperationCompleted;
        
        private System.Threading.SendOrPostCallback cancelarCFDIOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public svCFDI() {
            this.Url = global::dravodor.solteto.Properties.Settings.Default.dravodor_solteto_wsgecfdi_svCFDI;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event obtenerCFDICompletedEventHandler obtenerCFDICompleted;
        
        /// <remarks/>
        public event cancelarCFDICompletedEventHandler cancelarCFDICompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://stamp-service.example/wsgecfdi/obtenerCFDI", RequestNamespace="https://stamp-service.example/wsgecfdi/", ResponseNamespace="https://stamp-service.example/wsgecfdi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public respuestaTimbrar obtenerCFDI([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] xmlZipFile, string nic, string pwd, string idCFD, string idSucursal) {
            object[] results = this.Invoke("obtenerCFDI", new object[] {
                        xmlZipFile,
                        nic,
                        pwd,
                        idCFD,
                        idSucursal});
            return ((respuestaTimbrar)(results[0]));
        }
        
        /// <remarks/>
        public void obtenerCFDIAsync(byte[] xmlZipFile, string nic, string pwd, string idCFD, string idSucursal) {
            this.obtenerCFDIAsync(xmlZipFile, nic, pwd, idCFD, idSucursal, null);
        }
        
        /// <remarks/>
        public void obtenerCFDIAsync(byte[] xmlZipFile, string nic, string pwd, string idCFD, string idSucursal, object userState) {
            if ((this.obtenerCFDIOperationCompleted == null)) {
                this.obtenerCFDIOperationCompleted = new System.Threading.SendOrPostCallback(this.OnobtenerCFDIOperationCompleted);
            }
            this.InvokeAsync("obtenerCFDI", new object[] {
                        xmlZipFile,
                        nic,
                        pwd,
                        idCFD,
                        idSucursal}, this.obtenerCFDIOperationCompleted, userState);
        }
        
        private void OnobtenerCFDIOperationCompleted(object arg) {
            if ((this.obtenerCFDICompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.obtenerCFDICompleted(this, new obtenerCFDICompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("https://stamp-service.example/wsgecfdi/cancelarCFDI", RequestNamespace="https://stamp-service.example/wsgecfdi/", ResponseNamespace="https://stamp-service.example/wsgecfdi/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public respuestaCancelacion cancelarCFDI(string nic, string pwd, string rfc, string[] uuid_uiCFD, [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] pfx, string pfxPwd) {
            object[] results = this.Invoke("cancelarCFDI", new object[] {
                        nic,
                        pwd,
                        rfc,
                        uuid_uiCFD,
                        pfx,
                        pfxPwd});
            return ((respuestaCancelacion)(results[0]));
        }
        
        /// <remarks/>
        public void cancelarCFDIAsync(string nic, string pwd, string rfc, string[] uuid_uiCFD, byte[] pfx, string pfxPwd) {
            this.cancelarCFDIAsync(nic, pwd, rfc, uuid_uiCFD, pfx, pfxPwd, null);
        }
        
        /// <remarks/>
        public void cancelarCFDIAsync(string nic, string pwd, string rfc, string[] uuid_uiCFD, byte[] pfx, string pfxPwd, object userState) {
            if ((this.cancelarCFDIOperationCompleted == null)) {
                this.cancelarCFDIOperationCompleted = new System.Threading.SendOrPostCallback(this.OncancelarCFDIOperationCompleted);
            }
            this.InvokeAsync("cancelarCFDI", new object[] {
                        nic,
                        pwd,
                        rfc,
                        uuid_uiCFD,
                        pfx,
                        pfxPwd}, this.cancelarCFDIOperationCompleted, userState);
        }
        
        private void OncancelarCFDIOperationCompleted(object arg) {
            if ((this.cancelarCFDICompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.cancelarCFDICompleted(this, new cancelarCFDICompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class obtenerCFDICompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal obtenerCFDICompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public respuestaTimbrar Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((respuestaTimbrar)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class cancelarCFDICompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        
        internal cancelarCFDICompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public respuestaCancelacion Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((respuestaCancelacion)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void obtenerCFDICompletedEventHandler(object sender, obtenerCFDICompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.17929")]
    public delegate void cancelarCFDICompletedEventHandler(object sender, cancelarCFDICompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://stamp-service.example/wsgecfdi/")]
    public partial class respuestaTimbrar {
        
        private long errorCodigoField;
        
        private string errorDescripcionField;
        
        private byte[] cfdiField;
        
        /// <remarks/>
        public long ErrorCodigo {
            get {
                return this.errorCodigoField;
            }
            set {
                this.errorCodigoField = value;
            }
        }
        
        /// <remarks/>
        public string ErrorDescripcion {
            get {
                return this.errorDescripcionField;
            }
            set {
                this.errorDescripcionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] cfdi {
            get {
                return this.cfdiField;
            }
            set {
                this.cfdiField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://stamp-service.example/wsgecfdi/")]
    public partial class respuestaCancelacion {
        
        private long errorCodigoField;
        
        private string errorDescripcionField;
        
        private string ackField;
        
        private string textField;
        
        private string[] uuidField;
        
        /// <remarks/>
        public long ErrorCodigo {
            get {
                return this.errorCodigoField;
            }
            set {
                this.errorCodigoField = value;
            }
        }
        
        /// <remarks/>
        public string ErrorDescripcion {
            get {
                return this.errorDescripcionField;
            }
            set {
                this.errorDescripcionField = value;
            }
        }
        
        /// <remarks/>
        public string ack {
            get {
                return this.ackField;
            }
            set {
                this.ackField = value;
            }
        }
        
        /// <remarks/>
        public string text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
        
        /// <remarks/>
        public string[] uuid {
            get {
                return this.uuidField;
            }
            set {
                this.uuidField = value;
            }
        }
    }
}
