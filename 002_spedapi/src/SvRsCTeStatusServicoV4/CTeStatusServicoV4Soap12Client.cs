// The SVRS service has the same contract as the SEFAZ-SP one, so these types reuse SvSpCTeStatusServicoV4
// (same namespace, Action and wire form, described at the top of SvSpCTeStatusServicoV4/CTeStatusServicoV4Soap12Client.cs).
namespace SvRsCTeStatusServicoV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class cteStatusServicoCTRequest : SvSpCTeStatusServicoV4.cteStatusServicoCTRequest
    {
        public cteStatusServicoCTRequest(System.Xml.XmlNode cteDadosMsg) :
                base(cteDadosMsg)
        {
        }
    }

    public partial class cteStatusServicoCTResponse : SvSpCTeStatusServicoV4.cteStatusServicoCTResponse
    {
        public cteStatusServicoCTResponse(System.Xml.XmlElement cteStatusServicoCTResult) :
                base(cteStatusServicoCTResult)
        {
        }
    }

    internal partial class CTeStatusServicoV4Soap12Client : SvSpCTeStatusServicoV4.CTeStatusServicoV4Soap12Client
    {
        public CTeStatusServicoV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteStatusServicoCTResponse cteStatusServicoCT(cteStatusServicoCTRequest request)
        {
            return new cteStatusServicoCTResponse(base.cteStatusServicoCT(request).cteStatusServicoCTResult);
        }
    }
}
