// WCF clients of the SEFAZ NFeRetAutorizacao4 service (SOAP body <nfeDadosMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4">,
// reply <nfeResultMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4">), one per namespace used in ServiceNFe.WsMetodo.
// The public operation returns the node inside nfeResultMsg.
namespace nfec.Wcf {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeRetAutorizacaoLoteRequest {
        
        /// <summary>
        /// Sent as the bare nfeDadosMsg body element in the NFeRetAutorizacao4 namespace. The node
        /// is kept by reference, so any change made to it before the call serializes it is sent.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4")]
        public System.Xml.XmlNode nfeDadosMsg;
        
        /// <summary>
        /// Required by the XmlSerializer; it leaves nfeDadosMsg null.
        /// </summary>
        public nfeRetAutorizacaoLoteRequest() {
        }
        
        public nfeRetAutorizacaoLoteRequest(System.Xml.XmlNode nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeRetAutorizacaoLoteResponse {
        
        /// <summary>
        /// Receives the reply's nfeResultMsg body element; nfeRetAutorizacaoLote on the client
        /// returns this field as it is.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4")]
        public System.Xml.XmlNode nfeResultMsg;
        
        public nfeRetAutorizacaoLoteResponse() {
        }
        
        public nfeRetAutorizacaoLoteResponse(System.Xml.XmlNode nfeResultMsg) {
            this.nfeResultMsg = nfeResultMsg;
        }
    }
    
    /// <summary>
    /// This service has a single contract, so every client in this file, the PR one included, sends
    /// the same nfeRetAutorizacaoLote action.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4", ConfigurationName="nfec.Wcf.NFeRetAutorizacao4Soap")]
    public interface NFeRetAutorizacao4Soap {
        
        /// <summary>
        /// ReplyAction "*" accepts a reply with any action. With SupportFaults=true the
        /// XmlSerializer also reads SOAP faults, which reach the caller as exceptions.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4/nfeRetAutorizacaoLote", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        nfeRetAutorizacaoLoteResponse nfeRetAutorizacaoLote(nfeRetAutorizacaoLoteRequest request);
    }
    
    /// <summary>
    /// Abstract base that holds the whole call path; the seven subclasses below only forward the
    /// binding and address to it.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public abstract class NFeRetAutorizacao4Client : System.ServiceModel.ClientBase<NFeRetAutorizacao4Soap>, NFeRetAutorizacao4Soap {
        
        /// <summary>
        /// No configuration-based constructor exists, so callers must pass both a binding and an
        /// endpoint address.
        /// </summary>
        protected NFeRetAutorizacao4Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// The explicit implementation hands the request to the channel that ClientBase builds. It
        /// is reachable only through the interface, which is why the public method casts this.
        /// </summary>
        nfeRetAutorizacaoLoteResponse NFeRetAutorizacao4Soap.nfeRetAutorizacaoLote(nfeRetAutorizacaoLoteRequest request) {
            return base.Channel.nfeRetAutorizacaoLote(request);
        }
        
        /// <summary>
        /// Wraps the caller's node in a request, sends it through the explicit implementation and
        /// returns the nfeResultMsg field of the reply.
        /// </summary>
        public System.Xml.XmlNode nfeRetAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            nfeRetAutorizacaoLoteRequest inValue = new nfeRetAutorizacaoLoteRequest(nfeDadosMsg);
            nfeRetAutorizacaoLoteResponse retVal = ((NFeRetAutorizacao4Soap)(this)).nfeRetAutorizacaoLote(inValue);
            return retVal.nfeResultMsg;
        }
    }
}

namespace nfec.RetAutorizacaoSVCAN {
    
    public class NFeRetAutorizacao4SoapClient : nfec.Wcf.NFeRetAutorizacao4Client {
        
        public NFeRetAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RetAutorizacaoSVCRS {
    
    public class NFeRetAutorizacao4SoapClient : nfec.Wcf.NFeRetAutorizacao4Client {
        
        public NFeRetAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RetAutorizacaoGO {
    
    public class NFeRetAutorizacao4ServiceClient : nfec.Wcf.NFeRetAutorizacao4Client {
        
        public NFeRetAutorizacao4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RetAutorizacaoMT {
    
    /// <summary>
    /// Apart from the casing of its name, it is identical to its siblings; callers must use the
    /// name exactly as spelled.
    /// </summary>
    public class NfeRetAutorizacao4SoapClient : nfec.Wcf.NFeRetAutorizacao4Client {
        
        public NfeRetAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RetAutorizacaoPR {
    
    /// <summary>
    /// Despite the "Soap12" name, it shares the same base as the other clients here; the SOAP
    /// version is set only by the binding passed in.
    /// </summary>
    public class NFeRetAutorizacao4Soap12Client : nfec.Wcf.NFeRetAutorizacao4Client {
        
        public NFeRetAutorizacao4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RetAutorizacaoRS {
    
    public class NFeRetAutorizacao4SoapClient : nfec.Wcf.NFeRetAutorizacao4Client {
        
        public NFeRetAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RetAutorizacaoSVRS {
    
    public class NFeRetAutorizacao4SoapClient : nfec.Wcf.NFeRetAutorizacao4Client {
        
        public NFeRetAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}
