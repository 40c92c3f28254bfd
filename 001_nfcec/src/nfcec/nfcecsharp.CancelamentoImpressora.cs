/*
 * Wraps fiscal-document services and printer calls behind public methods that return strings or
 * booleans: DPEC status queries, cancellation in two formats, access-key generation with a
 * modulo-11 check digit, assembly of the nfeProc distribution file, printer and drawer commands, a
 * license check and mail sending. Settings come from the registry key named by chvprm and from
 * nfec.util.ParametroConfig. Files live under PathPrincipal\nfce, or under Application.StartupPath
 * when that value is empty. Generated requests go in arquivos, signed copies in assinado,
 * web-service answers in retornos and final files in procNFe. DPECConsulta writes the -sit.xml
 * answer that DistribuicaoNFe later reads, and it calls DistribuicaoNFe itself for some status
 * codes.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using Microsoft.Win32;

namespace nfcec
{
    public partial class nfcecsharp : Infecsharp
    {		              
	/// <summary>
	/// Sends a consDPEC query built from either an access key or a DPEC registration number. It
	/// saves the raw answer under retornos, and returns "cStat-xMotivo dhRecbto#nProt" built from
	/// that answer. When nfec.util.Autentica fails, it returns "Falha na consulta." without
	/// contacting the service.
	/// </summary>
	public string DPECConsulta(string chaveRegDPEC)
        {         
            if (nfec.util.Autentica())
            {
                // The service URL, trace flag, environment and certificate serial are read from
                // configuration. The environment defaults to "2" and goes into tpAmb unchanged.
                string pathServico = nfec.util.ParametroConfig("NfeConsultaDPEC", "");
                string trc = nfec.util.ParametroConfig("AtivaTrace", "");
                string amb = nfec.util.ParametroConfig("Ambiente", "2");
                string serie = nfec.util.ParametroConfig("NoSerieCertificado", "");
                bool ativaTrace = false; if (trc == "1") ativaTrace = true;
                // This key stays open until the answer file has been written, because its
                // PathPrincipal value picks the folder for that file.
                Microsoft.Win32.RegistryKey chave = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvprm, true);


                nfec.Certificado cert = new nfec.Certificado();
                nfec.servicoConsultaDPEC.SCEConsultaRFB ws = new nfec.servicoConsultaDPEC.SCEConsultaRFB();
                nfec.servicoConsultaDPEC.sceCabecMsg cab = new nfec.servicoConsultaDPEC.sceCabecMsg();
                // The same version string fills both the SOAP header and the versao attribute of
                // consDPEC further down.
                cab.versaoDados = "1.01";
                ws.sceCabecMsgValue = cab;
                ws.Url = pathServico;

                //proxy
                Microsoft.Win32.RegistryKey chave_proxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvprm + "\\proxy");
                string proxyUri = "http://" + chave_proxy.GetValue("Host").ToString() + ":" + chave_proxy.GetValue("Porta").ToString();
                string user = chave_proxy.GetValue("Usuario").ToString();
                string password = chave_proxy.GetValue("Senha").ToString();
                chave_proxy.Close();
                if (proxyUri != string.Empty && user != string.Empty && password != string.Empty)
                {
                    // The trace box shows the proxy address and user but masks the password.
                    if (ativaTrace) MessageBox.Show("uri: " + proxyUri + "\r\nUsuario: " + user + "\r\nSenha: ****", "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    System.Net.WebProxy proxy = new System.Net.WebProxy();
                    Uri newUri = new Uri(proxyUri);
                    System.Net.NetworkCredential myCredentials = new System.Net.NetworkCredential(user, password);
                    proxy.Address = newUri;
                    proxy.Credentials = myCredentials;
                    ws.Proxy = proxy;
                }

                // The client certificate is chosen by the configured serial number and attached to
                // every call made through ws.
                ws.ClientCertificates.Add(cert.BuscaNroSerie(serie, false, ativaTrace));

                string xmlEntrada_sceConsultaDPEC = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                xmlEntrada_sceConsultaDPEC += "<consDPEC xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + cab.versaoDados + "\">";
                xmlEntrada_sceConsultaDPEC += "<tpAmb>" + amb + "</tpAmb><verAplic>6.6.5</verAplic>";
                // The argument's length decides which tag is sent. A value longer than 15
                // characters goes as chNFe, anything up to 15 as nRegDPEC. A 44-digit access key
                // therefore becomes chNFe.
                if (chaveRegDPEC.Length > 15) xmlEntrada_sceConsultaDPEC += "<chNFe>" + chaveRegDPEC + "</chNFe>";
                else xmlEntrada_sceConsultaDPEC += "<nRegDPEC>" + chaveRegDPEC + "</nRegDPEC>";
                xmlEntrada_sceConsultaDPEC += "</consDPEC>";

                XmlDocument docXmlEnv_sceConsultaDPEC = new XmlDocument();
                docXmlEnv_sceConsultaDPEC.LoadXml(xmlEntrada_sceConsultaDPEC);
                if (ativaTrace) MessageBox.Show(docXmlEnv_sceConsultaDPEC.DocumentElement.InnerXml, "Envio de Msg - DPECConsulta - " + vr);
                // The request goes as the consDPEC element itself, without the XML declaration,
                // since only DocumentElement is passed.
                XmlNode ret_sceConsultaDPEC = ws.sceConsultaDPEC(docXmlEnv_sceConsultaDPEC.DocumentElement);
                if (ativaTrace) MessageBox.Show(ret_sceConsultaDPEC.InnerXml, "Retorno de Msg - DPECConsulta - " + vr);

                ws.Dispose();

                System.IO.StreamWriter sw;
                // The answer is saved as <argument>-sit.xml inside a retConSitDPEC wrapper.
                // DistribuicaoNFe, called below for some status codes, loads this same file, so
                // the write must happen before that call.
                sw = new System.IO.StreamWriter((chave.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : chave.GetValue("PathPrincipal").ToString()) + "\\nfce\\retornos\\" + chaveRegDPEC + "-sit.xml");

                sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?><retConSitDPEC>" + ret_sceConsultaDPEC.InnerXml + "</retConSitDPEC>");
                sw.Close();
                chave.Close();

                string xmlRetorno_sceConsultaDPEC = ret_sceConsultaDPEC.InnerXml == string.Empty ? ret_sceConsultaDPEC.InnerText : ret_sceConsultaDPEC.InnerXml;
                // The ns4 prefix is removed so the plain tag names used by RetornaValorTag match.
                xmlRetorno_sceConsultaDPEC = xmlRetorno_sceConsultaDPEC.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
                int ii = xmlRetorno_sceConsultaDPEC.IndexOf("<cStat>101</cStat>");
                // When the text holds a <cStat>101</cStat> anywhere after its first character,
                // everything before it is dropped, so nProt, xMotivo and dhRecbto are read from
                // that point on.
                if (ii > 0) xmlRetorno_sceConsultaDPEC = xmlRetorno_sceConsultaDPEC.Substring(ii);
                var nProt_sceConsultaDPEC = RetornaValorTag(xmlRetorno_sceConsultaDPEC, "nProt").Trim();
                // Builds "xMotivo dhRecbto" and adds "#nProt" only when a protocol number was
                // found. For example, a motive M, receipt time T and protocol P give "M T#P". A
                // namespaced xMotivo opening tag left in the value is stripped.
                xmlRetorno_sceConsultaDPEC = (RetornaValorTag(xmlRetorno_sceConsultaDPEC, "xMotivo") + " " + RetornaValorTag(xmlRetorno_sceConsultaDPEC, "dhRecbto")).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Trim() + (nProt_sceConsultaDPEC == string.Empty ? string.Empty : "#" + nProt_sceConsultaDPEC);
                // cStat is read from the untouched InnerXml, not from the trimmed text, so it
                // reflects the first cStat in the answer.
                var cStat_sceConsultaDPEC = RetornaValorTag(ret_sceConsultaDPEC.InnerXml, "cStat").Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
                // For cStat 126 or 127 the distribution file is built from the -sit.xml just
                // saved. Any exception there only shows a message box; the query result is still
                // returned.
                if (cStat_sceConsultaDPEC == "126" || cStat_sceConsultaDPEC == "127"  )
                {
                    try
                    {
                        DistribuicaoNFe(chaveRegDPEC);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.Message, "chaveRegDPEC - " + vr);
                    }
                }
                if (cStat_sceConsultaDPEC != string.Empty) cStat_sceConsultaDPEC += "-";

                // With cStat "127" and message "M T#P" the result is "127-M T#P". When the
                // composed message is empty, the answer's plain InnerText is returned instead.
                return xmlRetorno_sceConsultaDPEC == string.Empty ? ret_sceConsultaDPEC.InnerText : cStat_sceConsultaDPEC + xmlRetorno_sceConsultaDPEC;
            }
            else return "Falha na consulta.";
        }
		
	/// <summary>
	/// Builds a cancNFe request, signs its infCanc element and sends the signed copy through
	/// nfec.util.NfeCancelamento. It returns that call's answer, "Erro 92" on any exception, or a
	/// license-failure string when Autentica fails.
	/// </summary>
	public string NfeCancelamento(string chNFe, string nProt, string xJust)
        {
            if (!nfec.util.Autentica()) return "<falha ao validar licença>";

            RegistryKey chave = Registry.CurrentUser.OpenSubKey(chvprm, true);
            // The unsigned request is written to arquivos\<chNFe>-ped-can.xml. The same name is
            // used by NfeCancelamentoEvento, so the two overwrite each other's file.
            string path = (chave.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : chave.GetValue("PathPrincipal").ToString()) + "\\nfce\\arquivos\\" + chNFe + "-ped-can.xml";
            string retorno = string.Empty;
            try
            {
                System.IO.StreamWriter sw = new System.IO.StreamWriter(path, false);
                try
                {
                    sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    // The versao attribute copies VerProc from the registry, except that "1.10" is
                    // written as "1.07".
                    sw.WriteLine("<cancNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + (chave.GetValue("VerProc").ToString() == "1.10" ? "1.07" : chave.GetValue("VerProc").ToString()) + "\">");
                    sw.WriteLine("<infCanc Id=\"ID" + chNFe + "\">");
                    sw.WriteLine("<tpAmb>" + chave.GetValue("Ambiente").ToString() + "</tpAmb>");
                    sw.WriteLine("<xServ>CANCELAR</xServ>");
                    sw.WriteLine("<chNFe>" + chNFe + "</chNFe>");
                    sw.WriteLine("<nProt>" + nProt + "</nProt>");
                    // The justification is passed through LimpaTexto and then cut to at most 250
                    // characters.
                    sw.WriteLine("<xJust>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(xJust), 250) + "</xJust>");
                    sw.WriteLine("</infCanc></cancNFe>");
                }
                finally
                {
                    sw.Close();
                }
                // Signing must run after the writer is closed in the finally block above, so the
                // file is complete when AssinarArquivoXML reads it.
                AssinarArquivoXML(path, "infCanc");
                string hostWS = string.Empty;
                // A missing NfeCancelamento registry value leaves hostWS empty instead of aborting
                // the cancellation.
                try { hostWS = chave.GetValue("NfeCancelamento").ToString().Trim(); }
                catch { hostWS = string.Empty; }
                nfec.util objWebService = new nfec.util();
                // The path passed here is assinado\<chNFe>-ped-can-assinado.xml, the signed copy
                // this method expects to exist after AssinarArquivoXML. The trace flag is true
                // only when AtivaTrace is "1".
                retorno = objWebService.NfeCancelamento(chave.GetValue("Ambiente").ToString(), chave.GetValue("NoSerieCertificado").ToString(), hostWS, (chave.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : chave.GetValue("PathPrincipal").ToString()) + "\\nfce\\arquivos\\assinado\\" + chNFe + "-ped-can-assinado.xml", (chave.GetValue("AtivaTrace").ToString() == "1"));
            }
            catch (Exception erro)
            {
                // The warning box appears only when MsgExcecao is "1", its default. The caller
                // always gets "Erro 92" either way.
                if (nfec.util.ParametroConfig("MsgExcecao", "1") == "1")
                    MessageBox.Show("Erro 92 - NFeCancelamento.\r\n" + erro.Message + "\r\n" + chNFe + "#" + nProt + "#" + xJust, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                retorno = "Erro 92"; return retorno;
            }
            finally { chave.Close(); }

            return retorno;
        }
		
	/// <summary>
	/// Builds a cancellation event and signs infEvento. It wraps the signed event in an envEvento
	/// lot and sends it through CCeRecepcao. On success it stores a procEventoNFe file under
	/// procNFe; each other stage returns its own failure string. The default tpEvento "110111"
	/// produces a plain "Cancelamento" event. "110112" produces the substitution variant, which
	/// carries chNFeRef.
	/// </summary>
	public string NfeCancelamentoEvento(string idLote, string chnfe, string seqEvento, string nProt, string xJust, string tpEvento = "110111", string chNFeRef = "")
        {
            RegistryKey chave = Registry.CurrentUser.OpenSubKey(chvprm, true);
            if (chave != null)
                chave.Close();
            if (nfec.util.Autentica())
            {
                bool ativaTrace = nfec.util.ParametroConfig("AtivaTrace", "0") == "1";
                StringBuilder arqEnvio = new StringBuilder();
                // The key is trimmed and cleaned before use, so the Id attribute, chNFe tag and
                // file names all share the same form.
                chnfe = nfec.util.LimpaTexto(chnfe.Trim());
                if (ativaTrace)
                    MessageBox.Show("Trace: NfeCancelamentoEvento\r\nidLote: " + idLote + "\r\nchnfe: " + chnfe + "\r\nseqEvento: " + seqEvento + "\r\ntpEvento: " + tpEvento + "\r\nnProt: " + nProt + "\r\nxJust: " + xJust);
                arqEnvio.Append("<evento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\">");
                // The Id joins "ID", tpEvento, the key and the sequence padded to two digits.
                // tpEvento "110111" with seqEvento "1" gives "ID110111<key>01". A non-numeric
                // seqEvento makes Convert.ToInt32 throw.
                arqEnvio.Append("<infEvento Id=\"ID" + tpEvento + chnfe + string.Format("{0:D2}", Convert.ToInt32(seqEvento)) + "\">");
                // The UF code is converted from the configured UnidadeFederada through CodUFIBGE.
                // The substitution branch below reuses it as cOrgaoAutor.
                arqEnvio.Append("<cOrgao>" + nfec.util.CodUFIBGE(nfec.util.ParametroConfig("UnidadeFederada", "XX")).ToString() + "</cOrgao>");
                arqEnvio.Append("<tpAmb>" + nfec.util.ParametroConfig("Ambiente", "") + "</tpAmb>");
                arqEnvio.Append("<CNPJ>" + nfec.util.ParametroConfig("CNPJ", "") + "</CNPJ>");
                arqEnvio.Append("<chNFe>" + chnfe + "</chNFe>");
                TimeZone fusoHorario = TimeZone.CurrentTimeZone;
                DateTime horaBrasilia = fusoHorario.ToLocalTime(DateTime.Now);
                // The offset appended to dhEvento is the configured TimeZone. When that setting is
                // absent, it is the local offset formatted by "zzz".
                string timeZone = nfec.util.ParametroConfig("TimeZone", horaBrasilia.ToString("zzz"));
                arqEnvio.Append("<dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss" + timeZone) + "</dhEvento>");
                arqEnvio.Append("<tpEvento>" + tpEvento + "</tpEvento>");
                arqEnvio.Append("<nSeqEvento>" + seqEvento + "</nSeqEvento>");
                arqEnvio.Append("<verEvento>1.00</verEvento>");
                arqEnvio.Append("<detEvento versao=\"1.00\">");
                // Only the substitution event adds author fields and verAplic, taken from
                // VersaoDLL, before nProt.
                if (tpEvento == "110112")
                {
                    arqEnvio.Append("<descEvento>Cancelamento por substituicao</descEvento>");
                    arqEnvio.Append("<cOrgaoAutor>" + nfec.util.CodUFIBGE(nfec.util.ParametroConfig("UnidadeFederada", "XX")).ToString() + "</cOrgaoAutor>");
                    arqEnvio.Append("<tpAutor>1</tpAutor>");
                    arqEnvio.Append("<verAplic>" + VersaoDLL() + "</verAplic>");
                }
                else arqEnvio.Append("<descEvento>Cancelamento</descEvento>");
                arqEnvio.Append("<nProt>" + nProt + "</nProt>");
                arqEnvio.Append("<xJust>" + nfec.util.LimpaTexto(xJust) + "</xJust>");
                if (tpEvento == "110112")
                {
                    arqEnvio.Append("<chNFeRef>" + chNFeRef + "</chNFeRef>");
                }
                arqEnvio.Append("</detEvento>");
                arqEnvio.Append("</infEvento>");
                arqEnvio.Append("</evento>");
                // PathPrincipal defaults to the application folder. The unsigned event is written
                // without an XML declaration.
                string pathPrincipal = nfec.util.ParametroConfig("PathPrincipal", Application.StartupPath);
                string pathNfe = pathPrincipal + "\\nfce\\arquivos\\" + chnfe + "-ped-can.xml";
                System.IO.StreamWriter sw = new System.IO.StreamWriter(pathNfe);
                try
                {
                    sw.Write(arqEnvio.ToString());
                }
                finally
                {
                    sw.Close();
                }
				
                nfec.util objWebService = new nfec.util();
                //assina o arquivo criado
                string retornoAssinatura = objWebService.AssinarXML(pathNfe, nfec.util.ParametroConfig("NoSerieCertificado", "xxx"), "infEvento");
                // Signing counts as successful only when "sucesso" appears after the first
                // character of AssinarXML's answer.
                if (retornoAssinatura.IndexOf("sucesso") > 0)
                {
                    //busca caminho do arquivo de retorno assinado cancelado
                    string pathArqAssinado = pathPrincipal + "\\nfce\\arquivos\\assinado\\" + chnfe + "-ped-can-assinado.xml";
                    // The signer is expected to have produced this file. If it is missing, nothing
                    // is sent.
                    if (System.IO.File.Exists(pathArqAssinado))
                    {
                        //criando nome do arquivo
                        string pathLote = pathPrincipal + "\\nfce\\arquivos\\assinado\\cancelamento\\" + chnfe + "-ped-can-assinado.xml";
                        System.Text.StringBuilder arqAssinado = new System.Text.StringBuilder();
                        System.IO.StreamReader sr = new System.IO.StreamReader(pathArqAssinado);
                        bool escreveu = true;
                        try
                        {
                            sw = new System.IO.StreamWriter(pathLote);
                            //cabeçalho idlote 999 padrao para cancelamentos
                            //https://www.nfe.fazenda.gov.br/portal/listaConteudo.aspx?tipoConteudo=l9pbo/lDo94=
                            sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            sw.WriteLine("<envEvento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                            sw.WriteLine("<idLote>999</idLote>");
                            // The signed event is copied line by line, including any XML
                            // declaration it has, into the lot between idLote and the closing
                            // envEvento. The same text is reused later in the procEventoNFe file.
                            while (!sr.EndOfStream)
                                arqAssinado.AppendLine(sr.ReadLine());
                            sw.WriteLine(arqAssinado.ToString());
                            sw.WriteLine("</envEvento>");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Falha na tentativa de escrita do arquivo de Cancelamento de NF-e.\r\nContate o administrador de sistemas.\r\n" + pathLote + "\r\n" + ex.Message, "Cancelamento NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // Any failure while writing the lot only shows a warning and clears
                            // this flag. The method then returns "Cancelamento não processado."
                            // instead of sending.
                            escreveu = false;
                        }
                        finally
                        {
                            sw.Close();
                            sr.Close();
                        }
                        // The lot is sent with the certificate serial and the NFeRecepcaoEvento
                        // URL. Success is judged by "registrado" appearing, case-insensitively,
                        // after the first character of the answer.
                        if (escreveu)
                        {
                            //enviar arquivo para SEFAZ
                            retornoAssinatura = objWebService.CCeRecepcao(nfec.util.ParametroConfig("NoSerieCertificado", "xxx"), nfec.util.ParametroConfig("NFeRecepcaoEvento", ""), pathLote, ativaTrace);
                            if (retornoAssinatura.ToLower().IndexOf("registrado") > 0) //idLote recebido com sucesso
                            { //gereciar arquivos pós sucesso, registrado e vinculado a NFe. Montando arquivo proc

                                StringBuilder arqProcCan = new StringBuilder();
                                arqProcCan.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                arqProcCan.AppendLine("<procEventoNFe versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                                arqProcCan.AppendLine(arqAssinado.ToString().Trim());
                                arqProcCan.AppendLine("<retEvento versao=\"1.00\">");

                                XmlDocument docXmlRetCan = new XmlDocument();
                                // The retEvento content is taken from retornos\ret-ped-can.xml,
                                // from the seventh child node of its root (index 6). Its nProt
                                // also feeds the returned message.
                                docXmlRetCan.Load(pathPrincipal + "\\nfce\\retornos\\ret-ped-can.xml");
                                XmlNodeList nodeRetCan = docXmlRetCan.DocumentElement.ChildNodes;
                                XmlNode nodeRetCan2 = nodeRetCan.Item(6);
                                arqProcCan.AppendLine(nodeRetCan2.InnerXml);
                                arqProcCan.AppendLine("</retEvento>");
                                arqProcCan.AppendLine("</procEventoNFe>");
                                // The folder is "20" plus the four characters after the key's two
                                // UF digits, which is where ChaveAcessoNFe places the date
                                // fragment. One folder is created per such value.
                                string path_procNfeCan = pathPrincipal + "\\nfce\\arquivos\\procNFe\\20" + chnfe.Substring(2, 4) + "\\"; //mantenio 20 para versões futuras do sistema ser atualizado em 2099
                                if (!Directory.Exists(path_procNfeCan))
                                    Directory.CreateDirectory(path_procNfeCan);
                                path_procNfeCan += "Cancelamento-" + chnfe + "-procEventoNfe.xml";
                                sw = new StreamWriter(path_procNfeCan);
                                sw.WriteLine(arqProcCan.ToString());
                                sw.Close();

                                string mensagemRetorno = string.Empty;
                                // When the answer contains an infEvento block, its cStat and
                                // xMotivo are added as a "#Motivo" line.
                                if (retornoAssinatura.IndexOf("<infEvento>") >= 0)
                                {//pega a posicao inicial
                                    int posI = retornoAssinatura.IndexOf("<infEvento>");
                                    //caclula o comprimento
                                    int posF = (retornoAssinatura.IndexOf("</infEvento>") + "</infEvento>".Length);
                                    string retXML = retornoAssinatura.Substring(posI, posF - posI);
                                    if (!string.IsNullOrEmpty(retXML))
                                        mensagemRetorno = "\r\n#Motivo: " + RetornaValorTag(retXML, "cStat") + " - " + RetornaValorTag(retXML, "xMotivo");
                                }

                                // Returns the chNFe found in the answer, the protocol read from
                                // ret-ped-can.xml and the optional motive line.
                                return " ## Evento registrado e vinculado a NFe: " + RetornaValorTag(retornoAssinatura, "chNFe") + "\r\n#Nº do Protocolo: " + RetornaValorTag(nodeRetCan2.InnerXml, "nProt") + mensagemRetorno;
                            }
                            else
                            {
                                // Namespaced cStat and xMotivo tags are rewritten to plain tags so
                                // RetornaValorTag can find them.
                                string rt = retornoAssinatura.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<xMotivo>");
                                rt = rt.Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<cStat>");

                                if (retornoAssinatura.IndexOf("<infEvento>") >= 0)
                                {//pega a posicao inicial
                                    int posI = rt.IndexOf("<infEvento>");
                                    //caclula o comprimento
                                    int posF = (rt.IndexOf("</infEvento>") + "</infEvento>".Length);
                                    string retXML = rt.Substring(posI, posF - posI);
                                    if (!string.IsNullOrEmpty(retXML))
                                        return "Falha no cancelamento.\r\nMotivo: " + RetornaValorTag(retXML, "cStat") + " - " + RetornaValorTag(retXML, "xMotivo");

                                }

                                // Without an infEvento block, the motive is read from anywhere in
                                // the normalized answer.
                                return "Falha no cancelamento.\r\nMotivo: " + RetornaValorTag(rt, "cStat") + " - " + RetornaValorTag(rt, "xMotivo");
                            }
                        }
                        else return "Cancelamento não processado.";
                    }
                    else return "Path assinado não encontrado!";
                }
                else return "Falha na assinatura do arquivo!";
            }
            else return "Falha na validação da licença!";
        }
		/// <summary>
		/// Computes the modulo-11 check digit of a numeric string of up to 43 digits, the length of
		/// an access key without its last digit.
		/// </summary>
		private int DigitoModulo11(string chave)
        {  //->Busca o dígito do código da chave de acesso
            // The weights run 2 to 9 and repeat, applied from the rightmost digit leftward. The 43
            // entries cover the longest accepted input.
            int[] n = new int[] { 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4, 5, 6, 7, 8, 9, 2, 3, 4 };
            string ch = chave;
            // Longer input is rejected because the weight table would run out. Any non-digit
            // character makes Convert.ToInt32 throw.
            if (ch.Length > 43) throw new Exception("Número não suportado pela função!");
            int s = 0; int j = 0;
            for (int i = ch.Length - 1; i >= 0; i--)
            {
                s = s + (Convert.ToInt32(ch[i].ToString()) * n[j]);
                j = j + 1;
            }
            // Multiplying by 10 before taking the remainder gives the check digit directly.
            // Remainder 10 becomes 0. For "12": 2×2 + 1×3 = 7, and 70 mod 11 = 4.
            int r = (s * 10) % 11;
            if (r >= 10) r = 0;
            return r;
        }
        /// <summary>
        /// Builds a 44-character access key: UF, a four-character date fragment, CNPJ, model,
        /// series, number, emission type and code, followed by the check digit.
        /// </summary>
        public string ChaveAcessoNFe(string cUF, string dtEmissao, string cnpjEmissor, int modelo, int serie, int noNFe, int tpEmis, int codNum)
        {
            // A non-numeric UF such as a state abbreviation is converted through CodUFIBGE. A
            // numeric UF is used exactly as given, with no padding.
            int noUF; if (!int.TryParse(cUF, out noUF)) cUF = nfec.util.CodUFIBGE(cUF).ToString();
            string cnpj = nfec.util.LimpaTexto(cnpjEmissor);
            // A cleaned document of 11 characters or fewer gets "000" in front, so an 11-digit
            // number fills the 14-character CNPJ slot.
            if (cnpj.Length <= 11) cnpj = "000" + cnpj;

            // The date fragment is the four characters starting at position 2 of the cleaned date.
            // The D formats pad with zeros but never truncate: modelo 5 gives "05", serie 1 gives
            // "001", and values too large for a field lengthen the key.
            string chave = cUF + nfec.util.LimpaTexto(dtEmissao).Substring(2, 4) + nfec.util.LimpaTexto(cnpj) + string.Format("{0:D2}", modelo) + string.Format("{0:D3}", serie) + string.Format("{0:D9}", noNFe) + string.Format("{0:D1}", tpEmis) + string.Format("{0:D8}", codNum);

            // The check digit is appended to the 43-character key; see DigitoModulo11.
            return chave + DigitoModulo11(chave).ToString();
        }
		
		
		
        /// <summary>
        /// Null paths and DPEC protocol become empty strings. The print status 1 becomes true, any
        /// other status false. Without a valid license, nothing is printed and the result is false.
        /// </summary>
        public bool NFCeDanfe(string pathXML, string pathPDF, int tipoImp, bool formSeguranca, string nProtDpec)
        {
            if (!nfec.util.Autentica()) return false; else return (ImprimeDanfeNFCe(pathXML ?? "", pathPDF ?? "", nProtDpec ?? "", tipoImp, formSeguranca) == 1 ? true : false);
        }

		/// <summary>
		/// These wrappers turn a status of 1 from the wrapped printer call into true and anything
		/// else into false.
		/// </summary>
		public bool NFCeGravaQrCodeEmArquivo(string textoQrCode, string path)
        {
            return (GravaQrCodeEmArquivo(textoQrCode ?? "", path ?? "") == 1 ? true : false);
        }

        public bool NFCeImprimeTexto(string buffer)
        {
            return (ImprimeTexto(buffer) == 1 ? true : false);
        }

        public bool NFCeAcionaGaveta()
        {
            return (AcionaGaveta() == 1 ? true : false);
        }
		
        public bool NFCePula_Linhas(int Linhas)
        {
            return (Pula_Linhas(Linhas) == 1 ? true : false);
        }

        /// <summary>
        /// The drawer status is passed through as the raw integer.
        /// </summary>
        public int NFCeGavetaStatus()
        {
            return GavetaStatus();
        }

        public bool NFCeCortaPapel()
        {
            return (CortaPapel() == 1 ? true : false);
        }
        
        public string NFCeVersao()
        {
            return Versao();
        }



        /// <summary>
        /// Returns the path of procNFe\20&lt;four key chars&gt;\&lt;key&gt;-procNFe.xml, building
        /// it when needed from the signed NF-e and the matching answer in
        /// retornos\&lt;key&gt;-sit.xml. It returns a message or an empty string when a piece is
        /// missing or not authorized.
        /// </summary>
        public string DistribuicaoNFe(string chNFe)
       {
           if (nfec.util.Autentica())
           {
               RegistryKey chave = Registry.CurrentUser.OpenSubKey(chvprm, true);
               string path = (chave.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : chave.GetValue("PathPrincipal").ToString()) + "\\nfce";
               string pendente = path + "\\arquivos\\procNFe\\20" + chNFe.Substring(2, 4) + "\\";
               string retorno_path = string.Empty;

               // An existing distribution file is returned as is, without being rebuilt.
               if (System.IO.File.Exists(pendente + chNFe + "-procNFe.xml")) retorno_path = pendente + chNFe + "-procNFe.xml";
               else
               {
                   //busca enviados
                   string[] arquivos_assinado = System.IO.Directory.GetFileSystemEntries(path + "\\arquivos\\assinado", "NFe" + chNFe + "*.xml");
                   // No signed file named NFe<key>*.xml in assinado gives back a message text
                   // rather than a path, so callers must not assume the result is a file.
                   if (arquivos_assinado.Length == 0)
                   {
                       retorno_path = "Arquivo de NF-e não localizado.";
                   }
                   else
                   {
                       string path_NfeAssinada = string.Empty;
                       // With several matches, the last entry returned by the directory listing is
                       // used.
                       foreach (string str in arquivos_assinado)
                           path_NfeAssinada = str;

                       //busca retorno
                       XmlNode node = null;
                       if (System.IO.File.Exists(path + "\\retornos\\" + chNFe + "-sit.xml"))
                       {
                           System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                           doc.Load(path + "\\retornos\\" + chNFe + "-sit.xml");
                           XmlNodeList nodeRet = doc.DocumentElement.ChildNodes;
                           // The seventh child of the answer root is the default protocol node.
                           // Any later child whose content has this key in a chNFe tag replaces
                           // it, and the last such child wins.
                           XmlNode retDoc = nodeRet.Item(6);
                           for (int i = 6; i < nodeRet.Count; i++)
                           {
                               if (nodeRet.Item(i).InnerXml.IndexOf("<chNFe>" + chNFe + "</chNFe>") > 0)
                                   retDoc = nodeRet.Item(i);
                           }
                           node = retDoc;
                           // Only cStat 100 or 150 lets the file be built. Other codes show the
                           // motive when MostrarMensagensEmTela is "1" and return an empty path.
                           if (nfec.util.RetornaValorTag(node.InnerXml, "cStat") != "100" && nfec.util.RetornaValorTag(node.InnerXml, "cStat") != "150")
                           {
                               if (nfec.util.ParametroConfig("MostrarMensagensEmTela", "1") == "1")
                                   MessageBox.Show("Arquivo de Distribuição não autorizado.\r\n" + nfec.util.RetornaValorTag(node.InnerXml, "xMotivo"), "Distribuição NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                           }
                           else
                           {
                               path = path + "\\arquivos\\procNFe\\20" + chNFe.Substring(2, 4) + "\\";
                               if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);

                               StringBuilder retorno = new StringBuilder();
                               retorno.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                               // A missing VerProc value leaves the versao attribute empty instead
                               // of throwing.
                               retorno.Append("<nfeProc xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + chave.GetValue("VerProc")?.ToString() + "\">");

                               // Every line of the signed NF-e loses its first 38 characters
                               // before being appended inside nfeProc. A line shorter than that
                               // makes Remove throw.
                               System.IO.StreamReader sr = new System.IO.StreamReader(path_NfeAssinada);
                               while (!sr.EndOfStream) retorno.Append(sr.ReadLine().Remove(0, 38));
                               sr.Close();
                               retorno.Append("<protNFe versao=\"" + chave.GetValue("VerProc")?.ToString() + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                               // The chosen answer node's content becomes the body of protNFe,
                               // after the NF-e itself.
                               retorno.Append(node.InnerXml);
                               retorno.Append("</protNFe>");
                               retorno.Append("</nfeProc>");

                               System.IO.StreamWriter sw = new System.IO.StreamWriter(path + chNFe + "-procNFe.xml");
                               sw.Write(retorno.ToString());
                               sw.Close();

                               retorno_path = path + chNFe + "-procNFe.xml";
                           }
                       }
                       else
                       {
                           // Without a situation file, the user is told where it was expected and
                           // an empty path is returned.
                           MessageBox.Show("Arquivo referente a Situação Atual da NF-e não foi localizado.\r\n" + path + "\\retornos\\" + chNFe + "-sit.xml", "Distribuição NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                           retorno_path = string.Empty;
                       }
                   }
               }
               chave.Close();
               return retorno_path;
           }
           else return "Falha no processamento.";
       }

        /// <summary>
        /// Checks the license for the product code and name from Produto against today's date
        /// formatted dd/MM/yyyy. A non-numeric product code makes int.Parse throw.
        /// </summary>
        public bool ValidaValASS()
        {
            Produto produto = new Produto();

			return ValidaLicenca(int.Parse(produto.getCprod()), produto.getXprod(), System.DateTime.Now.ToString("dd/MM/yyyy"), chvprm); 
        }
 		 
		/// <summary>
		/// Sends an HTML mail through the SMTP settings in the eMail registry subkey. It returns
		/// true once Send completes, and false on any exception or when Autentica fails.
		/// </summary>
		public bool EnviaEmail(string emailDest, string assunto, string msg, string pathFile)
        {
            if (nfec.util.Autentica()) {
                // The SMTP server, SSL flag, port, sender and display name are all read from this
                // subkey. Any one missing value ends in the exception handler.
                RegistryKey email = Registry.CurrentUser.OpenSubKey(chvprm + "\\eMail");
                System.Net.Mail.MailMessage msgM = new System.Net.Mail.MailMessage();
                try
                {
                    System.Net.Mail.SmtpClient sEmail = new System.Net.Mail.SmtpClient(email.GetValue("ServidorSMTP").ToString());
                    sEmail.EnableSsl = (email.GetValue("SSL").ToString() == "1");
                    sEmail.UseDefaultCredentials = false;
                    sEmail.Credentials = new System.Net.NetworkCredential(email.GetValue("eMail").ToString(), email.GetValue("Senha").ToString());
                    sEmail.Port = Convert.ToInt32(email.GetValue("Porta").ToString());

                    msgM.Sender = new System.Net.Mail.MailAddress(email.GetValue("eMail").ToString(), email.GetValue("NomeExibicao").ToString());
                    msgM.From = new System.Net.Mail.MailAddress(email.GetValue("eMail").ToString(), email.GetValue("NomeExibicao").ToString());
                    // Recipients are separated by ';'; empty entries such as a trailing ';' are
                    // skipped.
                    string[] destinatarios = emailDest.Split(Convert.ToChar(";"));
                    for (int i = 0; i < destinatarios.Length; i++)
                    {
                        if (destinatarios[i] != string.Empty)
                            msgM.To.Add(destinatarios[i]);
                    }
                    // A read-receipt header asks for notification at the sender's own address.
                    msgM.Headers.Add("Disposition-Notification-To", "<" + email.GetValue("eMail").ToString() + ">");
                    msgM.Subject = assunto;
                    // Each ';' in the text becomes a line break, since the body is sent as HTML.
                    msgM.Body = msg.Replace(";", "<br/>");
                    msgM.IsBodyHtml = true;
                    msgM.Priority = System.Net.Mail.MailPriority.Normal;

                    // Attachment paths are also separated by ';'. A null or empty pathFile adds no
                    // attachments.
                    string[] anexos = (pathFile ?? "").Split(Convert.ToChar(";"));
                    for (int i = 0; i < anexos.Length; i++)
                        if (pathFile != "" && pathFile != null)
                            if (anexos[i] != string.Empty)
                            {
                                // A missing attachment is reported and skipped, and the mail is
                                // still sent with the rest.
                                if (!System.IO.File.Exists(anexos[i])) { MessageBox.Show("Anexo não encontrado!\r\n" + anexos[i]); }
                                else
                                {
                                    System.Net.Mail.Attachment arquivoAnexo = new System.Net.Mail.Attachment(anexos[i]);
                                    msgM.Attachments.Add(arquivoAnexo);
                                }
                            }
                    sEmail.Send(msgM);

                    return true;
                }
                catch (Exception excecao)
                {
                    // The inner exception is shown alongside the message.
                    MessageBox.Show(excecao.Message + "\r\n" + excecao.InnerException);
                    return false;
                }
                finally
                {
                    email.Close();
                    // Disposing the attachment collection releases the file handles opened for the
                    // attachments.
                    msgM.Attachments.Dispose();
                }
            }
            return false;
 
        }		
    }
}
