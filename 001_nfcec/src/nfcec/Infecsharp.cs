/*
 * Declares the contract that COM clients see, through ComVisible, for the nfcecsharp class. Every
 * member takes and returns only strings, booleans, ints and string arrays, so calls marshal across
 * COM without custom types. Changing a signature or the order of members changes the COM interface
 * that existing clients were built against.
 */
using System.Runtime.InteropServices;

namespace nfcec
{
    /// <summary>
    /// Interface COM da classe nfcecsharp
    /// </summary>
    [ComVisible(true)]
    public interface Infecsharp
    {
        string EventoConcFinanceira(string idLote, string chnfe, string seqEvento, string CNPJBenef, string UF, string vPag, string tPag, string dPag, string CNPJIF, string cAut);
        bool ValidaAssinaturaDigital(string path);
        string GeraCCe(string chnfe, string seq, string tpEvento, string dhEvento, string xCorrecao);
        string GeraManifestacao(string chnfe, string seq, string tpEvento, string dhEvento, string xJust);
        string DistribuicaoDFe(string NSU, string CNPJ, string cUFAutor, string chNFe, bool ultNSU);
        string ConsultaDest(string indNFe, string indEmi, string ultNSU);
        string DonwloadNFe(string chNFe, string pathNFe);
        /// <summary>
        /// The two-dimensional detProd array carries several rows of fields in one argument. The
        /// payment list comes last, after autXML, which is not the order GeraNFCe400 uses.
        /// </summary>
        string GeraNFe(string[] ide, string[] emit, string[] dest, string[,] detProd, string[] total, string[] transp, string[] cobr, string[] infAdic, string[] autXML, string[] PagList, bool assinar);
        /// <summary>
        /// The pag argument sits between cobr and infAdic, so a caller switching from GeraNFe
        /// cannot keep the same argument order.
        /// </summary>
        string GeraNFCe400(string[] ide, string[] emit, string[] dest, string[,] detProd, string[] total, string[] transp, string[] cobr, string[] pag, string[] infAdic, string[] autXML, bool assinar);
        string HashCsrt(string texto);
        bool ValidaIdRT(string vl);
        bool ValidarArquivoXML(string pathArquivo, string schema, bool exbForm);
        string GeraDPEC(string pathLoteXML);
        string GerarLote(string pathNFe, int idLote);
        string NfeStatusServico();
        string NfeConsultaCadastro(string UF, string CNPJ);
        string NfeInutilizacao(string ano, string nNFIni, string nNFFin, string xJust);
        string NfeRetAutorizacao(string nRec);
        string NfeRetRecepcao(string nRec);
        string NfeAutorizacao(string pathLoteXML);
        string NfeRecepcao(string pathLoteXML);
        string RecepcaoDPEC(string pathDPECXml);
        string NfeConsulta(string chNFe);
        string DPECConsulta(string chaveRegDPEC);
        string NfeCancelamento(string chNFe, string nProt, string xJust);
        /// <summary>
        /// C# callers that omit the last two arguments get tpEvento "110111" and an empty chNFeRef.
        /// COM clients see these as optional parameters with the same default values.
        /// </summary>
        string NfeCancelamentoEvento(string idLote, string chnfe, string seqEvento, string nProt, string xJust, string tpEvento = "110111", string chNFeRef = "");
        /// <summary>
        /// The numeric parts of the key (modelo, serie, noNFe, tpEmis, codNum) arrive as ints,
        /// while the date and the identifiers arrive as strings.
        /// </summary>
        string ChaveAcessoNFe(string cUF, string dtEmissao, string cnpjEmissor, int modelo, int serie, int noNFe, int tpEmis, int codNum);
        bool NFCeDanfe(string pathXML, string pathPDF, int tipoImp, bool formSeguranca, string nProtDpec);
        bool NFCeGravaQrCodeEmArquivo(string textoQrCode, string path);
        bool NFCeImprimeTexto(string buffer);
        bool NFCeAcionaGaveta();
        bool NFCePula_Linhas(int Linhas);
        int NFCeGavetaStatus();
        bool NFCeCortaPapel();
        string NFCeVersao();
        string DistribuicaoNFe(string chNFe);
        bool ValidaValASS();
        bool EnviaEmail(string emailDest, string assunto, string msg, string pathFile);
        string DataCertificado();
        string VersaoDLL();
        string AssinarArquivoXML(string pathArquivo, string tagURI);
    }
}
