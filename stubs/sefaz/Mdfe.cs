// Stand-in for the SEFAZ MDF-e services: status, and synchronous reception of an MDF-e (sent as
// gzip+Base64 text), checked and recorded by the Autorizador of Cte.cs.
using System.Collections.Generic;
using System.Xml;

namespace sefaz
{
    static class Mdfe
    {
        static readonly Autorizador A = new Autorizador("http://www.portalfiscal.inf.br/mdfe", "MDFe", "nMDF", "cMDF", new Dictionary<int, string>
        {
            { 100, "Autorizado o uso do MDF-e" }, { 107, "Servico em Operacao" }, { 204, "Rejeicao: Duplicidade de MDF-e" },
            { 215, "Rejeicao: Falha no schema XML" }, { 236, "Rejeicao: Chave de Acesso com digito verificador invalido" },
            { 290, "Rejeicao: Certificado Assinatura invalido" }, { 297, "Rejeicao: Assinatura difere do calculado" },
            { 502, "Rejeicao: Erro na Chave de Acesso - Campo Id nao corresponde a concatenacao dos campos correspondentes" },
        });

        public static string Status(XmlElement p) => A.Status(p, "retConsStatServMDFe");
        public static string Recebe(XmlElement p) => A.Recebe(p, "retMDFe");
    }
}
