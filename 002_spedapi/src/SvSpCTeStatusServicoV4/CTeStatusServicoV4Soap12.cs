namespace SvSpCTeStatusServicoV4
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4", ConfigurationName=
        "SvSpCTeStatusServicoV4.CTeStatusServicoV4Soap12")]
    internal interface CTeStatusServicoV4Soap12
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4/cteStatusServicoCT", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        cteStatusServicoCTResponse cteStatusServicoCT(cteStatusServicoCTRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeStatusServicoV4/cteStatusServicoCT", ReplyAction="*")]
        System.Threading.Tasks.Task<cteStatusServicoCTResponse> cteStatusServicoCTAsync(cteStatusServicoCTRequest request);
    }
}
