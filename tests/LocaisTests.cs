/*
 * Tests for nfcec work that calls no web service: signing and checking an NF-e or NFC-e, schema
 * validation with its report, the certificate's expiry date, and the text a generator returns
 * without a license. Each test gets its own temporary root from Registro.Carregar, which Dispose
 * deletes. Assinar writes one fixed note for a given model, signs it through nfec.util and returns
 * the signed path that the checks then read or alter.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;
using stubs;
using Xunit;

namespace tests
{
    /// <summary>
    /// Trabalhos locais de nfcec (sem web service): assinatura e conferência, validação por
    /// schema, data do certificado, e a resposta de licença recusada dos geradores. Assinatura e
    /// validação ficam atrás da licença em nfcecsharp, então os testes chamam nfec.util como
    /// AssinarArquivoXML e ValidarArquivoXML o fazem depois dela, com os mesmos parâmetros.
    /// </summary>
    public class LocaisTests : IDisposable
    {
        const string Ns = "http://www.portalfiscal.inf.br/nfe";
        readonly string raiz = Registro.Carregar(Path.Combine(Path.GetTempPath(), "locais-" + Guid.NewGuid().ToString("N")));

        public void Dispose()
        {
            Directory.Delete(raiz, true);
        }

        /// <summary>
        /// Every input is fixed, so calls with the same model return the same key, and a later
        /// Chave(65) matches the note Assinar signed.
        /// </summary>
        static string Chave(int modelo)
        {
            return new nfcec.nfcecsharp().ChaveAcessoNFe("SP", "2026-12-13", "11222333000181", modelo, 1, 123, 1, 12345678);
        }

        /// <summary>
        /// Unlike the notes in the other test classes, this one has a CPF recipient and no cDV
        /// element.
        /// </summary>
        static string Xml(string chave, int modelo)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<NFe xmlns=\"" + Ns + "\"><infNFe Id=\"NFe" + chave + "\" versao=\"4.00\">" +
                "<ide><cUF>35</cUF><cNF>12345678</cNF><mod>" + modelo + "</mod><serie>1</serie><nNF>123</nNF>" +
                "<dhEmi>2026-12-13T10:00:00-03:00</dhEmi><tpEmis>1</tpEmis><tpAmb>2</tpAmb></ide>" +
                "<emit><CNPJ>11222333000181</CNPJ></emit>" +
                "<dest><CPF>12345678909</CPF><enderDest><UF>SP</UF></enderDest></dest>" +
                "<total><ICMSTot><vICMS>1.80</vICMS><vST>0.00</vST><vNF>10.00</vNF></ICMSTot></total>" +
                "</infNFe></NFe>";
        }

        /// <summary>
        /// Grava a nota em PathPrincipal\nfce\arquivos, como GeraNFe e GeraNFCe400, e assina como
        /// AssinarArquivoXML; devolve o caminho do arquivo assinado.
        /// </summary>
        string Assinar(int modelo, out string resultado)
        {
            string chave = Chave(modelo);
            string arquivo = raiz + @"\nfce\arquivos\NFe" + chave + ".xml";
            File.WriteAllText(Path.Combine(raiz, "nfce", "arquivos", "NFe" + chave + ".xml"), Xml(chave, modelo));
            // The serial number is passed without spaces and in upper case.
            string noSerie = Registro.Param("NoSerieCertificado").Replace(" ", "").ToUpper();
            resultado = Caixas.Sem(() => new nfec.util().AssinarXML(arquivo, noSerie, "infNFe"));
            // The returned path assumes the signed copy lands under assinado with the -assinado
            // suffix.
            return raiz + @"\nfce\arquivos\assinado\NFe" + chave + "-assinado.xml";
        }

        [Fact]
        public void NFeAssinadaConfereAssinatura()
        {
            string resultado;
            string assinado = Assinar(55, out resultado);
            Assert.Equal("Assinatura realizada com sucesso", resultado);
            Assert.True(new nfcec.nfcecsharp().ValidaAssinaturaDigital(assinado));

            // outro certificado do mesmo titular (como uma renovação), fora do repositório: a
            // assinatura não é feita com a chave do certificado do repositório
            var a1 = new nfec.Certificado().BuscaNroSerie(Caixas.SerieTeste, false, false);
            // der is the test certificate's encoding, and serie holds six bytes to find inside it.
            byte[] der = a1.RawData, serie = { 0x5E, 0xFA, 0x20, 0x26, 0x12, 0x13 };
            // Finds the first place the six bytes occur and flips the low bit of the last one,
            // giving another certificate whose Subject is unchanged.
            der[Enumerable.Range(0, der.Length).First(i => der.Skip(i).Take(serie.Length).SequenceEqual(serie)) + 5] ^= 1;
            var outro = new X509Certificate2(der);
            Assert.Equal(a1.Subject, outro.Subject);
            // Signing with a certificate whose private key is not in the store is expected to
            // return 2.
            Assert.Equal(2, new nfec.AssinaturaDigital().Assinar(Xml(Chave(55), 55), "infNFe", outro));
        }

        [Fact]
        public void NFCeAssinadaConfereAssinaturaETemQrCode()
        {
            string resultado;
            string assinado = Assinar(65, out resultado);
            Assert.Equal("Assinatura realizada com sucesso", resultado);
            Assert.True(new nfcec.nfcecsharp().ValidaAssinaturaDigital(assinado));
            string xml = File.ReadAllText(Registro.Real(assinado));
            // For model 65 the signed file gains a qrCode whose URL starts with the key followed
            // by the fixed fields shown.
            Assert.Contains("<qrCode>https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode?p=" + Chave(65) + "|2|2|1|", xml);
            Assert.Contains("<urlChave>https://www.homologacao.nfce.fazenda.sp.gov.br/consulta</urlChave>", xml);
        }

        [Fact]
        public void ArquivoAssinadoAlteradoFalhaNaConferencia()
        {
            string resultado;
            string assinado = Assinar(65, out resultado);
            // Changing vNF, inside the signed infNFe, must make the check fail.
            File.WriteAllText(Registro.Real(assinado), File.ReadAllText(Registro.Real(assinado)).Replace("<vNF>10.00</vNF>", "<vNF>99.00</vNF>"));
            Assert.False(new nfcec.nfcecsharp().ValidaAssinaturaDigital(assinado));
        }

        [Fact]
        public void ValidarXMLAceitaValidoERecusaInvalido()
        {
            // A minimal schema: infNFe may hold anything, infNFeSupl must be qrCode then urlChave,
            // followed by one xmldsig element.
            File.WriteAllText(Path.Combine(raiz, "nfce", "schemas", "teste_v4.00.xsd"),
                "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"" + Ns + "\" elementFormDefault=\"qualified\">" +
                "<xs:element name=\"NFe\"><xs:complexType><xs:sequence>" +
                "<xs:element name=\"infNFe\"><xs:complexType><xs:sequence><xs:any processContents=\"skip\" maxOccurs=\"unbounded\"/></xs:sequence>" +
                "<xs:attribute name=\"Id\" type=\"xs:ID\" use=\"required\"/><xs:attribute name=\"versao\" type=\"xs:string\" use=\"required\"/></xs:complexType></xs:element>" +
                "<xs:element name=\"infNFeSupl\"><xs:complexType><xs:sequence><xs:element name=\"qrCode\" type=\"xs:string\"/><xs:element name=\"urlChave\" type=\"xs:string\"/></xs:sequence></xs:complexType></xs:element>" +
                "<xs:any namespace=\"http://www.w3.org/2000/09/xmldsig#\" processContents=\"skip\"/>" +
                "</xs:sequence></xs:complexType></xs:element></xs:schema>");
            string schema = raiz + @"\nfce\schemas\teste_v4.00.xsd";
            string resultado;
            string assinado = Assinar(65, out resultado);
            // The signed NFC-e passes this schema as written.
            Assert.True(Caixas.Sem(() => new nfec.util().ValidarXML(assinado, schema)));
            // infNFeSupl fica fora do que a assinatura cobre: a assinatura continua válida.
            File.WriteAllText(Registro.Real(assinado), File.ReadAllText(Registro.Real(assinado)).Replace("urlChave>", "urlConsulta>"));
            Assert.True(new nfcec.nfcecsharp().ValidaAssinaturaDigital(assinado));
            // After renaming urlChave the note breaks the schema, and the report must name the
            // unexpected element.
            Assert.False(Caixas.Sem(() => new nfec.util().ValidarXML(assinado, schema)));
            Assert.Contains("urlConsulta", File.ReadAllText(Path.Combine(raiz, "nfce", "retornos", "retValidacao.txt")));
            // fora do schema e com a assinatura alterada: o relatório diz as duas coisas
            File.WriteAllText(Registro.Real(assinado), File.ReadAllText(Registro.Real(assinado)).Replace("<vNF>10.00</vNF>", "<vNF>99.00</vNF>"));
            // With vNF also changed, the report must also mark the signature as invalid.
            Assert.False(Caixas.Sem(() => new nfec.util().ValidarXML(assinado, schema)));
            Assert.Contains("INVÁLIDA", File.ReadAllText(Path.Combine(raiz, "nfce", "retornos", "retValidacao.txt")));
        }

        [Fact]
        public void DataCertificadoDaValidadeDoCertificadoDoSetup()
        {
            X509Certificate2 cert;
            var store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // Find by serial number; [0] throws if the setup certificate is not in the current
            // user's store.
            cert = store.Certificates.Find(X509FindType.FindBySerialNumber, Caixas.SerieTeste, false)[0];
            store.Close();
            var cultura = Thread.CurrentThread.CurrentCulture;
            // pt-BR culture, so the returned date has the same dd/MM/yyyy form as the expected
            // value; the finally block restores the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            try
            {
                Assert.Equal(cert.NotAfter.ToString("dd/MM/yyyy"), Caixas.Sem(() => new nfcec.nfcecsharp().DataCertificado()));
                // sem a chave de parâmetros não há data
                Registry.CurrentUser.DeleteSubKeyTree("nfce");
                Assert.Equal("", Caixas.Sem(() => new nfcec.nfcecsharp().DataCertificado()));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultura;
                Registro.Carregar(raiz);
            }
        }

        [Fact]
        public void GeradorSemLicencaDevolveTextoDeFalha()
        {
            var n = new nfcec.nfcecsharp();
            // Without a license GerarLote returns this failure text and shows no message box.
            Assert.Equal("Falha na geração do lote.", Caixas.Sem(() => n.GerarLote(raiz + @"\nfce\arquivos\assinado\NFe" + Chave(65) + "-assinado.xml", 1)));
        }
    }
}
