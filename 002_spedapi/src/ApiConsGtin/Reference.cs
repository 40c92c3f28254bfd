namespace ApiConsGtin {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("nfeConsultaGTINResult", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN", IsNullable=true)]
    public partial class nfeResultMsg {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN", IsNullable=true)]
    public partial class nfeCabecMsg {
        
        public string cUF;
        
        public string versaoDados;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN/ccgConsGTINRequest")]
    [System.Xml.Serialization.XmlRootAttribute("nfeDadosMsg", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN/ccgConsGTINRequest", IsNullable=false)]
    public partial class nfeDadosMsg {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN")]
    [System.Xml.Serialization.XmlRootAttribute("nfeConsultaGTINResult", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN", IsNullable=true)]
    public partial class nfeResultMsg1 {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN")]
    [System.Xml.Serialization.XmlRootAttribute("nfeCabecMsg", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN", IsNullable=false)]
    public partial class nfeCabecMsg1 {
        
        public string cUF;
        
        public string versaoDados;
    }
    
    /// <summary>
    /// <para xml:lang="pt-BR">Request do web service nfeConsultaGTIN</para>
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN/ccgConsGTINRequest", IsNullable=true)]
    public partial class ccgConsGTINRequest {
        
        public ccgConsGTINRequestBody Body;
        
        /// <summary>
        /// Construtor de ccgConsGTINRequest classes.
        /// </summary>
        public ccgConsGTINRequest() {
        }
        
        /// <summary>
        /// Construtor de ccgConsGTINRequest classes.
        /// </summary>
        public ccgConsGTINRequest(ccgConsGTINRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("nfeConsultaGTINResult", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN", IsNullable=true)]
    public partial class Result {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("nfeCabecMsg", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN", IsNullable=true)]
    public partial class Cabec {
        
        public string cUF;
        
        public string versaoDados;
    }

    /// <summary>
    /// Representa o corpo do request do web service nfeConsultaGTIN
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "8.0.0.6")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ccgConsGTINRequest", WrapperNamespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN/ccgConsGTINRequest", IsWrapped=true)]
    public partial class ccgConsGTINRequestBody {
        
        /// <summary>
        /// <para xml:lang="pt-BR">Arquivo XML com o tipo de consulta individual do GTIN</para>
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN/ccgConsGTINRequest", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("nfeDadosMsg")]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement nfeDadosMsg;
        
        /// <summary>
        /// Construtor de ccgConsGTINRequestBody classes.
        /// </summary>
        public ccgConsGTINRequestBody() {
        }
        
        /// <summary>
        /// Construtor de ccgConsGTINRequestBody classes.
        /// </summary>
        public ccgConsGTINRequestBody(System.Xml.XmlElement nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
}
