// Wire form (SOAP 1.2 with the CustomBinding Srv.cs builds; Action "http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4/cteRecepcaoEvento"):
//   request body: <cteDadosMsg xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4">PAYLOAD</cteDadosMsg>
//   PAYLOAD is the XmlElement given to the cteRecepcaoEventoRequest constructor, as an XML child.
//   reply body:   <cteRecepcaoEventoResult xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4">RESULT</cteRecepcaoEventoResult>
//   cteRecepcaoEventoResult is that whole element (not the node inside it), so its InnerXml is RESULT.
namespace SvSpCteRecepcaoEvento
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteRecepcaoEventoRequest
    {
        /// <summary>
        /// Unwrapped contract with one body member: this element is the whole SOAP body, so no
        /// operation wrapper surrounds it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4")]
        public System.Xml.XmlNode cteDadosMsg;

        public cteRecepcaoEventoRequest()
        {
        }

        /// <summary>
        /// Keeps a reference to the caller's node, which is serialized only when the call runs, so
        /// changes made to the node before then are what get sent.
        /// </summary>
        public cteRecepcaoEventoRequest(System.Xml.XmlNode cteDadosMsg)
        {
            this.cteDadosMsg = cteDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteRecepcaoEventoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute(Name="cteRecepcaoEventoResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4")]
        public System.Xml.XmlElement cteRecepcaoEventoResult;

        /// <summary>
        /// WCF creates the response through this constructor when it reads the reply.
        /// </summary>
        public cteRecepcaoEventoResponse()
        {
        }

        public cteRecepcaoEventoResponse(System.Xml.XmlElement cteRecepcaoEventoResult)
        {
            this.cteRecepcaoEventoResult = cteRecepcaoEventoResult;
        }
    }

    internal partial class CTeRecepcaoEventoV4Soap12Client : System.ServiceModel.ClientBase<CTeRecepcaoEventoV4Soap12>
    {
        /// <summary>
        /// The binding and address come from the caller (Srv.cs builds the binding), so no
        /// configuration file is read.
        /// </summary>
        public CTeRecepcaoEventoV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Sends the request as built and returns the whole response object, unlike the MDF-e and
        /// ABRASF clients, which return only the result; callers read cteRecepcaoEventoResult
        /// themselves.
        /// </summary>
        public cteRecepcaoEventoResponse cteRecepcaoEvento(cteRecepcaoEventoRequest request)
        {
            // Channel is created from the constructor's binding and address on first use; SOAP
            // faults and transport errors are thrown from here as exceptions.
            return base.Channel.cteRecepcaoEvento(request);
        }
    }
}
