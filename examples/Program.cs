/*
 * Runs the three libraries once in order: it loads the registry settings and a folder tree under
 * the temp directory, finds the certificate by serial number, asks spedapi for the CT-e service
 * status for SP, and then prints the results of several nfcec calls.
 */
using System;
using System.IO;

namespace exemplo
{
    /// <summary>
    /// Faz o papel do programa de ponto de venda ou ERP que usa as três bibliotecas.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The same serial picks the certificate and goes to spedapi as SerieCertificado.
        /// </summary>
        const string Serie = "5EFA20261213";

        static void Main()
        {
            // Done first: writes the nfce.reg values to HKEY_CURRENT_USER and creates the
            // PathPrincipal folders.
            stubs.Registro.Carregar(Path.Combine(Path.GetTempPath(), "nfce-exemplo"));

            var cert = new X509.Certificado().BuscaNroSerie(Serie, "0", false);
            Console.WriteLine("X509.Certificado.BuscaNroSerie: " + cert.Subject + " (série " + cert.SerialNumber + ")");

            var dados = new spedapi.Dados { UF = "SP", TipoAmbiente = "2", SerieCertificado = Serie };
            Console.WriteLine("spedapi.Srv.WsMetodo (CT-e, status, SP): " + new spedapi.Srv().WsMetodo(dados, spedapi.Projeto.CTe, spedapi.Servico.StatusServico,
                "<consStatServCTe xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"4.00\"><tpAmb>2</tpAmb><xServ>STATUS</xServ></consStatServCTe>", cert));

            var nfce = new nfcec.nfcecsharp();
            Console.WriteLine("ChaveAcessoNFe: " + nfce.ChaveAcessoNFe("SP", DateTime.Today.ToString("yyyy-MM-dd"), "11222333000181", 65, 1, 123, 1, 12345678));
            Console.WriteLine("VersaoDLL: " + nfce.VersaoDLL());
            Console.WriteLine("NFCeAcionaGaveta: " + nfce.NFCeAcionaGaveta());
            Console.WriteLine("NFCeGavetaStatus: " + nfce.NFCeGavetaStatus());
            Console.WriteLine("NfeStatusServico: " + nfce.NfeStatusServico());
        }
    }
}
