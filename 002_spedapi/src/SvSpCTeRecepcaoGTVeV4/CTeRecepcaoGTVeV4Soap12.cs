namespace SvSpCTeRecepcaoGTVeV4
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4", ConfigurationName="SvSpCTeRecepcaoGTVeV4.CTeRecepcaoGTVeV4Soap12")]
    internal interface CTeRecepcaoGTVeV4Soap12
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4/cteRecepcaoGTVe", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        cteRecepcaoGTVeResponse cteRecepcaoGTVe(cteRecepcaoGTVeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoGTVeV4/cteRecepcaoGTVe", ReplyAction="*")]
        System.Threading.Tasks.Task<cteRecepcaoGTVeResponse> cteRecepcaoGTVeAsync(cteRecepcaoGTVeRequest request);
    }
}
