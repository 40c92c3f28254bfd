// Wire form (SOAP 1.2 with the CustomBinding Srv.cs builds; Action "http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4/cteRecepcaoOS"):
//   request body: <cteDadosMsg xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4">PAYLOAD</cteDadosMsg>
//   PAYLOAD is the string given to the cteRecepcaoOSRequest constructor: when it parses as XML, its
//   document element goes as an XML child; otherwise the string goes as (escaped) text.
//   reply body:   <cteRecepcaoOSResult xmlns="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4">RESULT</cteRecepcaoOSResult>
//   cteRecepcaoOSResult is that whole element (not the node inside it), so its InnerXml is RESULT.
namespace SvSpCTeRecepcaoOSV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class cteRecepcaoOSRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4")]
        public System.Xml.XmlNode cteDadosMsg;

        public cteRecepcaoOSRequest()
        {
        }

        public cteRecepcaoOSRequest(string cteDadosMsg)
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
    public partial class cteRecepcaoOSResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute(Name="cteRecepcaoOSResult", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4")]
        public System.Xml.XmlElement cteRecepcaoOSResult;

        public cteRecepcaoOSResponse()
        {
        }

        public cteRecepcaoOSResponse(System.Xml.XmlElement cteRecepcaoOSResult)
        {
            this.cteRecepcaoOSResult = cteRecepcaoOSResult;
        }
    }

    internal partial class CTeRecepcaoOSV4Soap12Client : System.ServiceModel.ClientBase<CTeRecepcaoOSV4Soap12>
    {
        public CTeRecepcaoOSV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteRecepcaoOSResponse cteRecepcaoOS(cteRecepcaoOSRequest request)
        {
            return base.Channel.cteRecepcaoOS(request);
        }
    }
}
