namespace SvSpCteRecepcaoEvento
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4", ConfigurationName=
        "SvSpCteRecepcaoEvento.CTeRecepcaoEventoV4Soap12")]
    internal interface CTeRecepcaoEventoV4Soap12
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4/cteRecepcaoEvento", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        cteRecepcaoEventoResponse cteRecepcaoEvento(cteRecepcaoEventoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/cte/wsdl/CTeRecepcaoEventoV4/cteRecepcaoEvento", ReplyAction="*")]
        System.Threading.Tasks.Task<cteRecepcaoEventoResponse> cteRecepcaoEventoAsync(cteRecepcaoEventoRequest request);
    }
}
