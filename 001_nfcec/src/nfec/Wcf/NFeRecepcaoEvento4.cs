// WCF clients of the SEFAZ NFeRecepcaoEvento4 service (SOAP body <nfeDadosMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4">,
// reply <nfeResultMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4">), one per namespace used in ServiceNFe.WsMetodo.
// The public operation returns the node inside nfeResultMsg.
namespace nfec.Wcf {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeRecepcaoEventoRequest {
        
        /// <summary>
        /// With IsWrapped=false there is no wrapper element, so this node goes into the SOAP body
        /// directly as the nfeDadosMsg element in the event namespace. The XmlElement attribute
        /// repeats that namespace for the XmlSerializer, which the operations select.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4")]
        public System.Xml.XmlNode nfeDadosMsg;
        
        /// <summary>
        /// The XmlSerializer needs a public parameterless constructor. It leaves nfeDadosMsg null,
        /// so a request built this way sends no data; callers should use the other overload.
        /// </summary>
        public nfeRecepcaoEventoRequest() {
        }
        
        /// <summary>
        /// Keeps the caller's reference rather than a copy, so any change made to the node before
        /// the call serializes it is what gets sent.
        /// </summary>
        public nfeRecepcaoEventoRequest(System.Xml.XmlNode nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeRecepcaoEventoResponse {
        
        /// <summary>
        /// Filled from the reply's body element named nfeResultMsg in the event namespace. Both
        /// contracts in this file share this type and the request type above.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4")]
        public System.Xml.XmlNode nfeResultMsg;
        
        public nfeRecepcaoEventoResponse() {
        }
        
        public nfeRecepcaoEventoResponse(System.Xml.XmlNode nfeResultMsg) {
            this.nfeResultMsg = nfeResultMsg;
        }
    }
    
    /// <summary>
    /// ConfigurationName names the contract for configuration-file endpoints, but the clients here
    /// read no configuration; they build their channel from the binding and address passed in.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4", ConfigurationName="nfec.Wcf.NFeRecepcaoEvento4Soap")]
    public interface NFeRecepcaoEvento4Soap {
        
        /// <summary>
        /// The Action is sent with every call. ReplyAction "*" accepts a reply with any action.
        /// SupportFaults=true has the XmlSerializer read SOAP faults too, and these reach the
        /// caller as exceptions from the call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4/nfeRecepcaoEvento", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        nfeRecepcaoEventoResponse nfeRecepcaoEvento(nfeRecepcaoEventoRequest request);
    }
    
    /// <summary>
    /// Shared base of the six clients that send the nfeRecepcaoEvento action. It is abstract, so
    /// only the per-namespace subclasses below are constructed.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public abstract class NFeRecepcaoEvento4Client : System.ServiceModel.ClientBase<NFeRecepcaoEvento4Soap>, NFeRecepcaoEvento4Soap {
        
        /// <summary>
        /// No constructor reads configuration, so a binding and an endpoint address must always be
        /// supplied.
        /// </summary>
        protected NFeRecepcaoEvento4Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// The explicit implementation keeps the message-contract signature off the public surface.
        /// It forwards to the channel that ClientBase creates from the binding and address;
        /// transport errors and faults propagate to the caller.
        /// </summary>
        nfeRecepcaoEventoResponse NFeRecepcaoEvento4Soap.nfeRecepcaoEvento(nfeRecepcaoEventoRequest request) {
            return base.Channel.nfeRecepcaoEvento(request);
        }
        
        /// <summary>
        /// Wraps the caller's node in a request, sends it and unwraps the reply, so callers deal
        /// only in XmlNode values. For example, an event document node goes in and the node held in
        /// nfeResultMsg comes back.
        /// </summary>
        public System.Xml.XmlNode nfeRecepcaoEvento(System.Xml.XmlNode nfeDadosMsg) {
            nfeRecepcaoEventoRequest inValue = new nfeRecepcaoEventoRequest(nfeDadosMsg);
            // The cast is needed to reach the explicit implementation. Without it the call would
            // bind to this public method, whose XmlNode parameter does not accept a request
            // object, and the code would not compile.
            nfeRecepcaoEventoResponse retVal = ((NFeRecepcaoEvento4Soap)(this)).nfeRecepcaoEvento(inValue);
            return retVal.nfeResultMsg;
        }
    }
    
    /// <summary>
    /// A second contract for the same namespace, differing only in the operation name and action,
    /// nfeRecepcaoEventoNF. It reuses the request and response types above.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4", ConfigurationName="nfec.Wcf.NFeRecepcaoEvento4NFSoap")]
    public interface NFeRecepcaoEvento4NFSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/NFeRecepcaoEvento4/nfeRecepcaoEventoNF", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        nfeRecepcaoEventoResponse nfeRecepcaoEventoNF(nfeRecepcaoEventoRequest request);
    }
    
    /// <summary>
    /// Base of the PR and AN clients, which therefore send the nfeRecepcaoEventoNF action instead
    /// of nfeRecepcaoEvento. Otherwise its call path matches NFeRecepcaoEvento4Client.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public abstract class NFeRecepcaoEvento4NFClient : System.ServiceModel.ClientBase<NFeRecepcaoEvento4NFSoap>, NFeRecepcaoEvento4NFSoap {
        
        protected NFeRecepcaoEvento4NFClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        nfeRecepcaoEventoResponse NFeRecepcaoEvento4NFSoap.nfeRecepcaoEventoNF(nfeRecepcaoEventoRequest request) {
            return base.Channel.nfeRecepcaoEventoNF(request);
        }
        
        public System.Xml.XmlNode nfeRecepcaoEventoNF(System.Xml.XmlNode nfeDadosMsg) {
            nfeRecepcaoEventoRequest inValue = new nfeRecepcaoEventoRequest(nfeDadosMsg);
            nfeRecepcaoEventoResponse retVal = ((NFeRecepcaoEvento4NFSoap)(this)).nfeRecepcaoEventoNF(inValue);
            return retVal.nfeResultMsg;
        }
    }
}

namespace nfec.RecepcaoEventoSVCAN {
    
    /// <summary>
    /// Adds nothing beyond its constructor. Like every subclass in this file, it gives its
    /// namespace its own client type, while calls behave exactly as in the base.
    /// </summary>
    public class NFeRecepcaoEvento4SoapClient : nfec.Wcf.NFeRecepcaoEvento4Client {
        
        public NFeRecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RecepcaoEventoSVCRS {
    
    public class NFeRecepcaoEvento4SoapClient : nfec.Wcf.NFeRecepcaoEvento4Client {
        
        public NFeRecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RecepcaoEventoGO {
    
    public class NFeRecepcaoEvento4ServiceClient : nfec.Wcf.NFeRecepcaoEvento4Client {
        
        public NFeRecepcaoEvento4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RecepcaoEventoMT {
    
    public class RecepcaoEvento4SoapClient : nfec.Wcf.NFeRecepcaoEvento4Client {
        
        public RecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RecepcaoEventoRS {
    
    public class NFeRecepcaoEvento4SoapClient : nfec.Wcf.NFeRecepcaoEvento4Client {
        
        public NFeRecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RecepcaoEventoSVRS {
    
    public class NFeRecepcaoEvento4SoapClient : nfec.Wcf.NFeRecepcaoEvento4Client {
        
        public NFeRecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RecepcaoEventoPR {
    
    /// <summary>
    /// "Soap12" in the name does not set the SOAP version; for every client here that comes from
    /// the binding passed in.
    /// </summary>
    public class NFeRecepcaoEvento4Soap12Client : nfec.Wcf.NFeRecepcaoEvento4NFClient {
        
        public NFeRecepcaoEvento4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.RecepcaoEventoAN {
    
    public class NFeRecepcaoEvento4SoapClient : nfec.Wcf.NFeRecepcaoEvento4NFClient {
        
        public NFeRecepcaoEvento4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}
