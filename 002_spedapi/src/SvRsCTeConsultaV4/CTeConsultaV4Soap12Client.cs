// The SVRS service has the same contract as the SEFAZ-SP one, so these types reuse SvSpCTeConsultaV4
// (same namespace, Action and wire form, described at the top of SvSpCTeConsultaV4/CTeConsultaV4Soap12Client.cs).
namespace SvRsCTeConsultaV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class cteConsultaCTRequest : SvSpCTeConsultaV4.cteConsultaCTRequest
    {
        public cteConsultaCTRequest(System.Xml.XmlNode cteDadosMsg) :
                base(cteDadosMsg)
        {
        }
    }

    public partial class cteConsultaCTResponse : SvSpCTeConsultaV4.cteConsultaCTResponse
    {
        public cteConsultaCTResponse(System.Xml.XmlElement cteConsultaCTResult) :
                base(cteConsultaCTResult)
        {
        }
    }

    internal partial class CTeConsultaV4Soap12Client : SvSpCTeConsultaV4.CTeConsultaV4Soap12Client
    {
        public CTeConsultaV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteConsultaCTResponse cteConsultaCT(cteConsultaCTRequest request)
        {
            return new cteConsultaCTResponse(base.cteConsultaCT(request).cteConsultaCTResult);
        }
    }
}
