/*
 * Signs an NF-e/NFC-e XML document with a certificate from the current user's personal store. For
 * infNFe it also adds a supplementary block holding the QR code text and the access-key lookup
 * address. Assinar is the entry point: it finds the store copy of the passed certificate by
 * thumbprint, loads the XML, checks that the tag to sign occurs exactly once, builds an enveloped
 * XML signature over it and appends the Signature to the root. For infNFe it first calls
 * GetXMLinfNFeSupl, which combines document values, configuration and the freshly computed
 * DigestValue, and takes its addresses from UrlQrCode and UrlChvAcesso. Results come back as an
 * integer code plus properties that keep the message and signed document of the last call.
 */
using System;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Security.AccessControl;

namespace nfec
{
    /// <summary>
    /// Each instance keeps the message and the last successfully signed document between a call to
    /// Assinar and reads of its properties, so calls on one instance share and overwrite these
    /// fields.
    /// </summary>
    public class AssinaturaDigital
    {
        #region atributos
        /// <summary>
        /// Recupera a mensagem de erro que poder ocorrer durante o processo de assinatura
        /// </summary>
        private String msgResultado;

        /// <summary>
        /// Armazena o XML a ser assinado
        /// </summary>
        private System.Xml.XmlDocument XMLDoc;

        #endregion

        #region métodos
        /// <summary>
        /// Método para assinar a NFCe.
        /// </summary>
        /// <param name="XMLString">String do arquivo a ser assinado. Note que este arquivo deve possuir um Tag com a identificação Id</param>
        /// <param name="RefUri">Tag a ser assinada. Ex.:infCanc</param>
        /// <param name="X509Cert">Certificado usado na Assinatura</param>
        /// <returns>
        /// Retorna 0-sucesso ou 
        /// 1 problema ao acessar o certificado digital
        /// 2 problemas no certificado digital
        /// 3 XML mal formado
        /// 4 Elemento a ser assinado não existe
        /// 5 Elemento a ser assinado não é único
        /// 7 Problemas ao assinar o documento
        /// </returns>
        public int Assinar(string XMLString, string RefUri, X509Certificate2 X509Cert)
        {
            // The code stays 0 unless a branch sets it. The nested try blocks turn the place where
            // an exception arises into a code: store access and certificate reads give 1; loading
            // or querying the XML gives 3; anything from building the signature onward gives 7,
            // including the infNFeSupl block and the configuration reads it does.
            int retorno = 0;

            // The success text is set first and each failure branch overwrites it, so after any
            // call the message describes that call only.
            msgResultado = "Assinatura realizada com sucesso";

            try
            {

                // With a null certificate the thumbprint stays empty, the store lookup matches
                // nothing and the method returns 2 before touching the XML.
                string X509Thumbprint = "";

                if (X509Cert != null)
                {
                    // The passed certificate is only used for its thumbprint; the key that signs
                    // comes from the store copy of that very certificate.
                    X509Thumbprint = X509Cert.Thumbprint;
                }

                //Busca o certificado
                X509Certificate2 X509Cert2;
                var store = new X509Store("MY", StoreLocation.CurrentUser);
                // OpenExistingOnly opens the store without creating it, so a missing store throws
                // and the outer handler returns 1.
                store.Open(OpenFlags.OpenExistingOnly);
                var certCollection = store.Certificates;
                // The search is by thumbprint, so another certificate with the same subject (for
                // example an expired one and its renewal) is never taken in its place.
                var findCert = certCollection.Find(X509FindType.FindByThumbprint, X509Thumbprint, false);

                // A certificate that is not installed in this user's store also ends up here. The
                // XML is never parsed, and the signed document from any earlier call is kept.
                if (findCert.Count == 0)
                {
                    retorno = 2;
                    msgResultado = "Problemas no certificado digital";
                    return retorno;
                }

                // If the store holds several copies, only the first match is used, and its private
                // key is what signs below.
                X509Cert2 = findCert[0];

                // Create a new XML document.
                System.Xml.XmlDocument XMLDoc = new XmlDocument();

                // Format the document to ignore white spaces.
                XMLDoc.PreserveWhitespace = false;

                // Load the passed XML file using it's name.
                try
                {
                    // Malformed input makes LoadXml throw, which leads to code 3. With
                    // PreserveWhitespace false, insignificant whitespace is dropped on load, so
                    // the digest covers the reparsed document rather than the caller's exact
                    // layout.
                    XMLDoc.LoadXml(XMLString);
                    // GetElementsByTagName matches the qualified name anywhere in the tree, so
                    // RefUri must be the tag exactly as written. Exactly one occurrence is
                    // required before signing goes ahead.
                    int qtdRefUri = XMLDoc.GetElementsByTagName(RefUri).Count;
                    if (qtdRefUri == 0)
                    {
                        // Codes 4 and 5 only set the message; XMLDocAssinado keeps whatever an
                        // earlier successful call stored.
                        retorno = 4;
                        msgResultado = "A tag de assinatura " + RefUri.Trim() + " inexiste";                       
                    }
                    else if (qtdRefUri > 1)
                    {
                        retorno = 5;
                        msgResultado = "A tag de assinatura " + RefUri.Trim() + " não é unica";                       
                    }
                    else 
                    {
                        try
                        {
                            //Create a SignedXml object.
                            SignedXml signedXml = new SignedXml(XMLDoc);
                            // The current user must be able to read the private key. If the
                            // certificate has none, or it can't be read, the failure shows up here
                            // or at ComputeSignature and is reported as code 7.
                            signedXml.SigningKey = X509Cert2.PrivateKey;
                            // The signature algorithm is fixed to RSA-SHA1 and the reference
                            // digest to SHA-1. These choices decide the SignatureMethod and
                            // DigestMethod URIs written into SignedInfo.
                            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
                            
                            //Create a reference to be signed.
                            Reference reference = new Reference();
                            reference.DigestMethod = SignedXml.XmlDsigSHA1Url;

                            // pega o uri que deve ser assinada
                            XmlAttributeCollection atributos = XMLDoc.GetElementsByTagName(RefUri).Item(0).Attributes;
                            // The Uri starts empty, so an element without an Id attribute gets the
                            // reference "", which in XML signatures means the whole document. With
                            // Id="NFe123" the reference becomes "#NFe123".
                            reference.Uri = string.Empty;
                            // Attribute names are unique within an element, so at most one
                            // attribute matches. The comparison is case-sensitive, so an attribute
                            // named "id" is ignored.
                            foreach (XmlAttribute _atributo in atributos)
                            {
                                if (_atributo.Name == "Id")
                                {
                                    reference.Uri = "#" + _atributo.InnerText;
                                }
                            }

                            // Add an enveloped transformation to the reference.
                            XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                            // The enveloped transform removes the Signature element from the
                            // referenced content before hashing, so appending the Signature inside
                            // the document afterwards leaves the digest unchanged. C14N then
                            // canonicalizes the result; the transforms run in the order they are
                            // added.
                            reference.AddTransform(env);

                            // Add an C14N transformation to the reference.
                            XmlDsigC14NTransform c14 = new XmlDsigC14NTransform();
                            reference.AddTransform(c14);

                            //Add the reference to the SignedXml object.
                            signedXml.AddReference(reference);

                            // Create a new KeyInfo object
                            KeyInfo keyInfo = new KeyInfo();

                            //Load the certificate into a KeyInfoX509Data object and add it to the KeyInfo object.
                            keyInfo.AddClause(new KeyInfoX509Data(X509Cert2));

                            //Add the KeyInfo object to the SignedXml object.
                            signedXml.KeyInfo = keyInfo;

                            //Compute the signature.
                            signedXml.ComputeSignature();

                            // GetXml returns the finished Signature element, with SignedInfo
                            // (including the DigestValue) and the KeyInfo holding the certificate.
                            XmlElement digSig = signedXml.GetXml();

                            // This is an exact, case-sensitive comparison: only "infNFe" gets the
                            // supplementary block, and any other tag is signed without it.
                            if (RefUri.Equals("infNFe"))
                            {
                                XmlNode xIde = XMLDoc.GetElementsByTagName("ide")[0];
                                string cUf = util.retornaXmlNodeByTag(xIde, "cUF").InnerText;

                                // The DigestValue from the computed signature goes into the QR
                                // code text, so this block can only be built after
                                // ComputeSignature. When the reference points at infNFe by its Id,
                                // adding this sibling afterwards does not affect the signed
                                // content.
                                XmlNode infNFeSupl = GetXMLinfNFeSupl(XMLDoc, util.retornaValorTagXMLElement(digSig, "DigestValue"), X509Cert2);
                                // ImportNode copies the node and all its descendants into XMLDoc,
                                // because AppendChild accepts only nodes owned by the target
                                // document.
                                XMLDoc.DocumentElement.AppendChild(XMLDoc.ImportNode(infNFeSupl, true));
                            }

                            // The Signature is appended after infNFeSupl, so the root ends with
                            // infNFeSupl followed by Signature.
                            XMLDoc.DocumentElement.AppendChild(XMLDoc.ImportNode(digSig, true));
                            // The signed document replaces the field only on success.
                            this.XMLDoc = XMLDoc;

                        }

                        catch (Exception ex)
                        {
                            // The exception text is added to the message, which is the only way a
                            // caller can tell key, configuration and QR failures apart.
                            retorno = 7;
                            msgResultado = "Erro: Ao assinar o documento - " + ex.Message;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the load, the tag count or building the 4/5 messages
                    // lands here, not only parse errors.
                    retorno = 3;
                    msgResultado = "Erro: XML mal formado - " + ex.Message;
                }
                
            }
            catch (Exception ex)
            {
                // This catches whatever the inner handlers did not, mainly opening the store and
                // reading certificate properties. The exception message is appended directly after
                // the text, with no separator.
                retorno = 1;
                msgResultado = "Erro: Problema ao acessar o certificado digital" + ex.Message;
            }

            return retorno;
        }

        /// <summary>
        /// Returns the base address for the QR code. A non-blank UrlQRCode setting overrides the
        /// table completely. Otherwise the UF switch decides, where tpAmb exactly "1" picks the
        /// first address and any other value, empty included, picks the second. The result always
        /// contains a "?" so that parameters can be appended.
        /// </summary>
        private string UrlQrCode(string UF, string tpAmb, String chv)
        {
            // Trim makes a whitespace-only setting count as unset.
            string url = util.ParametroConfig("UrlQRCode", "").Trim();
            if (url == string.Empty)
            { 
                // The switch compares the UF text case-sensitively, so a lowercase abbreviation
                // falls through to the default.
                switch (UF)
                {
                    
                    case "AC":
                        if (tpAmb == "1")
                            url = "http://www.sefaznet.ac.gov.br/nfce/qrcode";
                        else
                            url = "http://www.hml.sefaznet.ac.gov.br/nfce/qrcode";
                        break;
                    case "AL":
                        if (tpAmb == "1")
                            url = "http://nfce.sefaz.al.gov.br/QRCode/consultarNFCe.jsp";
                        else
                            url = "http://nfce.sefaz.al.gov.br/QRCode/consultarNFCe.jsp";
                        break;
                    case "AP":
                        if (tpAmb == "1")
                            url = "https://www.sefaz.ap.gov.br/nfce/nfcep.php";
                        else
                            url = "https://www.sefaz.ap.gov.br/nfcehml/nfce.php";
                        break;
                    case "AM":
                        if (tpAmb == "1")
                            url = "http://sistemas.sefaz.am.gov.br/nfceweb/consultarNFCe.jsp";
                        else
                            url = "http://homnfce.sefaz.am.gov.br/nfceweb/consultarNFCe.jsp";
                        break;
                    case "CE":
                            if (tpAmb == "1")
                            url = "http://nfce.sefaz.ce.gov.br/pages/ShowNFCe.html";
                        else
                            url = "http://nfceh.sefaz.ce.gov.br/pages/ShowNFCe.html";
                        break;
                    case "BA":
                        if (tpAmb == "1")
                            url = "http://nfe.sefaz.ba.gov.br/servicos/nfce/modulos/geral/NFCEC_consulta_chave_acesso.aspx";
                        else
                            url = "http://hnfe.sefaz.ba.gov.br/servicos/nfce/modulos/geral/NFCEC_consulta_chave_acesso.aspx";
                        break;
                    case "DF":
                        if (tpAmb == "1")
                            url = "http://www.fazenda.df.gov.br/nfce/qrcode";
                        else
                            url = "http://dec.fazenda.df.gov.br/ConsultarNFCe.aspx";
                        break;
                    case "ES":
                        if (tpAmb == "1")
                            url = "http://app.sefaz.es.gov.br/ConsultaNFCe/";
                        else
                            url = "http://homologacao.sefaz.es.gov.br/ConsultaNFCe/";
                        break;
                    case "GO":
                        if (tpAmb == "1")
                            url = "http://nfe.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe";
                        else
                            url = "http://homolog.sefaz.go.gov.br/nfeweb/sites/nfce/danfeNFCe";
                        break;
                    case "MA":
                        if (tpAmb == "1")
                            url = "http://nfce.sefaz.ma.gov.br/portal/consultarNFCe.jsp";
                        else
                            url = "http://homologacao.sefaz.ma.gov.br/portal/consultarNFCe.jsp";
                        break;
                    case "MT":
                        if (tpAmb == "1")
                            url = "http://www.sefaz.mt.gov.br/nfce/consultanfce";
                        else
                            url = "http://homologacao.sefaz.mt.gov.br/nfce/consultanfce";
                        break;
                    case "MS":
                        if (tpAmb == "1")
                            url = "http://www.sefaz.ms.gov.br/nfce/qrcode";
                        else
                            url = "http://www.dfe.ms.gov.br/nfce/qrcode";
                        break;
                    case "MG":
                        if (tpAmb == "1")
                            url = "https://nfce.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml";
                        else
                            url = "https://nfce.fazenda.mg.gov.br/portalnfce/sistema/qrcode.xhtml";
                        break;
                    case "PA":
                        if (tpAmb == "1")
                            url = "https://appnfc.sefa.pa.gov.br/portal/view/consultas/nfce/nfceForm.seam";
                        else
                            url = "https://appnfc.sefa.pa.gov.br/portal-homologacao/view/consultas/nfce/nfceForm.seam";
                        break;
                    case "PB":
                        if (tpAmb == "1")
                            url = "http://www.receita.pb.gov.br/nfce";
                        else
                            url = "http://www.receita.pb.gov.br/nfcehom";
                        break;
                    case "PR":
                        if (tpAmb == "1")
                            url = "http://www.fazenda.pr.gov.br/nfce/qrcode";
                        else
                            url = "http://www.fazenda.pr.gov.br/nfce/qrcode";
                        break;
                    case "PE":
                        if (tpAmb == "1")
                            url = "http://nfcehomolog.sefaz.pe.gov.br/nfce/consulta";
                        else
                            url = "http://nfcehomolog.sefaz.pe.gov.br/nfce-web/consultarNFCe";
                        break;
                    case "PI":
                        if (tpAmb == "1")
                            url = "http://www.sefaz.pi.gov.br/nfce/qrcode";
                        else
                            url = "http://www.sefaz.pi.gov.br/nfce/qrcode";
                        break;
                    case "RJ":
                        if (tpAmb == "1")
                            url = "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode";
                        else
                            url = "http://www4.fazenda.rj.gov.br/consultaNFCe/QRCode";
                        break;
                    case "RN":
                        if (tpAmb == "1")
                            url = "http://nfce.set.rn.gov.br/consultarNFCe.aspx";
                        else
                            url = "http://hom.nfce.set.rn.gov.br/consultarNFCe.aspx";
                        break;
                    case "RS":
                        if (tpAmb == "1")
                            url = "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx";
                        else
                            url = "https://www.sefaz.rs.gov.br/NFCE/NFCE-COM.aspx";
                        break;
                    case "RO":
                        if (tpAmb == "1")
                            url = "http://www.nfce.sefin.ro.gov.br/consultanfce/consulta.jsp";
                        else
                            url = "http://www.nfce.sefin.ro.gov.br/consultanfce/consulta.jsp";
                        break;
                    case "RR":
                        if (tpAmb == "1")
                            url = "https://www.sefaz.rr.gov.br/nfce/servlet/qrcode";
                        else
                            url = "http://200.174.88.103:8080/nfce/servlet/qrcode";
                        break;
                    case "SP":
                        if (tpAmb == "1")
                            url = "https://www.nfce.fazenda.sp.gov.br/qrcode";
                        else
                            url = "https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode";
                        break;
                    // The SE addresses already end with "?", so the check after the switch appends
                    // nothing for them.
                    case "SE":
                        if (tpAmb == "1")
                            url = "http://www.nfce.se.gov.br/nfce/qrcode?";
                        else
                            url = "http://www.hom.nfe.se.gov.br/nfce/qrcode?";
                        break;
                    case "TO":
                        if (tpAmb == "1")
                            url = "http://www.sefaz.to.gov.br/nfce/qrcode";
                        else
                            url = "http://homologacao.sefaz.to.gov.br/nfce/qrcode";
                        break;
                    // An unknown UF gives a placeholder host rather than an error, and the QR text
                    // is still built with it.
                    default:
                        url = "http://url.nao.encontrada";
                        break;
                }
            }

            // IndexOf returns -1 when "?" is absent and 0 when it is the first character, and both
            // cases append one. For example, an address ending in "/qrcode" becomes "/qrcode?",
            // while one with "?" later in the text is returned unchanged.
            if (url.IndexOf("?") <= 0) url = url + "?";


            return url;
                
        }

        /// <summary>
        /// Follows the same lookup pattern as UrlQrCode with the setting UrlChvAcesso, but appends
        /// no "?". Many entries are host paths without a scheme and are returned exactly as listed,
        /// to become the content of urlChave.
        /// </summary>
        private string UrlChvAcesso(string UF, string tpAmb)
        {
            string url = util.ParametroConfig("UrlChvAcesso", "").Trim();
            if (url == string.Empty)
            {
                switch (UF)
                {

                    case "AC":
                        if (tpAmb == "1")
                            url = "www.sefaznet.ac.gov.br/nfce/consulta";
                        else
                            url = "www.sefaznet.ac.gov.br/nfce/consulta";
                        break;
                    case "AL":
                        if (tpAmb == "1")
                            url = "www.sefaz.al.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.al.gov.br/nfce/consulta";
                        break;
                    case "AP":
                        if (tpAmb == "1")
                            url = "www.sefaz.ap.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.ap.gov.br/nfce/consulta";
                        break;
                    case "AM":
                        if (tpAmb == "1")
                            url = "www.sefaz.am.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.am.gov.br/nfce/consulta";
                        break;
                    case "CE":
                        if (tpAmb == "1")
                            url = "www.sefaz.ce.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.ce.gov.br/nfce/consulta";
                        break;
                    case "BA":
                        if (tpAmb == "1")
                            url = "www.sefaz.ba.gov.br/nfce/consulta";
                        else
                            url = "http://hinternet.sefaz.ba.gov.br/nfce/consulta";
                        break;
                    case "DF":
                        if (tpAmb == "1")
                            url = "www.fazenda.df.gov.br/nfce/consulta";
                        else
                            url = "www.fazenda.df.gov.br/nfce/consulta";
                        break;
                    case "ES":
                        if (tpAmb == "1")
                            url = "www.sefaz.es.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.es.gov.br/nfce/consulta";
                        break;
                    case "GO":
                        if (tpAmb == "1")
                            url = "www.sefaz.go.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.go.gov.br/nfce/consulta";
                        break;
                    case "MA":
                        if (tpAmb == "1")
                            url = "www.sefaz.ma.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.ma.gov.br/nfce/consulta";
                        break;
                    case "MT":
                        if (tpAmb == "1")
                            url = "www.sefaz.mt.gov.br/nfce/consultanfce";
                        else
                            url = "http://homologacao.sefaz.mt.gov.br/nfce/consultanfce";
                        break;
                    case "MS":
                        if (tpAmb == "1")
                            url = "http://www.dfe.ms.gov.br/nfce/";
                        else
                            url = "http://www.dfe.ms.gov.br/nfce/";
                        break;
                    case "MG":
                        if (tpAmb == "1")
                            url = "http://nfce.fazenda.mg.gov.br/portalnfce";
                        else
                            url = "http://nfce.fazenda.mg.gov.br/portalnfce";
                        break;
                    case "PA":
                        if (tpAmb == "1")
                            url = "www.sefa.pa.gov.br/nfce/consulta";
                        else
                            url = "www.sefa.pa.gov.br/nfce/consulta";
                        break;
                    case "PB":
                        if (tpAmb == "1")
                            url = "www.receita.pb.gov.br/nfce/consulta";
                        else
                            url = "www.receita.pb.gov.br/nfcehom";
                        break;
                    // For PR, any tpAmb other than "1" gives the empty string, and the urlChave
                    // element is then written empty.
                    case "PR":
                        if (tpAmb == "1")
                            url = "www.fazenda.pr.gov.br/nfce/consulta";
                        else
                            url = "";
                        break;
                    case "PE":
                        if (tpAmb == "1")
                            url = "nfce.sefaz.pe.gov.br/nfce/consulta";
                        else
                            url = "nfce.sefaz.pe.gov.br/nfce/consulta";
                        break;
                    case "PI":
                        if (tpAmb == "1")
                            url = "www.sefaz.pi.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.pi.gov.br/nfce/consulta";
                        break;
                    case "RJ":
                        if (tpAmb == "1")
                            url = "www.fazenda.rj.gov.br/nfce/consulta";
                        else
                            url = "www.fazenda.rj.gov.br/nfce/consulta";
                        break;
                    case "RN":
                        if (tpAmb == "1")
                            url = "www.set.rn.gov.br/nfce/consulta";
                        else
                            url = "www.set.rn.gov.br/nfce/consulta";
                        break;
                    case "RS":
                        if (tpAmb == "1")
                            url = "www.sefaz.rs.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.rs.gov.br/nfce/consulta";
                        break;
                    case "RO":
                        if (tpAmb == "1")
                            url = "www.sefin.ro.gov.br/nfce/consulta";
                        else
                            url = "www.sefin.ro.gov.br/nfce/consulta";
                        break;
                    case "RR":
                        if (tpAmb == "1")
                            url = "www.sefaz.rr.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.rr.gov.br/nfce/consulta";
                        break;
                    case "SP":
                        if (tpAmb == "1")
                            url = "https://www.nfce.fazenda.sp.gov.br/consulta";
                        else
                            url = "https://www.homologacao.nfce.fazenda.sp.gov.br/consulta";
                        break;
                    case "SE":
                        if (tpAmb == "1")
                            url = "http://www.nfce.se.gov.br/nfce/consulta";
                        else
                            url = "http://www.hom.nfe.se.gov.br/nfce/consulta";
                        break;
                    case "TO":
                        if (tpAmb == "1")
                            url = "www.sefaz.to.gov.br/nfce/consulta";
                        else
                            url = "www.sefaz.to.gov.br/nfce/consulta";
                        break;
                    // Unknown UFs get the same placeholder host as in UrlQrCode.
                    default:
                        url = "http://url.nao.encontrada";
                        break;
                }
            }

            return url;
        }
                
        /// <summary>
        /// Builds an infNFeSupl element in pDoc, in the NF-e namespace. It holds qrCode and, for
        /// version 4.00 only, urlChave. The QR text comes from util helpers fed with values read
        /// from pDoc, the CSC settings from the Impressao section, the recipient identifier and the
        /// signature digest pDigVal. The element is returned unattached; the caller imports and
        /// appends it.
        /// </summary>
        private XmlNode GetXMLinfNFeSupl(XmlDocument pDoc, String pDigVal, X509Certificate2 X509Cert)
        {
            
            // An empty prefix with the NF-e namespace URI makes these elements default-namespace
            // elements, like the document they join.
            XmlNode infNFeSupl = pDoc.CreateElement("", "infNFeSupl", "http://www.portalfiscal.inf.br/nfe");
            XmlNode qrCode = pDoc.CreateElement("", "qrCode", "http://www.portalfiscal.inf.br/nfe");
            XmlNode urlChave = pDoc.CreateElement("", "urlChave", "http://www.portalfiscal.inf.br/nfe");

            // vICMS is read from inside ICMSTot, while the other values come from document-wide
            // lookups by tag name.
            XmlElement icmsTot = (XmlElement)util.retornaXmlNodeByTag(pDoc, "ICMSTot");
            
            String dEmi       = util.retornaValorTagXMLDocument(pDoc, "dhEmi");
            String tpEmi      = util.retornaValorTagXMLDocument(pDoc, "tpEmis");
            String tpAmb      = util.retornaValorTagXMLDocument(pDoc, "tpAmb");
            String vNF        = util.retornaValorTagXMLDocument(pDoc, "vNF");
            String vICMS      = util.retornaValorTagXMLElement(icmsTot, "vICMS");
            // When the Impressao settings are missing, the CSC id defaults to "000001" and the CSC
            // to empty; both go into the QR text.
            String CSCiD      = util.ParametroConfig("Impressao", "Token", "000001");
            String CSC        = util.ParametroConfig("Impressao", "CSC", "");

            // Variáveis para NFCe 4.0
            string cDest = "";
            string tpIdent = "";

            // The recipient is optional: without a dest element, cDest and tpIdent stay empty.
            // With dest, CNPJ is tried first (tpIdent "1"), then CPF ("2"), then idEstrangeiro
            // ("3"). tpIdent reflects the last attempt, so a dest with none of the three ends with
            // cDest empty and tpIdent "3".
            if (pDoc.GetElementsByTagName("dest").Count > 0)
            {
                XmlElement dest = (XmlElement)pDoc.GetElementsByTagName("dest")[0];
                cDest = util.retornaValorTagXMLElement(dest, "CNPJ");
                tpIdent = "1";
                if (String.IsNullOrEmpty(cDest))
                {
                    cDest = util.retornaValorTagXMLElement(dest, "CPF");
                    tpIdent = "2";
                }
                if (String.IsNullOrEmpty(cDest))
                {
                    cDest = util.retornaValorTagXMLElement(dest, "idEstrangeiro");
                    tpIdent = "3";
                }
            }

            // A missing Id or versao attribute on infNFe throws here, which Assinar reports as
            // code 7.
            XmlNode infNFe = pDoc.GetElementsByTagName("infNFe")[0];
            // Chave is the Id lower-cased, with every "nfe" and then every "nfce" removed. For
            // example, "NFe123" becomes "nfe123" and then "123".
            string Chave = infNFe.Attributes["Id"].Value.ToLower().Replace("nfe", "").Replace("nfce", "");
            string versao = infNFe.Attributes["versao"].Value;

            // The UF passed to both URL lookups comes from the UnidadeFederada setting, not from
            // the document.
            string ufNFe = util.ParametroConfig("UnidadeFederada", "");
            string textQRCode = "";

            // Only versao exactly "4.00" uses TextoQRCode400, which also receives tpIdent, the
            // certificate and the per-UF address. Any other version uses TextoQRCode with the
            // URLConsultaNFe setting.
            if (versao == "4.00")
            {
                string urlQrCode = UrlQrCode(ufNFe, tpAmb, Chave);
                textQRCode = util.TextoQRCode400(dEmi, pDigVal, Chave, tpAmb, cDest, tpIdent, vNF, vICMS, CSCiD, CSC, urlQrCode, tpEmi, X509Cert);
                // InnerXml parses the text as markup, so a raw & or < in it throws, and Assinar
                // returns code 7.
                qrCode.InnerXml = textQRCode;
            }
            else
            {
                string urlPadrao = util.ParametroConfig("URLConsultaNFe", "");
                // The same "?" rule as in UrlQrCode applies: an address without "?", or with it
                // only in first position, gets one appended.
                if (urlPadrao.IndexOf("?") <= 0) urlPadrao = urlPadrao + "?";
                textQRCode = util.TextoQRCode(dEmi, pDigVal, Chave, tpAmb, cDest, vNF, vICMS, CSCiD, CSC, urlPadrao, tpEmi);
                // Wrapping the text in CDATA makes characters such as & be taken literally instead
                // of parsed.
                qrCode.InnerXml = "<![CDATA[" + textQRCode + "]]>";
            }

            // qrCode is appended before urlChave, which gives the child order qrCode then
            // urlChave.
            infNFeSupl.AppendChild(qrCode);
            if (versao == "4.00")
            {
                // InnerXml parses the address as markup too; an empty address leaves an empty
                // element.
                urlChave.InnerXml = UrlChvAcesso(ufNFe, tpAmb);
                infNFeSupl.AppendChild(urlChave);
            }                        
            
            return infNFeSupl;
        }
        #endregion

        #region Construtor()

        #endregion

        #region Propriedades
        /// <summary>
        /// Recupera o documento assinado
        /// </summary>
        public System.Xml.XmlDocument XMLDocAssinado
        {
            // This is null until the first successful Assinar on this instance, and failed calls
            // leave the previous signed document in place.
            get { return this.XMLDoc; }
        }

        /// <summary>
        /// Recupera o documento assinado em formato string
        /// </summary>
        public String XMLStringAssinado
        {
            // This reads the field directly, so it needs a prior successful Assinar. OuterXml
            // returns the whole document, root included, with the appended blocks.
            get { return this.XMLDoc.OuterXml; }
        }

        /// <summary>
        /// Recupera a mensagem de erro que poder ocorrer durante o processo de assinatura
        /// </summary>
        public String mensagemResultado
        {
            // Holds the text for the last return code; failure texts include the exception
            // message.
            get { return this.msgResultado; }
        }

        #endregion
       
    }
}
