using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;

namespace nfec
{
	/// <summary>
	/// Mixes static helpers with instance service methods. Instances hold no fields of their own,
	/// so a new util() per call behaves the same as a shared one; the only state kept between calls
	/// is the static ret flag.
	/// </summary>
	public class util
	{
		#region Protections
		/// <summary>
		/// cProd and xProd are passed unchanged to the native ValidaLicenca check in Autentica;
		/// nothing else in this class reads them.
		/// </summary>
		public const int cProd = 76;
		public const string xProd = "NFCeDLL";
		/// <summary>
		/// chvPrm is both the parameter sent to ValidaLicenca and the name of the HKCU subkey that
		/// every registry read opens. Sub-settings sit under chvPrm\proxy, or under
		/// chvPrm\&lt;path&gt; through ParametroConfig, so changing this value moves every setting
		/// the class reads.
		/// </summary>
		public const string chvPrm = "nfce";
		/// <summary>
		/// vr only appears in the trace captions of NfeConsulta, so it labels message boxes and has
		/// no effect on requests.
		/// </summary>
		public const string vr = "v1.4.7";
		/// <summary>
		/// ret is static and shared. ValidarXML sets it to true, then reader_ValidationEventHandler
		/// and the signature check may set it to false before ValidarXML returns it. Two
		/// validations running at once on different threads overwrite each other's result.
		/// </summary>
		public static bool ret;
		/// <summary>
		/// Native check bound by name from asx.dll with the stdcall convention. CharSet.Auto
		/// marshals the strings as Unicode on current Windows. A missing DLL or entry point throws
		/// at the first call, which Autentica catches.
		/// </summary>
		[DllImport("asx.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		private static extern bool ValidaLicenca(int cProd, string xProd, string dtHoje, string chvprm, string cnpj);
		#endregion

		/// <summary>
		/// Tipos de emissão (tpEmis) comparados com Dados.TipoEmissao.
		/// </summary>
		public static class liTipoEmissao
		{
			/// <summary>
			/// Compared with the tipoEmissao read from the registry in the older branches. When the
			/// two are equal, one of two fixed endpoints, chosen by whether Ambiente is "1",
			/// replaces hostWS. The value 7 is tested beside it as a literal.
			/// </summary>
			public const int teContingSVCAN = 6;
		}


		#region Metodos públicos protegidos
		/// <summary>
		/// Returns true only when the native check answers true for today's date in dd/MM/yyyy form
		/// and the CNPJ registry value; a fixed string of nines stands in when CNPJ is absent. Any
		/// exception, such as a missing DLL, leaves the result false.
		/// </summary>
		public static bool Autentica()
		{
			var varible = false;
			try
			{
				if (ValidaLicenca(cProd, xProd, DateTime.Now.ToString("dd/MM/yyyy"), chvPrm, ParametroConfig("CNPJ", "9999999999999")))
					varible = true;
			}
			catch (Exception ex)
			{
				// The exception text is shown only when AtivaTrace is "1", so in normal use a
				// failure reaches callers only as a false return.
				if (ParametroConfig("AtivaTrace", "0") == "1")
					MessageBox.Show(ex.Message);
			}
			return varible;
		}

		/// <summary>
		/// Converts text to uppercase hex without separators, using the system's default code page,
		/// so non-ASCII characters encode according to the machine's ANSI setting. Example: "AB"
		/// gives bytes 41 and 42, BitConverter yields "41-42", and removing the dash returns
		/// "4142". Null or empty input throws instead of returning "".
		/// </summary>
		public static string StringParaHex(string pString)
		{
			if (string.IsNullOrEmpty(pString))
				throw new Exception("Parametro nulo ou vazio para coversão em hexadecimal!");
			byte[] arr = Encoding.Default.GetBytes(pString);

			string hex = BitConverter.ToString(arr);
			// BitConverter separates each byte pair with "-"; removing the dashes leaves exactly
			// two hex digits per input byte.
			hex = hex.Replace("-", "");
			return hex;
		}
		/// <summary>
		/// Returns the inner text of the first element, in document order, whose qualified name
		/// equals tag, or null when none exists. The foreach returns on its first item, so later
		/// matches are ignored. Errors, such as a null document, are shown in a message box and
		/// also yield null.
		/// </summary>
		public static string retornaValorTagXMLDocument(XmlDocument pDoc, String tag)
		{
			try
			{
				XmlNodeList xnList = pDoc.GetElementsByTagName(tag);
				foreach (XmlNode SubNode in xnList)
				{
					return SubNode.InnerText;
				}
			}
			catch (Exception er)
			{
				MessageBox.Show("Ocorreu o erro.\n" + er.Message);
			}
			return null;
		}
		/// <summary>
		/// Same lookup as the XmlDocument version but limited to descendants of pElem. The element
		/// itself is never a candidate, because GetElementsByTagName on an element searches only
		/// below it.
		/// </summary>
		public static string retornaValorTagXMLElement(XmlElement pElem, String tag)
		{
			try
			{
				XmlNodeList xnList = pElem.GetElementsByTagName(tag);
				foreach (XmlNode SubNode in xnList)
				{
					return SubNode.InnerText;
				}
			}
			catch (Exception er)
			{
				MessageBox.Show("Ocorreu o erro.\n" + er.Message);
			}
			return null;
		}
		/// <summary>
		/// Instance variant that loads the file at path on every call and returns the OuterXml,
		/// meaning the whole element with its own tags, of the first match. Load or parse errors
		/// show a message box and return null.
		/// </summary>
		public string retornaXmlTag(string path, String tag)
		{
			var doc = new XmlDocument();
			try
			{
				doc.Load(path);
				XmlNodeList xnList = doc.GetElementsByTagName(tag);
				foreach (XmlNode SubNode in xnList)
				{
					return SubNode.OuterXml;
				}
			}
			catch (Exception er)
			{
				MessageBox.Show("Ocorreu o erro.\n" + er.Message);
			}
			return null;
		}
		/// <summary>
		/// For an XmlDocument it searches all descendants; for any other node, an XmlElement
		/// included, it looks only at direct children. The type test is exact, so a subclass of
		/// XmlDocument takes the child-only branch. A null Node throws inside the try, shows a
		/// message box and returns null.
		/// </summary>
		public static XmlNode retornaXmlNodeByTag(XmlNode Node, String tag)
		{
			try
			{
				if (Node.GetType() == typeof(XmlDocument))
				{
					foreach (XmlNode SubNode in ((XmlDocument)Node).GetElementsByTagName(tag))
					{
						// In the document branch GetElementsByTagName has already matched the name
						// case-sensitively, so this uppercase comparison never rejects a node;
						// only the child branch below really ignores case.
						if (SubNode.Name.ToUpper() == tag.ToUpper())
							return SubNode;
					}
				}
				else
				{
					foreach (XmlNode SubNode in Node.ChildNodes)
					{
						// Example for the child branch: a node with children "infProt" and
						// "Signature" searched for "INFPROT" returns the first child, since both
						// sides are uppercased before comparing.
						if (SubNode.Name.ToUpper() == tag.ToUpper())
							return SubNode;
					}
				}
			}
			catch (Exception er)
			{
				MessageBox.Show("Ocorreu o erro.\n" + er.Message);
			}
			return null;
		}
		/// <summary>
		/// SHA-1 over the default-code-page bytes of pTexto, returned as 40 uppercase hex
		/// characters. TextoQRCode lowercases the result, while TextoQRCode400 keeps it uppercase.
		/// Any failure, such as a null argument, is rethrown as a plain Exception carrying the
		/// original message.
		/// </summary>
		public static string CalculateSHA1(string pTexto)
		{
			try
			{
				byte[] buffer = Encoding.Default.GetBytes(pTexto);
				System.Security.Cryptography.SHA1CryptoServiceProvider cryptoTransformSHA1 =
					new System.Security.Cryptography.SHA1CryptoServiceProvider();
				string hash =
					BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
				return hash;
			}
			catch (Exception er)
			{
				throw new Exception(er.Message);
			}
		}

		/// <summary>
		/// Signs the UTF-8 bytes of the QR text with SHA-1 and the certificate's private key and
		/// returns the signature in Base64. The key must be an RSACryptoServiceProvider; a
		/// certificate without a private key, or with another key type, ends in an exception that
		/// is rethrown prefixed with "Erro ao assinar QR Code: ". The using block disposes the
		/// provider after signing.
		/// </summary>
		static private string AssinarQRCode(string textoQRCode, X509Certificate2 X509Cert)
		{
			try
			{
				byte[] dados = System.Text.Encoding.UTF8.GetBytes(textoQRCode);
				using (System.Security.Cryptography.RSACryptoServiceProvider rsa =
					(System.Security.Cryptography.RSACryptoServiceProvider)X509Cert.PrivateKey)
				{
					byte[] signature =
						rsa.SignData(dados, "SHA1");
					return Convert.ToBase64String(signature);
				}
			}
			catch (Exception er)
			{
				throw new Exception("Erro ao assinar QR Code: " + er.Message);
			}
		}

		/// <summary>
		/// Builds the query text of the older QR layout: chNFe, the fixed nVersao=100, tpAmb, cDest
		/// only when pDest is not empty, dhEmi as lowercase hex of its text, vNF, vICMS, digVal as
		/// lowercase hex, and cIdToken. The CSC itself never appears in the output; it only feeds
		/// the hash. pURL is prefixed verbatim, with no separator added between it and "chNFe=".
		/// </summary>
		public static string TextoQRCode(string pDtEmissao, string pDigVal, string pChave, string pTpAmb, string pDest, string pVNF, string pVicms, string pToken, string pCSC, string pURL, string pTpEmis)
		{
			string retorno = "chNFe=" + pChave.Trim();
			retorno += "&nVersao=100";
			retorno += "&tpAmb=" + pTpAmb.Trim();
			// cDest is omitted entirely for a null or empty pDest; no empty "&cDest=" pair is
			// written in that case.
			if (!string.IsNullOrEmpty(pDest))
			{
				retorno += "&cDest=" + pDest.Trim();
			}
			// Example: a dhEmi text of "ab" becomes bytes 61 62 and so "6162". The ToLower only
			// affects the hex letters A to F.
			retorno += "&dhEmi=" + util.StringParaHex(pDtEmissao).ToLower();
			retorno += "&vNF=" + pVNF.Trim();
			retorno += "&vICMS=" + pVicms.Trim();
			retorno += "&digVal=" + util.StringParaHex(pDigVal).ToLower();
			retorno += "&cIdToken=" + pToken.Trim();
			// The hash covers exactly the query built so far plus pCSC, so adding, removing or
			// reordering any field above changes cHashQRCode. It is appended last and is not
			// itself part of the hashed text.
			string cHashQRCode = util.CalculateSHA1(retorno + pCSC).ToLower();
			retorno += "&cHashQRCode=" + cHashQRCode;
			return pURL + retorno;

		}

		/// <summary>
		/// Builds the pipe-separated "p=" QR parameter in two layouts, chosen by whether pCSC is
		/// present. With a CSC the version digit is 2; when pTpEmis is not "1", the day, vNF and
		/// hex digVal follow tpAmb. The integer token and a SHA-1 of the text plus pCSC close the
		/// text in either case. Without a CSC the digit is 3, and when pTpEmis is not "1" the day,
		/// vNF, pTpDest, pDest and an RSA signature from X509Cert are appended; otherwise the text
		/// stops after tpAmb.
		/// </summary>
		public static string TextoQRCode400(string pDtEmissao, string pDigVal, string pChave, string pTpAmb, string pDest, string pTpDest, string pVNF, string pVicms, string pToken, string pCSC, string pURL, string pTpEmis, X509Certificate2 X509Cert)
		{
			string retorno = string.Empty;
			if (!string.IsNullOrEmpty(pCSC))
			{
				retorno = pChave.Trim();
				retorno += "|2";
				retorno += "|" + pTpAmb.Trim();
				if (pTpEmis != "1")
				{
					// Only the day of the month is sent, padded to two digits: a pDtEmissao that
					// parses to the 5th gives "05". Convert.ToDateTime parses with the current
					// culture, so the date text has to be readable in it.
					retorno += "|" + Convert.ToDateTime(pDtEmissao).Day.ToString("D2");
					retorno += "|" + pVNF.Trim();
					retorno += "|" + util.StringParaHex(pDigVal).ToLower();
				}
				// The token is parsed as an integer and printed back, which drops leading zeros:
				// "000001" becomes "1". A non-numeric token throws FormatException.
				retorno += "|" + Convert.ToInt32(pToken.Trim()).ToString();
				// Unlike TextoQRCode, the hash is kept in CalculateSHA1's uppercase form.
				string cHashQRCode = util.CalculateSHA1(retorno + pCSC);
				retorno += "|" + cHashQRCode;
			}
			else
			{
				retorno = pChave.Trim();
				retorno += "|3";
				retorno += "|" + pTpAmb.Trim();
				if (pTpEmis != "1")
				{
					retorno += "|" + Convert.ToDateTime(pDtEmissao).Day.ToString("D2");
					retorno += "|" + pVNF.Trim();
					retorno += "|" + pTpDest;
					retorno += "|" + pDest;
					// The signature covers exactly the pipe-separated text up to and including
					// pDest and is appended after one more pipe. X509Cert is needed only in this
					// branch.
					string Assinatura = util.AssinarQRCode(retorno, X509Cert);
					retorno += "|" + Assinatura;
				}
			}
			// Example with a CSC and pTpEmis "1": chave K, tpAmb 2 and token "01" give the text
			// "K|2|2|1"; its hash with pCSC is appended after a pipe, and the result is pURL +
			// "p=K|2|2|1|" + hash.
			return pURL + "p=" + retorno;
		}

		#region UF
		/// <summary>
		/// Exact, case-sensitive lookup from a two-letter state abbreviation to its numeric IBGE
		/// code, used as cUF in SOAP headers and request bodies. "SP" returns 35 and "RS" returns
		/// 43; "sp", " SP" or any unknown text returns 0, which callers send as "0" without raising
		/// an error.
		/// </summary>
		public static int CodUFIBGE(string UF)
		{
			if (UF == "RO") return 11;
			else if (UF == "AC") return 12;
			else if (UF == "AM") return 13;
			else if (UF == "RR") return 14;
			else if (UF == "PA") return 15;
			else if (UF == "AP") return 16;
			else if (UF == "TO") return 17;
			else if (UF == "MA") return 21;
			else if (UF == "PI") return 22;
			else if (UF == "CE") return 23;
			else if (UF == "RN") return 24;
			else if (UF == "PB") return 25;
			else if (UF == "PE") return 26;
			else if (UF == "AL") return 27;
			else if (UF == "SE") return 28;
			else if (UF == "BA") return 29;
			else if (UF == "MG") return 31;
			else if (UF == "ES") return 32;
			else if (UF == "RJ") return 33;
			else if (UF == "SP") return 35;
			else if (UF == "PR") return 41;
			else if (UF == "SC") return 42;
			else if (UF == "RS") return 43;
			else if (UF == "MS") return 50;
			else if (UF == "MT") return 51;
			else if (UF == "GO") return 52;
			else if (UF == "DF") return 53;
			else
			{
				// Zero is the only result for unmatched input, including null, since every
				// comparison above is a plain string equality.
				return 0;
			}
		}
		#endregion

		/// <summary>
		/// Replaces each character of ComAcentos with the character at the same index in SemAcento.
		/// The two strings must stay equal in length and aligned: inserting a character into only
		/// one shifts every later mapping, and a shorter SemAcento throws IndexOutOfRangeException.
		/// </summary>
		private static string retiraAcentos(string texto)
		{
			string ComAcentos = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";
			string SemAcento = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";
			for (int i = 0; i < ComAcentos.Length; i++)
			{
				// Each pass calls Replace on the whole text, so the cost grows with both the text
				// length and the size of the table.
				texto = texto.Replace(ComAcentos[i].ToString(), SemAcento[i].ToString());
			}
			return texto;
		}

		/// <summary>
		/// Removes a fixed set of punctuation, escapes the five XML-special characters as entities,
		/// trims, then strips accents. Example: "12.345.678/0001-90" loses its dots, slash and
		/// hyphen and returns "12345678000190"; "A&amp;B" returns "A&amp;amp;B". NfeCadastro relies
		/// on the length of this result to choose between CNPJ and CPF.
		/// </summary>
		public static string LimpaTexto(string strTexto)
		{
			var texto = strTexto;
			if (texto != null || texto != string.Empty)
			{
				// Symbols are removed before any escaping, which is why the "#" inside the "&#39;"
				// entity produced below survives; escaping first would let the "#" removal corrupt
				// that entity.
				texto = texto.Replace(".", string.Empty);
				texto = texto.Replace("/", string.Empty);
				texto = texto.Replace("(", string.Empty);
				texto = texto.Replace(")", string.Empty);
				texto = texto.Replace("*", string.Empty);
				texto = texto.Replace("@", string.Empty);
				texto = texto.Replace("#", string.Empty);
				texto = texto.Replace("$", string.Empty);
				texto = texto.Replace("~", string.Empty);
				texto = texto.Replace("^", string.Empty);
				texto = texto.Replace("`", string.Empty);
				texto = texto.Replace("-", string.Empty);
				texto = texto.Replace("´", string.Empty);
				// The ampersand is escaped before the other entities; escaping it later would turn
				// "&lt;" into "&amp;lt;".
				texto = texto.Replace("&", "&amp;");
				texto = texto.Replace("<", "&lt;");
				texto = texto.Replace(">", "&gt;");
				texto = texto.Replace("\"", "&quot;");
				texto = texto.Replace("'", "&#39;");
			}
			// Trim runs before accent removal and cuts only leading and trailing whitespace; inner
			// spaces stay.
			return retiraAcentos(texto.Trim());
		}
		/// <summary>
		/// Keeps the first digitos characters: ("ABCDEF", 3) gives "ABC", and a text no longer than
		/// digitos comes back unchanged. A negative digitos makes Substring throw, and a null text
		/// throws on Length.
		/// </summary>
		public static string CortaTexto(string texto, int digitos)
		{
			if (texto.Length > digitos)
				return texto.Substring(0, digitos);
			else
				return texto;
		}

		/// <summary>
		/// Same cleaning as LimpaTexto except that hyphens are kept, so "12-34.5" returns "12-345".
		/// </summary>
		public static string LimpaTextoSemHifen(string strTexto)
		{
			var texto = strTexto;
			if (texto != null || texto != string.Empty)
			{
				texto = texto.Replace(".", string.Empty);
				texto = texto.Replace("/", string.Empty);
				texto = texto.Replace("(", string.Empty);
				texto = texto.Replace(")", string.Empty);
				texto = texto.Replace("*", string.Empty);
				texto = texto.Replace("@", string.Empty);
				texto = texto.Replace("#", string.Empty);
				texto = texto.Replace("$", string.Empty);
				texto = texto.Replace("~", string.Empty);
				texto = texto.Replace("^", string.Empty);
				texto = texto.Replace("`", string.Empty);
				texto = texto.Replace("´", string.Empty);
				texto = texto.Replace("&", "&amp;");
				texto = texto.Replace("<", "&lt;");
				texto = texto.Replace(">", "&gt;");
				texto = texto.Replace("\"", "&quot;");
				texto = texto.Replace("'", "&#39;");
			}
			return retiraAcentos(texto.Trim());
		}

		/// <summary>
		/// Keeps the last digitos characters: ("ABCDEF", 3) starts at index 3 and returns "DEF";
		/// shorter texts are returned unchanged.
		/// </summary>
		public static string CortaTextoEsquerda(string texto, int digitos)
		{
			if (texto.Length > digitos)
				return texto.Substring(texto.Length - digitos, digitos);
			else
				return texto;
		}

		public static string FormataValor(string valor, int decimais)
		{
			if (valor.Trim() == string.Empty)
				valor = "0";
			var zeros = string.Empty;
			try
			{
				// Builds the run of zeros for the custom format: decimais 3 gives "000" and so
				// "{0:0.000}".
				for (int i = 0; i < decimais; i++)
					zeros += "0";

				// The double is formatted with the same culture that parsed it, so the separator
				// swapped back to "." here is the one that culture produced.
				return string.Format("{0:0." + zeros + "}", Convert.ToDouble(valor.Replace(".", ","))).Replace(",", ".");
			}
			catch (Exception)
			{
				return valor;
			}
		}
		/// <summary>
		/// Returns the text of the first &lt;tag ...&gt;...&lt;/tag&gt; pair found by a non-greedy
		/// regex, or "" when nothing matches. The default NF-e namespace declaration is removed
		/// first so plain "&lt;tag&gt;" openings can be stripped by the final Replace; an opening
		/// with any other attribute stays in the result, which is why callers remove strings such
		/// as a cStat opening carrying an xmlns. The pattern has no Singleline option, so content
		/// spanning a newline is not found, and tag is inserted unescaped into the pattern.
		/// </summary>
		public static string RetornaValorTag(string xml, string tag)
		{
			xml = xml.Replace(" xmlns=\"http://www.portalfiscal.inf.br/nfe\"", string.Empty);
			// \b after the name stops "cStat" from matching an element such as "<cStatX>", while
			// still allowing attributes after a space.
			var myRegex = new System.Text.RegularExpressions.Regex(@"<" + tag + @"\b[^>]*>(.*?)</" + tag + ">");
			var myMatch = myRegex.Match(xml);
			// Example: "<r><cStat>100</cStat></r>" with tag "cStat" matches "<cStat>100</cStat>"
			// and, once both tags are replaced, returns "100".
			return myMatch.Value.Replace("</" + tag + ">", string.Empty).Replace("<" + tag + ">", string.Empty).Trim();
		}
		/// <summary>
		/// Builds a new string one character at a time, mapping a fixed list of accented vowels and
		/// cedillas to plain letters and copying every other character. Its list differs from
		/// retiraAcentos: 'ô' and 'î' are kept here but mapped there, while 'Ù' is mapped here but
		/// kept there. reader_ValidationEventHandler uses it on schema messages.
		/// </summary>
		public static string TirarAcentos(string texto)
		{
			var semAcentos = "";
			// Repeated concatenation allocates a new string for each character, so the cost grows
			// quadratically with the length of the text.
			for (int i = 0; i < texto.Length; i++)
			{
				if (texto[i].ToString() == "ã")
					semAcentos += "a";
				else
		if (texto[i].ToString() == "á")
					semAcentos += "a";
				else
		if (texto[i].ToString() == "à")
					semAcentos += "a";
				else
		if (texto[i].ToString() == "â")
					semAcentos += "a";
				else
		if (texto[i].ToString() == "ä")
					semAcentos += "a";
				else
		if (texto[i].ToString() == "é")
					semAcentos += "e";
				else
		if (texto[i].ToString() == "è")
					semAcentos += "e";
				else
		if (texto[i].ToString() == "ê")
					semAcentos += "e";
				else
		if (texto[i].ToString() == "ë")
					semAcentos += "e";
				else
		if (texto[i].ToString() == "í")
					semAcentos += "i";
				else
		if (texto[i].ToString() == "ì")
					semAcentos += "i";
				else
		if (texto[i].ToString() == "ï")
					semAcentos += "i";
				else
		if (texto[i].ToString() == "õ")
					semAcentos += "o";
				else
		if (texto[i].ToString() == "ó")
					semAcentos += "o";
				else
		if (texto[i].ToString() == "ò")
					semAcentos += "o";
				else
		if (texto[i].ToString() == "ö")
					semAcentos += "o";
				else
		if (texto[i].ToString() == "ú")
					semAcentos += "u";
				else
		if (texto[i].ToString() == "ù")
					semAcentos += "u";
				else
		if (texto[i].ToString() == "ü")
					semAcentos += "u";
				else
		if (texto[i].ToString() == "ç")
					semAcentos += "c";
				else
		if (texto[i].ToString() == "Ã")
					semAcentos += "A";
				else
		if (texto[i].ToString() == "Á")
					semAcentos += "A";
				else
		if (texto[i].ToString() == "À")
					semAcentos += "A";
				else
		if (texto[i].ToString() == "Â")
					semAcentos += "A";
				else
		if (texto[i].ToString() == "Ä")
					semAcentos += "A";
				else
		if (texto[i].ToString() == "É")
					semAcentos += "E";
				else
		if (texto[i].ToString() == "È")
					semAcentos += "E";
				else
		if (texto[i].ToString() == "Ê")
					semAcentos += "E";
				else
		if (texto[i].ToString() == "Ë")
					semAcentos += "E";
				else
		if (texto[i].ToString() == "Í")
					semAcentos += "I";
				else
		if (texto[i].ToString() == "Ì")
					semAcentos += "I";
				else
		if (texto[i].ToString() == "Ï")
					semAcentos += "I";
				else
		if (texto[i].ToString() == "Õ")
					semAcentos += "O";
				else
		if (texto[i].ToString() == "Ó")
					semAcentos += "O";
				else
		if (texto[i].ToString() == "Ò")
					semAcentos += "O";
				else
		if (texto[i].ToString() == "Ö")
					semAcentos += "O";
				else
		if (texto[i].ToString() == "Ú")
					semAcentos += "U";
				else
		if (texto[i].ToString() == "Ù")
					semAcentos += "U";
				else
		if (texto[i].ToString() == "Ü")
					semAcentos += "U";
				else
		if (texto[i].ToString() == "Ç")
					semAcentos += "C";
				else
					semAcentos += texto[i].ToString();
			}
			return semAcentos;
		}

		/// <summary>
		/// Reads a value directly under the chvPrm key; the three-argument overload explains how
		/// defaults apply.
		/// </summary>
		public static string ParametroConfig(string chave, string chDefault)
		{
			return ParametroConfig("", chave, chDefault);
		}
		/// <summary>
		/// Opens HKCU\&lt;chvPrm&gt;\&lt;path&gt; read-only and returns the value's ToString, or
		/// chDefault when the key or the value is missing. A value that exists but is empty comes
		/// back as "", not as chDefault, which is why the WsTimeOut readers test for empty
		/// separately. Numeric registry values are returned as their decimal string.
		/// </summary>
		public static string ParametroConfig(string path, string chave, string chDefault)
		{
			var valor = string.Empty;
			if (!string.IsNullOrEmpty(path))
			{
				// An empty path reads from chvPrm itself; "proxy" reads from chvPrm\proxy.
				path = "\\" + path;
			}
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + path);
			try
			{
				// OpenSubKey returns null for a missing key and GetValue returns null for a
				// missing value; either one makes this line throw, and the catch turns that into
				// chDefault.
				valor = key.GetValue(chave).ToString();
			}
			catch
			{
				valor = chDefault;
			}
			finally
			{
				// The key is closed in finally whether the read succeeded or fell back to the
				// default.
				if (key != null)
					key.Close();
			}
			return valor;
		}

		/// <summary>
		/// Looks up the certificate by serial number and returns the first ten characters of its
		/// expiration date string, which under a dd/MM/yyyy culture is the date without the time.
		/// The chvPrm key must exist, since it is closed unconditionally.
		/// </summary>
		public string NfeDataCert(string noSerieCert)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			var cert = certificado.BuscaNroSerie(noSerieCert, false, true);
			string data = cert.GetExpirationDateString().Substring(0, 10);
			key.Close();
			return data;
		}

		/// <summary>
		/// Shows text with the given caption as an OK box with an exclamation icon, or returns it
		/// wrapped in error markers; the four-argument overload decides which.
		/// </summary>
		public static string MostrarMensagem(string text, string caption) {
			return MostrarMensagem( text,  caption,  MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
		}
	
		/// <summary>
		/// Same as above with the fixed caption "NF-e".
		/// </summary>
		public static string MostrarMensagem(string text) {
			return MostrarMensagem(text, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
	
		/// <summary>
		/// When MostrarMensagensEmTela is "1", which is also the default when it is absent, the box
		/// is shown and "" is returned. Otherwise nothing is shown and the text comes back as "
		/// #error#text#error#", so a caller can append it to its own return value, as NfeConsulta
		/// does.
		/// </summary>
		public static string MostrarMensagem(string text, string caption, MessageBoxButtons btn, MessageBoxIcon icon)
		{
			if (ParametroConfig("MostrarMensagensEmTela", "1") == "1") {
				MessageBox.Show(text, caption, btn, icon);
				return "";
			} else {
				return " #error#"+text+"#error#";
			}
		}
		
		/// <summary>
		/// Sends the lot file at pathLoteXML for authorization and returns a status summary.
		/// VerProc selects the transport: "3.10", and "4.00" with TLS "1.1", use their generated
		/// proxies; "4.00" with any other TLS value goes through ServiceNFe.WsMetodo; any other
		/// version uses the older proxy, whose URL may be replaced by fixed endpoints. Afterwards
		/// the reply is saved as "&lt;nRec&gt;-rec.xml", the lot is moved to lotes\transmitidos
		/// when the reply contains "sucesso", and the return value is built from cStat, xMotivo and
		/// chNFe or nRec.
		/// </summary>
		public string NfeAutorizacao(string noSerieCert, string hostWS, string pathLoteXML, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			XmlNode retorno;
			String resp;
			// Defaults kept when a value is missing or not a number: series 1, emission type 0,
			// version "". Each read has its own empty catch, so one bad value does not skip the
			// others.
			int serieCodigo = 1;
			try
			{
				serieCodigo = Convert.ToInt32(key.GetValue("Serie").ToString());
			}
			catch
			{ }
			int tipoEmissao = 0;
			try
			{
				tipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString());
			}
			catch
			{ }
			string verProc = string.Empty;
			try
			{
				verProc = key.GetValue("VerProc").ToString().Trim();
			}
			catch
			{ }

			// Versions are compared exactly after Trim, so "3.1" or "4.0" fall through to the
			// final branch.
			if (verProc == "3.10")
			{
				var nfeAutorizacao = new NFeAutorizacao3.NfeAutorizacao3();
				var nfeCabecMsg = new NFeAutorizacao3.nfeCabecMsg();
				// cUF comes from CodUFIBGE, so an unknown UnidadeFederada is sent as "0" instead
				// of failing here.
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeAutorizacao.nfeCabecMsgValue = nfeCabecMsg;
				nfeAutorizacao.Url = hostWS;
				// The client certificate is found by serial number and added to the proxy's
				// collection; trace is passed along to the lookup.
				nfeAutorizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));

				// The proxy subkey and its Host, Porta, Usuario and Senha values must all exist,
				// because each GetValue result is dereferenced; a missing one throws
				// NullReferenceException out of the method.
				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeAutorizacao.Proxy = wp;
				}

				string xmlLote = string.Empty;
				// Lines are concatenated without separators, so line breaks in the lot file
				// disappear and text split across lines is joined directly before LoadXml parses
				// it.
				var sr = new System.IO.StreamReader(pathLoteXML);
				while (sr.Peek() >= 0)
					xmlLote += sr.ReadLine();
				sr.Close();
				var xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(xmlLote);
				if (trace)
					MessageBox.Show(xmlDoc.DocumentElement.InnerXml, "Envio de Msg - NFeAutorizacao");
				retorno = nfeAutorizacao.nfeAutorizacaoLote(xmlDoc.DocumentElement);
				// Some services answer with text rather than child elements, so InnerText is used
				// when InnerXml is empty. The "ns4" prefix is stripped so that RetornaValorTag can
				// match plain tag names.
				resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
				resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				nfeAutorizacao.Dispose();
			}
			else if (verProc == "4.00")
			{
				// A missing TLS value means "1.2", which sends every setting other than "1.1" to
				// the ServiceNFe path below.
				string tls = "1.2";
				if (key.GetValue("TLS") != null)
					tls = key.GetValue("TLS").ToString().Trim();
				if (tls == "1.1")
				{
					var nfeAutorizacao = new NFeAutorizacao4.NFeAutorizacao4();
					nfeAutorizacao.Url = hostWS;
					nfeAutorizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));

					Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
					var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
					string proxyUser = keyProxy.GetValue("Usuario").ToString();
					string proxyPass = keyProxy.GetValue("Senha").ToString();
					keyProxy.Close();

					if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
					{
						if (trace)
							MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
						var wp = new System.Net.WebProxy();
						var _Uri = new System.Uri(uri);
						var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
						wp.Address = _Uri;
						wp.Credentials = netCred;
						nfeAutorizacao.Proxy = wp;
					}

					string xmlLote = string.Empty;
					var sr = new System.IO.StreamReader(pathLoteXML);
					while (sr.Peek() >= 0)
						xmlLote += sr.ReadLine();
					sr.Close();
					var xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(xmlLote);
					if (trace)
						MessageBox.Show(xmlDoc.DocumentElement.InnerXml, "Envio de Msg - NFeAutorizacao");
					retorno = nfeAutorizacao.nfeAutorizacaoLote(xmlDoc.DocumentElement);
					resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
					resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
					nfeAutorizacao.Dispose();
				}
				else
				{
					// Dados carries what WsMetodo needs. TipoAmbiente and UF come from the
					// registry rather than from parameters, and both values must exist.
					var ws = new Dados();
					ws.HostUrl = hostWS;
					ws.SerieCertificado = noSerieCert;
					ws.TipoAmbiente = key.GetValue("Ambiente").ToString().Trim();
					ws.TipoEmissao = tipoEmissao;
					ws.Trace = trace;
					ws.UF = key.GetValue("UnidadeFederada").ToString().Trim();
					// WsTimeOut starts at 2. A registry value is clamped to 1..10, so 30 becomes
					// 10 and 0 becomes 1; an empty value counts as 2, and a missing or non-numeric
					// one keeps the default through the empty catch.
					ws.WsTimeOut = 2;
					try
					{
						string val = key.GetValue("WsTimeOut").ToString().Trim();
						if (val == string.Empty)
							val = "2";
						int time = Convert.ToInt32(val);
						if (time > 10) time = 10;
						else if (time < 1) time = 1;
						ws.WsTimeOut = time;
					}
					catch
					{ }
					string xmlLote = string.Empty;
					var sr = new System.IO.StreamReader(pathLoteXML);
					while (sr.Peek() >= 0)
						xmlLote += sr.ReadLine();
					sr.Close();
					var xmlDoc = new XmlDocument();
					xmlDoc.LoadXml(xmlLote);
					if (trace)
						MessageBox.Show(xmlDoc.DocumentElement.InnerXml, "Envio de Msg - NFeAutorizacao");
					// WsMetodo receives the Certificado instance itself, together with the service
					// kind and the request element, instead of a certificate already found by
					// serial.
					retorno = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.Autorizacao, xmlDoc.DocumentElement, certificado);
					resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
					resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				}
			}
			else
			{
				var nfeAutorizacao = new NFeAutorizacao.NfeAutorizacao();
				var nfeCabecMsg = new NFeAutorizacao.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeAutorizacao.nfeCabecMsgValue = nfeCabecMsg;

				// Endpoint override order: an emission type equal to teContingSVCAN first, then
				// emission type 7, then series 900 or above, and only otherwise hostWS. Each
				// override picks one of two fixed URLs by whether Ambiente is "1".
				if (tipoEmissao == liTipoEmissao.teContingSVCAN)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeAutorizacao.Url = @"https://www.svc.fazenda.gov.br/NfeAutorizacao/NfeAutorizacao.asmx";
					else
						nfeAutorizacao.Url = @"https://hom.svc.fazenda.gov.br/NfeAutorizacao/NfeAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-AN.", " Método: NfeAutorizacao", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (tipoEmissao == 7)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeAutorizacao.Url = @"https://nfe.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao.asmx";
					else
						nfeAutorizacao.Url = @"https://nfe-homologacao.svrs.rs.gov.br/ws/NfeAutorizacao/NFeAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-RS.", " Método: NfeAutorizacao", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (serieCodigo >= 900)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeAutorizacao.Url = @"https://www.scan.fazenda.gov.br/NfeAutorizacao/NfeAutorizacao.asmx";
					else
						nfeAutorizacao.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeAutorizacao/NfeAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SCAN - Serie: " + serieCodigo.ToString(), "Método: NfeAutorizacao", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					// With no override the caller's hostWS is used unchanged.
					nfeAutorizacao.Url = hostWS;
				}

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeAutorizacao.Proxy = wp;
				}

				nfeAutorizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));

				string xmlLote = string.Empty;
				var sr = new System.IO.StreamReader(pathLoteXML);
				while (sr.Peek() >= 0)
					xmlLote += sr.ReadLine();
				sr.Close();
				var xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(xmlLote);
				if (trace)
					MessageBox.Show(xmlDoc.DocumentElement.InnerXml, "Envio de Msg - NFeAutorizacao");
				retorno = nfeAutorizacao.nfeAutorizacaoLote(xmlDoc.DocumentElement);
				resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
				resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				nfeAutorizacao.Dispose();
			}
			if (trace)
				MessageBox.Show(retorno.InnerText, "Retorno de Msg - NFeAutorizacao");

			// PathPrincipal must exist as a value even when empty; an empty one falls back to the
			// application's startup folder below.
			var pathPrincipal = key.GetValue("PathPrincipal").ToString();

			// The reply is saved as nfce\retornos\<nRec>-rec.xml under that base folder, which
			// must already exist. A reply without nRec gives the name "-rec.xml", overwritten by
			// the next such reply.
			var path = (pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) +@"\nfce\retornos\" + NomeArquivo(RetornaValorTag(resp, "nRec")) + "-rec.xml";
			var sw = new System.IO.StreamWriter(path);
			// The saved copy wraps the stripped reply in a retEnviNFe element whose versao is
			// VerProc.
			sw.WriteLine("<retEnviNFe versao=\"" + key.GetValue("VerProc").ToString() + "\">" + resp + "</retEnviNFe>");
			sw.Close();


			// "sucesso" has to occur past the first character of the reply. The lot file name
			// after the last backslash must be at least 20 characters long, or Substring throws
			// after the reply has already been saved.
			if (resp.IndexOf("sucesso") > 0)
			{
				// Example: a lot named "12345678901234567890-lote.xml" whose reply has nRec 55 is
				// moved to lotes\transmitidos\12345678901234567890-nRec55.xml; that folder must
				// already exist.
				string arqLote = pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1, 20);
				System.IO.File.Move(pathLoteXML, (pathPrincipal == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) +
					@"\nfce\lotes\transmitidos\" + arqLote + "-nRec" + NomeArquivo(RetornaValorTag(resp, "nRec")) + ".xml");
			}
			key.Close();

#pragma warning disable IDE0090 // Use 'new(...)'
			String msg = string.Empty;
#pragma warning restore IDE0090 // Use 'new(...)'
			// cStat is the first status in the reply, followed by "-" when present; the Replace
			// removes a cStat opening that still carries an nfce xmlns attribute.
			var cStat = RetornaValorTag(resp, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfce\">", string.Empty);
			if (cStat != string.Empty)
				cStat += "-";

			// Walks the reply once per closing xMotivo tag. Each pass appends that xMotivo, cuts
			// the text just past it (10 is the length of "</xMotivo>"), then appends "#" plus the
			// next chNFe or nRec, and the next cStat with "-" when one remains. Example:
			// "<cStat>1</cStat><xMotivo>ok</xMotivo><nRec>55</nRec>" with indSinc not "1" yields
			// cStat "1-" and msg "ok\r\n#55\r\n", returned as "1-ok\r\n#55\r\n".
			while (resp.IndexOf("</xMotivo>") > 0)
			{
				msg += RetornaValorTag(resp, "xMotivo") + "\r\n";
				resp = resp.Substring(resp.IndexOf("</xMotivo>") + 10, (resp.Length - (resp.IndexOf("</xMotivo>") + 10)));


				// indSinc is read through ParametroConfig on every pass; when it is "1" the
				// document key is reported instead of the receipt number.
				if (ParametroConfig("indSinc", "") == "1")
					msg += "#" + RetornaValorTag(resp, "chNFe") + "\r\n";
				else
					msg += "#" + RetornaValorTag(resp, "nRec") + "\r\n";
				if (RetornaValorTag(resp, "cStat") != string.Empty)
					msg += RetornaValorTag(resp, "cStat") + "-";
			}
			if (trace) MessageBox.Show(msg, "Retorno de Msg - NFeAutorizacao");
			// Namespace-bearing openings that RetornaValorTag leaves in the text are removed only
			// after the trace display. When no xMotivo was found, the reply's raw InnerText is
			// returned instead.
			msg = msg.Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
			return msg == string.Empty ? retorno.InnerText : cStat + msg;
		}

		/// <summary>
		/// Polls the result of a previously sent lot by its receipt number nRec and returns a
		/// status summary. The consReciNFe request is built inline from tbAmb and nRec, and the
		/// transport is chosen by VerProc and TLS in the same way as in NfeAutorizacao. The reply
		/// is saved as "&lt;nRec&gt;-pro-rec.xml".
		/// </summary>
		public string NfeRetAutorizacao(string tbAmb, string noSerieCert, string hostWS, string nRec, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			string resp;
			XmlNode retorno;
			int serieCodigo = 1;
			try
			{
				serieCodigo = Convert.ToInt32(key.GetValue("Serie").ToString());
			}
			catch
			{ }
			int tipoEmissao = 0;
			try
			{
				tipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString());
			}
			catch
			{ }
			string verProc = string.Empty;
			try
			{
				verProc = key.GetValue("VerProc").ToString().Trim();
			}
			catch
			{ }
			// The "3.10" branch uses hostWS directly, with no contingency overrides, and the
			// header's versaoDados also becomes the versao attribute of the request.
			if (verProc == "3.10")
			{
				var nfeRetAutorizacao = new NFeRetAutorizacao3.NfeRetAutorizacao3();
				var nfeCabecMsg = new NFeRetAutorizacao3.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeRetAutorizacao.nfeCabecMsgValue = nfeCabecMsg;
				nfeRetAutorizacao.Url = hostWS;

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeRetAutorizacao.Proxy = wp;
				}
				nfeRetAutorizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				// The request is built by concatenation, so tbAmb and nRec are inserted unescaped;
				// markup inside either one makes LoadXml throw or changes the document.
				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);

				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg (1) - NFeRetAutorizacao2");
				retorno = nfeRetAutorizacao.nfeRetAutorizacao(doc.DocumentElement);
				resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
				resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				nfeRetAutorizacao.Dispose();
				if (trace)
					MessageBox.Show(retorno.InnerXml, "Retorno de Msg (2) - NFeRetAutorizacao");
				// nrrec is read only so it can be shown in trace mode.
				string nrrec = RetornaValorTag(resp, "nRec");
				if (trace)
					MessageBox.Show(nrrec, "Retorno de Msg (3) - NFeRetAutorizacao");
			}
			else if (verProc == "4.00")
			{
				string tls = "1.2";
				if (key.GetValue("TLS") != null)
					tls = key.GetValue("TLS").ToString().Trim();
				if (tls == "1.1")
				{
					var nfeRetAutorizacao = new NFeRetAutorizacao4.NFeRetAutorizacao4();
					nfeRetAutorizacao.Url = hostWS;

					Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
					var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
					string proxyUser = keyProxy.GetValue("Usuario").ToString();
					string proxyPass = keyProxy.GetValue("Senha").ToString();
					keyProxy.Close();

					if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
					{
						if (trace)
							MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
						var wp = new System.Net.WebProxy();
						var _Uri = new System.Uri(uri);
						var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
						wp.Address = _Uri;
						wp.Credentials = netCred;
						nfeRetAutorizacao.Proxy = wp;
					}
					var versao = key.GetValue("VerProc").ToString();
					nfeRetAutorizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
					var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versao + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";
					var doc = new XmlDocument();
					doc.LoadXml(consulta);

					if (trace)
						MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg (1) - NFeRetAutorizacao2");
					retorno = nfeRetAutorizacao.nfeRetAutorizacaoLote(doc.DocumentElement);
					resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
					resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
					nfeRetAutorizacao.Dispose();
					if (trace)
						MessageBox.Show(retorno.InnerXml, "Retorno de Msg (2) - NFeRetAutorizacao");
					string nrrec = RetornaValorTag(resp, "nRec");
					if (trace)
						MessageBox.Show(nrrec, "Retorno de Msg (3) - NFeRetAutorizacao");
				}
				else
				{
					var ws = new Dados();
					ws.HostUrl = hostWS;
					ws.SerieCertificado = noSerieCert;
					ws.TipoAmbiente = tbAmb;
					ws.TipoEmissao = tipoEmissao;
					ws.Trace = trace;
					ws.UF = key.GetValue("UnidadeFederada").ToString().Trim();
					ws.WsTimeOut = 2;
					try
					{
						string val = key.GetValue("WsTimeOut").ToString().Trim();
						if (val == string.Empty)
							val = "2";
						int time = Convert.ToInt32(val);
						if (time > 10) time = 10;
						else if (time < 1) time = 1;
						ws.WsTimeOut = time;
					}
					catch
					{ }
#pragma warning disable IDE0090 // Use 'new(...)'
					// In this branch the versao attribute is the trimmed VerProc, while the
					// header-based branches use the header's versaoDados.
					string consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("VerProc").ToString().Trim() + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";
					var doc = new XmlDocument();
#pragma warning restore IDE0090 // Use 'new(...)'
					doc.LoadXml(consulta);
					if (trace)
						MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg (1) - NFeRetAutorizacao2");
					// The environment sent in Dados is the tbAmb argument here, whereas
					// NfeAutorizacao takes it from the Ambiente registry value.
					retorno = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.NFeRetAutorizacao, doc.DocumentElement, certificado);
					resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
					resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
					if (trace)
						MessageBox.Show(retorno.InnerXml, "Retorno de Msg (2) - NFeRetAutorizacao");
					string nrrec = RetornaValorTag(resp, "nRec");
					if (trace)
						MessageBox.Show(nrrec, "Retorno de Msg (3) - NFeRetAutorizacao");
				}
			}
			else
			{
				var nfeRetAutorizacao = new NFeRetAutorizacao.NfeRetAutorizacao();
				var nfeCabecMsg = new NFeRetAutorizacao.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				// When hostWS contains "#" after its first character, the four characters after
				// "#" become the header version and the text before it becomes the URL. Both are
				// cut from the NFeRetAutorizacao registry value at the position of "#" in hostWS,
				// so the two strings need the same layout. Example: "svc#3.10" gives URL "svc" and
				// version "3.10".
				if (hostWS.IndexOf("#") > 0)
				{
					nfeCabecMsg.versaoDados = key.GetValue("NFeRetAutorizacao").ToString().Substring(hostWS.IndexOf("#") + 1, 4);
					hostWS = key.GetValue("NFeRetAutorizacao").ToString().Substring(0, hostWS.IndexOf("#"));
				}
				nfeRetAutorizacao.nfeCabecMsgValue = nfeCabecMsg;
				if (tipoEmissao == liTipoEmissao.teContingSVCAN)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRetAutorizacao.Url = @"https://www.svc.fazenda.gov.br/NfeRetAutorizacao/NfeRetAutorizacao.asmx";
					else
						nfeRetAutorizacao.Url = @"https://hom.svc.fazenda.gov.br/NfeRetAutorizacao/NfeRetAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-AN.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (tipoEmissao == 7)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRetAutorizacao.Url = @"https://nfe.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao.asmx";
					else
						nfeRetAutorizacao.Url = @"https://nfe-homologacao.svrs.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-RS.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (serieCodigo >= 900)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRetAutorizacao.Url = @"https://www.scan.fazenda.gov.br/NfeRetAutorizacao/NfeRetAutorizacao.asmx";
					else
						nfeRetAutorizacao.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeRetAutorizacao/NfeRetAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SCAN - Serie: " + serieCodigo.ToString(), "Método: NfeRetAutorizacao", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					nfeRetAutorizacao.Url = hostWS;
				}
				nfeRetAutorizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);
				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg (1) - NFeRetAutorizacao2");
				retorno = nfeRetAutorizacao.nfeRetAutorizacaoLote(doc.DocumentElement);
				resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
				resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				nfeRetAutorizacao.Dispose();
				if (trace)
					MessageBox.Show(retorno.InnerXml, "Retorno de Msg (2) - NFeRetAutorizacao");
				string nrrec = RetornaValorTag(resp, "nRec");
				if (trace)
					MessageBox.Show(nrrec, "Retorno de Msg (3) - NFeRetAutorizacao");
			}

			// The base folder is chosen as in NfeAutorizacao: an empty PathPrincipal means the
			// startup folder.
			var pathPrincipal = key.GetValue("PathPrincipal").ToString();
			// A namespace-bearing nRec opening is removed before the name is cleaned of characters
			// that are invalid in file names.
			var sw = new System.IO.StreamWriter((pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfce\retornos\" + NomeArquivo(RetornaValorTag(resp, "nRec").Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty)) + "-pro-rec.xml");
			sw.WriteLine("<retConsReciNFe versao=\"" + key.GetValue("VerProc").ToString() + "\">" + resp + "</retConsReciNFe>");
			sw.Close();

#pragma warning disable IDE0090 // Use 'new(...)'
			string msg = string.Empty;
#pragma warning restore IDE0090 // Use 'new(...)'
			var cStat = RetornaValorTag(resp, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
			if (cStat != string.Empty)
				cStat += "-";

			// Each pass appends one xMotivo and then the first chNFe found after it in the
			// remaining text; 10 again skips past "</xMotivo>".
			while (resp.IndexOf("</xMotivo>") > 0)
			{
				msg += RetornaValorTag(resp, "xMotivo") + "\r\n";
				resp = resp.Substring(resp.IndexOf("</xMotivo>") + 10, (resp.Length - (resp.IndexOf("</xMotivo>") + 10)));
				msg += RetornaValorTag(resp, "chNFe") + "\r\n";
			}
			if (trace)
				MessageBox.Show(msg, "Retorno de Msg - NFeRetAutorizacao");
			msg = msg.Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
			if (trace)
				MessageBox.Show(msg, "Retorno de Msg - NFeRetAutorizacao");
			key.Close();
			// Returns "cStat-" followed by the collected lines, or the reply's InnerText when no
			// xMotivo was found.
			return msg == string.Empty ? retorno.InnerText : cStat + msg;
		}
		/// <summary>
		/// Polls a receipt through either the version-2 proxy or the older string-based service,
		/// chosen by whether hostWS contains the character "2" after its first position. The
		/// version-2 path mirrors NfeRetAutorizacao, including the "#" version suffix and the
		/// endpoint overrides. The older path sends fixed header and body versions and returns only
		/// the xMotivo and chNFe lines, without cStat.
		/// </summary>
		public string NfeRetRecepcao(string tbAmb, string noSerieCert, string hostWS, string nRec, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			// The test looks for the digit 2 anywhere past index 0 of hostWS, so a 2 in the host
			// name or path also selects the version-2 proxy.
			if (hostWS.IndexOf("2") > 0)
			{
				var nfeRetRecepcao2 = new NFeRetRecepcao2.NfeRetRecepcao2();
				var nfeCabecMsg = new NFeRetRecepcao2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				// Here the header version is read from hostWS itself: "svc#3.10" gives "3.10", and
				// the URL becomes "svc" when no contingency override applies.
				if (hostWS.IndexOf("#") > 0)
				{
					nfeCabecMsg.versaoDados = hostWS.Substring(hostWS.IndexOf("#") + 1, 4);
				}
				else {
					nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				}
				nfeRetRecepcao2.nfeCabecMsgValue = nfeCabecMsg;
				int serieCodigo = 1;
				try
				{
					serieCodigo = Convert.ToInt32(key.GetValue("Serie").ToString());
				}
				catch
				{ }
				int tipoEmissao = 0;
				try
				{
					tipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString());
				}
				catch
				{ }
				if (tipoEmissao == liTipoEmissao.teContingSVCAN)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRetRecepcao2.Url = @"https://www.svc.fazenda.gov.br/NfeRetAutorizacao/NfeRetAutorizacao.asmx";
					else
						nfeRetRecepcao2.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeRetAutorizacao/NfeRetAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-AN.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (tipoEmissao == 7)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRetRecepcao2.Url = @"https://nfe.sefazvirtual.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao.asmx";
					else
						nfeRetRecepcao2.Url = @"https://homologacao.nfe.sefazvirtual.rs.gov.br/ws/NfeRetAutorizacao/NFeRetAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-RS.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (serieCodigo >= 900)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRetRecepcao2.Url = @"https://www.scan.fazenda.gov.br/NfeRetAutorizacao/NfeRetAutorizacao.asmx";
					else
						nfeRetRecepcao2.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeRetAutorizacao/NfeRetAutorizacao.asmx";
					if (trace)
						MessageBox.Show("Contingencia SCAN - Serie: " + serieCodigo.ToString(), "Método: NfeRetRecepcao", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (hostWS.IndexOf("#") > 0)
				{
					nfeRetRecepcao2.Url = hostWS.Substring(0, hostWS.IndexOf("#"));
				}
				else
				{
					nfeRetRecepcao2.Url = hostWS;
				}

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeRetRecepcao2.Proxy = wp;
				}
				nfeRetRecepcao2.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				// The body's versao follows the header version, so a "#" suffix in hostWS also
				// changes the consReciNFe versao attribute.
				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);
				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg (1) - NFeRetRecepcao2");
				var retorno = nfeRetRecepcao2.nfeRetRecepcao2(doc.DocumentElement);
				var resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
				resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				nfeRetRecepcao2.Dispose();
				if (trace)
					MessageBox.Show(retorno.InnerXml, "Retorno de Msg (2) - NFeRetRecepcao2");
				var nrrec = RetornaValorTag(resp, "nRec");
				if (trace)
					MessageBox.Show(nrrec, "Retorno de Msg (3) - NFeRetRecepcao2");

				var pathPrincipal = key.GetValue("PathPrincipal").ToString();
				var sw = new System.IO.StreamWriter((pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfce\retornos\" + NomeArquivo(RetornaValorTag(resp, "nRec").Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty)) + "-pro-rec.xml");
				sw.WriteLine("<retConsReciNFe versao=\"" + nfeCabecMsg.versaoDados + "\">" + resp + "</retConsReciNFe>");
				sw.Close();

#pragma warning disable IDE0090 // Use 'new(...)'
				string msg = string.Empty;
#pragma warning restore IDE0090 // Use 'new(...)'
				var cStat = RetornaValorTag(resp, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
				// Only the "-" depends on the if; the while loop that starts on the same line is a
				// separate statement and always runs.
				if (cStat != string.Empty)
					cStat += "-"; while (resp.IndexOf("</xMotivo>") > 0)
				{
					msg += RetornaValorTag(resp, "xMotivo") + "\r\n";
					resp = resp.Substring(resp.IndexOf("</xMotivo>") + 10, (resp.Length - (resp.IndexOf("</xMotivo>") + 10)));
					msg += RetornaValorTag(resp, "chNFe") + "\r\n";
				}
				if (trace)
					MessageBox.Show(msg, "Retorno de Msg - NFeRetRecepcao2");
				msg = msg.Replace("<nRec xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
				if (trace)
					MessageBox.Show(msg, "Retorno de Msg - NFeRetRecepcao2");
				key.Close();
				return msg == string.Empty ? retorno.InnerText : cStat + msg;
			}
			else
			{
				var nfeRetRecepcao = new sefazNfeRetRecepcao.NfeRetRecepcao();
				nfeRetRecepcao.Url = hostWS;
				nfeRetRecepcao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				// The older service takes header and body as strings, with versions fixed to
				// "1.02" and "1.10"; the reply is a string and is saved as it is.
				var cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\"><versaoDados>1.10</versaoDados></cabecMsg>";
				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consReciNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.10\"> <tpAmb>" + tbAmb + "</tpAmb><nRec>" + nRec + "</nRec></consReciNFe>";
				if (trace)
					MessageBox.Show("Cabeçalho: " + cabecalho + "\r\nCorpo Mensagem: " + consulta, "Envio de Msg - NfeInutilizacao");
				var retorno = nfeRetRecepcao.nfeRetRecepcao(cabecalho, consulta);
				nfeRetRecepcao.Dispose();
				if (trace)
					MessageBox.Show(retorno, "Retorno de Msg - NfeInutilizacao");

				var pathPrincipal = key.GetValue("PathPrincipal").ToString();
				var sw = new System.IO.StreamWriter((pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfce\retornos\" + NomeArquivo(RetornaValorTag(retorno, "nRec")) + "-pro-rec.xml");
				sw.WriteLine(retorno);
				sw.Close();
#pragma warning disable IDE0090 // Use 'new(...)'
				string msg = string.Empty;
#pragma warning restore IDE0090 // Use 'new(...)'
				// Same xMotivo and chNFe walk as in the version-2 branch, applied to the raw reply
				// string; the result carries no cStat prefix.
				while (retorno.IndexOf("</xMotivo>") > 0)
				{
					msg += RetornaValorTag(retorno, "xMotivo") + "\r\n";
					retorno = retorno.Substring(retorno.IndexOf("</xMotivo>") + 10, (retorno.Length - (retorno.IndexOf("</xMotivo>") + 10)));
					msg += RetornaValorTag(retorno, "chNFe") + "\r\n";
				}
				key.Close();
				return msg;
			}
		}

		/// <summary>
		/// Sends the XML at pathXML to the inutilização service and returns "cStat-xMotivo".
		/// VerProc chooses the path: "2.00" (with series 900+ overrides and proxy support), "3.10",
		/// "4.00" with TLS "1.1", "4.00" through ServiceNFe, or the oldest proxy for any other
		/// value. The reply is saved under nfce\arquivos\assinado\inutilizacao, which is created
		/// when missing.
		/// </summary>
		public string NfeInutilizacao(string noSerieCert, string hostWS, string pathXML, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			XmlNode retorno;
			string resp;
			XmlDocument doc;

			int serieCodigo = 1;
			try
			{
				serieCodigo = Convert.ToInt32(key.GetValue("Serie").ToString());
			}
			catch
			{ }
			string verProc = string.Empty;
			try
			{
				verProc = key.GetValue("VerProc").ToString().Trim();
			}
			catch
			{ }

			if (verProc == "2.00")
			{
				var nfeInutilizacao = new NFeInutilizacao2.NfeInutilizacao2();
				var nfeCabecMsg = new NFeInutilizacao2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeInutilizacao.nfeCabecMsgValue = nfeCabecMsg;
				// Only a series of 900 or above replaces hostWS in this branch; the emission type
				// is not consulted.
				if (serieCodigo >= 900)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeInutilizacao.Url = @"https://www.scan.fazenda.gov.br/NfeInutilizacao2/NfeInutilizacao2.asmx";
					else
						nfeInutilizacao.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeInutilizacao2/NfeInutilizacao2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SCAN - Serie: " + serieCodigo.ToString(), "Método: NfeInutilizacao", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					nfeInutilizacao.Url = hostWS;
				}

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeInutilizacao.Proxy = wp;
				}
				nfeInutilizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				doc = new XmlDocument();
				// Load parses the file directly and its document element is sent unchanged, so
				// whatever the file holds, any signature included, goes out as it is.
				doc.Load(pathXML);
				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeInutilizacao2");

				retorno = nfeInutilizacao.nfeInutilizacaoNF2(doc.DocumentElement);
				nfeInutilizacao.Dispose();
			}
			else if (verProc == "3.10")
			{
				var nfeInutilizacao = new NFeInutilizacao3.NfeInutilizacao3();
				var nfeCabecMsg = new NFeInutilizacao3.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeInutilizacao.nfeCabecMsgValue = nfeCabecMsg;
				nfeInutilizacao.Url = hostWS;

				nfeInutilizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				doc = new XmlDocument();
				doc.Load(pathXML);
				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeInutilizacao2");


				retorno = nfeInutilizacao.nfeInutilizacaoNF(doc.DocumentElement);
				nfeInutilizacao.Dispose();
			}
			else if (verProc == "4.00")
			{
				string tls = "1.2";
				if (key.GetValue("TLS") != null)
					tls = key.GetValue("TLS").ToString().Trim();
				if (tls == "1.1")
				{
					var nfeInutilizacao = new NFeInutilizacao4.NFeInutilizacao4();
					// Sets SecurityProtocol for the whole process, not only this call, so later
					// HTTPS connections made by the process also use TLS 1.2 only.
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

					nfeInutilizacao.Url = hostWS;
					nfeInutilizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
					doc = new XmlDocument();
					doc.Load(pathXML);
					if (trace)
						MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeInutilizacao2");


					retorno = nfeInutilizacao.nfeInutilizacaoNF(doc.DocumentElement);
					nfeInutilizacao.Dispose();
				}
				else
				{
					var ws = new Dados();
					ws.HostUrl = hostWS;
					ws.SerieCertificado = noSerieCert;
					ws.TipoAmbiente = key.GetValue("Ambiente").ToString().Trim();
					// This path always sends emission type 1, whatever the TipoEmissao registry
					// value holds.
					ws.TipoEmissao = 1;
					ws.Trace = trace;
					ws.UF = key.GetValue("UnidadeFederada").ToString().Trim();
					ws.WsTimeOut = 2;
					try
					{
						string val = key.GetValue("WsTimeOut").ToString().Trim();
						if (val == string.Empty)
							val = "2";
						int time = Convert.ToInt32(val);
						if (time > 10)
							time = 10;
						else if (time < 1)
							time = 1;
						ws.WsTimeOut = time;
					}
					catch
					{ }
					doc = new XmlDocument();
					doc.Load(pathXML);
					if (trace)
						MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeInutilizacao2");
					retorno = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.Inutilizacao, doc.DocumentElement, certificado);
				}
			}
			else
			{
				var nfeInutilizacao = new NfeInutilizacao.NfeInutilizacao();
				var nfeCabecMsg = new NfeInutilizacao.nfeCabecMsg();
				nfeInutilizacao.Url = hostWS;
				nfeInutilizacao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeInutilizacao.nfeCabecMsgValue = nfeCabecMsg;
				doc = new XmlDocument();
				doc.Load(pathXML);
				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeInutilizacao");

				retorno = nfeInutilizacao.nfeInutilizacaoNF(doc.DocumentElement);
				if (trace)
					MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeInutilizacao");
				nfeInutilizacao.Dispose();
			}
			// Every branch arrives here with retorno set, so the InnerXml or InnerText choice and
			// the ns4 stripping are applied once for all versions.
			resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
			resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
			string path = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\arquivos\assinado\inutilizacao\";
			if (!System.IO.Directory.Exists(path))
				System.IO.Directory.CreateDirectory(path);
			// The file name joins ano, CNPJ, mod, nNFIni and nNFFin from the reply with no
			// separator, after removing invalid file name characters; a tag missing from the reply
			// contributes nothing.
			var sw = new System.IO.StreamWriter(path + NomeArquivo(RetornaValorTag(resp, "ano") + RetornaValorTag(resp, "CNPJ") + RetornaValorTag(resp, "mod") + RetornaValorTag(resp, "nNFIni") + RetornaValorTag(resp, "nNFFin")) + "-inu.xml");
			sw.WriteLine(resp);
			sw.Close();
			key.Close();

			var cStat = RetornaValorTag(resp, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
			// Only the "-" suffix depends on the if; the reassignment of resp to xMotivo on the
			// same line always runs.
			if (cStat != string.Empty)
				cStat += "-"; resp = RetornaValorTag(resp, "xMotivo");
			return resp == string.Empty ? retorno.InnerText : cStat + resp;
		}
		/// <summary>
		/// Sends the XML at pathXML to the cancelamento service. With VerProc "2.00" it uses the
		/// version-2 proxy, saves "&lt;chNFe&gt;-can.xml", builds a procCancNFe file when cStat is
		/// "101" or "151", moves the request into a cancelamento subfolder and returns
		/// "cStat-xMotivo#nProt". Any other version uses the older string-based service and returns
		/// "xMotivo#nProt".
		/// </summary>
		public string NfeCancelamento(string tpAmb, string noSerieCert, string hostWS, string pathXML, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			var versao = string.Empty;
			try
			{
				versao = key.GetValue("VerProc").ToString().Trim();
			}
			catch
			{ }
			if (versao == "2.00")
			{
				var nfeCancelamento = new NFeCancelamento2.NfeCancelamento2();
				var nfeCabecMsg = new NFeCancelamento2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeCancelamento.nfeCabecMsgValue = nfeCabecMsg;
				int serieCodigo = 1;
				try
				{
					serieCodigo = Convert.ToInt32(key.GetValue("Serie").ToString());
				}
				catch
				{ }
				// A series of 900 or above replaces hostWS with one of two fixed endpoints chosen
				// by Ambiente; the emission type is not consulted here.
				if (serieCodigo >= 900)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeCancelamento.Url = @"https://www.scan.fazenda.gov.br/NfeCancelamento2/NfeCancelamento2.asmx";
					else
						nfeCancelamento.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeCancelamento2/NfeCancelamento2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SCAN - Serie: " + serieCodigo.ToString(), "Método: NfeCancelamento", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
					nfeCancelamento.Url = hostWS;

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeCancelamento.Proxy = wp;
				}
				nfeCancelamento.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				var doc = new XmlDocument();
				doc.Load(pathXML);
				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeCancelamento2");
				var retorno = nfeCancelamento.nfeCancelamentoNF2(doc.DocumentElement);
				if (trace)
					MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeCancelamento2");
				var resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
				resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);

				var pathPrincipal = key.GetValue("PathPrincipal").ToString();
				// chNFe for the file name comes from the request document, not the reply, and is
				// not cleaned with NomeArquivo.
				var sw = new System.IO.StreamWriter((pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfce\retornos\" + RetornaValorTag(doc.DocumentElement.InnerXml, "chNFe") + "-can.xml");
				sw.WriteLine(resp);
				sw.Close();
				nfeCancelamento.Dispose();

				// Only these two status values lead to building the processed file; each is
				// compared exactly as RetornaValorTag returns it.
				if (RetornaValorTag(resp, "cStat") == "101" || RetornaValorTag(resp, "cStat") == "151")
				{
					try
					{
						var procCan = new StringBuilder();
						procCan.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
						// VerProc becomes the root's versao attribute; the ?. yields an empty
						// attribute rather than an exception if the value is missing.
						procCan.Append("<procCancNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("VerProc")?.ToString() + "\">");

						// Every line of the request file loses its first 38 characters before
						// being appended. A line shorter than that makes Remove throw, which the
						// outer catch reports through MostrarMensagem.
						using (var sr = new System.IO.StreamReader(pathXML))
						{
							while (!sr.EndOfStream)
								procCan.Append(sr.ReadLine().Remove(0, 38));
						}
						// The retCancNFe version is fixed at "3.10", independent of the VerProc
						// used on the root element.
						procCan.Append("<retCancNFe  versao=\"3.10\">");
						procCan.Append(resp);
						procCan.Append("</retCancNFe>");
						procCan.Append("</procCancNFe>");
						try
						{
							// Files go to nfce\arquivos\procNFe\<year><two-digit month>\, created
							// when missing; the month is padded, so March gives "03".
							var pathProcNFe = (pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfce\arquivos\procNFe\" + DateTime.Now.Year.ToString() + string.Format("{0:D2}", DateTime.Now.Month) + @"\";
							if (!System.IO.Directory.Exists(pathProcNFe))
								System.IO.Directory.CreateDirectory(pathProcNFe);
							// sw is reused for this writer; the earlier writer has already been
							// closed. chNFe for this name comes from the reply.
							using (sw = new System.IO.StreamWriter(pathProcNFe + NomeArquivo(RetornaValorTag(resp, "chNFe")) + "-procCancNFe.xml"))
								sw.Write(procCan.ToString());
						}
						catch (Exception ex)
						{
							MostrarMensagem(ex.Message);
						}
					}
					catch (Exception ex)
					{
						MostrarMensagem(ex.Message);
					}
				}
				key.Close();

				// The request is moved into a "cancelamento" folder beside it, replacing a file of
				// the same name there; that folder must already exist or Move throws.
				var posNome = pathXML.LastIndexOf("\\") + 1;
				var destino = pathXML.Substring(0, posNome) + @"cancelamento\" + pathXML.Substring(posNome, pathXML.Length - posNome);
				if (System.IO.File.Exists(destino))
					System.IO.File.Delete(destino);

				System.IO.File.Move(pathXML, destino);

				var cStat = RetornaValorTag(resp, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
				if (cStat != string.Empty)
					cStat += "-";
				var nProt = RetornaValorTag(resp, "nProt");
				// nProt is appended after "#" only when present, so a caller can split the result
				// on "#".
				resp = RetornaValorTag(resp, "xMotivo") + (nProt == string.Empty ? string.Empty : "#" + nProt);
				return resp == string.Empty ? retorno.InnerText : cStat + resp;
			}
			else
			{
				var nfeCancelamento = new sefazNfeCancelamento.NfeCancelamento();
				nfeCancelamento.Url = hostWS;
				nfeCancelamento.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				var cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\"><versaoDados>1.07</versaoDados></cabecMsg>";
#pragma warning disable IDE0090 // Use 'new(...)'
				string consulta = string.Empty;
#pragma warning restore IDE0090 // Use 'new(...)'
				var sr = new System.IO.StreamReader(pathXML);
				while (sr.Peek() >= 0)
					consulta += sr.ReadLine();
				sr.Close();
				if (trace)
					MessageBox.Show("Cabeçalho: " + cabecalho + "\r\nCorpo Mensagem: " + consulta, "Envio de Msg - NfeCancelamento");
				var retorno = nfeCancelamento.nfeCancelamentoNF(cabecalho, consulta);
				nfeCancelamento.Dispose();
				if (trace)
					MessageBox.Show(retorno, "Retorno de Msg - NfeCancelamento");

				var pathPrincipal = key.GetValue("PathPrincipal").ToString();
				// In this branch chNFe for the file name is read from the raw request text.
				var sw = new System.IO.StreamWriter((pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfce\retornos\" + RetornaValorTag(consulta, "chNFe") + "-can.xml");
				sw.WriteLine(retorno);
				sw.Close();
				key.Close();

				var nProt = RetornaValorTag(retorno, "nProt");
				return RetornaValorTag(retorno, "xMotivo") + (nProt == string.Empty ? string.Empty : "#" + nProt);
			}
		}
		/// <summary>
		/// Queries the situation of the document with key chNFe and returns
		/// "cStat-xMotivo\r\ndhRecbto", plus "\r\nProtocolo: #nProt" when a protocol number exists.
		/// VerProc and TLS choose the proxy or ServiceNFe path as in the other methods. The whole
		/// reply is saved as "&lt;chNFe&gt;-sit.xml", and a first cStat of "100" triggers
		/// nfcecsharp.DistribuicaoNFe for the same key.
		/// </summary>
		public string NfeConsulta(string tpAmb, string noSerieCert, string hostWS, string chNFe, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			int serieCodigo = 1;
			try
			{
				serieCodigo = Convert.ToInt32(key.GetValue("Serie").ToString());
			}
			catch
			{ }
			int tipoEmissao = 0;
			try
			{
				tipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString());
			}
			catch
			{ }
			var versao = string.Empty;
			try
			{
				versao = key.GetValue("VerProc").ToString().Trim();
			}
			catch
			{ }

			XmlNode retorno;

			if (versao == "2.00")
			{
				var nfeConsulta = new NFeConsulta2.NfeConsulta2();
				var nfeCabecMsg = new NFeConsulta2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				// With a "#" in hostWS, the header version is four characters cut from the
				// NfeConsultaProtocolo registry value at hostWS's "#" position.
				if(hostWS.IndexOf("#")>0)
				{
					nfeCabecMsg.versaoDados = key.GetValue("NfeConsultaProtocolo").ToString().Substring(hostWS.IndexOf("#") + 1, 4);
				}
				nfeConsulta.nfeCabecMsgValue = nfeCabecMsg;
				// Same override order as in NfeAutorizacao's older branch, with one extra case:
				// without an override, a "#" in hostWS limits the URL to the text before it.
				if (tipoEmissao == liTipoEmissao.teContingSVCAN)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeConsulta.Url = @"https://www.svc.fazenda.gov.br/NfeConsulta2/NfeConsulta2.asmx";
					else
						nfeConsulta.Url = @"https://hom.svc.fazenda.gov.br/NfeConsulta2/NfeConsulta2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-AN.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (tipoEmissao == 7)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeConsulta.Url = @"https://nfe.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta2.asmx";
					else
						nfeConsulta.Url = @"https://nfe-homologacao.svrs.rs.gov.br/ws/NfeConsulta/NfeConsulta2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-RS.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (serieCodigo >= 900)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeConsulta.Url = @"https://www.scan.fazenda.gov.br/NfeConsulta2/NfeConsulta2.asmx";
					else
						nfeConsulta.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeConsulta2/NfeConsulta2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SCAN - Serie: " + serieCodigo.ToString(), "Método: NfeConsulta", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (hostWS.IndexOf("#") > 0)
				{
					nfeConsulta.Url = hostWS.Substring(0, hostWS.IndexOf("#"));
				}
				else
				{
					nfeConsulta.Url = hostWS;
			}

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeConsulta.Proxy = wp;
				}
				nfeConsulta.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));

				// tpAmb and chNFe are concatenated into the request unescaped, as in the other
				// query builders.
				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
				consulta += "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\">";
				consulta += "<tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);

				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeConsulta2 - " + vr);
				retorno = nfeConsulta.nfeConsultaNF2(doc.DocumentElement);
				if (trace)
					MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeConsulta2 - " + vr);
				nfeConsulta.Dispose();
			}
			else if (versao == "3.10")
			{
				var nfeConsulta = new NFeConsulta3.NfeConsulta3();
				var nfeCabecMsg = new NFeConsulta3.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeConsulta.nfeCabecMsgValue = nfeCabecMsg;
				nfeConsulta.Url = hostWS;

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeConsulta.Proxy = wp;
				}
				nfeConsulta.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));

				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
				consulta += "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\">";
				consulta += "<tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);


				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeConsulta2 - " + vr);
				retorno = nfeConsulta.nfeConsultaNF(doc.DocumentElement);
				if (trace)
					MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeConsulta2 - " + vr);
				nfeConsulta.Dispose();
			}
			else if (versao == "4.00")
			{
				string tls = "1.2";
				if (key.GetValue("TLS") != null)
					tls = key.GetValue("TLS").ToString().Trim();
				// "1.1" selects the version-4 proxy and forces TLS 1.2 for the process; any other
				// TLS value goes through ServiceNFe.
				if (tls == "1.1")
				{
					var nfeConsulta = new NFeConsultaProtocolo4.NFeConsultaProtocolo4();
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

					nfeConsulta.Url = hostWS;

					Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
					var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
					string proxyUser = keyProxy.GetValue("Usuario").ToString();
					string proxyPass = keyProxy.GetValue("Senha").ToString();
					keyProxy.Close();

					if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
					{
						if (trace)
							MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
						var wp = new System.Net.WebProxy();
						var _Uri = new System.Uri(uri);
						var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
						wp.Address = _Uri;
						wp.Credentials = netCred;
						nfeConsulta.Proxy = wp;
					}
					nfeConsulta.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));

					var versao2 = key.GetValue("VerProc").ToString();
					var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
					consulta += "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versao2 + "\">";
					consulta += "<tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";
					var doc = new XmlDocument();
					doc.LoadXml(consulta);


					if (trace)
						MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeConsulta4 - " + vr);
					retorno = nfeConsulta.nfeConsultaNF(doc.DocumentElement);
					if (trace)
						MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeConsulta4 - " + vr);
					nfeConsulta.Dispose();
				}
				else
				{
					var ws = new Dados();
					ws.HostUrl = hostWS;
					ws.SerieCertificado = noSerieCert;
					// The environment sent in Dados is the tpAmb argument, matching the one in the
					// request body.
					ws.TipoAmbiente = tpAmb;
					ws.TipoEmissao = tipoEmissao;
					ws.Trace = trace;
					ws.UF = key.GetValue("UnidadeFederada").ToString().Trim();
					ws.WsTimeOut = 2;
					try
					{
						string val = key.GetValue("WsTimeOut").ToString().Trim();
						if (val == string.Empty)
							val = "2";
						int time = Convert.ToInt32(val);
						if (time > 10)
							time = 10;
						else if (time < 1)
							time = 1;
						ws.WsTimeOut = time;
					}
					catch
					{ }
					var versao2 = key.GetValue("VerProc").ToString();
					var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
					consulta += "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versao2 + "\">";
					consulta += "<tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ><chNFe>" + chNFe + "</chNFe></consSitNFe>";
					var doc = new XmlDocument();
					doc.LoadXml(consulta);


					if (trace)
						MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeConsulta4 - " + vr);
					retorno = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.ConsultaProtocolo, doc.DocumentElement, certificado);
					if (trace)
						MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeConsulta4 - " + vr);
				}
			}
			else
			{
				var nfeConsulta = new sefazNfeConsulta.NfeConsulta();
				var nfeCabecMsg = new sefazNfeConsulta.nfeCabecMsg();
				nfeConsulta.Url = hostWS;
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeConsulta.nfeCabecMsgValue = nfeCabecMsg;
				nfeConsulta.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
				consulta += "<consSitNFe xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\">";
				consulta += "<tpAmb>" + tpAmb + "</tpAmb><xServ>CONSULTAR</xServ>";
				consulta += "<chNFe>" + chNFe + "</chNFe></consSitNFe>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);

				if (trace)
					MessageBox.Show("Cabeçalho: " + nfeCabecMsg + "\r\nCorpo Mensagem: " + consulta, "Envio de Msg - NfeConsulta - " + vr);
				retorno = nfeConsulta.nfeConsultaNF(doc.DocumentElement);
				nfeConsulta.Dispose();
			}

			// The file wraps InnerXml in retConsSitNFe without the ns4 stripping that is applied
			// to the returned text below.
			var sw = new System.IO.StreamWriter((key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\retornos\" + chNFe + "-sit.xml");
			sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?><retConsSitNFe>" + retorno.InnerXml + "</retConsSitNFe>");
			sw.Close();
			key.Close();
			var resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
			resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
			// When the reply contains "<cStat>101</cStat>", or failing that "<cStat>135</cStat>",
			// past its first character, the text is cut to start there, so the xMotivo, dhRecbto
			// and nProt read next are those following that status. If neither is found, IndexOf
			// gives -1 and the text stays whole.
			var posicao = (resp.IndexOf("<cStat>101</cStat>") > 0 ? resp.IndexOf("<cStat>101</cStat>") : 
				resp.IndexOf("<cStat>135</cStat>"));
			if (posicao > 0)
				resp = resp.Substring(posicao);
			var nProt = RetornaValorTag(resp, "nProt").Trim();
			// Namespace-bearing openings of xMotivo and dhRecbto are removed and the text trimmed
			// before the protocol suffix is added.
			resp = (RetornaValorTag(resp, "xMotivo") + "\r\n" + RetornaValorTag(resp, "dhRecbto")).Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Replace("<dhRecbto xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty).Trim() + (nProt == string.Empty ? string.Empty : "\r\nProtocolo: #" + nProt);

			// cStat is read from the full InnerXml rather than the cut text, so it is the first
			// status in the reply.
			var cStat = RetornaValorTag(retorno.InnerXml, "cStat").Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
			if (cStat == "100")
			{
				var nfcecSharp = new nfcec.nfcecsharp();
				try
				{
					// DistribuicaoNFe runs only for "100". If it throws, the message is shown, or,
					// with on-screen messages off, appended to the result as an #error# block.
					nfcecSharp.DistribuicaoNFe(chNFe);
				}
				catch (Exception ex)
				{
					resp += MostrarMensagem(ex.Message, "NfeConsulta - " + vr);
				}

			}



			if (cStat != string.Empty)
				cStat = cStat + "-";
			// "cStat-" is prefixed only when a status was found; an empty resp falls back to the
			// reply's InnerText.
			return resp == string.Empty ? retorno.InnerText : cStat + resp;
		}
		/// <summary>
		/// Sends the event XML at Path and writes the reply to
		/// nfce\retornos\ret-manifestacaoDest.xml, replacing the previous reply each time. TLS
		/// "1.1" uses the event proxy with header version "1.00"; any other value goes through
		/// ServiceNFe. The return value is the reply's InnerText, or its InnerXml when the text is
		/// empty, which is the opposite preference to the other methods.
		/// </summary>
		public string ManifestacaoRecepcao(string noSerieCert, string hostWS, string Path, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			string tls = "1.2";
			if (key.GetValue("TLS") != null)
				tls = key.GetValue("TLS").ToString().Trim();
			var certificado = new Certificado();
			if (tls == "1.1")
			{
				var servico = new ManifestacaoEvento.RecepcaoEvento();
				var cabec = new ManifestacaoEvento.nfeCabecMsg();
				// cUF comes from UnidadeFederada through ParametroConfig, so a missing value gives
				// "" and then cUF "0".
				cabec.cUF = CodUFIBGE(ParametroConfig("UnidadeFederada", "")).ToString();
				cabec.versaoDados = "1.00";
				servico.Url = hostWS;
				servico.nfeCabecMsgValue = cabec;
				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "WS Manifestação do Destinatário", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					servico.Proxy = wp;
				}
				servico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				var doc = new XmlDocument();
				if (trace)
					MessageBox.Show("Path XML Manifestação do Destinatário:\r\n" + Path, "WS Manifestação do Destinatário", MessageBoxButtons.OK, MessageBoxIcon.Information);
				doc.Load(Path);
				var retorno = servico.nfeRecepcaoEvento(doc.DocumentElement);
				if (trace)
					MessageBox.Show("Retorno webservices:\r\n" + retorno.InnerXml, "WS Manifestação do Destinatário", MessageBoxButtons.OK, MessageBoxIcon.Information);
				var sw = new System.IO.StreamWriter(ParametroConfig("PathPrincipal", Application.StartupPath) + @"\nfce\retornos\" + @"ret-manifestacaoDest.xml");
				try
				{
					// The write sits in try/finally, so the writer is closed even when WriteLine
					// throws.
					sw.WriteLine("<confRecebto>" + retorno.InnerXml + "</confRecebto>");
				}
				finally
				{
					sw.Close();
				}
				return (retorno.InnerText == string.Empty) ? retorno.InnerXml : retorno.InnerText;
			}
			else
			{
				var ws = new Dados();
				ws.HostUrl = hostWS;
				ws.SerieCertificado = noSerieCert;
				ws.TipoAmbiente = key.GetValue("Ambiente").ToString().Trim();
				// TipoEmissao is parsed outside any try, so a missing or non-numeric value throws
				// here instead of defaulting.
				ws.TipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString().Trim());
				ws.Trace = trace;
				ws.UF = key.GetValue("UnidadeFederada").ToString().Trim();
				ws.WsTimeOut = 2;
				try
				{					
					string val = key.GetValue("WsTimeOut").ToString().Trim();
					if (val == string.Empty)
						val = "2";
					int time = Convert.ToInt32(val);
					if (time > 10) time = 10;
					else if (time < 1) time = 1;
					ws.WsTimeOut = time;
				}
				catch
				{ }
				var doc = new XmlDocument();
				if (trace)
					MessageBox.Show("Path XML Manifestação do Destinatário:\r\n" + Path, "WS Manifestação do Destinatário", MessageBoxButtons.OK, MessageBoxIcon.Information);
				doc.Load(Path);
				var retorno = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.ManifestacaoDestinatario, doc.DocumentElement, certificado);
				if (trace)
					MessageBox.Show("Retorno webservices:\r\n" + retorno.InnerXml, "WS Manifestação do Destinatário", MessageBoxButtons.OK, MessageBoxIcon.Information);
				var sw = new System.IO.StreamWriter(ParametroConfig("PathPrincipal", Application.StartupPath) + @"\nfce\retornos\" + @"ret-manifestacaoDest.xml");
				try
				{
					sw.WriteLine("<confRecebto>" + retorno.InnerXml + "</confRecebto>");
				}
				finally
				{
					sw.Close();
				}
				return (retorno.InnerText == string.Empty) ? retorno.InnerXml : retorno.InnerText;
			}
		}
		/// <summary>
		/// Queries the taxpayer registration of a CNPJ or CPF in the state UF and returns the
		/// reply's InnerXml. TLS "1.2", also the default, goes through ServiceNFe. Any other value
		/// picks a URL from a fixed per-state table, returns a message for an unlisted UF, and uses
		/// the version-4 proxy for VerProc "4.00" or a version-2 proxy otherwise, with a separate
		/// proxy for CE.
		/// </summary>
		public string NfeCadastro(string UF, string cnpj, string noSerieCert, bool trace)
		{
			var certificado = new Certificado();
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			// "<falha>" is only the starting value; each branch below assigns resp before the
			// method returns.
			var resp = "<falha>";
			var hst = string.Empty;
			XmlNode retorno;
			int tipoEmissao = 0;
			try
			{
				tipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString());
			}
			catch
			{ }
			string tls = "1.2";
			if (key.GetValue("TLS") != null)
				tls = key.GetValue("TLS").ToString().Trim();
			string versao = string.Empty;
			try
			{
				versao = key.GetValue("VerProc").ToString().Trim();
			}
			catch
			{ }
			// Only the exact value "1.2" takes the ServiceNFe path; "1.1" or any other value uses
			// the fixed table below.
			if (tls == "1.2")
			{
				var ws = new Dados();
				// HostUrl is set from hst, which is still empty at this point.
				ws.HostUrl = hst;
				ws.SerieCertificado = noSerieCert;
				ws.TipoAmbiente = key.GetValue("Ambiente").ToString().Trim();
				ws.TipoEmissao = tipoEmissao;
				ws.Trace = trace;
				ws.UF = UF;
				ws.WsTimeOut = 2;
				try
				{					
					string val = key.GetValue("WsTimeOut").ToString().Trim();
					if (val == string.Empty)
						val = "2";
					int time = Convert.ToInt32(val);
					if (time > 10) time = 10;
					else if (time < 1) time = 1;
					ws.WsTimeOut = time;
				}
				catch
				{ }
				// The document goes into CNPJ when LimpaTexto leaves more than 12 characters and
				// into CPF otherwise, so a formatted 14-digit number becomes <CNPJ> and an
				// 11-digit one becomes <CPF>. The request version is fixed at "2.00".
				var Consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infCons><xServ>CONS-CAD</xServ><UF>" + UF + "</UF>" + (LimpaTexto(cnpj).Length > 12 ? "<CNPJ>" + LimpaTexto(cnpj) + "</CNPJ>" : "<CPF>" + LimpaTexto(cnpj) + "</CPF>") + "</infCons></ConsCad>";
				var xml = new XmlDocument();
				xml.LoadXml(Consulta);

				if (trace)
					MessageBox.Show(xml.DocumentElement.InnerXml, "Envio de Msg - NfeCadastro");
				retorno = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.ConsultaCadastro, xml.DocumentElement, certificado);
				if (trace)
					MessageBox.Show(retorno.InnerXml, "Retorno de Msg - NfeCadastro");
				resp = retorno.InnerXml;
				key.Close();
			}
			else
			{
				// Both tables list the same states and URLs; RN and PB point to the same shared
				// service.
				if (versao == "4.00")
				{
					if (UF == "BA")
						hst = @"https://nfe.sefaz.ba.gov.br/webservices/nfenw/CadConsultaCadastro2.asmx";
					else if (UF == "CE")
						hst = @"https://nfe.sefaz.ce.gov.br/nfe2/services/CadConsultaCadastro2?WSDL";
					else if (UF == "SP")
						hst = @"https://nfe.fazenda.sp.gov.br/ws/cadconsultacadastro2.asmx";
					else if (UF == "PE")
						hst = @"https://nfe.sefaz.pe.gov.br/nfe-service/services/CadConsultaCadastro2";
					else if (UF == "RS")
						hst = @"https://sef.sefaz.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro2.asmx";
					else if (UF == "GO")
						hst = @"https://nfe.sefaz.go.gov.br/nfe/services/v2/CadConsultaCadastro2?wsdl";
					else if (UF == "MG")
						hst = @"https://nfe.fazenda.mg.gov.br/nfe2/services/cadconsultacadastro2";
					else if (UF == "MT")
						hst = @"https://nfe.sefaz.mt.gov.br/nfews/v2/services/CadConsultaCadastro2?wsdl";
					else if (UF == "MS")
						hst = @"https://nfe.fazenda.ms.gov.br/producao/services2/CadConsultaCadastro2";
					else if (UF == "AM")
						hst = @"https://nfe.sefaz.am.gov.br/services2/services/cadconsultacadastro2";
					else if (UF == "PR")
						hst = @"https://nfe.fazenda.pr.gov.br/nfe/CadConsultaCadastro2?wsdl";
					else if (UF == "RN") // SVRS
						hst = @"https://cad.svrs.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro2.asmx";
					else if (UF == "PB") // SVRS
						hst = @"https://cad.svrs.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro2.asmx";
				}
				else
				{
					if (UF == "BA")
						hst = @"https://nfe.sefaz.ba.gov.br/webservices/nfenw/CadConsultaCadastro2.asmx";
					else if (UF == "CE")
						hst = @"https://nfe.sefaz.ce.gov.br/nfe2/services/CadConsultaCadastro2?WSDL";
					else if (UF == "SP")
						hst = @"https://nfe.fazenda.sp.gov.br/ws/cadconsultacadastro2.asmx";
					else if (UF == "PE")
						hst = @"https://nfe.sefaz.pe.gov.br/nfe-service/services/CadConsultaCadastro2";
					else if (UF == "RS")
						hst = @"https://sef.sefaz.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro2.asmx";
					else if (UF == "GO")
						hst = @"https://nfe.sefaz.go.gov.br/nfe/services/v2/CadConsultaCadastro2?wsdl";
					else if (UF == "MG")
						hst = @"https://nfe.fazenda.mg.gov.br/nfe2/services/cadconsultacadastro2";
					else if (UF == "MT")
						hst = @"https://nfe.sefaz.mt.gov.br/nfews/v2/services/CadConsultaCadastro2?wsdl";
					else if (UF == "MS")
						hst = @"https://nfe.fazenda.ms.gov.br/producao/services2/CadConsultaCadastro2";
					else if (UF == "AM")
						hst = @"https://nfe.sefaz.am.gov.br/services2/services/cadconsultacadastro2";
					else if (UF == "PR")
						hst = @"https://nfe.fazenda.pr.gov.br/nfe/CadConsultaCadastro2?wsdl";
					else if (UF == "RN") // SVRS
						hst = @"https://cad.svrs.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro2.asmx";
					else if (UF == "PB") // SVRS
						hst = @"https://cad.svrs.rs.gov.br/ws/cadconsultacadastro/cadconsultacadastro2.asmx";
				}
				// Any UF outside the table ends here with a plain message; the key is closed
				// before this early return.
				if (hst == string.Empty)
				{
					key.Close();
					return "Este serviço não está disponível para a UF " + UF;
				}

				if (versao == "4.00")
				{
					var nfeCadastro = new CadConsultaCadastro4.CadConsultaCadastro4();
					// Forces TLS 1.2 for the whole process before this call, and later connections
					// keep that setting.
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

					nfeCadastro.Url = hst;
					Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
					var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
					string proxyUser = keyProxy.GetValue("Usuario").ToString();
					string proxyPass = keyProxy.GetValue("Senha").ToString();
					keyProxy.Close();

					if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
					{
						if (trace)
							MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
						var wp = new System.Net.WebProxy();
						var _Uri = new System.Uri(uri);
						var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
						wp.Address = _Uri;
						wp.Credentials = netCred;
						nfeCadastro.Proxy = wp;
					}
					nfeCadastro.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
#pragma warning disable IDE0090 // Use 'new(...)'
					string Consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infCons><xServ>CONS-CAD</xServ><UF>" + UF + "</UF>" + (LimpaTexto(cnpj).Length > 12 ? "<CNPJ>" + LimpaTexto(cnpj) + "</CNPJ>" : "<CPF>" + LimpaTexto(cnpj) + "</CPF>") + "</infCons></ConsCad>";
#pragma warning restore IDE0090 // Use 'new(...)'
					XmlDocument xml = new XmlDocument();
					xml.LoadXml(Consulta);

					if (trace)
						MessageBox.Show("URL: " + nfeCadastro.Url + "\r\n" + xml.DocumentElement.InnerXml, "Envio de Msg - NFeCadastro2");
					retorno = nfeCadastro.consultaCadastro(xml.DocumentElement);
					if (trace)
						MessageBox.Show("URL: " + nfeCadastro.Url + "\r\n" + retorno.InnerXml, "Retorno de Msg - NfeStatusServico2");
					resp = retorno.InnerXml;
					nfeCadastro.Dispose();
					key.Close();
					if (trace)
						MessageBox.Show(resp, "Envio de Msg - NFeCadastro");
				}
				else
				{
					// CE has its own generated proxy for the version-2 query; every other listed
					// state shares NFeCadastro2. Both send header version "2.00" with cUF from the
					// UF argument.
					if (UF == "CE")
					{
						var nfeCadastro = new NFeCadastroCE.CadConsultaCadastro2();
						var nfeCabecMsg = new NFeCadastroCE.nfeCabecMsg();
						nfeCabecMsg.cUF = CodUFIBGE(UF).ToString();
						nfeCabecMsg.versaoDados = "2.00";
						nfeCadastro.nfeCabecMsgValue = nfeCabecMsg;
						nfeCadastro.Url = hst;
						Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
						var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
						string proxyUser = keyProxy.GetValue("Usuario").ToString();
						string proxyPass = keyProxy.GetValue("Senha").ToString();
						keyProxy.Close();

						if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
						{
							if (trace)
								MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
							var wp = new System.Net.WebProxy();
							var _Uri = new System.Uri(uri);
							var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
							wp.Address = _Uri;
							wp.Credentials = netCred;
							nfeCadastro.Proxy = wp;
						}
						nfeCadastro.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
#pragma warning disable IDE0090 // Use 'new(...)'
						string Consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infCons><xServ>CONS-CAD</xServ><UF>" + UF + "</UF>" + (LimpaTexto(cnpj).Length > 12 ? "<CNPJ>" + LimpaTexto(cnpj) + "</CNPJ>" : "<CPF>" + LimpaTexto(cnpj) + "</CPF>") + "</infCons></ConsCad>";
#pragma warning restore IDE0090 // Use 'new(...)'
						XmlDocument xml = new XmlDocument();
						xml.LoadXml(Consulta);

						if (trace)
							MessageBox.Show("URL: " + nfeCadastro.Url + "\r\n" + xml.DocumentElement.InnerXml, "Envio de Msg - NFeCadastro2");
						retorno = nfeCadastro.consultaCadastro2(xml.DocumentElement);
						resp = retorno.InnerXml;
						nfeCadastro.Dispose();
						key.Close();
						if (trace)
							MessageBox.Show(resp, "Envio de Msg - NFeCadastro");
					}
					else
					{
						var nfeCadastro = new NFeCadastro2.CadConsultaCadastro2();
						var nfeCabecMsg = new NFeCadastro2.nfeCabecMsg();
						nfeCabecMsg.cUF = CodUFIBGE(UF).ToString();
						nfeCabecMsg.versaoDados = "2.00";
						nfeCadastro.nfeCabecMsgValue = nfeCabecMsg;
						nfeCadastro.Url = hst;
						Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
						var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
						string proxyUser = keyProxy.GetValue("Usuario").ToString();
						string proxyPass = keyProxy.GetValue("Senha").ToString();
						keyProxy.Close();

						if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
						{
							if (trace)
								MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
							var wp = new System.Net.WebProxy();
							var _Uri = new System.Uri(uri);
							var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
							wp.Address = _Uri;
							wp.Credentials = netCred;
							nfeCadastro.Proxy = wp;
						}
						nfeCadastro.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
#pragma warning disable IDE0090 // Use 'new(...)'
						string Consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsCad xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"2.00\"><infCons><xServ>CONS-CAD</xServ><UF>" + UF + "</UF>" + (LimpaTexto(cnpj).Length > 12 ? "<CNPJ>" + LimpaTexto(cnpj) + "</CNPJ>" : "<CPF>" + LimpaTexto(cnpj) + "</CPF>") + "</infCons></ConsCad>";
#pragma warning restore IDE0090 // Use 'new(...)'
						XmlDocument xml = new XmlDocument();
						xml.LoadXml(Consulta);

						if (trace)
							MessageBox.Show("URL: " + nfeCadastro.Url + "\r\n" + xml.DocumentElement.InnerXml, "Envio de Msg - NFeCadastro2");
						retorno = nfeCadastro.consultaCadastro2(xml.DocumentElement);
						if (trace)
							MessageBox.Show("URL: " + nfeCadastro.Url + "\r\n" + retorno.InnerXml, "Retorno de Msg - NfeStatusServico2");
						resp = retorno.InnerXml;
						nfeCadastro.Dispose();
						key.Close();
						if (trace)
							MessageBox.Show(resp, "Envio de Msg - NFeCadastro");
					}
				}
			}
			return resp;
		}
		/// <summary>
		/// Queries service status and returns "cStat-xMotivo", or the reply's InnerText when no
		/// xMotivo is found. VerProc is read through ParametroConfig, so a missing value becomes ""
		/// and selects the oldest proxy. Each branch closes the key before its own return.
		/// </summary>
		public string NfeStatusServico(string cUF, string tpAmb, string noSerieCert, string hostWS, bool trace)
		{
			var certificado = new Certificado();
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
#pragma warning disable IDE0090 // Use 'new(...)'
			string versao = string.Empty; string tls = "1.2";
#pragma warning restore IDE0090 // Use 'new(...)'
			try
			{
				versao = ParametroConfig("VerProc", string.Empty);

			}
			catch
			{
			}

			if (versao == "2.00")
			{
				var nfeStatus = new NFeStatusServico2.NfeStatusServico2();
				var nfeCabecMsg = new NFeStatusServico2.nfeCabecMsg();
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeStatus.nfeCabecMsgValue = nfeCabecMsg;
				int serieCodigo = 1;
				try
				{
					serieCodigo = Convert.ToInt32(key.GetValue("Serie").ToString());
				}
				catch
				{ }
				int tipoEmissao = 0;
				try
				{
					tipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString());
				}
				catch
				{ }
				// Same override order as the other version-2 branches: an emission type equal to
				// teContingSVCAN, then 7, then series 900 or above, otherwise hostWS.
				if (tipoEmissao == liTipoEmissao.teContingSVCAN)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeStatus.Url = @"https://www.svc.fazenda.gov.br/NfeStatusServico2/NfeStatusServico2.asmx";
					else
						nfeStatus.Url = @"https://hom.svc.fazenda.gov.br/NfeStatusServico2/NfeStatusServico2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-AN.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (tipoEmissao == 7)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeStatus.Url = @"https://nfe.sefazvirtual.rs.gov.br/ws/NfeStatusServico/NfeStatusServico2.asmx";
					else
						nfeStatus.Url = @"https://homologacao.nfe.sefazvirtual.rs.gov.br/ws/NfeStatusServico/NfeStatusServico2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-RS.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (serieCodigo >= 900)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeStatus.Url = @"https://www.scan.fazenda.gov.br/NfeStatusServico2/NfeStatusServico2.asmx";
					else
						nfeStatus.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeStatusServico2/NfeStatusServico2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SCAN - Serie: " + serieCodigo.ToString(), "Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
					nfeStatus.Url = hostWS;

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeStatus.Proxy = wp;
				}
				// Every BuscaNroSerie call in this method passes true as its second argument,
				// where the other service methods pass false.
				nfeStatus.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, true, trace));

				// cUF in the body repeats the header's code, so an unknown state is sent as "0" in
				// both places.
				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consStatServ  xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\"><tpAmb>" + tpAmb + "</tpAmb><cUF>" + nfeCabecMsg.cUF + "</cUF><xServ>STATUS</xServ></consStatServ>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);

				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeStatusServico2");
				var nfeResult = nfeStatus.nfeStatusServicoNF2(doc.DocumentElement);
				nfeStatus.Dispose();
				if (trace)
					MessageBox.Show("URL: " + nfeStatus.Url + "\r\n" + nfeResult.InnerXml, "Retorno de Msg - NfeStatusServico2");
				var retorno = (nfeResult.InnerXml == string.Empty) ? nfeResult.InnerText : nfeResult.InnerXml;
				retorno = retorno.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				var cStat = RetornaValorTag(retorno, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
				if (cStat != string.Empty)
					cStat += "-";
				// Only xMotivo, without its namespace-bearing opening, is kept from the reply;
				// cStat has already been saved with its "-".
				retorno = RetornaValorTag(retorno, "xMotivo").Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

				key.Close();
				return retorno == string.Empty ? nfeResult.InnerText : cStat + retorno;
			}
			else if (versao == "3.10")
			{
				var nfeStatus = new NFeStatusServico3.NfeStatusServico3();
				var nfeCabecMsg = new NFeStatusServico3.nfeCabecMsg();
				nfeStatus.Url = hostWS;
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeStatus.nfeCabecMsgValue = nfeCabecMsg;

				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r \nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeStatus.Proxy = wp;
				}
				nfeStatus.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, true, trace));

				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consStatServ  xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + nfeCabecMsg.versaoDados + "\"><tpAmb>" + tpAmb + "</tpAmb><cUF>" + CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString() + "</cUF><xServ>STATUS</xServ></consStatServ>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);

				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeStatusServico3");
				var nfeResult = nfeStatus.nfeStatusServicoNF(doc.DocumentElement);
				nfeStatus.Dispose();
				if (trace)
					MessageBox.Show("URL: " + nfeStatus.Url + "\r\n" + nfeResult.InnerXml, "Retorno de Msg - NfeStatusServico3");
				var retorno = (nfeResult.InnerXml == string.Empty) ? nfeResult.InnerText : nfeResult.InnerXml;
				retorno = retorno.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				var cStat = RetornaValorTag(retorno, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
				if (cStat != string.Empty)
					cStat += "-";
				retorno = RetornaValorTag(retorno, "xMotivo").Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

				key.Close();
				return retorno == string.Empty ? nfeResult.InnerText : cStat + retorno;
			}
			else if (versao == "4.00")
			{
				// TLS is read only in the "4.00" branch; a missing value keeps the initial "1.2".
				if (key.GetValue("TLS") != null)
					tls = key.GetValue("TLS").ToString().Trim();
				int tipoEmissao = 0;
				try
				{
					tipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString());
				}
				catch
				{ }
				if (tls == "1.1")
				{
					var UF = key.GetValue("UnidadeFederada").ToString();
					var nfeStatus = new NFeStatusServico4.NFeStatusServico4();
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

					nfeStatus.Url = hostWS;
					Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
					var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
					string proxyUser = keyProxy.GetValue("Usuario").ToString();
					string proxyPass = keyProxy.GetValue("Senha").ToString();
					keyProxy.Close();
					if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
					{
						if (trace)
							MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r \nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
						var wp = new System.Net.WebProxy();
						var _Uri = new System.Uri(uri);
						var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
						wp.Address = _Uri;
						wp.Credentials = netCred;
						nfeStatus.Proxy = wp;
					}
					var versao2 = key.GetValue("VerProc").ToString();
					nfeStatus.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, true, trace));

					var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consStatServ  xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versao2 + "\"><tpAmb>" + tpAmb + "</tpAmb><cUF>" + CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString() + "</cUF><xServ>STATUS</xServ></consStatServ>";
					var doc = new XmlDocument();
					doc.LoadXml(consulta);

					if (trace)
						MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeStatusServico4");
					var nfeResult = nfeStatus.nfeStatusServicoNF(doc.DocumentElement);
					nfeStatus.Dispose();
					if (trace)
						MessageBox.Show("URL: " + nfeStatus.Url + "\r\n" + nfeResult.InnerXml, "Retorno de Msg - NfeStatusServico4");
					var retorno = (nfeResult.InnerXml == string.Empty) ? nfeResult.InnerText : nfeResult.InnerXml;
					retorno = retorno.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
					var cStat = RetornaValorTag(retorno, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
					if (cStat != string.Empty)
						cStat += "-";
					retorno = RetornaValorTag(retorno, "xMotivo").Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

					key.Close();
					return retorno == string.Empty ? nfeResult.InnerText : cStat + retorno;
				}
				else
				{
					var UF = key.GetValue("UnidadeFederada").ToString();
					var ws = new Dados();
					ws.HostUrl = hostWS;
					ws.SerieCertificado = noSerieCert;
					// The Dados environment comes from the Ambiente registry value, while the
					// request body uses the tpAmb argument.
					ws.TipoAmbiente = key.GetValue("Ambiente").ToString().Trim();
					ws.TipoEmissao = tipoEmissao;
					ws.Trace = trace;
					ws.UF = UF;
					ws.WsTimeOut = 2;
					try
					{
						string val = key.GetValue("WsTimeOut").ToString().Trim();
						if (val == string.Empty)
							val = "2";
						int time = Convert.ToInt32(val);
						if (time > 10) time = 10;
						else if (time < 1) time = 1;
						ws.WsTimeOut = time;
					}
					catch
					{ }
					var versao2 = key.GetValue("VerProc").ToString();
					var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consStatServ  xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + versao2 + "\"><tpAmb>" + tpAmb + "</tpAmb><cUF>" + CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString() + "</cUF><xServ>STATUS</xServ></consStatServ>";
					var doc = new XmlDocument();
					doc.LoadXml(consulta);

					if (trace)
						MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NfeStatusServico4");
					var nfeResult = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.StatusServico, doc.DocumentElement, certificado);
					if (trace)
						MessageBox.Show("URL: " + hostWS + "\r\n" + nfeResult.InnerXml, "Retorno de Msg - NfeStatusServico4");
					var retorno = (nfeResult.InnerXml == string.Empty) ? nfeResult.InnerText : nfeResult.InnerXml;
					retorno = retorno.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
					var cStat = RetornaValorTag(retorno, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
					if (cStat != string.Empty)
						cStat += "-";
					retorno = RetornaValorTag(retorno, "xMotivo").Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

					key.Close();
					return retorno == string.Empty ? nfeResult.InnerText : cStat + retorno;
				}
			}
			else
			{
				var nfeStatus = new sefazNfeStatusServico.NfeStatusServico();
				var nfeCabecMsg = new sefazNfeStatusServico.nfeCabecMsg();
				nfeStatus.Url = hostWS;
				nfeCabecMsg.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabecMsg.versaoDados = key.GetValue("VerProc").ToString();
				nfeStatus.nfeCabecMsgValue = nfeCabecMsg;
				nfeStatus.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, true, trace));

				var consulta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><consStatServ xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"" + key.GetValue("VerProc").ToString() + "\"><tpAmb>" + tpAmb + "</tpAmb><cUF>" + CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString() + "</cUF><xServ>STATUS</xServ></consStatServ>";
				var doc = new XmlDocument();
				doc.LoadXml(consulta);

				if (trace)
					MessageBox.Show("URL: " + nfeStatus.Url + "\r\nCorpo Mensagem: " + consulta, "Envio de Msg - NfeStatusServico");
				var nfeResult = nfeStatus.nfeStatusServicoNF(doc.DocumentElement);
				nfeStatus.Dispose();
				if (trace)
					MessageBox.Show("URL: " + nfeStatus.Url + "\r\n" + nfeResult.InnerXml, "Retorno de Msg - NfeStatusServico3");
				var retorno = (nfeResult.InnerXml == string.Empty) ? nfeResult.InnerText : nfeResult.InnerXml;
				retorno = retorno.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				var cStat = RetornaValorTag(retorno, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
				if (cStat != string.Empty)
					cStat += "-";
				retorno = RetornaValorTag(retorno, "xMotivo").Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);

				key.Close();
				return retorno == string.Empty ? nfeResult.InnerText : cStat + retorno;
			}
		}

		/// <summary>
		/// Sends the event XML at Path through ServiceNFe with a Dados built from registry values
		/// and defaults, then saves the reply according to the tpEvento it contains. The TLS
		/// setting only triggers a trace warning, and the process-wide protocol is set to TLS 1.2
		/// in any case. Returns the reply's InnerXml.
		/// </summary>
		public string RecepcaoEvento(string noSerieCert, string hostWS, string Path, bool trace)
		{
#pragma warning disable IDE0075 // Simplify conditional expression
			// The default "2" is neither "1.2" nor "1.1", so with no TLS value and trace on, the
			// warning is shown.
			var tls = ParametroConfig("TLS", "2");
#pragma warning restore IDE0075 // Simplify conditional expression
			if (trace)
				if (tls != "1.2")
					MessageBox.Show("Método 'RecepcionarEvento' configurado para TLS 1.2.\r'\nPara outra configuração de TLS use o método 'CCeEvento'.\r\nA função pode apresentar falhas de protocolo.", "RecepcaoEvento", MessageBoxButtons.OK, MessageBoxIcon.Information);
			var ws = new Dados();
			ws.HostUrl = hostWS;
			ws.SerieCertificado = noSerieCert;
			// Every Dados value comes from ParametroConfig with a default: Ambiente "2",
			// TipoEmissao "1", and an empty UF.
			ws.TipoAmbiente = ParametroConfig("Ambiente", "2");
			// TipoEmissao parses outside a try: a missing value becomes 1, but a non-numeric one
			// throws FormatException.
			ws.TipoEmissao = Convert.ToInt32(ParametroConfig("TipoEmissao", "1"));
			ws.Trace = trace;
			ws.UF = ParametroConfig("UnidadeFederada", "");
			ws.WsTimeOut = 2;
			try
			{
				string val = ParametroConfig("WsTimeOut", "2");

				if (val == string.Empty)
					val = "2";
				int time = Convert.ToInt32(val);
				if (time > 10) time = 10;
				else if (time < 1) time = 1;
				ws.WsTimeOut = time;
			}
			catch
			{ }
			var certificado = new Certificado();


			var servico = new NFeRecepcaoEvento4.NFeRecepcaoEvento4();
			// Sets TLS 1.2 for the whole process before any request is made.
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
			servico.Url = hostWS;
			servico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
			var doc = new XmlDocument();
			if (trace)
				MessageBox.Show("Path XML Evento NF-e:\r\n" + Path, "WS Evento NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
			doc.Load(Path);
			var retorno = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.RecepcaoEvento, doc.DocumentElement, certificado);
			if (trace)
				MessageBox.Show("Retorno webservices:\r\n" + retorno.InnerXml, "WS Evento", MessageBoxButtons.OK, MessageBoxIcon.Information);
			// Replies containing tpEvento 110111 or 110112 are saved inside a pedCan element as
			// ret-ped-can.xml, and 110110 inside cce as ret-CCe.xml; other replies are not saved.
			// Each file has a fixed name and is overwritten by the next reply of its kind, and the
			// match needs the exact unprefixed tag text past the first character.
			if (retorno.InnerXml.IndexOf("<tpEvento>110111</tpEvento>") > 0 || retorno.InnerXml.IndexOf("<tpEvento>110112</tpEvento>") > 0)
			{
				var sw = new System.IO.StreamWriter(ParametroConfig("PathPrincipal", Application.StartupPath) + @"\nfce\retornos\" + @"ret-ped-can.xml");
				try
				{
					sw.WriteLine("<pedCan>" + retorno.InnerXml + "</pedCan>");
				}
				finally
				{
					sw.Close();
				}
			}
			else if (retorno.InnerXml.IndexOf("<tpEvento>110110</tpEvento>") > 0)
			{
				var sw = new System.IO.StreamWriter(ParametroConfig("PathPrincipal", Application.StartupPath) + @"\nfce\retornos\" + @"ret-CCe.xml");
				try
				{
					sw.WriteLine("<cce>" + retorno.InnerXml + "</cce>");
				}
				finally
				{
					sw.Close();
				}
			}
			return retorno.InnerXml;
		}

		/// <summary>
		/// Sends the event XML at Path, then saves and returns the reply the same way as
		/// RecepcaoEvento, but chooses the transport from VerProc and TLS. "4.00" with TLS "1.1"
		/// uses the version-4 event proxy, "4.00" with another TLS value uses ServiceNFe, and any
		/// other version uses the older event proxy with header version "1.00".
		/// </summary>
		public string CCeRecepcao(string noSerieCert, string hostWS, string Path, bool trace)
		{
			var certificado = new Certificado();
			XmlNode retorno;
			// The default "4.0" differs from "4.00", so a missing VerProc selects the older proxy.
			if (ParametroConfig("VerProc", "4.0") == "4.00")
			{
				// Here a missing TLS value defaults to "1.1", unlike the other methods, and so
				// selects the version-4 proxy.
				if (ParametroConfig("TLS", "1.1") == "1.1")
				{
					var servico = new NFeRecepcaoEvento4.NFeRecepcaoEvento4();
					System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
					servico.Url = hostWS;

					Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
					var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
					string proxyUser = keyProxy.GetValue("Usuario").ToString();
					string proxyPass = keyProxy.GetValue("Senha").ToString();
					keyProxy.Close();

					if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
					{
						if (trace)
							MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "WS CC-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
						var wp = new System.Net.WebProxy();
						var _Uri = new System.Uri(uri);
						var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
						wp.Address = _Uri;
						wp.Credentials = netCred;
						servico.Proxy = wp;
					}
					servico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
					var doc = new XmlDocument();
					if (trace)
						MessageBox.Show("Path XML Evento NF-e:\r\n" + Path, "WS Evento NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
					doc.Load(Path);
					retorno = servico.nfeRecepcaoEventoNF(doc.DocumentElement);
				}
				else
				{
					var ws = new Dados();
					ws.HostUrl = hostWS;
					ws.SerieCertificado = noSerieCert;
					// A missing Ambiente is sent as an empty environment in this branch, not the
					// "2" used by RecepcaoEvento.
					ws.TipoAmbiente = ParametroConfig("Ambiente", "");
					ws.TipoEmissao = Convert.ToInt32(ParametroConfig("TipoEmissao", "1"));
					ws.Trace = trace;
					ws.UF = ParametroConfig("UnidadeFederada", "");
					ws.WsTimeOut = 2;
					try
					{
						string val = ParametroConfig("WsTimeOut", "2");
						if (val == string.Empty)
							val = "2";
						int time = Convert.ToInt32(val);
						if (time > 10) time = 10;
						else if (time < 1) time = 1;
						ws.WsTimeOut = time;
					}
					catch
					{ }

					if (trace)
						MessageBox.Show("Path XML Evento NF-e:\r\n" + Path, "WS Evento NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var doc = new XmlDocument();
					doc.Load(Path);
					retorno = ServiceNFe.WsMetodo(ws, ServiceNFe.servico.RecepcaoEvento, doc.DocumentElement, certificado);
				}
			}
			else
			{
				var servico = new nfeRecepEvento.RecepcaoEvento();
				var cabec = new nfeRecepEvento.nfeCabecMsg();
				// cUF comes from UnidadeFederada through ParametroConfig; a missing value gives
				// cUF "0".
				cabec.cUF = CodUFIBGE(ParametroConfig("UnidadeFederada", "")).ToString();
				cabec.versaoDados = "1.00";
				servico.Url = hostWS;
				servico.nfeCabecMsgValue = cabec;
				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "WS CC-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					servico.Proxy = wp;
				}
				servico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				var doc = new XmlDocument();
				if (trace)
					MessageBox.Show("Path XML Evento NF-e:\r\n" + Path, "WS Evento NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
				doc.Load(Path);
				retorno = servico.nfeRecepcaoEvento(doc.DocumentElement);
			}
			if (trace)
				MessageBox.Show("Retorno webservices:\r\n" + retorno.InnerXml, "WS Evento", MessageBoxButtons.OK, MessageBoxIcon.Information);
			if (retorno.InnerXml.IndexOf("<tpEvento>110111</tpEvento>") > 0 || retorno.InnerXml.IndexOf("<tpEvento>110112</tpEvento>") > 0)
			{
				var sw = new System.IO.StreamWriter(ParametroConfig("PathPrincipal", Application.StartupPath) + @"\nfce\retornos\" + @"ret-ped-can.xml");
				try
				{
					sw.WriteLine("<pedCan>" + retorno.InnerXml + "</pedCan>");
				}
				finally
				{
					sw.Close();
				}
			}
			else if (retorno.InnerXml.IndexOf("<tpEvento>110110</tpEvento>") > 0)
			{
				var sw = new System.IO.StreamWriter(ParametroConfig("PathPrincipal", Application.StartupPath) + @"\nfce\retornos\" + @"ret-CCe.xml");
				try
				{
					sw.WriteLine("<cce>" + retorno.InnerXml + "</cce>");
				}
				finally
				{
					sw.Close();
				}
			}
			return retorno.InnerXml;
		}

		/// <summary>
		/// Inverse of CompressGzipToBase64: decodes Base64, decompresses gzip and reads the result
		/// as UTF-8. Invalid Base64 throws FormatException, and data that is not gzip throws
		/// InvalidDataException.
		/// </summary>
		public string Descompacta(string compressedText)
		{
			byte[] gzBuffer = Convert.FromBase64String(compressedText);
			using (var zip = new System.IO.StreamReader(new System.IO.Compression.GZipStream(new System.IO.MemoryStream(gzBuffer), System.IO.Compression.CompressionMode.Decompress), Encoding.UTF8))
				return zip.ReadToEnd();
		}

		/// <summary>
		/// The GZipStream must be disposed before ms.ToArray, because disposal writes the final
		/// compressed block and the gzip trailer; reading the buffer inside the inner using would
		/// return incomplete data. Round trip: the output for "abc" passed to Descompacta returns
		/// "abc".
		/// </summary>
		public static string CompressGzipToBase64(string texto)
		{
			using (var ms = new System.IO.MemoryStream())
			{
				using (var zip = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
				{
					byte[] buffer = Encoding.UTF8.GetBytes(texto);
					zip.Write(buffer, 0, buffer.Length);
				}
				return Convert.ToBase64String(ms.ToArray());
			}
		}

		/// <summary>
		/// Removes every character the file system forbids in a name, including "\" and "/":
		/// "12/34" becomes "1234". An empty input stays empty, which is how names such as
		/// "-rec.xml" arise when a tag is missing.
		/// </summary>
		private static string NomeArquivo(string valor)
		{
			foreach (char c in System.IO.Path.GetInvalidFileNameChars())
				valor = valor.Replace(c.ToString(), string.Empty);
			return valor;
		}

		/// <summary>
		/// Sends a distribution query loaded from Path over SOAP 1.2. When the reply's cStat is
		/// exactly "138", each child of the reply's last child node is decoded from Base64,
		/// decompressed and saved as "&lt;chNFe&gt;-DFe-Rec.xml". Returns "cStat#xMotivo#ultNSU".
		/// </summary>
		public string NFEDistribuicaoDFe(string noSerieCert, string hostWS, string Path, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			var servico = new NFeDistribuicaoNFe.NFeDistribuicaoDFe();
			servico.Url = hostWS;
			Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
			var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
			string proxyUser = keyProxy.GetValue("Usuario").ToString();
			string proxyPass = keyProxy.GetValue("Senha").ToString();
			keyProxy.Close();

			if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
			{
				if (trace)
					MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "WS Download NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
				var wp = new System.Net.WebProxy();
				var _Uri = new System.Uri(uri);
				var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
				wp.Address = _Uri;
				wp.Credentials = netCred;
				servico.Proxy = wp;
			}
			servico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
			var doc = new XmlDocument();
			if (trace)
				MessageBox.Show("Path XML Download NF-e:\r\n" + Path, "WS Download NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
			doc.Load(Path);
			servico.SoapVersion = SoapProtocolVersion.Soap12;
			var retorno = servico.nfeDistDFeInteresse(doc.DocumentElement);
			// Documents are taken from the reply's last child node, read before the status check,
			// so a reply with no child nodes throws here whatever its status.
			var nodelist = retorno.LastChild.ChildNodes;
			string[] strFileList = new string[nodelist.Count];
			if (trace)
				MessageBox.Show("Retorno webservices:\r\n" + retorno.InnerXml, "WS Distribuição DFe", MessageBoxButtons.OK, MessageBoxIcon.Information);
			if (RetornaValorTag(retorno.OuterXml, "cStat") == "138")
			{
				for (int i = 0; i < nodelist.Count; i++)
				{
					byte[] gzBuffer;
					// Each child's InnerText must be Base64 of gzip data; a child in another
					// format throws and ends the loop and the method.
					gzBuffer = Convert.FromBase64String(nodelist.Item(i).InnerText);
					using (System.IO.StreamReader archive = new System.IO.StreamReader(new System.IO.Compression.GZipStream(new System.IO.MemoryStream(gzBuffer), System.IO.Compression.CompressionMode.Decompress), Encoding.UTF8))
					{
						string linha;
						while ((linha = archive.ReadLine()) != null)
						{
							// strFileList[i] starts as null, and concatenating null with a string
							// gives the string; lines are joined without line breaks.
							strFileList[i] += linha;
						}
					}
					// A document without chNFe is saved as "-DFe-Rec.xml", so several such
					// documents overwrite each other.
					var arqDistNFe = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\retornos\" + NomeArquivo(RetornaValorTag(strFileList[i], "chNFe")) + "-DFe-Rec.xml";
					var sw = new System.IO.StreamWriter(arqDistNFe);
					sw.WriteLine(strFileList[i]);
					sw.Close();
				}
			}
			key.Close();
			// The three fields are read from OuterXml and joined with "#", so any one of them may
			// be an empty segment.
			return  RetornaValorTag(retorno.OuterXml, "cStat") + "#" +
					RetornaValorTag(retorno.OuterXml, "xMotivo") + "#" +
					RetornaValorTag(retorno.OuterXml, "ultNSU") ;
		}
		/// <summary>
		/// Sends the query at Path over SOAP 1.2 with header version "1.01", saves the reply as
		/// ConsultaDest-rec.xml and returns cStat and xMotivo joined with no separator, then "#"
		/// and ultNSU: cStat "1", xMotivo "ok" and ultNSU "9" give "1ok#9".
		/// </summary>
		public string NFeConsultaDest(string noSerieCert, string hostWS, string Path, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			var servico = new NfeConsultaDest.NFeConsultaDest();
			var cabec = new NfeConsultaDest.nfeCabecMsg();
			cabec.cUF = CodUFIBGE(ParametroConfig("UnidadeFederada", "")).ToString();
			cabec.versaoDados = "1.01";
			servico.Url = hostWS;
			servico.nfeCabecMsgValue = cabec;
			Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
			var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
			string proxyUser = keyProxy.GetValue("Usuario").ToString();
			string proxyPass = keyProxy.GetValue("Senha").ToString();
			keyProxy.Close();

			if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
			{
				if (trace)
					MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "WS Download NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
				var wp = new System.Net.WebProxy();
				var _Uri = new System.Uri(uri);
				var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
				wp.Address = _Uri;
				wp.Credentials = netCred;
				servico.Proxy = wp;
			}
			servico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
			var doc = new XmlDocument();
			if (trace)
				MessageBox.Show("Path XML Download NF-e:\r\n" + Path, "WS Download NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
			doc.Load(Path);
			servico.SoapVersion = SoapProtocolVersion.Soap12;
			var retorno = servico.nfeConsultaNFDest(doc.DocumentElement);
			if (trace)
				MessageBox.Show("Retorno webservices:\r\n" + retorno.InnerXml, "WS Consulta NF-e Destinadas", MessageBoxButtons.OK, MessageBoxIcon.Information);
			var response = retorno.InnerXml;
			// The file name is fixed, so each query overwrites the previous one.
			var arqRetorno = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\retornos\ConsultaDest-rec.xml";
			var sw = new System.IO.StreamWriter(arqRetorno);
			sw.WriteLine("<retConsultaDest versao=\"" + cabec.versaoDados + "\">" + response + "</retConsultaDest>");
			sw.Close();
			return RetornaValorTag(response, "cStat") + RetornaValorTag(response, "xMotivo") + "#" +
					RetornaValorTag(response, "ultNSU");

		}

		/// <summary>
		/// Same pattern as NFeConsultaDest with header version "1.00"; it saves the reply as
		/// download-rec.xml inside a retDownloadNFe element and returns that file's path rather
		/// than a status.
		/// </summary>
		public string NFeDownloadNF(string noSerieCert, string hostWS, string Path, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			var servico = new NfeDownloadNF.NfeDownloadNF();
			var cabec = new NfeDownloadNF.nfeCabecMsg();
			cabec.cUF = CodUFIBGE(ParametroConfig("UnidadeFederada", "")).ToString();
			cabec.versaoDados = "1.00";
			servico.Url = hostWS;
			servico.nfeCabecMsgValue = cabec;
			Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
			var uri = @"http://" + keyProxy.GetValue("Host").ToString() + ":" + keyProxy.GetValue("Porta").ToString();
			string proxyUser = keyProxy.GetValue("Usuario").ToString();
			string proxyPass = keyProxy.GetValue("Senha").ToString();
			keyProxy.Close();

			if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
			{
				if (trace)
					MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "WS Download NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
				var wp = new System.Net.WebProxy();
				var _Uri = new System.Uri(uri);
				var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
				wp.Address = _Uri;
				wp.Credentials = netCred;
				servico.Proxy = wp;
			}
			servico.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
			var doc = new XmlDocument();
			if (trace)
				MessageBox.Show("Path XML Download NF-e:\r\n" + Path, "WS Download NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
			doc.Load(Path);
			servico.SoapVersion = SoapProtocolVersion.Soap12;
			var retorno = servico.nfeDownloadNF(doc.DocumentElement);
			if (trace)
				MessageBox.Show("Retorno webservices:\r\n" + retorno.InnerXml, "WS Download NF-e", MessageBoxButtons.OK, MessageBoxIcon.Information);
			var response = retorno.InnerXml;
			var arqRetorno = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\retornos\download-rec.xml";
			var sw = new System.IO.StreamWriter(arqRetorno);
			sw.WriteLine("<retDownloadNFe versao=\"" + cabec.versaoDados + "\">" + response + "</retDownloadNFe>");
			sw.Close();
			return arqRetorno;
		}

		/// <summary>
		/// Sends the lot at pathLoteXML through the version-2 proxy when VerProc is "2.00",
		/// otherwise through the older string-based service. Both save "&lt;nRec&gt;-rec.xml" and
		/// move the lot to lotes\transmitidos when the reply contains "sucesso". The version-2
		/// branch returns "cStat-xMotivo#nRec", the older one "xMotivo#nRec".
		/// </summary>
		public string NfeRecepcao(string noSerieCert, string hostWS, string pathLoteXML, bool trace)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm, true);
			var certificado = new Certificado();
			var versao = string.Empty;
			try
			{
				versao = key.GetValue("VerProc").ToString().Trim();
			}
			catch
			{ }

			if (versao == "2.00")
			{
				var nfeRecepcao = new NFeRecepcao2.NfeRecepcao2();
				var nfeCabec = new NFeRecepcao2.nfeCabecMsg();
				nfeCabec.cUF = CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString();
				nfeCabec.versaoDados = key.GetValue("VerProc").ToString();
				nfeRecepcao.nfeCabecMsgValue = nfeCabec;
				int serieCodigo = 1;
				try
				{
					serieCodigo = Convert.ToInt32(key.GetValue("Serie").ToString());
				}
				catch
				{ }
				int tipoEmissao = 0;
				try
				{
					tipoEmissao = Convert.ToInt32(key.GetValue("TipoEmissao").ToString());
				}
				catch
				{ }
				// Same override order as in NfeAutorizacao's older branch: teContingSVCAN, then 7,
				// then series 900 or above, otherwise hostWS.
				if (tipoEmissao == liTipoEmissao.teContingSVCAN)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRecepcao.Url = @"https://www.svc.fazenda.gov.br/NfeRecepcao2/NfeRecepcao2.asmx";
					else
						nfeRecepcao.Url = @"https://hom.svc.fazenda.gov.br/NfeRecepcao2/NfeRecepcao2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-AN.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (tipoEmissao == 7)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRecepcao.Url = @"https://nfe.sefazvirtual.rs.gov.br/ws/Nferecepcao/NFeRecepcao2.asmx";
					else
						nfeRecepcao.Url = @"https://homologacao.nfe.sefazvirtual.rs.gov.br/ws/Nferecepcao/NFeRecepcao2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SVC-RS.", " Método: NfeStatusServico", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else if (serieCodigo >= 900)
				{
					if (key.GetValue("Ambiente").ToString() == "1")
						nfeRecepcao.Url = @"https://www.scan.fazenda.gov.br/NfeRecepcao2/NfeRecepcao2.asmx";
					else
						nfeRecepcao.Url = @"https://hom.nfe.fazenda.gov.br/SCAN/NfeRecepcao2/NfeRecepcao2.asmx";
					if (trace)
						MessageBox.Show("Contingencia SCAN - Serie: " + serieCodigo.ToString(), "Método: NfeRecepcao", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
					nfeRecepcao.Url = hostWS;
				Microsoft.Win32.RegistryKey keyProxy = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm + @"\proxy");
				var uri = @"http://" + keyProxy.GetValue("Host").ToString().Trim() + ":" + keyProxy.GetValue("Porta").ToString();
				string proxyUser = keyProxy.GetValue("Usuario").ToString();
				string proxyPass = keyProxy.GetValue("Senha").ToString();
				keyProxy.Close();

				if (!string.IsNullOrEmpty(uri) && !string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPass))
				{
					if (trace)
						MessageBox.Show("uri: " + uri + "\r\nUsuario: " + proxyUser + "\r\nSenha: " + proxyPass, "Proxy", MessageBoxButtons.OK, MessageBoxIcon.Information);
					var wp = new System.Net.WebProxy();
					var _Uri = new System.Uri(uri);
					var netCred = new System.Net.NetworkCredential(proxyUser, proxyPass);
					wp.Address = _Uri;
					wp.Credentials = netCred;
					nfeRecepcao.Proxy = wp;
				}
				nfeRecepcao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				var strEnvio = string.Empty;
				var sr = new System.IO.StreamReader(pathLoteXML);
				while (sr.Peek() >= 0)
					strEnvio += sr.ReadLine();
				sr.Close();

				var doc = new XmlDocument();
				doc.LoadXml(strEnvio);
				if (trace)
					MessageBox.Show(doc.DocumentElement.InnerXml, "Envio de Msg - NFeRecepcao2");

				var retorno = nfeRecepcao.nfeRecepcaoLote2(doc.DocumentElement);
				var resp = (retorno.InnerXml == string.Empty) ? retorno.InnerText : retorno.InnerXml;
				resp = resp.Replace("ns4:", string.Empty).Replace(":ns4", string.Empty);
				nfeRecepcao.Dispose();
				if (trace)
					MessageBox.Show(retorno.InnerText, "Retorno de Msg - NFeRecepcao2");

				var pathPrincipal = key.GetValue("PathPrincipal").ToString();
				var sw = new System.IO.StreamWriter((pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfce\retornos\" + NomeArquivo(RetornaValorTag(resp, "nRec")) + "-rec.xml");
				sw.WriteLine("<retEnviNFe versao=\"" + versao + "\">" + resp + "</retEnviNFe>");
				sw.Close();

				if (resp.IndexOf("sucesso") > 0)
				{
					// The first 20 characters of the lot's file name are kept, as in
					// NfeAutorizacao, so shorter names make Substring throw after the reply has
					// been saved.
					string arqLote = pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1, 20);
					System.IO.File.Move(pathLoteXML, (pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) +
						@"\nfce\lotes\transmitidos\" + arqLote + "-nRec" + NomeArquivo(RetornaValorTag(resp, "nRec")) + ".xml");
				}
				key.Close();
				var cStat = RetornaValorTag(resp, "cStat").Trim().Replace("<cStat xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
				// As in NfeInutilizacao, only the "-" is conditional; the reassignment of resp
				// after it on the same line always runs.
				if (cStat != string.Empty)
					cStat += "-"; resp = RetornaValorTag(resp, "xMotivo") + "#" + RetornaValorTag(resp, "nRec");
				resp = resp.Replace("<xMotivo xmlns=\"http://www.portalfiscal.inf.br/nfe\">", string.Empty);
				return resp == string.Empty ? retorno.InnerText : cStat + resp;
			}
			else
			{
				var nfeRecepcao = new sefazNfeRecepcao.NfeRecepcao();
				nfeRecepcao.Url = hostWS;
				nfeRecepcao.ClientCertificates.Add(certificado.BuscaNroSerie(noSerieCert, false, trace));
				// Fixed header version strings for the older service; the body is the raw file
				// text with its lines joined.
				var cabecalho = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><cabecMsg xmlns=\"http://www.portalfiscal.inf.br/nfe\" versao=\"1.02\"><versaoDados>1.10</versaoDados></cabecMsg>";
#pragma warning disable IDE0090 // Use 'new(...)'
				string Consulta = string.Empty;
#pragma warning restore IDE0090 // Use 'new(...)'
				System.IO.StreamReader SR = new System.IO.StreamReader(pathLoteXML);
				while (SR.Peek() >= 0)
					Consulta += SR.ReadLine();
				SR.Close();

				if (trace)
					MessageBox.Show("Cabeçalho: " + cabecalho + "\r\nCorpo Mensagem: " + Consulta, "Envio de Msg - NfeRecepcao");
				var retorno = nfeRecepcao.nfeRecepcaoLote(cabecalho, Consulta);
				nfeRecepcao.Dispose();
				if (trace)
					MessageBox.Show(retorno, "Retorno de Msg - NfeRecepcao");

				var pathPrincipal = key.GetValue("PathPrincipal").ToString();
				var sw = new System.IO.StreamWriter((pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) + @"\nfce\retornos\" + NomeArquivo(RetornaValorTag(retorno, "nRec")) + "-rec.xml");
				sw.WriteLine(retorno);
				sw.Close();

				if (retorno.IndexOf("sucesso") > 0)
				{
					string arqLote = pathLoteXML.Substring(pathLoteXML.LastIndexOf("\\") + 1, 20);
					System.IO.File.Move(pathLoteXML, (pathPrincipal == string.Empty ? Application.StartupPath : pathPrincipal) +
						@"\nfce\lotes\transmitidos\" + arqLote + "-nRec" + NomeArquivo(RetornaValorTag(retorno, "nRec")) + ".xml");
				}
				key.Close();
				return RetornaValorTag(retorno, "xMotivo") + "#" + RetornaValorTag(retorno, "nRec");
			}
		}
		/// <summary>
		/// Signs the XML file at pathArquivo with the certificate found by serial number and, on
		/// success, writes the signed copy and moves the original. The serial "xxx" is passed as an
		/// empty string to BuscaNroSerie. Returns the signer's result message in every case except
		/// a missing input file, which returns its own message with the path.
		/// </summary>
		public string AssinarXML(string pathArquivo, string noSerieCert, string tagUri)
		{
			if (!System.IO.File.Exists(pathArquivo))
				return "Arquivo inexistente!\r\n" + pathArquivo;
			System.IO.StreamReader soapSrMot;
			soapSrMot = System.IO.File.OpenText(pathArquivo);
			var arqXMLMot = soapSrMot.ReadToEnd();
			soapSrMot.Close();
			var assinatura = new AssinaturaDigital();
			var certificado = new Certificado();
			var cert = certificado.BuscaNroSerie(noSerieCert == "xxx" ? string.Empty : noSerieCert, false, false);
			// Only a return of 0 leads to writing and moving files; any other value leaves the
			// input where it is.
			int retornoAssinatura = assinatura.Assinar(arqXMLMot, tagUri, cert);
			if (retornoAssinatura == 0)
			{
				System.IO.StreamWriter soapSwAss;
				var fileDir = pathArquivo.Substring(0, (pathArquivo.LastIndexOf("\\") + 1)).Trim();
				// fileName drops the folder and the last four characters, so a four-character
				// extension is assumed: "dir\lote.xml" gives folder "dir\" and name "lote".
				var fileName = pathArquivo.Substring(pathArquivo.LastIndexOf("\\") + 1, (pathArquivo.Length - 4 - (pathArquivo.LastIndexOf("\\") + 1))).Trim();
				if (System.IO.File.Exists(fileDir + "assinado\\" + fileName + "-assinado.xml"))
					System.IO.File.Delete(fileDir + "assinado\\" + fileName + "-assinado.xml");
				// The signed copy goes into an "assinado" subfolder beside the input, replacing
				// any earlier copy; that subfolder must already exist.
				soapSwAss = System.IO.File.CreateText(fileDir + "assinado\\" + fileName + "-assinado.xml");
				soapSwAss.Write(assinatura.XMLStringAssinado);
				soapSwAss.Close();
				soapSwAss.Dispose();
				if (System.IO.File.Exists(fileDir + @"\gerados\" + fileName + ".xml"))
					System.IO.File.Delete(fileDir + @"\gerados\" + fileName + ".xml");
				// The original is moved into a "gerados" subfolder after any copy of the same name
				// there is deleted. The signed file is written first, so a failure here leaves
				// both the signed copy and the original.
				System.IO.File.Move(pathArquivo, fileDir + @"\gerados\" + fileName + ".xml");
			}
			return assinatura.mensagemResultado;
		}
		/// <summary>
		/// Validates the file against the schema at pathSchema for the portalfiscal namespace, then
		/// checks its XML signature. Every schema message, warnings included, and a failed
		/// signature are appended to nfce\retornos\retValidacao.txt and make the result false. The
		/// file is only appended to, never cleared here.
		/// </summary>
		public bool ValidarXML(string pathXML, string pathSchema)
		{
			// ret is reset before reading; the handler and the signature check below can only set
			// it to false.
			ret = true;
			var settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.Schema;
			settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
			settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessIdentityConstraints;
			settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema;
			settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation;
			settings.Schemas.Add("http://www.portalfiscal.inf.br/nfe", pathSchema);
			// The handler is static and reports through the shared ret field, since it has no
			// access to this call's settings.
			settings.ValidationEventHandler += new System.Xml.Schema.ValidationEventHandler(reader_ValidationEventHandler);
			using (var reader = XmlReader.Create(pathXML, settings))
			{
				// Reading the whole document is what drives validation: each schema issue calls
				// the handler instead of throwing, but malformed XML still throws XmlException out
				// of Read.
				while (reader.Read()) { }
			}
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm);

			// A schema path containing "cce", case-insensitively and after its first character,
			// selects event mode (envEvento); any other path selects NFe mode.
			if (!ValidaAssinatura(pathXML, (pathSchema.ToLower().IndexOf("cce") > 0 ? 2 : 1)))
			{
#pragma warning disable IDE0090 // Use 'new(...)'
				string fileName = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\retornos\retValidacao.txt";
#pragma warning restore IDE0090 // Use 'new(...)'
				ret = false;
				var sw = new System.IO.StreamWriter(fileName, true);
				sw.WriteLine("* Assinatura digital *** INVÁLIDA ***\r\n");
				sw.Close();
			}
			key.Close();
			return ret;
		}

		/// <summary>
		/// Loads the file with whitespace preserved, since dropping whitespace would change the
		/// signed content and break verification. It then checks the signature inside the first NFe
		/// element (tp 1) or envEvento element (tp 2). Any other tp, or a file without that
		/// element, returns false.
		/// </summary>
		public static bool ValidaAssinatura(string fileNFe, int tp)
		{
			var xmlDoc = new XmlDocument();
			xmlDoc.PreserveWhitespace = true;
			xmlDoc.Load(fileNFe);
			string TpNFe = string.Empty;
			if (tp == 1)
				TpNFe = "NFe";
			else if (tp == 2)
				TpNFe = "envEvento";
			
			if (xmlDoc.GetElementsByTagName(TpNFe).Count != 0)
			{
				return CheckSignatureNFe(xmlDoc.GetElementsByTagName(TpNFe));
			}
			return false;
		}
		/// <summary>
		/// Copies the first matched element into its own document, so the signature's references
		/// are resolved against that element alone. It then verifies the first Signature element
		/// with the public key of the first certificate in the first KeyInfo clause. No Signature
		/// returns false, and a first KeyInfo clause that is not X509 data makes the cast throw.
		/// </summary>
		private static bool CheckSignatureNFe(XmlNodeList tagVal)
		{
			string stringNFe = tagVal[0].OuterXml;
			XmlDocument xmlDoc = new XmlDocument
			{
				PreserveWhitespace = true
			};
			xmlDoc.LoadXml(stringNFe);
#pragma warning disable IDE0090 // Use 'new(...)'
			var signedXml = new System.Security.Cryptography.Xml.SignedXml(xmlDoc);
#pragma warning restore IDE0090 // Use 'new(...)'
			
			XmlNodeList list = xmlDoc.GetElementsByTagName("Signature");
			if (list.Count == 0)
				return false;
			signedXml.LoadXml((XmlElement)list[0]);
			System.Collections.IEnumerator enumerator = signedXml.KeyInfo.GetEnumerator();
			// MoveNext's result is not checked; an empty KeyInfo leaves Current invalid, and
			// reading it throws.
			enumerator.MoveNext();
			var keyInfoData = (System.Security.Cryptography.Xml.KeyInfoX509Data)enumerator.Current;
#pragma warning disable IDE0090 // Use 'new(...)'
			var x509 = (X509Certificate2)keyInfoData.Certificates[0];
#pragma warning restore IDE0090 // Use 'new(...)'
			// CheckSignature with a key returns true only when the signature value and every
			// reference digest verify against that key.
			return signedXml.CheckSignature(x509.PublicKey.Key);
		}

		/// <summary>
		/// Appends the validation message, with accents removed by TirarAcentos, followed by its
		/// line position and line number, to retValidacao.txt, and sets the shared ret flag to
		/// false. It opens and closes the registry key and the file on every event, and
		/// PathPrincipal must exist.
		/// </summary>
		private static void reader_ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
		{
			var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(chvPrm);
#pragma warning disable IDE0090 // Use 'new(...)'
			var fileName = (key.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\retornos\retValidacao.txt";
#pragma warning restore IDE0090 // Use 'new(...)'
			ret = false;
			var sw = new System.IO.StreamWriter(fileName, true);
			sw.WriteLine("* " + TirarAcentos(e.Exception.Message));
			sw.WriteLine("Posicao: " + e.Exception.LinePosition.ToString());
			sw.WriteLine("Linha: " + e.Exception.LineNumber.ToString());
			sw.Close();
			key.Close();
		}
		#endregion
	}
}
