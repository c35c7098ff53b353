namespace EDICore.WService_NortadexEnvio {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WService_NortadexEnvio.WSDistribuidorAtualizacaoSoap")]
    public interface WSDistribuidorAtualizacaoSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AtualizarPedidoPeloDistribuidor", ReplyAction="*")]
        AtualizarPedidoPeloDistribuidorResponse AtualizarPedidoPeloDistribuidor(AtualizarPedidoPeloDistribuidorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AtualizarPedidoPeloProvedor", ReplyAction="*")]
        AtualizarPedidoPeloProvedorResponse AtualizarPedidoPeloProvedor(AtualizarPedidoPeloProvedorRequest request);
    }
}
