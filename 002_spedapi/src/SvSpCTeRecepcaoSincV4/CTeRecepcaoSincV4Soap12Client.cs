// Wire form (SOAP 1.2 with the CustomBinding Srv.cs builds; Action "http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4/cteRecepcao"):
//   request body: <cteDadosMsg xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4">PAYLOAD</cteDadosMsg>
//   PAYLOAD is the string given to the cteRecepcaoRequest constructor: when it parses as XML, its
//   document element goes as an XML child; otherwise the string goes as (escaped) text.
//   reply body:   <cteRecepcaoResult xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4">RESULT</cteRecepcaoResult>
//   cteRecepcaoResult is that whole element (not the node inside it), so its InnerXml is RESULT.
namespace SvSpCTeRecepcaoSincV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteRecepcaoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4")]
        public System.Xml.XmlNode cteDadosMsg;

        public cteRecepcaoRequest()
        {
        }

        public cteRecepcaoRequest(string cteDadosMsg)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                doc.LoadXml(cteDadosMsg);
                this.cteDadosMsg = doc.DocumentElement;
            }
            catch (System.Xml.XmlException)
            {
                this.cteDadosMsg = doc.CreateTextNode(cteDadosMsg);
            }
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteRecepcaoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute(Name="cteRecepcaoResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4")]
        public System.Xml.XmlElement cteRecepcaoResult;

        public cteRecepcaoResponse()
        {
        }

        public cteRecepcaoResponse(System.Xml.XmlElement cteRecepcaoResult)
        {
            this.cteRecepcaoResult = cteRecepcaoResult;
        }
    }

    internal partial class CTeRecepcaoSincV4Soap12Client : System.ServiceModel.ClientBase<CTeRecepcaoSincV4Soap12>
    {
        public CTeRecepcaoSincV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteRecepcaoResponse cteRecepcao(cteRecepcaoRequest request)
        {
            return base.Channel.cteRecepcao(request);
        }
    }
}
