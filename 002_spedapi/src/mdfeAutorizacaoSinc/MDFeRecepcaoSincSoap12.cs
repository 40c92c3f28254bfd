namespace mdfeAutorizacaoSinc {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc", ConfigurationName="mdfeAutorizacaoSinc.MDFeRecepcaoSincSoap12")]
    internal interface MDFeRecepcaoSincSoap12 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc/mdfeRecepcao", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        mdfeRecepcaoResponse mdfeRecepcao(mdfeRecepcaoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeRecepcaoSinc/mdfeRecepcao", ReplyAction="*")]
        System.Threading.Tasks.Task<mdfeRecepcaoResponse> mdfeRecepcaoAsync(mdfeRecepcaoRequest request);
    }
}
