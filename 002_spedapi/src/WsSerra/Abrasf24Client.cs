// Wire form (SOAP 1.1 with the BasicHttpBinding Srv.cs builds; SOAPAction "http://nfse.abrasf.org.br/Abrasf24/<op>Request",
// reply Action "http://nfse.abrasf.org.br/Abrasf24/<op>Response"), for every operation <op> of Abrasf24 (10):
//   request body: <op xmlns="http://nfse.abrasf.org.br"><nfseCabecMsg>CABEC</nfseCabecMsg><nfseDadosMsg>DADOS</nfseDadosMsg></op>
//   reply body:   <opResponse xmlns="http://nfse.abrasf.org.br"><outputXML>RESULT</outputXML></opResponse>
//   e.g. <cancelarNfse xmlns="http://nfse.abrasf.org.br">...</cancelarNfse> and <cancelarNfseResponse xmlns="http://nfse.abrasf.org.br">...</cancelarNfseResponse>.
//   CABEC, DADOS and RESULT are XML documents carried as escaped text (xs:string); the child elements
//   are in the same namespace as the wrapper. The one-string methods Srv.cs calls send the string as
//   DADOS with Abrasf24Client.Cabecalho as CABEC, and return RESULT.
namespace WsSerra
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarNfsePorRps", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarNfsePorRpsRequest
    {
        /// <summary>
        /// Order 0 makes this the first child of the wrapper; the one-string client methods fill it
        /// with Cabecalho, while the two-argument constructor takes any header text.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        /// <summary>
        /// A plain string, so the payload is written as escaped text: DADOS "&lt;x/&gt;" goes on
        /// the wire as "&amp;lt;x/&amp;gt;", and the service has to unescape it before parsing.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        /// <summary>
        /// WCF needs a parameterless constructor to create the contract when reading a message;
        /// both fields stay null until assigned.
        /// </summary>
        public consultarNfsePorRpsRequest()
        {
        }

        /// <summary>
        /// Arguments are positional, header first and data second; both are strings, so a swapped
        /// call compiles and sends the payload as nfseCabecMsg.
        /// </summary>
        public consultarNfsePorRpsRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarNfsePorRpsResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarNfsePorRpsResponse
    {
        /// <summary>
        /// Filled from the reply's outputXML child; the escaped text is unescaped on read, so
        /// "&amp;lt;r/&amp;gt;" on the wire reads back as "&lt;r/&gt;", and the caller still has to
        /// parse it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public consultarNfsePorRpsResponse()
        {
        }

        /// <summary>
        /// Lets a response be built directly; the client itself reads outputXML from the instance
        /// WCF creates through the parameterless constructor.
        /// </summary>
        public consultarNfsePorRpsResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="recepcionarLoteRpsSincrono", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class recepcionarLoteRpsSincronoRequest
    {
        /// <summary>
        /// Same two members as every request in this file; only the wrapper element differs, and
        /// that wrapper is the outer body element the service receives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public recepcionarLoteRpsSincronoRequest()
        {
        }

        /// <summary>
        /// recepcionarLoteRpsSincrono calls this with Cabecalho first and the caller's string
        /// second.
        /// </summary>
        public recepcionarLoteRpsSincronoRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="recepcionarLoteRpsSincronoResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class recepcionarLoteRpsSincronoResponse
    {
        /// <summary>
        /// recepcionarLoteRpsSincrono hands this string back unchanged; nothing here checks that it
        /// holds XML at all.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public recepcionarLoteRpsSincronoResponse()
        {
        }

        public recepcionarLoteRpsSincronoResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="recepcionarLoteRps", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class recepcionarLoteRpsRequest
    {
        /// <summary>
        /// Identical in layout to recepcionarLoteRpsSincronoRequest; only the wrapper name
        /// recepcionarLoteRps, and the SOAPAction taken from the operation, tell the two batch
        /// requests apart on the wire.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public recepcionarLoteRpsRequest()
        {
        }

        /// <summary>
        /// Copies both references as given; nothing is trimmed, checked or escaped until
        /// serialization.
        /// </summary>
        public recepcionarLoteRpsRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="recepcionarLoteRpsResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class recepcionarLoteRpsResponse
    {
        /// <summary>
        /// Read from a recepcionarLoteRpsResponse wrapper in the ABRASF namespace; the reply's
        /// outer element is matched against that wrapper name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public recepcionarLoteRpsResponse()
        {
        }

        public recepcionarLoteRpsResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarNfsePorFaixa", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarNfsePorFaixaRequest
    {
        /// <summary>
        /// With Order set on both members, the serialized order comes from the Order values, not
        /// from the order in which the fields are declared.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public consultarNfsePorFaixaRequest()
        {
        }

        /// <summary>
        /// For example, (Cabecalho, "&lt;x/&gt;") yields consultarNfsePorFaixa containing
        /// nfseCabecMsg with the escaped cabecalho, then nfseDadosMsg with "&amp;lt;x/&amp;gt;",
        /// each child in the ABRASF namespace.
        /// </summary>
        public consultarNfsePorFaixaRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarNfsePorFaixaResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarNfsePorFaixaResponse
    {
        /// <summary>
        /// Each response in this file carries one string member at Order 0, so reading it gives
        /// RESULT as text and never as a parsed node.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public consultarNfsePorFaixaResponse()
        {
        }

        public consultarNfsePorFaixaResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarNfseServicoPrestado", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarNfseServicoPrestadoRequest
    {
        /// <summary>
        /// Header member for the prestado query; its content is the same kind of escaped XML text
        /// as nfseDadosMsg.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public consultarNfseServicoPrestadoRequest()
        {
        }

        public consultarNfseServicoPrestadoRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarNfseServicoPrestadoResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarNfseServicoPrestadoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public consultarNfseServicoPrestadoResponse()
        {
        }

        public consultarNfseServicoPrestadoResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarNfseServicoTomado", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarNfseServicoTomadoRequest
    {
        /// <summary>
        /// The tomado query uses the same header and data layout as the prestado query; only the
        /// wrapper name differs.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public consultarNfseServicoTomadoRequest()
        {
        }

        public consultarNfseServicoTomadoRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarNfseServicoTomadoResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarNfseServicoTomadoResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public consultarNfseServicoTomadoResponse()
        {
        }

        public consultarNfseServicoTomadoResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="gerarNfse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class gerarNfseRequest
    {
        /// <summary>
        /// Header text for gerarNfse; whatever string is placed here is sent as is, escaped, with
        /// no check that it is a valid cabecalho.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public gerarNfseRequest()
        {
        }

        public gerarNfseRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="gerarNfseResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class gerarNfseResponse
    {
        /// <summary>
        /// Any content of RESULT comes back here as text; only SOAP faults become exceptions.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public gerarNfseResponse()
        {
        }

        public gerarNfseResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="substituirNfse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class substituirNfseRequest
    {
        /// <summary>
        /// Order 0 and 1 put nfseCabecMsg before nfseDadosMsg inside the substituirNfse wrapper,
        /// matching the wire form.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public substituirNfseRequest()
        {
        }

        public substituirNfseRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="substituirNfseResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class substituirNfseResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public substituirNfseResponse()
        {
        }

        public substituirNfseResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelarNfse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class cancelarNfseRequest
    {
        /// <summary>
        /// cancelarNfse fills this with Cabecalho; a different header text needs the request built
        /// directly through the two-argument constructor.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        /// <summary>
        /// Payload for the cancellation, sent as escaped text, so the caller passes plain XML and
        /// must not escape it first.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public cancelarNfseRequest()
        {
        }

        /// <summary>
        /// For example, cancelarNfse("&lt;x/&gt;") builds this with (Cabecalho, "&lt;x/&gt;"), so
        /// nfseCabecMsg holds the fixed header and nfseDadosMsg holds the caller's XML.
        /// </summary>
        public cancelarNfseRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelarNfseResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class cancelarNfseResponse
    {
        /// <summary>
        /// cancelarNfse returns this string unchanged.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public cancelarNfseResponse()
        {
        }

        public cancelarNfseResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarLoteRps", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarLoteRpsRequest
    {
        /// <summary>
        /// Batch query header; the one-string consultarLoteRps sends the same Cabecalho as the
        /// other one-string methods.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string nfseCabecMsg;

        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=1)]
        public string nfseDadosMsg;

        public consultarLoteRpsRequest()
        {
        }

        public consultarLoteRpsRequest(string nfseCabecMsg, string nfseDadosMsg)
        {
            this.nfseCabecMsg = nfseCabecMsg;
            this.nfseDadosMsg = nfseDadosMsg;
        }
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="consultarLoteRpsResponse", WrapperNamespace="http://nfse.abrasf.org.br", IsWrapped=true)]
    public partial class consultarLoteRpsResponse
    {
        /// <summary>
        /// Read from consultarLoteRpsResponse and returned unchanged by consultarLoteRps.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://nfse.abrasf.org.br", Order=0)]
        public string outputXML;

        public consultarLoteRpsResponse()
        {
        }

        public consultarLoteRpsResponse(string outputXML)
        {
            this.outputXML = outputXML;
        }
    }

    internal partial class Abrasf24Client : System.ServiceModel.ClientBase<Abrasf24>
    {
        // nfseCabecMsg sent by the one-string methods: the ABRASF 2.04 cabecalho.
        private const string Cabecalho =
            "<cabecalho xmlns=\"http://www.abrasf.org.br/nfse.xsd\" versao=\"2.04\"><versaoDados>2.04</versaoDados></cabecalho>";

        /// <summary>
        /// The binding and address are supplied by the caller, so this constructor reads no
        /// configuration; each call's SOAPAction comes from the Abrasf24 operation, not from here.
        /// </summary>
        public Abrasf24Client(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Takes only the data XML as a plain string; escaping happens during serialization, so
        /// text that is already escaped reaches the service still escaped: "&amp;lt;x/&amp;gt;"
        /// arrives as the text "&amp;lt;x/&amp;gt;", not as an element.
        /// </summary>
        public string cancelarNfse(string nfseDadosMsg)
        {
            // Cabecalho is fixed at version 2.04, so every call announces 2.04 whatever version
            // the payload itself declares.
            cancelarNfseRequest inValue = new cancelarNfseRequest(Cabecalho, nfseDadosMsg);
            // Synchronous: blocks until the reply arrives; SOAP faults, timeouts and transport
            // errors are thrown from here, so no string is returned in those cases.
            cancelarNfseResponse retVal = base.Channel.cancelarNfse(inValue);
            // Only outputXML is kept; the response object is dropped.
            return retVal.outputXML;
        }

        public string recepcionarLoteRpsSincrono(string nfseDadosMsg)
        {
            // Same fixed header as cancelarNfse; the batch goes whole, as one escaped string, in
            // nfseDadosMsg.
            recepcionarLoteRpsSincronoRequest inValue = new recepcionarLoteRpsSincronoRequest(Cabecalho, nfseDadosMsg);
            // Blocks until the service answers for the whole batch.
            recepcionarLoteRpsSincronoResponse retVal = base.Channel.recepcionarLoteRpsSincrono(inValue);
            // Returns RESULT as unescaped text for the caller to parse.
            return retVal.outputXML;
        }

        public string consultarLoteRps(string nfseDadosMsg)
        {
            // Built with Cabecalho as well; the query criteria are entirely in the caller's
            // string.
            consultarLoteRpsRequest inValue = new consultarLoteRpsRequest(Cabecalho, nfseDadosMsg);
            // Faults surface here as exceptions, as in the other two methods; otherwise the
            // outputXML text is returned.
            consultarLoteRpsResponse retVal = base.Channel.consultarLoteRps(inValue);
            return retVal.outputXML;
        }
    }
}
