// The SVRS service has the same contract as the SEFAZ-SP one, so these types reuse SvSpCTeRecepcaoGTVeV4
// (same namespace, Action and wire form, described at the top of SvSpCTeRecepcaoGTVeV4/CTeRecepcaoGTVeV4Soap12Client.cs).
namespace SvRsCTeRecepcaoGTVeV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class cteRecepcaoGTVeRequest : SvSpCTeRecepcaoGTVeV4.cteRecepcaoGTVeRequest
    {
        public cteRecepcaoGTVeRequest(string cteDadosMsg) :
                base(cteDadosMsg)
        {
        }
    }

    public partial class cteRecepcaoGTVeResponse : SvSpCTeRecepcaoGTVeV4.cteRecepcaoGTVeResponse
    {
        public cteRecepcaoGTVeResponse(System.Xml.XmlElement cteRecepcaoGTVeResult) :
                base(cteRecepcaoGTVeResult)
        {
        }
    }

    internal partial class CTeRecepcaoGTVeV4Soap12Client : SvSpCTeRecepcaoGTVeV4.CTeRecepcaoGTVeV4Soap12Client
    {
        public CTeRecepcaoGTVeV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteRecepcaoGTVeResponse cteRecepcaoGTVe(cteRecepcaoGTVeRequest request)
        {
            return new cteRecepcaoGTVeResponse(base.cteRecepcaoGTVe(request).cteRecepcaoGTVeResult);
        }
    }
}
