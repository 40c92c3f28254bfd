// WCF clients of the SEFAZ NFeAutorizacao4 service (SOAP body <nfeDadosMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4">,
// reply <nfeResultMsg xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4">), one per namespace used in ServiceNFe.WsMetodo.
// The public operation returns the node inside nfeResultMsg.
namespace nfec.Wcf {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeAutorizacaoLoteRequest {
        
        /// <summary>
        /// The single unwrapped body member carries the caller's node in the NFeAutorizacao4
        /// namespace. Order=0 is its only slot.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4")]
        public System.Xml.XmlNode nfeDadosMsg;
        
        /// <summary>
        /// Leaves nfeDadosMsg null. The public nfeAutorizacaoLote method never uses this
        /// constructor.
        /// </summary>
        public nfeAutorizacaoLoteRequest() {
        }
        
        /// <summary>
        /// Stores the node reference as given. Nothing here checks for null or validates the
        /// content.
        /// </summary>
        public nfeAutorizacaoLoteRequest(System.Xml.XmlNode nfeDadosMsg) {
            this.nfeDadosMsg = nfeDadosMsg;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class nfeAutorizacaoLoteResponse {
        
        /// <summary>
        /// Set from the reply body when XmlSerializer reads the message. The public wrapper hands
        /// this node back as its result.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4")]
        public System.Xml.XmlNode nfeResultMsg;
        
        /// <summary>
        /// Builds an empty response with nfeResultMsg null.
        /// </summary>
        public nfeAutorizacaoLoteResponse() {
        }
        
        public nfeAutorizacaoLoteResponse(System.Xml.XmlNode nfeResultMsg) {
            this.nfeResultMsg = nfeResultMsg;
        }
    }
    
    /// <summary>
    /// The one contract behind all six client classes below. The namespace matches the body members
    /// above, and ConfigurationName only matters if a config file refers to this contract.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4", ConfigurationName="nfec.Wcf.NFeAutorizacao4Soap")]
    public interface NFeAutorizacao4Soap {
        
        /// <summary>
        /// The Action value goes out as the SOAP action on each request. ReplyAction="*" accepts
        /// replies with any action. XmlSerializer is used for both messages and faults, which is
        /// what the XmlNode fields and XmlElement attributes rely on.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/NFeAutorizacao4/nfeAutorizacaoLote", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        nfeAutorizacaoLoteResponse nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request);
    }
    
    /// <summary>
    /// The only logic shared by the autorizacao clients lives here. Subclasses just forward the
    /// binding and address to ClientBase, which holds the channel and must be closed or aborted by
    /// the caller.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public abstract class NFeAutorizacao4Client : System.ServiceModel.ClientBase<NFeAutorizacao4Soap>, NFeAutorizacao4Soap {
        
        protected NFeAutorizacao4Client(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// The explicit implementation hides the message wrappers. Channel is the WCF proxy, so
        /// this call blocks until a reply comes back; a fault or transport error surfaces as an
        /// exception.
        /// </summary>
        nfeAutorizacaoLoteResponse NFeAutorizacao4Soap.nfeAutorizacaoLote(nfeAutorizacaoLoteRequest request) {
            return base.Channel.nfeAutorizacaoLote(request);
        }
        
        /// <summary>
        /// Flow of a call: wrap the node in a request, send it through the explicit interface
        /// method, then return the node from the response.
        /// </summary>
        public System.Xml.XmlNode nfeAutorizacaoLote(System.Xml.XmlNode nfeDadosMsg) {
            nfeAutorizacaoLoteRequest inValue = new nfeAutorizacaoLoteRequest(nfeDadosMsg);
            // Casting to the interface is the only way to reach the explicitly implemented method.
            nfeAutorizacaoLoteResponse retVal = ((NFeAutorizacao4Soap)(this)).nfeAutorizacaoLote(inValue);
            // The caller gets only the reply's inner node, not the response object.
            return retVal.nfeResultMsg;
        }
    }
}

namespace nfec.AutorizacaoSVCAN {
    
    /// <summary>
    /// An empty subclass, so any change to how calls work belongs in NFeAutorizacao4Client. The
    /// endpoint comes from the caller.
    /// </summary>
    public class NFeAutorizacao4SoapClient : nfec.Wcf.NFeAutorizacao4Client {
        
        public NFeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.AutorizacaoSVCRS {
    
    /// <summary>
    /// Has the same simple name as the AutorizacaoSVCAN client; only the namespace tells them
    /// apart.
    /// </summary>
    public class NFeAutorizacao4SoapClient : nfec.Wcf.NFeAutorizacao4Client {
        
        public NFeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.AutorizacaoGO {
    
    /// <summary>
    /// Same behaviour as its siblings; only the class name differs.
    /// </summary>
    public class NFeAutorizacao4ServiceClient : nfec.Wcf.NFeAutorizacao4Client {
        
        public NFeAutorizacao4ServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.AutorizacaoMT {
    
    /// <summary>
    /// Uses the lower-case "Nfe" spelling in its name but inherits the same operation.
    /// </summary>
    public class NfeAutorizacao4SoapClient : nfec.Wcf.NFeAutorizacao4Client {
        
        public NfeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.AutorizacaoRS {
    
    /// <summary>
    /// Another pass-through client; the address argument alone decides where requests go.
    /// </summary>
    public class NFeAutorizacao4SoapClient : nfec.Wcf.NFeAutorizacao4Client {
        
        public NFeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}

namespace nfec.AutorizacaoSVRS {
    
    /// <summary>
    /// Its constructor, like every other one here, hands both arguments straight to ClientBase.
    /// </summary>
    public class NFeAutorizacao4SoapClient : nfec.Wcf.NFeAutorizacao4Client {
        
        public NFeAutorizacao4SoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
    }
}
