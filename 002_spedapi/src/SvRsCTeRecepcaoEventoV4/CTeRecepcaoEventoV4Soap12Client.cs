// The SVRS service has the same contract as the SEFAZ-SP one, so these types reuse SvSpCteRecepcaoEvento
// (same namespace, Action and wire form, described at the top of SvSpCteRecepcaoEvento/CTeRecepcaoEventoV4Soap12Client.cs).
namespace SvRsCTeRecepcaoEventoV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class cteRecepcaoEventoRequest : SvSpCteRecepcaoEvento.cteRecepcaoEventoRequest
    {
        public cteRecepcaoEventoRequest(System.Xml.XmlNode cteDadosMsg) :
                base(cteDadosMsg)
        {
        }
    }

    public partial class cteRecepcaoEventoResponse : SvSpCteRecepcaoEvento.cteRecepcaoEventoResponse
    {
        public cteRecepcaoEventoResponse(System.Xml.XmlElement cteRecepcaoEventoResult) :
                base(cteRecepcaoEventoResult)
        {
        }
    }

    internal partial class CTeRecepcaoEventoV4Soap12Client : SvSpCteRecepcaoEvento.CTeRecepcaoEventoV4Soap12Client
    {
        public CTeRecepcaoEventoV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteRecepcaoEventoResponse cteRecepcaoEvento(cteRecepcaoEventoRequest request)
        {
            return new cteRecepcaoEventoResponse(base.cteRecepcaoEvento(request).cteRecepcaoEventoResult);
        }
    }
}
