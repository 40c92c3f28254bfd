// Stand-in for the SEFAZ CT-e services (status, synchronous reception of CT-e, CT-e OS and GTV-e,
// key query, events) and, through the same Autorizador, the MDF-e ones (Mdfe.cs): each document's
// key, signature and key fields are checked, accepted ones are recorded with a protocol number, and
// the key query and events answer from what this run recorded. Codes and texts follow the CT-e and
// MDF-e manuals (without accents).
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using static sefaz.Util;

namespace sefaz
{
    // the documents of one model family and their events
    class Autorizador
    {
        class Doc { public string Prot, NProt; public bool Cancelado; public List<string> Eventos = new List<string>(); public HashSet<string> Registrados = new HashSet<string>(); }

        readonly string ns, sigla, numero, codigo; // e.g. cte namespace, "CTe", "nCT", "cCT"
        readonly Dictionary<int, string> motivos;
        readonly Dictionary<string, Doc> docs = new Dictionary<string, Doc>();

        public Autorizador(string ns, string sigla, string numero, string codigo, Dictionary<int, string> motivos)
        {
            this.ns = ns; this.sigla = sigla; this.numero = numero; this.codigo = codigo; this.motivos = motivos;
        }

        string Stat(int c, string extra = "") => T("cStat", c.ToString()) + T("xMotivo", motivos[c] + extra);

        string Ret(string nome, string versao, string corpo) =>
            "<" + nome + " versao=\"" + versao + "\" xmlns=\"" + ns + "\">" + corpo + "</" + nome + ">";

        /// <summary>
        /// This stub always answers cStat 107 with tMed 1, whatever the request, unlike the real
        /// SEFAZ status service, which reports its actual state, such as 108 or 109 when the
        /// service is stopped.
        /// </summary>
        public string Status(XmlElement p, string ret) =>
            Ret(ret, p.GetAttribute("versao"), T("tpAmb", Txt(p, "tpAmb")) + T("verAplic", VerAplic) + Stat(107) + T("cUF", Txt(p, "cUF") ?? Txt(Cabec, "cUF") ?? CodUFHost())
                + T("dhRecbto", Agora()) + T("tMed", "1"));

        // synchronous reception of one document (root CTe, CTeOS, GTVe, MDFe): ret + prot<sigla> with the outcome
        public string Recebe(XmlElement p, string ret)
        {
            var inf = p.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName.StartsWith("inf"));
            string v = inf?.GetAttribute("versao"), id = inf?.GetAttribute("Id") ?? "", ch = id.StartsWith(sigla) ? id.Substring(sigla.Length) : id, dig = null, extra = "";
            // Rejections here come only from the key check digit, the signature, the key fields
            // and duplicity; the real SEFAZ also validates the schema and many business rules,
            // which this stub lets through.
            int c = ChaveValida(ch) ? Assinatura(p, id, out dig) : 236;
            Doc d;
            if (c == -1) c = 215;
            else if (c != 0) { }
            else if (ch != ChaveDe(inf, numero, codigo)) c = 502;
            else if (docs.TryGetValue(ch, out d)) { c = 204; extra = " [nProt:" + d.NProt + "]"; }
            else c = 100;
            string nProt = c == 100 ? Numero("1" + ch.Substring(0, 2) + Ano, 15) : null;
            string prot = "<prot" + sigla + " versao=\"" + v + "\"><infProt" + (nProt != null ? " Id=\"" + sigla + nProt + "\"" : "") + ">"
                + T("tpAmb", Txt(inf, "tpAmb")) + T("verAplic", VerAplic) + T("ch" + sigla, ch) + T("dhRecbto", Agora()) + T("nProt", nProt)
                + T("digVal", nProt != null ? dig : null) + Stat(c, extra) + "</infProt></prot" + sigla + ">";
            if (c == 100) docs[ch] = new Doc { Prot = prot, NProt = nProt };
            return Ret(ret, v, T("tpAmb", Txt(inf, "tpAmb")) + T("cUF", Txt(inf, "cUF")) + T("verAplic", VerAplic) + Stat(c, extra) + prot);
        }

        public string Situacao(XmlElement p, string ret)
        {
            string ch = Txt(p, "ch" + sigla);
            Doc d = null;
            int c = !ChaveValida(ch) ? 236 : !docs.TryGetValue(ch, out d) ? 217 : d.Cancelado ? 101 : 100;
            return Ret(ret, p.GetAttribute("versao"), T("tpAmb", Txt(p, "tpAmb")) + T("verAplic", VerAplic) + Stat(c) + T("cUF", ch?.Length > 2 ? ch.Substring(0, 2) : null)
                + (d == null ? "" : d.Prot + string.Concat(d.Eventos)));
        }

        // one signed event (cancellation 110111 checks nProt and marks the document cancelled)
        public string Evento(XmlElement p, string ret)
        {
            var inf = Filho(p, "infEvento");
            string ch = Txt(inf, "ch" + sigla), tp = Txt(inf, "tpEvento"), seq = Txt(inf, "nSeqEvento"), org = Txt(inf, "cOrgao"), dig;
            Doc d = null;
            // Only cancellation 110111 gets a rule of its own here (nProt must match); other event
            // types are registered without the event-specific checks that the real SEFAZ applies.
            int c = Assinatura(p, inf?.GetAttribute("Id"), out dig);
            if (c == -1) c = 215;
            else if (c == 0)
                c = !ChaveValida(ch) ? 236 : !docs.TryGetValue(ch, out d) ? 217 : d.Cancelado ? 218 : d.Registrados.Contains(tp + "/" + seq) ? 631
                    : tp == "110111" && Txt(Filho(inf, "detEvento"), "nProt") != d.NProt ? 222 : 135;
            string nProt = c == 135 ? Numero("1" + P(org, 2) + Ano, 15) : null;
            string corpo = "<infEvento>" + T("tpAmb", Txt(inf, "tpAmb")) + T("verAplic", VerAplic) + T("cOrgao", org) + Stat(c) + T("ch" + sigla, ch)
                + T("tpEvento", tp) + T("xEvento", Txt(inf, "descEvento")) + T("nSeqEvento", seq) + T("dhRegEvento", Agora()) + T("nProt", nProt) + "</infEvento>";
            if (c == 135)
            {
                d.Registrados.Add(tp + "/" + seq);
                d.Cancelado |= tp == "110111";
                d.Eventos.Add("<procEvento" + sigla + " versao=\"" + p.GetAttribute("versao") + "\" xmlns=\"" + ns + "\">" + p.OuterXml
                    + "<" + ret + " versao=\"" + p.GetAttribute("versao") + "\">" + corpo + "</" + ret + "></procEvento" + sigla + ">");
            }
            return Ret(ret, p.GetAttribute("versao"), corpo);
        }
    }

    static class Cte
    {
        static readonly Autorizador A = new Autorizador("http://www.portalfiscal.inf.br/cte", "CTe", "nCT", "cCT", new Dictionary<int, string>
        {
            { 100, "Autorizado o uso do CT-e" }, { 101, "Cancelamento de CT-e homologado" }, { 107, "Servico em Operacao" },
            { 135, "Evento registrado e vinculado a CT-e" }, { 204, "Rejeicao: Duplicidade de CT-e" }, { 215, "Rejeicao: Falha no schema XML" },
            { 217, "Rejeicao: CT-e nao consta na base de dados da SEFAZ" }, { 218, "Rejeicao: CT-e ja esta cancelado na base de dados da SEFAZ" },
            { 222, "Rejeicao: Protocolo de Autorizacao de Uso difere do cadastrado" }, { 236, "Rejeicao: Chave de Acesso com digito verificador invalido" },
            { 290, "Rejeicao: Certificado Assinatura invalido" }, { 297, "Rejeicao: Assinatura difere do calculado" },
            { 502, "Rejeicao: Erro na Chave de Acesso - Campo Id nao corresponde a concatenacao dos campos correspondentes" },
            { 631, "Rejeicao: Duplicidade de evento" },
        });

        public static string Status(XmlElement p) => A.Status(p, "retC" + p.LocalName.Substring(1));
        public static string Recebe(XmlElement p) => A.Recebe(p, "ret" + p.LocalName);
        public static string Situacao(XmlElement p) => A.Situacao(p, "retConsSitCTe");
        public static string Evento(XmlElement p) => A.Evento(p, "retEventoCTe");
    }
}
