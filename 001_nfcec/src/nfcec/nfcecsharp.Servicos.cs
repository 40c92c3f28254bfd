/*
 * Most of the methods read settings from the current-user registry key chvprm or through
 * nfec.util.ParametroConfig, check licensing with nfec.util.Autentica, and then build, check or
 * send NF-e XML files kept under the PathPrincipal folder (or the application folder when
 * PathPrincipal is empty) in nfce subfolders such as lotes, arquivos, retornos and schemas.
 * GerarLote packs the given signed files into an enviNFe lot file and returns its path, which
 * NfeAutorizacao or NfeRecepcao can take as pathLoteXML. GeraDPEC reads such a lot and writes an
 * envEPEC file, which RecepcaoDPEC sends through the SCERecepcaoRFB client. NfeInutilizacao writes
 * a request, signs it with AssinarArquivoXML and sends the signed copy. The web-service calls are
 * delegated to util instance methods; most wrappers catch exceptions, may show them in a message
 * box, and return text in place of a result.
 */
using System;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Win32;
using nfec;

namespace nfcec
{
    public partial class nfcecsharp : Infecsharp
    {
        /// <summary>
        /// Gera SHA-1 de três parametros do CSRT, retornando o Hash da concatenação dos parametros em Base64
        /// </summary>
        /// <param name="texto">Texto a gerar o hash</param>
        /// <returns>Hash do texto em SHA1 + Base64</returns>
        public string HashCsrt(string texto)
        {
            // When the call returns "1", the input is shown before hashing; this runs outside the
            // try, so a failure here is not rewrapped by the catch below.
            if (nfec.util.ParametroConfig("AtivaTrace", "0") == "1")
                MessageBox.Show("CSRT Hash: " + texto);

            try
            {
                // Encoding.Default is the system ANSI code page on .NET Framework, so text with
                // accented characters can hash differently on machines with different code pages;
                // plain ASCII text gives the same bytes everywhere.
                byte[] tb = System.Text.Encoding.Default.GetBytes(texto);
                SHA1CryptoServiceProvider obj = new SHA1CryptoServiceProvider();

                // SHA-1 always yields a 20-byte digest, whatever the input length, including an
                // empty string.
                byte[] tHash = obj.ComputeHash(tb);
                // 20 bytes encode to 28 Base64 characters, the last one being a single '=' pad,
                // since 20 mod 3 leaves 2 bytes.
                return Convert.ToBase64String(tHash);
            }
            catch (Exception exH)
            {
                // Only the message is carried over; the new Exception has neither the original
                // type nor its stack trace.
                throw (new System.Exception(exH.Message));
            }
        }

        /// <summary>
        /// Função que verifica a validade do Id Token de CSC/IdToken usada em conjunto com o Hash CSRT
        /// </summary>
        /// <param name="vl">Conteúdo do ID Token de 6 posições (passado via parametro na função QrCode)</param>
        /// <returns>Retorna true ou false, conforme válidade do Id Token</returns>
        public bool ValidaIdRT(string vl)
        {
            // The answer comes entirely from ValidaRespTec; this wrapper adds no checks of its
            // own.
            return ValidaRespTec(vl);
        }

        /// <summary>
        /// Returns the result of util.ValidarXML for the file against the named schema; on failure
        /// it may turn the retValidacao.txt report into a numbered list of failing tags with their
        /// xs:documentation text taken from the leiaute XSD chosen by VerProc.
        /// </summary>
        public bool ValidarArquivoXML(string pathArquivo, string schema, bool exbForm)
        {
            // Stays false when licensing fails, when validation fails, or when any exception is
            // caught below, since every step after ValidarXML runs only once ret is false.
            bool ret = false;
            if (nfec.util.Autentica())
            {
                util obj = new util();
                // The key is opened writable and closed in the finally block, so every exit from
                // the try releases it.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                try
                {
                    // With PathPrincipal "C:\app" this is "C:\app\nfce\retornos\retValidacao.txt";
                    // deleting it first means a report found after validation was not left over
                    // from an earlier run.
                    string pathRet = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\retornos\retValidacao.txt";
                    if (File.Exists(pathRet))
                        File.Delete(pathRet);

                    // The schema name is appended to the schemas folder, for example
                    // "C:\app\nfce\schemas\" + schema.
                    ret = obj.ValidarXML(pathArquivo, (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\schemas\" + schema);
                    // The report is built only for a failed validation that left a result file;
                    // otherwise false is returned silently.
                    if (!ret)
                        if (File.Exists(pathRet))
                        {
                            // Only the first character of VerProc matters: "4.00" and "4.01" both
                            // select leiauteNFe_v4.00.xsd.
                            string numVer = key.GetValue("VerProc").ToString();
                            string xsdVer = string.Empty;

                            // For any other first character the warning is shown and xsdVer stays
                            // empty, so pathXsd ends at the schemas folder itself.
                            if (numVer.Substring(0, 1) == "2")
                                xsdVer = "leiauteNFe_v2.00.xsd";
                            else if (numVer.Substring(0, 1) == "3")
                                xsdVer = "leiauteNFe_v3.10.xsd";
                            else if (numVer.Substring(0, 1) == "4")
                                xsdVer = "leiauteNFe_v4.00.xsd";
                            else
                                MessageBox.Show("Falha ao identificar xsd de documentação (chave VerProc).", "NFCeDLL - ValidarArquivoXML", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            // Like the paths above, an empty PathPrincipal falls back to the
                            // application folder.
                            string pathXsd = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\schemas\" + xsdVer;
                            // The warning does not stop the flow; opening a missing XSD on the
                            // next line throws and lands in the catch below.
                            if (!File.Exists(pathXsd))
                                MessageBox.Show("Problemas ao localizar path de xsd/documentação." + "\r\n" + pathXsd, "NFCeDLL - ValidarArquivoXML", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            // Lines are appended without line breaks, so sSchema holds the whole
                            // XSD as one string for the IndexOf searches later.
                            StreamReader rXsd = new StreamReader(pathXsd);
                            string lSchema = string.Empty;
                            StringBuilder sSchema = new StringBuilder();
                            while ((lSchema = rXsd.ReadLine()) != null)
                            {
                                sSchema.Append(lSchema);
                            }
                            rXsd.Close();


                            // Each line of the report is copied as it is, except lines that
                            // mention a "/nfe:" path, which are replaced by a numbered entry.
                            StreamReader rVal = new StreamReader(pathRet);
                            StringBuilder sRet = new StringBuilder();

                            string valRetorno = string.Empty;
                            string tag = string.Empty;
                            int numLin = 0;
                            while (rVal.Peek() >= 0)
                            {
                                valRetorno = rVal.ReadLine();
                                // The test is "> 0", so a line that starts with "/nfe:" is copied
                                // unchanged instead of being parsed.
                                if (valRetorno.IndexOf("/nfe:") > 0)
                                {
                                    try
                                    {
                                        // numLin counts only parsed path lines, so entries are
                                        // numbered 1, 2, 3 regardless of the copied lines between
                                        // them.
                                        numLin++;
                                        string tleitura = sSchema.ToString();
                                        string doc = string.Empty;
                                        // The tag runs from just after the first "/nfe:" to the
                                        // last apostrophe: "Elemento '/nfe:cNF' inválido" gives i
                                        // at 'c', j at the closing quote, and tag "cNF".
                                        int i = valRetorno.IndexOf("/nfe:") + 5;
                                        int j = valRetorno.LastIndexOf("'");
                                        // If the last apostrophe comes before the "/nfe:" match, j
                                        // - i is negative, Substring throws, and the catch writes
                                        // "<erro msg>" for that line.
                                        tag = valRetorno.Substring(i, j - i);

                                        // A tag whose name="..." attribute is not found after
                                        // position 0 keeps doc empty, giving an entry with nothing
                                        // after the colon.
                                        if (sSchema.ToString().IndexOf("name=\"" + tag + "\"") > 0)
                                        {
                                            // Cutting the text up to the match makes the next
                                            // IndexOf calls find the first documentation element
                                            // that follows that tag's declaration.
                                            tleitura = tleitura.Remove(0, sSchema.ToString().IndexOf("name=\"" + tag + "\""));
                                            // 18 is the length of "<xs:documentation>", so i
                                            // points at the first character of the documentation
                                            // text.
                                            i = tleitura.IndexOf("<xs:documentation>") + 18;
                                            j = tleitura.IndexOf("</xs:documentation>");
                                            doc = tleitura.Substring(i, j - i);
                                        }

                                        // An entry reads like "## 1. 'cNF': <documentation text>"
                                        // followed by CRLF.
                                        sRet.Append("## " + numLin.ToString() + ". " + "'" + tag + "'" + ": " + doc + "\r\n");
                                    }
                                    catch
                                    {
                                        // No line break is appended here, so the next report line
                                        // continues on the same line as "<erro msg>".
                                        sRet.Append("<erro msg>");
                                    }
                                }
                                else
                                {
                                    sRet.Append(valRetorno + "\r\n");
                                }
                            }
                            rVal.Close();

                            // With exbForm false the report is discarded and retValidacao.txt is
                            // left in place; with it true the file is deleted only after the modal
                            // dialog closes.
                            if (exbForm)
                            {
                                frmMsg x = new frmMsg();
                                x.Text = "Validação - Alerta";
                                x.txtMsg.Text = sRet.ToString();
                                // Clearing the selection keeps the text from opening fully
                                // highlighted.
                                x.txtMsg.SelectionLength = 0;
                                x.ShowDialog();
                                File.Delete(pathRet);
                            }
                        }
                }
                catch (Exception ex)
                {
                    // The message includes the file path and schema name joined by "#"; ret is
                    // false here because no step after a successful validation can throw.
                    MessageBox.Show("Erro 96 - ValidarArquivoXML." + "\r\n" + ex.Message + "\r\n" + pathArquivo + "#" + schema, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    // Closing in finally also covers the early failures, such as a missing
                    // PathPrincipal value.
                    key.Close();
                }
                return ret;
            }
            else
                return ret;
        }

        /// <summary>
        /// Reads an enviNFe lot, writes "&lt;idLote&gt;-env-epec.xml" in the arquivos folder with
        /// one resNFe per NFe element, and returns a status text instead of the file path.
        /// </summary>
        public string GeraDPEC(string pathLoteXML)
        {
            if (nfec.util.Autentica())
            {
                string ret = "";

                XmlDocument doc = new XmlDocument();
                // Loading the lot and reading idLote run before the try, so a missing file,
                // malformed XML or absent enviNFe/idLote throws to the caller.
                doc.Load(pathLoteXML);
                XmlNodeList nos = doc.GetElementsByTagName("enviNFe");
                string idLote = nos[0]["idLote"].InnerText;

                // Unlike the other methods this path comes from ParametroConfig with "c:\nfce-app"
                // as its second argument; the StreamWriter overwrites any file of the same name.
                string pathFile = util.ParametroConfig("PathPrincipal", @"c:\nfce-app") + "\\nfce\\arquivos\\" + idLote + "-env-epec.xml";
                StreamWriter sw = new StreamWriter(pathFile);
                try
                {
                    StringBuilder x = new StringBuilder();
                    x.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    x.Append("<envEPEC xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.01\">");
                    // The Id attribute is "EPEC" followed by the configured CNPJ text as stored.
                    x.Append("<infEPEC Id=\"EPEC" + util.ParametroConfig("CNPJ", "") + "\">");
                    x.Append("<ideDec>");
                    // The configured UnidadeFederada is passed through util.CodUFIBGE and the
                    // result written as text.
                    x.Append("<cUF>" + util.CodUFIBGE(util.ParametroConfig("UnidadeFederada", "")).ToString() + "</cUF>");
                    x.Append("<tpAmb>" + util.ParametroConfig("Ambiente", "2") + "</tpAmb>");
                    x.Append("<verProc>" + util.ParametroConfig("VerProc", "2") + "</verProc>");
                    x.Append("<CNPJ>" + util.ParametroConfig("CNPJ", "") + "</CNPJ>");
                    x.Append("<IE>" + util.ParametroConfig("IE", "") + "</IE>");
                    x.Append("</ideDec>");

                    // Every NFe element in the lot produces one resNFe block; a lot with no NFe
                    // elements yields an infEPEC with only ideDec.
                    nos = doc.GetElementsByTagName("NFe");

                    for (int i = 0; i < nos.Count; i++)
                    {
                        x.Append("<resNFe>");
                        // Skips the first three characters of the Id attribute and takes the next
                        // 44, so an Id "NFe" plus a 44-digit key gives just the key; an Id shorter
                        // than 47 characters throws.
                        x.Append("<chNFe>" + nos[i]["infNFe"].GetAttribute("Id").Substring(3, 44) + "</chNFe>");
                        // The CNPJ branch is taken when dest has any CNPJ element below it;
                        // otherwise CPF is read, and a dest with neither throws a
                        // NullReferenceException that the catch turns into the failure text.
                        if (nos[i]["infNFe"]["dest"].GetElementsByTagName("CNPJ").Count != 0)
                        {
                            x.Append("<CNPJ>" + nos[i]["infNFe"]["dest"]["CNPJ"].InnerText + "</CNPJ>");
                        }
                        else
                        {
                            x.Append("<CPF>" + nos[i]["infNFe"]["dest"]["CPF"].InnerText + "</CPF>");
                        }
                        // These values are copied as their text, with no reformatting of the
                        // totals.
                        x.Append("<UF>" + nos[i]["infNFe"]["dest"]["enderDest"]["UF"].InnerText + "</UF>");
                        x.Append("<vNF>" + nos[i]["infNFe"]["total"]["ICMSTot"]["vNF"].InnerText + "</vNF>");
                        x.Append("<vICMS>" + nos[i]["infNFe"]["total"]["ICMSTot"]["vICMS"].InnerText + "</vICMS>");
                        x.Append("<vST>" + nos[i]["infNFe"]["total"]["ICMSTot"]["vST"].InnerText + "</vST>");
                        x.Append("</resNFe>");
                    }
                    x.Append("</infEPEC>");
                    x.Append("</envEPEC>");

                    // The whole envelope is written as a single line followed by a newline.
                    sw.WriteLine(x);

                    ret = "EPEC gerado com sucesso.";
                }
                catch (Exception ex)
                {
                    // The details are shown to the user; callers only see the fixed failure text
                    // set on the next line.
                    ret += util.MostrarMensagem("Erro 96 - GerarEPEC." + "\r\n" + ex.Message + "\r\n" + pathLoteXML + "#", "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    ret = "Falha na geração da EPEC.";
                }
                finally
                {
                    // The writer was created before the try, so on failure the file remains on
                    // disk with whatever was written before the exception.
                    sw.Close();
                }
                return ret;
            }
            else
                return "Falha na geração.";
        }

        /// <summary>
        /// Grupamaneto de arquivos com o cabeçalho envio para o WS
        /// </summary>
        /// <param name="pathNFe">Lista de paths de arquivos à ser transmitidos</param>
        /// <param name="idLote">Número do Lote</param>
        /// <returns>String com Path do arquivo processado.</returns>
        public string GerarLote(string pathNFe, int idLote)
        {
            // Writes the lot to \nfce\lotes\ and renames each included "assinado.xml" file so it
            // carries the lot number.
            if (nfec.util.Autentica())
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                // idLote is zero-padded to 12 digits: 57 becomes "000000000057-env-lot.xml".
                string pathFile = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\lotes\" + string.Format("{0:D12}", idLote) + "-env-lot.xml";
                if (File.Exists(pathFile))
                    File.Delete(pathFile);

                StreamWriter sw = new StreamWriter(pathFile);
                try
                {
                    StringBuilder cabEnvio = new StringBuilder();
                    cabEnvio.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    // The ?. operator makes a missing VerProc or indSinc value produce an empty
                    // attribute or element rather than an exception.
                    cabEnvio.Append("<enviNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("VerProc")?.ToString() + "\">");
                    cabEnvio.Append("<idLote>" + string.Format("{0:D12}", idLote) + "</idLote>");
                    cabEnvio.Append("<indSinc>" + key.GetValue("indSinc")?.ToString() + "</indSinc>");

                    // Paths are separated by ';'; empty entries, such as one after a trailing ';',
                    // are skipped, and a missing file is only reported, so the lot is still built
                    // from the rest.
                    string[] ArqNFe = pathNFe.Split(Convert.ToChar(";"));
                    for (int i = 0; i < ArqNFe.Length; i++)
                        if (ArqNFe[i] != string.Empty)
                            if (!File.Exists(ArqNFe[i]))
                                MessageBox.Show("Arquivo NF-e Inexistente \r\n" + ArqNFe[i], "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            else
                            {
                                StreamReader sr = new StreamReader(ArqNFe[i]);
                                //grava apenas a NFe
                                try
                                {
                                    // The first 38 characters of every line are removed; a line
                                    // shorter than that throws ArgumentOutOfRangeException, which
                                    // the outer catch reports.
                                    while (!sr.EndOfStream)
                                        cabEnvio.Append(sr.ReadLine().Remove(0, 38));
                                }
                                finally
                                {
                                    sr.Close();
                                }

                                // File.Move fails when the target already exists, so any leftover
                                // file with the new name is deleted first. A name without
                                // "assinado.xml" is neither deleted nor renamed.
                                if (ArqNFe[i].Contains("assinado.xml") && File.Exists(ArqNFe[i].Replace("assinado.xml", string.Format("{0:D12}", idLote) + "-env-lot.xml")))
                                    File.Delete(ArqNFe[i].Replace("assinado.xml", string.Format("{0:D12}", idLote) + "-env-lot.xml"));

                                // With idLote 57, "C:\x\123-assinado.xml" becomes
                                // "C:\x\123-000000000057-env-lot.xml".
                                if (ArqNFe[i].Contains("assinado.xml"))
                                    File.Move(ArqNFe[i], ArqNFe[i].Replace("assinado.xml", string.Format("{0:D12}", idLote) + "-env-lot.xml"));
                            }

                    // The closing tag is appended even if no file was readable, giving an enviNFe
                    // with only the header elements.
                    cabEnvio.Append("</enviNFe>");

                    // The whole lot is written as one line.
                    sw.WriteLine(cabEnvio);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro inesperado ao tentar gerar arquivo de Lote. \r\n" + ex.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // The error is returned in place of the lot path, so a partial lot is not sent.
                    return "Erro inesperado ao tentar gerar arquivo de Lote. \r\n" + ex.Message;
                }
                finally
                {
                    // Both close calls run on the early return in the catch as well.
                    sw.Close();
                    key.Close();
                }
                // On success the caller gets the lot path, not a status text.
                return pathFile;
            }
            else
                return "Falha na geração do lote.";
        }

        /// <summary>
        /// Função que envia mensagem do serviço NFeStatusServico, indicando o Status do web service conforme configuração local
        /// </summary>
        /// <returns></returns>
        public string NfeStatusServico()
        {
            // Reads each setting defensively and calls util.NfeStatusServico, returning its text
            // or the exception message.
            if (nfec.util.Autentica())
            {
                string ret = string.Empty;
                // When ValidaRegistro fails the registry key is never opened and
                // "<falha-parametros>" is returned.
                if (!ValidaRegistro())
                {
                    ret = "<falha-parametros>";
                }
                else
                {
                    util obj = new util();
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                    try
                    {
                        string ambiente;
                        try
                        {
                            // GetValue returns null for a missing value, and calling ToString on
                            // it throws; each read has its own try so a missing value becomes
                            // empty (or false) instead of aborting the call.
                            ambiente = key.GetValue("Ambiente").ToString();
                        }
                        catch
                        {
                            ambiente = string.Empty;
                        }

                        string serieCert;
                        try
                        {
                            serieCert = key.GetValue("NoSerieCertificado").ToString();
                        }
                        catch
                        {
                            serieCert = string.Empty;
                        }

                        string serv;
                        try
                        {
                            serv = key.GetValue("NfeStatusServico").ToString();
                        }
                        catch
                        {
                            serv = string.Empty;
                        }

                        bool trace = false;
                        try
                        {
                            trace = key.GetValue("AtivaTrace").ToString() == "1";
                        }
                        catch
                        {
                            trace = false;
                        }

                        string uf;
                        try
                        {
                            uf = key.GetValue("UnidadeFederada").ToString();
                        }
                        catch
                        {
                            uf = string.Empty;
                        }

                        // The UF is passed through util.CodUFIBGE and its result sent as text,
                        // together with the environment, certificate serial, service address and
                        // trace flag.
                        ret = obj.NfeStatusServico(util.CodUFIBGE(uf).ToString(), ambiente, serieCert, serv, trace);
                    }
                    catch (Exception ex)
                    {
                        // The exception message becomes the return value; the box is shown only
                        // when the MsgExcecao lookup, whose second argument is "1", returns "1".
                        ret = ex.Message;
                        if (nfec.util.ParametroConfig("MsgExcecao", "1") == "1")
                            MessageBox.Show("Erro 90 - NfeStatusServico." + "\r\n" + ex.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    finally
                    {
                        key.Close();
                    }
                }
                return ret;
            }
            else
                return "Falha na verificação do status do serviço.";
        }

        /// <summary>
        /// Função que envia mensagem do Serviço NfeCadastro, indicando os dados cadastrais de uma NFe
        /// </summary>
        /// <param name="UF">Sigla do estado à consultar (use string.emply caso queira consultar a UF configurada no sistema)</param>
        /// <param name="CNPJ">CNPJ para pesquisa (use string.emply caso queira usar o CNPJ configurado no sistema)</param>
        /// <returns></returns>
        public string NfeConsultaCadastro(string UF, string CNPJ)
        {
            // Calls util.NfeCadastro with the upper-cased UF, the CNPJ as given and the configured
            // certificate serial.
            if (nfec.util.Autentica())
            {
                util obj = new util();
                RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                string ret = string.Empty;
                try
                {
                    // Unlike NfeStatusServico, a missing AtivaTrace or NoSerieCertificado value
                    // throws here and ends in the catch; a null UF does the same through ToUpper.
                    bool trace = key.GetValue("AtivaTrace").ToString() == "1";
                    ret = obj.NfeCadastro(UF.ToUpper(), CNPJ, key.GetValue("NoSerieCertificado").ToString(), trace);
                }
                catch (Exception ex)
                {
                    // Callers receive the exception message as if it were the service answer.
                    ret = ex.Message;
                    if (nfec.util.ParametroConfig("MsgExcecao", "1") == "1")
                        MessageBox.Show("Erro 90 - NFeCadastro." + "\r\n" + ex.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    key.Close();
                }
                return ret;
            }
            else
                return "Falha na consulta.";
        }

        /// <summary>
        /// Função que envia mensagem do serviço NfeInutilizacao
        /// </summary>
        /// <param name="ano">Ano da inutilização</param>
        /// <param name="nNFIni">Número da NF inicial  a ser inutilizado</param>
        /// <param name="nNFFin">Número da NF final a ser inutilizado</param>
        /// <param name="xJust">Justificativa da inutilização (min. 15 caracteres)</param>
        /// <returns></returns>
        public string NfeInutilizacao(string ano, string nNFIni, string nNFFin, string xJust)
        {
            // Builds an inutNFe request file, signs it, and sends the signed copy through
            // util.NfeInutilizacao.
            if (nfec.util.Autentica())
            {
                string ret = string.Empty;
                // A justification shorter than 15 characters is rejected before the registry is
                // opened or any file written.
                if (xJust.Length < 15)
                    ret = "A justificativa deve ter no mínimo 15 caracteres.";
                else
                {
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                    string nome = string.Empty;
                    // The Id pads modelo to 2 digits, Serie to 3 and both numbers to 9: modelo
                    // "65", Serie "1", range 10 to 20 give "65" + "001" + "000000010" +
                    // "000000020" after the UF code, year part and CNPJ; non-numeric input throws
                    // FormatException, caught below.
                    try
                    {
                        //Nome do arquivo: ID + UF + ano + cnpj + modelo + série + número inicial + no. final
                        nome = "ID" + util.CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString() +
                                            util.CortaTextoEsquerda(ano, 2) +
                                            util.LimpaTexto(key.GetValue("CNPJ").ToString()) +
                                            string.Format("{0:D2}", Convert.ToInt32(key.GetValue("modelo").ToString())) +
                                            string.Format("{0:D3}", Convert.ToInt32(key.GetValue("Serie").ToString())) +
                                            string.Format("{0:D9}", Convert.ToInt32(nNFIni)) +
                                            string.Format("{0:D9}", Convert.ToInt32(nNFFin));

                        // Any earlier request with the same Id is deleted, and the writer opens
                        // with append false, so the file always holds just this request.
                        string pathArq = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\arquivos\" + nome + "-ped-inu.xml";
                        if (File.Exists(pathArq))
                            File.Delete(pathArq);

                        StreamWriter sw = new StreamWriter(pathArq, false);
                        try
                        {
                            sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            // A VerProc of "1.10" is written as versao "1.07"; every other value
                            // is written unchanged.
                            sw.WriteLine("<inutNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + (key.GetValue("VerProc").ToString() == "1.10" ? "1.07" : key.GetValue("VerProc").ToString()) + "\">");
                            sw.WriteLine("<infInut Id=\"" + nome + "\">");
                            sw.WriteLine("<tpAmb>" + key.GetValue("Ambiente").ToString() + "</tpAmb>");
                            sw.WriteLine("<xServ>INUTILIZAR</xServ>");
                            sw.WriteLine("<cUF>" + util.CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString() + "</cUF>");
                            sw.WriteLine("<ano>" + util.CortaTextoEsquerda(ano, 2) + "</ano>");
                            sw.WriteLine("<CNPJ>" + util.LimpaTexto(key.GetValue("CNPJ").ToString()) + "</CNPJ>");
                            sw.WriteLine("<mod>" + string.Format("{0:D2}", Convert.ToInt32(key.GetValue("modelo").ToString())) + "</mod>");
                            // Serie and both numbers are written as given here, so Serie "1" gives
                            // <serie>1</serie> while the Id carries "001".
                            sw.WriteLine("<serie>" + key.GetValue("Serie").ToString() + "</serie>");
                            sw.WriteLine("<nNFIni>" + nNFIni + "</nNFIni>");
                            sw.WriteLine("<nNFFin>" + nNFFin + "</nNFFin>");
                            // The justification is passed through util.LimpaTexto in the XML,
                            // while the error message below uses the original text.
                            sw.WriteLine("<xJust>" + util.LimpaTexto(xJust) + "</xJust>");
                            sw.WriteLine("</infInut>" + "</inutNFe>");
                        }
                        finally
                        {
                            sw.Close();
                        }

                        //verifica se o arquivo salvo de pedido de inutilizacao e assinado
                        string ArqAss = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\arquivos\assinado\" + nome + "-ped-inu-assinado.xml";
                        if (File.Exists(ArqAss))
                            File.Delete(ArqAss);

                        //assina o arquivo xml
                        AssinarArquivoXML(pathArq, "infInut");

                        // The service is called only when the signed file exists; otherwise the
                        // missing path is shown and returned.
                        if (File.Exists(ArqAss))
                        {
                            util x = new util();
                            string wsdl = string.Empty;
                            try
                            {
                                // A missing or blank NfeInutilizacao value becomes an empty
                                // address string.
                                wsdl = key.GetValue("NfeInutilizacao").ToString().Trim();
                            }
                            catch
                            {
                                wsdl = string.Empty;
                            }
                            // NoSerieCertificado and AtivaTrace are read without a fallback, so a
                            // missing one throws into the catch.
                            ret = x.NfeInutilizacao(key.GetValue("NoSerieCertificado").ToString(), wsdl, ArqAss, key.GetValue("AtivaTrace").ToString() == "1");
                        }
                        else
                        {
                            ret = "Arquivo assinado não localizado.\r\n" + ArqAss;
                            MessageBox.Show(ret, "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                    catch (Exception ex)
                    {
                        string err;
                        // nome is empty when the failure happened while building it, so the
                        // message may show only "#" and the justification.
                        err = ex.Message + "\r\n" + nome + "#" + xJust;
                        MessageBox.Show("Erro 91 - NFeInutilizacao." + "\r\n" + err, "NFC-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Returning from the catch still runs the finally, so the key is closed.
                        return err;
                    }
                    finally
                    {
                        key.Close();
                    }
                }
                return ret;
            }
            else
                return "Falha na inutilização.";
        }

        /// <summary>
        /// Função que envia mensagem do serviço NfeRetAutorizacao = Retorno da mensagem da NFe
        /// </summary>
        /// <param name="nRec">Número do recibo da mensagem enviada anteriormente</param>
        /// <returns></returns>
        public string NfeRetAutorizacao(string nRec)
        {
            // Calls util.NfeRetAutorizacao with the environment, certificate serial, trimmed
            // address and receipt number.
            if (nfec.util.Autentica())
            {
                util obj = new util();
                RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                string ret = string.Empty;
                try
                {
                    string wsdl = string.Empty;
                    try
                    {
                        // Only the address has a fallback; Ambiente, NoSerieCertificado and
                        // AtivaTrace must exist or the call fails into the catch.
                        wsdl = key.GetValue("NFeRetAutorizacao").ToString().Trim();
                    }
                    catch
                    {
                        wsdl = string.Empty;
                    }

                    ret = obj.NfeRetAutorizacao(key.GetValue("Ambiente").ToString(), key.GetValue("NoSerieCertificado").ToString(), wsdl, nRec, key.GetValue("AtivaTrace").ToString() == "1");
                }
                catch (Exception ex)
                {
                    if (nfec.util.ParametroConfig("MsgExcecao", "1") == "1")
                        MessageBox.Show("Erro 98 - NfeRetAutorização." + "\r\n" + ex.Message + "\r\n" + nRec, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // The result then starts with "Erro 98 " followed by the exception message.
                    ret = "Erro 98 " + ex.Message;
                }
                finally
                {
                    key.Close();
                }
                return ret;
            }
            else
                return "Falha na consulta do processamento.";
        }

        /// <summary>
        /// Função que envia mensagem do serviço NfeRetRecepcao = Recebimento de NFe
        /// </summary>
        /// <param name="nRec">Número gerado de identificação do lote (enviado anterioremente)</param>
        /// <returns></returns>
        public string NfeRetRecepcao(string nRec)
        {
            // Returns at once when licensing fails, so the registry is not opened.
            if (!nfec.util.Autentica()) return "<falha ao validar licença>";

            nfec.util obj = new util();
            RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
            string ret = string.Empty;
            try
            {
                // The NfeRecepcao address is checked for null inline instead of with a try; the
                // other three values must exist.
                ret = obj.NfeRetRecepcao(key.GetValue("Ambiente").ToString(), key.GetValue("NoSerieCertificado").ToString(), (key.GetValue("NfeRetRecepcao") == null ? string.Empty : key.GetValue("NfeRetRecepcao").ToString().Trim()), nRec, key.GetValue("AtivaTrace").ToString() == "1");
            }
            catch (Exception ex)
            {
                if (nfec.util.ParametroConfig("MsgExcecao", "1") == "1")
                    MessageBox.Show("Erro 98 - NfeRetRecepcao." + "\r\n" + ex.Message + "\r\n" + nRec, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // Unlike NfeRetAutorizacao, the exception message is not included in the returned
                // text.
                ret = "Erro 98";
            }
            finally
            {
                key.Close();
            }
            return ret;
        }

        /// <summary>
        /// Função que envia mensagem do serviço NfeAutorizacao = Autorização de documento (pearar lote para envio)
        /// </summary>
        /// <param name="pathLoteXML">Caminho contendo o arquivo do lote gerado</param>
        /// <returns></returns>
        public string NfeAutorizacao(string pathLoteXML)
        {
            // Sends the lot file at pathLoteXML through util.NfeAutorizacao with the configured
            // certificate serial and address.
            if (nfec.util.Autentica())
            {
                util obj = new util();
                RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                string ret = string.Empty;
                try
                {
                    string wsdl = string.Empty;
                    try
                    {
                        // This address is not trimmed, unlike the ones read by the other service
                        // wrappers.
                        wsdl = key.GetValue("NFeAutorizacao").ToString();
                    }
                    catch
                    {
                        wsdl = string.Empty;
                    }

                    ret = obj.NfeAutorizacao(key.GetValue("NoSerieCertificado").ToString(), wsdl, pathLoteXML, key.GetValue("AtivaTrace").ToString() == "1");
                }
                catch (Exception ex)
                {
                    if (nfec.util.ParametroConfig("MsgExcecao", "1") == "1")
                        MessageBox.Show("Erro 94 - NFeAutorização." + "\r\n" + ex.Message + "\r\n" + pathLoteXML, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // Failures come back as "Erro 94 " plus the message, the same prefix
                    // NfeRecepcao uses.
                    ret = "Erro 94 " + ex.Message;
                }
                finally
                {
                    key.Close();
                }
                return ret;
            }
            else
                return "Falha na autorização da NFe.";
        }

        /// <summary>
        /// Função que envia mensagem do serviço NfeRecepção (uso individual)
        /// </summary>
        /// <param name="pathLoteXML">Caminho contendo o arquivo da NF gerada</param>
        /// <returns>Retorno do WebService (em alguns casos o retorno é completo, em outros apenas o código do recibo do arquivo enviado.</returns>
        public string NfeRecepcao(string pathLoteXML)
        {
            // Sends the file at pathLoteXML through util.NfeRecepcao, with the same error handling
            // as NfeAutorizacao.
            if (nfec.util.Autentica())
            {
                util obj = new util();
                RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                string ret = string.Empty;
                try
                {
                    string wsdl = string.Empty;
                    try
                    {
                        // A missing NfeRecepcao value gives an empty address; a present one is
                        // trimmed.
                        wsdl = key.GetValue("NfeRecepcao").ToString().Trim();
                    }
                    catch
                    {
                        wsdl = string.Empty;
                    }

                    ret = obj.NfeRecepcao(key.GetValue("NoSerieCertificado").ToString(), wsdl, pathLoteXML, key.GetValue("AtivaTrace").ToString() == "1");
                }
                catch (Exception ex)
                {
                    if (nfec.util.ParametroConfig("MsgExcecao", "1") == "1")
                        MessageBox.Show("Erro 94 - NFeRecepcao." + "\r\n" + ex.Message + "\r\n" + pathLoteXML, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    ret = "Erro 94 " + ex.Message;
                }
                finally
                {
                    key.Close();
                }
                return ret;
            }
            else
                return "Falha na recepção.";
        }

        /// <summary>
        /// Função que envia mensagem do serviço RecepcaoDPEC
        /// </summary>
        /// <param name="pathDPECXml">Caminho contendo o arquivo gerado da EPEC</param>
        /// <returns>Retorno do WebService - Status de envio</returns>
        public string RecepcaoDPEC(string pathDPECXml)
        {
            // Sends an envEPEC file through the SCERecepcaoRFB client, stores the answer under
            // retornos, and returns a short status text; there is no try, so any exception reaches
            // the caller.
            if (nfec.util.Autentica())
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                nfec.Certificado cert = new nfec.Certificado();
                // The certificate serial, address and trace flag come from ParametroConfig with
                // "xxx", "" and "" as second arguments.
                string serieCert = nfec.util.ParametroConfig("NoSerieCertificado", "xxx");
                string uri = nfec.util.ParametroConfig("NfeRecepcaoDPEC", "");
                string trace = nfec.util.ParametroConfig("AtivaTrace", "");
                bool lTrace = false;

                if (trace == "1")
                    lTrace = true;

                nfec.servicoDPEC.SCERecepcaoRFB WSDPEC = new nfec.servicoDPEC.SCERecepcaoRFB();
                nfec.servicoDPEC.sceCabecMsg wsdpecCabe = new nfec.servicoDPEC.sceCabecMsg();
                // "1.01" matches the versao that GeraDPEC writes on envEPEC and is reused for the
                // retDPEC wrapper below.
                wsdpecCabe.versaoDados = "1.01";
                WSDPEC.sceCabecMsgValue = wsdpecCabe;
                WSDPEC.Url = uri;

                RegistryKey rgProxy = Registry.CurrentUser.OpenSubKey(chvprm + "\\proxy");
                string strProxy = "http://" + rgProxy.GetValue("Host").ToString() + ":" + rgProxy.GetValue("Porta").ToString();
                string strProxyUser = rgProxy.GetValue("Usuario").ToString();
                string strProxyPass = rgProxy.GetValue("Senha").ToString();
                rgProxy.Close();
                // A proxy is assigned only when both Usuario and Senha are non-empty.
                if (strProxy != string.Empty && strProxyUser != string.Empty && strProxyPass != string.Empty)
                {
                    if (lTrace)
                        MessageBox.Show("uri: " + strProxy + "\r\n" + "Usuario: " + strProxyUser + "\r\n" + "Senha: ****", "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    System.Net.NetworkCredential credential = new System.Net.NetworkCredential(strProxyUser, strProxyPass);
                    System.Net.WebProxy proxyServer = new System.Net.WebProxy();
                    System.Uri newUri = new System.Uri(strProxy);

                    proxyServer.Address = newUri;
                    proxyServer.Credentials = credential;
                    WSDPEC.Proxy = proxyServer;
                }

                // The client certificate is selected by the configured serial number through
                // Certificado.BuscaNroSerie.
                WSDPEC.ClientCertificates.Add(cert.BuscaNroSerie(serieCert, false, lTrace));
                string strXML = string.Empty;
                StreamReader reader = new StreamReader(pathDPECXml);

                // Lines are joined without separators before LoadXml, so the XML must not rely on
                // line breaks inside text values.
                while (reader.Peek() >= 0)
                    strXML += reader.ReadLine();
                reader.Close();

                XmlDocument WSDXml = new XmlDocument();
                WSDXml.LoadXml(strXML);
                if (lTrace)
                    MessageBox.Show(WSDXml.DocumentElement.InnerXml, "Envio de Msg - SCERecepcaoRFB (Serviço de Contingência DPEC)");

                XmlNode Retorno = WSDPEC.sceRecepcaoDPEC(WSDXml.DocumentElement);
                // The answer is taken as its inner XML, or as its text when it has no child
                // markup.
                string strRetorno = (Retorno.InnerXml == string.Empty ? Retorno.InnerText : Retorno.InnerXml);

                WSDPEC.Dispose();

                if (lTrace)
                    MessageBox.Show(Retorno.InnerText, "Retorno de Msg - SCERecepcaoRFB (Serviço de Contingência DPEC)");

                // The answer is saved as "<nRegDPEC>-rec.xml" in retornos, wrapped in a retDPEC
                // element with versao "1.01".
                StreamWriter gravaArq = new StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\retornos\" + RetornaValorTag(strRetorno, "nRegDPEC") + "-rec.xml");
                gravaArq.WriteLine("<retDPEC versao=\"" + wsdpecCabe.versaoDados + "\">" + strRetorno + "</retDPEC>");
                gravaArq.Close();

                // The EPEC file is moved only when "nRegDPEC" appears after the first character of
                // the answer.
                if (strRetorno.IndexOf("nRegDPEC") > 0)
                {
                    // Takes 20 characters after the last backslash: "000000000057-env-epec.xml"
                    // gives "000000000057-env-epe"; a shorter file name throws.
                    string nomearq = pathDPECXml.Substring(pathDPECXml.LastIndexOf("\\") + 1, 20);
                    // The moved file is named "<20 characters>-nRegDPEC<number>.xml" in
                    // lotes\transmitidos, and that path is then shown to the user.
                    File.Move(pathDPECXml, (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + "\\nfce\\lotes\\transmitidos\\" + nomearq + "-nRegDPEC" + RetornaValorTag(strRetorno, "nRegDPEC") + ".xml");
                    MessageBox.Show((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + "\\nfce\\lotes\\transmitidos\\" + nomearq + "-nRegDPEC" + RetornaValorTag(strRetorno, "nRegDPEC") + ".xml");
                }
                key.Close();

                // The namespaced cStat opening tag text is removed from the extracted value; a
                // non-empty status gets a "-" suffix to separate it from the motive.
                string sStat = RetornaValorTag(strRetorno, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
                if (sStat != string.Empty)
                    sStat += "-";

                // With cStat "A", xMotivo "B" and nRegDPEC "C" the method returns "A-B#C".
                strRetorno = RetornaValorTag(strRetorno, "xMotivo") + "#" + RetornaValorTag(strRetorno, "nRegDPEC");
                strRetorno = strRetorno.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
                return strRetorno == string.Empty ? Retorno.InnerText : sStat + strRetorno;
            }
            else
                return "Falha no processamento.";
        }

        /// <summary>
        /// Consulta de uma NFC-e pela chave de acesso
        /// </summary>
        /// <param name="chNFe">Chave de acesso de 44 digitos</param>
        /// <returns>String contendo o XML de retorno da consulta</returns>
        public string NfeConsulta(string chNFe)
        {
            // Queries one access key through util.NfeConsulta with the environment, certificate
            // serial and trimmed address.
            if (nfec.util.Autentica())
            {
                nfec.util obj = new util();
                RegistryKey key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                string ret = string.Empty;
                try
                {
                    string wsdl = string.Empty;
                    try
                    {
                        // A missing NfeConsultaProtocolo value gives an empty address; Ambiente,
                        // NoSerieCertificado and AtivaTrace must exist.
                        wsdl = key.GetValue("NfeConsultaProtocolo").ToString().Trim();
                    }
                    catch
                    {
                        wsdl = string.Empty;
                    }

                    ret = obj.NfeConsulta(key.GetValue("Ambiente").ToString(), key.GetValue("NoSerieCertificado").ToString(), wsdl, chNFe, key.GetValue("AtivaTrace").ToString() == "1");
                }
                catch (Exception ex)
                {
                    if (nfec.util.ParametroConfig("MsgExcecao", "1") == "1")
                        MessageBox.Show("Erro 93 - NFeConsulta." + "\r\n" + ex.Message + "\r\n" + chNFe, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // The key is passed on unchecked; failures come back as "Erro 93 " plus the
                    // exception message.
                    ret = "Erro 93 " + ex.Message;
                }
                finally
                {
                    key.Close();
                }
                return ret;
            }
            else
                return "Falha na consulta.";
        }
    }
}
