/*
 * Sends one NFC-e web-service request to the tax authority endpoint that the service kind, state
 * code, emission type and environment select, and returns the server's XML reply. WsMetodo holds
 * all of the routing. It defaults the timeout and builds a small descriptor document used for
 * trace pop-ups and error replies. It then switches on servico, and inside each case nested tests
 * on dados.TipoEmissao and dados.UF pick a URL and a generated client proxy, attach the
 * certificate from cert.BuscaNroSerie and make a single call. Exceptions raised inside the cases
 * come back as an element named after the service with the exception text inside, so a caller must
 * look at the returned node instead of catching. Most branches also overwrite process-wide
 * ServicePointManager settings that stay in force for later HTTP traffic, and two static helpers
 * turn an object or an XmlElement into an XmlNode or a string.
 */
using System;
using System.Text;
using System.Xml;
using System.ServiceModel;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Xml.Schema;



namespace nfec
{
    #region <Operacoes>
    /// <summary>
    /// The empty constructor and the Dados property are the only instance members. WsMetodo and
    /// both serializers are static, so callers use the class name and nothing is kept between
    /// calls. Every request builds its own binding, proxy and descriptor document. The only state
    /// shared between calls lives in ServicePointManager and in the dados object, whose WsTimeOut
    /// may be rewritten.
    /// </summary>
    internal class ServiceNFe
    {
        #endregion
        /// <summary>
        /// Get-only auto-property with no initializer. Only a constructor may assign it, and the
        /// constructor below assigns nothing, so it reads null on every instance. The Dados in
        /// WsMetodo's parameter list sits in a type position, where lookup considers only types, so
        /// this string property does not shadow that type.
        /// </summary>
        public string Dados { get; }
        
        #region <ServiceNFe>
        /// <summary>
        /// Empty, because nothing in the class needs per-instance setup: every method that does
        /// work is static.
        /// </summary>
        public ServiceNFe()
        {
        }

        /// <summary>
        /// Performs one request and returns an XmlNode. On success it returns whatever node the
        /// proxy, or the first entry of the reply wrapper, yields. On a failure inside a case it
        /// returns an element of tmpDoc named tipo.ToString(), for example
        /// &lt;ConsultaProtocolo&gt;, whose text is either exception details or a fixed Portuguese
        /// message followed by url. Most proxies receive msg unchanged, but the MG and MS branches
        /// send, and alter, its whole owner document. cert is only asked for a certificate by
        /// serial number.
        /// </summary>
        public static XmlNode WsMetodo(Dados dados, servico tipo, XmlElement msg, Certificado cert)
        {
            // Stays empty until a branch assigns an endpoint. The fall-through replies append it,
            // so when an unmatched state has only seen a warning box, the reply text carries no
            // address.
            string url = string.Empty;
            // Writes into the caller's dados object, so the change outlives this call: a WsTimeOut
            // of 0 or -3 becomes 2 and stays 2 for later calls made with the same object. Each WCF
            // binding below turns the value into minutes, so 2 gives a ReceiveTimeout of two
            // minutes and a kept value of 5 gives five. The proxies configured through Url and
            // ClientCertificates never read WsTimeOut.
            if (!(dados.WsTimeOut > 0)) dados.WsTimeOut = 2;
            // Scratch document owned by this call. It never holds the request or the reply, only
            // the descriptor element and any error elements created from it.
            XmlDocument tmpDoc = new XmlDocument();
            // The descriptor is built by string concatenation, so a UF, TipoAmbiente or
            // SerieCertificado containing an apostrophe, '<' or '&' makes LoadXml throw an
            // XmlException. This line sits before every try block, so that exception reaches the
            // caller. With UF "SP" and TipoAmbiente "2" the element reads <ServiceNFe UF='SP'
            // Ambiente='2' ...>, and TipoEmissao is written by the enum's ToString, for example
            // teContingSVCAN.
            tmpDoc.LoadXml(@"<ServiceNFe UF='" + dados.UF + "' Ambiente='" + dados.TipoAmbiente + "' TipoEmissao='" + dados.TipoEmissao.ToString() + "' Certificado='" + dados.SerieCertificado + "'></ServiceNFe>");
            // auxNode starts as the descriptor element. The trace pop-ups print its OuterXml, so
            // they show the routing inputs rather than the outgoing msg. On the error paths the
            // variable is replaced by a new element created from tmpDoc; that element is never
            // appended to the document, it is only returned.
            XmlNode auxNode = tmpDoc.DocumentElement;

            // C# forbids falling from one case into the next, so each case below ends in a return
            // reached from every path through it. Only a servico value outside the eight named
            // members reaches default.
            switch (tipo)
            {
                #region <StatusServico>

                // Retornar StatusServicoResponse(XmlNode)
                // ***************************************
                case servico.StatusServico:
                    // Endpoint selection, certificate lookup, the trace pop-up and the remote call
                    // all sit inside this try. A TLS failure, SOAP fault, timeout or certificate
                    // problem therefore ends in the catch of this case and comes back as an
                    // element, not as an exception.
                    try
                    {
                        // The first block runs only in teContingSVCAN mode and sends each state
                        // to its contingency server. The second block runs for every other
                        // emission type. Every case below has this same split.
                        if (dados.TipoEmissao == util.liTipoEmissao.teContingSVCAN)
                        {
                            // These sixteen states go to the sefazvirtual contingency host, and
                            // the eleven in the next test go to the SVRS host. The comparison is
                            // ordinal and case-sensitive, so a lower-case "sp", an empty string or
                            // null matches neither list and only gets the warning box.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                // Transport security means HTTPS. Setting the client credential
                                // type to Certificate makes WCF present the certificate assigned a
                                // few lines below during the TLS handshake; without that
                                // assignment the channel has no client certificate to send.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                // Only ReceiveTimeout is taken from WsTimeOut; SendTimeout,
                                // OpenTimeout and CloseTimeout keep the binding defaults.
                                // FromMinutes(2) is a TimeSpan of 00:02:00.
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                // int.MaxValue lifts WCF's default 65536-byte limit so that large
                                // replies are not refused.
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                // ServicePointManager.SecurityProtocol is a process-wide setting
                                // and this line replaces it rather than adding to it. After any
                                // branch runs, only TLS 1.2 is offered to every later
                                // HttpWebRequest-based connection in the process, including ones
                                // unrelated to this class.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // Only the exact string "1" selects the first, production-named
                                // host. "2", "", " 1" or null all select the second,
                                // homologation-named host, so a mistyped value silently sends to
                                // the test environment.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://www.sefazvirtual.fazenda.gov.br/NFeStatusServico4/NFeStatusServico4.asmx?WSDL";
                                else
                                    url = "https://hom.sefazvirtual.fazenda.gov.br/NFeStatusServico4/NFeStatusServico4.asmx?WSDL";
                                // MessageBox.Show is modal and blocks the calling thread until the
                                // user closes it. With Trace on, every request therefore waits for
                                // a click before any network traffic starts.
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                // The address keeps the ?WSDL query string, and the SOAP request
                                // is posted to that full URI. Trim has no effect on these literals
                                // but would strip stray spaces if the strings were edited.
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // A new proxy is built for every request from the binding and
                                // address above, so no channel or connection state is kept in this
                                // class between calls. The channel opens on the first operation
                                // call.
                                StatusServicoSVCAN.NFeStatusServico4SoapClient tmpClient = new StatusServicoSVCAN.NFeStatusServico4SoapClient(tmpBinding, tmpAdd);
                                // The second argument is true only for status and for the
                                // sefazvirtual void call. Every other call passes false. The flag
                                // is BuscaNroSerie's avisaExpira parameter.
                                tmpClient.ClientCredentials.ClientCertificate.Certificate=cert.BuscaNroSerie(dados.SerieCertificado,true, dados.Trace);
                                // The reply node is returned as the proxy produced it; nothing
                                // here checks its name, status code or namespace.
                                return tmpClient.nfeStatusServicoNF(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")

                            {
                                // Same binding settings as the sefazvirtual block; only the host
                                // and the proxy namespace differ. A change to security or timeouts
                                // has to be repeated in each parallel block of every case, since
                                // none of them share code.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                // The SVRS host serves these eleven states in contingency. The
                                // path and class names belong to SVRS, so the reply comes from
                                // SVRS even when the UF is, for example, BA.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                StatusServicoSVCRS.NFeStatusServico4SoapClient tmpClient = new StatusServicoSVCRS.NFeStatusServico4SoapClient(tmpBinding, tmpAdd);
                                // Like the sefazvirtual block, the status call passes true as the
                                // middle argument of BuscaNroSerie.
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace);
                                return tmpClient.nfeStatusServicoNF(msg);
                            }
                            else
                            {
                                // Shown whether or not Trace is on. After it closes, control
                                // leaves the outer if and reaches the shared element built after
                                // it, whose text is the still-empty url.
                                MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF + ".\r\nContate com urgência o administrador de sistemas.", "RetStatusServico - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        // EMISSÃO INDISPONIVEL VIA WEBSERVICE

                        else
                        {
                            // GO = 52
                            if (dados.UF == "GO")
                            {
                                // GO and PR use WSHttpBinding instead of BasicHttpBinding. With
                                // SecurityMode.Transport this is still HTTPS with a client
                                // certificate, but WSHttpBinding speaks SOAP 1.2 with
                                // WS-Addressing headers by default, which must match what the GO
                                // proxy was generated for.
                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                // GO shares the same path layout between environments; only the
                                // host name changes between the production and homologation URLs.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeStatusServico4?WSDL";
                                else
                                    url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeStatusServico4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The GO proxy class ends in ServiceClient rather than SoapClient,
                                // and it is built from the WSHttpBinding above, so the binding
                                // type and proxy contract must be changed together.
                                StatusServicoGO.NFeStatusServico4ServiceClient tmpClient = new StatusServicoGO.NFeStatusServico4ServiceClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace);
                                // nfeStatusServicoNF returns the typed reply node, which goes back
                                // to the caller unchanged.
                                return tmpClient.nfeStatusServicoNF(msg);
                            }
                            // MG = 31
                            else if (dados.UF == "MG")
                            {
                                // MG
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // MG uses the nfce-prefixed hosts; homologation differs only by
                                // the leading h in the host name.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.fazenda.mg.gov.br/nfce/services/NFeStatusServico4?WSDL";
                                else
                                    url = "https://hnfce.fazenda.mg.gov.br/nfce/services/NFeStatusServico4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");

                                // MG uses a proxy configured through Url and ClientCertificates
                                // rather than a WCF binding, so neither WsTimeOut nor
                                // MaxReceivedMessageSize applies here. The request travels inside
                                // an nfeDadosMsg wrapper whose Any array holds raw XML nodes.
                                var tmpClient = new StatusServicoMG.NFeStatusServico4();
                                // The wrapper object carries the body; its Any field is filled
                                // below, after the declaration is removed.
                                var dadosMsg = new StatusServicoMG.nfeDadosMsg();
                                StatusServicoMG.nfeResultMsg resultado;
                                tmpClient.Url = url;
                                // The certificate is added to the proxy's collection rather than
                                // assigned, so this proxy presents it during the HTTPS handshake.
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace));
                                // Removes the XML declaration from the caller's document, because
                                // the document is embedded in the SOAP body, where a declaration
                                // may not appear. The change is made on msg.OwnerDocument itself,
                                // so the caller's document has no declaration after this call
                                // returns.
                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                {
                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                }
                                // The whole document is sent, not msg itself. If msg is not the
                                // document element, its siblings and ancestors go out as well.
                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                // The reply also comes as a wrapper; the operation name matches
                                // the one used by the WCF branches even though the proxy type
                                // differs.
                                resultado = tmpClient.nfeStatusServicoNF(dadosMsg);
                                // Only the first node of the reply wrapper is returned. An empty
                                // Any array throws IndexOutOfRangeException, which the catch of
                                // this case turns into an error element.
                                return resultado.Any[0];
                                
                            }

                            // MS = 50
                            else if (dados.UF == "MS")
                            {
                                // Expect100Continue is process-wide, like SecurityProtocol. Once
                                // an MS branch has run, later HttpWebRequest POSTs in the process
                                // send Expect: 100-continue and wait for the server's go-ahead
                                // before sending the body.
                                ServicePointManager.Expect100Continue = true;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // MS status uses the nfce-prefixed host; homologation adds hom. in
                                // front of it.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.ms.gov.br/ws/NFeStatusServico4?WSDL";
                                else
                                    url = "https://hom.nfce.sefaz.ms.gov.br/ws/NFeStatusServico4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                // MS follows the same wrapped-document pattern as MG, with a proxy
                                // configured through Url and ClientCertificates, so WsTimeOut does
                                // not apply here either.
                                var tmpClient = new StatusServicoMS.NFeStatusServico4();
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace));
                                // In the MS proxy the request wrapper type is named nfeResultMsg
                                // and the reply type nfeResultMsg1; the names come from the
                                // generated proxy, and both carry nodes in Any.
                                var dadosMsg = new StatusServicoMS.nfeResultMsg();
                                StatusServicoMS.nfeResultMsg1 resultado;
                                // Same declaration removal as in the MG branch; it also strips the
                                // declaration from the caller's document.
                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                {
                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                }
                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                resultado = tmpClient.nfeStatusServicoNF(dadosMsg);
                                // As in MG, only Any[0] of the reply is returned, and an empty
                                // reply ends in the catch.
                                return resultado.Any[0];
                            }

                            // MT = 51
                            else if (dados.UF == "MT")
                            {
                                // MT uses BasicHttpBinding with a WCF SoapClient, so WsTimeOut and
                                // the int.MaxValue message size apply, just as in the contingency
                                // blocks.
                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.mt.gov.br/nfcews/services/NfeStatusServico4?WSDL";
                                else
                                    url = "https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeStatusServico4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The MT proxy class spells its prefix Nfe rather than NFe; it is
                                // a separate generated type, so it must keep this exact name.
                                StatusServicoMT.NfeStatusServico4SoapClient tmpClient = new StatusServicoMT.NfeStatusServico4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace);
                                return tmpClient.nfeStatusServicoNF(msg);
                            }

                            // PR = 41
                            else if (dados.UF == "PR")
                            {
                                // PR pairs WSHttpBinding with a Soap12Client. Switching the
                                // binding type without regenerating the proxy would change the
                                // envelope the server receives.
                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefa.pr.gov.br/nfce/NFeStatusServico4?WSDL";
                                else
                                    url = "https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeStatusServico4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The Soap12Client name matches the SOAP 1.2 envelope that
                                // WSHttpBinding produces.
                                StatusServicoPR.NFeStatusServico4Soap12Client tmpClient = new StatusServicoPR.NFeStatusServico4Soap12Client(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace);
                                return tmpClient.nfeStatusServicoNF(msg);
                            }

                            // RS = 43 (SVRS)
                            else if (dados.UF == "RS")
                            {
                                // RS has its own sefazrs hosts for status in normal emission,
                                // distinct from the SVRS hosts used by the final else and by
                                // contingency.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // Only the host name differs between environments; the path and
                                // the asmx endpoint are identical.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.sefazrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                StatusServicoRS.NFeStatusServico4SoapClient tmpClient = new StatusServicoRS.NFeStatusServico4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace);
                                return tmpClient.nfeStatusServicoNF(msg);
                            }

                            // SP = 35
                            else if (dados.UF == "SP")
                            {
                                // SP does not build a binding. It uses the NFeStatusServico4 proxy
                                // class, configured through Url and ClientCertificates, and passes
                                // msg straight through without a wrapper or declaration removal.
                                // The AM branch below uses the same class.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                // The SP URLs have no ?WSDL suffix; the proxy posts to the asmx
                                // endpoint as given.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.fazenda.sp.gov.br/ws/NFeStatusServico4.asmx";
                                else
                                    url = "https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeStatusServico4.asmx";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");

                                // This proxy is reused by AM with a different Url, so a change to
                                // its generated code affects both states.
                                var tmpClient = new NFeStatusServico4.NFeStatusServico4();
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace));
                                // The reply node is returned directly, with no Any unwrapping as
                                // in MG and MS.
                                return tmpClient.nfeStatusServicoNF(msg);
                            }
                            // AM
                            else if (dados.UF == "AM")
                            {
                                // AM in normal emission uses the same proxy class as SP, pointed
                                // at AM's hosts.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // Production uses the nfce-services path, and homologation the
                                // nfce-services-nac path on the homnfce host.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.am.gov.br/nfce-services/services/NfeStatusServico4";
                                else
                                    url = "https://homnfce.sefaz.am.gov.br/nfce-services-nac/services/NfeStatusServico4";
                                // The certificate is added before Url is set and the pop-up is
                                // shown in between. The order does not matter, because the proxy
                                // uses neither until nfeStatusServicoNF is called, after both are
                                // set.
                                var tmpClient = new NFeStatusServico4.NFeStatusServico4();
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace));
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'NFeStatusServico4' - Ambiente (" + dados.TipoAmbiente + ")");
                                tmpClient.Url = url;
                                return tmpClient.nfeStatusServicoNF(msg);

                            }
                            // OBSOLETOS (ESTAO EM FUNCIONAMENTO)
                            else
                            {
                                // Every UF not tested above, for example AC, BA or PE, and also
                                // null or an unexpected string, lands here and is served by SVRS,
                                // the same host family the contingency list uses for eleven
                                // states.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeStatusServico/NfeStatusServico4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The SVRS proxy namespace is separate from the contingency SVCRS
                                // one even though both point at SVRS hosts, so each can be
                                // regenerated on its own.
                                StatusServicoSVRS.NFeStatusServico4SoapClient tmpClient = new StatusServicoSVRS.NFeStatusServico4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace);
                                return tmpClient.nfeStatusServicoNF(msg);
                            }

                        }
                        // This point is reached only when the contingency branch matched no
                        // state. The message box has already been shown and url is still empty, so
                        // the returned element has empty text.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = url;
                        return auxNode;
                    }
                    catch (Exception ex)
                    {
                        // Every exception thrown in this case, including from BuscaNroSerie and
                        // the trace pop-up, becomes an element named StatusServico.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        // InnerException is concatenated through its ToString, so when present the
                        // text includes the inner type, message and stack trace. When it is null
                        // nothing follows the space, so an exception with message "X" and no inner
                        // exception yields "X " with a trailing space.
                        auxNode.InnerText = ex.Message + " " + ex.InnerException;
                        return auxNode;
                    }
                #endregion

                #region <Autorizacao>
                // Retornar RetAutorizacao(XmlNode)
                // ***************************************
                case servico.Autorizacao:
                    // Same structure as the status case: the contingency split first, then the
                    // per-state branches, all inside a try whose catch returns an element named
                    // Autorizacao.
                    try
                    {
                        // Only teContingSVCAN takes the contingency hosts; every other TipoEmissao
                        // value uses the per-state branches below.
                        if (dados.TipoEmissao == util.liTipoEmissao.teContingSVCAN)
                        {
                            // Same sixteen states as the status case go to sefazvirtual for
                            // authorization.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://www.sefazvirtual.fazenda.gov.br/NFeAutorizacao4/NFeAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://hom.sefazvirtual.fazenda.gov.br/NFeAutorizacao4/NFeAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The authorization proxy for sefazvirtual has its own namespace,
                                // separate from the status one, even though the binding is
                                // identical.
                                AutorizacaoSVCAN.NFeAutorizacao4SoapClient tmpClient = new AutorizacaoSVCAN.NFeAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                // The middle argument is false here, unlike the status call.
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                // msg goes to the server as the caller built it; nothing here
                                // inspects or validates the batch before sending.
                                return tmpClient.nfeAutorizacaoLote(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")

                            {
                                // The eleven SVRS contingency states get the same BasicHttpBinding
                                // settings as the sefazvirtual block.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The SVCRS proxy sends to the address passed in, so the same
                                // generated type serves both environments.
                                AutorizacaoSVCRS.NFeAutorizacao4SoapClient tmpClient = new AutorizacaoSVCRS.NFeAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeAutorizacaoLote(msg);
                            }
                            else
                            {
                                // Shown regardless of Trace. Control then reaches the shared
                                // element after the outer if, whose text is the fixed Portuguese
                                // message followed by the empty url.
                                MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF +
                                ".\r\nContate com urgência o administrador de sistemas.", "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        // AUTORIZAÇÃO - EMISSÃO INDISPONÍVEL
                        else
                        {
                            // GO = 52
                            if (dados.UF == "GO")
                            {
                                // GO authorization again uses WSHttpBinding, so the SOAP 1.2
                                // envelope must match the GO ServiceClient contract.
                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                // GO authorization uses the same nfe hosts as GO's other services,
                                // with NFeAutorizacao4 as the path.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeAutorizacao4?WSDL";
                                else
                                    url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeAutorizacao4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The GO authorization proxy is built from the WSHttpBinding
                                // above; the contract and binding must stay in step.
                                AutorizacaoGO.NFeAutorizacao4ServiceClient tmpClient = new AutorizacaoGO.NFeAutorizacao4ServiceClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeAutorizacaoLote(msg);
                            }
                            // MG = 31
                            else if (dados.UF == "MG")
                            {
                                // MG
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // MG authorization uses the same nfce hosts as MG status, with
                                // NFeAutorizacao4 as the path.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.fazenda.mg.gov.br/nfce/services/NFeAutorizacao4?WSDL";
                                else
                                    url = "https://hnfce.fazenda.mg.gov.br/nfce/services/NFeAutorizacao4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");

                                // The wrapper-based proxy means WsTimeOut and the receive size
                                // limit are not applied to MG authorization.
                                var tmpClient = new AutorizacaoMG.NFeAutorizacao4();
                                var dadosMsg = new AutorizacaoMG.nfeDadosMsg();
                                AutorizacaoMG.nfeResultMsg resultado;
                                tmpClient.Url = url;
                                // The certificate is attached before the body is built; neither is
                                // used until nfeAutorizacaoLote runs.
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                // Strips the declaration from the caller's document before it is
                                // wrapped; the caller's copy loses it too.
                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                {
                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                }
                                // The whole owner document is wrapped, so anything else in it
                                // besides msg is sent with the batch.
                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                resultado = tmpClient.nfeAutorizacaoLote(dadosMsg);
                                // Only Any[0] of the reply is returned; an empty reply raises an
                                // exception that the catch converts.
                                return resultado.Any[0];
                            }

                            // MS = 50
                            else if (dados.UF == "MS")
                            {
                                // The process-wide Expect100Continue flag is set again; it is
                                // never reset in this class, so it stays on for all later
                                // requests.
                                ServicePointManager.Expect100Continue = true;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.ms.gov.br/ws/NFeAutorizacao4?WSDL";
                                else
                                    url = "https://hom.nfce.sefaz.ms.gov.br/ws/NFeAutorizacao4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                // MS authorization uses the wrapper proxy, so only the proxy's own
                                // defaults govern its timeout.
                                var tmpClient = new AutorizacaoMS.NFeAutorizacao4();
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                // As in MS status, the request wrapper type is named nfeResultMsg
                                // and the reply nfeResultMsg1.
                                var dadosMsg = new AutorizacaoMS.nfeResultMsg();
                                AutorizacaoMS.nfeResultMsg1 resultado;
                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                {
                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                }
                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                resultado = tmpClient.nfeAutorizacaoLote(dadosMsg);
                                // The first reply node is returned; an empty reply becomes an
                                // error element through the catch.
                                return resultado.Any[0];
                            }

                            // MT = 51
                            else if (dados.UF == "MT")
                            {
                                // MT authorization uses a WCF SoapClient, so WsTimeOut and the
                                // message size limit apply here.
                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.mt.gov.br/nfcews/services/NfeAutorizacao4?WSDL";
                                else
                                    url = "https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeAutorizacao4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The MT authorization proxy keeps the Nfe spelling of its
                                // generated class name.
                                AutorizacaoMT.NfeAutorizacao4SoapClient tmpClient = new AutorizacaoMT.NfeAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeAutorizacaoLote(msg);
                            }

                            // PR = 41
                            else if (dados.UF == "PR")
                            {
                                // Unlike the PR branches of the other services, which use a WCF
                                // Soap12 client, PR authorization uses the NFeAutorizacao4 proxy
                                // class shared with SP and AM. WsTimeOut and the receive size
                                // limit are therefore not applied, and the request is not wrapped.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefa.pr.gov.br/nfce/NFeAutorizacao4?WSDL";
                                else
                                    url = "https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeAutorizacao4?WSDL";
                                // This proxy class serves PR, SP and AM authorization; only the
                                // Url assigned to it differs.
                                var tmpClient = new NFeAutorizacao4.NFeAutorizacao4();
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                // The pop-up comes after the certificate lookup here, so a failing
                                // lookup ends in the catch before anything is shown.
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                return tmpClient.nfeAutorizacaoLote(msg);
                            }

                            // RS = 43 (SVRS)
                            else if (dados.UF == "RS")
                            {
                                // RS authorization in normal emission goes to the sefazrs hosts,
                                // not the shared SVRS ones.
                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefazrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.sefazrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The RS proxy is a BasicHttpBinding SoapClient, so WsTimeOut
                                // applies.
                                AutorizacaoRS.NFeAutorizacao4SoapClient tmpClient = new AutorizacaoRS.NFeAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeAutorizacaoLote(msg);
                            }

                            // SP = 35
                            else if (dados.UF == "SP")
                            {
                                // SP authorization uses the shared proxy class with the SP URL,
                                // with no binding and no wrapper.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.fazenda.sp.gov.br/ws/NFeAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Autorizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                // Same class as the PR and AM branches, so a regeneration of it
                                // affects all three states.
                                var tmpClient = new NFeAutorizacao4.NFeAutorizacao4();
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                return tmpClient.nfeAutorizacaoLote(msg);
                            }
                            // AM
                            else if (dados.UF == "AM")
                            {
                                // AM authorization uses the shared proxy pointed at AM's nfce
                                // hosts.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // Production uses nfce-services and homologation
                                // nfce-services-nac, as in AM status.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.am.gov.br/nfce-services/services/NfeAutorizacao4";
                                else
                                    url = "https://homnfce.sefaz.am.gov.br/nfce-services-nac/services/NfeAutorizacao4";
                                // The certificate is added before Url is set; both are in place
                                // before nfeAutorizacaoLote is called.
                                var tmpClient = new NFeAutorizacao4.NFeAutorizacao4();
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'NFeAutorizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                                tmpClient.Url = url;
                                return tmpClient.nfeAutorizacaoLote(msg);

                            }
                            // OBSOLETOS (ESTAO EM FUNCIONAMENTO)
                            else
                            {
                                // Every UF not matched above falls to SVRS for authorization,
                                // including null or an unexpected code.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'AutorizacaoSVRS' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // A distinct SVRS proxy namespace from the contingency SVCRS one,
                                // though both reach SVRS hosts.
                                AutorizacaoSVRS.NFeAutorizacao4SoapClient tmpClient = new AutorizacaoSVRS.NFeAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeAutorizacaoLote(msg);
                            }

                        }
                        // After the contingency warning, this returns "Problemas ao executar a
                        // operação. " followed by an empty url.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = "Problemas ao executar a operação. " + url;
                        return auxNode;
                    }
                    catch (Exception ex)
                    {
                        // Any exception in this case, from the certificate lookup to the SOAP
                        // call, returns an element named Autorizacao holding the message and the
                        // inner exception text.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = (ex.Message + " " + ex.InnerException);
                        return auxNode;
                    }
                #endregion

                #region <NFeRetAutorizacao>
                // Retornar RetAutorizacao(XmlNode)
                // ***************************************
                case servico.NFeRetAutorizacao:
                    // Same contingency-then-state structure as authorization, all inside a try
                    // whose catch returns an element named NFeRetAutorizacao.
                    try
                    {
                        // Only teContingSVCAN routes to the contingency hosts for the result
                        // query.
                        if (dados.TipoEmissao == util.liTipoEmissao.teContingSVCAN)
                        {
                            // Same sixteen-state list as status and authorization.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // In the NF-e model this service answers with the processing
                                // result for a receipt returned by an earlier authorization call,
                                // and it is reached at its own NFeRetAutorizacao4 path.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://www.sefazvirtual.fazenda.gov.br/NFeRetAutorizacao4/NFeRetAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://hom.sefazvirtual.fazenda.gov.br/NFeRetAutorizacao4/NFeRetAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                RetAutorizacaoSVCAN.NFeRetAutorizacao4SoapClient tmpClient = new RetAutorizacaoSVCAN.NFeRetAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                // The middle argument is false here, as in authorization.
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                // The reply node is returned as the proxy yields it; any rejection
                                // the server reports stays inside that XML for the caller to read.
                                return tmpClient.nfeRetAutorizacaoLote(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")

                            {
                                // The SVRS contingency block for the result query repeats the same
                                // binding settings.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // SVRS result queries use the NfeRetAutorizacao path on the nfce
                                // hosts.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The SVCRS result proxy posts to the address given, for either
                                // environment.
                                RetAutorizacaoSVCRS.NFeRetAutorizacao4SoapClient tmpClient = new RetAutorizacaoSVCRS.NFeRetAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeRetAutorizacaoLote(msg);
                            }
                            else
                            {
                                // Shown regardless of Trace; the case then returns the fixed
                                // Portuguese message followed by the empty url.
                                MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF +
                                ".\r\nContate com urgência o administrador de sistemas.", "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        // RETAUTORIZAÇÃO - EMISSÃO INDISPONÍVEL
                        else
                        {
                            // GO = 52
                            if (dados.UF == "GO")
                            {
                                // GO result queries use WSHttpBinding like GO's other services.
                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                // The GO result URLs end in a lower-case ?wsdl; the query string
                                // is part of the address posted to, and the case does not matter
                                // to the routing here.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeRetAutorizacao4?wsdl";
                                else
                                    url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeRetAutorizacao4?wsdl";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The GO result proxy is a ServiceClient built from the
                                // WSHttpBinding above.
                                RetAutorizacaoGO.NFeRetAutorizacao4ServiceClient tmpClient = new RetAutorizacaoGO.NFeRetAutorizacao4ServiceClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeRetAutorizacaoLote(msg);
                            }
                            // MG = 31
                            else if (dados.UF == "MG")
                            {
                                // MG
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // MG result queries go to the same nfce hosts, at the
                                // NFeRetAutorizacao4 path.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.fazenda.mg.gov.br/nfce/services/NFeRetAutorizacao4?WSDL";
                                else
                                    url = "https://hnfce.fazenda.mg.gov.br/nfce/services/NFeRetAutorizacao4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");

                                // The wrapper proxy means no WsTimeOut and no receive size limit
                                // for this branch.
                                var tmpClient = new RetAutorizacaoMG.NFeRetAutorizacao4();
                                var dadosMsg = new RetAutorizacaoMG.nfeDadosMsg();
                                RetAutorizacaoMG.nfeResultMsg resultado;
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                // The caller's document loses its XML declaration here, as in the
                                // other MG branches.
                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                {
                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                }
                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                resultado = tmpClient.nfeRetAutorizacaoLote(dadosMsg);
                                // Only Any[0] of the reply is returned; an empty reply ends in the
                                // catch.
                                return resultado.Any[0];

                            }

                            // MS = 50
                            else if (dados.UF == "MS")
                            {
                                // Sets the process-wide Expect100Continue flag again for MS.
                                ServicePointManager.Expect100Continue = true;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // The MS result URLs carry no ?WSDL suffix.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.ms.gov.br/ws/NFeRetAutorizacao4";
                                else
                                    url = "https://hom.nfce.sefaz.ms.gov.br/ws/NFeRetAutorizacao4";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                var tmpClient = new RetAutorizacaoMS.NFeRetAutorizacao4();
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                // Unlike the other MS branches, this proxy's request wrapper is
                                // named nfeDadosMsg and its reply nfeResultMsg, the same pair MG
                                // uses.
                                var dadosMsg = new RetAutorizacaoMS.nfeDadosMsg();
                                RetAutorizacaoMS.nfeResultMsg resultado;
                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                {
                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                }
                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                resultado = tmpClient.nfeRetAutorizacaoLote(dadosMsg);
                                // The first reply node is returned; an empty reply becomes an
                                // error element through the catch.
                                return resultado.Any[0];
                            }

                            // MT = 51
                            else if (dados.UF == "MT")
                            {
                                // MT result queries use a BasicHttpBinding SoapClient, so
                                // WsTimeOut applies.
                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.mt.gov.br/nfcews/services/NfeRetAutorizacao4?wsdl";
                                else
                                    url = "https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeRetAutorizacao4?wsdl";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The MT result proxy keeps its generated Nfe-prefixed class name.
                                RetAutorizacaoMT.NfeRetAutorizacao4SoapClient tmpClient = new RetAutorizacaoMT.NfeRetAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeRetAutorizacaoLote(msg);
                            }

                            // PR = 41
                            else if (dados.UF == "PR")
                            {
                                // PR result queries use WSHttpBinding with a Soap12Client, like PR
                                // status.
                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefa.pr.gov.br/nfce/NFeRetAutorizacao4?wsdl";
                                else
                                    url = "https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeRetAutorizacao4?wsdl";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The binding and the Soap12 contract must match; both produce
                                // SOAP 1.2 envelopes.
                                RetAutorizacaoPR.NFeRetAutorizacao4Soap12Client tmpClient = new RetAutorizacaoPR.NFeRetAutorizacao4Soap12Client(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeRetAutorizacaoLote(msg);
                            }

                            // RS = 43 (SVRS)
                            else if (dados.UF == "RS")
                            {
                                // RS result queries go to the sefazrs hosts in normal emission.
                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefazrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.sefazrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The RS result proxy is a BasicHttpBinding SoapClient.
                                RetAutorizacaoRS.NFeRetAutorizacao4SoapClient tmpClient = new RetAutorizacaoRS.NFeRetAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeRetAutorizacaoLote(msg);
                            }

                            // SP = 35
                            else if (dados.UF == "SP")
                            {
                                // SP result queries use the shared NFeRetAutorizacao4 proxy class
                                // with no binding and no wrapper.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.fazenda.sp.gov.br/ws/NFeRetAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeRetAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                // The same class serves AM below with a different Url.
                                var tmpClient = new NFeRetAutorizacao4.NFeRetAutorizacao4();
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                return tmpClient.nfeRetAutorizacaoLote(msg);
                            }
                            // AM
                            else if (dados.UF == "AM")
                            {
                                // AM result queries use the shared proxy pointed at AM's nfce
                                // hosts.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.am.gov.br/nfce-services/services/NfeRetAutorizacao4";
                                else
                                    url = "https://homnfce.sefaz.am.gov.br/nfce-services-nac/services/NfeRetAutorizacao4";
                                // The certificate is attached before Url is set; the call happens
                                // only after both.
                                var tmpClient = new NFeRetAutorizacao4.NFeRetAutorizacao4();
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'NFeRetAutorizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                                tmpClient.Url = url;
                                return tmpClient.nfeRetAutorizacaoLote(msg);

                            }
                            // OBSOLETOS (ESTAO EM FUNCIONAMENTO)
                            else
                            {
                                // Every other UF falls to SVRS for the result query.
                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "RetAutorizacao - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // A separate SVRS proxy namespace from the contingency SVCRS one.
                                RetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient tmpClient = new RetAutorizacaoSVRS.NFeRetAutorizacao4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeRetAutorizacaoLote(msg);
                            }
                        }
                        // Reached only after the contingency warning box; the text is the fixed
                        // Portuguese message followed by the still-empty url.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = "Problemas ao executar a operação. " + url;
                        return auxNode;
                    }
                    catch (Exception ex)
                    {
                        // Any exception returns an element named NFeRetAutorizacao with the
                        // message and the inner exception text.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = (ex.Message + " " + ex.InnerException);
                        return auxNode;
                    }
                #endregion

                #region <RecepcaoEvento>
                // The braces give this case its own scope around the try; it behaves like the
                // unbraced cases.
                case servico.RecepcaoEvento:
                {
                    // The catch of this try returns an element named RecepcaoEvento for any
                    // exception raised while routing or sending the event.
                    try
                    {
                        // Only teContingSVCAN sends events to the contingency hosts.
                        if (dados.TipoEmissao == util.liTipoEmissao.teContingSVCAN)
                        {
                                      // Same sixteen-state sefazvirtual list as the other cases,
                                      // written across three lines.
                                      if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" ||
                                                dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" ||
                                                dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                                            {
                                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                // Sefazvirtual receives events at the
                                                // NFeRecepcaoEvento4 path.
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://www.sefazvirtual.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                                                else
                                                    url = "https://hom.sefazvirtual.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                                RecepcaoEventoSVCAN.NFeRecepcaoEvento4SoapClient tmpClient = new RecepcaoEventoSVCAN.NFeRecepcaoEvento4SoapClient(tmpBinding, tmpAdd);
                                                // The middle argument of BuscaNroSerie is false for
                                                // events.
                                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                                // This proxy names its operation nfeRecepcaoEvento,
                                                // while the PR, SP and AM proxies below call it
                                                // nfeRecepcaoEventoNF; the name follows each
                                                // generated proxy.
                                                return tmpClient.nfeRecepcaoEvento(msg);
                                            }
                                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" ||
                                                     dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")

                                            {
                                                // Same BasicHttpBinding settings for the SVRS
                                                // contingency event host.
                                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                // The SVRS event path is lower case,
                                                // recepcaoevento/recepcaoevento4.asmx.
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                                                else
                                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                                // The SVCRS event proxy posts to whichever
                                                // environment address is passed in.
                                                RecepcaoEventoSVCRS.NFeRecepcaoEvento4SoapClient tmpClient = new RecepcaoEventoSVCRS.NFeRecepcaoEvento4SoapClient(tmpBinding, tmpAdd);
                                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                                return tmpClient.nfeRecepcaoEvento(msg);
                                            }
                                            else
                                            {
                                                // Shown regardless of Trace; the case then returns
                                                // the fixed Portuguese message followed by an empty
                                                // url.
                                                MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF +
                                                ".\r\nContate com urgência o administrador de sistemas.", "RetRecepcaoEvento - Ambiente (" + dados.TipoAmbiente + ")");
                                            }
                                        }
                                        // EMISSÃO INDISPONÍVEL - nfeRecepcaoEventoNF
                                        else
                                        {
                                            // GO = 52
                                            if (dados.UF == "GO")
                                            {
                                                // GO events use WSHttpBinding like GO's other
                                                // services.
                                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                                // The GO event URLs end in a lower-case ?wsdl query
                                                // string.
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeRecepcaoEvento4?wsdl";
                                                else
                                                    url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeRecepcaoEvento4?wsdl";

                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                                // The GO event proxy's ServiceClient contract is
                                                // paired with the WSHttpBinding above.
                                                RecepcaoEventoGO.NFeRecepcaoEvento4ServiceClient tmpClient = new RecepcaoEventoGO.NFeRecepcaoEvento4ServiceClient(tmpBinding, tmpAdd);
                                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                                return tmpClient.nfeRecepcaoEvento(msg);
                                            }
                                            // MG = 31
                                            else if (dados.UF == "MG")
                                            {
                                                // MG
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                // MG events use the nfce hosts at the
                                                // NFeRecepcaoEvento4 path.
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.fazenda.mg.gov.br/nfce/services/NFeRecepcaoEvento4?WSDL";
                                                else
                                                    url = "https://hnfce.fazenda.mg.gov.br/nfce/services/NFeRecepcaoEvento4?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");

                                                // The wrapper proxy for MG events does not use
                                                // WsTimeOut or the receive size limit.
                                                var tmpClient = new RecepcaoEventoMG.NFeRecepcaoEvento4();
                                                var dadosMsg = new RecepcaoEventoMG.nfeDadosMsg();
                                                RecepcaoEventoMG.nfeResultMsg resultado;
                                                tmpClient.Url = url;
                                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                                // Strips the declaration from the caller's event
                                                // document before wrapping it.
                                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                                {
                                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                                }
                                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                                resultado = tmpClient.nfeRecepcaoEvento(dadosMsg);
                                                // Only the first reply node is returned; an empty
                                                // reply ends in the catch.
                                                return resultado.Any[0];
                                            }

                                            // MS = 50
                                            else if (dados.UF == "MS")
                                            {
                                                // The process-wide Expect100Continue flag is set
                                                // again for MS events.
                                                ServicePointManager.Expect100Continue = true;
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.sefaz.ms.gov.br/ws/NFeRecepcaoEvento4?WSDL";
                                                else
                                                    url = "https://hom.nfce.sefaz.ms.gov.br/ws/NFeRecepcaoEvento4?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                                var tmpClient = new RecepcaoEventoMS.NFeRecepcaoEvento4();
                                                tmpClient.Url = url;
                                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                                // As in MS status, the request wrapper type is
                                                // nfeResultMsg and the reply nfeResultMsg1.
                                                var dadosMsg = new RecepcaoEventoMS.nfeResultMsg();
                                                RecepcaoEventoMS.nfeResultMsg1 resultado;
                                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                                {
                                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                                }
                                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                                resultado = tmpClient.nfeRecepcaoEvento(dadosMsg);
                                                // The first reply node is returned; an empty reply
                                                // is converted by the catch.
                                                return resultado.Any[0];
                                            }

                                            // MT = 51
                                            else if (dados.UF == "MT")
                                            {
                                                // MT events use a BasicHttpBinding SoapClient, so
                                                // WsTimeOut applies.
                                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                // The MT event path is RecepcaoEvento4, without an
                                                // Nfe or NFe prefix.
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.sefaz.mt.gov.br/nfcews/services/RecepcaoEvento4?WSDL";
                                                else
                                                    url = "https://homologacao.sefaz.mt.gov.br/nfcews/services/RecepcaoEvento4?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                                // The MT event proxy class is
                                                // RecepcaoEvento4SoapClient, matching that path
                                                // name.
                                                RecepcaoEventoMT.RecepcaoEvento4SoapClient tmpClient = new RecepcaoEventoMT.RecepcaoEvento4SoapClient(tmpBinding, tmpAdd);
                                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                                return tmpClient.nfeRecepcaoEvento(msg);
                                            }

                                            // PR = 41
                                            else if (dados.UF == "PR")
                                            {
                                                // PR events use WSHttpBinding with a Soap12Client.
                                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.sefa.pr.gov.br/nfce/NFeRecepcaoEvento4?WSDL";
                                                else
                                                    url = "https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeRecepcaoEvento4?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                                RecepcaoEventoPR.NFeRecepcaoEvento4Soap12Client tmpClient = new RecepcaoEventoPR.NFeRecepcaoEvento4Soap12Client(tmpBinding, tmpAdd);
                                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                                // The PR proxy names the operation
                                                // nfeRecepcaoEventoNF.
                                                return tmpClient.nfeRecepcaoEventoNF(msg);
                                            }

                                            // RS = 43 (SVRS)
                                            else if (dados.UF == "RS")
                                            {
                                                // RS events go to the sefazrs hosts in normal
                                                // emission.
                                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.sefazrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                                                else
                                                    url = "https://nfce-homologacao.sefazrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                                // The RS event proxy calls nfeRecepcaoEvento, like
                                                // the SVRS proxies.
                                                RecepcaoEventoRS.NFeRecepcaoEvento4SoapClient tmpClient = new RecepcaoEventoRS.NFeRecepcaoEvento4SoapClient(tmpBinding, tmpAdd);
                                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                                return tmpClient.nfeRecepcaoEvento(msg);
                                            }

                                            // SP = 35
                                            else if (dados.UF == "SP")
                                            {
                                                // SP events use the shared NFeRecepcaoEvento4 proxy
                                                // class with no binding.
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.fazenda.sp.gov.br/ws/NFeRecepcaoEvento4.asmx?WSDL";
                                                else
                                                    url = "https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeRecepcaoEvento4.asmx?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                                // The same class serves AM below with a different
                                                // Url.
                                                var tmpClient = new NFeRecepcaoEvento4.NFeRecepcaoEvento4();
                                                tmpClient.Url = url;
                                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                                // SP and AM call nfeRecepcaoEventoNF on this shared
                                                // class.
                                                return tmpClient.nfeRecepcaoEventoNF(msg);
                                            }
                                            // AM
                                            else if (dados.UF == "AM")
                                            {
                                                // AM events go to the shared proxy at AM's
                                                // RecepcaoEvento4 path.
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                // Production uses nfce-services and homologation
                                                // nfce-services-nac, as in AM's other NFC-e
                                                // services.
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.sefaz.am.gov.br/nfce-services/services/RecepcaoEvento4";
                                                else
                                                    url = "https://homnfce.sefaz.am.gov.br/nfce-services-nac/services/RecepcaoEvento4";
                                                // The certificate is added before Url is set; the
                                                // call only happens after both.
                                                var tmpClient = new NFeRecepcaoEvento4.NFeRecepcaoEvento4();
                                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'NFeRecepcaoEvento4' - Ambiente (" + dados.TipoAmbiente + ")");
                                                tmpClient.Url = url;
                                                return tmpClient.nfeRecepcaoEventoNF(msg);

                                            }
                                            // OBSOLETOS (ESTAO EM FUNCIONAMENTO)
                                            else
                                            {
                                                // Every other UF sends events to SVRS.
                                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                                if (dados.TipoAmbiente == "1")
                                                    url = "https://nfce.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                                                else
                                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/recepcaoevento/recepcaoevento4.asmx?WSDL";
                                                if (dados.Trace)
                                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'RecepcaoEvento' - Ambiente (" + dados.TipoAmbiente + ")");
                                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                                // A separate SVRS event proxy namespace from the
                                                // contingency SVCRS one.
                                                RecepcaoEventoSVRS.NFeRecepcaoEvento4SoapClient tmpClient = new RecepcaoEventoSVRS.NFeRecepcaoEvento4SoapClient(tmpBinding, tmpAdd);
                                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                                return tmpClient.nfeRecepcaoEvento(msg);
                                            }
                                        }

                                    // Reached only after the contingency warning box, and returns
                                    // the fixed Portuguese message followed by the empty url.
                                    auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                            auxNode.InnerText = "Problemas ao executar a operação. " + url;
                            return auxNode;
                    }
                    catch (Exception ex)
                    {
                        // Any exception returns an element named RecepcaoEvento with the message
                        // and the inner exception text.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = ex.Message + " " + ex.InnerException;
                        return auxNode;
                    }
                }
                #endregion

                #region <ConsultaProtocolo>
                // Retornar protNFe(XmlNode)
                // ***************************************
                case servico.ConsultaProtocolo:
                    // The protocol lookup follows the same contingency-then-state structure, and
                    // its catch returns an element named ConsultaProtocolo.
                    try
                    {
                        // Only teContingSVCAN sends protocol lookups to the contingency hosts.
                        if (dados.TipoEmissao == util.liTipoEmissao.teContingSVCAN)
                        {
                            // Same sixteen states go to sefazvirtual for protocol lookups.
                            if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "DF" || dados.UF == "MG" || dados.UF == "PB" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SP" || dados.UF == "TO" || dados.UF == "ES" || dados.UF == "AP" || dados.UF == "SE")
                            {
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // Sefazvirtual answers lookups at the NFeConsultaProtocolo4 path.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://www.sefazvirtual.fazenda.gov.br/NFeConsultaProtocolo4/NFeConsultaProtocolo4.asmx?WSDL";
                                else
                                    url = "https://hom.sefazvirtual.fazenda.gov.br/NFeConsultaProtocolo4/NFeConsultaProtocolo4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                ConsultaSVCAN.NFeConsultaProtocolo4SoapClient tmpClient = new ConsultaSVCAN.NFeConsultaProtocolo4SoapClient(tmpBinding, tmpAdd);
                                // The middle argument is false for lookups.
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                // The operation is nfeConsultaNF on every proxy in this case.
                                return tmpClient.nfeConsultaNF(msg);
                            }
                            else if (dados.UF == "AM" || dados.UF == "BA" || dados.UF == "CE" || dados.UF == "GO" || dados.UF == "MA" || dados.UF == "MS" || dados.UF == "MT" || dados.UF == "PA" || dados.UF == "PE" || dados.UF == "PI" || dados.UF == "PR")

                            {
                                // SVRS contingency lookups repeat the same binding settings.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // SVRS lookups use the NfeConsulta/NfeConsulta4 path rather than
                                // the NFeConsultaProtocolo4 name used by sefazvirtual.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The SVCRS lookup proxy posts to the address given, for either
                                // environment.
                                ConsultaSVCRS.NFeConsultaProtocolo4SoapClient tmpClient = new ConsultaSVCRS.NFeConsultaProtocolo4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeConsultaNF(msg);
                            }
                            else
                            {
                                // Shown regardless of Trace; the case then returns the fixed
                                // Portuguese message followed by the empty url.
                                MessageBox.Show("Não foi encontrado Autorizador de Contingência para esta UF:  " + dados.UF +
                                ".\r\nContate com urgência o administrador de sistemas.", "RetConsulta - Ambiente (" + dados.TipoAmbiente + ")");
                            }
                        }
                        // EMISSÃO INDISPONÍVEL
                        else
                        {
                            // GO = 52
                            if (dados.UF == "GO")
                            {
                                // GO lookups use WSHttpBinding.
                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeConsultaProtocolo4?WSDL";
                                else
                                    url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeConsultaProtocolo4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The GO lookup ServiceClient must stay paired with the
                                // WSHttpBinding.
                                ConsultaGO.NFeConsultaProtocolo4ServiceClient tmpClient = new ConsultaGO.NFeConsultaProtocolo4ServiceClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeConsultaNF(msg);
                            }
                            // MG = 31
                            else if (dados.UF == "MG")
                            {
                                // MG
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // MG lookups go to the nfce hosts at NFeConsultaProtocolo4.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.fazenda.mg.gov.br/nfce/services/NFeConsultaProtocolo4?WSDL";
                                else
                                    url = "https://hnfce.fazenda.mg.gov.br/nfce/services/NFeConsultaProtocolo4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");

                                // The wrapper proxy does not apply WsTimeOut or the receive size
                                // limit.
                                var tmpClient = new ConsultaMG.NFeConsultaProtocolo4();
                                var dadosMsg = new ConsultaMG.nfeDadosMsg();
                                ConsultaMG.nfeResultMsg resultado;
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                // Strips the declaration from the caller's document before
                                // wrapping it; the caller's copy changes too.
                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                {
                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                }
                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                resultado = tmpClient.nfeConsultaNF(dadosMsg);
                                // The first reply node is returned; an empty reply ends in the
                                // catch.
                                return resultado.Any[0];

                            }

                            // MS = 50
                            else if (dados.UF == "MS")
                            {
                                // The process-wide Expect100Continue flag is set again for MS
                                // lookups.
                                ServicePointManager.Expect100Continue = true;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.ms.gov.br/ws/NFeConsultaProtocolo4?WSDL";
                                else
                                    url = "https://hom.nfce.sefaz.ms.gov.br/ws/NFeConsultaProtocolo4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                var tmpClient = new ConsultaMS.NFeConsultaProtocolo4();
                                tmpClient.Url = url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                // As in MS status, the request wrapper type is nfeResultMsg and
                                // the reply nfeResultMsg1.
                                var dadosMsg = new ConsultaMS.nfeResultMsg();
                                ConsultaMS.nfeResultMsg1 resultado;
                                foreach (XmlNode tmpChild in msg.OwnerDocument)
                                {
                                    if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                        msg.OwnerDocument.RemoveChild(tmpChild);
                                }
                                dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                resultado = tmpClient.nfeConsultaNF(dadosMsg);
                                // Only Any[0] of the reply is returned.
                                return resultado.Any[0];
                            }

                            // MT = 51
                            else if (dados.UF == "MT")
                            {
                                // MT lookups use a BasicHttpBinding SoapClient.
                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // The MT lookup path is NfeConsulta4, not NFeConsultaProtocolo4.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefaz.mt.gov.br/nfcews/services/NfeConsulta4?WSDL";
                                else
                                    url = "https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeConsulta4?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The MT lookup proxy class is NfeConsulta4SoapClient, matching
                                // that path.
                                ConsultaMT.NfeConsulta4SoapClient tmpClient = new ConsultaMT.NfeConsulta4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeConsultaNF(msg);
                            }

                            // PR = 41
                            else if (dados.UF == "PR")
                            {
                                // PR lookups use WSHttpBinding with a Soap12Client.
                                var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                // The two PR lookup URLs differ in the case of the WSDL query
                                // string; the host is what separates the environments.
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefa.pr.gov.br/nfce/NFeConsultaProtocolo4?WSDL";
                                else
                                    url = "https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeConsultaProtocolo4?wsdl";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                ConsultaPR.NFeConsultaProtocolo4Soap12Client tmpClient = new ConsultaPR.NFeConsultaProtocolo4Soap12Client(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeConsultaNF(msg);
                            }

                            // RS = 43 (SVRS)
                            else if (dados.UF == "RS")
                            {
                                // RS lookups go to the sefazrs hosts at NfeConsulta4.
                                var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.sefazrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.sefazrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // The RS lookup proxy is a BasicHttpBinding SoapClient.
                                ConsultaRS.NFeConsultaProtocolo4SoapClient tmpClient = new ConsultaRS.NFeConsultaProtocolo4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeConsultaNF(msg);
                            }

                            // SP = 35
                            else if (dados.UF == "SP")
                            {
                                // SP lookups use the shared NFeConsultaProtocolo4 proxy class with
                                // no binding.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.fazenda.sp.gov.br/ws/NFeConsultaProtocolo4.asmx?WSDL";
                                else
                                    url = "https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeConsultaProtocolo4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                // The same class serves AM below.
                                var tmpClient = new NFeConsultaProtocolo4.NFeConsultaProtocolo4();
                                tmpClient.Url= url;
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                return tmpClient.nfeConsultaNF(msg);
                            }

                            // AM
                            else if (dados.UF == "AM")
                            {
                                // AM's protocol lookup goes to the services2 path on the nfe-named
                                // hosts, while AM's other services in this switch use the
                                // nfce-named hosts.
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfe.sefaz.am.gov.br/services2/services/NfeConsulta4";
                                else
                                    url = "https://homnfe.sefaz.am.gov.br/services2/services/NfeConsulta4";
                                // The certificate is added before Url is set; the lookup runs only
                                // after both.
                                var tmpClient = new NFeConsultaProtocolo4.NFeConsultaProtocolo4();
                                tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'NFeConsultaProtocolo4' - Ambiente (" + dados.TipoAmbiente + ")");
                                tmpClient.Url = url;
                                return tmpClient.nfeConsultaNF(msg);

                            }
                            // OBSOLETOS (ESTAO EM FUNCIONAMENTO)
                            else
                            {
                                // Every other UF sends lookups to SVRS.
                                BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                if (dados.TipoAmbiente == "1")
                                    url = "https://nfce.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                                else
                                    url = "https://nfce-homologacao.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta4.asmx?WSDL";
                                if (dados.Trace)
                                    MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Consulta' - Ambiente (" + dados.TipoAmbiente + ")");
                                EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                // A separate SVRS lookup namespace from the contingency SVCRS one.
                                ConsultaSVRS.NFeConsultaProtocolo4SoapClient tmpClient = new ConsultaSVRS.NFeConsultaProtocolo4SoapClient(tmpBinding, tmpAdd);
                                tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                return tmpClient.nfeConsultaNF(msg);
                            }
                        }
                        // Reached only after the contingency warning box; the text is the fixed
                        // Portuguese message followed by the empty url.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = "Problemas ao executar a operação. " + url;
                        return auxNode;
                    }
                    catch (Exception ex)
                    {
                        // Any exception returns an element named ConsultaProtocolo with the
                        // message and the inner exception text.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = ex.Message + " " + ex.InnerException;
                        return auxNode;
                    }
                #endregion

                #region <ConsultaCadastro>
                // Retornar retConsCad(XmlNode)
                // ***************************************
                case servico.ConsultaCadastro:
                    // There is no contingency split here: only UF chooses the endpoint, and
                    // TipoEmissao is ignored. Every branch returns, so this case has no
                    // fall-through element; its only non-server reply is the catch.
                    try
                    {
                        // BA = 29
                        if (dados.UF == "BA")
                        {
                            // BA is the first state with its own registry lookup endpoint; it uses
                            // BasicHttpBinding, so WsTimeOut applies.
                            BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                            tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                            tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                            tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            // BA production and homologation differ by the leading h of the host.
                            if (dados.TipoAmbiente == "1")
                                url = "https://nfe.sefaz.ba.gov.br/webservices/CadConsultaCadastro4/CadConsultaCadastro4.asmx?WSDL";
                            else
                                url = "https://hnfe.sefaz.ba.gov.br/webservices/CadConsultaCadastro4/CadConsultaCadastro4.asmx?WSDL";
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                            // The BA proxy calls consultaCadastro with msg unchanged.
                            ConsultaCadastroBA.CadConsultaCadastro4SoapClient tmpClient = new ConsultaCadastroBA.CadConsultaCadastro4SoapClient(tmpBinding, tmpAdd);
                            tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            return tmpClient.consultaCadastro(msg);
                        }
                        // CE = 23
                        else if (dados.UF == "CE")
                        {
                            // CE uses BasicHttpBinding paired with a Soap12Client proxy.
                            BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                            tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                            tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                            tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                            // CE has one fixed address for both environments, so TipoAmbiente
                            // changes only the pop-up title here.
                            url = "https://nfe.sefaz.ce.gov.br/nfe4/services/CadConsultaCadastro4?WSDL";

                            // The CE pop-up shows only the URL, without the descriptor.
                            if (dados.Trace)
                                MessageBox.Show(url, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                            ConsultaCadastroCE.CadConsultaCadastroSoap12Client tmpClient = new ConsultaCadastroCE.CadConsultaCadastroSoap12Client(tmpBinding, tmpAdd);
                            tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            return tmpClient.consultaCadastro(msg);
                        }
                        // GO = 52
                        else if (dados.UF == "GO")
                        {
                            // GO registry lookups use WSHttpBinding with a ServiceClient, like
                            // GO's other services.
                            var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                            tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                            tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                            tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                            if (dados.TipoAmbiente == "1")
                                url = "https://nfe.sefaz.go.gov.br/nfe/services/CadConsultaCadastro4?WSDL";
                            else
                                url = "https://homolog.sefaz.go.gov.br/nfe/services/CadConsultaCadastro4?WSDL";
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                            ConsultaCadastroGO.CadConsultaCadastro4ServiceClient tmpClient = new ConsultaCadastroGO.CadConsultaCadastro4ServiceClient(tmpBinding, tmpAdd);
                            tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            return tmpClient.consultaCadastro(msg);
                        }

                        // MS = 50
                        else if (dados.UF == "MS")
                        {
                            // MS registry lookups set Expect100Continue process-wide and use a
                            // proxy configured through Url and ClientCertificates.
                            ServicePointManager.Expect100Continue = true;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            // MS registry lookups use the nfe-prefixed hosts, not the nfce ones
                            // used by MS's other services.
                            if (dados.TipoAmbiente == "1")
                                url = "https://nfe.sefaz.ms.gov.br/ws/CadConsultaCadastro4?WSDL";
                            else
                                url = "https://hom.nfe.sefaz.ms.gov.br/ws/CadConsultaCadastro4?WSDL";
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                            var tmpClient = new ConsultaCadastroMS.CadConsultaCadastro4();
                            tmpClient.Url = url;
                            tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            // Strips the declaration from the caller's document, which is then
                            // passed whole.
                            foreach (XmlNode tmpChild in msg.OwnerDocument)
                            {
                                if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                    msg.OwnerDocument.RemoveChild(tmpChild);
                            }
                            // Unlike the other MS branches there is no wrapper object: the owner
                            // document itself is the argument, and the proxy's reply is returned
                            // as is.
                            return tmpClient.consultaCadastro(msg.OwnerDocument);
                        }

                        // MT = 51
                        else if (dados.UF == "MT")
                        {
                            // MT registry lookups use a BasicHttpBinding SoapClient.
                            var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                            tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                            tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                            tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            // MT's registry service lives under nfews/v2 on the nfe host, a
                            // different tree from MT's nfcews services.
                            if (dados.TipoAmbiente == "1")
                                url = "https://nfe.sefaz.mt.gov.br/nfews/v2/services/CadConsultaCadastro4?WSDL";
                            else
                                url = "https://homologacao.sefaz.mt.gov.br/nfews/v2/services/CadConsultaCadastro4?WSDL";
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                            ConsultaCadastroMT.CadConsultaCadastroSoapClient tmpClient = new ConsultaCadastroMT.CadConsultaCadastroSoapClient(tmpBinding, tmpAdd);
                            tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            return tmpClient.consultaCadastro(msg);
                        }

                        // PR = 41
                        else if (dados.UF == "PR")
                        {
                            // PR registry lookups use WSHttpBinding with a Soap12Client.
                            var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                            tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                            tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                            tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                                url = "https://nfce.sefa.pr.gov.br/nfce/CadConsultaCadastro4?WSDL";
                            else
                                url = "https://homologacao.nfce.sefa.pr.gov.br/nfce/CadConsultaCadastro4?WSDL";
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                            ConsultaCadastroPR.CadConsultaCadastro4Soap12Client tmpClient = new ConsultaCadastroPR.CadConsultaCadastro4Soap12Client(tmpBinding, tmpAdd);
                            tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            return tmpClient.consultaCadastro(msg);
                        }

                        // RS = 43 (SEF RS)
                        else if (dados.UF == "RS")
                        {
                            // RS and MG use the NFeCadastro2 proxy: a fixed address with no
                            // environment switch, a SOAP header object and the consultaCadastro2
                            // operation. This branch does not set SecurityProtocol, so it runs
                            // with whatever protocol value the process holds, which is TLS 1.2
                            // once any other branch has run.
                            url = "https://sef.sefaz.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro2.asmx";

                            // The proxy is configured through Url, ClientCertificates and a header
                            // object, not a WCF binding, so WsTimeOut does not apply.
                            NFeCadastro2.CadConsultaCadastro2 tmpClient = new NFeCadastro2.CadConsultaCadastro2();

                            // The header travels with every call made on this proxy instance once
                            // it is assigned below.
                            NFeCadastro2.nfeCabecMsg tmpCab = new NFeCadastro2.nfeCabecMsg();

                            // cUF is the numeric IBGE code returned by util.CodUFIBGE, turned into
                            // a string, for example "43" for RS.
                            tmpCab.cUF = util.CodUFIBGE(dados.UF).ToString();
                            // Sent as a constant: the header always announces data version 2.00,
                            // whatever msg contains.
                            tmpCab.versaoDados = "2.00";

                            // The header must be attached before the call, or consultaCadastro2
                            // sends without it.
                            tmpClient.nfeCabecMsgValue = tmpCab;
                            tmpClient.Url = url;
                            tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            // The registry reply from the version-2 service is returned as the
                            // proxy produces it.
                            return tmpClient.consultaCadastro2(msg);
                        }

                        // SP = 35
                        else if (dados.UF == "SP")
                        {
                            // SP registry lookups use the CadConsultaCadastro4 proxy class with
                            // the nfe-prefixed hosts.
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            if (dados.TipoAmbiente == "1")
                                url = "https://nfe.fazenda.sp.gov.br/ws/cadconsultacadastro4.asmx?WSDL";
                            else
                                url = "https://homologacao.nfe.fazenda.sp.gov.br/ws/cadconsultacadastro4.asmx?WSDL";
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            var tmpClient = new CadConsultaCadastro4.CadConsultaCadastro4();
                            tmpClient.Url = url;
                            tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            // msg goes straight to consultaCadastro, with no wrapper.
                            return tmpClient.consultaCadastro(msg);
                        }

                        // MG = 31
                        else if (dados.UF == "MG")
                        {
                            // MG uses the same NFeCadastro2 proxy as RS, with a single fixed
                            // address regardless of TipoAmbiente.
                            url = "https://nfe.fazenda.mg.gov.br/nfe2/services/cadconsultacadastro2?WSDL";
                            NFeCadastro2.CadConsultaCadastro2 tmpClient = new NFeCadastro2.CadConsultaCadastro2();

                            NFeCadastro2.nfeCabecMsg tmpCab = new NFeCadastro2.nfeCabecMsg();
                            // Gives "31" for MG, following util.CodUFIBGE's numeric code.
                            tmpCab.cUF = util.CodUFIBGE(dados.UF).ToString();
                            tmpCab.versaoDados = "2.00";

                            // Attaching the header before the call is required, as in the RS
                            // branch.
                            tmpClient.nfeCabecMsgValue = tmpCab;
                            tmpClient.Url = url;
                            tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            // Like RS, this branch leaves SecurityProtocol at its current
                            // process-wide value.
                            return tmpClient.consultaCadastro2(msg);
                        }

                        // AM
                        else if (dados.UF == "AM")
                        {
                            // AM is the one NFeCadastro2 branch with an environment switch; its
                            // hosts are the nfe-named ones on services2.
                            if (dados.TipoAmbiente == "1")
                                url = "https://nfe.sefaz.am.gov.br/services2/services/cadconsultacadastro2";
                            else
                                url = "https://homnfe.sefaz.am.gov.br/services2/services/cadconsultacadastro2";
                            NFeCadastro2.CadConsultaCadastro2 tmpClient = new NFeCadastro2.CadConsultaCadastro2();
                            NFeCadastro2.nfeCabecMsg tmpCab = new NFeCadastro2.nfeCabecMsg();
                            // AM's numeric code comes from util.CodUFIBGE, turned into a string as
                            // in RS and MG.
                            tmpCab.cUF = util.CodUFIBGE(dados.UF).ToString();
                            tmpCab.versaoDados = "2.00";
                            tmpClient.nfeCabecMsgValue = tmpCab;

                            // No SecurityProtocol assignment here either, so the process-wide
                            // value in force is used.
                            tmpClient.Url = url;
                            tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            // The version-2 reply is returned unchanged.
                            return tmpClient.consultaCadastro2(msg);
                        }
                        // OBSOLETOS (ESTAO EM FUNCIONAMENTO)
                        else
                        {
                            // Every other UF uses the SVRS registry service, including null or an
                            // unexpected code.
                            BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                            tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                            tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                            tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                            // A single SVRS address serves both environments; TipoAmbiente has no
                            // effect on this branch beyond the pop-up title.
                            url = "https://cad.svrs.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro4.asmx?WSDL";
                            if (dados.Trace)
                                MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ConsultaCadastro' - Ambiente (" + dados.TipoAmbiente + ")");
                            EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                            ConsultaCadastroSVRS.CadConsultaCadastro4SoapClient tmpClient = new ConsultaCadastroSVRS.CadConsultaCadastro4SoapClient(tmpBinding, tmpAdd);
                            tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                            // The SVRS registry proxy calls consultaCadastro with msg unchanged.
                            return tmpClient.consultaCadastro(msg);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception returns an element named ConsultaCadastro with the message
                        // and the inner exception text.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = ex.Message + " " + ex.InnerException;
                        return auxNode;
                    }
                #endregion

                #region <ManifestacaoDestinat>
                // The recipient manifestation event goes to a single national endpoint, with no UF
                // or TipoEmissao test, so every state takes this path.
                case servico.ManifestacaoDestinatario:
                    // The catch returns an element named ManifestacaoDestinatario; this case has
                    // no other non-server reply.
                    try
                    {
                        // A BasicHttpBinding with the same certificate transport settings as the
                        // per-state blocks.
                        BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                        tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                        tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                        tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                        // Sets Expect100Continue process-wide, as the MS branches do, so it stays
                        // on for later requests in the process.
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        // Production uses the www national host and homologation the hom one, both
                        // at NFeRecepcaoEvento4.
                        if (dados.TipoAmbiente == "1")
                            url = "https://www.nfe.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                        else
                            url = "https://hom.nfe.fazenda.gov.br/NFeRecepcaoEvento4/NFeRecepcaoEvento4.asmx?WSDL";
                        if (dados.Trace)
                            MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'ManifestacaoDestinatario' - Ambiente (" + dados.TipoAmbiente + ")");
                        EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                        // The national event proxy type is RecepcaoEventoAN, separate from the
                        // per-state event proxies.
                        RecepcaoEventoAN.NFeRecepcaoEvento4SoapClient tmpClient = new RecepcaoEventoAN.NFeRecepcaoEvento4SoapClient(tmpBinding, tmpAdd);
                        tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                        // The national proxy names the operation nfeRecepcaoEventoNF.
                        return tmpClient.nfeRecepcaoEventoNF(msg);
                    }
                    catch (Exception ex)
                    {
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = ex.Message + " " + ex.InnerException;
                        return auxNode;
                    }
                #endregion
                #region <Inutilizacao>
                // Retornar Inutilizacao(XmlNode)
                // ********************************
                case servico.Inutilizacao:
                    // Number voiding follows the contingency-then-state structure, and its catch
                    // returns an element named Inutilizacao.
                    try
                    {
                        // In contingency only sefazvirtual is used for voiding; there is no SVRS
                        // contingency block in this case.
                        if (dados.TipoEmissao == util.liTipoEmissao.teContingSVCAN)
                            {
                                // This list has eighteen states and differs from the other cases:
                                // it includes CE, PA and PI and leaves out AP. Any state not
                                // listed, such as AP or BA, gets the unavailable message instead.
                                if (dados.UF == "AC" || dados.UF == "AL" || dados.UF == "CE" || dados.UF == "DF" || dados.UF == "ES" || dados.UF == "MG" || dados.UF == "PA" || dados.UF == "PB" || dados.UF == "PI" || dados.UF == "RJ" || dados.UF == "RN" || dados.UF == "RO" || dados.UF == "RR" || dados.UF == "RS" || dados.UF == "SC" || dados.UF == "SE" || dados.UF == "SP" || dados.UF == "TO")
                                {
                                    BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                    tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                    tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                    tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://www.sefazvirtual.fazenda.gov.br/NFeInutilizacao4/NFeInutilizacao4.asmx?WSDL";
                                    else
                                        url = "https://hom.sefazvirtual.fazenda.gov.br/NFeInutilizacao4/NFeInutilizacao4.asmx?WSDL";
                                    if (dados.Trace)
                                        System.Windows.Forms.MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                    EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                    InutilizacaoSVCAN.NFeInutilizacao4SoapClient tmpClient = new InutilizacaoSVCAN.NFeInutilizacao4SoapClient(tmpBinding, tmpAdd);
                                    // The middle argument is true here, as in status.
                                    tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, true, dados.Trace);
                                    // The void reply from sefazvirtual is returned as the proxy
                                    // produces it.
                                    return tmpClient.nfeInutilizacaoNF(msg);
                                }
                                else
                                {
                                    // Shown regardless of Trace, with the descriptor XML appended.
                                    // The case then returns the shared element after the outer if,
                                    // whose text is the empty url.
                                    MessageBox.Show("Serviço de inutilização indisponível para esse modo de emissão.\r\n" +
                                                auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");

                                }
                            }
                            // EMISSÃO INDISPONIVEL
                            else
                            {
                                // GO = 52
                                if (dados.UF == "GO")
                                {
                                    // GO voiding uses WSHttpBinding with a ServiceClient.
                                    var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                    tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                    tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                    tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfe.sefaz.go.gov.br/nfe/services/NFeInutilizacao4?WSDL";
                                    else
                                        url = "https://homolog.sefaz.go.gov.br/nfe/services/NFeInutilizacao4?WSDL";
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                    EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                    // The GO void proxy must stay paired with the WSHttpBinding.
                                    InutilizacaoGO.NFeInutilizacao4ServiceClient tmpClient = new InutilizacaoGO.NFeInutilizacao4ServiceClient(tmpBinding, tmpAdd);
                                    tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                    return tmpClient.nfeInutilizacaoNF(msg);
                                }
                                // MG = 31
                                else if (dados.UF == "MG")
                                {
                                    // MG
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    // MG voiding goes to the nfce hosts at NFeInutilizacao4.
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfce.fazenda.mg.gov.br/nfce/services/NFeInutilizacao4?WSDL";
                                    else
                                        url = "https://hnfce.fazenda.mg.gov.br/nfce/services/NFeInutilizacao4?WSDL";
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");

                                    // The wrapper proxy does not apply WsTimeOut or the receive
                                    // size limit.
                                    var tmpClient = new InutilizacaoMG.NFeInutilizacao4();
                                    var dadosMsg = new InutilizacaoMG.nfeDadosMsg();
                                    InutilizacaoMG.nfeResultMsg resultado;
                                    tmpClient.Url = url;
                                    tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                    // Strips the declaration from the caller's document before
                                    // wrapping it.
                                    foreach (XmlNode tmpChild in msg.OwnerDocument)
                                    {
                                        if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                            msg.OwnerDocument.RemoveChild(tmpChild);
                                    }
                                    dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                    resultado = tmpClient.nfeInutilizacaoNF(dadosMsg);
                                    // Only Any[0] of the reply is returned; an empty reply ends in
                                    // the catch.
                                    return resultado.Any[0];
                                }

                                // MS = 50
                                else if (dados.UF == "MS")
                                {
                                    // Sets the process-wide Expect100Continue flag for MS voiding.
                                    ServicePointManager.Expect100Continue = true;
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfce.sefaz.ms.gov.br/ws/NFeInutilizacao4?WSDL";
                                    else
                                        url = "https://hom.nfce.sefaz.ms.gov.br/ws/NFeInutilizacao4?WSDL";
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'StatusServico' - Ambiente (" + dados.TipoAmbiente + ")");
                                    var tmpClient = new InutilizacaoMS.NFeInutilizacao4();
                                    tmpClient.Url = url;
                                    tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                    // As in MS status, the request wrapper type is nfeResultMsg
                                    // and the reply nfeResultMsg1.
                                    var dadosMsg = new InutilizacaoMS.nfeResultMsg();
                                    InutilizacaoMS.nfeResultMsg1 resultado;
                                    foreach (XmlNode tmpChild in msg.OwnerDocument)
                                    {
                                        if (tmpChild.NodeType == XmlNodeType.XmlDeclaration)
                                            msg.OwnerDocument.RemoveChild(tmpChild);
                                    }
                                    dadosMsg.Any = new XmlNode[] { msg.OwnerDocument };
                                    resultado = tmpClient.nfeInutilizacaoNF(dadosMsg);
                                    // The first reply node is returned.
                                    return resultado.Any[0];
                                }

                                // MT = 51
                                else if (dados.UF == "MT")
                                {
                                    // MT voiding uses a BasicHttpBinding SoapClient, so WsTimeOut
                                    // applies.
                                    var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                    tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                    tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                    tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfce.sefaz.mt.gov.br/nfcews/services/NfeInutilizacao4?WSDL";
                                    else
                                        url = "https://homologacao.sefaz.mt.gov.br/nfcews/services/NfeInutilizacao4?WSDL";
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                    EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                    // The MT void proxy keeps its Nfe-prefixed class name.
                                    InutilizacaoMT.NfeInutilizacao4SoapClient tmpClient = new InutilizacaoMT.NfeInutilizacao4SoapClient(tmpBinding, tmpAdd);
                                    tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                    return tmpClient.nfeInutilizacaoNF(msg);
                                }

                                // PR = 41
                                else if (dados.UF == "PR")
                                {
                                    // PR voiding uses WSHttpBinding with a Soap12Client.
                                    var tmpBinding = new WSHttpBinding(SecurityMode.Transport);
                                    tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                    tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                    tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfce.sefa.pr.gov.br/nfce/NFeInutilizacao4?WSDL";
                                    else
                                        url = "https://homologacao.nfce.sefa.pr.gov.br/nfce/NFeInutilizacao4?WSDL";
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                    EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                    InutilizacaoPR.NFeInutilizacao4Soap12Client tmpClient = new InutilizacaoPR.NFeInutilizacao4Soap12Client(tmpBinding, tmpAdd);
                                    tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                    return tmpClient.nfeInutilizacaoNF(msg);
                                }

                                // RS = 43 (SVRS)
                                else if (dados.UF == "RS")
                                {
                                    // RS voiding goes to the sefazrs hosts at a lower-case
                                    // nfeinutilizacao path.
                                    var tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                    tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                    tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                    tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfce.sefazrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx?WSDL";
                                    else
                                        url = "https://nfce-homologacao.sefazrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx?WSDL";
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                    EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                    // The RS void proxy is a BasicHttpBinding SoapClient.
                                    InutilizacaoRS.NFeInutilizacao4SoapClient tmpClient = new InutilizacaoRS.NFeInutilizacao4SoapClient(tmpBinding, tmpAdd);
                                    tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                    return tmpClient.nfeInutilizacaoNF(msg);
                                }

                                // SP = 35
                                else if (dados.UF == "SP")
                                {
                                    // SP voiding uses the shared NFeInutilizacao4 proxy class with
                                    // no binding.
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfce.fazenda.sp.gov.br/ws/NFeInutilizacao4.asmx?WSDL";
                                    else
                                        url = "https://homologacao.nfce.fazenda.sp.gov.br/ws/NFeInutilizacao4.asmx?WSDL";
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                    // The same class serves AM below.
                                    var tmpClient = new NFeInutilizacao4.NFeInutilizacao4();
                                    tmpClient.Url = url;
                                    tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                    return tmpClient.nfeInutilizacaoNF(msg);
                                }
                                // AM
                                else if (dados.UF == "AM")
                                {
                                    // AM voiding uses the shared proxy at AM's NfeInutilizacao4
                                    // path.
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfce.sefaz.am.gov.br/nfce-services/services/NfeInutilizacao4";
                                    else
                                        url = "https://homnfce.sefaz.am.gov.br/nfce-services-nac/services/NfeInutilizacao4";
                                    // The certificate is added before Url is set; both are set
                                    // before the call.
                                    var tmpClient = new NFeInutilizacao4.NFeInutilizacao4();
                                    tmpClient.ClientCertificates.Add(cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace));
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'NFeInutilizacao4' - Ambiente (" + dados.TipoAmbiente + ")");
                                    tmpClient.Url = url;
                                    return tmpClient.nfeInutilizacaoNF(msg);

                                }
                                // OBSOLETOS (ESTAO EM FUNCIONAMENTO)
                                else
                                {
                                    // Every other UF sends voiding to SVRS.
                                    BasicHttpBinding tmpBinding = new BasicHttpBinding(BasicHttpSecurityMode.Transport);
                                    tmpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
                                    tmpBinding.ReceiveTimeout = TimeSpan.FromMinutes(dados.WsTimeOut);
                                    tmpBinding.MaxReceivedMessageSize = int.MaxValue;
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    if (dados.TipoAmbiente == "1")
                                        url = "https://nfce.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx?WSDL";
                                    else
                                        url = "https://nfce-homologacao.svrs.rs.gov.br/ws/nfeinutilizacao/nfeinutilizacao4.asmx?WSDL";
                                    if (dados.Trace)
                                        MessageBox.Show(url + "\r\n" + auxNode.OuterXml, "Serviço 'Inutilizacao' - Ambiente (" + dados.TipoAmbiente + ")");
                                    EndpointAddress tmpAdd = new EndpointAddress(url.Trim());
                                    // A separate SVRS void proxy namespace.
                                    InutilizacaoSVRS.NFeInutilizacao4SoapClient tmpClient = new InutilizacaoSVRS.NFeInutilizacao4SoapClient(tmpBinding, tmpAdd);
                                    tmpClient.ClientCredentials.ClientCertificate.Certificate = cert.BuscaNroSerie(dados.SerieCertificado, false, dados.Trace);
                                    return tmpClient.nfeInutilizacaoNF(msg);
                                }
                            }
                        // Reached only after the unavailable message box. The text is just url,
                        // which is still empty, with no Portuguese prefix, as in the status case.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = url;
                        return auxNode;
                    }
                    catch (Exception ex)
                    {
                        // Any exception returns an element named Inutilizacao with the message and
                        // the inner exception text.
                        auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                        auxNode.InnerText = ex.Message + " " + ex.InnerException;
                        return auxNode;
                    }
                // Only a servico value outside the eight named members gets here, for example an
                // integer cast to servico. It runs outside any try and returns the fixed
                // Portuguese message followed by an empty url.
                default:
                    auxNode = tmpDoc.CreateNode(XmlNodeType.Element, tipo.ToString(), null);
                    auxNode.InnerText = "Problemas ao executar a operação. " + url;
                    return auxNode;
                #endregion
            }
        }

        // -------------------------------------------------------
        // Tranfoma a classe em XmlNode
        // -------------------------------------------------------
        public static XmlNode SerializeObjectToXmlNode(object obj)
        {
            // A null argument throws before any serializer is built, so a null never reaches the
            // null-return path below.
            if (obj == null)
                throw new ArgumentNullException("obj", "Argument cannot be null");

            // use XmlSerializer instead of... XmlDocument()
            XmlNode xmlNode = null;

            // XmlSerializer is built for the runtime type, so a derived object serializes with its
            // own members. This constructor is outside the try, so a type it cannot handle throws
            // to the caller.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());

            // The stream holds the serialized bytes only long enough to reload them as a document.
            using (var memoryStream = new MemoryStream())
            {
                try
                {
                    // Serialize writes an XML declaration and the root element named after the
                    // type or its XmlRoot attribute.
                    serializer.Serialize(memoryStream, obj);
                }
                catch (System.InvalidOperationException)
                {
                    // Only InvalidOperationException from Serialize is turned into null, so a
                    // caller must check for null as well as for the argument exception.
                    return null;
                }

                // Rewinds the stream; without this Load would start at the end and find no
                // content.
                memoryStream.Position = 0;

                // use XmlDocument to convert to XmlNode
                XmlDocument doc = new XmlDocument();
                // Load reads the declaration the serializer wrote and detects the encoding from
                // it.
                doc.Load(memoryStream);

                // The returned node belongs to a new XmlDocument made for this call. To insert it
                // into another document, the caller must ImportNode it first.
                xmlNode = doc.DocumentElement;
            }
            return xmlNode;   // contains <MyClass> Node
        }

        // Tranforma o objeto em string
        public static string SerializeObjectToString(XmlElement obj)
        {
            // The serializer is built for the element's runtime type, which XmlSerializer writes
            // as the element itself. A null obj throws NullReferenceException here, since GetType
            // is called on it.
            XmlSerializer serializer = new XmlSerializer(obj.GetType());
            StringBuilder sb = new StringBuilder();
            // The StringWriter reports UTF-16, so the declaration the serializer writes names that
            // encoding.
            StringWriter sw = new StringWriter(sb);

            // The string now holds a declaration followed by the element.
            serializer.Serialize(sw, obj);

            XmlDocument doc = new XmlDocument();

            // Reloading parses the text as a document; the UTF-16 declaration is accepted because
            // LoadXml reads a string, not bytes.
            doc.LoadXml(sb.ToString());
            // OuterXml of the root drops the declaration, so the result is only the element
            // markup, re-serialized by XmlDocument.
            return doc.DocumentElement.OuterXml;
        }
        #endregion

        /// <summary>
        /// Names the eight operations WsMetodo routes. The member names matter beyond the switch:
        /// WsMetodo uses tipo.ToString() as the element name of its error replies, so renaming a
        /// member renames that element for every caller that checks it.
        /// </summary>
        public enum servico : int
        {
            /// <summary>
            /// Values are explicit from 0 to 7, so an integer stored elsewhere keeps its meaning
            /// even if members are reordered here.
            /// </summary>
            StatusServico = 0,
            Autorizacao = 1,
            NFeRetAutorizacao = 2,
            RecepcaoEvento = 3,
            ConsultaProtocolo = 4,
            ConsultaCadastro = 5,
            Inutilizacao = 6,
            /// <summary>
            /// ManifestacaoDestinatario is 7 although the switch handles it before Inutilizacao
            /// (6); case order in the switch does not depend on these numbers.
            /// </summary>
            ManifestacaoDestinatario = 7,
        }

    }

}
