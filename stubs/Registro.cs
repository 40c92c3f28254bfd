using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

// Substituto do regedit e do instalador no Windows: carrega 001_nfcec/nfce.reg no registro (o Mono
// não tem regedit) e cria a árvore de pastas de PathPrincipal. Usado pelos testes e pelo exemplo.
namespace stubs
{
    /// <summary>
    /// Carrega 001_nfcec/nfce.reg no registro e aponta PathPrincipal para uma árvore de pastas
    /// própria, com as pastas que ValidaRegistro confere e as que os trabalhos gravam sem criar.
    /// </summary>
    public static class Registro
    {
        static readonly string[] pastas = { @"nfce\arquivos\CCe", @"nfce\arquivos\PDF", @"nfce\arquivos\assinado\cancelamento",
            @"nfce\arquivos\assinado\inutilizacao", @"nfce\arquivos\assinado\ConfRecebto", @"nfce\arquivos\DownloadNFe",
            @"nfce\arquivos\gerados", @"nfce\arquivos\procNFe", @"nfce\lotes\transmitidos", @"nfce\retornos", @"nfce\schemas" };

        public static string Raiz()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "001_nfcec", "nfce.reg")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>Lê (e, com valor, antes grava) um parâmetro de HKEY_CURRENT_USER\nfce.</summary>
        public static string Param(string nome, string valor = null)
        {
            using (var k = Registry.CurrentUser.OpenSubKey("nfce", true))
            {
                if (valor != null) k.SetValue(nome, valor);
                return k.GetValue(nome).ToString();
            }
        }

        /// <summary>O caminho que a biblioteca escreve com barras invertidas, como está no disco.</summary>
        public static string Real(string caminho)
        {
            return caminho.Replace('\\', Path.DirectorySeparatorChar);
        }

        public static string Carregar(string pathPrincipal)
        {
            RegistryKey chave = null;
            foreach (var linha in File.ReadAllLines(Path.Combine(Raiz(), "001_nfcec", "nfce.reg")))
            {
                var m = Regex.Match(linha, @"^\[HKEY_CURRENT_USER\\(.+)\]$");
                if (m.Success)
                {
                    chave?.Close();
                    chave = Registry.CurrentUser.CreateSubKey(m.Groups[1].Value);
                    continue;
                }
                m = Regex.Match(linha, "^\"(.+)\"=\"(.*)\"$");
                if (m.Success)
                    chave.SetValue(m.Groups[1].Value, m.Groups[2].Value.Replace(@"\\", @"\"));
            }
            chave?.Close();
            Directory.CreateDirectory(pathPrincipal);
            foreach (var p in pastas)
                Directory.CreateDirectory(Path.Combine(pathPrincipal, Real(p)));
            Param("PathPrincipal", pathPrincipal);
            return pathPrincipal;
        }
    }
}
