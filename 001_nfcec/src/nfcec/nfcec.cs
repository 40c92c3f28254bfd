/*
 * Builds, signs and sends one fiscal event for a given key, and reports the outcome as text
 * instead of throwing. Produto reads product code, name and version from XML embedded in the
 * class. EventoConcFinanceira runs only after nfec.util.Autentica succeeds, then takes several
 * steps in order. It writes the event XML under the PathPrincipal folder. It signs that file
 * through nfec.util. It wraps the signed file in an envEvento batch under nfce\lotes. It sends the
 * batch with RecepcaoEvento. Last, it reads the response with RetornaValorTag, a regex helper.
 */
#define TRACE

using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using nfec;
using System.ServiceModel;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace nfcec
{
    internal class Produto
    {
        /// <summary>
        /// Parsed by the constructor. The produto element must carry linguagem='c#', and its first
        /// three children must come in the order cprod, xprod, versao, because they are read by
        /// position and not by name.
        /// </summary>
        public static string licenca = "<licenca>  "+ "\r\n" +
	            "\t            <produto linguagem='c#'>" + "\r\n" +
		            "\t\t            <cprod>6</cprod>" + "\r\n" +
		            "\t\t            <xprod>nfcec.dll</xprod>" + "\r\n" +
		            "\t\t            <versao>v1.1</versao>" + "\r\n" +
	            "\t            </produto>"+ "\r\n" +
            "            </licenca>";
        
        /// <summary>
        /// These start empty and stay empty if parsing fails, because the constructor only assigns
        /// them inside the loop.
        /// </summary>
        public string cprod = "";
        public string xprod = "";
        public string versao = "";
        public Produto()
        {
            XmlDocument xml = new XmlDocument();

            try
            {
                xml.LoadXml(licenca.ToString());

                // Every child of licenca is checked; if several have linguagem 'c#', the last one
                // read overwrites the fields.
                for (int i = 0; i <= xml.SelectSingleNode("licenca").ChildNodes.Count - 1; i++)
                {
                    // A child with no linguagem attribute makes Attributes["linguagem"] null,
                    // which throws here and ends the loop in the catch block.
                    if (xml.SelectSingleNode("licenca").ChildNodes[i].Attributes["linguagem"].InnerText == "c#")
                    {
                        cprod = xml.SelectSingleNode("licenca").ChildNodes[i].ChildNodes[0].InnerXml;
                        xprod = xml.SelectSingleNode("licenca").ChildNodes[i].ChildNodes[1].InnerText;
                        versao = xml.SelectSingleNode("licenca").ChildNodes[i].ChildNodes[2].InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is only shown in a dialog and not rethrown, so the object is still
                // created, with empty or partly filled fields.
                MessageBox.Show(ex.Message, "Falha ao consultar arquivo com Códigos dos Produtos", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }
        
        /// <summary>
        /// Código do produto
        /// </summary>
        /// <returns></returns>
        public string getCprod()
        {
            return cprod;
        }

        /// <summary>
        /// Nome do produto
        /// </summary>
        /// <returns></returns>
        public string getXprod()
        {
            return xprod;
        }

        /// <summary>
        /// Versão do Produto que foi contratado
        /// </summary>
        /// <returns></returns>
        public string getVersao()
        {
            return versao;
        }

    }
    /// <summary>
    /// Classe de interface COM
    /// </summary>
    public partial class nfcecsharp : Infecsharp
    {
        /// <summary>
        /// The caller's values go into the XML as given, with no escaping or checks. Every outcome,
        /// including failures, comes back as a message string.
        /// </summary>
        public string EventoConcFinanceira(string idLote, string chnfe, string seqEvento, string CNPJBenef, string UF, string vPag, string tPag, string dPag, string CNPJIF, string cAut)
        {
            if (nfec.util.Autentica())
            {
                // When AtivaTrace is "1", a dialog shows the inputs, and the flag is also passed
                // to RecepcaoEvento.
                bool trace = (nfec.util.ParametroConfig("AtivaTrace", "0") == "1");
                string path = nfec.util.ParametroConfig("PathPrincipal", Application.StartupPath);

                StringBuilder sb = new StringBuilder();

                // The trimmed, cleaned key is used in the Id, in every file name and in the folder
                // name built later, so all of them must agree.
                chnfe = nfec.util.LimpaTexto(chnfe.Trim());

                if (trace)
                    MessageBox.Show("Trace: EventoConcFinanceira" + "\r\n" +
                        "idLote: " + idLote + "\r\n" +
                        "chnfe: " + chnfe + "\r\n" +
                        "seqEvento: " + seqEvento);

                sb.Append("<evento xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.00\">");
                // Id is the fixed prefix plus the key plus the sequence padded to two digits: with
                // seqEvento "3" it ends in "03". A value of 100 or more keeps three digits, and a
                // non-numeric seqEvento throws FormatException, which is not caught here.
                sb.Append("<infEvento Id=\"ID110750" + chnfe + string.Format("{0:D2}", Convert.ToInt32(seqEvento)) + "\">");
                sb.Append("<cOrgao>91</cOrgao>");
                sb.Append("<tpAmb>" + nfec.util.ParametroConfig("Ambiente", "") + "</tpAmb>");
                // A cleaned value of 11 characters is written as CPF; any other length, empty
                // included, is written as CNPJ.
                string cgc = (nfec.util.LimpaTexto(nfec.util.ParametroConfig("CNPJ", string.Empty)));
                if (cgc.Length == 11)
                    sb.Append("<CPF>" + cgc + "</CPF>");
                else
                    sb.Append("<CNPJ>" + cgc + "</CNPJ>");
                sb.Append("<chNFe>" + chnfe + "</chNFe>");

                TimeZone localZone = TimeZone.CurrentTimeZone;
                DateTime currentDate = localZone.ToLocalTime(DateTime.Now);
                // The TimeZone setting, when present, replaces the local offset, which "zzz"
                // renders as, for example, "-03:00".
                string tzd = nfec.util.ParametroConfig("TimeZone", currentDate.ToString("zzz"));

                sb.Append("<dhEvento>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss" + tzd) + "</dhEvento>");

                sb.Append("<tpEvento>110750</tpEvento>");
                // nSeqEvento uses the raw string, so "3" appears here unpadded while the Id
                // carries "03".
                sb.Append("<nSeqEvento>" + seqEvento + "</nSeqEvento>");
                sb.Append("<verEvento>1.00</verEvento>");
                sb.Append("<detEvento versao=\"1.00\">");
                sb.Append("<descEvento>ECONF</descEvento>");
                sb.Append("<CNPJ>" + CNPJBenef + "</CNPJ>");
                sb.Append("<UF>" + UF+ "</UF>");
                sb.Append("<vPag>" + vPag + "</vPag>");
                sb.Append("<tPag>" + tPag + "</tPag>");
                sb.Append("<dPag>" + dPag + "</dPag>");
                sb.Append("<CNPJIF>" + CNPJIF + "</CNPJIF>");
                sb.Append("<cAut>" + cAut + "</cAut>");
                sb.Append("</detEvento>");

                sb.Append("</infEvento>");
                sb.Append("</evento>");

                // An existing file with this name is overwritten. The writer is closed in finally,
                // so the file is released before AssinarXML reads it.
                string arqxml = path +  @"\nfce\arquivos\" + chnfe + @"-envEvento.xml"; 

                StreamWriter sw = new StreamWriter(arqxml);
                try
                {
                    sw.Write(sb.ToString());
                }
                finally
                {
                    sw.Close();
                }
                nfec.util Util = new nfec.util();
                // Only the infEvento element is signed. The certificate serial comes from
                // NoSerieCertificado, with "xxx" as the fallback.
                string retEnvEvento = Util.AssinarXML(arqxml, nfec.util.ParametroConfig("NoSerieCertificado", "xxx"),
                                                       "infEvento");
                // Signing counts as successful when the returned text contains "sucesso" after its
                // first character.
                if (retEnvEvento.IndexOf("sucesso") > 0)
                {
                    // The signed copy is expected in the assinado subfolder under the same key;
                    // without it the method returns "Path assinado não encontrado!".
                    string arqAssinado =  path +  @"\nfce\arquivos\assinado\" + chnfe + @"-envEvento-assinado.xml";

                    if (File.Exists(arqAssinado))
                    {
                        string arqLoteEvento =  path +   @"\nfce\lotes\" + chnfe + @"-envEvento.xml";

                        if (File.Exists(arqLoteEvento))
                            File.Delete(arqLoteEvento);

                        StringBuilder sb2 = new StringBuilder();

                        // The reader is opened before the try block so the finally block can close
                        // it together with the writer.
                        StreamReader sr = new StreamReader(arqAssinado);

                        bool gravado = true;
                        try
                        {
                            sw = new StreamWriter(arqLoteEvento);
                            // The batch is made of an XML declaration, the envEvento root and
                            // idLote, then every line of the signed file copied unchanged, then
                            // the closing tag.
                            sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                            sw.WriteLine("<envEvento versao=\"1.00\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                            sw.WriteLine("<idLote>" + idLote + "</idLote>");

                            while (!sr.EndOfStream)
                                sb2.AppendLine(sr.ReadLine());

                            sw.WriteLine(sb2.ToString());
                            sw.WriteLine("</envEvento>");
                        }
                        catch (Exception ex1)
                        {
                            retEnvEvento += nfec.util.MostrarMensagem("Falha na tentativa de escrita do arquivo XML." + 
                                "\r\n" + "Contate o administrador de sistemas.\r\n" + arqLoteEvento
                                            + "\r\n" + ex1.Message, "EventoConcFinanceira", MessageBoxButtons.OK, 
                                                                                    MessageBoxIcon.Warning);
                            gravado = false;
                        }
                        finally
                        {
                            sw.Close();
                            sr.Close();
                        }

                        if (gravado)
                        {
                            string nProt;

                            // The web service response replaces the signing message from here on.
                            retEnvEvento = Util.RecepcaoEvento(nfec.util.ParametroConfig("NoSerieCertificado", "xxx"),
                                                       nfec.util.ParametroConfig("NFeRecepcaoEvento", ""), arqLoteEvento, trace);

                            // Success is judged by finding "registrado", in any letter case, after
                            // the response's first character.
                            if (retEnvEvento.ToLower().IndexOf("registrado") > 0)
                            {
                                nProt = RetornaValorTag(retEnvEvento, "nProt");

                                if (nProt == string.Empty)
                                {
                                    // When no nProt tag is found, a fixed string of fifteen nines
                                    // is used, so the message always shows some protocol value.
                                    nProt = "999999999999999";
                                }

                                // The folder name is "20" followed by key characters 2 to 5: for a
                                // key beginning "352405", it becomes procNFe\202405\.
                                string newPath = path + @"\nfe\arquivos\procNFe\20" + chnfe.Substring(2, 4) + @"\";   

                                if (!Directory.Exists(newPath))
                                    Directory.CreateDirectory(newPath);

                                // If the return file exists, it is moved under this key's name,
                                // replacing the file of an earlier event for the same key.
                                if (File.Exists(path + @"\nfe\retornos\evento110750.xml"))
                                {
                                    if (File.Exists(newPath + chnfe + @"-envEvento.xml"))
                                        File.Delete(newPath + chnfe + @"-envEvento.xml");
                                    File.Move(path + @"\nfe\retornos\evento110750.xml", newPath + chnfe + @"-envEvento.xml");
                                }

                                // The event's own cStat and xMotivo, inside infEvento, are reported
                                // instead of the batch-level ones, which carry namespace attributes.
                                string infEvento = retEnvEvento.Substring(Math.Max(retEnvEvento.IndexOf("<infEvento>"), 0));
                                // When "<infEvento>" is missing, Math.Max turns -1 into 0, so the
                                // whole response is searched.
                                string rMotivo = "\r\n#Motivo: " + RetornaValorTag(infEvento, "cStat") + " - " +
                                                                 RetornaValorTag(infEvento, "xMotivo");

                                // chNFe is the first such tag found in the response, not the key
                                // that was passed in.
                                return " ## Evento registrado e vinculado a NFe: " + RetornaValorTag(retEnvEvento, "chNFe") +
                                   "\r\n#Nº do Protocolo: " + nProt + rMotivo;
                            }
                            else
                            {
                                // The namespace attribute is removed from these opening tags
                                // because RetornaValorTag strips only the bare "<tag>" form;
                                // otherwise the attributed opening tag would remain in the
                                // reported text.
                                string diag = retEnvEvento.Replace(@"<xMotivo xmlns=""http://www.portalfiscal.inf.br/nfe"">", "<xMotivo>");
                                diag = diag.Replace(@"<cStat xmlns=""http://www.portalfiscal.inf.br/nfe"">", "<cStat>");

                                // The check can use retEnvEvento because the replacements above
                                // never touch "<infEvento>", so its positions match diag.
                                if (retEnvEvento.IndexOf("<infEvento>") >= 0)
                                {
                                    int posIni = diag.IndexOf("<infEvento>");
                                    int posFim = diag.IndexOf("</infEvento>") + "</infEvento>".Length;
                                    // Slices from the opening infEvento tag through the end of its
                                    // closing tag, so the event's own cStat is found before the
                                    // batch-level one.
                                    string retTemp = diag.Substring(posIni, posFim - posIni);

                                    if (!string.IsNullOrEmpty(retTemp))
                                        return "Falha no evento." + "\r\n" + "Motivo: " +
                                                            RetornaValorTag(retTemp, "cStat") + " - " +
                                                            RetornaValorTag(retTemp, "xMotivo");
                                }

                                // Fallback: the first cStat and xMotivo anywhere in the response
                                // are reported.
                                return "Falha no evento." + "\r\n" + "Motivo: " +
                                                            RetornaValorTag(diag, "cStat") + " - " +
                                                            RetornaValorTag(diag, "xMotivo");
                            }
                        }
                        else
                            return "Evento não processado.";
                    }
                    else
                        return "Path assinado não encontrado!";
                }
                else
                    return "Falha na assinatura do arquivo!";
            }
            else
            {
                return "Falha na validação da licença!";
            }

        }

        /// <summary>
        /// Verifica se o XML foi assinado corretamente
        /// </summary>
        /// <returns>Caso esteja correto TRUE</returns>
        public bool ValidaAssinaturaDigital(string path)
        {
            return nfec.util.ValidaAssinatura(path, 1);
        }

        /// <summary>
        /// Retorna o conteudo entre as tags.
        /// </summary>
        /// <returns>Retorna o conteudo entre as tags.</returns>
        private string RetornaValorTag(string xml, string tag)
        {
            // The \b keeps a tag from matching a longer name such as cStatX, [^>]* allows
            // attributes, and the lazy group stops at the first closing tag. With no match,
            // m.Value is empty, so "" is returned; "<nProt>123</nProt>" gives "123". Because "."
            // does not match newlines, content that spans lines is not found.
            Regex rx = new Regex("<" + tag + @"\b[^>]*>(.*?)</" + tag + ">");
            Match m = rx.Match(xml);
            return m.Value.Replace("</" + tag + ">", string.Empty).Replace("<" + tag + ">", string.Empty).Trim();
        }
    }
}
