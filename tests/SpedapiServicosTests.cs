/*
 * Runs spedapi.Srv.WsMetodo end to end against the test SEFAZ and NFS-e services, and reads single
 * fields out of the XML replies with a regex. The test certificate is loaded once from the
 * CurrentUser MY store by serial number. Documento builds CT-e, CT-e OS, GTV-e or MDF-e documents
 * with a random number and a computed check digit, and Assinar signs them with that certificate
 * before they are sent. Several tests chain calls, feeding a protocol or number from one reply
 * into the next request, so the order of calls inside a test matters.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Xml;
using spedapi;
using Xunit;

namespace tests
{
    /// <summary>
    /// Trabalhos de spedapi.Srv contra o substituto da SEFAZ: GTIN, CT-e (SEFAZ-SP e SVRS), MDF-e e
    /// NFS-e de Serra. CT-e e MDF-e vão assinados com o certificado do setup, como o substituto
    /// confere; NFS-e e MDF-e vão ao HostUrl dado em Dados.
    /// </summary>
    public class SpedapiServicosTests
    {
        const string Cnpj = "11222333000181", NsCte = "http://www.portalfiscal.inf.br/cte", NsNfse = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// A shared Random gives each run fresh document and RPS numbers, so the lifecycle and
        /// unknown-key tests most likely send keys the service has not seen before.
        /// </summary>
        static readonly Random Sorteio = new Random();
        /// <summary>
        /// This is initialised once per class; if no certificate in the store has the test serial,
        /// indexing [0] throws and every test in the class fails during type initialisation.
        /// </summary>
        static readonly X509Certificate2 Cert = Certificado();

        static X509Certificate2 Certificado()
        {
            var store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Passing false for validOnly returns matching certificates even when they fail chain
            // validation.
            try { return store.Certificates.Find(X509FindType.FindBySerialNumber, Caixas.SerieTeste, false)[0]; }
            finally { store.Close(); }
        }

        static Dados Dados(string uf, string hostUrl = null, string modDoc = null)
        {
            // TipoAmbiente "2" matches the tpAmb value carried in every request body built here;
            // HostUrl and ModDoc stay null unless a test passes them.
            return new Dados { UF = uf, TipoAmbiente = "2", SerieCertificado = Caixas.SerieTeste, AvisoExpiraCertificado = "0", HostUrl = hostUrl, ModDoc = modDoc };
        }

        static string Chamar(Dados dados, Projeto projeto, Servico servico, string xml)
        {
            return Caixas.Sem(() => new Srv().WsMetodo(dados, projeto, servico, xml, Cert));
        }

        static string Campo(string xml, string nome)
        {
            // Matches only the first element with exactly that name and no attributes or prefix,
            // and returns an empty string when nothing matches; for example,
            // "<a><cStat>100</cStat></a>" with "cStat" gives "100".
            return Regex.Match(xml, "<" + nome + ">([^<]*)</" + nome + ">").Groups[1].Value;
        }

        /// <summary>
        /// Assina o elemento de Id dado, com a assinatura dentro da raiz.
        /// </summary>
        static string Assinar(string xml, string id)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var sx = new SignedXml(doc) { SigningKey = Cert.PrivateKey };
            // The reference points at the element whose Id attribute equals id, so that element,
            // rather than the whole document, is the signed content.
            var referencia = new Reference("#" + id);
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());
            sx.AddReference(referencia);
            sx.KeyInfo = new KeyInfo();
            // KeyInfo embeds the certificate, so the receiver can verify the signature from the
            // message itself.
            sx.KeyInfo.AddClause(new KeyInfoX509Data(Cert));
            sx.ComputeSignature();
            // ImportNode brings the signature element into doc so it can be appended as the root's
            // last child, after the signed element.
            doc.DocumentElement.AppendChild(doc.ImportNode(sx.GetXml(), true));
            return doc.OuterXml;
        }

        /// <summary>
        /// CT-e (CTe, CTeOS, GTVe) ou MDF-e de número novo, assinado; devolve a chave de acesso.
        /// </summary>
        static string Documento(string raiz, string mod, string cUF, out string chave)
        {
            // Only the root name "MDFe" switches to MDF-e tag names, namespace and version; CTe,
            // CTeOS and GTVe all share the CT-e names.
            bool mdfe = raiz == "MDFe";
            string sigla = mdfe ? "MDFe" : "CTe", n = mdfe ? "MDF" : "CT", inf = mdfe ? "infMDFe" : "infCte";
            // The upper bound of Next is exclusive, so numero runs from 1 to 999999998 and codigo
            // from 0 to 99999998, fitting the D9 and D8 formats.
            int numero = Sorteio.Next(1, 999999999), codigo = Sorteio.Next(0, 99999999);
            // The parts add up to 2+4+14+2+3+9+1+8 = 43 digits, which is the key without its check
            // digit.
            chave = cUF + "2612" + Cnpj + mod + "001" + numero.ToString("D9") + "1" + codigo.ToString("D8");
            int s = 0;
            // Weighted sum for modulo 11: from the rightmost digit leftwards the weights run 2, 3,
            // and so on up to 9, then restart at 2.
            for (int i = 42, p = 2; i >= 0; i--, p = p == 9 ? 2 : p + 1)
                s += (chave[i] - '0') * p;
            // Remainders 0 and 1 give digit 0; any other remainder gives 11 minus the remainder,
            // e.g. s = 105 gives 105 % 11 = 6 and digit 5.
            string dv = (s % 11 < 2 ? 0 : 11 - s % 11).ToString();
            chave += dv;
            // The Id attribute is the prefix plus the full 44-digit key, and the same string is
            // handed to Assinar as the reference target; cDV repeats the check digit.
            return Assinar("<" + raiz + " xmlns=\"http://www.portalfiscal.inf.br/" + (mdfe ? "mdfe" : "cte") + "\"><" + inf + " Id=\"" + sigla + chave
                + "\" versao=\"" + (mdfe ? "3.00" : "4.00") + "\"><ide><cUF>" + cUF + "</cUF><c" + n + ">" + codigo.ToString("D8") + "</c" + n + "><mod>" + mod
                + "</mod><serie>1</serie><n" + n + ">" + numero + "</n" + n + "><dhEmi>2026-12-13T10:00:00-03:00</dhEmi><tpEmis>1</tpEmis><cDV>" + dv
                + "</cDV><tpAmb>2</tpAmb></ide><emit><CNPJ>" + Cnpj + "</CNPJ></emit></" + inf + "></" + raiz + ">", sigla + chave);
        }

        static string ConsultaCte(string chave)
        {
            return Chamar(Dados("SP"), Projeto.CTe, Servico.Consulta,
                "<consSitCTe xmlns=\"" + NsCte + "\" versao=\"4.00\"><tpAmb>2</tpAmb><xServ>CONSULTAR</xServ><chCTe>" + chave + "</chCTe></consSitCTe>");
        }

        static string Nfse(Servico servico, string raiz, string corpo)
        {
            // NFS-e requests use state ES and an explicit HostUrl; the body is wrapped in a root
            // of the given name in the ABRASF namespace.
            return Chamar(Dados("ES", "https://localhost/nfse/Abrasf24"), Projeto.NFSe, servico, "<" + raiz + " xmlns=\"" + NsNfse + "\">" + corpo + "</" + raiz + ">");
        }

        const string StatusCte = "<consStatServCte xmlns=\"" + NsCte + "\" versao=\"4.00\"><tpAmb>2</tpAmb><xServ>STATUS</xServ></consStatServCte>";

        [Fact]
        public void GtinEncontradoENaoEncontrado()
        {
            Func<string, string> consulta = gtin => Chamar(Dados("SP"), Projeto.NFe, Servico.ConsultaGtin,
                "<consGTIN xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\"><GTIN>" + gtin + "</GTIN></consGTIN>");
            // The first code is expected to be found along with its description; the second only
            // needs a different cStat.
            string achado = consulta("7891000100103");
            Assert.Equal("9490", Campo(achado, "cStat"));
            Assert.Equal("LEITE CONDENSADO 395G", Campo(achado, "xProd"));
            Assert.Equal("9494", Campo(consulta("7891000100110"), "cStat"));
        }

        [Fact]
        public void StatusCTeDeSPEDeSVRS()
        {
            string sp = Chamar(Dados("SP"), Projeto.CTe, Servico.StatusServico, StatusCte);
            // BA is routed to a different authorizer, which shows in the reply's cUF being 43
            // instead of SP's 35.
            string svrs = Chamar(Dados("BA"), Projeto.CTe, Servico.StatusServico, StatusCte);
            Assert.Equal("107", Campo(sp, "cStat"));
            Assert.Equal("35", Campo(sp, "cUF"));
            Assert.Equal("107", Campo(svrs, "cStat"));
            Assert.Equal("43", Campo(svrs, "cUF"));
        }

        [Fact]
        public void CTeAutorizadoConsultadoECancelado()
        {
            string chave;
            string ret = Chamar(Dados("SP"), Projeto.CTe, Servico.Autorizacao, Documento("CTe", "57", "35", out chave));
            Assert.StartsWith("<retCTe versao=\"4.00\">", ret);
            Assert.Equal("100", Campo(ret, "cStat"));
            // The nProt from authorization is reused in the consultation check and in the
            // cancellation event, so these steps must run in this order.
            string nProt = Campo(ret, "nProt");
            Assert.Contains("<nProt>" + nProt + "</nProt>", ConsultaCte(chave));

            // The event Id joins the literal prefix, the same event type as tpEvento, the 44-digit
            // key, and a three-digit sequence matching nSeqEvento 1.
            string id = "ID110111" + chave + "001";
            string evento = Chamar(Dados("SP"), Projeto.CTe, Servico.Evento, Assinar("<eventoCTe xmlns=\"" + NsCte + "\" versao=\"4.00\"><infEvento Id=\"" + id
                + "\"><cOrgao>35</cOrgao><tpAmb>2</tpAmb><CNPJ>" + Cnpj + "</CNPJ><chCTe>" + chave + "</chCTe><dhEvento>2026-12-13T11:00:00-03:00</dhEvento>"
                + "<tpEvento>110111</tpEvento><nSeqEvento>1</nSeqEvento><detEvento versaoEvento=\"4.00\"><evCancCTe><descEvento>Cancelamento</descEvento><nProt>"
                + nProt + "</nProt><xJust>Cancelamento de teste do CT-e</xJust></evCancCTe></detEvento></infEvento></eventoCTe>", id));
            Assert.Equal("135", Campo(evento, "cStat"));
            // Consulting the same key again after the event must report a different cStat and
            // include the event record.
            string sit = ConsultaCte(chave);
            Assert.Equal("101", Campo(sit, "cStat"));
            Assert.Contains("<procEventoCTe", sit);
        }

        [Fact]
        public void GTVeEmSVRSECTeOSEmSP()
        {
            string chave;
            // Model 64 appears both in Dados and in the key, and the reply root changes to
            // retGTVe.
            string gtve = Chamar(Dados("BA", modDoc: "64"), Projeto.CTe, Servico.Autorizacao, Documento("GTVe", "64", "29", out chave));
            Assert.StartsWith("<retGTVe", gtve);
            Assert.Equal("100", Campo(gtve, "cStat"));
            Assert.Equal(chave, Campo(gtve, "chCTe"));
            // The second Documento call overwrites chave, so the later assertions compare against
            // the CT-e OS key.
            string os = Chamar(Dados("SP", modDoc: "67"), Projeto.CTe, Servico.Autorizacao, Documento("CTeOS", "67", "35", out chave));
            Assert.StartsWith("<retCTeOS", os);
            Assert.Equal("100", Campo(os, "cStat"));
            Assert.Equal(chave, Campo(os, "chCTe"));
        }

        [Fact]
        public void StatusMDFe()
        {
            // UF stays SP while HostUrl names the exact endpoint that receives the request.
            string ret = Chamar(Dados("SP", "https://localhost/ws/MDFeStatusServico/MDFeStatusServico.asmx"), Projeto.MDFe, Servico.StatusServico,
                "<consStatServMDFe xmlns=\"http://www.portalfiscal.inf.br/mdfe\" versao=\"3.00\"><tpAmb>2</tpAmb><xServ>STATUS</xServ></consStatServMDFe>");
            Assert.StartsWith("<retConsStatServMDFe", ret);
            Assert.Equal("107", Campo(ret, "cStat"));
            Assert.Equal("35", Campo(ret, "cUF"));
        }

        [Fact]
        public void MDFeRecebidoComprimido()
        {
            string chave;
            string ret = Chamar(Dados("SP", "https://localhost/ws/MDFeRecepcaoSinc/MDFeRecepcaoSinc.asmx"), Projeto.MDFe, Servico.Autorizacao,
                Documento("MDFe", "58", "35", out chave));
            Assert.StartsWith("<retMDFe", ret);
            Assert.Equal("100", Campo(ret, "cStat"));
            Assert.Equal(chave, Campo(ret, "chMDFe"));
        }

        [Fact]
        public void NFSeEmitidaConsultadaECancelada()
        {
            // One random value serves as the lot number, the lot Id suffix and the RPS number;
            // prestador is reused unchanged in the consultation.
            string rps = Sorteio.Next(1, 999999999).ToString(), prestador = "<Prestador><CpfCnpj><Cnpj>" + Cnpj + "</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal></Prestador>";
            string lote = Nfse(Servico.Autorizacao, "EnviarLoteRpsSincronoEnvio", "<LoteRps Id=\"L" + rps + "\" versao=\"2.04\"><NumeroLote>" + rps + "</NumeroLote>" + prestador
                + "<QuantidadeRps>1</QuantidadeRps><ListaRps><Rps><InfDeclaracaoPrestacaoServico><Rps><IdentificacaoRps><Numero>" + rps + "</Numero><Serie>A</Serie><Tipo>1</Tipo>"
                + "</IdentificacaoRps><DataEmissao>2026-12-13</DataEmissao><Status>1</Status></Rps><Competencia>2026-12-13</Competencia><Servico><Valores>"
                + "<ValorServicos>100.00</ValorServicos></Valores></Servico></InfDeclaracaoPrestacaoServico></Rps></ListaRps></LoteRps>");
            Assert.StartsWith("<EnviarLoteRpsSincronoResposta", lote);
            // Campo takes the first Numero element of the reply, and the consultation must echo
            // that value.
            string protocolo = Campo(lote, "Protocolo"), numero = Campo(lote, "Numero");
            Assert.NotEqual("", protocolo);

            string consulta = Nfse(Servico.ConsultaProtocolo, "ConsultarLoteRpsEnvio", prestador + "<Protocolo>" + protocolo + "</Protocolo>");
            // The protocol returned by the send must find the lot with Situacao 4 and the same
            // Numero.
            Assert.Equal("4", Campo(consulta, "Situacao"));
            Assert.Equal(numero, Campo(consulta, "Numero"));

            // The number from the send identifies the NFS-e to cancel, so cancellation depends on
            // both earlier steps.
            string cancela = Nfse(Servico.Cancelamento, "CancelarNfseEnvio", Cancelamento(numero));
            Assert.Contains("<RetCancelamento><NfseCancelamento", cancela);
        }

        static string Cancelamento(string numero)
        {
            // The Id is "C" followed by the number, and the CNPJ and municipal registration repeat
            // those of prestador.
            return "<Pedido><InfPedidoCancelamento Id=\"C" + numero + "\"><IdentificacaoNfse><Numero>" + numero + "</Numero><CpfCnpj><Cnpj>" + Cnpj
                + "</Cnpj></CpfCnpj><InscricaoMunicipal>12345</InscricaoMunicipal><CodigoMunicipio>3205002</CodigoMunicipio></IdentificacaoNfse>"
                + "<CodigoCancelamento>1</CodigoCancelamento></InfPedidoCancelamento></Pedido>";
        }

        [Fact]
        public void SemCertificadoBuscaPelaSerieDeDados()
        {
            // This uses the four-argument WsMetodo with no certificate, so the certificate must be
            // found through SerieCertificado in Dados.
            Assert.Equal("107", Campo(Caixas.Sem(() => new Srv().WsMetodo(Dados("SP"), Projeto.CTe, Servico.StatusServico, StatusCte)), "cStat"));
        }

        [Fact]
        public void ChaveCTeDesconhecidaNaoConsta()
        {
            string chave;
            // The signed document is discarded; only its fresh key, which was never sent, is
            // consulted.
            Documento("CTe", "57", "35", out chave);
            Assert.Equal("217", Campo(ConsultaCte(chave), "cStat"));
        }

        [Fact]
        public void CancelamentoDeNFSeDesconhecidaRecusado()
        {
            Assert.Contains("<Codigo>E78</Codigo>", Nfse(Servico.Cancelamento, "CancelarNfseEnvio", Cancelamento("999999999")));
        }
    }
}
