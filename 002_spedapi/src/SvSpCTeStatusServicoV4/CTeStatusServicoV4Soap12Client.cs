// Wire form (SOAP 1.2 with the CustomBinding Srv.cs builds; Action "http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4/cteStatusServicoCT"):
//   request body: <cteDadosMsg xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4">PAYLOAD</cteDadosMsg>
//   PAYLOAD is the XmlElement given to the cteStatusServicoCTRequest constructor, as an XML child.
//   reply body:   <cteStatusServicoCTResult xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4">RESULT</cteStatusServicoCTResult>
//   cteStatusServicoCTResult is that whole element (not the node inside it), so its InnerXml is RESULT.
namespace SvSpCTeStatusServicoV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteStatusServicoCTRequest
    {
        /// <summary>
        /// With IsWrapped=false and Order=0, this node is the only body element, cteDadosMsg, with
        /// nothing wrapped around it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4")]
        public System.Xml.XmlNode cteDadosMsg;

        /// <summary>
        /// The XmlSerializer needs a public parameterless constructor. This one leaves cteDadosMsg
        /// null.
        /// </summary>
        public cteStatusServicoCTRequest()
        {
        }

        /// <summary>
        /// Stores the node as given, without parsing. Unlike the GTVe, OS and Sinc requests, which
        /// take a string, this one needs a ready XmlNode, and the SvRsCTeStatusServicoV4 request
        /// passes its node straight here.
        /// </summary>
        public cteStatusServicoCTRequest(System.Xml.XmlNode cteDadosMsg)
        {
            this.cteDadosMsg = cteDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteStatusServicoCTResponse
    {
        /// <summary>
        /// XmlAnyElement with this Name captures the whole cteStatusServicoCTResult element of the
        /// reply, so the service answer is its InnerXml.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute(Name="cteStatusServicoCTResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4")]
        public System.Xml.XmlElement cteStatusServicoCTResult;

        public cteStatusServicoCTResponse()
        {
        }

        /// <summary>
        /// The SvRs response calls this to rewrap the element returned by the base client.
        /// </summary>
        public cteStatusServicoCTResponse(System.Xml.XmlElement cteStatusServicoCTResult)
        {
            this.cteStatusServicoCTResult = cteStatusServicoCTResult;
        }
    }

    internal partial class CTeStatusServicoV4Soap12Client : System.ServiceModel.ClientBase<CTeStatusServicoV4Soap12>
    {
        public CTeStatusServicoV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Makes one blocking call through the channel that ClientBase opens from the binding and
        /// address. SOAP faults and transport failures come out as exceptions from this call.
        /// </summary>
        public cteStatusServicoCTResponse cteStatusServicoCT(cteStatusServicoCTRequest request)
        {
            return base.Channel.cteStatusServicoCT(request);
        }
    }
}
