// Wire form (WSHttpBinding as Srv.cs builds it: SOAP 1.2 with WS-Addressing headers; Action
// "http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN/ccgConsGTIN"):
//   request body: <ccgConsGTINRequest xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN/ccgConsGTINRequest"><nfeDadosMsg>PAYLOAD</nfeDadosMsg></ccgConsGTINRequest>
//   PAYLOAD is the XmlElement given to ccgConsGTIN (the consGTIN document), as an XML child (seen on
//   Mono 6.8, where the XmlElement+XmlAnyElement member ccgConsGTINRequestBody.nfeDadosMsg writes the <nfeDadosMsg> wrapper).
//   reply body:   <nfeConsultaGTINResult xmlns="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN">RESULT</nfeConsultaGTINResult>
//   ccgConsGTIN returns the whole nfeConsultaGTINResult element (not the node inside it), so its InnerXml is RESULT.
namespace ApiConsGtin
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN", ConfigurationName="ApiConsGtin.ccgConsGTINSoap")]
    internal interface ccgConsGTINSoap
    {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN/ccgConsGTIN", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ccgConsGTINResponse ccgConsGTIN(ccgConsGTINRequestBody request);
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class ccgConsGTINResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN", Order=0)]
        [System.Xml.Serialization.XmlAnyElementAttribute(Name="nfeConsultaGTINResult", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/ccgConsGTIN")]
        public System.Xml.XmlElement nfeConsultaGTINResult;

        public ccgConsGTINResponse()
        {
        }

        public ccgConsGTINResponse(System.Xml.XmlElement nfeConsultaGTINResult)
        {
            this.nfeConsultaGTINResult = nfeConsultaGTINResult;
        }
    }

    internal partial class ccgConsGTINSoapClient : System.ServiceModel.ClientBase<ccgConsGTINSoap>
    {
        public ccgConsGTINSoapClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public System.Xml.XmlElement ccgConsGTIN(System.Xml.XmlElement nfeDadosMsg)
        {
            ccgConsGTINResponse retVal = base.Channel.ccgConsGTIN(new ccgConsGTINRequestBody(nfeDadosMsg));
            return retVal.nfeConsultaGTINResult;
        }
    }
}
