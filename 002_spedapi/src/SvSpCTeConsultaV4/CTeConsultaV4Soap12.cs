/*
 * The interface is the WCF contract that CTeConsultaV4Soap12Client opens its channel from. Its
 * client sends one cteConsultaCTRequest and returns the cteConsultaCTResponse, and the SvRs client
 * reuses that call.
 */
namespace SvSpCTeConsultaV4
{
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4", ConfigurationName=
        "SvSpCTeConsultaV4.CTeConsultaV4Soap12")]
    internal interface CTeConsultaV4Soap12
    {
        
        /// <summary>
        /// ReplyAction "*" accepts a reply with any Action. XmlSerializerFormat makes the
        /// XmlSerializer attributes on the message contract types shape the body.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4/cteConsultaCT", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        cteConsultaCTResponse cteConsultaCT(cteConsultaCTRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeConsultaV4/cteConsultaCT", ReplyAction="*")]
        System.Threading.Tasks.Task<cteConsultaCTResponse> cteConsultaCTAsync(cteConsultaCTRequest request);
    }
}
