// Stand-in for the SEFAZ NF-e/NFC-e services: status, authorization (synchronous or with a receipt)
// and receipt query, key query, number voiding, cancellation (cancNFe and event 110111), events,
// taxpayer query (cadastro.xml), distribution (distDFeInt, consNFeDest, downloadNFe) and DPEC/EPEC.
// Each reply is computed from the request and what this run recorded; codes and texts follow the
// NF-e manual (without accents).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using static sefaz.Util;

namespace sefaz
{
    static class Nfe
    {
        const string Ns = "http://www.portalfiscal.inf.br/nfe";

        class Nota
        {
            public string Chave, Versao, Prot, NProt, DigVal, DhRecbto, RetCanc, Dest;
            public XmlElement NFe, Inf;
            public bool Cancelada;
            public int SitConf; // manifestation: 0 none, 1 confirmed, 2 unknown, 3 not performed, 4 aware
            public List<string> Eventos = new List<string>(); // procEventoNFe
            public HashSet<string> Registrados = new HashSet<string>(); // tpEvento/nSeqEvento
            public HashSet<string> Interessados;
            public string Proc => "<nfeProc versao=\"" + Versao + "\" xmlns=\"" + Ns + "\">" + NFe.OuterXml + Prot + "</nfeProc>";
        }
        // a distributed document; its NSU is its position + 1
        class Dfe { public Nota Nota; public XmlElement Evento; public string Schema, Xml, DhReg; public HashSet<string> Interessados; }
        class Faixa { public string Emit; public long Ini, Fin; }
        class RegDpec { public string Ret; public List<string> Chaves; }

        static readonly Dictionary<string, Nota> Notas = new Dictionary<string, Nota>();
        static readonly Dictionary<string, string[]> Lotes = new Dictionary<string, string[]>(); // nRec -> cUF, protNFe...
        static readonly List<Faixa> Inutilizadas = new List<Faixa>();
        static readonly List<Dfe> Dfes = new List<Dfe>();
        static readonly Dictionary<string, RegDpec> Dpecs = new Dictionary<string, RegDpec>();
        static readonly Lazy<List<XmlElement>> Cadastros = Dados("cadastro.xml", "infCad");

        static readonly Dictionary<int, string> Motivos = new Dictionary<int, string>
        {
            { 100, "Autorizado o uso da NF-e" }, { 101, "Cancelamento de NF-e homologado" }, { 102, "Inutilizacao de numero homologado" },
            { 103, "Lote recebido com sucesso" }, { 104, "Lote processado" }, { 106, "Lote nao localizado" }, { 107, "Servico em Operacao" },
            { 111, "Consulta cadastro com uma ocorrencia" }, { 112, "Consulta cadastro com mais de uma ocorrencia" },
            { 124, "DPEC recebido pelo Sistema de Contingencia Eletronica" }, { 125, "DPEC localizado" },
            { 126, "Rejeicao: Inexiste DPEC para o numero de registro de DPEC informado" }, { 127, "Rejeicao: Inexiste DPEC para a chave de acesso da NF-e informada" },
            { 128, "Lote de Evento Processado" }, { 135, "Evento registrado e vinculado a NF-e" },
            { 137, "Nenhum documento localizado" }, { 138, "Documento localizado" },
            { 139, "Pedido de Download processado" }, { 140, "Download disponibilizado" },
            { 204, "Rejeicao: Duplicidade de NF-e" }, { 206, "Rejeicao: NF-e ja esta inutilizada na Base de dados da SEFAZ" },
            { 215, "Rejeicao: Falha no schema XML" }, { 217, "Rejeicao: NF-e nao consta na base de dados da SEFAZ" },
            { 218, "Rejeicao: NF-e ja esta cancelada na base de dados da SEFAZ" },
            { 222, "Rejeicao: Protocolo de Autorizacao de Uso difere do cadastrado" }, { 225, "Rejeicao: Falha no Schema XML do lote de NFe" },
            { 236, "Rejeicao: Chave de Acesso com digito verificador invalido" }, { 241, "Rejeicao: Um numero da faixa ja foi utilizado" },
            { 256, "Rejeicao: Uma NF-e da faixa ja esta inutilizada na Base de dados da SEFAZ" },
            { 259, "Rejeicao: CNPJ da consulta nao cadastrado como contribuinte na UF" },
            { 261, "Rejeicao: IE da consulta nao cadastrada como contribuinte na UF" },
            { 264, "Rejeicao: CPF da consulta nao cadastrado como contribuinte na UF" },
            { 265, "Rejeicao: Sigla da UF da consulta difere da UF do Web Service" },
            { 290, "Rejeicao: Certificado Assinatura invalido" }, { 297, "Rejeicao: Assinatura difere do calculado" },
            { 452, "Rejeicao: Solicitada resposta sincrona para Lote com mais de uma NF-e (indSinc=1)" },
            { 494, "Rejeicao: Chave de Acesso inexistente" },
            { 502, "Rejeicao: Erro na Chave de Acesso - Campo Id nao corresponde a concatenacao dos campos correspondentes" },
            { 539, "Rejeicao: Duplicidade de NF-e com diferenca na Chave de Acesso" },
            { 563, "Rejeicao: Ja existe pedido de Inutilizacao com a mesma faixa de inutilizacao" },
            { 570, "Rejeicao: Tipo de Emissao 3, 6 ou 7 so e valido nas contingencias SCAN/SVC" },
            { 573, "Rejeicao: Duplicidade de Evento" },
            { 633, "Rejeicao: NF-e indisponivel para download devido a ausencia de Manifestacao do Destinatario" },
            { 640, "Rejeicao: CNPJ/CPF do interessado nao possui permissao para consultar esta NF-e" },
            { 713, "Rejeicao: Tipo de Emissao diferente de 6 ou 7 para contingencia da SVC acessada" },
        };

        static string Stat(int c, string extra = "") => T("cStat", c.ToString()) + T("xMotivo", Motivos[c] + extra);

        static string Ret(string nome, XmlElement p, string corpo) =>
            "<" + nome + " versao=\"" + p.GetAttribute("versao") + "\" xmlns=\"" + Ns + "\">" + corpo + "</" + nome + ">";

        public static string Status(XmlElement p) =>
            Ret("retConsStatServ", p, T("tpAmb", Txt(p, "tpAmb")) + T("verAplic", VerAplic) + Stat(107) + T("cUF", Txt(p, "cUF"))
                + T("dhRecbto", Agora()) + T("tMed", "1"));

        // enviNFe: indSinc 1 answers the protocol at once, otherwise a receipt that consReciNFe resolves
        public static string Autoriza(XmlElement p)
        {
            var nfes = Filhos(p, "NFe");
            string cUF = Txt(nfes.FirstOrDefault(), "cUF"), cab = T("tpAmb", Txt(nfes.FirstOrDefault(), "tpAmb")) + T("verAplic", VerAplic), dh = Agora();
            if (nfes.Count == 0 || nfes.Count > 50 || nfes.Any(n => Filho(n, "Signature") == null))
                return Ret("retEnviNFe", p, cab + Stat(225) + T("cUF", cUF) + T("dhRecbto", dh));
            bool sinc = Txt(p, "indSinc") == "1";
            if (sinc && nfes.Count > 1) return Ret("retEnviNFe", p, cab + Stat(452) + T("cUF", cUF) + T("dhRecbto", dh));
            var prots = nfes.Select(n => Protocolo(n, p.GetAttribute("versao"))).ToArray();
            if (sinc) return Ret("retEnviNFe", p, cab + Stat(104) + T("cUF", cUF) + T("dhRecbto", dh) + string.Concat(prots));
            string nRec = Numero(P(cUF, 2), 15);
            Lotes[nRec] = new[] { cUF }.Concat(prots).ToArray();
            return Ret("retEnviNFe", p, cab + Stat(103) + T("cUF", cUF) + T("dhRecbto", dh) + "<infRec>" + T("nRec", nRec) + T("tMed", "1") + "</infRec>");
        }

        // checks one NF-e (key, signature, key fields, duplicates, voided numbers), records it when authorized
        static string Protocolo(XmlElement nfe, string versao)
        {
            // Only the key check digit, the signature, the key fields, the emission type,
            // duplicates and voided ranges are checked. The real authorizer also validates the XML
            // schema, the certificate and the issuer's registration, and it has many more
            // rejection rules.
            var inf = Filho(nfe, "infNFe");
            string id = inf?.GetAttribute("Id") ?? "", ch = id.StartsWith("NFe") ? id.Substring(3) : id, dig = null, extra = "";
            int c = ChaveValida(ch) ? Assinatura(nfe, id, out dig) : 236;
            Nota outra;
            if (c == -1) c = 297;
            else if (c != 0) { }
            else if (ch != ChaveDe(inf, "nNF", "cNF")) c = 502;
            else if ((c = Contingencia(Txt(inf, "tpEmis"))) != 0) { }
            else if (Notas.TryGetValue(ch, out outra)) { c = 204; extra = " [nProt:" + outra.NProt + "][dhAut:" + outra.DhRecbto + "]"; }
            else if ((outra = Notas.Values.FirstOrDefault(n => n.Chave.Substring(6, 28) == ch.Substring(6, 28))) != null) { c = 539; extra = " [chNFe:" + outra.Chave + "]"; }
            else if (Inutilizadas.Any(f => f.Emit == ch.Substring(6, 19) && f.Ini <= long.Parse(ch.Substring(25, 9)) && long.Parse(ch.Substring(25, 9)) <= f.Fin)) c = 206;
            else c = 100;
            string nProt = c == 100 ? Numero("1" + ch.Substring(0, 2) + Ano, 15) : null, dh = Agora();
            string prot = "<protNFe versao=\"" + versao + "\"><infProt" + (nProt != null ? " Id=\"ID" + nProt + "\"" : "") + ">"
                + T("tpAmb", Txt(inf, "tpAmb")) + T("verAplic", VerAplic) + T("chNFe", ch) + T("dhRecbto", dh) + T("nProt", nProt)
                + T("digVal", nProt != null ? dig : null) + Stat(c, extra) + "</infProt></protNFe>";
            if (c == 100)
            {
                var n = Notas[ch] = new Nota
                {
                    Chave = ch, Versao = versao, Prot = prot, NProt = nProt, DigVal = dig, DhRecbto = dh, NFe = nfe, Inf = inf,
                    Dest = Txt(Filho(inf, "dest"), "CNPJ") ?? Txt(Filho(inf, "dest"), "CPF"),
                    Interessados = new HashSet<string>(new[] { "emit", "dest", "autXML", "transporta" }
                        .SelectMany(g => inf.GetElementsByTagName("*").Cast<XmlElement>().Where(e => e.LocalName == g))
                        .SelectMany(e => Filhos(e, "CNPJ").Concat(Filhos(e, "CPF"))).Select(e => e.InnerText)),
                };
                Dfes.Add(new Dfe { Nota = n, Schema = "procNFe_v" + versao + ".xsd", Xml = n.Proc, DhReg = dh, Interessados = n.Interessados });
            }
            return prot;
        }

        // SVC-AN (sefazvirtual) takes only tpEmis 6; SVC-RS shares the SVRS host, which takes tpEmis 7 and
        // SVRS's own notes; every other authorizer refuses the SVC types
        static int Contingencia(string tpEmis)
        {
            if (Host.Contains("sefazvirtual.")) return tpEmis == "6" ? 0 : 713;
            return tpEmis == "6" || tpEmis == "7" && !Host.Contains(".svrs.") ? 570 : 0;
        }

        public static string Recibo(XmlElement p)
        {
            string nRec = Txt(p, "nRec");
            string[] lote;
            string cab = T("tpAmb", Txt(p, "tpAmb")) + T("verAplic", VerAplic) + T("nRec", nRec);
            if (nRec == null || !Lotes.TryGetValue(nRec, out lote))
                return Ret("retConsReciNFe", p, cab + Stat(106) + T("cUF", nRec?.Length > 2 ? nRec.Substring(0, 2) : null) + T("dhRecbto", Agora()));
            // A known receipt always answers 104 with its protocols at once. The real service can
            // still answer 105 (lote being processed) on this query.
            return Ret("retConsReciNFe", p, cab + Stat(104) + T("cUF", lote[0]) + T("dhRecbto", Agora()) + string.Concat(lote.Skip(1)));
        }

        public static string Situacao(XmlElement p)
        {
            string ch = Txt(p, "chNFe");
            Nota n = null;
            int c = !ChaveValida(ch) ? 236 : !Notas.TryGetValue(ch, out n) ? 217 : n.Cancelada ? 101 : 100;
            return Ret("retConsSitNFe", p, T("tpAmb", Txt(p, "tpAmb")) + T("verAplic", VerAplic) + Stat(c) + T("cUF", ch?.Length > 2 ? ch.Substring(0, 2) : null)
                + T("dhRecbto", Agora()) + T("chNFe", ch) + (n == null ? "" : n.Prot + n.RetCanc + string.Concat(n.Eventos)));
        }

        public static string Inutiliza(XmlElement p)
        {
            var inf = Filho(p, "infInut");
            string cnpj = Txt(inf, "CNPJ"), emit = cnpj + P(Txt(inf, "mod"), 2) + P(Txt(inf, "serie"), 3), dig;
            long ini = long.Parse(Txt(inf, "nNFIni")), fin = long.Parse(Txt(inf, "nNFFin"));
            int c = Assinatura(p, inf.GetAttribute("Id"), out dig);
            if (c == -1) c = 215;
            else if (c != 0) { }
            else if (Inutilizadas.Any(f => f.Emit == emit && f.Ini == ini && f.Fin == fin)) c = 563;
            else if (Inutilizadas.Any(f => f.Emit == emit && f.Ini <= fin && ini <= f.Fin)) c = 256;
            else if (Notas.Keys.Any(ch => ch.Substring(6, 19) == emit && long.Parse(ch.Substring(25, 9)) >= ini && long.Parse(ch.Substring(25, 9)) <= fin)) c = 241;
            else
            {
                c = 102;
                Inutilizadas.Add(new Faixa { Emit = emit, Ini = ini, Fin = fin });
            }
            string nProt = c == 102 ? Numero("1" + Txt(inf, "cUF") + Ano, 15) : null;
            return Ret("retInutNFe", p, "<infInut" + (nProt != null ? " Id=\"ID" + nProt + "\"" : "") + ">" + T("tpAmb", Txt(inf, "tpAmb"))
                + T("verAplic", VerAplic) + Stat(c) + T("cUF", Txt(inf, "cUF")) + T("ano", Txt(inf, "ano")) + T("CNPJ", cnpj) + T("mod", Txt(inf, "mod"))
                + T("serie", Txt(inf, "serie")) + T("nNFIni", Txt(inf, "nNFIni")) + T("nNFFin", Txt(inf, "nNFFin")) + T("dhRecbto", Agora())
                + T("nProt", nProt) + "</infInut>");
        }

        // cancNFe (pre-event cancellation)
        public static string Cancela(XmlElement p)
        {
            var inf = Filho(p, "infCanc");
            string ch = Txt(inf, "chNFe"), dig;
            Nota n = null;
            int c = Assinatura(p, inf.GetAttribute("Id"), out dig);
            if (c == -1) c = 215;
            else if (c == 0) c = !ChaveValida(ch) ? 236 : !Notas.TryGetValue(ch, out n) ? 217 : n.Cancelada ? 218 : n.NProt != Txt(inf, "nProt") ? 222 : 101;
            string nProt = c == 101 ? Numero("1" + ch.Substring(0, 2) + Ano, 15) : null;
            string ret = "<retCancNFe versao=\"" + p.GetAttribute("versao") + "\"><infCanc" + (nProt != null ? " Id=\"ID" + nProt + "\"" : "") + ">"
                + T("tpAmb", Txt(inf, "tpAmb")) + T("verAplic", VerAplic) + Stat(c) + T("cUF", ch?.Length > 2 ? ch.Substring(0, 2) : null) + T("chNFe", ch)
                + T("dhRecbto", Agora()) + T("nProt", nProt) + "</infCanc></retCancNFe>";
            if (c == 101)
            {
                n.Cancelada = true;
                n.RetCanc = ret;
            }
            return ret.Insert(ret.IndexOf('>'), " xmlns=\"" + Ns + "\"");
        }

        public static string Evento(XmlElement p)
        {
            var evs = Filhos(p, "evento");
            var inf = Filho(evs.FirstOrDefault(), "infEvento");
            string cab = T("idLote", Txt(p, "idLote")) + T("tpAmb", Txt(inf, "tpAmb")) + T("verAplic", VerAplic) + T("cOrgao", Txt(inf, "cOrgao"));
            if (evs.Count == 0 || evs.Count > 20) return Ret("retEnvEvento", p, cab + Stat(215));
            return Ret("retEnvEvento", p, cab + Stat(128) + string.Concat(evs.Select(RetEvento).ToList()));
        }

        // one event: signature, key, document state, duplicates; registered with nProt when accepted
        static string RetEvento(XmlElement ev)
        {
            var inf = Filho(ev, "infEvento");
            string ch = Txt(inf, "chNFe"), tp = Txt(inf, "tpEvento"), seq = Txt(inf, "nSeqEvento"), org = Txt(inf, "cOrgao"), dig;
            Nota n = null;
            int c = Assinatura(ev, inf.GetAttribute("Id"), out dig);
            if (c == -1) c = 215;
            else if (c == 0)
                c = !ChaveValida(ch) ? 236 : !Notas.TryGetValue(ch, out n) ? 494 : n.Cancelada ? 218 : n.Registrados.Contains(tp + "/" + seq) ? 573
                    : (tp == "110111" || tp == "110112") && Txt(Filho(inf, "detEvento"), "nProt") != n.NProt ? 222 : 135;
            string nProt = c == 135 ? Numero("1" + P(org, 2) + Ano, 15) : null, dh = Agora();
            string ret = "<retEvento versao=\"" + ev.GetAttribute("versao") + "\"><infEvento>" + T("tpAmb", Txt(inf, "tpAmb")) + T("verAplic", VerAplic)
                + T("cOrgao", org) + Stat(c) + T("chNFe", ch) + T("tpEvento", tp) + T("xEvento", Txt(inf, "descEvento")) + T("nSeqEvento", seq)
                + T("dhRegEvento", dh) + T("nProt", nProt) + "</infEvento></retEvento>";
            if (c == 135)
            {
                n.Registrados.Add(tp + "/" + seq);
                if (tp == "110111" || tp == "110112") n.Cancelada = true;
                int conf = Array.IndexOf(new[] { "", "210200", "210220", "210240", "210210" }, tp);
                if (conf > 0) n.SitConf = conf;
                string proc = "<procEventoNFe versao=\"" + ev.GetAttribute("versao") + "\" xmlns=\"" + Ns + "\">" + ev.OuterXml + ret + "</procEventoNFe>";
                n.Eventos.Add(proc);
                var quem = new HashSet<string>(n.Interessados) { Txt(inf, "CNPJ") ?? Txt(inf, "CPF") };
                Dfes.Add(new Dfe { Nota = n, Evento = inf, Schema = "procEventoNFe_v" + ev.GetAttribute("versao") + ".xsd", Xml = proc, DhReg = dh, Interessados = quem });
            }
            return ret;
        }

        // ConsCad: the taxpayers of cadastro.xml with that UF and CNPJ, CPF or IE; a state's own host
        // (not SVRS) answers only for its UF
        public static string Cadastro(XmlElement p)
        {
            var inf = Filho(p, "infCons");
            string uf = Txt(inf, "UF"), campo = new[] { "CNPJ", "CPF", "IE" }.FirstOrDefault(f => Txt(inf, f) != null) ?? "CNPJ", doc = Txt(inf, campo);
            bool outraUF = CodUFHost() != null && !Host.Contains(".svrs.") && CodUFHost() != CodUF(uf);
            var achados = Cadastros.Value.Where(e => !outraUF && Txt(e, "UF") == uf && Txt(e, campo) == doc).ToList();
            int c = outraUF ? 265 : achados.Count == 1 ? 111 : achados.Count > 1 ? 112 : campo == "CNPJ" ? 259 : campo == "CPF" ? 264 : 261;
            return Ret("retConsCad", p, "<infCons>" + T("verAplic", VerAplic) + Stat(c) + T("UF", uf) + T(campo, doc) + T("dhCons", Agora())
                + T("cUF", CodUF(uf))
                + string.Concat(achados.Select(e => e.OuterXml)) + "</infCons>");
        }

        // distDFeInt: the documents and events of that CNPJ/CPF in NSU order, each gzip+Base64 in docZip
        public static string Distribuicao(XmlElement p)
        {
            // Every interested CNPJ/CPF, the recipient included, receives the full procNFe and
            // procEventoNFe at once. The real service gives the recipient only a resNFe summary
            // until the recipient has manifested on the NF-e.
            string quem = Txt(p, "CNPJ") ?? Txt(p, "CPF"), ult = Txt(p, "ultNSU"), nsu = Txt(p, "NSU"), ch = Txt(p, "chNFe");
            var meus = Dfes.Select((d, i) => new { d, nsu = i + 1L }).Where(x => x.d.Interessados.Contains(quem)).ToList();
            var lista = (ult != null ? meus.Where(x => x.nsu > long.Parse(ult)).Take(50)
                : nsu != null ? meus.Where(x => x.nsu == long.Parse(nsu)) : meus.Where(x => x.d.Nota.Chave == ch)).ToList();
            return Ret("retDistDFeInt", p, T("tpAmb", Txt(p, "tpAmb")) + T("verAplicativo", VerAplic) + Stat(lista.Count > 0 ? 138 : 137) + T("dhResp", Agora())
                + T("ultNSU", P(lista.Count > 0 ? lista.Last().nsu.ToString() : ult ?? "0", 15)) + T("maxNSU", P(meus.Count > 0 ? meus.Last().nsu.ToString() : "0", 15))
                + (lista.Count == 0 ? "" : "<loteDistDFeInt>" + string.Concat(lista.Select(x =>
                    "<docZip NSU=\"" + P(x.nsu.ToString(), 15) + "\" schema=\"" + x.d.Schema + "\">" + GzipBase64(x.d.Xml) + "</docZip>")) + "</loteDistDFeInt>"));
        }

        // consNFeDest: summaries of the NF-e addressed to that CNPJ and of their cancellations and CC-e
        public static string Destinadas(XmlElement p)
        {
            string cnpj = Txt(p, "CNPJ"), indNFe = Txt(p, "indNFe"), indEmi = Txt(p, "indEmi");
            long ult = long.Parse(Txt(p, "ultNSU") ?? "0");
            var todos = Dfes.Select((d, i) => new { d, nsu = i + 1L, r = Resumo(d, i + 1L) })
                .Where(x => x.nsu > ult && x.r != "" && x.d.Nota.Dest == cnpj && (indNFe != "1" || x.d.Nota.SitConf != 1) && (indNFe != "2" || x.d.Nota.SitConf == 0)
                    && (indEmi != "1" || (Txt(Filho(x.d.Nota.Inf, "emit"), "CNPJ") ?? "").Substring(0, 8) != cnpj.Substring(0, 8))).ToList();
            var lista = todos.Take(50).ToList();
            return Ret("retConsNFeDest", p, T("tpAmb", Txt(p, "tpAmb")) + T("verAplic", VerAplic) + Stat(lista.Count > 0 ? 138 : 137) + T("dhResp", Agora())
                + T("indCont", todos.Count > 50 ? "1" : "0") + T("ultNSU", lista.Count > 0 ? lista.Last().nsu.ToString() : ult.ToString()) + string.Concat(lista.Select(x => x.r)));
        }

        static string Resumo(Dfe d, long nsu)
        {
            var n = d.Nota;
            XmlElement ide = Filho(n.Inf, "ide"), emit = Filho(n.Inf, "emit");
            string tp = Txt(d.Evento, "tpEvento"), a = " NSU=\"" + nsu + "\">";
            string res = T("chNFe", n.Chave) + T("CNPJ", Txt(emit, "CNPJ")) + T("CPF", Txt(emit, "CPF")) + T("xNome", Txt(emit, "xNome")) + T("IE", Txt(emit, "IE"))
                + T("dEmi", (Txt(ide, "dhEmi") ?? Txt(ide, "dEmi")).Substring(0, 10)) + T("tpNF", Txt(ide, "tpNF")) + T("vNF", Txt(n.Inf, "vNF"))
                + T("digVal", n.DigVal) + T("dhRecbto", n.DhRecbto) + T("cSitNFe", n.Cancelada ? "3" : "1") + T("cSitConf", n.SitConf.ToString());
            if (d.Evento == null) return "<ret><resNFe" + a + res + "</resNFe></ret>";
            if (tp == "110111") return "<ret><resCanc" + a + res + "</resCanc></ret>";
            if (tp == "110110")
                return "<ret><resCCe" + a + T("chNFe", n.Chave) + T("dhEvento", Txt(d.Evento, "dhEvento")) + T("tpEvento", tp) + T("nSeqEvento", Txt(d.Evento, "nSeqEvento"))
                    + T("descEvento", Txt(d.Evento, "descEvento")) + T("xCorrecao", Txt(d.Evento, "xCorrecao")) + T("tpNF", Txt(ide, "tpNF")) + T("dhRecbto", d.DhReg) + "</resCCe></ret>";
            return "";
        }

        // downloadNFe: the full NF-e for its recipient, once the recipient confirmed it or declared awareness
        public static string Download(XmlElement p)
        {
            string cnpj = Txt(p, "CNPJ");
            var rets = Filhos(p, "chNFe").Select(e =>
            {
                Nota n;
                int c = !Notas.TryGetValue(e.InnerText, out n) ? 217 : n.Dest != cnpj ? 640 : n.SitConf != 1 && n.SitConf != 4 ? 633 : 140;
                return "<retNFe>" + T("chNFe", e.InnerText) + Stat(c) + (c == 140 ? "<procNFe schema=\"procNFe_v" + n.Versao + ".xsd\">" + n.Proc + "</procNFe>" : "") + "</retNFe>";
            });
            return Ret("retDownloadNFe", p, T("tpAmb", Txt(p, "tpAmb")) + T("verAplic", VerAplic) + Stat(139) + T("dhResp", Agora()) + string.Concat(rets));
        }

        // envDPEC / envEPEC: registers the summaries (infDPEC/infEPEC, signed) under a registration number
        public static string Dpec(XmlElement p)
        {
            var inf = p.ChildNodes.OfType<XmlElement>().First(e => e.LocalName.StartsWith("inf"));
            var chaves = Filhos(inf, "resNFe").Select(r => Txt(r, "chNFe")).ToList();
            string dig;
            int c = Assinatura(p, inf.GetAttribute("Id"), out dig);
            if (c == -1 || c == 0 && chaves.Count == 0) c = 215;
            else if (c == 0) c = chaves.All(ChaveValida) ? 124 : 236;
            string nReg = c == 124 ? Numero("9" + Ano, 15) : null;
            string ret = "<retDPEC versao=\"" + p.GetAttribute("versao") + "\"><infDPECReg>" + T("tpAmb", Txt(inf, "tpAmb")) + T("verAplic", VerAplic) + Stat(c)
                + T("dhRegDPEC", Agora()) + T("nRegDPEC", nReg) + string.Concat(chaves.Select(ch => T("chNFe", ch))) + "</infDPECReg></retDPEC>";
            if (nReg != null) Dpecs[nReg] = new RegDpec { Ret = ret, Chaves = chaves };
            return ret.Insert(ret.IndexOf('>'), " xmlns=\"" + Ns + "\"");
        }

        public static string ConsultaDpec(XmlElement p)
        {
            string nReg = Txt(p, "nRegDPEC"), ch = Txt(p, "chNFe");
            RegDpec d = null;
            if (nReg != null) Dpecs.TryGetValue(nReg, out d);
            else d = Dpecs.Values.FirstOrDefault(x => x.Chaves.Contains(ch));
            return Ret("retConsDPEC", p, T("tpAmb", Txt(p, "tpAmb")) + T("verAplic", VerAplic) + Stat(d != null ? 125 : nReg != null ? 126 : 127) + d?.Ret);
        }
    }
}
