/*
 * Sends a caller-built XML message to a fiscal web service and returns the reply as a string.
 * WsMetodo chooses the service by Projeto and Servico. For CTe it also chooses by state code and
 * document model. It then builds a WCF client carrying the caller's certificate, calls it, and
 * returns the reply XML. The shorter overload first looks up the certificate from the serial
 * number in Dados and then delegates. A failure inside a service call comes back as text, not as
 * an exception: either an element named after the Servico value, or, after a retry dialog, the
 * plain exception message. CTe and MDFe clients share the SOAP 1.2 binding built by
 * CreateCustomBinding.
 */
using ApiConsGtin;
using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Windows.Forms;
using System.Xml;
using X509;

namespace spedapi
{
    /// <summary>
    /// Srv has no fields, so calls do not share state through the instance. Calls can still affect
    /// each other through the process-wide TLS setting and the Dados object, which WsMetodo may
    /// modify.
    /// </summary>
    public class Srv : ISrv
    {
        public Srv()
        {
        }

        /// <summary>
        /// Removes every exact occurrence of the CTe namespace declaration, leading space included.
        /// For example, &lt;ret xmlns="(CTe namespace)" versao="4.00"&gt; becomes &lt;ret
        /// versao="4.00"&gt;. Declarations that differ even slightly, such as a missing space or a
        /// prefixed xmlns, stay. conteudo must not be null, because Replace is called on it.
        /// </summary>
        private string LimpaStr(string conteudo)
        {
            int i;
            // The list holds one entry. Any entry added later is stripped in list order, each pass
            // working on the previous result.
            List<string> lTags = new List<string>();
            lTags.Add(" xmlns=\"http://www.portalfiscal.inf.br/cte\"");

            for (i = 0; i < lTags.Count; i++)
                conteudo = conteudo.Replace(lTags[i], string.Empty);

            return conteudo;
        }

        /// <summary>
        /// Acessa Mensageiro DFe.
        /// </summary>
        /// <param name="dados">Conjunto de dados básicos da empresa.</param>
        /// <param name="tipo">Lista de opções de serviços.</param>
        /// <param name="xmlMsg">Conteúdo XML da mensagem tipo versão 4.</param>
        public string WsMetodo(Dados dados,
                               Projeto projeto,
                               Servico tipo,
                               string xmlMsg)
        {
            // Looks up the certificate from the serial number and the expiry setting kept in
            // Dados. The third argument is passed as false.
            Certificado certificado = new Certificado();
            X509Certificate2 cert = certificado.BuscaNroSerie(dados.SerieCertificado,
                                                              dados.AvisoExpiraCertificado,
                                                              false);

            // From here on this overload behaves exactly like the one that takes a certificate.
            return WsMetodo(dados, projeto, tipo, xmlMsg, cert);
        }

        /// <summary>
        /// Acessa Mensageiro DFe.
        /// </summary>
        /// <param name="dados">Conjunto de dados básicos da empresa.</param>
        /// <param name="tipo">Lista de opções de serviços.</param>
        /// <param name="cert">Certificado de conformidade ICP-Brasil.</param>
        /// <param name="xmlMsg">Conteúdo XML da mensagem tipo versão 4.</param>
        public string WsMetodo(Dados dados,
                               Projeto projeto,
                               Servico tipo,
                               string xmlMsg,
                               X509Certificate2 cert)
        {
            // Only the GTIN and CTe branches assign this. It is also appended to the generic error
            // text at the end of the method.
            string urlEndPoint = string.Empty;
            // Controls the retry loops in the NFSe and MDFe branches. It starts true so that a
            // loop runs at least once. Any one path through the method enters at most one loop, so
            // the flag is never reset between loops.
            bool tentar = true;

            // A timeout of zero or less is replaced with 2 minutes. The change is written back
            // into the caller's Dados object, so later calls see 2 as well. No binding reads
            // WsTimeOut; each project uses its own fixed or default timeout.
            if (dados.WsTimeOut <= 0)
                dados.WsTimeOut = 2;

            // Acts as the owner document for the error elements created with CreateNode. Those
            // elements are never appended to it, so its attributes never appear in the returned
            // text.
            XmlDocument docServico = new XmlDocument();

            // Produces a root element such as ServiceCTe with UF, Ambiente, TipoEmissao and
            // Certificado attributes. The values are inserted into the attribute text as given. A
            // value containing an apostrophe or a markup character therefore makes LoadXml throw,
            // and that exception leaves WsMetodo before any service is called.
            docServico.LoadXml("<Service" + projeto.ToString() + " UF='" + dados.UF + "'" +
                " Ambiente='" + dados.TipoAmbiente + "' TipoEmissao='" +
                dados.TipoEmissao.ToString() + "'" +
                " Certificado='" + dados.SerieCertificado + "'></Service" + projeto.ToString() + ">");

            XmlNode r = docServico.DocumentElement;

            // Starts empty. The CTe catch blocks append to it with +=, so an error element follows
            // whatever the branch had already assigned.
            string nRet = string.Empty;

            // Sets the process-wide default protocol to TLS 1.2 only. This runs on every call,
            // before any client is built, and it also affects other connections in the process
            // that use ServicePointManager defaults.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // The NFe branch handles only ConsultaGtin. Any other Servico value leaves the switch
            // and reaches the generic error element at the end of the method.
            if (projeto == Projeto.NFe)
            {
                switch (tipo)
                {
                    #region Metodo ConsultaGTIN

                    // Both exits of this case return, one with the reply and one with an error
                    // element. GTIN results therefore never pass through LimpaStr or the generic
                    // error.
                    case Servico.ConsultaGtin:
                        try
                        {
                            /// Metodo nfeConsultaGTIN

                            // populando tipos de environment 

                            WSHttpBinding wsHttpBinding = new WSHttpBinding(SecurityMode.Transport);
                            // The certificate is presented during the TLS handshake. Setting the
                            // size to int.MaxValue lifts the 65536-byte default reply limit, which
                            // would otherwise make a large reply fail with an exception.
                            wsHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                            wsHttpBinding.MaxReceivedMessageSize = int.MaxValue;                     
                            if (dados.TipoAmbiente == "1")
                                urlEndPoint = "https://dfe-servico.svrs.rs.gov.br/ws/ccgConsGTIN/ccgConsGTIN.asmx";
                            else
                                urlEndPoint = "https://dfe-servico.svrs.rs.gov.br/ws/ccgConsGTIN/ccgConsGTIN.asmx";

                            // Trim removes surrounding whitespace before the string is parsed as a
                            // URI.
                            EndpointAddress endpointAddress = new EndpointAddress(urlEndPoint.Trim());
                            // A new client is created on every call. Because of that, the
                            // certificate assigned below applies only to this request.
                            ApiConsGtin.ccgConsGTINSoapClient serviceClient = new ccgConsGTINSoapClient(wsHttpBinding, endpointAddress);

                            // populando certificado
                            serviceClient.ClientCredentials.ClientCertificate.Certificate = cert;

                            // populando objeto de envio

                            XmlDocument xmlDocMsg = new XmlDocument();
                            // LoadXml throws on malformed xmlMsg. The catch below turns that
                            // exception into an error element, exactly as it does for a failed
                            // service call.
                            xmlDocMsg.LoadXml(xmlMsg); //adicionando documento XML
                            // The body object only wraps the root element. The call below passes
                            // that element directly, so the wrapper's message-contract attributes
                            // play no part.
                            var requestBody = new ApiConsGtin.ccgConsGTINRequestBody(xmlDocMsg.DocumentElement);
                            // enviando e captando resposta do serviço

                            XmlElement resposta = serviceClient.ccgConsGTIN(requestBody.nfeDadosMsg);

                            // gravando resultado para retornar a controller
                            nRet = resposta.InnerXml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
                            // The reply was stripped of the NFe namespace declaration only, not
                            // the CTe one. This path returns the reply's InnerXml without calling
                            // LimpaStr.
                            return nRet;
                        }
                        catch (System.Exception e)
                        {
                            // On any failure the result is a detached element whose name is the
                            // Servico value. For example, a timeout with no inner exception gives
                            // <ConsultaGtin>message </ConsultaGtin>, because concatenating a null
                            // InnerException adds nothing after the space.
                            r = docServico.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                            // When an inner exception exists, concatenation calls its ToString.
                            // The text then carries its type, message and stack trace as well.
                            r.InnerText = e.Message + " " + e.InnerException;
                            nRet = r.OuterXml;
                            return nRet;
                        }


                    #endregion Metodo ConsultaGTIN
                }
            }
            else
            {
                // Every CTe case ends at the shared LimpaStr and return below. A Servico value
                // with no case leaves nRet empty, so the method returns an empty string rather
                // than the generic error.
                if (projeto == Projeto.CTe)
                {

                    // One binding instance is built per call and handed to whichever client the
                    // case creates.
                    CustomBinding bc_prot = CreateCustomBinding();
                    switch (tipo)
                    {
                        #region Metodo Status Servico

                        case Servico.StatusServico:
                            try
                            {
                                // State routing shared by all four CTe cases. SP, AP, PE and RR go
                                // to the SP-named clients. MG, MS, MT and PR get a sentence and no
                                // call. Any other value, including empty or null, goes to the Rs
                                // clients. The comparison is ordinal and case-sensitive, so "sp"
                                // is sent to the Rs client.
                                if (dados.UF == "SP" || dados.UF == "AP" || dados.UF == "PE" || dados.UF == "RR")
                                {
                                    /// Metodo nfeStatusServico
                                    if (dados.TipoAmbiente == "1")
                                        urlEndPoint = "https://nfe.fazenda.sp.gov.br/CTeWS/WS/CTeStatusServicoV4.asmx";
                                    else
                                        urlEndPoint = "https://homologacao.nfe.fazenda.sp.gov.br/CTeWS/WS/CTeStatusServicoV4.asmx";

                                    EndpointAddress ept = new EndpointAddress(urlEndPoint.Trim());
                                    SvSpCTeStatusServicoV4.CTeStatusServicoV4Soap12Client wsCteStatusServico_4 = new SvSpCTeStatusServicoV4.CTeStatusServicoV4Soap12Client(bc_prot, ept);
                                    wsCteStatusServico_4.ClientCredentials.ClientCertificate.Certificate = cert;

                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.LoadXml(xmlMsg);

                                    SvSpCTeStatusServicoV4.cteStatusServicoCTRequest requestBody = new SvSpCTeStatusServicoV4.cteStatusServicoCTRequest(xmlDoc.DocumentElement);
                                    SvSpCTeStatusServicoV4.cteStatusServicoCTResponse cteStatusServicoCTResponse = wsCteStatusServico_4.cteStatusServicoCT(requestBody);

                                    // Taking InnerXml drops the result wrapper element and keeps
                                    // only the reply document it contains.
                                    nRet = cteStatusServicoCTResponse.cteStatusServicoCTResult.InnerXml;
                                }
                                else if (dados.UF == "MG")
                                {
                                    // These states return a Portuguese sentence, not XML, that
                                    // names the state and refers the user to the administrator.
                                    // Callers that parse the result as XML must expect it.
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "MS")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "MT")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "PR")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else
                                {
                                    // TipoAmbiente "1" selects the production host. Every other
                                    // value, including empty, selects the homologation host. The
                                    // same rule applies in every CTe case.
                                    if (dados.TipoAmbiente == "1")
                                        urlEndPoint = "https://cte.svrs.rs.gov.br/ws/CTeStatusServicoV4/CTeStatusServicoV4.asmx";
                                    else
                                        urlEndPoint = "https://cte-homologacao.svrs.rs.gov.br/ws/CTeStatusServicoV4/CTeStatusServicoV4.asmx";

                                    SvRsCTeStatusServicoV4.CTeStatusServicoV4Soap12Client svRsCTeStatusServicoV4 = new SvRsCTeStatusServicoV4.CTeStatusServicoV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                    svRsCTeStatusServicoV4.ClientCredentials.ClientCertificate.Certificate = cert;

                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.LoadXml(xmlMsg);

                                    SvRsCTeStatusServicoV4.cteStatusServicoCTRequest requestBody = new SvRsCTeStatusServicoV4.cteStatusServicoCTRequest(xmlDoc.DocumentElement);
                                    SvRsCTeStatusServicoV4.cteStatusServicoCTResponse cteStatusServicoCTResponse = svRsCTeStatusServicoV4.cteStatusServicoCT(requestBody);

                                    nRet = cteStatusServicoCTResponse.cteStatusServicoCTResult.InnerXml;
                                }
                            }
                            catch (System.Exception erro)
                            {
                                // Like the GTIN failure, an element named after the service type
                                // carries the exception text. Because the result is appended to
                                // nRet, a partly assigned value can come before it.
                                r = docServico.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                                r.InnerText = erro.Message + " " + erro.InnerException;
                                nRet += r.OuterXml;
                                break;
                            }
                            // Both the catch and the normal path break out of the switch rather
                            // than returning. This lets the reply or the error text reach
                            // LimpaStr.
                            break;

                        #endregion Metodo Status Servico

                        #region Metodo Autorização

                        // Authorization passes xmlMsg to the request as a string, without parsing
                        // it first. Unlike the other CTe cases, a malformed message is therefore
                        // not rejected here before the call is made.
                        case Servico.Autorizacao:
                            try
                            {
                                if (dados.UF == "SP" || dados.UF == "AP" || dados.UF == "PE" || dados.UF == "RR")
                                {
                                    // dados.ModDoc chooses the client. "64" uses the GTVe client,
                                    // "67" the OS client, and any other value, including empty,
                                    // the Sinc client. The Rs side below uses the same split.
                                    if (dados.ModDoc == "64")
                                    { 
                                        if (dados.TipoAmbiente == "1")
                                            urlEndPoint = "https://nfe.fazenda.sp.gov.br/CTeWS/WS/CTeRecepcaoGTVeV4.asmx";
                                        else
                                            urlEndPoint = "https://homologacao.nfe.fazenda.sp.gov.br/CTeWS/WS/CTeRecepcaoGTVeV4.asmx";
                                        SvSpCTeRecepcaoGTVeV4.CTeRecepcaoGTVeV4Soap12Client wsCtRecepcao4 = new SvSpCTeRecepcaoGTVeV4.CTeRecepcaoGTVeV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                        wsCtRecepcao4.ClientCredentials.ClientCertificate.Certificate = cert;

                                        SvSpCTeRecepcaoGTVeV4.cteRecepcaoGTVeRequest requestBody = new SvSpCTeRecepcaoGTVeV4.cteRecepcaoGTVeRequest(xmlMsg);

                                        SvSpCTeRecepcaoGTVeV4.cteRecepcaoGTVeResponse cteRecepcaoGTVeResponse = wsCtRecepcao4.cteRecepcaoGTVe(requestBody);

                                        // Each model's response has its own result property. All
                                        // three keep only its InnerXml.
                                        nRet = cteRecepcaoGTVeResponse.cteRecepcaoGTVeResult.InnerXml;
                                    }
                                    else if (dados.ModDoc == "67")
                                    { 
                                        if (dados.TipoAmbiente == "1")
                                            urlEndPoint = "https://nfe.fazenda.sp.gov.br/CTeWS/WS/CTeRecepcaoOSV4.asmx";
                                        else
                                            urlEndPoint = "https://homologacao.nfe.fazenda.sp.gov.br/CTeWS/WS/CTeRecepcaoOSV4.asmx";

                                        SvSpCTeRecepcaoOSV4.CTeRecepcaoOSV4Soap12Client wsCtRecepcao4 = new SvSpCTeRecepcaoOSV4.CTeRecepcaoOSV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                        wsCtRecepcao4.ClientCredentials.ClientCertificate.Certificate = cert;

                                        SvSpCTeRecepcaoOSV4.cteRecepcaoOSRequest requestBody = new SvSpCTeRecepcaoOSV4.cteRecepcaoOSRequest(xmlMsg);

                                        SvSpCTeRecepcaoOSV4.cteRecepcaoOSResponse cteRecepcaoOSResponse = wsCtRecepcao4.cteRecepcaoOS(requestBody);

                                        nRet = cteRecepcaoOSResponse.cteRecepcaoOSResult.InnerXml;
                                    }
                                    else
                                    {
                                        // This is the default model path, so an unexpected ModDoc
                                        // value is submitted through the Sinc service.
                                        if (dados.TipoAmbiente == "1")
                                            urlEndPoint = "https://nfe.fazenda.sp.gov.br/CTeWS/WS/CTeRecepcaoSincV4.asmx";
                                        else
                                            urlEndPoint = "https://homologacao.nfe.fazenda.sp.gov.br/CTeWS/WS/CTeRecepcaoSincV4.asmx";

                                        SvSpCTeRecepcaoSincV4.CTeRecepcaoSincV4Soap12Client wsCtRecepcao4 = new SvSpCTeRecepcaoSincV4.CTeRecepcaoSincV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                        wsCtRecepcao4.ClientCredentials.ClientCertificate.Certificate = cert;

                                        SvSpCTeRecepcaoSincV4.cteRecepcaoRequest requestBody = new SvSpCTeRecepcaoSincV4.cteRecepcaoRequest(xmlMsg);

                                        SvSpCTeRecepcaoSincV4.cteRecepcaoResponse cteRecepcaoResponse = wsCtRecepcao4.cteRecepcao(requestBody);

                                        nRet = cteRecepcaoResponse.cteRecepcaoResult.InnerXml;
                                    }
                                }
                                else if (dados.UF == "MG")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "MS")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "MT")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "PR")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else
                                {
                                    // Same three-way model split as the SP side, with the Rs
                                    // endpoints.
                                    if (dados.ModDoc == "64")
                                    {
                                        if (dados.TipoAmbiente == "1")
                                            urlEndPoint = "https://cte.svrs.rs.gov.br/ws/CTeRecepcaoGTVeV4/CTeRecepcaoGTVeV4.asmx";
                                        else
                                            urlEndPoint = "https://cte-homologacao.svrs.rs.gov.br/ws/CTeRecepcaoGTVeV4/CTeRecepcaoGTVeV4.asmx";
                                        SvRsCTeRecepcaoGTVeV4.CTeRecepcaoGTVeV4Soap12Client svRsCTeRecepcaoV4 = new SvRsCTeRecepcaoGTVeV4.CTeRecepcaoGTVeV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                        svRsCTeRecepcaoV4.ClientCredentials.ClientCertificate.Certificate = cert;

                                        SvRsCTeRecepcaoGTVeV4.cteRecepcaoGTVeRequest requestBody = new SvRsCTeRecepcaoGTVeV4.cteRecepcaoGTVeRequest(xmlMsg);

                                        SvRsCTeRecepcaoGTVeV4.cteRecepcaoGTVeResponse cteRecepcaoGTVeResponse = svRsCTeRecepcaoV4.cteRecepcaoGTVe(requestBody);

                                        nRet = cteRecepcaoGTVeResponse.cteRecepcaoGTVeResult.InnerXml;
                                    }
                                    else if(dados.ModDoc == "67")
                                    { 
                                        if (dados.TipoAmbiente == "1")
                                            urlEndPoint = "https://cte.svrs.rs.gov.br/ws/CTeRecepcaoOSV4/CTeRecepcaoOSV4.asmx";
                                        else
                                            urlEndPoint = "https://cte-homologacao.svrs.rs.gov.br/ws/CTeRecepcaoOSV4/CTeRecepcaoOSV4.asmx";
                                        SvRsCTeRecepcaoOSV4.CTeRecepcaoOSV4Soap12Client svRsCTeRecepcaoV4 = new SvRsCTeRecepcaoOSV4.CTeRecepcaoOSV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                        svRsCTeRecepcaoV4.ClientCredentials.ClientCertificate.Certificate = cert;

                                        SvRsCTeRecepcaoOSV4.cteRecepcaoOSRequest requestBody = new SvRsCTeRecepcaoOSV4.cteRecepcaoOSRequest(xmlMsg);

                                        SvRsCTeRecepcaoOSV4.cteRecepcaoOSResponse cteRecepcaoOSResponse = svRsCTeRecepcaoV4.cteRecepcaoOS(requestBody);

                                        nRet = cteRecepcaoOSResponse.cteRecepcaoOSResult.InnerXml;
                                    }
                                    else
                                    {
                                        if (dados.TipoAmbiente == "1")
                                            urlEndPoint = "https://cte.svrs.rs.gov.br/ws/CTeRecepcaoSincV4/CTeRecepcaoSincV4.asmx";
                                        else
                                            urlEndPoint = "https://cte-homologacao.svrs.rs.gov.br/ws/CTeRecepcaoSincV4/CTeRecepcaoSincV4.asmx";
                                        SvRsCTeRecepcaoSincV4.CTeRecepcaoSincV4Soap12Client svRsCTeRecepcaoV4 = new SvRsCTeRecepcaoSincV4.CTeRecepcaoSincV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                        svRsCTeRecepcaoV4.ClientCredentials.ClientCertificate.Certificate = cert;

                                        SvRsCTeRecepcaoSincV4.cteRecepcaoRequest requestBody = new SvRsCTeRecepcaoSincV4.cteRecepcaoRequest(xmlMsg);

                                        SvRsCTeRecepcaoSincV4.cteRecepcaoResponse cteRecepcaoResponse = svRsCTeRecepcaoV4.cteRecepcao(requestBody);

                                        nRet = cteRecepcaoResponse.cteRecepcaoResult.InnerXml;
                                    }
                                }
                            }
                            catch (System.Exception erro)
                            {
                                r = docServico.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                                r.InnerText = erro.Message + " " + erro.InnerException;
                                nRet += r.OuterXml;
                                break;
                            }
                            break;

                        #endregion Metodo Autorização

                        #region Metodo ConsultaProtocolo

                        // Consulta and Evento follow the same shape: parse xmlMsg, wrap its root
                        // element in the request, and take the result's InnerXml.
                        case Servico.Consulta:
                            try
                            {
                                if (dados.UF == "SP" || dados.UF == "AP" || dados.UF == "PE" || dados.UF == "RR")
                                {
                                    if (dados.TipoAmbiente == "1")
                                        urlEndPoint = "https://nfe.fazenda.sp.gov.br/CTeWS/WS/CTeConsultaV4.asmx";
                                    else
                                        urlEndPoint = "https://homologacao.nfe.fazenda.sp.gov.br/CTeWS/WS/CTeConsultaV4.asmx";

                                    SvSpCTeConsultaV4.CTeConsultaV4Soap12Client wsCteConsultaV4 = new SvSpCTeConsultaV4.CTeConsultaV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                    wsCteConsultaV4.ClientCredentials.ClientCertificate.Certificate = cert;

                                    XmlDocument xmlDoc = new XmlDocument();
                                    // Parsing happens inside the try. Malformed XML therefore
                                    // becomes an error element named Consulta instead of escaping
                                    // the method.
                                    xmlDoc.LoadXml(xmlMsg);

                                    SvSpCTeConsultaV4.cteConsultaCTRequest requestBody = new SvSpCTeConsultaV4.cteConsultaCTRequest(xmlDoc.DocumentElement);

                                    SvSpCTeConsultaV4.cteConsultaCTResponse cteConsultaCTResponse = wsCteConsultaV4.cteConsultaCT(requestBody);

                                    nRet = cteConsultaCTResponse.cteConsultaCTResult.InnerXml;
                                }
                                else if (dados.UF == "MG")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "MS")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "MT")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "PR")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else
                                {
                                    if (dados.TipoAmbiente == "1")
                                        urlEndPoint = "https://cte.svrs.rs.gov.br/ws/CTeConsultaV4/CTeConsultaV4.asmx";
                                    else
                                        urlEndPoint = "https://cte-homologacao.svrs.rs.gov.br/ws/CTeConsultaV4/CTeConsultaV4.asmx";

                                    SvRsCTeConsultaV4.CTeConsultaV4Soap12Client svRsCTeConsultaV4 = new SvRsCTeConsultaV4.CTeConsultaV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                    svRsCTeConsultaV4.ClientCredentials.ClientCertificate.Certificate = cert;

                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.LoadXml(xmlMsg);

                                    SvRsCTeConsultaV4.cteConsultaCTRequest requestBody = new SvRsCTeConsultaV4.cteConsultaCTRequest(xmlDoc.DocumentElement);

                                    SvRsCTeConsultaV4.cteConsultaCTResponse cteConsultaCTResponse = svRsCTeConsultaV4.cteConsultaCT(requestBody);

                                    nRet = cteConsultaCTResponse.cteConsultaCTResult.InnerXml;
                                }
                            }
                            catch (System.Exception erro)
                            {
                                r = docServico.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                                r.InnerText = erro.Message + " " + erro.InnerException;
                                nRet += r.OuterXml;
                                break;
                            }
                            break;

                        #endregion Metodo ConsultaProtocolo

                        #region Recepção Evento

                        // Event reception uses the same state routing and environment rule as the
                        // cases above.
                        case Servico.Evento:
                            try
                            {
                                if (dados.UF == "SP" || dados.UF == "AP" || dados.UF == "PE" || dados.UF == "RR")
                                {
                                    if (dados.TipoAmbiente == "1")
                                        urlEndPoint = "https://nfe.fazenda.sp.gov.br/CTeWS/WS/CTeRecepcaoEventoV4.asmx";
                                    else
                                        urlEndPoint = "https://homologacao.nfe.fazenda.sp.gov.br/CTeWS/WS/CTeRecepcaoEventoV4.asmx";

                                    SvSpCteRecepcaoEvento.CTeRecepcaoEventoV4Soap12Client wsCteRecepcaoEventoV4 = new SvSpCteRecepcaoEvento.CTeRecepcaoEventoV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                    wsCteRecepcaoEventoV4.ClientCredentials.ClientCertificate.Certificate = cert;

                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.LoadXml(xmlMsg);

                                    SvSpCteRecepcaoEvento.cteRecepcaoEventoRequest requestBody = new SvSpCteRecepcaoEvento.cteRecepcaoEventoRequest(xmlDoc.DocumentElement);

                                    SvSpCteRecepcaoEvento.cteRecepcaoEventoResponse cteRecepcaoEventoResponse = wsCteRecepcaoEventoV4.cteRecepcaoEvento(requestBody);

                                    nRet = cteRecepcaoEventoResponse.cteRecepcaoEventoResult.InnerXml;
                                }
                                else if (dados.UF == "MG")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "MS")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "MT")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else if (dados.UF == "PR")
                                {
                                    nRet = "Autorizador (" + dados.UF + ") inabilitado. Consulte o administrador de sistemas.";
                                }
                                else
                                {
                                    if (dados.TipoAmbiente == "1")
                                        urlEndPoint = "https://cte.svrs.rs.gov.br/ws/CTeRecepcaoEventoV4/CTeRecepcaoEventoV4.asmx";
                                    else
                                        urlEndPoint = "https://cte-homologacao.svrs.rs.gov.br/ws/CTeRecepcaoEventoV4/CTeRecepcaoEventoV4.asmx";

                                    SvRsCTeRecepcaoEventoV4.CTeRecepcaoEventoV4Soap12Client svRsCTeRecepcaoEventoV4 = new SvRsCTeRecepcaoEventoV4.CTeRecepcaoEventoV4Soap12Client(bc_prot, new EndpointAddress(urlEndPoint));
                                    svRsCTeRecepcaoEventoV4.ClientCredentials.ClientCertificate.Certificate = cert;

                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.LoadXml(xmlMsg);

                                    SvRsCTeRecepcaoEventoV4.cteRecepcaoEventoRequest requestBody = new SvRsCTeRecepcaoEventoV4.cteRecepcaoEventoRequest(xmlDoc.DocumentElement);

                                    SvRsCTeRecepcaoEventoV4.cteRecepcaoEventoResponse cteRecepcaoEventoResponse = svRsCTeRecepcaoEventoV4.cteRecepcaoEvento(requestBody);

                                    nRet = cteRecepcaoEventoResponse.cteRecepcaoEventoResult.InnerXml;
                                }
                            }
                            catch (System.Exception erro)
                            {
                                r = docServico.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                                r.InnerText = erro.Message + " " + erro.InnerException;
                                nRet += r.OuterXml;
                                break;
                            }
                            break;

                        #endregion Recepção Evento
                    }

                    // Runs for every CTe outcome: a service reply, a disabled-state sentence, an
                    // error element, or an empty string for an unlisted Servico.
                    nRet = LimpaStr(nRet);
                    return nRet;
                }
                else if (projeto == Projeto.NFSe)
                {
                    // Holds the NFSe reply. It is a string because these operations take and
                    // return plain strings.
                    string nRetorno = string.Empty;

                    /// <summary>
                    /// Definição do webservice utilizando explicitamente o BasicHttpBinding. Pode-se
                    /// utilizar binding customizado.
                    /// </summary>
                    BasicHttpBinding binding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                    // The certificate is presented at the TLS layer. BasicHttpBinding speaks SOAP
                    // 1.1 here, while the CTe and MDFe clients use the SOAP 1.2 custom binding.
                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                    // Replies may take up to five minutes to arrive before the receive times out.
                    // As with GTIN, reply size is effectively unlimited.
                    binding.ReceiveTimeout = TimeSpan.FromMinutes(5);
                    binding.MaxReceivedMessageSize = int.MaxValue;

                    /// <summary>
                    /// URL utilizada para o webservice.
                    /// </summary>
                    EndpointAddress endpointAddress = new EndpointAddress(dados.HostUrl);
                    /// <summary>
                    /// Cliente com o que será feita a comunicação com a Porta Fiscal.
                    /// </summary>
                    WsSerra.Abrasf24Client serviceClient = new WsSerra.Abrasf24Client(binding, endpointAddress);
                    /// <summary>
                    /// Inclusão do certificado do cliente com certificado A1.
                    /// </summary>
                    serviceClient.ClientCredentials.ClientCertificate.Certificate = cert;
                    
                    // só abrirá o mensageiro quando o trace estiver true
                    if (dados.Trace == true)
                        System.Windows.Forms.MessageBox.Show(xmlMsg, "webservice - Ambiente 1");
                    // Each case sends xmlMsg as a string to one operation and returns through
                    // LimpaStr. Any other Servico value leaves the switch and reaches the generic
                    // error element.
                    switch (tipo)
                        {
                        case Servico.Cancelamento:
                            // The flag is cleared before the call, so a success ends the loop. On
                            // failure a dialog asks whether to retry. Retry sets the flag and
                            // calls again. Cancel leaves the flag false, and the exception message
                            // becomes the result. For example, two failures followed by a success
                            // return the reply, while one failure followed by Cancel returns plain
                            // text, not XML.
                            while (tentar)
                            {
                                try
                                {
                                    tentar = false;
                                    nRetorno = serviceClient.cancelarNfse(xmlMsg);
                                }
                                catch (System.Exception g)
                                {
                                    // MessageBox.Show blocks until a user answers, so this path
                                    // needs someone at the desktop to continue.
                                    if (System.Windows.Forms.MessageBox.Show("Falha na transmissão. Deseja fazer nova tentativa de envio?\r\n" + g.Message, "NFSe - Cancelamento", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry)
                                       tentar = true;
                                    // This value is overwritten by the reply if a later retry
                                    // succeeds.
                                    nRetorno = g.Message;
                                }
                            }                        
                            nRet = LimpaStr(nRetorno);
                            return nRet;

                        case Servico.Autorizacao:
                            while (tentar)
                            {
                                try
                                {
                                    tentar = false;
                                    // Sends the batch synchronously, so the reply arrives in this
                                    // call rather than through a later protocol query.
                                    nRetorno = serviceClient.recepcionarLoteRpsSincrono(xmlMsg);
                                }
                                catch (System.Exception g)
                                {
                                    if (System.Windows.Forms.MessageBox.Show("Falha na transmissão. Deseja fazer nova tentativa de envio?\r\n" + g.Message, "NFSe - Recepção Lote", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry)
                                       tentar = true;
                                    nRetorno = g.Message;
                                }
                            }
                            nRet = LimpaStr(nRetorno);
                            return nRet;

                        case Servico.ConsultaProtocolo:
                            while (tentar)
                            {
                                try
                                {
                                    tentar = false;
                                    // This case uses the same retry pattern as the two above.
                                    nRetorno = serviceClient.consultarLoteRps(xmlMsg);
                                }
                                catch (System.Exception g)
                                {
                                    if (System.Windows.Forms.MessageBox.Show("Falha na transmissão. Deseja fazer nova tentativa de envio?\r\n" + g.Message, "NFSe - Recepção Lote", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry)
                                       tentar = true;
                                    nRetorno = g.Message;
                                }
                            }
                            nRet = LimpaStr(nRetorno);
                            return nRet;
                    }                   
                }
                else if (projeto == Projeto.MDFe)
                {
                    // The endpoint comes from dados.HostUrl rather than a fixed URL. The caller
                    // therefore chooses the state and environment for MDFe, as it does for NFSe.
                    CustomBinding bc_prot = CreateCustomBinding();
                    EndpointAddress ept = new EndpointAddress(dados.HostUrl);
                    switch (tipo)
                    {
                        case Servico.StatusServico:
                            mdfeStatusServico.MDFeStatusServicoSoap12Client svMDFeStatusServico =
                                new mdfeStatusServico.MDFeStatusServicoSoap12Client(bc_prot, ept);
                            mdfeStatusServico.mdfeCabecMsg objMDCm = new mdfeStatusServico.mdfeCabecMsg();
                            // cUF is the result of nfec.util.CodUFIBGE for dados.UF, converted to
                            // text. versaoDados is fixed at "3.00" regardless of what the message
                            // contains.
                            objMDCm.cUF = nfec.util.CodUFIBGE(dados.UF).ToString();
                            objMDCm.versaoDados = "3.00";
                            svMDFeStatusServico.ClientCredentials.ClientCertificate.Certificate = cert;

                            // Parsing happens before the retry loop and outside any try. Malformed
                            // XML therefore throws out of WsMetodo instead of offering a retry.
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(xmlMsg);

                            while (tentar)
                            {
                                try
                                {
                                    tentar = false;
                                    // The header is passed by ref, so the call can replace
                                    // objMDCm, and a retry sends whatever header is then held.
                                    // OuterXml keeps the reply's root element, whereas the CTe
                                    // branch takes InnerXml.
                                    System.Xml.XmlNode retorno = svMDFeStatusServico.mdfeStatusServicoMDF(ref objMDCm, xmlDoc.DocumentElement);
                                    nRet = retorno.OuterXml;
                                }
                                catch (System.Exception g)
                                {
                                    if (System.Windows.Forms.MessageBox.Show("Falha na transmissão. Deseja fazer nova tentativa de envio?\r\n" + g.Message, "NFSe - Recepção Lote", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry)
                                        tentar = true;
                                    // After Cancel the result is the exception message. LimpaStr
                                    // below leaves that message unchanged.
                                    nRet = g.Message;
                                }
                            }

                            // LimpaStr strips only the CTe namespace declaration. Any MDFe
                            // namespace declarations in the reply stay as they are.
                            nRet = LimpaStr(nRet);
                            return nRet;

                        case Servico.Autorizacao:
                            
                            mdfeAutorizacaoSinc.MDFeRecepcaoSincSoap12Client svMDFeAutorizacaoSinc =
                                new mdfeAutorizacaoSinc.MDFeRecepcaoSincSoap12Client(bc_prot, ept);
                            // Unlike status queries, no header object is sent with this call.
                            svMDFeAutorizacaoSinc.ClientCredentials.ClientCertificate.Certificate = cert;

                            while (tentar)
                            {
                                try
                                {
                                    tentar = false;
                                    // Compression runs inside the try on every attempt, so a
                                    // compression failure also offers the retry dialog. The
                                    // service receives the result of CompressGzipToBase64 for
                                    // xmlMsg, not the XML text itself.
                                    string xmlCompactado = nfec.util.CompressGzipToBase64(xmlMsg);
                                    System.Xml.XmlNode retorno = svMDFeAutorizacaoSinc.mdfeRecepcao(xmlCompactado);
                                    nRet = retorno.OuterXml;
                                }
                                catch (System.Exception g)
                                {
                                    if (System.Windows.Forms.MessageBox.Show("Falha na transmissão. Deseja fazer nova tentativa de envio?\r\n" + g.Message, "NFSe - Recepção Lote", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question) == DialogResult.Retry)
                                        tentar = true;
                                    nRet = g.Message;
                                }
                            }

                            nRet = LimpaStr(nRet);
                            return nRet;
                    }
                }
            }

            // Reached only when no branch returned: NFe with a Servico other than ConsultaGtin,
            // NFSe or MDFe with an unlisted Servico, or any other Projeto. urlEndPoint is still
            // empty on all of these paths, so the result is, for example, <Evento>Problemas ao
            // executar a operação. </Evento>.
            r = docServico.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
            r.InnerText = "Problemas ao executar a operação. " + urlEndPoint;
            nRet = r.OuterXml;

            return nRet;
        }

        /// <summary>
        /// Builds the binding shared by the CTe and MDFe clients: SOAP 1.2 text encoding over HTTPS
        /// with a client certificate. The encoding element is added first and the transport last,
        /// because WCF requires the transport to be the final element of a custom binding.
        /// </summary>
        private static CustomBinding CreateCustomBinding()
        {
            CustomBinding b = new CustomBinding();
            TextMessageEncodingBindingElement text = new TextMessageEncodingBindingElement();
            // AddressingVersion.None keeps WS-Addressing headers out of the envelope, so the
            // message carries only the SOAP 1.2 envelope and body.
            text.MessageVersion = MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, AddressingVersion.None);
            b.Elements.Add(text);

            HttpsTransportBindingElement transport = new HttpsTransportBindingElement();
            // Cookies set by a server response are kept and returned on later requests through the
            // same channel.
            transport.AllowCookies = true;
            // Both limits are int.MaxValue. In buffered transfer mode WCF requires MaxBufferSize
            // to equal MaxReceivedMessageSize, so changing one alone makes channel creation fail.
            transport.MaxBufferSize = int.MaxValue;
            transport.MaxReceivedMessageSize = int.MaxValue;
            // Makes the channel present the certificate from the client's ClientCredentials during
            // the TLS handshake.
            transport.RequireClientCertificate = true;
            // Requests go through the system default proxy when one is configured.
            transport.UseDefaultWebProxy = true;
            b.Elements.Add(transport);

            return b;
        }
    }
}
