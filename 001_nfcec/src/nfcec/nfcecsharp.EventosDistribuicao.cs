/*
 * Builds the XML requests for NF-e events (correction letter, recipient manifestation) and for
 * distribution queries (DF-e distribution, NF-e addressed to the company, NF-e download). Each
 * request is written to a file under the configured PathPrincipal, and that file path is passed to
 * a method of a new util instance that calls the web service. Every public method first calls
 * util.Autentica and returns a fixed failure text when it is false. The two event methods sign
 * their file with AssinarArquivoXML, then look for the signed copy under an assinado folder and
 * wrap its text in an envEvento lote file before sending. Only GeraCCe post-processes the reply:
 * it reads a fixed return file and saves the signed event plus that reply as a procEventoNFe file.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using nfec;

namespace nfcec
{
    public partial class nfcecsharp : Infecsharp
    {
        /// <summary>
        /// Returns a status text for the user: "Envio concluído." with motive and protocol when the
        /// reply carries an nProt, a failure text with the motive otherwise, or the text of the
        /// step that stopped (signing, missing signed file, lote write, empty reply).
        /// </summary>
        public String GeraCCe(String chnfe, String seq,
                                  String tpEvento, String dhEvento, String xCorrecao)
        {
            if (util.Autentica())
            {
                StringBuilder Texto = new StringBuilder();
                chnfe = util.LimpaTexto(chnfe.Trim());

                Texto.Append("<evento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                // The Id is "ID" + tpEvento + key + sequence as two digits. For example, tpEvento
                // "110110", a 44-digit key and seq "1" give "ID110110" + key + "01". A seq that is
                // not an integer makes Convert.ToInt32 throw, and a seq of 100 or more gives three
                // digits.
                Texto.Append("<infEvento Id=\"ID" + tpEvento + chnfe + string.Format("{0:D2}", Convert.ToInt32(seq)) + "\">");
                // cOrgao is the IBGE code of the configured UnidadeFederada, so the correction
                // letter goes to the state body, while GeraManifestacao uses the fixed 91.
                Texto.Append("<cOrgao>" + util.CodUFIBGE(util.ParametroConfig("UnidadeFederada", "")).ToString() + "</cOrgao>");
                Texto.Append("<tpAmb>" + util.ParametroConfig("Ambiente", "2") + "</tpAmb>");

                Texto.Append("<CNPJ>" +
                             util.LimpaTexto(util.ParametroConfig("CNPJ", String.Empty)) +
                             "</CNPJ>");

                Texto.Append("<chNFe>" + chnfe + "</chNFe>");
                Texto.Append("<dhEvento>" + dhEvento + "</dhEvento>");
                Texto.Append("<tpEvento>" + tpEvento + "</tpEvento>");
                // nSeqEvento takes seq as typed and trimmed, without the zero padding used in the
                // Id above.
                Texto.Append("<nSeqEvento>" + seq.Trim() + "</nSeqEvento>");
                Texto.Append("<verEvento>1.00</verEvento>");
                Texto.Append("<detEvento versao=\"1.00\">");
                Texto.Append("  <descEvento>Carta de Correcao</descEvento>");
                // SecurityElement.Escape turns <, >, &, " and ' into entities, so free correction
                // text cannot break the XML.
                Texto.Append("  <xCorrecao>" + SecurityElement.Escape(xCorrecao.Trim()) + "</xCorrecao>");
                Texto.Append("  <xCondUso>A Carta de Correcao e disciplinada pelo paragrafo 1o-A do art. 7o do Convenio S/N, de 15 de dezembro de 1970 e pode ser utilizada para regularizacao de erro ocorrido na emissao de documento fiscal, desde que o erro nao esteja relacionado com: I - as variaveis que determinam o valor do imposto tais como: base de calculo, aliquota, diferenca de preco, quantidade, valor da operacao ou da prestacao; II - a correcao de dados cadastrais que implique mudanca do remetente ou do destinatario; III - a data de emissao ou de saida.</xCondUso>");
                Texto.Append("</detEvento>");
                Texto.Append("</infEvento>");
                Texto.Append("</evento>");

                // --- ASSINA XML... INICIO
                String pathPrincipal = util.ParametroConfig("PathPrincipal", Application.StartupPath);
                // Written as CCe<key>.xml in nfce\arquivos. A later call for the same key
                // overwrites it, and the signed copy looked for below is derived from this same
                // name.
                String arqEnvCCe = pathPrincipal + @"\nfce\arquivos\CCe" + chnfe + ".xml";
                // StreamWriter(path) writes UTF-8 without a BOM, and no XML declaration is written
                // to this unsigned file.
                var sw = new StreamWriter(arqEnvCCe);
                try { sw.Write(Texto.ToString()); }
                finally { sw.Close(); }
                String auxRetorno = this.AssinarArquivoXML(arqEnvCCe, "infEvento");
                // Success is detected by the word "sucesso" in the signer's reply at an index
                // above 0. A reply starting with "sucesso" gives index 0 and is treated as a
                // failure.
                if (auxRetorno.IndexOf("sucesso") > 0)
                {
                    // --- GERA XML PARA ENVIO NA SEFAZ-RS -> INICIO
                    String arq = pathPrincipal + @"\nfce\arquivos\assinado\CCe" + chnfe + "-assinado.xml";
                    if (File.Exists(arq))
                    {
                        var auxText = new StringBuilder();
                        // The lote file goes to nfce\arquivos\CCe\, a folder that is not created
                        // here. If it is missing, the StreamWriter throws, the catch below reports
                        // it and auxOk stops the sending.
                        string arqCCeLote = pathPrincipal + @"\nfce\arquivos\CCe\" + chnfe + "-CCe.xml";
                        var sr = new StreamReader(arq);
                        // auxOk is the only gate between writing the lote and calling the service.
                        bool auxOk = true;
                        try
                        {
                            sw = new StreamWriter(arqCCeLote);
                            sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            sw.WriteLine("<envEvento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                            // idLote is fixed at 999 for every lote.
                            sw.WriteLine("<idLote>999</idLote>");

                            // The signed text is kept in auxText because it is needed twice:
                            // inside envEvento here and inside procEventoNFe after the reply.
                            while (!sr.EndOfStream)
                                auxText.AppendLine(sr.ReadLine());

                            sw.WriteLine(auxText.ToString());
                            sw.WriteLine("</envEvento>");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Falha na tentativa de escrita do arquivo CC-e de lote." + "\r\n" + "Contate o administrador de sistemas." + "\r\n" + arqCCeLote + "\r\n" + ex.Message, "CC-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            auxOk = false;
                        }
                        finally
                        {
                            // Both streams are closed whether or not the write failed. sw may
                            // still point at the first, already closed writer if the new one could
                            // not be created.
                            sw.Close();
                            sr.Close();
                        }

                        if (auxOk)
                        {
                            // --- GERA XML PARA ENVIO NA SEFAZ-RS -> FIM
                            // --- ENVIA ARQUIVO PARA SEFAZ -> INICIO
                            var NFE = new util();
                            // The arguments are the certificate serial (default "xxx"), the
                            // NFeRecepcaoEvento service address, the lote path, and tracing, which
                            // is on only when AtivaTrace is exactly "1".
                            auxRetorno = NFE.CCeRecepcao(util.ParametroConfig("NoSerieCertificado", "xxx"),
                                              util.ParametroConfig("NFeRecepcaoEvento", ""), arqCCeLote,
                                              util.ParametroConfig("AtivaTrace", "0") == "1" ? true : false);
                            // An empty reply skips all post-processing and falls through to return
                            // the empty auxRetorno.
                            if (auxRetorno != string.Empty)
                            {
                                auxRetorno += "  ## 135#Evento registrado e vinculado a NF-e";

                                // --- ARQUIVO CCe processado -- INICIO
                                StringBuilder procEvento = new StringBuilder();

                                procEvento.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                procEvento.AppendLine("<procEventoNFe versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                                // The signed evento from the lote step becomes the first part of
                                // procEventoNFe, and the returned retEvento follows it.
                                procEvento.AppendLine(auxText.ToString().Trim());

                                procEvento.AppendLine("<retEvento versao=\"1.00\">");
                                XmlDocument xmlDoc = new XmlDocument();
                                // The reply is read from the fixed file nfce\retornos\ret-CCe.xml,
                                // not from auxRetorno, so the service call must have written it
                                // there.
                                String arqCCeRet = pathPrincipal + @"\nfce\retornos\ret-CCe.xml";
                                xmlDoc.Load(arqCCeRet);
                                XmlNodeList lst = xmlDoc.DocumentElement.ChildNodes;
                                // Index 6 is the seventh child of retEnvEvento in the layout
                                // idLote, tpAmb, verAplic, cOrgao, cStat, xMotivo, retEvento. A
                                // reply with fewer than seven children gives null here.
                                var retEvento = lst.Item(6);

                                if (!(retEvento.InnerXml.IndexOf("infEvento") > 0))
                                    procEvento.AppendLine("<infEvento xmlns=\"http://www.portalfiscal.inf.br/nfe\">");

                                procEvento.AppendLine(retEvento.InnerXml);

                                if (!(retEvento.InnerXml.IndexOf("infEvento") > 0))
                                    procEvento.AppendLine("</infEvento>");

                                procEvento.AppendLine("</retEvento>");
                                procEvento.AppendLine("</procEventoNFe>");
                                // --- ARQUIVO CCe processado -- FIM


                                string auxArqProc = string.Empty;
                                // A non-empty nProt in the reply decides between saving the
                                // processed event and returning the failure motive.
                                if (!string.IsNullOrEmpty(RetornaValorTag(retEvento.InnerXml, "nProt")))
                                {
                                    // Key digits 3 to 6 (YYMM in the key layout) give a folder
                                    // "20YYMM" under nfe\arquivos\procNFe. Unlike the lote folder,
                                    // it is created when missing.
                                    auxArqProc = pathPrincipal + @"\nfe\arquivos\procNFe\20" + chnfe.Substring(2, 4) + @"\";
                                    if (!Directory.Exists(auxArqProc)) Directory.CreateDirectory(auxArqProc);
                                    // The name is tpEvento-key-procEventoNfe.xml, so a later
                                    // correction letter for the same key overwrites the earlier
                                    // processed file.
                                    auxArqProc = auxArqProc + tpEvento + "-" + chnfe + "-procEventoNfe.xml";
                                    sw = new System.IO.StreamWriter(auxArqProc);
                                    sw.WriteLine(procEvento.ToString());
                                    sw.Close();

                                    // InnerXml repeats the namespace declaration on a top-level
                                    // child, so the Replace turns that xMotivo start tag into a
                                    // plain <xMotivo> before the tag lookup.
                                    return "Envio concluído." + "\r\n" +
                                        "Motivo: " +
                                        RetornaValorTag(retEvento.InnerXml.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<xMotivo>"),
                                        "xMotivo") + "\r\n" +
                                                              "Protocolo: " + RetornaValorTag(retEvento.InnerXml, "nProt");
                                }
                                else
                                    return "Falha no Envio da Carta de Correção." + "\r\n" +
                                       "Motivo: " +
                                       RetornaValorTag(retEvento.InnerXml.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", "<xMotivo>"),
                                       "xMotivo");
                            }
                            // --- ENVIA ARQUIVO PARA SEFAZ -> FIM
                        }
                        else
                            auxRetorno = "Evento não processado.";
                    }
                    else
                        auxRetorno = "Arquivo XML Assinado não localizado." + util.MostrarMensagem("Arquivo XML Assinado não localizado." + "\r\n" + arq,
                                                           "CC-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                    auxRetorno += util.MostrarMensagem("Falha ao assinar XML." + "\r\n" + "Tente novamente." + "\r\n" + auxRetorno, "CC-e", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // Reached only when no return above ran: an empty reply, "Evento não processado.",
                // the missing signed file text, or the signer's reply with the message result
                // appended.
                return auxRetorno;
            }
            else
                return "Falha na geração.";
        }

        /// <summary>
        /// Follows the same write, sign, wrap and send sequence as GeraCCe, but uses ConfRecebto
        /// file names and returns the ManifestacaoRecepcao reply unprocessed. On a signing failure
        /// it returns the signer's own reply text.
        /// </summary>
        public String GeraManifestacao(String chnfe, String seq,
                                  String tpEvento, String dhEvento, String xJust)
        {
            if (util.Autentica())
            {
                StringBuilder Texto = new StringBuilder();
                chnfe = util.LimpaTexto(chnfe.Trim());


                String auxDescEvento = string.Empty;
                // Maps the four manifestation codes to their descriptions. Any other tpEvento
                // leaves descEvento empty, and the request is still built and sent.
                switch (tpEvento)
                {
                    case "210200":
                        auxDescEvento = "Confirmacao da Operacao";
                        break;

                    case "210210":
                        auxDescEvento = "Ciencia da Operacao";
                        break;

                    case "210220":
                        auxDescEvento = "Desconhecimento da Operacao";
                        break;

                    case "210240":
                        auxDescEvento = "Operacao nao Realizada";
                        break;
                }


                Texto.Append("<evento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                Texto.Append("<infEvento Id=\"ID" + tpEvento + chnfe + string.Format("{0:D2}", Convert.ToInt32(seq)) + "\">");
                // 91 is the code of the national environment, so manifestation events are sent
                // with that organ code whatever UF is configured.
                Texto.Append("<cOrgao>91</cOrgao>");
                Texto.Append("<tpAmb>" + util.ParametroConfig("Ambiente", "2") + "</tpAmb>");

                Texto.Append("<CNPJ>" +
                             util.LimpaTexto(util.ParametroConfig("CNPJ", String.Empty)) +
                             "</CNPJ>");

                Texto.Append("<chNFe>" + chnfe + "</chNFe>");
                Texto.Append("<dhEvento>" + dhEvento + "</dhEvento>");
                Texto.Append("<tpEvento>" + tpEvento + "</tpEvento>");
                Texto.Append("<nSeqEvento>" + seq.Trim() + "</nSeqEvento>");
                Texto.Append("<verEvento>1.00</verEvento>");
                Texto.Append("<detEvento versao=\"1.00\">");
                Texto.Append("  <descEvento>" + auxDescEvento + "</descEvento>");

                // xJust is sent only when it is not blank after trimming, and it is escaped like
                // xCorrecao.
                if (xJust.Trim() != string.Empty)
                    Texto.Append("  <xJust>" + SecurityElement.Escape(xJust.Trim()) + "</xJust>");

                Texto.Append("</detEvento>");
                Texto.Append("</infEvento>");
                Texto.Append("</evento>");

                // --- ASSINA XML... INICIO
                String pathPrincipal = util.ParametroConfig("PathPrincipal", Application.StartupPath);
                String arqEnvCCe = pathPrincipal + @"\nfce\arquivos\ConfRecebto" + chnfe + ".xml";
                var sw = new StreamWriter(arqEnvCCe);
                try { sw.Write(Texto.ToString()); }
                finally { sw.Close(); }
                String auxRetorno = this.AssinarArquivoXML(arqEnvCCe, "infEvento");
                if (auxRetorno.IndexOf("sucesso") > 0)
                {
                    // --- GERA XML PARA ENVIO NA SEFAZ-RS -> INICIO
                    String arq = pathPrincipal + @"\nfce\arquivos\assinado\ConfRecebto" + chnfe + "-assinado.xml";
                    if (File.Exists(arq))
                    {
                        var auxText = new StringBuilder();
                        // Unlike the CC-e lote, this lote goes inside the assinado folder, in a
                        // ConfRecebto subfolder that is not created here.
                        string arqCCeLote = pathPrincipal + @"\nfce\arquivos\assinado\ConfRecebto\" + chnfe + "-ConfRecebto.xml";
                        var sr = new StreamReader(arq);
                        bool auxOk = true;
                        try
                        {
                            sw = new StreamWriter(arqCCeLote);
                            sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            sw.WriteLine("<envEvento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                            sw.WriteLine("<idLote>999</idLote>");

                            while (!sr.EndOfStream)
                                auxText.AppendLine(sr.ReadLine());

                            sw.WriteLine(auxText.ToString());
                            sw.WriteLine("</envEvento>");
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Falha na tentativa de escrita do arquivo de lote do evento Manifestação do Destinatário." + "\r\n" + "Contate o administrador de sistemas." + "\r\n" + arqCCeLote + "\r\n" + ex.Message,
                                            "Manifestação do Destinatário", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            auxOk = false;
                        }
                        finally
                        {
                            sw.Close();
                            sr.Close();
                        }

                        if (auxOk)
                        {
                            // --- GERA XML PARA ENVIO NA SEFAZ-RS -> FIM
                            // --- ENVIA ARQUIVO PARA SEFAZ -> INICIO
                            var NFE = new util();

                            auxRetorno = NFE.ManifestacaoRecepcao(util.ParametroConfig("NoSerieCertificado", "xxx"),
                                                                  util.ParametroConfig("NFeManifestacao", ""), arqCCeLote,
                                                                  util.ParametroConfig("AtivaTrace", "0") == "1" ? true : false);
                        }
                        else
                            auxRetorno = "Evento não processado.";
                    }
                    else
                    {
                        // In this branch the user sees a message box and also receives the same
                        // text as the return value.
                        auxRetorno = "Arquivo XML Assinado não localizado.";
                        MessageBox.Show("Arquivo XML Assinado não localizado." + "\r\n" + arq,
                                      "Manifestação do Destinatário", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                else
                    MessageBox.Show("Falha ao assinar XML." + "\r\n" + "Tente novamente." + "\r\n" + auxRetorno,
                                                  "Manifestação do Destinatário", MessageBoxButtons.OK, MessageBoxIcon.Information);

                return auxRetorno;
            }
            else
                return "Falha na geração.";
        }

        /// <summary>
        /// Builds a distDFeInt request for one of three query forms and returns whatever
        /// NFEDistribuicaoDFe returns, or an empty string when the request file is missing.
        /// </summary>
        public String DistribuicaoDFe(String NSU, String CNPJ, String cUFAutor, String chNFe, Boolean ultNSU)
        {
            if (util.Autentica())
            {
                if (!string.IsNullOrEmpty(NSU))
                {
                    //Peencher com zeros a esquerda quando ele não tiver com o tamanho mínimo de 15 digitos
                    if (NSU.Length < 15)
                    {
                        // Left-pads with zeros to 15 characters, for example "123" becomes
                        // "000000000000123". A value already 15 or more characters long is left as
                        // it is.
                        for (int i = NSU.Length; i < 15; i++)
                        {
                            NSU = "0" + NSU;
                        }
                    }
                }

                StringBuilder Texto = new StringBuilder();

                Texto.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

                Texto.Append("<distDFeInt xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.01\">");


                // This reads the "Ambiente" parameter with an empty default, while the event
                // methods read it with default "2".
                Texto.Append("<tpAmb>" + util.ParametroConfig("Ambiente", "") + "</tpAmb>");
                // cUFAutor is optional and is emitted only when it is given.
                if (!string.IsNullOrEmpty(cUFAutor))
                    Texto.Append("<cUFAutor>" + cUFAutor + "</cUFAutor>");

                // The tag is chosen by length alone: an 11-digit CPF goes as CPF, and a 14-digit
                // CNPJ goes as CNPJ. The value is not cleaned, so a formatted CPF such as
                // "123.456.789-09" (14 characters) would be sent in a CNPJ tag.
                if (CNPJ.Length < 12)
                {
                    Texto.Append("<CPF>" + CNPJ + "</CPF>");
                }
                else
                    Texto.Append("<CNPJ>" + CNPJ + "</CNPJ>");

                // The query form is chosen in this order. With ultNSU false and no chNFe, a
                // consNSU is sent with the padded NSU, which may be empty. Otherwise a non-empty
                // NSU wins, so ultNSU false plus a key plus NSU "5" sends distNSU with
                // 000000000000005. consChNFe is used only when NSU is empty.
                if (!ultNSU && string.IsNullOrEmpty(chNFe))
                {
                    Texto.Append("<consNSU>");
                    Texto.Append("<NSU>" + NSU + "</NSU>");
                    Texto.Append("</consNSU>");
                }
                else if (!string.IsNullOrEmpty(NSU))
                {
                    Texto.Append("<distNSU>");
                    Texto.Append("<ultNSU>" + NSU + "</ultNSU>");
                    Texto.Append("</distNSU>");
                }
                else
                {
                    Texto.Append("<consChNFe>");
                    Texto.Append("<chNFe>" + chNFe + "</chNFe>");
                    Texto.Append("</consChNFe>");
                }

                Texto.Append("</distDFeInt>");

                String pathPrincipal = util.ParametroConfig("PathPrincipal", Application.StartupPath);
                // A single fixed file name is rewritten on every call, so two overlapping queries
                // would share it.
                String arqConsProt = pathPrincipal + @"\nfce\arquivos\DistribuicaoDFe.xml";
                var sw = new StreamWriter(arqConsProt);
                try { sw.Write(Texto.ToString()); }
                finally { sw.Close(); }

                string auxRetorno = string.Empty;
                if (File.Exists(arqConsProt))
                {
                    var NFE = new util();
                    auxRetorno = NFE.NFEDistribuicaoDFe(util.ParametroConfig("NoSerieCertificado", "xxx"), util.ParametroConfig("NFeDistribuicaoDFe", ""),
                                                                                                               arqConsProt, util.ParametroConfig("AtivaTrace", "0") == "1" ? true : false);
                }

                return auxRetorno;
            }
            else
                return "Falha na consulta.";
        }

        /// <summary>
        /// Builds a consNFeDest query with indNFe, indEmi and ultNSU passed through unchanged. The
        /// configured CNPJ is sent without the LimpaTexto cleaning used by the event methods.
        /// </summary>
        public String ConsultaDest(String indNFe, String indEmi, String ultNSU)
        {
            if (util.Autentica())
            {
                StringBuilder Texto = new StringBuilder();

                Texto.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

                Texto.Append("<consNFeDest versao=\"1.01\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                Texto.Append("<tpAmb>" + util.ParametroConfig("Ambiente", "") + "</tpAmb>");
                Texto.Append("<xServ>CONSULTAR NFE DEST</xServ>");
                Texto.Append("<CNPJ>" + util.ParametroConfig("CNPJ", "") + "</CNPJ>");
                Texto.Append("<indNFe>" + indNFe + "</indNFe>");
                Texto.Append("<indEmi>" + indEmi + "</indEmi>");
                Texto.Append("<ultNSU>" + ultNSU + "</ultNSU>");


                Texto.Append("</consNFeDest>");

                String pathPrincipal = util.ParametroConfig("PathPrincipal", Application.StartupPath);
                String arqConsProt = pathPrincipal + @"\nfce\arquivos\ConsultaDest.xml";
                var sw = new StreamWriter(arqConsProt);
                try { sw.Write(Texto.ToString()); }
                finally { sw.Close(); }

                string auxRetorno = string.Empty;
                if (File.Exists(arqConsProt))
                {
                    // --- CONSULTA RECIBO PARA SEFAZ -> INICIO
                    var NFE = new util();
                    auxRetorno = NFE.NFeConsultaDest(util.ParametroConfig("NoSerieCertificado", "xxx"),
                                                                  util.ParametroConfig("NfeConsultaDest", ""),
                                                                  arqConsProt,
                                                                  util.ParametroConfig("AtivaTrace", "0") == "1" ? true : false);
                }

                return auxRetorno;
            }
            else
                return "Falha na consulta.";
        }

        /// <summary>
        /// Returns the path where the downloaded NF-e is expected. This is the pathNFe argument
        /// when one is given, otherwise nfce\arquivos\DownloadNFe\&lt;key&gt;.xml.
        /// </summary>
        public String DonwloadNFe(String chNFe, String pathNFe)
        {
            if (util.Autentica())
            {
                StringBuilder Texto = new StringBuilder();

                chNFe = util.LimpaTexto(chNFe.Trim());

                Texto.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                Texto.Append("<downloadNFe versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");

                Texto.Append("<tpAmb>" + util.ParametroConfig("Ambiente", "") + "</tpAmb>");
                Texto.Append("<xServ>DOWNLOAD NFE</xServ>");
                Texto.Append("<CNPJ>" + util.ParametroConfig("CNPJ", "") + "</CNPJ>");
                Texto.Append("<chNFe>" + chNFe + "</chNFe>");

                Texto.Append("</downloadNFe>");


                String pathPrincipal = util.ParametroConfig("PathPrincipal", Application.StartupPath);
                String arqEnvDownloadNF = pathPrincipal + @"\nfce\arquivos\DownloadNFe" + chNFe + ".xml";
                String arqRetDownloadNF = string.Empty;

                // Only an empty string selects the default folder. A null pathNFe goes to the else
                // branch and makes the method return null.
                if (pathNFe == string.Empty)
                {
                    arqRetDownloadNF = pathPrincipal + @"\nfce\arquivos\DownloadNFe\" + chNFe + ".xml";
                }
                else
                {
                    arqRetDownloadNF = pathNFe;
                }

                var sw = new StreamWriter(arqEnvDownloadNF);
                try { sw.Write(Texto.ToString()); }
                finally { sw.Close(); }

                String Nfe = string.Empty;
                bool auxOk = false;
                if (File.Exists(arqEnvDownloadNF))
                {
                    auxOk = true;

                    if (auxOk)
                    {
                        var NFE = new util();
                        // The result is used below as a file path by Load and File.Move, so
                        // NFeDownloadNF must return the path of the saved service reply.
                        Nfe = NFE.NFeDownloadNF(util.ParametroConfig("NoSerieCertificado", "xxx"),
                                        util.ParametroConfig("NfeDownloadNF", ""), arqEnvDownloadNF,
                                        util.ParametroConfig("AtivaTrace", "0") == "1" ? true : false);

                        XmlDocument xmlRetorno = new XmlDocument();
                        xmlRetorno.Load(Nfe);

                        // The file is moved only when the response contains "processado" and
                        // "disponibilizado" after its first character. Without "disponibilizado"
                        // a message is returned; without "processado" the path may not exist.
                        if (xmlRetorno.InnerXml.IndexOf("processado") > 0)
                        {
                            if (xmlRetorno.InnerXml.IndexOf("disponibilizado") > 0)
                            {
                                // The old target file is deleted first because File.Move throws
                                // when the destination already exists.
                                if (File.Exists(arqRetDownloadNF))
                                    File.Delete(arqRetDownloadNF);

                                File.Move(Nfe, arqRetDownloadNF);

                            }
                            else
                            {
                                return "Nota não disponível para Download.";
                            }
                        }
                    }
                }
                else
                    MessageBox.Show("Arquivo XML não localizado." + "\r\n" + arqEnvDownloadNF,
                                      "Download NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);

                // This is also returned after the request file was not found, once the message box
                // is closed.
                return arqRetDownloadNF;
            }
            else
                return "Falha no download.";
        }
    }
}
