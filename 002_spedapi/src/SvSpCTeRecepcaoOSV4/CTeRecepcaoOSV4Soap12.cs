namespace SvSpCTeRecepcaoOSV4
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4", ConfigurationName="SvSpCTeRecepcaoOSV4.CTeRecepcaoOSV4Soap12")]
    internal interface CTeRecepcaoOSV4Soap12
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4/cteRecepcaoOS", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        cteRecepcaoOSResponse cteRecepcaoOS(cteRecepcaoOSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoOSV4/cteRecepcaoOS", ReplyAction="*")]
        System.Threading.Tasks.Task<cteRecepcaoOSResponse> cteRecepcaoOSAsync(cteRecepcaoOSRequest request);
    }
}
