// Stand-in for the SVRS GTIN query (ccgConsGTIN of the Cadastro Centralizado de GTIN): consGTIN is
// answered from gtin.xml; a GTIN with a wrong length or check digit, or not in the file, is rejected.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using static sefaz.Util;

namespace sefaz
{
    static class Gtin
    {
        static readonly Lazy<List<XmlElement>> Itens = Dados("gtin.xml", "item");

        // GS1 check digit: weights 3 and 1 from the right, excluding the digit itself
        static bool Valido(string g) =>
            g != null && new[] { 8, 12, 13, 14 }.Contains(g.Length) && g.All(char.IsDigit)
            && (10 - g.Reverse().Skip(1).Select((c, i) => (c - '0') * (i % 2 == 0 ? 3 : 1)).Sum() % 10) % 10 == g.Last() - '0';

        public static string Consulta(XmlElement p)
        {
            string g = Txt(p, "GTIN");
            var item = Itens.Value.FirstOrDefault(e => Txt(e, "GTIN") == g);
            string stat = !Valido(g) ? T("cStat", "9491") + T("xMotivo", "Rejeicao: GTIN invalido")
                : item == null ? T("cStat", "9494") + T("xMotivo", "Rejeicao: GTIN nao encontrado no Cadastro Centralizado de GTIN")
                : T("cStat", "9490") + T("xMotivo", "Consulta realizada com sucesso");
            return "<retConsGTIN versao=\"" + p.GetAttribute("versao") + "\" xmlns=\"http://www.portalfiscal.inf.br/nfe\">" + T("verAplic", VerAplic) + stat
                + T("dhResp", Agora()) + (item == null ? T("GTIN", g) : string.Concat(item.ChildNodes.OfType<XmlElement>().Select(e => T(e.LocalName, e.InnerText)))) + "</retConsGTIN>";
        }
    }
}
