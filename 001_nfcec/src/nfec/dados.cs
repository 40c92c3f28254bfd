namespace nfec
{
    /// <summary>
    /// Holds connection and emission settings for one web service call. It has no validation, so
    /// every value is kept exactly as assigned.
    /// </summary>
    class Dados
    {
        private string hostUrl;
        private bool trace;
        private string serieCert;
        private string tpAmbiente;
        private string uf;
        private int tpEmissao;
        private int wsTimeOut;

        /// <summary>
        /// Url da sefaz do seu estado
        /// </summary>
        public string HostUrl
        {
            get { return hostUrl; }
            set { hostUrl = value; }
        }

        /// <summary>
        /// Serie do certificado Digital A1 que será utilizado para acessar o webService da sefaz e para assinar arquivo XML
        /// </summary>
        public string SerieCertificado
        {
            get { return serieCert; }
            set { serieCert = value; }
        }

        /// <summary>
        /// Ambiente da emissão da nfe Homologação(2) ou Produção(1)
        /// </summary>
        public string TipoAmbiente
        {
            get { return tpAmbiente; }
            set { tpAmbiente = value; }
        }

        /// <summary>
        /// Forma de emissão 
        /// </summary>
        public  int TipoEmissao
        {
            get { return tpEmissao; }
            set { tpEmissao = value; }
        }

         /// <summary>
        /// UF que será usada para conectar ao webservice e validar Status da consulta
        /// </summary>
        public string UF 
        {
            get { return uf;  }
            set { uf = value; }
        }

       /// <summary>
        /// Habilitar/Desabilitar debug no projeto para verificar trafego de informações na comunicação
        /// </summary>
        public bool Trace 
        {
            get { return trace;  }
            set { trace = value; }
        }

      /// <summary>
        /// TimeOut na conexão com Webservice retorno de mensagem: Servidor remoto não retornou uma resposta
        /// </summary>
        public int WsTimeOut 
        {
            get { return wsTimeOut;  }
            set { wsTimeOut = value; }
        }

    }
}
