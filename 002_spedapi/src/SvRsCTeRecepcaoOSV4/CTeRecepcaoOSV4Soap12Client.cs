// The SVRS service has the same contract as the SEFAZ-SP one, so these types reuse SvSpCTeRecepcaoOSV4
// (same namespace, Action and wire form, described at the top of SvSpCTeRecepcaoOSV4/CTeRecepcaoOSV4Soap12Client.cs).
namespace SvRsCTeRecepcaoOSV4
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    public partial class cteRecepcaoOSRequest : SvSpCTeRecepcaoOSV4.cteRecepcaoOSRequest
    {
        public cteRecepcaoOSRequest(string cteDadosMsg) :
                base(cteDadosMsg)
        {
        }
    }

    public partial class cteRecepcaoOSResponse : SvSpCTeRecepcaoOSV4.cteRecepcaoOSResponse
    {
        public cteRecepcaoOSResponse(System.Xml.XmlElement cteRecepcaoOSResult) :
                base(cteRecepcaoOSResult)
        {
        }
    }

    internal partial class CTeRecepcaoOSV4Soap12Client : SvSpCTeRecepcaoOSV4.CTeRecepcaoOSV4Soap12Client
    {
        public CTeRecepcaoOSV4Soap12Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public cteRecepcaoOSResponse cteRecepcaoOS(cteRecepcaoOSRequest request)
        {
            return new cteRecepcaoOSResponse(base.cteRecepcaoOS(request).cteRecepcaoOSResult);
        }
    }
}
