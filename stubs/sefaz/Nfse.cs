// Stand-in for the NFS-e web service of Serra (ABRASF 2.04): the synchronous RPS lote issues one
// NFS-e per RPS (numbered per provider) and gets a protocol, the lote query answers by that protocol,
// and an issued NFS-e can be cancelled once. Unknown protocols, unknown or cancelled NFS-e and RPS
// already informed are answered with ABRASF error messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using static sefaz.Util;

namespace sefaz
{
    /// <summary>
    /// Keeps issued NFS-e in memory for the life of the process. Recepciona rejects a lote whose
    /// RPS repeats inside the lote or was already issued for the same provider. Otherwise it
    /// numbers one NFS-e per RPS from that provider's running count and files the new list under a
    /// fresh protocol. ConsultaLote finds that list by protocol for the matching provider, and
    /// Cancela marks an issued NFS-e cancelled once.
    /// </summary>
    static class Nfse
    {
        const string Ns = "http://www.abrasf.org.br/nfse.xsd";

        class Nota { public string Prestador, Numero, Rps, Comp, Cancelamento; }

        /// <summary>
        /// Nothing is persisted, so restarting the stub forgets every issued NFS-e and protocol,
        /// which a real municipal service keeps.
        /// </summary>
        static readonly List<Nota> Notas = new List<Nota>();
        static readonly Dictionary<string, List<Nota>> Lotes = new Dictionary<string, List<Nota>>(); // protocol -> NFS-e

        static string Ret(string nome, string corpo) => "<" + nome + " xmlns=\"" + Ns + "\">" + corpo + "</" + nome + ">";

        static string Erro(string codigo, string mensagem) =>
            "<ListaMensagemRetorno><MensagemRetorno>" + T("Codigo", codigo) + T("Mensagem", mensagem) + "</MensagemRetorno></ListaMensagemRetorno>";

        static string Doc(XmlElement e) => Txt(Filho(e, "CpfCnpj"), "Cnpj") ?? Txt(Filho(e, "CpfCnpj"), "Cpf");

        static string ListaNfse(IEnumerable<Nota> notas) =>
            "<ListaNfse>" + string.Concat(notas.Select(n => "<CompNfse>" + n.Comp + n.Cancelamento + "</CompNfse>")) + "</ListaNfse>";

        // EnviarLoteRpsSincronoEnvio
        public static string Recepciona(XmlElement p)
        {
            var lote = Filho(p, "LoteRps");
            string prest = Doc(Filho(lote, "Prestador")), dh = Agora();
            var rpss = Filhos(Filho(lote, "ListaRps"), "Rps");
            var ids = rpss.Select(r => { var i = Filho(Filho(Filho(r, "InfDeclaracaoPrestacaoServico"), "Rps"), "IdentificacaoRps"); return Txt(i, "Numero") + "/" + Txt(i, "Serie") + "/" + Txt(i, "Tipo"); }).ToList();
            string cab = T("NumeroLote", Txt(lote, "NumeroLote")) + T("DataRecebimento", dh);
            var repetido = ids.FirstOrDefault(id => ids.Count(x => x == id) > 1 || Notas.Any(n => n.Prestador == prest && n.Rps == id));
            if (rpss.Count == 0) throw new Exception("lote sem RPS");
            if (repetido != null) return Ret("EnviarLoteRpsSincronoResposta", cab + Erro("E10", "RPS ja informado: " + repetido));
            var novas = rpss.Select((r, i) =>
            {
                string num = (Notas.Count(x => x.Prestador == prest) + 1).ToString();
                var n = new Nota
                {
                    Prestador = prest, Numero = num, Rps = ids[i],
                    Comp = "<Nfse versao=\"2.04\"><InfNfse Id=\"nfse" + num + "\">" + T("Numero", num) + T("CodigoVerificacao", Guid.NewGuid().ToString("N").Substring(0, 9).ToUpperInvariant())
                        + T("DataEmissao", dh) + "<ValoresNfse>" + T("ValorLiquidoNfse", Txt(r, "ValorServicos")) + "</ValoresNfse>"
                        + "<OrgaoGerador><CodigoMunicipio>3205002</CodigoMunicipio><Uf>ES</Uf></OrgaoGerador>"
                        + "<DeclaracaoPrestacaoServico>" + r.InnerXml + "</DeclaracaoPrestacaoServico></InfNfse></Nfse>",
                };
                Notas.Add(n);
                return n;
            }).ToList();
            string prot = Numero(Ano, 15);
            Lotes[prot] = novas;
            return Ret("EnviarLoteRpsSincronoResposta", cab + T("Protocolo", prot) + ListaNfse(novas));
        }

        // ConsultarLoteRpsEnvio: situation 4 (processed) with the lote's NFS-e, or 1 (not received)
        public static string ConsultaLote(XmlElement p)
        {
            List<Nota> notas;
            if (!Lotes.TryGetValue(Txt(p, "Protocolo") ?? "", out notas) || notas[0].Prestador != Doc(Filho(p, "Prestador")))
                return Ret("ConsultarLoteRpsResposta", T("Situacao", "1") + Erro("E86", "Numero do protocolo de recebimento inexistente para o prestador"));
            return Ret("ConsultarLoteRpsResposta", T("Situacao", "4") + ListaNfse(notas));
        }

        // CancelarNfseEnvio
        public static string Cancela(XmlElement p)
        {
            var pedido = Filho(p, "Pedido");
            var ident = pedido?.GetElementsByTagName("*").Cast<XmlElement>().FirstOrDefault(e => e.LocalName == "IdentificacaoNfse");
            var n = Notas.FirstOrDefault(x => x.Numero == Txt(ident, "Numero") && x.Prestador == Doc(ident));
            if (n == null) return Ret("CancelarNfseResposta", Erro("E78", "Numero da NFS-e inexistente para o prestador"));
            if (n.Cancelamento != null) return Ret("CancelarNfseResposta", Erro("E79", "Essa NFS-e ja esta cancelada"));
            n.Cancelamento = "<NfseCancelamento versao=\"2.04\"><Confirmacao><Pedido>" + pedido.InnerXml + "</Pedido>" + T("DataHora", Agora()) + "</Confirmacao></NfseCancelamento>";
            return Ret("CancelarNfseResposta", "<RetCancelamento>" + n.Cancelamento + "</RetCancelamento>");
        }
    }
}
