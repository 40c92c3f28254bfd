using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using static stubs.Registro;
using Xunit;

namespace tests
{
    /// <summary>
    /// Eventos da NF-e, consulta de cadastro, distribuição, DPEC e os serviços anteriores à 4.00
    /// contra o substituto da SEFAZ. Os métodos de nfcecsharp ficam atrás da licença, então cada
    /// teste monta os arquivos como o método monta e chama nfec.util (ou o proxy que o método
    /// chama, onde o trabalho é dele mesmo) com os mesmos parâmetros.
    /// </summary>
    public class EventosTests : IDisposable
    {
        /// <summary>
        /// Namespace of every document written here, and the one stripped from responses before
        /// plain-tag Contains checks.
        /// </summary>
        const string Ns = "http://www.portalfiscal.inf.br/nfe";
        /// <summary>
        /// A second CNPJ, so a test can make our CNPJ either the emitter or the recipient of a
        /// note.
        /// </summary>
        const string Outro = "11444777000161"; // emitente de notas destinadas a nós (cadastro.xml)
        /// <summary>
        /// Random nNF and cNF give each note built in a test its own access key and lot number.
        /// </summary>
        static readonly Random sorteio = new Random();
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own root, prepared by
        /// Carregar and deleted in Dispose.
        /// </summary>
        readonly string raiz = Carregar(Path.Combine(Path.GetTempPath(), "eventos-" + Guid.NewGuid().ToString("N")));
        readonly nfec.util util = new nfec.util();

        /// <summary>
        /// Maps a parameter name to its value before the first Mudar on it.
        /// </summary>
        readonly Dictionary<string, string> mudados = new Dictionary<string, string>();

        /// <summary>
        /// Saved parameters are restored first, so the next test sees the original registry values
        /// whatever this test changed.
        /// </summary>
        public void Dispose()
        {
            foreach (var m in mudados)
                Param(m.Key, m.Value);
            Directory.Delete(raiz, true);
        }

        /// <summary>
        /// Only the first change of a name is recorded, so after two changes Dispose still restores
        /// the value from before both.
        /// </summary>
        void Mudar(string nome, string valor)
        {
            if (!mudados.ContainsKey(nome))
                mudados[nome] = Param(nome);
            Param(nome, valor);
        }

        /// <summary>
        /// Both are read from the parameters on every use, so they follow any value Mudar sets.
        /// </summary>
        static string Serie => Param("NoSerieCertificado");
        static string Cnpj => Param("CNPJ");

        // caminho como a biblioteca o escreve (PathPrincipal\nfce\...) e o mesmo no disco
        string Arq(string rel) => raiz + @"\nfce\" + rel;

        /// <summary>
        /// Returns the text of the first element with that name anywhere in the file; it fails if
        /// the file has no such element.
        /// </summary>
        static string Tag(string arquivo, string tag)
        {
            var doc = new XmlDocument();
            doc.Load(Real(arquivo));
            return doc.GetElementsByTagName(tag)[0].InnerText;
        }

        /// <summary>
        /// Grava e assina a NF-e como GeraNFe e AssinarArquivoXML e monta o lote como GerarLote;
        /// devolve o caminho do lote e a chave.
        /// </summary>
        string Lote(string emit, string dest, string versao, string indSinc, out string chave)
        {
            // nNF also names the lot: with nNF 4321 the lot file is 000000004321-env-lot.xml and
            // its idLote is 000000004321.
            int nNF = sorteio.Next(1, 999999999), cNF = sorteio.Next(1, 99999999);
            string dh = DateTime.Now.ToString("yyyy-MM-dd");
            // Model 55, series 1, tpEmis 1; the key has 44 digits, so Substring(43) below is its
            // last digit, written as cDV.
            chave = new nfcec.nfcecsharp().ChaveAcessoNFe("SP", dh, emit, 55, 1, nNF, 1, cNF);
            string arquivo = Arq(@"arquivos\NFe" + chave + ".xml");
            File.WriteAllText(Real(arquivo), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<NFe xmlns=\"" + Ns + "\"><infNFe Id=\"NFe" + chave + "\" versao=\"" + versao + "\">" +
                "<ide><cUF>35</cUF><cNF>" + cNF.ToString("D8") + "</cNF><mod>55</mod><serie>1</serie><nNF>" + nNF + "</nNF>" +
                "<dhEmi>" + dh + "T10:00:00-03:00</dhEmi><tpNF>1</tpNF><tpEmis>1</tpEmis><cDV>" + chave.Substring(43) + "</cDV><tpAmb>2</tpAmb></ide>" +
                "<emit><CNPJ>" + emit + "</CNPJ><xNome>EMITENTE</xNome></emit>" +
                "<dest><CNPJ>" + dest + "</CNPJ><enderDest><UF>SP</UF></enderDest></dest>" +
                "<total><ICMSTot><vICMS>1.80</vICMS><vST>0.00</vST><vNF>10.00</vNF></ICMSTot></total>" +
                "</infNFe></NFe>");
            // AssinarXML writes the signed copy under arquivos\assinado with the -assinado suffix,
            // which is the path GravarLote reads on the next lines.
            Assert.Contains("sucesso", Caixas.Sem(() => util.AssinarXML(arquivo, Serie, "infNFe")));
            string lote = Arq(@"lotes\" + nNF.ToString("D12") + "-env-lot.xml");
            // Reuses the lot writer of EmissaoTests with the version given here, so the 4.00 tests
            // and the older-service tests share one lot layout.
            EmissaoTests.GravarLote(lote, Arq(@"arquivos\assinado\NFe" + chave + "-assinado.xml"), versao, nNF.ToString("D12"), indSinc);
            return lote;
        }

        /// <summary>NF-e autorizada (lote síncrono por util.NfeAutorizacao, como NfeAutorizacao); devolve a chave.</summary>
        string Autorizada(string emit, string dest, out string nProt)
        {
            string chave;
            // Version 4.00 with indSinc 1, a synchronous lot, so the authorization answer comes
            // back in the same call.
            string lote = Lote(emit, dest, "4.00", "1", out chave);
            string ret = Caixas.Sem(() => util.NfeAutorizacao(Serie, Param("NFeAutorizacao"), lote, false));
            // A synchronous lot answers with 104 and the per-note status, both checked before the
            // protocol is read.
            Assert.StartsWith("104-", ret);
            Assert.Contains("Autorizado o uso da NF-e", ret);
            // The response is read from retornos\-rec.xml right after sending, because the next
            // authorization writes to the same file.
            nProt = Tag(Arq(@"retornos\-rec.xml"), "nProt");
            return chave;
        }

        /// <summary>
        /// Grava o evento, assina-o (infEvento) e o põe num envEvento, como os métodos de evento;
        /// devolve o caminho do lote.
        /// </summary>
        string LoteEvento(string chave, string tpEvento, string cOrgao, string detEvento, string arquivo, string assinado, string lote, string idLote = "999")
        {
            // Id is "ID", the six-digit tpEvento, the 44-digit key and "01", the two-digit form of
            // the fixed nSeqEvento 1.
            string evento = "<evento xmlns=\"" + Ns + "\" versao=\"1.00\"><infEvento Id=\"ID" + tpEvento + chave + "01\">" +
                "<cOrgao>" + cOrgao + "</cOrgao><tpAmb>2</tpAmb><CNPJ>" + Cnpj + "</CNPJ><chNFe>" + chave + "</chNFe>" +
                "<dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz") + "</dhEvento><tpEvento>" + tpEvento + "</tpEvento>" +
                "<nSeqEvento>1</nSeqEvento><verEvento>1.00</verEvento><detEvento versao=\"1.00\">" + detEvento + "</detEvento></infEvento></evento>";
            // The event is written without an XML declaration, so the signed copy can be placed
            // inside envEvento as it stands.
            File.WriteAllText(Real(arquivo), evento);
            Assert.Contains("sucesso", Caixas.Sem(() => util.AssinarXML(arquivo, Serie, "infEvento")));
            // The assinado argument has to be the path AssinarXML gives the signed event, because
            // that file is what goes into the lot.
            File.WriteAllText(Real(lote), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<envEvento versao=\"1.00\" xmlns=\"" + Ns + "\">\r\n<idLote>" + idLote + "</idLote>\r\n" +
                File.ReadAllText(Real(assinado)) + "\r\n</envEvento>\r\n");
            return lote;
        }

        // o sétimo nó do arquivo de retorno, que GeraCCe e NfeCancelamentoEvento tomam por retEvento
        XmlNode RetEvento(string retorno)
        {
            // Loads the response file the library wrote under retornos for the event that was
            // sent.
            var doc = new XmlDocument();
            doc.Load(Real(Arq(@"retornos\" + retorno)));
            // Item(6) depends on the exact layout of the root's children, and returns null if the
            // root has fewer than seven.
            return doc.DocumentElement.ChildNodes.Item(6);
        }

        [Fact]
        public void CancelamentoPorEventoRegistradoEConsultaDizCancelada()
        {
            // Our CNPJ emits to Outro, so the cancellation is asked for by the emitter.
            string nProt, chave = Autorizada(Cnpj, Outro, out nProt);
            // Type 110111 carries the authorization protocol read by Autorizada in nProt.
            string lote = LoteEvento(chave, "110111", "35", "<descEvento>Cancelamento</descEvento><nProt>" + nProt + "</nProt><xJust>Erro na emissao da nota</xJust>",
                Arq(@"arquivos\" + chave + "-ped-can.xml"), Arq(@"arquivos\assinado\" + chave + "-ped-can-assinado.xml"),
                Arq(@"arquivos\assinado\cancelamento\" + chave + "-ped-can-assinado.xml"));
            // The cancellation goes through CCeRecepcao to the event reception URL, the same call
            // the correction letter uses.
            string ret = Caixas.Sem(() => util.CCeRecepcao(Serie, Param("NFeRecepcaoEvento"), lote, false));
            // Lowercased so the check holds whatever the case of the response text.
            Assert.Contains("registrado", ret.ToLower());
            var retEvento = RetEvento("ret-ped-can.xml");
            Assert.Equal("135", nfec.util.RetornaValorTag(retEvento.InnerXml, "cStat"));
            Assert.NotEmpty(nfec.util.RetornaValorTag(retEvento.InnerXml, "nProt"));
            // Environment "2" is passed as a literal here rather than read from the Ambiente
            // parameter.
            string sit = Caixas.Sem(() => util.NfeConsulta("2", Serie, Param("NfeConsultaProtocolo"), chave, false));
            Assert.StartsWith("101-", sit);
            // o protocolo informado é o do cancelamento, tomado da parte do evento na resposta
            Assert.EndsWith("Protocolo: #" + nfec.util.RetornaValorTag(retEvento.InnerXml, "nProt"), sit);
        }

        [Fact]
        public void CartaDeCorrecaoRegistrada()
        {
            // Same setup as the cancellation, with our CNPJ as the emitter.
            string nProt, chave = Autorizada(Cnpj, Outro, out nProt);
            // Type 110110 with the correction text and the conditions-of-use text in detEvento;
            // the lot goes to arquivos\CCe.
            string lote = LoteEvento(chave, "110110", "35", "<descEvento>Carta de Correcao</descEvento><xCorrecao>Endereco do destinatario</xCorrecao>" +
                "<xCondUso>A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N</xCondUso>",
                Arq(@"arquivos\CCe" + chave + ".xml"), Arq(@"arquivos\assinado\CCe" + chave + "-assinado.xml"), Arq(@"arquivos\CCe\" + chave + "-CCe.xml"));
            Caixas.Sem(() => util.CCeRecepcao(Serie, Param("NFeRecepcaoEvento"), lote, false));
            // The library writes the correction-letter response to retornos\ret-CCe.xml, which is
            // read here.
            var ret = RetEvento("ret-CCe.xml");
            Assert.Equal("135", nfec.util.RetornaValorTag(ret.InnerXml, "cStat"));
            Assert.NotEmpty(nfec.util.RetornaValorTag(ret.InnerXml, "nProt"));
        }

        [Fact]
        public void ManifestacaoRegistradaLiberaDownload()
        {
            // Outro emits to our CNPJ, so we are the recipient and can register the manifestation
            // and then download the note.
            string nProt, chave = Autorizada(Outro, Cnpj, out nProt);
            // Type 210210 is sent with cOrgao 91 rather than 35, and through ManifestacaoRecepcao
            // instead of the general event call.
            string lote = LoteEvento(chave, "210210", "91", "<descEvento>Ciencia da Operacao</descEvento>",
                Arq(@"arquivos\ConfRecebto" + chave + ".xml"), Arq(@"arquivos\assinado\ConfRecebto" + chave + "-assinado.xml"),
                Arq(@"arquivos\assinado\ConfRecebto\" + chave + "-ConfRecebto.xml"));
            string ret = Caixas.Sem(() => util.ManifestacaoRecepcao(Serie, Param("NFeManifestacao"), lote, false));
            Assert.Contains("135Evento registrado e vinculado a NF-e", ret);

            // The download request is written without a signature and sent as it is.
            string pedido = Arq(@"arquivos\DownloadNFe" + chave + ".xml");
            File.WriteAllText(Real(pedido), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><downloadNFe versao=\"1.00\" xmlns=\"" + Ns + "\">" +
                "<tpAmb>2</tpAmb><xServ>DOWNLOAD NFE</xServ><CNPJ>" + Cnpj + "</CNPJ><chNFe>" + chave + "</chNFe></downloadNFe>");
            // NFeDownloadNF returns the path of the file it saved, which is loaded and checked for
            // the downloaded infNFe.
            string baixado = Caixas.Sem(() => util.NFeDownloadNF(Serie, Param("NfeDownloadNF"), pedido, false));
            var doc = new XmlDocument();
            doc.Load(Real(baixado));
            Assert.Contains("processado", doc.InnerXml);
            Assert.Contains("disponibilizado", doc.InnerXml);
            Assert.Contains("<infNFe Id=\"NFe" + chave + "\"", doc.InnerXml);
            // DonwloadNFe sem pathNFe põe a nota na pasta DownloadNFe
            File.Move(Real(baixado), Real(Arq(@"arquivos\DownloadNFe\" + chave + ".xml")));
        }

        [Fact]
        public void EventoConcFinanceiraRegistradoEChaveDesconhecidaRecusada()
        {
            string nProt, chave = Autorizada(Cnpj, Outro, out nProt);
            string desconhecida = new nfcec.nfcecsharp().ChaveAcessoNFe("SP", DateTime.Now.ToString("yyyy-MM-dd"), Cnpj, 55, 1, sorteio.Next(1, 999999999), 1, 1);
            // Builds, signs and sends an ECONF event (type 110750) for a key with idLote "1" and
            // returns the content of infEvento; file names carry the key, so the two calls below
            // do not overwrite each other.
            Func<string, string> econf = ch => nfec.util.RetornaValorTag(Caixas.Sem(() => util.RecepcaoEvento(Serie, Param("NFeRecepcaoEvento"),
                LoteEvento(ch, "110750", "91", "<descEvento>ECONF</descEvento><CNPJ>" + Outro + "</CNPJ><UF>SP</UF><vPag>10.00</vPag><tPag>03</tPag>" +
                    "<dPag>" + DateTime.Now.ToString("yyyy-MM-dd") + "</dPag><CNPJIF>" + Outro + "</CNPJIF><cAut>123456</cAut>",
                    Arq(@"arquivos\" + ch + "-envEvento.xml"), Arq(@"arquivos\assinado\" + ch + "-envEvento-assinado.xml"), Arq(@"lotes\" + ch + "-envEvento.xml"), "1"),
                false)), "infEvento");
            // The unknown key is tried first and must get 494; the authorized key must then get
            // 135 and a protocol number.
            Assert.Equal("494", nfec.util.RetornaValorTag(econf(desconhecida), "cStat"));
            string registrado = econf(chave);
            Assert.Equal("135", nfec.util.RetornaValorTag(registrado, "cStat"));
            Assert.NotEmpty(nfec.util.RetornaValorTag(registrado, "nProt"));
        }

        [Fact]
        public void ConsultaCadastroAchaCnpjListadoENaoAchaOutro()
        {
            string achado = Caixas.Sem(() => util.NfeCadastro("SP", Cnpj, Serie, false));
            Assert.Equal("111", nfec.util.RetornaValorTag(achado, "cStat"));
            // The namespace is stripped so the plain xNome tag can be matched.
            Assert.Contains("<xNome>EMPRESA TESTE LTDA</xNome>", achado.Replace(" xmlns=\"" + Ns + "\"", ""));
            // A CNPJ that is not listed answers with 259.
            string ausente = Caixas.Sem(() => util.NfeCadastro("SP", "11222333000262", Serie, false));
            Assert.Equal("259", nfec.util.RetornaValorTag(ausente, "cStat"));
            // MT em homologação vai ao web service de MT, que responde pela UF consultada
            Assert.Equal("259", nfec.util.RetornaValorTag(Caixas.Sem(() => util.NfeCadastro("MT", Cnpj, Serie, false)), "cStat"));
        }

        [Fact]
        public void DistribuicaoDevolveANotaDescompactada()
        {
            // Our CNPJ emits, and the distribution query asks for that key.
            string nProt, chave = Autorizada(Cnpj, Outro, out nProt);
            string pedido = Arq(@"arquivos\DistribuicaoDFe.xml");
            File.WriteAllText(Real(pedido), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><distDFeInt xmlns=\"" + Ns + "\" versao=\"1.01\">" +
                "<tpAmb>2</tpAmb><cUFAutor>35</cUFAutor><CNPJ>" + Cnpj + "</CNPJ><consChNFe><chNFe>" + chave + "</chNFe></consChNFe></distDFeInt>");
            // The library decompresses the returned document and saves it as
            // retornos\{chave}-DFe-Rec.xml, read below.
            string ret = Caixas.Sem(() => util.NFEDistribuicaoDFe(Serie, Param("NFeDistribuicaoDFe"), pedido, false));
            Assert.StartsWith("138#Documento localizado#", ret);
            string gravado = File.ReadAllText(Real(Arq(@"retornos\" + chave + "-DFe-Rec.xml")));
            Assert.Contains("<nfeProc", gravado);
            Assert.Contains("<nProt>" + nProt + "</nProt>", gravado);

            // o mesmo docZip pelo proxy que NFEDistribuicaoDFe usa, aberto por util.Descompacta
            var ws = new nfec.NFeDistribuicaoNFe.NFeDistribuicaoDFe { Url = Param("NFeDistribuicaoDFe") };
            ws.ClientCertificates.Add(new nfec.Certificado().BuscaNroSerie(Serie, false, false));
            var doc = new XmlDocument();
            doc.Load(Real(pedido));
            // docZip is read as the first child of the last child of the response.
            var docZip = ws.nfeDistDFeInteresse(doc.DocumentElement).LastChild.FirstChild;
            // Line breaks are removed from the decompressed text and surrounding whitespace from
            // the saved file, so only the XML content is compared.
            Assert.Equal(gravado.Trim(), util.Descompacta(docZip.InnerText).Replace("\r", "").Replace("\n", ""));
        }

        [Fact]
        public void ConsultaDestListaNotaDestinada()
        {
            // Outro emits to our CNPJ, so the note must appear in our list of received notes.
            string nProt, chave = Autorizada(Outro, Cnpj, out nProt);
            string pedido = Arq(@"arquivos\ConsultaDest.xml");
            File.WriteAllText(Real(pedido), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consNFeDest versao=\"1.01\" xmlns=\"" + Ns + "\">" +
                "<tpAmb>2</tpAmb><xServ>CONSULTAR NFE DEST</xServ><CNPJ>" + Cnpj + "</CNPJ><indNFe>0</indNFe><indEmi>0</indEmi><ultNSU>0</ultNSU></consNFeDest>");
            // The library saves the response as retornos\ConsultaDest-rec.xml, which must list the
            // key.
            string ret = Caixas.Sem(() => util.NFeConsultaDest(Serie, Param("NfeConsultaDest"), pedido, false));
            Assert.StartsWith("138Documento localizado#", ret);
            Assert.Contains("<chNFe>" + chave + "</chNFe>", File.ReadAllText(Real(Arq(@"retornos\ConsultaDest-rec.xml"))).Replace(" xmlns=\"" + Ns + "\"", ""));
        }

        [Theory]
        [InlineData("2.00", "NfeRetRecepcao2.asmx#2.00")] // proxies NfeRecepcao2, NfeRetRecepcao2 e NfeCancelamento2; versão após "#"
        [InlineData("1.10", "NfeRetRecepcao.asmx")]  // serviços de texto com cabecMsg
        public void ServicosAnterioresA400RecebemConsultamECancelam(string versao, string retRecepcao)
        {
            // Changed through Mudar, so Dispose puts VerProc back for the other tests.
            Mudar("VerProc", versao);
            // The case's path is appended to a fixed host; the 2.00 case carries "#2.00" at the
            // end of its URL.
            Mudar("NfeRetRecepcao", "https://homologacao.nfce.fazenda.sp.gov.br/ws/" + retRecepcao);
            // indSinc 0 and the version of the case, so the lot is answered with a receipt number.
            string chave, lote = Lote(Cnpj, Outro, versao, "0", out chave);
            string rec = Caixas.Sem(() => util.NfeRecepcao(Serie, Param("NfeRecepcao"), lote, false));
            Assert.Contains("Lote recebido com sucesso#", rec);
            // The receipt follows the first '#' of the answer; for "...sucesso#351000000000123"
            // nRec is "351000000000123".
            string nRec = rec.Substring(rec.IndexOf('#') + 1);

            Assert.Contains("Autorizado o uso da NF-e", Caixas.Sem(() => util.NfeRetRecepcao("2", Serie, Param("NfeRetRecepcao"), nRec, false)));
            // The protocol read from the processed-receipt file is what the cancellation request
            // carries.
            string nProt = Tag(Arq(@"retornos\" + nRec + "-pro-rec.xml"), "nProt");
            // Split('>')[0] is the text up to the first '>', the file's first tag, which must
            // carry the case's version.
            Assert.Contains("versao=\"" + versao + "\"", File.ReadAllText(Real(Arq(@"retornos\" + nRec + "-pro-rec.xml"))).Split('>')[0]);

            // NfeCancelamento: cancNFe na versão de VerProc (1.10 vira 1.07), assinado em infCanc
            string pedido = Arq(@"arquivos\" + chave + "-ped-can.xml");
            // Built as NfeCancelamento builds it: version 1.10 is written as 1.07, any other is
            // written as given.
            File.WriteAllText(Real(pedido), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<cancNFe xmlns=\"" + Ns + "\" versao=\"" + (versao == "1.10" ? "1.07" : versao) + "\">\r\n" +
                "<infCanc Id=\"ID" + chave + "\">\r\n<tpAmb>2</tpAmb>\r\n<xServ>CANCELAR</xServ>\r\n<chNFe>" + chave + "</chNFe>\r\n<nProt>" + nProt + "</nProt>\r\n" +
                "<xJust>Erro na emissao da nota</xJust>\r\n</infCanc></cancNFe>\r\n");
            Assert.Contains("sucesso", Caixas.Sem(() => util.AssinarXML(pedido, Serie, "infCanc")));
            // The signed request is read from the assinado folder where AssinarXML wrote it.
            Assert.Contains("Cancelamento de NF-e homologado#", Caixas.Sem(() => util.NfeCancelamento("2", Serie, Param("NfeCancelamento"), Arq(@"arquivos\assinado\" + chave + "-ped-can-assinado.xml"), false)));
        }

        [Fact]
        public void DpecRegistradaEAchadaPeloNumero()
        {
            // The lot itself is never sent; only its idLote and the key of its note are used.
            string chave, lote = Lote(Cnpj, Outro, "4.00", "1", out chave);
            // GeraDPEC
            var nfe = new XmlDocument();
            nfe.Load(Real(lote));
            // The EPEC file name takes the lot's idLote, the nNF padded to twelve digits.
            string idLote = nfe.GetElementsByTagName("idLote")[0].InnerText, epec = Arq(@"arquivos\" + idLote + "-env-epec.xml");
            File.WriteAllText(Real(epec), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><envEPEC xmlns=\"" + Ns + "\" versao=\"1.01\"><infEPEC Id=\"EPEC" + Cnpj + "\">" +
                "<ideDec><cUF>35</cUF><tpAmb>2</tpAmb><verProc>4.00</verProc><CNPJ>" + Cnpj + "</CNPJ><IE>" + Param("IE") + "</IE></ideDec>" +
                "<resNFe><chNFe>" + chave + "</chNFe><CNPJ>" + Outro + "</CNPJ><UF>SP</UF><vNF>10.00</vNF><vICMS>1.80</vICMS><vST>0.00</vST></resNFe></infEPEC></envEPEC>\r\n");
            // AssinarArquivoXML(epec, "infEPEC"), depois RecepcaoDPEC com o arquivo assinado
            Assert.Contains("sucesso", Caixas.Sem(() => util.AssinarXML(epec, Serie, "infEPEC")));
            var envio = new XmlDocument();
            // The signed file's lines are joined without separators before parsing.
            envio.LoadXml(string.Concat(File.ReadAllLines(Real(Arq(@"arquivos\assinado\" + idLote + "-env-epec-assinado.xml")))));
            // The DPEC proxy needs the header with versaoDados 1.01 and the certificate found by
            // its serial number.
            var rec = new nfec.servicoDPEC.SCERecepcaoRFB { sceCabecMsgValue = new nfec.servicoDPEC.sceCabecMsg { versaoDados = "1.01" }, Url = Param("NfeRecepcaoDPEC") };
            rec.ClientCertificates.Add(new nfec.Certificado().BuscaNroSerie(Serie, false, false));
            string ret = rec.sceRecepcaoDPEC(envio.DocumentElement).InnerXml;
            Assert.Equal("124", nfec.util.RetornaValorTag(ret, "cStat"));
            // The registration number returned here is the key for the consultation that follows.
            string nReg = nfec.util.RetornaValorTag(ret, "nRegDPEC");

            // DPECConsulta
            var cons = new nfec.servicoConsultaDPEC.SCEConsultaRFB { sceCabecMsgValue = new nfec.servicoConsultaDPEC.sceCabecMsg { versaoDados = "1.01" }, Url = Param("NfeConsultaDPEC") };
            // The consultation proxy gets the same header version and certificate as the
            // reception.
            cons.ClientCertificates.Add(new nfec.Certificado().BuscaNroSerie(Serie, false, false));
            var consulta = new XmlDocument();
            // consDPEC asks by registration number, and the answer must hold the key sent in
            // resNFe.
            consulta.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><consDPEC xmlns=\"" + Ns + "\" versao=\"1.01\"><tpAmb>2</tpAmb><verAplic>6.6.5</verAplic><nRegDPEC>" + nReg + "</nRegDPEC></consDPEC>");
            string sit = cons.sceConsultaDPEC(consulta.DocumentElement).InnerXml;
            Assert.Equal("125", nfec.util.RetornaValorTag(sit, "cStat"));
            Assert.Contains("<chNFe>" + chave + "</chNFe>", sit.Replace(" xmlns=\"" + Ns + "\"", ""));
        }
    }
}
