// Wire form (SOAP 1.2 with the CustomBinding Srv.cs builds; Action
// "http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc/mdfeRecepcao"), no SOAP header:
//   request body: <mdfeDadosMsg xmlns="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc">TEXT</mdfeDadosMsg>
//   TEXT is the string given to mdfeRecepcao (Srv.cs passes the gzip+Base64 MDF-e), as element text.
//   reply body:   <mdfeRecepcaoResult xmlns="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc">RESULT</mdfeRecepcaoResult>
//   mdfeRecepcao returns the node inside mdfeRecepcaoResult (RESULT's root), so its OuterXml is RESULT;
//   RESULT must be an XML element there, as text it would come back escaped.
namespace mdfeAutorizacaoSinc
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mdfeRecepcaoRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc")]
        public string mdfeDadosMsg;

        public mdfeRecepcaoRequest()
        {
        }

        public mdfeRecepcaoRequest(string mdfeDadosMsg)
        {
            this.mdfeDadosMsg = mdfeDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class mdfeRecepcaoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc")]
        public System.Xml.XmlNode mdfeRecepcaoResult;

        public mdfeRecepcaoResponse()
        {
        }

        public mdfeRecepcaoResponse(System.Xml.XmlNode mdfeRecepcaoResult)
        {
            this.mdfeRecepcaoResult = mdfeRecepcaoResult;
        }
    }

    internal partial class MDFeRecepcaoSincSoap12Client : System.ServiceModel.ClientBase<MDFeRecepcaoSincSoap12>
    {
        public MDFeRecepcaoSincSoap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public System.Xml.XmlNode mdfeRecepcao(string mdfeDadosMsg)
        {
            mdfeRecepcaoRequest inValue = new mdfeRecepcaoRequest(mdfeDadosMsg);
            mdfeRecepcaoResponse retVal = base.Channel.mdfeRecepcao(inValue);
            return retVal.mdfeRecepcaoResult;
        }
    }
}
