// WCF clients of the SEFAZ CadConsultaCadastro4 service (SOAP body <nfeDadosMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4">,
// reply <nfeResultMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4">), one per namespace used in ServiceNFe.WsMetodo.
// The public operation returns the node inside nfeResultMsg.
namespace nfec.Wcf {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class consultaCadastroRequest {
        
        /// <summary>
        /// This is the only body member, and because the message contract is not wrapped, its
        /// element sits directly in the SOAP body. Order=0 gives it the first and only position,
        /// and the namespace here is the one written on the wire.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4")]
        public System.Xml.XmlNode nfeDadosMsg;
        
        /// <summary>
        /// Leaves nfeDadosMsg null until it is assigned. The public consultaCadastro method below
        /// uses the other constructor instead.
        /// </summary>
        public consultaCadastroRequest() {
        }
        
        /// <summary>
        /// Keeps a reference to the caller's node as given, with no checks. Any change made to that
        /// node before the call runs shows up in the request.
        /// </summary>
        public consultaCadastroRequest(System.Xml.XmlNode nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class consultaCadastroResponse {
        
        /// <summary>
        /// Filled when the reply is read with XmlSerializer. It holds the body element of this name
        /// and namespace, which consultaCadastro(XmlNode) returns to the caller.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4")]
        public System.Xml.XmlNode nfeResultMsg;
        
        /// <summary>
        /// Creates an empty response whose nfeResultMsg stays null until it is set.
        /// </summary>
        public consultaCadastroResponse() {
        }
        
        public consultaCadastroResponse(System.Xml.XmlNode nfeResultMsg) {
            this.nfeResultMsg = nfeResultMsg;
        }
    }
    
    /// <summary>
    /// This contract is shared by every client class in this file. ConfigurationName is the name a
    /// config file would use for it, but these clients receive their binding and address as
    /// constructor arguments.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4", ConfigurationName="nfec.Wcf.CadConsultaCadastro4Soap")]
    public interface CadConsultaCadastro4Soap {
        
        /// <summary>
        /// Action is sent as the SOAP action of each request, and ReplyAction="*" accepts a reply
        /// with any action. XmlSerializerFormat serializes the XmlNode fields with XmlSerializer,
        /// and SupportFaults lets faults be read through it too.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro4/consultaCadastro", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        consultaCadastroResponse consultaCadastro(consultaCadastroRequest request);
    }
    
    /// <summary>
    /// ClientBase owns the channel, so subclasses only supply the binding and endpoint. Each
    /// instance should be closed, or aborted after a failure, like any other ClientBase.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public abstract class CadConsultaCadastro4Client : System.ServiceModel.ClientBase<CadConsultaCadastro4Soap>, CadConsultaCadastro4Soap {
        
        protected CadConsultaCadastro4Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Implemented explicitly so the request and response wrapper types stay off the public
        /// surface. It forwards to the proxy channel, which sends the message and waits for the
        /// reply; a SOAP fault arrives as an exception.
        /// </summary>
        consultaCadastroResponse CadConsultaCadastro4Soap.consultaCadastro(consultaCadastroRequest request) {
            return base.Channel.consultaCadastro(request);
        }
        
        public System.Xml.XmlNode consultaCadastro(System.Xml.XmlNode nfeDadosMsg) {
            consultaCadastroRequest inValue = new consultaCadastroRequest(nfeDadosMsg);
            // The cast is needed because the interface method is implemented explicitly and cannot
            // be called through this class directly.
            consultaCadastroResponse retVal = ((CadConsultaCadastro4Soap)(this)).consultaCadastro(inValue);
            // Only the inner node is returned, and the response wrapper is dropped.
            return retVal.nfeResultMsg;
        }
    }
}

namespace nfec.ConsultaCadastroBA {
    
    /// <summary>
    /// Adds nothing to the base class; it only gives the client a type name in this namespace.
    /// Which server it reaches depends entirely on the binding and address passed in.
    /// </summary>
    public class CadConsultaCadastro4SoapClient : nfec.Wcf.CadConsultaCadastro4Client {
        
        /// <summary>
        /// Passes both arguments unchanged to the base constructor, as do the sibling classes
        /// below.
        /// </summary>
        public CadConsultaCadastro4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaCadastroCE {
    
    /// <summary>
    /// Same behaviour as the other ConsultaCadastro clients; only the type name differs.
    /// </summary>
    public class CadConsultaCadastroSoap12Client : nfec.Wcf.CadConsultaCadastro4Client {
        
        public CadConsultaCadastroSoap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaCadastroGO {
    
    /// <summary>
    /// Another empty subclass; every call goes through
    /// nfec.Wcf.CadConsultaCadastro4Client.consultaCadastro.
    /// </summary>
    public class CadConsultaCadastro4ServiceClient : nfec.Wcf.CadConsultaCadastro4Client {
        
        public CadConsultaCadastro4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaCadastroMT {
    
    /// <summary>
    /// Identical to its siblings except for the class name.
    /// </summary>
    public class CadConsultaCadastroSoapClient : nfec.Wcf.CadConsultaCadastro4Client {
        
        public CadConsultaCadastroSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaCadastroPR {
    
    /// <summary>
    /// The name differs, but the SOAP version actually used comes from the binding the caller
    /// passes in, not from this class.
    /// </summary>
    public class CadConsultaCadastro4Soap12Client : nfec.Wcf.CadConsultaCadastro4Client {
        
        public CadConsultaCadastro4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaCadastroSVRS {
    
    /// <summary>
    /// The same class name as in the ConsultaCadastroBA namespace, kept apart only by its
    /// namespace.
    /// </summary>
    public class CadConsultaCadastro4SoapClient : nfec.Wcf.CadConsultaCadastro4Client {
        
        public CadConsultaCadastro4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}
