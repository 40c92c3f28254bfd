/*
 * Holds a set of connection and emission settings as plain read-write properties, with no
 * validation, defaults or logic of its own, so callers must assign every value they rely on before
 * reading it.
 */
namespace spedapi
{
    /// <summary>
    /// A new instance leaves every string property null, WsTimeOut and TipoEmissao at zero and
    /// Trace false until a caller sets them.
    /// </summary>
    public class Dados
    {
        private string hostUrl;
        private bool trace;
        private string serieCert;
        private string avisoExpiraCertificado;
        private string tpAmbiente;
        private string uf;
        private int tpEmissao;
        private int wsTimeOut;
        private string proxyHost;
        /// <summary>
        /// The proxy port is kept as text, so any parsing or range check has to happen wherever it
        /// is read.
        /// </summary>
        private string proxyPorta;
        private string proxyUsuario;
        private string proxySenha;
        private string modDoc;
        
        public string HostUrl
        {
            get { return hostUrl; }
            set { hostUrl = value; }
        }

        public string SerieCertificado
        {
            get { return serieCert; }
            set { serieCert = value; }
        }

        public string AvisoExpiraCertificado
        {
            get { return avisoExpiraCertificado; }
            set { avisoExpiraCertificado = value; }
        }

        /// <summary>
        /// TipoAmbiente is held as a string while TipoEmissao is an int, so the two take different
        /// value types.
        /// </summary>
        public string TipoAmbiente
        {
            get { return tpAmbiente; }
            set { tpAmbiente = value; }
        }

        public int TipoEmissao
        {
            get { return tpEmissao; }
            set { tpEmissao = value; }
        }

        public string UF
        {
            get { return uf; }
            set { uf = value; }
        }

        public bool Trace
        {
            get { return trace; }
            set { trace = value; }
        }

        public int WsTimeOut
        {
            get { return wsTimeOut; }
            set { wsTimeOut = value; }
        }

        // campos referente ao proxy
        public string ProxyHost
        {
            get { return proxyHost; }
            set { proxyHost = value; }
        }

        public string ProxyPorta
        {
            get { return proxyPorta; }
            set { proxyPorta = value; }
        }

        public string ProxyUsuario
        {
            get { return proxyUsuario; }
            set { proxyUsuario = value; }
        }

        public string ProxySenha
        {
            get { return proxySenha; }
            set { proxySenha = value; }
        }

        /// <summary>
        /// Like the other properties, ModDoc stores whatever string it is given, unchanged.
        /// </summary>
        public string ModDoc {
            get { return modDoc; }
            set { modDoc = value; }
        }
    }
}
