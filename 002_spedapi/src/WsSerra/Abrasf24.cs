namespace WsSerra {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://nfse.abrasf.org.br", ConfigurationName="WsSerra.Abrasf24")]
    internal interface Abrasf24 {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarNfsePorRpsRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarNfsePorRpsResponse")]
        consultarNfsePorRpsResponse consultarNfsePorRps(consultarNfsePorRpsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarNfsePorRpsRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarNfsePorRpsResponse")]
        System.Threading.Tasks.Task<consultarNfsePorRpsResponse> consultarNfsePorRpsAsync(consultarNfsePorRpsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/recepcionarLoteRpsSincronoRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/recepcionarLoteRpsSincronoResponse")]
        recepcionarLoteRpsSincronoResponse recepcionarLoteRpsSincrono(recepcionarLoteRpsSincronoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/recepcionarLoteRpsSincronoRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/recepcionarLoteRpsSincronoResponse")]
        System.Threading.Tasks.Task<recepcionarLoteRpsSincronoResponse> recepcionarLoteRpsSincronoAsync(recepcionarLoteRpsSincronoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/recepcionarLoteRpsRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/recepcionarLoteRpsResponse")]
        recepcionarLoteRpsResponse recepcionarLoteRps(recepcionarLoteRpsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/recepcionarLoteRpsRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/recepcionarLoteRpsResponse")]
        System.Threading.Tasks.Task<recepcionarLoteRpsResponse> recepcionarLoteRpsAsync(recepcionarLoteRpsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarNfsePorFaixaRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarNfsePorFaixaResponse")]
        consultarNfsePorFaixaResponse consultarNfsePorFaixa(consultarNfsePorFaixaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarNfsePorFaixaRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarNfsePorFaixaResponse")]
        System.Threading.Tasks.Task<consultarNfsePorFaixaResponse> consultarNfsePorFaixaAsync(consultarNfsePorFaixaRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarNfseServicoPrestadoRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarNfseServicoPrestadoResponse")]
        consultarNfseServicoPrestadoResponse consultarNfseServicoPrestado(consultarNfseServicoPrestadoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarNfseServicoPrestadoRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarNfseServicoPrestadoResponse")]
        System.Threading.Tasks.Task<consultarNfseServicoPrestadoResponse> consultarNfseServicoPrestadoAsync(consultarNfseServicoPrestadoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarNfseServicoTomadoRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarNfseServicoTomadoResponse")]
        consultarNfseServicoTomadoResponse consultarNfseServicoTomado(consultarNfseServicoTomadoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarNfseServicoTomadoRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarNfseServicoTomadoResponse")]
        System.Threading.Tasks.Task<consultarNfseServicoTomadoResponse> consultarNfseServicoTomadoAsync(consultarNfseServicoTomadoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/gerarNfseRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/gerarNfseResponse")]
        gerarNfseResponse gerarNfse(gerarNfseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/gerarNfseRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/gerarNfseResponse")]
        System.Threading.Tasks.Task<gerarNfseResponse> gerarNfseAsync(gerarNfseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/substituirNfseRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/substituirNfseResponse")]
        substituirNfseResponse substituirNfse(substituirNfseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/substituirNfseRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/substituirNfseResponse")]
        System.Threading.Tasks.Task<substituirNfseResponse> substituirNfseAsync(substituirNfseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/cancelarNfseRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/cancelarNfseResponse")]
        cancelarNfseResponse cancelarNfse(cancelarNfseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/cancelarNfseRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/cancelarNfseResponse")]
        System.Threading.Tasks.Task<cancelarNfseResponse> cancelarNfseAsync(cancelarNfseRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarLoteRpsRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarLoteRpsResponse")]
        consultarLoteRpsResponse consultarLoteRps(consultarLoteRpsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://nfse.abrasf.org.br/Abrasf24/consultarLoteRpsRequest", ReplyAction="http://nfse.abrasf.org.br/Abrasf24/consultarLoteRpsResponse")]
        System.Threading.Tasks.Task<consultarLoteRpsResponse> consultarLoteRpsAsync(consultarLoteRpsRequest request);
    }
}
