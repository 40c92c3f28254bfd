using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using static stubs.Registro;
using Xunit;

namespace tests
{
    /// <summary>
    /// Ciclo de emissão contra o substituto da SEFAZ: status, autorização síncrona e por recibo,
    /// consulta do recibo e da chave, inutilização. Os trabalhos de nfcecsharp ficam atrás da
    /// licença, então os testes chamam nfec.util como eles o fazem depois dela, com os mesmos
    /// parâmetros. VerProc 4.00: TLS 1.2 vai por ServiceNFe.WsMetodo (WCF, endpoint por UF e tipo
    /// de emissão), TLS 1.1 pelos proxies ASMX com a URL dos parâmetros.
    /// </summary>
    public class EmissaoTests : IDisposable
    {
        const string Ns = "http://www.portalfiscal.inf.br/nfe";
        static readonly Random Sorteio = new Random();
        readonly string raiz = Carregar(Path.Combine(Path.GetTempPath(), "emissao-" + Guid.NewGuid().ToString("N")));
        readonly nfec.util util = new nfec.util();

        public void Dispose()
        {
            Directory.Delete(raiz, true);
        }

        static bool Trace => Param("AtivaTrace") == "1";

        static int Numero()
        {
            lock (Sorteio)
                return Sorteio.Next(1, 999999000);
        }

        /// <summary>Assina como AssinarArquivoXML depois da licença.</summary>
        void Assinar(string arquivo, string tag)
        {
            Assert.Equal("Assinatura realizada com sucesso", Caixas.Sem(() => util.AssinarXML(arquivo, Param("NoSerieCertificado").Replace(" ", "").ToUpper(), tag)));
        }

        /// <summary>
        /// NFC-e número nNF, do tipo de emissão tpEmis, gravada e assinada como GeraNFCe400 e
        /// AssinarArquivoXML; devolve a chave e o caminho do arquivo assinado.
        /// </summary>
        string Assinada(int nNF, out string assinado, int tpEmis = 1)
        {
            string chave = new nfcec.nfcecsharp().ChaveAcessoNFe("SP", "2026-12-13", Param("CNPJ"), 65, 1, nNF, tpEmis, 12345678);
            File.WriteAllText(Path.Combine(raiz, "nfce", "arquivos", "NFe" + chave + ".xml"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<NFe xmlns=\"" + Ns + "\"><infNFe Id=\"NFe" + chave + "\" versao=\"4.00\">" +
                "<ide><cUF>35</cUF><cNF>12345678</cNF><mod>65</mod><serie>1</serie><nNF>" + nNF + "</nNF>" +
                "<dhEmi>2026-12-13T10:00:00-03:00</dhEmi><tpEmis>" + tpEmis + "</tpEmis><cDV>" + chave.Substring(43) + "</cDV><tpAmb>2</tpAmb></ide>" +
                "<emit><CNPJ>" + Param("CNPJ") + "</CNPJ></emit>" +
                "<total><ICMSTot><vICMS>1.80</vICMS><vST>0.00</vST><vNF>10.00</vNF></ICMSTot></total>" +
                "</infNFe></NFe>");
            Assinar(raiz + @"\nfce\arquivos\NFe" + chave + ".xml", "infNFe");
            assinado = raiz + @"\nfce\arquivos\assinado\NFe" + chave + "-assinado.xml";
            return chave;
        }

        /// <summary>
        /// Grava o lote como GerarLote depois da licença: enviNFe com idLote e indSinc, cada linha
        /// da nota sem a declaração XML.
        /// </summary>
        internal static void GravarLote(string lote, string assinado, string versao, string idLote, string indSinc)
        {
            File.WriteAllText(Real(lote), "<?xml version=\"1.0\" encoding=\"UTF-8\"?><enviNFe xmlns=\"" + Ns + "\" versao=\"" + versao + "\">" +
                "<idLote>" + idLote + "</idLote><indSinc>" + indSinc + "</indSinc>" +
                string.Concat(File.ReadAllLines(Real(assinado)).Select(l => l.Remove(0, 38))) + "</enviNFe>" + Environment.NewLine);
        }

        /// <summary>O lote com idLote e indSinc dos parâmetros, enviado como NfeAutorizacao.</summary>
        string Autorizar(string assinado)
        {
            string lote = raiz + @"\nfce\lotes\000000000001-env-lot.xml";
            GravarLote(lote, assinado, Param("VerProc"), "000000000001", Param("indSinc"));
            return Caixas.Sem(() => util.NfeAutorizacao(Param("NoSerieCertificado"), Param("NFeAutorizacao"), lote, Trace));
        }

        string Recibo(string nRec)
        {
            return Caixas.Sem(() => util.NfeRetAutorizacao(Param("Ambiente"), Param("NoSerieCertificado"), Param("NFeRetAutorizacao").Trim(), nRec, Trace));
        }

        /// <summary>
        /// O pedido inutNFe como NfeInutilizacao o grava, assinado como AssinarArquivoXML e
        /// enviado a util.NfeInutilizacao.
        /// </summary>
        string Inutilizar(int ini, int fin)
        {
            string ano = DateTime.Now.ToString("yy"), cnpj = Param("CNPJ"), mod = int.Parse(Param("modelo")).ToString("D2");
            string nome = "ID35" + ano + cnpj + mod + int.Parse(Param("Serie")).ToString("D3") + ini.ToString("D9") + fin.ToString("D9");
            File.WriteAllText(Path.Combine(raiz, "nfce", "arquivos", nome + "-ped-inu.xml"), string.Join(Environment.NewLine,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "<inutNFe xmlns=\"" + Ns + "\" versao=\"" + Param("VerProc") + "\">",
                "<infInut Id=\"" + nome + "\">", "<tpAmb>" + Param("Ambiente") + "</tpAmb>", "<xServ>INUTILIZAR</xServ>", "<cUF>35</cUF>",
                "<ano>" + ano + "</ano>", "<CNPJ>" + cnpj + "</CNPJ>", "<mod>" + mod + "</mod>", "<serie>" + Param("Serie") + "</serie>",
                "<nNFIni>" + ini + "</nNFIni>", "<nNFFin>" + fin + "</nNFFin>", "<xJust>Numeracao pulada por falha no sistema</xJust>",
                "</infInut></inutNFe>", ""));
            Assinar(raiz + @"\nfce\arquivos\" + nome + "-ped-inu.xml", "infInut");
            return Caixas.Sem(() => util.NfeInutilizacao(Param("NoSerieCertificado"), Param("NfeInutilizacao").Trim(),
                raiz + @"\nfce\arquivos\assinado\" + nome + "-ped-inu-assinado.xml", Trace));
        }

        [Theory]
        [InlineData("1.2")]
        [InlineData("1.1")]
        public void StatusServicoEmOperacao(string tls)
        {
            Param("TLS", tls);
            Assert.Equal("107-Servico em Operacao", Caixas.Sem(() =>
                util.NfeStatusServico(nfec.util.CodUFIBGE(Param("UnidadeFederada")).ToString(), Param("Ambiente"), Param("NoSerieCertificado"), Param("NfeStatusServico"), Trace)));
        }

        [Theory]
        [InlineData("1.2")]
        [InlineData("1.1")]
        public void AutorizacaoSincronaDaProtocolo(string tls)
        {
            Param("TLS", tls);
            string assinado, chave = Assinada(Numero(), out assinado);
            Assert.Equal("104-Lote processado\r\n#" + chave + "\r\n100-Autorizado o uso da NF-e\r\n#\r\n", Autorizar(assinado));
            string ret = File.ReadAllText(Path.Combine(raiz, "nfce", "retornos", "-rec.xml"));
            Assert.Matches("<nProt[^>]*>\\d{15}</nProt>", ret);
        }

        /// <summary>
        /// TipoEmissao 6 leva a nota de contingência ao SVC-AN, que só aceita tpEmis 6 (a SEFAZ de
        /// SP a recusaria); a nota normal, ao autorizador de SP, está em AutorizacaoSincronaDaProtocolo.
        /// </summary>
        [Fact]
        public void ContingenciaSVCANAutorizaNotaDeTipoEmissao6()
        {
            Param("TipoEmissao", "6");
            string assinado, chave = Assinada(Numero(), out assinado, 6);
            Assert.Equal("104-Lote processado\r\n#" + chave + "\r\n100-Autorizado o uso da NF-e\r\n#\r\n", Autorizar(assinado));
        }

        [Theory]
        [InlineData("1.2")]
        [InlineData("1.1")]
        public void AutorizacaoPorReciboEConsultaDoRecibo(string tls)
        {
            Param("TLS", tls);
            Param("indSinc", "0");
            string assinado, chave = Assinada(Numero(), out assinado);
            var m = Regex.Match(Autorizar(assinado), "^103-Lote recebido com sucesso\r\n#(\\d{15})\r\n$");
            Assert.True(m.Success);
            Assert.True(File.Exists(Path.Combine(raiz, "nfce", "lotes", "transmitidos", "000000000001-env-lot-nRec" + m.Groups[1].Value + ".xml")));
            Assert.Equal("104-Lote processado\r\n" + chave + "\r\nAutorizado o uso da NF-e\r\n\r\n", Recibo(m.Groups[1].Value));
        }

        [Theory]
        [InlineData("1.2")]
        [InlineData("1.1")]
        public void ConsultaDaChaveAutorizada(string tls)
        {
            Param("TLS", tls);
            string assinado, chave = Assinada(Numero(), out assinado);
            Autorizar(assinado);
            string r = Caixas.Sem(() => util.NfeConsulta(Param("Ambiente"), Param("NoSerieCertificado"), Param("NfeConsultaProtocolo").Trim(), chave, Trace));
            Assert.Matches("^100-Autorizado o uso da NF-e\r\n\\S+\r\nProtocolo: #\\d{15}$", r);
        }

        [Theory]
        [InlineData("1.2")]
        [InlineData("1.1")]
        public void InutilizacaoSoDeFaixaSemNumeroAutorizado(string tls)
        {
            Param("TLS", tls);
            int n = Numero();
            string assinado;
            Assinada(n, out assinado);
            Autorizar(assinado);
            Assert.Equal("102-Inutilizacao de numero homologado", Inutilizar(n + 1, n + 2));
            Assert.Equal("241-Rejeicao: Um numero da faixa ja foi utilizado", Inutilizar(n, n));
        }

        [Fact]
        public void ReciboDesconhecidoNaoLocalizado()
        {
            Assert.StartsWith("106-Lote nao localizado", Recibo("359999999999999"));
        }

        [Fact]
        public void AssinaturaAlteradaRejeitada()
        {
            string assinado;
            Assinada(Numero(), out assinado);
            File.WriteAllText(Real(assinado), File.ReadAllText(Real(assinado)).Replace("<vNF>10.00</vNF>", "<vNF>99.00</vNF>"));
            Assert.Contains("297-Rejeicao: Assinatura difere do calculado", Autorizar(assinado));
        }
    }
}
