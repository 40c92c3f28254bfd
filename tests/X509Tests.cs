/*
 * Covers X509.Certificado.BuscaNroSerie through Caixas.Dispensar, which returns what the lookup
 * raised. The test serial must be found with its private key and nothing collected. An unknown
 * serial yields a certificate with a zero handle plus one "Atenção" entry. A warning window of
 * 5000, larger than the test certificate's remaining days, yields one expiry entry.
 */
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace tests
{
    public class X509Tests
    {
        [Fact]
        public void BuscaNroSerieAchaCertificadoDoSetupComChavePrivada()
        {
            X509Certificate2 cert = null;
            var caixas = Caixas.Dispensar(() => cert = new X509.Certificado().BuscaNroSerie(Caixas.SerieTeste, "10", false));
            Assert.Empty(caixas);
            Assert.Equal(Caixas.SerieTeste, cert.SerialNumber);
            Assert.True(cert.HasPrivateKey);
        }

        [Fact]
        public void SerieAusenteDevolveCertificadoVazioComAviso()
        {
            X509Certificate2 cert = null;
            var caixas = Caixas.Dispensar(() => cert = new X509.Certificado().BuscaNroSerie("0123456789", false));
            Assert.Equal(new[] { "Atenção" }, caixas);
            Assert.Equal(System.IntPtr.Zero, cert.Handle);
        }

        [Fact]
        public void AvisaExpiracaoQuandoPrazoMaiorQueDiasRestantes()
        {
            var caixas = Caixas.Dispensar(() => new X509.Certificado().BuscaNroSerie(Caixas.SerieTeste, "5000", false));
            Assert.Equal(new[] { "Expiração de Certificado" }, caixas);
        }
    }
}
