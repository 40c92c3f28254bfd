// Wire form (SOAP 1.2 with the CustomBinding Srv.cs builds; Action "http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4/cteRecepcaoGTVe"):
//   request body: <cteDadosMsg xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4">PAYLOAD</cteDadosMsg>
//   PAYLOAD is the string given to the cteRecepcaoGTVeRequest constructor: when it parses as XML, its
//   document element goes as an XML child; otherwise the string goes as (escaped) text.
//   reply body:   <cteRecepcaoGTVeResult xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4">RESULT</cteRecepcaoGTVeResult>
//   cteRecepcaoGTVeResult is that whole element (not the node inside it), so its InnerXml is RESULT.
namespace SvSpCTeRecepcaoGTVeV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteRecepcaoGTVeRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4")]
        public System.Xml.XmlNode cteDadosMsg;

        public cteRecepcaoGTVeRequest()
        {
        }

        public cteRecepcaoGTVeRequest(string cteDadosMsg)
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
    public partial class cteRecepcaoGTVeResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute(Name="cteRecepcaoGTVeResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4")]
        public System.Xml.XmlElement cteRecepcaoGTVeResult;

        public cteRecepcaoGTVeResponse()
        {
        }

        public cteRecepcaoGTVeResponse(System.Xml.XmlElement cteRecepcaoGTVeResult)
        {
            this.cteRecepcaoGTVeResult = cteRecepcaoGTVeResult;
        }
    }

    internal partial class CTeRecepcaoGTVeV4Soap12Client : System.ServiceModel.ClientBase<CTeRecepcaoGTVeV4Soap12>
    {
        public CTeRecepcaoGTVeV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteRecepcaoGTVeResponse cteRecepcaoGTVe(cteRecepcaoGTVeRequest request)
        {
            return base.Channel.cteRecepcaoGTVe(request);
        }
    }
}
