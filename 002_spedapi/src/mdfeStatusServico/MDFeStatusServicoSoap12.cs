namespace mdfeStatusServico {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico", ConfigurationName="mdfeStatusServico.MDFeStatusServicoSoap12")]
    internal interface MDFeStatusServicoSoap12 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico/mdfeStatusServicoMDF", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        mdfeStatusServicoMDFResponse mdfeStatusServicoMDF(mdfeStatusServicoMDFRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.portalfiscal.inf.br/mdfe/wsdl/MDFeStatusServico/mdfeStatusServicoMDF", ReplyAction="*")]
        System.Threading.Tasks.Task<mdfeStatusServicoMDFResponse> mdfeStatusServicoMDFAsync(mdfeStatusServicoMDFRequest request);
    }
}
