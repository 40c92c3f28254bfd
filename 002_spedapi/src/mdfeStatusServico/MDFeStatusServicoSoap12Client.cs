// Wire form (SOAP 1.2 with the CustomBinding Srv.cs builds; Action
// "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico/mdfeStatusServicoMDF"):
//   request header: <mdfeCabecMsg xmlns="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico"><cUF>CUF</cUF><versaoDados>VERSAO</versaoDados></mdfeCabecMsg>
//   request body:   <mdfeDadosMsg xmlns="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico">PAYLOAD</mdfeDadosMsg>
//   PAYLOAD is the XmlNode given to mdfeStatusServicoMDF, as an XML child.
//   reply body:     <mdfeStatusServicoMDFResult xmlns="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico">RESULT</mdfeStatusServicoMDFResult>
//   mdfeStatusServicoMDF returns the node inside mdfeStatusServicoMDFResult (RESULT's root), so its OuterXml is RESULT.
//   The header is passed by ref and replaced by a reply header mdfeCabecMsg when one is read
//   (Mono 6.8 reads none, so there it stays as sent).
namespace mdfeStatusServico
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico")]
    public partial class mdfeCabecMsg
    {
        /// <summary>
        /// A plain string sent as given; nothing here checks that it is a valid state code.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string cUF;

        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string versaoDados;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mdfeStatusServicoMDFRequest
    {
        /// <summary>
        /// MessageHeader puts this object in the SOAP header, so each request carries data in both
        /// the header and the body.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico")]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico")]
        public mdfeCabecMsg mdfeCabecMsg;

        /// <summary>
        /// An XmlNode member, so the status request is written as markup inside mdfeDadosMsg; the
        /// caller passes a parsed node, not a string.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico")]
        public System.Xml.XmlNode mdfeDadosMsg;

        public mdfeStatusServicoMDFRequest()
        {
        }

        /// <summary>
        /// Keeps the caller's header object itself; mdfeStatusServicoMDF passes the current value
        /// of its ref argument.
        /// </summary>
        public mdfeStatusServicoMDFRequest(mdfeCabecMsg mdfeCabecMsg, System.Xml.XmlNode mdfeDadosMsg)
        {
            this.mdfeCabecMsg = mdfeCabecMsg;
            this.mdfeDadosMsg = mdfeDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mdfeStatusServicoMDFResponse
    {
        /// <summary>
        /// Stays null when the reply has no mdfeCabecMsg header, which mdfeStatusServicoMDF checks
        /// before replacing the caller's header.
        /// </summary>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico")]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico")]
        public mdfeCabecMsg mdfeCabecMsg;

        /// <summary>
        /// The node inside the result element; mdfeStatusServicoMDF returns it unchanged.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico")]
        public System.Xml.XmlNode mdfeStatusServicoMDFResult;

        /// <summary>
        /// WCF creates the response through this constructor and then fills both fields from the
        /// reply.
        /// </summary>
        public mdfeStatusServicoMDFResponse()
        {
        }

        public mdfeStatusServicoMDFResponse(mdfeCabecMsg mdfeCabecMsg, System.Xml.XmlNode mdfeStatusServicoMDFResult)
        {
            this.mdfeCabecMsg = mdfeCabecMsg;
            this.mdfeStatusServicoMDFResult = mdfeStatusServicoMDFResult;
        }
    }

    internal partial class MDFeStatusServicoSoap12Client : System.ServiceModel.ClientBase<MDFeStatusServicoSoap12>
    {
        public MDFeStatusServicoSoap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Header by ref, body by value: a caller sending header H gets H back when the reply has
        /// no header, or the reply's header object when it has one.
        /// </summary>
        public System.Xml.XmlNode mdfeStatusServicoMDF(ref mdfeCabecMsg mdfeCabecMsg, System.Xml.XmlNode mdfeDadosMsg)
        {
            mdfeStatusServicoMDFRequest inValue = new mdfeStatusServicoMDFRequest(mdfeCabecMsg, mdfeDadosMsg);
            // Blocks until the reply arrives; a fault or transport error is thrown here, before
            // the ref argument is touched, so the argument keeps the header that was sent.
            mdfeStatusServicoMDFResponse retVal = base.Channel.mdfeStatusServicoMDF(inValue);
            // The null check stops a missing reply header from overwriting the caller's header
            // with null.
            if (retVal.mdfeCabecMsg != null)
                mdfeCabecMsg = retVal.mdfeCabecMsg;
            // Only the result node is returned; any reply header reaches the caller through the
            // ref argument.
            return retVal.mdfeStatusServicoMDFResult;
        }
    }
}
