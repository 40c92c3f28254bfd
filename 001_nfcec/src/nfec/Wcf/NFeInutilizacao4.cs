// WCF clients of the SEFAZ NFeInutilizacao4 service (SOAP body <nfeDadosMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4">,
// reply <nfeResultMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4">), one per namespace used in ServiceNFe.WsMetodo.
// The public operation returns the node inside nfeResultMsg.
namespace nfec.Wcf {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeInutilizacaoNFRequest {
        
        /// <summary>
        /// The request's sole unwrapped body member, holding the caller's node in the
        /// NFeInutilizacao4 namespace at Order=0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4")]
        public System.Xml.XmlNode nfeDadosMsg;
        
        /// <summary>
        /// Creates a request with nfeDadosMsg null. The public wrapper below never calls this
        /// constructor.
        /// </summary>
        public nfeInutilizacaoNFRequest() {
        }
        
        /// <summary>
        /// Stores the given node reference as is, with no null check.
        /// </summary>
        public nfeInutilizacaoNFRequest(System.Xml.XmlNode nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeInutilizacaoNFResponse {
        
        /// <summary>
        /// XmlSerializer places the reply body element here, and nfeInutilizacaoNF(XmlNode) returns
        /// it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4")]
        public System.Xml.XmlNode nfeResultMsg;
        
        /// <summary>
        /// Leaves nfeResultMsg null until it is set.
        /// </summary>
        public nfeInutilizacaoNFResponse() {
        }
        
        public nfeInutilizacaoNFResponse(System.Xml.XmlNode nfeResultMsg) {
            this.nfeResultMsg = nfeResultMsg;
        }
    }
    
    /// <summary>
    /// The contract behind the six inutilizacao clients. ConfigurationName is only a config lookup
    /// name, since these clients are built from explicit binding and address values.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4", ConfigurationName="nfec.Wcf.NFeInutilizacao4Soap")]
    public interface NFeInutilizacao4Soap {
        
        /// <summary>
        /// The Action is sent as each request's SOAP action, and ReplyAction="*" accepts any reply
        /// action. The XmlSerializer format, with fault support, matches the XmlNode members and
        /// their XmlElement attributes.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/NFeInutilizacao4/nfeInutilizacaoNF", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        nfeInutilizacaoNFResponse nfeInutilizacaoNF(nfeInutilizacaoNFRequest request);
    }
    
    /// <summary>
    /// Base for every inutilizacao client. ClientBase holds the channel and its lifetime, so
    /// callers should close or abort each instance.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public abstract class NFeInutilizacao4Client : System.ServiceModel.ClientBase<NFeInutilizacao4Soap>, NFeInutilizacao4Soap {
        
        protected NFeInutilizacao4Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// The explicit implementation keeps the wrappers internal to the call. It delegates to the
        /// proxy channel, which blocks for the reply and turns a fault into an exception.
        /// </summary>
        nfeInutilizacaoNFResponse NFeInutilizacao4Soap.nfeInutilizacaoNF(nfeInutilizacaoNFRequest request) {
            return base.Channel.nfeInutilizacaoNF(request);
        }
        
        /// <summary>
        /// Wraps the node, sends it, and unwraps the reply, in that order.
        /// </summary>
        public System.Xml.XmlNode nfeInutilizacaoNF(System.Xml.XmlNode nfeDadosMsg) {
            nfeInutilizacaoNFRequest inValue = new nfeInutilizacaoNFRequest(nfeDadosMsg);
            // The interface cast is needed to reach the explicitly implemented method.
            nfeInutilizacaoNFResponse retVal = ((NFeInutilizacao4Soap)(this)).nfeInutilizacaoNF(inValue);
            // Only the inner reply node comes back to the caller.
            return retVal.nfeResultMsg;
        }
    }
}

namespace nfec.InutilizacaoSVCAN {
    
    /// <summary>
    /// Has no members of its own; behaviour lives entirely in NFeInutilizacao4Client.
    /// </summary>
    public class NFeInutilizacao4SoapClient : nfec.Wcf.NFeInutilizacao4Client {
        
        public NFeInutilizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.InutilizacaoGO {
    
    /// <summary>
    /// Differs from its siblings only by type name.
    /// </summary>
    public class NFeInutilizacao4ServiceClient : nfec.Wcf.NFeInutilizacao4Client {
        
        public NFeInutilizacao4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.InutilizacaoMT {
    
    /// <summary>
    /// Spelled "Nfe" but otherwise the same pass-through client.
    /// </summary>
    public class NfeInutilizacao4SoapClient : nfec.Wcf.NFeInutilizacao4Client {
        
        public NfeInutilizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.InutilizacaoPR {
    
    /// <summary>
    /// The SOAP version in use depends on the binding passed here, not on the class name.
    /// </summary>
    public class NFeInutilizacao4Soap12Client : nfec.Wcf.NFeInutilizacao4Client {
        
        public NFeInutilizacao4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.InutilizacaoRS {
    
    /// <summary>
    /// Another empty subclass whose target is set by the address argument.
    /// </summary>
    public class NFeInutilizacao4SoapClient : nfec.Wcf.NFeInutilizacao4Client {
        
        public NFeInutilizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.InutilizacaoSVRS {
    
    public class NFeInutilizacao4SoapClient : nfec.Wcf.NFeInutilizacao4Client {
        
        /// <summary>
        /// Forwards the binding and address to ClientBase unchanged, like every constructor above.
        /// </summary>
        public NFeInutilizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}
