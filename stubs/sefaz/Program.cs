// Stand-in for the SEFAZ web services (NF-e/NFC-e, CT-e, MDF-e, NFS-e, GTIN) for local runs.
// HTTPS on 127.0.0.1:443 (TLS 1.2, client certificate required), a small HTTP/1.1 server, SOAP 1.1
// and 1.2 envelopes. The payload is the first child (or the text) of the body's *DadosMsg element;
// it is dispatched on its root element's local name, and the reply goes back in the request's SOAP
// version inside the result element each family's clients read (see Resposta).
// Usage: mono sefaz.exe [server.pfx]   (default: stubs/.work/server.pfx of the repo, password "sefaz")
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace sefaz
{
    /// <summary>
    /// Accepts TLS connections on the loopback address and reads HTTP/1.1 requests one after
    /// another on each connection, each connection on its own background thread. For each request
    /// it unwraps the SOAP payload, hands it to the handler registered for its root element name,
    /// and wraps the result in a SOAP envelope of the request's version. Handlers run one at a time
    /// under Trava because Util.Cabec and Util.Host are shared static state, set just before each
    /// call. An unparsable body, an unknown message or a handler exception becomes a SOAP Fault
    /// with status 500.
    /// </summary>
    static class Program
    {
        const string Soap11 = "http://schemas.xmlsoap.org/soap/envelope/", Soap12 = "http://www.w3.org/2003/05/soap-envelope";

        // payload root element -> handler (returns the result element)
        static readonly Dictionary<string, Func<XmlElement, string>> Servicos = new Dictionary<string, Func<XmlElement, string>>
        {
            { "consStatServ", Nfe.Status }, { "enviNFe", Nfe.Autoriza }, { "consReciNFe", Nfe.Recibo },
            { "consSitNFe", Nfe.Situacao }, { "inutNFe", Nfe.Inutiliza }, { "cancNFe", Nfe.Cancela },
            { "envEvento", Nfe.Evento }, { "ConsCad", Nfe.Cadastro }, { "distDFeInt", Nfe.Distribuicao },
            { "consNFeDest", Nfe.Destinadas }, { "downloadNFe", Nfe.Download },
            { "envDPEC", Nfe.Dpec }, { "envEPEC", Nfe.Dpec }, { "consDPEC", Nfe.ConsultaDpec },
            { "consStatServCte", Cte.Status }, { "consStatServCTe", Cte.Status }, { "CTe", Cte.Recebe }, { "CTeOS", Cte.Recebe }, { "GTVe", Cte.Recebe },
            { "consSitCTe", Cte.Situacao }, { "eventoCTe", Cte.Evento },
            { "consStatServMDFe", Mdfe.Status }, { "MDFe", Mdfe.Recebe },
            { "EnviarLoteRpsSincronoEnvio", Nfse.Recepciona }, { "ConsultarLoteRpsEnvio", Nfse.ConsultaLote }, { "CancelarNfseEnvio", Nfse.Cancela },
            { "consGTIN", Gtin.Consulta },
        };
        static readonly object Trava = new object();

        static void Main(string[] args)
        {
            string pfx = args.Length > 0 ? args[0] : Procura("stubs/.work/server.pfx");
            var cert = new X509Certificate2(pfx, "sefaz");
            var escuta = new TcpListener(IPAddress.Loopback, 443);
            escuta.Start();
            Console.WriteLine("sefaz: https://127.0.0.1:443 com " + pfx);
            while (true)
            {
                var cli = escuta.AcceptTcpClient();
                new Thread(() => Atende(cli, cert)) { IsBackground = true }.Start();
            }
        }

        // rel under the current folder or one of its parents, or under the program's folder's parents
        static string Procura(string rel)
        {
            foreach (var ini in new[] { Environment.CurrentDirectory, AppDomain.CurrentDomain.BaseDirectory })
                for (var d = new DirectoryInfo(ini); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, rel))) return Path.Combine(d.FullName, rel);
            return rel;
        }

        static void Atende(TcpClient cli, X509Certificate2 cert)
        {
            using (cli)
            using (var ssl = new SslStream(cli.GetStream(), false, (s, c, ch, e) => c != null))
            {
                try
                {
                    // Any client certificate is accepted as long as one is presented, since its
                    // issuer and chain are not checked, whereas the SEFAZ services require an
                    // ICP-Brasil certificate.
                    ssl.AuthenticateAsServer(cert, true, SslProtocols.Tls12, false);
                    if (ssl.RemoteCertificate == null) throw new AuthenticationException("sem certificado do cliente");
                }
                catch (Exception e)
                {
                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " conexao recusada: " + e.Message);
                    return;
                }
                try
                {
                    var ent = new BufferedStream(ssl);
                    while (Requisicao(ent, ssl)) { }
                }
                catch (Exception e) when (!(e is IOException))
                {
                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " conexao encerrada: " + e.Message);
                }
                catch (IOException) { }
            }
        }

        // one HTTP/1.1 request and its reply; false when the connection ends
        static bool Requisicao(Stream ent, Stream sai)
        {
            string linha = Linha(ent);
            if (string.IsNullOrEmpty(linha)) return false;
            var cab = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (string l; !string.IsNullOrEmpty(l = Linha(ent));)
            {
                int p = l.IndexOf(':');
                if (p > 0) cab[l.Substring(0, p).Trim()] = l.Substring(p + 1).Trim();
            }
            if (Cab(cab, "Expect").Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                Envia(sai, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            var corpo = new MemoryStream();
            if (Cab(cab, "Transfer-Encoding").ToLowerInvariant().Contains("chunked"))
            {
                for (int n; (n = Convert.ToInt32(Linha(ent).Split(';')[0].Trim(), 16)) > 0; Linha(ent)) Copia(ent, corpo, n);
                while (!string.IsNullOrEmpty(Linha(ent))) { }
            }
            else if (Cab(cab, "Content-Length") != "") Copia(ent, corpo, int.Parse(Cab(cab, "Content-Length")));

            var req = linha.Split(' ');
            int status = 405;
            string tipo = "text/plain", resp = "POST only";
            // Only POST is served and other methods get 405; the path is only logged, not routed,
            // so one address answers every service that the real authorities expose at separate
            // URLs.
            if (req[0] == "POST") Soap(req[1], cab, corpo.ToArray(), out status, out tipo, out resp);
            bool fecha = Cab(cab, "Connection").Equals("close", StringComparison.OrdinalIgnoreCase) || req.Last() == "HTTP/1.0";
            var b = Encoding.UTF8.GetBytes(resp);
            var h = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : status == 500 ? " Internal Server Error" : " Method Not Allowed")
                + "\r\nContent-Type: " + tipo + "\r\nContent-Length: " + b.Length + (fecha ? "\r\nConnection: close" : "") + "\r\n\r\n");
            Envia(sai, h.Concat(b).ToArray());
            return !fecha;
        }

        static string Cab(Dictionary<string, string> cab, string nome)
        {
            string v;
            return cab.TryGetValue(nome, out v) ? v : "";
        }

        static string Linha(Stream s)
        {
            var b = new List<byte>();
            for (int c; (c = s.ReadByte()) != '\n';)
            {
                if (c < 0) return b.Count == 0 ? null : Encoding.ASCII.GetString(b.ToArray());
                if (c != '\r') b.Add((byte)c);
            }
            return Encoding.ASCII.GetString(b.ToArray());
        }

        static void Copia(Stream de, Stream para, int n)
        {
            var buf = new byte[8192];
            for (int r; n > 0; n -= r)
            {
                if ((r = de.Read(buf, 0, Math.Min(n, buf.Length))) <= 0) throw new IOException("corpo incompleto");
                para.Write(buf, 0, r);
            }
        }

        static void Envia(Stream s, byte[] b)
        {
            s.Write(b, 0, b.Length);
            s.Flush();
        }

        // SOAP envelope in, SOAP envelope out (a Fault with status 500 when the call cannot be served)
        static void Soap(string caminho, Dictionary<string, string> cab, byte[] corpo, out int status, out string tipo, out string resp)
        {
            string envNs = Cab(cab, "Content-Type").Contains("text/xml") ? Soap11 : Soap12, raiz = "?", wsa = null, msgId = null, corpoResp, log;
            string acao = Cab(cab, "SOAPAction").Trim('"');
            var m = Regex.Match(Cab(cab, "Content-Type"), "action=\"?([^\";]*)");
            if (acao == "" && m.Success) acao = m.Groups[1].Value;
            try
            {
                var doc = new XmlDocument { PreserveWhitespace = true };
                doc.Load(new MemoryStream(corpo));
                envNs = doc.DocumentElement.NamespaceURI;
                if (envNs != Soap11 && envNs != Soap12) throw new Exception("nao e um envelope SOAP: " + envNs);
                var body = Util.Filho(doc.DocumentElement, "Body");
                var header = Util.Filho(doc.DocumentElement, "Header");
                var wsaAcao = Util.Filho(header, "Action");
                if (wsaAcao != null)
                {
                    wsa = wsaAcao.NamespaceURI;
                    acao = wsaAcao.InnerText.Trim();
                    msgId = Util.Txt(header, "MessageID");
                }
                var dados = body?.GetElementsByTagName("*").Cast<XmlElement>().FirstOrDefault(e => e.LocalName.EndsWith("DadosMsg"));
                if (dados == null) throw new Exception("corpo sem elemento *DadosMsg");
                var payload = dados.ChildNodes.OfType<XmlElement>().FirstOrDefault();
                // escaped XML text is answered as escaped text; gzip+Base64 text (MDF-e) as XML
                bool texto = payload == null && dados.InnerText.Trim().StartsWith("<");
                if (payload == null) payload = Util.Carrega(dados.InnerText.Trim());
                raiz = payload.LocalName;
                Func<XmlElement, string> f;
                if (!Servicos.TryGetValue(raiz, out f)) throw new Exception("mensagem nao atendida: " + raiz);
                string ret;
                lock (Trava)
                {
                    Util.Cabec = header;
                    Util.Host = Cab(cab, "Host").Split(':')[0];
                    ret = f(payload);
                }
                corpoResp = Resposta(dados, dados.ParentNode != body, acao, texto ? Util.Esc(ret) : ret);
                status = 200;
                log = string.Join("/", Regex.Matches(ret, "<(cStat|Codigo)>([^<]*)<").Cast<Match>().Select(x => x.Groups[2].Value));
                if (log == "") log = "ok";
            }
            catch (Exception e)
            {
                status = 500;
                log = "falha: " + e.Message;
                corpoResp = envNs == Soap11
                    ? "<s:Fault><faultcode>s:Server</faultcode><faultstring>" + Util.Esc(e.Message) + "</faultstring></s:Fault>"
                    : "<s:Fault><s:Code><s:Value>s:Receiver</s:Value></s:Code><s:Reason><s:Text xml:lang=\"pt-BR\">" + Util.Esc(e.Message) + "</s:Text></s:Reason></s:Fault>";
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + caminho + " " + raiz + " -> " + log);
            tipo = (envNs == Soap11 ? "text/xml" : "application/soap+xml") + "; charset=utf-8";
            var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><s:Envelope xmlns:s=\"" + envNs + "\"");
            if (wsa != null)
                sb.Append(" xmlns:a=\"" + wsa + "\"><s:Header><a:Action s:mustUnderstand=\"1\">" + Util.Esc(acao + "Response") + "</a:Action>"
                    + (msgId != null ? "<a:RelatesTo>" + Util.Esc(msgId) + "</a:RelatesTo>" : "") + "</s:Header");
            resp = sb.Append("><s:Body>" + corpoResp + "</s:Body></s:Envelope>").ToString();
        }

        // the reply body in the request wrapper's namespace: nfeResultMsg for NF-e, nfeConsultaGTINResult for
        // GTIN, outputXML for ABRASF, <operation>Result for CT-e and MDF-e; a request wrapped in an operation
        // element gets <operation>Response around it
        static string Resposta(XmlElement dados, bool embrulhado, string acao, string ret)
        {
            string ns = dados.NamespaceURI, op = acao.Substring(acao.LastIndexOf('/') + 1), nome = op + "Result";
            if (op == "ccgConsGTIN")
            {
                ns = acao.Substring(0, acao.LastIndexOf('/'));
                nome = "nfeConsultaGTINResult";
                embrulhado = false;
            }
            else if (ns.Contains("/nfe/wsdl/")) nome = "nfeResultMsg";
            else if (ns == "http://nfse.abrasf.org.br") nome = "outputXML";
            string r = "<" + nome + " xmlns=\"" + ns + "\">" + ret + "</" + nome + ">";
            if (!embrulhado) return r;
            var pai = (XmlElement)dados.ParentNode;
            return "<" + pai.LocalName + "Response xmlns=\"" + pai.NamespaceURI + "\">" + r + "</" + pai.LocalName + "Response>";
        }
    }

    // helpers shared by the services
    static class Util
    {
        /// <summary>
        /// A fixed application version is reported in verAplic of every reply, where a real
        /// authority reports its own.
        /// </summary>
        public const string VerAplic = "SEFAZ-STANDIN-1.0";
        static long seq;
        public static XmlElement Cabec; // SOAP header of the call being served
        public static string Host;      // its Host header

        // UF code of the authority by its host name (xxx.sp.gov.br -> 35), when the message has none
        public static string CodUFHost() => CodUF(Regex.Match(Host ?? "", @"\.([a-z]{2})\.gov\.br").Groups[1].Value.ToUpperInvariant());

        // text of the first descendant element with that local name, or null
        public static string Txt(XmlElement e, string nome) =>
            e?.GetElementsByTagName("*").Cast<XmlElement>().FirstOrDefault(x => x.LocalName == nome)?.InnerText;

        public static XmlElement Filho(XmlNode e, string nome) => e?.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == nome);

        public static List<XmlElement> Filhos(XmlNode e, string nome) => e.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == nome).ToList();

        // the 'nome' children of the root of a data file beside the program, read once
        public static Lazy<List<XmlElement>> Dados(string arquivo, string nome) => new Lazy<List<XmlElement>>(() =>
        {
            var d = new XmlDocument();
            d.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, arquivo));
            return Filhos(d.DocumentElement, nome);
        });

        // <nome>valor</nome>, nothing when valor is null
        public static string T(string nome, string valor) => valor == null ? "" : "<" + nome + ">" + Esc(valor) + "</" + nome + ">";

        public static string Esc(string s) => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

        // IBGE code of a UF
        public static string CodUF(string uf)
        {
            const string t = "RO11AC12AM13RR14PA15AP16TO17MA21PI22CE23RN24PB25PE26AL27SE28BA29MG31ES32RJ33SP35PR41SC42RS43MS50MT51GO52DF53";
            int i = uf?.Length == 2 ? t.IndexOf(uf) : -1;
            return i >= 0 && i % 4 == 0 ? t.Substring(i + 2, 2) : null;
        }

        // Brasilia time, as the authorities answer
        public static string Agora() => DateTime.UtcNow.AddHours(-3).ToString("yyyy-MM-dd'T'HH:mm:ss") + "-03:00";

        // a fresh number of 'tamanho' digits starting with prefixo (protocol, receipt, registration numbers)
        public static string Numero(string prefixo, int tamanho) =>
            prefixo + Interlocked.Increment(ref seq).ToString().PadLeft(tamanho - prefixo.Length, '0');

        public static string P(string s, int n) => (s ?? "").PadLeft(n, '0');

        public static string Ano => DateTime.Now.ToString("yy");

        // the access key made of the document's own fields (number and code fields named by the model)
        public static string ChaveDe(XmlElement inf, string numero, string codigo)
        {
            XmlElement ide = Filho(inf, "ide"), emit = Filho(inf, "emit");
            string dh = Txt(ide, "dhEmi") ?? Txt(ide, "dEmi") ?? "", tp = Txt(ide, "tpEmis");
            return dh.Length < 7 ? "" : Txt(ide, "cUF") + dh.Substring(2, 2) + dh.Substring(5, 2) + (Txt(emit, "CNPJ") ?? "000" + Txt(emit, "CPF"))
                + P(Txt(ide, "mod"), 2) + P(Txt(ide, "serie"), 3) + P(Txt(ide, numero), 9) + tp + P(Txt(ide, codigo), tp == null ? 9 : 8) + Txt(ide, "cDV");
        }

        // 44-digit access key whose last digit is the mod-11 check digit of the first 43
        public static bool ChaveValida(string ch)
        {
            if (ch == null || ch.Length != 44 || !ch.All(char.IsDigit)) return false;
            int s = 0;
            for (int i = 42, p = 2; i >= 0; i--, p = p == 9 ? 2 : p + 1) s += (ch[i] - '0') * p;
            int dv = 11 - s % 11;
            return (dv >= 10 ? 0 : dv) == ch[43] - '0';
        }

        // checks the XML signature inside doc over the element with Id 'id', with the certificate of
        // its KeyInfo: 0 = valid, -1 = no signature, 290 = no usable certificate, 297 = signature differs
        public static int Assinatura(XmlElement doc, string id, out string digVal)
        {
            digVal = null;
            var d = new XmlDocument { PreserveWhitespace = true };
            d.LoadXml(doc.OuterXml);
            var sig = d.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == "Signature" && x.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
            if (sig == null) return -1;
            try
            {
                var sx = new SignedXml(d);
                sx.LoadXml(sig);
                var cert = sx.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(k => k.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
                if (cert == null) return 290;
                // Only the signature value is verified against the certificate taken from KeyInfo
                // (verifySignatureOnly is true), so that certificate's validity and chain play no
                // part in the result.
                if (sx.SignedInfo.References.Count != 1 || ((Reference)sx.SignedInfo.References[0]).Uri != "#" + id || !sx.CheckSignature(cert, true)) return 297;
                digVal = Txt(sig, "DigestValue");
                return 0;
            }
            catch (System.Security.Cryptography.CryptographicException) { return 297; }
        }

        // a payload that came as text: escaped XML, or gzip+Base64 XML
        public static XmlElement Carrega(string texto)
        {
            if (!texto.StartsWith("<"))
                using (var z = new GZipStream(new MemoryStream(Convert.FromBase64String(texto)), CompressionMode.Decompress))
                using (var r = new StreamReader(z, Encoding.UTF8))
                    texto = r.ReadToEnd();
            var d = new XmlDocument { PreserveWhitespace = true };
            d.LoadXml(texto.Trim());
            return d.DocumentElement;
        }

        public static string GzipBase64(string xml)
        {
            var ms = new MemoryStream();
            using (var z = new GZipStream(ms, CompressionMode.Compress))
            {
                var b = Encoding.UTF8.GetBytes(xml);
                z.Write(b, 0, b.Length);
            }
            return Convert.ToBase64String(ms.ToArray());
        }
    }
}
