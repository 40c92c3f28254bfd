// Wire form (SOAP 1.2 with the CustomBinding Srv.cs builds; Action "http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4/cteConsultaCT"):
//   request body: <cteDadosMsg xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4">PAYLOAD</cteDadosMsg>
//   PAYLOAD is the XmlElement given to the cteConsultaCTRequest constructor, as an XML child.
//   reply body:   <cteConsultaCTResult xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4">RESULT</cteConsultaCTResult>
//   cteConsultaCTResult is that whole element (not the node inside it), so its InnerXml is RESULT.
namespace SvSpCTeConsultaV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteConsultaCTRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4")]
        public System.Xml.XmlNode cteDadosMsg;

        public cteConsultaCTRequest()
        {
        }

        public cteConsultaCTRequest(System.Xml.XmlNode cteDadosMsg)
        {
            this.cteDadosMsg = cteDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteConsultaCTResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute(Name="cteConsultaCTResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4")]
        public System.Xml.XmlElement cteConsultaCTResult;

        public cteConsultaCTResponse()
        {
        }

        public cteConsultaCTResponse(System.Xml.XmlElement cteConsultaCTResult)
        {
            this.cteConsultaCTResult = cteConsultaCTResult;
        }
    }

    internal partial class CTeConsultaV4Soap12Client : System.ServiceModel.ClientBase<CTeConsultaV4Soap12>
    {
        public CTeConsultaV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteConsultaCTResponse cteConsultaCT(cteConsultaCTRequest request)
        {
            return base.Channel.cteConsultaCT(request);
        }
    }
}
