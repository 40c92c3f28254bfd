/*
 * Declares a contract whose two WsMetodo overloads take settings, a document kind, an operation
 * and an XML message string and return a string; the enums list the accepted kinds and operations.
 */
namespace spedapi {
    public interface ISrv
    {
        string WsMetodo(Dados dados, Projeto projeto, Servico tipo, string xmlMsg);
        /// <summary>
        /// Same call as the overload above, with an X509 certificate passed in explicitly.
        /// </summary>
        string WsMetodo(Dados dados, Projeto projeto, Servico tipo, string xmlMsg, System.Security.Cryptography.X509Certificates.X509Certificate2 cert);
    }
    
    public enum Projeto
    {
        NFe,
        NFCe,
        CTe,
        NFSe,
        MDFe,
    }
    
    public enum Servico
    {
        StatusServico,
        Autorizacao,
        RetAutorizacao,
        Evento,
        ConsultaProtocolo,
        Consulta,
        ManifestacaoDestinatario,
        ConsultaGtin,
        ConsultaCadastro,
        RecepcaoEvento,
        Inutilizacao,
        Cancelamento,
    }
}
