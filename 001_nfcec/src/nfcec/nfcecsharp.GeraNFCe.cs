/*
 * Builds an NFe XML document from positional string arrays plus values read from a registry key,
 * writes it element by element to a file named after the access key, optionally signs it, and
 * returns that key prefixed with "NFe". Once nfec.util.Autentica succeeds, every null slot in the
 * input arrays becomes "", the registry key is opened, and the access key is derived before the
 * file is created. The groups are then written in a fixed order, from ide to infRespTec, and each
 * detProd row becomes one det element. Errors while writing are reported and appended to the
 * return value; errors before or after writing go to the outer catch.
 */
using Microsoft.Win32;
using System;
using System.Security;
using System.Text;
using System.Windows.Forms;
namespace nfcec
{

    public partial class nfcecsharp : Infecsharp
    {

        /*! Essa função gera um arquivo XML
         * \param ide
         * \param emit
         * \param dest
         * \param detProd
         * \param total
         * \param transp
         * \param cobr
         * \param pag
         * \param infAdic
         * \param autXML
         * \param assinar
         */
        public String GeraNFCe400(String[] ide, String[] emit, String[] dest, String[,] detProd, String[] total, String[] transp, String[] cobr,
        String[] pag, String[] infAdic, String[] autXML, bool assinar)
        {

            // Declared outside the try so the outer catch can close it. It stays null when the
            // failure comes before OpenSubKey, and the catch checks for that before calling Close.
            RegistryKey key = null;
            // There are two error layers. This outer try covers authentication, input cleanup, the
            // registry reads and key derivation that happen before the file exists, and the
            // signing step after it. The inner try further down covers only the writing of XML
            // lines.
            try
            {
                // All generation depends on this check. When it returns false, nothing is read
                // from the registry, no file is created, and the method returns the fixed failure
                // text at the end.
                if (nfec.util.Autentica())
                {
                    // These loops replace each null slot with "" in place, so the caller's arrays
                    // are changed too. Later code compares slots with "" and calls Trim, Length
                    // and Split on them without null checks, and those calls throw on null. A null
                    // array itself throws here and lands in the outer catch.
                    for (int i = 0; i < ide.Length; i++)
                        if (string.IsNullOrEmpty(ide[i])) ide[i] = "";

                    // Same in-place null replacement for the emitter slots, which are read up to
                    // index 14.
                    for (int i = 0; i < emit.Length; i++)
                        if (string.IsNullOrEmpty(emit[i])) emit[i] = "";

                    // dest feeds the dest, retirada, entrega, exporta and compra groups. It is
                    // read up to index 55, so it must have at least 56 slots.
                    for (int i = 0; i < dest.Length; i++)
                        if (string.IsNullOrEmpty(dest[i])) dest[i] = "";

                    // total is read up to index 64 by the totals group, so it needs at least 65
                    // slots. A shorter array raises IndexOutOfRangeException inside the writing
                    // block.
                    for (int i = 0; i < total.Length; i++)
                        if (string.IsNullOrEmpty(total[i])) total[i] = "";

                    // transp is read up to index 27, so at least 28 slots are required.
                    for (int i = 0; i < transp.Length; i++)
                        if (string.IsNullOrEmpty(transp[i])) transp[i] = "";

                    // cobr is read up to index 6; indexes 3 to 5 hold semicolon lists.
                    for (int i = 0; i < cobr.Length; i++)
                        if (string.IsNullOrEmpty(cobr[i])) cobr[i] = "";

                    // infAdic is read up to index 6. Indexes 2 to 4 are trimmed later with no null
                    // check, so this replacement has to run first.
                    for (int i = 0; i < infAdic.Length; i++)
                        if (string.IsNullOrEmpty(infAdic[i])) infAdic[i] = "";

                    // Only autXML[0] is read later, and it holds a semicolon list of documents.
                    for (int i = 0; i < autXML.Length; i++)
                        if (string.IsNullOrEmpty(autXML[i])) autXML[i] = "";

                    // pag is read up to index 8. Its list slots are split even when pag[0] is
                    // empty, so none of them may be null.
                    for (int i = 0; i < pag.Length; i++)
                        if (string.IsNullOrEmpty(pag[i])) pag[i] = "";

                    // detProd has one row per item and one column per field; GetLength(0) counts
                    // rows and GetLength(1) counts columns. Columns up to 269 are read, so each
                    // row needs at least 270 columns.
                    for (int i = 0; i < detProd.GetLength(0); i++)
                    {
                        for (int j = 0; j < detProd.GetLength(1); j++)
                            if (string.IsNullOrEmpty(detProd[i, j])) detProd[i, j] = "";
                    }

                    // Stays false unless the AtivaTrace registry value is exactly "1". It only
                    // controls the message box showing the technical contact CNPJ near the end.
                    bool TraceAtivo = false;
                    // Holds the return value: "NFe" plus the access key on success, with any
                    // writing error message appended after it.
                    String sRetorno = "";
                    // The key path comes from chvprm and is opened writable. If the subkey does
                    // not exist, OpenSubKey returns null and the next GetValue call throws
                    // NullReferenceException, which the outer catch handles.
                    key = Registry.CurrentUser.OpenSubKey(chvprm, true);
                    // The access key is built from the state code of the UnidadeFederada registry
                    // value, ide[7], the registry CNPJ, and ide[4], ide[5], ide[6], ide[11] and
                    // ide[1] converted to integers. The same slots fill dhEmi, mod, serie, nNF,
                    // tpEmis and cNF below. An empty or non-numeric slot makes Convert.ToInt32
                    // throw before the file is opened.
                    sRetorno = "NFe" + ChaveAcessoNFe(nfec.util.CodUFIBGE(key.GetValue("UnidadeFederada").ToString()).ToString(),
                            ide[7], key.GetValue("CNPJ").ToString(), Convert.ToInt32(ide[4]), Convert.ToInt32(ide[5]),
                            Convert.ToInt32(ide[6]), Convert.ToInt32(ide[11]), Convert.ToInt32(ide[1]));

                    // An empty PathPrincipal falls back to the application's startup folder. For
                    // example, PathPrincipal "D:\Base" gives D:\Base\nfce\arquivos\ followed by
                    // NFe, the access key and ".xml". The same NFe string becomes the infNFe Id,
                    // so the file name, the Id and the return value match.
                    String arquivo = (key.GetValue("PathPrincipal").ToString() == "" ? System.Windows.Forms.Application.StartupPath : key.GetValue("PathPrincipal").ToString()) + @"\nfce\arquivos\" + sRetorno + ".xml";

                    //Verificar se o Trace está ativo.
                    try
                    {
                        // A missing AtivaTrace value makes GetValue return null and ToString
                        // throw. The empty catch keeps TraceAtivo false in that case.
                        TraceAtivo = (key.GetValue("AtivaTrace").ToString() == "1");
                    }
                    catch { }

                    // With append set to false, an existing file with the same name is
                    // overwritten. The writer is created outside the inner try, so a failure here
                    // goes to the outer catch, and the finally attached to the inner try never
                    // runs.
                    System.IO.StreamWriter arqXML = new System.IO.StreamWriter(arquivo, false);

                    // Everything from here to the closing NFe tag is written with WriteLine in
                    // document order. Moving a call moves its element in the output; the leading
                    // tabs and spaces only change layout.
                    try
                    {
                        // A StreamWriter built from a path uses UTF-8 without a byte order mark,
                        // which matches this declaration.
                        arqXML.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                        // The root element carries the namespace. The infNFe element opened next
                        // is the one later named to AssinarArquivoXML.
                        arqXML.WriteLine("<NFe xmlns =\"http://www.portalfiscal.inf.br/nfe\" >");
                        // The versao attribute uses ?., so a missing VerProc value writes an empty
                        // attribute here. Later comparisons against "3.10" and "4.00" call
                        // ToString directly, so a missing value there throws into the inner catch.
                        arqXML.WriteLine("<infNFe Id=\"" + sRetorno + "\" versao=\"" + key.GetValue("VerProc")?.ToString() + "\">");

                        arqXML.WriteLine("\t\t<ide>");
                        // The state code is written again from the UnidadeFederada registry value
                        // rather than from ide. cNF below pads ide[1] with D8: "4521" becomes
                        // "00004521", and longer numbers are written in full because D8 only pads.
                        arqXML.WriteLine("\t\t    <cUF>" + nfec.util.CodUFIBGE(key.GetValue("UnidadeFederada").ToString()) + "</cUF>");
                        // cNF is the code of the access key, padded to its 8 digits.
                        arqXML.WriteLine("\t\t\t<cNF>" + String.Format("{0:D8}", Convert.ToInt32(ide[1])) + "</cNF>");
                        // natOp and xJust pass through nfec.util.LimpaTexto. The other ide slots
                        // in this group are written as given, except that serie and nNF are
                        // trimmed.
                        arqXML.WriteLine("\t\t\t<natOp>" + nfec.util.LimpaTexto(ide[2]) + "</natOp>");

                        //Indica Pagamento
                        if (ide[3] != "" && key.GetValue("VerProc").ToString() == "3.10") arqXML.WriteLine("\t\t\t<indPag>" + ide[3] + "</indPag>");

                        // serie and nNF are trimmed before writing, while mod is written exactly
                        // as passed.
                        arqXML.WriteLine("\t\t\t<mod>" + ide[4] + "</mod>");
                        arqXML.WriteLine("\t\t\t<serie>" + ide[5].Trim() + "</serie>");
                        arqXML.WriteLine("\t\t\t<nNF>" + ide[6].Trim() + "</nNF>");

                        //Conforme nota tecnica Nº 2.00. Emissão de NF-e com data e hora no passado
                        arqXML.WriteLine("\t\t\t<dhEmi>" + ide[7] + "</dhEmi>");

                        // dhSaiEnt is optional and is omitted when ide[8] is empty.
                        if (ide[8] != "") arqXML.WriteLine("\t\t\t<dhSaiEnt>" + ide[8] + "</dhSaiEnt>");
                        arqXML.WriteLine("\t\t\t<tpNF>" + ide[9] + "</tpNF>");
                        // idDest comes from ide[25] and cMunFG from ide[10]. The ide slots are not
                        // in tag order, so the index map has to be read from these lines.
                        arqXML.WriteLine("\t\t\t<idDest>" + ide[25] + "</idDest>");
                        arqXML.WriteLine("\t\t\t<cMunFG>" + ide[10] + "</cMunFG>");
                        // cMunFGIBS is written, directly after cMunFG, only when ide[40] is set.
                        if (!string.IsNullOrEmpty(ide[40])) arqXML.WriteLine("            <cMunFGIBS>" + ide[40] + "</cMunFGIBS>");
                        
                        // tpAmb is read once and reused. It is written here, and when it is "2" it
                        // replaces the recipient's name in the dest group.
                        string tpAmb = key.GetValue("Ambiente").ToString();

                        // tpImp comes from the TipoDanfe registry value, not from ide.
                        arqXML.WriteLine("\t\t\t<tpImp>" + key.GetValue("TipoDanfe").ToString() + "</tpImp>");
                        arqXML.WriteLine("\t\t\t<tpEmis>" + ide[11] + "</tpEmis>");
                        // cDV is the character at index 46 of sRetorno. The "NFe" prefix takes
                        // indexes 0 to 2, so index 46 is the 44th character of the access key: its
                        // last one when ChaveAcessoNFe returns 44 characters. A shorter key throws
                        // here into the inner catch.
                        arqXML.WriteLine("\t\t\t<cDV>" + sRetorno[46] + "</cDV>");
                        arqXML.WriteLine("\t\t\t<tpAmb>" + tpAmb + "</tpAmb>");
                        // finNFe from ide[12] also decides, for each item, whether impostoDevol is
                        // written; only the value "4" enables it.
                        arqXML.WriteLine("\t\t\t<finNFe>" + ide[12] + "</finNFe>");
                        // The debit and credit type tags are independent: either, both or neither
                        // may be written.
                        if (!string.IsNullOrEmpty(ide[41])) arqXML.WriteLine("            <tpNFDebito>" + ide[41] + "</tpNFDebito>");
                        if (!string.IsNullOrEmpty(ide[42])) arqXML.WriteLine("            <tpNFCredito>" + ide[42] + "</tpNFCredito>");
                        // indFinal comes from ide[14] and indPres from ide[26]; both are written
                        // even when empty.
                        arqXML.WriteLine("\t\t\t<indFinal>" + ide[14] + "</indFinal>");
                        arqXML.WriteLine("\t\t\t<indPres>" + ide[26] + "</indPres>");
                        // procEmi is fixed at 0. verProc comes from ide[27] and is separate from
                        // the VerProc registry value used for the versao attribute.
                        arqXML.WriteLine("\t\t\t<procEmi>0</procEmi>");
                        arqXML.WriteLine("          <verProc>" + ide[27] + "</verProc>");
                        // dhCont and xJust are written only when their slots are non-empty; xJust
                        // is trimmed before LimpaTexto.
                        if ((ide[15] != "")) arqXML.WriteLine("      <dhCont>" + ide[15] + "</dhCont>");
                        if ((ide[16] != "")) arqXML.WriteLine("      <xJust>" + nfec.util.LimpaTexto(ide[16].Trim()) + "</xJust>");

                        // Only one kind of referenced document is written, chosen in this order:
                        // ide[24] (refNF), then ide[35] (refNFP), then ide[13] (refNFe or refECF).
                        // If ide[24] and ide[13] are both set, the ide[13] references are ignored.
                        if (!string.IsNullOrEmpty(ide[13]) || !string.IsNullOrEmpty(ide[24]) || !string.IsNullOrEmpty(ide[35]))
                        {

                            if (!string.IsNullOrEmpty(ide[24]))
                            {
                                // The refNF fields arrive as parallel semicolon lists in ide[19]
                                // to ide[24], matched by position. The count comes from ide[24],
                                // and every other list needs at least as many entries, or indexing
                                // throws into the inner catch. For example, ide[24] = "10;11" with
                                // two entries in each of ide[19] to ide[23] gives two NFref
                                // blocks.
                                string[] ufrefnfe = ide[19].Split(Convert.ToChar(";"));
                                string[] AAMMrefnfe = ide[20].Split(Convert.ToChar(";"));
                                string[] cNPJrefnfe = ide[21].Split(Convert.ToChar(";"));
                                string[] modNFRef = ide[22].Split(Convert.ToChar(";"));
                                string[] SERIERefNF = ide[23].Split(Convert.ToChar(";"));
                                string[] nNFNFRef = ide[24].Split(Convert.ToChar(";"));

                                // Each entry gets its own NFref wrapper, so N numbers produce N
                                // separate NFref elements rather than one NFref holding N refNF.
                                for (int i = 0; i < nNFNFRef.Length; i++)
                                {
                                    arqXML.WriteLine("<NFref>");
                                    arqXML.WriteLine("      <refNF>");
                                    // Entries are written unformatted; cUF, AAMM, CNPJ, mod, serie
                                    // and nNF each come from their own list at the same position.
                                    arqXML.WriteLine("       <cUF>" + ufrefnfe[i] + "</cUF>");
                                    arqXML.WriteLine("       <AAMM>" + AAMMrefnfe[i] + "</AAMM>");
                                    arqXML.WriteLine("       <CNPJ>" + cNPJrefnfe[i] + "</CNPJ>");
                                    arqXML.WriteLine("       <mod>" + modNFRef[i] + "</mod>");
                                    arqXML.WriteLine("       <serie>" + SERIERefNF[i] + "</serie>");
                                    arqXML.WriteLine("       <nNF>" + nNFNFRef[i] + "</nNF>");
                                    arqXML.WriteLine("      </refNF>");
                                    arqXML.WriteLine("</NFref>");
                                }
                            }
                            else if (!string.IsNullOrEmpty(ide[35]))
                            {
                                // Producer references use nine parallel lists in ide[28] to
                                // ide[36]. The count comes from the number list in ide[35], so
                                // every other list must have at least that many entries.
                                string[] cUFOrigem = ide[28].Split(Convert.ToChar(";"));
                                string[] AAMMOrigem = ide[29].Split(Convert.ToChar(";"));
                                string[] CNPJOrigem = ide[30].Split(Convert.ToChar(";"));
                                string[] CPFOrigem = ide[31].Split(Convert.ToChar(";"));
                                string[] IEOrigem = ide[32].Split(Convert.ToChar(";"));
                                string[] modOrigem = ide[33].Split(Convert.ToChar(";"));
                                string[] serieOrigem = ide[34].Split(Convert.ToChar(";"));
                                string[] nNFOrigem = ide[35].Split(Convert.ToChar(";"));
                                string[] refCTeOrigem = ide[36].Split(Convert.ToChar(";"));

                                for (int i = 0; i < nNFOrigem.Length; i++)
                                {
                                    arqXML.WriteLine("<NFref>");
                                    arqXML.WriteLine("      <refNFP>");
                                    arqXML.WriteLine("        <cUF>" + cUFOrigem[i] + "</cUF>");
                                    arqXML.WriteLine("        <AAMM>" + AAMMOrigem[i] + "</AAMM>");
                                    // CNPJ and CPF are each optional per entry, and refCTe is
                                    // written only when its entry is non-empty. cUF, AAMM, IE,
                                    // mod, serie and nNF are written for every entry.
                                    if (!string.IsNullOrEmpty(CNPJOrigem[i])) arqXML.WriteLine("        <CNPJ>" + CNPJOrigem[i] + "</CNPJ>");
                                    if (!string.IsNullOrEmpty(CPFOrigem[i])) arqXML.WriteLine("        <CPF>" + CPFOrigem[i] + "</CPF>");
                                    arqXML.WriteLine("        <IE>" + IEOrigem[i] + "</IE>");
                                    arqXML.WriteLine("        <mod>" + modOrigem[i] + "</mod>");
                                    arqXML.WriteLine("        <serie>" + serieOrigem[i] + "</serie>");
                                    arqXML.WriteLine("        <nNF>" + nNFOrigem[i] + "</nNF>");
                                    if (!string.IsNullOrEmpty(refCTeOrigem[i])) arqXML.WriteLine("        <refCTe>" + refCTeOrigem[i] + "</refCTe>");
                                    arqXML.WriteLine("      </refNFP>");
                                    arqXML.WriteLine("</NFref>");
                                }
                            }
                            else if (!string.IsNullOrEmpty(ide[13]))
                            {
                                // ide[13] is a semicolon list, and each entry is classified by its
                                // length.
                                string[] numNFRef = ide[13].Split(Convert.ToChar(";"));
                                for (int i = 0; i < numNFRef.Length; i++)
                                {
                                    // An entry longer than 40 characters is written as a refNFe
                                    // key; an entry of 40 characters or fewer is treated as a
                                    // coupon number. For example, a 44-digit entry becomes refNFe,
                                    // while "123" becomes refECF using the entries at the same
                                    // position in ide[17] and ide[18]. A mixed list produces both
                                    // kinds, in input order.
                                    if (numNFRef[i].Length > 40)
                                    {
                                        arqXML.WriteLine("<NFref>");
                                        // The key entry is written as given, without trimming,
                                        // while the refECF fields are trimmed.
                                        arqXML.WriteLine("       <refNFe>" + numNFRef[i] + "</refNFe>");
                                        arqXML.WriteLine("</NFref>");
                                    }
                                    else
                                    {
                                        // ide[17] and ide[18] are split again for every short
                                        // entry and indexed with the position i from ide[13].
                                        // Their entries must therefore line up with the positions
                                        // in ide[13], even where those positions hold keys.
                                        string[] modRef = ide[17].Split(Convert.ToChar(";"));
                                        string[] ECFRef = ide[18].Split(Convert.ToChar(";"));
                                        arqXML.WriteLine("<NFref>");
                                        arqXML.WriteLine("      <refECF>");
                                        arqXML.WriteLine("        <mod>" + modRef[i].Trim() + "</mod>");
                                        arqXML.WriteLine("        <nECF>" + ECFRef[i].Trim() + "</nECF>");
                                        arqXML.WriteLine("        <nCOO>" + numNFRef[i].Trim() + "</nCOO>");
                                        arqXML.WriteLine("      </refECF>");
                                        arqXML.WriteLine("</NFref>");
                                    }
                                }
                            }
                        }
                        // gPagAntecipado does not depend on the reference choice above. It is one
                        // wrapper holding one refNFe per semicolon entry of ide[43]. This is the
                        // highest ide index read, so ide needs at least 44 slots.
                        if (!string.IsNullOrEmpty(ide[43]))
                        {
                            string[] chPagAntecipado = ide[43].Split(Convert.ToChar(";"));
                            arqXML.WriteLine("            <gPagAntecipado>");
                            for (int i = 0; i < chPagAntecipado.Length; i++)
                            {
                                arqXML.WriteLine("                <refNFe>" + chPagAntecipado[i] + "</refNFe>");
                            }
                            arqXML.WriteLine("            </gPagAntecipado>");

                        }

                        // ide closes here; anything added to the ide group must be written above
                        // this line.
                        arqXML.WriteLine("\t\t</ide>");

                        //EMITENTE
                        arqXML.WriteLine("\t\t<emit>");
                        // The emitter document comes from the CNPJ registry value, the same value
                        // that fed the access key, here passed through LimpaTexto. More than 11
                        // characters writes CNPJ, otherwise CPF: 14 characters give CNPJ, 11 give
                        // CPF. The same length rule is repeated for the recipient, pickup,
                        // delivery, autXML, carrier and technical contact.
                        string CNPJ = nfec.util.LimpaTexto(key.GetValue("CNPJ").ToString());
                        //CNPJ nao existe para emitente sem nota
                        if (CNPJ.Length > 11)
                            arqXML.WriteLine("          <CNPJ>" + CNPJ + "</CNPJ>");
                        else
                            arqXML.WriteLine("          <CPF>" + CNPJ + "</CPF>");


                        // The name, street, district and city pass through LimpaTexto and then
                        // CortaTexto with 60. xFant instead goes through CortaTexto and
                        // SecurityElement.Escape, which replaces &, <, >, quote and apostrophe
                        // with XML entities.
                        arqXML.WriteLine("\t\t\t<xNome>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(emit[0]), 60) + "</xNome>");
                        arqXML.WriteLine("\t\t\t<xFant>" + SecurityElement.Escape(nfec.util.CortaTexto((emit[1]), 60)) + "</xFant>");
                        arqXML.WriteLine("\t\t\t\t<enderEmit>");
                        arqXML.WriteLine("\t\t\t\t\t<xLgr>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(emit[2]), 60) + "</xLgr>");
                        // An empty street number is written as 0 rather than omitted. The dest,
                        // retirada and entrega groups use the same default.
                        if (emit[3] == "") arqXML.WriteLine("\t\t\t\t\t<nro>0</nro>"); else arqXML.WriteLine("\t\t\t\t\t<nro>" + emit[3] + "</nro>");
                        // xCpl is optional; it is escaped but not cut to a length.
                        if (emit[4] != "") arqXML.WriteLine("\t\t\t\t\t<xCpl>" + SecurityElement.Escape(emit[4]) + "</xCpl>");
                        arqXML.WriteLine("\t\t\t\t\t<xBairro>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(emit[5]), 60) + "</xBairro>");
                        arqXML.WriteLine("\t\t\t\t\t<cMun>" + emit[6] + "</cMun>");
                        arqXML.WriteLine("\t\t\t\t\t<xMun>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(emit[7]), 60) + "</xMun>");
                        // UF comes from the UnidadeFederada registry value, the same source as
                        // cUF, so the emitter's state and the state code come from one setting.
                        arqXML.WriteLine("\t\t\t\t\t<UF>" + key.GetValue("UnidadeFederada")?.ToString() + "</UF>");
                        // CEP has its spaces removed after LimpaTexto and is then trimmed. It is
                        // written even when emit[8] is empty.
                        arqXML.WriteLine("\t\t\t\t\t<CEP>" + nfec.util.LimpaTexto(emit[8]).Replace(" ", "").Trim() + "</CEP>");
                        // The emitter country is written as the fixed pair shown, not taken from
                        // emit.
                        arqXML.WriteLine("\t\t\t\t\t<cPais>1058</cPais>");
                        arqXML.WriteLine("\t\t\t\t\t<xPais>BRASIL</xPais>");
                        // fone is written only when emit[9] is non-empty. It goes through
                        // LimpaTexto, then CortaTextoEsquerda with 12, then space removal.
                        if (emit[9] != "") arqXML.WriteLine("\t\t\t\t\t<fone>" + nfec.util.CortaTextoEsquerda(nfec.util.LimpaTexto(emit[9]), 12).Replace(" ", "") + "</fone>");
                        arqXML.WriteLine("\t\t\t\t</enderEmit>");
                        // IE is written on every run, as an empty element when emit[10] is empty.
                        arqXML.WriteLine("\t\t\t<IE>" + nfec.util.LimpaTexto(emit[10]).Replace(" ", "") + "</IE>");

                        //Inscricao Estadual do substituto tributario
                        if (emit[13] != "") arqXML.WriteLine("\t\t\t<IEST>" + nfec.util.LimpaTexto(emit[13]) + "</IEST>");

                        // IM is written only when emit[11] is set, and CNAE only inside that
                        // branch, so a CNAE given without an IM is not written.
                        if (emit[11] != "")
                        {
                            arqXML.WriteLine("\t\t\t<IM>" + nfec.util.LimpaTexto(emit[11]).Replace(" ", "") + "</IM>");
                            if (emit[12] != "") arqXML.WriteLine("\t\t\t<CNAE>" + nfec.util.LimpaTexto(emit[12]).Replace(" ", "") + "</CNAE>");
                        }

                        // CRT from emit[14] closes the emitter group, so emit needs at least 15
                        // slots.
                        arqXML.WriteLine("\t\t\t<CRT>" + nfec.util.LimpaTexto(emit[14]) + "</CRT>");
                        arqXML.WriteLine("\t\t</emit>");

                        // DESTINATARIO
                        if (dest[0] != string.Empty || dest[38] != "")
                        {
                            // The dest group is written when dest[0] or dest[38] is non-empty;
                            // when both are empty the whole group is skipped.
                            arqXML.WriteLine("\t\t<dest>");

                            // A UF of "EX", in any letter case, switches identification to
                            // idEstrangeiro from dest[38]. Otherwise dest[0], after LimpaTexto, is
                            // written as CNPJ or CPF by the 11-character rule.
                            if (dest[8].ToUpper() == "EX")
                            {
                                arqXML.WriteLine("          <idEstrangeiro>" + (string.IsNullOrEmpty(dest[38]) ? "" : dest[38]) + "</idEstrangeiro>");
                            }
                            else
                            {
                                if (nfec.util.LimpaTexto(dest[0]).Length > 11)
                                    arqXML.WriteLine("          <CNPJ>" + nfec.util.LimpaTexto(dest[0]) + "</CNPJ>");
                                else
                                    arqXML.WriteLine("          <CPF>" + nfec.util.LimpaTexto(dest[0]) + "</CPF>");
                            }
                            
                            // When tpAmb is "2", dest[1] is ignored and the fixed text is written
                            // as the name.
                            if (tpAmb == "2") arqXML.WriteLine("\t\t\t<xNome>NF-E EMITIDA EM AMBIENTE DE HOMOLOGACAO - SEM VALOR FISCAL</xNome>"); else arqXML.WriteLine("\t\t\t<xNome>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[1]), 60) + "</xNome>");


                            arqXML.WriteLine("\t\t\t\t<enderDest>");
                            // Street, complement, district and name pass through LimpaTexto and
                            // are cut to 60, as for the emitter.
                            arqXML.WriteLine("\t\t\t\t\t<xLgr>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[2]), 60) + "</xLgr>");
                            // The number defaults to 0, as for the emitter.
                            if (dest[3] == "") arqXML.WriteLine("\t\t\t\t\t<nro>0</nro>"); else arqXML.WriteLine("\t\t\t\t\t<nro>" + dest[3] + "</nro>");
                            // xCpl is written only when dest[4] has non-space text.
                            if (dest[4].Trim() != string.Empty) arqXML.WriteLine("\t\t\t\t\t<xCpl>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[4]), 60) + "</xCpl>");
                            arqXML.WriteLine("\t\t\t\t\t<xBairro>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[5]), 60) + "</xBairro>");
                            arqXML.WriteLine("\t\t\t\t\t<cMun>" + dest[6] + "</cMun>");
                            // xMun, UF, cPais and xPais are written as given from dest[7],
                            // dest[8], dest[10] and dest[11], with no cleanup or cutting. Unlike
                            // the emitter, the country comes from the input.
                            arqXML.WriteLine("\t\t\t\t\t<xMun>" + dest[7] + "</xMun>");
                            arqXML.WriteLine("\t\t\t\t\t<UF>" + dest[8] + "</UF>");
                            // CEP is optional for the recipient, while the emitter writes one on
                            // every run.
                            if (dest[9] != "") arqXML.WriteLine("\t\t\t\t\t<CEP>" + nfec.util.LimpaTexto(dest[9]).Trim().Replace(" ", "") + "</CEP>");
                            arqXML.WriteLine("\t\t\t\t\t<cPais>" + dest[10] + "</cPais>");
                            arqXML.WriteLine("\t\t\t\t\t<xPais>" + dest[11] + "</xPais>");
                            // The phone is written when LimpaTexto applied to dest[12] returns a
                            // non-empty string. It is then passed through CortaTextoEsquerda with
                            // 12 and has its spaces removed.
                            if (nfec.util.LimpaTexto(dest[12]) != "") arqXML.WriteLine("\t\t\t\t\t<fone>" + nfec.util.CortaTextoEsquerda(nfec.util.LimpaTexto(dest[12]), 12).Replace(" ", "") + "</fone>");
                            arqXML.WriteLine("\t\t\t\t</enderDest>");
                            // indIEDest from dest[37] comes after enderDest and also controls the
                            // IE test below.
                            arqXML.WriteLine("\t\t\t\t\t<indIEDest>" + dest[37] + "</indIEDest>");
                            //Conforme nota técnica 2013/003 a tag é opcional. 
                            //Remessa de venda simbolica para PA - Estado Pará alterou a nota técnica. Necessário ignorar a tag destinatário caso seja não contribuinte externo.
                            if (!string.IsNullOrEmpty(dest[13]) && (dest[37] != "2") || (!string.IsNullOrEmpty(dest[13]) && dest[37] == "9"))
                            {
                                // Taken together, the two clauses write IE whenever dest[13] has
                                // text and dest[37] is not "2". For example, "1" or "9" writes IE,
                                // and "2" drops it.
                                arqXML.WriteLine("\t\t\t<IE>" + dest[13] + "</IE>");
                            }
                            // ISUF has its spaces removed, IM from dest[40] passes through
                            // LimpaTexto, and email is cut to 60 characters.
                            if (!string.IsNullOrEmpty(dest[14])) arqXML.WriteLine("\t\t\t<ISUF>" + dest[14].Replace(" ", "") + "</ISUF>");
                            if (!string.IsNullOrEmpty(dest[40])) arqXML.WriteLine("          <IM>" + nfec.util.LimpaTexto(dest[40]) + "</IM>");
                            if (!string.IsNullOrEmpty(dest[20])) arqXML.WriteLine("\t\t\t<email>" + nfec.util.CortaTexto(dest[20], 60) + "</email>");
                            arqXML.WriteLine("\t\t</dest>");
                        }

                        //RETIRADA
                        if (!string.IsNullOrEmpty(dest[22]))
                        {
                            // The pickup group appears only when the street in dest[22] is set.
                            // Its document is dest[21], the address parts are dest[23] to
                            // dest[28], and the optional name, CEP, country code, country name,
                            // phone, email and IE come from dest[42] to dest[48].
                            arqXML.WriteLine("\t\t<retirada>");
                            // The same 11-character rule as for the emitter, applied to dest[21]
                            // after LimpaTexto.
                            if (nfec.util.LimpaTexto(dest[21]).Length > 11)
                                arqXML.WriteLine("\t\t\t<CNPJ>" + nfec.util.LimpaTexto(dest[21]) + "</CNPJ>");
                            else
                                arqXML.WriteLine("\t\t\t<CPF>" + nfec.util.LimpaTexto(dest[21]) + "</CPF>");

                            if (!string.IsNullOrEmpty(dest[42])) arqXML.WriteLine("\t\t\t\t\t<xNome>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[42]), 60) + "</xNome>");
                            arqXML.WriteLine("\t\t\t\t\t<xLgr>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[22]), 60) + "</xLgr>");

                            // A pickup address without a street number gets "0".
                            if (string.IsNullOrEmpty(dest[23])) arqXML.WriteLine("\t\t\t\t\t<nro>0</nro>"); else arqXML.WriteLine("\t\t\t\t\t<nro>" + dest[23] + "</nro>");
                            if (!string.IsNullOrEmpty(dest[24])) arqXML.WriteLine("\t\t\t\t\t<xCpl>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[24]), 60) + "</xCpl>");
                            arqXML.WriteLine("\t\t\t\t\t<xBairro>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[25]), 60) + "</xBairro>");
                            // The municipality code, municipality name and UF are written
                            // unconditionally and unformatted.
                            arqXML.WriteLine("\t\t\t\t\t<cMun>" + dest[26] + "</cMun>");
                            arqXML.WriteLine("\t\t\t\t\t<xMun>" + dest[27] + "</xMun>");
                            arqXML.WriteLine("\t\t\t\t\t<UF>" + dest[28] + "</UF>");
                            // Each optional trailing field is omitted when its slot is empty, so
                            // only the street triggers the group and the rest may be left blank.
                            if (!string.IsNullOrEmpty(dest[43])) arqXML.WriteLine("\t\t\t\t\t<CEP>" + nfec.util.LimpaTexto(dest[43]) + "</CEP>");
                            if (!string.IsNullOrEmpty(dest[44])) arqXML.WriteLine("\t\t\t\t\t<cPais>" + dest[44] + "</cPais>");
                            if (!string.IsNullOrEmpty(dest[45])) arqXML.WriteLine("\t\t\t\t\t<xPais>" + dest[45] + "</xPais>");
                            if (!string.IsNullOrEmpty(dest[46])) arqXML.WriteLine("\t\t\t\t\t<fone>" + nfec.util.LimpaTexto(dest[46]) + "</fone>");
                            if (!string.IsNullOrEmpty(dest[47])) arqXML.WriteLine("\t\t\t\t\t<email>" + dest[47].Trim() + "</email>");
                            if (!string.IsNullOrEmpty(dest[48])) arqXML.WriteLine("\t\t\t\t\t<IE>" + nfec.util.LimpaTexto(dest[48]) + "</IE>");

                            arqXML.WriteLine("\t\t</retirada>");
                        }

                        //ENTREGA
                        if (!string.IsNullOrEmpty(dest[30]))
                        {
                            // Delivery mirrors the pickup group with shifted slots: document
                            // dest[29], street dest[30] (the trigger), number through UF in
                            // dest[31] to dest[36], and the optional trailing fields in dest[49]
                            // to dest[55]. dest[55] is the highest dest index read.
                            arqXML.WriteLine("\t\t<entrega>");
                            // Same CNPJ or CPF choice by cleaned length, applied to dest[29].
                            if (nfec.util.LimpaTexto(dest[29]).Length > 11)
                                arqXML.WriteLine("\t\t\t<CNPJ>" + nfec.util.LimpaTexto(dest[29]) + "</CNPJ>");
                            else
                                arqXML.WriteLine("\t\t\t<CPF>" + nfec.util.LimpaTexto(dest[29]) + "</CPF>");

                            if (!string.IsNullOrEmpty(dest[49])) arqXML.WriteLine("\t\t\t\t\t<xNome>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[49]), 60) + "</xNome>");
                            arqXML.WriteLine("\t\t\t\t\t<xLgr>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[30]), 60) + "</xLgr>");

                            // A missing number defaults to 0 here as well.
                            if (string.IsNullOrEmpty(dest[31])) arqXML.WriteLine("\t\t\t\t\t<nro>0</nro>"); else arqXML.WriteLine("\t\t\t\t\t<nro>" + dest[31] + "</nro>");
                            if (!string.IsNullOrEmpty(dest[32])) arqXML.WriteLine("\t\t\t\t\t<xCpl>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[32]), 60) + "</xCpl>");
                            arqXML.WriteLine("\t\t\t\t\t<xBairro>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[33]), 60) + "</xBairro>");
                            arqXML.WriteLine("\t\t\t\t\t<cMun>" + dest[34] + "</cMun>");
                            arqXML.WriteLine("\t\t\t\t\t<xMun>" + dest[35] + "</xMun>");
                            arqXML.WriteLine("\t\t\t\t\t<UF>" + dest[36] + "</UF>");
                            if (!string.IsNullOrEmpty(dest[50])) arqXML.WriteLine("\t\t\t\t\t<CEP>" + nfec.util.LimpaTexto(dest[50]) + "</CEP>");
                            if (!string.IsNullOrEmpty(dest[51])) arqXML.WriteLine("\t\t\t\t\t<cPais>" + dest[51] + "</cPais>");
                            if (!string.IsNullOrEmpty(dest[52])) arqXML.WriteLine("\t\t\t\t\t<xPais>" + dest[52] + "</xPais>");
                            if (!string.IsNullOrEmpty(dest[53])) arqXML.WriteLine("\t\t\t\t\t<fone>" + nfec.util.LimpaTexto(dest[53]) + "</fone>");
                            if (!string.IsNullOrEmpty(dest[54])) arqXML.WriteLine("\t\t\t\t\t<email>" + dest[54].Trim() + "</email>");
                            if (!string.IsNullOrEmpty(dest[55])) arqXML.WriteLine("\t\t\t\t\t<IE>" + nfec.util.LimpaTexto(dest[55]) + "</IE>");
                            arqXML.WriteLine("\t\t</entrega>");
                        }
                        // Each semicolon entry of autXML[0] becomes its own autXML element,
                        // classified as CNPJ or CPF by its length after LimpaTexto. For example, a
                        // 14-digit entry followed by an 11-digit entry gives one CNPJ element and
                        // then one CPF element.
                        if (!string.IsNullOrEmpty(autXML[0]))
                        {
                            string[] cpfautxml = autXML[0].Split(Convert.ToChar(";"));
                            for (int i = 0; i < cpfautxml.Length; i++)
                            {
                                arqXML.WriteLine("\t\t<autXML>");
                                if (nfec.util.LimpaTexto(cpfautxml[i]).Length > 11)
                                    arqXML.WriteLine("\t\t\t<CNPJ>" + nfec.util.LimpaTexto(cpfautxml[i]) + "</CNPJ>");
                                else
                                    arqXML.WriteLine("\t\t\t<CPF>" + nfec.util.LimpaTexto(cpfautxml[i]) + "</CPF>");
                                arqXML.WriteLine("\t\t</autXML>");
                            }
                        }

                        //ITENS PRODUTOS E IMPOSTOS
                        for (int iItem = 0; iItem < detProd.GetLength(0); iItem++)
                        {
                            // nItem is the row index plus one, so row 0 is item 1. Rows keep their
                            // input order, and an empty detProd produces no det elements.
                            arqXML.WriteLine("\t\t<det nItem=\"" + (iItem + 1).ToString() + "\">");

                            // Columns 0 to 16 map in order to cProd, cEAN, xProd, NCM, EXTIPI,
                            // CFOP, uCom, qCom, vUnCom, vProd, cEANTrib, uTrib, qTrib, vUnTrib,
                            // vFrete, vSeg and vDesc. Later tags use higher, scattered columns.
                            arqXML.WriteLine("\t\t\t<prod>");
                            // cProd is written exactly as given in column 0.
                            arqXML.WriteLine("\t\t\t\t<cProd>" + detProd[iItem, 0] + "</cProd>");

                            // A barcode is kept only if it has 8, 12, 13 or 14 characters. Any
                            // other length, including empty, writes an empty cEAN element: a
                            // 13-character code is written, and a 10-character one is blanked.
                            if (detProd[iItem, 1].Length == 8 || detProd[iItem, 1].Length == 12 || detProd[iItem, 1].Length == 13 || detProd[iItem, 1].Length == 14)
                                arqXML.WriteLine("\t\t\t\t<cEAN>" + detProd[iItem, 1] + "</cEAN>");
                            else
                                arqXML.WriteLine("\t\t\t\t<cEAN></cEAN>");
                            // The description is cut to 120 characters, trimmed, then escaped, so
                            // escaping can make the written text longer than the cut length.
                            arqXML.WriteLine("\t\t\t\t<xProd>" + SecurityElement.Escape(nfec.util.CortaTexto(detProd[iItem, 2], 120).Trim()) + "</xProd>");
                            // NCM is cut to 8 characters after LimpaTexto.
                            arqXML.WriteLine("\t\t\t\t<NCM>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(detProd[iItem, 3]), 8) + "</NCM>");
                            // Optional classification tags come from scattered columns: 109 NVE,
                            // 146 CEST, 186 indEscala, 187 CNPJFab, 188 cBenef, then 4 EXTIPI.
                            // Each is skipped when empty.
                            if (!string.IsNullOrEmpty(detProd[iItem, 109])) arqXML.WriteLine("\t\t\t\t<NVE>" + nfec.util.LimpaTexto(detProd[iItem, 109]) + "</NVE>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 146])) arqXML.WriteLine("\t\t\t\t<CEST>" + detProd[iItem, 146] + "</CEST>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 186])) arqXML.WriteLine("\t\t\t\t<indEscala>" + detProd[iItem, 186] + "</indEscala>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 187])) arqXML.WriteLine("\t\t\t\t<CNPJFab>" + detProd[iItem, 187] + "</CNPJFab>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 188])) arqXML.WriteLine("\t\t\t\t<cBenef>" + detProd[iItem, 188] + "</cBenef>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 4])) arqXML.WriteLine("\t\t\t\t<EXTIPI>" + detProd[iItem, 4] + "</EXTIPI>");
                            // CFOP is trimmed and is written for every item.
                            arqXML.WriteLine("\t\t\t\t<CFOP>" + detProd[iItem, 5].Trim() + "</CFOP>");

                            arqXML.WriteLine("\t\t\t\t<uCom>" + detProd[iItem, 6] + "</uCom>");
                            // FormataValor is given 4 for quantities, 10 for unit values and 2 for
                            // money amounts. The taxable quantity and unit value below use the
                            // same counts.
                            arqXML.WriteLine("\t\t\t\t<qCom>" + nfec.util.FormataValor(detProd[iItem, 7], 4) + "</qCom>");
                            arqXML.WriteLine("\t\t\t\t<vUnCom>" + nfec.util.FormataValor(detProd[iItem, 8], 10) + "</vUnCom>");
                            arqXML.WriteLine("\t\t\t\t<vProd>" + nfec.util.FormataValor(detProd[iItem, 9], 2) + "</vProd>");

                            // cEANTrib from column 10 follows the same 8, 12, 13 or 14 length rule
                            // as cEAN.
                            if (detProd[iItem, 10].Length == 8 || detProd[iItem, 10].Length == 12 || detProd[iItem, 10].Length == 13 || detProd[iItem, 10].Length == 14)
                                arqXML.WriteLine("\t\t\t\t<cEANTrib>" + detProd[iItem, 10] + "</cEANTrib>");
                            else
                                arqXML.WriteLine("\t\t\t\t<cEANTrib></cEANTrib>");
                            // uTrib is converted to upper case, while uCom is written as given.
                            arqXML.WriteLine("\t\t\t\t<uTrib>" + detProd[iItem, 11].ToUpper() + "</uTrib>");
                            // qTrib and vUnTrib use 4 and 10, like qCom and vUnCom.
                            arqXML.WriteLine("\t\t\t\t<qTrib>" + nfec.util.FormataValor(detProd[iItem, 12], 4) + "</qTrib>");
                            arqXML.WriteLine("\t\t\t\t<vUnTrib>" + nfec.util.FormataValor(detProd[iItem, 13], 10) + "</vUnTrib>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 14]))
                                if (Convert.ToDouble(detProd[iItem, 14]) > 0) arqXML.WriteLine("\t\t\t\t<vFrete>" + nfec.util.FormataValor(detProd[iItem, 14], 2) + "</vFrete>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 15]))
                                if (Convert.ToDouble(detProd[iItem, 15]) > 0) arqXML.WriteLine("\t\t\t\t<vSeg>" + nfec.util.FormataValor(detProd[iItem, 15], 2) + "</vSeg>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 16]))
                                if (Convert.ToDouble(detProd[iItem, 16]) > 0) arqXML.WriteLine("\t\t\t\t<vDesc>" + nfec.util.FormataValor(detProd[iItem, 16], 2) + "</vDesc>");

                            // vOutro comes from column 86, away from the other charges.
                            if (!string.IsNullOrEmpty(detProd[iItem, 86]))
                                if (Convert.ToDouble(detProd[iItem, 86]) > 0) arqXML.WriteLine("\t\t\t\t<vOutro>" + nfec.util.FormataValor(detProd[iItem, 86], 2) + "</vOutro>");

                            // indTot from column 76 is written for every item, even when empty.
                            arqXML.WriteLine("\t\t\t\t<indTot>" + detProd[iItem, 76] + "</indTot>");

                            // indBemMovelUsado from column 210 is optional.
                            if (!string.IsNullOrEmpty(detProd[iItem, 210])) arqXML.WriteLine("\t\t\t\t<indBemMovelUsado>" + detProd[iItem, 210] + "</indBemMovelUsado>");

                            //Importacao
                            if (!string.IsNullOrEmpty(detProd[iItem, 60]))
                            {
                                // The import group is triggered by column 60. It uses columns 60
                                // to 64 for the number, dates and clearance place, 107 for
                                // tpViaTransp and 108 for tpIntermedio.
                                arqXML.WriteLine("           <DI>");
                                // Dates and place names are written as given, without formatting.
                                arqXML.WriteLine("             <nDI>" + detProd[iItem, 60] + "</nDI>");
                                arqXML.WriteLine("             <dDI>" + detProd[iItem, 61] + "</dDI>");
                                arqXML.WriteLine("             <xLocDesemb>" + detProd[iItem, 62] + "</xLocDesemb>");
                                arqXML.WriteLine("             <UFDesemb>" + detProd[iItem, 63] + "</UFDesemb>");
                                arqXML.WriteLine("             <dDesemb>" + detProd[iItem, 64] + "</dDesemb>");
                                arqXML.WriteLine("             <tpViaTransp>" + detProd[iItem, 107] + "</tpViaTransp>");

                                //vAFRMM
                                if (detProd[iItem, 107] == "1")
                                {
                                    // vAFRMM, from column 133, is written only when column 107
                                    // equals "1".
                                    arqXML.WriteLine("             <vAFRMM>" + detProd[iItem, 133] + "</vAFRMM>");
                                }
                                arqXML.WriteLine("             <tpIntermedio>" + detProd[iItem, 108] + "</tpIntermedio>");
                                // CNPJ (column 135) and UFTerceiro (column 136) are written for
                                // every tpIntermedio other than "1", including an empty column
                                // 108.
                                if (detProd[iItem, 108] != "1")
                                {
                                    arqXML.WriteLine("             <CNPJ>" + detProd[iItem, 135] + "</CNPJ>");
                                    arqXML.WriteLine("             <UFTerceiro>" + detProd[iItem, 136] + "</UFTerceiro>");
                                }

                                // cExportador comes from column 65 and is written even when empty.
                                arqXML.WriteLine("             <cExportador>" + detProd[iItem, 65] + "</cExportador>");

                                // Addition data come as parallel semicolon lists in columns 66 to
                                // 69. The loop follows column 66, and the other three lists need
                                // at least as many entries as it has.
                                string[] nAddic = detProd[iItem, 66].Split(Convert.ToChar(";"));
                                string[] nSeq = detProd[iItem, 67].Split(Convert.ToChar(";"));
                                string[] cFab = detProd[iItem, 68].Split(Convert.ToChar(";"));
                                string[] vDesc = detProd[iItem, 69].Split(Convert.ToChar(";"));

                                // An empty entry in column 66 skips its position, but the position
                                // still counts, so the four lists stay aligned. vDescDI is omitted
                                // when its own entry is empty.
                                for (int iAddic = 0; iAddic < nAddic.Length; iAddic++)
                                    if (nAddic[iAddic] != "")
                                    {
                                        arqXML.WriteLine("             \t<adi>");
                                        arqXML.WriteLine("               <nAdicao>" + nAddic[iAddic] + "</nAdicao>");
                                        arqXML.WriteLine("               <nSeqAdic>" + nSeq[iAddic] + "</nSeqAdic>");
                                        arqXML.WriteLine("               <cFabricante>" + cFab[iAddic] + "</cFabricante>");
                                        if (vDesc[iAddic] != "") arqXML.WriteLine("               <vDescDI>" + vDesc[iAddic] + "</vDescDI>");
                                        arqXML.WriteLine("             \t</adi>");

                                    }
                                // The drawback block is inside this import branch, so it is
                                // written only for items that also have column 60 set, and before
                                // the DI closing tag.
                                if (!string.IsNullOrEmpty(detProd[iItem, 110]))
                                {
                                    arqXML.WriteLine("             \t<detExport>");
                                    arqXML.WriteLine("               <nDraw>" + detProd[iItem, 110] + "</nDraw>");
                                    // exportInd is nested when column 111 holds a key; nRE and
                                    // qExport come from columns 112 and 113.
                                    if (!string.IsNullOrEmpty(detProd[iItem, 111]))
                                    {
                                        arqXML.WriteLine("               <exportInd>");
                                        arqXML.WriteLine("                <nRE>" + detProd[iItem, 112] + "</nRE>");
                                        arqXML.WriteLine("                <chNFe>" + detProd[iItem, 111] + "</chNFe>");
                                        arqXML.WriteLine("                <qExport>" + detProd[iItem, 113] + "</qExport>");
                                        arqXML.WriteLine("               </exportInd>");
                                    }
                                    arqXML.WriteLine("             \t</detExport>");

                                }
                                arqXML.WriteLine("           </DI>");
                            }


                            // Order reference and FCI number come from columns 83, 84 and 105,
                            // each optional.
                            if (!string.IsNullOrEmpty(detProd[iItem, 83])) arqXML.WriteLine("            <xPed>" + detProd[iItem, 83] + "</xPed>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 84])) arqXML.WriteLine("            <nItemPed>" + detProd[iItem, 84] + "</nItemPed>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 105])) arqXML.WriteLine("             <nFCI>" + detProd[iItem, 105] + "</nFCI>");

                            // Batch tracking is written only when VerProc is "4.00" and column 71
                            // has lot numbers. Columns 71 to 74 are parallel semicolon lists
                            // giving one rastro per lot, counted from column 71.
                            if (key.GetValue("VerProc").ToString() == "4.00" && !string.IsNullOrEmpty(detProd[iItem, 71]))
                            { 
                                string[] nLote = detProd[iItem, 71].Split(';');
                                string[] qLote = detProd[iItem, 72].Split(';');
                                string[] dFab = detProd[iItem, 73].Split(';');
                                string[] dVal = detProd[iItem, 74].Split(';');
                                string[] cAgreg = detProd[iItem, 189].Split(';');

                                for (int iLote = 0; iLote < nLote.Length; iLote++)
                                { 
                                   arqXML.WriteLine("           <rastro>");
                                   arqXML.WriteLine("              <nLote>" + nLote[iLote] + "</nLote>");
                                   arqXML.WriteLine("              <qLote>" + qLote[iLote] + "</qLote>");
                                   arqXML.WriteLine("              <dFab>" + dFab[iLote] + "</dFab>");
                                   arqXML.WriteLine("              <dVal>" + dVal[iLote] + "</dVal>");
                                   // Column 189 may be shorter than the lot list, and the bounds
                                   // test skips cAgreg for lots without an entry. For example,
                                   // lots "A;B" with two entries in columns 72 to 74 and column
                                   // 189 = "X" give cAgreg only in the first rastro.
                                   if (iLote<= cAgreg.Length-1 && cAgreg[iLote]!=string.Empty)
                                     arqXML.WriteLine("              <cAgreg>" + cAgreg[iLote] + "</cAgreg>");
                                   arqXML.WriteLine("           </rastro>");
                                }
                            }
                            
                            //Medicamento vPMC
                            if (!string.IsNullOrEmpty(detProd[iItem, 75]))
                            {
                                // The medicine group reads the same lot columns 71 to 74 as
                                // rastro, plus columns 185, 205 and 75. The count follows column
                                // 185, so a single entry there produces one med element even when
                                // column 75 holds several prices.
                                string[] nLote = detProd[iItem, 71].Split(';');
                                string[] qLote = detProd[iItem, 72].Split(';');
                                string[] dFab = detProd[iItem, 73].Split(';');
                                string[] dVal = detProd[iItem, 74].Split(';');
                                string[] cProdANVISA = detProd[iItem, 185].Split(';');
                                string[] xMotivo = detProd[iItem, 205].Split(';');
                                string[] vPMC = detProd[iItem, 75].Split(';');
                                
                                // Every list from columns 71 to 75, 185 and 205 is indexed at
                                // position i, so each needs at least as many entries as column
                                // 185.
                                for (int i = 0; i < cProdANVISA.Length; i++)
                                {
                                    arqXML.WriteLine("           <med>");
                                    arqXML.WriteLine("            <cProdANVISA>" + cProdANVISA[i] + "</cProdANVISA>");
                                    arqXML.WriteLine("            <xMotivoIsencao>" + xMotivo[i] + "</xMotivoIsencao>");
                                    // Lot details inside med are written only when VerProc is
                                    // "3.10". Under "4.00", lot data appears only in rastro, and
                                    // med carries just the code, reason and price.
                                    if (!string.IsNullOrEmpty(nLote[i]) && key.GetValue("VerProc").ToString() == "3.10") arqXML.WriteLine("            <nLote>" + nLote[i] + "</nLote>");
                                    if (!string.IsNullOrEmpty(qLote[i]) && key.GetValue("VerProc").ToString() == "3.10") arqXML.WriteLine("            <qLote>" + qLote[i] + "</qLote>");
                                    if (!string.IsNullOrEmpty(dFab[i]) && key.GetValue("VerProc").ToString() == "3.10") arqXML.WriteLine("            <dFab>" + dFab[i] + "</dFab>");
                                    if (!string.IsNullOrEmpty(dVal[i]) && key.GetValue("VerProc").ToString() == "3.10") arqXML.WriteLine("            <dVal>" + dVal[i] + "</dVal>");
                                    arqXML.WriteLine("            <vPMC>" + vPMC[i] + "</vPMC>");
                                    arqXML.WriteLine("           </med>");
                                }
                            }

                            //Armas de fogo
                            if (!string.IsNullOrEmpty(detProd[iItem, 115]))
                            {
                                // Firearm data come from columns 115 to 118 and produce a single
                                // arma element per item.
                                arqXML.WriteLine("           <arma>");
                                arqXML.WriteLine("            <tpArma>" + detProd[iItem, 115] + "</tpArma>");
                                arqXML.WriteLine("            <nSerie>" + detProd[iItem, 116] + "</nSerie>");
                                arqXML.WriteLine("            <nCano>" + detProd[iItem, 117] + "</nCano>");
                                arqXML.WriteLine("            <desc>" + detProd[iItem, 118] + "</desc>");
                                arqXML.WriteLine("           </arma>");

                            }


                            //Combustíveis
                            if (!string.IsNullOrEmpty(detProd[iItem, 92]))
                            {
                                // The fuel group is triggered by column 92, whose value is written
                                // as cProdANP.
                                arqXML.WriteLine("           <comb>");
                                arqXML.WriteLine("            <cProdANP>" + detProd[iItem, 92] + "</cProdANP>");

                                // pMixGN is written only under VerProc "3.10". For the product
                                // code compared here, it is written even when column 132 is empty;
                                // for other codes, only when column 132 has a value.
                                if (detProd[iItem, 92] == "210203001" && key.GetValue("VerProc").ToString() == "3.10")
                                { arqXML.WriteLine("            <pMixGN>" + detProd[iItem, 132] + "</pMixGN>"); }
                                else
                                if (!string.IsNullOrEmpty(detProd[iItem, 132]) && key.GetValue("VerProc").ToString() == "3.10")
                                {
                                    arqXML.WriteLine("            <pMixGN>" + detProd[iItem, 132] + "</pMixGN>");
                                }
                                // Optional fuel details come from columns 180 to 184, then CODIF
                                // and qTemp from columns 93 and 94. UFCons from column 95 is
                                // written for every fuel item.
                                if (!string.IsNullOrEmpty(detProd[iItem, 180])) arqXML.WriteLine("            <descANP>" + detProd[iItem, 180] + "</descANP>");
                                if (!string.IsNullOrEmpty(detProd[iItem, 181])) arqXML.WriteLine("            <pGLP>" + detProd[iItem, 181] + "</pGLP>"); //pGLP
                                if (!string.IsNullOrEmpty(detProd[iItem, 182])) arqXML.WriteLine("            <pGNn>" + detProd[iItem, 182] + "</pGNn>"); //pGNn
                                if (!string.IsNullOrEmpty(detProd[iItem, 183])) arqXML.WriteLine("            <pGNi>" + detProd[iItem, 183] + "</pGNi>"); //pGNi
                                if (!string.IsNullOrEmpty(detProd[iItem, 184])) arqXML.WriteLine("            <vPart>" + detProd[iItem, 184] + "</vPart>"); //vPart
                                if (detProd[iItem, 93] != "") arqXML.WriteLine("            <CODIF>" + detProd[iItem, 93] + "</CODIF>");
                                if (detProd[iItem, 94] != "") arqXML.WriteLine("            <qTemp>" + detProd[iItem, 94] + "</qTemp>");
                                arqXML.WriteLine("            <UFCons>" + detProd[iItem, 95] + "</UFCons>");
                                arqXML.WriteLine("           </comb>");
                            }

                            //Veículos Novos
                            if (!string.IsNullOrEmpty(detProd[iItem, 155]))
                            {
                                // New-vehicle data map columns 155 to 178, in order, onto tpOp
                                // through tpRest. Column 155 triggers the group, and all 24 tags
                                // are written whether empty or not.
                                arqXML.WriteLine("            <veicProd>");
                                arqXML.WriteLine("            <tpOp>" + detProd[iItem, 155] + "</tpOp>");
                                arqXML.WriteLine("            <chassi>" + detProd[iItem, 156] + "</chassi>");
                                arqXML.WriteLine("            <cCor>" + detProd[iItem, 157] + "</cCor>");
                                arqXML.WriteLine("            <xCor>" + detProd[iItem, 158] + "</xCor>");
                                arqXML.WriteLine("            <pot>" + detProd[iItem, 159] + "</pot>");
                                arqXML.WriteLine("            <cilin>" + detProd[iItem, 160] + "</cilin>");
                                arqXML.WriteLine("            <pesoL>" + detProd[iItem, 161] + "</pesoL>");
                                arqXML.WriteLine("            <pesoB>" + detProd[iItem, 162] + "</pesoB>");
                                arqXML.WriteLine("            <nSerie>" + detProd[iItem, 163] + "</nSerie>");
                                arqXML.WriteLine("            <tpComb>" + detProd[iItem, 164] + "</tpComb>");
                                arqXML.WriteLine("            <nMotor>" + detProd[iItem, 165] + "</nMotor>");
                                arqXML.WriteLine("            <CMT>" + detProd[iItem, 166] + "</CMT>");
                                arqXML.WriteLine("            <dist>" + detProd[iItem, 167] + "</dist>");
                                arqXML.WriteLine("            <anoMod>" + detProd[iItem, 168] + "</anoMod>");
                                arqXML.WriteLine("            <anoFab>" + detProd[iItem, 169] + "</anoFab>");
                                arqXML.WriteLine("            <tpPint>" + detProd[iItem, 170] + "</tpPint>");
                                arqXML.WriteLine("            <tpVeic>" + detProd[iItem, 171] + "</tpVeic>");
                                arqXML.WriteLine("            <espVeic>" + detProd[iItem, 172] + "</espVeic>");
                                arqXML.WriteLine("            <VIN>" + detProd[iItem, 173] + "</VIN>");
                                arqXML.WriteLine("            <condVeic>" + detProd[iItem, 174] + "</condVeic>");
                                arqXML.WriteLine("            <cMod>" + detProd[iItem, 175] + "</cMod>");
                                arqXML.WriteLine("            <cCorDENATRAN>" + detProd[iItem, 176] + "</cCorDENATRAN>");
                                arqXML.WriteLine("            <lota>" + detProd[iItem, 177] + "</lota>");
                                arqXML.WriteLine("            <tpRest>" + detProd[iItem, 178] + "</tpRest>");
                                arqXML.WriteLine("            </veicProd>");
                            }

                            //RECOPI
                            if (!string.IsNullOrEmpty(detProd[iItem, 114]))
                            {
                                // nRECOPI from column 114 is the last child written inside prod.
                                arqXML.WriteLine("             <nRECOPI>" + detProd[iItem, 114] + "</nRECOPI>");
                            }


                            // prod closes here, and the tax group for the same item follows.
                            arqXML.WriteLine("\t\t\t</prod>");


                            // IMPOSTOS
                            arqXML.WriteLine("\t\t\t<imposto>");

                            // vTotTrib, from column 96, is the first child of imposto when
                            // present.
                            if (!string.IsNullOrEmpty(detProd[iItem, 96])) arqXML.WriteLine("\t\t\t<vTotTrib>" + nfec.util.FormataValor(detProd[iItem, 96], 2) + "</vTotTrib>");

                            //SE FOR ISSQN
                            if (!string.IsNullOrEmpty(detProd[iItem, 43]))
                            {
                                // A non-empty column 43 selects ISSQN and skips the ICMS, IPI and
                                // II groups for this item. PIS and COFINS are written either way,
                                // because they come after this if/else. Base, rate and tax use
                                // columns 39 to 41, and the municipality uses column 42.
                                arqXML.WriteLine("     <ISSQN>");
                                arqXML.WriteLine("      <vBC>" + nfec.util.FormataValor(detProd[iItem, 39], 2) + "</vBC>");
                                arqXML.WriteLine("      <vAliq>" + nfec.util.FormataValor(detProd[iItem, 40], 2) + "</vAliq>");
                                arqXML.WriteLine("      <vISSQN>" + nfec.util.FormataValor(detProd[iItem, 41], 2) + "</vISSQN>");
                                arqXML.WriteLine("      <cMunFG>" + detProd[iItem, 42] + "</cMunFG>");
                                arqXML.WriteLine("      <cListServ>" + detProd[iItem, 43] + "</cListServ>");

                                // The optional ISSQN amounts in columns 119 to 123 are written as
                                // given, without FormataValor.
                                if (detProd[iItem, 119] != "") arqXML.WriteLine("      <vDeducao>" + detProd[iItem, 119] + "</vDeducao>");
                                if (detProd[iItem, 120] != "") arqXML.WriteLine("      <vOutro>" + detProd[iItem, 120] + "</vOutro>");
                                if (detProd[iItem, 121] != "") arqXML.WriteLine("      <vDescIncond>" + detProd[iItem, 121] + "</vDescIncond>");
                                if (detProd[iItem, 122] != "") arqXML.WriteLine("      <vDescCond>" + detProd[iItem, 122] + "</vDescCond>");
                                if (detProd[iItem, 123] != "") arqXML.WriteLine("      <vISSRet>" + detProd[iItem, 123] + "</vISSRet>");
                                // indISS (column 124) and indIncentivo (column 128) are written
                                // for every ISSQN item. cServico, cMun, cPais and nProcesso come
                                // from columns 134 and 125 to 127 when set.
                                arqXML.WriteLine("      <indISS>" + detProd[iItem, 124] + "</indISS>");
                                if (detProd[iItem, 134] != "") arqXML.WriteLine("      <cServico>" + detProd[iItem, 134] + "</cServico>");
                                if (detProd[iItem, 125] != "") arqXML.WriteLine("      <cMun>" + detProd[iItem, 125] + "</cMun>");
                                if (detProd[iItem, 126] != "") arqXML.WriteLine("      <cPais>" + detProd[iItem, 126] + "</cPais>");
                                if (detProd[iItem, 127] != "") arqXML.WriteLine("      <nProcesso>" + detProd[iItem, 127] + "</nProcesso>");
                                arqXML.WriteLine("      <indIncentivo>" + detProd[iItem, 128] + "</indIncentivo>");
                                arqXML.WriteLine("     </ISSQN>");
                            }
                            else
                            {
                                //ICMS
                                arqXML.WriteLine("\t\t\t\t<ICMS>");

                                // Column 18 carries both two-character CST codes and
                                // three-character CSOSN codes, and each case writes the matching
                                // ICMS subgroup. Column 17 supplies orig in every case.
                                switch (detProd[iItem, 18])
                                {
                                    case "00":
                                        // ICMS00 takes modBC, base, rate and tax from columns 19
                                        // to 22. It adds the optional FCP trio from columns 195,
                                        // 190 and 191, which several other cases share.
                                        arqXML.WriteLine("\t\t\t\t\t<ICMS00>");
                                        arqXML.WriteLine("\t\t\t\t\t\t<orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("\t\t\t\t\t\t<CST>" + detProd[iItem, 18] + "</CST>");
                                        arqXML.WriteLine("\t\t\t\t\t\t<modBC>" + detProd[iItem, 19] + "</modBC>");
                                        arqXML.WriteLine("\t\t\t\t\t\t<vBC>" + nfec.util.FormataValor(detProd[iItem, 20], 2) + "</vBC>");
                                        arqXML.WriteLine("\t\t\t\t\t\t<pICMS>" + nfec.util.FormataValor(detProd[iItem, 21], 2) + "</pICMS>");
                                        arqXML.WriteLine("\t\t\t\t\t\t<vICMS>" + nfec.util.FormataValor(detProd[iItem, 22], 2) + "</vICMS>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 195])) arqXML.WriteLine("       <vBCFCP>" + nfec.util.FormataValor(detProd[iItem, 195], 2) + "</vBCFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 190])) arqXML.WriteLine("       <pFCP>" + nfec.util.FormataValor(detProd[iItem, 190], 2) + "</pFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 191])) arqXML.WriteLine("       <vFCP>" + nfec.util.FormataValor(detProd[iItem, 191], 2) + "</vFCP>");
                                        arqXML.WriteLine("\t\t\t\t\t</ICMS00>");
                                        break;
                                    // CST 10 writes the ICMS00 own-operation fields followed by
                                    // the ST fields.
                                    case "10":
                                        // REGIME NORMAL COM COBRANÇA DE ICMS/ST
                                        arqXML.WriteLine("      <ICMS10>");
                                        arqXML.WriteLine("\t\t\t<orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("\t\t\t<CST>" + detProd[iItem, 18] + "</CST>");
                                        arqXML.WriteLine("\t\t\t<modBC>" + detProd[iItem, 19] + "</modBC>");
                                        arqXML.WriteLine("\t\t\t<vBC>" + nfec.util.FormataValor(detProd[iItem, 20], 2) + "</vBC>");
                                        arqXML.WriteLine("\t\t\t<pICMS>" + nfec.util.FormataValor(detProd[iItem, 21], 2) + "</pICMS>");
                                        arqXML.WriteLine("\t\t\t<vICMS>" + nfec.util.FormataValor(detProd[iItem, 22], 2) + "</vICMS>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 195])) arqXML.WriteLine("       <vBCFCP>" + nfec.util.FormataValor(detProd[iItem, 195], 2) + "</vBCFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 190])) arqXML.WriteLine("       <pFCP>" + nfec.util.FormataValor(detProd[iItem, 190], 2) + "</pFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 191])) arqXML.WriteLine("       <vFCP>" + nfec.util.FormataValor(detProd[iItem, 191], 2) + "</vFCP>");
                                        // The ST part reads modBCST from column 46, optional
                                        // pMVAST and pRedBCST from columns 47 and 48, and base,
                                        // rate and value from columns 49 to 51. The FCP ST trio
                                        // uses columns 192 to 194.
                                        arqXML.WriteLine("\t\t\t<modBCST>" + detProd[iItem, 46] + "</modBCST>");
                                        // pMVAST and pRedBCST are written only when they parse
                                        // above zero: "0" omits the tag, and "40" writes it.
                                        if (!string.IsNullOrEmpty(detProd[iItem, 47]))
                                            if (Convert.ToDouble(detProd[iItem, 47]) > 0)
                                                arqXML.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[iItem, 47], 2) + "</pMVAST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 48]))
                                            if (Convert.ToDouble(detProd[iItem, 48]) > 0)
                                                arqXML.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[iItem, 48], 2) + "</pRedBCST>");
                                        arqXML.WriteLine("\t\t\t<vBCST>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCST>");
                                        arqXML.WriteLine("\t\t\t<pICMSST>" + nfec.util.FormataValor(detProd[iItem, 50], 2) + "</pICMSST>");
                                        arqXML.WriteLine("\t\t\t<vICMSST>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 192])) arqXML.WriteLine("\t\t\t<vBCFCPST>" + nfec.util.FormataValor(detProd[iItem, 192], 2) + "</vBCFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 193])) arqXML.WriteLine("\t\t\t<pFCPST>" + nfec.util.FormataValor(detProd[iItem, 193], 2) + "</pFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 194])) arqXML.WriteLine("\t\t\t<vFCPST>" + nfec.util.FormataValor(detProd[iItem, 194], 2) + "</vFCPST>");
                                        arqXML.WriteLine("      </ICMS10>");
                                        break;
                                    // CST 20 adds pRedBC and optional desoneration fields to the
                                    // ICMS00 fields.
                                    case "20":
                                        // REGIME NORMAL COM REDUÇÃO DE BASE DE CÁLCULO DO ICMS
                                        arqXML.WriteLine("      <ICMS20>");
                                        arqXML.WriteLine("       <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("       <CST>" + detProd[iItem, 18] + "</CST>");
                                        arqXML.WriteLine("       <modBC>" + detProd[iItem, 19] + "</modBC>");
                                        // pRedBC from column 52 comes before vBC in ICMS20.
                                        arqXML.WriteLine("       <pRedBC>" + nfec.util.FormataValor(detProd[iItem, 52], 2) + "</pRedBC>");
                                        arqXML.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[iItem, 20], 2) + "</vBC>");
                                        arqXML.WriteLine("       <pICMS>" + nfec.util.FormataValor(detProd[iItem, 21], 2) + "</pICMS>");
                                        arqXML.WriteLine("       <vICMS>" + nfec.util.FormataValor(detProd[iItem, 22], 2) + "</vICMS>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 195])) arqXML.WriteLine("       <vBCFCP>" + nfec.util.FormataValor(detProd[iItem, 195], 2) + "</vBCFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 190])) arqXML.WriteLine("       <pFCP>" + nfec.util.FormataValor(detProd[iItem, 190], 2) + "</pFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 191])) arqXML.WriteLine("       <vFCP>" + nfec.util.FormataValor(detProd[iItem, 191], 2) + "</vFCP>");
                                        // The desoneration pair is written only when column 106 is
                                        // non-empty. motDesICMS then comes from column 85,
                                        // whatever that column holds.
                                        if (detProd[iItem, 106] != "")
                                        {
                                            arqXML.WriteLine("       <vICMSDeson>" + nfec.util.FormataValor(detProd[iItem, 106], 2) + "</vICMSDeson>");
                                            arqXML.WriteLine("       <motDesICMS>" + detProd[iItem, 85] + "</motDesICMS>");
                                        }
                                        arqXML.WriteLine("      </ICMS20>");
                                        break;
                                    case "30":
                                        //ISENTA COM COBRANÇA DE ICMS/ST
                                        arqXML.WriteLine("      <ICMS30>");
                                        arqXML.WriteLine("       <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("       <CST>" + detProd[iItem, 18] + "</CST>");
                                        // ICMS30 has no own-operation base or tax; it carries only
                                        // the ST fields plus optional FCP and desoneration.
                                        arqXML.WriteLine("       <modBCST>" + detProd[iItem, 46] + "</modBCST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 47]))
                                            if (Convert.ToDouble(detProd[iItem, 47]) > 0)
                                                arqXML.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[iItem, 47], 2) + "</pMVAST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 48]))
                                            if (Convert.ToDouble(detProd[iItem, 48]) > 0)
                                                arqXML.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[iItem, 48], 2) + "</pRedBCST>");
                                        arqXML.WriteLine("       <vBCST>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCST>");
                                        arqXML.WriteLine("       <pICMSST>" + nfec.util.FormataValor(detProd[iItem, 50], 2) + "</pICMSST>");
                                        arqXML.WriteLine("       <vICMSST>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 195])) arqXML.WriteLine("       <vBCFCP>" + nfec.util.FormataValor(detProd[iItem, 195], 2) + "</vBCFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 190])) arqXML.WriteLine("       <pFCP>" + nfec.util.FormataValor(detProd[iItem, 190], 2) + "</pFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 191])) arqXML.WriteLine("       <vFCP>" + nfec.util.FormataValor(detProd[iItem, 191], 2) + "</vFCP>");

                                        if (detProd[iItem, 106] != "")
                                        {
                                            arqXML.WriteLine("       <vICMSDeson>" + nfec.util.FormataValor(detProd[iItem, 106], 2) + "</vICMSDeson>");
                                            arqXML.WriteLine("       <motDesICMS>" + detProd[iItem, 85] + "</motDesICMS>");
                                        }
                                        arqXML.WriteLine("      </ICMS30>");
                                        break;
                                    // CST 40, 41 and 50 all write the ICMS40 element, with the
                                    // actual code in CST.
                                    case "40":
                                    case "41":
                                    case "50":
                                        // ISENTA, NÃO TRIBUTADA OU  SUSPENSÃO
                                        arqXML.WriteLine("      <ICMS40>");
                                        arqXML.WriteLine("       <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("       <CST>" + detProd[iItem, 18] + "</CST>");
                                        if (detProd[iItem, 106] != "")
                                        {
                                            arqXML.WriteLine("       <vICMSDeson>" + nfec.util.FormataValor(detProd[iItem, 106], 2) + "</vICMSDeson>");
                                            arqXML.WriteLine("       <motDesICMS>" + detProd[iItem, 85] + "</motDesICMS>");
                                        }
                                        arqXML.WriteLine("      </ICMS40>");

                                        break;
                                    case "51":
                                        // DIFERIMENTO
                                        arqXML.WriteLine("      <ICMS51>");
                                        arqXML.WriteLine("       <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("       <CST>" + detProd[iItem, 18] + "</CST>");
                                        // In ICMS51 every field is optional, including the
                                        // deferral data from columns 137 to 139. Empty columns are
                                        // left out rather than written empty.
                                        if (detProd[iItem, 19] != "") arqXML.WriteLine("       <modBC>" + detProd[iItem, 19] + "</modBC>");
                                        if (detProd[iItem, 52] != "") arqXML.WriteLine("       <pRedBC>" + nfec.util.FormataValor(detProd[iItem, 52], 2) + "</pRedBC>");
                                        if (detProd[iItem, 20] != "") arqXML.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[iItem, 20], 2) + "</vBC>");
                                        if (detProd[iItem, 21] != "") arqXML.WriteLine("       <pICMS>" + nfec.util.FormataValor(detProd[iItem, 21], 2) + "</pICMS>");
                                        if (detProd[iItem, 137] != "") arqXML.WriteLine("       <vICMSOp>" + nfec.util.FormataValor(detProd[iItem, 137], 2) + "</vICMSOp>");
                                        if (detProd[iItem, 138] != "") arqXML.WriteLine("       <pDif>" + nfec.util.FormataValor(detProd[iItem, 138], 2) + "</pDif>");
                                        if (detProd[iItem, 139] != "") arqXML.WriteLine("       <vICMSDif >" + nfec.util.FormataValor(detProd[iItem, 139], 2) + "</vICMSDif >");
                                        if (detProd[iItem, 22] != "") arqXML.WriteLine("       <vICMS>" + nfec.util.FormataValor(detProd[iItem, 22], 2) + "</vICMS>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 195])) arqXML.WriteLine("       <vBCFCP>" + nfec.util.FormataValor(detProd[iItem, 195], 2) + "</vBCFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 190])) arqXML.WriteLine("       <pFCP>" + nfec.util.FormataValor(detProd[iItem, 190], 2) + "</pFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 191])) arqXML.WriteLine("       <vFCP>" + nfec.util.FormataValor(detProd[iItem, 191], 2) + "</vFCP>");
                                        arqXML.WriteLine("      </ICMS51>");
                                        break;
                                    case "60":
                                        // ICMS COBRADO ANTERIORMENTE
                                        arqXML.WriteLine("      <ICMS60>");
                                        arqXML.WriteLine("       <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("       <CST>" + detProd[iItem, 18] + "</CST>");
                                        // ICMS60 reuses columns 49 and 51, which hold the ST base
                                        // and value in other cases, as the retained base and
                                        // value. Columns 196 to 204 supply the retained FCP and
                                        // effective values.
                                        if (!string.IsNullOrEmpty(detProd[iItem, 49])) arqXML.WriteLine("       <vBCSTRet>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCSTRet>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 198])) arqXML.WriteLine("       <pST>" + nfec.util.FormataValor(detProd[iItem, 198], 2) + "</pST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 204])) arqXML.WriteLine("       <vICMSSubstituto>" + nfec.util.FormataValor(detProd[iItem, 204], 2) + "</vICMSSubstituto>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 51])) arqXML.WriteLine("       <vICMSSTRet>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSSTRet>");
                                        if (detProd[iItem, 199] != "") arqXML.WriteLine("       <vBCFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 199], 2) + "</vBCFCPSTRet>");
                                        if (detProd[iItem, 196] != "") arqXML.WriteLine("       <pFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 196], 2) + "</pFCPSTRet>");
                                        if (detProd[iItem, 197] != "") arqXML.WriteLine("       <vFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 197], 2) + "</vFCPSTRet>");
                                        // The effective-rate set uses columns 200 to 203, and each
                                        // is optional on its own.
                                        if (detProd[iItem, 200] != "") arqXML.WriteLine("       <pRedBCEfet>" + nfec.util.FormataValor(detProd[iItem, 200], 2) + "</pRedBCEfet>");
                                        if (detProd[iItem, 201] != "") arqXML.WriteLine("       <vBCEfet>" + nfec.util.FormataValor(detProd[iItem, 201], 2) + "</vBCEfet>");
                                        if (detProd[iItem, 202] != "") arqXML.WriteLine("       <pICMSEfet>" + nfec.util.FormataValor(detProd[iItem, 202], 2) + "</pICMSEfet>");
                                        if (detProd[iItem, 203] != "") arqXML.WriteLine("       <vICMSEfet>" + nfec.util.FormataValor(detProd[iItem, 203], 2) + "</vICMSEfet>");
                                        arqXML.WriteLine("      </ICMS60>");
                                        break;
                                    // CST 70 combines the CST 20 fields with the CST 10 ST fields
                                    // and optional desoneration.
                                    case "70":
                                        // COM REDUÇÃO DE BC E COM COBRANÇA DE ICMS/ST
                                        arqXML.WriteLine("      <ICMS70>");
                                        arqXML.WriteLine("       <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("       <CST>" + detProd[iItem, 18] + "</CST>");
                                        arqXML.WriteLine("       <modBC>" + detProd[iItem, 19] + "</modBC>");
                                        arqXML.WriteLine("       <pRedBC>" + nfec.util.FormataValor(detProd[iItem, 52], 2) + "</pRedBC>");
                                        arqXML.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[iItem, 20], 2) + "</vBC>");
                                        arqXML.WriteLine("       <pICMS>" + nfec.util.FormataValor(detProd[iItem, 21], 2) + "</pICMS>");
                                        arqXML.WriteLine("       <vICMS>" + nfec.util.FormataValor(detProd[iItem, 22], 2) + "</vICMS>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 195])) arqXML.WriteLine("       <vBCFCP>" + nfec.util.FormataValor(detProd[iItem, 195], 2) + "</vBCFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 190])) arqXML.WriteLine("       <pFCP>" + nfec.util.FormataValor(detProd[iItem, 190], 2) + "</pFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 191])) arqXML.WriteLine("       <vFCP>" + nfec.util.FormataValor(detProd[iItem, 191], 2) + "</vFCP>");
                                        arqXML.WriteLine("       <modBCST>" + detProd[iItem, 46] + "</modBCST>");
                                        if (detProd[iItem, 47] != "")
                                            if (Convert.ToDouble(detProd[iItem, 47]) > 0)
                                                arqXML.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[iItem, 47], 2) + "</pMVAST>");
                                        if (detProd[iItem, 48] != "")
                                            if (Convert.ToDouble(detProd[iItem, 48]) > 0)
                                                arqXML.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[iItem, 48], 2) + "</pRedBCST>");
                                        arqXML.WriteLine("       <vBCST>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCST>");
                                        arqXML.WriteLine("       <pICMSST>" + nfec.util.FormataValor(detProd[iItem, 50], 2) + "</pICMSST>");
                                        arqXML.WriteLine("       <vICMSST>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 192])) arqXML.WriteLine("\t\t\t<vBCFCPST>" + nfec.util.FormataValor(detProd[iItem, 192], 2) + "</vBCFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 193])) arqXML.WriteLine("\t\t\t<pFCPST>" + nfec.util.FormataValor(detProd[iItem, 193], 2) + "</pFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 194])) arqXML.WriteLine("\t\t\t<vFCPST>" + nfec.util.FormataValor(detProd[iItem, 194], 2) + "</vFCPST>");
                                        if (detProd[iItem, 106] != "")
                                        {
                                            arqXML.WriteLine("       <vICMSDeson>" + nfec.util.FormataValor(detProd[iItem, 106], 2) + "</vICMSDeson>");
                                            arqXML.WriteLine("       <motDesICMS>" + detProd[iItem, 85] + "</motDesICMS>");
                                        }
                                        arqXML.WriteLine("      </ICMS70>");
                                        break;
                                    // CST 90 writes the union of the own-operation, FCP, ST and
                                    // desoneration fields. Each own-operation and ST field is
                                    // written only when its column is non-empty.
                                    case "90":
                                        // OUTRAS
                                        arqXML.WriteLine("      <ICMS90>");
                                        arqXML.WriteLine("       <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("       <CST>" + detProd[iItem, 18] + "</CST>");
                                        if (detProd[iItem, 19] != "") arqXML.WriteLine("       <modBC>" + detProd[iItem, 19] + "</modBC>");
                                        if (detProd[iItem, 20] != "") arqXML.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[iItem, 20], 2) + "</vBC>");
                                        if (detProd[iItem, 21] != "") arqXML.WriteLine("       <pICMS>" + nfec.util.FormataValor(detProd[iItem, 21], 2) + "</pICMS>");
                                        if (detProd[iItem, 22] != "") arqXML.WriteLine("       <vICMS>" + nfec.util.FormataValor(detProd[iItem, 22], 2) + "</vICMS>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 195])) arqXML.WriteLine("       <vBCFCP>" + nfec.util.FormataValor(detProd[iItem, 195], 2) + "</vBCFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 190])) arqXML.WriteLine("       <pFCP>" + nfec.util.FormataValor(detProd[iItem, 190], 2) + "</pFCP>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 191])) arqXML.WriteLine("       <vFCP>" + nfec.util.FormataValor(detProd[iItem, 191], 2) + "</vFCP>");

                                        if (detProd[iItem, 46] != "") arqXML.WriteLine("       <modBCST>" + detProd[iItem, 46] + "</modBCST>");
                                        if (detProd[iItem, 47] != "")
                                            if (Convert.ToDouble(detProd[iItem, 47]) > 0)
                                                arqXML.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[iItem, 47], 2) + "</pMVAST>");
                                        if (detProd[iItem, 48] != "")
                                            if (Convert.ToDouble(detProd[iItem, 48]) > 0)
                                                arqXML.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[iItem, 48], 2) + "</pRedBCST>");
                                        if (detProd[iItem, 49] != "") arqXML.WriteLine("       <vBCST>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCST>");
                                        if (detProd[iItem, 50] != "") arqXML.WriteLine("       <pICMSST>" + nfec.util.FormataValor(detProd[iItem, 50], 2) + "</pICMSST>");
                                        if (detProd[iItem, 51] != "") arqXML.WriteLine("       <vICMSST>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 192])) arqXML.WriteLine("\t\t\t<vBCFCPST>" + nfec.util.FormataValor(detProd[iItem, 192], 2) + "</vBCFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 193])) arqXML.WriteLine("\t\t\t<pFCPST>" + nfec.util.FormataValor(detProd[iItem, 193], 2) + "</pFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 194])) arqXML.WriteLine("\t\t\t<vFCPST>" + nfec.util.FormataValor(detProd[iItem, 194], 2) + "</vFCPST>");
                                        if (detProd[iItem, 106] != "")
                                        {
                                            arqXML.WriteLine("       <vICMSDeson>" + nfec.util.FormataValor(detProd[iItem, 106], 2) + "</vICMSDeson>");
                                            arqXML.WriteLine("       <motDesICMS>" + detProd[iItem, 85] + "</motDesICMS>");
                                        }
                                        arqXML.WriteLine("      </ICMS90>");
                                        break;
                                    case "101":
                                        // TRIBUTADA PELO SIMPLES NACIONAL COM PERMISSÃO DE CRÉDITO
                                        arqXML.WriteLine("      <ICMSSN101>");
                                        arqXML.WriteLine("      <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("      <CSOSN>101</CSOSN>");
                                        // pCredSN and vCredICMSSN come from columns 80 and 81 and
                                        // are written for every 101 item. The CSOSN text is the
                                        // literal, which equals column 18 in this case.
                                        arqXML.WriteLine("      <pCredSN>" + nfec.util.FormataValor(detProd[iItem, 80], 2) + "</pCredSN>");
                                        arqXML.WriteLine("      <vCredICMSSN>" + nfec.util.FormataValor(detProd[iItem, 81], 2) + "</vCredICMSSN>");
                                        arqXML.WriteLine("      </ICMSSN101>");
                                        break;
                                    // CSOSN 103, 300 and 400 share the ICMSSN102 element, as does
                                    // any value that reaches default; the real code goes in CSOSN.
                                    case "103":
                                    case "300":
                                    case "400":
                                        arqXML.WriteLine("      <ICMSSN102>");
                                        arqXML.WriteLine("      <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("      <CSOSN>" + detProd[iItem, 18] + "</CSOSN>");
                                        arqXML.WriteLine("      </ICMSSN102>");
                                        break;
                                    // CSOSN 201 writes the ST fields plus optional credit fields.
                                    case "201":
                                        // TRIBUTADA PELO SIMPLES SOB O REGIME DE SUBSTITUIÇÃO TRIBUTÁRIA
                                        arqXML.WriteLine("      <ICMSSN201>");
                                        arqXML.WriteLine("      <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("      <CSOSN>201</CSOSN>");
                                        arqXML.WriteLine("      <modBCST>" + detProd[iItem, 46] + "</modBCST>");

                                        if (detProd[iItem, 47] != "")
                                            if (Convert.ToDouble(detProd[iItem, 47]) > 0)
                                                arqXML.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[iItem, 47], 2) + "</pMVAST>");
                                        if (detProd[iItem, 48] != "")
                                            if (Convert.ToDouble(detProd[iItem, 48]) > 0)
                                                arqXML.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[iItem, 48], 2) + "</pRedBCST>");
                                        arqXML.WriteLine("      <vBCST>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCST>");
                                        arqXML.WriteLine("      <pICMSST>" + nfec.util.FormataValor(detProd[iItem, 50], 2) + "</pICMSST>");
                                        arqXML.WriteLine("      <vICMSST>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 192])) arqXML.WriteLine("\t\t\t<vBCFCPST>" + nfec.util.FormataValor(detProd[iItem, 192], 2) + "</vBCFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 193])) arqXML.WriteLine("\t\t\t<pFCPST>" + nfec.util.FormataValor(detProd[iItem, 193], 2) + "</pFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 194])) arqXML.WriteLine("\t\t\t<vFCPST>" + nfec.util.FormataValor(detProd[iItem, 194], 2) + "</vFCPST>");
                                        // For 201 the credit fields are optional and go through
                                        // FormataValor; in the 900 case they are written as given.
                                        if (detProd[iItem, 80] != "") arqXML.WriteLine("      <pCredSN>" + nfec.util.FormataValor(detProd[iItem, 80], 2) + "</pCredSN>");
                                        if (detProd[iItem, 81] != "") arqXML.WriteLine("      <vCredICMSSN>" + nfec.util.FormataValor(detProd[iItem, 81], 2) + "</vCredICMSSN>");
                                        arqXML.WriteLine("      </ICMSSN201>");
                                        break;
                                    case "202":
                                    // CSOSN 202 and 203 share the ICMSSN202 element and have no
                                    // credit fields.
                                    case "203":
                                        // TRIBUTADA PELO SIMPLES SOB O REGIME DE SUBSTITUIÇÃO TRIBUTÁRIA
                                        arqXML.WriteLine("      <ICMSSN202>");
                                        arqXML.WriteLine("        <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("        <CSOSN>" + detProd[iItem, 18] + "</CSOSN>");
                                        arqXML.WriteLine("        <modBCST>" + detProd[iItem, 46] + "</modBCST>");

                                        if (detProd[iItem, 47] != "")
                                            if (Convert.ToDouble(detProd[iItem, 47]) > 0)
                                                arqXML.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[iItem, 47], 2) + "</pMVAST>");
                                        if (detProd[iItem, 48] != "")
                                            if (Convert.ToDouble(detProd[iItem, 48]) > 0)
                                                arqXML.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[iItem, 48], 2) + "</pRedBCST>");
                                        arqXML.WriteLine("        <vBCST>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCST>");
                                        arqXML.WriteLine("        <pICMSST>" + nfec.util.FormataValor(detProd[iItem, 50], 2) + "</pICMSST>");
                                        arqXML.WriteLine("        <vICMSST>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 192])) arqXML.WriteLine("\t\t\t<vBCFCPST>" + nfec.util.FormataValor(detProd[iItem, 192], 2) + "</vBCFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 193])) arqXML.WriteLine("\t\t\t<pFCPST>" + nfec.util.FormataValor(detProd[iItem, 193], 2) + "</pFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 194])) arqXML.WriteLine("\t\t\t<vFCPST>" + nfec.util.FormataValor(detProd[iItem, 194], 2) + "</vFCPST>");
                                        arqXML.WriteLine("      </ICMSSN202>");
                                        break;
                                    // CSOSN 500 writes the retained fields. Its retained FCP trio
                                    // is all or nothing, keyed only on column 199, whereas ICMS60
                                    // tests each of the three on its own.
                                    case "500":
                                        arqXML.WriteLine("      <ICMSSN500>");
                                        arqXML.WriteLine("        <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("        <CSOSN>500</CSOSN>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 49])) arqXML.WriteLine("        <vBCSTRet>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCSTRet>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 198])) arqXML.WriteLine("        <pST>" + nfec.util.FormataValor(detProd[iItem, 198], 2) + "</pST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 204])) arqXML.WriteLine("       <vICMSSubstituto>" + nfec.util.FormataValor(detProd[iItem, 204], 2) + "</vICMSSubstituto>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 51])) arqXML.WriteLine("        <vICMSSTRet>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSSTRet>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 199]))
                                        {
                                            arqXML.WriteLine("       <vBCFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 199], 2) + "</vBCFCPSTRet>");
                                            arqXML.WriteLine("       <pFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 196], 2) + "</pFCPSTRet>");
                                            arqXML.WriteLine("       <vFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 197], 2) + "</vFCPSTRet>");
                                        }
                                        arqXML.WriteLine("      </ICMSSN500>");
                                        break;
                                    // CSOSN 900 writes each field only when its column is
                                    // non-empty.
                                    case "900":
                                        // OUTROS
                                        arqXML.WriteLine("      <ICMSSN900>");
                                        arqXML.WriteLine("        <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("        <CSOSN>" + detProd[iItem, 18] + "</CSOSN>");
                                        if (detProd[iItem, 19] != "") arqXML.WriteLine("         <modBC>" + detProd[iItem, 19] + "</modBC>");
                                        if (detProd[iItem, 20] != "") arqXML.WriteLine("         <vBC>" + nfec.util.FormataValor(detProd[iItem, 20], 2) + "</vBC>");
                                        if (detProd[iItem, 52] != "") arqXML.WriteLine("       <pRedBC>" + nfec.util.FormataValor(detProd[iItem, 52], 2) + "</pRedBC>");
                                        if (detProd[iItem, 21] != "") arqXML.WriteLine("          <pICMS>" + nfec.util.FormataValor(detProd[iItem, 21], 2) + "</pICMS>");
                                        if (detProd[iItem, 22] != "") arqXML.WriteLine("          <vICMS>" + nfec.util.FormataValor(detProd[iItem, 22], 2) + "</vICMS>");
                                        if (detProd[iItem, 46] != "") arqXML.WriteLine("	  		<modBCST>" + detProd[iItem, 46] + "</modBCST>");
                                        if (detProd[iItem, 47] != "")
                                            if (Convert.ToDouble(detProd[iItem, 47]) > 0)
                                                arqXML.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[iItem, 47], 2) + "</pMVAST>");
                                        if (detProd[iItem, 48] != "")
                                            if (Convert.ToDouble(detProd[iItem, 48]) > 0)
                                                arqXML.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[iItem, 48], 2) + "</pRedBCST>");
                                        if (detProd[iItem, 49] != "") arqXML.WriteLine("        <vBCST>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCST>");
                                        if (detProd[iItem, 50] != "") arqXML.WriteLine("          <pICMSST>" + nfec.util.FormataValor(detProd[iItem, 50], 2) + "</pICMSST>");
                                        if (detProd[iItem, 51] != "") arqXML.WriteLine("          <vICMSST>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 192])) arqXML.WriteLine("\t\t\t<vBCFCPST>" + nfec.util.FormataValor(detProd[iItem, 192], 2) + "</vBCFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 193])) arqXML.WriteLine("\t\t\t<pFCPST>" + nfec.util.FormataValor(detProd[iItem, 193], 2) + "</pFCPST>");
                                        if (!string.IsNullOrEmpty(detProd[iItem, 194])) arqXML.WriteLine("\t\t\t<vFCPST>" + nfec.util.FormataValor(detProd[iItem, 194], 2) + "</vFCPST>");
                                        if (detProd[iItem, 80] != "") arqXML.WriteLine("          <pCredSN>" + detProd[iItem, 80] + "</pCredSN>");
                                        if (detProd[iItem, 81] != "") arqXML.WriteLine("          <vCredICMSSN>" + detProd[iItem, 81] + "</vCredICMSSN>");
                                        arqXML.WriteLine("      </ICMSSN900>");
                                        break;
                                    // Any other column 18 value, including "102" and an empty
                                    // column, lands here and writes ICMSSN102 with that value as
                                    // CSOSN.
                                    default:
                                        // TRIBUTADA PELO SIMPLES NACIONAL SEM PERMISSÃO DE CRÉDITO
                                        arqXML.WriteLine("      <ICMSSN102>");
                                        arqXML.WriteLine("      <orig>" + detProd[iItem, 17] + "</orig>");
                                        arqXML.WriteLine("      <CSOSN>" + detProd[iItem, 18] + "</CSOSN>");
                                        arqXML.WriteLine("      </ICMSSN102>");
                                        break;
                                }

                                //Grupo ICMS ST
                                if (!string.IsNullOrEmpty(detProd[iItem, 49]) && !string.IsNullOrEmpty(detProd[iItem, 51]) && !string.IsNullOrEmpty(detProd[iItem, 142]) && !string.IsNullOrEmpty(detProd[iItem, 143]) && !string.IsNullOrEmpty(detProd[iItem, 144]) && !string.IsNullOrEmpty(detProd[iItem, 145]))
                                {

                                    // The ICMSST group needs columns 49, 51 and 142 to 145 all
                                    // filled. It is written inside ICMS after the element the
                                    // switch chose, and its CST is column 18 again.
                                    arqXML.WriteLine("                  <ICMSST>");
                                    arqXML.WriteLine("                      <orig>" + detProd[iItem, 17] + "</orig>");
                                    arqXML.WriteLine("                      <CST>" + detProd[iItem, 18] + "</CST>");
                                    arqXML.WriteLine("                      <vBCSTRet>" + nfec.util.FormataValor(detProd[iItem, 49], 2) + "</vBCSTRet>");
                                    if (!string.IsNullOrEmpty(detProd[iItem, 198])) arqXML.WriteLine("        <pST>" + nfec.util.FormataValor(detProd[iItem, 198], 2) + "</pST>");
                                    if (!string.IsNullOrEmpty(detProd[iItem, 204])) arqXML.WriteLine("       <vICMSSubstituto>" + nfec.util.FormataValor(detProd[iItem, 204], 2) + "</vICMSSubstituto>");
                                    arqXML.WriteLine("                      <vICMSSTRet>" + nfec.util.FormataValor(detProd[iItem, 51], 2) + "</vICMSSTRet>");
                                    if (detProd[iItem, 199] != "") arqXML.WriteLine("       <vBCFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 199], 2) + "</vBCFCPSTRet>");
                                    if (detProd[iItem, 196] != "") arqXML.WriteLine("       <pFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 196], 2) + "</pFCPSTRet>");
                                    if (detProd[iItem, 197] != "") arqXML.WriteLine("       <vFCPSTRet>" + nfec.util.FormataValor(detProd[iItem, 197], 2) + "</vFCPSTRet>");

                                    // The destination base and value come from columns 142 and
                                    // 143.
                                    arqXML.WriteLine("                      <vBCSTDest>" + nfec.util.FormataValor(detProd[iItem, 142], 2) + "</vBCSTDest>");
                                    arqXML.WriteLine("                      <vICMSSTDest>" + nfec.util.FormataValor(detProd[iItem, 143], 2) + "</vICMSSTDest>");
                                    if (detProd[iItem, 200] != "") arqXML.WriteLine("       <pRedBCEfet>" + nfec.util.FormataValor(detProd[iItem, 200], 2) + "</pRedBCEfet>");
                                    if (detProd[iItem, 201] != "") arqXML.WriteLine("       <vBCEfet>" + nfec.util.FormataValor(detProd[iItem, 201], 2) + "</vBCEfet>");
                                    if (detProd[iItem, 202] != "") arqXML.WriteLine("       <pICMSEfet>" + nfec.util.FormataValor(detProd[iItem, 202], 2) + "</pICMSEfet>");
                                    if (detProd[iItem, 203] != "") arqXML.WriteLine("       <vICMSEfet>" + nfec.util.FormataValor(detProd[iItem, 203], 2) + "</vICMSEfet>");

                                    if (detProd[iItem, 144] != "") arqXML.WriteLine("                      <vICMSUFDest>" + nfec.util.FormataValor(detProd[iItem, 144], 2) + "</vICMSUFDest>");
                                    if (detProd[iItem, 145] != "") arqXML.WriteLine("                      <vICMSUFRemet>" + nfec.util.FormataValor(detProd[iItem, 145], 2) + "</vICMSUFRemet>");
                                    arqXML.WriteLine("                  </ICMSST>");
                                }

                                // ICMS closes here, before the optional IPI and II groups of the
                                // non-ISSQN branch.
                                arqXML.WriteLine("\t\t\t\t</ICMS>");

                                // IPI is written only when columns 25 and 26 are both non-empty
                                // and neither is exactly "0". The test compares text, so "0.00" in
                                // either column still opens the group.
                                if (!string.IsNullOrEmpty(detProd[iItem, 25]) && !string.IsNullOrEmpty(detProd[iItem, 26]) && detProd[iItem, 25] != "0" && detProd[iItem, 26] != "0")
                                {
                                    //IPI
                                    arqXML.WriteLine("	 <IPI>");
                                    // clEnq is written only under VerProc "3.10". CNPJProd, cSelo,
                                    // qSelo and cEnq come from columns 88 to 91 when set.
                                    if (key.GetValue("VerProc").ToString() == "3.10") arqXML.WriteLine("      <clEnq>" + detProd[iItem, 87] + "</clEnq>");
                                    if (!string.IsNullOrEmpty(detProd[iItem, 88])) arqXML.WriteLine("      <CNPJProd>" + detProd[iItem, 88] + "</CNPJProd>");
                                    if (!string.IsNullOrEmpty(detProd[iItem, 89])) arqXML.WriteLine("      <cSelo>" + detProd[iItem, 89] + "</cSelo>");
                                    if (!string.IsNullOrEmpty(detProd[iItem, 90])) arqXML.WriteLine("      <qSelo>" + detProd[iItem, 90] + "</qSelo>");
                                    if (!string.IsNullOrEmpty(detProd[iItem, 91])) arqXML.WriteLine("      <cEnq>" + detProd[iItem, 91] + "</cEnq>");
                                    // IPI CST 00, 49, 50 and 99 write IPITrib; any other code in
                                    // column 23 writes IPINT containing only the CST.
                                    if (detProd[iItem, 23] == "00" || detProd[iItem, 23] == "49" || detProd[iItem, 23] == "50" || detProd[iItem, 23] == "99")
                                    {
                                        arqXML.WriteLine("       <IPITrib>");
                                        arqXML.WriteLine("        <CST>" + detProd[iItem, 23] + "</CST>");
                                        // A unit quantity in column 78 selects per-unit taxation,
                                        // with quantity and unit value from columns 78 and 79,
                                        // both passed 4. Otherwise base and rate come from columns
                                        // 24 and 25. vIPI from column 26 closes either form.
                                        if (!string.IsNullOrEmpty(detProd[iItem, 78]))
                                        {
                                            arqXML.WriteLine("        <qUnid>" + nfec.util.FormataValor(detProd[iItem, 78], 4) + "</qUnid>");
                                            arqXML.WriteLine("        <vUnid>" + nfec.util.FormataValor(detProd[iItem, 79], 4) + "</vUnid>");
                                        }
                                        else
                                        {
                                            arqXML.WriteLine("        <vBC>" + nfec.util.FormataValor(detProd[iItem, 24], 2) + "</vBC>");
                                            arqXML.WriteLine("        <pIPI>" + nfec.util.FormataValor(detProd[iItem, 25], 2) + "</pIPI>");
                                        }
                                        arqXML.WriteLine("        <vIPI>" + nfec.util.FormataValor(detProd[iItem, 26], 2) + "</vIPI>");
                                        arqXML.WriteLine("       </IPITrib>");
                                    }
                                    else
                                    {
                                        arqXML.WriteLine("       <IPINT>");
                                        arqXML.WriteLine("        <CST>" + detProd[iItem, 23] + "</CST>");
                                        arqXML.WriteLine("       </IPINT>");
                                    }
                                    arqXML.WriteLine("\t\t\t</IPI>");
                                }

                                //II - IMPOSTO DE IMPORTAÇÃO
                                if (!string.IsNullOrEmpty(detProd[iItem, 29]) && detProd[iItem, 29] != "0")
                                {
                                    // II requires column 29 to be non-empty and not "0". Base,
                                    // customs expenses, tax and IOF come from columns 27 to 30.
                                    arqXML.WriteLine("     <II>");
                                    arqXML.WriteLine("      <vBC>" + nfec.util.FormataValor(detProd[iItem, 27], 2) + "</vBC>");
                                    arqXML.WriteLine("      <vDespAdu>" + nfec.util.FormataValor(detProd[iItem, 28], 2) + "</vDespAdu>");
                                    arqXML.WriteLine("      <vII>" + nfec.util.FormataValor(detProd[iItem, 29], 2) + "</vII>");
                                    arqXML.WriteLine("      <vIOF>" + nfec.util.FormataValor(detProd[iItem, 30], 2) + "</vIOF>");
                                    arqXML.WriteLine("     </II>");
                                }
                            }

                            // PIS


                            arqXML.WriteLine("     <PIS>");
                            // The PIS form is chosen from the CST in column 31. "01" and "02"
                            // write PISAliq with base, rate and value from columns 32 to 34; "03"
                            // writes PISQtde; "04" to "09" write PISNT; any other code, including
                            // empty, writes PISOutr.
                            if (detProd[iItem, 31] == "01" || detProd[iItem, 31] == "02" )
                            {
                                arqXML.WriteLine("      <PISAliq>");
                                arqXML.WriteLine("       <CST>" + detProd[iItem, 31] + "</CST>");
                                arqXML.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[iItem, 32], 2) + "</vBC>");
                                arqXML.WriteLine("       <pPIS>" + nfec.util.FormataValor(detProd[iItem, 33], 2) + "</pPIS>");
                                arqXML.WriteLine("       <vPIS>" + nfec.util.FormataValor(detProd[iItem, 34], 2) + "</vPIS>");
                                arqXML.WriteLine("      </PISAliq>");
                            }
                            else if (detProd[iItem, 31] == "03")
                            {
                                arqXML.WriteLine("      <PISQtde>");
                                arqXML.WriteLine("          <CST>" + detProd[iItem, 31] + "</CST>");
                                // The quantity form takes its base quantity from column 77 and its
                                // unit rate from column 45, both passed 4.
                                arqXML.WriteLine("          <qBCProd>" + nfec.util.FormataValor(detProd[iItem, 77], 4) + "</qBCProd>");
                                arqXML.WriteLine("          <vAliqProd>" + nfec.util.FormataValor(detProd[iItem, 45], 4) + "</vAliqProd>");
                                arqXML.WriteLine("          <vPIS>" + nfec.util.FormataValor(detProd[iItem, 34], 2) + "</vPIS>");
                                arqXML.WriteLine("      </PISQtde>");
                            }
                            else if (detProd[iItem, 31] == "04" || detProd[iItem, 31] == "05" || detProd[iItem, 31] == "06" || detProd[iItem, 31] == "07" || detProd[iItem, 31] == "08" ||
                                detProd[iItem, 31] == "09")
                            {
                                arqXML.WriteLine("      <PISNT>");
                                arqXML.WriteLine("       <CST>" + detProd[iItem, 31] + "</CST>");
                                arqXML.WriteLine("      </PISNT>");
                            }
                            else
                            {
                                arqXML.WriteLine("      <PISOutr>");
                                arqXML.WriteLine("          <CST>" + detProd[iItem, 31] + "</CST>");

                                // PISOutr prefers the value form when column 32 has a base.
                                // Otherwise, if the item quantity in column 7 is set, it writes
                                // the quantity form from columns 77 and 45. When both are empty,
                                // only CST and vPIS are written.
                                if (detProd[iItem, 32] != "")
                                {
                                    arqXML.WriteLine("          <vBC>" + nfec.util.FormataValor(detProd[iItem, 32], 2) + "</vBC>");
                                    arqXML.WriteLine("          <pPIS>" + nfec.util.FormataValor(detProd[iItem, 33], 2) + "</pPIS>");
                                }
                                else if (detProd[iItem, 7] != "")
                                {
                                    arqXML.WriteLine("          <qBCProd>" + nfec.util.FormataValor(detProd[iItem, 77], 4) + "</qBCProd>");
                                    arqXML.WriteLine("          <vAliqProd>" + nfec.util.FormataValor(detProd[iItem, 45], 4) + "</vAliqProd>");
                                }
                                arqXML.WriteLine("          <vPIS>" + nfec.util.FormataValor(detProd[iItem, 34], 2) + "</vPIS>");
                                arqXML.WriteLine("      </PISOutr>");
                            }
                            arqXML.WriteLine("     </PIS>");
                            // PISST is written when column 56 parses above zero. It writes base
                            // and rate (columns 54, 55), the quantity form (77, 45) and the value
                            // from column 56 all together.
                            if (detProd[iItem, 56] != "")
                                if (Convert.ToDouble(detProd[iItem, 56]) > 0)
                                {
                                    // PISST
                                    arqXML.WriteLine("     <PISST>");
                                    arqXML.WriteLine("			<vBC>" + nfec.util.FormataValor(detProd[iItem, 54], 2) + "</vBC>");
                                    arqXML.WriteLine("			<pPIS>" + nfec.util.FormataValor(detProd[iItem, 55], 2) + "</pPIS>");
                                    arqXML.WriteLine("          <qBCProd>" + nfec.util.FormataValor(detProd[iItem, 77], 4) + "</qBCProd>");
                                    arqXML.WriteLine("          <vAliqProd>" + nfec.util.FormataValor(detProd[iItem, 45], 4) + "</vAliqProd>");
                                    arqXML.WriteLine("			<vPIS>" + nfec.util.FormataValor(detProd[iItem, 56], 2) + "</vPIS>");
                                    arqXML.WriteLine("     </PISST>");
                                }

                            arqXML.WriteLine("     <COFINS>");
                            // COFINS uses the same selection rules as PIS, applied to column 35,
                            // with base, rate and value in columns 36 to 38.
                            if (detProd[iItem, 35] == "01" || detProd[iItem, 35] == "02" )
                            {
                                arqXML.WriteLine("      <COFINSAliq>");
                                arqXML.WriteLine("       <CST>" + detProd[iItem, 35] + "</CST>");
                                arqXML.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[iItem, 36], 2) + "</vBC>");
                                arqXML.WriteLine("       <pCOFINS>" + nfec.util.FormataValor(detProd[iItem, 37], 2) + "</pCOFINS>");
                                arqXML.WriteLine("       <vCOFINS>" + nfec.util.FormataValor(detProd[iItem, 38], 2) + "</vCOFINS>");
                                arqXML.WriteLine("      </COFINSAliq>");
                            }
                            else if (detProd[iItem, 35] == "03")
                            {
                                arqXML.WriteLine("      <COFINSQtde>");
                                arqXML.WriteLine("       <CST>" + detProd[iItem, 35] + "</CST>");
                                // The COFINS quantity form uses column 97 for the base quantity
                                // and column 44 for the unit rate, not the PIS columns 77 and 45.
                                arqXML.WriteLine("       <qBCProd>" + nfec.util.FormataValor(detProd[iItem, 97], 4) + "</qBCProd>");
                                arqXML.WriteLine("       <vAliqProd>" + nfec.util.FormataValor(detProd[iItem, 44], 4) + "</vAliqProd>");
                                arqXML.WriteLine("       <vCOFINS>" + nfec.util.FormataValor(detProd[iItem, 38], 2) + "</vCOFINS>");
                                arqXML.WriteLine("      </COFINSQtde>");
                            }
                            else if (detProd[iItem, 35] == "04" || detProd[iItem, 35] == "05" || detProd[iItem, 35] == "06" || detProd[iItem, 35] == "07" || detProd[iItem, 35] == "08" ||
                                detProd[iItem, 35] == "09")
                            {
                                arqXML.WriteLine("      <COFINSNT>");
                                arqXML.WriteLine("       <CST>" + detProd[iItem, 35] + "</CST>");
                                arqXML.WriteLine("      </COFINSNT>");
                            }
                            else
                            {
                                arqXML.WriteLine("      <COFINSOutr>");
                                arqXML.WriteLine("       <CST>" + detProd[iItem, 35] + "</CST>");

                                // As for PIS, the fallback to the quantity form tests column 7,
                                // the item quantity.
                                if (detProd[iItem, 36] != "")
                                {
                                    arqXML.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[iItem, 36], 2) + "</vBC>");
                                    arqXML.WriteLine("       <pCOFINS>" + nfec.util.FormataValor(detProd[iItem, 37], 2) + "</pCOFINS>");

                                }
                                else if (detProd[iItem, 7] != "")
                                {
                                    arqXML.WriteLine("       <qBCProd>" + nfec.util.FormataValor(detProd[iItem, 97], 4) + "</qBCProd>");
                                    arqXML.WriteLine("       <vAliqProd>" + nfec.util.FormataValor(detProd[iItem, 44], 4) + "</vAliqProd>");
                                }
                                arqXML.WriteLine("       <vCOFINS>" + nfec.util.FormataValor(detProd[iItem, 38], 2) + "</vCOFINS>");
                                arqXML.WriteLine("      </COFINSOutr>");
                            }
                            arqXML.WriteLine("     </COFINS>");

                            // COFINSST
                            if (detProd[iItem, 59] != "")
                                if (Convert.ToDouble(detProd[iItem, 59]) > 0)
                                {
                                    // COFINSST appears when column 59 parses above zero, using
                                    // columns 57, 58, 97, 44 and 59.
                                    arqXML.WriteLine("     <COFINSST>");
                                    arqXML.WriteLine("		     <vBC>" + nfec.util.FormataValor(detProd[iItem, 57], 2) + "</vBC>");
                                    arqXML.WriteLine("		     <pCOFINS>" + nfec.util.FormataValor(detProd[iItem, 58], 2) + "</pCOFINS>");
                                    arqXML.WriteLine("           <qBCProd>" + nfec.util.FormataValor(detProd[iItem, 97], 4) + "</qBCProd>");
                                    arqXML.WriteLine("           <vAliqProd>" + nfec.util.FormataValor(detProd[iItem, 44], 4) + "</vAliqProd>");
                                    arqXML.WriteLine("		     <vCOFINS>" + nfec.util.FormataValor(detProd[iItem, 59], 2) + "</vCOFINS>");
                                    arqXML.WriteLine("     </COFINSST>");
                                }

                            if (!string.IsNullOrEmpty(detProd[iItem, 147]) && !string.IsNullOrEmpty(detProd[iItem, 149]) && !string.IsNullOrEmpty(detProd[iItem, 150]) && !string.IsNullOrEmpty(detProd[iItem, 151]) && !string.IsNullOrEmpty(detProd[iItem, 153]) && !string.IsNullOrEmpty(detProd[iItem, 154]))
                            {
                                // ICMSUFDest needs columns 147, 149, 150, 151, 153 and 154.
                                // Columns 179, 148 and 152 are optional and placed between them in
                                // the order shown.
                                arqXML.WriteLine("          <ICMSUFDest>");
                                arqXML.WriteLine("              <vBCUFDest>" + nfec.util.FormataValor(detProd[iItem, 147], 2) + "</vBCUFDest>");
                                if (!string.IsNullOrEmpty(detProd[iItem, 179])) arqXML.WriteLine("              <vBCFCPUFDest>" + nfec.util.FormataValor(detProd[iItem, 179], 2) + "</vBCFCPUFDest>");
                                if (!string.IsNullOrEmpty(detProd[iItem, 148])) arqXML.WriteLine("              <pFCPUFDest>" + nfec.util.FormataValor(detProd[iItem, 148], 2) + "</pFCPUFDest>");
                                arqXML.WriteLine("              <pICMSUFDest>" + nfec.util.FormataValor(detProd[iItem, 149], 2) + "</pICMSUFDest>");
                                arqXML.WriteLine("              <pICMSInter>" + nfec.util.FormataValor(detProd[iItem, 150], 2) + "</pICMSInter>");
                                arqXML.WriteLine("              <pICMSInterPart>" + nfec.util.FormataValor(detProd[iItem, 151], 2) + "</pICMSInterPart>");
                                if (!string.IsNullOrEmpty(detProd[iItem, 152])) arqXML.WriteLine("              <vFCPUFDest>" + nfec.util.FormataValor(detProd[iItem, 152], 2) + "</vFCPUFDest>");
                                arqXML.WriteLine("              <vICMSUFDest>" + nfec.util.FormataValor(detProd[iItem, 153], 2) + "</vICMSUFDest>");
                                arqXML.WriteLine("              <vICMSUFRemet>" + nfec.util.FormataValor(detProd[iItem, 154], 2) + "</vICMSUFRemet>");
                                arqXML.WriteLine("          </ICMSUFDest>");
                            }

                            //Imposto Seletivo
                            if (!string.IsNullOrEmpty(detProd[iItem, 214]) && !string.IsNullOrEmpty(detProd[iItem, 215]))
                            {
                                // IS requires columns 214 and 215. Base and rate (216, 217) are
                                // written only when both are set, and pISEspec from column 218 is
                                // optional. uTrib, qTrib and vIS need all of columns 219 to 221,
                                // so vIS is absent unless those three are filled.
                                arqXML.WriteLine("                <IS>");
                                arqXML.WriteLine("                    <CSTIS>" + detProd[iItem, 214] + "</CSTIS>");
                                arqXML.WriteLine("                    <cClassTribIS>" + detProd[iItem, 215] + "</cClassTribIS>");
                                
                                if(!string.IsNullOrEmpty(detProd[iItem, 216]) && !string.IsNullOrEmpty(detProd[iItem, 217]))
                                {
                                    arqXML.WriteLine("                    <vBCIS>" + nfec.util.FormataValor(detProd[iItem, 216], 2) + "</vBCIS>");
                                    arqXML.WriteLine("                    <pIS>" + nfec.util.FormataValor(detProd[iItem, 217], 2) + "</pIS>");

                                    if (!string.IsNullOrEmpty(detProd[iItem, 218])) arqXML.WriteLine("                    <pISEspec>" + nfec.util.FormataValor(detProd[iItem, 218], 2) + "</pISEspec>");

                                    if (!string.IsNullOrEmpty(detProd[iItem, 219]) && !string.IsNullOrEmpty(detProd[iItem, 220])  && !string.IsNullOrEmpty(detProd[iItem, 221]) )
                                    {
                                        arqXML.WriteLine("                    <uTrib>" + detProd[iItem, 219] + "</uTrib>");
                                        arqXML.WriteLine("                    <qTrib>" + nfec.util.FormataValor(detProd[iItem, 220], 2) + "</qTrib>");
                                        arqXML.WriteLine("                    <vIS>" + nfec.util.FormataValor(detProd[iItem, 221], 2) + "</vIS>");
                                    }
                                }
                                arqXML.WriteLine("                </IS>");

                            }
                          
                            //IBSCBS
                            if (!string.IsNullOrEmpty(detProd[iItem, 222]) && !string.IsNullOrEmpty(detProd[iItem, 223]))
                            {
                                // IBSCBS requires the CST and class in columns 222 and 223. Every
                                // IBS and CBS subgroup below is nested inside it, so without those
                                // two columns no item-level IBS or CBS data is written.
                                arqXML.WriteLine("                <IBSCBS>");
                                arqXML.WriteLine("                  <CST>" + detProd[iItem, 222] + "</CST>");
                                arqXML.WriteLine("                  <cClassTrib>" + detProd[iItem, 223] + "</cClassTrib>");
                                
                                //gIBSCBS
                                if(!string.IsNullOrEmpty(detProd[iItem, 224]) && !string.IsNullOrEmpty(detProd[iItem, 225])
                                    && !string.IsNullOrEmpty(detProd[iItem, 231]) && !string.IsNullOrEmpty(detProd[iItem, 232])
                                    && !string.IsNullOrEmpty(detProd[iItem, 238]) && !string.IsNullOrEmpty(detProd[iItem, 239])
                                    && !string.IsNullOrEmpty(detProd[iItem, 240]) &&  !string.IsNullOrEmpty(detProd[iItem, 246]))
                                {
                                    // gIBSCBS needs the base in column 224 plus rate and value for
                                    // each part: 225 and 231 for gIBSUF, 232 and 238 for gIBSMun,
                                    // 239 for vIBS, and 240 and 246 for gCBS. Each part takes
                                    // seven consecutive columns in this order: rate, the gDif
                                    // pair, vDevTrib, the gRed pair, value.
                                    arqXML.WriteLine("                  <gIBSCBS>");
                                    arqXML.WriteLine("                      <vBC>" + nfec.util.FormataValor(detProd[iItem, 224], 2) + "</vBC>");

                                    //gIBSUF
                                    arqXML.WriteLine("                      <gIBSUF>");
                                    arqXML.WriteLine("                          <pIBSUF>" + nfec.util.FormataValor(detProd[iItem, 225], 2) + "</pIBSUF>");
                                    // gDif, gDevTrib and gRed are each optional. gDif and gRed
                                    // need both of their columns; gDevTrib needs only one.
                                    if(!string.IsNullOrEmpty(detProd[iItem, 226]) && !string.IsNullOrEmpty(detProd[iItem, 227]))
                                    {
                                        arqXML.WriteLine("                          <gDif>");
                                        arqXML.WriteLine("                              <pDif>" + nfec.util.FormataValor(detProd[iItem, 226], 2) + "</pDif>");
                                        arqXML.WriteLine("                              <vDif>" + nfec.util.FormataValor(detProd[iItem, 227], 2) + "</vDif>");
                                        arqXML.WriteLine("                          </gDif>");
                                    }
                                    if (!string.IsNullOrEmpty(detProd[iItem, 228]))
                                    {
                                        arqXML.WriteLine("                          <gDevTrib>");
                                        arqXML.WriteLine("                              <vDevTrib>" + nfec.util.FormataValor(detProd[iItem, 228], 2) + "</vDevTrib>");
                                        arqXML.WriteLine("                          </gDevTrib>");
                                    }
                                    if(!string.IsNullOrEmpty(detProd[iItem, 229]) && !string.IsNullOrEmpty(detProd[iItem, 230]))
                                    {
                                        arqXML.WriteLine("                          <gRed>");
                                        arqXML.WriteLine("                              <pRedAliq>" + nfec.util.FormataValor(detProd[iItem, 229], 2) + "</pRedAliq>");
                                        arqXML.WriteLine("                              <pAliqEfet>" + nfec.util.FormataValor(detProd[iItem, 230], 2) + "</pAliqEfet>");
                                        arqXML.WriteLine("                          </gRed>");
                                    }
                                    arqXML.WriteLine("                          <vIBSUF>" + nfec.util.FormataValor(detProd[iItem, 231], 2) + "</vIBSUF>");
                                    arqXML.WriteLine("                      </gIBSUF>");

                                    //gIBSMun
                                    arqXML.WriteLine("                      <gIBSMun>");
                                    // gIBSMun repeats the same layout with columns 232 to 238.
                                    arqXML.WriteLine("                          <pIBSMun>" + nfec.util.FormataValor(detProd[iItem, 232], 2) + "</pIBSMun>");
                                    if(!string.IsNullOrEmpty(detProd[iItem,233]) && !string.IsNullOrEmpty(detProd[iItem, 234]))
                                    {
                                        arqXML.WriteLine("                          <gDif>");
                                        arqXML.WriteLine("                              <pDif>" + nfec.util.FormataValor(detProd[iItem, 233], 2) + "</pDif>");
                                        arqXML.WriteLine("                              <vDif>" + nfec.util.FormataValor(detProd[iItem, 234], 2) + "</vDif>");
                                        arqXML.WriteLine("                          </gDif>");
                                    }
                                    if (!string.IsNullOrEmpty(detProd[iItem, 235]))
                                    {
                                        arqXML.WriteLine("                          <gDevTrib>");
                                        arqXML.WriteLine("                              <vDevTrib>" + nfec.util.FormataValor(detProd[iItem, 235], 2) + "</vDevTrib>");
                                        arqXML.WriteLine("                          </gDevTrib>");
                                    }
                                    if(!string.IsNullOrEmpty(detProd[iItem, 236]) && !string.IsNullOrEmpty(detProd[iItem, 237]))
                                    {
                                        arqXML.WriteLine("                          <gRed>");
                                        arqXML.WriteLine("                              <pRedAliq>" + nfec.util.FormataValor(detProd[iItem, 236], 2) + "</pRedAliq>");
                                        arqXML.WriteLine("                              <pAliqEfet>" + nfec.util.FormataValor(detProd[iItem, 237], 2) +  "</pAliqEfet>");
                                        arqXML.WriteLine("                          </gRed>");
                                    }
                                    arqXML.WriteLine("                          <vIBSMun>" + nfec.util.FormataValor(detProd[iItem, 238], 2) + "</vIBSMun>");
                                    arqXML.WriteLine("                      </gIBSMun>");
                                    // vIBS from column 239 sits between gIBSMun and gCBS.
                                    arqXML.WriteLine("                      <vIBS>" + nfec.util.FormataValor(detProd[iItem, 239], 2) + "</vIBS>");

                                    //gCBS
                                    arqXML.WriteLine("                      <gCBS>");
                                    // gCBS repeats the same layout with columns 240 to 246.
                                    arqXML.WriteLine("                          <pCBS>" + nfec.util.FormataValor(detProd[iItem, 240], 2) + "</pCBS>");
                                    if (!string.IsNullOrEmpty(detProd[iItem, 241]) && !string.IsNullOrEmpty(detProd[iItem, 242]))
                                    {
                                        arqXML.WriteLine("                          <gDif>");
                                        arqXML.WriteLine("                              <pDif>" + nfec.util.FormataValor(detProd[iItem, 241], 2) + "</pDif>");
                                        arqXML.WriteLine("                              <vDif>" + nfec.util.FormataValor(detProd[iItem, 242], 2) + "</vDif>");
                                        arqXML.WriteLine("                          </gDif>");
                                    }
                                    if (!string.IsNullOrEmpty(detProd[iItem, 243]))
                                    {
                                        arqXML.WriteLine("                          <gDevTrib>");
                                        arqXML.WriteLine("                              <vDevTrib>" + nfec.util.FormataValor(detProd[iItem, 243], 2) + "</vDevTrib>");
                                        arqXML.WriteLine("                          </gDevTrib>");
                                    }
                                    if(!string.IsNullOrEmpty(detProd[iItem, 244]) && !string.IsNullOrEmpty(detProd[iItem, 245]))
                                    {
                                        arqXML.WriteLine("                          <gRed>");
                                        arqXML.WriteLine("                              <pRedAliq>" + nfec.util.FormataValor(detProd[iItem, 244], 2) + "</pRedAliq>");
                                        arqXML.WriteLine("                              <pAliqEfet>" + nfec.util.FormataValor(detProd[iItem, 245], 2) + "</pAliqEfet>");
                                        arqXML.WriteLine("                          </gRed>");
                                    }
                                    arqXML.WriteLine("                          <vCBS>" + nfec.util.FormataValor(detProd[iItem, 246], 2) +"</vCBS>");
                                    arqXML.WriteLine("                      </gCBS>");
                                    arqXML.WriteLine("                  </gIBSCBS>");
                                }

                                //Monofasica
                                if (!string.IsNullOrEmpty(detProd[iItem, 266]) && !string.IsNullOrEmpty(detProd[iItem, 267]))
                                {
                                    // gIBSCBSMono is opened by its totals in columns 266 and 267,
                                    // which are written last inside it. Each of its four subgroups
                                    // is all or nothing over its own columns.
                                    arqXML.WriteLine("                  <gIBSCBSMono>");
                                    if(!string.IsNullOrEmpty(detProd[iItem, 247]) && !string.IsNullOrEmpty(detProd[iItem, 248]) && !string.IsNullOrEmpty(detProd[iItem, 249]) 
                                        && !string.IsNullOrEmpty(detProd[iItem, 250]) && !string.IsNullOrEmpty(detProd[iItem, 251]))
                                    {
                                        arqXML.WriteLine("                      <gMonoPadrao>");
                                        // gMonoPadrao uses columns 247 to 251 in tag order.
                                        arqXML.WriteLine("                          <qBCMono>" + nfec.util.FormataValor(detProd[iItem, 247], 2) + "</qBCMono>");
                                        arqXML.WriteLine("                          <adRemIBS>" + nfec.util.FormataValor(detProd[iItem, 248], 2) + "</adRemIBS>");
                                        arqXML.WriteLine("                          <adRemCBS>" + nfec.util.FormataValor(detProd[iItem, 249], 2) + "</adRemCBS>");
                                        arqXML.WriteLine("                          <vIBSMono>" + nfec.util.FormataValor(detProd[iItem, 250], 2) + "</vIBSMono>");
                                        arqXML.WriteLine("                          <vCBSMono>" + nfec.util.FormataValor(detProd[iItem, 251], 2) + "</vCBSMono>");
                                        arqXML.WriteLine("                      </gMonoPadrao>");

                                    }
                                    if (!string.IsNullOrEmpty(detProd[iItem, 252]) && !string.IsNullOrEmpty(detProd[iItem, 253]) && !string.IsNullOrEmpty(detProd[iItem, 254])
                                        && !string.IsNullOrEmpty(detProd[iItem, 255]) && !string.IsNullOrEmpty(detProd[iItem, 256]))
                                    {
                                        arqXML.WriteLine("                      <gMonoReten>");

                                        // gMonoReten takes columns 252 to 256 in the order
                                        // quantity, IBS rate, IBS value, CBS rate, CBS value,
                                        // which differs from the gMonoPadrao order. gMonoRet below
                                        // uses the same order with columns 257 to 261.
                                        arqXML.WriteLine("                          <qBCMonoReten>" + nfec.util.FormataValor(detProd[iItem, 252],2) + "</qBCMonoReten>");
                                        arqXML.WriteLine("                          <adRemIBSReten>" + nfec.util.FormataValor(detProd[iItem, 253],2) + "</adRemIBSReten>");
                                        arqXML.WriteLine("                          <vIBSMonoReten>" + nfec.util.FormataValor(detProd[iItem, 254], 2) + "</vIBSMonoReten>");
                                        arqXML.WriteLine("                          <adRemCBSReten>" + nfec.util.FormataValor(detProd[iItem, 255], 2) + "</adRemCBSReten>");
                                        arqXML.WriteLine("                          <vCBSMonoReten>" + nfec.util.FormataValor(detProd[iItem, 256], 2) + "</vCBSMonoReten>");
                                        arqXML.WriteLine("                      </gMonoReten>");
                                    }
                                    if (!string.IsNullOrEmpty(detProd[iItem, 257]) && !string.IsNullOrEmpty(detProd[iItem, 258]) && !string.IsNullOrEmpty(detProd[iItem, 259])
                                        && !string.IsNullOrEmpty(detProd[iItem, 260]) && !string.IsNullOrEmpty(detProd[iItem, 261]))
                                    {
                                        arqXML.WriteLine("                      <gMonoRet>");
                                        arqXML.WriteLine("                          <qBCMonoRet>" + nfec.util.FormataValor(detProd[iItem, 257], 2) + "</qBCMonoRet>");
                                        arqXML.WriteLine("                          <adRemIBSRet>" + nfec.util.FormataValor(detProd[iItem, 258], 2) + "</adRemIBSRet>");
                                        arqXML.WriteLine("                          <vIBSMonoRet>" + nfec.util.FormataValor(detProd[iItem, 259], 2) + "</vIBSMonoRet>");
                                        arqXML.WriteLine("                          <adRemCBSRet>" + nfec.util.FormataValor(detProd[iItem, 260], 2) + "</adRemCBSRet>");
                                        arqXML.WriteLine("                          <vCBSMonoRet>" + nfec.util.FormataValor(detProd[iItem, 261], 2) + "</vCBSMonoRet>");
                                        arqXML.WriteLine("                      </gMonoRet>");
                                    }
                                    if (!string.IsNullOrEmpty(detProd[iItem, 262]) && !string.IsNullOrEmpty(detProd[iItem, 263]) && !string.IsNullOrEmpty(detProd[iItem, 264])
                                        && !string.IsNullOrEmpty(detProd[iItem, 265]))
                                    {
                                        // gMonoDif uses columns 262 to 265 and has no quantity.
                                        arqXML.WriteLine("                      <gMonoDif>");
                                        arqXML.WriteLine("                          <pDifIBS>" + nfec.util.FormataValor(detProd[iItem, 262], 2) + "</pDifIBS>");
                                        arqXML.WriteLine("                          <vIBSMonoDif>" + nfec.util.FormataValor(detProd[iItem, 263], 2) + "</vIBSMonoDif>");
                                        arqXML.WriteLine("                          <pDifCBS>" + nfec.util.FormataValor(detProd[iItem, 264], 2) + "</pDifCBS>");
                                        arqXML.WriteLine("                          <vCBSMonoDif>" + nfec.util.FormataValor(detProd[iItem, 265], 2) + "</vCBSMonoDif>");
                                        arqXML.WriteLine("                      </gMonoDif>");
                                    }
                                    arqXML.WriteLine("                      <vTotIBSMonoItem>" + nfec.util.FormataValor(detProd[iItem, 266], 2) + "</vTotIBSMonoItem>");
                                    arqXML.WriteLine("                      <vTotCBSMonoItem>" + nfec.util.FormataValor(detProd[iItem, 267], 2) + "</vTotCBSMonoItem>");
                                    arqXML.WriteLine("                  </gIBSCBSMono>");
                                }

                                //TransferenciaDeCredito
                                if (!string.IsNullOrEmpty(detProd[iItem, 268]) && !string.IsNullOrEmpty(detProd[iItem, 269]))
                                {
                                    // gTransfCred needs both values, in columns 268 and 269;
                                    // column 269 is the highest detProd column read.
                                    arqXML.WriteLine("                  <gTransfCred>");
                                    arqXML.WriteLine("                      <vIBS>" + nfec.util.FormataValor(detProd[iItem, 268], 2) + "</vIBS>");
                                    arqXML.WriteLine("                      <vCBS>" + nfec.util.FormataValor(detProd[iItem, 269], 2) + "</vCBS>");
                                    arqXML.WriteLine("                  </gTransfCred>");
                                }

                                arqXML.WriteLine("                </IBSCBS>");
                            }

                            // imposto closes here. The devolution data, additional item text and
                            // reference fields follow inside det.
                            arqXML.WriteLine("\t\t\t</imposto>");


                            //Operação com devolução
                            if (ide[12] == "4")
                            {
                                // When finNFe is "4" and column 129 is set, pDevol and vIPIDevol
                                // are written as given from columns 129 and 131. For any other
                                // finNFe these columns are ignored.
                                if (detProd[iItem, 129] != "")
                                {
                                    arqXML.WriteLine("     <impostoDevol>");
                                    arqXML.WriteLine("      <pDevol>" + detProd[iItem, 129] + "</pDevol>");
                                    arqXML.WriteLine("      <IPI>");
                                    arqXML.WriteLine("      <vIPIDevol>" + detProd[iItem, 131] + "</vIPIDevol></IPI>");
                                    arqXML.WriteLine("     </impostoDevol>");
                                }
                            }
                            // The additional item text in column 53 is escaped but not cut.
                            if (detProd[iItem, 53] != "") arqXML.WriteLine("<infAdProd>" + SecurityElement.Escape(detProd[iItem, 53]) + "</infAdProd>");

                            // vItem from column 211, then the referenced document key in column
                            // 212 with its optional item number in column 213, close the item.
                            if (!string.IsNullOrEmpty(detProd[iItem, 211]))
                                arqXML.WriteLine("          <vItem>" + nfec.util.FormataValor(detProd[iItem, 211], 2) + "</vItem>");
                            if (!string.IsNullOrEmpty(detProd[iItem, 212]))
                            {
                                arqXML.WriteLine("          <DFeReferenciado>");
                                arqXML.WriteLine("              <chaveAcesso>" + detProd[iItem, 212] + "</chaveAcesso>");
                                if (!string.IsNullOrEmpty(detProd[iItem, 213]))
                                    arqXML.WriteLine("              <nItem>" + detProd[iItem, 213] + "</nItem>");
                                arqXML.WriteLine("          </DFeReferenciado>");

                            }

                            // det closes; the next row starts a new det with the next number.
                            arqXML.WriteLine("\t\t</det>");

                        }

                        // TOTAIS
                        arqXML.WriteLine("\t\t<total>");
                        // ICMSTot writes the required fields from total[0] to total[13] on every
                        // run. The optional ones come from total[26], total[27] and total[35] to
                        // total[41], each through FormataValor with 2. The optional totals sit
                        // between required ones, so their positions matter.
                        arqXML.WriteLine("\t\t\t<ICMSTot>");
                        arqXML.WriteLine("\t\t\t\t<vBC>" + nfec.util.FormataValor(total[0], 2) + "</vBC>");
                        arqXML.WriteLine("\t\t\t\t<vICMS>" + nfec.util.FormataValor(total[1], 2) + "</vICMS>");

                        if (!string.IsNullOrEmpty(total[27])) arqXML.WriteLine("\t\t\t\t<vICMSDeson>" + nfec.util.FormataValor(total[27], 2) + "</vICMSDeson>");
                        if (!string.IsNullOrEmpty(total[37])) arqXML.WriteLine("\t\t\t\t<vFCPUFDest>" + nfec.util.FormataValor(total[37], 2) + "</vFCPUFDest>");
                        if (!string.IsNullOrEmpty(total[35])) arqXML.WriteLine("              <vICMSUFDest>" + nfec.util.FormataValor(total[35], 2) + "</vICMSUFDest>");
                        if (!string.IsNullOrEmpty(total[36])) arqXML.WriteLine("              <vICMSUFRemet>" + nfec.util.FormataValor(total[36], 2) + "</vICMSUFRemet>");
                        if (!string.IsNullOrEmpty(total[38])) arqXML.WriteLine("\t\t\t\t<vFCP>" + nfec.util.FormataValor(total[38], 2) + "</vFCP>");

                        arqXML.WriteLine("\t\t\t\t<vBCST>" + nfec.util.FormataValor(total[2], 2) + "</vBCST>");
                        arqXML.WriteLine("\t\t\t\t<vST>" + nfec.util.FormataValor(total[3], 2) + "</vST>");
                        if (!string.IsNullOrEmpty(total[39])) arqXML.WriteLine("\t\t\t\t<vFCPST>" + nfec.util.FormataValor(total[39], 2) + "</vFCPST>");
                        if (!string.IsNullOrEmpty(total[40])) arqXML.WriteLine("\t\t\t\t<vFCPSTRet>" + nfec.util.FormataValor(total[40], 2) + "</vFCPSTRet>");
                        // vProd is total[4]. The totals are taken from the input as given and are
                        // not recomputed from the items here.
                        arqXML.WriteLine("\t\t\t\t<vProd>" + nfec.util.FormataValor(total[4], 2) + "</vProd>");
                        arqXML.WriteLine("\t\t\t\t<vFrete>" + nfec.util.FormataValor(total[5], 2) + "</vFrete>");
                        arqXML.WriteLine("\t\t\t\t<vSeg>" + nfec.util.FormataValor(total[6], 2) + "</vSeg>");
                        arqXML.WriteLine("\t\t\t\t<vDesc>" + nfec.util.FormataValor(total[7], 2) + "</vDesc>");
                        arqXML.WriteLine("\t\t\t\t<vII>" + nfec.util.FormataValor(total[8], 2) + "</vII>");
                        arqXML.WriteLine("\t\t\t\t<vIPI>" + nfec.util.FormataValor(total[9], 2) + "</vIPI>");
                        if (!string.IsNullOrEmpty(total[41])) arqXML.WriteLine("\t\t\t\t<vIPIDevol>" + nfec.util.FormataValor(total[41], 2) + "</vIPIDevol>");
                        arqXML.WriteLine("\t\t\t\t<vPIS>" + nfec.util.FormataValor(total[10], 2) + "</vPIS>");
                        arqXML.WriteLine("\t\t\t\t<vCOFINS>" + nfec.util.FormataValor(total[11], 2) + "</vCOFINS>");
                        arqXML.WriteLine("\t\t\t\t<vOutro>" + nfec.util.FormataValor(total[12], 2) + "</vOutro>");
                        // vNF is total[13], also taken as given rather than derived from the
                        // items.
                        arqXML.WriteLine("\t\t\t\t<vNF>" + nfec.util.FormataValor(total[13], 2) + "</vNF>");
                        if (!string.IsNullOrEmpty(total[26])) arqXML.WriteLine("\t\t\t\t<vTotTrib>" + nfec.util.FormataValor(total[26], 2) + "</vTotTrib>");
                        arqXML.WriteLine("\t\t\t</ICMSTot>");

                        //TOTAIS ISSQN
                        if (total[14] != "")
                            if (Convert.ToDouble(total[14]) > 0)
                            {
                                // ISSQNtot is written when total[14] parses above zero. Each field
                                // from total[14] to total[18] and total[29] to total[34] is
                                // skipped when empty, while dCompet from total[28] is written
                                // unconditionally inside the block. cRegTrib is not formatted.
                                arqXML.WriteLine("\t\t\t<ISSQNtot>");
                                if (total[14] != "")
                                    arqXML.WriteLine("\t\t\t\t<vServ>" + nfec.util.FormataValor(total[14], 2) + "</vServ>");
                                if (total[15] != "")
                                    arqXML.WriteLine("\t\t\t\t<vBC>" + nfec.util.FormataValor(total[15], 2) + "</vBC>");
                                if (total[16] != "")
                                    arqXML.WriteLine("\t\t\t\t<vISS>" + nfec.util.FormataValor(total[16], 2) + "</vISS>");
                                if (total[17] != "")
                                    arqXML.WriteLine("\t\t\t\t<vPIS>" + nfec.util.FormataValor(total[17], 2) + "</vPIS>");
                                if (total[18] != "")
                                    arqXML.WriteLine("\t\t\t\t<vCOFINS>" + nfec.util.FormataValor(total[18], 2) + "</vCOFINS>");
                                arqXML.WriteLine("<dCompet>" + total[28] + "</dCompet>");
                                if (total[29] != "")
                                    arqXML.WriteLine("<vDeducao>" + nfec.util.FormataValor(total[29], 2) + "</vDeducao>");
                                if (total[30] != "")
                                    arqXML.WriteLine("<vOutro>" + nfec.util.FormataValor(total[30], 2) + "</vOutro>");
                                if (total[31] != "")
                                    arqXML.WriteLine("<vDescIncond>" + nfec.util.FormataValor(total[31], 2) + "</vDescIncond>");
                                if (total[32] != "")
                                    arqXML.WriteLine("<vDescCond>" + nfec.util.FormataValor(total[32], 2) + "</vDescCond>");
                                if (total[33] != "")
                                    arqXML.WriteLine("<vISSRet>" + nfec.util.FormataValor(total[33], 2) + "</vISSRet>");
                                if (total[34] != "")
                                    arqXML.WriteLine("<cRegTrib>" + total[34] + "</cRegTrib>");
                                arqXML.WriteLine("\t\t\t</ISSQNtot>");
                            }

                        // TOTAIS RETENÇÕES
                        if (total[19] + total[20] + total[21] + total[22] + total[23] + total[24] + total[25] != "")
                        {
                            // Concatenating total[19] to total[25] gives "" only when all seven
                            // are empty, so one filled slot opens retTrib. For example, if only
                            // total[23] = "1.50", retTrib holds just vIRRF.
                            arqXML.WriteLine("    <retTrib>");
                            if (total[19] != "")
                                arqXML.WriteLine("     <vRetPIS>" + nfec.util.FormataValor(total[19], 2) + "</vRetPIS>");
                            if (total[20] != "")
                                arqXML.WriteLine("     <vRetCOFINS>" + nfec.util.FormataValor(total[20], 2) + "</vRetCOFINS>");
                            if (total[21] != "")
                                arqXML.WriteLine("     <vRetCSLL>" + nfec.util.FormataValor(total[21], 2) + "</vRetCSLL>");
                            if (total[22] != "")
                                arqXML.WriteLine("     <vBCIRRF>" + nfec.util.FormataValor(total[22], 2) + "</vBCIRRF>");
                            if (total[23] != "")
                                arqXML.WriteLine("     <vIRRF>" + nfec.util.FormataValor(total[23], 2) + "</vIRRF>");
                            if (total[24] != "")
                                arqXML.WriteLine("     <vBCRetPrev>" + nfec.util.FormataValor(total[24], 2) + "</vBCRetPrev>");
                            if (total[25] != "")
                                arqXML.WriteLine("     <vRetPrev>" + nfec.util.FormataValor(total[25], 2) + "</vRetPrev>");
                            arqXML.WriteLine("    </retTrib>");
                        }

                        if (!string.IsNullOrEmpty(total[42]))
                        {
                            // ISTot holds only vIS, from total[42].
                            arqXML.WriteLine("            <ISTot>");
                            arqXML.WriteLine("                <vIS>" + nfec.util.FormataValor(total[42], 2) + "</vIS>");
                            arqXML.WriteLine("            </ISTot>");
                        }
                        if (!string.IsNullOrEmpty(total[43]))
                        {
                            // IBSCBSTot opens on total[43]. gIBS needs all nine of total[44] to
                            // total[52], gCBS all five of total[53] to total[57], and gMono all
                            // six of total[58] to total[63], so a single missing value drops its
                            // whole subgroup.
                            arqXML.WriteLine("            <IBSCBSTot>");
                            arqXML.WriteLine("                <vBCIBSCBS>" + nfec.util.FormataValor(total[43], 2) + "</vBCIBSCBS>");
                          
                            if(!string.IsNullOrEmpty(total[44]) && !string.IsNullOrEmpty(total[45]) && !string.IsNullOrEmpty(total[46]) && !string.IsNullOrEmpty(total[47])
                                && !string.IsNullOrEmpty(total[48]) && !string.IsNullOrEmpty(total[49]) && !string.IsNullOrEmpty(total[50]) && !string.IsNullOrEmpty(total[51])
                                && !string.IsNullOrEmpty(total[52]))
                            {
                                arqXML.WriteLine("                <gIBS>");
                                arqXML.WriteLine("                  <gIBSUF>");
                                arqXML.WriteLine("                      <vDif>" + nfec.util.FormataValor(total[44], 2) + "</vDif>");
                                arqXML.WriteLine("                      <vDevTrib>" + nfec.util.FormataValor(total[45], 2) + "</vDevTrib>");
                                arqXML.WriteLine("                      <vIBSUF>" + nfec.util.FormataValor(total[46], 2) + "</vIBSUF>");
                                arqXML.WriteLine("                  </gIBSUF>");
                                arqXML.WriteLine("                  <gIBSMun>");
                                arqXML.WriteLine("                      <vDif>" + nfec.util.FormataValor(total[47], 2) + "</vDif>");
                                arqXML.WriteLine("                      <vDevTrib>" + nfec.util.FormataValor(total[48], 2) +"</vDevTrib>");
                                arqXML.WriteLine("                      <vIBSMun>" + nfec.util.FormataValor(total[49], 2) + "</vIBSMun>");
                                arqXML.WriteLine("                  </gIBSMun>");
                                arqXML.WriteLine("                  <vIBS>" + nfec.util.FormataValor(total[50], 2) + "</vIBS>");
                                arqXML.WriteLine("                  <vCredPres>" + nfec.util.FormataValor(total[51], 2) + "</vCredPres>");
                                arqXML.WriteLine("                  <vCredPresCondSus>" + nfec.util.FormataValor(total[52], 2) + "</vCredPresCondSus>");
                                arqXML.WriteLine("                </gIBS>");
                            }
                            if (!string.IsNullOrEmpty(total[53]) && !string.IsNullOrEmpty(total[54]) && !string.IsNullOrEmpty(total[55]) && !string.IsNullOrEmpty(total[56]) 
                                && !string.IsNullOrEmpty(total[57]))
                            {
                                arqXML.WriteLine("                <gCBS>");
                                arqXML.WriteLine("                  <vDif>" + nfec.util.FormataValor(total[53], 2) + "</vDif>");
                                arqXML.WriteLine("                  <vDevTrib>" + nfec.util.FormataValor(total[54], 2) + "</vDevTrib>");
                                arqXML.WriteLine("                  <vCBS>" + nfec.util.FormataValor(total[55], 2) + "</vCBS>");
                                arqXML.WriteLine("                  <vCredPres>" + nfec.util.FormataValor(total[56], 2) + "</vCredPres>");
                                arqXML.WriteLine("                  <vCredPresCondSus>" + nfec.util.FormataValor(total[57], 2) + "</vCredPresCondSus>");
                                arqXML.WriteLine("                </gCBS>");
                            }
                            if(!string.IsNullOrEmpty(total[58]) && !string.IsNullOrEmpty(total[59]) && !string.IsNullOrEmpty(total[60]) && !string.IsNullOrEmpty(total[61]) &&
                                !string.IsNullOrEmpty(total[62]) && !string.IsNullOrEmpty(total[63]))
                            {
                                arqXML.WriteLine("                <gMono>");
                                arqXML.WriteLine("                  <vIBSMono>" + nfec.util.FormataValor(total[58], 2) + "</vIBSMono>");
                                arqXML.WriteLine("                  <vCBSMono>" + nfec.util.FormataValor(total[59], 2) + "</vCBSMono>");
                                arqXML.WriteLine("                  <vIBSMonoReten>" + nfec.util.FormataValor(total[60], 2) + "</vIBSMonoReten>");
                                arqXML.WriteLine("                  <vCBSMonoReten>" + nfec.util.FormataValor(total[61], 2) + "</vCBSMonoReten>");
                                arqXML.WriteLine("                  <vIBSMonoRet>" + nfec.util.FormataValor(total[62], 2) + "</vIBSMonoRet>");
                                arqXML.WriteLine("                  <vCBSMonoRet>" + nfec.util.FormataValor(total[63], 2) + "</vCBSMonoRet>");
                                arqXML.WriteLine("                </gMono>");
                            }
                            arqXML.WriteLine("            </IBSCBSTot>");
                        }

                        // vNFTot from total[64] is the last optional total, which is why total
                        // needs at least 65 slots.
                        if (!string.IsNullOrEmpty(total[64])) arqXML.WriteLine("            <vNFTot>" + nfec.util.FormataValor(total[64], 2) + "</vNFTot>");

                        arqXML.WriteLine("\t\t</total>");

                        //TRANSPORTE
                        arqXML.WriteLine("\t\t<transp>");

                        // modFrete defaults to 0 when transp[0] is empty.
                        if (transp[0] == "") arqXML.WriteLine("\t\t\t<modFrete>0</modFrete>"); else arqXML.WriteLine("\t\t\t<modFrete>" + transp[0] + "</modFrete>");

                        //IDENTIFICA TRANSPORTADORA
                        if ((transp[1].Length + transp[2].Length + transp[3].Length + transp[4].Length + transp[5].Length) > 5)
                        {
                            // The carrier block opens when transp[1] to transp[5] together hold
                            // more than five characters: a 14-digit document alone opens it, a
                            // four-letter city alone does not. Inside, each field is skipped when
                            // empty, and xEnder also needs the UF in transp[6].
                            arqXML.WriteLine("\t\t\t<transporta>");

                            if (transp[1] != "")
                            {
                                if (nfec.util.LimpaTexto(transp[1]).Length > 11)
                                    arqXML.WriteLine("\t\t\t\t<CNPJ>" + nfec.util.LimpaTexto(transp[1]) + "</CNPJ>");
                                else
                                    arqXML.WriteLine("\t\t\t\t<CPF>" + nfec.util.LimpaTexto(transp[1]) + "</CPF>");
                            }
                            if (transp[2] != "")
                                arqXML.WriteLine("\t\t\t\t<xNome>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(transp[2]), 60) + "</xNome>");
                            if (transp[3] != "")
                                arqXML.WriteLine("\t\t\t\t<IE>" + nfec.util.LimpaTexto(transp[3]) + "</IE>");
                            if (transp[4] != "" && transp[6] != "")
                                arqXML.WriteLine("\t\t\t\t<xEnder>" + nfec.util.LimpaTexto(transp[4]) + "</xEnder>");
                            if (transp[5] != "")
                                arqXML.WriteLine("\t\t\t\t<xMun>" + nfec.util.LimpaTexto(transp[5]) + "</xMun>");
                            if (transp[6] != "")
                                arqXML.WriteLine("\t\t\t\t<UF>" + transp[6] + "</UF>");
                            arqXML.WriteLine("\t\t\t</transporta>");
                        }
                        // retTransp opens when any of transp[16] to transp[18] has text. It then
                        // writes all six values, transp[16] to transp[21], as given, including
                        // empty ones.
                        if (transp[16] + transp[17] + transp[18] != "")
                        {
                            arqXML.WriteLine("\t\t\t<retTransp>");
                            arqXML.WriteLine("\t\t\t\t<vServ>" + transp[16] + "</vServ>");
                            arqXML.WriteLine("\t\t\t\t<vBCRet>" + transp[17] + "</vBCRet>");
                            arqXML.WriteLine("\t\t\t\t<pICMSRet>" + transp[18] + "</pICMSRet>");
                            arqXML.WriteLine("\t\t\t\t<vICMSRet>" + transp[19] + "</vICMSRet>");
                            arqXML.WriteLine("\t\t\t\t<CFOP>" + transp[20] + "</CFOP>");
                            arqXML.WriteLine("\t\t\t\t<cMunFG>" + transp[21] + "</cMunFG>");
                            arqXML.WriteLine("\t\t\t</retTransp>");
                        }

                        // VEÍCULO

                        if (transp[25] != "")
                            arqXML.WriteLine("\t\t\t\t<balsa>" + transp[25] + "</balsa>");
                        else if (transp[26] != "")
                            arqXML.WriteLine("\t\t\t\t<vagao>" + transp[26] + "</vagao>");
                        else if (nfec.util.LimpaTexto(transp[7]) != "")
                        {
                            // Only one conveyance element is written. balsa from transp[25] takes
                            // precedence over vagao from transp[26]. The vehicle, with plate
                            // transp[7], UF transp[8] and optional RNTC transp[15], is used only
                            // when both are empty and the plate is non-empty after LimpaTexto.
                            arqXML.WriteLine("\t\t\t<veicTransp>");
                            arqXML.WriteLine("\t\t\t\t<placa>" + nfec.util.LimpaTexto(transp[7]) + "</placa>");
                            arqXML.WriteLine("\t\t\t\t<UF>" + transp[8] + "</UF>");
                            if (transp[15] != "")
                                arqXML.WriteLine("\t\t\t\t<RNTC>" + transp[15].Trim() + "</RNTC>");
                            arqXML.WriteLine("\t\t\t</veicTransp>");
                        }

                        // VOLUME
                        if ((transp[9] + transp[10] + transp[11] + transp[12] + transp[13] + transp[14]+transp[27]) != "")
                        {
                            // Volumes come as parallel semicolon lists in transp[9] to transp[14]
                            // and transp[27], counted by the gross weight list in transp[14]. For
                            // example, transp[9] = "2;1" and transp[14] = "10;5", with ";" in each
                            // of the other five slots, give two vol elements. A position whose
                            // entries are all empty is skipped.
                            string[] qVol = transp[9].Split(Convert.ToChar(";"));
                            string[] esp = transp[10].Split(Convert.ToChar(";"));
                            string[] marca = transp[11].Split(Convert.ToChar(";"));
                            string[] nVol = transp[12].Split(Convert.ToChar(";"));
                            string[] pLiq = transp[13].Split(Convert.ToChar(";"));
                            string[] pBruto = transp[14].Split(Convert.ToChar(";"));
                            string[] lacres = transp[27].Split(Convert.ToChar(";"));
                            for (int i = 0; i < pBruto.Length; i++)
                                if ((qVol[i] + esp[i] + marca[i] + nVol[i] + pLiq[i] + pBruto[i]+lacres[i]) != "")
                                {
                                    arqXML.WriteLine("\t\t\t<vol>");
                                    if (qVol[i] != "")
                                        arqXML.WriteLine("\t\t\t\t<qVol>" + qVol[i] + "</qVol>");
                                    if (esp[i] != "")
                                        arqXML.WriteLine("\t\t\t\t<esp>" + nfec.util.CortaTexto(esp[i], 60) + "</esp>");
                                    if (marca[i] != "")
                                        arqXML.WriteLine("\t\t\t\t<marca>" + nfec.util.CortaTexto(marca[i], 60) + "</marca>");
                                    if (nVol[i] != "")
                                        arqXML.WriteLine("\t\t\t\t<nVol>" + nVol[i] + "</nVol>");
                                    // Net and gross weights are passed 3 to FormataValor; species
                                    // and brand are cut to 60.
                                    if (pLiq[i] != "")
                                        arqXML.WriteLine("\t\t\t\t<pesoL>" + nfec.util.FormataValor(pLiq[i], 3) + "</pesoL>");
                                    if (pBruto[i] != "")
                                        arqXML.WriteLine("\t\t\t\t<pesoB>" + nfec.util.FormataValor(pBruto[i], 3) + "</pesoB>");
                                        
                                    // Each volume carries at most one seal, taken from the same
                                    // position in transp[27].
                                    if (lacres[i]!="")
                                    {
                                        arqXML.WriteLine("<lacres>");
                                        arqXML.WriteLine("\t<nLacre>"+ lacres[i] +"</nLacre>");
                                        arqXML.WriteLine("</lacres>");
                                    }
                                    
                                    arqXML.WriteLine("\t\t\t</vol>");
                                }
                        }
                        // transp closes. It is written for every document that gets this far, with
                        // at least modFrete.
                        arqXML.WriteLine("\t\t</transp>");

                        // COBRANÇA
                        if (cobr[2] != "" && cobr[2] != "0")
                        {
                            // cobr is written when cobr[2] is set and is not "0". fat needs
                            // cobr[0], cobr[1] and cobr[2] all set, plus an optional discount from
                            // cobr[6]; without them only the dup entries appear.
                            arqXML.WriteLine("\t\t<cobr>");
                            if (!string.IsNullOrEmpty(cobr[0]) && !string.IsNullOrEmpty(cobr[1]) && !string.IsNullOrEmpty(cobr[2]))
                            {
                                arqXML.WriteLine("\t\t\t<fat>");
                                if (!string.IsNullOrEmpty(cobr[0]))
                                    arqXML.WriteLine("\t\t\t\t<nFat>" + cobr[0] + "</nFat>");
                                if (!string.IsNullOrEmpty(cobr[1]))
                                    arqXML.WriteLine("\t\t\t\t<vOrig>" + nfec.util.FormataValor(cobr[1], 2) + "</vOrig>");

                                if (!string.IsNullOrEmpty(cobr[6]))
                                    arqXML.WriteLine("\t\t\t\t<vDesc>" + nfec.util.FormataValor(cobr[6], 2) + "</vDesc>");
                                if (!string.IsNullOrEmpty(cobr[2]))
                                    arqXML.WriteLine("\t\t\t\t<vLiq>" + nfec.util.FormataValor(cobr[2], 2) + "</vLiq>");

                                arqXML.WriteLine("\t\t\t</fat>");
                            }
                            // Installments come as parallel lists in cobr[3] to cobr[5], counted
                            // by cobr[3]. Empty numbers are skipped, due dates are written as
                            // given, and values go through FormataValor with 2.
                            string[] cobr_nDup = cobr[3].Split(Convert.ToChar(";"));
                            string[] cobr_dVenc = cobr[4].Split(Convert.ToChar(";"));
                            string[] cobr_vDup = cobr[5].Split(Convert.ToChar(";"));
                            for (int i = 0; i < cobr_nDup.Length; i++)
                                if (cobr_nDup[i] != "")
                                {
                                    arqXML.WriteLine("\t\t\t<dup>");
                                    arqXML.WriteLine("\t\t\t\t<nDup>" + cobr_nDup[i] + "</nDup>");
                                    arqXML.WriteLine("\t\t\t\t<dVenc>" + cobr_dVenc[i] + "</dVenc>");
                                    arqXML.WriteLine("\t\t\t\t<vDup>" + nfec.util.FormataValor(cobr_vDup[i], 2) + "</vDup>");
                                    arqXML.WriteLine("\t\t\t</dup>");
                                }
                            arqXML.WriteLine("\t\t</cobr>");
                        }

                        // PAGAMENTO
                        string[] pagTipo = pag[0].Split(Convert.ToChar(";"));
                        // The payment lists are split before the pag[0] test, so every slot is
                        // read even when no payment group is written. Positions are shared: entry
                        // i of each list belongs to the i-th payment type.
                        string[] pagValor = pag[1].Split(Convert.ToChar(";"));
                        string[] descPag = pag[8].Split(Convert.ToChar(";"));
                        string[] pagcard_tpIntegra = pag[2].Split(Convert.ToChar(";"));
                        string[] pagcard_CNPJ = pag[3].Split(Convert.ToChar(";"));
                        string[] pagcard_tBand = pag[4].Split(Convert.ToChar(";"));
                        string[] pagcard_cAut = pag[5].Split(Convert.ToChar(";"));
                        string[] pag_indPag = pag[7].Split(Convert.ToChar(";"));

                        // PAGAMENTO
                        if (!string.IsNullOrEmpty(pag[0]))
                        {
                            // One detPag is written per non-empty entry in pag[0], and vTroco from
                            // pag[6] follows all of them, once.
                            arqXML.WriteLine("\t\t<pag>");
                            for (int i = 0; i < pagTipo.Length; i++)
                                if (!string.IsNullOrEmpty(pagTipo[i]))
                                {
                                    arqXML.WriteLine("\t\t    <detPag>");
                                    // indPag for a payment comes from pag[7] at the same position.
                                    // When that entry is missing or empty, ide[3] is used instead,
                                    // but only if ide[3] is set and VerProc is "4.00".
                                    if (i <= pag_indPag.Length - 1 && pag_indPag[i] != "") arqXML.WriteLine("\t\t\t<indPag>" + pag_indPag[i] + "</indPag>");
                                    else if (!string.IsNullOrEmpty(ide[3]) && key.GetValue("VerProc").ToString() == "4.00") arqXML.WriteLine("\t\t\t<indPag>" + ide[3] + "</indPag>");
                                    if (i <= pagTipo.Length - 1)
                                        arqXML.WriteLine("\t\t\t\t<tPag>" + pagTipo[i] + "</tPag>");

                                    // xPag from pag[8] is escaped and written only when the entry
                                    // at this position exists and is non-empty.
                                    if (pag[8] != "")
                                        if (i <= descPag.Length - 1)
                                            if (descPag[i] != "")
                                                arqXML.WriteLine("\t\t\t\t<xPag>" + SecurityElement.Escape(descPag[i]) + "</xPag>");

                                    // Type "90" writes vPag 0.00 and ignores the pag[1] entry; any
                                    // other type writes its pag[1] entry as given, with no
                                    // formatting. In both cases vPag is omitted when pag[1] has no
                                    // entry at this position.
                                    switch (pagTipo[i])
                                    {
                                        case "90": //SEM PAGAMENTO
                                            if (i <= pagValor.Length - 1)
                                                arqXML.WriteLine("\t\t\t\t<vPag>0.00</vPag>");
                                            break;
                                        default:
                                            if (i <= pagValor.Length - 1)
                                                arqXML.WriteLine("\t\t\t\t<vPag>" + pagValor[i] + "</vPag>");
                                            break;
                                    }
                                    // Card data is built in a StringBuilder and written only when
                                    // at least one of tpIntegra, CNPJ, tBand or cAut has an entry
                                    // at this position, so an empty card wrapper is never written.
                                    // The whole card step is skipped when pag[2] is empty, even if
                                    // the other card lists have values.
                                    if (!string.IsNullOrEmpty(pag[2]))
                                    {
                                        StringBuilder card = new StringBuilder();
                                        card.AppendLine("  <card>");
                                        bool temCard = false;
                                        if (i <= pagcard_tpIntegra.Length - 1)
                                            if (pagcard_tpIntegra[i] != "")
                                            {
                                                card.AppendLine("      <tpIntegra>" + pagcard_tpIntegra[i] + "</tpIntegra>");
                                                temCard = true;
                                            }
                                        if (i <= pagcard_CNPJ.Length - 1)
                                            if (pagcard_CNPJ[i] != "")
                                            {
                                                card.AppendLine("      <CNPJ>" + pagcard_CNPJ[i] + "</CNPJ>");
                                                temCard = true;
                                            }
                                        if (i <= pagcard_tBand.Length - 1)
                                            if (pagcard_tBand[i] != "")
                                            {
                                                card.AppendLine("      <tBand>" + pagcard_tBand[i] + "</tBand>");
                                                temCard = true;
                                            }
                                        if (i <= pagcard_cAut.Length - 1)
                                            if (pagcard_cAut[i] != "")
                                            {
                                                card.AppendLine("      <cAut>" + pagcard_cAut[i] + "</cAut>");
                                                temCard = true;
                                            }
                                        card.AppendLine("  </card>");
                                        if (temCard)
                                            arqXML.WriteLine(card.ToString());
                                    }
                                    arqXML.WriteLine("\t\t    </detPag>");
                                }

                            if (!string.IsNullOrEmpty(pag[6]))
                                arqXML.WriteLine("      <vTroco>" + pag[6] + "</vTroco>");

                            arqXML.WriteLine("\t\t</pag>");
                        }


                        //ADICIONAIS
                        arqXML.WriteLine("\t\t<infAdic>");
                        // infAdic is opened on every run. infAdFisco is trimmed, cut to 250 and
                        // escaped.
                        if (!string.IsNullOrEmpty(infAdic[0]))
                            arqXML.WriteLine("\t\t\t<infAdFisco>" + SecurityElement.Escape(nfec.util.CortaTexto(infAdic[0].Trim(), 250)) + "</infAdFisco>");
                        if (!string.IsNullOrEmpty(infAdic[1]))
                        {
                            // A "|" in infAdic[1] splits it into several infCpl elements, each
                            // trimmed, cut to 5000 and escaped. "a|b" gives two infCpl elements,
                            // and a trailing "|" adds one more built from an empty piece.
                            if (infAdic[1].Contains("|"))
                            {
                                string[] infcompl = infAdic[1].Split('|');
                                for (int i = 0; i < infcompl.Length; i++)
                                    arqXML.WriteLine("\t\t\t<infCpl>" + SecurityElement.Escape(nfec.util.CortaTexto(infcompl[i].Trim(), 5000)) + "</infCpl>");
                            }
                            else
                                arqXML.WriteLine("\t\t\t<infCpl>" + SecurityElement.Escape(nfec.util.CortaTexto(infAdic[1].Trim(), 5000)) + "</infCpl>");
                        }

                        if (infAdic[2].Trim() != "")
                        {
                            // infAdic[2], [3] and [4] each produce an obsCont with a fixed xCampo
                            // attribute when their trimmed text is non-empty.
                            arqXML.WriteLine("<obsCont xCampo=\"Vendedor\">");
                            arqXML.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[2].Trim()) + "</xTexto>");
                            arqXML.WriteLine("</obsCont>");
                        }

                        if (infAdic[3].Trim() != "")
                        {
                            arqXML.WriteLine("<obsCont xCampo=\"Pedido\">");
                            arqXML.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[3].Trim()) + "</xTexto>");
                            arqXML.WriteLine("</obsCont>");
                        }

                        if (infAdic[4].Trim() != "")
                        {
                            arqXML.WriteLine("<obsCont xCampo=\"Outros\">");
                            arqXML.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[4].Trim()) + "</xTexto>");
                            arqXML.WriteLine("</obsCont>");
                        }

                        if (!string.IsNullOrEmpty(infAdic[5]) && !string.IsNullOrEmpty(infAdic[6]))
                        {
                            string[] nProc = infAdic[5].Split(';');
                            string[] indProc = infAdic[6].Split(';');

                            // ProcRef pairs run up to the length of the shorter list: nProc
                            // "a;b;c" with indProc "1;2" writes two pairs. An empty nProc entry is
                            // skipped but still uses up its position.
                            for(int i = (nProc.Length < indProc.Length) ? nProc.Length : indProc.Length, j = 0; j < i;j++)
                            {
                                if(!string.IsNullOrEmpty(nProc[j]))
                                {
                                    arqXML.WriteLine("<ProcRef>");
                                    arqXML.WriteLine("  <nProc>" + nProc[j].Trim() + "</nProc>");
                                    arqXML.WriteLine("  <indProc>" + indProc[j].Trim() + "</indProc>");
                                    arqXML.WriteLine("</ProcRef>");
                                }
                            }
                        }

                        // infAdic closes; exporta and compra follow as siblings inside infNFe.
                        arqXML.WriteLine("\t\t</infAdic>");

                        //COMEXT

                        if (dest[15].Trim() != "")
                        {
                            // exporta opens when dest[15] has non-space text. dest[16] is written
                            // inside it on every such run, and dest[39] only when it is non-blank.
                            arqXML.WriteLine("<exporta>");
                            arqXML.WriteLine("  <UFSaidaPais>" + dest[15] + "</UFSaidaPais>");
                            arqXML.WriteLine("  <xLocExporta>" + dest[16] + "</xLocExporta>");
                            if (dest[39].Trim() != "")
                                arqXML.WriteLine("  <xLocDespacho>" + dest[39] + "</xLocDespacho>");
                            arqXML.WriteLine("</exporta>");
                        }

                        if (!string.IsNullOrEmpty(dest[17]) || !string.IsNullOrEmpty(dest[18]) || !string.IsNullOrEmpty(dest[19]))
                        {
                            // compra opens if any of dest[17] to dest[19] is set, and writes only
                            // the ones that are set.
                            arqXML.WriteLine("<compra>");
                            if (dest[17] != "") arqXML.WriteLine("   <xNEmp>" + dest[17] + "</xNEmp>");
                            if (dest[18] != "") arqXML.WriteLine("   <xPed>" + dest[18] + "</xPed>");
                            if (dest[19] != "") arqXML.WriteLine("   <xCont>" + dest[19] + "</xCont>");
                            arqXML.WriteLine("</compra>");
                        }

                        // RESPONSÁVEL TÉCNICO
                        string CNPJRespTec = nfec.util.ParametroConfig("RespTec", "CNPJ", "");
                        // The technical contact values come from nfec.util.ParametroConfig under
                        // RespTec, each with "" passed as the fallback, and not from the registry
                        // key.
                        string xContatoRespTec = nfec.util.ParametroConfig("RespTec", "xContato", "");
                        string emailRespTec = nfec.util.ParametroConfig("RespTec", "email", "");

                        if (CNPJRespTec != string.Empty || xContatoRespTec != string.Empty || emailRespTec != string.Empty)
                        {
                            // The CSRT id, CSRT and phone are read only when at least one of CNPJ,
                            // contact or email is present.
                            string idCSRT = nfec.util.ParametroConfig("RespTec", "CSRTid", "");
                            string CSRT = nfec.util.ParametroConfig("RespTec", "CSRT", "");
                            string foneRespTec = nfec.util.ParametroConfig("RespTec", "fone", "");

                            // With trace enabled, the CNPJ is shown in a message box before the
                            // group is written.
                            if (TraceAtivo)
                                nfec.util.MostrarMensagem("CNPJ do Responsável Técnico:\r\n" + CNPJRespTec,
                            "API NFeDLL", MessageBoxButtons.OK, MessageBoxIcon.Information);

                            arqXML.WriteLine("<infRespTec>");
                            // More than 11 characters writes CNPJ, 1 to 11 characters writes CPF,
                            // and an empty value writes no document element.
                            if (CNPJRespTec.Length > 11)
                                arqXML.WriteLine("          <CNPJ>" + CNPJRespTec + "</CNPJ>");
                            else
                            if (CNPJRespTec.Length > 0)
                                arqXML.WriteLine("          <CPF>" + CNPJRespTec + "</CPF>");
                            if (xContatoRespTec != String.Empty) arqXML.WriteLine("          <xContato>" + xContatoRespTec + "</xContato>");
                            if (emailRespTec != String.Empty) arqXML.WriteLine("          <email>" + emailRespTec + "</email>");
                            if (foneRespTec != string.Empty) arqXML.WriteLine("          <fone>" + foneRespTec + "</fone>");
                            // idCSRT is written whenever it is set, whether or not CSRT itself is
                            // set.
                            if (idCSRT != string.Empty) arqXML.WriteLine("          <idCSRT>" + idCSRT + "</idCSRT>");
                            // The hash input is the CSRT followed by the access key without its
                            // "NFe" prefix. For "NFe" plus 44 digits, the 44 digits are appended
                            // to the CSRT before HashCsrt is called.
                            if (CSRT != string.Empty) arqXML.WriteLine("          <hashCSRT>" + HashCsrt(CSRT + sRetorno.Replace("NFe", "")) + "</hashCSRT>");
                            arqXML.WriteLine("</infRespTec>");
                        }
                        // If an exception stops writing before this point, these closing tags are
                        // not written and the file ends where the failure happened.
                        arqXML.WriteLine("\t</infNFe>");
                        arqXML.WriteLine("</NFe>");
                    }
                    catch (Exception ex)
                    {
                        // The message returned by MostrarMensagem is appended to sRetorno. After a
                        // writing error, the return value is the "NFe" key followed by that
                        // message, and the method still goes on to closing and signing.
                        sRetorno =  sRetorno + nfec.util.MostrarMensagem("Erro inesperado ao gerar NF-e\r\n" + ex.Message,
                        "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    finally
                    {
                        // Whether or not writing succeeded, the writer is closed here, which
                        // flushes the buffered lines, and the registry key is closed. Signing
                        // below therefore works on the finished file.
                        arqXML.Close();
                        arqXML.Dispose();
                        key.Close();
                    }



                    // Signing runs only when requested and when the file exists. It receives the
                    // file path and the text "infNFe", the name of the element whose Id is the
                    // access key.
                    if (assinar)
                    { if (System.IO.File.Exists(arquivo)) AssinarArquivoXML(arquivo, "infNFe"); }

                    // On success this is "NFe" plus the access key, the same text as the infNFe Id
                    // and the file name.
                    return sRetorno;
                }
                else
                {
                    // Returned when nfec.util.Autentica fails, in which case no file is written.
                    return "Falha na geração do arquivo";
                }
            }
            catch (Exception ex)
            {
                // Anything thrown outside the writing block, such as a missing registry value read
                // before the file opens or an absent output folder, ends here. The registry key is
                // closed, and the message shown becomes the return value.
                if (key != null)
                    key.Close();
                return nfec.util.MostrarMensagem("Erro inesperado ao gerar NFC-e\r\n" + ex.Message,
                        "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

    }
}
