// WCF clients of the SEFAZ NFeConsultaProtocolo4 service (SOAP body <nfeDadosMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4">,
// reply <nfeResultMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4">), one per namespace used in ServiceNFe.WsMetodo.
// The public operation returns the node inside nfeResultMsg.
namespace nfec.Wcf {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeConsultaNFRequest {
        
        /// <summary>
        /// The only body member of an unwrapped contract. Its element appears directly under the
        /// SOAP body in the NFeConsultaProtocolo4 namespace, at Order=0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4")]
        public System.Xml.XmlNode nfeDadosMsg;
        
        /// <summary>
        /// A request made this way keeps nfeDadosMsg null. nfeConsultaNF(XmlNode) uses the
        /// one-argument constructor instead.
        /// </summary>
        public nfeConsultaNFRequest() {
        }
        
        /// <summary>
        /// Keeps the caller's node reference as is, without copying or validating it.
        /// </summary>
        public nfeConsultaNFRequest(System.Xml.XmlNode nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeConsultaNFResponse {
        
        /// <summary>
        /// Receives the reply's body element when XmlSerializer reads the response. This is the
        /// value nfeConsultaNF(XmlNode) returns.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4")]
        public System.Xml.XmlNode nfeResultMsg;
        
        /// <summary>
        /// An empty response; nfeResultMsg stays null until it is assigned.
        /// </summary>
        public nfeConsultaNFResponse() {
        }
        
        /// <summary>
        /// Wraps an existing node as the response payload.
        /// </summary>
        public nfeConsultaNFResponse(System.Xml.XmlNode nfeResultMsg) {
            this.nfeResultMsg = nfeResultMsg;
        }
    }
    
    /// <summary>
    /// The service contract for all seven protocol-query clients in this file. ConfigurationName
    /// names it for config lookup, but these clients get their endpoint from constructor arguments.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4", ConfigurationName="nfec.Wcf.NFeConsultaProtocolo4Soap")]
    public interface NFeConsultaProtocolo4Soap {
        
        /// <summary>
        /// Each request carries this Action as its SOAP action. ReplyAction="*" means the reply's
        /// action is not checked. XmlSerializerFormat makes both the XmlNode members and any faults
        /// go through XmlSerializer.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/NFeConsultaProtocolo4/nfeConsultaNF", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        nfeConsultaNFResponse nfeConsultaNF(nfeConsultaNFRequest request);
    }
    
    /// <summary>
    /// Shared abstract base. ClientBase owns the channel, and the subclasses exist only as distinct
    /// type names with their own constructors.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public abstract class NFeConsultaProtocolo4Client : System.ServiceModel.ClientBase<NFeConsultaProtocolo4Soap>, NFeConsultaProtocolo4Soap {
        
        protected NFeConsultaProtocolo4Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Kept explicit so the message-contract types are not part of the public API. It forwards
        /// to the WCF proxy, which waits for the reply and raises an exception on a fault.
        /// </summary>
        nfeConsultaNFResponse NFeConsultaProtocolo4Soap.nfeConsultaNF(nfeConsultaNFRequest request) {
            return base.Channel.nfeConsultaNF(request);
        }
        
        /// <summary>
        /// Public call path: node to request, request through the channel, response to node.
        /// </summary>
        public System.Xml.XmlNode nfeConsultaNF(System.Xml.XmlNode nfeDadosMsg) {
            nfeConsultaNFRequest inValue = new nfeConsultaNFRequest(nfeDadosMsg);
            // Without the interface cast this call could not reach the explicit implementation
            // above.
            nfeConsultaNFResponse retVal = ((NFeConsultaProtocolo4Soap)(this)).nfeConsultaNF(inValue);
            // Returns just the inner node and discards the wrapper.
            return retVal.nfeResultMsg;
        }
    }
}

namespace nfec.ConsultaSVCAN {
    
    /// <summary>
    /// Adds no members; everything it does comes from NFeConsultaProtocolo4Client.
    /// </summary>
    public class NFeConsultaProtocolo4SoapClient : nfec.Wcf.NFeConsultaProtocolo4Client {
        
        public NFeConsultaProtocolo4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaSVCRS {
    
    /// <summary>
    /// Shares its simple name with the ConsultaSVCAN client; only the namespace separates them.
    /// </summary>
    public class NFeConsultaProtocolo4SoapClient : nfec.Wcf.NFeConsultaProtocolo4Client {
        
        public NFeConsultaProtocolo4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaGO {
    
    /// <summary>
    /// Identical behaviour under a different class name.
    /// </summary>
    public class NFeConsultaProtocolo4ServiceClient : nfec.Wcf.NFeConsultaProtocolo4Client {
        
        public NFeConsultaProtocolo4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaMT {
    
    /// <summary>
    /// The name is shorter than its siblings', but the inherited operation and contract are the
    /// same.
    /// </summary>
    public class NfeConsulta4SoapClient : nfec.Wcf.NFeConsultaProtocolo4Client {
        
        public NfeConsulta4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaPR {
    
    /// <summary>
    /// The class name does not set the SOAP version; that comes from the binding argument.
    /// </summary>
    public class NFeConsultaProtocolo4Soap12Client : nfec.Wcf.NFeConsultaProtocolo4Client {
        
        public NFeConsultaProtocolo4Soap12Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaRS {
    
    /// <summary>
    /// Another forwarding client, pointed at whatever address the caller supplies.
    /// </summary>
    public class NFeConsultaProtocolo4SoapClient : nfec.Wcf.NFeConsultaProtocolo4Client {
        
        public NFeConsultaProtocolo4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.ConsultaSVRS {
    
    /// <summary>
    /// Like every constructor in this file, it passes the binding and address unchanged to the base
    /// class.
    /// </summary>
    public class NFeConsultaProtocolo4SoapClient : nfec.Wcf.NFeConsultaProtocolo4Client {
        
        public NFeConsultaProtocolo4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}
