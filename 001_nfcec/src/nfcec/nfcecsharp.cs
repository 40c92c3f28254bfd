/*
 * Exposes to COM clients, under the ProgId nfcec.nfcecsharp, a class that reads its settings from
 * the nfce key under HKEY_CURRENT_USER and declares native printer and license exports.
 * DataCertificado and AssinarArquivoXML read the certificate serial from that key and pass it to
 * the util helper. When anything goes wrong they fall back to an empty string instead of throwing.
 * ValidaRegistro checks the expected values, folders and subkeys under the same key, using
 * validaCnpj for the CNPJ value. It numbers each problem, shows them together in one modal dialog
 * and returns whether none was found. Native functions are bound through static extern
 * declarations.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;
using Microsoft.Win32;
using System.Security.Cryptography;             
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using nfec;

#pragma warning disable 3002
#pragma warning disable 0114

namespace nfcec
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("nfcec.nfcecsharp")]
    [ComVisible(true)]
    public partial class nfcecsharp : Infecsharp
    {
        private const string vr = "v1.4.0";
        private const string xProd = "NFCEDLL";
        /// <summary>
        /// Name of the subkey under HKEY_CURRENT_USER that every method here opens; the Email and
        /// RespTec groups are its children, reached as this name plus a backslash and the group
        /// name.
        /// </summary>
        private const string chvprm = "nfce";
        /// <summary>
        /// The only public constant of the four, so it is visible to callers of the class; the
        /// others stay private.
        /// </summary>
        public const string produto = "c#";
        /// <summary>
        /// Each asspnfce.dll import names its entry point explicitly and marshals its string
        /// parameters as ANSI BSTRs, so renaming the C# method does not change which export is
        /// bound.
        /// </summary>
        [DllImport("asspnfce.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "ImprimeDanfeNFCe")]
        static extern int ImprimeDanfeNFCe([MarshalAs(UnmanagedType.AnsiBStr)] string pathXML,[MarshalAs(UnmanagedType.AnsiBStr)] string pathPDF,[MarshalAs(UnmanagedType.AnsiBStr)] string nProtDpec, int tipoImp, Boolean formSeguranca);
        [DllImport("asspnfce.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "GravaQrCodeEmArquivo")]
        static extern int GravaQrCodeEmArquivo([MarshalAs(UnmanagedType.AnsiBStr)] string textoQrcode,[MarshalAs(UnmanagedType.AnsiBStr)] string path);
        [DllImport("asspnfce.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "ImprimeTexto")]
        static extern int ImprimeTexto([MarshalAs(UnmanagedType.AnsiBStr)] string buffer);
        [DllImport("asspnfce.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "AcionaGaveta")]
        static extern int AcionaGaveta();
        [DllImport("asspnfce.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "Pula_Linhas")]
        static extern int Pula_Linhas(int Linhas);
        [DllImport("asspnfce.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "GavetaStatus")]
        static extern int GavetaStatus();
        [DllImport("asspnfce.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "CortaPapel")]
        static extern int CortaPapel();
        /// <summary>
        /// Unlike the other asspnfce.dll imports, this one returns a string instead of an int.
        /// </summary>
        [DllImport("asspnfce.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "Versao")]
        static extern string Versao();
        /// <summary>
        /// The asx.dll imports use CharSet.Auto, so on current Windows their strings are marshaled
        /// as Unicode rather than as the ANSI BSTRs above, and their entry points are found from
        /// the method name.
        /// </summary>
        [DllImport("asx.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern bool ValidaLicenca(Int32 cProd, string xProd, string dtHoje, string chvprm, string cnpj = "");
        [DllImport("asx.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern bool ValidaRespTec(string chave);
        /// <summary>
        /// Returns whatever util.NfeDataCert yields for the configured certificate serial, or an
        /// empty string when the key, the value or that call fails.
        /// </summary>
        public string DataCertificado()
        {
            util ut = new util();
            // OpenSubKey returns null when the nfce key is absent; the GetValue call on that null
            // then throws inside the try, so the method still ends with the empty result.
            RegistryKey chave = Registry.CurrentUser.OpenSubKey(chvprm, true);
            string res = string.Empty;
            try
            {
                // GetValue gives null for a missing value and ToString on it throws; the empty
                // catch turns that, and any failure inside NfeDataCert, into the empty result.
                res = ut.NfeDataCert(chave.GetValue("NoSerieCertificado").ToString());
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs even when the lookup fails; a missing nfce key leaves nothing to close.
                if (chave != null)
                    chave.Close();
            }                       
            // Empty on any failure, so a caller cannot tell a missing key from a failed lookup.
            return res;
        }
        public string VersaoDLL()
        {
            // A fixed literal; it is not read from vr or from the native Versao export.
            return "v1.4.7";
        }
        /// <summary>
        /// Tests a 14-digit CNPJ by its two mod-11 check digits and returns false instead of
        /// throwing for input it cannot parse.
        /// </summary>
        static bool validaCnpj(string cnpj)
        {
            // Only these three separators are removed; spaces or any other character stay in place
            // and later fail int.Parse, which the catch turns into false.
            cnpj = cnpj.Replace("/", "");
            cnpj = cnpj.Replace(".", "");
            cnpj = cnpj.Replace("-", "");
            // All zeros would otherwise pass: both sums are 0, both remainders 0, and both check
            // digits are then required to be 0.
            if (cnpj == "00000000000000")
                return false;

            int[] digitos, soma, resultado;
            int nrDig;
            // Weight table: the first check digit uses characters 1 to 12
            // (5,4,3,2,9,8,7,6,5,4,3,2), the second uses characters 0 to 12
            // (6,5,4,3,2,9,8,7,6,5,4,3,2).
            string ftmt = "6543298765432";
            digitos = new int[14];
            soma = new int[2];
            soma[0] = 0;
            soma[1] = 0;
            resultado = new int[2];
            resultado[0] = 0;
            resultado[1] = 0;
            // One flag per check digit; both start false and are set only in the second loop.
            bool[] cnpjOk = new bool[2];
            cnpjOk[0] = false;
            cnpjOk[1] = false;

            try
            {
                // A single pass reads each digit and builds both sums: digits 0 to 11 feed
                // soma[0], digits 0 to 12, including the first check digit, feed soma[1]. A string
                // shorter than 14 makes Substring throw and a non-digit makes int.Parse throw,
                // both ending in the catch; characters after the 14th are never read.
                for (nrDig = 0; nrDig < 14; nrDig++)
                {
                    digitos[nrDig] = int.Parse(cnpj.Substring(nrDig, 1));
                    if (nrDig <= 11)
                        soma[0] += (digitos[nrDig] *
                        int.Parse(ftmt.Substring(nrDig + 1, 1)));
                    if (nrDig <= 12)
                        soma[1] += (digitos[nrDig] *
                        int.Parse(ftmt.Substring(nrDig, 1)));
                }

                // A remainder of 0 or 1 requires check digit 0, otherwise 11 minus the remainder.
                // For 11222333000181: soma[0] is 102 and 102 % 11 = 3, so digit 12 must be 8;
                // soma[1] is 120 and 120 % 11 = 10, so digit 13 must be 1; both match.
                for (nrDig = 0; nrDig < 2; nrDig++)
                {
                    resultado[nrDig] = (soma[nrDig] % 11);
                    if ((resultado[nrDig] == 0) || (resultado[nrDig] == 1))
                        cnpjOk[nrDig] = (digitos[12 + nrDig] == 0);
                    else
                        cnpjOk[nrDig] = (digitos[12 + nrDig] == (11 - resultado[nrDig]));

                }
                return (cnpjOk[0] && cnpjOk[1]);
            }
            catch
            {
                // Short input or a non-digit counts as an invalid CNPJ rather than reaching the
                // caller as an exception.
                return false;
            }
        }
        /// <summary>
        /// Keeps checking after a failure, so one dialog can list every problem. Each check sits in
        /// its own try, so a missing value or a missing key is reported for that value alone
        /// instead of ending the method.
        /// </summary>
        bool ValidaRegistro()
        {
            // ret and cont move together: each error path increments cont, appends a numbered
            // message and clears ret, so ret ends false exactly when cont is above zero.
            bool ret = true;
            int cont = 0;
            // When the key is absent this is null, every GetValue below throws into its catch, and
            // each parameter is then reported as not located.
            RegistryKey chave = Registry.CurrentUser.OpenSubKey(chvprm, true);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            try
            {
                try
                {
                    string val = chave.GetValue("Ambiente").ToString();
                    // Ambiente must be exactly the text 1 or 2; surrounding spaces or any other
                    // text are reported.
                    if (val != "1" & val != "2")
                    {
                        cont += 1;
                        // Each message starts with ## and the running count, so the dialog reads
                        // ##1., ##2. and so on in the order the checks run.
                        sb.Append("##" + cont.ToString() + ". Ambiente configurado inválido. Valores válidos:\r\n1 - Produção;\r\n2 - Homologação.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    // This catch covers both a missing value and a missing key; both are reported
                    // as not located.
                    sb.Append("##" + cont.ToString() + ". Parametro 'Ambiente' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("AtivaTrace").ToString();
                    if (val != "0" & val != "1")
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Valor para trace configurado errado. Valores válidos:\r\n0 - Desativado;\r\n1 - Ativado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'AtivaTrace' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    // An empty CNPJ gets its own message; otherwise validaCnpj decides, and that
                    // message quotes the stored value.
                    string val = chave.GetValue("CNPJ").ToString();
                    if (val == string.Empty)
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Informe um valor válido para o parametro CNPJ.\r\n\r\n");
                        ret = false;
                    }
                    else if (!validaCnpj(val))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". CNPJ (" + val + ") informado na chave de parametros é inválido.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'CNPJ' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    // Only emptiness is tested here; AssinarArquivoXML later passes xxx through
                    // unchanged and normalises any other text as a serial.
                    string val = chave.GetValue("NoSerieCertificado").ToString();
                    if (val == string.Empty)
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'NoSerieCertificado'. Valores esperados:\r\nxxx - Solicita a escolha do certificado;\r\n[numero serie] - Utiliza o certificado identificado pelo numero de serie.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'NoSerieCertificado' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    // PathPrincipal is reread and trimmed in each folder check, so a missing value
                    // yields one not-located message per folder, thirteen in all counting the CCe
                    // check further down.
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    // Directory.Exists returns false rather than throwing for a path it cannot
                    // reach, so an unusable path is reported here, not by the catch.
                    if (!Directory.Exists(val + @"\nfce"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce' não localizado.\r\n\r\n");
                        ret = false;
                    }

                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    // Each subfolder is tested on its own, so when nfce itself is missing every
                    // deeper folder is reported as well.
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                   if (!Directory.Exists(val + @"\nfce\arquivos"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\arquivos' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\arquivos\assinado"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\arquivos\assinado' não localizado.\r\n\r\n");
                        ret = false;
                    }

                }
                catch
                {
                    cont += 1; 
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\arquivos\assinado\cancelamento"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\arquivos\assinado\cancelamento' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\arquivos\assinado\inutilizacao"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\arquivos\assinado\inutilizacao' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\arquivos\gerados"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\arquivos\gerados' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\arquivos\PDF"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\arquivos\PDF' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\arquivos\procNFe"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\arquivos\procNFe' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    // The lotes, retornos and schemas folders sit directly under nfce, beside
                    // arquivos.
                    if (!Directory.Exists(val + @"\nfce\lotes"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\lotes' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\lotes\transmitidos"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\lotes\transmitidos' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\retornos"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\retornos' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    string val = chave.GetValue("PathPrincipal").ToString().Trim();
                    if (!Directory.Exists(val + @"\nfce\schemas"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\schemas' não localizado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    // Val-ASS and VerProc only need to be present and non-empty; their contents
                    // are not inspected.
                    string val = chave.GetValue("Val-ASS").ToString();
                    if (val == string.Empty)
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'Val-ASS'. Contate o administrador de sistemas.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'Val-ASS' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }


                try
                {
                    string val = chave.GetValue("VerProc").ToString();
                    if (val == string.Empty)
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'VerProc'. Contate o administrador de sistemas.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'VerProc' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }


                // The endpoint block below runs only while this stays true. TLS 1.2 turns it off,
                // while a missing, empty, 1.1 or other TLS value leaves it on, so the endpoint
                // checks still run in those cases.
                bool validaWS = true;
                try
                {
                    string val = chave.GetValue("TLS").ToString();
                    if (val == string.Empty)
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". O parâmetro 'TLS' não pode estar vazio. Contate o administrador de sistemas.\r\n\r\n");
                        ret = false;
                    }
                    else if (val != "1.1" & val != "1.2")
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'TLS'. Contate o administrador de sistemas.\r\n\r\n");
                        ret = false;
                    }
                    // This test sits outside the else chain, so it runs after the value checks;
                    // only the exact text 1.2 skips the endpoint block.
                    if (val == "1.2")
                        validaWS = false;
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'TLS' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                if (validaWS)
                {
                    try
                    {
                        // Each of the six endpoint values only needs to be present and non-empty.
                        string val = chave.GetValue("NFeAutorizacao").ToString();
                        if (val == string.Empty)
                        {
                            cont += 1;
                            sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'NFeAutorizacao'. Contate o administrador de sistemas.\r\n\r\n");
                            ret = false;
                        }
                    }
                    catch
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Parametro 'NFeAutorizacao' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                        ret = false;
                    }

                    try
                    {
                        string val = chave.GetValue("NfeConsultaProtocolo").ToString();
                        if (val == string.Empty)
                        {
                            cont += 1;
                            sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'NfeConsultaProtocolo'. Contate o administrador de sistemas.\r\n\r\n");
                            ret = false;
                        }
                    }
                    catch
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Parametro 'NfeConsultaProtocolo' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                        ret = false;
                    }

                    try
                    {
                        string val = chave.GetValue("NFeRecepcaoEvento").ToString();
                        if (val == string.Empty)
                        {
                            cont += 1;
                            sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'NFeRecepcaoEvento'. Contate o administrador de sistemas.\r\n\r\n");
                            ret = false;
                        }
                    }
                    catch
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Parametro 'NFeRecepcaoEvento' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                        ret = false;
                    }

                    try
                    {
                        string val = chave.GetValue("NFeRetAutorizacao").ToString();
                        if (val == string.Empty)
                        {
                            cont += 1;
                            sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'NFeRetAutorizacao'. Contate o administrador de sistemas.\r\n\r\n");
                            ret = false;
                        }
                    }
                    catch
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Parametro 'NFeRetAutorizacao' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                        ret = false;
                    }

                    try
                    {
                        string val = chave.GetValue("NfeStatusServico").ToString();
                        if (val == string.Empty)
                        {
                            cont += 1;
                            sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'NfeStatusServico'. Contate o administrador de sistemas.\r\n\r\n");
                            ret = false;
                        }
                    }
                    catch
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Parametro 'NfeStatusServico' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                        ret = false;
                    }

                    try
                    {
                        string val = chave.GetValue("NfeInutilizacao").ToString();
                        if (val == string.Empty)
                        {
                            cont += 1;
                            sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'NfeInutilizacao'. Contate o administrador de sistemas.\r\n\r\n");
                            ret = false;
                        }
                    }
                    catch
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Parametro 'NfeInutilizacao' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                        ret = false;
                    }
                }

                try
                {
                    // The Email subkey is opened read-only. If it, or any of Porta, ServidorSMTP
                    // or SSL, is missing, the exception goes to the single outer catch and one
                    // combined message is logged.
                    RegistryKey chave2 = Registry.CurrentUser.OpenSubKey(chvprm + @"\Email", false);
                    string porta = chave2.GetValue("Porta").ToString().Trim();
                    string servidor = chave2.GetValue("ServidorSMTP").ToString().Trim();
                    string ssl = chave2.GetValue("SSL").ToString().Trim();
                    chave2.Close();
                    // An empty server means e-mail settings are not checked further; with a server
                    // set, Porta must parse as an int (587 passes) and SSL must be 0 or 1.
                    if (servidor != string.Empty)
                    {
                        if (porta == string.Empty)
                        {
                            cont += 1;
                            sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'nfce\\eMail\\Porta'. Contate o administrador de sistemas.\r\n\r\n");
                            ret = false;
                        }
                        else
                        {
                            try
                            {
                                int.Parse(porta);
                            }
                            catch
                            {
                                cont += 1;
                                sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'nfce\\eMail\\Porta'. Contate o administrador de sistemas.\r\n\r\n");
                                ret = false;
                            }
                        }
                        if (ssl == string.Empty)
                        {
                            cont += 1;
                            sb.Append("##" + cont.ToString() + ". Valor '" + ssl + "' inválido para o parâmetro 'nfce\\eMail\\SSL'. Valores Válidos:\r\n0 - Inativo\r\n1 - Ativo.\r\n\r\n");
                            ret = false;
                        }
                        else
                        {
                            try
                            {
                                // int.Parse runs first, so non-numeric text reaches the catch,
                                // while a number such as 2 parses and fails the comparison; both
                                // paths log the same message.
                                int.Parse(ssl);
                                if (ssl != "0" & ssl != "1")
                                {
                                    cont += 1;
                                    sb.Append("##" + cont.ToString() + ". Valor '" + ssl + "' inválido para o parâmetro 'nfce\\eMail\\SSL'. Valores Válidos:\r\n0 - Inativo\r\n1 - Ativo.\r\n\r\n");
                                    ret = false;
                                }
                            }
                            catch
                            {
                                cont += 1;
                                sb.Append("##" + cont.ToString() + ". Valor '" + ssl + "' inválido para o parâmetro 'nfce\\eMail\\SSL'. Valores Válidos:\r\n0 - Inativo\r\n1 - Ativo.\r\n\r\n");
                                ret = false;
                            }
                        }
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'nfce\\eMail' não foi localizado ou com divergências.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    // int.Parse throws on an empty or non-numeric value, so those cases reach the
                    // catch, whose message covers both a missing parameter and a bad value.
                    string val = chave.GetValue("AvisoExpiraCertificado").ToString();
                    int.Parse(val);
                    if (val == string.Empty)
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Valor inválido para o parametro 'AvisoExpiraCertificado'. Informe:.\r\n0 - Desativar aviso de expiração de certificado;\r\n> 0 Definir a quantidade de dias para aviso regressivo de expiração do certificado.\r\n\r\n");
                        ret = false;
                    }
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'AvisoExpiraCertificado' não localizado ou valor inválido. Informe:.\r\n0 - Desativar aviso de expiração de certificado;\r\n> 0 Definir a quantidade de dias para aviso regressivo de expiração do certificado.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    // The CCe folder under arquivos is the last folder check; a missing
                    // PathPrincipal is reported here once more.
                    string val = chave.GetValue("PathPrincipal").ToString();
                    if (!Directory.Exists(val + @"\nfce\arquivos\CCe"))
                    {
                        cont += 1;
                        sb.Append("##" + cont.ToString() + ". Diretório '" + val + @"\nfce\arquivos\CCe' não localizado.\r\n\r\n");
                        ret = false;
                    }

                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Parametro 'PathPrincipal' não foi localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                try
                {
                    // Only the existence of RespTec is tested: OpenSubKey returns null for an
                    // absent subkey, and the Close call on that null throws into the catch. Its
                    // values are not read.
                    RegistryKey chave2 = Registry.CurrentUser.OpenSubKey(chvprm + @"\RespTec", false);                    
                    chave2.Close();
                }
                catch
                {
                    cont += 1;
                    sb.Append("##" + cont.ToString() + ". Grupo de parâmetros 'RespTec' não localizado.\r\nAtualize a chave de parametros para esta versão.\r\n\r\n");
                    ret = false;
                }

                // The dialog is shown only when something failed; ShowDialog is modal, so the
                // method returns only after the user closes it.
                if (cont > 0)
                {
                    frmMsg frm = new frmMsg();
                    frm.Text = "Validação - Alerta";
                    frm.txtMsg.Text = "Atenção! " + cont.ToString() + " erro(s) identificado(s).\r\n\r\n";
                    frm.txtMsg.Text += sb.ToString();
                    frm.txtMsg.SelectionLength = 0;
                    frm.ShowDialog();
                }

            }
            finally
            {
                // The main key is closed here even when a check or the dialog throws; a missing
                // key has nothing to close.
                if (chave != null)
                    chave.Close();
            }
            // Reached after the dialog, if any, is closed and the key is released.
            return ret;
        }
        /// <summary>
        /// Passes pathArquivo, the configured certificate serial and tagURI to util.AssinarXML and
        /// returns that call's result. When util.Autentica fails nothing is read and the literal
        /// text &lt;falha na licença&gt; is returned, so a caller must tell it apart from both a
        /// real result and the empty string returned on error.
        /// </summary>
        public string AssinarArquivoXML(string pathArquivo, string tagURI)
        {
            if (util.Autentica())
            {

                util ut = new util();
                // Opened read-only here, while DataCertificado and ValidaRegistro open the same
                // key writable.
                RegistryKey chave = Registry.CurrentUser.OpenSubKey(chvprm);
                string Xass = string.Empty;
                // The try reassigns this from the registry before it is used; if the value is
                // missing, AssinarXML is never called.
                string noSerie = "xxx";
                try
                {
                    // A serial other than xxx has its spaces removed and is upper-cased, so 0a 1b
                    // 2c becomes 0A1B2C; xxx itself is passed through unchanged.
                    if (chave.GetValue("NoSerieCertificado").ToString() != "xxx")
                    {
                        noSerie = chave.GetValue("NoSerieCertificado").ToString().Replace(" ", "").ToUpper();
                    }
                    else
                    {
                        noSerie = chave.GetValue("NoSerieCertificado").ToString();
                    }
                    // On success, Xass holds the result of the signer. Any exception, including a
                    // missing key or serial, leaves it empty.
                    Xass = ut.AssinarXML(pathArquivo,noSerie,tagURI);
                }
                catch (Exception e)
                {
                    // Failures are shown in a modal message box that names the file, and the
                    // method then returns normally instead of throwing to the COM caller.
                    MessageBox.Show("Erro 95 - AssinarXMLNFe.\r\n" + e.Message + "\r\n" + pathArquivo, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                finally
                {
                    if (chave != null)
                        chave.Close();
                }
                return Xass;
            }
            // Reached only when util.Autentica returns false.
            return "<falha na licença>";
        }
        
    }
}
