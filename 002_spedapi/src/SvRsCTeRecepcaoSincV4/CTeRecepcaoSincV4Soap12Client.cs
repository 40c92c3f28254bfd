// The SVRS service has the same contract as the SEFAZ-SP one, so these types reuse SvSpCTeRecepcaoSincV4
// (same namespace, Action and wire form, described at the top of SvSpCTeRecepcaoSincV4/CTeRecepcaoSincV4Soap12Client.cs).
namespace SvRsCTeRecepcaoSincV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class cteRecepcaoRequest : SvSpCTeRecepcaoSincV4.cteRecepcaoRequest
    {
        public cteRecepcaoRequest(string cteDadosMsg) :
                base(cteDadosMsg)
        {
        }
    }

    public partial class cteRecepcaoResponse : SvSpCTeRecepcaoSincV4.cteRecepcaoResponse
    {
        public cteRecepcaoResponse(System.Xml.XmlElement cteRecepcaoResult) :
                base(cteRecepcaoResult)
        {
        }
    }

    internal partial class CTeRecepcaoSincV4Soap12Client : SvSpCTeRecepcaoSincV4.CTeRecepcaoSincV4Soap12Client
    {
        public CTeRecepcaoSincV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteRecepcaoResponse cteRecepcao(cteRecepcaoRequest request)
        {
            return new cteRecepcaoResponse(base.cteRecepcao(request).cteRecepcaoResult);
        }
    }
}
