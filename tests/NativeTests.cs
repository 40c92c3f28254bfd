/*
 * Exercises the nfcecsharp native calls, checking both their return values and the lines the
 * native library appends to a spool file. xUnit builds a new instance for each test, so each test
 * gets its own spool path, which is published through ASSPNFCE_SPOOL before any native call and
 * deleted in Dispose.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace tests
{
    /// <summary>
    /// Chamadas nativas de nfcecsharp contra os substitutos de stubs/native (libasx.so,
    /// libasspnfce.so, achados por LD_LIBRARY_PATH). Cada teste usa seu próprio arquivo de spool.
    /// </summary>
    public class NativeTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format makes the name unique per instance, so a file left behind by
        /// another test is never read.
        /// </summary>
        private readonly string spool = Path.Combine(Path.GetTempPath(), "asspnfce-" + Guid.NewGuid().ToString("N") + ".spool");

        public NativeTests()
        {
            // Environment variables are process-wide, so this must be set before the native calls
            // that read it; setting it in the constructor guarantees that order.
            Environment.SetEnvironmentVariable("ASSPNFCE_SPOOL", spool);
        }

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, which covers tests whose calls
            // never wrote to the spool.
            File.Delete(spool);
        }

        private string[] Spool()
        {
            // A missing file yields an empty array, so tests can assert that nothing was spooled.
            return File.Exists(spool) ? File.ReadAllLines(spool) : new string[0];
        }

        [Fact]
        public void LicencaNuncaValidaEServicoDevolveTextoDeFalha()
        {
            var n = new nfcec.nfcecsharp();
            bool valida = true;
            string ret = null;
            // Caixas.Dispensar runs the block and returns what it collected; the first assertion
            // below expects nothing.
            var caixas = Caixas.Dispensar(() =>
            {
                valida = n.ValidaValASS();
                ret = n.NfeStatusServico();
            });
            Assert.Empty(caixas);
            Assert.False(valida);
            Assert.Equal("Falha na verificação do status do serviço.", ret);
        }

        [Fact]
        public void ValidaIdRTAceitaSoSeisDigitos()
        {
            var n = new nfcec.nfcecsharp();
            Assert.True(n.ValidaIdRT("000001"));
            Assert.False(n.ValidaIdRT("12345"));
            Assert.False(n.ValidaIdRT("1234567"));
            Assert.False(n.ValidaIdRT("12a456"));
        }

        [Fact]
        public void GavetaAcionadaFicaAberta()
        {
            var n = new nfcec.nfcecsharp();
            Assert.True(n.NFCeAcionaGaveta());
            Assert.Equal(1, n.NFCeGavetaStatus());
            Assert.Contains("GAVETA: ABERTA", Spool());
        }

        [Fact]
        public void PulaLinhasECortaPapelVaoAoSpool()
        {
            var n = new nfcec.nfcecsharp();
            Assert.True(n.NFCePula_Linhas(3));
            Assert.True(n.NFCeCortaPapel());
            Assert.Equal(new[] { "PULA_LINHAS: 3", "CORTA_PAPEL" }, Spool());
        }

        [Fact]
        public void VersaoVemDaBibliotecaNativa()
        {
            string versao = new nfcec.nfcecsharp().NFCeVersao();
            Assert.False(string.IsNullOrEmpty(versao));
            // The spool line must carry the same string the method returned, which shows that the
            // version text comes from the native side.
            Assert.Equal(new[] { "VERSAO: " + versao }, Spool());
        }

        [Fact]
        public void ImprimeTextoLancaMarshalDirectiveExceptionNoMonoPorAnsiBStr()
        {
            var n = new nfcec.nfcecsharp();
            Assert.Throws<MarshalDirectiveException>(() => n.NFCeImprimeTexto("texto"));
            // An empty spool shows that the exception is raised before the native function is
            // reached.
            Assert.Empty(Spool());
        }
    }
}
