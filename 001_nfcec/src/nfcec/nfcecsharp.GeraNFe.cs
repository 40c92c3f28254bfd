/*
 * Builds an electronic fiscal document (NF-e) as XML, one line at a time, from arrays indexed by
 * position and from values stored in the registry. It writes the XML to a file named after the
 * access key, can sign that file, and returns the key. GeraNFe checks nfec.util.Autentica first.
 * It then opens the registry key chvprm to read the issuer's UF, CNPJ, base path, environment and
 * version, and derives the key through ChaveAcessoNFe. After that it writes ide, emit, dest,
 * retirada/entrega, autXML, one det per detProd row with its taxes, total, transp, pag,
 * infIntermed, infAdic and exporta, always in that fixed order. Errors raised while the file is
 * written are shown in a message box and returned as text. AssinarArquivoXML runs only after the
 * writer and the registry key are closed.
 */
using System;
using Microsoft.Win32;
using System.IO;
using System.Security;
using System.Windows.Forms;

namespace nfcec
{
	public partial class nfcecsharp : Infecsharp
	{
        
		/// <summary>
		/// Every argument is a positional slot array, and the method reads fixed indices up to
		/// ide[39], dest[39], total[34], infAdic[4] and PagList[5]. detProd needs at least 210
		/// columns per row because column 209 is read. An index past the end inside the try throws
		/// IndexOutOfRangeException, which the catch turns into the returned error text. There are
		/// three possible results: the "NFe"-prefixed key, an error message starting "Erro
		/// inesperado", or the fixed failure text. The caller has to tell them apart by content.
		/// </summary>
		public string GeraNFe(string[] ide, string[] emit, string[] dest, string[,] detProd, string[] total, string[] transp, string[] cobr, string[] infAdic, string[] autXML, string[] PagList, bool assinar)
		{
            // When Autentica is false, nothing is read from the registry and no file is created.
            // The method goes straight to the fixed failure string in the else branch.
            if (nfec.util.Autentica()==true)
            {
                
                // This is replaced by the prefixed key before any use. The same value is used as
                // the infNFe Id, as the file name and as the return value.
                string _chave = string.Empty;

                // The key is opened with write access because the second argument is true. The
                // finally block closes it, after the writer has been closed.
                Microsoft.Win32.RegistryKey myKey;
                // OpenSubKey returns null when chvprm does not exist. The first GetValue call
                // would then throw NullReferenceException. That happens here, before the try, so
                // the exception leaves the method directly instead of reaching the message box.
                myKey = Registry.CurrentUser.OpenSubKey(chvprm,true);

                // The key is built from registry UF and CNPJ plus ide[7], ide[4], ide[5], ide[6],
                // ide[11] and ide[1]. The same slots are written below as dhEmi, mod, serie, nNF,
                // tpEmis and cNF, so the key agrees with the document body. A non-numeric slot
                // makes Convert.ToInt32 throw FormatException, which is also outside the try.
                string vchave = ChaveAcessoNFe(
                    myKey.GetValue("UnidadeFederada").ToString(),
                    ide[7], myKey.GetValue("CNPJ").ToString(),
                    System.Convert.ToInt32(ide[4]), System.Convert.ToInt32(ide[5]), System.Convert.ToInt32(ide[6]),
                    System.Convert.ToInt32(ide[11]),System.Convert.ToInt32(ide[1]));
                // For example, a 44-digit vchave gives a 47-character _chave, and the "NFe" prefix
                // takes indices 0 to 2.
                _chave = "NFe" + vchave;

                // An empty PathPrincipal falls back to the executable's folder. For example,
                // PathPrincipal "D:\NF" gives "D:\NF\nfce\arquivos\NFe<key>.xml". The subfolders
                // are not created here, so a missing folder makes the writer constructor throw
                // inside the try.
                string pathNota = (myKey.GetValue("PathPrincipal").ToString() == string.Empty ? Application.StartupPath : myKey.GetValue("PathPrincipal").ToString()) +
                    "\\nfce\\arquivos\\" + _chave + ".xml";
                // Passing false overwrites any earlier file with the same key. The writer is
                // created inside the try, so a failure to open it still closes myKey.
                StreamWriter xml = null;
                // Any exception inside the try is shown in a message box and returned in place of
                // the key. A partly written file can remain on disk, and it is not signed.
                try
                {                    
                    // A StreamWriter built from a path writes UTF-8 without a byte order mark by
                    // default, which matches the declaration written on the next line.
                    xml = new StreamWriter(pathNota, false);
                    xml.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                    xml.WriteLine("<NFe xmlns =\"http://www.portalfiscal.inf.br/nfe\" >");
                    // The version attribute uses the null-conditional call, so a missing VerProc
                    // value gives versao="". The verProc element further down calls ToString
                    // directly, so the same missing value throws there and ends in the catch.
                    xml.WriteLine("<infNFe Id=\"" + _chave + "\" versao=\"" + myKey.GetValue("VerProc")?.ToString() + "\">");
                    xml.WriteLine("\t\t<ide>");                   
                    // cUF is the code that CodUFIBGE returns for the registry UF. The emitter's UF
                    // element further down writes the raw registry value instead.
                    xml.WriteLine("\t\t    <cUF>" + nfec.util.CodUFIBGE(myKey.GetValue("UnidadeFederada").ToString()).ToString() + "</cUF>");
                    // cNF is the code of the access key, padded to its 8 digits.
                    xml.WriteLine("\t\t\t<cNF>" + string.Format("{0:D8}", System.Convert.ToInt32(ide[1])) + "</cNF>");
                    // Only natOp is passed through LimpaTexto; the neighbouring ide slots are
                    // copied as given.
                    xml.WriteLine("\t\t\t<natOp>" + nfec.util.LimpaTexto(ide[2]) + "</natOp>");
                    // indPag, mod, tpNF, idDest and cMunFG come straight from ide slots 3, 4, 9,
                    // 25 and 10 with no checks, so the caller must already supply values in their
                    // final form.
                    xml.WriteLine("\t\t\t<indPag>" + ide[3] + "</indPag>");
                    xml.WriteLine("\t\t\t<mod>" + ide[4] + "</mod>");
                    // serie and nNF are trimmed here, while their untrimmed values went through
                    // Convert.ToInt32 for the key. Convert.ToInt32 also accepts surrounding
                    // spaces, so both paths see the same number.
                    xml.WriteLine("\t\t\t<serie>" + ide[5].Trim() + "</serie>");
                    xml.WriteLine("\t\t\t<nNF>" + ide[6].Trim() + "</nNF>");
                    // dhEmi is ide[7], the same slot passed into the key, so the date in the key
                    // and in the body cannot drift apart.
                    xml.WriteLine("\t\t\t<dhEmi>" + ide[7] + "</dhEmi>");
                    xml.WriteLine("\t\t\t<tpNF>" + ide[9] + "</tpNF>");
                    xml.WriteLine("\t\t\t<idDest>" + ide[25] + "</idDest>"); //Programando em 07/07/2015
                    xml.WriteLine("\t\t\t<cMunFG>" + ide[10] + "</cMunFG>");
                    // Ambiente is read once and written only as tpAmb a few lines below. A missing
                    // registry value throws inside the try.
                    string vambiente = myKey.GetValue("Ambiente").ToString();

                    // tpImp comes from the registry value TipoDanfe, not from ide, so it is fixed
                    // per installation.
                    xml.WriteLine("\t\t\t<tpImp>" + myKey.GetValue("TipoDanfe").ToString() + "</tpImp>");
                    xml.WriteLine("\t\t\t<tpEmis>" + ide[11] + "</tpEmis>");
                    // cDV is taken as a character from the prefixed key. Index 46 is the last
                    // digit of a 44-digit vchave, because "NFe" takes indices 0 to 2. A shorter
                    // key throws IndexOutOfRangeException, which is caught below.
                    xml.WriteLine("\t\t\t<cDV>" + _chave[46] + "</cDV>"); //Programado em 06/07/2015
                    xml.WriteLine("\t\t\t<tpAmb>" + vambiente + "</tpAmb>");
                    // finNFe comes from ide[12]. The value "4" there later enables the
                    // impostoDevol group for each item.
                    xml.WriteLine("\t\t\t<finNFe>" + ide[12] + "</finNFe>");
                    xml.WriteLine("\t\t\t<indFinal>" + ide[14] + "</indFinal>"); //Programado em 06/07/2015
                    xml.WriteLine("\t\t\t<indPres>" + ide[26] + "</indPres>"); //Programado em 06/07/2015
                    // indIntermed is written only when ide[37] is neither null nor empty. The
                    // infIntermed group near the end uses its own test on ide[38] and ide[39].
                    if (!string.IsNullOrEmpty(ide[37])) xml.WriteLine("      <indIntermed>" + ide[37] + "</indIntermed>");                    
                    // procEmi is always the literal 0, and verProc below repeats the registry
                    // VerProc value already used as versao.
                    xml.WriteLine("\t\t\t<procEmi>0</procEmi>"); //Programado em 06/07/2015
                    xml.WriteLine("\t\t\t<verProc>" + myKey.GetValue("VerProc").ToString() + "</verProc>");
                    //Referernciando... 
                    if (ide[13]!= string.Empty || ide[24]!=string.Empty)
                    {
                        xml.WriteLine("<NFref>");
                        // A filled ide[24] makes this refNF, built from ide slots 19 to 24, and
                        // ide[13] is then ignored.
                        if (ide[24]!=string.Empty) //NFe 1.10 e NFCe 1.00
                        {                            
                            xml.WriteLine("      <refNF>");
                            xml.WriteLine("       <cUF>" + ide[19] + "</cUF>");
                            xml.WriteLine("       <AAMM>"+ ide[20] + "</AAMM>");
                            xml.WriteLine("       <CNPJ>"+ ide[21] + "</CNPJ>");
                            xml.WriteLine("       <mod>"+ ide[22] + "</mod>");
                            xml.WriteLine("       <serie>"+ ide[23] + "</serie>");
                            xml.WriteLine("       <nNF>"+ ide[24] + "</nNF>");
                            xml.WriteLine("      </refNF>");                            
                        }
                        else if (ide[13].Length>40) //NFe 2.00 ou superior.
                        {                            
                            xml.WriteLine("       <refNFe>" + ide[13] + "</refNFe>");
                        }
                        else
                        {
                            // The ECF reference reuses ide[13] as nCOO and takes the model and ECF
                            // number from ide[17] and ide[18].
                            xml.WriteLine("      <refECF>");
                            xml.WriteLine("        <mod>" + ide[17]+ "</mod>");
                            xml.WriteLine("        <nECF>" + ide[18] + "</nECF>");
                            xml.WriteLine("        <nCOO>" + ide[13] + "</nCOO>");
                            xml.WriteLine("      </refECF>");
                        }                            
                        xml.WriteLine("</NFref>");
                    }                        
                    // dhCont and xJust are each optional. xJust is trimmed before LimpaTexto,
                    // while dhCont is written as given.
                    if (ide[15] != string.Empty) xml.WriteLine("      <dhCont>" + ide[15] + "</dhCont>");
                    if (ide[16] != string.Empty) xml.WriteLine("      <xJust>" + nfec.util.LimpaTexto(ide[16].Trim()) + "</xJust>");
                    xml.WriteLine("\t\t</ide>");
                    xml.WriteLine("\t\t<emit>");
                    //Dados do Emitente
                    xml.WriteLine("\t\t\t<CNPJ>" + nfec.util.LimpaTexto(myKey.GetValue("CNPJ").ToString()) + "</CNPJ>");
                    // Fields are cleaned in different ways. xNome uses LimpaTextoSemHifen and
                    // xFant uses SecurityElement.Escape, which replaces <, >, &, quotes and
                    // apostrophes with entities. Both pass 60 as the CortaTexto limit.
                    xml.WriteLine("\t\t\t<xNome>" + nfec.util.CortaTexto(nfec.util.LimpaTextoSemHifen(emit[0]), 60) + "</xNome>");
                    xml.WriteLine("\t\t\t<xFant>" + SecurityElement.Escape(nfec.util.CortaTexto(emit[1], 60)) + "</xFant>");
					xml.WriteLine("\t\t\t\t<enderEmit>");
                    xml.WriteLine("\t\t\t\t\t<xLgr>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(emit[2]), 60) + "</xLgr>");
                    // An empty street number is written as 0, so nro is never left out for the
                    // emitter.
                    if (emit[3] == string.Empty) xml.WriteLine("\t\t\t\t\t<nro>0</nro>"); else xml.WriteLine("\t\t\t\t\t<nro>" + emit[3] + "</nro>");
                    // xCpl for the emitter is escaped but not passed through LimpaTexto or given a
                    // length limit, unlike xLgr and xBairro.
                    if (emit[4] != string.Empty) xml.WriteLine("\t\t\t\t\t<xCpl>" + SecurityElement.Escape(emit[4]) + "</xCpl>");
                    xml.WriteLine("\t\t\t\t\t<xBairro>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(emit[5]), 60) + "</xBairro>");
                    xml.WriteLine("\t\t\t\t\t<cMun>" + emit[6] + "</cMun>");
                    xml.WriteLine("\t\t\t\t\t<xMun>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(emit[7]), 60) + "</xMun>");
                    xml.WriteLine("\t\t\t\t\t<UF>" + myKey.GetValue("UnidadeFederada")?.ToString() + "</UF>");
                    // CEP has spaces removed after LimpaTexto, so a value such as "01310 100"
                    // becomes "01310100".
                    xml.WriteLine("\t\t\t\t\t<CEP>" + nfec.util.LimpaTexto(emit[8]).Replace(" ", string.Empty).Trim() + "</CEP>");
                    // Country code and name are constants for the emitter, unlike dest, where both
                    // come from slots 10 and 11.
                    xml.WriteLine("\t\t\t\t\t<cPais>1058</cPais>");
                    xml.WriteLine("\t\t\t\t\t<xPais>BRASIL</xPais>");
                    // The phone is first passed to CortaTextoEsquerda with 12 and only then loses
                    // its spaces, so the result can be shorter than 12 characters.
                    if (emit[9] != string.Empty) xml.WriteLine("\t\t\t\t\t<fone>" + nfec.util.CortaTextoEsquerda(nfec.util.LimpaTexto(emit[9]), 12).Replace(" ", string.Empty) + "</fone>");
                    xml.WriteLine("\t\t\t\t</enderEmit>");
                    // IE is always written, even when emit[10] is empty, and spaces are removed
                    // from it.
                    xml.WriteLine("\t\t\t<IE>" + nfec.util.LimpaTexto(emit[10]).Replace(" ", string.Empty) + "</IE>");
                    // IEST comes from emit[13] and appears only when that slot is filled. Note
                    // that it is written before IM.
                    if (emit[13] != string.Empty)  xml.WriteLine("\t\t\t<IEST>" + nfec.util.LimpaTexto(emit[13]) + "</IEST>");
                    // IM and CNAE are tied together: both depend only on emit[11]. CNAE is
                    // written, possibly empty, whenever IM is present.
                    if (emit[11] != string.Empty)
                    {
                        xml.WriteLine("\t\t\t<IM>" + nfec.util.LimpaTexto(emit[11]).Replace(" ", string.Empty) + "</IM>");
                        xml.WriteLine("\t\t\t<CNAE>" + nfec.util.LimpaTexto(emit[12]).Replace(" ", string.Empty) + "</CNAE>");
                    }
                    // CRT from emit[14] is always written after LimpaTexto.
                    xml.WriteLine("\t\t\t<CRT>" + nfec.util.LimpaTexto(emit[14]) + "</CRT>");
                    xml.WriteLine("\t\t</emit>");

                    //=========================================================================================================

                    if ((dest[38]+dest[0])!=string.Empty)
                    {
                        xml.WriteLine("\t\t<dest>");
                        // A foreign id takes precedence. When dest[38] is filled, neither CPF/CNPJ
                        // nor xNome is written, only idEstrangeiro.
                        if (dest[38]==string.Empty)
                        {
                            if (!string.IsNullOrEmpty(dest[0]))
                            {
                                //Passa testar para CPF da nota
                                if (nfec.util.LimpaTexto(dest[0]).Length > 11)
                                    xml.WriteLine("\t\t\t<CNPJ>" + nfec.util.LimpaTexto(dest[0]) + "</CNPJ>");
                                else xml.WriteLine("\t\t\t<CPF>" + nfec.util.LimpaTexto(dest[0]) + "</CPF>");
                            }
                            if (dest[1]!=string.Empty) xml.WriteLine("\t\t\t<xNome>" + nfec.util.CortaTexto(nfec.util.LimpaTextoSemHifen(dest[1]), 60) + "</xNome>");
                        }                            
                        else
                        {
                            xml.WriteLine("\t\t\t<idEstrangeiro>" + dest[38] + "</idEstrangeiro>");
                        }                            
                        // enderDest appears only if at least one of dest slots 2 to 12 has text.
                        // Each child element is then written only when its own slot is filled.
                        if ((dest[2] + dest[3] + dest[4] + dest[5] + dest[6] + dest[7] + dest[8] + dest[9] + dest[10] + dest[11] + dest[12]) != string.Empty)
                        {
                            xml.WriteLine("\t\t\t\t<enderDest>");
                            if (dest[2] != string.Empty) xml.WriteLine("\t\t\t\t\t<xLgr>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[2]), 60) + "</xLgr>");
                            if (dest[3] != string.Empty) xml.WriteLine("\t\t\t\t\t<nro>" + dest[3] + "</nro>");
        					// xCpl is the one address field tested after Trim, so a complement
        					// made only of spaces is left out.
        					if (dest[4].Trim() != string.Empty) xml.WriteLine("\t\t\t\t\t<xCpl>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[4]),60) + "</xCpl>");
                            if (dest[5] != string.Empty) xml.WriteLine("\t\t\t\t\t<xBairro>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[5]),60) + "</xBairro>");
                            if (dest[6] != string.Empty) xml.WriteLine("\t\t\t\t\t<cMun>" + dest[6] + "</cMun>");
                            if (dest[7] != string.Empty) xml.WriteLine("\t\t\t\t\t<xMun>" + dest[7] + "</xMun>");
                            if (dest[8] != string.Empty) xml.WriteLine("\t\t\t\t\t<UF>" + dest[8] + "</UF>");
                            if (dest[9] != string.Empty) xml.WriteLine("\t\t\t\t\t<CEP>" + nfec.util.LimpaTexto(dest[9]).Trim().Replace(" ", string.Empty) + "</CEP>");
                            if (dest[10] != string.Empty) xml.WriteLine("\t\t\t\t\t<cPais>" + dest[10] + "</cPais>");
                            if (dest[11] != string.Empty) xml.WriteLine("\t\t\t\t\t<xPais>" + dest[11] + "</xPais>");
                            // The phone test runs on the cleaned text, so a value that LimpaTexto
                            // empties is left out rather than written as an empty fone.
                            if (nfec.util.LimpaTexto(dest[12]) != string.Empty) xml.WriteLine("\t\t\t\t\t<fone>" + nfec.util.CortaTextoEsquerda(nfec.util.LimpaTexto(dest[12]),12).Replace(" ", string.Empty) + "</fone>");
                            xml.WriteLine("\t\t\t\t</enderDest>");
                        }
                        // indIEDest is written when dest[37] is filled. IE is suppressed whenever
                        // dest[37] is "2", even if dest[13] holds a value.
                        if (dest[37] != string.Empty) xml.WriteLine("\t\t\t\t\t<indIEDest>" + dest[37] + "</indIEDest>"); 
                        if (dest[13] != string.Empty && dest[37]!="2") xml.WriteLine("\t\t\t<IE>" + dest[13] + "</IE>");
                        // ISUF has spaces removed, and email is passed to CortaTexto with 60.
                        if (dest[14] != string.Empty) xml.WriteLine("\t\t\t<ISUF>" + dest[14].Replace(" ", string.Empty) + "</ISUF>");
                        if (dest[20] != string.Empty) xml.WriteLine("\t\t\t<email>" + nfec.util.CortaTexto(dest[20],60) + "</email>");
                        xml.WriteLine("\t\t</dest>");
                    }
                    //Local de retirada
                    if (dest[22] != string.Empty)
                    {
                        // Inside retirada, the document in dest[21] uses the same
                        // more-than-11-characters CNPJ/CPF test. An empty document therefore gives
                        // an empty CPF element.
                        xml.WriteLine("\t\t<retirada>");
                        if (nfec.util.LimpaTexto(dest[21]).Length > 11) xml.WriteLine("\t\t\t<CNPJ>" + nfec.util.LimpaTexto(dest[21]) + "</CNPJ>"); else xml.WriteLine("\t\t\t<CPF>" + nfec.util.LimpaTexto(dest[21]) + "</CPF>");
                        xml.WriteLine("\t\t\t\t\t<xLgr>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[22]),60) + "</xLgr>");
                        // As for the emitter, an empty number becomes 0. xBairro, cMun, xMun and
                        // UF are always written once the group is open.
                        if (dest[23] == string.Empty) xml.WriteLine("\t\t\t\t\t<nro>0</nro>"); else xml.WriteLine("\t\t\t\t\t<nro>" + dest[23] + "</nro>");
                        if (dest[24].Trim() != string.Empty) xml.WriteLine("\t\t\t\t\t<xCpl>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[24]),60) + "</xCpl>");
                        xml.WriteLine("\t\t\t\t\t<xBairro>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[25]),60) + "</xBairro>");
                        xml.WriteLine("\t\t\t\t\t<cMun>" + dest[26] + "</cMun>");
                        xml.WriteLine("\t\t\t\t\t<xMun>" + dest[27] + "</xMun>");
                        xml.WriteLine("\t\t\t\t\t<UF>" + dest[28] + "</UF>");
                        xml.WriteLine("\t\t</retirada>");
                    }
    				//Local da Entrega
	    			if (dest[30] != string.Empty)
		    		{
			    		// The delivery group mirrors retirada in dest slots 29 to 36 and is opened
			    		// only when the street in dest[30] is filled.
			    		xml.WriteLine("\t\t<entrega>");
				    	if (nfec.util.LimpaTexto(dest[29]).Length > 11) xml.WriteLine("\t\t\t<CNPJ>" + nfec.util.LimpaTexto(dest[29]) + "</CNPJ>"); else xml.WriteLine("\t\t\t<CPF>" + nfec.util.LimpaTexto(dest[29]) + "</CPF>");
					    xml.WriteLine("\t\t\t\t\t<xLgr>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[30]),60) + "</xLgr>");
                        if (dest[31] == string.Empty) xml.WriteLine("\t\t\t\t\t<nro>0</nro>"); else xml.WriteLine("\t\t\t\t\t<nro>" + dest[31] + "</nro>");
    					if (dest[32].Trim() != string.Empty) xml.WriteLine("\t\t\t\t\t<xCpl>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[32]),60) + "</xCpl>");
                        xml.WriteLine("\t\t\t\t\t<xBairro>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(dest[33]),60) + "</xBairro>");
    					xml.WriteLine("\t\t\t\t\t<cMun>" + dest[34] + "</cMun>");
    					xml.WriteLine("\t\t\t\t\t<xMun>" + dest[35] + "</xMun>");
    					xml.WriteLine("\t\t\t\t\t<UF>" + dest[36] + "</UF>");
    					xml.WriteLine("\t\t</entrega>");
	    			}
                    //Aunorizacao para baixar o XML

					if (autXML[0]!=string.Empty)
                    {
                        // Only autXML[0] is tested before the loop. Once it is filled, every array
                        // entry gets its own autXML group, chosen as CNPJ or CPF by the same
                        // 11-character test.
                        for (int li = 0; li < autXML.GetLength(0); li++)
                        {
                            xml.WriteLine("\t\t<autXML>");
                            if (nfec.util.LimpaTexto(autXML[li]).Length > 11) xml.WriteLine("\t\t\t<CNPJ>" + nfec.util.LimpaTexto(autXML[li]) + "</CNPJ>"); else xml.WriteLine("\t\t\t<CPF>" + nfec.util.LimpaTexto(autXML[li]) + "</CPF>");
                            xml.WriteLine("\t\t</autXML>");
                        }
                    }

                    // One det group is written per row of detProd's first dimension. A zero-row
                    // array gives an invoice with no det elements.
                    for (int ia = 0; ia < detProd.GetLength(0); ia++)
					{
						// nItem is the row index plus one, so the first row is item 1.
						xml.WriteLine("\t\t<det nItem=\"" + (ia + 1).ToString() + "\">");
						xml.WriteLine("\t\t\t<prod>");
						xml.WriteLine("\t\t\t\t<cProd>" + detProd[ia, 0] + "</cProd>");
                        //Validando cEAN.
                        if (detProd[ia, 1].Length == 8 || detProd[ia,1].Length==12 || detProd[ia,1].Length == 13 || detProd[ia, 1].Length == 14)
                        {
                            // Only codes of length 8, 12, 13 or 14 are copied. For example, a
                            // 13-character code is written, while "12345" produces an empty cEAN
                            // element. A null value throws and ends in the catch.
                            xml.WriteLine("\t\t\t\t<cEAN>" + detProd[ia, 1] + "</cEAN>");
                        }
                        else
                        {
                            xml.WriteLine("\t\t\t\t<cEAN></cEAN>");
                        }
						// cBarra in column 206 is optional and tested against empty only. Its
						// tributary counterpart in column 207 also accepts null.
						if (detProd[ia, 206] != string.Empty) xml.WriteLine("\t\t\t\t<cBarra>" + detProd[ia, 206] + "</cBarra>");
						// xProd is passed to CortaTexto with 120, trimmed, and then escaped. This
						// is the only product text that goes through SecurityElement.Escape here.
						xml.WriteLine("\t\t\t\t<xProd>" + SecurityElement.Escape(nfec.util.CortaTexto(detProd[ia, 2], 120).Trim())  + "</xProd>");
						// NCM is cleaned and passed to CortaTexto with 8. CEST, NVE and EXTIPI
						// follow as optional elements from columns 146, 109 and 4.
						xml.WriteLine("\t\t\t\t<NCM>" + nfec.util.CortaTexto(nfec.util.LimpaTexto(detProd[ia, 3]),8) + "</NCM>"); 
                        if (!string.IsNullOrEmpty(detProd[ia, 146])) xml.WriteLine("\t\t\t\t<CEST>" + detProd[ia, 146] + "</CEST>");
                        if (detProd[ia, 109] != string.Empty)
                        {
                            xml.WriteLine("\t\t\t\t<NVE>" + nfec.util.LimpaTexto(detProd[ia, 109]) + "</NVE>");
                           
                        }
                       
						if (detProd[ia, 4] != string.Empty) xml.WriteLine("\t\t\t\t<EXTIPI>" + detProd[ia, 4] + "</EXTIPI>");
						// CFOP is trimmed, while uCom is written as given and uTrib further down
						// is upper-cased.
						xml.WriteLine("\t\t\t\t<CFOP>" + detProd[ia, 5].Trim() + "</CFOP>");
						xml.WriteLine("\t\t\t\t<uCom>" + detProd[ia, 6] + "</uCom>");
						// The second argument of FormataValor differs by kind: 4 for quantities,
						// 10 for unit values and 2 for money amounts. The tributary fields below
						// follow the same scheme.
						xml.WriteLine("\t\t\t\t<qCom>" + nfec.util.FormataValor(detProd[ia, 7], 4) + "</qCom>");
						xml.WriteLine("\t\t\t\t<vUnCom>" + nfec.util.FormataValor(detProd[ia, 8], 10) + "</vUnCom>");
						xml.WriteLine("\t\t\t\t<vProd>" + nfec.util.FormataValor(detProd[ia, 9], 2) + "</vProd>");
						if (detProd[ia, 10].Length == 8 || detProd[ia, 10].Length == 12 || detProd[ia, 10].Length == 13 || detProd[ia, 10].Length == 14)
                        {
						    // cEANTrib follows the same length rule as cEAN, applied to column 10.
						    xml.WriteLine("\t\t\t\t<cEANTrib>" + detProd[ia, 10] + "</cEANTrib>");
                        }
                        else
                        {
                            xml.WriteLine("\t\t\t\t<cEANTrib></cEANTrib>");
                        }
                        if (!string.IsNullOrEmpty(detProd[ia, 207])) xml.WriteLine("\t\t\t\t<cBarraTrib>" + detProd[ia,207] + "</cBarraTrib>");
						xml.WriteLine("\t\t\t\t<uTrib>" + detProd[ia, 11].ToUpper()+ "</uTrib>");
						xml.WriteLine("\t\t\t\t<qTrib>" + nfec.util.FormataValor(detProd[ia, 12], 4) + "</qTrib>");
						xml.WriteLine("\t\t\t\t<vUnTrib>" + nfec.util.FormataValor(detProd[ia, 13], 10) + "</vUnTrib>");
                        if (detProd[ia, 14] != "") if (System.Convert.ToDouble(detProd[ia, 14]) > 0) xml.WriteLine("\t\t\t\t<vFrete>" + nfec.util.FormataValor(detProd[ia, 14], 2) + "</vFrete>");
                        if (detProd[ia, 15] != "") if (System.Convert.ToDouble(detProd[ia, 15]) > 0) xml.WriteLine("\t\t\t\t<vSeg>" + nfec.util.FormataValor(detProd[ia, 15], 2) + "</vSeg>");
                        if (detProd[ia, 16] != "") if (System.Convert.ToDouble(detProd[ia, 16]) > 0) xml.WriteLine("\t\t\t\t<vDesc>" + nfec.util.FormataValor(detProd[ia, 16], 2) + "</vDesc>");
						if (detProd[ia, 86] != "") if (System.Convert.ToDouble(detProd[ia, 86]) > 0) xml.WriteLine("\t\t\t\t<vOutro>" + nfec.util.FormataValor(detProd[ia, 86], 2) + "</vOutro>");
						// indTot from column 76 is always written and is not checked.
						xml.WriteLine("\t\t\t\t<indTot>" + detProd[ia, 76] + "</indTot>");

						//Implementando a Tag de DI
						if (detProd[ia, 60] != string.Empty)
						{
 							// The import declaration group is opened when column 60 (nDI) is
 							// filled. Columns 61 to 65, 107 and 108 are then written without
 							// checks.
 							xml.WriteLine("           <DI>");
							xml.WriteLine("             <nDI>" + detProd[ia, 60] + "</nDI>");
						    xml.WriteLine("             <dDI>" + detProd[ia, 61] + "</dDI>");
							xml.WriteLine("             <xLocDesemb>" + detProd[ia, 62] + "</xLocDesemb>");
						    xml.WriteLine("             <UFDesemb>" + detProd[ia, 63] + "</UFDesemb>");
						    xml.WriteLine("             <dDesemb>" + detProd[ia, 64] + "</dDesemb>");
                            // vAFRMM from column 133 is written only when tpViaTransp equals "1".
                            xml.WriteLine("             <tpViaTransp>" + detProd[ia, 107] + "</tpViaTransp>");
						    if (detProd[ia, 107]=="1")
						    {
							    xml.WriteLine("             <vAFRMM>" + detProd[ia, 133] + "</vAFRMM>");
						    }
						    // The third-party CNPJ and UFTerceiro in columns 135 and 136 are
						    // written whenever tpIntermedio is anything other than "1", including
						    // empty.
						    xml.WriteLine("             <tpIntermedio>" + detProd[ia, 108] + "</tpIntermedio>");                                                        
						    if (detProd[ia, 108] != "1")
						    {
							    xml.WriteLine("             <CNPJ>" + detProd[ia, 135] + "</CNPJ>");
							    xml.WriteLine("             <UFTerceiro>" + detProd[ia, 136] + "</UFTerceiro>");
                            }
                            xml.WriteLine("             <cExportador>" + detProd[ia, 65] + "</cExportador>");

                            // Columns 66 to 69 hold parallel lists separated by semicolons, and
                            // entries are matched by position. For example, "1;2", "1;1", "F1;F2"
                            // and ";5" give two adi groups, and only the second has vDescDI. If a
                            // list is shorter than vadi, indexing it throws into the catch.
                            string[] vadi = detProd[ia, 66].Split(Convert.ToChar(";"));
                            string[] vseq = detProd[ia, 67].Split(Convert.ToChar(";"));
                            string[] vFab = detProd[ia, 68].Split(Convert.ToChar(";"));
                            string[] vDdI = detProd[ia, 69].Split(Convert.ToChar(";"));
                            for (int ihd = 0; ihd < vadi.Length; ihd++)
                            {
                                // Empty addition numbers are skipped, so a trailing semicolon in
                                // column 66 adds no group.
                                if (vadi[ihd] != string.Empty)
                                {
                                    xml.WriteLine("             \t<adi>");
                                    xml.WriteLine("               <nAdicao>" + vadi[ihd] + "</nAdicao>");
                                    xml.WriteLine("               <nSeqAdic>" + vseq[ihd] + "</nSeqAdic>");
                                    xml.WriteLine("               <cFabricante>" + vFab[ihd] + "</cFabricante>");
                                    if (vDdI[ihd] != string.Empty) xml.WriteLine("               <vDescDI>" + vDdI[ihd] + "</vDescDI>");
                                    xml.WriteLine("             \t</adi>");
                                }
                            }
                            if (detProd[ia, 110] != string.Empty)
                            {
                                // detExport sits inside the DI branch, so it is written only for
                                // rows that also have column 60. It is opened when the drawback
                                // number in column 110 is filled.
                                xml.WriteLine("             \t<detExport>");
                                xml.WriteLine("               <nDraw>" + detProd[ia, 110] + "</nDraw>");
                                if (detProd[ia, 111] != string.Empty)
                                {
                                    // exportInd is written when the key in column 111 is filled,
                                    // and it takes nRE and qExport from columns 112 and 113.
                                    xml.WriteLine("               <exportInd>");
                                    xml.WriteLine("                <nRE>" + detProd[ia, 112] + "</nRE>"); //Versao 2.00
                                    xml.WriteLine("                <chNFe>" + detProd[ia, 111] + "</chNFe>"); //Versao 2.00
                                    xml.WriteLine("                <qExport>" + detProd[ia, 113] + "</qExport>"); //Versao 2.00
                                    xml.WriteLine("               </exportInd>");
                                }
                                xml.WriteLine("             \t</detExport>");
                            }
							xml.WriteLine("           </DI>");
						}

						//Implementando after DI
						if (detProd[ia, 83] != string.Empty) xml.WriteLine("            <xPed>" + detProd[ia, 83] + "</xPed>");
						// xPed, nItemPed, nFCI and nRECOPI close the prod group, each written only
						// when its column is non-empty.
						if (detProd[ia, 84] != string.Empty) xml.WriteLine("            <nItemPed>" + detProd[ia, 84] + "</nItemPed>");
                        if (detProd[ia, 105] != string.Empty) xml.WriteLine("             <nFCI>" + detProd[ia, 105] + "</nFCI>");
                        if (detProd[ia, 114] != string.Empty)
                        {
                            xml.WriteLine("             <nRECOPI>" + detProd[ia, 114] + "</nRECOPI>");
                        }
                        //Fechando hTag
                        xml.WriteLine("\t\t\t</prod>");
						//Endo o bloco da declaração de importação
						xml.WriteLine("\t\t\t<imposto>");
                        // vTotTrib is copied raw from column 96 and does not go through
                        // FormataValor, unlike most monetary fields.
                        if (detProd[ia, 96] != string.Empty) xml.WriteLine("\t\t\t<vTotTrib>" + detProd[ia,96] + "</vTotTrib>");
                        //iniciando a TAg do ISSQN.                        
						if (detProd[ia, 43] != string.Empty)
						{
                            // A filled column 43 (cListServ) makes the item a service. ISSQN is
                            // written instead of ICMS, and the IPI and II groups are then skipped
                            // because they sit in the else branch. PIS and COFINS are written in
                            // both cases.
                            xml.WriteLine("     <ISSQN>");
							// Only vBC, vAliq and vISSQN are formatted. Columns 119 to 128 and 134
							// are written exactly as supplied.
							xml.WriteLine("      <vBC>"+nfec.util.FormataValor(detProd[ia,39],2)+"</vBC>");
                            xml.WriteLine("      <vAliq>"+nfec.util.FormataValor(detProd[ia,40],2)+"</vAliq>");
                            xml.WriteLine("      <vISSQN>"+nfec.util.FormataValor(detProd[ia,41],2)+"</vISSQN>");
                            xml.WriteLine("      <cMunFG>"+detProd[ia,42]+"</cMunFG>");
                            xml.WriteLine("      <cListServ>"+detProd[ia,43]+"</cListServ>");                            
                            // vDeducao, vISSRet, indISS and indIncentivo are always present in
                            // ISSQN, even when their columns are empty. The other service fields
                            // are optional.
                            xml.WriteLine("      <vDeducao>"+detProd[ia,119]+"</vDeducao>");
                            if (detProd[ia,120]!=string.Empty)xml.WriteLine("      <vOutro>"+detProd[ia,120]+"</vOutro>");
                            if (detProd[ia,121]!=string.Empty)xml.WriteLine("      <vDescIncond>"+detProd[ia,121]+"</vDescIncond>");
                            if (detProd[ia,122]!=string.Empty)xml.WriteLine("      <vDescCond>"+detProd[ia,122]+"</vDescCond>");
                            xml.WriteLine("      <vISSRet>"+detProd[ia,123]+"</vISSRet>");
                            xml.WriteLine("      <indISS>"+detProd[ia,124]+"</indISS>");
                            if (detProd[ia,134]!=string.Empty) xml.WriteLine("      <cServico>"+detProd[ia,134]+"</cServico>");
                            if (detProd[ia,125]!=string.Empty)xml.WriteLine("      <cMun>"+detProd[ia,125]+"</cMun>");
                            if (detProd[ia,126]!=string.Empty)xml.WriteLine("      <cPais>"+detProd[ia,126]+"</cPais>");
                            if (detProd[ia,127]!=string.Empty)xml.WriteLine("      <nProcesso>"+detProd[ia,127]+"</nProcesso>");
                            xml.WriteLine("      <indIncentivo>"+detProd[ia,128]+"</indIncentivo>");
                            xml.WriteLine("     </ISSQN>"); 
						}
						else
						{
							// The ICMS subgroup is chosen by an exact string match on column 18,
							// with no trimming. For example, "00" gives ICMS00, but "0" or " 00"
							// matches nothing and reaches the final else, giving ICMSSN102.
							xml.WriteLine("\t\t\t\t<ICMS>");
							if (detProd[ia, 18] == "00")
								{
	    								// The basic taxed case uses columns 17 (orig), 19 (modBC),
	    								// 20 (vBC), 21 (pICMS) and 22 (vICMS).
	    								xml.WriteLine("\t\t\t\t\t<ICMS00>");
		    							xml.WriteLine("\t\t\t\t\t\t<orig>" + detProd[ia, 17] + "</orig>");
			    						xml.WriteLine("\t\t\t\t\t\t<CST>" + detProd[ia, 18] + "</CST>");
				    					xml.WriteLine("\t\t\t\t\t\t<modBC>" + detProd[ia, 19] + "</modBC>");
					    				xml.WriteLine("\t\t\t\t\t\t<vBC>" + nfec.util.FormataValor(detProd[ia, 20], 2) + "</vBC>");
						    			xml.WriteLine("\t\t\t\t\t\t<pICMS>" + nfec.util.FormataValor(detProd[ia, 21], 2) + "</pICMS>");
							    		xml.WriteLine("\t\t\t\t\t\t<vICMS>" + nfec.util.FormataValor(detProd[ia, 22], 2) + "</vICMS>");
    									xml.WriteLine("\t\t\t\t\t</ICMS00>");
	    						}
		    					else if (detProd[ia, 18] == "10")
			    				{
				    				// This adds the substitution fields. modBCST comes from column
				    				// 46, and vBCST, pICMSST and vICMSST from 49 to 51 are always
				    				// written.
				    				xml.WriteLine("      <ICMS10>");
					    			xml.WriteLine("\t\t\t<orig>" + detProd[ia, 17] + "</orig>");
						    		xml.WriteLine("\t\t\t<CST>" + detProd[ia, 18] + "</CST>");
							    	xml.WriteLine("\t\t\t<modBC>" + detProd[ia, 19] + "</modBC>");
    								xml.WriteLine("\t\t\t<vBC>" + nfec.util.FormataValor(detProd[ia, 20], 2) + "</vBC>");
	    							xml.WriteLine("\t\t\t<pICMS>" + nfec.util.FormataValor(detProd[ia, 21], 2) + "</pICMS>");
		    						xml.WriteLine("\t\t\t<vICMS>" + nfec.util.FormataValor(detProd[ia, 22], 2) + "</vICMS>");
			    					xml.WriteLine("\t\t\t<modBCST>" + detProd[ia, 46] + "</modBCST>");
                                    // pMVAST and pRedBCST from columns 47 and 48 appear only when
                                    // non-empty and above zero. Every ICMS branch that has
                                    // substitution fields repeats this pattern.
                                    if (detProd[ia, 47]!=string.Empty) if (System.Convert.ToDouble(detProd[ia, 47]) > 0) xml.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[ia, 47], 2) + "</pMVAST>");
                                    if (detProd[ia, 48]!=string.Empty) if (System.Convert.ToDouble(detProd[ia, 48]) > 0) xml.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[ia, 48], 2) + "</pRedBCST>");
                                    xml.WriteLine("\t\t\t<vBCST>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCST>");
				    				xml.WriteLine("\t\t\t<pICMSST>" + nfec.util.FormataValor(detProd[ia, 50], 2) + "</pICMSST>");
					    			xml.WriteLine("\t\t\t<vICMSST>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSST>");
						    		xml.WriteLine("      </ICMS10>");
    								}
	    						else if (detProd[ia, 18] == "20")
		    						{
			    						// The reduced-base case adds pRedBC from column 52 before
			    						// vBC.
			    						xml.WriteLine("      <ICMS20>");
				    					xml.WriteLine("       <orig>" + detProd[ia, 17] + "</orig>");
					    				xml.WriteLine("       <CST>" + detProd[ia, 18] + "</CST>");
						    			xml.WriteLine("       <modBC>" + detProd[ia, 19] + "</modBC>");
							    		xml.WriteLine("       <pRedBC>" + nfec.util.FormataValor(detProd[ia, 52], 2) + "</pRedBC>");
    									xml.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[ia, 20], 2) + "</vBC>");
	    								xml.WriteLine("       <pICMS>" + nfec.util.FormataValor(detProd[ia, 21], 2) + "</pICMS>");
		    							xml.WriteLine("       <vICMS>" + nfec.util.FormataValor(detProd[ia, 22], 2) + "</vICMS>");
			    						//Implementando as Template da versao 1.10                                                                                                
                                        if (detProd[ia,106]!=string.Empty)
                                        {
                                            // The exemption value in column 106 controls both
                                            // vICMSDeson and motDesICMS. The reason code in column
                                            // 85 is written raw, even when empty, whenever 106 is
                                            // filled.
                                            xml.WriteLine("       <vICMSDeson>"+ nfec.util.FormataValor(detProd[ia,106],2)+"</vICMSDeson>");
                                            xml.WriteLine("       <motDesICMS>"+ detProd[ia, 85] + "</motDesICMS>");
                                        }
                                        xml.WriteLine("      </ICMS20>");
    									}
							else if (detProd[ia, 18] == "30")
								{
    									// This branch has substitution fields only, with no
    									// own-operation vBC or vICMS, plus the optional exemption
    									// pair.
    									xml.WriteLine("      <ICMS30>");
	    								xml.WriteLine("       <orig>" + detProd[ia, 17] + "</orig>");
		    							xml.WriteLine("       <CST>" + detProd[ia, 18] + "</CST>");
			    						xml.WriteLine("       <modBCST>" + detProd[ia, 46] + "</modBCST>");
                                        if (detProd[ia, 47]!=string.Empty) if (System.Convert.ToDouble(detProd[ia, 47]) > 0) xml.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[ia, 47], 2) + "</pMVAST>");
                                        if (detProd[ia, 48]!=string.Empty) if (System.Convert.ToDouble(detProd[ia, 48]) > 0) xml.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[ia, 48], 2) + "</pRedBCST>");
                                        xml.WriteLine("       <vBCST>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCST>");
				    					xml.WriteLine("       <pICMSST>" + nfec.util.FormataValor(detProd[ia, 50], 2) + "</pICMSST>");
					    				xml.WriteLine("       <vICMSST>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSST>");
						    			//Implementando as Template da versao 1.10
                                        if (detProd[ia, 106] != string.Empty)
                                        {
                                            xml.WriteLine("       <vICMSDeson>" + nfec.util.FormataValor(detProd[ia, 106], 2) + "</vICMSDeson>");
                                            xml.WriteLine("       <motDesICMS>" + detProd[ia, 85] + "</motDesICMS>");
                                        }
                                        xml.WriteLine("      </ICMS30>");									
    									}
	    						    else if (detProd[ia,18]=="40" || detProd[ia,18] == "41" || detProd[ia,18] == "50")
		    							{
			    						// Codes "40", "41" and "50" share the ICMS40 layout, and
			    						// the actual code is echoed in CST.
			    						xml.WriteLine("      <ICMS40>");
				    					xml.WriteLine("       <orig>" + detProd[ia, 17] + "</orig>");
					    				xml.WriteLine("       <CST>" + detProd[ia, 18] + "</CST>");
                                        //Implementando as Template da versao 1.10                                                                                                
                                        if (detProd[ia,106]!=string.Empty)
                                        {
                                            xml.WriteLine("       <vICMSDeson>"+ nfec.util.FormataValor(detProd[ia,106],2)+"</vICMSDeson>");
                                            xml.WriteLine("       <motDesICMS>"+ detProd[ia, 85] + "</motDesICMS>");
                                        }                                        
                                        
                                        xml.WriteLine("      </ICMS40>");
    									}
	    								else if (detProd[ia, 18] == "51")
		    							{
			    						// The deferral case writes pRedBC and pICMS. It then
			    						// writes the optional values vICMSOp, pDif and vICMSDif
			    						// from columns 137 to 139, and only after them vICMS.
			    						xml.WriteLine("      <ICMS51>");
				    					xml.WriteLine("       <orig>" + detProd[ia, 17] + "</orig>");
					    				xml.WriteLine("       <CST>" + detProd[ia, 18] + "</CST>");
						    			xml.WriteLine("       <modBC>" + detProd[ia, 19] + "</modBC>");
							    		xml.WriteLine("       <pRedBC>" + nfec.util.FormataValor(detProd[ia, 52], 2) + "</pRedBC>");
    									xml.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[ia, 20], 2) + "</vBC>");
	    								xml.WriteLine("       <pICMS>" + nfec.util.FormataValor(detProd[ia, 21], 2) + "</pICMS>");
                                        //Novos dados para ICMS DIFERIDO
                                        if (detProd[ia, 137] != string.Empty) xml.WriteLine("       <vICMSOp>" + nfec.util.FormataValor(detProd[ia, 137], 2) + "</vICMSOp>");
                                        if (detProd[ia, 138] != string.Empty) xml.WriteLine("       <pDif>" + nfec.util.FormataValor(detProd[ia, 138], 2) + "</pDif>");
                                        if (detProd[ia, 139] != string.Empty) xml.WriteLine("       <vICMSDif >" + nfec.util.FormataValor(detProd[ia, 139], 2) + "</vICMSDif >");
                                        xml.WriteLine("       <vICMS>" + nfec.util.FormataValor(detProd[ia, 22], 2) + "</vICMS>");
                                        xml.WriteLine("      </ICMS51>");
    									}
                                    else if (detProd[ia, 18] == "60")
                                    {
                                        // For "60", columns 49 and 51 are reused as the retained
                                        // substitution base and value, not as current
                                        // substitution.
                                        xml.WriteLine("      <ICMS60>");
                                        xml.WriteLine("       <orig>" + detProd[ia, 17] + "</orig>");
                                        xml.WriteLine("       <CST>" + detProd[ia, 18] + "</CST>");
                                        xml.WriteLine("       <vBCSTRet>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCSTRet>");
                                        xml.WriteLine("       <vICMSSTRet>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSSTRet>");
                                        xml.WriteLine("      </ICMS60>");
                                    }
									else if (detProd[ia, 18] == "70")
									{
    									// This branch combines reduced base, own ICMS,
    									// substitution and the optional exemption pair, all from
    									// the same columns as the earlier branches.
    									xml.WriteLine("      <ICMS70>");
	    								xml.WriteLine("       <orig>" + detProd[ia, 17] + "</orig>");
		    							xml.WriteLine("       <CST>" + detProd[ia, 18] + "</CST>");
			    						xml.WriteLine("       <modBC>" + detProd[ia, 19] + "</modBC>");
				    					xml.WriteLine("       <pRedBC>" + nfec.util.FormataValor(detProd[ia, 52], 2) + "</pRedBC>");
					    				xml.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[ia, 20], 2) + "</vBC>");
						    			xml.WriteLine("       <pICMS>" + nfec.util.FormataValor(detProd[ia, 21], 2) + "</pICMS>");
							    		xml.WriteLine("       <vICMS>" + nfec.util.FormataValor(detProd[ia, 22], 2) + "</vICMS>");
    									xml.WriteLine("       <modBCST>" + detProd[ia, 46] + "</modBCST>");
                                        if (detProd[ia, 47] != string.Empty) if (System.Convert.ToDouble(detProd[ia, 47]) > 0) xml.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[ia, 47], 2) + "</pMVAST>");
                                        if (detProd[ia, 48] != string.Empty) if (System.Convert.ToDouble(detProd[ia, 48]) > 0) xml.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[ia, 48], 2) + "</pRedBCST>");
                                        xml.WriteLine("       <vBCST>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCST>");
	    								xml.WriteLine("       <pICMSST>" + nfec.util.FormataValor(detProd[ia, 50], 2) + "</pICMSST>");
		    							xml.WriteLine("       <vICMSST>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSST>");
			    						//Implementando as Template da versao 1.10
                                        if (detProd[ia, 106] != string.Empty)
                                        {
                                            xml.WriteLine("       <vICMSDeson>" + nfec.util.FormataValor(detProd[ia, 106], 2) + "</vICMSDeson>");
                                            xml.WriteLine("       <motDesICMS>" + detProd[ia, 85] + "</motDesICMS>");
                                        }
                                        //Fim
                                        xml.WriteLine("      </ICMS70>");
    								}
									else if (detProd[ia, 18] == "90")
									{
										// Every field of the "90" group is optional and written
										// only when its column is filled. The same columns as the
										// other branches are reused.
										xml.WriteLine("      <ICMS90>");
										xml.WriteLine("       <orig>" + detProd[ia, 17] + "</orig>");
										xml.WriteLine("       <CST>" + detProd[ia, 18] + "</CST>");
										if (detProd[ia, 19] != string.Empty) xml.WriteLine("       <modBC>" + detProd[ia, 19] + "</modBC>");
										if (detProd[ia, 20] != string.Empty) xml.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[ia, 20], 2) + "</vBC>");
										if (detProd[ia, 21] != string.Empty) xml.WriteLine("       <pICMS>" + nfec.util.FormataValor(detProd[ia, 21], 2) + "</pICMS>");
										if (detProd[ia, 22] != string.Empty) xml.WriteLine("       <vICMS>" + nfec.util.FormataValor(detProd[ia, 22], 2) + "</vICMS>");
										if (detProd[ia, 46] != string.Empty) xml.WriteLine("       <modBCST>" + detProd[ia, 46] + "</modBCST>");
										if (detProd[ia, 47]!=string.Empty) if (System.Convert.ToDouble(detProd[ia, 47]) > 0) xml.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[ia, 47], 2) + "</pMVAST>");
										if (detProd[ia, 48]!=string.Empty) if (System.Convert.ToDouble(detProd[ia, 48]) > 0) xml.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[ia, 48], 2) + "</pRedBCST>");
										if (detProd[ia, 49] != string.Empty) xml.WriteLine("       <vBCST>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCST>");
										if (detProd[ia, 50] != string.Empty) xml.WriteLine("       <pICMSST>" + nfec.util.FormataValor(detProd[ia, 50], 2) + "</pICMSST>");
										if (detProd[ia, 51] != string.Empty) xml.WriteLine("       <vICMSST>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSST>");
										//Implementando as Template da versao 1.10
                                        if (detProd[ia, 106] != string.Empty)
                                        {
                                            xml.WriteLine("       <vICMSDeson>" + nfec.util.FormataValor(detProd[ia, 106], 2) + "</vICMSDeson>");
                                            xml.WriteLine("       <motDesICMS>" + detProd[ia, 85] + "</motDesICMS>");
                                        }
                                        //Fim

										xml.WriteLine("      </ICMS90>");
									}									
									else if (detProd[ia, 18] == "101")
									{
										// CSOSN is written as the literal 101, and the credit rate
										// and value come from columns 80 and 81.
										xml.WriteLine("      <ICMSSN101>");
										xml.WriteLine("      <orig>" + detProd[ia, 17] + "</orig>");
										xml.WriteLine("      <CSOSN>101</CSOSN>");
										xml.WriteLine("      <pCredSN>" + nfec.util.FormataValor(detProd[ia, 80], 2) + "</pCredSN>");
										xml.WriteLine("      <vCredICMSSN>" + nfec.util.FormataValor(detProd[ia, 81], 2) + "</vCredICMSSN>");
										xml.WriteLine("      </ICMSSN101>");	
									}
									else if (detProd[ia,18]=="101" || detProd[ia,18]=="103" || detProd[ia,18]=="300" || detProd[ia,18]=="400")
									{
										// This group carries only orig and the code from column 18
										// as CSOSN.
										xml.WriteLine("      <ICMSSN102>");
										xml.WriteLine("      <orig>" + detProd[ia, 17] + "</orig>");
										xml.WriteLine("      <CSOSN>" + detProd[ia, 18] + "</CSOSN>");
										xml.WriteLine("      </ICMSSN102>");
									}									
									else if (detProd[ia, 18] == "201")
									{
										// The "201" group combines the substitution fields with
										// the credit pair from columns 80 and 81.
										xml.WriteLine("      <ICMSSN201>");
										xml.WriteLine("      <orig>" + detProd[ia, 17] + "</orig>");
										xml.WriteLine("      <CSOSN>201</CSOSN>");
										xml.WriteLine("      <modBCST>" + detProd[ia, 46] + "</modBCST>");
										if (detProd[ia, 47] != string.Empty) if (System.Convert.ToDouble(detProd[ia, 47]) > 0) xml.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[ia, 47], 2) + "</pMVAST>");
										if (detProd[ia, 48] != string.Empty) if (System.Convert.ToDouble(detProd[ia, 48]) > 0) xml.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[ia, 48], 2) + "</pRedBCST>");
										xml.WriteLine("      <vBCST>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCST>");
										xml.WriteLine("      <pICMSST>" + nfec.util.FormataValor(detProd[ia, 50], 2) + "</pICMSST>");
										xml.WriteLine("      <vICMSST>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSST>");
										xml.WriteLine("      <pCredSN>" + nfec.util.FormataValor(detProd[ia, 80], 2) + "</pCredSN>");
										xml.WriteLine("      <vCredICMSSN>" + nfec.util.FormataValor(detProd[ia, 81], 2) + "</vCredICMSSN>");
										xml.WriteLine("      </ICMSSN201>");
									}
									else if (detProd[ia, 18] == "202" || detProd[ia, 18] == "203")
									{
										// "202" and "203" share one layout, with the code echoed
										// and the substitution fields present but no credit
										// fields.
										xml.WriteLine("      <ICMSSN202>");
										xml.WriteLine("        <orig>" + detProd[ia, 17] + "</orig>");
										xml.WriteLine("        <CSOSN>" + detProd[ia, 18] + "</CSOSN>");
										xml.WriteLine("        <modBCST>" + detProd[ia, 46] + "</modBCST>");
										if (detProd[ia, 47] != string.Empty) if (System.Convert.ToDouble(detProd[ia, 47]) > 0) xml.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[ia, 47], 2) + "</pMVAST>");
										if (detProd[ia, 48] != string.Empty) if (System.Convert.ToDouble(detProd[ia, 48]) > 0) xml.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[ia, 48], 2) + "</pRedBCST>");
										xml.WriteLine("        <vBCST>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCST>");
										xml.WriteLine("        <pICMSST>" + nfec.util.FormataValor(detProd[ia, 50], 2) + "</pICMSST>");
										xml.WriteLine("        <vICMSST>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSST>");										
										xml.WriteLine("      </ICMSSN202>");
									}
									else if (detProd[ia, 18] == "500")
									{
										// Like CST "60", this reuses columns 49 and 51 as the
										// retained base and value.
										xml.WriteLine("      <ICMSSN500>");
										xml.WriteLine("        <orig>" + detProd[ia, 17] + "</orig>");
										xml.WriteLine("        <CSOSN>500</CSOSN>");									
                                        xml.WriteLine("        <vBCSTRet>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCSTRet>");
										xml.WriteLine("        <vICMSSTRet>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSSTRet>");										
										xml.WriteLine("      </ICMSSN500>");
									}
									else if (detProd[ia, 18] == "900")
									{
										// In ICMSSN900 every field is optional. pCredSN and
										// vCredICMSSN are copied raw here, while ICMSSN101 and
										// ICMSSN201 pass them through FormataValor.
										xml.WriteLine("      <ICMSSN900>");
										xml.WriteLine("        <orig>" + detProd[ia, 17] + "</orig>");
										xml.WriteLine("        <CSOSN>" + detProd[ia, 18] + "</CSOSN>");										
										if (detProd[ia, 19] != string.Empty) xml.WriteLine("         <modBC>" + detProd[ia, 19] + "</modBC>");
										if (detProd[ia, 20] != string.Empty) xml.WriteLine("         <vBC>" + nfec.util.FormataValor(detProd[ia, 20], 2) + "</vBC>");
										if (detProd[ia, 52] != string.Empty) xml.WriteLine("       <pRedBC>" + nfec.util.FormataValor(detProd[ia, 52], 2) + "</pRedBC>");
										if (detProd[ia, 21] != string.Empty) xml.WriteLine("          <pICMS>" + nfec.util.FormataValor(detProd[ia, 21], 2) + "</pICMS>");
										if (detProd[ia, 22] != string.Empty) xml.WriteLine("          <vICMS>" + nfec.util.FormataValor(detProd[ia, 22], 2) + "</vICMS>");
										if (detProd[ia, 46] != string.Empty) xml.WriteLine("\t  \t\t<modBCST>" + detProd[ia, 46] + "</modBCST>");
										if (detProd[ia, 47]!=string.Empty) if (System.Convert.ToDouble(detProd[ia, 47]) > 0) xml.WriteLine("\t\t\t<pMVAST>" + nfec.util.FormataValor(detProd[ia, 47], 2) + "</pMVAST>");
										if (detProd[ia, 48]!=string.Empty) if (System.Convert.ToDouble(detProd[ia, 48]) > 0) xml.WriteLine("\t\t\t<pRedBCST>" + nfec.util.FormataValor(detProd[ia, 48], 2) + "</pRedBCST>");
										if (detProd[ia, 49] != string.Empty) xml.WriteLine("        <vBCST>" + nfec.util.FormataValor(detProd[ia, 49], 2) + "</vBCST>");
										if (detProd[ia, 50] != string.Empty) xml.WriteLine("          <pICMSST>" + nfec.util.FormataValor(detProd[ia, 50], 2) + "</pICMSST>");
										if (detProd[ia, 51] != string.Empty) xml.WriteLine("          <vICMSST>" + nfec.util.FormataValor(detProd[ia, 51], 2) + "</vICMSST>");										
										if (detProd[ia, 80] != string.Empty) xml.WriteLine("          <pCredSN>" + detProd[ia, 80] + "</pCredSN>");
										if (detProd[ia, 81] != string.Empty) xml.WriteLine("          <vCredICMSSN>" + detProd[ia, 81] + "</vCredICMSSN>");
										xml.WriteLine("      </ICMSSN900>");
									}
									else
									{
										// Any code not matched above, including "102" and unknown
										// values, ends here as ICMSSN102 with the code echoed.
										xml.WriteLine("      <ICMSSN102>");	
										xml.WriteLine("      <orig>" + detProd[ia, 17] + "</orig>");
										xml.WriteLine("      <CSOSN>" + detProd[ia, 18] + "</CSOSN>");
										xml.WriteLine("      </ICMSSN102>");	
									}
								xml.WriteLine("\t\t\t\t</ICMS>");
								// IPI is written only when both the rate (column 25) and the value
								// (column 26) are non-empty and not the literal "0". A value such
								// as "0,00" still passes this test.
								if (detProd[ia, 25] != string.Empty && detProd[ia, 26] != string.Empty && detProd[ia, 25] != "0" && detProd[ia, 26] != "0")
								{
									// clEnq, CNPJProd, cSelo, qSelo and cEnq from columns 87 to 91
									// are written raw whenever the IPI group is written, even if
									// they are empty.
									xml.WriteLine("\t\t\t<IPI>");
									//Implementando a versao 1.10
                                    xml.WriteLine("      <clEnq>" + detProd[ia, 87] + "</clEnq>");
                                    xml.WriteLine("      <CNPJProd>" + detProd[ia, 88] + "</CNPJProd>");
                                    xml.WriteLine("      <cSelo>" + detProd[ia, 89] + "</cSelo>");
                                    xml.WriteLine("      <qSelo>" + detProd[ia, 90] + "</qSelo>");
                                    xml.WriteLine("      <cEnq>" + detProd[ia, 91] + "</cEnq>");
                                    //Fim
                                    if (detProd[ia, 23] == "00" || detProd[ia, 23] == "49" || detProd[ia, 23] == "50" || detProd[ia, 23] == "99")
									{
										// CST values "00", "49", "50" and "99" give IPITrib. Every
										// other CST gives IPINT with only the code.
										xml.WriteLine("       <IPITrib>");
										   xml.WriteLine("        <CST>" + detProd[ia, 23] + "</CST>");                                        
										   //Verificando se calculou pela quantidade
										   if (detProd[ia,78]!= string.Empty)
										   {
											// A filled column 78 switches to a calculation by
											// quantity. qUnid and vUnid come from columns 78 and
											// 79, and vBC and pIPI are left out.
											xml.WriteLine("        <qUnid>" + nfec.util.FormataValor(detProd[ia,78],4)+ "</qUnid>");
											xml.WriteLine("        <vUnid>" + nfec.util.FormataValor(detProd[ia,79],4) + "</vUnid>");
										   } //Else segue...
										   else
										   {
											// When there is no quantity, the item uses the base in
											// column 24 and the rate in column 25.
											xml.WriteLine("        <vBC>" + nfec.util.FormataValor(detProd[ia, 24], 2) + "</vBC>");
											xml.WriteLine("        <pIPI>" + nfec.util.FormataValor(detProd[ia, 25], 2) + "</pIPI>");
											}
                                            // vIPI from column 26 closes IPITrib on both paths.
                                            xml.WriteLine("        <vIPI>" + nfec.util.FormataValor(detProd[ia, 26], 2) + "</vIPI>");
										xml.WriteLine("       </IPITrib>");
									}
									else
									{
										 xml.WriteLine("       <IPINT>");
										 xml.WriteLine("        <CST>" + detProd[ia, 23] + "</CST>");
										 xml.WriteLine("       </IPINT>");
									}
									xml.WriteLine("\t\t\t</IPI>");
								}
								// II is controlled only by its value in column 29, which must be
								// non-empty and not "0". Base, customs expenses and IOF come from
								// columns 27, 28 and 30.
								if (detProd[ia, 29] != string.Empty && detProd[ia, 29] != "0")
								{
									xml.WriteLine("     <II>");
									xml.WriteLine("      <vBC>" + nfec.util.FormataValor(detProd[ia, 27], 2) + "</vBC>");
									xml.WriteLine("      <vDespAdu>" + nfec.util.FormataValor(detProd[ia, 28], 2) + "</vDespAdu>");
									xml.WriteLine("      <vII>" + nfec.util.FormataValor(detProd[ia, 29], 2) + "</vII>");
									xml.WriteLine("      <vIOF>" + nfec.util.FormataValor(detProd[ia, 30], 2) + "</vIOF>");
									xml.WriteLine("     </II>");
								}
							}

							xml.WriteLine("     <PIS>");

							// PIS is chosen from column 31. "01" and "02" use the rate layout with
							// columns 32 to 34. "03" uses quantity. "04" and "06" to "09" carry
							// only CST. Everything else, including "05", "49" or an empty value,
							// becomes PISOutr.
							if (detProd[ia, 31] == "01" || detProd[ia, 31] == "02")
							{
								xml.WriteLine("      <PISAliq>");
								xml.WriteLine("       <CST>" + detProd[ia, 31] + "</CST>");
								xml.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[ia, 32], 2) + "</vBC>");
								xml.WriteLine("       <pPIS>" + nfec.util.FormataValor(detProd[ia, 33], 2) + "</pPIS>");
								xml.WriteLine("       <vPIS>" + nfec.util.FormataValor(detProd[ia, 34], 2) + "</vPIS>");
								xml.WriteLine("      </PISAliq>");
							}
							else if (detProd[ia, 31] == "03")
							{
								xml.WriteLine("      <PISQtde>");
								xml.WriteLine("       <CST>" + detProd[ia, 31] + "</CST>");
                                // The quantity-based PIS reuses the commercial quantity from
                                // column 7 as its base, with the per-unit rate from column 45.
                                xml.WriteLine("       <qBCProd>" + nfec.util.FormataValor(detProd[ia, 7], 4) + "</qBCProd>");
                                xml.WriteLine("       <vAliqProd>" + nfec.util.FormataValor(detProd[ia, 45], 4) + "</vAliqProd>");
                                xml.WriteLine("       <vPIS>" + nfec.util.FormataValor(detProd[ia, 34], 2) + "</vPIS>");
								xml.WriteLine("      </PISQtde>");
							}
							else if (detProd[ia, 31] == "04" || detProd[ia, 31] == "06" || detProd[ia, 31] == "07" || detProd[ia, 31] == "08" || detProd[ia, 31] == "09")
							{
								xml.WriteLine("      <PISNT>");
								xml.WriteLine("       <CST>" + detProd[ia, 31] + "</CST>");
								xml.WriteLine("      </PISNT>");
							}
							else 
							{	
								// PISOutr always writes vBC, pPIS and vPIS, each formatted with 2
								// decimals. This holds even for an empty CST.
								xml.WriteLine("      <PISOutr>");
								xml.WriteLine("       <CST>" + detProd[ia, 31] + "</CST>");
								xml.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[ia, 32], 2) + "</vBC>");
								xml.WriteLine("       <pPIS>" + nfec.util.FormataValor(detProd[ia, 33], 2) + "</pPIS>");
								xml.WriteLine("       <vPIS>" + nfec.util.FormataValor(detProd[ia, 34], 2) + "</vPIS>");
								xml.WriteLine("      </PISOutr>");
							}
							xml.WriteLine("     </PIS>");
							// PISST appears only when its value in column 56 parses above zero.
							// Its base and rate come from columns 54 and 55, and the optional
							// indSomaPISST from column 208.
							if (detProd[ia, 56] != string.Empty) if (System.Convert.ToDouble(detProd[ia, 56]) > 0)
							{
								   xml.WriteLine("     <PISST>");
								   xml.WriteLine("\t\t\t<vBC>" + nfec.util.FormataValor(detProd[ia, 54], 2) + "</vBC>");
                                   xml.WriteLine("\t\t\t<pPIS>" + nfec.util.FormataValor(detProd[ia, 55], 2) + "</pPIS>");
                                   xml.WriteLine("\t\t\t<vPIS>" + nfec.util.FormataValor(detProd[ia, 56], 2) + "</vPIS>");
								   if (detProd[ia, 208]!=string.Empty)   xml.WriteLine("          <indSomaPISST>" + nfec.util.FormataValor(detProd[ia, 208], 2) + "</indSomaPISST>");
								   xml.WriteLine("     </PISST>");							   
							}                            
							// COFINS mirrors the PIS selection on column 35, with columns 36 to 38
							// for base, rate and value.
							xml.WriteLine("     <COFINS>");
							if (detProd[ia, 35] == "01" || detProd[ia, 35] == "02")
							{
								xml.WriteLine("      <COFINSAliq>");
								xml.WriteLine("       <CST>" + detProd[ia, 35] + "</CST>");
								xml.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[ia, 36], 2) + "</vBC>");
								xml.WriteLine("       <pCOFINS>" + nfec.util.FormataValor(detProd[ia, 37], 2)+ "</pCOFINS>");
								xml.WriteLine("       <vCOFINS>" + nfec.util.FormataValor(detProd[ia, 38], 2) + "</vCOFINS>");
								xml.WriteLine("      </COFINSAliq>");
							}
							else if (detProd[ia, 35] == "03")
							{
								xml.WriteLine("      <COFINSQtde>");
								xml.WriteLine("       <CST>" + detProd[ia, 35] + "</CST>");
                                xml.WriteLine("       <qBCProd>"+ nfec.util.FormataValor(detProd[ia,7],4) + "</qBCProd>");
                                // COFINS reads its per-unit rate from column 44, PIS from column 45,
                                // both with 4 decimals.
                                xml.WriteLine("       <vAliqProd>"+ nfec.util.FormataValor(detProd[ia,44],4) + "</vAliqProd>");
                                xml.WriteLine("       <vCOFINS>" + nfec.util.FormataValor(detProd[ia, 38], 2) + "</vCOFINS>");
								xml.WriteLine("      </COFINSQtde>");
							}
							else if (detProd[ia, 35] == "04" || detProd[ia, 35] == "06" || detProd[ia, 35] == "07" || detProd[ia, 35] == "08" || detProd[ia, 35] == "09")
							{
								xml.WriteLine("      <COFINSNT>");
								xml.WriteLine("       <CST>" + detProd[ia, 35] + "</CST>");
								xml.WriteLine("      </COFINSNT>");
							}
							else
							{
								xml.WriteLine("      <COFINSOutr>");
								xml.WriteLine("       <CST>" + detProd[ia, 35] + "</CST>");
								xml.WriteLine("       <vBC>" + nfec.util.FormataValor(detProd[ia, 36], 2) + "</vBC>");
								xml.WriteLine("       <pCOFINS>" + nfec.util.FormataValor(detProd[ia, 37], 2) + "</pCOFINS>");
								xml.WriteLine("       <vCOFINS>" + nfec.util.FormataValor(detProd[ia, 38], 2) + "</vCOFINS>");
								xml.WriteLine("      </COFINSOutr>");
							}
							xml.WriteLine("     </COFINS>");
							// COFINSST mirrors PISST, using columns 57 to 59 and the optional
							// column 209.
							if (detProd[ia, 59] != string.Empty) if (System.Convert.ToDouble(detProd[ia, 59]) > 0)
							{
									xml.WriteLine("     <COFINSST>");
									xml.WriteLine("\t\t     <vBC>" + nfec.util.FormataValor(detProd[ia,57], 2) + "</vBC>");
									xml.WriteLine("\t\t     <pCOFINS>" + nfec.util.FormataValor(detProd[ia, 58], 2) + "</pCOFINS>");
									xml.WriteLine("\t\t     <vCOFINS>" + nfec.util.FormataValor(detProd[ia, 59], 2) + "</vCOFINS>");
									if (detProd[ia, 209]!=string.Empty) xml.WriteLine("          <indSomaCOFINSST>" + nfec.util.FormataValor(detProd[ia, 209], 2) + "</indSomaCOFINSST>");
									xml.WriteLine("     </COFINSST>");
							}							

							// impostoDevol, infAdProd and the det close follow imposto for both
							// service and goods rows.
							xml.WriteLine("\t\t\t</imposto>");
							//=======================================================
							//Tarta o devolucarao
							if (ide[12] == "4")
							{
								// Devolution data is written only when finNFe (ide[12]) is "4" and
								// the percentage in column 129 is filled. Columns 130 and 131 are
								// copied raw.
								if (detProd[ia, 129] != string.Empty)
								{
									xml.WriteLine("     <impostoDevol>");
									xml.WriteLine("      <pDevol>"+detProd[ia,129]+"</pDevol>");
									xml.WriteLine("      <IPI>"+detProd[ia,130]);
									xml.WriteLine("      <vIPIDevol>"+detProd[ia,131]+"</vIPIDevol></IPI>");
									xml.WriteLine("     </impostoDevol>");
								}
							}
							// Additional item text from column 53 is escaped but not passed to
							// CortaTexto.
							if (detProd[ia, 53] != string.Empty) xml.WriteLine("<infAdProd>" + SecurityElement.Escape(detProd[ia, 53]) + "</infAdProd>");
							xml.WriteLine("\t\t</det>");
						}
						//Implementando a TAg de totais.                        
						xml.WriteLine("\t\t<total>");
						// ICMSTot takes total slots 0 to 13 in order, each formatted with 2
						// decimals and always written. The totals are not recomputed from the det
						// rows here.
						xml.WriteLine("\t\t\t<ICMSTot>");
						xml.WriteLine("\t\t\t\t<vBC>" + nfec.util.FormataValor(total[0], 2) + "</vBC>");
						xml.WriteLine("\t\t\t\t<vICMS>" + nfec.util.FormataValor(total[1], 2) + "</vICMS>");
                        // vICMSDeson from total[27] is optional and formatted.
                        if (total[27] != string.Empty) xml.WriteLine("\t\t\t\t<vICMSDeson>" + nfec.util.FormataValor(total[27], 2) + "</vICMSDeson>");//Incluido na Versao 3.10
                        xml.WriteLine("\t\t\t\t<vBCST>" + nfec.util.FormataValor(total[2], 2) + "</vBCST>");
						xml.WriteLine("\t\t\t\t<vST>" + nfec.util.FormataValor(total[3], 2) + "</vST>");
						xml.WriteLine("\t\t\t\t<vProd>" + nfec.util.FormataValor(total[4], 2) + "</vProd>");
						xml.WriteLine("\t\t\t\t<vFrete>" + nfec.util.FormataValor(total[5], 2) + "</vFrete>");
						xml.WriteLine("\t\t\t\t<vSeg>" + nfec.util.FormataValor(total[6], 2) + "</vSeg>");
						xml.WriteLine("\t\t\t\t<vDesc>" + nfec.util.FormataValor(total[7], 2) + "</vDesc>");
						xml.WriteLine("\t\t\t\t<vII>" + nfec.util.FormataValor(total[8], 2) + "</vII>");
						xml.WriteLine("\t\t\t\t<vIPI>" + nfec.util.FormataValor(total[9], 2) + "</vIPI>");
						xml.WriteLine("\t\t\t\t<vPIS>" + nfec.util.FormataValor(total[10], 2) + "</vPIS>");
						xml.WriteLine("\t\t\t\t<vCOFINS>" + nfec.util.FormataValor(total[11], 2) + "</vCOFINS>");
						xml.WriteLine("\t\t\t\t<vOutro>" + nfec.util.FormataValor(total[12], 2) + "</vOutro>");
						xml.WriteLine("\t\t\t\t<vNF>" + nfec.util.FormataValor(total[13], 2) + "</vNF>");                        
                        // vTotTrib from total[26] is optional and copied raw.
                        if (total[26] != string.Empty) xml.WriteLine("\t\t\t\t<vTotTrib>" + total[26] + "</vTotTrib>");//Incluido na Versao 3.10
                        xml.WriteLine("\t\t\t</ICMSTot>");
						//Aglutinando o ISS.
						if (total[14] != string.Empty)  if (System.Convert.ToDouble(total[14]) > 0)
                        {
                            // ISSQNtot is opened only when total[14] is non-empty and parses above
                            // zero. The inner test on total[14] is therefore always true.
                            xml.WriteLine("\t\t\t<ISSQNtot>");
													if (total[14] != string.Empty) xml.WriteLine("\t\t\t\t<vServ>" + nfec.util.FormataValor(total[14],2) + "</vServ>");
													if (total[15] != string.Empty) xml.WriteLine("\t\t\t\t<vBC>" + nfec.util.FormataValor(total[15],2) + "</vBC>");
													if (total[16] != string.Empty) xml.WriteLine("\t\t\t\t<vISS>" + nfec.util.FormataValor(total[16],2) + "</vISS>");
													if (total[17] != string.Empty) xml.WriteLine("\t\t\t\t<vPIS>" + nfec.util.FormataValor(total[17],2) + "</vPIS>");
													if (total[18] != string.Empty) xml.WriteLine("\t\t\t\t<vCOFINS>" + nfec.util.FormataValor(total[18],2) + "</vCOFINS>");
                                                    // dCompet from total[28] is always written inside
                                                    // ISSQNtot, without formatting.
                                                    xml.WriteLine("<dCompet>"+ total[28] + "</dCompet>");
                                                    // Each value is written only when its own slot is filled.
                                                    if (total[29]!=string.Empty)xml.WriteLine("<vDeducao>"+nfec.util.FormataValor(total[29],2)+"</vDeducao>");
                                                    if (total[30]!=string.Empty)xml.WriteLine("<vOutro>"+nfec.util.FormataValor(total[30],2)+"</vOutro>");
                                                    if (total[31]!=string.Empty)xml.WriteLine("<vDescIncond>"+nfec.util.FormataValor(total[31],2)+"</vDescIncond>");
                                                    if (total[32]!=string.Empty)xml.WriteLine("<vDescCond>"+nfec.util.FormataValor(total[32],2)+"</vDescCond>");
                                                    if (total[33] != string.Empty) xml.WriteLine("<vISSRet>"+nfec.util.FormataValor(total[33],2)+"</vISSRet>");
                                                    if (total[34] != string.Empty) xml.WriteLine("<cRegTrib>" + total[34] + "</cRegTrib>");
													xml.WriteLine("\t\t\t</ISSQNtot>");
                        }
						//Implementando a TAg de total de Retenção.						
						if ((total[19] + total[20] + total[21] + total[22] + total[23] + total[24] + total[25]) != "")
						{
                            // retTrib is written when any of total slots 19 to 25 is non-empty.
                            // Each value is formatted with 2 decimals and written only when its
                            // own slot is filled.
                            xml.WriteLine("    <retTrib>");                                
                            if (total[19] != string.Empty) xml.WriteLine("     <vRetPIS>" + nfec.util.FormataValor(total[19], 2) + "</vRetPIS>");
                            if (total[20] != string.Empty) xml.WriteLine("     <vRetCOFINS>" + nfec.util.FormataValor(total[20], 2) + "</vRetCOFINS>");
                            if (total[21] != string.Empty) xml.WriteLine("     <vRetCSLL>" + nfec.util.FormataValor(total[21], 2) + "</vRetCSLL>");
                            if (total[22] != string.Empty) xml.WriteLine("     <vBCIRRF>" + nfec.util.FormataValor(total[22], 2) + "</vBCIRRF>");
                            if (total[23] != string.Empty) xml.WriteLine("     <vIRRF>" + nfec.util.FormataValor(total[23], 2) + "</vIRRF>");
                            if (total[24] != string.Empty) xml.WriteLine("     <vBCRetPrev>" + nfec.util.FormataValor(total[24], 2) + "</vBCRetPrev>");
                            if (total[25] != string.Empty) xml.WriteLine("     <vRetPrev>" + nfec.util.FormataValor(total[25], 2) + "</vRetPrev>");
                            xml.WriteLine("    </retTrib>");
						}
						xml.WriteLine("\t\t</total>");
						xml.WriteLine("\t\t<transp>");
                        // The transport group always contains only the fixed modFrete value 9.
                        xml.WriteLine("\t\t\t<modFrete>9</modFrete>");
						xml.WriteLine("\t\t</transp>");                        
                        // PagList holds six parallel lists separated by semicolons: type, amount,
                        // CNPJ, brand, authorization and integration. Entries are matched by
                        // position, and the number of payments is set by PagList[0].
                        string[] vspag = PagList[0].Split(Convert.ToChar(";"));
                        string[] vspaValor = PagList[1].Split(Convert.ToChar(";"));
                        string[] vspaCNPJ = PagList[2].Split(Convert.ToChar(";"));
                        string[] vspaBandeira = PagList[3].Split(Convert.ToChar(";"));
                        string[] vspaCAut = PagList[4].Split(Convert.ToChar(";"));
                        string[] vspaIntegracao = PagList[5].Split(Convert.ToChar(";"));
                        
						// For example, PagList[0] = "01;03" with two amounts gives two pag groups,
						// and only the second gets a card subgroup. A shorter parallel list throws
						// when indexed.
						for (int ic=0;ic<vspag.Length;ic++)
						{
							// The mod check (ide[4] equal to "65") is repeated for each payment.
							// For any other mod the loop writes nothing.
							if (ide[4]=="65")
							{
								xml.WriteLine("<pag>");
								xml.WriteLine("  <tPag>"+ vspag[ic]+ "</tPag>");
								xml.WriteLine("  <vPag>"+ nfec.util.FormataValor(vspaValor[ic],2)+ "</vPag>");
                                if (vspag[ic] == "03" || vspag[ic] == "04")
                                {
                                    // The card subgroup is added only for payment types "03" and
                                    // "04", reading the integration, CNPJ, brand and authorization
                                    // lists.
                                    xml.WriteLine("  <card>");
                                    xml.WriteLine("      <tpIntegra>"+ vspaIntegracao[ic] + "</tpIntegra>");
                                    xml.WriteLine("      <CNPJ>"+ vspaCNPJ[ic] + "</CNPJ>");
                                    xml.WriteLine("      <tBand>"+ vspaBandeira[ic] + "</tBand>");
                                    xml.WriteLine("      <cAut>"+ vspaCAut[ic] + "</cAut>");
                                    xml.WriteLine("  </card>");
                                }
                                xml.WriteLine("</pag>");
							}
						}

                        //Incluindo a Tag de Intermediadora na Versao 3.10                                                
                        if (!string.IsNullOrEmpty(ide[38]) && !string.IsNullOrEmpty(ide[39]))
                        {
                            // infIntermed needs both ide[38] and ide[39]. The CNPJ is passed
                            // through LimpaTexto and the registration id is written raw.
                            xml.WriteLine("<infIntermed>");
                            xml.WriteLine("<CNPJ>" + nfec.util.LimpaTexto(ide[38]) + "</CNPJ>"); //Programando em 07/07/2015
                            xml.WriteLine("<idCadIntTran>" + ide[39] + "</idCadIntTran>"); //Programando em 07/07/2015
                            xml.WriteLine("</infIntermed>");
                        }

                        // infAdic is always opened and closed, even when every field inside it is
                        // left out.
                        xml.WriteLine("\t\t<infAdic>");
                        
						// infAdFisco and infCpl are trimmed, passed to CortaTexto with limits 250
						// and 5000, and escaped. A null infAdic entry throws on Trim.
						if (infAdic[0].Trim() != string.Empty) xml.WriteLine("\t\t\t<infAdFisco>" + SecurityElement.Escape(nfec.util.CortaTexto(infAdic[0].Trim(),250)) + "</infAdFisco>");
						if (infAdic[1].Trim() != string.Empty) xml.WriteLine("\t\t\t<infCpl>" + SecurityElement.Escape(nfec.util.CortaTexto(infAdic[1].Trim(),5000)) + "</infCpl>");
						//Implementar a Template da versao 1.10
						if (infAdic[2].Trim() != string.Empty)
						{
							// Slots 2, 3 and 4 become obsCont entries with fixed xCampo labels:
							// Vendedor, Pedido and Outros. They are escaped but have no length
							// limit.
							xml.WriteLine("<obsCont xCampo=\"Vendedor\">");
							xml.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[2].Trim()) + "</xTexto>");
							xml.WriteLine("</obsCont>");
						}
						if (infAdic[3].Trim() != string.Empty)
						{
							xml.WriteLine("<obsCont xCampo=\"Pedido\">");
							xml.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[3].Trim()) + "</xTexto>");
							xml.WriteLine("</obsCont>");
						}
						if (infAdic[4].Trim() != string.Empty)
						{
							xml.WriteLine("<obsCont xCampo=\"Outros\">");
							xml.WriteLine("  <xTexto>" + SecurityElement.Escape(infAdic[4].Trim()) + "</xTexto>");
							xml.WriteLine("</obsCont>");
						}
						xml.WriteLine("\t\t</infAdic>");
						// exporta depends on the trimmed dest[15], and the dispatch place comes
						// from dest[39]. This group follows infAdic inside infNFe.
						if (dest[15].Trim() != string.Empty)
						{
							xml.WriteLine("<exporta>");
							xml.WriteLine("  <UFSaidaPais>" + dest[15] + "</UFSaidaPais>");
							xml.WriteLine("  <xLocExporta>" + dest[16] + "</xLocExporta>");
							xml.WriteLine("  <xLocDespacho>" + dest[39] + "</xLocDespacho>"); //Programando em 07/07/2015
							xml.WriteLine("</exporta>");
						}
						// These closing tags are the last lines written. An exception at any
						// earlier point leaves the file without them.
						xml.WriteLine("      </infNFe>");
						xml.WriteLine("</NFe>");
					}
					catch (Exception e)
					{
						// MessageBox.Show blocks until the user closes it. The same text is then
						// returned in place of the key, and the finally block still runs before
						// that return.
						MessageBox.Show("Erro inesperado ao gerar NF-e\r\n" + e.Message, "NF-e", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						return "Erro inesperado ao gerar NF-e\r\n" + e.Message;
					}
					finally
					{
						// The writer is closed first so its buffered output reaches the file
						// before anything else happens. It is null only if the constructor itself
						// failed.
						if (xml != null)
						{
							xml.Close();
							xml.Dispose();
						}
						// The registry key is closed on both the success and the error path, but
						// only after the writer.
						myKey.Close();
					}

                    // Signing runs only after the finally block has closed the file.
                    // AssinarArquivoXML therefore gets the path of a complete document, and
                    // "infNFe" names the element that carries the Id.
                    if (assinar)
                    {										
                        // The existence check skips signing without reporting anything if the file
                        // is missing.
                        if (File.Exists(pathNota))
                        {
                            AssinarArquivoXML(pathNota, "infNFe");                            
                        }
                    }
                    // The returned value is the "NFe"-prefixed key, whether or not signing ran.
                    return _chave;
			}
			else return "Falha na geração do arquivo";                        
        }
	}
}
