namespace SvSpCTeRecepcaoSincV4
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4", ConfigurationName="SvSpCTeRecepcaoSincV4.CTeRecepcaoSincV4Soap12")]
    internal interface CTeRecepcaoSincV4Soap12
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4/cteRecepcao", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        cteRecepcaoResponse cteRecepcao(cteRecepcaoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoSincV4/cteRecepcao", ReplyAction="*")]
        System.Threading.Tasks.Task<cteRecepcaoResponse> cteRecepcaoAsync(cteRecepcaoRequest request);
    }
}
