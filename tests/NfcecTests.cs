/*
 * Checks two computations of nfcecsharp against fixed expected values. The access-key test passes
 * the state both as an abbreviation and as a numeric code, and the CNPJ both formatted and bare,
 * and requires identical keys, so both input forms must normalise the same way.
 */
using Xunit;

namespace tests
{
    public class NfcecTests
    {
        const string Chave = "35261211222333000181650010000001231123456783";

        [Fact]
        public void ChaveAcessoNFeComDigitoVerificador()
        {
            var nfce = new nfcec.nfcecsharp();
            Assert.Equal(Chave, nfce.ChaveAcessoNFe("SP", "2026-12-13", "11.222.333/0001-81", 65, 1, 123, 1, 12345678));
            Assert.Equal(Chave, nfce.ChaveAcessoNFe("35", "2026-12-13", "11222333000181", 65, 1, 123, 1, 12345678));
        }

        [Fact]
        public void HashCsrtEmSha1Base64()
        {
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", new nfcec.nfcecsharp().HashCsrt("abc"));
        }
    }
}
