// WCF clients of the SEFAZ NFeStatusServico4 service (SOAP body <nfeDadosMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4">,
// reply <nfeResultMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4">), one per namespace used in ServiceNFe.WsMetodo.
// The public operation returns the node inside nfeResultMsg.
namespace nfec.Wcf {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeStatusServicoNFRequest {
        
        /// <summary>
        /// Serialized as the bare nfeDadosMsg body element in the NFeStatusServico4 namespace,
        /// because the message contract sets IsWrapped=false.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4")]
        public System.Xml.XmlNode nfeDadosMsg;
        
        /// <summary>
        /// Needed by the XmlSerializer; a request built with it carries a null nfeDadosMsg.
        /// </summary>
        public nfeStatusServicoNFRequest() {
        }
        
        /// <summary>
        /// Stores the caller's reference, not a copy, so the node as it stands when the call
        /// serializes it is what gets sent.
        /// </summary>
        public nfeStatusServicoNFRequest(System.Xml.XmlNode nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeStatusServicoNFResponse {
        
        /// <summary>
        /// Holds the reply's nfeResultMsg body element, which the public method returns without any
        /// check.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4")]
        public System.Xml.XmlNode nfeResultMsg;
        
        public nfeStatusServicoNFResponse() {
        }
        
        public nfeStatusServicoNFResponse(System.Xml.XmlNode nfeResultMsg) {
            this.nfeResultMsg = nfeResultMsg;
        }
    }
    
    /// <summary>
    /// The clients here read no configuration, so this ConfigurationName does not decide their
    /// endpoint; the binding and address given to the constructor do.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4", ConfigurationName="nfec.Wcf.NFeStatusServico4Soap")]
    public interface NFeStatusServico4Soap {
        
        /// <summary>
        /// The action sent is nfeStatusServicoNF under the service namespace. ReplyAction "*"
        /// accepts a reply with any action, and SupportFaults=true lets SOAP faults be read and
        /// raised as exceptions.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/NFeStatusServico4/nfeStatusServicoNF", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        nfeStatusServicoNFResponse nfeStatusServicoNF(nfeStatusServicoNFRequest request);
    }
    
    /// <summary>
    /// Abstract base; all seven subclasses below, PR included, inherit this call path unchanged and
    /// add only a constructor.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public abstract class NFeStatusServico4Client : System.ServiceModel.ClientBase<NFeStatusServico4Soap>, NFeStatusServico4Soap {
        
        protected NFeStatusServico4Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Forwards to the channel that ClientBase builds. It is reachable only through the
        /// interface, hence the cast in the public method.
        /// </summary>
        nfeStatusServicoNFResponse NFeStatusServico4Soap.nfeStatusServicoNF(nfeStatusServicoNFRequest request) {
            return base.Channel.nfeStatusServicoNF(request);
        }
        
        /// <summary>
        /// The single public entry point: it wraps the status request node, calls through the
        /// interface and returns the reply node, so callers never handle the message types.
        /// </summary>
        public System.Xml.XmlNode nfeStatusServicoNF(System.Xml.XmlNode nfeDadosMsg) {
            nfeStatusServicoNFRequest inValue = new nfeStatusServicoNFRequest(nfeDadosMsg);
            nfeStatusServicoNFResponse retVal = ((NFeStatusServico4Soap)(this)).nfeStatusServicoNF(inValue);
            return retVal.nfeResultMsg;
        }
    }
}

namespace nfec.StatusServicoSVCAN {
    
    public class NFeStatusServico4SoapClient : nfec.Wcf.NFeStatusServico4Client {
        
        public NFeStatusServico4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.StatusServicoSVCRS {
    
    public class NFeStatusServico4SoapClient : nfec.Wcf.NFeStatusServico4Client {
        
        public NFeStatusServico4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.StatusServicoGO {
    
    public class NFeStatusServico4ServiceClient : nfec.Wcf.NFeStatusServico4Client {
        
        public NFeStatusServico4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.StatusServicoMT {
    
    public class NfeStatusServico4SoapClient : nfec.Wcf.NFeStatusServico4Client {
        
        public NfeStatusServico4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.StatusServicoPR {
    
    /// <summary>
    /// "Soap12" in the name does not choose the SOAP version; the binding supplied by the caller
    /// does.
    /// </summary>
    public class NFeStatusServico4Soap12Client : nfec.Wcf.NFeStatusServico4Client {
        
        public NFeStatusServico4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.StatusServicoRS {
    
    public class NFeStatusServico4SoapClient : nfec.Wcf.NFeStatusServico4Client {
        
        public NFeStatusServico4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.StatusServicoSVRS {
    
    public class NFeStatusServico4SoapClient : nfec.Wcf.NFeStatusServico4Client {
        
        public NFeStatusServico4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}
