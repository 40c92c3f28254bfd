/*
 * Calls WsMetodo with an empty X509Certificate2 and the same CT-e status body in every case, and
 * expects fixed reply text: MG is refused as a disabled authorizer, and the NFCe with
 * StatusServico pair gets the generic problem text wrapped in a StatusServico element.
 */
using System.Security.Cryptography.X509Certificates;
using spedapi;
using Xunit;

namespace tests
{
    public class SpedapiTests
    {
        static string Chamar(string uf, Projeto projeto, Servico servico)
        {
            var dados = new Dados { UF = uf, TipoAmbiente = "2", SerieCertificado = Caixas.SerieTeste };
            return new Srv().WsMetodo(dados, projeto, servico, "<consStatServCte xmlns=\"http://www.portalfiscal.inf.br/cte\" versao=\"4.00\"><tpAmb>2</tpAmb><xServ>STATUS</xServ></consStatServCte>", new X509Certificate2());
        }

        [Fact]
        public void CTeDeUFInabilitadaNaoChamaServico()
        {
            Assert.Equal("Autorizador (MG) inabilitado. Consulte o administrador de sistemas.", Chamar("MG", Projeto.CTe, Servico.StatusServico));
        }

        [Fact]
        public void ParSemTratamentoDevolveProblemas()
        {
            Assert.Equal("<StatusServico>Problemas ao executar a operação. </StatusServico>", Chamar("SP", Projeto.NFCe, Servico.StatusServico));
        }
    }
}
